/*
 * Distance units with localized labels. Kilometer is 0 and so the default.
 */
using EvleVik.Attributes;

namespace EvleVik.Models.Enums
{
    public enum UnitOfMeasure
    {
        [LocalizedDescription("UnitOfMeasure_Kilometer")]
        Kilometer = 0,

        [LocalizedDescription("UnitOfMeasure_Mile")]
        Mile
    }
}
