using System;
using System.IO;
using System.Linq;
using ValsaTo.Host;
using Xunit;

// The app keeps its state in statics (App.RootPg, ConfigClass, MessagingCenter): one app at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValsaTo.Tests
{
    /// <summary>The real App booted in the host's driver against a fresh bank server stand-in and data folder.</summary>
    public sealed class AppRun : IDisposable
    {
        public HostDriver Host { get; }
        public BankServer.Server Server { get; }
        public BankServer.Client Client(string login = "ivanov") => Server.State.ClientByLogin(login);

        public AppRun()
        {
            Server = BankServer.Server.Start();
            string dir = Path.Combine(Path.GetTempPath(), "valsato-test-" + Guid.NewGuid().ToString("N"));
            Host = HostDriver.Boot(dir, Server);
        }

        /// <summary>Boots and logs in as a user does: phone, password, the SMS code that the phone receives.</summary>
        public static AppRun LoggedIn(string phone = "0501234567", string password = "Passw0rd1")
        {
            var run = new AppRun();
            run.Host.Type("Фин телефон", phone);
            run.Host.Tap("Далее");
            run.Host.Type("Пароль", password);
            run.Host.Tap("Войти");
            Assert.Contains("== StartPage ==", run.Host.Screen());
            return run;
        }

        /// <summary>
        /// Logged in, with the pages' 1.2 s double-tap guard (ConfigClass.waitAfterPush) set to no time:
        /// the driver sends one command at a time and waits for the app anyway. The next boot resets it.
        /// </summary>
        public static AppRun LoggedInWithoutTapGuard()
        {
            var run = LoggedIn();
            DalroNo.ConfigClass.waitAfterPush = 0;
            return run;
        }

        public string Screen => Host.Screen();

        public void Dispose()
        {
            Host.Dispose();
            Server.Stop();
            Assert.Empty(Host.Errors);
        }
    }
}
