/*
 * Builds, entirely in code, a Xamarin.Forms page for a single money transfer. The user picks a
 * source card or account and a receiver, which is an own account, a card, an account or IBAN, or
 * full payee details, then enters an amount, a purpose and an optional schedule. LoadSourcePayment
 * fills the source, receiver and alternative-source collections and shows the blocks the transfer
 * type needs, and VerifyLoadFee copies the entries into the page's v* fields and sets ver before
 * any request. Requests run as pairs handed to App.RootPg.showWaitAsync2: a work method such as
 * startTransferTo or execPaymentSelfTo calls the service and reports through SetRequestResult and
 * SetWaitPageError, and its *Ok partner updates the controls. After the fee is calculated the form
 * becomes read-only labels, and the user saves to the basket, pays now, or fills the schedule
 * panel and may then enter an approval code. Most handlers check and set the shared isActive flag
 * so they do not overlap.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Collections.ObjectModel;

using DalroNo;
using NordaLia;

namespace  ValsaTo
{
    /// <summary>
    /// All form state lives in this page's own fields rather than in a view model. The v* strings
    /// are filled from list rows by the Return* methods and from the entries by VerifyLoadFee, then
    /// passed by position to the fee and create requests. vTypeTransfer is assigned only in the
    /// constructor here, so any type other than "0" has to be placed on the public field before
    /// LoadSourcePayment and SetIndividualTransfer run, because both choose the visible blocks from
    /// it.
    /// </summary>
    public class TransferPage: ContentPage
    {
        /*
        *  Vars Region Start
        */ 
        /* Откуда */
        public int      vIdRowSource;           // Номер строки откуда
        /// <summary>
        /// An empty vTypeSource means no source is chosen. VerifyLoadFee stops with the
        /// InputSourceNot message in that case, and ReturnInputItemSource blanks only this field
        /// when it is given a negative row.
        /// </summary>
        public string   vTypeSource;            // Тип откуда
        public string   vIdSource;              // Идентификатор откуда
        public string   vNumberSource;          // Номер откуда
        public string   vNameSource;            // Название откуда
        public string   vNameSourceFull;        // Полное название откуда
        /// <summary>
        /// vCurrency drives list filtering. For own transfers (type "0") the receiver and
        /// alternative-source lists are loaded in this currency, and SelectRecAndSource2AfterSource
        /// compares it with vrCurrency to decide whether the receiver list must be rebuilt.
        /// </summary>
        public string   vCurrency;              // ISO-код валюты откуда - Источника

        /// <summary>
        /// vCurrencyISO is the code appended after the fee amount in startTransferToOk, so the fee
        /// is labelled with the source's currency.
        /// </summary>
        public string   vCurrencyISO;           // Международный код валюты откуда
        /// <summary>
        /// Sent as the first argument of both GetTransferFeeData and CreateTransferPaymentData.
        /// </summary>
        public string   vDeviceId;              // Идентификатор устройства откуда
        /* Куда */
        public string   vrTypeSource;           // Тип куда
        /// <summary>
        /// The vr* fields mirror the source fields for the receiver and are written only by
        /// ReturnInputRec, from rows of inputRecItemCollection.
        /// </summary>
        public string   vrIdSource;             // Идентификатор куда
        public string   vrNumberSource;         // Номер куда
        public string   vrNameSource;           // Название куда
        public string   vrNameSourceFull;       // Полное название куда
        /// <summary>
        /// vrCurrency is also handed to the receiver picker in OnButSelectRecSourceClicked,
        /// together with the type filter "3".
        /// </summary>
        public string   vrCurrency;             // ISO-код валюты куда - Получателя

        public string   vrCurrencyISO;          // Международный код валюты куда
        public string   vrDeviceId;             // Идентификатор устройства куда
        /* Выбор откуда */
        public int      selectedRec;            // Выбранная строка
        /* Платеж */
        public string   vSession;               // Сессия платежа
        /// <summary>
        /// vAmount is produced by GetAmountPay from the amount entry through StrToMoneyIntStr and
        /// becomes "0" when that returns empty. VerifyLoadFee rejects both "" and "0".
        /// </summary>
        public string   vAmount;                // Сумма платежа
        /// <summary>
        /// vFee comes back from GetTransferFeeData as text. startTransferToOk parses it as a
        /// decimal, rounds it to a whole number and divides by 100 for display, so "1250" is shown
        /// as 12.50.
        /// </summary>
        public string   vFee;                   // Сумма комиссии
        /// <summary>
        /// Returned with the fee and shown as is under the receiver number through
        /// lblentTransferInfo.
        /// </summary>
        public string   vInfo;                  // Комментарии к комиссии
        /* Получатель */
        public string   vTypeTransfer;          // Тип перевода: 0-Самому себе, 1-На карту, 2-На счет, 3-Physycal, 4-Долг
        /// <summary>
        /// vRecTransfer is the receiver card or account number with line breaks and spaces removed.
        /// VerifyLoadFee empties it when a real IBAN was entered.
        /// </summary>
        public string   vRecTransfer;           // Номер получателя
        /// <summary>
        /// Checked only when no IBAN is used: for type "3" VerifyLoadFee then requires exactly six
        /// characters.
        /// </summary>
        public string   vMfoRec;                // МФО получателя
        public string   vInnRec;                // Инн получателя
        public string   vNameRec;               // Название получателя
        /// <summary>
        /// vIbanRec stays empty when the IBAN box holds nothing or only the prefilled "UA".
        /// Otherwise it replaces both the account number and the MFO in the request.
        /// </summary>
        public string   vIbanRec;               // Iban получателя
        public string   vDest;                  // Назначение
        /// <summary>
        /// vParamDop1 to vParamDop3 are read only for an individual transfer (pinditem set), and
        /// they replace the {ParamDop1}..{ParamDop3} markers in the purpose text.
        /// </summary>
        public string   vParamDop1;             // Параметр 1
        public string   vParamDop2;             // Параметр 2
        public string   vParamDop3;             // Параметр 3
        /// <summary>
        /// Holds the IBAN entry text with line breaks removed; it is written when the IBAN field is
        /// completed.
        /// </summary>
        public string   oIbanRec;
        /// <summary>
        /// vCountryRec holds the id of the country picked in the non-resident block. Toggling the
        /// non-resident switch, or cancelling the country dialog, resets it to "".
        /// </summary>
        public string   vCountryRec;

        /* Управление */
        public bool     isActive;               // =true главный элемент на обработке
        /// <summary>
        /// When false, the QR, receiver-picker, purpose-template and both search handlers return at
        /// once. SetEnablePayment keeps it in step with which controls are editable.
        /// </summary>
        public bool     isEnablePayment;        // =true поля платежа разрешены для ввода
        /// <summary>
        /// startTransferTo clears it before each fee request and only startTransferToOk sets it.
        /// This lets OnButStartScheduleClicked tell whether the last fee request completed.
        /// </summary>
        public bool     isGoodStartTransfer;    // =true расчет комиссии прошел успешно

        /* Заполняемые при поиске переменные */
        public string   vSearchInn;             // ИНН для поиска карты или счета
        public string   vSearchRec;             // Запрос, карта/счет, для поиска карты или счета
        /// <summary>
        /// Must be exactly 29 characters after trimming before an IBAN search is started.
        /// </summary>
        public string   vSearchIbanRec;

        /* Заполняемые при регулярном */
        public int      vIsSchedule;            // =0 по умолчанию - нет, =1 регулярный платеж
        /// <summary>
        /// Reset to 0 when OnButReturnTransferClicked goes from the confirmation step back to
        /// editing.
        /// </summary>
        public int      vIsScheduleThis;
        /// <summary>
        /// The v2* fields describe the alternative source of a scheduled payment.
        /// ReturnInputSource2 fills them from inputSource2ItemCollection, or blanks all of them for
        /// a negative row.
        /// </summary>
        public string   v2TypeSource;           // Тип Альтернативного источника
        public string   v2IdSource;             // Идентификатор Альтернативного источника
        public string   v2NumberSource;         // Номер Альтернативного источника
        public string   v2NameSource;           // Название Альтернативного источника
        public string   v2NameSourceFull;       // Полное название Альтернативного источника
        public string   v2Currency;             // ISO-Код валюты Альтернативного источника
        public string   v2CurrencyISO;          // Международный код валюты Альтернативного источника
        public string   v2DeviceId;             // Идентификатор устройства Альтернативного источника

        /* Данные расписания: Элемент, День, Дата окончания, Немедленная, В долг, Альтернативный источник */
        public string   vElementschedule;       // Элемент расписания
        /// <summary>
        /// Kept only when the schedule element is "4" or "9". For any other element
        /// OnButSaveTransferClicked clears it, and for those two an empty day is rejected.
        /// </summary>
        public string   vNday;                  // День месяца расписания
        /// <summary>
        /// Reset to "0" whenever a one-off payment is saved or paid.
        /// </summary>
        public string   vExecschedulenow;       // =0 - не исполнять сразу, =1 - исполнить сразу
        public string   vExecschedulecredit;    // =0 - исполнять с текущего счета, =1 - исполнять с суммы в долг
        public string   vDatefinishschedule;    // Окончание платежа
        /// <summary>
        /// Set from the vtmpId argument of SetTransferParamSchedule and passed unchanged to
        /// CreateTransferPaymentData.
        /// </summary>
        public string   vScheduleIdOld;         // Идентификатор шаблона, редактируемого 
        /// <summary>
        /// Receives the payment id from the create request on the schedule path;
        /// approveScheduleTransfer sends it back together with the typed code.
        /// </summary>
        public string   vPayId;                 // Идентификатор платежа
        public string   vTemplateId;            // Идентификатор шаблона

        /* Показ подтверждения платежа после создания */
        public int      countReloadSms;         // Количество попыток проверки

        /// <summary>
        /// Set by the search handlers: 0 means search by account number, 1 by INN, 2 by IBAN.
        /// execSearchRecToOk uses it to decide which entries to overwrite with the found data.
        /// </summary>
        public int      vTypeSearch;            // Вид поиска

        /* Checks to return request */
        public bool     ver;

        /* Признак собственной операции */
        private Boolean IsPaymentNow;           // Признак исполнения операции сразу

        /* Десятичный разделитель сумм */
        public string   sp;

        /* Переменные обработки движения по экрану - пролистывание слева направо справа налево */
        double initialX = 0; double finalX = 0; double initialY = 0; double finalY = 0;

        /* Коллекция выбираемых счетов и карт Откуда */
        public ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
        /* Коллекция выбираемых счетов и карт Куда */
        public ObservableCollection<InputSourceItemClass> inputRecItemCollection = new ObservableCollection<InputSourceItemClass>();
        /* Коллекция выбираемых счетов и карт - Альтернативный источник для регулярных */
        public ObservableCollection<InputSourceItemClass> inputSource2ItemCollection = new ObservableCollection<InputSourceItemClass>();
        /* Коллекция выбираемых шаблонов назначений */
        public ObservableCollection<SprItemClass> destItemCollection = new ObservableCollection<SprItemClass>();
        /* Коллекция корзины */
        private ObservableCollection<OperationItemClass> basketItemCollection = new ObservableCollection<OperationItemClass>();

        /* Выбранный объект источника получателя */
        public InputSourceItemClass         pitemsourcerec;

        /* Выбранный объект альтернативного источника получателя */
        public InputSourceItemClass         pitemsource2;

        /* Выбранный объект Расписания */
        public SprItemClass                 pitemschedule;

        /* Выбранный объект дня Расписания */
        public SprItemClass                 pitemdayschedule;

        /* Выбранный объект недели Расписания */
        public SprItemClass                 pitemweekschedule;

        /* Индивидуальный перевод */
        public OperationItemClass           pinditem;


        /* Таблица элементов на странице - Переменные */
        private WaitPageView     	        WpView;                         // Ожидание ответа
        /// <summary>
        /// SetPopupData creates each of these popup views and adds it to SlPopupPage. The exception
        /// is WpViewAfter, which goes into SlPopupWaitPage.
        /// </summary>
        private MessageInfoView  	        InfoMsgView;                    // Сообщение на экране
        private ErrorView        	        ErrView;                        // Вывод ошибки на экран
        private RequestInfoView             RegView;                        // Всплывающая страница информации
        private MainMenuView                MenuView;                       // Всплывающая главное меню
        private SprSelectView               SpView;                         // Список при выборе в диалоговом окне
        private SourcePaymentView           SrView;                         // Список при выборе счетов и карт для платежа
        private WaitPageView     	        WpViewAfter;                    // Ожидание ответа

        /// <summary>
        /// vNameOut through vIbanOut carry the result of execSearchRecTo over to execSearchRecToOk.
        /// execSearchRecTo blanks them first, so a hit from an earlier search is never reused.
        /// </summary>
        private string                      vNameOut;
        private string                      vTransferOut;
        private string                      vMfoOut;
        private string                      vInnOut;
        private string                      vDestOut;
        private string                      vIbanOut;
        /// <summary>
        /// When it is "1", execSchedulePaymentSelfToOk closes the page through StartClosePage
        /// instead of showing the approval block. execSchedulePaymentSelfTo sets it to "1" before
        /// creating a schedule.
        /// </summary>
        private string                      vNotSms;


        /* Таблица элементов на странице */
        public Boolean                      isSourceSelected;               // =true Откуда выбрано
        public Boolean                      isSourceRecSelected;            // =true Куда выбрано
        public StandartMainEmptyHeader      StSlEmptyHaeder;                // Верхний пустой заголовок
        public StandartNavigateTopPanel     StSlNavigatePanel;              // Верхняя навигационная панель
        /// <summary>
        /// The code places the navigation panel in row 0, the source card in row 2 and the main
        /// content in row 4. The button panels span rows 6 and 7, and the popup layers cover all
        /// eight rows.
        /// </summary>
        public Grid                         StGrMain;                       // Таблица основная
        /* Откуда */
        private StandartItemSource          SlSourceData;
        private StackLayout                 SlFirterSource;
        private StackLayout                 sHeaderSelectted;
        private Label                       sHeaderSourceType;
        private Label                       sHeaderSelectNow;
        private Label                       sHeaderIcon;
        private Label                       sHeaderIconClose;
        private StackLayout                 StackLayoutCurrentSource;
        private Label                       CurrentSourceIcon;
        private Label                       CurrentSourceNumber;
        private Label                       CurrentSourceRest;
        private Label                       CurrentSourceCurrency;
        private Label                       CurrentSourceName;
        /* Куда */
        private StandartItemSource          slRec;
        private StackLayout                 SlFirterSourceRec;
        private StackLayout                 sHeaderSelecttedRec;
        private Label                       sHeaderSourceTypeRec;
        private Label                       sHeaderSelectNowRec;
        private Label                       sHeaderIconRec;
        private Label                       sHeaderIconCloseRec;
        private StackLayout                 StackLayoutCurrentRec;
        private Label                       CurrentSourceIconRec;
        private Label                       CurrentSourceNumberRec;
        private Label                       CurrentSourceRestRec;
        private Label                       CurrentSourceCurrencyRec;
        private Label                       CurrentSourceNameRec;
        /* Откуда Куда */
        private StackLayout                 slPaymentBlock;
        /// <summary>
        /// When the purpose editor gains focus, SetLayoutPosition scrolls this view to bring
        /// slDestination to the top.
        /// </summary>
        private StandartScrollView          svRec;
        private StackLayout                 slQRCode;
        private StackLayout                 slAmount;
        private ExtendedEntry               entAmount;
        private BoxView                     bvAmount;
        /// <summary>
        /// Each input has an editable control with its underline (bv*) and a read-only label with
        /// its own underline (lblent*, lnInput*). SetEnablePayment shows one pair and hides the
        /// other.
        /// </summary>
        private Label                       lblentAmount;
        private BoxView                     lnInputAmount;
        /// <summary>
        /// LoadSourcePayment makes this visible only for transfer types "2" and "3". SetParamQRCode
        /// and CommitParamQRCode write the IBAN only when the block is visible.
        /// </summary>
        private StackLayout                 slIbanRec;
        private Entry                       entIbanRec;
        private Label                       lblentIbanRec;
        private Label                       imgSearchIban;
        private BoxView                     bvIbanRec;
        private BoxView                     lnInputIbanRec;
        private StackLayout                 slTransferRec;
        private Label                       lblTransferRec;
        private Entry                       entTransferRec;
        private Label                       lblentTransferRec;
        /// <summary>
        /// Receives vInfo from the fee response. Unlike the other read-only labels it is not hidden
        /// at creation.
        /// </summary>
        private Label                       lblentTransferInfo;
        private BoxView                     bvTransferRec;
        private BoxView                     lnInputTransferRec;
        private StackLayout                 slMfoRec;
        private Entry                       entMfoRec;
        private Label                       lblentMfoRec;
        private BoxView                     bvMfoRec;
        private BoxView                     lnInputMfoRec;
        private StackLayout                 slNameRec;
        private Entry                       entNameRec;
        private Label                       lblentNameRec;
        private BoxView                     bvNameRec;
        private BoxView                     lnInputNameRec;
        private StackLayout                 slInnRec;
        private Entry                       entInnRec;
        private Label                       lblentInnRec;
        private Label                       imgSearchInn;
        private BoxView                     bvInnRec;
        private BoxView                     lnInputInnRec;
        private StackLayout                 slDopRec1;
        private Label                       lblDopRec1;
        private Entry                       entDopRec1;
        private Label                       lblentDopRec1;
        private BoxView                     bvDopRec1;
        private BoxView                     lnInputDopRec1;
        private StackLayout                 slDopRec2;
        private Label                       lblDopRec2;
        private Entry                       entDopRec2;
        private Label                       lblentDopRec2;
        private BoxView                     bvDopRec2;
        private BoxView                     lnInputDopRec2;
        private StackLayout                 slDopRec3;
        private Label                       lblDopRec3;
        private Entry                       entDopRec3;
        private Label                       lblentDopRec3;
        private BoxView                     bvDopRec3;
        private BoxView                     lnInputDopRec3;
        /// <summary>
        /// slDopMes1..3 hold schedule information labels that SetIndividualTransfer fills from
        /// pinditem and shows one by one.
        /// </summary>
        private StackLayout                 slDopMes1;
        private Label                       lblentDopMes1;
        private StackLayout                 slDopMes2;
        private Label                       lblentDopMes2;
        private StackLayout                 slDopMes3;
        private Label                       lblentDopMes3;
        private StackLayout                 slDestination;
        private StackLayout                 slSelectDestShab;
        private Editor                      entDest;
        private Label                       lblentDest;
        private BoxView                     bvDestDown;
        private BoxView                     lnInputDest;
        /// <summary>
        /// Hidden until a fee has been calculated; startTransferTo hides it again before each new
        /// fee request.
        /// </summary>
        private StackLayout                 slFee;
        private Label                       lblAmountFee;

        /* Выбор страны нерезидент */
        private StackLayout                 slCountryRec;
        /// <summary>
        /// Its callback SetToggledNerezident shows the country chooser when GetSwitchData returns
        /// 1.
        /// </summary>
        private StandartSwitchButton        swNerezident;
        private StackLayout                 slCountry;
        private Label                       sprNewRuleCountry_Label;
        /// <summary>
        /// Hidden label that keeps the id of the chosen country next to the visible country name.
        /// </summary>
        private Label                       sprNewRuleCountry_Id;

        /* Входной - ввод кода подтверждения */
        private StackLayout                 slConfirmSchedule;
        /// <summary>
        /// Holds the approval code typed for a scheduled payment; approveScheduleTransfer sends its
        /// text unchanged.
        /// </summary>
        private Entry                       entApprove;

        /* Платеж и регулярный платеж */
        public bool isSourceSelected_isvisible       { get { return isSourceSelected; } }
        /// <summary>
        /// These are plain getters without change notification. The page refreshes the bindings by
        /// setting BindingContext to null and then back to this.
        /// </summary>
        public bool isSourceNotSelected_isvisible    { get { return !isSourceSelected; } }
        public bool isSourceRecSelected_isvisible    { get { return isSourceRecSelected; } }
        public bool isSourceRecNotSelected_isvisible { get { return !isSourceRecSelected; } }
        private StackLayout                 slTypeSchedule;
        /// <summary>
        /// The schedule values (element, day, end date, execute-now and credit flags, alternative
        /// source) are pushed in with SetScheduleDataParams and read back with
        /// GetScheduleDataParams.
        /// </summary>
        public SprScheduleView              contentTypeSchedule;            // Блок типа Регулярного платежа

        /* Нижняя кнопка - переход на следующий шаг */
        private StandartButtonBottomNext            slNextStep;
        /// <summary>
        /// Shown after a successful fee calculation. Its basket and schedule buttons both call
        /// OnButSaveTransferClicked, which branches on vIsSchedule, and its pay-now button calls
        /// OnButSavePaymentTransferClicked.
        /// </summary>
        private StandartButtonBottomNext            slSaveTransfer;
        /// <summary>
        /// Shown once a save leaves success text. It offers going to the basket or starting another
        /// transfer.
        /// </summary>
        private StandartButtonBottomNext            slNextTransfer;

        /* Всплывающие страницы */
        private StackLayout                         SlPopupWaitPage;
        /// <summary>
        /// The shadow layer and the popup stack are passed to every App.RootPg dialog call, so
        /// dialogs are drawn inside this page's grid.
        /// </summary>
        private StandartMainPageSlPopShadow         SlPopupShadowPage;
        private StandartMainPageSlPopup             SlPopupPage;

        /* Конструктор основной страницы */
        public TransferPage()
        {
            // Temporary controls reused while building several fields; each instance is only
            // handed on to a Creator call.
            Label lb;
            Label lb2;
            BoxView bxl;
            BoxView bxl2;

            /* Set Navigation Property */
            NavigationPage.SetHasNavigationBar(this, false);

            /* Определение переменных */
            vIdRowSource        = -1;                            // Номер строки откуда
            vTypeSource         = "";                            // Тип откуда
            vIdSource           = "";                            // Идентификатор откуда
            vNumberSource       = "";                            // Номер откуда
            vNameSource         = "";                            // Название откуда
            vNameSourceFull     = "";                            // Полное название откуда
            vCurrency           = "";                            // ISO-код валюты откуда
            vCurrencyISO        = "";                            // Международный код валюты откуда
            vDeviceId           = "";                            // Идентификатор устройства
            vrTypeSource        = "";                            // Тип куда
            vrIdSource          = "";                            // Идентификатор куда
            vrNumberSource      = "";                            // Номер куда
            vrNameSource        = "";                            // Название куда
            vrNameSourceFull    = "";                            // Полное название куда
            vrCurrency          = "";                            // ISO-код валюты куда
            vrCurrencyISO       = "";                            // Международный код валюты куда
            vrDeviceId          = "";                            // Идентификатор устройства

            selectedRec         = -1;                            // Выбранная строка
            vSession            = "";                            // Сессия платежа
            vAmount             = "";                            // Сумма платежа
            vFee                = "";                            // Сумма комиссии
            vInfo               = "";                            // Комментарии к комиссии
            // "0" is an own-account transfer. LoadSourcePayment, the field-exit handlers and
            // VerifyLoadFee all branch on this code.
            vTypeTransfer       = "0";                           // Тип перевода
            vRecTransfer        = "";                            // Номер получателя
            vMfoRec             = "";                            // МФО получателя
            vInnRec             = "";                            // Инн получателя
            vNameRec            = "";                            // Название получателя
            vIbanRec            = "";                            // Iban получателя
            vDest               = "";                            // Назначение
            vParamDop1          = "";                            // Параметр 1
            vParamDop2          = "";                            // Параметр 2
            vParamDop3          = "";                            // Параметр 3
            oIbanRec            = "";
            vCountryRec         = "";
            // The form starts editable; startTransferToOk switches it to read-only through
            // SetEnablePayment(false).
            isEnablePayment     = true;                          // =true поля платежа разрешены для ввода
            vSearchInn          = "";                            // ИНН для поиска карты или счета
            vSearchRec          = "";                            // Запрос, карта/счет, для поиска карты или счета
            vSearchIbanRec      = "";
            v2TypeSource        = "";                            // Тип Альтернативного источника
            v2IdSource          = "";                            // Идентификатор Альтернативного источника
            v2NumberSource      = "";                            // Номер Альтернативного источника
            v2NameSource        = "";                            // Название Альтернативного источника
            v2NameSourceFull    = "";                            // Полное название Альтернативного источника
            v2Currency          = "";                            // ISO-Код валюты Альтернативного источника
            v2CurrencyISO       = "";                            // Международный код валюты Альтернативного источника
            v2DeviceId          = "";                            // Идентификатор устройства Альтернативного источника
            vElementschedule    = "";                            // Элемент расписания
            vNday               = "";                            // День месяца расписания
            vExecschedulenow    = "0";                           // =0 - не исполнять сразу, =1 - сразу
            vExecschedulecredit = "0";                           // =0 - исполнять с счета, =1 - исполнять с суммы в долг
            vDatefinishschedule = "";                            // Окончание платежа
            vScheduleIdOld      = "";                            // Идентификатор шаблона
            vPayId              = "";                            // Идентификатор платежа
            vTemplateId         = "";                            // Идентификатор шаблона

            // Captured from the current culture when the page is built.
            sp                  = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

            vNameOut = "";
            vTransferOut = "";
            vMfoOut = "";
            vInnOut = "";
            vDestOut = "";
            vIbanOut = "";
            // Starts at "0"; only the schedule create path raises it to "1".
            vNotSms             = "0";

            /* Top Panel */
            StSlEmptyHaeder     = new StandartMainEmptyHeader( );

            /* Main Page */
            StGrMain = CreatorClass.CreatorGrid(
                    new Grid( ), "ListInto_Background","10*,1*,15*,2*,60*,1*,10*,1*", "*",
                    null, null, false);

            /* Сумма перевода */
            bvAmount = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            // Read-only copy of the amount. startTransferToOk fills it, and
            // SetEnablePayment(false) shows it in place of the entry.
            lblentAmount = CreatorClass.CreatorLabel(
                new Label() { IsVisible = false } , "HFE,HTE", "CentralPanel_Text", "130", null, null, null, null, null, null);
            // bxl is reassigned for every field, so each read-only underline gets its own hidden
            // BoxView.
            bxl = new BoxView() { IsVisible = false };
            lnInputAmount = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* IBAN получателя */
            lb = new Label() { IsVisible = false };
            // Read-only IBAN label; startTransferToOk fills it from entIbanRec.
            lblentIbanRec = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvIbanRec = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl2 = new BoxView() { IsVisible = false };
            lnInputIbanRec = CreatorClass.CreatorEntryLine( bxl2, null, 1, null, false);

            /* Номер получателя */
            lb = new Label() { Margin = new Thickness(10, 0, 0, 0) };
            // LoadSourcePayment sets its text to the card caption or the account caption,
            // depending on the transfer type.
            lblTransferRec = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, null, null, null, null, null);
            lb = new Label() { IsVisible = false };
            lblentTransferRec = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "70", null, null, null, null, null, null);
            lb = new Label();
            // Holds vInfo. It is created without IsVisible=false, so it shows whenever its block
            // does.
            lblentTransferInfo = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvTransferRec = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl = new BoxView() { IsVisible = false };
            lnInputTransferRec = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* МФО получателя */
            lb = new Label() { IsVisible = false };
            lblentMfoRec = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvMfoRec = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl = new BoxView() { IsVisible = false };
            lnInputMfoRec = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* Имя получателя */
            lb = new Label() { IsVisible = false };
            lblentNameRec = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvNameRec = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl = new BoxView() { IsVisible = false };
            lnInputNameRec = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* ИНН получателя */
            lb = new Label() { IsVisible = false };
            lblentInnRec = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvInnRec = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl = new BoxView() { IsVisible = false };
            lnInputInnRec = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* Параметр 1 */
            lb = new Label() { Margin = new Thickness(10, 0, 0, 0) };
            // Caption of the first extra parameter, filled from pinditem. VerifyLoadFee treats a
            // non-empty caption as a requirement that entDopRec1 be filled.
            lblDopRec1 = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,FB", "CentralPanel_Text", "50", null, null, null, null, null, null);
            lb = new Label() { IsVisible = false };
            lblentDopRec1 = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvDopRec1 = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl = new BoxView() { IsVisible = false };
            lnInputDopRec1 = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* Параметр 2 */
            lb = new Label() { Margin = new Thickness(10, 0, 0, 0) };
            lblDopRec2 = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,FB", "CentralPanel_Text", "50", null, null, null, null, null, null);
            lb = new Label() { IsVisible = false };
            lblentDopRec2 = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvDopRec2 = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl = new BoxView() { IsVisible = false };
            lnInputDopRec2 = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* Параметр 3 */
            lb = new Label() { Margin = new Thickness(10, 0, 0, 0) };
            lblDopRec3 = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,FB", "CentralPanel_Text", "50", null, null, null, null, null, null);
            lb = new Label() { IsVisible = false };
            lblentDopRec3 = CreatorClass.CreatorLabel(
                lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvDopRec3 = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl = new BoxView() { IsVisible = false };
            lnInputDopRec3 = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* Параметры регулярного */
            lblentDopMes1 = CreatorClass.CreatorLabel(new Label() { }, "HS,FB", "CentralPanel_Text", "60", null, null, null, null, null, null);
            lblentDopMes2 = CreatorClass.CreatorLabel(new Label() { }, "HS,FB", "CentralPanel_Text", "60", null, null, null, null, null, null);
            lblentDopMes3 = CreatorClass.CreatorLabel(new Label() { }, "HS,FB", "CentralPanel_Text", "60", null, null, null, null, null, null);

            /* Назначение */
            lb = new Label() { IsVisible = false };
            // Read-only copy of the purpose; startTransferToOk fills it.
            lblentDest = CreatorClass.CreatorLabel(lb, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);
            bvDestDown = CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false);
            bxl = new BoxView() { IsVisible = false };
            lnInputDest = CreatorClass.CreatorEntryLine( bxl, null, 1, null, false);

            /* Комиссия */
            lblAmountFee = CreatorClass.CreatorLabel(new Label() { }, "HFE,HTE", "CentralPanel_Text", "100", null, null, null, null, null, null);

            // Visible label of the country row. It starts with the TransferChooseOneFromList text
            // and later shows the chosen country name.
            lb = new Label() { HeightRequest = PrgConstants.GetRealHeightLayoutSize("85") };
            sprNewRuleCountry_Label = CreatorClass.CreatorLabel(lb,
                "VFE,HTS,VTC,LBT",
                "CentralPanel_Text", "60", null, null, "TransferChooseOneFromList", null, null, null);
            // Hidden holder of the country id, placed in row 0 of the country chooser grid.
            lb2 = new Label() { IsVisible = false };
            sprNewRuleCountry_Id = CreatorClass.CreatorLabel(lb2,
                "HS","ListInto_Background", "70", null, null, null, null, null, null);

            /* Integrate Popup Pages */
            SlPopupWaitPage		= new StandartMainPageSlPopWait( );             // Ожидание - показывается всегда
            // Shadow layer shown behind the popups.
            SlPopupShadowPage 	= new StandartMainPageSlPopShadow( );           // Подложка - всегда показывается при дРабанных окнах
            SlPopupPage       	= new StandartMainPageSlPopup( );               // Ошибка с доп. информацией

            // The page content holds only the header and the main grid. Every block, button panel
            // and popup layer is a child of StGrMain.
            this.Content = 
                CreatorClass.CreatorStack(
                    new StackLayout {
                        Children = {
                            StSlEmptyHaeder,
                            StGrMain
                        }
                    }, "HFE,VFE", "ListInto_Background", null, null);

            /* Верхняя навигационная панель */
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("OperationHeader"),
                OnButRetClicked,
                null,
                OnButRetMainMenuClicked
                );

            /* Откуда */
            SlSourceData     = new StandartItemSource("SourceFilterSend", out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon,
                out sHeaderIconClose,
                out SlFirterSource, out sHeaderSelectted, out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest,
                out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource,
                OnButSelectSourceClicked, null, null, null, null, null, null, null) { Margin = new Thickness(10, 0, 10, 0) };

            /* Куда */
            slRec       = new StandartItemSource("SourceFilterRec", out sHeaderSourceTypeRec, out sHeaderSelectNowRec, out sHeaderIconRec,
                out sHeaderIconCloseRec,
                out SlFirterSourceRec, out sHeaderSelecttedRec, out CurrentSourceIconRec, out CurrentSourceNumberRec,
                out CurrentSourceRestRec, out CurrentSourceCurrencyRec, out CurrentSourceNameRec, out StackLayoutCurrentRec,
                OnButSelectRecSourceClicked, null, null, null, null, null, null, null);

            /* Платеж и регулярный */
            slQRCode = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorLabel(
                        new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HS,HTS,VTC", "CentralPanel_Text", "150", "FA.Light.LabelStyle", null, "\uF029", null, null, null),
                    new StandartActiveButton("TransferQRCode", "70", OnButSelectQRClicked)
                }}, "OH,HFE", null, null, null);

            // Numeric entry wired to two handlers: InputSummaTextChanged formats each change as
            // money, and OnEntryAmountExit handles completion.
            entAmount = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Numeric", "130", "PaymentAmountInput", null, InputSummaTextChanged, OnEntryAmountExit);
            // Besides slRec, this is the only block in svRec that is not hidden at creation.
            slAmount = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    CreatorClass.CreatorLabel(
                        new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HS,HTS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmount", null, null, null),
                    entAmount,
                    bvAmount,
                    lblentAmount,
                    lnInputAmount
                    }}, "HFE");

            entIbanRec = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Default", "65", null, null, null, OnIbanRecExit);
            // Prefilled with "UA". VerifyLoadFee treats exactly "UA" as no IBAN, so an untouched
            // box still allows a transfer by account number.
            entIbanRec.Text = "UA";
            // Search icon beside the IBAN, shown only for type "3"; tapping it runs
            // OnButSearchTransferAccountClicked.
            imgSearchIban = CreatorClass.CreatorLabel(
                new Label() {
                    IsVisible = false,
                    WidthRequest = 30
                },
                "HE,VFE,HTC,VTC",
                "CentralPanel_Text", "80", "FA.Light.LabelStyle", null, "\uF002", null,
                OnButSearchTransferAccountClicked);
            slIbanRec = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    CreatorClass.CreatorLabel(
                        new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HFE,VFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, null, "TransferRecIban", null, null, null),
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entIbanRec, imgSearchIban } }, "OH,HFE"),
                    lblentIbanRec,
                    bvIbanRec,
                    lnInputIbanRec
                    }}, "HFE");

            // No formatter is attached here. LoadSourcePayment adds InputCardTextChanged for type
            // "1", or InputAccountTextChanged for types "2" and "3".
            entTransferRec = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Numeric", "70", null, null, null, OnTransferRecExit);
            slTransferRec = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    lblTransferRec,
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entTransferRec } }, "OH,HFE"),
                    lblentTransferRec,
                    lblentTransferInfo,
                    bvTransferRec,
                    lnInputTransferRec
                }}, "HFE");

            // InputMfoTextChanged passes every change through ToNumericField with limit 6, the
            // same length VerifyLoadFee requires.
            entMfoRec = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Numeric", "70", null, null, InputMfoTextChanged, OnMfoRecExit);
            slMfoRec = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    CreatorClass.CreatorLabel(
                        new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HFE,VFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, null, "TransferRecMfo", null, null, null),
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entMfoRec } }, "OH,HFE"),
                    bvMfoRec,
                    lblentMfoRec,
                    lnInputMfoRec
                }}, "HFE");

            // InputNameTextChanged passes the name through ToTextField with limit 38, matching the
            // 3–38 range checked in VerifyLoadFee.
            entNameRec = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Default", "70", null, null, InputNameTextChanged, OnNameRecExit);
            slNameRec = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    CreatorClass.CreatorLabel(
                        new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HFE,VFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, null, "TransferRecName", null, null, null),
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entNameRec } }, "OH,HFE"),
                    bvNameRec,
                    lblentNameRec,
                    lnInputNameRec
                }}, "HFE");

            // InputInnTextChanged applies ToNumericField with limit 10; VerifyLoadFee accepts 8 to
            // 10 characters for type "3".
            entInnRec = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Default", "70", null, null, InputInnTextChanged, OnInnRecExit);
            // INN search icon, shown only for type "3"; tapping it runs
            // OnButSearchTransferInnClicked.
            imgSearchInn = CreatorClass.CreatorLabel(
                new Label() { IsVisible = false },
                "HEE,VFE,HTC,VTC",
                "CentralPanel_Text", "80", "FA.Light.LabelStyle", null, "\uF002", null,
                OnButSearchTransferInnClicked);
            // The INN block stays hidden unless LoadSourcePayment shows it for type "3".
            slInnRec = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    CreatorClass.CreatorLabel(
                        new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HFE,VFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, null, "TransferRecInn", null, null, null),
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entInnRec, imgSearchInn } }, "OH,HFE"),
                    lblentInnRec,
                    bvInnRec,
                    lnInputInnRec
                }}, "HFE");

            // The extra-parameter entries share InputNameTextChanged with the name field, so they
            // get the same ToTextField limit of 38.
            entDopRec1 = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Default", "70", "TransferRecName", null, InputNameTextChanged, null);
            slDopRec1 = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    lblDopRec1,
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entDopRec1 } }, "OH,HFE"),
                    bvDopRec1,
                    lblentDopRec1,
                    lnInputDopRec1
                }}, "HFE");

            entDopRec2 = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Default", "70", "TransferRecName", null, InputNameTextChanged, null);
            slDopRec2 = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    lblDopRec2,
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entDopRec2 } }, "OH,HFE"),
                    bvDopRec2,
                    lblentDopRec2,
                    lnInputDopRec2
                }}, "HFE");

            entDopRec3 = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Default", "70", "TransferRecName", null, InputNameTextChanged, null);
            slDopRec3 = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    lblDopRec3,
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entDopRec3 } }, "OH,HFE"),
                    bvDopRec3,
                    lblentDopRec3,
                    lnInputDopRec3
                }}, "HFE");

            // Each message block is a spacer and one label. SetIndividualTransfer shows a block
            // only when its pinditem field is non-empty.
            slDopMes1 = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                    Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    lblentDopMes1
                }}, "HFE");
            slDopMes2 = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                    Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    lblentDopMes2
                }}, "HFE");
            slDopMes3 = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                    Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    lblentDopMes3
                }}, "HFE");

            // Holds the button that opens the purpose-template list; SetEnablePayment hides it in
            // read-only mode.
            slSelectDestShab = CreatorClass.CreatorStack(
                new StackLayout() { Margin = 0, Padding = 0, Spacing = 0,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    CreatorClass.CreatorStack(new StackLayout() {
                        Margin = 0, Padding = 0, Spacing = 0, Children = {
                            new StandartActiveButton("TransferDestSchab", "50", OnButSelectDestSchabClicked)
                        }}, null)
                }}, "HS");

            // An Editor rather than an Entry, so Enter inserts a line break; DestTextChanged
            // removes it straight away.
            entDest = new Editor {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = PrgConstants.GetRealHeightLayoutSize("230"),
                TextColor = Color.FromHex(PrgConstants.GetMessageSelect("InputText_Color")),
                BackgroundColor = Color.Transparent,
                FontSize = PrgConstants.GetRealHeightSize("50"),
            };
            // DestTextChanged strips line breaks and caps the length on every change.
            entDest.TextChanged += DestTextChanged;
            // Completing the editor leads to OnDestinationExit, which moves focus away from it.
            entDest.Completed += OnDestinationExit;

            // LoadSourcePayment shows it for types "2" and "3", and SetEnablePayment(true) shows
            // it for every type.
            slDestination = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    slSelectDestShab,
                    CreatorClass.CreatorLabel(
                        new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HFE,VFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, null, "TransferRecDest", null, null, null),
                    CreatorClass.CreatorStack(new StackLayout() { Children = { entDest } }, "OH,HFE"),
                    bvDestDown,
                    lblentDest,
                    lnInputDest,
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 50 }, "HFE")
                }}, "HFE");

            // Fee block; startTransferToOk fills and shows it.
            slFee = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    CreatorClass.CreatorLabel(
                        new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HFE,VFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, null, "TransferFee", null, null, null),
                    lblAmountFee,
                    CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false)
                }}, "HFE");

            /* Выбор страны */
            var lsGridChooseRuleCountry = CreatorClass.CreatorGrid(
                   new Grid(), "ListInto_Background", "2,30", "98*,2*,100", OnChooseNewRuleCountry, "VS");
            // The visible country label spans all three columns of row 1. Both a tap on this grid
            // and the button above open the country dialog through OnChooseNewRuleCountry.
            lsGridChooseRuleCountry.Children.Add(sprNewRuleCountry_Label, 0, 1); Grid.SetColumnSpan(sprNewRuleCountry_Label, 3);
            lsGridChooseRuleCountry.Children.Add(sprNewRuleCountry_Id, 0, 0);
            // Hidden until the non-resident switch is turned on.
            slCountry = CreatorClass.CreatorStack(
                new StackLayout() { Padding = 0, Margin=0, Spacing=0, IsVisible=false,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, Children = {
                            new StandartActiveButton("TransferChooseCountry", "50", OnChooseNewRuleCountry)
                        }}, null) ,
                    lsGridChooseRuleCountry,
                    CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false)
                }}, "HFE,VS","ListInto_Background");

            swNerezident = new StandartSwitchButton("ListInto_Background",
                "TransferNerezident",
                "CentralPanel_IconActive",
                false,
                SetToggledNerezident
                );

            // LoadSourcePayment shows this only for type "3"; SetEnablePayment also switches it.
            slCountryRec = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children = {
                    swNerezident,
                    slCountry,
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 100 }, "HFE")
                }},
                "HFE");

            svRec = new StandartScrollView();
            // The order of the children fixes the on-screen order, from the receiver card down to
            // the non-resident block.
            svRec.Content = CreatorClass.CreatorStack(
                new StackLayout() { Margin = 0, Padding = 0, Spacing = 0,
                Children = {
                    slRec,
                    slQRCode,
                    slAmount,
                    slIbanRec,
                    slTransferRec,
                    slMfoRec,
                    slNameRec,
                    slInnRec,
                    slDopRec1,
                    slDopRec2,
                    slDopRec3,
                    slDopMes1,
                    slDopMes2,
                    slDopMes3,
                    slDestination,
                    slFee,
                    slCountryRec
                }}, "HFE");

            /* Верхняя Панель */
            slPaymentBlock = CreatorClass.CreatorStack(
                new StackLayout() {
                    Spacing = 0, Margin = new Thickness(10, 0, 10, 0), Padding = 0,
                    Children = {
                        svRec
                    }},
                    "HFE,VFE");

            /* Form Transfer into Schedule */
            entApprove = CreatorClass.CreatorEntry(
                new ExtendedEntry( ), "HFE,HTS", "Numeric", "70", "EnterApproveCode", null, null, OnButApproveClicked);
            // The approval step. Only execSchedulePaymentSelfToOk shows it, and only when vNotSms
            // is not "1".
            slConfirmSchedule = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = new Thickness(20,20,20,20), IsVisible = false,
                Children = {
                    CreatorClass.CreatorLabel(
                        new Label() { }, "HFE,HTC,VTC", "CentralPanel_Text", "70", null, null, "ApproveOperationCode", null, null, null),
                    CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE"),
                    entApprove,
                    CreatorClass.CreatorEntryLine( new BoxView( ), null, 0, null, false),
                    new StandartActiveButton("ApproveAction", "70", OnButApproveClicked)
                }},
                "HFE,VFE");

            /* Регулярный платеж */
            contentTypeSchedule = new SprScheduleView();
            // The schedule view gets this page's popup and shadow layers for its own dialogs.
            contentTypeSchedule.SetStackPopUp(SlPopupPage, SlPopupShadowPage);
            slTypeSchedule = CreatorClass.CreatorStack(
                new StackLayout() { Spacing = 0, Margin = 0, Padding = 10, IsVisible = false,
                Children = {
                    contentTypeSchedule
                }}, "HFE,VFE");

            /* Кнопки выбора далее */
            slNextStep = new StandartButtonBottomNext("cancel", "ReturnStep", OnButReturnTransferClicked,
                "next", "NextStep", OnButLoadFeeClicked,
                "next", "PaymentToShedule", OnButStartScheduleClicked);

            // Created hidden. startTransferTo and startTransferToOk apply its panel styles and
            // make it visible.
            slSaveTransfer = new StandartButtonBottomNext("cancel", "ReturnStep", OnButReturnTransferClicked,
                "next", "PaymentToBasket", OnButSaveTransferClicked,
                null, null, null,
                "exec", "PaymentToShedule", OnButSaveTransferClicked,
                "exec", "PaymentNow", OnButSavePaymentTransferClicked) { IsVisible = false };

            slNextTransfer = new StandartButtonBottomNext("cancel", "GoToBasket", OnButGoToBacketClicked,
                "next", "TransferContinue", OnButNewTransferClicked) { IsVisible = false };

            /* Закрыть свободные кнопки */
            slSaveTransfer.IsVisible = false;
            // Repeats the IsVisible=false already set in the initialisers above.
            slNextTransfer.IsVisible = false;

            /* Компоновка страницы - Завершение */
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            // Source card in row 2.
            StGrMain.Children.Add(SlSourceData, 0, 2);
            StGrMain.Children.Add(slPaymentBlock, 0,4);
            // slPaymentBlock, slTypeSchedule and slConfirmSchedule go into the same cell of row 4;
            // only their visibility decides which one shows.
            StGrMain.Children.Add(slTypeSchedule, 0, 4);
            StGrMain.Children.Add(slConfirmSchedule, 0, 4);
            StGrMain.Children.Add(slNextStep, 0, 6);
            // The three button panels share rows 6 and 7.
            Grid.SetRowSpan(slNextStep, 2);
            StGrMain.Children.Add(slSaveTransfer, 0, 6);
            Grid.SetRowSpan(slSaveTransfer, 2);
            StGrMain.Children.Add(slNextTransfer, 0, 6);
            Grid.SetRowSpan(slNextTransfer, 2);

            /* Компоновка всплывающих страниц */
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            // The popup layers span all eight rows and are added last, so they lie above
            // everything else in the grid.
            Grid.SetRowSpan(SlPopupWaitPage, 8);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 8);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 8);

            // Needs SlPopupPage and SlPopupWaitPage, which are created above.
            SetPopupData();

            // Gaining focus scrolls the purpose block to the top. Losing focus calls
            // SetLayoutPosition(false), which does nothing.
            entDest.Focused += (s, e) => SetLayoutPosition(true);
            entDest.Unfocused += (s, e) => SetLayoutPosition(false);

            /* Обработчики - Окончание  */
            /* Source data bind */
            SlSourceData.BindingContext = this;
            // The source card and its current-row panel bind to this page through the *_isvisible
            // properties.
            StackLayoutCurrentSource.BindingContext = this;
            /* Rec data bind */
            slRec.BindingContext = this;
            StackLayoutCurrentRec.BindingContext = this;

            /* Load Countries with load file for filtering other countries */
            Cards.Data.All.WorldCountries.Load(false);
        }

        /*
        * Установить параметры перевода для индивидуального
        */
        public void SetIndividualTransfer()
        {
            // Without an individual template there is nothing to apply.
            if (pinditem == null) return;

            // The OperationItemClass fields act as carriers here: statustext gives the receiver
            // number, nameplatext the IBAN, currencyiso the INN, destination the purpose and
            // currencyreciso the MFO.
            entTransferRec.Text     = pinditem.statustext;
            entIbanRec.Text         = pinditem.nameplatext;
            entInnRec.Text          = pinditem.currencyiso;
            entDest.Text            = pinditem.destination;
            entMfoRec.Text          = pinditem.currencyreciso;

            // The receiver, QR, IBAN, number, name, INN and purpose blocks are hidden. The values
            // set above stay in the hidden entries, and VerifyLoadFee still reads them.
            slQRCode.IsVisible      = false;
            slRec.IsVisible         = false;
            slIbanRec.IsVisible     = false;
            slTransferRec.IsVisible = false;
            slNameRec.IsVisible     = false;
            slInnRec.IsVisible      = false;
            slDestination.IsVisible = false;
            // Styles the next-step button as a start button, as SetButtonData does for schedules.
            slNextStep.setStylePanel("startbutton");

            // Any exception while parsing lands in the empty catch. Examples are a null companion
            // field or a Substring with an invalid range. The remaining parameter blocks are then
            // left as they were.
            try {
                int                     vInd = 0, vInd2 = 0;
                // A caption field holds two texts joined by ';'. With ConfigClass.locale "UA" the
                // part after the first ';' is used, otherwise the part before, so "X;Y" gives "Y"
                // or "X". The placeholder is cut from srcnumber in the same way, using that
                // field's own ';' position.
                if (pinditem.srctype != null && pinditem.srctype != "") {
                    vInd = pinditem.srctype.IndexOf(";"); vInd2 = pinditem.srcnumber.IndexOf(";");
                    // vInd > 0 skips a value with no ';' or with ';' first, leaving caption and
                    // placeholder unchanged. The entry text is still set and the block is still
                    // shown.
                    if (vInd > 0) {
                        if (ConfigClass.locale == "UA") {
                            lblDopRec1.Text = pinditem.srctype.Substring(vInd + 1, pinditem.srctype.Length - vInd - 1);
                            entDopRec1.Placeholder = pinditem.srcnumber.Substring(vInd2 + 1, pinditem.srcnumber.Length - vInd2 - 1);
                        } else {
                            lblDopRec1.Text = pinditem.srctype.Substring(0, vInd);
                            entDopRec1.Placeholder = pinditem.srcnumber.Substring(0, vInd2);
                        }
                    }
                    entDopRec1.Text = pinditem.srcname;
                    slDopRec1.IsVisible = true;
                }

                // Second extra parameter: caption from schedule_date, placeholder from
                // schedule_dow, initial value from schedule_dom.
                if (pinditem.schedule_date != null && pinditem.schedule_date != "") {
                    vInd = pinditem.schedule_date.IndexOf(";"); vInd2 = pinditem.schedule_dow.IndexOf(";");
                    if (vInd > 0) {
                        if (ConfigClass.locale == "UA") {
                            lblDopRec2.Text = pinditem.schedule_date.Substring(vInd + 1, pinditem.schedule_date.Length - vInd - 1);
                            entDopRec2.Placeholder = pinditem.schedule_dow.Substring(vInd2 + 1, pinditem.schedule_dow.Length - vInd2 - 1);
                        } else {
                            lblDopRec2.Text = pinditem.schedule_date.Substring(0, vInd);
                            entDopRec2.Placeholder = pinditem.schedule_dow.Substring(0, vInd2);
                        }
                    }
                    entDopRec2.Text = pinditem.schedule_dom;
                    slDopRec2.IsVisible = true;
                }

                // Third extra parameter: caption from schedule_name, placeholder from
                // schedule_action, initial value from schedule_time.
                if (pinditem.schedule_name != null && pinditem.schedule_name != "") {
                    vInd = pinditem.schedule_name.IndexOf(";"); vInd2 = pinditem.schedule_action.IndexOf(";");
                    if (vInd > 0) {
                        if (ConfigClass.locale == "UA") {
                            lblDopRec3.Text = pinditem.schedule_name.Substring(vInd + 1, pinditem.schedule_name.Length - vInd - 1);
                            entDopRec3.Placeholder = pinditem.schedule_action.Substring(vInd2 + 1, pinditem.schedule_action.Length - vInd2 - 1);
                        } else {
                            lblDopRec3.Text = pinditem.schedule_name.Substring(0, vInd);
                            entDopRec3.Placeholder = pinditem.schedule_action.Substring(0, vInd2);
                        }
                    }
                    entDopRec3.Text = pinditem.schedule_time;
                    slDopRec3.IsVisible = true;
                }

                /* Параметры регулярного платежа */
                if (pinditem.schedule_id != null && pinditem.schedule_id != "") {
                    // The schedule texts use the same ';' split. Only the label is filled, and the
                    // block is shown whenever the field is non-empty.
                    vInd = pinditem.schedule_id.IndexOf(";");
                    if (vInd > 0) {
                        if (ConfigClass.locale == "UA")
                            lblentDopMes1.Text = pinditem.schedule_id.Substring(vInd + 1, pinditem.schedule_id.Length - vInd - 1);
                        else
                            lblentDopMes1.Text = pinditem.schedule_id.Substring(0, vInd);
                    }
                    slDopMes1.IsVisible = true;
                }
                if (pinditem.datefinish != null && pinditem.datefinish != "") {
                    vInd = pinditem.datefinish.IndexOf(";");
                    if (vInd > 0) {
                        if (ConfigClass.locale == "UA")
                            lblentDopMes2.Text = pinditem.datefinish.Substring(vInd + 1, pinditem.datefinish.Length - vInd - 1);
                        else
                            lblentDopMes2.Text = pinditem.datefinish.Substring(0, vInd);
                    }
                    slDopMes2.IsVisible = true;
                }
                if (pinditem.datenextstart != null && pinditem.datenextstart != "") {
                    vInd = pinditem.datenextstart.IndexOf(";");
                    if (vInd > 0) {
                        if (ConfigClass.locale == "UA")
                            lblentDopMes3.Text = pinditem.datenextstart.Substring(vInd + 1, pinditem.datenextstart.Length - vInd - 1);
                        else
                            lblentDopMes3.Text = pinditem.datenextstart.Substring(0, vInd);
                    }
                    slDopMes3.IsVisible = true;
                }
            } catch { }

            // Focus goes to the amount, which stays visible in this mode.
            try
            {
                entAmount.Focus();
            } catch { }
        }

        private void SetLayoutPosition(bool onFocus)
        {
            // Only gaining focus scrolls, and the scroll call is not awaited.
            if (onFocus)
                svRec.ScrollToAsync(slDestination, ScrollToPosition.Start, true);
        }

        /* Данные для всплывающих страниц */
        public void SetPopupData( )
        {
            WpView              = new WaitPageView ( );                             // Ожидание ответа
            InfoMsgView         = new MessageInfoView ( );                          // Сообщение на экране
            ErrView             = new ErrorView( );                                 // Вывод ошибки на экран
            RegView             = new RequestInfoView( );                           // Всплывающая страница информации
            MenuView            = new MainMenuView( );                              // Всплывающая главное меню
            SpView              = new SprSelectView ( );                            // Список при выборе в диалоговом окне
            SrView              = new SourcePaymentView ( );                        // Список при выборе счетов и карт для платежа
            WpViewAfter         = new WaitPageView( );                              // Ожидание ответа

            // Every dialog view lives in the shared SlPopupPage stack, which each App.RootPg call
            // receives.
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupPage.Children.Add(SpView);
            SlPopupPage.Children.Add(SrView);
            // WpViewAfter sits in its own layer, SlPopupWaitPage, which OnButSelectQRClicked shows
            // around the QR page push.
            SlPopupWaitPage.Children.Add(WpViewAfter);
        }


        /*
        * Установить параметры кнопки перехода на следующий шаг
        */
        public void SetButtonData()
        {
            /* Регулярный платеж и индивидуальный */
            if (vIsSchedule == 0)
                slNextStep.setStylePanel("nextbutton");
            else
                slNextStep.setStylePanel("startbutton");

        }

        /*
        *  Обработчик события - Выбор источника
        */
        public async void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            // The non-short-circuit OR ignores the tap while another handler runs or once a fee
            // calculation has locked the source.
            if (isActive | isSourceSelected) return;

            isActive = true;

            // The dialog reports the choice through SetSelectedDataItemSource.
            App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedDataItemSource,
                SlPopupPage, SlPopupShadowPage);

            // Optional pause taken from ConfigClass before the guard is released.
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /*
        * Установка выбранного из списка
        */
        public async void SetSelectedDataItemSource( )
        {
            // A cancelled dialog leaves DialogModalSourceItemSelected null and nothing changes.
            if (App.RootPg.DialogModalSourceItemSelected == null) return;

            var tmpItem = App.RootPg.DialogModalSourceItemSelected;
            // _currnumber is the row index in inputSourceItemCollection that ReturnInputItemSource
            // expects.
            vIdRowSource = tmpItem._currnumber;

            // The source is copied first so that vCurrency is current when
            // SelectRecAndSource2AfterSource filters the receiver and alternative lists by it.
            ReturnInputItemSource(vIdRowSource);

            /* Отобразить сообщение ожидания */
            await App.RootPg.showWaitAsync2(SelectRecAndSource2AfterSource, SelectRecAndSource2AfterSourceOk, null,
                SlPopupPage, SlPopupShadowPage);

            /* Закрыть информационную страницу - зависит от параметров */
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

        }

        /// <summary>
        /// Schedule button. It marks the payment as scheduled, validates, requests the fee and, on
        /// success, locks both selection cards. Because vIsSchedule is 1, startTransferToOk then
        /// swaps in the schedule parameters panel.
        /// </summary>
        public async void OnButStartScheduleClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;

            /* Установить признак платежа Source не нужен - Окончательный производится после выбора параметров */
            vIsSchedule = 1;

            // The busy flag is released here and again at the end of the method.
            isActive = false;

            /* Проверка платежа */
            ver = false;
            // ver is cleared first, so an early return inside VerifyLoadFee reads as a failed
            // check.
            VerifyLoadFee();
            if (!ver) { isActive = false; return; }

            /* Отобразить сообщение ожидания */
            try {
                await App.RootPg.showWaitAsync2(startTransferTo, startTransferToOk, null,
                    SlPopupPage, SlPopupShadowPage);
            } catch { }

            // Only startTransferToOk sets this, so a failed fee request leaves both cards
            // editable.
            if (isGoodStartTransfer) {
                SetButtonData();
                /* Закрыть выбор счетов */
                this.isSourceSelected = true;
                this.isSourceRecSelected = true;
                // Setting BindingContext to null and back to this makes the cards re-read
                // isSourceSelected through the *_isvisible getters, which raise no change
                // notification.
                SlSourceData.SetStyleSource("selected");
                SlSourceData.BindingContext = null;
                StackLayoutCurrentSource.BindingContext = null;

                SlSourceData.BindingContext = this;
                StackLayoutCurrentSource.BindingContext = this;

                /* Закрыть/Визуализировать - Получателя */
                slRec.SetStyleSource("selected");
                slRec.BindingContext = null;
                StackLayoutCurrentRec.BindingContext = null;

                slRec.BindingContext = this;
                StackLayoutCurrentRec.BindingContext = this;
            }

            isActive = false;
        }

        /// <summary>
        /// Handles completion of the amount entry. For own transfers it validates and requests the
        /// fee at once; for the other types it moves focus to the next receiver field.
        /// </summary>
        public async void OnEntryAmountExit(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                entAmount.Unfocus();
            } catch { }

            // An 800 ms pause between dropping focus and acting, as in the other field-exit
            // handlers.
            await Task.Delay(800);
            switch (vTypeTransfer)
            {
                // Own-account transfer: there is nothing more to type, so the fee request starts
                // right away.
                case "0":
                    /* Проверка платежа */
                    ver = false;
                    VerifyLoadFee();
                    if (!ver)
					{
                        isActive = false;
                        return;
                    }

                    /* Отобразить сообщение ожидания */
                    try {
                        await App.RootPg.showWaitAsync2(startTransferTo, startTransferToOk, null,
                            SlPopupPage, SlPopupShadowPage);
                    } catch { }

                    break;
                // Card transfer: continue with the card number.
                case "1":
                    try
                    {
                        entTransferRec.Focus();
                    } catch { }

                    break;
                case "2":
                    try
                    {
                        // For an individual transfer the IBAN block is hidden, so focus does not
                        // move.
                        if(pinditem == null) entIbanRec.Focus();
                    } catch { }
                    break;
                // Payee-detail transfer continues with the IBAN. Type "4" and any other code match
                // no case and nothing happens.
                case "3":
                    try
                    {
                        entIbanRec.Focus();
                    }
                    catch { }
                    break;
            }
            isActive = false;
        }

        /* Выход из Номера получателя - переход на МФО получателя */
        public async void OnTransferRecExit(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                entTransferRec.Unfocus();
            } catch { }

            await Task.Delay(800);
            // Only type "3" moves on to the IBAN; for the other types the keyboard simply closes.
            if (vTypeTransfer == "3") try
                {
                    entIbanRec.Focus();
                } catch { }
            isActive = false;
        }

        /* Выход из Iban - переход на Имя получателя */
        public async void OnIbanRecExit(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                entIbanRec.Unfocus(); ;
            } catch { }

            /* Отредактировать IBAN */
            oIbanRec = entIbanRec.Text;
            // A cleared entry can return null, hence the check before Replace.
            if (oIbanRec != null)
            {
                oIbanRec = oIbanRec.Replace("\n", "").Replace("\r", "");
            }

            await Task.Delay(800);
            // Type "3" continues with the receiver name.
            if (vTypeTransfer == "3") try
                {
                    entNameRec.Focus();
                } catch { }
            isActive = false;
        }

        /* Выход из МФО получателя - переход на Имя получателя */
        public async void OnMfoRecExit(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                entMfoRec.Unfocus();
            } catch { }

            await Task.Delay(800);
            try
            {
                // The MFO always continues to the name, whatever the type.
                entNameRec.Focus();
            } catch { }
            isActive = false;
        }

        /* Выход из Имя Получателя - переход на ИНН получателя */
        public async void OnNameRecExit(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                entNameRec.Unfocus();
            } catch { }

            await Task.Delay(800);
            try
            {
                // The name continues to the INN, the last field of the chain.
                entInnRec.Focus();
            } catch { }
            isActive = false;
        }

        /* Выход из Иин Получателя - закрытие клавиатуры */
        public void OnInnRecExit(object sender, EventArgs e)
        {
            // Synchronous, because the INN is the end of the chain and only needs to drop focus.
            if (isActive) return;
            isActive = true;

            try
            {
                entInnRec.Unfocus();
            } catch { }
            isActive = false;
        }

        /* Выход из Назначения - Переход на кнопку ЖСТ - Ниже кнопка - Далее ... */
        public async void OnDestinationExit(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                entDest.Unfocus();
            } catch { }

            await Task.Delay(800);
            try
            {
                // Focus is requested on the underline below the editor rather than on another
                // input.
                lnInputDest.Focus();
            } catch { }
            isActive = false;
        }

        /* Нажали - Вернуться */
        public void OnButRetClicked(object sender, EventArgs e)
        {
            // Back action: closes an open popup if there is one, otherwise removes the page.
            if (isActive) return;

            /* Если попап - то закрыть его */
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                // clearStackPopup closes the dialog layers and the page stays.
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // isActive is left true because the page is being removed from navigation.
            isActive = true;

            Navigation.RemovePage( this );
        }

        /* Нажали - Выход на главное меню */
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            // Opens the main menu inside this page's popup layer.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        public async void OnButSelectRecSourceClicked(object sender, EventArgs e)
        {
            // Ignored once the form is locked.
            if (!isEnablePayment) return;

            if (isActive) return;
            isActive = true;

            try {
                // Passes the type filter "3", the same code LoadSourcePayment uses to load
                // receivers, together with vrCurrency. The choice comes back through
                // SetSelectedDataRecSource.
                App.RootPg.showSourcePaymentCurrencyViewDialog("3",vrCurrency, SetSelectedDataRecSource,
                SlPopupPage, SlPopupShadowPage);
            } catch { }

            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /*
        *  Обработчик события - Выбор QR - Кода
        */
        public async void OnButSelectQRClicked(object sender, EventArgs e)
        {
            if (!isEnablePayment) return;

            if (isActive) return;

            isActive = true;

            try {
                // The wait layer covers the page while the scanner page is pushed.
                SlPopupWaitPage.IsVisible = true;

                /* Задержка */
                await Task.Delay(200);

                try {
                    QRScanPage QRPage = new QRScanPage();
                    // SetParamQRCode is the callback that reads App.RootPg.QRResult.
                    QRPage.SetLocaleParam("QRCode", SetParamQRCode);
                    // PushAsync completes once the scanner page is shown, not after a scan. The
                    // wait layer is therefore hidden right afterwards, and the data arrives later
                    // through the callback.
                    await Navigation.PushAsync(QRPage);
                } catch { }

                SlPopupWaitPage.IsVisible = false;
                await Task.Delay(200);
            } catch { }

            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /*
        *  Установить параметры полученного QR кода
        */
        private void SetParamQRCode( )
        {
            // Without a scan result the form is left untouched.
            if (App.RootPg.QRResult == null) return;
            try
            {
                int         i = 0;
                string      vDestRec = "";
                string      vSummaRec = "";
                string[]    vtmps;
                // Carriage returns are dropped so that CRLF and LF payloads split the same way.
                string      vt2 = App.RootPg.QRResult.Replace("\r", "");
                vtmps = vt2.Split('\n');
                foreach (string vStr in vtmps)
                {
                    // The line position decides the meaning: 6 is the name, 7 the IBAN, 8 the
                    // amount, 9 the INN, and 12 to 14 the purpose. Other lines are ignored, and a
                    // field is filled only if its block is visible.
                    switch (i)
                    {
                        case 6:
                            if (slNameRec.IsVisible == true) entNameRec.Text = vStr;
                            break;
                        case 7:
                            if (slIbanRec.IsVisible == true) entIbanRec.Text = vStr;
                            break;
                        case 8:
                            vSummaRec = vStr;
                            break;
                        case 9:
                            if (slInnRec.IsVisible == true) entInnRec.Text = vStr;
                            break;
                        case 12:
                        case 13:
                        case 14:
                            // Purpose lines are joined with nothing between them, so "Part one"
                            // and "part two" become "Part onepart two".
                            vDestRec += vStr;
                            break;
                    }
                    i++;
                }

                // The first three characters of the amount line are dropped, so "ABC1250" becomes
                // "1250". A value of three characters or fewer is ignored and the amount stays as
                // it was.
                if(vSummaRec != "" && vSummaRec.Length > 3)
                {
                    vSummaRec = vSummaRec.Substring(3, vSummaRec.Length - 3);
                    entAmount.Text = vSummaRec;
                }
                // An empty purpose keeps the existing text.
                if (vDestRec != "")
                    entDest.Text = vDestRec;
            } catch {}
        }

        /*
        *  Обработчик события - Выбор шаблона назначения
        */
        public async void OnButSelectDestSchabClicked(object sender, EventArgs e)
        {
            if (!isEnablePayment) return;

            if (isActive) return;
            isActive = true;

            try {
                // The list is destItemCollection, loaded by getDestTransfer. The chosen index
                // comes back through SetSelectedDataDestShab.
                App.RootPg.showSprItemViewDialog("0", destItemCollection, SetSelectedDataDestShab,
                    null, null, null, null,
                    SlPopupPage, SlPopupShadowPage);
            } catch { }

            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /*
        *  Обработчик события - Поиск получателя по счету или IBAN
        */
        public async void OnButSearchTransferAccountClicked(object sender, EventArgs e)
        {
            if (!isEnablePayment) return;

            if (isActive) return;

            // Search keys from a previous search are cleared even when this call returns early.
            vSearchInn = "";
            vSearchRec = "";
            vSearchIbanRec = "";

            // Nothing to search when both the account box and the IBAN box are empty.
            if (entTransferRec.Text == null || entTransferRec.Text.Length == 0)
                if (entIbanRec.Text == null || entIbanRec.Text.Length == 0)
                    return;

            // Account-number search is the default. It becomes IBAN search when the account box is
            // empty.
            vTypeSearch = 0;
            if (entTransferRec.Text == null || entTransferRec.Text.Length == 0)
            {
                vTypeSearch = 2;
                // IBAN search requires exactly 29 characters after trimming, so the prefilled "UA"
                // alone stops here.
                vSearchIbanRec = entIbanRec.Text.Trim();
                if (vSearchIbanRec == null || vSearchIbanRec.Length != 29) return;
            }

            if (entIbanRec.Text == null || entIbanRec.Text.Length == 0)
            {
                // Account search needs at least six characters and applies only when the IBAN box
                // is empty. With both boxes filled, vTypeSearch stays 0 and neither key is set.
                vSearchRec = entTransferRec.Text.Trim();
                if (vSearchRec == null || vSearchRec.Length < 6) return;
            }

            // The busy flag is taken only after validation, so the early returns above need no
            // reset.
            isActive = true;

            try {
                // execSearchRecTo queries the service and execSearchRecToOk copies the results
                // into the entries.
                await App.RootPg.showWaitAsync2(execSearchRecTo, execSearchRecToOk, null,
                    SlPopupPage, SlPopupShadowPage);
            } catch { }

            // ForceLayout re-measures the form after the entry texts changed.
            ForceLayout();

            isActive = false;
        }

        /*
        *  Обработчик события - Выбор ИНН
        */
        public async void OnButSearchTransferInnClicked(object sender, EventArgs e)
        {
            if (!isEnablePayment) return;

            if (isActive) return;

            vSearchInn = "";
            vSearchRec = "";
            vSearchIbanRec = "";

            if (entInnRec.Text == null || entInnRec.Text.Length == 0) return;

            // INN search needs at least eight characters after trimming.
            vSearchInn = entInnRec.Text.Trim();
            if (vSearchInn == null || vSearchInn.Length < 8) return;

            isActive   = true;

            vTypeSearch = 1;

            try {
                await App.RootPg.showWaitAsync2(execSearchRecTo, execSearchRecToOk, null,
                SlPopupPage, SlPopupShadowPage);
            } catch { }

            ForceLayout();

            isActive   = false;
        }

        /*
        *  Обработчик события - Запуск обработки платежа
        */
        public async void OnButLoadFeeClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            // Fee button: validation comes first, so only a complete form reaches the fee request.
            ver = false;
            VerifyLoadFee();
            if (!ver)
            {
                isActive = false;
                return;
            }

            /* Отобразить сообщение ожидания */
            try {
                // startTransferTo either requests the fee or, when the schedule panel is showing,
                // moves on to the save panel.
                await App.RootPg.showWaitAsync2(startTransferTo, startTransferToOk, null,
                        SlPopupPage, SlPopupShadowPage);
            } catch { }

            isActive = false;
        }

        /*
        *  Обработчик события - Сохранить перевод в корзину
        */
        public async void OnButSaveTransferClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;

            try {
                // Schedule path: the parameters are read back from contentTypeSchedule and checked
                // before the create request.
                if (vIsSchedule == 1) {

                    /* Получить параметры - Элемент этого периода, День месяца, Дата окончания и 2-й источник */
                    contentTypeSchedule.GetScheduleDataParams(
                        out vElementschedule,
                        out vNday,
                        out vDatefinishschedule,
                        out vExecschedulenow,
                        out vExecschedulecredit,
                        out pitemsource2);
                    // A null alternative source blanks all v2* fields; otherwise its row index
                    // selects the matching row.
                    if (pitemsource2 == null)
                        ReturnInputSource2(-1);
                    else
                        ReturnInputSource2(pitemsource2._currnumber);

                    // An empty schedule element means no period was chosen.
                    if (vElementschedule == "") {
                        /* Вывести ошибку */
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError6"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null,
                            SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }

                    // The day of month is kept only for elements "4" and "9". Element "2" with day
                    // "15" sends day "", while element "4" with day "" stops with
                    // DepositCreateError7.
                    if (vElementschedule != "4" & vElementschedule != "9")
                        vNday = "";

                    if ((vElementschedule == "4" | vElementschedule == "9") & vNday == "") {
                        /* Вывести ошибку */
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError7"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null,
                            SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }

                    /* Отобразить сообщение ожидания */
                    await App.RootPg.showWaitAsync2(execSchedulePaymentSelfTo, execSchedulePaymentSelfToOk, null,
                        SlPopupPage, SlPopupShadowPage);
                }
                else {
                    // One-off path: the schedule fields are blanked and IsPaymentNow is false, so
                    // execPaymentSelfTo creates the payment without executing it.
                    vElementschedule    = "";
                    vNday               = "";
                    vExecschedulenow    = "0";
                    vDatefinishschedule = "";
                    IsPaymentNow        = false;

                    /* Отобразить сообщение ожидания */
                    await App.RootPg.showWaitAsync2(execPaymentSelfTo, execPaymentSelfToOk, null,
                        SlPopupPage, SlPopupShadowPage);
                }
            } catch { }

            // Re-measures the layout after the dialog.
            ForceLayout();

            isActive = false;
            // App.successtext is a static value of App. A non-empty value swaps the save panel for
            // slNextTransfer.
            if (App.successtext != "")
            {
                slSaveTransfer.IsVisible = false;
                slNextTransfer.IsVisible = true;
            }

        }

        /*
        *  Обработчик события - Сохранить перевод в корзину и провести сразу
        */
        public async void OnButSavePaymentTransferClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;

            try {
                // Paying now is not offered for schedules, so the handler simply returns.
                if (vIsSchedule == 1) {
                    isActive = false;
                    return;
                }
                else {
                    vElementschedule    = "";
                    vNday               = "";
                    vExecschedulenow    = "0";
                    vDatefinishschedule = "";
                    // With IsPaymentNow true, execPaymentSelfTo runs BasketExec on the created
                    // payment and execPaymentSelfToOk shows a different success text.
                    IsPaymentNow        = true;

                    /* Отобразить сообщение ожидания */
                    await App.RootPg.showWaitAsync2(execPaymentSelfTo, execPaymentSelfToOk, null,
                        SlPopupPage, SlPopupShadowPage);
                }
            } catch { }

            ForceLayout();

            isActive = false;
            if (App.successtext != "")
            {
                slSaveTransfer.IsVisible = false;
                slNextTransfer.IsVisible = true;
            }

        }

        /*
        *  Обработчик события - Начать новый входной
        */
        public void OnButNewTransferClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            // Returns to the entry state for a further transfer. The receiver entries keep their
            // text, the amount restarts at "0", and the session and fee are cleared.
            slSaveTransfer.IsVisible = false;
            slNextTransfer.IsVisible = false;
            slFee.IsVisible          = false;
            slNextStep.IsVisible     = true;

            // Re-enables the inputs and swaps the read-only labels back for the entries.
            SetEnablePayment(true);
                
            entAmount.Text = "0";
            vSession = "";
            vAmount = "";
            vFee = "";
            isSourceSelected = false;
            isSourceRecSelected = false;
            SlSourceData.SetStyleSource("select");
            SlSourceData.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = null;
            SlSourceData.BindingContext = this;
            StackLayoutCurrentSource.BindingContext = this;

            /* Закрыть/Визуализировать - Получателя */
            slRec.SetStyleSource("select");
            slRec.BindingContext = null;
            StackLayoutCurrentRec.BindingContext = null;
            slRec.BindingContext = this;
            StackLayoutCurrentRec.BindingContext = this;

            isActive = false;
        }

        /*
        *  Обработчик события - Back To Template Transfer
        */
        public void OnButReturnTransferClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            /* Проверка on Route */
            if ( slPaymentBlock.IsVisible || vIsSchedule == 1 ) {
                // From the entry step, or for any scheduled payment, this leaves the page; from
                // the confirmation step it goes back to editing.
                Navigation.RemovePage(this);
            } else {
                // Undoes the confirmation step: hides the save, next, fee and schedule panels,
                // shows the form again and unlocks the selection cards.
                slSaveTransfer.IsVisible = false;
                slNextTransfer.IsVisible = false;
                slFee.IsVisible          = false;
                slTypeSchedule.IsVisible = false;
                slNextStep.IsVisible     = true;
                slPaymentBlock.IsVisible = true;
                SetEnablePayment(true);
                vSession = "";
                vIsScheduleThis = 0;
                isSourceSelected = false;
                isSourceRecSelected = false;
                SlSourceData.SetStyleSource("select");
                SlSourceData.BindingContext = null;
                StackLayoutCurrentSource.BindingContext = null;
                SlSourceData.BindingContext = this;
                StackLayoutCurrentSource.BindingContext = this;

                /* Закрыть/Визуализировать - Получателя */
                slRec.SetStyleSource("select");
                slRec.BindingContext = null;
                StackLayoutCurrentRec.BindingContext = null;
                slRec.BindingContext = this;
                StackLayoutCurrentRec.BindingContext = this;
            }

            isActive = false;
        }

        /*
        *  Обработчик события - Переход на корзину
        */
        public async void OnButGoToBacketClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try {

                // Forces a garbage collection before building the basket page.
                GC.Collect( );

                /* Страница корзина */
                BasketPage workPageWB = new BasketPage();

                /* Отобразить сообщение ожидания */
                await App.RootPg.showWaitAsync2(workPageWB.DoBasketTo, workPageWB.DoBasketToOk, null,
                        SlPopupPage, SlPopupShadowPage);

                /* Если успешно и корзина не пустая, то перейти на корзину */
                if ( App.errortext != "")
                    workPageWB = null;
                else {
                    // The basket page is inserted under this one and this page is popped, so going
                    // back from the basket does not return here.
                    Navigation.InsertPageBefore( workPageWB, this );
                    // ConfigureAwait(false) lets the rest continue off the UI thread; only the
                    // delay and the flag reset follow.
                    await Navigation.PopAsync( ).ConfigureAwait(false);
                }
            } catch { }

            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /*
        *  Обработчик события - Ввести одобрение
        */
        public async void OnButApproveClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            // An empty or null code is rejected on the device before any request.
            if (entApprove.Text == "" || entApprove.Text == null)
            {
                /* Вывести ошибку */
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("AlertNotApproveCode"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null,
                    SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            /* Ввод кода одобрения */
            try {
                // approveScheduleTransfer sends the code. StartClosePage follows on success and
                // FinishBadConfirm on failure.
                await App.RootPg.showWaitSuccess(approveScheduleTransfer, StartClosePage, FinishBadConfirm,
                        SlPopupPage, SlPopupShadowPage);
            } catch { }

            isActive = false;
        }

        /* Пролистывание экрана - Обработчик */
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Pan handler that shares the busy flag. It records the first running offset and
            // compares it with the last one when the gesture ends.
            if (isActive)
                return;
            isActive         = true;

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    initialX = 0; initialY = 0; finalX = 0; finalY = 0;
                    break;

                case GestureStatus.Running:
                    // 0 counts as not yet recorded, so the first non-zero TotalX becomes initialX
                    // and later updates go to finalX.
                    if (initialX == 0) initialX = e.TotalX; else finalX = e.TotalX;
                    if (initialY == 0) initialY = e.TotalY; else finalY = e.TotalY;
                    break;

                case GestureStatus.Completed:
                    // A leftward drag opens the main menu: initialX 5 and finalX -120 give 5 >
                    // -120. If only one Running update arrived, finalX stays 0, and any positive
                    // initialX also opens it.
                    if (initialX > finalX)
                    {
                        /* Вбок */
                        App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                    }

                    initialX = 0; finalX = 0; initialY = 0; finalY = 0;
                    break;
            }

            isActive         = false;
        }

        //======================================================================================================================

        /*
        * Вернуть выбранную строку при возврате из источника - Получателя
        */
        public void ReturnInputItemSource(int oitem)
        {
            /* Выбраны все статусы - фильтр сбрасывается */
            if (oitem < 0) {
                // A negative row blanks only vTypeSource. The other source fields keep the
                // previous row's values, but VerifyLoadFee refuses an empty type anyway.
                vTypeSource = "";
                return;
            }

            /* Если источник выбран */
            InputSourceItemClass inputItem         = inputSourceItemCollection[oitem];
            // Records the row that LoadHeaderSource reads back.
            vIdRowSource         = oitem;

            // Copies the row's identity, number, names and currencies into the fields sent with
            // the fee and create requests. For type "4" the amount entry then takes the row's
            // rest.
            vTypeSource          = inputItem.typesource;
            vIdSource            = inputItem.idsource;
            vNumberSource        = inputItem.numbersource;
            vNameSource          = inputItem.namesource;
            vNameSourceFull      = inputItem.namesourcefull;
            vCurrency            = inputItem.currency;

            vCurrencyISO         = inputItem.currencyiso;
            vDeviceId            = inputItem.deviceid;

            /* Если сумма перевода (платежа) = AMOUNT-REST - только по всему source payment */
            if (vTypeTransfer == "4")
                entAmount.Text = inputItem.rest;

            /* Вывод шапки выбранной информации в Источнике платежа, передается плаваюа часть Amount до 2 разрядов и ISO-код */
            LoadHeaderSource();
        }

        /*
        * Вернуть выбранную строку при возврате из источника - Получателя
        */
        public void ReturnInputRec(int oitem)
        {
            /* Выбраны все статусы - фильтр сбрасывается */
            if (oitem < 0)
            {
                // Same convention as for the source: only the type is blanked, which VerifyLoadFee
                // reports as ReceiverNotFound for types "0" and "4".
                vrTypeSource = "";
                return;
            }

            /* Если источник выбран */
            InputSourceItemClass inputItem = inputRecItemCollection[oitem];
            // vIdRowSource is shared with the source side. After this line it holds the receiver
            // row, which LoadHeaderSourceRec reads.
            vIdRowSource        = oitem;

            vrTypeSource        = inputItem.typesource;
            vrIdSource          = inputItem.idsource;
            vrNumberSource      = inputItem.numbersource;
            vrNameSource        = inputItem.namesource;
            vrNameSourceFull    = inputItem.namesourcefull;
            vrCurrency          = inputItem.currency;

            vrCurrencyISO       = inputItem.currencyiso;
            vrDeviceId          = inputItem.deviceid;

            /* Вывод шапки выбранной информации в Источнике платежа, передается плаваюа часть Amount до 2 разрядов и ISO-код */
            LoadHeaderSourceRec();
        }

        /*
        * Вернуть выбранную строку при возврате из источника - Альтернативного источника
        */
        public void ReturnInputSource2(int oitem)
        {
            /* Выбраны все статусы - фильтр сбрасывается */
            if (oitem < 0) {
                // For a negative row every alternative-source field and pitemsource2 are cleared,
                // so the create request sends empty strings for them.
                v2TypeSource    = "";
                v2IdSource      = "";
                v2NumberSource  = "";
                v2NameSource    = "";
                v2NameSourceFull = "";
                v2Currency      = "";
                v2CurrencyISO   = "";
                v2DeviceId      = "";
                pitemsource2   = null;
                return;
            }

            /* Если источник выбран */
            pitemsource2         = inputSource2ItemCollection[oitem];

            // pitemsource2 now refers to the chosen row, which SetScheduleDataParams receives
            // later.
            v2TypeSource         = pitemsource2.typesource;
            v2IdSource           = pitemsource2.idsource;
            v2NumberSource       = pitemsource2.numbersource;
            v2NameSource         = pitemsource2.namesource;
            v2NameSourceFull     = pitemsource2.namesourcefull;
            v2Currency           = pitemsource2.currency;
            v2CurrencyISO        = pitemsource2.currencyiso;
            v2DeviceId           = pitemsource2.deviceid;
        }

        /* Вывод шапки выбранной информации в Источнике перевода */
        public void LoadHeaderSource()
        {
            /* Вывести данные в шапку */
            InputSourceItemClass   sitem = inputSourceItemCollection[vIdRowSource];

            // Reads inputSourceItemCollection[vIdRowSource], so vIdRowSource must be a valid row;
            // -1 throws.
            CurrentSourceIcon.Text = sitem.imagelabel;
            CurrentSourceNumber.Text = sitem.numbersource;
            CurrentSourceCurrency.Text = sitem.currencyiso;
            CurrentSourceName.Text = sitem.namesource;
            // The rest uses the row's prepared formatted text, and its visibility follows the
            // row's financial-data flag.
            CurrentSourceRest.FormattedText = sitem.reststr;

            CurrentSourceRest.IsVisible = sitem.financyaldata_isvisible;
        }

        /* Вывод шапки выбранной информации в Получателе перевода */
        public void LoadHeaderSourceRec()
        {
            /* Вывести данные в шапку */
            InputSourceItemClass   sitem = inputRecItemCollection[vIdRowSource];

            // Same as LoadHeaderSource for the receiver card, indexed by the shared vIdRowSource.
            CurrentSourceIconRec.Text = sitem.imagelabel;
            CurrentSourceNumberRec.Text = sitem.numbersource;
            CurrentSourceCurrencyRec.Text = sitem.currencyiso;
            CurrentSourceNameRec.Text = sitem.namesource;
            CurrentSourceRestRec.FormattedText = sitem.reststr;
            CurrentSourceRestRec.IsVisible = sitem.financyaldata_isvisible;
        }

        /* Обработчик события перевода суммы в денежный формат */
        void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry    workE     = (Entry)sender;
            // Reformats the new text as money on every keystroke.
            string   workStr      = CommUtilsClass.StrToMoneyStr(e.NewTextValue);

            // Writing Text raises TextChanged again. This comparison ends that second pass once
            // the text is already formatted.
            if (workE.Text != workStr)
            {
                workE.Text = workStr;
            }
        }

        /* Обработчик события перевода номера карты */
        void InputCardTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry    workE     = (Entry)sender;
            // Assigns unconditionally. Assigning an unchanged value raises no further TextChanged,
            // so the recursion ends once ToCard returns the text as it is.
            workE.Text            = CommUtilsClass.ToCard(e.NewTextValue);
        }

        /* Обработчик события перевода номера счета */
        void InputAccountTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry    workE     = (Entry)sender;
            // Account numbers are limited to 14 by ToNumericField, the upper bound VerifyLoadFee
            // accepts (6 to 14) for types "2" and "3".
            workE.Text            = CommUtilsClass.ToNumericField(e.NewTextValue, 14);
        }

        /* Обработчик события перевода МФО */
        void InputMfoTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry    workE     = (Entry)sender;
            // MFO limited to six characters, the exact length VerifyLoadFee requires.
            workE.Text            = CommUtilsClass.ToNumericField(e.NewTextValue, 6);
        }

        /* Обработчик события перевода ИНН */
        void InputInnTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry    workE     = (Entry)sender;
            // INN limited to ten characters, the upper bound of the 8–10 check.
            workE.Text            = CommUtilsClass.ToNumericField(e.NewTextValue, 10);
        }

        /* Обработчик события перевода Имени */
        void InputNameTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry    workE     = (Entry)sender;
            // Name limited through ToTextField to 38 characters, the upper bound of the 3–38
            // check.
            workE.Text            = CommUtilsClass.ToTextField(e.NewTextValue, 38);
        }

        /* Получить сумму платежа из входного параметра */
        private void GetAmountPay()
        {
            // Converts the entry text to the integer money string sent to the server. An empty
            // result becomes "0", which VerifyLoadFee then rejects.
            vAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text); if (vAmount == "") vAmount = "0";
        }

        /* Включить - выключить штатные поля для вода */
        private void SetEnablePayment(bool WhatEnable)
        {
            // Single switch between the editable form and the read-only summary. Each input and
            // its underline follow WhatEnable, while each lblent label and lnInput line follow its
            // inverse.
            isEnablePayment = WhatEnable;

            /* Входные данные активированы */
            entAmount.IsEnabled = WhatEnable;
            entTransferRec.IsEnabled = WhatEnable;
            entDest.IsEnabled = WhatEnable;
            entMfoRec.IsEnabled = WhatEnable;
            entNameRec.IsEnabled = WhatEnable;
            entInnRec.IsEnabled = WhatEnable;

            /* Видимость входных данных */
            entAmount.IsVisible = WhatEnable;
            bvAmount.IsVisible = WhatEnable;
            entTransferRec.IsVisible = WhatEnable;
            bvTransferRec.IsVisible = WhatEnable;
            entIbanRec.IsVisible = WhatEnable;
            bvIbanRec.IsVisible = WhatEnable;
            entMfoRec.IsVisible = WhatEnable;
            bvMfoRec.IsVisible = WhatEnable;
            entNameRec.IsVisible = WhatEnable;
            bvNameRec.IsVisible = WhatEnable;
            entInnRec.IsVisible = WhatEnable;
            bvInnRec.IsVisible = WhatEnable;
            slDestination.IsVisible = WhatEnable;
            slSelectDestShab.IsVisible = WhatEnable;
            bvDestDown.IsVisible = WhatEnable;
            // The non-resident block is hidden in read-only mode and shown again on re-enable,
            // whatever the transfer type.
            slCountryRec.IsVisible = WhatEnable;

            /* Выходные данные - на обратных условиях */
            lblentAmount.IsVisible = !WhatEnable;
            // Read-only counterparts are shown when the form locks and hidden when it unlocks.
            lnInputAmount.IsVisible = !WhatEnable;
            lnInputTransferRec.IsVisible = !WhatEnable;
            lblentTransferRec.IsVisible = !WhatEnable;
            lnInputIbanRec.IsVisible = !WhatEnable;
            lblentIbanRec.IsVisible = !WhatEnable;
            lnInputMfoRec.IsVisible = !WhatEnable;
            lblentMfoRec.IsVisible = !WhatEnable;
            lnInputNameRec.IsVisible = !WhatEnable;
            lblentNameRec.IsVisible = !WhatEnable;
            lnInputInnRec.IsVisible = !WhatEnable;
            lblentInnRec.IsVisible = !WhatEnable;
            lnInputDest.IsVisible = !WhatEnable;
            lblentDest.IsVisible = !WhatEnable;

            // The extra-parameter fields switch only for an individual transfer; otherwise they
            // keep their state.
            if (pinditem != null)
            {
                /* Входные данные активированы */
                entDopRec1.IsEnabled = WhatEnable;
                entDopRec2.IsEnabled = WhatEnable;
                entDopRec3.IsEnabled = WhatEnable;

                /* Видимость входных данных */
                entDopRec1.IsVisible = WhatEnable;
                bvDopRec1.IsVisible = WhatEnable;
                entDopRec2.IsVisible = WhatEnable;
                bvDopRec2.IsVisible = WhatEnable;
                entDopRec3.IsVisible = WhatEnable;
                bvDopRec3.IsVisible = WhatEnable;

                /* Выходные данные - на обратных условиях */
                lblentDopRec1.IsVisible = !WhatEnable;
                lnInputDopRec1.IsVisible = !WhatEnable;
                lblentDopRec2.IsVisible = !WhatEnable;
                lnInputDopRec2.IsVisible = !WhatEnable;
                lblentDopRec3.IsVisible = !WhatEnable;
                lnInputDopRec3.IsVisible = !WhatEnable;
            }
        }

        /* Обработчик события изменения назначения - Убрать символы перевода строки */
        private void DestTextChanged(object sender, TextChangedEventArgs e)
        {
            // Removes line breaks typed with Enter; a line break after the first character also
            // closes the keyboard.
            string vNew = e.NewTextValue;
            int     vFocus = 0;
            /* Проверка Перевода строки */
            if (vNew.IndexOf("\n") > 0)
                vFocus = 1;

            // Every line break is removed, including one at index 0 that the check above does not
            // detect.
            vNew = vNew.Replace("\n", "").Replace("\r", "");
            // Capped at 160 characters, so a 200-character paste keeps its first 160.
            if (vNew.Length > 160) vNew = vNew.Substring(0, 160);
            // This assignment raises TextChanged once more. That second pass finds clean text and
            // writes it back unchanged.
            entDest.Text = vNew;

            // Enter acts as done, and focus leaves the editor.
            if (vFocus == 1) try { entDest.Unfocus(); } catch { }
        }

        /* Установить параметры источника */
        public void LoadSourcePayment( )
        {
            // Loads the source, receiver and alternative lists for the current vTypeTransfer,
            // preselects rows and shows the blocks that type needs. An error from any load goes to
            // SetWaitPageError and stops the method; success is reported with
            // SetRequestResult("OK") at the end.
            string              oOk = "", oErr = "", oErrText = "";
            var                 ind = 0;

            /* Откуда */
            if (vTypeTransfer != "4")
            {
                // Own transfers load every source with filter "0". Other types load only sources
                // in ConfigClass.CurrencyNac.
                if(vTypeTransfer == "0")
                    SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out oOk, out oErr, out oErrText);
                else
                    SourceItemClass.DoInputSourceCurrency(inputSourceItemCollection, "0", ConfigClass.CurrencyNac, out oOk, out oErr, out oErrText);

                // A load error stops the method before any row is selected.
                if (oErr != "" || oErrText != "") {
                    App.RootPg.SetWaitPageError(oErr + oErrText);
                    return;
                }

                /* определение количества Альтернативных источников */
                if (inputSourceItemCollection.Count > 0) ReturnInputItemSource(0);

                /* Определение текущего источника Source Payment */
                ind = SourceItemClass.FindSelectedSource(inputSourceItemCollection, App.RootPg.GetCurrentItemSource( ));
                // The row found by FindSelectedSource for App.RootPg.GetCurrentItemSource
                // overrides the first row selected above.
                if (ind >= 0) ReturnInputItemSource(ind);

                /* Куда */
                if (inputSourceItemCollection.Count > 0)
                {
                    // Own transfers list receivers in the source's currency; the other types list
                    // national-currency receivers.
                    if(vTypeTransfer == "0")
                        SourceItemClass.DoInputSourceCurrency(inputRecItemCollection, "3", vCurrency, out oOk, out oErr, out oErrText);
                    else
                        SourceItemClass.DoInputSourceCurrency(inputRecItemCollection, "3", ConfigClass.CurrencyNac, out oOk, out oErr, out oErrText);

                    if (oErr != "" || oErrText != "") {
                        App.RootPg.SetWaitPageError(oErr + oErrText);
                        return;
                    }

                    if (inputRecItemCollection.Count > 0)
                    {
                        // The receiver is kept apart from the source. If the first receiver equals
                        // the first source, row 1 is taken instead. When a preferred source was
                        // found at ind, the first receiver whose idsource differs from it is
                        // selected.
                        if(inputRecItemCollection[0].idsource == inputSourceItemCollection[0].idsource)
                        {
                            // Only when a second receiver exists; with a single receiver that
                            // equals the source, nothing is selected here.
                            if (inputRecItemCollection.Count > 1) ReturnInputRec(1);
                            if (ind >= 0)
                                try
                                {
                                    // Example with receivers A, B, C and preferred source B: row 1
                                    // (B) is chosen first, then the loop picks row 0 (A) because A
                                    // differs from B.
                                    for(var i = 0; i < inputRecItemCollection.Count; i++)
                                    {
                                        if(inputRecItemCollection[i].idsource != inputSourceItemCollection[ind].idsource)
                                        {
                                            ReturnInputRec(i);
                                            break;
                                        }
                                    }
                                } catch { }
                        }
                        else
                            ReturnInputRec(0);
                    }
                }

                /* Альтернативный */
                if (vTypeTransfer == "0")
                    SourceItemClass.DoInputSourceCurrency(inputSource2ItemCollection, "0", vCurrency, out oOk, out oErr, out oErrText);
                else
                    SourceItemClass.DoInputSourceCurrency(inputSource2ItemCollection, "0", ConfigClass.CurrencyNac, out oOk, out oErr, out oErrText);

                // An error loading the alternative list also stops the method before the schedule
                // view is fed.
                if (oErr != "" || oErrText != "") {
                    App.RootPg.SetWaitPageError(oErr + oErrText);
                    return;
                }
                // The schedule view receives the current schedule values and the alternative list;
                // this also runs for one-off payments.
                contentTypeSchedule.SetScheduleDataParams(
                    vElementschedule,
                    vNday,
                    vDatefinishschedule,
                    vExecschedulenow,
                    vExecschedulecredit,
                    inputSource2ItemCollection,
                    pitemsource2);
                // The amount is reset to "0" for every type except "4".
                entAmount.Text = "0";
            }
            else
            {
                // Type "4": the amount is not typed, because ReturnInputItemSource copies the
                // row's rest into it.
                entAmount.IsEnabled = false;
                SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "4", out oOk, out oErr, out oErrText);

                if (oErr != "" || oErrText != "") {
                    App.RootPg.SetWaitPageError(oErr + oErrText);
                    return;
                }
                /* определение количества Альтернативных источников */
                if (inputSourceItemCollection.Count > 0) ReturnInputItemSource(0);

                /* Куда */
                SourceItemClass.DoInputSourceCurrency(inputRecItemCollection, "3", vCurrency, out oOk, out oErr, out oErrText);

                if (oErr != "" || oErrText != "") {
                    App.RootPg.SetWaitPageError(oErr + oErrText);
                    return;
                }

                // Receivers are filtered by the source currency, and the first one is selected
                // without the same-account check used above.
                if (inputRecItemCollection.Count > 0) ReturnInputRec(0);
            }

            // For types "1", "2" and "3" the receiver is typed rather than picked, so the receiver
            // card is hidden and the purpose templates are loaded.
            if (vTypeTransfer != "0" & vTypeTransfer != "4")
            {
                slRec.IsVisible = false;
                getDestTransfer();
                if(vTypeTransfer != "1") slDestination.IsVisible = true;
                // The first template becomes the default purpose.
                if(destItemCollection.Count > 0) entDest.Text = destItemCollection[0].name;

                if(vTypeTransfer == "1")
                {
                    lblTransferRec.Text = LocalesClass.GetMessage("TransferRecCard");
                    entTransferRec.TextChanged += InputCardTextChanged;
                }
                // Account and IBAN transfers show the IBAN block and the QR button and attach the
                // account formatter.
                if (vTypeTransfer == "2" |  vTypeTransfer == "3")
                {
                    slIbanRec.IsVisible = true;
                    slQRCode.IsVisible = true;
                    lblTransferRec.Text = LocalesClass.GetMessage("TransferRecAccount");
                    entTransferRec.TextChanged += InputAccountTextChanged;
                }
                // Type "1" shows the number block. Types "2" and "3" leave it hidden and use the
                // IBAN block instead.
                if (vTypeTransfer != "2" && vTypeTransfer != "3")
                {
                    slTransferRec.IsVisible = true;
                }
                // Type "3" also shows the name, INN and non-resident blocks and both search icons.
                if (vTypeTransfer == "3")
                {
                    slNameRec.IsVisible     = true;
                    slInnRec.IsVisible      = true;
                    slCountryRec.IsVisible  = true;
                    imgSearchIban.IsVisible = true;
                    imgSearchInn.IsVisible  = true;
                }
            }
            // Reports success for the load as a whole.
            App.RootPg.SetRequestResult("OK");
        }


        /* Найти и выбрать в Источнике платежа значение Поставщика */
        public void SearchInputRec(string TypeSearch, string SearchValue) 
        {
            // Selects the first row whose type and number both match; no match leaves the receiver
            // selection unchanged.
            for(int ind = 0; ind < inputRecItemCollection.Count; ind++)
                if(TypeSearch == inputRecItemCollection[ind].typesource & inputRecItemCollection[ind].numbersource == SearchValue)
                {
                    ReturnInputRec(ind);
                    return;
                }
        }

        /* Проверить таблицу выбора источника и сделать выбраный */
        public void SearchInputSource(string TypeSearch, string IdSearch, string SearchValue)
        {
            // "card" matches on idsource and "account" on numbersource; any other type matches
            // nothing.
            for (int ind = 0; ind < inputSourceItemCollection.Count; ind++)
                if ((TypeSearch == "card" & inputSourceItemCollection[ind].idsource == IdSearch) |
                    (TypeSearch == "account" & inputSourceItemCollection[ind].numbersource == SearchValue))
                    {
                        ReturnInputItemSource(ind);
                        return;
                    }
        }

        /* Проверить таблицу выбора 2-го источника и сделать выбранным источником */
        public void SearchInputSource2(string TypeSearch, string IdSearch, string SearchValue)
        {
            // Same matching for the alternative list, applied through ReturnInputSource2.
            for (int ind = 0; ind < inputSource2ItemCollection.Count; ind++)
                if ((TypeSearch == "card" & inputSource2ItemCollection[ind].idsource == IdSearch) |
                    (TypeSearch == "account" & inputSource2ItemCollection[ind].numbersource == SearchValue))
                {
                    ReturnInputSource2(ind);
                    return;
                }
        }

        /* Установить входные параметры для перевода (из корзины) гет в виде строки */
        public void SetTransferParam(string AmountTransfer, string DstType, string DstCurrency, string DstName,
        string DstNumber, string DstInn, string DstMfo, string Destination, string DstIban)
        {
            // Prefills the form from stored values. For type "0" the receiver is chosen from
            // inputRecItemCollection, so that list has to be loaded already.
            if (vTypeTransfer == "0" || vTypeTransfer == "1" || vTypeTransfer == "2" || vTypeTransfer == "3")
                entAmount.Text = AmountTransfer;

            // The receiver number and the purpose apply to every typed-receiver type.
            if (vTypeTransfer == "1" || vTypeTransfer == "2" || vTypeTransfer == "3") {
                entTransferRec.Text = DstNumber;
                entDest.Text = Destination;
            }

            // The stored IBAN replaces the "UA" prefill.
            if (vTypeTransfer == "2" || vTypeTransfer == "3")
                entIbanRec.Text = DstIban;

            if (vTypeTransfer == "3") {
                entMfoRec.Text = DstMfo;
                entNameRec.Text = DstName;
                entInnRec.Text = DstInn;
            }

            // Own transfer: the receiver is selected from the list by type and number instead of
            // being typed.
            if (vTypeTransfer == "0")
                SearchInputRec(DstType, DstNumber);
        }

        /* Установить входные параметры для перевода (из корзины) гет в виде строки */
        public void SetTransferParamSchedule(string vtmpId, string AmountTransfer, string DstType, string DstCurrency, string DstName,
        string DstNumber, string DstInn, string DstMfo, string Destination, string DstIban, string DstCountry,
        string vtmpScheduleId,
        string vtmpScheduleDow,
        string vtmpScheduleDom,
        string vtmpScheduleUntil,
        string vtmpScheduleCredit,
        string vtmpSrcType,
        string vtmpSrcId,
        string vtmpSrcNumber,
        string vtmpSrcCurrency,
        string vtmpAltType,
        string vtmpAltId,
        string vtmpAltNumber,
        string vtmpAltCurrency)
        {
            // Same prefill as SetTransferParam, plus the schedule parameters and both sources.
            if (vTypeTransfer == "0" || vTypeTransfer == "1" || vTypeTransfer == "2" || vTypeTransfer == "3")
                entAmount.Text = AmountTransfer;

            if (vTypeTransfer == "1" || vTypeTransfer == "2" || vTypeTransfer == "3")
            {
                entTransferRec.Text = DstNumber;
                entDest.Text = Destination;
            }

            if (vTypeTransfer == "3")
            {
                entMfoRec.Text = DstMfo;
                entNameRec.Text = DstName;
                entInnRec.Text = DstInn;
            }
            
            if (vTypeTransfer == "2" || vTypeTransfer == "3")
                entIbanRec.Text = DstIban;

            if (vTypeTransfer == "0")
                SearchInputRec(DstType, DstNumber);

            /* Параметры регулярного платежа */
            vElementschedule = vtmpScheduleId;
            // The day-of-week and day-of-month strings are joined into one value, so "" and "15"
            // give "15".
            vNday = vtmpScheduleDow + vtmpScheduleDom;
            vDatefinishschedule = vtmpScheduleUntil;
            // Stores the edited schedule's id for the create request.
            vScheduleIdOld       = vtmpId;

            /* Выбор альтернативного источника */
            SearchInputSource(vtmpSrcType, vtmpSrcId, vtmpSrcNumber);
            // The source and the alternative source are reselected by type, id and number. A
            // non-matching alternative leaves pitemsource2 as it was.
            SearchInputSource2(vtmpAltType, vtmpAltId, vtmpAltNumber);
            vExecschedulecredit = vtmpScheduleCredit;
            // vExecschedulenow keeps its current value; none of the arguments sets it.
            contentTypeSchedule.SetScheduleDataParams(
                vElementschedule,
                vNday,
                vDatefinishschedule,
                vExecschedulenow,
                vExecschedulecredit,
                inputSource2ItemCollection,
                pitemsource2);
        }

        /* Установить текст заголовка */
        public void SetHeader(string tmpHeader)
        {
            // Replaces the title of the navigation panel.
            StSlNavigatePanel.SetHeaderText(tmpHeader);
        }

        /// <summary>
        /// Callback from the receiver dialog. A cancel clears pitemsourcerec but leaves the
        /// receiver fields as they were.
        /// </summary>
        public void SetSelectedDataRecSource()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null) {
                pitemsourcerec = null;
                return;
            }

            /* Если источник не выбран */
            pitemsourcerec = App.RootPg.DialogModalSourceItemSelected;
            // As in ReturnInputRec, the receiver row is stored in the shared vIdRowSource.
            vIdRowSource = pitemsourcerec._currnumber;
            ReturnInputRec(pitemsourcerec._currnumber);
        }

        /* Заполнить данными выбираемых шаблонов назначения */
        public void getDestTransfer()
        {
            // Fills destItemCollection with purpose templates; a result other than "OK" is
            // reported on the wait page.
            string          vOk, vError, vErrorText;

            /* Загрузить список выбранных шаблонов */
            OperationClientClass.DestTransferLoad(destItemCollection, out vOk, out vError, out vErrorText);

            if (vOk != "OK")
            {
                App.RootPg.SetWaitPageError(vError + vErrorText);
                return;
            }
        }

        /* Установить выбранные параметры в шаблоне назначения */
        public void SetSelectedDataDestShab()
        {
            // A negative index means the dialog was cancelled, and the purpose text is kept.
            if (App.RootPg.DialogModalItemIndex >= 0)
                entDest.Text = destItemCollection[App.RootPg.DialogModalItemIndex].name;
        }

        /* Поиск и запись данных по мфо и инн для Счета или карты */
        public void execSearchRecTo()
        {
            string          vOk, vError, vErrorText;

            // Blanks the outputs so a failed or empty search leaves nothing from an earlier search
            // for execSearchRecToOk.
            vNameOut = "";
            vTransferOut = "";
            vMfoOut = "";
            vInnOut = "";
            vDestOut = "";
            vIbanOut = "";

            // Sends all three keys; only the one chosen by the search handler is non-empty.
            OperationClientClass.execSearchRec(
                this.vSearchRec,
                this.vSearchInn,
                this.vSearchIbanRec,
                out vOk,
                out vError,
                out vErrorText,
                out vNameOut,
                out vTransferOut, /* Ответ по запросу */
                out vMfoOut,
                out vInnOut,
                out vDestOut,
                out vIbanOut);

            // The status is reported before the error check so the wait page knows the outcome.
            App.RootPg.SetRequestResult(vOk);
            if (vOk != "OK")
            {
                App.RootPg.SetWaitPageError(vError + vErrorText);
                return;
            }

            // An OK response with an empty vTransferOut means no match was found.
            if (vTransferOut == "")
                App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("DataNotFound"));
        }

        public void execSearchRecToOk()
        {
            // When vTransferOut is empty nothing is copied and the not-found text is set.
            if (vTransferOut != "")
            {
                // Type 0 (account) copies MFO and INN; type 1 (INN) copies account, MFO and IBAN;
                // any other value (IBAN) copies the INN only. Name and purpose are overwritten in
                // every case.
                if (vTypeSearch == 0) { entMfoRec.Text = vMfoOut; entInnRec.Text = vInnOut; }
                else if (vTypeSearch == 1) { entTransferRec.Text = vTransferOut; entMfoRec.Text = vMfoOut; entIbanRec.Text = vIbanOut; }
                else entInnRec.Text = vInnOut;
                
                entNameRec.Text = vNameOut;
                entDest.Text = vDestOut;
            } else
                App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("DataNotFound"));
        }

        /*
        * Выполнить первую часть платежа
        * По окончании - вернуть данные в интерфейсы
        */

        public void startTransferTo()
        {
            // First step of a payment. It requests the fee for the current v* fields or, when the
            // schedule panel is on screen, advances to the save panel without a request.
            string          vOk, vError, vErrorText;

            /* Если выполняется регулярный платеж - на кнопке перехода вывести запись - Перейти к вводу параметров регулярного 
               изменить оформление слоя - USER показать слой с типом расписания, скрыть остальное */
            if (slTypeSchedule.IsVisible)
            {
                /* Выполнить проверку и сделать измнения на Интерфейсе */
                Device.BeginInvokeOnMainThread(() => {
                    // Second press in schedule mode: hides the schedule panel and shows the
                    // payment block and the save panel.
                    slNextStep.IsVisible        = false;
                    slTypeSchedule.IsVisible    = false;
                    slPaymentBlock.IsVisible    = true;
                    // Two styles are applied in this order to set up the save panel for the
                    // schedule case.
                    slSaveTransfer.setStylePanel("centernotvisible");
                    slSaveTransfer.setStylePanel("finishbutton");
                    slSaveTransfer.IsVisible    = true;
                    return;
                });
                // Returns without SetRequestResult, because no request is made in this branch.
                return;
            }

            /* Выполнить платеж */
            /* Скрыть блок комиссии */
            Device.BeginInvokeOnMainThread(() => {
                // Queued to the UI thread so the fee block is hidden before the new request.
                slFee.IsVisible = false;
                return;
            });

            /* Параметры расчета комиссии */
            isGoodStartTransfer     = false;
            this.vSession           = "";
            this.vFee               = "";
            this.vInfo              = "";

            /* Запустить в обработку платеж */
            OperationClientClass.GetTransferFeeData (
                /* Входные параметры */
                this.vDeviceId,
                this.vTypeSource,
                this.vIdSource,
                this.vTypeTransfer,
                this.vrTypeSource,
                this.vrIdSource,
                this.vNumberSource,
                this.vrNumberSource,
                this.vrCurrency,
                this.vRecTransfer,
                this.vCurrency,
                this.vDest,
                this.vMfoRec,
                this.vNameRec,
                this.vInnRec,
                this.vIbanRec,
                this.vCountryRec,
                this.vAmount,
                "",

                /* Выходные параметры */
                out vOk,
                out vError,
                out vErrorText,
                out vFee,
                out vInfo);

            // Outcome reported for the wait dialog; on error the message is vError followed by
            // vErrorText.
            App.RootPg.SetRequestResult(vOk);
            if (vOk != "OK")
            {
                App.RootPg.SetWaitPageError(vError + vErrorText);
                return;
            }
        }

        /* Установить сообщения о результатах платежа */
        public void startTransferToOk()
        {
            /* Установить признак успешного платежа - Перементная сбрасывается в каждом новом платеже */
            isGoodStartTransfer = true;

            /* Перевести сумму комиссии в денежный формат int */
            long moneyInt = Convert.ToInt64(Convert.ToDecimal(vFee));

            /* Вывести сообщение */
            /* Сумму перевести в денежный формат */
            lblentAmount.Text       = CommUtilsClass.StrToMoneyStr(entAmount.Text);
            // Copies each entry into its read-only label, so the summary shows the values that
            // were sent.
            lblentTransferRec.Text  = entTransferRec.Text;
            lblentMfoRec.Text       = entMfoRec.Text;
            lblentNameRec.Text      = entNameRec.Text;
            lblentInnRec.Text       = entInnRec.Text;
            lblentDest.Text         = entDest.Text;
            lblentIbanRec.Text      = entIbanRec.Text;
            // Fee formatting: vFee "1250" gives 1250, then 12.5, then "12.50" followed by the ISO
            // code. Convert.ToInt64 rounds a fraction to the nearest whole number, so "1250.6"
            // shows 12.51. An empty or non-numeric vFee throws in Convert.ToDecimal before any
            // label changes.
            lblAmountFee.Text       = string.Format("{0:###,###,###,###,##0.00}", moneyInt / 100.00) + "  " + vCurrencyISO;
            // The comment returned with the fee goes under the receiver number.
            lblentTransferInfo.Text = vInfo;
            lblentDopRec1.Text      = entDopRec1.Text;
            lblentDopRec2.Text      = entDopRec2.Text;
            lblentDopRec3.Text      = entDopRec3.Text;

            // The fee block becomes visible.
            slFee.IsVisible         = true;

            /* Установить интерфейс */
            if (vIsSchedule == 0) {
                // One-off payment: the next-step panel gives way to the save panel.
                slNextStep.IsVisible = false;
                slSaveTransfer.IsVisible = true;
                slSaveTransfer.setStylePanel("centervisible");
            } else {
                // Scheduled payment: the form gives way to the schedule parameters. A second press
                // of next then reaches the save panel through startTransferTo.
                slPaymentBlock.IsVisible = false;
                slTypeSchedule.IsVisible = true;
            }

            // Locks the inputs and brings up the summary labels filled above.
            SetEnablePayment(false);

            /* Закрыть выбор счетов */
            isSourceSelected = true;
            // Locks both selection cards; they are re-bound below so their visibility refreshes.
            isSourceRecSelected = true;
            SlSourceData.SetStyleSource("selected");
            SlSourceData.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = null;

            SlSourceData.BindingContext = this;
            StackLayoutCurrentSource.BindingContext = this;

            /* Закрыть/Визуализировать - Получателя */
            slRec.SetStyleSource("selected");
            slRec.BindingContext = null;
            StackLayoutCurrentRec.BindingContext = null;

            slRec.BindingContext = this;
            StackLayoutCurrentRec.BindingContext = this;
        }

        /*
        * Выполнить вторую часть платежа - СОЗДАТЬ ИНструкцию оплаты
        */
        public void execPaymentSelfTo()
        {
            // Second step: creates the payment with every form and schedule field. With
            // IsPaymentNow it then executes the new payment through the basket.
            string          vOk, vError, vErrorText;
            // Id of the created payment, used only for immediate execution.
            string          tmpPayId;
            /* Выполнить собственный платеж - Get SAVE TEMPLATE */
            OperationClientClass.CreateTransferPaymentData(
                /* Входные параметры */
                this.vDeviceId,
                this.vTypeSource,
                this.vIdSource,
                this.vTypeTransfer,
                this.vrTypeSource,
                this.vrIdSource,
                this.vNumberSource,
                this.vrNumberSource,
                this.vrCurrency,
                this.vRecTransfer,
                this.vCurrency,
                this.vDest,
                this.vMfoRec,
                this.vNameRec,
                this.vInnRec,
                this.vIbanRec,
                this.vCountryRec,
                this.vAmount,
                "",
                this.vIsSchedule,
                this.vElementschedule,
                this.vNday,
                this.vExecschedulenow,
                this.vDatefinishschedule,
                this.vScheduleIdOld,
                this.vExecschedulecredit,
                this.v2DeviceId,
                this.v2TypeSource,
                this.v2IdSource,
                this.v2NumberSource,
                this.v2Currency,

                /* Выходные параметры */
                out vOk,
                out vError,
                out vErrorText,
                out tmpPayId);

            // Reported before the check; a failed create ends here and execution is not attempted.
            App.RootPg.SetRequestResult(vOk);
            if (vOk != "OK")
            {
                App.RootPg.SetWaitPageError(vError + vErrorText);
                return;
            }

            /* Если создание операции по кнопке - выполнить в корзине процедуру выполнения */
            if (IsPaymentNow) {
                // The outputs are reset before the second request.
                vOk = ""; vError = ""; vErrorText = "";
                string vExecCount = "0";
                string vExecTotal = "0";
                // basketItemCollection is passed as the working list for BasketExec.
                BasketClass.BasketExec(basketItemCollection, tmpPayId, out vOk, out vError, out vErrorText, out vExecCount, out vExecTotal);
                App.RootPg.SetRequestResult(vOk);
                if (vOk != "OK") {
                    App.RootPg.SetWaitPageError(vError + vErrorText);
                    return;
                }
                // An OK status with execution counts of "0" and "0" is still turned into an error
                // with the PaymentNotExec text.
                if (vExecTotal == "0" && vExecCount == "0") {
                    vOk = "ERROR";
                    App.RootPg.SetRequestResult(vOk);
                    App.RootPg.SetWaitPageError(LocalesClass.GetMessage("PaymentNotExec"));
                }
            }
        }

        /*
        * Вывести сообщение об окончании основного платежа
        */
        public void execPaymentSelfToOk()
        {
            /* Сохранить выбранный источник */
            SourceItemClass.SetLastSource(vTypeSource, vIdSource);

            // The chosen source is remembered through SetLastSource before the success text is
            // set. The text differs when the payment was executed at once.
            if (IsPaymentNow)
                App.RootPg.SetWaitPageSuccess( LocalesClass.GetMessage("PaymentCreatePaymentOk") );
            else
                App.RootPg.SetWaitPageSuccess( LocalesClass.GetMessage("PaymentCreateOk") );
        }

        /*
        * Выполнить вторую часть платежа - СОЗДАТЬ ИНструкцию оплаты
        */
        public void execSchedulePaymentSelfTo()
        {
            string          vOk, vError, vErrorText;
            // The payment and template ids are blanked before the request.
            vPayId = ""; vTemplateId = "";

            // Set before the request, so execSchedulePaymentSelfToOk takes the close-page branch.
            vNotSms = "1";

            /* Выполнить собственный платеж - Get SAVE TEMPLATE */
            OperationClientClass.CreateTransferPaymentData(
                /* Входные параметры */
                this.vDeviceId,
                this.vTypeSource,
                this.vIdSource,
                this.vTypeTransfer,
                this.vrTypeSource,
                this.vrIdSource,
                this.vNumberSource,
                this.vrNumberSource,
                this.vrCurrency,
                this.vRecTransfer,
                this.vCurrency,
                this.vDest,
                this.vMfoRec,
                this.vNameRec,
                this.vInnRec,
                this.vIbanRec,
                this.vCountryRec,
                this.vAmount,
                "",
                this.vIsSchedule,
                this.vElementschedule,
                this.vNday,
                this.vExecschedulenow,
                this.vDatefinishschedule,
                this.vScheduleIdOld,
                this.vExecschedulecredit,
                this.v2DeviceId,
                this.v2TypeSource,
                this.v2IdSource,
                this.v2NumberSource,
                this.v2Currency,

                /* Выходные параметры */
                out vOk,
                out vError,
                out vErrorText,
                out vPayId);

            // On failure vPayId may still be empty; the error text goes to the wait page.
            App.RootPg.SetRequestResult(vOk);
            if (vOk != "OK")
            {
                App.RootPg.SetWaitPageError(vError + vErrorText);
                return;
            }
        }

        /*
        * Вывести сообщение об окончании основного платежа
        */
        public void execSchedulePaymentSelfToOk()
        {
            // With vNotSms "1" the success message is shown and the page closes through
            // StartClosePage.
            if (vNotSms == "1") {
                StartClosePage();
                return;
            }

            // Otherwise every panel is hidden and only the approval block remains.
            slTypeSchedule.IsVisible    = false;
            slPaymentBlock.IsVisible    = false;
            slSaveTransfer.IsVisible    = false;
            slNextTransfer.IsVisible    = false;
            slNextStep.IsVisible        = false;
            slConfirmSchedule.IsVisible = true;
        }

        /*
        * Выполнить подтверждение регулярного платежа
        */
        public void approveScheduleTransfer()
        {
            // Sends vPayId, vTemplateId and the typed code. The result becomes the wait page's
            // success or error text.
            string          vOk, vError, vErrorText;
            /* Выполнить одобрение регулярного платежа */
            DalroNo.ScheduleClass.PaymentScheduleApprove (
                /* Входные параметры */
                this.vPayId,
                this.vTemplateId,
                entApprove.Text,
                /* Выходные параметры */
                out vOk,
                out vError,
                out vErrorText);

            if (vOk == "OK") {
                App.RootPg.SetWaitPageSuccess(DalroNo.LocalesClass.GetMessage("SchedulePaymentGood"));
            } else {
                App.RootPg.SetWaitPageError(vError + vErrorText);
            }
        }

        /* Провести одобрение с хорошим результатом - Запустить выход с закрытием старницы */
        public void StartClosePage() {
            // Shows App.successtext under App.successheader; pressing OK runs FinishClosePage.
            App.RootPg.showAppMessage2(0, App.successtext, App.successheader, LocalesClass.GetMessage("OK"), "",
                FinishClosePage,
                SlPopupPage, SlPopupShadowPage);
        }

        /* Выйти на предыдущую страницу */
        public void FinishClosePage() {
            // Removes this page from the navigation stack.
            Navigation.RemovePage(this);
        }

        /* Провести одобрение с плохим результатом - Запустить выход с остановкой */
        public void FinishBadConfirm() {
            // Shows App.errortext, and the page stays so the code can be typed again.
            App.RootPg.showAppMessage2(1, App.errortext, App.errorheader, LocalesClass.GetMessage("OK"), "",
                null,
                SlPopupPage, SlPopupShadowPage);
        }

        /* Установить данные в Куда исходя из Откуда */
        public void SelectRecAndSource2AfterSource() {
            // Runs after a new source is chosen. It reloads the alternative list in the source
            // currency and, for own transfers across currencies, the receiver list.
            string                  oOk, oErr, oErrText;

            /* Альтернативный исходя из источника */
            SourceItemClass.DoInputSourceCurrency(inputSource2ItemCollection, "0", vCurrency, out oOk, out oErr, out oErrText);
            // An error in the alternative list stops the method before the receiver list is
            // touched.
            if (oErr != "" || oErrText != "") {
                App.RootPg.SetWaitPageError(oErr + oErrText);
                return;
            }

            // Outputs are cleared so the status reported below comes only from the receiver load.
            oOk = ""; oErr = ""; oErrText = "";
            /* Если перевод свои карты и валюты не совпадают  - Проверить возможных получателей */
            if (vTypeTransfer == "0" & vCurrency != vrCurrency & inputSourceItemCollection.Count > 0) {
                // For an own transfer where the source currency differs from the current
                // receiver's, the receivers are reloaded in the source currency.
                SourceItemClass.DoInputSourceCurrency(inputRecItemCollection, "3", vCurrency, out oOk, out oErr, out oErrText);
                // Only the status of this load is reported.
                App.RootPg.SetRequestResult(oOk);
            }
        }

        /// <summary>
        /// Selects the first receiver of the reloaded list. vrCurrency has not changed since the
        /// work half, so the condition matches the one used there.
        /// </summary>
        public void SelectRecAndSource2AfterSourceOk() {
            /* Если перевод свои карты и валюты не совпадают  - Проверить возможных получателей */
            if (vTypeTransfer == "0" & vCurrency != vrCurrency & inputRecItemCollection.Count > 0) {
                // Takes row 0 without checking it against the source; this also sets the shared
                // vIdRowSource to 0.
                ReturnInputRec(0);
            }
        }

        /* Предварительная проверка платежа перед выполнением и после проверки - Сам платеж */
        private void VerifyLoadFee()
        {
            /* Реквизиты платежа через окна ввода */
            GetAmountPay();
            // Collects, cleans and validates the form. Checks run in order and stop at the first
            // failure with one message; ver becomes true only at the end.
            try
            {
                // Spaces are removed as well, so "1234 5678" becomes "12345678". A null Text
                // throws, and the catch gives "".
                vRecTransfer = entTransferRec.Text.Replace("\n", "").Replace("\r", "").Replace(" ", "").Trim();
            }
            catch
            {
                vRecTransfer = "";
            }
            try
            {
                vDest = "";
                // Line breaks are removed from the purpose and the result is trimmed; a null Text
                // ends in the catch with "".
                vDest = entDest.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vDest = "";
            }
            try
            {
                vMfoRec = entMfoRec.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vMfoRec = "";
            }
            try
            {
                vIbanRec = entIbanRec.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vIbanRec = "";
            }
            try
            {
                vInnRec = entInnRec.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vInnRec = "";
            }
            try
            {
                vNameRec = entNameRec.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vNameRec = "";
            }
            // A real IBAN (anything but "" or "UA") takes priority and blanks the account number
            // and MFO. Otherwise the IBAN is blanked, so "UA" alone is sent as "".
            if(vIbanRec != "" && vIbanRec != "UA")
            {
                vRecTransfer = "";
                vMfoRec      = "";
            } else
                vIbanRec     = "";

            // Extra parameters are read and checked only for individual transfers.
            if (pinditem != null)
            {
                try
                {
                    vParamDop1 = entDopRec1.Text.Replace("\n", "").Replace("\r", "").Trim();
                }
                catch
                {
                    vParamDop1 = "";
                }
                try
                {
                    vParamDop2 = entDopRec2.Text.Replace("\n", "").Replace("\r", "").Trim();
                }
                catch
                {
                    vParamDop2 = "";
                }
                try
                {
                    vParamDop3 = entDopRec3.Text.Replace("\n", "").Replace("\r", "").Trim();
                }
                catch
                {
                    vParamDop3 = "";
                }

                // A parameter is required when its caption is non-empty. An empty value stops with
                // the caption followed by the DataNotInput text.
                if (lblDopRec1.Text != null && lblDopRec1.Text != "")
                {
                    if (vParamDop1 == null || vParamDop1 == "")
                    {
                        App.RootPg.showAppMessage2(1, this.lblDopRec1.Text + " " + LocalesClass.GetMessage("DataNotInput"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                            null,
                            SlPopupPage, SlPopupShadowPage);
                        ver = false; return;
                    }
                }
                if (lblDopRec2.Text != null && lblDopRec2.Text != "")
                {
                    if (vParamDop2 == null || vParamDop2 == "")
                    {
                        App.RootPg.showAppMessage2(1, this.lblDopRec2.Text + " " + LocalesClass.GetMessage("DataNotInput"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                            null,
                            SlPopupPage, SlPopupShadowPage);
                        ver = false; return;
                    }
                }
                if (lblDopRec3.Text != null && lblDopRec3.Text != "")
                {
                    if (vParamDop3 == null || vParamDop3 == "")
                    {
                        App.RootPg.showAppMessage2(1, this.lblDopRec3.Text + " " + LocalesClass.GetMessage("DataNotInput"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                            null,
                            SlPopupPage, SlPopupShadowPage);
                        ver = false; return;
                    }
                }
                // The purpose placeholders are replaced by the entered values, so "Pay
                // {ParamDop1}" with "42" becomes "Pay 42".
                vDest = vDest.Replace("{ParamDop1}", vParamDop1);
                vDest = vDest.Replace("{ParamDop2}", vParamDop2);
                vDest = vDest.Replace("{ParamDop3}", vParamDop3);
            }

            // No source chosen: stop with InputSourceNot.
            if (this.vTypeSource == "")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("InputSourceNot"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                    null,
                    SlPopupPage, SlPopupShadowPage);
                ver = false; return;
            }

            // A receiver chosen from the list is required for types "0" and "4".
            if (this.vrTypeSource == "" && (vTypeTransfer == "0" || vTypeTransfer == "4"))
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("ReceiverNotFound"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                    null,
                    SlPopupPage, SlPopupShadowPage);
                ver = false; return;
            }

            // Card transfers need exactly 16 characters after spaces are removed.
            if (vRecTransfer.Length != 16 && vTypeTransfer == "1")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecCardBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                    null,
                    SlPopupPage, SlPopupShadowPage);
                ver = false; return;
            }

            if (vTypeTransfer == "2" || vTypeTransfer == "3")
            {
                // Without an IBAN the account must be 6–14 characters long; with one, the IBAN
                // must be exactly 29.
                if (vIbanRec == "") {
                    if (vRecTransfer.Length < 6 || vRecTransfer.Length > 14) {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecAccountBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                            null,
                            SlPopupPage, SlPopupShadowPage);
                        ver = false; return;
                    }
                } else {
                    if (vIbanRec.Length != 29) {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecIbanBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                            null,
                            SlPopupPage, SlPopupShadowPage);
                        ver = false;
                        return;
                    }
                }
            }

            // For type "3" the purpose needs at least five characters, counted after placeholder
            // substitution.
            if (vDest.Length < 5 & vTypeTransfer == "3")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferDestBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                    null,
                    SlPopupPage, SlPopupShadowPage);
                ver = false; return;
            }

            // For type "3", an MFO of exactly six characters is required only when no IBAN is
            // used.
            if (vMfoRec.Length != 6 & vTypeTransfer == "3" & vIbanRec == "")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecMfoBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                    null,
                    SlPopupPage, SlPopupShadowPage);
                ver = false; return;
            }

            // For type "3" the INN must be 8 to 10 characters, so a 7-character INN fails here.
            if ((vInnRec.Length < 8 || vInnRec.Length > 10) & vTypeTransfer == "3")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecInnBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                    null,
                    SlPopupPage, SlPopupShadowPage);
                ver = false; return;
            }

            // For type "3" the receiver name must be 3 to 38 characters.
            if ((vNameRec.Length < 3 || vNameRec.Length > 38) & vTypeTransfer == "3")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecNameBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                    null,
                    SlPopupPage, SlPopupShadowPage);
                ver = false; return;
            }

            // The amount is checked last, so receiver errors are reported before a missing amount.
            if (vAmount == "" | vAmount == "0")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferNotAmount"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",
                    null,
                    SlPopupPage, SlPopupShadowPage);
                ver = false; return;
            }

            // Reached only when every check above has passed.
            this.ver = true;
        }

        /* Визуализация платежа */
        private void SetToggledNerezident()
        {
            // Any change of the switch clears the chosen country before showing or hiding the
            // list.
            if (isActive) return;
            isActive = true;

            vCountryRec = "";
            sprNewRuleCountry_Id.Text = "";
            sprNewRuleCountry_Label.Text = LocalesClass.GetMessage("TransferChooseOneFromList");

            // 1 means the switch is on, so the country chooser is shown.
            if (swNerezident.GetSwitchData() == 1)
                slCountry.IsVisible = true;
            else
                slCountry.IsVisible = false;

            isActive = false;
        }

        /*
        *  Обработчик события - Изменить Страну
        */
        private async void OnChooseNewRuleCountry(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            // The list is WorldCountries, loaded in the constructor; the chosen index comes back
            // through OnChooseNewRuleCountry_Callback.
            App.RootPg.showSprItemViewDialog("0", Cards.Data.All.WorldCountries, OnChooseNewRuleCountry_Callback,
                Cards.LocalesClass.GetMessage("ChooseCountry"), null, null, null,
                SlPopupPage, SlPopupShadowPage);

            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /*
        *  Обработчик события - Изменить Страну - вернуть
        */
        public void OnChooseNewRuleCountry_Callback()
        {
            // A negative index means cancelled, and the country is reset.
            if (App.RootPg.DialogModalItemIndex < 0) {
                sprNewRuleCountry_Id.Text = "";
                sprNewRuleCountry_Label.Text = LocalesClass.GetMessage("TransferChooseOneFromList");
                vCountryRec = "";
            } else {
                // The index refers to WorldCountries. Its id goes into vCountryRec, which the fee
                // and create requests send.
                SprItemClass countryItem = Cards.Data.All.WorldCountries[App.RootPg.DialogModalItemIndex];
                vCountryRec = countryItem.id;
                sprNewRuleCountry_Id.Text = countryItem.id;
                sprNewRuleCountry_Label.Text = countryItem.name;
            }
        }

        /// <summary>
        /// The hardware back button is routed to OnButRetClicked on the UI thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() => {
                OnButRetClicked(null, null);
                return;
            });
            // Returning true marks the press as handled, so the platform does not pop the page
            // itself.
            return true;
        }

        /*
         *  Установить параметры QR-Code
         */
        public void CommitParamQRCode(string sNameRec, string sIbanRec, string sInnRec, string sAmount, string sDest)
        {
            // Public counterpart of SetParamQRCode that takes values already split. Name, IBAN and
            // INN are set only when their blocks are visible; amount and purpose are always set.
            try {
                if (slNameRec.IsVisible == true)
                    entNameRec.Text = sNameRec;

                if (slIbanRec.IsVisible == true)
                    entIbanRec.Text = sIbanRec;

                if (slInnRec.IsVisible == true)
                    entInnRec.Text = sInnRec;

                // sAmount passes through InputSummaTextChanged like typed text.
                entAmount.Text = sAmount;
                entDest.Text = sDest;
            } catch { }
        }
    }
}
