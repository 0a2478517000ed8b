// Stands in for the PelvoNo mobile backend (REST under /api/mobile, /transit-hub) and for the phone's HTTP proxy to the RSS hosts.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.FileProviders;
using EvleVik.Server;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.AddSignalR();
var app = builder.Build();
var S = new Store(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
Console.WriteLine($"server: data {S.Dir}, {S.Devices.Count} devices");

// Proxy role: absolute-URI requests for other hosts are answered from data/feeds/<host>/<path>.
app.Use(async (ctx, next) =>
{
    var req = ctx.Request;
    // A regular HTTP proxy answers CONNECT by opening a tunnel to the target host. This stub
    // answers 501 instead, so any HTTPS request sent through it fails.
    if (HttpMethods.IsConnect(req.Method))
    {
        Console.WriteLine($"proxy: CONNECT {req.Host} refused (https through the proxy is not served)");
        ctx.Response.StatusCode = 501;
        return;
    }
    if (Store.IsOwnHost(req.Host.Host)) { await next(); return; }
    // Nothing is fetched from the named host. A path with no matching file under data/feeds gives
    // 502, even when the real host would have served it.
    var file = S.FeedFile(req.Host.Host, req.Path.Value);
    Console.WriteLine($"proxy: {req.Method} http://{req.Host}{req.Path} -> {(file != null ? 200 : 502)}");
    if (file == null) { ctx.Response.StatusCode = 502; return; }
    // A forwarding proxy passes on the origin's Content-Type. This stub labels every file it
    // serves as UTF-8 RSS, whatever the file holds.
    ctx.Response.ContentType = "application/rss+xml; charset=utf-8";
    await ctx.Response.SendFileAsync(file);
});

app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(S.Dir, "documents")), RequestPath = "/documents" });
app.MapGet("/audio/{**name}", (string name) =>
{
    if (S.Uploads.TryGetValue(name, out var bytes)) return Results.File(bytes, "audio/mpeg", enableRangeProcessing: true);
    var path = Path.GetFullPath(Path.Combine(S.Dir, "audio", name));
    return path.StartsWith(Path.Combine(S.Dir, "audio")) && File.Exists(path)
        ? Results.File(path, "audio/mpeg", enableRangeProcessing: true) : Results.NotFound();
});
app.MapGet("/api/about", () => Store.Json(new JsonObject
{
    ["Name"] = "EvleVik server stand-in",
    ["BuildDate"] = File.GetLastWriteTime(typeof(Store).Assembly.Location).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
    ["ServerTime"] = DateTime.Now.ToString("s")
}));
app.MapHub<TransitHub>("/transit-hub");

var R = app.MapGroup("/api/mobile");

// ---- home, config, devices
R.MapGet("/home/hello", (HttpContext c) => { S.NewServiceReq(c, "hello", null, null); return Store.Json(S.Read(() => S.AppMessage.DeepClone())); });
R.MapGet("/app-config", () => Store.Json(S.Read(() =>
{
    var o = S.Config.DeepClone().AsObject();
    o["DateTime"] = S.ConfigTime.ToString("s");
    return o;
})));
R.MapGet("/devices/identifier/{id}", (HttpContext c, string id, Guid? serviceReqGuid) =>
{
    var list = S.Read(() => new JsonArray(S.ByIdentifier(id).Select(d => (JsonNode)S.Dto(d, c.Request)).ToArray()));
    S.NewServiceReq(c, "identifier", id, serviceReqGuid);
    return Store.Json(list);
});
R.MapGet("/devices/cluster/{masterDevId:int}", (HttpContext c, int masterDevId) => S.Read(() =>
    S.ById(masterDevId) == null ? Store.Err(404, $"Cluster master {masterDevId} not found") :
    Store.Json(new JsonArray(S.ClusterMembers(masterDevId).Select(d => (JsonNode)S.Dto(d, c.Request)).ToArray()))));
