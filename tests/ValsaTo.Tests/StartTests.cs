using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>The start: the host boots the real App against the bank server stand-in.</summary>
    public class StartTests
    {
        [Fact]
        public void AppStartsOnLoginPageWithRatesAndEndsWithBack()
        {
            using (var run = new AppRun())
            {
                string screen = run.Screen;
                Assert.Contains("== LoginPage ==", screen);
                Assert.Contains("41.00/ 41.50", screen);          // rates from the server's dataonline.json
                Assert.Contains("Фин телефон", screen);
                run.Host.Back();                                  // closes the floating menu first
                run.Host.Back();
                Assert.True(run.Host.Exited);
            }
        }
    }
}
