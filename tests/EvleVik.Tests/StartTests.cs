using Xunit;

namespace EvleVik.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly ServerFixture _server;

        public StartTests(ServerFixture server) => _server = server;

        // The start: the launcher creates the MainLauncher activity, which loads the app into
        // TransitionNavigationPage/HomePage; the start-up call brings the server's app message.
        [Fact]
        public void TheAppOpensHomePageAndShowsTheServersMessage()
        {
            var run = Phone.Run(_server, "wait 2", "answer Close", "screen");

            Assert.Contains("Welcome to PelvoNo", run.After(0));
            var home = run.After("screen");
            Assert.Contains("== HomePage ==", home);
            Assert.Contains("button: More devices", home);
        }
    }
}
