#region Using

using System;

#endregion

namespace EvleVik.Features.Maps.Services
{
    /// <summary>
    /// Wraps GPS failures so they can be told apart in crash analytics.
    /// </summary>
    public class GpsServiceException : Exception
    {
        public GpsServiceException(string message) : base(message)
        {
        }
    }
}
