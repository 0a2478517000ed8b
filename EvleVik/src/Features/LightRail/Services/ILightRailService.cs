/*
 * Fetches light-rail routes asynchronously. The token defaults to CancellationToken.None, so
 * callers may leave it out.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SH.Shared.Transit.ObtenexLightRail;

namespace EvleVik.Features.LightRail.Services
{
    public interface ILightRailService
    {
        Task<List<ObtenexRouteDto>> GetRoutesAsync(CancellationToken cancellationToken = default);
    }
}
