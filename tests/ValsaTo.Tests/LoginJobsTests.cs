/*
 * Drives the login screen from end to end. Each test starts a bank server and a host app, either
 * through AppRun or directly with BankServer.Server.Start and HostDriver.Boot. It types into
 * entries and taps items by their visible text, then checks two things: the screen text that Tap,
 * Back and Answer return, and the server's State (sessions, one-time codes, clients and
 * registration requests). Screens are matched by substrings such as "== PageName ==" headers,
 * alert texts and bracketed buttons. A test that builds its own server and host has no AppRun to
 * clean up, so it disposes the host and stops the server itself in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using ValsaTo.Host;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>The jobs of the login screen (jobs.md 1, 2, 3, 6, 7, 9, 62-65, 68) and the rules they rest on.</summary>
    public class LoginJobsTests
    {
        /// <summary>
        /// Each call gives a fresh folder under the system temp path, named with a 32-hex-digit
        /// Guid, so a host booted on it starts with no stored login and shares no state with
        /// another test.
        /// </summary>
        static string NewDataDir() => Path.Combine(Path.GetTempPath(), "valsato-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Returns the digits after "code " in the first "sms to &lt;phone&gt;: code
        /// &lt;digits&gt;" line of a screen, so a screen holding "sms to X: code 123456" gives
        /// "123456". If no line matches, Groups[1].Value is an empty string, not null.
        /// </summary>
        static string SmsCode(string screen) => Regex.Match(screen, @"sms to \S+: code (\d+)").Groups[1].Value;

        /// <summary>Types into the nth entry on the screen (for entries that already show text or stars).</summary>
        static void TypeEntry(HostDriver host, int nth, string value) => host.Type(host.Items.Where(i => i.Kind == "entry").ElementAt(nth).Number.ToString(), value);

        // The phone finds the client and opens the password panel with the greeting.
        [Fact]
        public void PhoneIdentifiesClient()
        {
            // AppRun is disposed when the block ends, and it starts on the login page, where the
            // phone entry is found by its label.
            using (var run = new AppRun())
            {
                // Five digits are too few for a phone, so Далее must raise the wrong-number alert,
                // and OK must dismiss it before the entry is used again.
                run.Host.Type("Фин телефон", "05012");
                Assert.Contains("Номер телефона указан неверно!", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                // After the alert, the same entry is reached by its "+ 38" text instead of its
                // label.
                run.Host.Type("+ 38", "0501234567");
                string screen = run.Host.Tap("Далее");
                Assert.Contains("ИВАНОВ ИВАН ИВАНОВИЧ, Добро пожаловать в RB24!", screen);
                Assert.Contains("(Пароль пользователя)", screen);
                // Once the password panel opens, the phone panel is gone, so its label must no
                // longer appear.
                Assert.DoesNotContain("Фин телефон", screen);
            }
        }

        // First activation by the SMS activation code, then a login with the new password.
        [Fact]
        public void FirstActivationSetsPasswordAndLogsIn()
        {
            using (var run = new AppRun())
            {
                // This client still needs activation, so Далее brings up an alert instead of the
                // password panel.
                run.Host.Type("Фин телефон", "0671112233");
                Assert.Contains("требует активации", run.Host.Tap("Далее"));
                // Dismissing the alert sends the activation code, which the host prints as an sms
                // line that SmsCode reads back.
                string code = SmsCode(run.Host.Tap("OK"));
                run.Host.Type("Код активации", code);
                run.Host.Tap("Далее");
                run.Host.Type("Задайте пароль", "Newpass1");
                run.Host.Type("Повтор пароля", "Newpass1");
                Assert.Contains("Ваша учетная запись активирована", run.Host.Tap("Активировать"));
                var petrenko = run.Client("petrenko");
                // Activation turns isactivate from "1" to "0" and stores the chosen password;
                // ActivationChecksPasswordsAndCode shows the "1" and empty-password state before
                // activation.
                Assert.Equal(("0", "Newpass1"), (petrenko.isactivate, petrenko.password));

                // No SMS code is typed in this login. A host booted through AppRun gets past the
                // SMS step on Войти alone, while the host booted by address in
                // WrongPasswordAndWrongSmsCodeAreRefused needs the code typed.
                run.Host.Tap("OK");
                run.Host.Tap("Далее");
                run.Host.Type("Пароль", "Newpass1");
                string screen = run.Host.Tap("Войти");
                Assert.Contains("== StartPage ==", screen);
                Assert.Contains("PETRO PETRENKO 300.00 UAH", screen);
            }
        }

        // Login with password and SMS code; the stored ticket lets a restarted app in without a new code.
        [Fact]
        public void LoginThenQuickReloginAfterRestart()
        {
            // LoggedIn gives a run that is already past the login, so exactly one session exists
            // from the start.
            using (var run = AppRun.LoggedIn())
            {
                var session = run.Server.State.Sessions.Single();
                Assert.Equal(("active", run.Client().id), (session.state, session.clientid));
                // Only the host is disposed. Its data folder and the server live on, so the stored
                // ticket is still there for the second boot.
                run.Host.Dispose();

                // Booting on the same DataDir against the same server is how the test models an
                // app restart.
                using (var again = HostDriver.Boot(run.Host.DataDir, run.Server))
                {
                    again.Type("Пароль", "Passw0rd1");
                    Assert.Contains("IVAN IVANOV 15,340.50 UAH", again.Tap("Войти"));
                    Assert.Empty(again.Errors);
                }
                // There is still one session and no login one-time code. The relogin reused the
                // ticket's session instead of going through the SMS login.
                Assert.Single(run.Server.State.Sessions);
                Assert.DoesNotContain(run.Server.State.Otps, o => o.purpose == "login");
            }
        }

        // Demo mode from the float menu, after a first "no".
        [Fact]
        public void DemoModeLogsInAsDemoClient()
        {
            using (var run = new AppRun())
            {
                // The first visit to the float menu is cancelled at the demo confirmation, and
                // that must not create a session.
                run.Host.Tap("<f129>");
                run.Host.Tap("Знакомство с RB24");
                run.Host.Tap("Отмена");
                Assert.Empty(run.Server.State.Sessions);

                run.Host.Tap("<f129>");
                Assert.Contains("Вход демоклиента", run.Host.Tap("Знакомство с RB24"));
                string screen = run.Host.Tap("Выполнить");
                Assert.Contains("== StartPage ==", screen);
                Assert.Contains("DEMO CLIENT 25,000.00 UAH", screen);
                // The demo login skips the SMS step, so no sms line may show.
                Assert.DoesNotContain("! sms", screen);
                var session = run.Server.State.Sessions.Single();
                Assert.Equal(("active", run.Client("demorb24").id), (session.state, session.clientid));
            }
        }

        // An unknown phone opens the registration request, which the server keeps.
        [Fact]
        public void UnknownPhoneSendsRegistrationRequest()
        {
            using (var run = new AppRun())
            {
                // No client has this phone, so Далее opens the registration page instead of a
                // password panel.
                run.Host.Type("Фин телефон", "0931234567");
                string screen = run.Host.Tap("Далее");
                Assert.Contains("== InfoRegisterPage ==", screen);
                // The registration page echoes the phone in braces, grouped as 3-3-2-2 digits.
                Assert.Contains("{093 123 45 67}", screen);
                // Sending the request with the surname empty is refused with an alert, which OK
                // closes.
                Assert.Contains("Фамилия пользователя не введена", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Type("Укажите фамилию", "Сидоренко");
                run.Host.Type("Укажите имя", "Олег");
                run.Host.Type("Укажите отчество", "Петрович");
                Assert.Contains("Благодарим за заявку на регистрацию", run.Host.Tap("Далее"));
                Assert.Contains("== LoginPage ==", run.Host.Tap("OK"));
                var q = run.Server.State.InfoRequests.Single();
                // The stored request has the last and first names upper-cased, while the middle
                // name is kept as typed.
                Assert.Equal(("093 123 45 67", "СИДОРЕНКО", "ОЛЕГ", "Петрович"), (q.phone, q.lastname, q.firstname, q.middlename));
            }
        }

        // The exit menu item asks first; "yes" ends the session and returns to the login page.
        [Fact]
        public void ExitAsksThenLogsOut()
        {
            using (var run = AppRun.LoggedIn())
            {
                // Cancelling the exit question keeps both the session and the start page.
                Assert.Contains("Хотите выйти из RB24 ?", run.Host.Tap("Выход и сброс настроек"));
                string screen = run.Host.Tap("Отмена");
                Assert.Contains("== StartPage ==", screen);
                Assert.DoesNotContain("Хотите выйти", screen);
                Assert.Single(run.Server.State.Sessions);

                run.Host.Tap("Выход и сброс настроек");
                // Confirming removes the only session and goes back to the login page.
                Assert.Contains("== LoginPage ==", run.Host.Tap("Выполнить"));
                Assert.Empty(run.Server.State.Sessions);
                Assert.Contains("Фин телефон", run.Host.Tap("Изменить пользователя"));

                // Another client in the same run gets a start page of their own.
                run.Host.Type("Фин телефон", "0991234500");
                // This phone is shared by two clients, so the next panel asks for a login before
                // the password.
                run.Host.Tap("Далее");
                run.Host.Type("Ваш логин", "bondar");
                run.Host.Tap("Далее");
                run.Host.Type("Пароль пользователя", "Passw0rd5");
                string start = run.Host.Tap("Войти");
                Assert.Contains("== StartPage ==", start);
                // This client has no cards, so the start page shows the no-cards text and a link
                // to accounts instead of the first client's card data.
                Assert.Contains("Данные о картах отсутствуют", start);
                Assert.Contains("[Перейти к счетам]", start);
                Assert.DoesNotContain("IVAN IVANOV", start);
                // The rates strip must show exactly once on this client's start page.
                Assert.Single(Regex.Matches(start, "41.00/ 41.50"));
            }
        }

        // The rates strip on the login page opens the rates page.
        [Fact]
        public void RatesStripOpensCurrencyRates()
        {
            using (var run = new AppRun())
            {
                // The strip is tapped by its EUR buy/sell text, yet the rates page lists the USD,
                // EUR and EUR/USD rows.
                string screen = run.Host.Tap("44.50/ 45.20");
                Assert.Contains("== CurrencyRatePage ==", screen);
                Assert.Contains("Покупка 41.00 Продажа 41.50 Курс НБУ 41.20 USD", screen);
                Assert.Contains("Покупка 44.50 Продажа 45.20 Курс НБУ 44.80 EUR", screen);
                Assert.Contains("Покупка 1.080 Продажа 1.095 Курс НБУ EUR/USD", screen);
                Assert.Contains("== LoginPage ==", run.Host.Back());
            }
        }

        // The branch/ATM map pages from the login page (the header switches them), then the lists and a branch's details from the menu.
        [Fact]
        public void BranchesAndAtmsListsAndMaps()
        {
            using (var run = new AppRun())
            {
                run.Host.Tap("<f129>");
                string screen = run.Host.Tap("Отделения и банкоматы банка");
                Assert.Contains("[К банкоматам]", screen);
                // The map is a web page with a query string, and its header button switches
                // between branches and ATMs.
                Assert.Contains("/currency/divisions.html?", screen);
                screen = run.Host.Tap("К банкоматам");
                Assert.Contains("[К отделениям]", screen);
                Assert.Contains("/currency/bankomats.html?", screen);
                // Back leaves the maps and returns to the login page, where the phone entry is
                // used next.
                run.Host.Back();

                run.Host.Type("Фин телефон", "0501234567");
                run.Host.Tap("Далее");
                run.Host.Type("Пароль", "Passw0rd1");
                run.Host.Tap("Войти");
                run.Host.Tap("Меню");
                screen = run.Host.Tap("Отделение банка");
                Assert.Contains("> Отделение №1 Киев ул. Крещатик, 1", screen);
                Assert.Contains("> Отделение №2 Львов пл. Рынок, 10", screen);
                // Tapping a branch opens its details, which are checked through Items because the
                // city shows as a plain label.
                run.Host.Tap("Отделение №2");
                Assert.Contains(run.Host.Items, i => i.Kind == "label" && i.Text == "Львов");
                run.Host.Back();
                // The first Back leaves the details and the second leaves the list, which brings
                // back the start page where Меню is.
                run.Host.Back();
                run.Host.Tap("Меню");
                screen = run.Host.Tap("Банкоматы");
                Assert.Contains("> Киев ул. Крещатик, 1 Банкомат №101", screen);
                Assert.Contains("> Львов пл. Рынок, 10 Банкомат №201", screen);
            }
        }

        // The contact center sheet opens Telegram or dials the call center.
        [Fact]
        public void ContactCenterOpensTelegramOrDials()
        {
            // Console output is redirected to catch the host's "open" and "call" lines. The
            // finally block puts the original writer back even when an assertion fails.
            var console = Console.Out;
            var seen = new StringWriter();
            Console.SetOut(seen);
            try
            {
                using (var run = new AppRun())
                {
                    string sheet = run.Host.Tap("<f4ad>");
                    Assert.Contains("== choose: Как связаться ==", sheet);
                    Assert.Contains("[Viber]", sheet);
                    // Telegram and the call-center number each close the sheet, so it is opened
                    // again before each later choice.
                    run.Host.Tap("Telegram");
                    run.Host.Tap("<f4ad>");
                    run.Host.Tap("0 800 000 000");
                    run.Host.Tap("<f4ad>");
                    Assert.Contains("== LoginPage ==", run.Host.Tap("Отмена"));
                }
            }
            finally { Console.SetOut(console); }
            // These checks run after the app is disposed and the console is restored, against
            // everything the sheet printed.
            Assert.Contains("open https://t.me/examplebank_onlinebot", seen.ToString());
            Assert.Contains("call 0 800 000 000", seen.ToString());
        }

        // The footer links open the privacy policy and the public offer pages.
        [Fact]
        public void PolicyAndPublicOfferPagesOpen()
        {
            using (var run = new AppRun())
            {
                string screen = run.Host.Tap("Политика конфиденциальности");
                Assert.Contains("[Политика конфиденциальности]", screen);
                // The privacy page's address is built on the test server's BaseAddress and carries
                // a query string.
                Assert.Contains(run.Server.BaseAddress + "/currency/PrivacyPolicyRB24_RU.html?", screen);
                run.Host.Back();
                screen = run.Host.Tap("Публичный договор");
                // The public offer page's web item holds its address, which has no query string.
                string url = Regex.Match(screen, @"<web (\S+)>").Groups[1].Value;
                Assert.Equal(run.Server.BaseAddress + "/currency/public.html", url);
                // The address is fetched for real to show that the test server serves the offer
                // page.
                using (var http = new HttpClient())
                    Assert.Contains("<h1>Публичный договор</h1>", http.GetStringAsync(url).Result);
            }
        }

        // The float menu shows the display parameters.
        [Fact]
        public void DisplayParametersAlert()
        {
            using (var run = new AppRun())
            {
                run.Host.Tap("<f129>");
                string screen = run.Host.Tap("Параметры дисплея");
                Assert.Contains("== alert: DISPLAY DATA ==", screen);
                // These are the fixed display figures the host reports.
                Assert.Contains("screenWidthReal=1080 screenHeightReal=1920 screenWidth=360 screenHeight=640 screenD2X=1", screen);
                Assert.Contains("DisplayMetricsDensity=3 DisplayMetricsYdpi=480 DisplayMetricsXdpi=480 fontScale=1", screen);
                // Answer closes the alert and brings back the login page.
                Assert.Contains("== LoginPage ==", run.Host.Answer("OK"));
            }
        }

        // Phone lookup branches: a blocked client is refused; a phone shared by two clients asks for the login.
        [Fact]
        public void BlockedClientRefusedAndSharedPhoneAsksLogin()
        {
            using (var run = new AppRun())
            {
                // This phone belongs to a blocked client, who is refused before any password
                // panel.
                run.Host.Type("Фин телефон", "0631110000");
                Assert.Contains("Ваша учетная запись заблокирована", run.Host.Tap("Далее"));
                run.Host.Tap("OK");

                run.Host.Type("+ 38", "0991234500");
                Assert.Contains("(Ваш логин)", run.Host.Tap("Далее"));
                // With a login given, the shared phone resolves to one client, whose greeting
                // names her.
                run.Host.Type("Ваш логин", "bondarova");
                Assert.Contains("БОНДАРЬ ОКСАНА ПЕТРОВНА, Добро пожаловать в RB24!", run.Host.Tap("Далее"));
            }
        }

        // Login rules: an empty or wrong password is refused; an empty or wrong SMS code is refused and the right one still works.
        [Fact]
        public void WrongPasswordAndWrongSmsCodeAreRefused()
        {
            // The test builds its own server so that it can hook SmsSent.
            var server = BankServer.Server.Start();
            string code = null;
            // The handler keeps the last code sent. Because this host types no code by itself,
            // this is the only way for the test to learn the right one.
            server.SmsSent += (phone, c) => code = c;
            var host = HostDriver.Boot(NewDataDir(), server.BaseAddress);   // no SMS retriever delivery: the user types the code
            try
            {
                host.Type("Фин телефон", "0501234567");
                host.Tap("Далее");
                // Войти with an empty password is refused on the client side before any session
                // exists.
                Assert.Contains("Пароль пользователя не введен", host.Tap("Войти"));
                host.Tap("OK");
                host.Type("Пароль", "Passw0rd2");
                Assert.Contains("Неверный логин или пароль", host.Tap("Войти"));
                host.Tap("OK");
                // Neither refusal may leave a session behind.
                Assert.Empty(server.State.Sessions);

                // The password entry is now reached by the greeting text instead of "Пароль".
                host.Type("Добро пожаловать", "Passw0rd1");
                // The right password moves the login to the SMS step, and the code is sent to the
                // SmsSent handler.
                host.Tap("Войти");
                // Войти with no code typed is refused.
                Assert.Contains("Код подтверждения не введен", host.Tap("Войти"));
                host.Tap("OK");
                host.Type("Введите СМС-код", "000000");
                Assert.Contains("Неверный код подтверждения", host.Tap("Войти"));
                host.Tap("OK");
                // A wrong code leaves the one session in the "sms" state instead of ending it.
                Assert.Equal("sms", server.State.Sessions.Single().state);

                // The code entry already shows the wrong code, so it is reached by position.
                TypeEntry(host, 0, code);
                Assert.Contains("== StartPage ==", host.Tap("Войти"));
                Assert.Equal("active", server.State.Sessions.Single().state);
                Assert.Empty(host.Errors);
            }
            finally
            {
                // The host is disposed before the server stops.
                host.Dispose();
                server.Stop();
            }
        }

        // Activation rules: the new password must be repeated and Latin; a wrong activation code leaves the client unactivated.
        [Fact]
        public void ActivationChecksPasswordsAndCode()
        {
            using (var run = new AppRun())
            {
                run.Host.Type("Фин телефон", "0671112233");
                run.Host.Tap("Далее");
                run.Host.Tap("OK");
                // A wrong activation code still gets past Далее; it is only checked on
                // Активировать, after the password checks.
                run.Host.Type("Код активации", "000000");
                run.Host.Tap("Далее");
                run.Host.Type("Задайте пароль", "Newpass1");
                run.Host.Type("Повтор пароля", "Newpass2");
                Assert.Contains("Пароль и подтверждение пароля не совпадают", run.Host.Tap("Активировать"));
                run.Host.Tap("OK");
                // Both entries already hold text, so they are reached by position: 0 is the new
                // password and 1 is the repeat.
                TypeEntry(run.Host, 0, "Пароль1");
                TypeEntry(run.Host, 1, "Пароль1");
                Assert.Contains("Пароль может содержать только латинские буквы и цифры", run.Host.Tap("Активировать"));
                run.Host.Tap("OK");
                TypeEntry(run.Host, 0, "Newpass1");
                TypeEntry(run.Host, 1, "Newpass1");
                Assert.Contains("Неверный код активации", run.Host.Tap("Активировать"));
                var petrenko = run.Client("petrenko");
                // After the failures the client stays unactivated, with isactivate "1" and an
                // empty password.
                Assert.Equal(("1", ""), (petrenko.isactivate, petrenko.password));
            }
        }

        // Login branch: a stored ticket the server no longer knows falls back to the full login with an SMS code.
        [Fact]
        public void StaleTicketFallsBackToSmsLogin()
        {
            string dir;
            // Only the data folder is kept. It outlives the disposal of the logged-in run and its
            // server.
            using (var run = AppRun.LoggedIn())
                dir = run.Host.DataDir;
            // A freshly started server does not know the stored ticket.
            var server = BankServer.Server.Start();   // a restarted bank server: the old session is gone
            try
            {
                using (var host = HostDriver.Boot(dir, server))
                {
                    host.Type("Пароль", "Passw0rd1");
                    string screen = host.Tap("Войти");
                    // The unknown ticket leads to a full login: an sms line shows, and the same
                    // tap reaches the start page because this host booted on a server gets past
                    // the SMS step by itself.
                    Assert.Contains("! sms to +380501234567", screen);
                    Assert.Contains("== StartPage ==", screen);
                    Assert.Equal("active", server.State.Sessions.Single().state);
                    Assert.Empty(host.Errors);
                }
            }
            finally { server.Stop(); }
        }
    }
}