R.MapGet("/devices/nearby", (HttpContext c, string latitude, string longitude, string radius, string imperialUnits,
    string includeClusterNodes, string flattenRegions, string includeCachedDevicesOnly) =>
{
    if (!Store.TryNum(latitude, out var lat) || !Store.TryNum(longitude, out var lon) || !Store.TryNum(radius, out var rad))
        return Store.Err(400, "latitude, longitude and radius are required numbers");
    bool imp = Store.Bool(imperialUnits), nodes = Store.Bool(includeClusterNodes), flat = Store.Bool(flattenRegions), cached = Store.Bool(includeCachedDevicesOnly);
    return Store.Json(S.Read(() => new JsonArray(S.Devices
        .Where(d => Store.D(d, "DevLocationLatitude") != null && Store.D(d, "DevLocationLongitude") != null)
        .Where(d => nodes || (d["ClusterMemberOf"] as JsonArray ?? []).Count == 0)
        .Where(d => !flat || Store.I(d, "DevType") != 11)
        .Where(d => !cached || Store.I(d, "DevCaching") > 0)
        .Select(d => (d, km: Geo.Km(lat, lon, Store.D(d, "DevLocationLatitude").Value, Store.D(d, "DevLocationLongitude").Value)))
        .Where(x => (imp ? x.km / Geo.KmPerMile : x.km) <= rad)
        .OrderBy(x => x.km)
        .Select(x => (JsonNode)new JsonObject
        {
            ["Device"] = S.Dto(x.d, c.Request),
            ["Distance"] = Math.Round(imp ? x.km / Geo.KmPerMile : x.km, 4),
            ["Azimuth"] = Math.Round(Geo.Bearing(lat, lon, Store.D(x.d, "DevLocationLatitude").Value, Store.D(x.d, "DevLocationLongitude").Value), 1)
        }).ToArray())));
});
R.MapPut("/home/request-location/{id:int}", async (HttpContext c, int id, int? rssi) =>
{
    JsonObject body;
    try { body = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync())?.AsObject(); }
    catch (JsonException) { return Store.Err(400, "body must be a location JSON object"); }
    if (body == null || !Store.TryNum(body["Latitude"]?.ToString(), out var lat) || !Store.TryNum(body["Longitude"]?.ToString(), out var lon))
        return Store.Err(400, "Latitude and Longitude are required");
    return S.Write(() =>
    {
        if (!S.ServiceReqs.TryGetValue(id, out var sr)) return Store.Err(404, $"Service request {id} not found");
        var ident = sr["Identifier"]?.ToString();
        sr["Locations"].AsArray().Add(new JsonObject { ["Latitude"] = lat, ["Longitude"] = lon, ["Rssi"] = rssi, ["Time"] = DateTime.Now.ToString("s") });
        var placed = 0;
        foreach (var d in S.ByIdentifier(ident ?? "").Where(d => Store.I(d, "DevType") != 4).Where(d => Store.D(d, "DevLocationLatitude") == null || Store.D(d, "DevLocationLongitude") == null))
        {
            d["DevLocationLatitude"] = lat; d["DevLocationLongitude"] = lon; placed++;
        }
        Console.WriteLine($"request-location: {id} {ident ?? "-"} {lat.ToString(CultureInfo.InvariantCulture)},{lon.ToString(CultureInfo.InvariantCulture)} rssi={(rssi?.ToString() ?? "-")}{(placed > 0 ? $" placed {placed} device(s)" : "")}");
        return Store.Ok();
    });
});

// ---- notifications (the log is kept per phone: sh-phone-id)
R.MapGet("/notifications", (HttpContext c) =>
{
    var h = c.Request.Headers;
    bool hasLoc = Store.TryNum(h["sh-latitude"], out var lat) & Store.TryNum(h["sh-longitude"], out var lon);
    var ignoreLog = Store.Bool(h["sh-notifications-log-ignored"]);
    var phone = Store.Phone(c);
    return Store.Json(S.Read(() => new JsonArray(S.Notifications.Select(n => n.AsObject())
        .Where(n => ignoreLog || !(S.NotificationLog.TryGetValue(phone, out var log) && log.ContainsKey(Store.I(n, "NotificationId"))))
        .Where(n => Store.D(n, "Latitude") is not { } nl || (hasLoc && Geo.Km(lat, lon, nl, Store.D(n, "Longitude") ?? 0) <= (Store.D(n, "RadiusKm") ?? 0)))
        .Select(n => (JsonNode)new JsonObject { ["NotificationId"] = Store.I(n, "NotificationId"), ["Title"] = n["Title"]?.ToString(), ["Text"] = n["Text"]?.ToString() })
        .ToArray())));
});
R.MapPost("/notifications", (HttpContext c, int notificationId) => S.Write(() =>
{
    if (!S.Notifications.Any(n => Store.I(n.AsObject(), "NotificationId") == notificationId)) return Store.Err(404, $"Notification {notificationId} not found");
    var phone = Store.Phone(c);
    if (!S.NotificationLog.TryGetValue(phone, out var log)) S.NotificationLog[phone] = log = new();
    log[notificationId] = DateTime.Now;
    Console.WriteLine($"notification-log: {phone} read {notificationId}");
    return Store.Ok();
}));
R.MapDelete("/notifications", (HttpContext c, int days) => S.Write(() =>
{
    var phone = Store.Phone(c);
    var removed = 0;
    if (S.NotificationLog.TryGetValue(phone, out var log))
        foreach (var k in log.Where(p => days <= 0 || p.Value >= DateTime.Now.AddDays(-days)).Select(p => p.Key).ToList()) { log.Remove(k); removed++; }
    Console.WriteLine($"notification-log: {phone} cleared {removed} (days={days})");
    return Store.Ok();
}));

