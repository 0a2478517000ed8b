/*
 * Launches another app by URI and returns a bool result asynchronously.
 */
using System.Threading.Tasks;

namespace EvleVik.Helpers
{
    public interface IOpenExternalApp
    {
        Task<bool> LaunchApp(string uri);
    }
}
