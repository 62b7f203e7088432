using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>Deposits, loans, safe boxes, powers of attorney, documents for review, run as the user runs them.</summary>
    public class DepositJobsTests
    {
        static string Open(AppRun run, string menu)
        {
            // Opens the main menu and taps the named item in it, returning the page that results.
            run.Host.Tap("Меню");
            return run.Host.Tap(menu);
        }

        /// <summary>Taps the list row whose text contains text.</summary>
        static string Row(AppRun run, string text) => run.Host.Tap(run.Host.Items.Last(i => i.Kind == "row" && i.Text.Contains(text)).Number.ToString());

        /// <summary>Taps the last tappable item listed before the label text (the radio mark in front of its caption).</summary>
        static string TapBefore(AppRun run, string text)
        {
            // Takes the last item whose text equals the label exactly, so a caption that appears
            // twice resolves to its highest-numbered copy.
            int label = run.Host.Items.Last(i => i.Text == text).Number;
            // Of the tappable items numbered below the label, the last one is the radio mark drawn
            // just ahead of it.
            return run.Host.Tap(run.Host.Items.Last(i => i.Number < label && i.Kind == "tap").Number.ToString());
        }

        /// <summary>
        /// Taps the first switch on the page, which on a deposit's details is the auto-prolongation
        /// toggle, and returns the screen that follows.
        /// </summary>
        static string Switch(AppRun run) => run.Host.Tap(run.Host.Items.First(i => i.Kind == "switch").Number.ToString());

        /// <summary>The float menu of a list page, then one of its items.</summary>
        static string Float(AppRun run, string item)
        {
            // <f067> is the icon caption of the list page's float-menu button.
            run.Host.Tap("<f067>");
            return run.Host.Tap(item);
        }

        /// <summary>
        /// Takes the digits after "code" in a line such as "sms to X: code 123456". When no such
        /// line is shown, the group is empty and "" comes back.
        /// </summary>
        static string SmsCode(string screen) => Regex.Match(screen, @"sms to \S+: code (\d+)").Groups[1].Value;

        /// <summary>
        /// Read straight from the server. Rests are in hundredths, so the seeded 1534050 of account
        /// 101 is 15,340.50.
        /// </summary>
        static long Rest(AppRun run, string accountId) => run.Client().AccountById(accountId).rest;

        /// <summary>
        /// Single throws unless exactly one deposit has the id.
        /// </summary>
        static BankServer.Deposit Deposit(AppRun run, string id) => run.Client().deposits.Single(d => d.id == id);

        [Fact]
        public void DepositsListDetailsStatementAgreementAndArchive()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                // Open returns the list page, and the seed has two current deposits.
                string screen = Open(run, "Депозиты");
                Assert.Contains("Текущие депозиты (2)", screen);
                Assert.Contains("Пенсионный до 01.06.2027 20,000.00 UAH", screen);

                screen = Row(run, "Накопительный");
                Assert.Contains("договор N D-301 от 15.01.2025", screen);
                Assert.Contains("[Пополнить]", screen);
                screen = run.Host.Tap("Выписка");
                Assert.Contains("== StatementPage ==", screen);
                Assert.Contains("Операции по договору (3)", screen);
                Assert.Contains("UAH -541.67 31.03.2025 Выплата процентов на карту", screen);
                run.Host.Back();
                // The contract opens on a PDF page.
                Assert.Contains("== PrintPDF ==", run.Host.Tap("Получить договор"));
                run.Host.Back();
                run.Host.Back();                                  // closes the details

                // The archive holds the seed's one closed deposit, whose details offer neither a
                // top-up nor a switch.
                screen = Float(run, "Архив депозитов");
                Assert.Contains("Архив депозитов (1)", screen);
                Assert.Contains("Валютный до 01.03.2024 0.00 USD", screen);
                screen = Row(run, "Валютный");
                Assert.DoesNotContain("[Пополнить]", screen);
                Assert.DoesNotContain("<switch", screen);
                Assert.Contains("USD -1,500.00 01.03.2024 Возврат депозита", run.Host.Tap("Выписка"));
            }
        }

        [Fact]
        public void OpenedDepositWithATopUpNowTakesTheMoneyAndIsListed()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Депозиты");
                Float(run, "Открыть новый депозит");
                // Далее on the source step leads to the list of deposit products.
                Assert.Contains("Депозит Накопительный 13.5%", run.Host.Tap("Далее"));
                run.Host.Tap("Депозит Стандарт");
                // 200000 is 2,000.00 and the top-up of 30000 is 300.00. Topping up now adds the
                // 300.00 at once, so the new deposit shows 2,300.00.
                run.Host.Type("Сумма", "200000");
                run.Host.Tap("С регулярным пополнением");
                run.Host.Type("Пополняем на", "30000");
                TapBefore(run, "Сейчас");
                Assert.Contains("Комиссия", run.Host.Tap("Далее"));
                Assert.Contains("Результат операции", run.Host.Tap("Согласен"));
                run.Host.Tap("OK");

                // The listed end date of the product is 91 days from today.
                string end = DateTime.Today.AddDays(91).ToString("dd.MM.yyyy");
                Assert.Contains("Депозит Стандарт до " + end + " 2,300.00 UAH", Float(run, "Текущие депозиты"));
                var d = run.Client().deposits.Single(x => x.cname == "Депозит Стандарт" && x.id != "301");
                // The amount 230000 is the 2,000.00 plus the 300.00 top-up. Schedule element 7
                // carries the 30000 regular top-up, canextend "1" means auto-prolongation is on,
                // and returns are paid to card201.
                Assert.Equal((230000L, "1", "card201", "7", 30000L), (d.amount, d.canextend, d.payout, d.schedule.elementschedule, d.schedule.amountadd));
                // The whole 2,300.00 left account 101.
                Assert.Equal(1534050 - 230000, Rest(run, "101"));
            }
        }

        [Fact]
        public void TopUpOnceChecksTheAmountRefusesAWrongCodeAndMovesTheMoney()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Депозиты");
                Row(run, "Накопительный");
                Assert.Contains("== DepositAddPage ==", run.Host.Tap("Пополнить"));
                run.Host.Type("Сумма", "5000");
                Assert.Contains("Недопустимая сумма депозита", run.Host.Tap("Далее"));   // 50.00 is below the deposit's 100.00
                run.Host.Tap("OK");
                run.Host.Type("Сумма", "100000");
                string screen = run.Host.Tap("Далее");
                string code = SmsCode(screen);
                Assert.Contains("Вам отправлен СМС-код", screen);

                // Picks whichever of two codes differs from the real one, so this attempt is
                // certain to be wrong.
                run.Host.Type("СМС-код", code == "111111" ? "222222" : "111111");
                Assert.Contains("Неверный код подтверждения", run.Host.Tap("Подтвердить"));
                // A wrong code moves nothing: 5000000 is still the deposit's 50,000.00.
                Assert.Equal(5000000, Deposit(run, "301").amount);
                run.Host.Tap("OK");
                run.Host.Type("СМС-код", code);
                Assert.Contains("Заявка успешно создана", run.Host.Tap("Подтвердить"));
                run.Host.Tap("OK");
                run.Host.Back();

                // The 100000 typed is 1,000.00. It takes the deposit from 50,000.00 to 51,000.00
                // and takes the same amount off account 101.
                Assert.Contains("Накопительный до 15.01.2027 51,000.00 UAH", Float(run, "Текущие депозиты"));
                Assert.Equal(5100000, Deposit(run, "301").amount);
                Assert.Equal(1534050 - 100000, Rest(run, "101"));
            }
        }

        [Fact]
        public void WithdrawIsSentToTheBranchOrPaidOutAfterTheSmsCode()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Депозиты");
                Row(run, "Пенсионный");
                Assert.Contains("в отделение № 002", run.Host.Tap("Возврат"));      // not closable online
                run.Host.Tap("OK");
                run.Host.Back();

                Row(run, "Накопительный");
                run.Host.Tap("Возврат");
                // Далее sends the SMS. Confirming with the code entry still empty is refused
                // before any code is checked.
                string code = SmsCode(run.Host.Tap("Далее"));
                Assert.Contains("Код подтверждения не введен", run.Host.Tap("Подтвердить"));
                run.Host.Tap("OK");
                run.Host.Type("СМС-код", code);
                Assert.Contains("Заявка успешно создана", run.Host.Tap("Подтвердить"));
                run.Host.Tap("OK");
                run.Host.Back();

                // The withdrawal closes deposit 301 and moves it to the archive. All of its
                // 50,000.00 (5000000) goes back to account 101.
                Assert.Contains("Текущие депозиты (1)", Float(run, "Текущие депозиты"));
                Assert.Contains("Накопительный до 15.01.2027 0.00 UAH", Float(run, "Архив депозитов"));
                Assert.Equal("1", Deposit(run, "301").closed);
                Assert.Equal(1534050 + 5000000, Rest(run, "101"));
            }
        }

        [Fact]
        public void RenameStartsFromTheDepositsNameAndRenamesIt()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Депозиты");
                Row(run, "Накопительный");
                // The rename entry comes prefilled with the deposit's current name.
                Assert.Contains("{Накопительный}", run.Host.Tap("Переименовать"));
                // The entry has no caption to match, so it is addressed by its number. An empty
                // name is refused with a prompt for one.
                string entry = run.Host.Items.First(i => i.Kind == "entry").Number.ToString();
                run.Host.Type(entry, "");
                Assert.Contains("Введите название депозита", run.Host.Tap("Выполнить"));
                run.Host.Tap("OK");
                run.Host.Type(entry, "На отпуск");
                // A valid name returns to the deposit's page.
                Assert.Contains("== DepositPage ==", run.Host.Tap("Выполнить"));
                run.Host.Back();

                Assert.Contains("На отпуск до 15.01.2027", Float(run, "Текущие депозиты"));
                Assert.Equal("На отпуск", Deposit(run, "301").name);
            }
        }

        [Fact]
        public void AutoProlongationTurnsOffAndOn()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Депозиты");
                Row(run, "Накопительный");
                // Each tap flips auto-prolongation, and the page reports the new state. Deposit
                // 301 starts on and is turned off, while 303 starts off and is turned on.
                Assert.Contains("Автопролонгация выключена", Switch(run));
                // After the OK, the list row carries the new state in its text.
                Assert.Contains("Накопительный до 15.01.2027 50,000.00 UAH договор N D-301 от 15.01.2025 АВТОПРОЛОНГАЦИЯ ВЫКЛЮЧЕНА", run.Host.Tap("OK"));
                Assert.Equal("0", Deposit(run, "301").canextend);

                Row(run, "Пенсионный");
                Assert.Contains("Автопролонгация включена", Switch(run));
                run.Host.Tap("OK");
                Assert.Equal("1", Deposit(run, "303").canextend);
            }
        }

        [Fact]
        public void LoansWithStatementsAndArchive()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                string screen = Open(run, "Кредиты");
                Assert.Contains("Текущие кредиты (2)", screen);
                Assert.Contains("до 05.04.2028 180,000.00 UAH договор N C-402", screen);
                // Row picks the loan by its contract number.
                Row(run, "C-401");
                screen = run.Host.Tap("Выписка");
                Assert.Contains("Операции по договору (3)", screen);
                Assert.Contains("UAH -2,500.00 20.11.2024 Погашение кредита", screen);
                run.Host.Back();
                run.Host.Tap("<f060>");                            // closes the details

                // The loan archive holds one closed contract, and its statement can be opened as
                // well.
                Assert.Contains("Архив кредитов (1)", Float(run, "Архив кредитов"));
                Row(run, "C-403");
                Assert.Contains("UAH -12,000.00 10.02.2024 Погашение кредита", run.Host.Tap("Выписка"));
            }
        }

        [Fact]
        public void SafeBoxesListDetailsAgreementAndRequests()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                string screen = Open(run, "Сейфовые ячейки");
                Assert.Contains("Текущие договора (2)", screen);
                Assert.Contains("договор N S-502 от 01.07.2026 до 30.06.2027 Номер ячейки: 204", screen);
                screen = Row(run, "S-501");
                Assert.Contains("Размеры: малая ячейка", screen);
                Assert.Contains("[Пролонгировать]", screen);
                Assert.Contains("== PrintPDF ==", run.Host.Tap("Получить договор"));
                run.Host.Back();
                // <f060> leaves the details and goes back to the contracts list, whose float menu
                // leads to the requests.
                run.Host.Tap("<f060>");
                Assert.Contains("== RequestPage ==", Float(run, "Поданные заявки"));
            }
        }

        [Fact]
        public void ProlongingALeaseRefusesAnEarlierDateAndChargesTheQuotedFee()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Сейфовые ячейки");
                Row(run, "S-501");
                Assert.Contains("== SafeCreatePage ==", run.Host.Tap("Пролонгировать"));
                // Date entries take yyyy-MM-dd. A new end before the lease's current end is
                // refused, and the message names that end.
                run.Host.Type("Дата конечная", "2026-12-20");
                Assert.Contains("Новая дата окончания аренды должна быть позже 31.12.2026", run.Host.Tap("Далее"));
                run.Host.Tap("OK");

                // The new end is 90 days after the later of today and the lease's current end, so
                // the test still holds once that end has passed.
                var from = DateTime.Today > new DateTime(2026, 12, 31) ? DateTime.Today : new DateTime(2026, 12, 31);
                string end = from.AddDays(90).ToString("dd.MM.yyyy");
                run.Host.Type("Дата конечная", from.AddDays(90).ToString("yyyy-MM-dd"));
                string screen = run.Host.Tap("Далее");
                Assert.Contains("450.00", screen);                  // 90 days at 5.00
                Assert.Contains("Ваша заявка принята в работу.", run.Host.Tap("Выполнить"));
                run.Host.Tap("OK");
                run.Host.Tap("<f060>");

                // The new end is stored on the lease, and the 450.00 fee (45000) comes off account
                // 101.
                Assert.Contains("договор N S-501 от 01.01.2025 до " + end, Float(run, "Текущие договора"));
                Assert.Equal(end, run.Client().safes.Single(s => s.id == "501").datefinish);
                Assert.Equal(1534050 - 45000, Rest(run, "101"));
            }
        }

        [Fact]
        public void PowerOfAttorneyIsCheckedCreatedAndListed()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Сейфовые ячейки");
                Row(run, "S-501");
                string screen = run.Host.Tap("Доверенности");
                Assert.Contains("Доверенность на сейф до 31.12.2026 ИВАНОВА МАРИЯ ПЕТРОВНА", screen);
                Assert.Contains("Доверенность на сейф до 31.12.2026 ИВАНОВ ПЕТР ИВАНОВИЧ", screen);
                // The form opens with the validity date set to the lease end.
                Assert.Contains("31.12.2026", Float(run, "Оформить доверенность"));   // valid to the lease end

                // An empty form is refused first, on the name fields.
                Assert.Contains("Поля Фамилия , имя, отчество должны быть заполнены", run.Host.Tap("Выполнить"));
                run.Host.Tap("OK");
                run.Host.Type("Укажите фамилию", "ПЕТРЕНКО");
                run.Host.Type("Укажите имя", "ОЛЕНА");
                run.Host.Type("Укажите отчество", "ІВАНІВНА");
                // The tax-number entry is found by its placeholder caption and then addressed by
                // its number.
                string inn = run.Host.Items.Last(i => i.Text == "(Укажите РНОКПП)").Number.ToString();
                // Five digits are refused, and the ten-digit number entered after this is
                // accepted.
                run.Host.Type(inn, "12345");
                Assert.Contains("Поле ИНН либо данные паспорта должны быть заполнены правильно", run.Host.Tap("Выполнить"));
                run.Host.Tap("OK");
                run.Host.Type(inn, "2912345678");
                Assert.Contains("Ваша заявка принята в работу.", run.Host.Tap("Выполнить"));
                run.Host.Tap("OK");
                run.Host.Back();

                // The new power of attorney is listed and stored for safe 501 with its tax number.
                // Its 100.00 fee (10000) is charged to account 101.
                Assert.Contains("Доверенность на сейф до 31.12.2026 ПЕТРЕНКО ОЛЕНА ІВАНІВНА", run.Host.Tap("Доверенности"));
                Assert.Contains(run.Client().guarants, g => g.subjectid == "501" && g.inn == "2912345678");
                Assert.Equal(1534050 - 10000, Rest(run, "101"));
            }
        }

        [Fact]
        public void DocumentsForReviewOpenThePrintableOne()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                string screen = Open(run, "Для ознакомления");
                Assert.Contains("Договор аренды сейфа S-502 01.07.2026 10:15:00 Сумма 910.00", screen);
                Assert.Contains("Уведомление об изменении тарифов 01.11.2026 09:00:00 Сумма 0.00", screen);
                Assert.Single(run.Host.Items, i => i.Text == "<f02f>");   // only the printable one has the icon
                // Tapping that icon opens the document on a PDF page.
                Assert.Contains("== PrintPDF ==", run.Host.Tap("<f02f>"));
            }
        }

        [Fact]
        public void DepositWizardChecksTheAmountsKeepsTheReturnOnTheSourceAndShowsTheServersRefusal()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Депозиты");
                Float(run, "Открыть новый депозит");
                // Card 0105, holding 250.00, is chosen as the source in place of the default.
                run.Host.Tap("Источник");
                Row(run, "0105");
                run.Host.Tap("Далее");
                string screen = run.Host.Tap("Депозит Стандарт");
                Assert.Contains("Куда возвратить сумму депозита", screen);
                Assert.Equal(2, Regex.Matches(screen, @"414949\*\*\*\*\*\*0105 250\.00 UAH Для интернета").Count);   // source and return account

                run.Host.Type("Сумма", "5000");
                run.Host.Tap("Без регулярного пополнения");
                Assert.Contains("Недопустимая сумма депозита", run.Host.Tap("Согласен"));   // 50.00 is below 1,000.00
                run.Host.Tap("OK");
                // Назад goes back to the product choice, so the product is tapped again with new
                // settings.
                run.Host.Tap("Назад");
                run.Host.Tap("Депозит Стандарт");
                run.Host.Tap("С регулярным пополнением");
                run.Host.Type("Пополняем на", "5000");
                run.Host.Tap("Далее");
                Assert.Contains("Недопустимая сумма пополнения", run.Host.Tap("Согласен"));   // 50.00 is below 100.00
                run.Host.Tap("OK");

                run.Host.Tap("Назад");
                run.Host.Tap("Депозит Стандарт");
                run.Host.Tap("Без регулярного пополнения");
                Assert.Contains("Недостаточно средств на источнике", run.Host.Tap("Согласен"));   // 1,000.00 from a card with 250.00
                // The refusal created nothing: the client still has the seed's three deposits.
                Assert.Equal(3, run.Client().deposits.Count);
            }
        }

        [Fact]
        public void RegularTopUpFromTheSchedulesListsOnlyTopUpDepositsAndRunsNow()
        {
            using (var run = AppRun.LoggedInWithoutTapGuard())
            {
                Open(run, "Расписание");
                string screen = Float(run, "Пополнить депозит");
                Assert.Contains("Текущие депозиты (1)", screen);
                Assert.DoesNotContain("Пенсионный", screen);        // not topped up
                Row(run, "Накопительный");
                // 50000 is 500.00.
                run.Host.Type("Сумма", "50000");
                Assert.Contains("Параметры расписания", run.Host.Tap("Далее"));
                TapBefore(run, "Сейчас");
                Assert.Contains("Комиссия 0.00", run.Host.Tap("Далее"));
                run.Host.Tap("OK");

                // The one new schedule has statcode 230 and shid 7 and targets deposit 301.
                // Running it now has already moved 500.00 from account 101 into the deposit.
                var s = run.Client().schedules.Single();
                Assert.Equal(("230", "7", "301"), (s.statcode, s.shid, s.op.dstdepositid));
                Assert.Equal(5050000, Deposit(run, "301").amount);
                Assert.Equal(1534050 - 50000, Rest(run, "101"));
            }
        }
    }
}