// ---- transit (country from sh-country-code; 501 where no transit data)
R.MapGet("/transit/nearby", (HttpContext c, string latitude, string longitude, string radius, string imperialUnits) =>
{
    if (S.NotServed(c)) return Results.StatusCode(501);
    // Query numbers are invariant, as ASP.NET binds them: "31,77" is refused.
    bool Num(string q, out double v) => double.TryParse(q, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    if (!Num(latitude, out var lat) || !Num(longitude, out var lon) || !Num(radius, out var rad))
        return Store.Err(400, "latitude, longitude and radius are required numbers");
    var imp = Store.Bool(imperialUnits);
    var list = S.Read(() => new JsonArray(S.Stops
        .Select(s => (s, km: Geo.Km(lat, lon, Store.D(s, "Latitude") ?? 0, Store.D(s, "Longitude") ?? 0)))
        .Where(x => (imp ? x.km / Geo.KmPerMile : x.km) <= rad).OrderBy(x => x.km)
        .Select(x => (JsonNode)new JsonObject
        {
            ["Stop"] = Store.StopDto(x.s),
            ["NearbyLocation"] = new JsonObject
            {
                ["Distance"] = Math.Round((decimal)(imp ? x.km / Geo.KmPerMile : x.km), 3),
                ["Azimuth"] = Math.Round(Geo.Bearing(lat, lon, Store.D(x.s, "Latitude") ?? 0, Store.D(x.s, "Longitude") ?? 0), 1)
            }
        }).ToArray()));
    S.NewServiceReq(c, "transit-nearby", null, null);
    return Store.Json(list);
});
R.MapMethods("/transit/favorites", ["GET", "POST"], async (HttpContext c) =>
{
    if (S.NotServed(c)) return Results.StatusCode(501);
    var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
    List<string> codes;
    try { codes = string.IsNullOrWhiteSpace(text) ? [] : JsonSerializer.Deserialize<List<string>>(text) ?? []; }
    catch (JsonException) { return Store.Err(400, "body must be a JSON array of stop codes"); }
    var list = S.Read(() => new JsonArray(codes.Select(code => S.Stops.FirstOrDefault(s => s["StopCode"]?.ToString() == code)).Where(s => s != null)
        .Select(s => (JsonNode)new JsonObject { ["Stop"] = Store.StopDto(s), ["NearbyLocation"] = null }).ToArray()));
    S.NewServiceReq(c, "transit-favorites", null, null);
    return Store.Json(list);
});
R.MapGet("/transit/next-arrivals-v2", (HttpContext c, string monitoringRef, string stopId, int? previewInterval, string includeStop) =>
{
    if (S.NotServed(c)) return Results.StatusCode(501);
    var stop = S.Read(() => S.Stops.FirstOrDefault(s => s["StopCode"]?.ToString() == monitoringRef) ?? S.Stops.FirstOrDefault(s => s["StopId"]?.ToString() == stopId));
    var fixedTt = stop != null && (Store.B(stop, "FixedTimetables") ?? true);
    c.Response.Headers["X-PelvoNo-Transit-Fixed-Timetables"] = fixedTt ? "true" : "false";
    if (stop == null) return Store.Json(new JsonArray());
    if (Store.Bool(includeStop))
        c.Response.Headers["X-PelvoNo-Transit-Stop"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Store.StopDto(stop).ToJsonString(Store.JsonOpts)));
    var now = DateTime.Now;
    var end = now.AddMinutes(previewInterval is > 0 ? previewInterval.Value : 30);
    var rows = new List<(DateTime t, JsonObject row)>();
    foreach (var line in S.Read(() => (stop["Lines"] as JsonArray ?? []).Select(l => l.DeepClone().AsObject()).ToList()))
    {
        var first = TimeSpan.Parse(line["First"].ToString(), CultureInfo.InvariantCulture);
        var last = TimeSpan.Parse(line["Last"].ToString(), CultureInfo.InvariantCulture);
        var every = TimeSpan.FromMinutes(Math.Max(1, Store.I(line, "EveryMinutes")));
        for (var day = now.Date.AddDays(-1); day <= now.Date.AddDays(1); day = day.AddDays(1))
            for (var t = day + first; t <= day + last + (last < first ? TimeSpan.FromDays(1) : TimeSpan.Zero); t += every)
                if (t >= now.AddSeconds(-30) && t <= end)
                    rows.Add((t, new JsonObject
                    {
                        ["LineName"] = line["LineName"]?.ToString(),
                        ["Destination"] = line["Destination"]?.ToString(),
                        ["ArrivalPlatformName"] = line["Platform"]?.ToString() ?? "",
                        ["ExpectedArrivalTime"] = t.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                        ["IsFixedTimetables"] = fixedTt,
                        ["VehicleRef"] = $"{line["LineName"]}-{t:yyyyMMddHHmm}"
                    }));
    }
    return Store.Json(new JsonArray(rows.OrderBy(r => r.t).Select(r => (JsonNode)r.row).ToArray()));
});
R.MapPost("/transit/order", async (HttpContext c) =>
{
    var user = JsonSerializer.Deserialize<string>(await new StreamReader(c.Request.Body).ReadToEndAsync()) ?? "";
    var n = S.Write(() => S.Orders[user] = S.Orders.GetValueOrDefault(user) + 1);
    Console.WriteLine($"transit-order: {user} #{n}");
    return Store.Json(JsonValue.Create(n));
});
app.MapGet("/api/transit/obtenex-light-rail/routes", () => Store.Json(S.Read(() => S.LightRail.DeepClone())));

// ---- technician (sh-technician must be an admin user of the app config)
var T = R.MapGroup("/technician").AddEndpointFilter(async (ctx, next) =>
    S.IsTechnician(ctx.HttpContext.Request.Headers["sh-technician"]) ? await next(ctx) : Results.StatusCode(401));
T.MapGet("/device/{identifier}", (HttpContext c, string identifier) =>
    S.Read(() => S.ByIdentifier(identifier).FirstOrDefault() is { } d ? Store.Json(S.Dto(d, c.Request)) : Results.NotFound()));
