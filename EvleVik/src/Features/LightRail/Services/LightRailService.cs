using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SH.Shared.Transit.ObtenexLightRail;

namespace EvleVik.Features.LightRail.Services
{
    /// <summary>
    /// Keeps the route list from the first successful fetch for the life of this instance; later
    /// calls never go back to the service.
    /// </summary>
    public class LightRailService : Helpers.Net.HttpService, ILightRailService
    {
        private List<ObtenexRouteDto> _routes;
        
        #pragma warning disable CS1998, CA1822
        private Task<System.Net.Http.HttpRequestMessage> HttpRequestObject(System.Net.Http.HttpMethod httpMethod, string relativeUrl)
        {
            var url = BaseUrl + "/api/transit/obtenex-light-rail/" + relativeUrl;
            return Task.FromResult(new System.Net.Http.HttpRequestMessage(httpMethod, new System.Uri(url)));
        }
        #pragma warning restore CS1998, CA1822


        //get all routes:
        public virtual async Task<List<ObtenexRouteDto>> GetRoutesAsync(CancellationToken cancellationToken)
        {
            // A failed fetch leaves the cache null, so the next call tries again instead of
            // keeping the failure.
            if(_routes == null)
                _routes = await RequestRoutesAsync(cancellationToken);

            return _routes;
        }

        private async Task<List<ObtenexRouteDto>> RequestRoutesAsync(CancellationToken cancellationToken)
        {
            // The request is disposed here; the response is not.
            using var request = await HttpRequestObject(System.Net.Http.HttpMethod.Get, "routes");
            var response = await Client.SendAsync(request, cancellationToken);
            // Any non-success status gives null to the caller rather than an exception.
            if (!response.IsSuccessStatusCode)
                return null;

            var stringContent = await response.Content.ReadAsStringAsync();
            
            var routes = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ObtenexRouteDto>>(stringContent);

            if (routes is null)
                return null;

            // Labels each stop with its route name, for example stop "Central" on route "Red"
            // becomes "Central Red".
            foreach(var route in routes)
                foreach (var stop in route.Stops)
                    stop.StopNameWithDirection = string.Join(" ", stop.StopName, route.RouteName);

            return routes;
        }


    }
}
