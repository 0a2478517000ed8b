using Newtonsoft.Json;
using EvleVik.Helpers;
using EvleVik.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EvleVik.Helpers.NuGet;
using Xamarin.Essentials;

namespace SH.Shared.Dto
{
    public class ShDeviceDto : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public virtual int Id => DevId;

        public virtual int DevId { get; set; }

        public virtual string Identifier { get; set; } = string.Empty;

        public virtual int DevType { get; set; }

        public virtual string ShortDescription { get; set; } = string.Empty;
        public virtual string LongDescription { get; set; } = string.Empty;

        public virtual string Phone { get; set; } = string.Empty;
        public virtual string WebSite { get; set; } = string.Empty;

        public virtual string ThePhone { get; set; }
        public virtual string TheWebSite { get; set; }

        public virtual string AppName { get; set; }
        public virtual string AppAndroidPackageId { get; set; }
        public virtual string AppGooglePlayUrl { get; set; }
        public virtual string AppIosQueryScheme { get; set; }
        public virtual string AppAppleStoreUrl { get; set; }

        public virtual double? DevLocationLatitude { get; set; }
        public virtual double? DevLocationLongitude { get; set; }

        public virtual uint NumOfDescendants { get; set; }

        public virtual string DevAddressNotes { get; set; }

        public virtual int? DevUsage { get; set; }
        public virtual string DevUsageParam { get; set; }
        public virtual string DevUsageParam1 { get; set; }

        public virtual bool DevEmergency { get; set; }

        public virtual bool DevGpsMonitoring { get; set; }

        public virtual int? DevGpsActivationRadius { get; set; }
        public virtual int? DevBleCalibration { get; set; }
        public virtual int? DevBleIgnored { get; set; }

        public virtual int DevCaching { get; set; }


        private readonly ObservableCollection<ShDeviceDataDto> _buttons = new ObservableCollection<ShDeviceDataDto>();
        private readonly ObservableCollection<ShPoiDto> _pois = new ObservableCollection<ShPoiDto>();
        private readonly ObservableCollection<ShClusterMasterDto> _clusterMemberOf = new ObservableCollection<ShClusterMasterDto>();
        /// <summary>
        /// Set by the device lookup for cluster masters; stays null for other devices, which the
        /// null checks below rely on.
        /// </summary>
        private IEnumerable<ShDeviceDto> _clusterMembers;


        public virtual ObservableCollection<ShDeviceDataDto> Buttons => _buttons;

        public virtual ObservableCollection<ShPoiDto> Pois => _pois;

        public virtual ObservableCollection<ShClusterMasterDto> ClusterMemberOf => _clusterMemberOf;

        public virtual IEnumerable<ShDeviceDto> ClusterMembers
        {
            get => _clusterMembers;
            set => _clusterMembers = value;
        }

        /// <summary>
        /// A null or empty member list means the device is not a master.
        /// </summary>
        public virtual bool IsClusterMaster
            => ClusterMembers?.Any() ?? false;

        public virtual bool IsClusterMasterOf(string identifier)
            => ClusterMembers?.FirstOrDefault(dto => dto.Identifier.Equals(identifier)) != null;

        /// <summary>
        /// True only for a cluster master. It navigates when the chosen button asks for it, or when
        /// no button asks for it at all. With buttons [0: false, 1: true], index 0 gives false and
        /// index 1 gives true; with no flagged buttons every index gives true.
        /// </summary>
        public virtual bool NavigateToClusterPage(int buttonIndex)
        {
            if (!IsClusterMaster) return false;

            var button = FindButtonByIndex(buttonIndex);
            if (button?.NavigateToClusterPage ?? false) return true;

            return Buttons.FirstOrDefault(dto => dto.NavigateToClusterPage) == null;
        }

        /// <summary>
        /// Casts the raw value unchecked, so a number not listed in DeviceUsage still yields that
        /// enum value rather than None.
        /// </summary>
        public virtual DeviceUsage Usage
        {
            get => DevUsage is null ? DeviceUsage.None : (DeviceUsage)DevUsage;
            set => DevUsage = (int)value;
        }

        public static DeviceUsage JerusalemLightRailStation { get; } = DeviceUsage.JerusalemLightRailStation;

        public enum DeviceType
        {
            Unknown = 0,
            PelvoNo = 1,
            CallHear = 2,
            PtrStation = 3,
            PtrBus = 4,
            TrafficLight = 5,
            Beacon = 6,
            ClusterMaster = 7,
            ClusterVirtualMember = 8,
            PointOfInterest = 10,
            Region = 11,
        }
        public enum DeviceUsage
        {
            None = 0,
            BusStation = 11,
            Bus = 12,
            JerusalemLightRailStation = 21,
            GarsazaElevator = 901,
        }

        /// <summary>
        /// Compares the raw integer DevType, so values outside DeviceType simply count as not
        /// virtual.
        /// </summary>
        public virtual bool IsVirtualDevice
            => DevType == (int) DeviceType.ClusterMaster || DevType == (int) DeviceType.ClusterVirtualMember;


        /// <summary>
        /// Returns the first button whose ButtonIndex equals index; duplicates after it are never
        /// reached, and null comes back when none match.
        /// </summary>
        public virtual ShDeviceDataDto FindButtonByIndex(int index)
            => Buttons.FirstOrDefault(dto => dto.ButtonIndex == index);

        public virtual AudioResource FindAudioResourceByIndex(int index, string langNameEnglish)
            => FindButtonByIndex(index)?.AudioResource(langNameEnglish);

        /// <summary>
        /// Empty string, not null, when no button has the index.
        /// </summary>
        public virtual string FindPhoneByIndex(int index)
            => FindButtonByIndex(index)?.Phone ?? string.Empty;

        /// <summary>
        /// The setters are protected, so this is the public way to clear the coordinates.
        /// </summary>
        public virtual void SetLocationToNull()
        {
            DevLocationLatitude = null;
            DevLocationLongitude = null;
        }

        /// <summary>
        /// Both coordinates must be set; a single one counts as no location, and Location is then
        /// null too.
        /// </summary>
        public virtual bool HasLocation => DevLocationLatitude != null && DevLocationLongitude != null;
        public virtual Location Location =>
            DevLocationLatitude.HasValue && DevLocationLongitude.HasValue
            ? new Location(DevLocationLatitude.Value, DevLocationLongitude.Value)
            : null;


        public virtual string ExternalAppUri => OpenExternalAppHelper.ExternalAppUri(AppAndroidPackageId, AppIosQueryScheme);
    }
}
