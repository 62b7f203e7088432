/*
 * Runs each transfer and currency exchange through the real pages by tapping and typing visible
 * labels. Each test then checks both the confirmation text on screen and the balances on the
 * server's client record. Screen amounts are in UAH with two decimals, while server rests and
 * operation amounts are whole minor units, so 100.00 becomes 10000. The test client's main account
 * 101 starts at 1534050, i.e. 15,340.50. Hub opens the transfer hub for a logged-in client and
 * returns the run for the caller to dispose; Rest reads one account's current rest.
 */
using System.Linq;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>Transfers from the hub (own, this bank, another bank, invoice QR, another bank's card,
    /// preset transfers) and currency exchange, run through the real pages against the bank server stand-in.</summary>
    public class TransferJobsTests
    {
        /// <summary>
        /// The caller owns the returned run and must dispose it. The assertion fails early if the
        /// menu didn't reach the hub.
        /// </summary>
        static AppRun Hub()
        {
            var run = AppRun.LoggedIn();
            run.Host.Tap("Меню");
            run.Host.Tap("Переводы");
            Assert.Contains("== TransferStartPage ==", run.Screen);
            return run;
        }

        /// <summary>
        /// Reads from the named client's server record by account id; the value is in minor units,
        /// e.g. 1534050 for 15,340.50.
        /// </summary>
        static long Rest(AppRun run, string accountId, string login = "ivanov") => run.Client(login).AccountById(accountId).rest;

        [Fact]
        public void PresetTransferAsksItsExtraFieldsAndPaysTheBanksAccount()
        {
            using (var run = Hub())
            {
                run.Host.Tap("Оплата обучения");
                run.Host.Type("Сумма", "2500.00");
                run.Host.Type("ФИО студента", "Сидоренко О.В.");
                run.Host.Tap("Далее");
                // Далее with the contract number still empty stops on its message, even though the
                // amount and student name are filled.
                Assert.Contains("Номер договора не заполнен", run.Screen);
                run.Host.Tap("OK");
                run.Host.Type("Номер договора", "77/2024");
                run.Host.Tap("Далее");
                run.Host.Tap("Оплатить сейчас");
                Assert.Contains("платеж успешно создан и отправлен на исполнение", run.Screen);
                // 2500.00 UAH is 250000 minor units, and only that leaves 101.
                Assert.Equal(1534050 - 250000, Rest(run, "101"));
                var op = run.Client().operations.Last();
                // The preset's extra fields are written into the payment purpose.
                Assert.Contains("Оплата обучения, студент Сидоренко О.В., договор № 77/2024", op.dstinfo);
            }
        }

        [Fact]
        public void OwnTransferPaidNowMovesTheAmount()
        {
            using (var run = Hub())
            {
                run.Host.Tap("На свой счет или карту");
                run.Host.Type("Сумма", "100.00");
                run.Host.Tap("Далее");
                Assert.Contains("0.00 UAH", run.Screen);                 // fee between own cards
                run.Host.Tap("Оплатить сейчас");
                Assert.Contains("платеж успешно создан и отправлен на исполнение", run.Screen);
                // The 100.00 that leaves 101 arrives in 105 in full, since the fee is zero.
                Assert.Equal(1534050 - 10000, Rest(run, "101"));
                Assert.Equal(25000 + 10000, Rest(run, "105"));
            }
        }

        [Fact]
        public void TransferToAnotherClientsCardMovesAmountAndFee()
        {
            using (var run = Hub())
            {
                run.Host.Tap("На чужую карту своего банка");
                run.Host.Type("Карта получателя", "5375410000007777");
                run.Host.Type("Сумма", "120.00");
                run.Host.Tap("Далее");
                Assert.Contains("Получатель: ПЕТРЕНКО П. П.", run.Screen);
                // The 5.00 fee is charged to the sender only: 101 loses 120.00 + 5.00 = 12500, and
                // the recipient gains 12000.
                Assert.Contains("5.00 UAH", run.Screen);
                run.Host.Tap("Оплатить сейчас");
                Assert.Contains("платеж успешно создан и отправлен на исполнение", run.Screen);
                Assert.Equal(1534050 - 12500, Rest(run, "101"));
                Assert.Equal(30000 + 12000, run.Client("petrenko").accounts[0].rest);
            }
        }

        [Fact]
        public void TransferToAnotherBankFilledBySearchWithNonResidentCountry()
        {
            using (var run = Hub())
            {
                run.Host.Tap("На счет в другом банке");
                run.Host.Type("IBAN получателя платежа", "UA213223130000026007233566001");
                run.Host.Tap(run.Host.Items.First(i => i.Text == "<f002>").Number.ToString());   // search by IBAN
                // The search filled the recipient's name and code from the IBAN.
                Assert.Contains("{КП КИЕВВОДОКАНАЛ}", run.Screen);
                Assert.Contains("{03327664}", run.Screen);
                run.Host.Type("Сумма", "400.00");
                run.Host.Tap(run.Host.Items.First(i => i.Kind == "switch").Number.ToString());   // non-resident
                run.Host.Tap("Выберите страну");
                run.Host.Tap("Польша");
                run.Host.Tap("Далее");
                Assert.Contains("10.00 UAH", run.Screen);
                run.Host.Tap("Оплатить сейчас");
                Assert.Contains("платеж успешно создан и отправлен на исполнение", run.Screen);
                // The 10.00 fee shown before paying is added, so 101 drops by 400.00 + 10.00 =
                // 41000.
                Assert.Equal(1534050 - 41000, Rest(run, "101"));
                var op = run.Client().operations.Last();
                // The chosen country goes into dstextinfo, and the purpose filled by the search
                // goes into dstinfo.
                Assert.Equal("Нерезидент: Польша", op.dstextinfo);
                Assert.Contains("Оплата за водоснабжение", op.dstinfo);
            }
        }

        [Fact]
        public void InvoiceQrFromTheHubFillsTheTransferThatGoesToTheBasket()
        {
            using (var run = Hub())
            {
                int waiting = run.Client().basket.Count;
                run.Host.Tap("С помощью QR-кода");
                // The payload has one field per line. Its purpose is split over three lines whose
                // trailing spaces join them as "Оплата за рахунком № 15", and "UAH1250.50" becomes
                // the amount 1,250.50.
                run.Host.Scan("BCD\n002\n1\nUCT\n\n\nФОП Сидоренко\nUA223052990000026001234567890\nUAH1250.50\n3123456789\n\n\nОплата \nза рахунком \n№ 15");
                string screen = run.Screen;
                Assert.Contains("На счет в другом банке", screen);
                Assert.Contains("{1,250.50}", screen);
                Assert.Contains("{Оплата за рахунком № 15}", screen);
                run.Host.Tap("Далее");
                // The fee is 12.51 UAH, and the basket entry stores it as 1251 next to the 125050
                // amount.
                Assert.Contains("12.51 UAH", run.Screen);
                run.Host.Tap("В корзину");
                Assert.Contains("платеж успешно создан и помещен в корзину", run.Screen);
                var op = run.Client().basket.Last();
                Assert.Equal(waiting + 1, run.Client().basket.Count);
                // A basket entry holds the amount and fee but moves no money until it is paid.
                Assert.Equal((125050L, 1251L), (op.amount, op.fee));
                Assert.Contains("UA223052990000026001234567890", op.dstinfo);
                Assert.Equal(1534050, Rest(run, "101"));                 // waits in the basket
            }
        }

        [Fact]
        public void CardToCardWithTheCameraScannerPaysAmountAndFee()
        {
            using (var run = Hub())
            {
                run.Host.Tap("На карты других банков");
                run.Host.Tap("<f030>");                                   // camera
                // Card feeds the number as read by the camera, and the page shows it in groups of
                // four digits.
                run.Host.Card("4111111111111111");
                Assert.Contains("{4111 1111 1111 1111}", run.Screen);
                run.Host.Type("Сумма", "200.00");
                run.Host.Tap("Далее");
                Assert.Contains("Карта другого банка, зачисление до 30 минут", run.Screen);
                run.Host.Tap("Оплатить сейчас");
                Assert.Contains("платеж успешно создан", run.Screen);
                // 200.00 plus a 15.00 fee, so 21500 leaves 101.
                Assert.Equal(1534050 - 21500, Rest(run, "101"));
            }
        }

        [Fact]
        public void BuyCurrencyShowsBothSidesAndMovesBothAmounts()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Меню");
                run.Host.Tap("Обмен валют");
                run.Host.Tap("Купить валюту");
                // An amount over the balance is refused; the section still opens from the menu after it.
                run.Host.Type("Сумма", "100000.00");
                Assert.Contains("Недостаточно средств", run.Host.Tap("Далее"));
                run.Host.Tap("OK");
                // Two Backs leave the exchange section, so reopening it from the menu checks that
                // the page still opens after the refusal.
                run.Host.Back();
                run.Host.Back();
                run.Host.Tap("Меню");
                Assert.Contains("== CurrencyExchangePage ==", run.Host.Tap("Обмен валют"));
                run.Host.Tap("Купить валюту");
                run.Host.Type("Сумма", "100.00");
                run.Host.Tap("Далее");
                string screen = run.Screen;
                // 100.00 bought at the rate 41.50 costs 4,150.00 UAH.
                Assert.Contains("4,150.00", screen);
                Assert.Contains("41.50", screen);
                // The sender's row shows the sender's card, the recipient's row the recipient's.
                Assert.True(screen.IndexOf("414949******1234") < screen.IndexOf("Получатель"));
                Assert.True(screen.IndexOf("537541******5678") > screen.IndexOf("Получатель"));
                run.Host.Tap("Создать");
                Assert.Contains("Заявка подтверждена и взята в работу", run.Screen);
                // 101 pays 415000 (4,150.00 UAH), and account 102 receives 10000 (100.00).
                Assert.Equal(1534050 - 415000, Rest(run, "101"));
                Assert.Equal(120000 + 10000, Rest(run, "102"));
            }
        }

        [Fact]
        public void OwnTransferSavedToTheBasketWaitsAndAScheduleIsActiveAtOnce()
        {
            using (var run = Hub())
            {
                int waiting = run.Client().basket.Count;
                run.Host.Tap("На свой счет или карту");
                run.Host.Type("Сумма", "20.00");
                run.Host.Tap("Далее");
                run.Host.Tap("В корзину");
                Assert.Contains("платеж успешно создан и помещен в корзину", run.Screen);
                Assert.Equal(waiting + 1, run.Client().basket.Count);
                // Saving to the basket adds one entry and leaves 101 untouched.
                Assert.Equal(1534050, Rest(run, "101"));
                run.Host.Tap("OK");
                // OK and Back return to the hub so that a second transfer can start there.
                run.Host.Back();

                // A regular payment with the first run now: no code step (vNotSms "1"), it is active and has paid once.
                run.Host.Tap("На свой счет или карту");
                run.Host.Type("Сумма", "50.00");
                run.Host.Tap("Добавить в расписание");
                // The radio button has no text, so it is reached as the item numbered just before
                // its "Сейчас" label.
                run.Host.Tap((run.Host.Items.First(i => i.Text == "Сейчас").Number - 1).ToString());   // its radio button
                run.Host.Tap("Далее");
                run.Host.Tap("Добавить в расписание");
                run.Host.Tap("OK");
                Assert.Contains("== TransferStartPage ==", run.Screen);
                // The schedule's first run paid at once: 5000 left 101, while the basket still
                // holds only the first entry.
                var s = run.Client().schedules.Last();
                Assert.Equal(("230", "7", 5000L), (s.statcode, s.shid, s.op.amount));
                Assert.Equal(1534050 - 5000, Rest(run, "101"));
                Assert.Equal(waiting + 1, run.Client().basket.Count);
            }
        }

        [Fact]
        public void TransferPageChecksTheRecipientFieldsInOrder()
        {
            using (var run = Hub())
            {
                run.Host.Tap("На счет в другом банке");
                // Each call taps Далее, expects the next message and closes it with OK, so the
                // fields are checked one at a time in the order below.
                void Next(string message)
                {
                    run.Host.Tap("Далее");
                    Assert.Contains(message, run.Screen);
                    run.Host.Tap("OK");
                }
                Next("Счет получателя некорректен");          // only "UA": no IBAN, no account
                // One character shorter than the IBAN typed next: the account check now passes and
                // the IBAN check fails.
                run.Host.Type("IBAN получателя платежа", "UA21322313000002600723356600");
                Next("IBAN получателя некорректен");
                run.Host.Type("IBAN получателя платежа", "UA213223130000026007233566001");
                // A one-word purpose is refused, while Возврат долга passes.
                run.Host.Type("Назначения платежа", "Долг");
                Next("Назначение платежа некорректно");
                run.Host.Type("Назначения платежа", "Возврат долга");
                // Seven digits are refused, while the eight-digit 03327664 passes.
                run.Host.Type("ЕДРПОУ(ИНН) получателя", "1234567");
                Next("Код получателя некорректен");
                run.Host.Type("ЕДРПОУ(ИНН) получателя", "03327664");
                // A two-letter name is refused.
                run.Host.Type("Наименование получателя", "КП");
                Next("Наименование получателя некорректно");
                run.Host.Type("Наименование получателя", "КП КИЕВВОДОКАНАЛ");
                // With every recipient field accepted, only the missing amount remains, and
                // nothing was charged.
                Next("Сумма неопределена");
                Assert.Equal(1534050, Rest(run, "101"));
            }
        }

        [Fact]
        public void PayNowThatTheServerRefusesShowsWhyAndLeavesThePaymentInTheBasket()
        {
            using (var run = Hub())
            {
                int waiting = run.Client().basket.Count;
                run.Host.Tap("На свой счет или карту");
                run.Host.Tap("Источник");
                run.Host.Tap("Для интернета");                           // 250.00 UAH
                run.Host.Tap("Получатель");
                run.Host.Tap("Зарплатная");
                run.Host.Type("Сумма", "300.00");
                run.Host.Tap("Далее");
                run.Host.Tap("Оплатить сейчас");
                // The server's refusal quotes the available 250.00. The payment stays in the
                // basket, and both rests are unchanged.
                Assert.Contains("Недостаточно средств: доступно 250.00 UAH", run.Screen);
                Assert.Equal(waiting + 1, run.Client().basket.Count);
                Assert.Equal((25000L, 1534050L), (Rest(run, "105"), Rest(run, "101")));
            }
        }

        [Fact]
        public void CardToCardRefusesAShortNumberAndTakesACardFromNfc()
        {
            using (var run = Hub())
            {
                run.Host.Tap("На карты других банков");
                // Fifteen digits is one short of a card number, so the page refuses it.
                run.Host.Type("Карта получателя", "411111111111111");
                run.Host.Type("Сумма", "200.00");
                run.Host.Tap("Далее");
                Assert.Contains("Карта получателя некорректна", run.Screen);
                run.Host.Tap("OK");
                run.Host.Tap("<f8dd>");                                   // NFC
                run.Host.Card("5375410000007777");
                Assert.Contains("{5375 4100 0000 7777}", run.Screen);
                run.Host.Tap("Далее");
                // The card read over NFC belongs to this bank, so the page shows its owner.
                Assert.Contains("Карта нашего банка, получатель: ПЕТРЕНКО П. П.", run.Screen);
            }
        }

        [Fact]
        public void AQrCodeThatIsNoInvoiceIsReportedWithItsText()
        {
            using (var run = Hub())
            {
                run.Host.Tap("С помощью QR-кода");
                // A URL isn't an invoice: the message quotes the scanned text, and OK returns to
                // the hub.
                run.Host.Scan("https://example.com/pay");
                Assert.Contains("Данный QR-код не может быть обработан", run.Screen);
                Assert.Contains("https://example.com/pay", run.Screen);
                run.Host.Tap("OK");
                Assert.Contains("== TransferStartPage ==", run.Screen);
            }
        }

        [Fact]
        public void ExchangeRefusesTheSameCurrencyAndNoAmount()
        {
            using (var run = AppRun.LoggedIn())
            {
                run.Host.Tap("Меню");
                run.Host.Tap("Обмен валют");
                // Source and recipient start in the same currency, so the first Далее is refused.
                run.Host.Tap("Обменять валюту");
                run.Host.Type("Сумма", "50.00");
                run.Host.Tap("Далее");
                Assert.Contains("Валюты источника и получателя должны отличаться", run.Screen);
                run.Host.Tap("OK");
                run.Host.Tap("Получатель");
                run.Host.Tap("Текущий счёт EUR");
                // A zero amount is refused, and 102 keeps its 120000.
                run.Host.Type("Сумма", "0");
                run.Host.Tap("Далее");
                Assert.Contains("Сумма операции некорректна", run.Screen);
                Assert.Equal(120000, Rest(run, "102"));
            }
        }
    }
}
