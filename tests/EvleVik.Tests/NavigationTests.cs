using Xunit;

namespace EvleVik.Tests
{
    // The app's wiring through Prism: pages by name, relative and "../" navigation, back, popups.
    [Collection("app")]
    public class NavigationTests
    {
        readonly ServerFixture _server;

        public NavigationTests(ServerFixture server) => _server = server;

        // The menu opens Settings as "../SettingsPage": the menu is popped first, so back from
        // Settings returns to HomePage with its view model still bound.
        [Fact]
        public void SettingsFromTheMenuReplacesTheMenuAndBackReturnsHome()
        {
            var run = Phone.Run(_server, "wait 2", "answer Close", "tool 1", "tap 2", "back");

            Assert.Contains("== < AppMenuPage ==", run.After("tool 1"));
            var settings = run.After("tap 2");
            Assert.Contains("== < SettingsPage ==", settings);
            Assert.Contains("picker Select unit of measure: Kilometers", settings);
            Assert.Contains("== HomePage ==", run.After("back"));
        }

        // A popup goes onto the popup stack over the tabbed page and back takes it off.
        [Fact]
        public void ThePreferencesPopupOpensOverNearDevicesAndBackClosesIt()
        {
            var run = Phone.Run(_server, "wait 2", "answer Close", "tap 1", "tool 2", "back");

            Assert.Contains("tabs: [1] Far devices  [2] Near devices*", run.After("tap 1"));
            Assert.Contains("== popup: NearDevicesPrefPopup ==", run.After("tool 2"));
            var back = run.After("back");
            Assert.DoesNotContain("popup:", back);
            Assert.Contains("== < More devices ==", back);
        }
    }
}
