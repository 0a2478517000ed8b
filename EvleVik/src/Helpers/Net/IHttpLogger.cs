/*
 * Logs three kinds of DTO through overloads of Log. The compiler picks the overload from the
 * argument's declared type.
 */
using SH.Shared.Dto;

namespace EvleVik.Helpers.Net
{
    public interface IHttpLogger
    {
        void Log(ServiceLogDto logItem);

        void Log(ServiceReqDto logItem);

        void Log(KontaktBatteryLevelDto logItem);
    }
}
