/*
 * Drives the real app through HostDriver screens to check client messages, the document upload,
 * the settings page and quick login by PIN or fingerprint. Each test checks both the screen text
 * the host returns and the client record kept by the server. Each test starts from AppRun.LoggedIn
 * and taps or types by visible label. Entries that already hold text or stars are reached by
 * position through TypeEntry instead. A restart is modelled by disposing the host and booting a
 * new HostDriver on the same DataDir and Server, so device data and server sessions carry over.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using ValsaTo.Host;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>Client messages, document photos, the settings page and quick login by PIN or fingerprint (jobs.md 60, 61, 66, 4, 5).</summary>
    public class SettingsJobsTests
    {
        /// <summary>
        /// Takes the digits after the first "sms to ...: code" marker in the screen text, e.g. "sms
        /// to X: code 482913" gives "482913"; if no such marker is present, the group is unmatched
        /// and the result is an empty string.
        /// </summary>
        static string SmsCode(string screen) => Regex.Match(screen, @"sms to \S+: code (\d+)").Groups[1].Value;

        /// <summary>Types into the nth entry on the screen (for entries that already show text or stars).</summary>
        static void TypeEntry(HostDriver host, int nth, string value) => host.Type(host.Items.Where(i => i.Kind == "entry").ElementAt(nth).Number.ToString(), value);

        /// <summary>
        /// Types the same PIN twice and saves it. The dialog must mention the PIN before OK closes
        /// it, so a refused PIN fails the calling test here and not later.
        /// </summary>
        static void SetPin(HostDriver host, string pin)
        {
            host.Type("Введите ПІН-код RB24", pin);
            host.Type("Повторите ПІН-код RB24", pin);
            Assert.Contains("ПИН-код RB24", host.Tap("ПИН"));
            host.Tap("OK");
        }

        /// <summary>
        /// Runs a whole password change on the settings page: the three password entries, then the
        /// code read from the screen that the change button returns, then confirmation. A wrong old
        /// password leaves no code to read, so the confirm assertion fails.
        /// </summary>
        static void ChangePassword(HostDriver host, string oldPassword, string newPassword)
        {
            host.Type("Текущий пароль", oldPassword);
            host.Type("Задайте пароль", newPassword);
            host.Type("Повтор пароля", newPassword);
            string code = SmsCode(host.Tap("Смена пароля"));
            host.Type("Введите СМС-код", code);
            Assert.Contains("Действие выполнено", host.Tap("Подтвердить"));
            host.Tap("OK");
        }

        /// <summary>A sensor that refuses the finger.</summary>
        sealed class RefusingSensor : IFingerprint
        {
            /// <summary>
            /// Reporting the sensor as available makes the app go on to ask for a finger; the
            /// answer is then always a failed authentication rather than an exception.
            /// </summary>
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(true);
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config) => Task.FromResult(new FingerprintAuthenticationResult { Authenticated = false });
        }

        // The inbox from the menu's envelope; opening a message shows its body and marks it read, as the refreshed list shows.
        [Fact]
        public void MessagesOpenAndAreMarkedRead()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Меню");
                // The screen returned by the envelope tap is the inbox; its count of 3 includes
                // the message that was already read.
                string screen = run.Host.Tap("<f0e0>");
                Assert.Contains("Выбрано сообщений (3)", screen);
                // The glyph after a title changes with its state: Новые тарифы shows <f055> before
                // it is opened and <f058> after, the same glyph the already-read statement message
                // shows here.
                Assert.Contains("01.02.2024 Новые тарифы <f055>", screen);
                Assert.Contains("15.01.2024 Выписка готова <f058>", screen);
                // Opening a row returns its body text; Back is needed before the next row can be
                // tapped by its title.
                Assert.Contains("С 1 марта меняются тарифы на переводы.", run.Host.Tap("Новые тарифы"));
                run.Host.Back();
                Assert.Contains("Пожалуйста, отправьте фото паспорта", run.Host.Tap("Обновите документы"));
                // Checked on the server record rather than the screen: after the two unread
                // messages are opened, every message has a non-empty read field.
                Assert.All(run.Client().messages, m => Assert.NotEqual("", m.read));

                run.Host.Back();
                // Swiping down on the first row returns the refreshed list, whose glyphs must now
                // show both opened messages as read.
                screen = run.Host.Swipe(run.Host.Items.First(i => i.Kind == "row").Number.ToString(), "down");
                Assert.Contains("01.02.2024 Новые тарифы <f058>", screen);
                Assert.Contains("20.02.2024 Обновите документы <f058>", screen);
            }
        }

        // Two photos and the form (first with required fields left empty, a comment in Cyrillic), sent with one photo missing; the next load shows them.
        [Fact]
        public void DocumentPhotosAndFormAreSent()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Отправка документов");
                run.Host.Tap("Начать сканирование");
                // Each photo makes the host print a "! camera" line in the returned screen.
                Assert.Contains("! camera", run.Host.Tap("Сделать фото"));
                run.Host.Tap("Далее");
                run.Host.Tap("Сделать фото");
                run.Host.Tap("Далее");
                // This Далее passes the third photo step without a photo, so image 3 is never sent
                // and the missing-image warning appears later.
                run.Host.Tap("Далее");
                // The e-mail entry is still empty, so it is found by its placeholder text.
                run.Host.Type("name@example.com", "ivanov@mail.example");
                // The comment entry has no label of its own: SkipWhile starts at the "Комментарий"
                // label and ElementAt(1) takes the item right after it.
                run.Host.Type(run.Host.Items.SkipWhile(i => i.Text != "Комментарий").ElementAt(1).Number.ToString(), "Паспорт обновлен");
                string screen = run.Host.Tap("Отправить данные");
                Assert.Contains("Заполните на форме поля", screen);
                // Searching only from "Заполните" on proves that the consent field is named inside
                // the warning itself, not merely somewhere else on the page.
                Assert.Contains("Согласие на обработку данных", screen.Substring(screen.IndexOf("Заполните")));
                run.Host.Tap("OK");
                // Index 1 in the first picker is what the sent form records as employment=2 and
                // what the reloaded page shows as Предприниматель.
                run.Host.Pick(run.Host.Items.First(i => i.Kind == "picker").Number.ToString(), 1);
                run.Host.Tap("<f0c8>");
                // With the form now accepted, sending still warns about the skipped photo;
                // Выполнить sends the package anyway.
                Assert.Contains("В пакете отсутствуют некоторые изображения", run.Host.Tap("Отправить данные"));
                Assert.Contains("Действие выполнено", run.Host.Tap("Выполнить"));

                var got = run.Client().images;
                // The ids are sorted because arrival order isn't asserted: 1 and 2 are the photos,
                // 4 is the form, and 3 is absent.
                Assert.Equal(new[] { "1", "2", "4" }, got.Select(d => d.imageid).OrderBy(x => x));
                Assert.All(got, d => Assert.Equal(("Иванов Иван Иванович", "2345678901"), (d.clientfio, d.clientinn)));
                // The form arrives as base64 of windows-1251 bytes with one "data key=value" line
                // per field, so it is decoded the same way before the text checks.
                string form = Encoding.GetEncoding("windows-1251").GetString(Convert.FromBase64String(got.Single(d => d.imageid == "4").content));
                Assert.Contains("data email=ivanov@mail.example\n", form);
                Assert.Contains("data comment=Паспорт обновлен\n", form);
                Assert.Contains("data employment=2\n", form);

                // OK returns to the start page; opening the section again shows what the server
                // now holds, including the received status.
                Assert.Contains("== StartPage ==", run.Host.Tap("OK"));
                run.Host.Tap("Отправка документов");
                Assert.Contains("Получено банком", run.Host.Tap("Начать сканирование"));
                run.Host.Tap("Далее");
                run.Host.Tap("Далее");
                // The third Далее reaches the form again, and its entries show the values sent
                // earlier.
                screen = run.Host.Tap("Далее");
                Assert.Contains("{ivanov@mail.example}", screen);
                Assert.Contains("{Паспорт обновлен}", screen);
                Assert.Contains("= Предприниматель", screen);
            }
        }

        // The password change from the settings page, confirmed by the SMS code (a wrong one first); the next login needs the new password.
        [Fact]
        public void PasswordChangeIsTheNextLoginsPassword()
        {
            using (var run = AppRun.LoggedIn())
            {
                string screen = run.Host.Tap("Персональные настройки");
                Assert.Contains("== UserInfoPage ==", screen);
                Assert.Contains("Иванов Иван Иванович", screen);
                run.Host.Type("Текущий пароль", "Passw0rd1");
                run.Host.Type("Задайте пароль", "NewPass22");
                // The repeat differs on purpose so that the phone's own match check fires before
                // any code is sent.
                run.Host.Type("Повтор пароля", "NewPass23");
                Assert.Contains("Пароль и подтверждение пароля не совпадают", run.Host.Tap("Смена пароля"));
                run.Host.Tap("OK");
                // Entry 3 is the repeat field, since entries 1 to 3 are the three password
                // entries, as in SettingsRefuseBadPinAndPassword. It now holds text, so it is
                // reached by position.
                TypeEntry(run.Host, 3, "NewPass22");
                string code = SmsCode(run.Host.Tap("Смена пароля"));
                // Chooses a code that can't match the one sent: "111111" if the sent code is
                // "000000", otherwise "000000".
                run.Host.Type("Введите СМС-код", code == "000000" ? "111111" : "000000");
                Assert.Contains("Неверный код подтверждения", run.Host.Tap("Подтвердить"));
                run.Host.Tap("OK");
                // A wrong code must leave the server's stored password unchanged.
                Assert.Equal("Passw0rd1", run.Client().password);
                // Entry 4 is the SMS-code field, which still holds the wrong code.
                TypeEntry(run.Host, 4, code);
                Assert.Contains("Действие выполнено", run.Host.Tap("Подтвердить"));
                Assert.Equal("NewPass22", run.Client().password);
                // Disposing the host ends this app run; booting again on the same DataDir and
                // Server acts as a restart with device data kept.
                run.Host.Dispose();

                using (var again = HostDriver.Boot(run.Host.DataDir, run.Server))
                {
                    again.Type("Пароль", "Passw0rd1");
                    // After the restart the old password is refused.
                    Assert.Contains("Неверный логин или пароль", again.Tap("Войти"));
                    again.Tap("OK");
                    // Entry 0 is the login page's password entry, which now holds the refused
                    // text.
                    TypeEntry(again, 0, "NewPass22");
                    Assert.Contains("IVAN IVANOV 15,340.50 UAH", again.Tap("Войти"));
                    Assert.Empty(again.Errors);
                }
            }
        }

        // A PIN set in the settings opens the restarted app (a wrong PIN first), with no new SMS code.
        [Fact]
        public void PinFromSettingsOpensTheApp()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Персональные настройки");
                SetPin(run.Host, "1234");
                run.Host.Dispose();

                using (var again = HostDriver.Boot(run.Host.DataDir, run.Server))
                {
                    // A saved PIN makes the restarted app open on the PIN entry instead of the
                    // password.
                    again.Type("Введите ПІН-код RB24", "1111");
                    Assert.Contains("ПІН-код неверен", again.Tap("Войти"));
                    again.Tap("OK");
                    TypeEntry(again, 0, "1234");
                    string screen = again.Tap("Войти");
                    Assert.Contains("IVAN IVANOV 15,340.50 UAH", screen);
                    // No "! sms" line appears, so the PIN login asked for no new code.
                    Assert.DoesNotContain("! sms", screen);
                    Assert.Empty(again.Errors);
                }
                // Only one server session exists after both runs, so the PIN login didn't open
                // another.
                Assert.Single(run.Server.State.Sessions);
            }
        }

        // Fingerprint login chosen in the settings opens the restarted app by itself.
        [Fact]
        public void FingerprintFromSettingsOpensTheApp()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Персональные настройки");
                // The returned screen must mention TouchID (или FaceID), which confirms that
                // fingerprint mode was chosen.
                Assert.Contains("TouchID (или FaceID)", run.Host.Tap("TouchId или FaceId"));
                run.Host.Dispose();

                using (var again = HostDriver.Boot(run.Host.DataDir, run.Server))
                {
                    // No input is given: with the default sensor the restarted app signs in during
                    // boot and lands on the start page.
                    string screen = again.Screen();
                    Assert.Contains("== StartPage ==", screen);
                    Assert.Contains("IVAN IVANOV 15,340.50 UAH", screen);
                    Assert.Empty(again.Errors);
                }
                Assert.Single(run.Server.State.Sessions);
            }
        }

        // Quick login when the session is gone falls back to the stored login and (changed) password and an SMS code;
        // a refused finger leaves the password panel.
        [Fact]
        public void QuickLoginFallsBackToStoredPasswordOrPasswordPanel()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Персональные настройки");
                // The password is changed before the PIN is set, so the stored password used by
                // the fallback is the new one.
                ChangePassword(run.Host, "Passw0rd1", "NewPass22");
                SetPin(run.Host, "1234");
                run.Host.Dispose();
                // Removing every server session forces the quick login to sign in again; the
                // removal is done under a lock on the same State object.
                lock (run.Server.State) run.Server.State.Sessions.Clear();

                using (var again = HostDriver.Boot(run.Host.DataDir, run.Server))
                {
                    again.Type("Введите ПІН-код RB24", "1234");
                    string screen = again.Tap("Войти");
                    // The "! sms" line shows that the fallback sent a code, and the balance shows
                    // that the login finished; the single new session ends active.
                    Assert.Contains("! sms", screen);
                    Assert.Contains("IVAN IVANOV 15,340.50 UAH", screen);
                    Assert.Equal("active", run.Server.State.Sessions.Single().state);
                    again.Tap("Персональные настройки");
                    // Fingerprint is chosen in this second run so that the third boot tries the
                    // sensor.
                    again.Tap("TouchId или FaceId");
                    Assert.Empty(again.Errors);
                }

                // CrossFingerprint.Current is static, so the old sensor is kept and put back in
                // finally even if an assertion throws.
                var sensor = Plugin.Fingerprint.CrossFingerprint.Current;
                Plugin.Fingerprint.CrossFingerprint.Current = new RefusingSensor();
                try
                {
                    using (var again = HostDriver.Boot(run.Host.DataDir, run.Server))
                    {
                        string screen = again.Screen();
                        Assert.Contains("== LoginPage ==", screen);
                        // A refused finger leaves the app on the login page with the password
                        // panel shown.
                        Assert.Contains("(Пароль пользователя)", screen);
                        Assert.Empty(again.Errors);
                    }
                }
                finally { Plugin.Fingerprint.CrossFingerprint.Current = sensor; }
            }
        }

        // The settings page's checks: PIN and password rules on the phone, a wrong current password refused by the server.
        [Fact]
        public void SettingsRefuseBadPinAndPassword()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Персональные настройки");
                // Tapping the PIN button with nothing typed gives the not-entered message.
                Assert.Contains("ПІН-код либо его подтверждение не введено", run.Host.Tap("ПИН"));
                run.Host.Tap("OK");
                // A two-digit PIN is refused as incorrect, while the four-digit 1234 passes in
                // SetPin.
                run.Host.Type("Введите ПІН-код RB24", "12");
                run.Host.Type("Повторите ПІН-код RB24", "12");
                Assert.Contains("ПІН-код либо его подтверждение некорректно", run.Host.Tap("ПИН"));
                run.Host.Tap("OK");
                // Entries 4 and 5 are the PIN and its repeat; they now show stars, so they are
                // reached by position.
                TypeEntry(run.Host, 4, "1234");
                TypeEntry(run.Host, 5, "1235");
                Assert.Contains("ПІН-код либо и его подтверждение неравны", run.Host.Tap("ПИН"));
                run.Host.Tap("OK");

                run.Host.Type("Текущий пароль", "Passw0rd1");
                // Cyrillic letters break the phone's Latin-letters-and-digits rule.
                run.Host.Type("Задайте пароль", "Пароль22");
                run.Host.Type("Повтор пароля", "Пароль22");
                Assert.Contains("Пароль может содержать только латинские буквы и цифры", run.Host.Tap("Смена пароля"));
                run.Host.Tap("OK");
                // Entries 1 to 3 are the current, new and repeated password.
                TypeEntry(run.Host, 1, "Wrong0001");
                TypeEntry(run.Host, 2, "NewPass22");
                TypeEntry(run.Host, 3, "NewPass22");
                string screen = run.Host.Tap("Смена пароля");
                Assert.Contains("Неверный текущий пароль", screen);
                // The server refuses the wrong current password before any code is sent, and
                // neither password field on the server record changes.
                Assert.DoesNotContain("! sms", screen);
                Assert.Equal(("Passw0rd1", ""), (run.Client().password, run.Client().newpassword));
            }
        }

        // The profile changes the server keeps: the login (empty refused first), access from many devices, the feedback note.
        [Fact]
        public void LoginChangeManyDevicesAndFeedbackReachServer()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Персональные настройки");
                // An empty new login is refused on the phone.
                Assert.Contains("Логин пользователя не введен", run.Host.Tap("Смена логина"));
                run.Host.Tap("OK");
                run.Host.Type("Новый логин", "ivanov2");
                Assert.Contains("Действие выполнено", run.Host.Tap("Смена логина"));
                Assert.Contains(run.Host.Items, i => i.Kind == "label" && i.Text == "ivanov2");
                // The client is now found on the server under the new login, and it is still
                // activated.
                Assert.Equal(("ivanov2", "1"), (run.Client("ivanov2").login, run.Client("ivanov2").isactivate));
                run.Host.Tap("OK");

                // The first switch on the page is the many-devices one, and the tap alone updates
                // the server.
                run.Host.Tap(run.Host.Items.First(i => i.Kind == "switch").Number.ToString());
                Assert.Equal("1", run.Client("ivanov2").ismanydevices);

                // Empty feedback is refused on the phone.
                Assert.Contains("Текст отзыва отсутствует", run.Host.Tap("Отзывы, замечания"));
                run.Host.Tap("OK");
                run.Host.Type("Введите текст сообщения", "Спасибо за приложение");
                Assert.Contains("Благодарим за Ваш отзыв", run.Host.Tap("Отзывы, замечания"));
                // Exactly one note reaches the server, tied to the client's id.
                var note = run.Server.State.Notifies.Single();
                Assert.Equal((run.Client("ivanov2").id, "Спасибо за приложение"), (note.idclient, note.content));
            }
        }

        // The device settings (language, password shown while typed) are read at the next start.
        [Fact]
        public void LanguageAndShownPasswordApplyAfterRestart()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Персональные настройки");
                // Choosing Ukrainian only warns that it takes effect after a restart.
                Assert.Contains("после перезапуска", run.Host.Tap("Украинский"));
                run.Host.Tap("OK");
                // The first switch found after the "Отображать ввод пароля" label is the one that
                // label names.
                run.Host.Tap(run.Host.Items.SkipWhile(i => i.Text != "Отображать ввод пароля").First(i => i.Kind == "switch").Number.ToString());
                run.Host.Dispose();

                using (var again = HostDriver.Boot(run.Host.DataDir, run.Server))
                {
                    Assert.Contains("Ласкаво просимо до RB24", again.Screen());
                    // With shown input on, the typed password appears in braces instead of being
                    // masked.
                    Assert.Contains("{Passw0rd1}", again.Type("Пароль", "Passw0rd1"));
                    // The login button is now labelled in Ukrainian, so it is tapped as Увійти.
                    string start = again.Tap("Увійти");
                    Assert.Contains("[Кошик]", start);
                    Assert.Contains("[Особисті налаштування]", start);
                    Assert.Contains("[Вихід та скидання налаштувань]", start);
                    Assert.Contains("[Курси валют]", start);
                    Assert.Empty(again.Errors);
                }
            }
        }
    }
}
