/*
 * Three audio playing choices with localized labels. Yes is 0 and so the default, Only is 1 and No
 * is 2.
 */
using EvleVik.Attributes;

namespace EvleVik.Models.Enums
{
    public enum PelvoNoAudioPlayingMethod
    {
        [LocalizedDescription("PelvoNoAudioPlayingMethod_Yes")]
        Yes = 0,

        [LocalizedDescription("PelvoNoAudioPlayingMethod_Only")]
        Only,

        [LocalizedDescription("PelvoNoAudioPlayingMethod_No")]
        No
    }
}
