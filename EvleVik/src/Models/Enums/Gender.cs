/*
 * Genders with localized description keys. Male starts at 1, so Female is 2 and Other is 3, and
 * default(Gender) is 0, which matches no member.
 */
using EvleVik.Attributes;

namespace EvleVik.Models.Enums
{
    public enum Gender
    {
        [LocalizedDescription("Gender_Male")]
        Male = 1,

        [LocalizedDescription("Gender_Female")]
        Female,

        [LocalizedDescription("Gender_Other")]
        Other
    }
}
