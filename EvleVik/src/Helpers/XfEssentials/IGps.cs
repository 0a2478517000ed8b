/*
 * Checks whether GPS is enabled, turns it on asynchronously, or opens the settings.
 */
using System.Threading.Tasks;

namespace EvleVik.Helpers.XfEssentials
{
    public interface IGps
    {
        bool IsGpsEnable();

        Task TurnOnGps();

        void OpenSettings();
    }
}
