using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvleVik.Droid;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace EvleVik.Tests
{
    // HomePage, its menus and the device pages, run from the start against the server stand-in.
    [Collection("app")]
    public class HomeTests
    {
        readonly ServerFixture _server;

        public HomeTests(ServerFixture server) => _server = server;

        /// <summary>Only the named BLE peripheral (none for null) stays in the device file.</summary>
        static Action<JObject> Only(string name, Action<JObject> more = null) => device =>
        {
            device["peripherals"] = new JArray(device["peripherals"].Where(p => name != null && (string)p["name"] == name));
            more?.Invoke(device);
        };

        /// <summary>Runs the app with its data in this folder (created, and first given these stored preferences).</summary>
        Transcript RunIn(string folder, JObject preferences, Action<JObject> device, params string[] commands)
        {
            Directory.CreateDirectory(folder);
            if (preferences != null) File.WriteAllText(Path.Combine(folder, "preferences.json"), preferences.ToString());
            return Phone.Run(_server, device, env => env["EVLEVIK_DATA"] = folder, commands);
        }

        /// <summary>A returning administrator: the account the 8 taps and the account page leave stored.</summary>
        Transcript RunAsAdmin(Action<JObject> device, params string[] commands)
        {
            var folder = Directory.CreateTempSubdirectory("evlevik-admin-").FullName;
            var account = new JObject { ["FullName"] = "admin", ["Password"] = "1234", ["IsDeveloperOptionsEnabled"] = true };
            try { return RunIn(folder, new JObject { ["Account"] = account.ToString() }, device, commands); }
            finally { Directory.Delete(folder, true); }
        }

        string NewServerLog(int from) => _server.Log.Substring(from);

        // BaseContentPage's toolbar items: tools runs My Location (reverse-geocoded), navigation opens
        // the app menu and goes back from it; the menu's Legal, Contact us and Share, with the server's
        // address and text though no account name was typed.
        [Fact]
        public void ToolbarItemsReachMyLocationAndTheMenuWithLegalContactAndShare()
        {
            var run = Phone.Run(_server, "wait 2", "answer Close", "tool 2", "tool 1", "tool 1",
                "tool 1", "tap 8", "back", "tool 1", "tap 6", "tool 1", "tap 10");

            Assert.Contains("toast: 23 Jaffa Street Jerusalem. Israel", run.After(2));
            Assert.Contains("== < AppMenuPage ==", run.After(3));
            Assert.Contains("== HomePage ==", run.After(4));
            Assert.Contains("We do not sell any data.", run.After("tap 8"));
            Assert.Contains("open: mailto:support@pelvono.example subject: PelvoNo application", run.After("tap 6"));
            Assert.Contains("open: share: Get PelvoNo for free", run.After("tap 10"));
        }

        // The start: home/hello answers the message and the service request (its headers); a new
        // message shows and More opens its action; read (Frequency -1) it stays hidden on the next
        // start, which logs the previous run's AppShutdown under that run's service request.
        [Fact]
        public void TheStartMessageShowsOnceAndTheNextStartLogsThePreviousShutdown()
        {
            var folder = Directory.CreateTempSubdirectory("evlevik-kept-").FullName;
            try
            {
                var log = _server.Log.Length;
                var first = RunIn(folder, null, null, "wait 2", "answer More");
                var hello = Regex.Match(NewServerLog(log), @"service-req: hello (\d+) [0-9a-f-]{36}");
                var second = RunIn(folder, null, null, "wait 3", "screen");

                Assert.Contains("== alert: Welcome to PelvoNo ==", first.After(0));
                Assert.Contains("open: http://www.pelvono.example/news", first.After(1));
                Assert.True(hello.Success);
                Assert.DoesNotContain("Welcome to PelvoNo", second.Text);
                Assert.Matches($"\"ServiceReqId\":{hello.Groups[1].Value},[^\n]*\"EventId\":\"AppShutdown\"", NewServerLog(log));
            }
            finally { Directory.Delete(folder, true); }
        }

        // Settings: pickers and switches read back on the next visit; clear cache; the notification
        // job shows and logs the server's notifications near the phone once, until clearing the
        // history removes the log on the server.
        [Fact]
        public void SettingsReadBackClearTheCacheAndTheNotificationHistory()
        {
            var log = _server.Log.Length;
            var run = Phone.Run(_server, device => device["androidId"] = "home-settings", "wait 2", "answer Close",
                "tool 1", "tap 2", "pick 2 Large", "pick 3 Miles", "toggle 6", "toggle 11", "back", "tool 1", "tap 2",
                "tap 18", "answer Yes",
                "tap 17", "answer Check for Messages", "tap 17", "answer Check for Messages",
                "tap 17", "answer All history", "tap 17", "answer Check for Messages");

            var settings = run.After(10);
            Assert.Contains("picker Select text size: Large", settings);
            Assert.Contains("picker Select unit of measure: Miles", settings);
            Assert.Contains("switch Keep screen on: off", settings);
            Assert.Contains("switch Play audio automatically: on", settings);
            Assert.Contains("toast: Cache data cleared successfully", run.After(12));
            Assert.Contains("notification: Service update: Clal Center entrance doors are back in service.", run.After(14));
            Assert.Contains("notification: Road works on Jaffa Street:", run.After(14));
            Assert.DoesNotContain("Tel Aviv", run.Text);
            Assert.DoesNotContain("notification:", run.After(16));
            Assert.Contains("notification: Service update", run.After(20));
            Assert.Contains("cleared 2 (days=0)", NewServerLog(log));
        }

        // A Romanian phone starts in Romanian; the speech list stays single after a visit to the
        // language page; choosing Hebrew rebuilds Settings in it over HomePage.
        [Fact]
        public void ChangingTheLanguageRebuildsSettingsInIt()
        {
            var run = Phone.Run(_server, device => device["locale"] = "ro-RO", "wait 2", "answer Close", "tool 1", "tap 2",
                "tap 1", "back", "tap 1", "select 3", "answer Yes", "back");

            Assert.Contains("button: Română", run.After(3));
            Assert.Contains("(System default | English (United States) | Hebrew (Israel))\n", run.After(5));
            Assert.Contains("== alert: Change to עברית ==", run.After(7));
            var rebuilt = run.After(8);
            Assert.Contains("== < SettingsPage ==", rebuilt);
            Assert.Contains("button: עברית", rebuilt);
            Assert.Contains("== HomePage ==", run.After(9));
        }

        // Information shows the server's phone and the build date; 8 quick taps on the logo unlock
        // developer options and open Account; the admin name and password make an administrator,
        // whose menu has App-Config: an edit is undone by Reload from the server, the transit button
        // setting applies to HomePage; gender and year of birth are kept.
        [Fact]
        public void EightTapsUnlockTheAccountWhoseAdminEditsTheAppConfig()
        {
            var taps = Enumerable.Repeat("tap 1", 8);
            var run = Phone.Run(_server, new[] { "wait 2", "answer Close", "tool 1", "tap 4" }.Concat(taps).Concat(new[]
            {
                "type 1 admin", "type 2 1234", "pick 4 Female", "type 5 1980", "back",
                "tool 1", "tap 14", "type 2 25", "tap 1", "pick 6 Toolbar", "tap 12", "tap 4", "back", "tool 2"
            }).ToArray());

            Assert.Matches(@"button: \+972-2-555-0100\n[\s\S]*Build Date:\n\d", run.After(3));
            Assert.Contains("toast: You are now 4 steps away from being administrator", run.After(7));
            Assert.Contains("== < AccountPage ==", run.After(11));
            Assert.Contains("switch Technician mode:: on", run.After("type 2 1234"));
            Assert.Contains("button: App-Config", run.After(17));
            Assert.Contains("entry: \"25\"", run.After("type 2 25"));
            Assert.Contains("[2] entry: \"18\"", run.After(20));
            var account = run.After("tap 4");
            Assert.Contains("picker Select your gender: Female", account);
            Assert.Contains("entry: \"1980\"", account);
            Assert.DoesNotContain("Public transport", run.After("back"));
            Assert.Contains("answer: Public transport | My location | BLE Log | Fake GPS", run.After("tool 2"));
        }

        // Delete account: No keeps what is shown; Yes clears the name and the gender on the screen at once.
        [Fact]
        public void DeleteAccountClearsTheShownGenderOnlyWhenConfirmed()
        {
            var run = Phone.Run(_server, new[] { "wait 2", "answer Close", "tool 1", "tap 4" }.Concat(Enumerable.Repeat("tap 1", 8))
                .Concat(new[] { "type 1 Dana", "pick 2 Female", "tool 2", "answer No", "tool 2", "answer Yes" }).ToArray());

            Assert.Contains("picker Select your gender: Female", run.After("answer No"));
            Assert.Contains("[1] entry: \"\"\nGender\n[2] picker Select your gender: - ", run.After("answer Yes"));
        }

        // The privacy policy page that fails to load offers TRY AGAIN and CLOSE; close goes back.
        [Fact]
        public void APrivacyPolicyThatFailsToLoadOffersTryAgainOrClose()
        {
            var run = Phone.Run(_server, null, env => env["EVLEVIK_BASE_URL"] = "http://127.0.0.1:1",
                "wait 1", "tool 1", "tap 8", "wait 2", "answer TRY AGAIN", "wait 2", "answer CLOSE");

            Assert.Contains("== alert: Failure ==\nPrivacy Policy failed to load\nanswer: TRY AGAIN | CLOSE", run.After(3));
            Assert.Contains("== alert: Failure ==", run.After(5));
            Assert.Contains("== HomePage ==", run.After(6));
        }

        // The GPS-monitored PelvoNo alone is near but not current, so More devices counts it; choosing
        // it leaves it out of the count and looks it up by identifier; its menu: the compass (heading
        // from the device file, the device's POI within the tolerance: beep and toast), dial, browse,
        // its app and share with the address and location filled (the link's numbers invariant on a
        // German phone).
        [Fact]
        public void AChosenDevicesMenuRunsCompassDialBrowseAppAndShare()
        {
            var log = _server.Log.Length;
            var run = Phone.Run(_server, Only("PelvoNo", d => { d["heading"] = 100; d["locale"] = "de-DE"; }), "wait 2", "answer Close", "tap 1", "select 1",
                "tap 8", "tap 2", "wait 4", "back", "tap 8", "tap 4", "answer Continue", "tap 8", "tap 6",
                "tap 8", "tap 8", "tap 8", "tap 10");

            Assert.Matches(@"service-req: identifier \d+ [0-9a-f-]{36} 504e00000301", NewServerLog(log));
            Assert.Contains("button: More devices (1)", run.After(1));
            Assert.Contains("toast: Jaffa St 23 entrance door", run.After(3));
            Assert.Contains("button: More devices\n", run.After(3));
            var compass = run.After(5) + run.After(6);
            Assert.Contains("1 points of interest\nElevator\nEast, 15 meters\nEast\n100 °", compass);
            Assert.Contains("playing EvleVik.Resources.Sounds.beep-08b.mp3", compass);
            Assert.Contains("toast: Elevator,\nEast, 15 meters", compass);
            Assert.Contains("open: tel:+972-2-555-0101", run.After(10));
            Assert.Contains("open: http://www.pelvono.example/jaffa23", run.After(12));
            Assert.Contains("open: com.moovit.app", run.After(14));
            Assert.Contains("open: share: I found  PelvoNo® device at 23 Jaffa Street Jerusalem. Israel - I am here " +
                "https://www.google.com/maps/search/?api=1&query=31.7784,35.2066.", run.After(16));
        }

        // A phone without a dialer: the failure reaches the menu (toast) instead of crashing; without the app installed its store page opens.
        [Fact]
        public void WithoutADialerOrTheAppTheDeviceMenuSaysSoAndOpensTheStore()
        {
            var run = Phone.Run(_server, Only("PelvoNo", d => { d["phoneDialer"] = false; d["installedApps"] = new JArray(); }),
                "wait 2", "answer Close", "tap 1", "select 1", "tap 8", "tap 4", "answer Continue", "tap 8", "tap 8");

            Assert.Contains("toast: Something went wrong", run.After(6));
            Assert.DoesNotContain("crash:", run.Text);
            Assert.Contains("open: market://details?id=com.moovit.app", run.After(8));
        }

        // Far devices: nearby from the server for the device file's location, in metres/km, then in
        // yards after choosing miles (the radius list at once in miles); the search box filters; a
        // tap offers directions in the map app.
        [Fact]
        public void FarDevicesListNearbyInTheChosenUnitsFilterAndOfferDirections()
        {
            var run = Phone.Run(_server, Only(null), "wait 2", "answer Close", "tap 1", "tab 1", "wait 2",
                "tool 2", "pick 1 Miles", "toggle 3", "back", "tap 2", "wait 2", "type 3 clal", "select 4",
                "answer OK", "answer Continue");

            var metric = run.After(4);
            Assert.Contains("row: Jaffa St 23 entrance door | Accessible door of the Jaffa Street 23 building | 14.6 meters - Northeast", metric);
            Assert.Contains("row: Light rail Jaffa Center | Red line platform | 1.2994 km - East", metric);
            Assert.Contains("10 devices around you", metric);
            Assert.Contains("(0.25 Mile | 0.50 Mile | 1 Mile | 2 Mile", run.After(6));
            Assert.Contains("| 16 yards - Northeast", run.After(10));
            var filtered = run.After(11);
            Assert.Contains("1 devices around you", filtered);
            Assert.Contains("row: Clal Center | Shopping center, Jaffa Street 97 | 2 devices inside | 402 yards - Northeast", filtered);
            Assert.Contains("== alert: Direction ==\nClal Center", run.After(12));
            Assert.Contains("open: ", run.After(14));
        }

        // Cluster: an admin activates a cluster node from Far devices (cluster nodes shown), so its
        // master becomes current; its button 1 opens the cluster page with the members; tapping the
        // virtual member runs its button (audio, dialer).
        [Fact]
        public void AClusterMastersPageListsTheMembersAndATapRunsItsButton()
        {
            var run = RunAsAdmin(Only(null), "wait 2", "answer Close", "tap 1", "tab 1", "wait 2", "tool 2", "toggle 4",
                "back", "tap 2", "wait 2", "select 11", "answer Activate", "back", "tap 2", "tap 4");

            Assert.Contains("toast: Clal Center", run.After(11));
            var cluster = run.After(13);
            Assert.Contains("== < ClusterPage ==", cluster);
            Assert.Contains("button: Clal Center main entrance Automatic door, Jaffa Street side", cluster);
            Assert.Contains("button: Clal Center information desk Ground floor", cluster);
            var member = run.After(14);
            Assert.Matches(@"playing \S+\.mp3", member);
            Assert.Contains("== alert: Leaving PelvoNo ==\nYou are about to open the phone dialer.", member);
        }

        // Admin tools: the BLE log popup; Fake GPS refuses a place it can't find, then sets a known
        // one, which My Location and the device location upload then use.
        [Fact]
        public void AdminToolsOpenTheBleLogAndFakeTheGpsForMyLocationAndUploads()
        {
            var log = _server.Log.Length;
            var run = RunAsAdmin(Only(null), "wait 2", "answer Close", "tool 2", "answer BLE Log", "back",
                "tool 2", "answer Fake GPS", "tap 3", "answer Close", "type 1 31.789", "type 2 35.2031", "tap 3", "answer OK",
                "tool 2", "answer My location", "tap 1", "tab 1", "wait 2", "select 3", "answer Activate", "wait 1");

            Assert.Contains("== popup: BleLogPopup ==", run.After(3));
            Assert.Contains("== alert: Can't find location ==", run.After(7));
            Assert.Contains("== alert: Change Location to ==\nJaffa Street,\nJerusalem.", run.After(11));
            Assert.Contains("toast: 224 Jaffa Street Jerusalem. Israel", run.After(14));
            Assert.Matches(@"request-location: \d+ 503600000401 31.789,35.2031", NewServerLog(log));
        }

        // DebugPage has no entry in the app's screens: the app is started in this process as the
        // launcher starts it, and the app's navigation service opens the page by its registered name.
        [Fact]
        public void DebugPageOpensWhenNavigatedToByItsRegisteredName()
        {
            var folder = Directory.CreateTempSubdirectory("evlevik-debug-").FullName;
            File.Copy(Path.Combine(Paths.Root, "stubs", "device.json"), Path.Combine(folder, "device.json"));
            Environment.SetEnvironmentVariable("EVLEVIK_DEVICE", Path.Combine(folder, "device.json"));
            Environment.SetEnvironmentVariable("EVLEVIK_DATA", folder);
            Environment.SetEnvironmentVariable("EVLEVIK_BASE_URL", _server.Url);
            UiLoop.Invoke(() => new MainActivity().PerformCreate(null));
            TextScreen.Current.Execute("wait 2");
            TextScreen.Current.Execute("answer Close");
            UiLoop.Invoke(() => { App.ContainerProvider.Resolve<INavigationService>().NavigateAsync("DebugPage"); });

            var screen = TextScreen.Current.Execute("screen");
            TextScreen.Current.Execute("quit");

            Assert.Contains("== < DebugPage ==", screen);
            Assert.Contains("I am a label", screen);
            Assert.Contains("switch Drive a car: off", screen);
        }
    }
}
