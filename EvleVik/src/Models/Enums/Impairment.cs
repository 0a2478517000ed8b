/*
 * Impairment kinds numbered from 0 (Visual 0, Physical 1, Hearing 2, Cognitive 3). They carry
 * plain-English Description attributes rather than localized keys.
 */
using System.ComponentModel;

namespace EvleVik.Models.Enums
{
    public enum Impairment
    {
        [Description("Visual Impairment")]
        Visual = 0,

        [Description("Physical Impairment")]
        Physical,

        [Description("Hearing Impairment")]
        Hearing,

        [Description("Cognitive Impairment")]
        Cognitive
    }
}