T.MapPost("/device", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    return S.Write(() =>
    {
        var ident = f["Identifier"].ToString().Trim();
        if (ident.Length == 0) return Store.Fail("Identifier is required");
        if (S.ByIdentifier(ident).Any()) return Store.Fail($"A device with identifier {ident} already exists");
        var d = new JsonObject { ["DevId"] = S.NextDevId(), ["Buttons"] = new JsonArray(), ["Pois"] = new JsonArray(), ["ClusterMemberOf"] = new JsonArray() };
        Store.ApplyDeviceForm(d, f);
        S.Devices.Add(d);
        Console.WriteLine($"technician: {f.Count} fields, device {d["DevId"]} created ({ident})");
        return Store.Ok();
    });
}).DisableAntiforgery();
T.MapPut("/device/{devId:int}", async (HttpContext c, int devId) =>
{
    var f = await c.Request.ReadFormAsync();
    return S.Write(() =>
    {
        if (S.ById(devId) is not { } d) return Store.Fail($"Device {devId} not found");
        var ident = f.ContainsKey("Identifier") ? f["Identifier"].ToString().Trim() : d["Identifier"]?.ToString();
        if (string.IsNullOrEmpty(ident)) return Store.Fail("Identifier is required");
        if (S.ByIdentifier(ident).Any(o => o != d)) return Store.Fail($"A device with identifier {ident} already exists");
        Store.ApplyDeviceForm(d, f);
        Console.WriteLine($"technician: device {devId} updated ({ident})");
        return Store.Ok();
    });
}).DisableAntiforgery();
T.MapPut("/device-proximity-params/{devId:int}", async (HttpContext c, int devId) =>
{
    var f = await c.Request.ReadFormAsync();
    return S.Write(() =>
    {
        if (S.ById(devId) is not { } d) return Store.Fail($"Device {devId} not found");
        if (f.ContainsKey("Identifier") && !string.Equals(f["Identifier"], d["Identifier"]?.ToString(), StringComparison.OrdinalIgnoreCase))
            return Store.Fail($"Device {devId} does not have identifier {f["Identifier"]}");
        if (!Store.TryNum(f["TxPower"], out var tx) || !Store.TryNum(f["SignalPropagationConstant"], out var spc)) return Store.Fail("TxPower and SignalPropagationConstant are required numbers");
        d["DevAddressNotes"] = new JsonObject { ["TxPower"] = tx, ["SignalPropagationConstant"] = spc }.ToJsonString(); // the client reads them back from there
        Console.WriteLine($"technician: device {devId} proximity TxPower={tx.ToString(CultureInfo.InvariantCulture)} N={spc.ToString(CultureInfo.InvariantCulture)}");
        return Store.Ok();
    });
}).DisableAntiforgery();
T.MapPost("/device-data", (Func<HttpContext, Task<IResult>>)(c => S.SaveDeviceData(c, null))).DisableAntiforgery();
T.MapPut("/device-data/{devdId:int}", async (HttpContext c, int devdId) => await S.SaveDeviceData(c, devdId)).DisableAntiforgery();
T.MapDelete("/device-data/{devdId:int}", (int devdId) => S.Write(() =>
{
    foreach (var d in S.Devices)
        if (d["Buttons"] is JsonArray bs && bs.FirstOrDefault(b => Store.I(b.AsObject(), "DevdId") == devdId) is { } b)
        {
            bs.Remove(b);
            Console.WriteLine($"technician: button {devdId} of device {d["DevId"]} deleted");
            return Store.Ok();
        }
    return Store.Fail($"Device data {devdId} not found");
}));
T.MapPost("/poi", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    return S.Write(() =>
    {
        if (!int.TryParse(f["DeviceId"], out var owner) || S.ById(owner) is not { } d) return Store.Fail($"Device {f["DeviceId"]} not found");
        if (!Store.TryNum(f["Azimuth"], out var az) || !Store.TryNum(f["Distance"], out var dist)) return Store.Fail("Azimuth and Distance are required numbers");
        var poiDev = new JsonObject
        {
            ["DevId"] = S.NextDevId(), ["Identifier"] = "", ["DevType"] = 10, ["ShortDescription"] = f["ShortDescription"].ToString(),
            ["LongDescription"] = f["LongDescription"].ToString(), ["DevCaching"] = 0, ["Buttons"] = new JsonArray()
        };
        if (Store.D(d, "DevLocationLatitude") is { } la && Store.D(d, "DevLocationLongitude") is { } lo)
        {
            var (pla, plo) = Geo.Move(la, lo, az, dist / 1000);
            poiDev["DevLocationLatitude"] = Math.Round(pla, 6); poiDev["DevLocationLongitude"] = Math.Round(plo, 6);
        }
        S.Devices.Add(poiDev);
        if (d["Pois"] is not JsonArray pois) d["Pois"] = pois = new JsonArray();
        var poiId = S.Devices.SelectMany(x => x["Pois"] as JsonArray ?? []).Select(p => Store.I(p.AsObject(), "PoiId")).DefaultIfEmpty(0).Max() + 1;
        pois.Add(new JsonObject { ["PoiId"] = poiId, ["PoiDevId"] = poiDev["DevId"].GetValue<int>(), ["Azimuth"] = az, ["Distance"] = dist });
        Console.WriteLine($"technician: poi {poiId} '{poiDev["ShortDescription"]}' added to device {owner}");
        return Store.Ok();
    });
}).DisableAntiforgery();
T.MapDelete("/poi/{poiId:int}", (int poiId) => S.Write(() =>
{
    foreach (var d in S.Devices)
        if (d["Pois"] is JsonArray ps && ps.FirstOrDefault(p => Store.I(p.AsObject(), "PoiId") == poiId) is { } p)
        {
            ps.Remove(p);
            var poiDevId = Store.I(p.AsObject(), "PoiDevId");
            if (!S.Devices.Any(x => (x["Pois"] as JsonArray ?? []).Any(q => Store.I(q.AsObject(), "PoiDevId") == poiDevId)) && S.ById(poiDevId) is { } pd && Store.I(pd, "DevType") == 10)
                S.Devices.Remove(pd);
            Console.WriteLine($"technician: poi {poiId} removed from device {d["DevId"]}");
            return Store.Ok();
        }
    return Store.Fail($"Poi {poiId} not found");
}));
T.MapPost("/rssi-captures", async (HttpContext c) =>
{
    JsonArray list;
    try { list = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()) as JsonArray; }
    catch (JsonException) { list = null; }
    if (list == null) return Store.Fail("body must be a JSON array of captures");
    S.Write(() =>
    {
        foreach (var cap in list) { S.RssiCaptures.Add(cap.DeepClone()); Console.WriteLine($"rssi-capture: {cap.ToJsonString(Store.JsonOpts)}"); }
        return 0;
    });
    return Store.Ok();
});
T.MapGet("/rssi-captures", () => Store.Json(S.Read(() => new JsonArray(S.RssiCaptures.Select(x => x.DeepClone()).ToArray()))));

