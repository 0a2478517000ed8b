using EvleVik.Attributes;

namespace SH.Shared.Transit
{
    public enum VehicleType
    {
        /// <summary>
        /// Bus is zero, so an unset vehicle type means Bus.
        /// </summary>
        [LocalizedDescription("VehicleType_Bus")]
        Bus = 0,

        [LocalizedDescription("VehicleType_Train")]
        Train
    }
}
