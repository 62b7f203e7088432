using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>Accounts, opening and closing, certificates, documents, sent requests.</summary>
    public class AccountJobsTests
    {
        /// <summary>
        /// Reaches the accounts list through the main menu. The steps that follow in each test
        /// expect that list to be on screen.
        /// </summary>
        static void OpenAccounts(AppRun run)
        {
            run.Host.Tap("Меню");
            run.Host.Tap("Счета");
        }

        /// <summary>The number of the item right after the first one whose text contains text (a row's icon button).</summary>
        static string Next(AppRun run, string text)
        {
            // Items come in the driver's numbering order, so the item just after a row's caption
            // is the icon button drawn beside that row. For example, looking up a card's masked
            // number gives the number of that row's close or print icon.
            var items = run.Host.Items.ToList();
            return items[items.FindIndex(i => i.Text.Contains(text)) + 1].Number.ToString();
        }

        /// <summary>What the Launcher and Share stand-ins say (they write to the console).</summary>
        sealed class ConsoleLog : IDisposable
        {
            /// <summary>
            /// Keeps the current writer so Dispose can put it back. Console.Out is process-wide,
            /// and tests run one at a time, so logs from different tests do not mix.
            /// </summary>
            readonly TextWriter old = Console.Out;
            readonly StringWriter log = new StringWriter();
            /// <summary>
            /// The synchronized wrapper keeps writes from the app's threads and from the test's
            /// thread from interleaving within a line.
            /// </summary>
            public ConsoleLog() { Console.SetOut(TextWriter.Synchronized(log)); }
            /// <summary>
            /// Returns what follows the prefix on the newest line that starts with it, trimmed,
            /// which also drops a carriage return left by splitting on '\n'. Share prints "[share]
            /// " + title + ": " + path, so for a share with no title the prefix "[share] :" leaves
            /// only the file path. Throws if no line has the prefix.
            /// </summary>
            public string Last(string prefix) => log.ToString().Split('\n').Last(l => l.StartsWith(prefix)).Substring(prefix.Length).Trim();
            public void Dispose() { Console.SetOut(old); }
        }

        [Fact]
        public void AccountsListShowsActiveAndClosedAccountsWithDetails()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                OpenAccounts(run);
                string s = run.Screen;
                // The seeded server data holds five open accounts, and amounts are shown with a
                // thousands separator and two decimals.
                Assert.Contains("Действующие счета (5)", s);
                Assert.Contains("Текущий счёт 5,000.00 UAH UA033065000000026200000100003", s);
                Assert.Contains("Карточный счёт USD 1,200.00 USD UA113065000000026250000100002", s);

                // <f067> is the icon caption of the list's float-menu button, and that menu
                // switches between open and closed accounts.
                run.Host.Tap("<f067>");
                run.Host.Tap("Закрытые счета");
                Assert.Contains("Закрытые счета (1)", run.Screen);
                run.Host.Tap("UA733065000000026200000100004");
                s = run.Screen;
                Assert.Contains("== AccountDetailsPage ==", s);
                Assert.Contains("Закрытый", s);
                Assert.Contains("414949******3456", s);
                // A closed account still offers its closure certificate but no longer offers the
                // close action.
                Assert.Contains("[Справка о закрытии]", s);
                Assert.DoesNotContain("[Закрыть счет]", s);
            }
        }

        [Fact]
        public void OpeningAnAccountAsksForFeeSourceAndCurrencyAndAddsIt()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                OpenAccounts(run);
                run.Host.Tap("<f067>");
                run.Host.Tap("Открыть счет");
                // Tapping Далее with nothing chosen stops at the first missing field, the fee
                // source, before the currency is checked.
                run.Host.Tap("Далее");
                Assert.Contains("Не указана карта/счет для оплаты комиссии", run.Screen);
                run.Host.Tap("OK");
                run.Host.Tap("Источник");                       // SourcePaymentView
                run.Host.Tap("Для интернета");
                run.Host.Tap("Далее");
                Assert.Contains("Не указана валюта", run.Screen);
                run.Host.Tap("OK");
                run.Host.Tap("Валюта нового счета");            // SprSelectView
                run.Host.Tap("EUR Евро");
                run.Host.Tap("Далее");
                Assert.Contains("== HelpViewerPage ==", run.Screen);  // the deposit guarantee notice
                run.Host.Tap("Я ОЗНАКОМИЛСЯ");
                run.Host.Tap("Да, я подтверждаю");

                // 978 is the numeric ISO code for EUR, the currency chosen above. The seed already
                // had one open EUR account, so a count of two means the new account was added.
                Assert.Equal(2, run.Client().accounts.Count(a => a.currnbu == "978" && a.closed != "1"));
                run.Host.Tap("<f067>");
                run.Host.Tap("Действующие счета");
                Assert.Contains("Действующие счета (6)", run.Screen);
                Assert.Contains("Текущий счёт EUR 0.00 EUR", run.Screen);
            }
        }

        [Fact]
        public void ClosingAnAccountMovesTheRestToMyCardAndListsItAsClosed()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                OpenAccounts(run);
                run.Host.Tap("UA033065000000026200000100003");
                run.Host.Tap("Закрыть счет");
                string s = run.Screen;
                Assert.Contains("5,000.00 UAH", s);
                Assert.Contains("На свой счет или карту", s);
                Assert.Contains("414949******1234", s);            // the first own UAH source is the default
                run.Host.Tap("Выполнить");
                // The confirmation names the account that is about to be closed.
                Assert.Contains("закрыть счет UA033065000000026200000100003", run.Screen);
                run.Host.Tap("OK");
                Assert.Contains("Заявка принята", run.Screen);
                run.Host.Tap("OK");

                var c = run.Client();
                // Closing sets closed to "1" and zeroes the rest. The 500000 (5,000.00) lands on
                // account 101, whose seeded rest is 1534050.
                Assert.Equal("1", c.AccountById("103").closed);
                Assert.Equal(0, c.AccountById("103").rest);
                Assert.Equal(1534050 + 500000, c.AccountById("101").rest);
                run.Host.Back();
                run.Host.Tap("<f067>");
                run.Host.Tap("Закрытые счета");
                // This is the seed's one closed account plus the account just closed.
                Assert.Contains("Закрытые счета (2)", run.Screen);
                Assert.Contains("Текущий счёт 0.00 UAH UA033065000000026200000100003", run.Screen);
            }
        }

        [Fact]
        public void ClosingACardClosesItsAccountAndListsItAmongInactiveCards()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Меню");
                run.Host.Tap("Карты");
                run.Host.Tap(Next(run, "**** 0105"));                 // the row's close icon
                Assert.Contains("250.00 UAH", run.Screen);
                run.Host.Tap("Выполнить");
                run.Host.Tap("OK");
                run.Host.Tap("OK");

                var c = run.Client();
                // A statcode of "1" marks the card as closed. Its account 105 is closed with it,
                // and the card's 250.00 (25000) is added to account 101.
                Assert.Equal("1", c.cards.Single(k => k.id == "204").statcode);
                Assert.Equal("1", c.AccountById("105").closed);
                Assert.Equal(1534050 + 25000, c.AccountById("101").rest);
                run.Host.Tap("<f067>");
                run.Host.Tap("Неактивные карты");
                Assert.Contains("4149 49** **** 0105 UAH 0.00", run.Screen);
                Assert.Equal("<f02f>", run.Host.Items.Single(i => i.Number.ToString() == Next(run, "**** 0105")).Text);  // print, no close
            }
        }

        [Fact]
        public void CloseChecksTheRecipientAndShowsTheServersRefusal()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                OpenAccounts(run);
                run.Host.Tap("UA193065000000026200000100006");         // no other own EUR account or card to take the rest
                run.Host.Tap("Закрыть счет");
                // Tap returns the screen it leads to, so the refusal is checked on the spot. The
                // account below is still open.
                Assert.Contains("источник платежа не выбран", run.Host.Tap("Выполнить"));
                run.Host.Tap("OK");
                Assert.NotEqual("1", run.Client().AccountById("106").closed);
                run.Host.Back();
                run.Host.Back();
                run.Host.Tap("UA033065000000026200000100003");
                run.Host.Tap("Закрыть счет");
                run.Host.Tap("Куда перевести средства");
                run.Host.Tap("На счет в другом банке");
                // Recipient fields are checked one at a time, and each message names a single
                // field. Once that field is fixed, the check moves on to the next one: a
                // two-letter name, then a seven-digit code, then a short IBAN.
                run.Host.Type("Наименование получателя", "ТО");
                run.Host.Tap("Выполнить");
                Assert.Contains("Наименование получателя некорректно", run.Screen);
                run.Host.Tap("OK");
                run.Host.Type("Наименование получателя", "ТОВ Ромашка");
                run.Host.Type("ЕДРПОУ(ИНН) получателя", "1234567");
                run.Host.Tap("Выполнить");
                Assert.Contains("Код получателя некорректен", run.Screen);
                run.Host.Tap("OK");
                run.Host.Type("ЕДРПОУ(ИНН) получателя", "12345678");
                run.Host.Type("IBAN получателя платежа", "UA12345");
                run.Host.Tap("Выполнить");
                Assert.Contains("IBAN получателя некорректен", run.Screen);
                run.Host.Tap("OK");

                run.Host.Tap("Куда перевести средства");
                run.Host.Tap("На чужую карту своего банка");
                // These are fifteen digits, against the sixteen of the masked card numbers shown,
                // so the number is refused as a card.
                run.Host.Type("Карта получателя", "414949000000777");
                run.Host.Tap("Выполнить");
                Assert.Contains("Карта получателя некорректна", run.Screen);
                run.Host.Tap("OK");

                run.Host.Tap("Куда перевести средства");
                run.Host.Tap("На чужой счет своего банка");
                // A well-formed IBAN that the server does not hold. Only after the confirmation OK
                // does the server answer that the account is not found.
                run.Host.Type("IBAN получателя", "UA333065000000026250000299999");
                run.Host.Tap("Выполнить");
                run.Host.Tap("OK");
                Assert.Contains("Счёт получателя в банке не найден", run.Screen);
                // None of the refused attempts closed account 103 or moved its 5,000.00.
                Assert.NotEqual("1", run.Client().AccountById("103").closed);
                Assert.Equal(500000, run.Client().AccountById("103").rest);
            }
        }

        [Fact]
        public void OrderingACertificatePaysTheFeeAndListsIt()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                OpenAccounts(run);
                run.Host.Tap("UA383065000000026250000100001");
                run.Host.Tap("Справки и реквизиты");
                run.Host.Tap("Справка о наличии и остатке средств на счете");
                // The certificate list starts with the seed's order, which covers all open
                // accounts.
                Assert.Contains("05.02.2024 14:10:00 Справка о наличии счёта и остатке Все открытые счета", run.Screen);
                run.Host.Tap("<f067>");
                run.Host.Tap("Заказать справку");
                Assert.Contains("50.00 UAH", run.Screen);               // the fee
                run.Host.Tap("Источник");
                run.Host.Tap("Для интернета");
                run.Host.Tap("Выполнить");
                Assert.Contains("Ваша заявка принята в работу.", run.Screen);
                run.Host.Tap("OK");

                var c = run.Client();
                // The two seeded certificates plus the new one. The new one is filed under account
                // 101, whose details were opened.
                Assert.Equal(3, c.spravs.Count);
                Assert.Equal("101", c.spravs.Last().accountid);
                // The 50.00 fee (5000) is paid from the "Для интернета" source, which is card 0105
                // on account 105. It takes that account's 250.00 down to 200.00.
                Assert.Equal(25000 - 5000, c.AccountById("105").rest);
                run.Host.Back();
                run.Host.Tap("Справки и реквизиты");
                run.Host.Tap("Справка о наличии и остатке средств на счете");
                // The new entry shows the date and time the server stored for it.
                Assert.Contains(c.spravs.Last().date + " " + c.spravs.Last().time + " Справка о наличии счёта и остатке Счёт 26250000100001 (UAH)", run.Screen);
            }
        }

        [Fact]
        public void DocumentsRefusedByTheServerShowItsMessage()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                // The source's rest is set to 1000 (10.00), below the 50.00 fee. The write is made
                // under a lock on the server state because the server keeps running while the test
                // changes it.
                lock (run.Server.State) run.Client().AccountById("105").rest = 1000;
                run.Host.Tap("Справки и реквизиты");                  // StartPage, card 1234
                run.Host.Tap("Справка о наличии и остатке средств на счете");
                run.Host.Tap("<f067>");
                run.Host.Tap("Заказать справку");
                run.Host.Tap("Источник");
                run.Host.Tap("Для интернета");
                run.Host.Tap("Выполнить");
                // The refusal leaves both the number of certificates and the source's rest as they
                // were.
                Assert.Contains("Недостаточно средств для оплаты комиссии", run.Screen);
                Assert.Equal(2, run.Client().spravs.Count);
                Assert.Equal(1000, run.Client().AccountById("105").rest);
                run.Host.Tap("OK");
                run.Host.Back();
                run.Host.Back();

                OpenAccounts(run);
                run.Host.Tap("<f067>");
                run.Host.Tap("Закрытые счета");
                run.Host.Tap("UA733065000000026200000100004");
                run.Host.Tap("Справки и реквизиты");
                run.Host.Tap("Получить реквизиты");
                run.Host.Tap("Получить (фото)");
                Assert.Contains("Счёт не найден", run.Screen);       // requisites of a closed account
            }
        }

        [Fact]
        public void RequisitesComeAsPicturePdfAndEmail()
        {
            using (var log = new ConsoleLog())
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                OpenAccounts(run);
                run.Host.Tap("UA383065000000026250000100001");
                run.Host.Tap("Справки и реквизиты");
                run.Host.Tap("Получить реквизиты");

                run.Host.Tap("Получить (фото)");
                Assert.Contains("[image]", run.Screen);
                run.Host.Tap("Поделиться");
                // Share prints the path of the shared file. The first two bytes, FF D8, are the
                // JPEG start marker.
                byte[] jpg = File.ReadAllBytes(log.Last("[share] :"));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg.Take(2));
                run.Host.Back();

                run.Host.Tap("Получить (PDF)");
                string url = log.Last("[launcher] open");
                Assert.StartsWith(run.Host.ServerBase + "/ib2/print/", url);
                using (var http = new HttpClient())
                    Assert.StartsWith("%PDF", Encoding.ASCII.GetString(http.GetByteArrayAsync(url).Result, 0, 4));
                // The last segment of the URL's path is the key under which the server keeps the
                // document's lines.
                var doc = run.Server.State.Documents[url.Substring(url.LastIndexOf('/') + 1)];
                Assert.Contains("IBAN: UA383065000000026250000100001", doc.lines);

                run.Host.Tap("Получить (на e-mail)");
                // The e-mail entry is addressed by its item number, since it is the only entry on
                // the page.
                string email = run.Host.Items.Single(i => i.Kind == "entry").Number.ToString();
                run.Host.Type(email, "ab@c");
                run.Host.Tap("Выполнить");
                Assert.Contains("e-mail некорректный", run.Screen);
                run.Host.Tap("OK");
                // An address that is refused sends no mail.
                Assert.Empty(run.Server.Outbox);
                run.Host.Type(email, "ivanov@example.com");
                run.Host.Tap("Выполнить");
                Assert.Contains("Операция выполнена успешно", run.Screen);
                var mail = Assert.Single(run.Server.Outbox);
                Assert.Equal(("ivanov@example.com", "Реквизиты счёта"), (mail.to, mail.title));
                run.Host.Tap("OK");
                // After the OK, the app returns to the account's details.
                Assert.Contains("== AccountDetailsPage ==", run.Screen);
            }
        }

        [Fact]
        public void SentRequestsListsTheCardRequestsAndPrintsOne()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                OpenAccounts(run);
                run.Host.Tap("<f067>");
                run.Host.Tap("Отправленные заявки");
                string s = run.Screen;
                Assert.Contains("== RequestPage ==", s);
                Assert.Contains("Закрытие карты 414949******3456 15.03.2023 10:00:00", s);
                Assert.DoesNotContain("Покупка валюты", s);          // an exchange request, not a card one
                // Next gives the icon beside the request's row, and that icon leads to the
                // request's picture.
                run.Host.Tap(Next(run, "Закрытие карты 414949******3456"));
                run.Host.Tap("Получить (фото)");
                Assert.Contains("[image]", run.Screen);
                // The picture is built from a server document whose title names the request.
                Assert.Contains(run.Server.State.Documents.Values, d => d.title == "Заявка: Закрытие карты 414949******3456");
            }
        }
    }
}
