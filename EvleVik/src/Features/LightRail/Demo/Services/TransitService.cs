using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using EvleVik.Features.Settings.Models;
using EvleVik.Features.Transit.Models;
using SH.Shared.Dto;
using SH.Shared.Transit;

namespace EvleVik.Features.LightRail.Demo.Services
{
    internal class TransitService
    {
        private static int _counter;

        /// <summary>
        /// Returns fake stops after a one second delay. The static counter adds 100 on each call,
        /// and every tenth call resets it to 0 and returns an empty list. Example: the first call
        /// returns stop codes 100, 101, 102.
        /// </summary>
        public static async Task<List<GtfsNearbyStopDto>> GetNearbyStops(int numOfNearbyStops)
        {
            await Task.Delay(1000);
            const string hebrew = "he";
            // Hebrew is chosen only when the culture name is exactly "he"; names such as "he-IL"
            // get the English text.
            var isHebrew = Settings.Models.Settings.Instance.CultureInfoName.Equals(hebrew);
            var nearbyStops = new List<GtfsNearbyStopDto>();

            _counter += 100;
            if (_counter >= 1000)
            {
                _counter = 0;
            }
            else
            {
                for (int i = 0; i < numOfNearbyStops; i++)
                {
                    var nearbyStop = new GtfsNearbyStopDto
                    {
                        Stop = new GtfsStopDto
                        {
                            StopCode = (_counter + i).ToString(),
                            StopName = isHebrew ? ("רחוב אגריפס מספר" + " " + ((_counter + i) * 10)) : ("Oxford Street, Bldg " + ((_counter + i) * 10)),
                            City = isHebrew ? "ירושלים" : "Jerusalem",
                            TrainStation = true,
                            Latitude = 31.76904d,
                            Longitude = 35.21633d
                        },
                        NearbyLocation = new NearbyLocationDto
                        {
                            Distance = (decimal)((i + 1) * 100d / 1000d),
                            Azimuth = 45d
                        }
                    };
                    nearbyStops.Add(nearbyStop);
                }
            }

            return nearbyStops;
        }
    }
}
