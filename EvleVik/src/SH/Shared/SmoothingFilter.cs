/*
 * Smoothing filters numbered from 1: Median is 1 and Mode is 2, so 0 matches neither.
 */
namespace SH.Shared
{
    public enum SmoothingFilter
    {
        MedianFilter = 1,

        ModeFilter
    }
}
