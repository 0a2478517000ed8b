/*
 * Exposes the current font scale as a double.
 */
namespace EvleVik.Helpers
{
    public interface IFontScale
    {
        double Value { get; }
    }
}