// ---- logger: Serilog HTTP sink batches; the DTO is the rendered message
foreach (var kind in new[] { "log-events", "log-requests", "log-kontakt-battery-levels" })
{
    R.MapPost("/logger/" + kind, async (HttpContext c) =>
    {
        var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
        var n = 0;
        foreach (var ev in Store.LogEvents(body))
        {
            var msg = ev["RenderedMessage"]?.ToString() ?? ev["MessageTemplate"]?.ToString() ?? ev.ToJsonString();
            JsonNode dto;
            try { dto = JsonNode.Parse(msg); } catch (JsonException) { dto = JsonValue.Create(msg); }
            S.Write(() => { S.Logs[kind].Add(dto); return 0; });
            Console.WriteLine($"{kind}: {dto?.ToJsonString(Store.JsonOpts)}");
            n++;
        }
        return n > 0 || body.Trim().Length == 0 ? Results.Ok() : Store.Err(400, "no log events in the body");
    });
    R.MapGet("/logger/" + kind, () => Store.Json(S.Read(() => new JsonArray(S.Logs[kind].Select(x => x?.DeepClone()).ToArray()))));
}

app.Run();

namespace EvleVik.Server
{
    public static class Geo
    {
        public const double KmPerMile = 1.609344, R = 6371.0088;
        static double Rad(double d) => d * Math.PI / 180;
        public static double Km(double la1, double lo1, double la2, double lo2)
        {
            var a = Math.Pow(Math.Sin(Rad(la2 - la1) / 2), 2) + Math.Cos(Rad(la1)) * Math.Cos(Rad(la2)) * Math.Pow(Math.Sin(Rad(lo2 - lo1) / 2), 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
        public static double Bearing(double la1, double lo1, double la2, double lo2)
        {
            var y = Math.Sin(Rad(lo2 - lo1)) * Math.Cos(Rad(la2));
            var x = Math.Cos(Rad(la1)) * Math.Sin(Rad(la2)) - Math.Sin(Rad(la1)) * Math.Cos(Rad(la2)) * Math.Cos(Rad(lo2 - lo1));
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }
        public static (double, double) Move(double la, double lo, double azimuth, double km)
        {
            double d = km / R, b = Rad(azimuth), p1 = Rad(la);
            var p2 = Math.Asin(Math.Sin(p1) * Math.Cos(d) + Math.Cos(p1) * Math.Sin(d) * Math.Cos(b));
            var l2 = Rad(lo) + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(p1), Math.Cos(d) - Math.Sin(p1) * Math.Sin(p2));
            return (p2 * 180 / Math.PI, l2 * 180 / Math.PI);
        }
    }

    /// <summary>The data: seeded from data/, kept and changed in memory.</summary>
    public class Store
    {
        public static readonly JsonSerializerOptions JsonOpts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public readonly string Dir;
        public readonly List<JsonObject> Devices, Stops;
        public readonly JsonObject Config, AppMessage;
        public readonly JsonArray Notifications, LightRail;
        public readonly DateTime ConfigTime;
        public readonly Dictionary<string, byte[]> Uploads = new();
        public readonly Dictionary<int, JsonObject> ServiceReqs = new();
        public readonly Dictionary<string, Dictionary<int, DateTime>> NotificationLog = new();
        public readonly Dictionary<string, List<JsonNode>> Logs = new() { ["log-events"] = [], ["log-requests"] = [], ["log-kontakt-battery-levels"] = [] };
        public readonly List<JsonNode> RssiCaptures = new();
        public readonly Dictionary<string, int> Orders = new();
        readonly HashSet<string> _countries;
        readonly object _lock = new();
        int _serviceReqId = 1000;

