using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvleVik.Tests
{
    // Transit, driver console, light rail, RSS, maps and favourite places, from HomePage as a user goes.
    [Collection("app")]
    public class TransitTests
    {
        readonly ServerFixture _server;

        public TransitTests(ServerFixture server) => _server = server;

        // Home after the start: the app message closed, the current device's icons shown (Public transport is 9).
        static readonly string[] Home = { "wait 3", "answer Close", "wait 1" };

        // Developer options (8 logo taps on Information), then the account the server's config lists as admin.
        static string[] Admin(string user) => Home.Concat(Phone.BecomeAdmin(user)).ToArray();

        static string[] Then(string[] first, params string[] more) => first.Concat(more).ToArray();

        // A bus (PTR600 of server device 105, "Bus line 18") heard strongest.
        static void OnTheBus(JObject device)
        {
            var bus = (JObject)device["peripherals"].First(p => (string)p["name"] == "PTR600").DeepClone();
            bus["id"] = "00000000-0000-0000-0000-c0ffee000105";
            bus["name"] = bus["localName"] = "PTR600-B";
            bus["manufacturerData"] = "503600000501";
            bus["rssi"] = -40;
            ((JArray)device["peripherals"]).Add(bus);
        }

        // Nearby stops for the device file's location on a German phone (the query's numbers stay
        // invariant), next arrivals of a stop, and the stop made a favourite.
        [Fact]
        public void NearbyStopsArrivalsAndFavourites()
        {
            var run = Phone.Run(_server, d => d["locale"] = "de-DE",
                Then(Home, "tap 9", "wait 1", "select 3", "wait 1", "tool 2", "answer OK", "back", "tab 2", "wait 1"));

            Assert.Contains("2 stations around you", run.After("tap 9"));
            Assert.Contains("row: Jaffa / Strauss | Jerusalem | Stop code 3004 | 108 meters - Northeast", run.After("tap 9"));
            Assert.Contains("row: 18 - Kiryat HaYovel", run.After("select 3"));
            Assert.Contains("toast: Favorites updated", run.After("answer OK"));
            Assert.Contains("row: Jaffa / Strauss | Jerusalem | Stop code 3004", run.After("tab 2"));
        }

        // Where the device file's places are in a country without transit data, the server answers
        // 501: an alert, back home, and the next tap only gives the toast.
        [Fact]
        public void TransitNotAvailableInTheCountry()
        {
            var run = Phone.Run(_server, d =>
            {
                foreach (var place in d["places"]) { place["countryCode"] = "FR"; place["countryName"] = "France"; }
            }, Then(Home, "tap 9", "wait 1", "answer Close", "tap 9"));
            var again = run.After(Home.Length + 3);

            Assert.Contains("== alert: Public transport - France (FR) ==", run.After(Home.Length));
            Assert.Contains("toast: Public transport information is not available in your area yet.", again);
            Assert.Contains("== HomePage ==", again);
        }

        // A beta tester books a bus by holding an arrival and cancels it: both go over the hub.
        [Fact]
        public void BookingAndCancellingABus()
        {
            var run = Phone.Run(_server, Then(Admin("admin"), "tap 9", "wait 1", "select 3", "wait 1",
                "longpress 3", "answer [Booking]", "wait 1", "longpress 3", "answer [Cancel-Booking]", "wait 1"));

            Assert.Matches("(?s)toast: Your booking has been successfully updated.*toast: Your booking has been canceled", run.Text);
            var booking = _server.Log.Split('\n').Last(l => l.StartsWith("hub: BusBooking"));
            Assert.Contains("\"StopCode\":\"3004\"", booking);
            var guid = JObject.Parse(booking.Substring("hub: BusBooking ".Length))["RequestGuid"].ToString();
            Assert.Contains($"hub: CancelBooking {guid}", _server.Log);
        }

        // Two phones: the driver's console gets the rider's get-off (button 4 on a bus) and booking
        // from the hub; the driver's "Arrived" reaches the rider.
        [Fact]
        public async Task DriverConsoleGetsBookingsAndGetOffsAndSendsArrival()
        {
            var driver = Task.Run(() => Phone.Run(_server, Then(Admin("admin"), "tool 2", "answer @BETA: Bus Driver Console",
                "wait 20", "screen", "tap 4", "wait 2")));
            var riding = Then(Then(new[] { "wait 5" }, Home), "tap 1", "wait 1", "select 7", "tap 5", "answer Yes")
                .Concat(Admin("admin").Skip(Home.Length)).Concat(new[] { "tap 8", "wait 1", "select 3", "wait 1",
                "longpress 3", "answer [Booking]", "wait 16" }).ToArray();
            var rider = Phone.Run(_server, OnTheBus, riding);
            var console = (await driver).After("screen");

            Assert.Contains("toast: Your request to get off the bus has been received.", rider.After("answer Yes"));
            Assert.Contains("row: A passenger wants to get off", console);
            Assert.Contains("button: [Messages (1)]", console);
            Assert.Matches(@"row: Jaffa / Strauss-3004 \| \d+-[^|]+ \| Waiting", console);
            Assert.Contains("toast: Bus Arrived", rider.After(riding.Length - 1));
        }

        // Light rail pages from the routes endpoint (a developer account): route, destination with
        // the direction changed, stop.
        [Fact]
        public void LightRailRouteDestinationAndStopPages()
        {
            var run = Phone.Run(_server, Then(Admin("solvano@example.com"), "tool 2", "answer @dev: Light Rail", "wait 1",
                "tap 6", "answer LightRailDestinationPage", "tap 1", "back", "tap 4", "answer LightRailStopPage"));

            Assert.Contains("row: Code:21001. ID:R1-01 | Mount Herzl", run.After("wait 1"));
            var destination = run.After("answer LightRailDestinationPage");
            Assert.Contains("Central Station to Heil HaAvir", destination);
            Assert.Contains("row: HaTurim", destination);
            Assert.DoesNotContain("row: Mount Herzl", destination);
            Assert.Contains("Central Station to Mount Herzl", run.After("tap 1"));
            Assert.Contains("row: Mount Herzl", run.After("tap 1"));
            Assert.Contains("== < LightRailStopPage ==", run.After("answer LightRailStopPage"));
            Assert.Contains("Mount Herzl to Heil HaAvir", run.After("answer LightRailStopPage"));
        }

        // The light-rail demo: preferences, a simulated train at the station, the train page and the
        // station list.
        [Fact]
        public void LightRailDemoPages()
        {
            var admin = Admin("admin").Length;
            var run = Phone.Run(_server, Then(Admin("admin"), "tool 2", "answer @BETA: Jerusalem Light Rail", "tool 2", "back",
                "tap 1", "tool 2", "answer Train in the station", "tap 1", "back", "tap 2", "back", "tap 3", "wait 1"));

            Assert.Contains("switch Auto beep on train arrival: off", run.After(admin + 2));
            var station = run.After("answer Train in the station");
            Assert.Contains("Grand Central Station", station);
            Assert.Contains("button: I want to get on the train", station);
            Assert.DoesNotContain("button: Next Arrivals", station);
            Assert.Contains("toast: Follow the beeping device", run.After(admin + 7));
            Assert.Contains("We couldn't locate an accessible train", run.After(admin + 9));
            Assert.Contains("toast: 10 nearby stations found", run.After("wait 1"));
            Assert.Contains("Stop code 109 | 1 km - Northeast", run.After("wait 1"));
        }

        // News: the http feed through the phone's proxy, a post, and an https feed the proxy refuses
        // (CONNECT) taking the error path.
        [Fact]
        public void RssFeedPostAndUnreachableChannel()
        {
            var run = Phone.Run(_server, Then(Admin("admin"), "tool 2", "answer @BETA: Rss-News", "wait 1", "select 3", "back",
                "tap 6", "answer כלכליסט", "wait 1"));

            Assert.Contains("row: Light rail extends evening hours", run.After("wait 1"));
            Assert.Contains("proxy: GET http://www.ynet.co.il/Integration/StoryRss2.xml -> 200", _server.Log);
            Assert.Contains("The red line will run until 01:00", run.After("select 3"));
            Assert.Contains("toast: HttpRequestException: The proxy tunnel request", run.After("answer כלכליסט"));
        }

        // Directions from the device's location to a suggested place, then the nearby devices on the map,
        // which stay there after directions again.
        [Fact]
        public void MapDirectionsAndNearbyDevices()
        {
            var run = Phone.Run(_server, Then(Admin("admin"), "tool 2", "answer @BETA: Map", "tool 2", "answer Get Directions",
                "wait 1", "tap 2", "type 3 Western", "select 5", "tap 5", "tool 2", "answer Show Nearby Devices (10.000 Km)",
                "tool 2", "answer Get Directions", "wait 1", "tap 2", "type 3 Western", "select 5", "tool 1"));

            Assert.Contains("row: Western Wall | Western Wall Plaza, Old City, Jerusalem, Israel", run.After("type 3"));
            var map = run.After("tap 5");
            Assert.Contains("pins: You are Here 31.7784,35.2066 | Destination 31.7767,35.2345; lines: 1", map);
            Assert.Contains("3 minutes (2.644 km)", map);
            Assert.Contains("Bus stop Jaffa / Strauss 31.779,35.2075", run.After("answer Show Nearby"));
            Assert.Contains("Bus stop Jaffa / Strauss 31.779,35.2075", run.After("tool 1"));
        }

        // The app link https://<host>/app/directions opens the map with the geocoded destination.
        [Fact]
        public void DirectionsLinkOpensTheMap()
        {
            var run = Phone.Run(_server, Then(Home,
                "open https://www.pelvonoapi.example/app/directions?destination=Western%20Wall&name=The%20Wall", "wait 1"));

            Assert.Contains("== < MapPage ==", run.After("open"));
            Assert.Contains("The Wall 31.7767,35.2345", run.After("open"));
        }

        // Favourite places in the local database: add with driving distance and time, rename (still so
        // after a reload from the database), remove; add the phone's current address.
        [Fact]
        public void FavouritePlacesAddRenameRemove()
        {
            var run = Phone.Run(_server, Then(Home, "tap 8", "tab 2", "tap 1", "type 1 Market", "tap 4", "answer Shuk",
                "longpress 2", "answer Rename", "answer The Shuk", "tap 2", "back", "longpress 2", "answer Remove", "answer Yes",
                "tap 1", "tap 2", "tap 4", "answer Home"));

            Assert.Contains("row: Shuk | Agripas Street 90, Jerusalem, Israel | 894 meters | 1 minute", run.After("answer Shuk"));
            Assert.Contains("== < MapPage ==", run.After(Home.Length + 9));
            Assert.Contains("row: The Shuk | Agripas Street 90", run.After("back"));
            Assert.Contains("You have no favorite places yet", run.After("answer Yes"));
            Assert.Contains("row: Home | 23 Jaffa Street, Jerusalem, Israel | 0 meters", run.After("answer Home"));
        }
    }
}
