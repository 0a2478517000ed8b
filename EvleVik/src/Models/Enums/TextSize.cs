/*
 * Text size settings with localized labels: Default 0, Medium 1, Large 2.
 */
using EvleVik.Attributes;

namespace EvleVik.Models.Enums
{
    public enum TextSize
    {
        [LocalizedDescription("TextSize_Default")]
        Default = 0,

        [LocalizedDescription("TextSize_Medium")]
        Medium,

        [LocalizedDescription("TextSize_Large")]
        Large
    }
}
