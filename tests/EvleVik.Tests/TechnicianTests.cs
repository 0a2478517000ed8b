using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvleVik.Tests
{
    // The technician pages, reached as an admin reaches them: developer options (8 taps on the
    // Information logo), account admin/1234 with technician mode on, then More devices -> Near
    // devices -> Try Me, HomePage's Admin Tools, or the compass in technician mode. They change only
    // the server's workshop devices (120, 121, far from the phone) and a new one, each test its own part.
    [Collection("app")]
    public class TechnicianTests
    {
        readonly ServerFixture _server;

        public TechnicianTests(ServerFixture server) => _server = server;

        static string[] As(string user, params string[] then) =>
            new[] { "wait 2", "answer Close" }.Concat(Phone.BecomeAdmin(user)).Concat(then).ToArray();

        // More devices -> Near devices -> Try Me of the only peripheral -> a sheet entry.
        static string[] Near(string entry, params string[] then) =>
            As("admin", new[] { "tap 1", "wait 1", "tap 3", "answer " + entry, "wait 1" }.Concat(then).ToArray());

        // The phone sees one peripheral: a copy of the device file's one with this name, made a
        // workshop device (120 PelvoNo 504e00000901, 121 CallHear 1009).
        static Action<JObject> Only(string name, Action<JToken> make, Action<JObject> more = null) => d =>
        {
            var p = d["peripherals"].First(x => (string)x["name"] == name).DeepClone();
            make(p);
            d["peripherals"] = new JArray(p);
            more?.Invoke(d);
        };

        static Action<JObject> Workshop(Action<JObject> more = null) => Only("PelvoNo", p => p["manufacturerData"] = "504e00000901", more);

        // The output after the n-th (from 0) command that starts with these words.
        static string Nth(Transcript run, string command, int n) => run.Blocks.Where(b => b.StartsWith(command)).ElementAt(n);

        [Fact]
        public void TechnicianSetupOpensTheMenuForTheDevice()
        {
            var run = Phone.Run(_server, Workshop(), Near("Technician Setup", "screen"));

            var menu = run.After("screen");
            Assert.Contains("== < TechnicianMenuPage ==", menu);
            Assert.Contains("PelvoNo : 504e00000901", menu);
            Assert.Contains("button: Device Properties", menu);
            Assert.Contains("button: RSSI Proximity Calculator", menu);
        }

        // HomePage's Admin Tools (special admin) asks for an identifier; an unknown one is a new
        // device: its buttons first need the properties, which cannot be saved without a short
        // description, and are then inserted.
        [Fact]
        public void AnUnknownIdentifierIsANewDeviceInsertedFromItsProperties()
        {
            var run = Phone.Run(_server, As("solvano@example.com", "tool 2", "answer @dev: Technician", "answer 7700aa01", "wait 1",
                "tap 2", "answer Ok", "wait 1", "screen", "type 1 New door", "tap 13", "wait 1", "tap 15", "tap 15", "wait 1"));

            Assert.Contains("First, you have to fill the device properties", run.After("tap 2"));
            Assert.Contains("button: Save Changes (disabled)", run.After("screen"));
            Assert.Contains("entry: \"31.7784\"", run.After("tap 13"));
            Assert.Contains("== < TechnicianMenuPage ==", Nth(run, "tap 15", 1));
            Assert.Matches(@"device \d+ created \(7700aa01\)", _server.Log);
        }

        // 121: texts and the three popups (advanced properties, GPS monitoring, light-rail station)
        // are edited, each rule refuses a bad value, the save reaches the server and a new visit
        // reads it back. With location off, "I am at the station" tells so instead of crashing.
        [Fact]
        public void DevicePropertiesAreValidatedSavedAndReadBack()
        {
            var run = Phone.Run(_server, Only("CH-1001", p => p["name"] = p["localName"] = "CH-1009", d => d["locationEnabled"] = false), Near("Technician Setup", "tap 1", "wait 1",
                "type 6 +972-4-555-0177",
                "tap 2", "type 1 0", "tap 7", "tap 16",
                "tap 2", "type 1 5", "type 3 -300", "tap 7", "tap 16",
                "tap 2", "type 3 -90", "tap 7",
                "tap 10", "toggle 1", "tap 3", "type 2 40", "tap 3",
                "pick 4 Jerusalem light rail station", "tap 16",
                "tap 5", "wait 1", "tap 2", "answer אני נמצא בתחנה", "answer No thanks", "tap 2", "answer רשימת התחנות to Heil HaAvir", "answer Jaffa Center", "tap 5",
                "tap 16", "wait 1", "tap 1", "wait 1", "screen", "tap 2", "tap 7", "tap 10"));

            Assert.Contains("toast: BLE calibration must be greater than 0", Nth(run, "tap 16", 0));
            Assert.Contains("toast: RSSI ignore value must be greater than -255", Nth(run, "tap 16", 1));
            Assert.Contains("button: Close (disabled)", Nth(run, "tap 3", 1));
            Assert.Contains("toast: The Light Rail Station setup is missing", Nth(run, "tap 16", 2));
            Assert.Contains("toast: Exception: Location is turned off", run.After("answer אני"));
            Assert.DoesNotContain("crash:", run.Text);
            Assert.Contains("device 121 updated (1009)", _server.Log);
            var again = run.After("screen");
            Assert.Contains("entry: \"Jaffa Center\"", again);
            Assert.Contains("entry: \"+972-4-555-0177\"", again);
            Assert.Contains("picker Select device special usage: Jerusalem light rail station", again);
            Assert.Contains("entry: \"5\"", run.After("tap 2"));
            Assert.Contains("entry: \"-90\"", run.After("tap 2"));
            Assert.Contains("entry: \"40\"", run.After("tap 10"));
        }

        // 120: button 1 gets spoken text from the prompt popup and a phone, which a new visit plays
        // and shows; button 2 (new) gets a file from the file picker and is then deleted.
        [Fact]
        public void ButtonsTakeSpokenTextOrAFileAndCanBeDeleted()
        {
            var file = Path.Combine(Paths.Root, "stubs", "Server", "data", "audio", "help-en.mp3");
            var run = Phone.Run(_server, Workshop(d => d["filePicker"] = file), Near("Technician Setup", "tap 2", "wait 1",
                "tap 4", "answer Enter Text-to-Speech (TTS)", "type 1 Push the door", "tap 3",
                "type 8 +972-4-555-0188", "tap 10", "wait 1", "tap 2", "wait 1", "screen", "tap 3", "back",
                "tap 3", "wait 1", "type 1 Help", "tap 4", "answer Pick New Audio File (MP3)", "tap 6", "tap 10", "wait 1",
                "tap 3", "wait 1", "tool 2", "answer No", "tool 2", "answer Yes", "wait 1"));

            Assert.Contains("entry: \"+972-4-555-0188\"", run.After("screen"));
            Assert.Contains("speak: Push the door", Nth(run, "tap 3", 2));
            Assert.Contains("playing " + file, run.Text);
            Assert.Contains("(index 2) of device 120 created, audio 480 bytes", _server.Log);
            Assert.Contains("== < ButtonPropertiesPage ==", run.After("answer No"));
            Assert.Contains("of device 120 deleted", _server.Log);
        }

        // 120 on a German phone facing 200°: a POI is added there with a decimal distance; its
        // delete is refused once ("No" stays on the page) and then done.
        [Fact]
        public void APoiIsAddedAtTheCompassHeadingAndDeleted()
        {
            Transcript run;
            Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
            try
            {
                run = Phone.Run(_server, Workshop(d => { d["heading"] = 200; d["locale"] = "de-DE"; }), Near("Technician Setup",
                    "tap 5", "wait 1", "tap 1", "type 1 Bench", "type 4 7,5", "tap 5", "wait 1", "tap 2", "tap 5", "answer No",
                    "tap 5", "answer Yes", "wait 1"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LC_ALL", null);
            }

            Assert.Contains("entry: \"200\"", run.After("tap 1"));
            Assert.Contains("South, 8 meters", Nth(run, "tap 5", 1));
            Assert.Matches(@"poi \d+ 'Bench' added to device 120", _server.Log);
            Assert.Contains("== < PoiPropertiesPage ==", run.After("answer No"));
            Assert.Matches(@"poi \d+ removed from device 120", _server.Log);
            Assert.Contains("No points of interest found", run.After("answer Yes"));
        }

        // 120 (RSSI -55; server TxPower -59, n 2): the calculator shows the readings and
        // 10^((-59+55)/20) m, captures TxPower and saves it; the calibration takes 25 readings at
        // 3 m, asks before leaving them unsaved and saves their median and mode.
        [Fact]
        public void ProximityAndCalibrationUseTheReadingsAndSaveThem()
        {
            var run = Phone.Run(_server, Workshop(), Near("RSSI Proximity Calculator", "wait 1", "screen", "tap 2", "tool 2", "answer OK",
                "back", "tap 3", "answer BLE Calibration", "wait 1", "pick 2 25", "tap 1", "answer 3 meters", "wait 3", "wait 24",
                "tool 1", "answer No", "tap 5", "answer OK", "wait 1"));

            var calc = run.After("screen");
            Assert.Contains("entry: \"-59\"", calc);
            Assert.Contains("\nRssi:\n-55.0000", calc);
            Assert.Contains("0.631 meters", calc);
            Assert.Contains("1.000 meters", run.After("tap 2"));
            Assert.Contains("device 120 proximity TxPower=-55 N=2", _server.Log);
            var capturing = run.After("wait 3");
            Assert.Contains("Distance:\n3", capturing);
            Assert.Contains("Rssi:\n-55", capturing);
            Assert.Contains("You have unsaved captures", run.After("tool 1"));
            Assert.Contains("toast: RSSI captures saved successfully.", run.After("answer OK"));
            Assert.Contains("\"DeviceIdentifier\":\"504e00000901\",\"Distance\":3,\"Samples\":25,\"MedianRssi\":-55,\"ModeRssi\":-55", _server.Log);
        }
    }
}
