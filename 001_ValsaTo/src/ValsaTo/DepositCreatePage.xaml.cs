/*
 * Drives a step-by-step form for opening a deposit. The user picks a debit source and feature
 * filters, chooses a deposit type from a server list, sets the term, amount and return
 * destination, can add a top-up schedule, reviews the opening fee and confirms. Every step is a
 * panel in the same rows of one grid, and handlers move between steps by toggling IsVisible on a
 * panel and its bottom button bar instead of navigating. Server work runs through
 * App.RootPg.showWaitAsync2 as a pair of methods: one sends the request, fills page fields and
 * reports through SetRequestResult or SetWaitPageError, and the other updates the controls.
 * Choices are kept in parallel sets of string fields (v*, v2*, vr*, vd*) that the confirm step
 * checks and passes to DepositClientClass.DepositCreate, and the isActive flag makes most handlers
 * ignore a tap while another one is still running.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using NordaLia;
using DalroNo;

namespace ValsaTo
{
    public partial class DepositCreatePage : ContentPage
    {
        /// <summary>
        /// Position of the chosen debit source in inputSourceItemCollection, or -1 until one is
        /// chosen. LoadHeaderSource indexes the collection with it directly, so it must hold a
        /// valid position whenever that method runs.
        /// </summary>
        public int vIdRowSource;
        /// <summary>
        /// Debit id sent to DepositCreate. OnButStartConfirmClicked copies vIdSource here and
        /// blanks it when the source type is "account", so an account source is sent by its number
        /// alone.
        /// </summary>
        public string vcid;
        /// <summary>
        /// The same rule for the second (schedule) source: a copy of v2IdSource, blanked for
        /// "account" sources. In that case vacc2 carries v2NumberSource instead, so at most one of
        /// the two is non-empty.
        /// </summary>
        public string vcid2;
        public string vacc2;
        /// <summary>
        /// Debit source fields, copied from an InputSourceItemClass by ReturnInputItemSource.
        /// vCurrency is the filter for the second-source, return and deposit type requests, and
        /// vCurrencyISO is compared with the other two sets before creation.
        /// </summary>
        public string vTypeSource;
        public string vIdSource;
        public string vNumberSource;
        public string vNameSource;
        public string vNameSourceFull;
        public string vCurrency;
        public string vCurrencyISO;
        public string vDeviceId;
        /// <summary>
        /// The same fields for the second source chosen inside the schedule view, filled by
        /// ReturnInputSource2. They are all empty when no second source is chosen, and an empty
        /// v2CurrencyISO skips the currency match check.
        /// </summary>
        public string v2TypeSource;
        public string v2IdSource;
        public string v2NumberSource;
        public string v2NameSource;
        public string v2NameSourceFull;
        public string v2Currency;
        public string v2CurrencyISO;
        public string v2DeviceId;
        /// <summary>
        /// The same fields for the destination the deposit is returned to, filled by
        /// ReturnRetSource or ReturnRetStartSource. An empty vrTypeSource blocks confirmation with
        /// DepositCreateError1.
        /// </summary>
        public string vrTypeSource;
        public string vrIdSource;
        public string vrNumberSource;
        public string vrNameSource;
        public string vrNameSourceFull;
        public string vrCurrency;
        public string vrCurrencyISO;
        public string vrDeviceId;
        /// <summary>
        /// Schedule settings read back from contentTypeSchedule at confirm time and blanked when no
        /// schedule is used. vNday survives only for schedule kinds "4" and "9".
        /// </summary>
        public string vElementschedule;
        public string vNday;
        public string vAmountadd;
        /// <summary>
        /// The "0" defaults go to the schedule view the first time it opens and are sent unchanged
        /// if the user never alters them.
        /// </summary>
        public string vExecschedulenow;
        public string vExecschedulecredit;
        /// <summary>
        /// Set to two days before the term end, as dd.MM.yyyy, each time the schedule step opens
        /// and again at confirm.
        /// </summary>
        public string vDatefinishschedule;

        /// <summary>
        /// Index of the chosen type, taken from the item's _currnumber. loadDepositStartDateToOk
        /// reads typeItemCollection at this index, so _currnumber has to equal the item's position
        /// in the list.
        /// </summary>
        public int vdSelectedType;
        public string vdType;
        public string vdName;
        /// <summary>
        /// Deposit amount as produced by CommUtilsClass.StrToMoneyIntStr from the amount entry. It
        /// becomes "0" when the conversion returns an empty string.
        /// </summary>
        public string vdAmount;
        /// <summary>
        /// Interest days sent to the server. A fixed-term type sends vdDaysMax; otherwise the count
        /// is inclusive from the start date to the finish date.
        /// </summary>
        public string vdInterestDay;
        public string vdInterestRate;
        /// <summary>
        /// Return destination sent to the server: the account number, or "card" followed by the
        /// card id for a card destination.
        /// </summary>
        public string vdAccountReturn;
        /// <summary>
        /// Term end as dd.MM.yyyy. It is refreshed from dateFinish both before the fee request and
        /// before creation.
        /// </summary>
        public string vdExpDate;
        /// <summary>
        /// Term bounds in days from the type item, parsed with int.Parse when the dates are set.
        /// Equal values mean a fixed term, which hides the finish date picker.
        /// </summary>
        public string vdDaysMin;
        public string vdDaysMax;
        /// <summary>
        /// Limits for the opening amount and for each scheduled top-up, in the form
        /// StrToMoneyIntStr produces. Each limit is divided by 100 with integer division before it
        /// is compared.
        /// </summary>
        public string vdAmountnewmin;
        public string vdAmountnewmax;
        public string vdAmountAddmin;
        public string vdAmountAddmax;
        /// <summary>
        /// Raw flags copied from the type item. Only vdf1 is read on this page: "T" gives the
        /// detail step's button bar the "startbutton2" style, and any other value gives it
        /// "finishbutton2".
        /// </summary>
        public string vdf1;
        public string vdf2;
        public string vdf3;
        public string vdf4;
        /// <summary>
        /// Decimal separator of the current culture, captured once in the constructor.
        /// </summary>
        public string sp;
        /// <summary>
        /// Opening fee returned by DepositFeeLoad. It is reset to "0" before every fee request.
        /// </summary>
        public string stFee;

        public string errcreate;
        /// <summary>
        /// Set by DepositCreate. A value of "1" makes execCreateDepositToOk show the success
        /// message and then remove the page.
        /// </summary>
        public string vNotSms;
        /// <summary>
        /// Auto-extension flag sent to the server. At confirm time it is set to "T" or "F" from the
        /// swDepositExtend switch.
        /// </summary>
        public string vAutoExtend;

        //используемые массивы данных
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
        /// <summary>
        /// These three lists are static, so every instance of the page shares them and each
        /// instance refills them in LoadSourcePayment. The second-source and return lists are
        /// requested with vCurrency as the currency argument.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSource2ItemCollection = new ObservableCollection<InputSourceItemClass>();
        public static ObservableCollection<InputSourceItemClass> inputReturnItemCollection = new ObservableCollection<InputSourceItemClass>();

        /// <summary>
        /// Deposit types returned by DepositTypeLoad for the current filters and currency. The list
        /// view shows this collection, and both selection paths read it by index.
        /// </summary>
        public ObservableCollection<DepositItemClass> typeItemCollection;
        /// <summary>
        /// Schedule kinds and day choices, filled by ScheduleTypeLoad at the end of
        /// LoadSourcePayment.
        /// </summary>
        public ObservableCollection<SprItemClass> typeScheduleItemCollection;
        public ObservableCollection<SprItemClass> NdayMonthItemCollection;
        public ObservableCollection<SprItemClass> NdayWeekItemCollection;

        /// <summary>
        /// The type chosen for the detail step. Its name, day text and rate text feed the label
        /// sets in SetLblCurrentType.
        /// </summary>
        public DepositItemClass pcurritem;
        public InputSourceItemClass pitemsource;     //используемый источник списания
        public InputSourceItemClass pitemsourcereturn;    //используемый куда возвращать
        public InputSourceItemClass pitemsource2;     //используемый источник зачисления
        public SprItemClass pitemschedule;      //используемый вид схемы
        public SprItemClass pitemdayschedule;   //день в месяце
        public SprItemClass pitemweekschedule;  //распиание в неделе

        /// <summary>
        /// Popup views created once by SetPopupData and hosted in SlPopupPage.
        /// </summary>
        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SprSelectView SpView;
        private SourcePaymentView SrView;

        /// <summary>
        /// Start date from DepositStartDateLoad. ParseExact in loadDepositStartDateToOk requires it
        /// to be in exactly dd.MM.yyyy form.
        /// </summary>
        public string stDate;
        public int countReloadSms;
        public int selectedRec;
        public int interestclounter;
        /// <summary>
        /// Cleared before each create request and filled by DepositCreate. reloadSmsDeposit sends
        /// it back.
        /// </summary>
        public string vIdApprove; //код оплаты на сервере

        /// <summary>
        /// Re-entry guard. Handlers return at once while it is true and clear it when they finish,
        /// including on each early return in OnButStartConfirmClicked.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// Becomes true once the type list has been loaded for the chosen source, and blocks
        /// changing the source until the user goes back to the first step. The two read-only
        /// properties expose it and its negation to bindings. Those bindings only pick up a change
        /// when the BindingContext is reassigned.
        /// </summary>
        public bool isSourceSelected = false;
        public bool isSourceSelected_isvisible { get { return isSourceSelected; } }
        public bool isSourceNotSelected_isvisible { get { return !isSourceSelected; } }

        /// <summary>
        /// Selector states captured by SetParamFilter and sent as the type filter. There is one
        /// field per selector button, grouped the same way as the four question blocks on the first
        /// step.
        /// </summary>
        public bool vswF1_1;
        public bool vswF1_2;
        public bool vswF2_1;
        public bool vswF2_2;
        public bool vswF3_1;
        public bool vswF3_2;
        public bool vswF3_3;
        public bool vswF4_1;
        public bool vswF4_2;

        /// <summary>
        /// Set only when the user enters the schedule step. OnButStartConfirmClicked validates and
        /// sends schedule data only while this is true.
        /// </summary>
        public bool swIsSchedule = false;

        /// <summary>
        /// Pan offsets that OnPanUpdated tracks to detect a leftward swipe on the type list.
        /// </summary>
        double initialX = 0, finalX = 0;
        double initialY = 0, finalY = 0;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Main grid with six proportional rows (10, 1, 15, 1, 58 and 15 parts of 100). Row 0 holds
        /// the top panel, row 2 the source header, row 4 the step panels and row 5 the bottom
        /// button bars, and the popup layers span all six rows.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,1*,15*,1*,58*,15*");

        #region SourcePayment
        /// <summary>
        /// Header block for the debit source. Its inner labels come back through out parameters and
        /// are filled by LoadHeaderSource.
        /// </summary>
        private StandartItemSource SlSourceData;
        private StackLayout SlFirterSource, sHeaderSelectted;
        private Label sHeaderSourceType, sHeaderSelectNow, sHeaderIcon, sHeaderIconClose, CurrentSourceIcon, CurrentSourceNumber, CurrentSourceRest, CurrentSourceCurrency, CurrentSourceName;
        private StackLayout StackLayoutCurrentSource;

        //Return
        private StandartItemSource SlSourceDataRet;
        /// <summary>
        /// Matching block for the return destination, filled by ReturnRetSource and
        /// ReturnRetStartSource.
        /// </summary>
        private StackLayout SlFirterSourceRet, sHeaderSelecttedRet;
        private Label sHeaderSourceTypeRet, sHeaderSelectNowRet, sHeaderIconRet, sHeaderIconCloseRet, CurrentSourceIconRet, CurrentSourceNumberRet, CurrentSourceRestRet, CurrentSourceCurrencyRet, CurrentSourceNameRet;
        private StackLayout StackLayoutCurrentSourceRet;
        #endregion SourcePayment

        #region FormStart
        private StackLayout StackLayoutStartCreateDeposit;
        /// <summary>
        /// Selector buttons of the first step. Their states become the vswF filter fields.
        /// </summary>
        private StandartSelectorButton frmMustAddYes, frmMustAddNo, frmMustCloseYes, frmMustCloseNo, frmMustInterestWeek, frmMustInterestMonth, frmMustInterestEnd, frmMustCapitalYes, frmMustCapitalNo;
        private StandartButtonBottomNext StackLayoutStartCreateDepositBtn;
        #endregion FormStart

        #region FormTypeDeposit
        private StackLayout StackLayoutDepositTypeNotSelect;
        /// <summary>
        /// Message shown together with an icon when the filters return no deposit types.
        /// </summary>
        Label lblNotCountTypeHeader = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTS,FB", "CentralPanel_Text", "80", null, null, "DepositTypeNotSel");

        private StackLayout StackLayoutDepositType;
        Label lblCountTypeHeader = CreatorClass.CreatorLabel(new Label(), "HFE,HTC,LBT", "CentralPanel_Text", "60", null, null, "DepositTypeSel");

        /// <summary>
        /// Type list with recycled cells. Each cell is a lstDepositTypeCell built by the template
        /// set up in the constructor.
        /// </summary>
        private ListView lstDepositType = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "620", "ListInto_Background", false);

        private StandartButtonBottomNext StackLayoutDepositTypeBtn;
        #endregion FormTypeDeposit

        #region FormTypeDepositNext
        private StackLayout slTypeDepositNext;
        private Label lblCurrentDepositTypeName, lblCurrentDepositTypeDaystr, lblCurrentDepositTypeInterest;
        /// <summary>
        /// dateStart is never editable, and only its text label is shown. dateFinish appears as a
        /// picker only when the type allows a range of terms.
        /// </summary>
        private DatePicker dateStart, dateFinish;
        private Label lblDateStart, lblDateFinishDate;
        private BoxView bvDateFinish;
        /// <summary>
        /// Opening amount entry. InputSummaTextChanged normalizes its text on every change.
        /// </summary>
        private Entry entAmount;
        private Label lbCurrAmount;
        private StandartButtonBottomNext slTypeDepositNextBtn;

        //type
        private Label lblCurrentDepositTypeNameT, lblCurrentDepositTypeDaystrT, lblCurrentDepositTypeInterestT;
        /// <summary>
        /// Top-up amount entry on the schedule step, prefilled with the type's minimum top-up.
        /// </summary>
        private Entry entAmountAdd;
        private Label lbCurrAmountAdd;
        #endregion FormTypeDepositNext

        #region FormTypeSchedule
        private StackLayout slTypeSchedule;
        /// <summary>
        /// Schedule editor. SetScheduleDataParams pushes values into it when the step opens, and
        /// GetScheduleDataParams reads them back at confirm.
        /// </summary>
        public SprScheduleView contentTypeSchedule;
        private StandartButtonBottomNext slTypeScheduleBtn;
        #endregion FormTypeSchedule

        #region FormCommonAgreement
        private StackLayout slCommonAgreement;
        private Label lblCurrentDepositTypeNameA, lblCurrentDepositTypeDaystrA, lblCurrentDepositTypeInterestA, lblCurrentDepositAmountS, lbCurrAmountA;
        private Label lblCurrentScheduleNameA, lblCurrentDepositFeeS;
        /// <summary>
        /// Auto-extension switch. It starts at 1 and is read into vAutoExtend at confirm.
        /// </summary>
        private StandartSwitchButton swDepositExtend;
        private StandartButtonBottomNext slCommonAgreementBtn;
        #endregion FormCommonAgreement

        #region PopupPage
        /// <summary>
        /// Shadow layer and popup container. They are added to the grid last so they draw over
        /// every step, and both the popup views and the App.RootPg dialogs are given this pair.
        /// </summary>
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();        //создание элемента отображения
        #endregion PopupPage

        /// <summary>
        /// Builds every step once, places them in the same grid cells with only the first step
        /// visible, then loads sources and popups. The layout must exist before LoadSourcePayment
        /// runs, because selecting the first source writes into labels obtained from the
        /// StandartItemSource constructors.
        /// </summary>
        public DepositCreatePage()
        {
            vIdRowSource = -1;
            vcid = "";
            vcid2 = "";
            vacc2 = "";
            vTypeSource = "";
            vIdSource = "";
            vNumberSource = "";
            vNameSource = "";
            vNameSourceFull = "";
            vCurrency = "";
            vCurrencyISO = "";
            vDeviceId = "";
            v2TypeSource = "";
            v2IdSource = "";
            v2NumberSource = "";
            v2NameSource = "";
            v2NameSourceFull = "";
            v2Currency = "";
            v2CurrencyISO = "";
            v2DeviceId = "";
            vrTypeSource = "";
            vrIdSource = "";
            vrNumberSource = "";
            vrNameSource = "";
            vrNameSourceFull = "";
            vrCurrency = "";
            vrCurrencyISO = "";
            vrDeviceId = "";

            //вид схемы оплаты
            vElementschedule = "";
            vNday = "";
            vAmountadd = "";
            vExecschedulenow = "0";
            vExecschedulecredit = "0";
            vDatefinishschedule = "";

            vdSelectedType = -1;
            vdType = "";
            vdName = "";
            vdAmount = "";
            vdInterestDay = "";
            vdInterestRate = "";
            vdAccountReturn = "";
            vdExpDate = "";
            vdDaysMin = "";
            vdDaysMax = "";
            vdAmountnewmin = "";
            vdAmountnewmax = "";
            vdAmountAddmin = "";
            vdAmountAddmax = "";
            vdf1 = "";
            vdf2 = "";
            vdf3 = "";
            vdf4 = "";

            stDate = "";
            selectedRec = -1;

            sp = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            stFee = "0";
            errcreate = "";
            vNotSms = "0";
            // Defaults to "T", which matches the switch starting at 1.
            vAutoExtend = "T";

            typeItemCollection = new ObservableCollection<DepositItemClass>();
            typeScheduleItemCollection = new ObservableCollection<SprItemClass>();
            NdayMonthItemCollection = new ObservableCollection<SprItemClass>();
            NdayWeekItemCollection = new ObservableCollection<SprItemClass>();

            vIdApprove = "";

            // Hides the system navigation bar; StSlNavigatePanel supplies the back and menu
            // buttons instead.
            NavigationPage.SetHasNavigationBar(this, false);
            Content = CreatorClass.CreatorStack(new StackLayout
            {
                Children = { StSlEmptyHaeder, StGrMain },
            }, "HFE,VFE", "ListInto_Background");

            // The panel's back button goes to OnButRetClicked and its menu button to
            // OnButRetMainMenuClicked.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("DepositAdd"),
                                                             OnButRetClicked, null,
                                                             OnButRetMainMenuClicked, null);

            #region SourcePayment
            // The out arguments receive the header's inner labels and stacks so the page can fill
            // them directly. Tapping the header calls OnButSelectSourceClicked.
            SlSourceData = new StandartItemSource("SourceFilterSend",
                                                 out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose,
                                                 out SlFirterSource, out sHeaderSelectted, out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource,
                                                 OnButSelectSourceClicked, null)
            {
                Margin = new Thickness(10, 0, 10, 0),
            };

            // Every selector starts unselected. SetParamFilter reads them when the type list is
            // requested.
            frmMustAddYes = new StandartSelectorButton(null, "DepositMayBe", false);
            frmMustAddNo = new StandartSelectorButton(null, "DepositNotMayBe", false);

            frmMustCloseYes = new StandartSelectorButton(null, "DepositMayBe", false);
            frmMustCloseNo = new StandartSelectorButton(null, "DepositNotMayBe", false);

            frmMustInterestWeek = new StandartSelectorButton(null, "DepositInterestWeek", false);
            frmMustInterestMonth = new StandartSelectorButton(null, "DepositInterestMonth", false);
            frmMustInterestEnd = new StandartSelectorButton(null, "DepositInterestEnd", false);

            frmMustCapitalYes = new StandartSelectorButton(null, "DepositMayBe", false);
            frmMustCapitalNo = new StandartSelectorButton(null, "DepositNotMayBe", false);

            //работаем с шаблонами видов депозитов
            var AddGridCompTypeDeposit = new StackLayout
            {
                Margin = new Thickness(10, 10, 10, 10),
                Padding = 0,
                Children = {
                    CreatorClass.CreatorLabel(new Label(), "HFE,HTC", "CentralPanel_Text", "65", null, null, "DepositAddSel"),
                    new StandartScrollView{
                        Content = CreatorClass.CreatorStack(new StackLayout
                        {
                            Margin = 0,
                            Padding = 0,
                            Spacing = 0,
                            Children = {
                                CreatorClass.CreatorMaterialStack(new StackLayout
                                {
                                    Padding = 0,
                                    Margin = 0,
                                    Spacing = 0,
                                    Children = {
                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS", "CentralPanel_Text", "56", null, null, "DepositMustAdd"),
                                        frmMustAddYes,
                                        frmMustAddNo,
                                        new StackLayout{ HeightRequest = 10 },
                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS", "CentralPanel_Text", "56", null, null, "DepositMustClose"),
                                        frmMustCloseYes,
                                        frmMustCloseNo,
                                        new StackLayout{ HeightRequest = 10 },
                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS", "CentralPanel_Text", "56", null, null, "DepositMustInterest"),
                                        frmMustInterestWeek,
                                        frmMustInterestMonth,
                                        frmMustInterestEnd,
                                        new StackLayout{ HeightRequest = 10 },
                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS", "CentralPanel_Text", "56", null, null, "DepositMustCapital"),
                                        frmMustCapitalYes,
                                        frmMustCapitalNo,
                                        new StackLayout{ HeightRequest = 10 },
                                    }                                    
                                }, "List_Background"),
                                new StackLayout{ HeightRequest = 100 },
                            }
                        }, "HFE")
                    }
                }
            };
            // First step panel. It spans rows 4 and 5, so it runs under its own button bar, and
            // the 100-unit spacer at the end of its scroll content lies beneath that bar.
            StackLayoutStartCreateDeposit = CreatorClass.CreatorStack(AddGridCompTypeDeposit, "HFE", "ListInto_Background");
            // Next button that loads the deposit types for the current filters and debit currency.
            StackLayoutStartCreateDepositBtn = new StandartButtonBottomNext(null, null, null, "next", "NextStep", OnButStartNextClicked);

            // Empty-state layout: an icon label and lblNotCountTypeHeader, shown when no types
            // come back.
            var vStackLayoutDepositTypeNotSelect = new StackLayout();
            vStackLayoutDepositTypeNotSelect.Children.Add(CreatorClass.CreatorLabel(new Label(), "HFE,VTC,HTC", "CentralPanel_Text", "600", "FA.Light.LabelStyle", null, "\uf51e"));
            vStackLayoutDepositTypeNotSelect.Children.Add(lblNotCountTypeHeader);
            StackLayoutDepositTypeNotSelect = CreatorClass.CreatorStack(vStackLayoutDepositTypeNotSelect, "HFE,VFE");


            //типы вкладов
            lstDepositType.ItemTemplate = new DataTemplate(() =>
            {
                // The template adds a tap recognizer to each cell and binds its CommandParameter
                // to the row item's _currnumber. OnButSelectTypeDepositClicked reads that value to
                // find the tapped item.
                var grid = new lstDepositTypeCell();

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += OnButSelectTypeDepositClicked;
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                grid.grView.GestureRecognizers.Add(tapGestureRecognizer);

                return grid;
            }
            );
            // Tapping clears the selection so ItemSelected fires again when the same row is chosen
            // later. The selection itself also moves to the next step through
            // Handle_ItemTypeSelected.
            lstDepositType.ItemTapped += Handle_ItemTypeTapped;
            lstDepositType.ItemSelected += Handle_ItemTypeSelected;

            var vStackLayoutDepositType = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                Children = {
                    lblCountTypeHeader,
                    lstDepositType,
                    StackLayoutDepositTypeNotSelect,
                }
            };
            StackLayoutDepositType = CreatorClass.CreatorStack(vStackLayoutDepositType, "HFE,VFE");

            // A pan on the type list panel can open the main menu through OnPanUpdated.
            var swipeListDepositType = new PanGestureRecognizer();
            swipeListDepositType.PanUpdated += OnPanUpdated;
            StackLayoutDepositType.GestureRecognizers.Add(swipeListDepositType);

            // The type step only has a back button; picking a row is what moves forward.
            StackLayoutDepositTypeBtn = new StandartButtonBottomNext("cancel", "ReturnStep", OnButReturnNextClicked)
            {
                IsVisible = false,
            };
            #endregion FormStart

            #region AgreementStep2
            //Return
            SlSourceDataRet = new StandartItemSource("SourceFilterSendNoHeader",
                                                     out sHeaderSourceTypeRet, out sHeaderSelectNowRet, out sHeaderIconRet, out sHeaderIconCloseRet,
                                                     out SlFirterSourceRet, out sHeaderSelecttedRet, out CurrentSourceIconRet, out CurrentSourceNumberRet, out CurrentSourceRestRet, out CurrentSourceCurrencyRet, out CurrentSourceNameRet, out StackLayoutCurrentSourceRet,
                                                     OnButSelectReturnSourceClicked, null, null, null, null, null, null, "ListInto_Background")
            {
                Margin = new Thickness(0, 0, 0, 0),
            };

            // Three label sets show the chosen type. One set is on the detail step, one on the
            // agreement summary, and a third is held separately; SetLblCurrentType fills all of
            // them from pcurritem.
            lblCurrentDepositTypeName = CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTS,LBT,FB", "CentralPanel_Text", "50");
            lblCurrentDepositTypeDaystr = CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTE,FB", "CentralPanel_Text", "42");
            lblCurrentDepositTypeInterest = CreatorClass.CreatorLabel(new Label(), "HEE,VTS,FB", "CentralPanel_Text", "60");

            lblCurrentDepositTypeNameT = CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTS,LBT,FB", "CentralPanel_Text", "50");
            lblCurrentDepositTypeDaystrT = CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTE,FB", "CentralPanel_Text", "42");
            lblCurrentDepositTypeInterestT = CreatorClass.CreatorLabel(new Label(), "HEE,VTS,FB", "CentralPanel_Text", "60");

            lblCurrentDepositTypeNameA = CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTS,LBT,FB", "CentralPanel_Text", "50");
            lblCurrentDepositTypeDaystrA = CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTE,FB", "CentralPanel_Text", "42");
            lblCurrentDepositTypeInterestA = CreatorClass.CreatorLabel(new Label(), "HEE,VTS,FB", "CentralPanel_Text", "60");

            // The start date comes from the server and cannot be edited. Both pickers stay hidden
            // until loadDepositStartDateToOk decides whether dateFinish or lblDateFinishDate is
            // shown.
            dateStart = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70");
            dateFinish = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70");
            dateStart.IsEnabled = false;
            dateStart.IsVisible = false;
            dateFinish.IsVisible = false;
            lblDateStart = CreatorClass.CreatorLabel(new Label(), "HS,VFE,VTC", null, "70");
            lblDateFinishDate = CreatorClass.CreatorLabel(new Label { IsVisible = false, Margin = new Thickness(10, 0, 0, 0) }, "HE,VFE,VTC", null, "70");
            bvDateFinish = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")) };

            // Both amount entries use the same InputSummaTextChanged handler. Their currency
            // labels start hidden.
            entAmount = CreatorClass.CreatorEntry(new ExtendedEntry(), "HFE,HTS", "Numeric", "130", "PaymentAmountInput", null, InputSummaTextChanged);
            lbCurrAmount = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HS,VC,VTC,FB", "CentralPanel_Text", "60");

            entAmountAdd = CreatorClass.CreatorEntry(new ExtendedEntry(), "HFE,HTS", "Numeric", "130", "PaymentAmountInput", null, InputSummaTextChanged);
            lbCurrAmountAdd = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HS,VC,VTC,FB", "CentralPanel_Text", "60");

            // Summary labels: the amount as typed, its currency, the schedule name and the fee.
            lblCurrentDepositAmountS = CreatorClass.CreatorLabel(new Label(), "HS,VE,HTE,LBN,FB", "CentralPanel_Text", "120");
            lbCurrAmountA = CreatorClass.CreatorLabel(new Label(), "HEE,VE,HTE,LBN,FB", "CentralPanel_Text", "100");

            lblCurrentScheduleNameA = CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "42");
            lblCurrentDepositFeeS = CreatorClass.CreatorLabel(new Label(), "HS,VE,HTE,LBN,FB", "CentralPanel_Text", "80");
            #endregion AgreementStep2

            #region DepositTypeDayNext
            // Detail step: type header, term dates, amount, and the return destination picker
            // below them.
            var vslTypeDepositNext = new StackLayout
            {
                Margin = 0,
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                Children = {
                    new StandartScrollView{
                        Content = CreatorClass.CreatorMaterialStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = 0,
                            Spacing = 0,
                            Children = {
                                CreatorClass.CreatorStack(new StackLayout
                                {
                                    Padding = 0,
                                    Margin = 0,
                                    Spacing = 0,
                                    Children = {
                                        lblCurrentDepositTypeName,
                                        CreatorClass.CreatorStack(new StackLayout
                                        {
                                            Children = {
                                                lblCurrentDepositTypeDaystr,
                                                lblCurrentDepositTypeInterest,
                                            }
                                        }, "OH,HFE")
                                    }
                                }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout
                                {
                                    Children = {
                                        CreatorClass.CreatorLabel(new Label(), "HFE,FB", "CentralPanel_Text", "50", null, null, "DepositAgreementFromTo"),
                                        CreatorClass.CreatorStack(new StackLayout
                                        {
                                            Padding = 0,
                                            Margin = 0,
                                            Spacing = 0,
                                            Children = {
                                                CreatorClass.CreatorStack(new StackLayout{ Children = { dateStart, lblDateStart } }, "HS"),
                                                CreatorClass.CreatorStack(new StackLayout{ Children = { dateFinish, lblDateFinishDate } }, "HEE"),
                                            }
                                        }, "HFE,OH"),
                                        bvDateFinish,
                                    }
                                }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout
                                {
                                    Padding = 0,
                                    Margin = 0,
                                    Spacing = 0,
                                    Children = {
                                        CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(10,0,0,0) }, "HS,HTS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmount"),
                                        entAmount,
                                        lbCurrAmount,
                                        CreatorClass.CreatorEntryLine(new BoxView()),
                                    }
                                }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 }, "HFE"),
                                CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(10,0,0,0) }, "HS,HTS,FB", "CentralPanel_Text", "50", null, null, "DepositReturnDest"),
                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 }, "HFE"),
                                SlSourceDataRet,
                                new StackLayout{ HeightRequest = 10 },
                            }
                        }, "List_Background")
                    }
                }
            };
            slTypeDepositNext = CreatorClass.CreatorStack(vslTypeDepositNext, "HFE", "ListInto_Background");

            // Detail step bar. Two of its callbacks go to OnButStartAgreementClicked, which leads
            // to the summary without a schedule, and one goes to OnButStartScheduleClicked.
            // setStylePanel changes its style again once vdf1 is known.
            slTypeDepositNextBtn = new StandartButtonBottomNext("cancel", "DepositWithoutSchedule", OnButStartAgreementClicked, "next", "DepositWithoutSchedule", OnButStartAgreementClicked, null, null, null, "next", "DepositScheduleAdd", OnButStartScheduleClicked)
            {
                IsVisible = false,
            };
            slTypeDepositNextBtn.setStylePanel("finishbutton");
            slTypeDepositNextBtn.setStylePanel("startpanel");
            #endregion DepositTypeDayNext

            #region DepositScheduleTypeNextStart
            // SetStackPopUp gives the schedule view this page's popup container and shadow.
            contentTypeSchedule = new SprScheduleView();
            contentTypeSchedule.SetStackPopUp(SlPopupPage, SlPopupShadowPage);

            // Schedule step: top-up amount followed by the schedule editor.
            var vslTypeSchedule = new StackLayout
            {
                Margin = 0,
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                Children = {
                    new StandartScrollView{
                        Content = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = 0,
                            Spacing = 0,
                            Children = {
                                CreatorClass.CreatorMaterialStack(new StackLayout
                                {
                                    Padding = 0,
                                    Margin = 0,
                                    Spacing = 0,
                                    Children = {
                                        CreatorClass.CreatorStack(new StackLayout
                                        {
                                            Padding = 0,
                                            Margin = 0,
                                            Spacing = 0,
                                            Children = {
                                                CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(10,0,0,0) }, "HS,HTS,FB", "CentralPanel_Text", "50", null, null, "DepositScheduleAmountAdd"),
                                                entAmountAdd,
                                                lbCurrAmountAdd,
                                                CreatorClass.CreatorEntryLine(new BoxView()),
                                            }
                                        }, "HFE"),
                                        CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 }, "HFE"),
                                        contentTypeSchedule,    //schedule
                                        CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 20 }, "HFE,VEE"),
                                    }
                                }, "List_Background"),
                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 20 }, "HFE"),
                            }
                        }, "HFE")
                    }
                }
            };
            slTypeSchedule = CreatorClass.CreatorStack(vslTypeSchedule, "HFE", "ListInto_Background");

            // Back from this step returns straight to the type list rather than the detail step.
            // Next goes to the agreement summary.
            slTypeScheduleBtn = new StandartButtonBottomNext("cancel", "ReturnStep", OnButReturnScheduleNextClicked, "next", "NextStep", OnButStartAgreementClicked)
            {
                IsVisible = false,
            };
            #endregion DepositScheduleTypeNextStart

            #region DepositScheduleTypeNextCommon
            //перед подписанием
            swDepositExtend = new StandartSwitchButton(null, "DepositExtend", "CentralPanel_IconActive", false);
            // Starts switched on, which OnButStartConfirmClicked reads as vAutoExtend "T".
            swDepositExtend.SetSwitchData(1);

            // Agreement summary step. Tapping the terms block opens the help page through
            // OnButReadDocumentFondClicked.
            var vslCommonAgreement = new StackLayout
            {
                Margin = 0,
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                Children = {
                    new StandartScrollView{
                        Content = CreatorClass.CreatorMaterialStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = 0,
                            Spacing = 0,
                            Children = {
                                CreatorClass.CreatorStack(new StackLayout
                                {
                                    Padding = 0,
                                    Margin = 0,
                                    Spacing = 0,
                                    Children = {
                                        lblCurrentDepositTypeNameA,
                                        CreatorClass.CreatorStack(new StackLayout
                                        {
                                            Children = {
                                                lblCurrentDepositTypeDaystrA,
                                                lblCurrentDepositTypeInterestA,
                                            }
                                        }, "OH,HFE")
                                    }
                                }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout
                                {
                                    Padding = 0,
                                    Margin = 0,
                                    Spacing = 0,
                                    Children = {
                                        CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(10,0,0,0) }, "HS,HTS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmount"),
                                        CreatorClass.CreatorStack(new StackLayout
                                        {
                                            Children = {
                                                lblCurrentDepositAmountS,
                                                lbCurrAmountA,
                                            }
                                        }, "OH,HFE")
                                    }                                            
                                }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout
                                {
                                    Padding = 0,
                                    Margin = 0,
                                    Spacing = 0,
                                    Children = {
                                        CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(10,0,0,0) }, "HS,HTS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmountFee"),
                                        lblCurrentDepositFeeS,
                                    }
                                }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 }, "HFE"),
                                swDepositExtend,
                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 }, "HFE"),
                                CreatorClass.CreatorStack(new StackLayout
                                {
                                    Children = {
                                        CreatorClass.CreatorStack(new StackLayout
                                        {
                                            Margin = 0,
                                            Padding = 0,
                                            Spacing = 0,
                                            Children = {
                                                CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(10,0,0,0) }, "HS,HTS,FB", "CentralPanel_Text", "50", null, null, "DepositAgreeCommonFond"),
                                                CreatorClass.CreatorLabel(new Label{ Text = "\uf05a", WidthRequest = 120 }, "HEE,VTC,HTC", "ButtonActiveAction_Background", "80", "FA.Light.LabelStyle"),
                                            }
                                        }, "HFE,OH"),
                                        CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(0,0,0,0) }, "HS,HTS", "CentralPanel_Text", "42", null, null, "DepositAgreeCommon"),
                                    }
                                }, "HFE", null, OnButReadDocumentFondClicked),
                                new StackLayout{ HeightRequest = 50 },
                            }                                    
                        }, "List_Background")
                    }
                }
            };
            slCommonAgreement = CreatorClass.CreatorStack(vslCommonAgreement, "HFE", "ListInto_Background");

            // The confirm button runs OnButStartConfirmClicked, and back returns to the type list.
            slCommonAgreementBtn = new StandartButtonBottomNext("cancel", "ReturnStep", OnButReturnAgreementClicked, "exec", "DepositAgree", OnButStartConfirmClicked)
            {
                IsVisible = false,
            };
            #endregion DepositScheduleTypeNextCommon

            #region PopupPage
            // Each step panel goes into row 4 and its button bar into row 5. All steps share these
            // cells, so visibility alone decides which step is on screen.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            StGrMain.Children.Add(SlSourceData, 0, 2);
            StGrMain.Children.Add(StackLayoutStartCreateDeposit, 0, 4);
            // Panels with a row span of 2 reach down under their own button bars in row 5.
            Grid.SetRowSpan(StackLayoutStartCreateDeposit, 2);

            StGrMain.Children.Add(StackLayoutStartCreateDepositBtn, 0, 5);

            StGrMain.Children.Add(StackLayoutDepositType, 0, 4);
            StGrMain.Children.Add(StackLayoutDepositTypeBtn, 0, 5);

            StGrMain.Children.Add(slTypeDepositNext, 0, 4);
            Grid.SetRowSpan(slTypeDepositNext, 2);
            StGrMain.Children.Add(slTypeDepositNextBtn, 0, 5);

            StGrMain.Children.Add(slTypeSchedule, 0, 4);
            StGrMain.Children.Add(slTypeScheduleBtn, 0, 5);

            StGrMain.Children.Add(slCommonAgreement, 0, 4);
            Grid.SetRowSpan(slCommonAgreement, 2);
            StGrMain.Children.Add(slCommonAgreementBtn, 0, 5);

            //полупрозрачная шторка под всплывающими окнами
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            // Added after all steps, so the shadow and the popups sit on top in z-order and cover
            // all six rows.
            Grid.SetRowSpan(SlPopupShadowPage, 6);
            //всплывающие окна
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 6);
            #endregion PopupPage

            //присоединяем данные
            lstDepositType.ItemsSource = typeItemCollection;
            // Loads the sources and schedule lists synchronously during construction. Errors are
            // reported through App.RootPg.SetWaitPageError.
            LoadSourcePayment();
            SetPopupData();

            // Bindings inside the current-source block resolve against this page's members.
            StackLayoutCurrentSource.BindingContext = this;
        }

        //работа со всплывающими окнами
        public void SetPopupData()
        {
            // Creates one instance of each popup view and adds them all to SlPopupPage, which is
            // passed to every App.RootPg dialog call on this page.
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            SpView = new SprSelectView();
            SrView = new SourcePaymentView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupPage.Children.Add(SpView);
            SlPopupPage.Children.Add(SrView);
        }

        //присоединяем данные
        public void LoadSourcePayment()
        {
            // Loads the debit sources, selects the first one, then loads the second-source and
            // return lists in that source's currency, and finally the schedule lists. The order
            // matters: vCurrency is only set by ReturnInputItemSource(0), so the currency-filtered
            // loads must come after it. Any error or info text stops the chain. The single |
            // evaluates both sides but gives the same result as ||.
            string vMessageAll, errMessage, infMessage;
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out vMessageAll, out errMessage, out infMessage);

            if (errMessage != "" | infMessage != "")
            {
                App.RootPg.SetWaitPageError(errMessage + infMessage);
                return;
            }
            // With no debit sources, vCurrency stays empty, the currency lists are not reloaded
            // and no return destination is chosen. The schedule lists still load.
            if (inputSourceItemCollection.Count > 0)
            {
                pitemsource = inputSourceItemCollection[0];
                // This also tries to match the return list against the new source. That list is
                // static and may still hold an earlier load, so ReturnRetSource(0) below sets the
                // final choice: the entry whose _currnumber is 0.
                ReturnInputItemSource(0);

                SourceItemClass.DoInputSourceCurrency(inputSource2ItemCollection, "0", vCurrency, out vMessageAll, out errMessage, out infMessage);
                if (errMessage != "" | infMessage != "")
                {
                    App.RootPg.SetWaitPageError(errMessage + infMessage);
                    return;
                }
                SourceItemClass.DoInputSourceCurrency(inputReturnItemCollection, "0", vCurrency, out vMessageAll, out errMessage, out infMessage);
                if (errMessage != "" | infMessage != "")
                {
                    App.RootPg.SetWaitPageError(errMessage + infMessage);
                    return;
                }
                if (inputReturnItemCollection.Count > 0)
                {
                    pitemsourcereturn = inputReturnItemCollection[0];
                    ReturnRetSource(0);
                }
            }

            DepositClientClass.ScheduleTypeLoad(typeScheduleItemCollection, NdayMonthItemCollection, NdayWeekItemCollection, out vMessageAll, out errMessage, out infMessage);
            if (errMessage != "" | infMessage != "")
            {
                App.RootPg.SetWaitPageError(errMessage + infMessage);
                return;
            }
        }

        /// <summary>
        /// Back handling, checked in this order. An open popup is closed; on the type list the user
        /// returns to the first step; on the first step the page is removed; from any later step
        /// the user goes back to the type list.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            if (StackLayoutDepositType.IsVisible)
            {
                // Called while isActive is still false, because OnButReturnNextClicked sets and
                // clears the guard itself.
                OnButReturnNextClicked(null, null);
                return;
            }
            if (StackLayoutStartCreateDeposit.IsVisible)
            {
                isActive = true;
                // isActive stays true while the page is removed, so no further taps act on it.
                Navigation.RemovePage(this);
                return;
            }

            // The detail, schedule and agreement steps all fall back to the type list, not to the
            // step before them.
            isActive = true;
            slTypeDepositNext.IsVisible = false;
            slTypeDepositNextBtn.IsVisible = false;

            slCommonAgreement.IsVisible = false;
            slCommonAgreementBtn.IsVisible = false;

            slTypeSchedule.IsVisible = false;
            slTypeScheduleBtn.IsVisible = false;

            StackLayoutDepositType.IsVisible = true;
            StackLayoutDepositTypeBtn.IsVisible = true;
            
            isActive = false;
        }

        //вывод главного меню
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            // Opens the main menu inside this page's popup layers.
            if (isActive) return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Returning true consumes the hardware back press. The page's own back logic is queued on
        /// the main thread instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnButRetClicked(null, null);
            });

            return true;
        }

        //шторка выбора источника в шапке
        public async void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            // The source cannot be changed while isSourceSelected is true, because the loaded
            // types were requested with that source's currency.
            if (isActive | isSourceSelected) { return; }
            isActive = true;
            //указываем источник платежа
            try
            {
                // SetSelectedDataItemSource is the callback that receives the choice. An exception
                // from the dialog is swallowed, so the guard is still cleared.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedDataItemSource, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            // When App.RootPg.IsWaitAfterPush is set, the guard stays up for an extra
            // ConfigClass.waitAfterPush delay before it clears. Several handlers below follow the
            // same pattern.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        //устанавливаем выбранную запись для origin
        public async void SetSelectedDataItemSource()
        {
            // Nothing was selected, so the current source stays as it is.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                return;
            }

            pitemsource = App.RootPg.DialogModalSourceItemSelected;
            // Uses the item's _currnumber as its position in inputSourceItemCollection.
            vIdRowSource = pitemsource._currnumber;
            ReturnInputItemSource(vIdRowSource);

            // Запускаем индикатор загрузки
            try
            {
                // If the new source's currency differs from the return destination's, the wait
                // step reloads the return and second-source lists in the new currency and then
                // picks the first return entry. Afterwards ReturnRetStartSource makes the source
                // itself the return destination if the return list contains it.
                await App.RootPg.showWaitAsync2(SelectRecAndSource2AfterSource, SelectRecAndSource2AfterSourceOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            //определяем куда возвращать деньги
            ReturnRetStartSource(vTypeSource, vIdSource);
        }

        // Обработка свайпа для вызова меню
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // A zero initialX counts as not yet recorded, so the first Running update sets
            // initialX and later ones set finalX. Example: TotalX values of -5 then -80 give
            // initialX -5 and finalX -80, and since -5 > -80 the menu opens. If only one Running
            // update arrives, finalX stays 0 and initialX is compared with zero.
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0) { initialX = e.TotalX; } else { finalX = e.TotalX; }
                if (initialY == 0) { initialY = e.TotalY; } else { finalY = e.TotalY; }
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                if (initialX > finalX)
                {
                    //Swipe left
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }

                initialX = finalX = initialY = finalY = 0;
            }
            isActive = false;
        }

        //перейти к выбору видов оплаты
        public async void OnButStartNextClicked(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            // Detaching the list lets loadDepositTypeTo refill typeItemCollection without the list
            // view reacting. loadDepositTypeToOk attaches it again.
            lstDepositType.ItemsSource = null;
            //запрашиваем данные
            try
            {
                // loadDepositTypeTo sends the filters and currency, and loadDepositTypeToOk
                // switches to the type list step.
                await App.RootPg.showWaitAsync2(loadDepositTypeTo, loadDepositTypeToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
            // ReturnToLoginPageIfSessionEnded is awaited after every server step, whatever the step's outcome.
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }

        //вернуться к источнику оплаты
        public void OnButReturnNextClicked(object sender, EventArgs e)
        {
            // Goes back from the type list to the first step. Clearing isSourceSelected allows a
            // new source again, and rebinding the current-source block makes its bindings read the
            // visibility properties again.
            if (isActive) { return; }
            isActive = true;

            StackLayoutDepositType.IsVisible = false;
            StackLayoutDepositTypeBtn.IsVisible = false;

            StackLayoutStartCreateDeposit.IsVisible = true;
            StackLayoutStartCreateDepositBtn.IsVisible = true;

            isSourceSelected = false;
            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = this;

            isActive = false;
        }
        //вернуться к тарифам
        public void OnButReturnStartNextClicked(object sender, EventArgs e)
        {
            // Leaves the schedule and detail steps for the type list and drops the schedule flag,
            // exactly as OnButReturnScheduleNextClicked does.
            if (isActive) { return; }
            isActive = true;

            slTypeSchedule.IsVisible = false;
            slTypeScheduleBtn.IsVisible = false;

            slTypeDepositNext.IsVisible = false;
            slTypeDepositNextBtn.IsVisible = false;
            StackLayoutDepositType.IsVisible = true;
            StackLayoutDepositTypeBtn.IsVisible = true;

            swIsSchedule = false;
            isActive = false;
        }
        //вернуться от схемы к выбору вида вклада
        public void OnButReturnScheduleNextClicked(object sender, EventArgs e)
        {
            // Back from the schedule step goes to the type list. swIsSchedule is reset, so no
            // schedule data is sent unless the step is entered again.
            if (isActive) { return; }
            isActive = true;

            slTypeSchedule.IsVisible = false;
            slTypeScheduleBtn.IsVisible = false;

            slTypeDepositNext.IsVisible = false;
            slTypeDepositNextBtn.IsVisible = false;
            StackLayoutDepositType.IsVisible = true;
            StackLayoutDepositTypeBtn.IsVisible = true;

            swIsSchedule = false;
            isActive = false;
        }
        //перейти к схеме
        public void OnButStartScheduleClicked(object sender, EventArgs e)
        {
            // Opens the schedule step and marks the deposit as scheduled. The schedule end is two
            // days before the term end, so a finish date D gives D minus 2 days. The schedule view
            // receives the current schedule fields and the second-source list, with its finish
            // date and credit options hidden.
            if (isActive) { return; }
            isActive = true;

            slTypeDepositNext.IsVisible = false;
            slTypeDepositNextBtn.IsVisible = false;

            slTypeSchedule.IsVisible = true;
            slTypeScheduleBtn.IsVisible = true;

            swIsSchedule = true;
            DateTime DatefinishTM = dateFinish.Date.AddDays(-2);
            vDatefinishschedule = DatefinishTM.ToString("dd'.'MM'.'yyyy");
            contentTypeSchedule.SetScheduleDataParams(vElementschedule, vNday, vDatefinishschedule, vExecschedulenow, vExecschedulecredit, inputSource2ItemCollection, pitemsource2);
            contentTypeSchedule.HideDateFinish();
            contentTypeSchedule.HideEnableCredit();

            isActive = false;
        }

        //перейти к сводке создания договора
        public async void OnButStartAgreementClicked(object sender, EventArgs e)
        {
            // Shared by the detail step's "without schedule" actions and the schedule step's next
            // button. swIsSchedule is left unchanged, so it still shows which path the user took.
            if (isActive) { return; }
            isActive = true;
            //срок по договору            
            vdExpDate = dateFinish.Date.ToString("dd'.'MM'.'yyyy");
            //расчитываем сумму вклада
            vdAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text);
            // Term end and amount are set before the fee request because loadDepositFeeTo sends
            // both. An empty conversion result is sent as "0".
            if (vdAmount == "") { vdAmount = "0"; }
            //запрашиваем данные по комиссии за открытие вклада
            try
            {
                // Fee request. loadDepositFeeToOk writes the returned fee onto the summary.
                await App.RootPg.showWaitAsync2(loadDepositFeeTo, loadDepositFeeToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            // The summary step is shown whatever the outcome of the fee request.
            slTypeSchedule.IsVisible = false;
            slTypeScheduleBtn.IsVisible = false;

            slTypeDepositNext.IsVisible = false;
            slTypeDepositNextBtn.IsVisible = false;

            // Shows the amount as typed, not the converted vdAmount.
            lblCurrentDepositAmountS.Text = entAmount.Text;
            slCommonAgreement.IsVisible = true;
            slCommonAgreementBtn.IsVisible = true;
            isActive = false;
        }

        //подтвердить условия вклада
        public async void OnButStartConfirmClicked(object sender, EventArgs e)
        {
            // Checks the choices in a fixed order and stops at the first failure with a localized
            // error popup, clearing isActive on every exit. Only when every check passes does it
            // fill the request fields and run execCreateDepositTo.
            if (isActive) { return; }
            isActive = true;
            //обнуляем код оплаты
            vIdApprove = "";

            if (swDepositExtend.GetSwitchData() == 1)
            {
                vAutoExtend = "T";
            }
            else
            {
                vAutoExtend = "F";
            }

            // The debit id goes in vcid only for non-account sources. The second source sends
            // either its id (vcid2) or its account number (vacc2), never both.
            vcid = vIdSource;
            vcid2 = v2IdSource;
            vacc2 = "";
            // A missing debit source ends the method silently. As a result, DepositCreateError1
            // below appears only when the return destination is missing.
            if (vTypeSource == "")
            {
                isActive = false;
                return;
            }
            if (vTypeSource == "account")
            {
                vcid = "";
            }
            if (v2TypeSource == "account")
            {
                vcid2 = "";
                vacc2 = v2NumberSource;
            }

            if (vTypeSource == "" | vrTypeSource == "")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError1"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // The return destination must be in the debit currency. A second source must match as
            // well, but that check is skipped when none is chosen (empty v2CurrencyISO).
            if (vCurrencyISO != vrCurrencyISO)
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError2"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            if (v2CurrencyISO != "" & vCurrencyISO != v2CurrencyISO)
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError3"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Amounts are compared after integer division by 100, so any remainder is dropped.
            // Example: a converted amount of "150099" becomes 1500, and limits of "100000" and
            // "500000" become 1000 and 5000, so the amount passes.
            long summA = Convert.ToInt64(Convert.ToDecimal(CommUtilsClass.StrToMoneyIntStr(entAmount.Text))) / 100;
            long SummminA = Convert.ToInt64(Convert.ToDecimal(vdAmountnewmin)) / 100;
            long SummmaxA = Convert.ToInt64(Convert.ToDecimal(vdAmountnewmax)) / 100;
            if (summA < SummminA | summA > SummmaxA)
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError4"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Schedule path. It reads the editor's values, resolves the second source again from
            // the item the editor returns, and rechecks currency, schedule kind, top-up limits and
            // the day choice.
            if (swIsSchedule)
            {
                vNday = "";
                vElementschedule = "";
                vAmountadd = CommUtilsClass.StrToMoneyIntStr(entAmountAdd.Text);
                if (vAmountadd == "") { vAmountadd = "0"; }

                // Overwrites vElementschedule, vNday, vDatefinishschedule, vExecschedulenow,
                // vExecschedulecredit and pitemsource2 with the editor's current values.
                contentTypeSchedule.GetScheduleDataParams(out vElementschedule, out vNday, out vDatefinishschedule, out vExecschedulenow, out vExecschedulecredit, out pitemsource2);
                // If the editor returns no second source, ReturnInputSource2(-1) clears every v2
                // field.
                if (pitemsource2 == null)
                {
                    ReturnInputSource2(-1);
                }
                else
                {
                    ReturnInputSource2(pitemsource2._currnumber);
                }
                // vcid2 and vacc2 are rebuilt from the refreshed v2 fields, using the same account
                // rule as above.
                vcid2 = v2IdSource;
                vacc2 = "";

                if (v2TypeSource == "account")
                {
                    vcid2 = "";
                    vacc2 = v2NumberSource;
                }
                if (v2CurrencyISO != "" & vCurrencyISO != v2CurrencyISO)
                {
                    App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError3"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }

                // A schedule without a kind is rejected with DepositCreateError6.
                if (vElementschedule == "")
                {
                    App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError6"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }
                // The schedule end returned by the editor is replaced with the term end minus two
                // days.
                DateTime DatefinishTM = dateFinish.Date.AddDays(-2);
                vDatefinishschedule = DatefinishTM.ToString("dd'.'MM'.'yyyy");

                if (vElementschedule != "")
                {
                    // The top-up amount gets the same divide-by-100 check, this time against the
                    // type's top-up limits.
                    summA = Convert.ToInt64(Convert.ToDecimal(CommUtilsClass.StrToMoneyIntStr(entAmountAdd.Text))) / 100;
                    SummminA = Convert.ToInt64(Convert.ToDecimal(vdAmountAddmin)) / 100;
                    SummmaxA = Convert.ToInt64(Convert.ToDecimal(vdAmountAddmax)) / 100;
                    if (summA < SummminA | summA > SummmaxA)
                    {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError5"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }
                }

                // A day value is kept only for kinds "4" and "9", and those two kinds must have
                // one.
                if (vElementschedule != "4" & vElementschedule != "9")
                {
                    vNday = "";
                }
                if ((vElementschedule == "4" | vElementschedule == "9") & vNday == "")
                {
                    App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError7"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }
            }
            else
            {
                // Without a schedule, the schedule fields are blanked and the execute-now flag is
                // set back to "0" before sending.
                vElementschedule = "";
                vNday = "";
                vAmountadd = "";
                vExecschedulenow = "0";
                vDatefinishschedule = "";
            }

            //счет для возврата вклада и процентов
            vdAccountReturn = vrNumberSource;
            // A card destination is sent as "card" plus the card id; for example, vrIdSource "12"
            // gives "card12". Other destinations send their number.
            if (vrTypeSource == "card") { vdAccountReturn = vrTypeSource + vrIdSource; }

            //срок по договору            
            vdExpDate = dateFinish.Date.ToString("dd'.'MM'.'yyyy");
            //расчитываем сумму вклада
            vdAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text);
            // Term end and amount are read from the controls again at confirm time.
            if (vdAmount == "") { vdAmount = "0"; }
            // Fixed-term types send vdDaysMax; otherwise the day count includes both ends.
            // Example: a finish date 29 days after the start gives 29 + 1 = 30, which matches the
            // days - 1 offset used when the dates were set.
            if (vdDaysMin == vdDaysMax)
            {
                vdInterestDay = vdDaysMax;
            }
            else
            {
                TimeSpan tm = dateFinish.Date - dateStart.Date;
                int tmdInterest = tm.Days + 1;
                vdInterestDay = tmdInterest.ToString();
            }
            try
            {
                // execCreateDepositTo sends everything to DepositCreate. execCreateDepositToOk
                // then either closes the page or hides the summary, depending on vNotSms.
                await App.RootPg.showWaitAsync2(execCreateDepositTo, execCreateDepositToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }

        public async void OnButReadDocumentFondClicked(object sender, EventArgs e)
        {
            // Opens the help page through the wait popup. LoadHelpPage is the work step and there
            // is no follow-up step.
            if (isActive) { return; }
            isActive = true;
            try
            {
                await App.RootPg.showWaitAsync2(LoadHelpPage, null, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }

            isActive = false;
        }

        private async void LoadHelpPage()
        {
            // The push is dispatched to the main thread after a 200 ms delay because navigation
            // has to run on the UI thread. The page is pushed onto this page's Navigation stack.
            await Task.Delay(200);
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The help viewer gets a localized heading and a document name.
                var detailPage = new Cards.HelpViewerPage();
                detailPage.InfoHead = LocalesClass.GetMessage("DepositConfirmAtention");
                detailPage.InfoName = "dovidkagvfo";
                await Navigation.PushAsync(detailPage);
            });
        }

        public void OnButReturnAgreementClicked(object sender, EventArgs e)
        {
            // Back from the summary goes to the type list. swIsSchedule is not reset here, but
            // choosing a type clears it in loadDepositStartDateToOk.
            if (isActive) { return; }
            isActive = true;

            slCommonAgreement.IsVisible = false;
            slCommonAgreementBtn.IsVisible = false;
            StackLayoutDepositType.IsVisible = true;
            StackLayoutDepositTypeBtn.IsVisible = true;

            isActive = false;
        }

        /// types        
        void Handle_ItemTypeTapped(object sender, ItemTappedEventArgs e)
        {
            //снимаем выделение
            ((ListView)sender).SelectedItem = null;

        }
        /// <summary>
        /// Copies the selected type's terms and limits into the vd fields and shows the debit
        /// currency beside the amount entries. It then asks the server for the start date, and
        /// loadDepositStartDateToOk opens the detail step. A null SelectedItem (for example from
        /// Handle_ItemTypeTapped clearing it) returns at once.
        /// </summary>
        async void Handle_ItemTypeSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null | isActive) { return; }
            isActive = true;
            DepositItemClass tm = (DepositItemClass)((ListView)sender).SelectedItem;
            //запоминаем для перехода к тарифам и оплате
            vdSelectedType = tm._currnumber;
            vdType = tm.type;
            vdName = tm.name;
            vdInterestRate = tm.intrstrate;
            vdDaysMin = tm.daysmin;
            vdDaysMax = tm.daysmax;
            vdf1 = tm.f1;
            vdf2 = tm.f2;
            vdf3 = tm.f3;
            vdf4 = tm.f4;
            vdAmountnewmin = tm.amountnewmin;
            vdAmountnewmax = tm.amountnewmax;
            vdAmountAddmin = tm.amountaddmin;
            vdAmountAddmax = tm.amountaddmax;
            lbCurrAmount.Text = vCurrencyISO;            
            lbCurrAmountA.Text = vCurrencyISO;
            lbCurrAmountAdd.Text = vCurrencyISO;

            //запрашиваем данные
            try
            {
                await App.RootPg.showWaitAsync2(loadDepositStartDateTo, loadDepositStartDateToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }       

        //вид счета для перевода но click был
        public async void OnButSelectTypeDepositClicked(object sender, EventArgs e)
        {
            // Does the same as Handle_ItemTypeSelected but is driven by the cell's tap recognizer.
            // The tapped Grid's first recognizer holds the bound _currnumber, which is parsed and
            // used as the index into typeItemCollection. A parameter that does not parse to an int
            // aborts and releases the guard.
            if (isActive) { return; }
            isActive = true;

            int numbe;
            if (int.TryParse(((TapGestureRecognizer)(((Grid)sender).GestureRecognizers[0])).CommandParameter.ToString(), out numbe) == false) { isActive = false; return; }
            DepositItemClass tm = typeItemCollection[numbe];
            //запоминаем для перехода к тарифам и оплате
            vdSelectedType = tm._currnumber;
            vdType = tm.type;
            vdName = tm.name;
            vdInterestRate = tm.intrstrate;
            vdDaysMin = tm.daysmin;
            vdDaysMax = tm.daysmax;
            vdf1 = tm.f1;
            vdf2 = tm.f2;
            vdf3 = tm.f3;
            vdf4 = tm.f4;
            vdAmountnewmin = tm.amountnewmin;
            vdAmountnewmax = tm.amountnewmax;
            vdAmountAddmin = tm.amountaddmin;
            vdAmountAddmax = tm.amountaddmax;

            lbCurrAmount.Text = vCurrencyISO;            
            lbCurrAmountA.Text = vCurrencyISO;
            lbCurrAmountAdd.Text = vCurrencyISO;

            //запрашиваем данные
            try
            {
                await App.RootPg.showWaitAsync2(loadDepositStartDateTo, loadDepositStartDateToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }

        //выбор куда возвращать вклад
        public async void OnButSelectReturnSourceClicked(object sender, EventArgs e)
        {
            // Opens the return destination dialog with the debit currency (vCurrency) as its
            // filter. SetSelectedDataReturnSource receives the choice.
            if (isActive)
            {
                return;
            }
            isActive = true;
            //указываем куда возвращать платеж
            try
            {
                App.RootPg.showSourcePaymentCurrencyViewDialog("0", vCurrency, SetSelectedDataReturnSource, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// Rewrites the entry with CommUtilsClass.StrToMoneyStr's form of the new text. Setting
        /// Text raises TextChanged again, and the inequality check ends that loop once
        /// StrToMoneyStr returns the text unchanged.
        /// </summary>
        private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entryValue = (Entry)sender;

            string sumCorr = CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (entryValue.Text != sumCorr)
            {
                entryValue.Text = sumCorr;
            }
        }

        //устанавливаем выбранную запись для куда возвращать
        public void SetSelectedDataReturnSource()
        {
            // No selection clears pitemsourcereturn but keeps the vr fields. A selection whose
            // _currnumber is -1 hides the destination block and clears the vr fields through
            // ReturnRetSource(-1), which returns before showing the block.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pitemsourcereturn = null;
                return;
            }
            pitemsourcereturn = App.RootPg.DialogModalSourceItemSelected;

            if (pitemsourcereturn._currnumber == -1)
            { StackLayoutCurrentSourceRet.IsVisible = false; }
            //возвращаем данные
            ReturnRetSource(pitemsourcereturn._currnumber);
        }

        /// <summary>
        /// Fills all three label sets from pcurritem, so pcurritem must be set first, as
        /// loadDepositStartDateToOk does. Line breaks in daystr are removed so the day text shows
        /// on one line.
        /// </summary>
        public void SetLblCurrentType()
        {
            lblCurrentDepositTypeName.Text = pcurritem.name;
            lblCurrentDepositTypeDaystr.Text = pcurritem.daystr.Replace("\n", "");
            lblCurrentDepositTypeInterest.Text = pcurritem.intrstratestr;

            lblCurrentDepositTypeNameA.Text = pcurritem.name;
            lblCurrentDepositTypeDaystrA.Text = pcurritem.daystr.Replace("\n", "");
            lblCurrentDepositTypeInterestA.Text = pcurritem.intrstratestr;

            lblCurrentDepositTypeNameT.Text = pcurritem.name;
            lblCurrentDepositTypeDaystrT.Text = pcurritem.daystr.Replace("\n", "");
            lblCurrentDepositTypeInterestT.Text = pcurritem.intrstratestr;
        }
        /// <summary>
        /// Takes a snapshot of each selector's state into the vswF fields just before the type
        /// request.
        /// </summary>
        private void SetParamFilter()
        {
            vswF1_1 = frmMustAddYes.GetActiveDataBool(); vswF1_2 = frmMustAddNo.GetActiveDataBool();
            vswF2_1 = frmMustCloseYes.GetActiveDataBool(); vswF2_2 = frmMustCloseNo.GetActiveDataBool();
            vswF3_1 = frmMustInterestWeek.GetActiveDataBool(); vswF3_2 = frmMustInterestMonth.GetActiveDataBool(); vswF3_3 = frmMustInterestEnd.GetActiveDataBool();
            vswF4_1 = frmMustCapitalYes.GetActiveDataBool(); vswF4_2 = frmMustCapitalNo.GetActiveDataBool();
        }

        /// <summary>
        /// Request half of the type step: DepositTypeLoad fills typeItemCollection for the debit
        /// currency and the selector filters. Any result other than "OK" is reported with the error
        /// and info texts joined together.
        /// </summary>
        public void loadDepositTypeTo()
        {
            string vMessage, errMessage, infMessage;

            SetParamFilter();
            DepositClientClass.DepositTypeLoad(typeItemCollection, vCurrency, vswF1_1, vswF1_2, vswF2_1, vswF2_2, vswF3_1, vswF3_2, vswF3_3, vswF4_1, vswF4_2, out vMessage, out errMessage, out infMessage);

            App.RootPg.SetRequestResult(vMessage);

            if (vMessage != "OK")
            {
                App.RootPg.SetWaitPageError(errMessage + infMessage);
            }
        }

        /// <summary>
        /// Follow-up half: reattaches the list, locks the source through isSourceSelected and
        /// rebinds the header so its visibility bindings update. It then shows either the list with
        /// its header or the empty message when no types came back.
        /// </summary>
        public void loadDepositTypeToOk()
        {
            lstDepositType.ItemsSource = null;
            lstDepositType.ItemsSource = typeItemCollection;

            StackLayoutStartCreateDeposit.IsVisible = false;
            StackLayoutStartCreateDepositBtn.IsVisible = false;

            isSourceSelected = true;
            SlSourceData.BindingContext = null;
            SlSourceData.BindingContext = this;

            StackLayoutDepositType.IsVisible = true;
            StackLayoutDepositTypeBtn.IsVisible = true;

            if (typeItemCollection.Count < 1)
            {
                lstDepositType.IsVisible = false;
                lblCountTypeHeader.IsVisible = false;
                StackLayoutDepositTypeNotSelect.IsVisible = true;
            }
            else
            {
                StackLayoutDepositTypeNotSelect.IsVisible = false;
                lblCountTypeHeader.IsVisible = true;
                lstDepositType.IsVisible = true;
            }
        }

        /// <summary>
        /// Asks the server for the deposit start date. stDate is cleared first so an earlier date
        /// is not reused.
        /// </summary>
        public void loadDepositStartDateTo()
        {
            string vMessage, errMessage, infMessage;
            stDate = "";
            DepositClientClass.DepositStartDateLoad(out stDate, out vMessage, out errMessage, out infMessage);

            App.RootPg.SetRequestResult(vMessage);

            if (vMessage != "OK")
            {
                App.RootPg.SetWaitPageError(errMessage + infMessage);
            }
        }

        /// <summary>
        /// Sets up the detail step for the chosen type. The picker limits are widened before the
        /// dates are assigned, so the previous type's range does not clamp them. A fixed term shows
        /// the finish as text at start + daysmax - 1. Otherwise the picker starts at start +
        /// daysmin - 1 and is limited to that through start + daysmax - 1; for example, daysmin 91
        /// and daysmax 367 allow 90 to 366 days after the start.
        /// </summary>
        public void loadDepositStartDateToOk()
        {
            pcurritem = typeItemCollection[vdSelectedType];

            dateFinish.MinimumDate = DateTime.MinValue;
            dateFinish.MaximumDate = DateTime.MaxValue;

            // stDate must be in dd.MM.yyyy form, or ParseExact throws.
            dateStart.Date = DateTime.ParseExact(stDate, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture);
            lblDateStart.Text = dateStart.Date.ToString("dd'.'MM'.'yyyy");

            dateFinish.Date = DateTime.ParseExact(stDate, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture);

            if (vdDaysMin == vdDaysMax)
            {
                dateFinish.Date = dateFinish.Date.AddDays(int.Parse(vdDaysMax) - 1);
                dateFinish.IsEnabled = false;

                dateFinish.IsVisible = false;
                lblDateFinishDate.Text = dateFinish.Date.ToString("dd'.'MM'.'yyyy");
                lblDateFinishDate.IsVisible = true;
            }
            else
            {
                dateFinish.Date = dateFinish.Date.AddDays(int.Parse(vdDaysMin) - 1);
                dateFinish.IsEnabled = true;

                dateFinish.IsVisible = true;
                lblDateFinishDate.IsVisible = false;

                DateTime minDate = DateTime.ParseExact(stDate, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture);
                try
                {
                    // The minimum is set inside try/catch, so a failure here does not stop the
                    // maximum and the rest of the setup.
                    dateFinish.MinimumDate = minDate.AddDays(int.Parse(vdDaysMin) - 1);
                }
                catch { }
                dateFinish.MaximumDate = minDate.AddDays(int.Parse(vdDaysMax) - 1);
            }

            // The amount entries start at the type's minimum amounts, converted to display form.
            entAmountAdd.Text = CommUtilsClass.MoneyIntStrToMoneyStr(vdAmountAddmin);
            // vdf1 decides which of the two styles the button bar gets.
            if (vdf1 == "T")
            {
                slTypeDepositNextBtn.setStylePanel("startbutton2");
            }
            else
            {
                slTypeDepositNextBtn.setStylePanel("finishbutton2");
            }
            entAmount.Text = CommUtilsClass.MoneyIntStrToMoneyStr(vdAmountnewmin);
            SetLblCurrentType();

            StackLayoutDepositType.IsVisible = false;
            StackLayoutDepositTypeBtn.IsVisible = false;

            slTypeDepositNext.IsVisible = true;
            slTypeDepositNextBtn.IsVisible = true;
            // Entering the detail step always starts without a schedule.
            swIsSchedule = false;
        }

        /// <summary>
        /// Copies the debit source at position oitem into the v fields, refreshes the header labels
        /// and then tries to make the same source the return destination. A negative index means
        /// nothing was picked, and everything is left unchanged.
        /// </summary>
        public void ReturnInputItemSource(int oitem)
        {
            if (oitem < 0) { return; } //ничего не выбрали
            InputSourceItemClass itecurr = inputSourceItemCollection[oitem];

            vIdRowSource = oitem;
            vTypeSource = itecurr.typesource;
            vIdSource = itecurr.idsource;
            vNumberSource = itecurr.numbersource;
            vNameSource = itecurr.namesource;
            vNameSourceFull = itecurr.namesourcefull;
            vCurrency = itecurr.currency;
            vCurrencyISO = itecurr.currencyiso;
            vDeviceId = itecurr.deviceid;
            LoadHeaderSource();

            ReturnRetStartSource(vTypeSource, vIdSource);
        }
        /// <summary>
        /// Finds the second-source entry by _currnumber, not by position. -1 clears every v2 field,
        /// and a number not found in the list leaves them as they were.
        /// </summary>
        public void ReturnInputSource2(int oitem)
        {
            if (oitem < 0)
            {
                v2TypeSource = "";
                v2IdSource = "";
                v2NumberSource = "";
                v2NameSource = "";
                v2NameSourceFull = "";
                v2Currency = "";
                v2CurrencyISO = "";
                v2DeviceId = "";
                return;
            }
            for (int i = 0; i < inputSource2ItemCollection.Count; i++)
            {
                if (inputSource2ItemCollection[i]._currnumber == oitem)
                {
                    InputSourceItemClass itecurrA = inputSource2ItemCollection[i];

                    v2TypeSource = itecurrA.typesource;
                    v2IdSource = itecurrA.idsource;
                    v2NumberSource = itecurrA.numbersource;
                    v2NameSource = itecurrA.namesource;
                    v2NameSourceFull = itecurrA.namesourcefull;
                    v2Currency = itecurrA.currency;
                    v2CurrencyISO = itecurrA.currencyiso;
                    v2DeviceId = itecurrA.deviceid;
                    return;
                }
            }
        }
        /// <summary>
        /// Finds the return entry by _currnumber and copies it into the vr fields and the return
        /// header labels, then shows the block. -1 clears the vr fields and returns before the
        /// block is shown. A number not found in the list still shows the block with its old
        /// content.
        /// </summary>
        public void ReturnRetSource(int oitem)
        {
            if (oitem < 0)
            {
                vrTypeSource = "";
                vrIdSource = "";
                vrNumberSource = "";
                vrNameSource = "";
                vrNameSourceFull = "";
                vrCurrency = "";
                vrCurrencyISO = "";
                vrDeviceId = "";
                return;
            }
            for (int i = 0; i < inputReturnItemCollection.Count; i++)
            {
                if (inputReturnItemCollection[i]._currnumber == oitem)
                {
                    InputSourceItemClass itecurrR = inputReturnItemCollection[i];

                    vrTypeSource = itecurrR.typesource;
                    vrIdSource = itecurrR.idsource;
                    vrNumberSource = itecurrR.numbersource;
                    vrNameSource = itecurrR.namesource;
                    vrNameSourceFull = itecurrR.namesourcefull;
                    vrCurrency = itecurrR.currency;
                    vrCurrencyISO = itecurrR.currencyiso;
                    vrDeviceId = itecurrR.deviceid;
                    //заполняем шапку
                    CurrentSourceIconRet.Text = itecurrR.imagelabel;
                    CurrentSourceNumberRet.Text = itecurrR.numbersource;
                    CurrentSourceCurrencyRet.Text = itecurrR.currencyiso;
                    CurrentSourceNameRet.Text = itecurrR.namesource;
                    CurrentSourceRestRet.Text = itecurrR.reststr;
                    CurrentSourceRestRet.IsVisible = itecurrR.financyaldata_isvisible;
                    break;
                }
            }
            StackLayoutCurrentSourceRet.IsVisible = true;
        }
        /// <summary>
        /// Looks for a return entry with the same type and id as the given source, so a source that
        /// is also a valid destination becomes its own return target. An empty type or a null id
        /// clears the vr fields. When nothing matches, the fields and labels stay unchanged but the
        /// block is still shown.
        /// </summary>
        public void ReturnRetStartSource(string viTypeSource, string viIdSource)
        {
            if (viTypeSource == "" || viIdSource == null)
            {
                vrTypeSource = "";
                vrIdSource = "";
                vrNumberSource = "";
                vrNameSource = "";
                vrNameSourceFull = "";
                vrCurrency = "";
                vrCurrencyISO = "";
                vrDeviceId = "";
                return;
            }
            for (int i = 0; i < inputReturnItemCollection.Count; i++)
            {
                if (inputReturnItemCollection[i].typesource == viTypeSource && inputReturnItemCollection[i].idsource == viIdSource)
                {
                    InputSourceItemClass itecurrR = inputReturnItemCollection[i];

                    vrTypeSource = itecurrR.typesource;
                    vrIdSource = itecurrR.idsource;
                    vrNumberSource = itecurrR.numbersource;
                    vrNameSource = itecurrR.namesource;
                    vrNameSourceFull = itecurrR.namesourcefull;
                    vrCurrency = itecurrR.currency;
                    vrCurrencyISO = itecurrR.currencyiso;
                    vrDeviceId = itecurrR.deviceid;
                    //заполняем шапку
                    CurrentSourceIconRet.Text = itecurrR.imagelabel;
                    CurrentSourceNumberRet.Text = itecurrR.numbersource;
                    CurrentSourceCurrencyRet.Text = itecurrR.currencyiso;
                    CurrentSourceNameRet.Text = itecurrR.namesource;
                    CurrentSourceRestRet.Text = itecurrR.reststr;
                    CurrentSourceRestRet.IsVisible = itecurrR.financyaldata_isvisible;
                    break;
                }
            }
            StackLayoutCurrentSourceRet.IsVisible = true;
        }

        /// <summary>
        /// Fills the debit header labels from inputSourceItemCollection at vIdRowSource, which must
        /// be a valid position. The balance label follows the item's financyaldata_isvisible.
        /// </summary>
        public void LoadHeaderSource()
        {
            InputSourceItemClass itecurr = inputSourceItemCollection[vIdRowSource];

            CurrentSourceIcon.Text = itecurr.imagelabel;
            CurrentSourceNumber.Text = itecurr.numbersource;
            CurrentSourceCurrency.Text = itecurr.currencyiso;
            CurrentSourceName.Text = itecurr.namesource;
            CurrentSourceRest.Text = itecurr.reststr;
            CurrentSourceRest.IsVisible = itecurr.financyaldata_isvisible;
        }

        /// создание договора
        public void execCreateDepositTo()
        {
            // Sends all collected fields to DepositClientClass.DepositCreate and receives
            // vIdApprove and vNotSms back. A result other than "OK" is reported through the wait
            // page.
            string vMessage, errMessage, infMessage;
            DepositClientClass.DepositCreate(vdType,
                                             vdName,
                                             vdAmount,
                                             vCurrency,
                                             vdInterestDay,
                                             vdInterestRate,
                                             vTypeSource,
                                             vcid,
                                             vNumberSource,
                                             vdAccountReturn,
                                             vdExpDate,
                                             vElementschedule,
                                             vNday,
                                             vAmountadd,
                                             vExecschedulenow,
                                             vDatefinishschedule,
                                             vcid2,
                                             vacc2,
                                             v2Currency,
                                             v2DeviceId,
                                             vAutoExtend,
                                             out vIdApprove,
                                             out vNotSms,
                                             out vMessage, out errMessage, out infMessage);

            App.RootPg.SetRequestResult(vMessage);

            if (vMessage != "OK")
            {
                App.RootPg.SetWaitPageError(errMessage + infMessage);
            }
        }

        public void execCreateDepositToOk()
        {
            // vNotSms "1" ends the flow with a success message whose OK button removes the page.
            // Otherwise only the summary panel and its bar are hidden.
            if (vNotSms == "1")
            {
                StartClosePage();
                return;
            }
            //старт формы подтверждения
            slCommonAgreement.IsVisible = false;
            slCommonAgreementBtn.IsVisible = false;
        }

        public void StartClosePage()
        {
            // FinishClosePage is the OK callback, so the page is removed only after the message is
            // dismissed.
            App.RootPg.showAppMessage2(0, App.successtext, App.successheader, LocalesClass.GetMessage("OK"), "", FinishClosePage, SlPopupPage, SlPopupShadowPage);
        }
        public void FinishClosePage()
        {
            Navigation.RemovePage(this);
        }

        public void FinishBadConfirm()
        {
            // Shows App.errortext under App.errorheader in this page's popup layers.
            App.RootPg.showAppMessage2(1, App.errortext, App.errorheader, LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
        }

        public void reloadSmsDeposit()
        {
            // Sends the creation data again together with the vIdApprove received from
            // DepositCreate. "OK" shows the localized DepositCreateError9 text as a success; any
            // other result shows the error and info texts.
            string vMessage, errMessage, infMessage;
            DepositClientClass.DepositReloadSms(vIdApprove, vdName, vdAmount,
                                                vdInterestDay,
                                                vdInterestRate,
                                                vTypeSource,
                                                vNumberSource, vIdSource,
                                                v2IdSource, v2TypeSource, v2NumberSource,
                                                vCurrency,
                                                vdAccountReturn, vdExpDate, vElementschedule, vNday, vAmountadd, vExecschedulenow, vDatefinishschedule, v2Currency, v2DeviceId, vAutoExtend,
                                                out vMessage, out errMessage, out infMessage);

            App.RootPg.SetRequestResult(vMessage);

            if (vMessage == "OK")
            {
                App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("DepositCreateError9"));
            }
            else
            {
                App.RootPg.SetWaitPageError(errMessage + infMessage);
            }
        }
        public void FinishReloadSmsDeposit()
        {
            // Success message with no follow-up action.
            App.RootPg.showAppMessage2(0, App.successtext, App.successheader, LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
        }

        //производим перевыбор после выбора источника платежа для вывода сообщения
        public void SelectRecAndSource2AfterSource()
        {
            // Runs after the debit source changes. If the source's currency no longer matches the
            // return destination's and there are debit sources, the return choice is cleared and
            // both currency-filtered lists are reloaded for vCurrency. Only the second load's
            // status is passed to SetRequestResult.
            string vMessage, errMessage, infMessage;
            if (vCurrency != vrCurrency && inputSourceItemCollection.Count > 0)
            {
                pitemsourcereturn = null;
                StackLayoutCurrentSourceRet.IsVisible = false;
                ReturnRetSource(-1);

                SourceItemClass.DoInputSourceCurrency(inputReturnItemCollection, "0", vCurrency, out vMessage, out errMessage, out infMessage);
                SourceItemClass.DoInputSourceCurrency(inputSource2ItemCollection, "0", vCurrency, out vMessage, out errMessage, out infMessage);
                App.RootPg.SetRequestResult(vMessage);
            }

        }
        public void SelectRecAndSource2AfterSourceOk()
        {
            // Picks the first return entry for the new currency. ReturnRetSource(-1) emptied
            // vrCurrency during a reload, so after a reload this runs whenever vCurrency is
            // non-empty; when no reload happened the currencies still match and it is skipped.
            if (vCurrency != vrCurrency && inputReturnItemCollection.Count > 0)
            {
                pitemsourcereturn = inputReturnItemCollection[0];
                ReturnRetSource(0);
            }
        }

        /// <summary>
        /// Requests the opening fee for the type, amount, debit source and term end. stFee is reset
        /// to "0" first.
        /// </summary>
        public void loadDepositFeeTo()
        {
            string vMessage, errMessage, infMessage;
            stFee = "0";
            DepositClientClass.DepositFeeLoad(vdType, "0", vdAmount, vTypeSource, vIdSource, vdExpDate, "", out stFee, out vMessage, out errMessage, out infMessage);
  
            App.RootPg.SetRequestResult(vMessage);
            if (vMessage != "OK")
            {
                App.RootPg.SetWaitPageError(errMessage + infMessage);
            }
        }

        public void loadDepositFeeToOk()
        {
            // Shows the fee converted from the server's form into display form.
            lblCurrentDepositFeeS.Text = CommUtilsClass.MoneyIntStrToMoneyStr(stFee);
        }

        //ячейка списка видов вкладов
        public class lstDepositTypeCell : ViewCell
        {
            /// <summary>
            /// Cell grid with five columns (5, 20*, 15*, 65*, 5) and four rows (10, 75*, 25*, 10);
            /// the fixed outer tracks surround the content. grView is public so the list template
            /// can attach the tap recognizer to it.
            /// </summary>
            public Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "5,20*,15*,65*,5", "10,75*,25*,10");
            private StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
            /// <summary>
            /// The sixth CreatorLabel argument carries name, intrstratestr, daystr and infoall; the
            /// first three match DepositItemClass members read elsewhere on this page.
            /// </summary>
            public Label lbTypeName = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTE,LBT,FB", "CentralPanel_Text", "65", null, "name");
            public Label lbPercent = CreatorClass.CreatorLabel(new Label(), "HEE,HTE,VTE,FB,LBT", "CentralPanel_Text", "70", null, "intrstratestr");
            public Label lbDay = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTE,FB", "CentralPanel_Text", "56", null, "daystr");
            public Label lbInfo = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS", "CentralPanel_Text", "50", null, "infoall");

            /// <summary>
            /// The background stack spans the whole grid. The name and rate share the first content
            /// row, the day text sits under the name, and the info text spans columns 1 and 2 of
            /// the last content row.
            /// </summary>
            public lstDepositTypeCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 4);
                Grid.SetColumnSpan(slView, 5);
                grView.Children.Add(lbTypeName, 1, 1);
                grView.Children.Add(lbPercent, 2, 1);
                grView.Children.Add(lbDay, 1, 2);
                grView.Children.Add(lbInfo, 1, 3);
                Grid.SetColumnSpan(lbInfo, 2);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }
    }
}
