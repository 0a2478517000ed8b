using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvleVik.Tests
{
    // BLE jobs on the simulated adapter: the peripherals of the device file, the server's records for them.
    [Collection("app")]
    public class BleTests
    {
        readonly ServerFixture _server;

        public BleTests(ServerFixture server) => _server = server;

        // HomePage after the start, as the administrator.
        static readonly string[] Admin = new[] { "wait 2", "answer Close" }.Concat(Phone.BecomeAdmin("admin")).ToArray();

        static string[] AsAdmin(params string[] commands) => Admin.Concat(commands).ToArray();

        static JObject Peripheral(JObject device, string name) =>
            device["peripherals"].OfType<JObject>().First(p => (string)p["name"] == name);

        // What the run printed from the command at this index on.
        static string From(Transcript run, int command) => string.Join("\n> ", run.Blocks.Skip(command + 1));

        static void InOrder(string text, params string[] parts)
        {
            var at = parts.Select(p => text.IndexOf(p, StringComparison.Ordinal)).ToArray();
            Assert.True(at.All(i => i >= 0) && at.SequenceEqual(at.OrderBy(i => i)), text);
        }

        // The scan fills Near devices in discovery order with BleDeviceFactory's types (the unknown
        // Kontakt BLE stays out); the traffic light's RSSI is scaled by its calibration; the mode
        // filter holds the usual RSSI while a new one comes in; a peripheral gone silent drops off.
        [Fact]
        public void NearDevicesFollowTheScan()
        {
            var run = Phone.Run(_server, AsAdmin("tap 1", "wait 2", "edit peripherals[0].rssi=-70", "edit peripherals[3]=",
                "wait 2", "screen", "wait 16", "screen"));

            var list = run.After(Admin.Length + 2);
            InOrder(list, "CH-1001 | CallHear | Pharmacy call button | ID: 1001",
                "T0-2001 | TrafficLight | Jaffa / King George crossing | ID: 2001 | Rssi: | -74 | (120%)",
                "PelvoNo | PelvoNo | Jaffa St 23 entrance door | ID: 504e00000301",
                "PTR600 | Ptr600 | Bus stop Jaffa / Strauss | ID: 503600000401",
                "SH300-01 | Sh300 | SH300-01", "(iBeacon) | Kontakt | Museum hall beacon | ID: 100.7");
            Assert.DoesNotContain("Kontakt | Unknown", list);
            Assert.Contains("CH-1001 | CallHear | Pharmacy call button | ID: 1001 | Rssi: | -70 | Filtered Rssi: | -58 |",
                run.After(Admin.Length + 5));
            var later = run.After(Admin.Length + 7);
            Assert.DoesNotContain("PTR600", later);
            InOrder(later, "CH-1001", "T0-2001", "PelvoNo", "SH300-01", "(iBeacon)");
        }

        // A command pauses the scan until it ends (the PelvoNo lacks the characteristic, so the beep
        // times out); a command that fails before pausing, or a stop of the adapter meanwhile, must
        // not leave the next command's scan running.
        [Fact]
        public void TheScanPausesWhileACommandRuns()
        {
            var run = Phone.Run(_server, device => Peripheral(device, "PelvoNo")["characteristics"] = new JArray(),
                AsAdmin("tap 1", "wait 1", "tap 9", "answer Beep", "tap 3", "answer Change Password", "tap 4", "tool 2",
                    "tap 7", "edit bluetooth=PoweredOff", "wait 2", "edit bluetooth=PoweredOn", "wait 4", "tap 9", "answer Beep", "tool 2",
                    "wait 16", "screen"));

            var n = Admin.Length;
            Assert.Contains("toast: Command failed", run.After(n + 6));
            Assert.Contains("button: Paused (disabled)", run.After(n + 7));
            Assert.Contains("button: BLE is PoweredOff", run.After(n + 10));
            Assert.Contains("button: Paused (disabled)", run.After(n + 15));
            Assert.Contains("button: Stop Scanning", run.After(n + 17));
            Assert.DoesNotContain("BLE write PelvoNo", run.Text);
        }

        // Near devices: a tap makes the device current and goes back to HomePage, whose buttons
        // now describe, play and command the chosen device.
        [Fact]
        public void ChoosingANearDeviceBringsItsButtonsHome()
        {
            var run = Phone.Run(_server, "wait 2", "answer Close", "wait 2", "tap 1", "select 2", "tap 3", "tap 2", "wait 1");

            Assert.Contains("toast: Jaffa / King George crossing", run.After(4));
            Assert.Contains("== HomePage ==", run.After(4));
            Assert.Contains("toast: Request crossing", run.After(5));
            Assert.Contains("playing ", run.After(6));
            Assert.Contains("BLE write T0-2001 7c6b5200-a007-b001-c003-0709147c6b52 d2040100000001", run.After(6) + run.After(7));
        }

        // HomePage on the CallHear: button 1 plays its English audio (another has no language),
        // rings the door bell and dials after the leave-app confirmation; button 2 opens the door
        // (no PIN: "0000"); button 3 has nothing to do.
        [Fact]
        public void HomeButtonsPlayDialAndCommandTheCurrentDevice()
        {
            var run = Phone.Run(_server, "wait 2", "answer Close", "wait 2", "tap 2", "answer Continue", "wait 2", "tap 4", "wait 1", "tap 5");

            var button1 = run.After(3);
            Assert.Contains("playing ", button1);
            Assert.Contains("== alert: Leaving PelvoNo ==", button1);
            Assert.Contains("open: tel:+972-2-555-0102", run.After(4));
            Assert.Contains("BLE write CH-1001 7c6b5200-a007-b001-c003-0709147c6b52 d20402", run.After(4) + run.After(5));
            Assert.Contains("BLE write CH-1001 7c6b5200-a007-b001-c003-0709147c6b52 d204010000000a", run.After(6) + run.After(7));
            Assert.Contains("toast: Button command is empty", run.After(8));
        }

        // A CallHear whose name marks a password: button 2 goes to PasswordPage, whose Done sends the
        // door command with the typed PIN (none when empty; a wrong length fails before sending).
        // The PIN and auto-connect are stored: when the device comes back and is chosen, the door
        // opens with the stored PIN.
        [Fact]
        public void APasswordProtectedButtonSendsWithThePassword()
        {
            var run = Phone.Run(_server, device =>
                {
                    Peripheral(device, "CH-1001")["localName"] = "CHF1001";
                    Peripheral(device, "CH-1001")["name"] = "CHF1001";
                },
                "wait 2", "answer Close", "wait 2", "tap 4", "tap 3", "wait 1",
                "tap 4", "type 1 1234", "toggle 2", "tap 3", "wait 1",
                "tap 4", "type 1 12", "tap 3", "wait 4", "tap 1", "select 6", "wait 1");

            const string door = "BLE write CHF1001 7c6b5200-a007-b001-c003-0709147c6b52 ";
            Assert.Contains("== < PasswordPage ==", run.After(3));
            Assert.Contains(door + "d20401000a\n", run.After(4) + run.After(5));
            Assert.Contains(door + "d204011234000a", run.After(9) + run.After(10));
            Assert.Contains("toast: Command failed", run.After(13));
            Assert.Contains("== HomePage ==", run.After(13));
            Assert.Contains(door + "d204011234000a", run.After(16) + run.After(17));
        }

        // The admin "Try Me" sheet on the CallHear: each command's frame goes out and "Command
        // executed" is shown; the change goes through PasswordPopup; enabling and resetting are
        // confirmed; disabling a device without a password is refused. The BLE log shows the
        // commands, and Clear empties it. The request log records the change without the password.
        [Fact]
        public void TryMeSendsTheCallHearCommandsAndTheBleLogShowsThem()
        {
            var n = Admin.Length;
            var log = _server.Log.Length;
            var run = Phone.Run(_server, AsAdmin("tap 1", "wait 1",
                "tap 3", "answer Button-1 (Door Bell)", "wait 1", "tap 3", "answer Button-2 (Door Open)", "wait 1",
                "tap 3", "answer Change Password", "type 1 1234", "type 2 5678", "tap 4", "wait 1",
                "tap 3", "answer Enable Password", "answer OK", "wait 1", "tap 3", "answer Disable Password", "answer Close",
                "tap 3", "answer Reset passwords", "answer Reset", "wait 1",
                "tap 3", "answer Convert to Traffic-Light", "answer Yes", "wait 1",
                "back", "tool 2", "answer BLE Log", "tap 1"));

            const string ch = "BLE write CH-1001 7c6b5200-a007-b001-c003-0709147c6b52 ";
            InOrder(From(run, n), ch + "d20402\n", "toast: Command executed", ch + "d204010000000a", ch + "d2040512345678",
                "== alert: Enable Password ==", ch + "d20403\n", "Password protection is already disabled.",
                "PIN1: 1234\nPIN2: 5678", ch + "d20406\n", "Call-Hear to Traffic-Light", ch + "d204075430");
            Assert.Contains("== popup: PasswordPopup ==", run.After(n + 9));
            Assert.DoesNotContain("BLE write", run.After(n + 19) + run.After(n + 20));
            InOrder(run.After(n + 31), "ChangeDeviceType[", "Reset Passwords[", "Change Password[", "Door Bell[", "Start continuous scanning");
            Assert.DoesNotContain("Door Bell[", run.After(n + 32));
            Assert.Contains("log-requests: {\"ServiceApi\":109,\"DevIdentity\":\"1001\",\"UserName\":\"admin\",\"ParamN\":null,\"ParamS\":\"\"}",
                _server.Log.Substring(log));
        }

        // A command whose notifications can't be enabled (this SH300 lacks notify) fails like any
        // other: the page's beep buttons come back, and the app goes on.
        [Fact]
        public void ACommandWhoseNotificationsFailEndsAsFailed()
        {
            var run = Phone.Run(_server, device => Peripheral(device, "SH300-01")["characteristics"][1]["properties"] = new JArray("read"),
                AsAdmin("tap 1", "wait 1", "tap 15", "answer SH300 Control Page", "wait 2", "tap 2", "wait 3"));

            var n = Admin.Length;
            Assert.Contains("[2] button: External beep (disabled)", run.After(n + 5));
            Assert.Contains("[2] button: External beep\n", run.After(n + 6));
        }

        // The Try Me sheets of the traffic light (short and long pulse, conversion), the PelvoNo
        // (beep, stop playing) and the SH300, whose page shows its advertisement and sends the beep
        // and TX power frames.
        [Fact]
        public void TryMeSendsTrafficLightPelvoNoAndSh300Commands()
        {
            var n = Admin.Length;
            var run = Phone.Run(_server, AsAdmin("tap 1", "wait 1",
                "tap 6", "answer Button-1 (short pulse)", "wait 1", "tap 6", "answer Increase Volume (long pulse)", "wait 1",
                "tap 6", "answer Convert to Call-Hear", "answer Yes", "wait 1",
                "tap 9", "answer Beep", "wait 1", "tap 9", "answer Stop Playing", "wait 1",
                "tap 15", "answer SH300 Control Page", "wait 2", "type 1 5", "tap 2", "wait 1",
                "tool 2", "answer Set TxPower: -4 (0xFC)", "wait 1"));

            const string light = "BLE write T0-2001 7c6b5200-a007-b001-c003-0709147c6b52 ";
            const string pelvoNo = "BLE write PelvoNo 00001c01-d102-11e1-9b23-000efb0000a5 ";
            const string sh300 = "BLE write SH300-01 6e400002-b5a3-f393-e0a9-e50e24dcca9e ";
            InOrder(From(run, n + 2), light + "d2040100000001", light + "d2040100000003", light + "d204074348",
                pelvoNo + "83\n", pelvoNo + "60\n", sh300 + "0000010b05", "toast: Notify: 00-00-01-0B-05", sh300 + "00000bfc");
            Assert.Contains("Line\n1\nDirection\n0\nCar\n2\n", run.After(n + 20));
            Assert.Contains("Next stop\n10\n", run.After(n + 20));
        }

        // The PelvoNo is GPS-monitored (50 m around it): the phone stands 15 m away, and once it has
        // stayed inside for 2.5 s the next fix makes the PelvoNo current, over the CallHear.
        [Fact]
        public void GpsMonitorMakesTheMonitoredDeviceCurrent()
        {
            var run = Phone.Run(_server, "wait 2", "answer Close", "wait 3", "edit location.latitude=31.77842", "wait 2");

            Assert.Contains("toast: Pharmacy call button", run.After(0) + run.After(1) + run.After(2));
            Assert.Contains("toast: Jaffa St 23 entrance door", run.After(4));
        }
    }
}
