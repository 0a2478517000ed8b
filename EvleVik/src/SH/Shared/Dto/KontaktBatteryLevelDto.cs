namespace SH.Shared.Dto
{
    public class KontaktBatteryLevelDto
    {
        public virtual string KontaktId { get; set; }
        public virtual string BeaconId { get; set; }
        /// <summary>
        /// BatteryLevel is a plain int with no range check here.
        /// </summary>
        public virtual int BatteryLevel { get; set; }
        public virtual string FirmwareVersion { get; set; }

    }
 }
