/*
 * Drives the logged-in app through its menus by tapping and typing on screen items, found by label
 * or by on-screen number. Each test then checks the rendered screen text and the client state the
 * app keeps: accounts, operations, basket, debts, schedules and profile. One test also checks the
 * server's service state. Every test gets its AppRun from Menu or Found and disposes it at the
 * end. Amounts are compared in kopecks: typed "150.00" is held as 15000, and each paid sum plus
 * its fee is subtracted from Salary.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>Mobile top-up, service payments through the search and the server-driven form,
    /// personal-account payments, the payments archive, operations and registries, debts, the basket,
    /// regular payments and the statistics chart, run through the real pages against the bank server stand-in.</summary>
    public class PaymentJobsTests
    {
        /// <summary>
        /// 15340.50 UAH in kopecks, the same figure the debt screen shows for this card.
        /// </summary>
        const long Salary = 1534050;                              // account 101 of the "Зарплатная" card

        /// <summary>
        /// Logs in, opens the side menu and taps the given menu entry. The caller owns the returned
        /// run and must dispose it.
        /// </summary>
        static AppRun Menu(string item)
        {
            // Starts from a run that is already past the login screen, so the menu button is
            // present.
            var run = AppRun.LoggedIn();
            run.Host.Tap("Меню");
            run.Host.Tap(item);
            return run;
        }

        /// <summary>
        /// Reads the current rest from the client's account list, in kopecks. Account "101" is the
        /// default so most checks need no id.
        /// </summary>
        static long Rest(AppRun run, string accountId = "101") => run.Client().AccountById(accountId).rest;

        /// <summary>
        /// Returns the on-screen number of the n-th item of a kind, zero-based, as text. Tap and
        /// Type accept this number, which reaches fields that have no usable label, such as the
        /// date pickers.
        /// </summary>
        static string Nth(AppRun run, string kind, int n = 0) => run.Host.Items.Where(i => i.Kind == kind).ElementAt(n).Number.ToString();

        /// <summary>Payments menu, no address, a search for text, the found provider opened.</summary>
        static AppRun Found(string text, string provider)
        {
            // Service search without an address, so no saved address or known-payments list sits
            // in the way.
            var run = Menu("Платежи <f054>");
            run.Host.Tap("без привязки к адресу");
            run.Host.Type("Основные критерии поиска", text);
            run.Host.Tap("Начать поиск");
            run.Host.Tap(provider);
            return run;
        }

        [Fact]
        public void MobileTopUpFromAContactIsPaidNow()
        {
            using (var run = Menu("Пополнить мобильный <f054>"))
            {
                // Nine digits are too short for a phone, so pressing Далее must stop at the number
                // check before any payment is built.
                run.Host.Type("Введите имя или телефон", "050123456");
                run.Host.Type("Сумма", "150.00");
                run.Host.Tap("Далее");
                Assert.Contains("Неправильный номер телефона", run.Screen);
                run.Host.Tap("OK");
                // Typing "An" filters the contact list, so only matching contacts stay on screen.
                run.Host.Type("Введите имя или телефон", "An");
                Assert.DoesNotContain("Petro", run.Screen);
                run.Host.Tap("Anna");
                // Choosing the contact fills the phone field with its full ten-digit number.
                Assert.Contains("{0501112233}", run.Screen);
                run.Host.Tap("Далее");
                run.Host.Tap("Оплатить сейчас");
                Assert.Contains("платеж успешно создан", run.Screen);
                // 150.00 typed becomes 15000 kopecks. This top-up carries no fee, so the rest
                // drops by exactly that.
                Assert.Equal(Salary - 15000, Rest(run));
                var op = run.Client().operations.Last();
                // The operation records the operator found for the number, the phone as payer id,
                // the amount in kopecks and the source account.
                Assert.Equal(("Vodafone", "0501112233", 15000L, "101"), (op.dstextinfo, op.identpayer, op.amount, op.statcode));
            }
        }

        [Fact]
        public void ServicePaymentFoundForAnAddressIsApprovedWithTheSmsCodeAndShownInOperations()
        {
            using (var run = Menu("Платежи <f054>"))
            {
                // Opens the saved address, which already holds two known payments.
                run.Host.Tap("Крещатик");
                Assert.Contains("Известно платежей: 2", run.Screen);
                run.Host.Tap("Добавить платеж");
                // A two-letter query is refused with a hint, so the search needs a longer name or
                // a category.
                run.Host.Type("Основные критерии поиска", "ки");
                run.Host.Tap("Начать поиск");
                Assert.Contains("Введите наименование или часть сервиса или выберите категорию поиска", run.Screen);
                run.Host.Tap("OK");
                run.Host.Type("Основные критерии поиска", "Киевэн");
                run.Host.Tap("Начать поиск");
                run.Host.Tap("Киевэнерго Электроэнергия");
                Assert.Contains("Источник платежа", run.Screen);
                run.Host.Tap("Зарплатная");
                run.Host.Type("Лицевой счёт", "123456");
                run.Host.Tap("Далее");
                Assert.Contains("ИВАНОВ И.И., Киев, ул. Крещатик, д. 10, кв. 5", run.Screen);
                run.Host.Type("Сумма платежа", "300.00");
                run.Host.Tap("Далее");
                Assert.Contains("5.00", run.Screen);                      // fee step: 0.5 %, at least 5.00
                string screen = run.Host.Tap("Оплатить сейчас");
                // The screen after paying carries the six-digit confirmation code. It is cut out
                // here so the test can type it back.
                string code = Regex.Match(screen, @"code (\d{6})").Groups[1].Value;
                var op = run.Client().basket.Last();                      // registered into the basket, waiting for the code
                // 300.00 gives a fee of 0.5 % = 1.50, raised to the 5.00 minimum, so 500 kopecks.
                // The basket entry keeps the address it was made from.
                Assert.Equal(("123456", 30000L, 500L, "1101"), (op.identpayer, op.amount, op.fee, op.addressid));
                Assert.Contains("Платеж ожидает подтверждения", screen);
                Assert.DoesNotContain("Платеж подтвержден", screen);

                // Confirming with an empty field gives "Неправильный", unlike the "Неверный"
                // message a wrong code gives below.
                Assert.Contains("Неправильный код подтверждения", run.Host.Tap("Подтвердить"));   // nothing typed yet
                run.Host.Tap("OK");

                // Picks a wrong code that is sure to differ from the real one, whatever it is.
                run.Host.Type("Введите код подтверждения", code == "111111" ? "222222" : "111111");
                run.Host.Tap("Подтвердить");
                Assert.Contains("Неверный код подтверждения", run.Screen);
                // A wrong code takes no money.
                Assert.Equal(Salary, Rest(run));
                run.Host.Tap("OK");
                run.Host.Type("Введите код подтверждения", code);
                run.Host.Tap("Подтвердить");
                Assert.Contains("Вернуться на главную", run.Screen);
                // The right code charges sum plus fee: 30000 + 500 = 30500.
                Assert.Equal(Salary - 30500, Rest(run));
                // Once approved, the payment leaves the basket.
                Assert.DoesNotContain(op, run.Client().basket);

                run.Host.Tap("Вернуться на главную");
                run.Host.Tap("Меню");
                run.Host.Tap("Операции в RB24 <f054>");
                // The operation is listed by amount and ISO 4217 currency code 980, the hryvnia.
                Assert.Contains("300.00 980", run.Screen);
                Assert.Contains("[Киевэнерго]", run.Screen);
            }
        }

        [Fact]
        public void PersonalAccountPaymentTakesTheDebtAsItsAmount()
        {
            using (var run = Found("Водоканал", "Киевводоканал"))
            {
                // This provider opens the personal-account page, not the generic form.
                Assert.Contains("== CreateLsPaymentPage ==", run.Screen);
                run.Host.Tap("Далее");
                // Pressing Далее with the account empty fails the account check before any lookup.
                Assert.Contains("Счет получателя некорректен", run.Screen);
                run.Host.Tap("OK");
                run.Host.Type("Введите номер лицевого счёта", "5009999");
                run.Host.Tap("Далее");
                Assert.Contains("Лицевой счёт 5009999 не найден", run.Screen);
                run.Host.Tap("OK");
                run.Host.Type("Введите номер лицевого счёта", "5001234");
                run.Host.Tap("Далее");
                Assert.Contains("Задолженность 256.00 UAH", run.Screen);
                // 25600 kopecks of debt are put in the amount field as 256.00.
                Assert.Contains("{256.00}", run.Screen);                 // the debt in kopecks, shown as money
                run.Host.Tap("Далее");
                Assert.Contains("3.00", run.Screen);
                run.Host.Tap("Оплатить сейчас");
                Assert.Contains("платеж успешно создан", run.Screen);
                var op = run.Client().operations.Last();
                Assert.Equal(("5001234", 25600L, 300L), (op.identpayer, op.amount, op.fee));
                // Debt 25600 plus the 300 fee gives 25900 off the salary account.
                Assert.Equal(Salary - 25900, Rest(run));
                // Paying the full debt sets that account's debt to zero in the server's service
                // list.
                Assert.Equal(0, run.Server.State.PayServices.Single(s => s.sid == "31").accounts.Single(a => a.ls == "5001234").debt);
            }
        }

        [Fact]
        public void ArchivePaymentRepeatedIntoTheBasketAndCopiedIntoTheForm()
        {
            using (var run = Menu("Архив платежей <f054>"))
            {
                Assert.Contains("Киевстар Последний платеж 100.00", run.Screen);
                // Opens the last archived payment, whose amount is copied into the form.
                run.Host.Tap("Киевэнерго Последний платеж 850.75");
                Assert.Contains("{850.75}", run.Screen);
                // Basket size before the attempts, so the test can show the refused attempt added
                // nothing.
                int waiting = run.Client().basket.Count;
                run.Host.Type("Сумма", "0");
                run.Host.Tap("В корзину");
                Assert.Contains("[OK]", run.Screen);                     // "PaymentAmountInput"
                run.Host.Tap("OK");
                // Amount 0 is refused with a dialog and adds nothing to the basket.
                Assert.Equal(waiting, run.Client().basket.Count);
                run.Host.Type("Сумма", "400.00");
                run.Host.Tap("В корзину");
                Assert.Contains("платеж успешно создан и помещен в корзину", run.Screen);
                var op = run.Client().basket.Last();
                // 400.00 gives 0.5 % = 2.00, raised to the 5.00 minimum, so the fee is 500
                // kopecks.
                Assert.Equal(("123456", 40000L, 500L), (op.identpayer, op.amount, op.fee));
                // Putting a payment into the basket charges nothing until it is paid.
                Assert.Equal(Salary, Rest(run));
                run.Host.Tap("OK");

                // Repeat goes to the entry page. After a source is chosen, the payer id of the
                // archived payment is filled in.
                run.Host.Tap("Повторить");
                Assert.Contains("== PaymentEntryPage ==", run.Screen);
                run.Host.Tap("Зарплатная");
                Assert.Contains("{123456}", run.Screen);
            }
        }

        [Fact]
        public void OperationsDeleteAPendingPaymentAndShowTheArchiveOfAPeriod()
        {
            using (var run = Menu("Операции в RB24 <f054>"))
            {
                // The seeded data holds one pending operation.
                Assert.Contains("Всего операций (1)", run.Screen);
                run.Host.Tap("50.00 980 06.02.2024");
                Assert.Contains("Статус платежа Ожидает", run.Screen);
                run.Host.Tap("Удалить");
                // Deleting asks for confirmation. Only Выполнить removes the entry, from both the
                // list and the basket.
                run.Host.Tap("Выполнить");
                Assert.Contains("Действие выполнено", run.Screen);
                Assert.Contains("Всего операций (0)", run.Screen);
                Assert.Empty(run.Client().basket);
                run.Host.Tap("OK");

                run.Host.Tap("Архив");
                // Sets the start date of the period through the first date field.
                run.Host.Type(Nth(run, "date"), "2024-01-01");
                run.Host.Tap("загрузить данные");
                string screen = run.Screen;
                // The chosen period holds four archived operations in more than one currency; 840
                // is the dollar.
                Assert.Contains("Всего операций (4)", screen);
                Assert.Contains("850.75 980 10.01.2024", screen);
                Assert.Contains("25.99 840 03.02.2024", screen);
            }
        }

        [Fact]
        public void RegistryOfAPeriodOpensTheOperationsOfTheSelectedGroup()
        {
            using (var run = Menu("Операции в RB24 <f054>"))
            {
                run.Host.Tap("Реестр");
                // Asking for operations with no registry group selected gives a warning.
                run.Host.Tap("Операции");
                Assert.Contains("Нет выделенных платежей", run.Screen);
                run.Host.Tap("OK");
                run.Host.Tap("Период");
                run.Host.Type(Nth(run, "date"), "2024-01-01");
                run.Host.Tap("загрузить данные");
                string screen = run.Screen;
                // The registry title starts with the chosen start date.
                Assert.Contains("Реестр 01.01.2024-", screen);
                Assert.Contains("Всего операций 1 850.75 Киевэнерго", screen);
                Assert.Contains("Киевстар", screen);
                // Selecting one payee group and opening its operations shows only that group's
                // entries.
                run.Host.Tap("Киевэнерго");
                run.Host.Tap("Операции");
                screen = run.Screen;
                Assert.Contains("== OperationPage ==", screen);
                Assert.Contains("Всего операций (1)", screen);
                Assert.Contains("850.75 980 10.01.2024", screen);
            }
        }

        [Fact]
        public void SelectedDebtIsPaidFromTheSourceAndLeavesTheList()
        {
            using (var run = Menu("Задолженность <f054>"))
            {
                // Paying with no debt selected gives a warning, not a payment.
                run.Host.Tap("Оплатить");
                Assert.Contains("Нет выделенных платежей", run.Screen);
                run.Host.Tap("OK");
                // Tapping the current source, the salary card, opens the list of sources to choose
                // another.
                run.Host.Tap("414949******1234 15,340.50 UAH Зарплатная");
                run.Host.Tap("Текущий счёт <f570> 26200000100003 5,000.00 UAH");   // a source other than the first
                Assert.Contains("26200000100003 5,000.00 UAH Текущий счёт", run.Screen);
                run.Host.Tap("Комиссия за обслуживание счёта");
                run.Host.Tap("Оплатить");
                Assert.Contains("Действие выполнено Сумма 120.00", run.Screen);
                // The 120.00 debt is taken from account 103 (500000 - 12000), and the salary
                // account stays as it was.
                Assert.Equal((Salary, 500000 - 12000), (Rest(run), Rest(run, "103")));
                // Only the other debt is left in the client's list.
                Assert.Equal("1202", run.Client().debts.Single().id);
                run.Host.Tap("OK");
                // Leaves the page and reopens the debt list, so the list is rebuilt without the
                // paid debt.
                run.Host.Back();
                run.Host.Tap("Меню");
                run.Host.Tap("Задолженность <f054>");
                Assert.DoesNotContain("Комиссия за обслуживание счёта", run.Screen);
                Assert.Contains("Аренда сейфовой ячейки", run.Screen);
            }
        }

        [Fact]
        public void BasketPaysTheSelectedPaymentAndDeletesTheOther()
        {
            using (var run = Menu("Пополнить мобильный <f054>"))
            {
                run.Host.Type("Введите имя или телефон", "0671234567");
                run.Host.Type("Сумма", "20.00");
                run.Host.Tap("Далее");
                // Puts the 20.00 top-up into the basket, next to the one pending payment already
                // there.
                run.Host.Tap("В корзину");
                run.Host.Tap("OK");
                run.Host.Tap("Корзина");
                Assert.Contains("Неподтвержденные платежи всего: 2", run.Screen);
                run.Host.Tap("Оплатить");
                Assert.Contains("Нет выделенных платежей", run.Screen);
                run.Host.Tap("OK");
                // Selects the pending payment by its date line and pays only that one.
                run.Host.Tap("06.02.2024");
                run.Host.Tap("Оплатить");
                Assert.Contains("Подтверждено платежей - 1", run.Screen);
                Assert.Contains("Неподтвержденные платежи всего: 1", run.Screen);
                run.Host.Tap("OK");
                // Selects the remaining 20.00 top-up by its source line and deletes it.
                run.Host.Tap("Зарплатная 980");
                run.Host.Tap("Удалить");
                run.Host.Tap("Выполнить");
                Assert.Contains("Неподтвержденные платежи всего: 0", run.Screen);
                Assert.Empty(run.Client().basket);
                // Only the paid pending payment, 50.00, is charged; the deleted one costs nothing.
                Assert.Equal(Salary - 5000, Rest(run));
                // The paid basket entry now ends the operations list under its own id.
                Assert.Equal("801", run.Client().operations.Last().id);
            }
        }

        [Fact]
        public void RegularPaymentsAreListedEditedAndDeleted()
        {
            using (var run = Menu("Расписание <f054>"))
            {
                Assert.Contains("Шаблоны операций (0)", run.Screen);
                // Builds two regular top-ups through the same steps, differing only in phone and
                // amount.
                foreach (var (phone, amount) in new[] { ("0671234567", "75.00"), ("0931234567", "40.00") })
                {
                    run.Host.Tap("<f067>");
                    run.Host.Tap("Пополнить мобильный");
                    run.Host.Type("Введите имя или телефон", phone);
                    run.Host.Type("Сумма", amount);
                    run.Host.Tap("Далее");
                    // The second Далее passes the step that shows the payment before it is sent.
                    run.Host.Tap("Далее");
                    run.Host.Tap("Добавить в расписание");
                    Assert.Contains("Платеж по расписанию успешно создан", run.Screen);
                    run.Host.Tap("OK");
                }
                // Going back and reopening the page rebuilds the list with both new templates.
                run.Host.Back();
                run.Host.Tap("Меню");
                run.Host.Tap("Расписание <f054>");
                Assert.Contains("Шаблоны операций (2)", run.Screen);
                // New schedules get the monthly, first-day rule unless another is chosen.
                Assert.Contains("Выполнять: Ежемесячно, первого числа", run.Screen);

                run.Host.Tap("40.00 980");
                run.Host.Tap("Удалить");
                run.Host.Tap("Выполнить");
                Assert.Contains("Шаблоны операций (1)", run.Screen);
                var s = run.Client().schedules.Single();
                // The remaining template keeps its phone, amount in kopecks and status code.
                Assert.Equal(("0671234567", 7500L, "230"), (s.op.identpayer, s.op.amount, s.statcode));
                run.Host.Tap("OK");

                run.Host.Tap("75.00 980");
                run.Host.Tap("Исправить");
                Assert.Contains("== CreateMobilePaymentPage ==", run.Screen);
                Assert.Contains("{0671234567}", run.Screen);
                Assert.Contains("{75.00}", run.Screen);
                // Creating or deleting schedules charges nothing.
                Assert.Equal(Salary, Rest(run));

                // "Now" chosen before the repeat is picked again stays chosen.
                run.Host.Tap("Далее");
                run.Host.Tap("Далее");
                // Finds the "Сейчас" item so the choice just before it can be tapped by number.
                int now = run.Host.Items.Single(i => i.Text == "Сейчас").Number;
                // Taps the last tappable item placed before "Сейчас".
                run.Host.Tap(run.Host.Items.Last(i => i.Number < now && i.Kind == "tap").Number.ToString());
                run.Host.Tap("Ежемесячно");
                // Picks the monthly repeat again from its list row. The test then checks that the
                // "now" flag was kept.
                run.Host.Tap(run.Host.Items.Last(i => i.Kind == "row" && i.Text.Contains("Ежемесячно")).Number.ToString());
                run.Host.Tap("Добавить в расписание");
                Assert.Equal("1", run.Client().schedules.Single().shnow);
            }
        }

        [Fact]
        public void StatisticsChartIsComputedFromTheOperationsAndKeepsItsFilter()
        {
            using (var run = Menu("Задолженность <f054>"))
            {
                // Pays both debts, 120.00 and 350.00, so the statistics have one operation in each
                // of two payee groups.
                run.Host.Tap("Оплатить все");
                run.Host.Tap("OK");
                run.Host.Back();
                run.Host.Tap("Меню");
                run.Host.Tap("Статистика операций <f054>");
                string screen = run.Screen;
                Assert.Contains("<plot pie: 1 | 1>", screen);            // counts of the two payee groups
                Assert.Contains("Аренда сейфовой ячейки Всего операций 1 На сумму 350.00", screen);

                run.Host.Tap("Период");
                // Taps the second item with that glyph text on the period page.
                run.Host.Tap(run.Host.Items.Where(i => i.Text == "<f103>").ElementAt(1).Number.ToString());
                run.Host.Tap("На сумму");
                run.Host.Tap("загрузить данные");
                // Switching to sums plots 12000 and 35000 kopecks. Their order is not fixed, so
                // both orders match.
                Assert.Matches(@"<plot pie: (12000 \| 35000|35000 \| 12000)>", run.Screen);
                // The chosen filter is saved in the profile, so it survives reopening the chart.
                Assert.Equal("7|1|0", run.Client().profile["MBWidgetStatisticaOptions"]);

                // Tapping a chart group opens only that group's operations.
                run.Host.Tap("Аренда сейфовой ячейки");
                screen = run.Screen;
                Assert.Contains("== OperationPage ==", screen);
                Assert.Contains("350.00 980", screen);
                Assert.DoesNotContain("120.00 980", screen);
            }
        }

        [Fact]
        public void PaymentFormChecksItsFieldsBeforeSendingThem()
        {
            using (var run = Found("Воля", "Воля Интернет"))
            {
                run.Host.Tap("Зарплатная");
                // A contract number with letters fails the digits-only rule before anything is
                // sent.
                run.Host.Type("Номер договора", "12ab5678");
                run.Host.Tap("Далее");
                Assert.Contains("Значение \"Номер договора\" содержит не только цифры", run.Screen);
                run.Host.Tap("OK");
                run.Host.Type("Номер договора", "12345678");
                run.Host.Tap("Далее");
                // The second Далее goes on with no amount typed, which is refused as 0.00.
                run.Host.Tap("Далее");
                Assert.Contains("Значение \"Сумма платежа\" содержит недопустимую сумму 0.00", run.Screen);
                // No form payment for this service reached the basket.
                Assert.DoesNotContain(run.Client().basket, o => o.sid == "41");
            }
        }

        [Fact]
        public void ApprovedFormPaymentWithoutEnoughMoneyShowsWhyAndStaysInTheBasket()
        {
            using (var run = Found("Воля", "Воля Интернет"))
            {
                run.Host.Tap("Для интернета");                           // 250.00 UAH
                run.Host.Type("Номер договора", "12345678");
                run.Host.Tap("Далее");
                run.Host.Type("Сумма платежа", "300.00");
                run.Host.Tap("Далее");
                // Pays now, cuts the code from the returned screen and confirms with the right
                // code.
                string code = Regex.Match(run.Host.Tap("Оплатить сейчас"), @"code (\d{6})").Groups[1].Value;
                run.Host.Type("Введите код подтверждения", code);
                run.Host.Tap("Подтвердить");
                // Account 105 holds 250.00, less than the 300.00 asked, so the approval fails with
                // the available sum.
                Assert.Contains("Недостаточно средств: доступно 250.00 UAH", run.Screen);
                Assert.Equal(25000, Rest(run, "105"));
                // A failed approval leaves the payment in the basket with its amount, and the
                // account keeps its money.
                Assert.Contains(run.Client().basket, o => o.sid == "41" && o.amount == 30000);
            }
        }

        [Fact]
        public void ExecutedOperationIsNotDeleted()
        {
            using (var run = Menu("Пополнить мобильный <f054>"))
            {
                run.Host.Type("Введите имя или телефон", "0501234567");
                run.Host.Type("Сумма", "150.00");
                run.Host.Tap("Далее");
                // A top-up with no fee is executed at once.
                run.Host.Tap("Оплатить сейчас");
                run.Host.Tap("OK");
                run.Host.Tap("Меню");
                run.Host.Tap("Операции в RB24 <f054>");
                run.Host.Tap("150.00 980");
                run.Host.Tap("Удалить");
                run.Host.Tap("Выполнить");
                // Only pending operations can be deleted; an executed one refuses and stays in the
                // list.
                Assert.Contains("Проведённый платёж удалить нельзя", run.Screen);
                Assert.Contains(run.Client().operations, o => o.identpayer == "0501234567" && o.amount == 15000);
            }
        }
    }
}
