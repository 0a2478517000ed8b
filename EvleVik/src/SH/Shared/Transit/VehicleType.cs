using EvleVik.Attributes;

namespace SH.Shared.Transit
{
    public enum VehicleType
    {
        /// <summary>
        /// No vehicle type; its description is left out of accessibility names.
        /// </summary>
        None = -1,

        /// <summary>
        /// Bus is zero, so an unset vehicle type means Bus.
        /// </summary>
        [LocalizedDescription("VehicleType_Bus")]
        Bus = 0,

        [LocalizedDescription("VehicleType_Train")]
        Train
    }
}
