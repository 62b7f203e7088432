using System.Collections.Generic;
using System;
#if WINDOWS_PHONE
using System.Windows;
using System.Device.Location;
#else
using Xamarin.Forms;
using Xamarin.Essentials;

#endif


namespace DalroNo
{
    internal static class LocaleMessages_UA {

      public static string GetMessage (string msgKey) {
         try {
            if (messages.ContainsKey (msgKey)) {
               return messages[msgKey].ToString ();
            }
            return msgKey;
         } catch {
            return msgKey;
         }
      }
      public static Dictionary<string, string> messages = new Dictionary<string, string> {

         {"EnterPassword", "Пароль користувача"}
         ,{"Activate", "Активація"}
         ,{"ActivateNow", "Активувати"}
         ,{"IsForgetPassword", "Забули пароль"}
         ,{"EnterTo", "Увійти"}
         ,{"NextStep", "Далі"}
         ,{"NextStepCreate", "Створити"}
         ,{"NextStepToRequest", "До заявок"}
         ,{"ReturnStep", "Назад"}
         ,{"LoadingData", "Працюю..."}
         ,{"PleaseWait", "зачекайте будь ласка..."}
         ,{"DataCopied", "Дані скопійовані"}
         ,{"PrintDogData", "Отримати договір"}
         ,{"PrintDocumentData", "Отримати документ"}
         ,{"ERROR", ""}
         ,{"NextData", "Ще..."}
         ,{"SuccessResult", "Результат операції"}
         ,{"NoConnection", "Немає зв`язку. Можливі причини: не відповідає сервер банку, інтернет на пристрої відсутній або додатку заборонено користуватися інтернетом" }
		 ,{"ClearImageData", "Очистити"}
		 ,{"PrintData", "Квитанція"}
         ,{"OK", "OK"}
         ,{"ForFirstEnter", "перший вхід або якщо пароль скасовано"}
         ,{"ForFirstEnterActivate", "Активація"}
         ,{"ApproveCode", "для підтвердження входу\nз даного пристрою\nВам відправлено СМС-код"}
         ,{"ApproveCodeChange", "для підтвердження змін\nВам відправлено СМС-код"}
         ,{"EnterApproveCode", "Введіть СМС-код"}
         ,{"EnterApprovePinCode", "Введіть пін-код RB24"}
         ,{"EnterApprovePinCodeAdd", "Повторіть пін-код RB24"}
         ,{"EnterTypeAuthToApp", "Змінити спосіб\nвходу у RB24"}
         ,{"EnterTypeAuthToAppHelp", "Бажаєте змінити спосіб входу на Touch, Face або пін? Скористайтесь персональним налаштуванням."}
         ,{"EnterTypeAuthToAppHeader", "ПІН-код не менше 4 цифр"}
         ,{"ChangeTypeAuthToApp", "Змінити способ входу"}
         ,{"Activation", "активація:"}
         ,{"CANCEL", "Відмінити"}
         ,{"CANCELUpperStart", "Відмінити"}
         ,{"OnlyChange", "Змінити >\nлогін"}
         ,{"AlertNotLogin", "Логiн користувача вiдсутнiй або його дліна некорректна"}
         ,{"AlertNotNewPassword", "Новий пароль користувача вiдсутнiй"}
         ,{"AlertNotPassword", "Пароль користувача вiдсутнiй"}
         ,{"AlertNotApproveCode", "Код пiдтвердження вiдсутнiй"}
         ,{"AlertNotApprovePassword", "Пiдтвердження паролю користувача вiдсутнє"}
         ,{"AlertNotPasswordCorrect", "Пароль повинен бути тільки латиньською та цифрами"}
         ,{"AlertApproveNotEqPassword", "Пароль та пiдтвердження паролю не спiвпадають"}
         ,{"AlertNotActivationCode", "Код активацiї вiдсутнiй"}
         ,{"AlertFunctionDevelope", "Функцiя у стадiї розробки"}
         ,{"AlertOKActivation", "От і все! Ваш обліковий запис активовано! Бажаємо приємного користування RB24"}
         ,{"AlertHelp", "Увага"}
         ,{"AlertHelpForgetPassword", "Зверніться будь ласка\n до контакт-центру  \nза тел.0 800 123 456\n або до найближчого відділення\nнашого банку"}
         ,{"AlertNotSecret", "Відповідь на запитання відсутня"}
         ,{"AlertNotSecretSelect", "Таємне питання не обрано"}
         ,{"AlertNotPhone", "Телефон користувача відсутній"}
         ,{"AlertNotLastName", "Прізвище користувача відсутнє"}
         ,{"AlertNotFirstName", "Ім'я користвача відсутнє"}
         ,{"AlertNotPinCodeError", "ПІН-код невірний"}
         ,{"AlertNotPinCode", "ПІН-код або його підтвердження не введено"}
         ,{"AlertNotPinCodeSize", "ПІН-код або його підтвердження не коректно"}
         ,{"AlertNotPinCodeEqual", "ПІН-код и його підтвердження не дорівнюють"}
         ,{"AlertSearchTwoSmall", "Недостатньо символів для пошуку"}
         ,{"AlertSearchTwoSmallPayment", "Введіть назву або частку назви або оберіть категорію пошуку"}
         ,{"AlertNotNotifyText", "Текст відгуку відсутній"}
         ,{"AlertNotWriteExtendedFile", "Для цієї операції додатку необходно доступ до сховища файлів. Надайте його будь ласка." }
		 ,{"AlertNotifySaveOk", "Дякуємо за Ваш відгук та Вашу увагу."}
         ,{"AlertNotifyOk", "Готово"}
         ,{"AlertWellcomeToApp", "Ласкаво просимо до RB24. Вам тут сподобається!"}
         ,{"AlertBadPhoneNumber", "Номер телефону вказан невірно !"}
         ,{"ChangeUserButton", "Змінити користувача"}
         ,{"WellcomeToRB24", "{fiouser}, \nЛаскаво просимо до RB24!"}
         ,{"BankAndDepartment", "Відділення та банкомати банку"}
         ,{"MoreTo", "Більше\n  "}
         ,{"MoreSelect", "Обрати\n  "}
         ,{"MoreFrom", "Згорнути\n  "}
         ,{"CashAvtomat", "Банкомати\nбанку"}
         ,{"CashAvtomatSmall", "Банкомати"}
         ,{"ConnectBankSmall", "Зв'язок з банком"}
         ,{"BankDepartment", "Відділення\nбанку"}
         ,{"BankDepartmentSmall", "Відділення"}
         ,{"ToBankDepartmentSmall", "До відділень"}
         ,{"ToBankCashBoxSmall", "До банкоматів"}
         ,{"MayBe", "-----------------------"}
         ,{"WellCome", "Ласкаво просимо"}
         ,{"DataNotFound", "Дані не знайдено"}
         ,{"DataNotInput", "не заповнено"}
         ,{"EnterNewLoginAlert", "Після успішної зміни логіна Ваш пароль буде скинутий, його необхідно буде задати заново"}
         ,{"EnterLogin", "Ваш логін"}
         ,{"EnterNewLogin", "Новий логін"}
         ,{"EnterCurrentPassword", "Існуючий пароль"}
         ,{"EnterSecretAnswer", "Відповідь"}
         ,{"EnterNewPassword", "Задайте пароль"}
         ,{"EnterRepeateNewPassword", "Повтор паролю"}
         ,{"EnterActivationCode", "Код активації"}
         ,{"EnterFinPhone", "Фін телефон"}
         ,{"EnterNoStartCode", "Код вже є"}
         ,{"EnterStartCode", "отримати код"}
         ,{"EnterManyDevices", "Одночасний доступ з декількох пристроїв"}
         ,{"EnterStartActivate", "Шановний користувач !\nЯкщо Ви виконуєте ПЕРШИЙ ВХІД або Вам ВИКОНАЛИ ЗБРОС ПАРОЛЮ, тоді Вам сюди.\n     З виниклими питаннями звертайтесь будь ласка до контакт-центру за телефоном 0 800 123 456. "}
         ,{"EnterStartContActivate", "Ви маєте отримати SMS з КОДОМ АКТИВАЦІЇ. Заповніть відповідні поля та натисніть ДАЛІ.  Якщо протягом 15 хвилин SMS не надходить, повторіть активацію. "}
         ,{"EnterInitPhone", "Фінансовий телефон"}
         ,{"EnterInitPhoneExt", "Введіть Ваш фінансовий телефон." }
	     ,{"EnterInitPhoneExt1", "Для Demo клиента фінансовий телефон\n +38 000 000 00 00" }

		 ,{"EnterAccessDenied", "Ваш обліковий запис заблоковано. З виниклими питаннями звертайтесь будь ласка до контакт-центру за телефоном 0 800 123 456." }
         ,{"EnterStartActivateExt", "Шановний Клієнте! Бачимо, що Ваш обліковий запис потребує активації. Ми Вам допоможемо!"}
         ,{"LblEnterLogin", "логін"}
         ,{"LblEnterNewLogin", "новий логін (тільки якщо маєте намір змінити старий)"}
         ,{"LblEnterNewPassword", "новий пароль"}
         ,{"LblEnterRepeateNewPassword", "повторіть новий пароль"}
         ,{"LblEnterActivationCode", "код активації"}
         ,{"InfoCaption", "Інформаційне повідомлення"}
         ,{"InfoDivision", "Відділення банку"}
         ,{"InfoBankomat", "Банкомати банку"}
         ,{"InfoCaptionDevelope", "Функція знаходиться в розробці та тестуванні."}
         ,{"NameFirmCaption", "ЗОРЯБАНК"}
         ,{"NameButttonInfo", "ІНФ"}
         ,{"NameButttonTools", "НАСТ"}
         ,{"NameMainMenu", "Меню"}
         ,{"SuccessMove", "Виконано"}
         ,{"NextMove", "Інші\n"}
         ,{"FilterMove", "фільтр\n"}
         ,{"ApproveAction", "Підтвердити"}
         ,{"ApproveOperationCode", "для підтвердження цієї операції\nВам відправлено СМС-код" }
         ,{"HeaderItemSource", "Джерело платежу"}
         ,{"HeaderDebtItemSource", "Джерело погашення"}
         ,{"SelectItemSource", "картка/рахунок"}
         ,{"SelectItemSourceSelected", "ви обрали"}
         ,{"SelectItemSpr", "оберіть потрібне"}
         ,{"SelectedItemSourceHeader", "ви обрали"}
         ,{"PaymentOnceHeader", "Платежі миттєві"}
         ,{"InputSourceNot", "джерело платежу не обрано"}
         ,{"IAllReadText", "Я ознайомився"}
         ,{"HelloNewUser", "Для майбутніх клієнтів нашого банку. Вкажіть будь ласка необхідну інформацію для зворотнього зв`язку. Дякуємо, що обрали наш банк."}
         ,{"HelloNewUserDoc", "Вітаємо Вас на сторіннці відправки документів RB24. Якщо Ви отримали запит співробітника банку на відправку документів, вкажіть номер телефона з котрим Ви проходили реєстрацію."}
         ,{"HelloNewUserNotify", "Вітаємо Вас на сторіннці відкликів RB24. Вкажіть будь ласка необхідну інформацію, щоб наш співробітник отримав змогу св'язатись з Вами. Телефон - обов'язково, e-mail - за бажанням"}

		 ,{"HelloNewTextNotify", "Введіть текст відгуку"}
         ,{"SelectItemSourceHeader", "Сплата послуги"}
         ,{"PaymentCategorySelect", "Оберіть категорію пошуку"}
         ,{"PaymentCategory", "Пошук в усіх категоріях"}
         ,{"PaymentAmountNational", "На суму"}
         ,{"PaymentCreateNowOk", "платіж успішно створено"}
         ,{"PaymentCreateOk", "платіж створено та перенесено у кошик"}
         ,{"PaymentCreatePaymentOk", "платіж створено та відправлено на виконання"}
         ,{"PaymentCreate", "створення платежу"}
         ,{"PaymentCreateRequest", "створити платіж"}
         ,{"PaymentName", "Платіж"}
         ,{"PaymentStatus", "Статус платежу"}
         ,{"PaymentAmount", "Сума"}
         ,{"PaymentAmountFee", "Комісія"}
         ,{"PaymentDestination", "Призначення"}
         ,{"PaymentAmountInput", "Введіть суму"}
         ,{"PaymentNow", "Сплатити зараз"}
         ,{"PaymentOnly", "Сплатити"}
         ,{"PaymentAll", "Сплатити все"}
         ,{"PaymentCopy", "Повторити"}
         ,{"PaymentDelete", "Видалити"}
         ,{"PaymentDeleteSelect", "видалити мічені"}
         ,{"PaymentFilter", "Фільтр вибору даних"}
         ,{"PaymentDateStart", "Дата початкова"}
         ,{"PaymentDateFinish", "Дата кінцева"}
         ,{"PaymentLoadData", "завантажити дані"}
         ,{"PaymentDatePeriod", "Оберіть період:"}
         ,{"PaymentFieldDataDolg", "Заборгованість"}
         ,{"PaymentFieldInputData", "Заповніть будь ласка"}
         ,{"PaymentCounterName", "Лічильник"}
         ,{"PaymentCounterPrev", "Попереднє"}
         ,{"PaymentCounterCurr", "Поточне"}
         ,{"PaymentCounterDelta", "Різниця"}
         ,{"PaymentMenuHelp", "     Шановний клієнте. В цьому разділі Ви маєте змогу створити новий платіж. У Вашому розпорядженні велика кількість різноманітних платежів від поповнення телефонів, до комунальних послуг, ігор, штрафів  т.щ. Також Ви можете використати в розділі платежів за одним клік моментальне створення платежу або його дублювання. "}
         ,{"PaymentLast", "Операції у RB24"}
         ,{"PaymentOld", "Архів платежів"}
         ,{"PaymentAddressHeader", "Платежі"}
         ,{"PaymentAddressAdd", "Додати нову адресу"}
         ,{"PaymentAddressPaymentWorktrendAdd", "Додати платіж"}
         ,{"PaymentAddressAddInstr", "Адреса, до якої будуть відноситись платежі, додайте новий, або платіть без прив'язки до адреси"}
         ,{"PaymentAddressNotAddInstr", "без прив'язки до адреси"}
         ,{"PaymentAddressWorktrendInstr", "Пояснення до платежів"}
         ,{"PaymentAddressSender", "Платник"}
         ,{"PaymentSelectRegion", "Оберіть область"}
         ,{"PaymentSelectWorktrend", "Оберіть категорію платежу"}
         ,{"PaymentSelectCity", "Оберіть населений пункт"}
         ,{"PaymentHeadInptCity", "Назва населеного пункту"}
         ,{"PaymentSelectInptCity", "введіть населений пункт"}
         ,{"PaymentSelectInptCityError", "Населений пункт не визначено або його назва некоректна"}
         ,{"PaymentSelectSaveAddress", "Зберегти"}
         ,{"PaymentSelectAddressHeadStreet", "Назва вулиці"}
         ,{"PaymentSelectAddressStreet", "введіть назву вулиці"}
         ,{"PaymentSelectAddressHeadBuild", "Будинок"}
         ,{"PaymentSelectAddressBuild", "введіть номер будинку"}
         ,{"PaymentSelectAddressHeadCorp", "Корпус"}
         ,{"PaymentSelectAddressCorp", "введіть номер корпусу"}
         ,{"PaymentSelectAddressHeadFlat", "Квартира"}
         ,{"PaymentSelectAddressFlat", "введіть номер квартири"}
         ,{"PaymentSelectInptStreetError", "Вулицю не визначено або її назва некоректна"}
         ,{"PaymentSelectInptBuildError", "Дом невизначений або його номер некоректний"}
         ,{"PaymentSelectInptFlatError", "Номер квартири некоректний"}
         ,{"PaymentSelectInptCorpError", "Номер корпусу некоректний"}
         ,{"PaymentSelectDeleteAddressHeader", "Видалення адреси зі списку"}
         ,{"PaymentSelectDeleteAddress", "Адреса буде видалена. Виконати"}
         ,{"PaymentSelectWorktrendOld", "Знайдено платежів:" }
		 ,{"PaymentSelectWorktrendOldAdd", "Додайте новий платіж" }
		 ,{"PaymentSelectWorktrendOldLast", "Останній платіж" }
         ,{"PaymentDocumentEraseAddress", "Ви хочете відв'язати платіж від адреси" }
		 ,{"PaymentEraseAddressDocument", "Відв'язати платіж від адреси" }
		 ,{"PaymentNotExec", "Сплата платежу невдалась. Перевірте будь ласка платіж у кошику." }

		 ,{"TransactionLast", "Останні транзакції"}
		 ,{"MyCardLast", "Джерело сплати"}
         ,{"BacketHeader", "Кошик"}
         ,{"BacketHeaderList", "Непідтверджені платежі"}
         ,{"BacketAllAmount", "на суму "}
         ,{"BasketPaymentNotSelected", "Платежі не обрано"} 
         ,{"BasketPaymentSelected", "Обрано платежів" }
		 ,{"BasketPaymentApproveCount", "Підтверджено платежів" }
		 ,{"BasketPaymentDelete", "Видалити обрані платежі" }
		 ,{"DebtHeader", "Заборгованість"}
         ,{"DebtHeaderList", "Обрано всього" }
         ,{"sayYes", "Виконати"}
         ,{"sayNo", "Відмінити"}
         ,{"BtnPaymentOnce", "платежі одного кліку"}
         ,{"BtnQuickTransfer", "Перекази"}
         ,{"BtnOperation", "операції"}
         ,{"BtnRename", "Перейменувати"}
         ,{"OperationHeader", "Операції"}
         ,{"OperationCurrentHeader", "Поточні"}
         ,{"OperationArchiveHeader", "Архів"}
         ,{"OperationReestrHeader", "Реєстр"}
         ,{"OperationReestrFilterYear", "Рік"}
         ,{"OperationReestrFilterHalfYear", "Півріччя"}
         ,{"OperationReestrFilterQuoteYear", "Квартал"}
         ,{"OperationReestrFilterMonth", "Місяць"}
         ,{"OperationReestrFilterWeek", "Тиждень"}
         ,{"OperationReestrFilter2Week", "Два тижні"}
         ,{"OperationReestrFilterDay", "Вчора"}
         ,{"OperationReestrAllCount", "Всього операцій" }
         ,{"OperationReestrAllAmount", "На суму" }
         ,{"OperationReestrDetail", "Операції"}
         ,{"OperationReestrFilterInterval", "Період"}
         ,{"DepositName", "Найменування депозита"}
         ,{"DepositAdd", "Відкрити новий депозит"}
         ,{"DepositAddSel", "Оберіть умови депозиту"}
         ,{"DepositRequest", "Заявки"}
         ,{"DepositCurrent", "Поточні депозити"}
         ,{"DepositTypeSel", "Обрано депозити"}
         ,{"DepositTypeNotSel", "Немає депозитів, що підпадають під умови фильтру"}
         ,{"DepositArchive", "Архів депозитів"}
         ,{"DepositMustAdd", "Поповнення"}
         ,{"DepositMustClose", "Достроково розірвати"}
         ,{"DepositMustInterest", "Відсотки"}
         ,{"DepositMustCapital", "Капіталізація"}
         ,{"DepositMayBe", "Так"}
         ,{"DepositNotMayBe", "Ні"}
         ,{"DepositInterestWeek", "щотижня"}
         ,{"DepositInterestMonth", "щомісяця"}
         ,{"DepositInterestEnd", "по закінченню терміну"}
         ,{"DepositInterestType", "річних"}
         ,{"DepositYes", "є"}
         ,{"DepositNo", "немає"}
         ,{"DepositAgreementNumber", "договір N "}
         ,{"DepositAgreementFromTo", "Строк дії"}
         ,{"DepositAgreementFrom", "від"}
         ,{"DepositAgreementTo", "до"}
         ,{"DepositAgreementCondition", "умови:"}
         ,{"DepositClientOpenWithAdd", "можливе поповнення"}
         ,{"DepositClientOpenWithoutAdd", "неможливе поповнення"}
         ,{"DepositClientOpenDay", "дн."}
         ,{"DepositClientAgreementOn", "на"}
         ,{"DepositReturnDest", "Куди повернути гроші"}
         ,{"DepositScheduleAdd", "Поповнювати\nза розкладом"}
         ,{"DepositWithoutSchedule", "Без поповнення\nза розкладом"}
         ,{"DepositScheduleAddAdd", "Поповнювати за розкладом"}
         ,{"DepositScheduleAmountAdd", "Поповнюємо на"}
         ,{"DepositAlterSource", "Інше джерело"}
         ,{"DepositTypeSchedule", "Вид розкладу поповнення"}
         ,{"DepositDayMonthSchedule", "Обраний день місяця"}
         ,{"DepositDayWeekSchedule", "Обраний день тижня"}
         ,{"DepositAgreeCommon", "Підтверджую про приєднання до Договору комплексного банківського обслуговування фізичних осіб» (відкриття та обслуговування депозитних рахунків в національній та іноземній валюті). З умовами вибраного вкладу ознайомлен(а), та погоджуюсь. З довiдкою про систему гарантування вкладiв фiзичних осiб ознайомлен(а)."}
         ,{"DepositAgreeCommonFond", "Довідка про систему гарантування вкладiв фiзичних осiб"}
         ,{"DepositAgree", "Згоден >"}
         ,{"DepositNoSchedule", "Відсутнє"}
         ,{"DepositApproveCode", "для підтвердження заявки\nВам відправлено СМС-код"}
         ,{"DepositApproveNotSMS", "довго немає СМС ?"}
         ,{"DepositApproveSMSTo", "Знову отримати СМС"}
         ,{"DepositRequestHeader", "Запити за депозитами"}
         ,{"DepositAmountAdd", "Сума поповнення"}
         ,{"DepositForAddSchedule", "Оберіть потрібний депозитний договір для поповнення за розкладом"}
         ,{"DepositSelectNeedData", "Оберіть потрібне"}
         ,{"DepositTypeGuarant", "Вид"}
         ,{"DepositTypeGuarantTo", "На кого"}
         ,{"DepositGuarantAdd", "Оформити довіреність"}
         ,{"DepositGuarantCurrent", "Діючі довіреності"}
         ,{"DepositGuarantWarning1", "Шановний клієнте, всі дані подаються виключно українською мовою. У разі невідповідності ідентифікаційних даних довіреної особи – довіреній особі буде відмовлено в обслуговуванні, плата за оформлення не повертається"}
         ,{"DepositGuarantWarning2", "Звертаємо Вашу увагу, що довіреність не може бути видана на ім’я неповнолітньої особи або особи, що є публічним діячем" }
         ,{"DepositGuarantWarning3", "Особа відмовилися від РНОКПП (ІПН) через релігійні переконання" }
         ,{"DepositHeaderData", "Довіреність оформлюється на:" }
         ,{"DepositCreateError1", "Не обрано джерело платежу або повернення коштів"}
         ,{"DepositCreateError2", "Валюти джерела та повернення не співпадають"}
         ,{"DepositCreateError3", "Валюти джерел не співпадають"}
         ,{"DepositCreateError4", "Некоректна сума депозиту" }
         ,{"DepositCreateError5", "Некоректна сума поповнення"}
         ,{"DepositCreateError6", "Оберіть тип розкладу" }
         ,{"DepositCreateError7", "Оберіть день розкладу" }
         ,{"DepositCreateError8", "Запит успішно виконано" }
         ,{"DepositCreateError9", "Повторна відправка СМС з кодом підтвердження виконано" }
         ,{"DepositCreateError10", "Для цього договору поповнення неможливе" }
         ,{"DepositRequestSchedule", "     Заявка на відкиття або поповнення депозиту, що підтверджена в операційний час виконується в той же день . Заявка, що підтверджена поза операційного часу, або у вихідний чи святковий день, буде виконана у найближчий банківский робочий день."}
         ,{"DepositStartMenuHelp", "     Шановний клієнте. В цьому розділі Ви маєте можливість створити новий, або поповнити вже існуючий депозит. Також Ви маєте можливість продивитись інформацію за поточними депозитами або архівом депозитів."}
         ,{"DepositMustAddNowHeader", "Поповнити депозит"}
         ,{"DepositMustReturnNowHeader", "Повернути депозит"}
         ,{"DepositMustAddNow", "Поповнити"}
         ,{"DepositMustReestsNow", "Виписка"}
         ,{"DepositMustReturnNow", "Повернути"}
         ,{"DepositMustReturnAlert", "Для дострокового розривання договору Вам необхідно звернутися до відділення № {%division%} ПАО \"АБ \"ЗоряБанк\", що знаходиться за адресою {%address%}." }
         ,{"DepositMustReturnAlertVip", "Для дострокового розривання договору Вам необхідно звернутися до Вашого персонального VIP менеджера." }
         ,{"DepositConfirmAgeement", "Підтвердіть отримання інформації"}
         ,{"DepositConfirmAgeementOk", "Я підтверджую"}
         ,{"DepositConfirmAgeementError", "Я не підтверджую"}
         ,{"DepositConfirmAgeementText", "Підтвердіть отримання від банку \"Довідки про систему гарантування вкладів фізичних осіб\", приєднання до \"Договору комплексного банківського обслуговування фізичних осіб \", ознайомлення та погодження з умовами обраного вкладу."}
         ,{"DepositConfirmAtention", "Уважно прочитайте"}
         ,{"DepositExtendOn", "Пролонгацію вкл"}
         ,{"DepositExtendOff", "Пролонгацію відкл"}
         ,{"DepositExtend", "Автопролонгація"}
         ,{"DepositExtendLongOff", "відключити"}
         ,{"DepositExtendLongOn", "включити" }
	     ,{"DepositExtendLongOffOk", "Автопролонгацію відключено" }
	     ,{"DepositExtendLongOnOk", "Автопролонгацію включено" }
         ,{"TransferToMyCardOrAccount", "На свій рахунок або картку"}
         ,{"TransferToForeignCardMyBank", "На чужу картку свого банку"}
         ,{"TransferToForeignAccountMyBank", "На чужий рахунок свого банку"}
         ,{"TransferToForeignBank", "На рахунок іншого банку"}
         ,{"TransferToForeignCardForeignBank", "На картки інших банків"}
         ,{"TransferFromForeignCardForeignBank", "З карток інших банків"}
         ,{"TransferToReturnDeposit", "Повернені депозити"}
         ,{"TransferHelp", "      У цьому розділі Ви маєте можливість виконати переказ на свою картку або рахунок, на інший рахунок або картку нашого банку, на рахунок в іншому банку.\n      Також Ви маєте можливість швидко поповнити картки в національній валюті інших банків.\n      Окрім того у Вас є можливість купувати або продавати валюту." }
         ,{"TransferRec", "Отримувач"}
         ,{"TransferSearch", "Пошук..."}
         ,{"TransferRecCard", "Картка отримувача"}
         ,{"TransferRecAccount", "рахунок отримувача"}
         ,{"TransferRecIban", "IBAN отримувача платежу"}
         ,{"TransferRecMfo", "Код банку отримувача"}
         ,{"TransferRecName", "Наименування отримувача"}
         ,{"TransferRecInn", "ЕДРПОУ(ІНН) отримувача"}
         ,{"TransferDestSchab", "Оберіть шаблон призначення платежу" }
         ,{"TransferRecDest", "Призначення платежу"}
         ,{"TransferQRCode", "Отримати з QR-коду"}
         ,{"TransferQRCodeGo", "Піднесите телефон до QR-коду"}
         ,{"TransferQRCodeWait", "Сканування буде виконано автоматично"}
         ,{"TransferNotAmount", "Сума невизначена"}
         ,{"ReceiverNotFound", "Отримувач невизначений"}
         ,{"TransferRecCardBad", "Картка отримувача некоректна"}
         ,{"TransferRecAccountBad", "Рахунок отримувача некоректний"}
         ,{"TransferRecIbanBad", "IBAN отримувача некоректний"}
         ,{"TransferDestBad", "Призначення платежу некоректно"}
         ,{"TransferRecMfoBad", "Банк отримувача некоректний"}
         ,{"TransferRecInnBad", "Код отримувача некоректний"}
         ,{"TransferRecNameBad", "Назва отримувача некоректна"}
         ,{"TransferNotSession", "Немає платіжної сесії"}
         ,{"TransferNotFee", "Комісія невизначена"}
         ,{"TransferFee", "Сума комісії"}
         ,{"TransferContinue", "Новий переказ"}
         ,{"TransferNotSchedule", "Данний вид переказу не може виконуватись за розкладом"}
         ,{"TransferNotFoundOperation", "Не знайшли потрібну операцію ?\nСпробуйте інше:"}

         ,{"TransferNerezident", "Отримувач не є резидент ?"}
         ,{"TransferChooseCountry", "Оберіть країну"}
         ,{"TransferChooseOneFromList", "Оберіть зі списку"}
         ,{"TransferP2PFinish", "Переказ завершено. Кошти будуть зараховані на картку отримувача протягом кількох хвилин"}

         ,{"TransferCurrencyHelp", "     В даному разділі Ви можете виконувати різні валютні операції. У доступі валютообмін."}
         ,{"TransferCurrencyExchange", "Обмін валют"}
         ,{"TransferCurrencyHeader", "Обмін валют"}
         ,{"TransferCurrencyExchangeAdd", "Додати заявку"}
         ,{"TransferCurrencySender", "Джерело"}
         ,{"TransferCurrencyReceiver", "Отримувач"}
         ,{"TransferCurrencyAmountSender", "Сума знята"}
         ,{"TransferCurrencyAmountReceiver", "Сума зарахована"}
         ,{"TransferCurrencyRate", "Курс"}
         ,{"TransferCurrencyError1", "Не обрано джерело операції"}
         ,{"TransferCurrencyError2", "Не обрано отримувача"}
         ,{"TransferCurrencyError3", "Сума операції некоректна"}
         ,{"TransferCurrencyError4", "Валюти джерела та отримувача повинні відрізнятися"}
         ,{"TransferCurrencyCreateOk", "Заявка підтверджена та прийнята до виконання"}
         ,{"TransferCurrencyToRequest", "Перегляд заявок"}
         ,{"TransferQRCodeHeader", "За допомогою QR-коду"}
         ,{"ToolsHeader", "Особисте налаштування"}
         ,{"ToolsHelp", "На цій сторінці Ви маєте можливість змінити свій пароль або локаль(українську або російську)"}
         ,{"ToolsUser", "Клієнт"}
         ,{"ToolsPhone", "Фінансовий телефон"}
         ,{"ToolsLoginChange", "Зміна логіну"}
         ,{"ToolsPasswordChange", "Зміна пароля"}
         ,{"ToolsLocaleChange", "Мова додатку"}
         ,{"ToolsLocaleChangeExt", "Налаштування"}
         ,{"ToolsSecretChange", "Зміна питання"}
         ,{"ToolsManyDevice", "Одночасний доступ"}
         ,{"ToolsSecret", "Таємне питання"}
         ,{"ToolsSecretNot", "Відсутнє"}
         ,{"ToolsSecretSelect", "Оберіть таємне питання"}
         ,{"ToolsEnter", "Входу до додатку"}
         ,{"ToolsEnterExt", "Логін+пароль, ПІН, TouchId або FaceId" }
	     ,{"ToolsEnterExt1", "Логін+пароль" }
	     ,{"ToolsEnterExt2", "ПІН" }
	     ,{"ToolsEnterExt3", "TouchId або FaceId" }
	     ,{"ToolsLocaleExt1", "Російська"}
         ,{"ToolsLocaleExt2", "Українська"}
         ,{"ToolsAccessChangeExt", "З різних пристроїв"}
         ,{"ToolsLookPassword", "Відображати введення паролю"}
         ,{"ToolsLookPasswordExt", "Відображати введення"}
         ,{"StatisticaHeader", "Діаграми статистики"}
         ,{"StatisticaAllAmount", "На суму"}
         ,{"StatisticaAllCount", "Кількість операцій"}
         ,{"StatisticaDiagrammaCircle", "Кругова"}
         ,{"StatisticaTable", "Таблиця"}
         ,{"ScheduleHeaderAdd", "Додати" }
	     ,{"ScheduleHeader", "Розклад операцій" }
	     ,{"ScheduleTransferAdd", "Додати переказ"}
         ,{"SchedulePaymentAdd", "Додати платіж"}
         ,{"ScheduleDepositAdd", "Поповнити депозит"}
         ,{"SchedulePaymentExec", "Запускати вручну"}
         ,{"SchedulePaymentNextStart", "Наступний запуск"}
         ,{"SchedulePaymentChange", "Виправити"}
         ,{"SchedulePaymentStart", "Запустити"}
         ,{"SchedulePaymentStop", "Зупинити"}
         ,{"SchedulePaymentEnd", "Срок дії"}
         ,{"SchedulePaymentHow", "Виконувати"}
         ,{"ScheduleDateFinish", "Діє до"}
         ,{"ScheduleExecNow", "Перший платіж"}
         ,{"ScheduleExecPaymentNow", "Зараз"}
         ,{"ScheduleExecPaymentAfter", "За розкладом" }
	     ,{"SchedulePaymentGood", "Платіж за розкладом створено"}
         ,{"ScheduleExecCredit", "Кредитні кошти"}
         ,{"ScheduleExecCreditYes", "Дозволено"}
         ,{"ScheduleExecCreditNo", "Заборонено"}
         ,{"ScheduleHelpLabel", "У цьому розділі клієнт керує своїми платежами за розкладом.Це платежі, перекази та поповнення депозитів. Створити шаблон операції, підтвердити його виконання, зупинити й запустити шаблон на вимогу."}
         ,{"SchedulePaymentApprove", "Підтвердити розклад"}
         ,{"SchedulePaymentShow", "дивитись розклад"}
         ,{"ScheduleExecCreditNew", "За рахунок кредитних коштів"}

		 ,{"ScheduleSpr1", "Щомісячно"}
         ,{"ScheduleSpr2", "Щотижня"}
         ,{"ScheduleSpr3", "За вимогою"}
         ,{"ScheduleSpr1_1", "Перший робочий"}
         ,{"ScheduleSpr1_2", "Останній робочий"}
         ,{"ScheduleSpr1_3", "Перший календарний"}
         ,{"ScheduleSpr1_4", "Останній календарний"}
         ,{"ScheduleSpr1_5", "Обрана дата"}
         ,{"ScheduleSpr2_1", "Пн"}
         ,{"ScheduleSpr2_2", "Вт"}
         ,{"ScheduleSpr2_3", "Ср"}
         ,{"ScheduleSpr2_4", "Чт"}
         ,{"ScheduleSpr2_5", "Пт"}
         ,{"ScheduleSpr2_6", "Сб"}
         ,{"ScheduleSpr2_7", "Нд"}
         ,{"ScheduleSprParam", "Параметри розкладу"}
         ,{"ScheduleSprRepeate", "Повторювати"}
         ,{"ScheduleSprRepeateDay", "День"}
         ,{"ScheduleSprRepeateDayNow", "День операції"}

         ,{"CreditHeader", "Кредити" }
	     ,{"CreditDefaultName", "Банківский кредит"}
         ,{"CreditStartMenuHelp", "     Шановний клієнте. В цьому разділі Ви маєте можливість передивитись інформацію про кредитии, як нові, так і старі"}
         ,{"CreditArchive", "Архів кредитів"}
         ,{"CreditCurrent", "Поточні кредити"}
         ,{"MyMain", "Головне"}
         ,{"MyOperation", "Операції"}
         ,{"MyStatistic", "Статистика операцій"}
         ,{"MyDebt", "Заборгованість"}
         ,{"MyCard", "Картки"}
         ,{"MyAccount", "Рахунки"}
         ,{"MyDeposit", "Депозити"}
         ,{"MyCredit", "Кредити"}
         ,{"MySchedule", "Розклад"}
         ,{"MyTransfer", "Перекази"}
         ,{"MyTheme", "Кольорова палітра" }
	     ,{"MyTransferCurrency", "Валютні операції"}
         ,{"MyPayment", "Платежі" }
	     ,{"MySafe", "Сейфові ячейки"}
         ,{"MyBasket", "Кошик"}
         ,{"MyImageDoc", "Відправка документів"}
         ,{"MyDivision", "Відділення банку"}
         ,{"MyBankomat", "Банкомати"}
         ,{"MyTools", "Особисті налаштування"}
         ,{"MyBankConnect", "Зв'язок з банком"}
         ,{"MyExit", "Вихід та скидання налаштувань"}
         ,{"MyRequests", "Заявки в РБ24"}
         ,{"MyGuarant", "Довіреність"}
         ,{"MyDiscover", "Для ознайомлення"}

         ,{"MyMainExt", "стартова сторінка"}
         ,{"MyOperationExt", "поточнi архiв реєстр"}
         ,{"MyStatisticExt", "діаграми статистики"}
         ,{"MyDebtExt", "погашення заборгованості"}
         ,{"MyCardExt", "основнi та додатковi"}
         ,{"MyAccountExt", "всi поточнi рахунки"}
         ,{"MyDepositExt", "депозитнi договори"}
         ,{"MyCreditExt", "кредитнi договори"}
         ,{"MyScheduleExt", "платежi за розкладом"}
	     ,{"MyTransferExt", "на картки та рахунки"}
	     ,{"MyTransferCurrencyExt", "обмін валют, перекази" }
	     ,{"MyPaymentExt", "комунальнi та iншi послуги"}
         ,{"MySafeExt", "Пролонгація договорів"}
         ,{"MyThemeExt", "Кольорова палітра"}
         ,{"MyBasketExt", "підтвердження платежiв"}
         ,{"MyDivisionExt", "дані відділень банку"}
         ,{"MyImageDocExt", "відправка документів"}
         ,{"MyBankomatExt", "дані банкоматів банку"}
         ,{"MyToolsExt", "налаштування користувача"}
         ,{"MyExitExt", "очистити вхідні налаштування"}
         ,{"MyRequestsExt", "Заявки в РБ24"}
         ,{"MyGuarantExt", "Довіреність"}
         ,{"MyDiscoverExt", "Для ознайомлення"}
         ,{"MySprav", "Довідки"}
         ,{"MySpravAdd", "Замовити довідку"}

         ,{"CurrentSafeDog", "Поточні договори" }
	     ,{"SafeNumberBox", "Номер ячейки:"}
         ,{"SafeSizeBox", "Розміри:"}
         ,{"SafeExtend", "Пролонгувати"}
         ,{"TypePaymentSelect", "Оберіть тип платежу"}
         ,{"TypePaymentHeader", "Типи платежів"}
         ,{"TypePaymentSearch", "Назву або частину" }
		 ,{"TypePaymentPlace", "назва платежу"}
         ,{"TypePaymentSelSearch", "Обране"}
         ,{"TypePaymentSelSearchAll", "Обрані платежі"}
         ,{"TypePaymentSearchAll", "Пошук отримувачів"}
         ,{"TypePaymentSearchAllMove", "Оберыть отримувача"}
         ,{"TypePaymentSearchReplace", "Змінити обране"}
         ,{"TypePaymentSearchContinue", "Продовжити пошук" }
	     ,{"TypePayment1", "Усі платежі"}
         ,{"TypePayment2", "Мобільний зв`язок" }
	     ,{"TypePayment3", "Комунальні платежі"}
         ,{"TypePayment4", "Стаціонарний зв`язок" }
	     ,{"TypePayment5", "Інтернет"}
         ,{"TypePayment6", "ТВ(каб. спутн.)"}
         ,{"TypePayment7", "Сплата штрафів"}
         ,{"TypePayment8", "Платежі у грах"}
         ,{"TypePayment9", "Соціцальні мережі" }
	     ,{"TypePayment10", "Фінансові послуги" }
	     ,{"TypePayment11", "Білети на поїзд"}
         ,{"TypePayment12", "Автобусні білети"}
         ,{"MessageClient", "Банківські повідомлення"}
         ,{"TimeExecData", "Дані на"}
         ,{"SelectOperRee", "Обрані операції"}
         ,{"SelectOperSchedule", "Шаблони операцій"}
         ,{"SelectDepositStatement", "Операції за договіром"}
         ,{"SelectMessage", "Обрано повідомлень"}
         ,{"PaymentToBasket", "У кошик"}
         ,{"PaymentToShedule", "Додати в розклад"}
         ,{"PaymentToStartPg", "До головної" }
		 ,{"TransferToForeighCardUkr", "Поповнення платіжних карток українських банків в UAH"}
         ,{"GoToBasket", "Перейти до кошику"}
         ,{"ContinuePayment", "Продовжити"}
                  ,{"ErrorAccessTicket", "Строк дії прав"}
         ,{"ErrorEmptyTicket", "Empty access ticket" }
	     ,{"ErrorAccessDenied", "access denied"}
         ,{"ErrorAccessNewEnter", "ВИКОНАЙТЕ ПОВТОРНИЙ"}
         ,{"GoToExitAppHeader", "Вихід з RB24"}
         ,{"GoToExitAppRequest", "Бажаєте вийти з RB24"}
         ,{"MapPlace", "Мапа знаходження"}
         ,{"RecordSearch", "Пошук обраного"}
         ,{"TouchIdEnable", "Підключити\nTouch ID"}
         ,{"TouchIdDisable", "Відключити\nTouch ID"}
         ,{"TouchIdStart", "Вхід за допомогою Touch ID підключено для користавача"}
         ,{"TouchIdFinish", "Вхід за допомогою Touch ID відключено" }
	     ,{"TouchIdEnter", "\n\nВхід за допомогою Touch ID"}
         ,{"TouchIdHeader", "Вхід до RB24\nза допомогою Touch ID\n{fiouser}, ласкаво просимо до RB24!\nДоторкніться пальцем до сенсора"}
         ,{"MyMobilePayment", "Поповнити мобільний"}
         ,{"MyMobilePaymentPhone", "Поповнення мобільних операторів"}
         ,{"ReestrationDemoMesHeader", "Вхід демоклієнта"}
         ,{"ReestrationDemoMesText", "Шановний користувач !\nВ цьому розділі Ви маєте можливість ознайомитись з інтерфейсом основних функцій додатку RB24.\nНе хвилюйтесь, якщо Ви отримаєте повідомлення про обмежені можливості демонстрації. Для діючих клієнтів RB24 обмежень немає." }
	    ,{"ReestrationInApp", "Стати клієнтом банку"}
        ,{"ReestrationInDemo", "Знайомство з RB24"}
        ,{"ReestrationInNotify", "Відклики, зауваження"}
        ,{"ReestrationInNotifyHeader", "Відклики, зауваження, побажання"}
        ,{"ReestrationInNotifyStart", "Шановний клієнте !\n           Даний розділ потрібен для того, щоб Ви змогли залишити свою думку про програму RB24, викласти проблеми, з якими зіткнулися, Ваші побажання, одним словом. Нам це потрібно, щоб удосконалювати додаток, враховувати помилки. У будь-якому випадку поганий відгук як і гарний - це зайвий привід для вдосконалення.\n         Все, що тут реалізовано - це важка праця великого колективу. Ми поважаємо Вас і сподіваємося на Вашу допомогу в даному питанні."}
        ,{"ReestrationPhone", "Номер телефону"}
        ,{"ReestrationLastName", "Вкажіть прізвище"}
        ,{"ReestrationFirstName", "Вкажіть ім'я"}
        ,{"ReestrationMiddleName", "Вкажіть по батькові"}
        ,{"ReestrationPhoneExample", "( приклад:  0941234567 )"}
        ,{"ReestrationPhonePayment", "приклад:  0941234567"}
        ,{"ReestrationPhonePaymentLabel", "Введіть ім'я або телефон\n ( приклад:  0941234567 )"}
        ,{"ReestrationPhoneAddressAccess", "Доступ до контактів відсутній, встановіть дозвіл на використання контактів у налаштуваннях Вашого смартфону"}
        ,{"ReestrationExample", "приклад:"}
        ,{"ReestrationSuccess", "Дякуємо за заявку на реєстрацію. У найближчий час з Вами зв'яжуться працівники банку."}
        ,{"ReestrationApprove", "Підтвердити >"}
        ,{"ReestrationApproveCode", "для підтверждення регістрації\nВам відправлено СМС-код"}
        ,{"ReestrationDocApproveCode", "для продовження роботи\nВам відправлено СМС-код"}
        ,{"ReestrationInImage", "Відправка документів"}
        ,{"ReestrationInn", "Вкажіть РНОКПП"}
        ,{"ReestrationDocSeria", "Вкажіть серію паспорту"}
        ,{"ReestrationDocNumber", "Вкажіть номер паспорту"}
        ,{"ReestrationUserMail", "e-mail"}
        ,{"ReestrationUserName", "Як до Вас звертатись"}
        ,{"DevicePermissionStorage", "Для цієї операції додатку потрібен доступ до сховища файлів"}
        ,{"Policy", "Політика конфіденційності"}
        ,{"PolicyPublic", "Публічний договір" }
	     ,{"PolicyHeader", "Політика конфіденційності"}
        ,{"ConnectToBank", "Зв'язатися з банком\n(натисніть для зв'язку)"}
            
			
		 ,{"CurrencyRateHeader", "Курси валют"}
         ,{"CurrencyRateBuy", "Купівля"}
         ,{"CurrencyRateSell", "Продаж"}
         ,{"CurrencyRateNbu", "Курс НБУ"}
         ,{"CurrencyRateChange", "Обмін"}

		 ,{"CurrencyExchangeOpenAcc", "Немає потрібного рахунку ? Відкрийте його" }
	     ,{"HeaderAccounts", "Мої рахунки" }
	     ,{"ClosedAccounts", "Закриті рахунки"}
         ,{"ActiveAccounts", "Діючі рахунки"}
         ,{"CreateAccount", "Відкрити рахунок"}

		 ,{"LoginTypeAuthLoginPassword", "Логін + пароль"}
         ,{"LoginTypeAuthToichId", "TouchID (або FaceID)"}
         ,{"LoginTypeAuthPinCode", "ПІН-код RB24"}
         ,{"PhotoNotReq", "Заповніть на формі дані:"}

		 ,{"PhotoTake", "Зробити фото"}
         ,{"PhotoHeader", "Фото документів"}
         ,{"PhotoSaveAtention", "Попередження"}
         ,{"PhotoSaveAtention1", "У пакеті вітсутні деякі зображення. Продовжити відправку"}
         ,{"PhotoNotFound", "Фото документів для відправки відсутні"}
         ,{"PhotoSave", "Відправити дані"}
         ,{"PhotoMakePlease", "Місце для фото"}
         ,{"PhotoImageNoData", "Документи, що потребують відправку, відсутні"}
         ,{"PhotoImageStartScanHeader", "Інструкції перед початком сканування"}
         ,{"PhotoImageStartScan", "Почати сканування"}
         ,{"PhotoInstruction", "Документ має бути сфотографований на темній рівній поверхні. Документ повинен виглядати плоским, без видимих згинів або заминання. Всі чотири краю документа повинні бути правильними - переконайтеся, що всі підписи, номери або друку потрапили в кадр! Будь-яке слово і цифри в документі повинні бути чіткими і читаються. Фотографії повинні бути не змазаними і без відблисків. Документ, що містить відбитки печаток або фотографії (наприклад, паспорт), повинен бути сфотографований у кольоровому режимі, щоб кожен елемент було розбірливо видно."}
         ,{"PhotoCameraNotAccess", "Можливо додаток не має доступу до камери. Дозвольте доступ до камери. Або версія Вашої ОС нижче ніж треба."}
         ,{"AddressBookNotAccess", "Можливо додаток не має доступу до с адресної книги. Дозвольте доступ до адресної книги"}
         ,{"AccessDenied", "Доступ відсутній" }
	     ,{"CurrencyExchangeBuy", "Придбати валюту"}
         ,{"CurrencyExchangeSend", "Продати валюту"}
         ,{"CurrencyExchangeConv", "Обміняти валюту"}
         ,{"SelectNewTheme", "Оберіть потрібну тему"}
         ,{"SelectTheme", "Зміни налаштування"}
         ,{"SelectThemeOk", "Налаштування активується після перезавантаження додатку."}
         ,{"HowToConnect", "Як зв`язатись"}
         ,{"Cancel", "Відміна"}
         ,{"ViberConnect", "https://chats.viber.com/raldavo/uk"}
         ,{"ThemeColourDefault", "Головна"}
         ,{"ThemeColourDarkness", "Darkness"}
         ,{"ThemeColourLoveRaldavo",  "Я люблю Зорябанк"}
         ,{"ThemeColourVip", "Зорябанк і тільки Зорябанк"}
         ,{"ThemeColourVipInvertor", "І знову Зорябанк"}
         ,{"ThemeColourNightRaldavo", "Вечірній Зорябанк"}
         ,{"ThemeColourFiftyRaldavo", "50 відтінків Зорябанк"}
         ,{"PayPassAlert", "Переконайтесь, що NFC увімкнено та піднесіть картку с PayPass до мобільного пристрою"}
         ,{"TextOr", "або"}
         ,{"SMSNotEnter", "Шановний Клієнте ! Якщо Ви не бажаєте вводити код з SMS повідомлення, дайте додатку доступ до SMS."}
         ,{"SMSNotLogin", "Не отримали SMS за 5 хвилин. Нажміть Повернутися та повторіть спробу"}
         ,{"DisplayParams", "Параметри дісплея"}
         ,{"DataNextIdantificate", "Дата повторної ідентифікації"}
         ,{"VersionAlert", "Ваша версія RB24 застаріла :-("}
         ,{"VersionAlertRequest", "Оновити?"}

         ,{"Version", "v.79.2021.0219"}

      };
   }
}
