using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Utils;
using EvleVik.Extensions;
using SH.Shared;
using Xamarin.Forms;
using BleConfig = SH.Shared.BleConfig;

namespace EvleVik.BLE.RssiAnalyzer
{
    /// <summary>
    /// Keeps a time window of RSSI samples for one device and derives a filtered value and a moving
    /// average for each new sample.
    /// </summary>
    public class Analyzer : BindableBase
    {
        private readonly BleConfig _config = BleConfig.Instance;

        public virtual IBleDevice BleDevice { get; }
        public virtual ObservableCollection<RssiSample> Samples { get; } = new ObservableCollection<RssiSample>();

        private RssiSample _currentRssiSample;
        public virtual RssiSample CurrentRssiSample
        {
            get => _currentRssiSample;
            set
            {
                if (Equals(_currentRssiSample, value)) return;
                SetProperty(ref _currentRssiSample, value);
            }
        }

        public Analyzer(IBleDevice bleDevice)
        {
            BleDevice = bleDevice;
        }

        public virtual void Add(int rssi)
        {
            // A reading of zero is treated as no signal and ignored.
            if (rssi == 0) return;

            var timestamp = DateTime.Now;

            // Drops samples older than the window for this device type before adding the new one,
            // so the list always holds at least the new sample.
            var maxSeconds = RssiWindow(_config, BleDevice.BleDeviceType);
            while (Samples.Any() && timestamp.Subtract(Samples[0].Timestamp).TotalSeconds > maxSeconds)
            {
                Samples.RemoveAt(0);
            }

            var rssiSample = new RssiSample
            {
                Timestamp = timestamp,
                Rssi = rssi
            };
            Samples.Add(rssiSample);

            // The filter looks only at the last SmoothingWindow raw readings, including the new
            // one; the average below then runs over all filtered values in the time window.
            var rssiSamples = Samples.TakeLast(_config.SmoothingWindow).Select(s => s.Rssi);
            switch (_config.SmoothingFilter)
            {
                case SH.Shared.SmoothingFilter.MedianFilter:
                    rssiSample.Filtered = (int)Math.Round(Median(rssiSamples));
                    break;

                case SH.Shared.SmoothingFilter.ModeFilter:
                    rssiSample.Filtered = Mode(rssiSamples);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (_config.MovingAverageMethod)
            {
                case MovingAverageMethod.SimpleMovingAverage:
                    rssiSample.MovingAverage = Samples.Average(x => x.Filtered);
                    break;

                case MovingAverageMethod.ExponentialMovingAverage:
                    // k shrinks as the window fills. Example: with 3 samples k = 0.5, so the new
                    // filtered value and the previous average weigh equally.
                    var k = 2 / ((double) Samples.Count + 1);
                    // Relies on the previous sample's MovingAverage, so samples must be appended
                    // in order and never edited afterwards.
                    rssiSample.MovingAverage = Samples.Count == 1
                        ? rssiSample.Filtered
                        : rssiSample.Filtered * k + Samples[Samples.Count - 2].MovingAverage * (1 - k);
                    break;

                case MovingAverageMethod.StrongestRssiSignal:
                    // RSSI is negative, so the smallest absolute value is the strongest signal;
                    // -55 wins over -70.
                    rssiSample.MovingAverage = Samples[0].Filtered;
                    foreach (var sample in Samples)
                    {
                        if (Math.Abs(sample.Filtered) < Math.Abs(rssiSample.MovingAverage))
                        {
                            rssiSample.MovingAverage = sample.Filtered;
                        }
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            CurrentRssiSample = rssiSample;

            // Subscribers listen for this message name with an IBleDevice argument; renaming it
            // breaks them silently.
            MessagingCenter.Send<object, IBleDevice>(this, "BleDeviceRssiUpdated", BleDevice);
        }

        /// <summary>
        /// Example: {-70, -60, -65, -50} sorts to -70,-65,-60,-50 and gives (-65 + -60) / 2 =
        /// -62.5. An empty input throws.
        /// </summary>
        public static double Median(System.Collections.Generic.IEnumerable<int> enumerable)
        {
            var array = enumerable as int[] ?? enumerable.ToArray();
            var n     = array.Length;
            var half  = n / 2;
            var nums  = array.OrderBy(x => x).ToArray();
            
            return n % 2 == 0 ? (nums[half] + nums[half - 1]) / 2.0 : nums[half];
        }

        /// <summary>
        /// Ties go to the value grouped first, which is the earliest to appear; empty input gives
        /// 0.
        /// </summary>
        public static int Mode(System.Collections.Generic.IEnumerable<int> numbers)
        {
            return numbers.GroupBy(n => n)
                .OrderByDescending(g => g.Count())
                .Select(g => g.Key)
                .FirstOrDefault();
        }

        /// <summary>
        /// Window length in seconds by device type; unlisted types fall back to the general
        /// RssiWindow.
        /// </summary>
        public static int RssiWindow(BleConfig config, EvleVik.BLE.Utils.BleDeviceType bleDeviceType)
        {
            switch (bleDeviceType)
            {
                case Utils.BleDeviceType.Kontakt:
                    return config.RssiWindowForBeacons;

                case Utils.BleDeviceType.TrafficLight:
                    return config.RssiWindowForTrafficLights;

                case Utils.BleDeviceType.Unknown:
                case Utils.BleDeviceType.CallHear:
                case Utils.BleDeviceType.Ptr600:
                default:
                    return config.RssiWindow;
            }
        }
    }
}
