using System;

namespace SH.Shared
{
/// <summary>
/// Header names sent with app requests; the server side must use the same strings, so renaming a
/// value breaks the match.
/// </summary>
public class ShRequestHeaders
{
public const string CultureName = "sh-culture-name";
public const string PhoneLocale = "sh-phone-locale";
public const string PhoneId = "sh-phone-id";
public const string PhoneGuid = "sh-phone-guid";
public const string AppBuild = "evlevik-build";
public const string AppVersion = "evlevik-version";
public const string PhoneManufacturer = "sh-phone-manufacturer";
public const string PhoneModel = "sh-phone-model";
public const string PhonePlatform = "sh-phone-platform";
public const string PhonePlatformVersion = "sh-phone-platform-version";
public const string VersionTracking = "sh-version-tracking";
public const string CountryCode = "sh-country-code";
public const string Latitude = "sh-latitude";
public const string Longitude = "sh-longitude";
public const string NotificationsLogIgnoredHeader = "sh-notifications-log-ignored";
/// <summary>
/// These use a different prefix and casing from the sh- headers above; keep each exactly as
/// written.
/// </summary>
public const string ServiceReqId = "X-PelvoNo-Service-Req";
public const string ServiceReqGuid = "X-PelvoNo-Service-Req-Guid";
public const string UserCountryCode = "X-PelvoNo-User-Country-Code";
public const string TransitFixedTimetables = "X-PelvoNo-Transit-Fixed-Timetables";
public const string TransitStop = "X-PelvoNo-Transit-Stop";
}
}
