/*
 * Technician operations on devices, device data, POIs and RSSI captures. Every call is
 * asynchronous, takes the TechnicianSession first and has an optional cancellation token.
 */
using EvleVik.Features.Technician.Helpers;
using SH.Shared;
using SH.Shared.Dto;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace EvleVik.Features.Technician.Services
{
    public interface ITechnicianService
    {
        Task<ShDeviceDto> SingleOrDefaultDeviceByIdentifierAsync(TechnicianSession session, string identifier, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Fields are passed as a list of name/value pairs rather than a dictionary, so one name
        /// can appear more than once.
        /// </summary>
        Task InsertDeviceAsync(TechnicianSession session, List<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Patch, proximity and delete calls address an existing record by its int id, while
        /// inserts take no id.
        /// </summary>
        Task PatchDeviceAsync(TechnicianSession session, int id, List<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken = default);
        
        Task SetDeviceProximityParamsAsync(TechnicianSession session, int id, List<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken = default);

        /// <summary>
        /// Device-data inserts and patches carry a Stream and a file name alongside the fields.
        /// </summary>
        Task InsertDeviceDataAsync(TechnicianSession session, List<KeyValuePair<string, string>> nameValueCollection, Stream stream, string fileName, CancellationToken cancellationToken = default);
        
        Task PatchDeviceDataAsync(TechnicianSession session, int id, List<KeyValuePair<string, string>> nameValueCollection, Stream stream, string fileName, CancellationToken cancellationToken = default);

        Task DeleteDeviceDataAsync(TechnicianSession session, int id, CancellationToken cancellationToken = default);

        Task InsertPoiAsync(TechnicianSession session, List<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken = default);

        Task DeletePoiAsync(TechnicianSession session, int id, CancellationToken cancellationToken = default);

        Task LogRssiCapturesAsync(TechnicianSession session, List<RssiCaptureDto> captures, CancellationToken cancellationToken = default);
    }
}
