/*
 * Exposes the installed UI culture as a string.
 */
namespace EvleVik.Helpers.Multilingual
{
    public interface ILocale
    {
        string InstalledUiCulture { get; }
    }
}
