using System;
using System.Linq;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>The main screen and the cards section, run as the user runs them.</summary>
    public class CardJobsTests
    {
        /// <summary>
        /// Shown when a fee-charging form is submitted before a fee source is picked; the tests
        /// assert it first and then pick a source.
        /// </summary>
        const string NoFeeSource = "Не указана карта/счет для оплаты комиссии";
        /// <summary>
        /// The success dialog text after an operation; the tests dismiss it with OK before checking
        /// server state.
        /// </summary>
        const string Done = "Операция выполнена успешно";

        /// <summary>Taps the last item of this kind whose text contains text (for items that repeat, such as icons and list rows).</summary>
        static string TapItem(AppRun run, string kind, string text)
            => run.Host.Tap(run.Host.Items.Last(i => i.Kind == kind && i.Text.Contains(text)).Number.ToString());

        /// <summary>Shows the n-th card of the main screen's carousel (1-based).</summary>
        static string SelectCard(AppRun run, int n) => TapItem(run, "carousel", "#" + n);

        /// <summary>Pull to refresh on the main screen's cards.</summary>
        static string PullCards(AppRun run) => run.Host.Swipe(run.Host.Items.First(i => i.Kind == "carousel").Number.ToString(), "down");

        /// <summary>Picks a row of the open source or list picker.</summary>
        static string PickRow(AppRun run, string text) => TapItem(run, "row", text);

        /// <summary>
        /// Reads the rest fresh from the server's client state on each call, in hundredths of the
        /// currency, so 120000 on account 102 is the 1,200.00 USD shown on screen.
        /// </summary>
        static long Rest(AppRun run, string accountId) => run.Client().AccountById(accountId).rest;

        /// <summary>
        /// Checks the carousel texts, the card flip, copying a number and refreshing a balance.
        /// </summary>
        [Fact]
        public void MainScreenShowsCardsFlipsACardAndRefreshesBalances()
        {
            // With the guard at zero, taps sent one after another are not dropped by the pages'
            // double-tap guard.
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                // After login the screen is the main page, and the first card's front is shown.
                string screen = run.Screen;
                Assert.Contains("IVAN IVANOV 15,340.50 UAH", screen);
                Assert.Contains("IVAN IVANOV 1,200.00 USD Долларовая", screen);
                // The fourth card is blocked, and its reason is printed where a balance would be.
                Assert.Contains("MARIA IVANOVA Заблокирована: Утеря карты", screen);
                // The PIN button belongs to the first, selected card; 440 checks it goes away for
                // the virtual third card.
                Assert.Contains("SMS с ПИН-кодом", screen);

                // Tapping the front flips the card to its back: number, IBAN and expiry.
                Assert.Contains("№ 4149 4900 0000 1234 IBAN UA383065000000026250000100001 08/2028", run.Host.Tap("IVAN IVANOV 15,340.50 UAH"));
                // A long press on the number copies it; the label shows its text again after a second.
                Assert.Contains("№ 4149 4900 0000 1234 IBAN", run.Host.LongPress("4149 4900 0000 1234"));
                // The clipboard holds the number exactly as the label displays it, spaces
                // included.
                Assert.Equal("4149 4900 0000 1234", Xamarin.Essentials.Clipboard.GetTextAsync().Result);
                screen = SelectCard(run, 3);
                Assert.Contains("SMS с CVV-кодом", screen);
                Assert.DoesNotContain("SMS с ПИН-кодом", screen);
                // The fourth card is blocked, so its actions offer unblocking.
                Assert.Contains("Разблокировать карту", SelectCard(run, 4));

                // Server state is shared with the server's own threads, hence the lock; 5000
                // hundredths add 50.00 USD.
                lock (run.Server.State) run.Client().AccountById("102").rest += 5000;
                // The new balance appears only after pull to refresh: 1,200.00 + 50.00 = 1,250.00.
                Assert.Contains("IVAN IVANOV 1,250.00 USD Долларовая", PullCards(run));
            }
        }

        /// <summary>
        /// Reorders cards in the cards section, lists inactive cards, and shows what happens when
        /// the server is unreachable.
        /// </summary>
        [Fact]
        public void CardsSectionArrangesCardsAndListsClosedOnes()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Меню");
                // The count covers only active cards; the one inactive card is listed separately
                // at 467.
                Assert.Contains("Действующие карты (4)", run.Host.Tap("Карты"));
                run.Host.Tap("Упорядочить");
                run.Host.Tap("OK");
                // Asking to move the first card up gets a hint dialog instead of a move, and that
                // dialog must be closed with OK.
                Assert.Contains("Двигайте карты", run.Host.Tap(run.Host.Items.First(i => i.Text == "<f139>").Number.ToString()));   // the first card can't go up
                run.Host.Tap("OK");
                // ElementAt(1) is zero-based, so this is the down arrow of the second card;
                // pressing it swaps the second and third cards.
                int downOfSecond = run.Host.Items.Where(i => i.Text == "<f13a>").ElementAt(1).Number;
                run.Host.Tap(downOfSecond.ToString());
                string screen = run.Host.Tap("Сохранить порядок");
                Assert.True(screen.IndexOf("Для интернета") < screen.IndexOf("Долларовая"));
                // The saved order is read back from the server, skipping cards whose statcode is
                // "1".
                Assert.Equal(new[] { "201", "204", "202", "205" }, run.Client().cards.Where(c => c.statcode != "1").Select(c => c.id));

                // This icon opens the section's add menu, which also offers the inactive cards
                // list.
                run.Host.Tap("<f067>");
                screen = run.Host.Tap("Неактивные карты");
                Assert.Contains("Неактивные карты (1)", screen);
                Assert.Contains("4149 49** **** 3456", screen);

                // With the bank out of reach the section stays closed and its error stays shown.
                run.Host.Back();
                // With the server stopped, the next request cannot reach it; Back first returned
                // to the main page, where the menu is.
                run.Server.Stop();
                run.Host.Tap("Меню");
                screen = run.Host.Tap("Карты");
                // The cards section does not open, so the screen is still the main page with the
                // error on it.
                Assert.Contains("== StartPage ==", screen);
                Assert.Contains("Нет связи с сервером", screen);
            }
        }

        /// <summary>
        /// Orders a virtual card, checking the missing-source and missing-currency errors on the
        /// way.
        /// </summary>
        [Fact]
        public void VirtualCardIsOrderedAndItsFeeTakenFromTheSource()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Меню");
                run.Host.Tap("Карты");
                run.Host.Tap("<f067>");
                run.Host.Tap("Заказать виртуальную");
                // The order form checks the fee source before the currency.
                Assert.Contains(NoFeeSource, run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Источник");
                PickRow(run, "Долларовая");
                Assert.Contains("Не указана валюта", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Валюта новой виртуальной карты");
                PickRow(run, "EUR Евро");
                // A deposit guarantee notice and a receipt confirmation come before the order is
                // sent.
                Assert.Contains("Справка о гарантировании вкладов", run.Host.Tap("Далее"));
                Assert.Contains("Подтвердите получение от банка", run.Host.Tap("Я ОЗНАКОМИЛСЯ"));
                Assert.Contains("== CardsPage", run.Host.Tap("Да, я подтверждаю"));

                var card = run.Client().cards.Last();
                // "978" is the ISO 4217 numeric code for EUR, matching the EUR row picked at 496.
                Assert.Equal(("1", "978"), (card.isvirtual, card.currnbu));
                // 5000 / 41 = 121.95 hundredths, charged as 122 from the USD account.
                Assert.Equal(120000 - 122, Rest(run, "102"));          // 50.00 UAH in USD at 41.00, rounded up
                Assert.Contains(run.Client().requests, q => q.reqname == "Выпуск виртуальной карты");
            }
        }

        /// <summary>
        /// Requests a reissue to a branch found by typing into the picker's search box.
        /// </summary>
        [Fact]
        public void ReissueIsRequestedForTheBranchPickedFromAFilteredList()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                // The reissue form shows its 100.00 UAH fee before a source is chosen.
                Assert.Contains("100.00 UAH", run.Host.Tap("Перевыпуск карты"));
                run.Host.Tap("Источник");
                PickRow(run, "Зарплатная");
                Assert.Contains("Не выбрано отделение", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Отделение для получения карты");
                // The search box narrows the branch rows; PickRow then taps the last row that
                // contains "Львов".
                run.Host.Type("Поиск", "Львов");
                Assert.Contains("г. Львов, пл. Рынок, 10 (Отделение №2)", PickRow(run, "Львов"));
                Assert.Contains(Done, run.Host.Tap("Далее"));
                Assert.Contains("== StartPage", run.Host.Tap("OK"));

                // 15,340.50 UAH minus the 100.00 UAH fee: 1534050 - 10000 hundredths.
                Assert.Equal(1534050 - 10000, Rest(run, "101"));
                var q = run.Client().requests.Last();
                Assert.Equal("Перевыпуск карты", q.reqname);
                // The chosen branch address is carried in the request's info text.
                Assert.Contains("г. Львов", q.reqinfo);
            }
        }

        /// <summary>
        /// Blocks the virtual third card with a reason, and checks that the carousel shows it
        /// blocked.
        /// </summary>
        [Fact]
        public void BlockedCardShowsBlockedOnTheMainScreenAndCanBeUnblocked()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                SelectCard(run, 3);
                run.Host.Tap("Блокировать карту");
                // Blocking with no reason chosen is refused with this message.
                Assert.Contains("Не указана причина блокировки", run.Host.Tap("Блокировать"));
                run.Host.Tap("OK");
                run.Host.Tap("Укажите причину блокировки");
                PickRow(run, "Кража карты");
                Assert.Contains(Done, run.Host.Tap("Блокировать"));
                run.Host.Tap("OK");
                // Card 204 is the third card of the carousel; the server stores the blocked card's
                // statcode as "0".
                Assert.Equal("0", run.Client().cards.Single(c => c.id == "204").statcode);

                // The main screen shows the new state only after a refresh.
                Assert.Contains("Заблокирована: Кража карты", PullCards(run));
                Assert.Contains("Разблокировать карту", SelectCard(run, 3));
            }
        }

        /// <summary>
        /// Unblocks the fourth card, taking the fee from the USD account.
        /// </summary>
        [Fact]
        public void UnblockRequestChargesItsFeeAndActivatesTheCard()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                SelectCard(run, 4);
                run.Host.Tap("Разблокировать карту");
                Assert.Contains(NoFeeSource, run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Источник");
                PickRow(run, "Долларовая");
                Assert.Contains(Done, run.Host.Tap("Далее"));
                run.Host.Tap("OK");

                // After unblocking, card 205's statcode is "2".
                Assert.Equal("2", run.Client().cards.Single(c => c.id == "205").statcode);
                // 37 hundredths come off 1,200.00 USD, leaving the 1,199.63 checked at 569.
                Assert.Equal(120000 - 37, Rest(run, "102"));
                string screen = PullCards(run);
                Assert.DoesNotContain("Заблокирована", screen);
                Assert.Contains("IVAN IVANOV 1,199.63 USD", screen);
            }
        }

        /// <summary>
        /// Orders the PIN by SMS; the fee is shown once a source is chosen and charged when the
        /// order runs.
        /// </summary>
        [Fact]
        public void PinBySmsShowsTheFeeOfTheChosenSourceAndTakesIt()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("SMS с ПИН-кодом");
                Assert.Contains(NoFeeSource, run.Host.Tap("Выполнить"));
                run.Host.Tap("OK");
                run.Host.Tap("Источник");
                // The fee of the chosen source appears as soon as the row is picked: 0.25 USD, or
                // 25 hundredths at 586.
                Assert.Contains("0.25 USD", PickRow(run, "Долларовая"));
                Assert.Contains(Done, run.Host.Tap("Выполнить"));
                Assert.Contains("== StartPage", run.Host.Tap("OK"));

                Assert.Equal(120000 - 25, Rest(run, "102"));
                // The request is tied to card 201, the card selected on the main screen.
                Assert.Contains(run.Client().requests, q => q.reqname == "Отправка PIN по SMS" && q.cardid == "201");
            }
        }

        /// <summary>
        /// Orders the CVV by SMS for the virtual card, paying the fee from the EUR current account.
        /// </summary>
        [Fact]
        public void CvvBySmsIsRequestedForTheVirtualCard()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                SelectCard(run, 3);
                run.Host.Tap("SMS с CVV-кодом");
                Assert.Contains(NoFeeSource, run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Источник");
                PickRow(run, "Текущий счёт EUR");
                Assert.Contains(Done, run.Host.Tap("Далее"));
                run.Host.Tap("OK");

                // Account 106 holds 500.00 EUR; 12 hundredths are charged.
                Assert.Equal(50000 - 12, Rest(run, "106"));
                Assert.Contains(run.Client().requests, q => q.reqname == "Отправка CVV по SMS" && q.cardid == "204");
            }
        }

        /// <summary>
        /// A first overdraft limit request is filed; a second one for the same card is refused.
        /// </summary>
        [Fact]
        public void CreditLimitIsRequestedOnceAndASecondRequestIsRefused()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Лимит овердрафта");
                // The consumer credit passport opens as its own page; Back returns to the form.
                Assert.Contains("Паспорт потребительского кредита (стенд банка)", run.Host.Tap("Паспорт потребительского кредита"));
                run.Host.Back();
                Assert.Contains("Заявка будет рассмотрена", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                // Exactly one open request of type "8" may exist after the first attempt.
                Assert.Single(run.Client().requests, q => q.typerequestid == "8" && q.statcode == "0");

                run.Host.Tap("Лимит овердрафта");
                // The second attempt ends with this message instead of filing another request.
                Assert.Contains("Заявка на кредитный лимит по этой карте уже подана", run.Host.Tap("Далее"));
            }
        }

        /// <summary>
        /// Adds a country rule and deletes it, then checks that a country picked earlier does not
        /// ride along with an internet rule.
        /// </summary>
        [Fact]
        public void SecurityRuleIsAddedForACountryListedAndDeleted()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Настройки безопасности");
                run.Host.Tap("Добавить");
                run.Host.Tap("Разрешить платежи в стране");
                // A country rule cannot be sent without a country.
                Assert.Contains("Не указана страна", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Выберите страну");
                PickRow(run, "Турция");
                var dates = run.Host.Items.Where(i => i.Kind == "date").ToList();
                // Dates are typed as yyyy-MM-dd relative to today, so the rule starts in the
                // future; the app shows them as dd.MM.yyyy at 645.
                string from = DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"), to = DateTime.Today.AddDays(20).ToString("yyyy-MM-dd");
                run.Host.Type(dates[0].Number.ToString(), from);
                run.Host.Type(dates[1].Number.ToString(), to);
                string screen = run.Host.Tap("Далее");
                Assert.Contains("Правило по карте начнет действовать", screen);
                Assert.Contains("Операции в стране: Турция " + DateTime.Today.AddDays(10).ToString("dd.MM.yyyy"), screen);
                run.Host.Tap("OK");

                // TapItem takes the last matching mark, which here belongs to the rule just added.
                TapItem(run, "tap", "<f00d>");                  // the new rule's delete mark
                Assert.Contains("Удалить правило?", run.Screen);
                screen = run.Host.Tap("Удалить");
                Assert.DoesNotContain("Турция", screen);
                // Only card 201's existing internet rule is left on the server.
                Assert.Equal(new[] { "Операции в интернете" }, run.Client().cardrules.Where(r => r.cardid == "201").Select(r => r.name));

                // A country picked before going back to choose an internet rule is not sent with it.
                run.Host.Tap("Добавить");
                run.Host.Tap("Разрешить платежи в стране");
                run.Host.Tap("Выберите страну");
                PickRow(run, "Турция");
                // This arrow returns from the country form to the rule type menu.
                run.Host.Tap("<f060>");
                run.Host.Tap("Разрешить платежи в Интернет");
                dates = run.Host.Items.Where(i => i.Kind == "date").ToList();
                run.Host.Type(dates[0].Number.ToString(), from);
                run.Host.Type(dates[1].Number.ToString(), to);
                run.Host.Tap("Далее");
                // The rule sent is the internet one; the earlier country choice is not sent with
                // it.
                Assert.Equal("Операции в интернете", run.Client().cardrules.Last().name);
            }
        }

        /// <summary>
        /// Sets daily spending limits, first with a cash count that is refused.
        /// </summary>
        [Fact]
        public void SpendingLimitsAreSetAndListedOnTheCard()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Настройки безопасности");
                run.Host.Tap("Добавить");
                run.Host.Tap("Установить лимиты");
                // The first tap item with this icon picks the daily period, stored as "В день" at
                // 689.
                run.Host.Tap(run.Host.Items.First(i => i.Kind == "tap" && i.Text == "<f111>").Number.ToString());   // per day
                var amounts = run.Host.Items.Where(i => i.Kind == "entry").ToList();    // purchase sum, count, cash sum, count
                run.Host.Type(amounts[0].Number.ToString(), "100000");
                run.Host.Type(amounts[1].Number.ToString(), "5");
                run.Host.Type(amounts[2].Number.ToString(), "20000");
                run.Host.Type(amounts[3].Number.ToString(), "150");
                // A cash count of 150 is refused; 3 is accepted at 685.
                Assert.Contains("Некорректно установлен лимит снятия наличных", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                // The same entry item is retyped after the error dialog is closed.
                run.Host.Type(amounts[3].Number.ToString(), "3");
                Assert.Contains(Done, run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                var card = run.Client().cards.Single(c => c.id == "201");
                // The tuple is ordered cash sum, cash count, purchase sum, purchase count, which
                // is entries 2, 3, 0 and 1.
                Assert.Equal((20000L, 3L, 100000L, 5L, "В день"), (card.limitcashamount, card.limitcashcount, card.limitposamount, card.limitposcount, card.limitperiod));

                run.Host.Back();
                PullCards(run);
                string screen = run.Host.Tap("Настройки безопасности");
                // The typed sums are in hundredths: 20000 is shown as 200.00 and 100000 as
                // 1,000.00.
                Assert.Contains("200.00", screen);
                Assert.Contains("1,000.00", screen);
            }
        }

        /// <summary>
        /// Adds an SMS phone picked from the contacts book, then removes it.
        /// </summary>
        [Fact]
        public void SmsPhoneFromContactsIsAddedListedAndRemoved()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("SMS-информирование");
                run.Host.Tap("Добавить телефон");
                run.Host.Type("Новый мобильный телефон", "05012345");
                // An eight-digit number is refused as invalid.
                Assert.Contains("Неправильный номер телефона", run.Host.Tap("Выполнить"));
                run.Host.Tap("OK");
                // The field is cleared before the contacts book fills it.
                run.Host.Type("Новый мобильный телефон", "");
                run.Host.Tap("<f500>");                          // the contacts book
                // The contact's +380501112233 is filled in as 0501112233.
                Assert.Contains("{0501112233}", PickRow(run, "Anna"));
                string screen = run.Host.Tap("Выполнить");
                Assert.Contains("Новый номер телефона будет подключен", screen);
                Assert.Contains("на номер 0501112233", screen);
                run.Host.Tap("OK");
                Assert.Contains(run.Client().cardsms, s => s.cardid == "201" && s.name == "0501112233");

                // The last delete mark is the phone just added.
                TapItem(run, "tap", "<f00d>");
                Assert.Contains("Удалить телефон?", run.Screen);
                Assert.DoesNotContain("0501112233", run.Host.Tap("Удалить"));
                Assert.DoesNotContain(run.Client().cardsms, s => s.name == "0501112233");
            }
        }

        /// <summary>
        /// Renames the first card.
        /// </summary>
        [Fact]
        public void CardIsRenamed()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Переименовать карту");
                // The spaces around the name are typed on purpose; the server receives the trimmed
                // name at 733.
                run.Host.Type("Новое название", "  Основная  ");
                Assert.Contains("== StartPage", run.Host.Tap("Сохранить"));
                Assert.Equal("Основная", run.Client().cards.Single(c => c.id == "201").name);
                // The main screen shows the new name only after a refresh.
                Assert.Contains("15,340.50 UAH Кредитный лимит 0.00 Использовано 0.00 Основная", PullCards(run));
            }
        }

        /// <summary>
        /// Activates interest on the balance for the first card.
        /// </summary>
        [Fact]
        public void InterestOnTheBalanceIsActivated()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Активировать");
                Assert.Contains(Done, run.Host.Tap("Сохранить"));
                run.Host.Tap("OK");
                // On the server, card 201 then has mustproc "0" and procrest "7".
                Assert.Equal(("0", "7"), run.Client().cards.Where(c => c.id == "201").Select(c => (c.mustproc, c.procrest)).Single());
                string screen = PullCards(run);
                Assert.Contains("Процент на остаток до 7 %", screen);
                // Once the card is refreshed the activate button is no longer offered.
                Assert.DoesNotContain("Активировать", screen);
            }
        }

        /// <summary>
        /// Loads a statement, first with its dates reversed, and then opens one operation's
        /// details.
        /// </summary>
        [Fact]
        public void StatementListsTheOperationsOfThePeriodWithDetails()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Смотреть выписку");
                var dates = run.Host.Items.Where(i => i.Kind == "date").ToList();
                run.Host.Type(dates[0].Number.ToString(), "2024-03-01");
                run.Host.Type(dates[1].Number.ToString(), "2024-01-01");
                // A start date later than the end date is refused before anything is loaded.
                Assert.Contains("Дата начала позже даты окончания", run.Host.Tap("загрузить данные"));
                run.Host.Tap("OK");
                run.Host.Type(dates[0].Number.ToString(), "2024-01-01");
                run.Host.Type(dates[1].Number.ToString(), "2024-03-01");
                string screen = run.Host.Tap("загрузить данные");
                Assert.Contains("05.02.2024 09:15:00 UAH 414949******1234 -100.00 Киевстар: Пополнение мобильного", screen);
                Assert.Contains("-855.75 Киевэнерго", screen);
                // Both operations are debits: 100.00 + 855.75 = 955.75, with no credits, so the
                // difference is -955.75.
                Assert.Contains("Зачисления: 0.00 UAH Списания: 955.75 UAH Разница: -955.75 UAH", screen);

                // Tapping an operation row opens its transaction details.
                screen = run.Host.Tap("Киевстар: Пополнение мобильного");
                Assert.Contains("[Подробности транзакции]", screen);
                Assert.Contains("Документ № 701 от 05.02.2024", screen);
                Assert.Contains("Получатель: Киевстар", screen);
            }
        }

        /// <summary>
        /// Tops up card account 105 from another bank's card on the acquirer's payment page.
        /// </summary>
        [Fact]
        public void CardIsToppedUpFromAnotherBanksCardOnTheAcquirersPage()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Пополнить свою карту");
                // With no recipient or sum yet, the form fails on the sum first.
                Assert.Contains("Сумма операции некорректна", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Получатель");
                PickRow(run, "Для интернета");
                // The sum is typed in hundredths: 50000 becomes 500.00 UAH on the acquirer's page.
                run.Host.Type("Сумма", "50000");
                Assert.Contains("Сумма: 500.00 UAH", run.Host.Tap("Далее"));
                // The cancel link leads back to the app's form, where no card number field is
                // shown.
                Assert.DoesNotContain("Номер карты", TapItem(run, "link", "Отменить"));   // the error return address: back to the form
                Assert.Contains("Сумма: 500.00 UAH", run.Host.Tap("Далее"));

                // A number one digit off from the accepted one is refused; all three fields are
                // typed again before the second try.
                run.Host.Type("Номер карты", "4111 1111 1111 1112");
                run.Host.Type("Срок действия", "12/29");
                run.Host.Type("CVV", "123");
                Assert.Contains("Неверный номер карты", run.Host.Tap("Оплатить"));
                run.Host.Type("Номер карты", "4111 1111 1111 1111");
                run.Host.Type("Срок действия", "12/29");
                run.Host.Type("CVV", "123");
                Assert.Contains("Платёж выполнен", run.Host.Tap("Оплатить"));
                // Returning from the acquirer's page shows the app's completion message.
                Assert.Contains("Перевод завершен", run.Host.Tap("Вернуться в приложение"));
                Assert.Contains("== StartPage", run.Host.Tap("OK"));

                // The 500.00 UAH top-up is added to 250.00.
                Assert.Equal(25000 + 50000, Rest(run, "105"));
                // Each Далее registered a transfer: the cancelled one stays registered and the
                // second one is paid.
                Assert.Equal(new[] { "registered", "paid" }, run.Server.State.P2PTransfers.Select(t => t.status));
                // After a refresh, 250.00 + 500.00 shows as 750.00 UAH.
                Assert.Contains("IVAN IVANOV 750.00 UAH", PullCards(run));
            }
        }

        /// <summary>
        /// Orders the PIN by SMS from a source too poor to pay the fee.
        /// </summary>
        [Fact]
        public void FeeIsRefusedWhenTheSourceCannotPayItAndNothingChanges()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                // Under the lock, account 105's rest is cut to 500 hundredths, too little for the
                // fee.
                lock (run.Server.State) run.Client().AccountById("105").rest = 500;
                run.Host.Tap("SMS с ПИН-кодом");
                run.Host.Tap("Источник");
                PickRow(run, "Для интернета");
                Assert.Contains("Недостаточно средств для оплаты комиссии", run.Host.Tap("Выполнить"));
                // The refused order charges nothing and files no request.
                Assert.Equal(500, Rest(run, "105"));
                Assert.DoesNotContain(run.Client().requests, q => q.reqname == "Отправка PIN по SMS");
            }
        }

        /// <summary>
        /// Refused rule and limit forms leave the server untouched.
        /// </summary>
        [Fact]
        public void RuleAndLimitFormsRefuseBadDatesAndCounts()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                run.Host.Tap("Настройки безопасности");
                run.Host.Tap("Добавить");
                run.Host.Tap("Разрешить платежи в Интернет");
                var dates = run.Host.Items.Where(i => i.Kind == "date").ToList();
                run.Host.Type(dates[0].Number.ToString(), DateTime.Today.AddDays(20).ToString("yyyy-MM-dd"));
                run.Host.Type(dates[1].Number.ToString(), DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"));
                // A start date after the end date is refused; Отменить then closes the form.
                Assert.Contains("Неправильно указаны даты", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Отменить");

                run.Host.Tap("Добавить");
                run.Host.Tap("Разрешить платежи в валюте");
                // A currency rule without a currency is refused.
                Assert.Contains("Не указана валюта", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                run.Host.Tap("Отменить");

                run.Host.Tap("Добавить");
                run.Host.Tap("Установить лимиты");
                var amounts = run.Host.Items.Where(i => i.Kind == "entry").ToList();
                run.Host.Type(amounts[0].Number.ToString(), "100000");
                // A purchase count of 101 is refused.
                run.Host.Type(amounts[1].Number.ToString(), "101");
                Assert.Contains("Некорректно установлен лимит на покупки", run.Host.Tap("Далее"));
                // None of the refused forms reached the server: no limits are set, and the card
                // still has its single rule.
                Assert.Equal("0", run.Client().cards.Single(c => c.id == "201").limitexists);
                Assert.Single(run.Client().cardrules);
            }
        }
    }
}