        public Store(string dir)
        {
            Dir = Path.GetFullPath(dir);
            JsonNode Load(string f) => JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, f)));
            Devices = Load("devices.json").AsArray().Select(n => n.AsObject()).ToList();
            Config = Load("app-config.json").AsObject();
            ConfigTime = File.GetLastWriteTime(Path.Combine(Dir, "app-config.json"));
            AppMessage = Load("app-message.json").AsObject();
            Notifications = Load("notifications.json").AsArray();
            LightRail = Load("lightrail.json").AsArray();
            var transit = Load("transit.json").AsObject();
            Stops = transit["Stops"].AsArray().Select(n => n.AsObject()).ToList();
            _countries = transit["SupportedCountries"].AsArray().Select(n => n.ToString().ToUpperInvariant()).ToHashSet();
        }

        public T Read<T>(Func<T> f) { lock (_lock) return f(); }
        public T Write<T>(Func<T> f) { lock (_lock) return f(); }

        // ---- helpers on JSON values
        public static IResult Json(JsonNode n) => Results.Text(n?.ToJsonString(JsonOpts) ?? "null", "application/json; charset=utf-8");
        public static IResult Ok() => Json(new JsonObject { ["Status"] = true, ["ErrorMessage"] = null });
        public static IResult Fail(string msg) { Console.WriteLine($"refused: {msg}"); return Json(new JsonObject { ["Status"] = false, ["ErrorMessage"] = msg }); }
        /// <summary>An error body the client reads back as an Exception.</summary>
        public static IResult Err(int status, string msg) => Results.Text(new JsonObject
        {
            ["ClassName"] = "System.Exception", ["Message"] = msg, ["Data"] = null, ["InnerException"] = null, ["HelpURL"] = null,
            ["StackTraceString"] = null, ["RemoteStackTraceString"] = null, ["RemoteStackIndex"] = 0, ["ExceptionMethod"] = null,
            ["HResult"] = -2146233088, ["Source"] = "EvleVik.Server", ["WatsonBuckets"] = null
        }.ToJsonString(JsonOpts), "application/json; charset=utf-8", statusCode: status);
        public static bool TryNum(string s, out double v) =>
            double.TryParse((s ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        public static bool Bool(string s) => bool.TryParse(s, out var b) && b;
        public static int I(JsonObject o, string k) => o[k] is JsonValue v && v.TryGetValue<int>(out var i) ? i : int.TryParse(o[k]?.ToString(), out i) ? i : 0;
        public static double? D(JsonObject o, string k) => o[k] is JsonValue v && v.TryGetValue<double>(out var d) ? d : null;
        public static bool? B(JsonObject o, string k) => o[k] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;
        public static string Phone(HttpContext c) => new[] { "sh-phone-id", "sh-phone-guid" }.Select(h => c.Request.Headers[h].ToString()).FirstOrDefault(s => s.Length > 0) ?? "anonymous";
        public static string Sha1(string s) => BitConverter.ToString(SHA1.HashData(Encoding.UTF8.GetBytes(s)));
        public static bool IsOwnHost(string host) => string.IsNullOrEmpty(host) || IPAddress.TryParse(host.Trim('[', ']'), out _) ||
            host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
            host.Equals("mobile-service.example", StringComparison.OrdinalIgnoreCase);

        public string FeedFile(string host, string path)
        {
            var root = Path.Combine(Dir, "feeds");
            var full = Path.GetFullPath(Path.Combine(root, host.ToLowerInvariant(), Uri.UnescapeDataString(path ?? "").TrimStart('/')));
            return full.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(full) ? full : null;
        }

        public bool NotServed(HttpContext c)
        {
            var cc = c.Request.Headers["sh-country-code"].ToString().Trim();
            return cc.Length > 0 && !_countries.Contains(cc.ToUpperInvariant());
        }

        public bool IsTechnician(string user) => !string.IsNullOrEmpty(user) &&
            Read(() => Config["AppAdmins"].AsArray().Any(a => string.Equals(a["Item1"]?.ToString(), Sha1(user), StringComparison.OrdinalIgnoreCase)));

        /// <summary>Records a service request and sets its id/guid response headers.</summary>
        public void NewServiceReq(HttpContext c, string kind, string identifier, Guid? parent)
        {
            var guid = Guid.NewGuid();
            var id = Write(() =>
            {
                var n = ++_serviceReqId;
                ServiceReqs[n] = new JsonObject
                {
                    ["Id"] = n, ["Guid"] = guid, ["Kind"] = kind, ["Identifier"] = identifier, ["ParentGuid"] = parent,
                    ["PhoneId"] = Phone(c), ["Time"] = DateTime.Now.ToString("s"), ["Locations"] = new JsonArray()
                };
                return n;
            });
            c.Response.Headers["X-PelvoNo-Service-Req"] = id.ToString(CultureInfo.InvariantCulture);
            c.Response.Headers["X-PelvoNo-Service-Req-Guid"] = guid.ToString();
            Console.WriteLine($"service-req: {kind} {id} {guid}{(identifier != null ? " " + identifier : "")}");
        }

        // ---- devices
        public JsonObject ById(int id) => Devices.FirstOrDefault(d => I(d, "DevId") == id);
        public int NextDevId() => Devices.Select(d => I(d, "DevId")).DefaultIfEmpty(100).Max() + 1;
        public IEnumerable<JsonObject> ByIdentifier(string ids)
        {
            var set = ids.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Devices.Where(d => d["Identifier"]?.ToString() is { Length: > 0 } i && set.Contains(i));
        }
        public IEnumerable<JsonObject> ClusterMembers(int master) => Devices
            .Select(d => (d, m: (d["ClusterMemberOf"] as JsonArray ?? []).FirstOrDefault(m => I(m.AsObject(), "ClusterMaster") == master)))
            .Where(x => x.m != null).OrderBy(x => I(x.m.AsObject(), "OrderIndex")).Select(x => x.d);

        static readonly string[] Own = ["Buttons", "Pois", "ClusterMemberOf"];

        /// <summary>ShDeviceDto as the client reads it: buttons with absolute audio URLs, POIs and cluster masters expanded.</summary>
        public JsonObject Dto(JsonObject d, HttpRequest req, bool expand = true)
        {
            var baseUrl = $"{req.Scheme}://{req.Host}";
            var o = new JsonObject();
            foreach (var (k, v) in d) if (!Own.Contains(k)) o[k] = v?.DeepClone();
            var devId = I(d, "DevId");
            o["Buttons"] = new JsonArray((d["Buttons"] as JsonArray ?? []).Select(b =>
            {
                var bo = b.DeepClone().AsObject();
                bo["DevdDeviceId"] = devId;
                foreach (var a in bo["Audios"] as JsonArray ?? [])
                    if (a["DdaUrl"]?.ToString() is { Length: > 0 } u && !u.Contains("://")) a["DdaUrl"] = $"{baseUrl}/{u.TrimStart('/')}";
                return (JsonNode)bo;
            }).ToArray());
            o["Pois"] = new JsonArray(!expand ? [] : (d["Pois"] as JsonArray ?? []).Select(p => ById(I(p.AsObject(), "PoiDevId")) is { } pd ? (JsonNode)new JsonObject
            {
                ["PoiId"] = I(p.AsObject(), "PoiId"), ["DeviceId"] = devId, ["Azimuth"] = p["Azimuth"]?.DeepClone(), ["Distance"] = p["Distance"]?.DeepClone(),
                ["Poi"] = Dto(pd, req, false)
            } : null).Where(x => x != null).ToArray());
            o["ClusterMemberOf"] = new JsonArray(!expand ? [] : (d["ClusterMemberOf"] as JsonArray ?? []).Select(m => ById(I(m.AsObject(), "ClusterMaster")) is { } md ? (JsonNode)new JsonObject
            {
                ["OrderIndex"] = I(m.AsObject(), "OrderIndex"), ["ClusterMaster"] = Dto(md, req, false)
            } : null).Where(x => x != null).ToArray());
            var members = ClusterMembers(devId).Count();
            if (members > 0) o["NumOfDescendants"] = members;
            o["ThePhone"] = d["Phone"]?.DeepClone();
            o["TheWebSite"] = d["WebSite"]?.DeepClone();
            return o;
        }

        static readonly string[] StrFields = ["Identifier", "ShortDescription", "LongDescription", "Phone", "WebSite", "DevUsageParam", "DevUsageParam1", "DevAddressNotes"];
        static readonly string[] IntFields = ["DevType", "DevCaching"], NIntFields = ["DevUsage", "DevGpsActivationRadius", "DevBleCalibration", "DevBleIgnored"];
        static readonly string[] NDblFields = ["DevLocationLatitude", "DevLocationLongitude"], BoolFields = ["DevGpsMonitoring", "DevEmergency"];

        public static void ApplyDeviceForm(JsonObject d, IFormCollection f)
        {
            foreach (var k in StrFields.Where(f.ContainsKey)) d[k] = f[k].ToString();
            foreach (var k in IntFields.Where(f.ContainsKey)) d[k] = int.TryParse(f[k], out var i) ? i : 0;
            foreach (var k in NIntFields.Where(f.ContainsKey)) d[k] = int.TryParse(f[k], out var i) ? i : null;
            foreach (var k in NDblFields.Where(f.ContainsKey)) d[k] = TryNum(f[k], out var v) ? v : null;
            foreach (var k in BoolFields.Where(f.ContainsKey)) d[k] = Bool(f[k]);
            foreach (var k in IntFields) d[k] ??= 0;
        }

        /// <summary>Technician button insert (devdId null) or update, with an optional uploaded audio file.</summary>
        public async Task<IResult> SaveDeviceData(HttpContext c, int? devdId)
        {
            var f = await c.Request.ReadFormAsync();
            var file = f.Files.GetFile("file");
            byte[] bytes = null;
            if (file != null) { using var ms = new MemoryStream(); await file.CopyToAsync(ms); bytes = ms.ToArray(); }
            return Write(() =>
            {
                if (!int.TryParse(f["DevdDeviceId"], out var devId) || ById(devId) is not { } d) return Fail($"Device {f["DevdDeviceId"]} not found");
                if (d["Buttons"] is not JsonArray bs) d["Buttons"] = bs = new JsonArray();
                int? buttonId = int.TryParse(f["ButtonId"], out var bi) ? bi : null;
                JsonObject b;
                if (devdId == null)
                {
                    if (buttonId != null && bs.Any(x => Store.I(x.AsObject(), "ButtonId") == buttonId)) return Fail($"Device {devId} already has button {buttonId}");
                    var next = Devices.SelectMany(x => x["Buttons"] as JsonArray ?? []).Select(x => I(x.AsObject(), "DevdId")).DefaultIfEmpty(1000).Max() + 1;
                    bs.Add(b = new JsonObject { ["DevdId"] = next, ["Audios"] = new JsonArray() });
                }
                else if ((b = bs.FirstOrDefault(x => I(x.AsObject(), "DevdId") == devdId)?.AsObject()) == null) return Fail($"Device data {devdId} not found on device {devId}");
                b["ButtonId"] = buttonId;
                foreach (var k in new[] { "ShortDescription", "LongDescription", "Phone" }.Where(f.ContainsKey)) b[k] = f[k].ToString();
                var lang = f["LangNameEnglish"].ToString() is { Length: > 0 } l ? l : "English";
                if (b["Audios"] is not JsonArray audios) b["Audios"] = audios = new JsonArray();
                var tts = f["DdaMessage"].ToString();
                if (bytes != null || tts.Length > 0) // a new file or spoken text replaces the language's audio; neither keeps it
                {
                    var audio = audios.FirstOrDefault(a => string.Equals(a["LangNameEnglish"]?.ToString(), lang, StringComparison.OrdinalIgnoreCase))?.AsObject();
                    if (audio == null) audios.Add(audio = new JsonObject { ["LangNameEnglish"] = lang });
                    audio["DdaMessage"] = tts;
                    audio["DdaUrl"] = "";
                    if (bytes != null)
                    {
                        var name = $"uploads/{b["DevdId"]}-{lang.ToLowerInvariant()}-{Uploads.Count + 1}{Path.GetExtension(file.FileName.Trim('"')) switch { { Length: > 0 } e => e, _ => ".mp3" }}";
                        Uploads[name] = bytes;
                        audio["DdaUrl"] = "audio/" + name;
                    }
                }
                Console.WriteLine($"technician: button {b["DevdId"]} (index {buttonId?.ToString() ?? "-"}) of device {devId} {(devdId == null ? "created" : "updated")}{(bytes != null ? $", audio {bytes.Length} bytes" : "")}");
                return Ok();
            });
        }

        public static JsonObject StopDto(JsonObject s)
        {
            var o = new JsonObject();
            foreach (var k in new[] { "StopId", "StopCode", "StopName", "ParentStation", "City", "AgenciesToString" }) o[k] = s[k]?.ToString() ?? "";
            foreach (var k in new[] { "TrainStation", "IsTram", "IsMetro", "IsRail", "IsBus", "IsFerry" }) o[k] = B(s, k) ?? false;
            o["Latitude"] = D(s, "Latitude") ?? 0; o["Longitude"] = D(s, "Longitude") ?? 0;
            return o;
        }

        /// <summary>Events of a Serilog HTTP sink batch: a JSON array, {"events":[…]}, or one JSON object per line.</summary>
        public static IEnumerable<JsonObject> LogEvents(string body)
        {
            JsonNode root = null;
            try { root = JsonNode.Parse(body); } catch (JsonException) { }
            if (root is JsonArray a) return a.OfType<JsonObject>();
            if (root is JsonObject o) return o["events"] is JsonArray ev ? ev.OfType<JsonObject>() : [o];
            return body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(l =>
            {
                try { return JsonNode.Parse(l) as JsonObject; } catch (JsonException) { return null; }
            }).Where(x => x != null).ToList();
        }
    }

    public class BookingRequest
    {
        public Guid RequestGuid { get; set; }
        public int State { get; set; }
        public string StopCode { get; set; }
        public string StopName { get; set; }
        public string LineName { get; set; }
        public string Destination { get; set; }
        public string VehicleRef { get; set; }
    }

    /// <summary>Relays riders' bookings and get-offs and drivers' arrivals to every connected client.</summary>
    public class TransitHub : Hub
    {
        public async Task BusBooking(BookingRequest request)
        {
            if (request.State == 0) request.State = 1; // Waiting
            Console.WriteLine($"hub: BusBooking {JsonSerializer.Serialize(request, Store.JsonOpts)}");
            await Clients.All.SendAsync("BusBooking", request);
        }
        public Task CancelBooking(Guid requestGuid) => Relay("CancelBooking", requestGuid);
        public Task GettingOffTheBus(Guid requestGuid) => Relay("GettingOffTheBus", requestGuid);
        public Task BusArrival(string stopCode) => Relay("BusArrival", stopCode);
        Task Relay(string method, object arg)
        {
            Console.WriteLine($"hub: {method} {arg}");
            return Clients.All.SendAsync(method, arg);
        }
    }
}
