/*
 * A Xamarin.Forms page that takes a user through paying against an account number (vLs) for the
 * service given by vServiceid and vElementserviceid. Everything sits in one grid: a header, a
 * payment-source selector, four central panels and five bottom button panels that share a row, all
 * switched by IsVisible. OnStartPaymentLs fetches account details (getDataLs, then getDataLsOk)
 * and shows the input panel. OnFeePaymentLs fetches the fee and shows the approve panel, where the
 * user adds to the basket, pays now or sets up a schedule, all through ApprovePaymentLs. The
 * request methods fill the shared v* string fields, and the matching Ok methods read them back.
 * The isActive flag stops a second tap from starting a handler while one is running.
 */
using Cards.Data;
using Cards.Utils;
using DalroNo;
using System;
using System.Collections.ObjectModel;
using NordaLia;
using Xamarin.Forms;
using System.Threading.Tasks;
using static Cards.Utils.StrUtilsClass;
using OperationItemClass = DalroNo.OperationItemClass;

namespace ValsaTo
{
    /// <summary>
    /// The page keeps its whole state in fields, so one instance serves one payment flow.
    /// SetStartData, SetCardData and SetScheduleData must be called before the page appears for
    /// their values to take effect.
    /// </summary>
    public class CreateLsPaymentPage : ContentPage
    {

        /// <summary>
        /// Re-entry guard shared by the button handlers. Each handler returns at once while it is
        /// true, sets it before working and clears it on every exit path, including early
        /// validation returns.
        /// </summary>
        public bool isActive = false;
        public int selectedRec = 0;
        public Int32 IsStarted = 0;
        public string vTypeRequest;
        /// <summary>
        /// Popup views created in SetPopupData and hosted inside SlPopupPage, except WpViewAfter,
        /// which goes into SlPopupWaitPage.
        /// </summary>
        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SprSelectView SpView;
        private SourcePaymentView SrView;
        /// <summary>
        /// Public references to the popup and shadow stacks, set at the end of SetPopupData, so
        /// code outside the page can reach the same containers.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;
        public Cards.Data.CardItemClass cardItemSelected;

        /// <summary>
        /// Currently chosen payment source. It starts as the first item of
        /// inputSourceItemCollection and can be replaced by SetCardData or SetSelectedData. A null
        /// value blocks both OnStartPaymentLs and OnFeePaymentLs.
        /// </summary>
        public InputSourceItemClass pcurrsourceitem;
        /// <summary>
        /// Sources offered for the debit side of the payment, filled once in the constructor by
        /// DoInputSourceWithoutPicker.
        /// </summary>
        public ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        /// <summary>
        /// Sources offered as the second source of a scheduled payment. The collection is passed to
        /// contentTypeSchedule and searched by SetScheduleData.
        /// </summary>
        public ObservableCollection<InputSourceItemClass> inputSource2ItemCollection = new ObservableCollection<InputSourceItemClass>();
        /// <summary>
        /// Second source chosen for a schedule. In this file it is filled from
        /// GetScheduleDataParams, and ApprovePaymentLs turns it into vCardId2 or vAccountId2 plus
        /// vDeviceId2.
        /// </summary>
        public InputSourceItemClass pitemsource2 = null;

        /// <summary>
        /// Payment id returned by createPaymentLs. When IsPaymentNow is set, it is passed to
        /// BasketExec.
        /// </summary>
        private string vId = "";
        private string vLs;
        private string vAmount = "0";
        private string vFee = "0";
        private string vAddressId = "";
        private string vCardId = "";
        private string vAccountId = "";
        private string vDeviceId = "";
        private string vCountApp = "0";
        private string vCount = "0";
        private string vMes1 = "";
        private string vMes2 = "";
        /// <summary>
        /// True only for the pay-now button. It makes ApprovePaymentLs call BasketExec right after
        /// creating the payment.
        /// </summary>
        private bool IsPaymentNow = false;
        /// <summary>
        /// Set by SetScheduleData. The approve step then shows stNextSchedulePanel instead of
        /// stSavePanel, so the flow can only end in a schedule.
        /// </summary>
        private bool IsOnlySchedule = false;
        /// <summary>
        /// Collection handed to BasketExec when executing the payment immediately.
        /// </summary>
        private ObservableCollection<OperationItemClass> basketItemCollection = new ObservableCollection<OperationItemClass>();
        /// <summary>
        /// "1" when the request is a schedule and "0" for a one-off payment. ApprovePaymentLs
        /// clears the schedule fields on "0", and ApprovePaymentLsOk picks its success message from
        /// this value.
        /// </summary>
        public string vIsSchedule = "0";
        public int vIsScheduleThis = 0;
        private string vElementschedule = "";
        private string vNday = "";
        private string vExecschedulenow = "0";
        private string vExecschedulecredit = "0";
        private string vDatefinishschedule = "";
        /// <summary>
        /// Id of an existing operation being rescheduled, taken from SetScheduleData.
        /// ClearScheduleData resets it whenever a non-schedule payment is sent.
        /// </summary>
        private string vScheduleIdOld = "";
        /// <summary>
        /// Second-source identifiers sent with createPaymentLs. They are rebuilt from pitemsource2
        /// on every ApprovePaymentLs call.
        /// </summary>
        private string vCardId2 = "";
        private string vAccountId2 = "";
        private string vDeviceId2 = "";
        private string vServiceid;
        private string vElementserviceid;
        /// <summary>
        /// Makes the body of OnAppearing run only on the first appearance, so returning to the page
        /// does not overwrite what the user typed.
        /// </summary>
        private Boolean IsAppearing = false;

        /// <summary>
        /// Values returned by the server requests. getWellcomeData and getDataLs write them, and
        /// the Ok callbacks and createPaymentLs read them.
        /// </summary>
        private string v_well_name;
        private string v_well_example;
        private string v_well_come;
        private string v_dolg;
        private string v_datedolg;
        private string v_counters;
        private string v_period;
        private string v_receiver;
        private string v_struct_amount;
        private string v_struct_period;
        private string v_info;
        /// <summary>
        /// v_counters and v_period are overwritten with the user's edits from inCountFamily and
        /// inDateInterval before a payment is sent.
        /// </summary>
        private string v_tagsout;
        private string v_minmaxamount;
        /// <summary>
        /// First character of v_struct_period, kept so it can be put back in front of the edited
        /// period as "style;value" when sending.
        /// </summary>
        private string v_style_period;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// The row heights add up to 100 stars, so row 0 (navigation) takes 10%, row 2 (source)
        /// 16%, row 3 (central panels) 63% and row 4 (buttons) 9%. Rows 1 and 5 are 1% spacers.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,1*,16*,63*,9*,1*", "*");
        private StackLayout CentralLs;
        private StackLayout CentralStartPaymentLs;
        private StackLayout CentralInputPaymentLs;

        private Entry entAmount;
        private StackLayout slAmount;
        /// <summary>
        /// Shows the currency ISO code of the selected source next to the amount entry. It is set
        /// once in the constructor from the default source.
        /// </summary>
        private Label CurrAmount = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HE,VC,HTE,VTE,FB", "CentralPanel_Text", "100");

        private StackLayout slInfo;
        private Label lbWellLs = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 0, 0) }, "HS,HFE,FB", "CentralPanel_Text", "60");
        private Label lbLs = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 0, 0) }, "HS,HFE,FB", "CentralPanel_Text", "90");
        private Label lbInfo = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 0, 0) }, "HS,VS,HFE,FB", "CentralPanel_Text", "60");

        private StackLayout slDolg;
        private Label lbDolg = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HS,VS,HFE", "CentralPanel_Text", "60");
        private Label lbDolgPeriod = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HS,VS,HFE", "CentralPanel_Text", "60");

        private StackLayout slCounters;
        private InputCounterFamilyMainView inCountFamily;
        private StackLayout slPeriod;
        private InputDateIntervalView inDateInterval;

        /// <summary>
        /// Source selector built by StandartItemSource, which returns its inner header, filter and
        /// current-source controls through out parameters. The page keeps these controls so it can
        /// rebind and show or hide them.
        /// </summary>
        private StandartItemSource SlSourceData;
        private StackLayout SlFirterSource;
        private StackLayout sHeaderSelectted;
        private Label sHeaderSourceType;
        private Label sHeaderSelectNow;
        private Label sHeaderIcon;
        private Label sHeaderIconClose;

        private StackLayout StackLayoutCurrentSource;
        private Label CurrentSourceIcon;
        private Label CurrentSourceNumber;
        private Label CurrentSourceRest;
        private Label CurrentSourceCurrency;
        private Label CurrentSourceName;

        private Entry entLs;
        private Label lbWellCome;
        private Label lbWellComeExample;

        private StackLayout CentralApproveLs;
        private Label FixedWellcomeLs;
        private Label FixedLs;
        private Label FixedAmount;
        private Label FixedFee;
        private Label FixedMes1;
        private Label FixedMes2;

        /// <summary>
        /// Bottom button panels, all placed in grid row 4. The handlers switch between them with
        /// IsVisible as the flow moves from one step to the next.
        /// </summary>
        private StandartButtonBottomNext stBottomPanel;
        private StandartButtonBottomNext stNextPanel;
        private StandartButtonBottomNext stSavePanel;
        private StandartButtonBottomNext stNextSchedulePanel;
        private StandartButtonBottomNext stSaveSchedulePanel;

        private StandartActiveButton btnToSchdule;

        private StackLayout slTypeSchedule;
        public SprScheduleView contentTypeSchedule;

        /// <summary>
        /// Overlay layers that span every grid row: a static wait layer, a shadow and the popup
        /// host used by all App.RootPg dialogs.
        /// </summary>
        private StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        /// <summary>
        /// Builds the full layout once, up front. Every later step only toggles visibility or
        /// rebinds, except the counter and period editors, which getDataLsOk recreates.
        /// </summary>
        public CreateLsPaymentPage()
        {
            // vTypeRequest is set here and not read anywhere else in this file.
            vTypeRequest = "10";
            IsAppearing = false;

            // Hides the system navigation bar. StandartNavigateTopPanel at row 0 provides the back
            // button instead, wired to OnButRetClicked.
            NavigationPage.SetHasNavigationBar(this, false);

            // Main Panel
            StackLayout slMainPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children = {
                    StSlEmptyHaeder,
                    StGrMain
                }
            };
            // The empty header sits above the grid inside the outer stack.
            Content = slMainPanel;

            // создаем стандартный навигационный заголовок
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("TransferToForeignCardForeignBank"), OnButRetClicked);
            // The header text starts as a localized default; getWellcomeDataOk can replace it with
            // v_well_name.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // Выбор источника платежа
            SlSourceData = new StandartItemSource("SourceBind", out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose,
                out SlFirterSource, out sHeaderSelectted,
                out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName,
                out StackLayoutCurrentSource, OnButSelectSourceClicked, OnButCancelSourceClicked, null, null, null, null, null, "List_Background");
            // Tapping the selector calls OnButSelectSourceClicked, and the cancel icon calls
            // OnButCancelSourceClicked.
            StGrMain.Children.Add(SlSourceData, 0, 2);

            // Кнопка выхода
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked, "next", "*Next", OnStartPaymentLs);
            // stBottomPanel is the only bottom panel visible at start; Next on it calls
            // OnStartPaymentLs. The next four panels start hidden and serve the later steps: fee,
            // approve, schedule-next and schedule-save.
            stBottomPanel.Margin = new Thickness(10, 0, 10, 0);
            // кнопка перехода к окну оплаты
            stNextPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked, "next", "*Next", OnFeePaymentLs);
            stNextPanel.Margin = new Thickness(10, 0, 10, 0);
            stNextPanel.IsVisible = false;
            // кнопка оплаты
            stSavePanel = new StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked, "next", "PaymentToBasket", OnApprovePaymentLs,
                null, null, null, null, null, null, "exec", "PaymentNow", OnApproveExecPaymentLs);
            stSavePanel.Margin = new Thickness(10, 0, 10, 0);
            stSavePanel.IsVisible = false;
            // кнопка перехода к окну расписания
            stNextSchedulePanel = new StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked, "next", "*Next", OnButStartSchedule);
            stNextSchedulePanel.Margin = new Thickness(10, 0, 10, 0);
            stNextSchedulePanel.IsVisible = false;
            // кнопка создания шаблона оплаты
            stSaveSchedulePanel = new StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked, "exec", "PaymentToShedule", OnApproveSchedulePaymentLs);
            stSaveSchedulePanel.Margin = new Thickness(10, 0, 10, 0);
            stSaveSchedulePanel.IsVisible = false;
            stSaveSchedulePanel.setStylePanel("finish");

            // Центральная панель - ввод информации
            entLs = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HFE", "Default", "80");
            lbWellCome = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60");
            lbWellComeExample = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "60");

            // InputSummaTextChanged reformats the amount on every edit. Setting "0" here also runs
            // through that handler.
            entAmount = CreatorClass.CreatorEntry(new ExtendedEntry(), "HFE,HTS", "Numeric", "100", "PaymentAmountInput", null, InputSummaTextChanged, null);
            entAmount.Text = "0";
            StackLayout stAm = new StackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                Children = {
                    entAmount,
                    CurrAmount }
            };
            // Currency label placed under the amount entry inside slAmount.
            slAmount = CreatorClass.CreatorStack(stAm, "OH");

            StackLayout fsp = new StackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        // Step 1 panel: prompt, account entry, underline and example text, with
                        // spacers. The Invoke lambda runs this inner stack through CreatorStack to
                        // apply fill options and the background.
                        Margin = 0,
                        Padding = new Thickness(10,0,10,0),
                        Spacing = 0,
                        Children =
                        {
                            CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                            lbWellCome,
                            entLs,
                            CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false),
                            lbWellComeExample,
                            CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 40}, "HFE")
                        }
                    }.Invoke(x => { x = CreatorClass.CreatorStack(x, "HFE,VSE", "ListInto_Background"); return x; } )

                }
            };
            // Step 1 panel stays visible from the start. getDataLsOk hides it, and OnButRetClicked
            // brings it back from the approve step.
            CentralStartPaymentLs = CreatorClass.CreatorStack(fsp, "HFE,VFE", "ListInto_Background");

            // Account header block on the input step. lbWellLs and lbLs are filled in
            // getWellcomeDataOk and getDataLsOk.
            slInfo = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = new Thickness(20, 0, 0, 0),
                Children = {
                    lbWellLs,
                    lbLs,
                    lbInfo
                }
            },
            "HS");

            // The debt row stays hidden until getDataLsOk finds a non-empty v_dolg.
            slDolg = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                Children = {
                    lbDolg,
                    lbDolgPeriod
                },
                IsVisible = false
            },
            "HS");

            // Empty containers; getDataLsOk clears them and adds a new counter editor or period
            // editor when the server returns data.
            slCounters = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = new Thickness(10, 0, 0, 0),
                IsVisible = false
            },
            "HFE");
            slPeriod = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                IsVisible = false
            },
            "HFE");

            // Step 2 panel, hidden at start, with a scroll view holding account info, debt,
            // counters, period and the amount block. The trailing 100-high spacer leaves room
            // under the last field.
            StackLayout fi = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                IsVisible = false,
                Children =
                {
                    new StandartScrollView{
                        // Each inner stack is passed through CreatorStack via Invoke to get its
                        // fill option and background.
                        Content = new StackLayout
                        {
                            Margin = 0,
                            Padding = 0,
                            Spacing = 0,
                            Children =
                            {
                                CreatorClass.CreatorMaterialStack(new StackLayout
                                {
                                    Spacing = 0,
                                    Padding = 0,
                                    Margin = 0,
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            Margin = 0,
                                            Padding = new Thickness(10,0,10,0),
                                            Spacing = 0,
                                            Children =
                                            {
                                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                                                slInfo,
                                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                                                slDolg,
                                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                                                slCounters,
                                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                                                slPeriod,
                                                CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE")
                                            }
                                        }.Invoke(x => { x = CreatorClass.CreatorStack(x, "HFE", "List_Background"); return x; } ),

                                        new StackLayout
                                        {
                                            Margin = 0,
                                            Padding = new Thickness(10,0,10,0),
                                            Spacing = 0,
                                            Children =
                                            {
                                                new StackLayout{ HeightRequest = 10},
                                                CreatorClass.CreatorLabel(new Label{ Padding = new Thickness(10,0,0,0) }, "HTS,FB", "CentralPanel_Text", "60", null, null, "PaymentAmount"),
                                                slAmount,
                                                CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false),
                                                new StackLayout{ HeightRequest = 20}
                                            }
                                        }.Invoke(x => { x = CreatorClass.CreatorStack(x, "HFE", "List_Background"); return x; }),
                                        new StackLayout{ HeightRequest = 10}
                                    }
                                }, "List_Background"),
                                new StackLayout{ HeightRequest = 100}
                            }
                        }.Invoke(x => { x = CreatorClass.CreatorStack(x, "HFE"); return x; } )
                    }
                }
            };
            // Shown by getDataLsOk and hidden again by GetPaymentLsFeeOk.
            CentralInputPaymentLs = CreatorClass.CreatorStack(fi, "HFE", "ListInto_Background");

            FixedWellcomeLs = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60");
            FixedLs = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "80");
            FixedAmount = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "80");
            FixedFee = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60");
            FixedMes1 = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "50");
            FixedMes2 = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_IconError", "60");

            // On the approve panel, this button opens the schedule step through
            // OnButStartSchedule. SetScheduleData hides it because the schedule-only flow has its
            // own Next panel.
            btnToSchdule = new StandartActiveButton("*BtnPayment_ToSchedule", "70", OnButStartSchedule);

            StackLayout fv = new StackLayout
            {
                IsVisible = false,
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        Margin = 0,
                        Padding = new Thickness(30,0,30,0),
                        Spacing = 0,
                        Children =
                        {
                            FixedWellcomeLs,
                            FixedLs,
                            CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60", null, null, "PaymentAmount"),
                            FixedAmount,
                            CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60", null, null, "PaymentAmountFee"),
                            FixedFee,
                            CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                            FixedMes1,
                            CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                            FixedMes2,
                            CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10}, "HFE"),
                            btnToSchdule
                        }
                    }.Invoke(x => { x = CreatorClass.CreatorStack(x, "HFE,VSE", "ListInto_Background"); return x; } )
                }
            };

            // Step 3 panel, read-only: account, amount, fee and the two server messages, all
            // filled by GetPaymentLsFeeOk.
            CentralApproveLs = CreatorClass.CreatorStack(fv, "HFE,VFE", "ListInto_Background");

            // Schedule editor. It gets the page's popup and shadow stacks so its own pickers can
            // open in them.
            contentTypeSchedule = new SprScheduleView();
            // Schedule editor setup as above.
            contentTypeSchedule.SetStackPopUp(SlPopupPage, SlPopupShadowPage);

            StackLayout scTypeSc = new StackLayout
            {
                Spacing = 0,
                Padding = 10,
                Margin = 0,
                IsVisible = false,
                Children = {
                    contentTypeSchedule,
                }
            };
            // Step 4 panel, hidden until OnButStartSchedule.
            slTypeSchedule = CreatorClass.CreatorStack(scTypeSc, "HFE,VFE");

            StackLayout slEx = new StackLayout
            {
                Margin = 0,
                Spacing = 0,
                Padding = new Thickness(10, 0, 10, 0),
                Children =
                {
                    CentralStartPaymentLs,
                    CentralInputPaymentLs,
                    CentralApproveLs,
                    slTypeSchedule
                }
            };
            // All four step panels share one vertical stack, so only the visible ones take space.
            CentralLs = CreatorClass.CreatorStack(slEx, "HFE,VFE", "ListInto_Background");

            StGrMain.Children.Add(CentralLs, 0, 3);

            // All five button panels occupy the same cell. Visibility decides which one receives
            // taps.
            StGrMain.Children.Add(stBottomPanel, 0, 4);
            StGrMain.Children.Add(stNextPanel, 0, 4);
            StGrMain.Children.Add(stSavePanel, 0, 4);
            StGrMain.Children.Add(stNextSchedulePanel, 0, 4);
            StGrMain.Children.Add(stSaveSchedulePanel, 0, 4);

            // The overlays are added last so they draw above every other child, and each spans all
            // six rows to cover the page.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 6);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 6);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 6);

            // The out identifiers are discarded; the same locals are reused for both calls.
            string vCardIdss = "";
            string vAccIdss = "";
            string vDevIdss = "";
            // Both source lists are filled with the same arguments, so they start with the same
            // items.
            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out vCardIdss, out vAccIdss, out vDevIdss, "980");
            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputSource2ItemCollection, "0", out vCardIdss, out vAccIdss, out vDevIdss, "980");
            // выбранная по умолчанию карта
            if (inputSourceItemCollection.Count > 0)
            {
                // The first source becomes the default. If the list is empty, pcurrsourceitem
                // stays null and the current-source block keeps its initial visibility.
                pcurrsourceitem = inputSourceItemCollection[0];

                // Setting the context to null first makes the bindings refresh even when the same
                // object is assigned again. The same pattern is used at every rebinding below.
                this.StackLayoutCurrentSource.BindingContext = null;
                this.StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
                this.StackLayoutCurrentSource.IsVisible = true;
            }
            // Guarded separately because the list may be empty.
            if (pcurrsourceitem != null)
            {
                CurrAmount.Text = pcurrsourceitem.currencyiso;
            }
            // параметры периодичности платежа по графику
            contentTypeSchedule.SetScheduleDataParams(vElementschedule, vNday, vDatefinishschedule, vExecschedulenow, vExecschedulecredit, inputSource2ItemCollection, pitemsource2);

            // The schedule editor starts with the empty field defaults and no second source.
            this.BindingContext = this;

            // Popup views must exist before any handler shows a dialog in SlPopupPage.
            SetPopupData();
        }
        /// <summary>
        /// Creates the popup views and adds them to the popup containers. Calling it again would
        /// add a second set of children.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            SpView = new SprSelectView();
            SrView = new SourcePaymentView();

            // Views are added in this order; later children draw above earlier ones in the popup
            // stack.
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            // Only WpViewAfter goes into the static wait layer that ShowStaticWaitPage and
            // OnAppearing toggle.
            SlPopupWaitPage.Children.Add(WpViewAfter);
            SlPopupPage.Children.Add(SpView);
            SlPopupPage.Children.Add(SrView);

            // Expose the containers for outside access.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }
        /// <summary>
        /// Back button logic that undoes one level at a time: an open popup first, then the
        /// schedule step, then the approve step. Otherwise the page leaves the navigation stack.
        /// From the input step (CentralInputPaymentLs) there is no branch, so back closes the page.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            // Ignore back while another handler holds isActive.
            if (isActive == true) return;
            // Popup branch; isActive is held only for the clearStackPopup call.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                // Если открыто системное меню закрываем его
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // From the schedule step, return to the approve step and restore whichever button
            // panel that step uses in the current mode.
            if (slTypeSchedule.IsVisible)
            {
                slTypeSchedule.IsVisible = false;
                stSaveSchedulePanel.IsVisible = false;
                CentralApproveLs.IsVisible = true;
                // Same mode choice as in GetPaymentLsFeeOk.
                if (IsOnlySchedule)
                    stNextSchedulePanel.IsVisible = true;
                else
                    stSavePanel.IsVisible = true;
                return;
            }
            // From the approve step, go straight back to step 1 and skip the input step.
            // ReturnSourceStyle puts the source selector back into "select" mode.
            if (CentralApproveLs.IsVisible)
            {
                // Source selector reset as described above.
                ReturnSourceStyle();

                CentralApproveLs.IsVisible = false;
                if (IsOnlySchedule)
                    stNextSchedulePanel.IsVisible = false;
                else
                    stSavePanel.IsVisible = false;

                stBottomPanel.IsVisible = true;

                CentralStartPaymentLs.IsVisible = true;
                return;
            }

            // вернуться на предыдущий активный экран
            isActive = true;
            // No step left to undo, so close the page.
            Navigation.RemovePage(this);
            isActive = false;
        }
        // Явный ввод Суммы в Платеж (Разделители групп разрядов)
        private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            // Reformats the entry through StrToMoneyStr. The Text setter is called only when the
            // text actually changes, because setting it raises TextChanged again; an unconditional
            // set would recurse.
            var entry = (Entry)sender;
            // Formatting step for the new text.
            var strnew = CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            // Comparison that prevents the recursion.
            if (entry.Text != strnew)
            {
                entry.Text = strnew;
            }
        }
        // кнопка перехода в меню
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            // Opens the main menu popup under the isActive guard.
            if (isActive == true) return;
            isActive = true;
            // Menu popup call.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        // параметры запуска страницы оплаты
        public void SetStartData(string ls, string amount, string addressid, string sid, string eid)
        {
            // Values stored here are copied into the entries by OnAppearing on first appearance.
            // vServiceid and vElementserviceid are sent with every server request on the page.
            vLs = ls;
            vAmount = amount;
            vAddressId = addressid;
            vServiceid = sid;
            vElementserviceid = eid;
        }

        // параметры создания графика платежа
        public void SetScheduleData(OperationItemClass pcurroper)
        {
            // Turns the page into schedule-only mode. vIsSchedule is set to "1" here, but
            // OnApproveSchedulePaymentLs sets it again before sending.
            IsOnlySchedule = true;
            vIsSchedule = "1";
            btnToSchdule.IsVisible = false;

            // Looks up the existing operation's second source in inputSource2ItemCollection. A
            // match is either by id or by account number plus currency. The loop does not break,
            // so the last match wins, and with no match the editor gets null.
            InputSourceItemClass pcurrsource2 = null;
            if (pcurroper != null)
            {
                vScheduleIdOld = pcurroper.id;
                // Loop over the second-source list.
                for (int i = 0; i < inputSource2ItemCollection.Count; i++)
                {
                    // Match test, by id or by number and currency.
                    if ((pcurroper.schedule_id2 == inputSource2ItemCollection[i].idsource)    // если есть такой идентификатор карты В и счета В
                        || (pcurroper.schedule_acc2 == inputSource2ItemCollection[i].numbersource && pcurroper.schedule_curr2 == inputSource2ItemCollection[i].currency)
                        ) // или если есть такой счет и валюта счета
                    {
                        pcurrsource2 = inputSource2ItemCollection[i];
                    }
                }
            }
            // With an operation, its schedule id, day, finish date and credit flag prefill the
            // editor, and "execute now" is forced to "0". Without one, the editor gets empty
            // values.
            if (pcurroper != null)
                contentTypeSchedule.SetScheduleDataParams(pcurroper.schedule_id, pcurroper.schedule_nday, pcurroper.schedule_datefinish, "0", pcurroper.schedule_enablecrd, inputSource2ItemCollection, pcurrsource2);
            else
                contentTypeSchedule.SetScheduleDataParams("", "", "", "0", "0", inputSource2ItemCollection, pcurrsource2);
        }

        // Установка Карты в Form По входящему параметру
        // Вызывается слета при инициализации вызывающей формы
        public void SetCardData(Cards.Data.CardItemClass crd)
        {
            // Selects the source whose idsource equals the card id. The rebinding is posted to the
            // main thread so it runs safely when called from another thread. If nothing matches,
            // pcurrsourceitem keeps its previous value, and with several matches the last one
            // wins.
            cardItemSelected = crd;

            if (cardItemSelected != null)
            {
                // заполняем данные если совпали
                for (int i = 0; i < inputSourceItemCollection.Count; i++)
                {
                    // Id comparison for the match.
                    if (cardItemSelected.id == inputSourceItemCollection[i].idsource)
                    {
                        pcurrsourceitem = inputSourceItemCollection[i];

                        // Rebinding posted to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.StackLayoutCurrentSource.BindingContext = null;
                            this.StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Source selection is allowed only on step 1, so the source cannot change after account
        /// details were loaded for it. Exceptions from the dialog are swallowed so isActive is
        /// always released.
        /// </summary>
        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            // Step 1 check.
            if (CentralStartPaymentLs.IsVisible == false)
                return;
            if (isActive == true) return;
            isActive = true;
            try
            {
                // SetSelectedData runs as the dialog's callback and reads
                // App.RootPg.DialogModalSourceItemSelected.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            isActive = false;
        }
        /// <summary>
        /// Clears the shared selection and reuses SetSelectedData, which then sets pcurrsourceitem
        /// to null and hides the current-source block.
        /// </summary>
        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;
            // Shared selection cleared.
            App.RootPg.DialogModalSourceItemSelected = null;
            isActive = false;
            // Called after isActive is released, so the UI update does not depend on the guard.
            SetSelectedData();
        }
        /// <summary>
        /// Copies the dialog result from App.RootPg into pcurrsourceitem. A null result hides the
        /// current-source block.
        /// </summary>
        public void SetSelectedData()
        {
            // Null-result branch.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pcurrsourceitem = null;

                StackLayoutCurrentSource.IsVisible = false;
            }
            else
            {
                pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;

                this.StackLayoutCurrentSource.BindingContext = null;
                this.StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
                this.StackLayoutCurrentSource.IsVisible = true;
            }
        }
        /// <summary>
        /// Step 1 Next: needs a source and a non-empty account number. It then runs getDataLs under
        /// the wait dialog, with getDataLsOk as the follow-up.
        /// </summary>
        private async void OnStartPaymentLs(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;
            // проверки
            if (pcurrsourceitem == null)
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Strips every newline, carriage return and space, not only the outer ones. For
            // example, " 12 34\n" becomes "1234".
            vLs = "";
            try
            {
                // A null entry text makes Replace throw; the catch turns that into an empty
                // string, which the check below rejects.
                vLs = entLs.Text.Replace("\n", "").Replace("\r", "").Replace(" ", "").Trim();
            }
            catch
            {
                vLs = "";
            }
            // Rejects an empty account number.
            if (string.IsNullOrEmpty(vLs))
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecAccountBad"), "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // getDataLs sends the source's device id with the lookup.
            vDeviceId = pcurrsourceitem.deviceid;

            // isActive stays set until the wait dialog finishes.
            await App.RootPg.showWaitAsync2(getDataLs, getDataLsOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        private async void OnFeePaymentLs(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;
            // проверки
            if (pcurrsourceitem == null)
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if (string.IsNullOrEmpty(vLs))
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecAccountBad"), "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // StrToMoneyIntStr converts the formatted entry text into the string sent to the
            // server. Both "" and "0" count as no amount.
            vAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text);
            // No-amount check.
            if (vAmount == "" || vAmount == "0")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferNotAmount"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Fee request runs under the wait dialog, with GetPaymentLsFeeOk as the follow-up.
            await App.RootPg.showWaitAsync2(GetPaymentLsFee, GetPaymentLsFeeOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        // запрос данных
        private void GetPaymentLsFee()
        {
            // Fee request. createPaymentLs is not called here. The out parameters overwrite vFee,
            // vMes1 and vMes2, which GetPaymentLsFeeOk then shows.
            string vResult = "";
            string vError = "";
            string vErrorServer = "";
            // vFee is reset before the request.
            vFee = "0";

            // Получим комиссию
            PaymentOnceClass.getPaymentLsFee(vServiceid, vElementserviceid, pcurrsourceitem.deviceid, vLs, vAmount, out vResult, out vError, out vErrorServer, out vFee, out vMes1, out vMes2);
            // Records the result with App.RootPg. On anything other than OK, the joined client and
            // server error text goes to SetWaitPageError. The same pattern is used by every
            // request method here.
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError((vError + vErrorServer));
                return;
            }
        }
        private void GetPaymentLsFeeOk()
        {
            // The amount shown is the formatted entry text, not the server-side vAmount.
            FixedLs.Text = vLs;
            FixedAmount.Text = CommUtilsClass.StrToMoneyStr(entAmount.Text);
            FixedFee.Text = CommUtilsClass.StrToMoneyStr(vFee);
            FixedMes1.Text = vMes1;
            FixedMes2.Text = vMes2;

            // Move from the input step to the approve step.
            CentralInputPaymentLs.IsVisible = false;
            stNextPanel.IsVisible = false;

            CentralApproveLs.IsVisible = true;
            // Schedule-only mode shows the Next-to-schedule panel; otherwise the basket and
            // pay-now panel appears.
            if (IsOnlySchedule)
                stNextSchedulePanel.IsVisible = true;
            else
                stSavePanel.IsVisible = true; 

        }
        // Платеж,Формируется шаблон платежа и выполняется платеж
        private async void OnApprovePaymentLs(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;

            // Reads the user's counter and period edits before sending. The period is rebuilt as
            // "style;value" from the style character kept in getDataLsOk.
            if (slCounters.IsVisible)
                v_counters = inCountFamily.GetValue();
            if (slPeriod.IsVisible)
                v_period = v_style_period + ";" + inDateInterval.GetValue();

            // A basket payment: not a schedule and not executed now.
            vIsSchedule = "0";
            IsPaymentNow = false;
            // Вызываем запрос в диалоговом режиме с ожиданием
            await App.RootPg.showWaitAsync2(ApprovePaymentLs, ApprovePaymentLsOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        // Платеж,Платеж сразу сразу 
        private async void OnApproveExecPaymentLs(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;

            if (slCounters.IsVisible)
                v_counters = inCountFamily.GetValue();
            if (slPeriod.IsVisible)
                v_period = v_style_period + ";" + inDateInterval.GetValue();

            // Same request as OnApprovePaymentLs, but ApprovePaymentLs will also execute the
            // created payment.
            IsPaymentNow = true;
            vIsSchedule = "0";
            // Вызываем запрос в диалоговом режиме с ожиданием
            await App.RootPg.showWaitAsync2(ApprovePaymentLs, ApprovePaymentLsOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        // запрос данных
        private void ApprovePaymentLs()
        {
            // Creates the payment, and for pay-now also executes it. The source goes into vCardId
            // when typesource is "card" and into vAccountId for any other type; the other field is
            // sent empty.
            string vResult = "";

            string vError = "";
            string vErrorServer = "";
            // A one-off payment must not carry schedule settings left from an earlier attempt, so
            // they are cleared, including vScheduleIdOld.
            if (vIsSchedule == "0")
                ClearScheduleData();
            vFee = "0";
            // Device id taken from the current source.
            vDeviceId = pcurrsourceitem.deviceid;
            // Card versus other source type.
            if (pcurrsourceitem.typesource == "card")
            {
                vCardId = pcurrsourceitem.idsource;
                vAccountId = "";
            }
            else
            {
                vCardId = "";
                vAccountId = pcurrsourceitem.idsource;
            }
            // для графика
            vCardId2 = "";
            // Second-source fields are cleared every time and are filled only when pitemsource2 is
            // set.
            vAccountId2 = "";
            vDeviceId2 = "";
            // Выбранные источники
            if (pitemsource2 != null)
            {
                // Same card or account split as the main source.
                vDeviceId2 = pitemsource2.deviceid;
                if (pitemsource2.typesource == "card")
                {
                    vCardId2 = pitemsource2.idsource;
                    vAccountId2 = "";
                }
                else
                {
                    vCardId2 = "";
                    vAccountId2 = pitemsource2.idsource;
                }
            }

            // One call sends the payment and all schedule fields. On success the new id comes back
            // in vId.
            PaymentOnceClass.createPaymentLs(vCardId, vAccountId, vAddressId, vLs, vDeviceId, vAmount, vServiceid, vElementserviceid,
                v_period, v_counters, v_dolg, v_datedolg, v_struct_amount, v_receiver, v_info, v_tagsout,
                vCardId2, vAccountId2, vDeviceId2, vIsSchedule, vElementschedule, vNday, vExecschedulenow, vDatefinishschedule, vExecschedulecredit, vScheduleIdOld, out vResult, out vError, out vErrorServer, out vId);

            // Stops here on failure; the pay-now step is then skipped.
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError((vError + vErrorServer));
                return;
            }

           
            // выполняем если нужно
            if (IsPaymentNow)
            {
                // Out variables reset before the basket execution call.
                vResult = "";
                vError = "";
                vErrorServer = "";
                vCount = "0";
                vCountApp = "0";

                // Executes the created payment by its id.
                DalroNo.BasketClass.BasketExec(basketItemCollection, vId, out vResult, out vError, out vErrorServer, out vCount, out vCountApp);
                App.RootPg.SetRequestResult(vResult);
                // Failure check for the execution call.
                if (vResult != "OK")
                {
                    App.RootPg.SetWaitPageError((vError + vErrorServer));
                    return;
                }

                // проверим есть ли записи исполнены, если нет значит имело место ошибка
                if (vCountApp == "0" && vCount == "0")
                {
                    // An OK result with both counts "0" means nothing was executed, so the request
                    // is turned into an error with a localized message.
                    vResult = "ERROR";
                    App.RootPg.SetRequestResult(vResult);
                    App.RootPg.SetWaitPageError(LocalesClass.GetMessage("PaymentNotExec"));
                    return;
                }
            }
        }
        // успешное заверешние запроса
        private async void ApprovePaymentLsOk()
        {
            // Success message; closing it calls ClosePage. Afterwards the account number is saved
            // through SkSaveCredentialCard, and any failure there is ignored.
            if (vIsSchedule == "1")
                App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("SchedulePaymentGood"), "", LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);
            else
                App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("PaymentCreateNowOk"), "", LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);
            // Save step with errors ignored.
            try
            {
                // Saves the account number.
                await DalroNo.CommUtilsClass.SkSaveCredentialCard(vLs);
            }
            catch { }
        }
        // Платеж,Формируется шаблон платежа
        private async void OnApproveSchedulePaymentLs(object sender, EventArgs e)
        {
            // Schedule save: reads the editor values and validates them before sending.
            if (isActive == true) return;
            isActive = true;

            // The payment is not executed now.
            IsPaymentNow = false;
            vIsSchedule = "1";
            // Also reads pitemsource2, which ApprovePaymentLs turns into the second-source fields.
            contentTypeSchedule.GetScheduleDataParams(out vElementschedule, out vNday, out vDatefinishschedule, out vExecschedulenow, out vExecschedulecredit, out pitemsource2);
            // An empty schedule type is rejected.
            if (vElementschedule == "")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError6"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // A day value is kept only for types "4" and "9" and is cleared for the rest. Types
            // "4" and "9" require it: "4" with an empty vNday stops with DepositCreateError7, and
            // "2" with vNday "15" is sent with vNday "".
            if ((vElementschedule != "4") && (vElementschedule != "9"))
                vNday = "";
            // Day-value requirement check.
            if (((vElementschedule == "4") || (vElementschedule == "9")) && (vNday == ""))
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError7"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Counter and period edits are read the same way as in the other approve handlers.
            if (slCounters.IsVisible)
                v_counters = inCountFamily.GetValue();
            if (slPeriod.IsVisible)
                v_period = v_style_period + ";" + inDateInterval.GetValue();
            // Вызываем запрос в диалоговом режиме с ожиданием
            await App.RootPg.showWaitAsync2(ApprovePaymentLs, ApprovePaymentLsOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        // Платеж,Параметры периодичности
        private void OnButStartSchedule(object sender, EventArgs e)
        {
            // Switches from the approve step to the schedule step and hides both approve panels,
            // whichever mode is active.
            if (isActive == true) return;
            isActive = true;

            // Approve panels hidden.
            CentralApproveLs.IsVisible = false;
            stSavePanel.IsVisible = false;
            stNextSchedulePanel.IsVisible = false;

            // Schedule step shown.
            stSaveSchedulePanel.IsVisible = true;
            slTypeSchedule.IsVisible = true;

            isActive = false;
        }
        // очистка параметров регулярного платежа
        private void ClearScheduleData()
        {
            // Resets every schedule parameter to the same values the fields start with.
            vElementschedule = "";
            vNday = "";
            vExecschedulenow = "0";
            vExecschedulecredit = "0";
            vDatefinishschedule = "";
            // старый идентификатор обновления очищается успешно в случае создания шаблона
            vScheduleIdOld = "";
        }
        // сброс источника в режим выбора до операции приостанова оплаты
        private void ReturnSourceStyle()
        {
            // Puts the source selector back into "select" mode, undoing the "selected" style set
            // in getDataLsOk.
            SlSourceData.SetStyleSource("select");
            stSavePanel.IsVisible = false;
            stBottomPanel.IsVisible = true;
        }

        /// <summary>
        /// Shows or hides the static wait layer that covers the whole grid.
        /// </summary>
        public void ShowStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = true;
        }
        public void ClearStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = false;
        }
        /// <summary>
        /// Runs once thanks to IsAppearing. It copies the SetStartData values into the entries
        /// under the static wait layer, with short delays around the work.
        /// </summary>
        protected override async void OnAppearing()
        {
            // После загрузки формы
            base.OnAppearing();
            // First-appearance guard.
            if (IsAppearing == true) return;
            IsAppearing = true;
            // Показ режима ожидания статической страницей поверх
            SlPopupWaitPage.IsVisible = true;
            // The delay lets the wait layer render before the entries change.
            await Task.Delay(100);

            try
            {
                // vLs stays null until SetStartData runs, so the entry is left untouched without
                // it.
                if (vLs != null)
                {
                    entLs.Text = vLs;
                }
            }
            catch { }
            try
            {
                // An empty amount leaves the initial "0". A non-empty one passes through
                // InputSummaTextChanged for formatting.
                if (vAmount != null && vAmount != "")
                {
                    entAmount.Text = vAmount;
                }
            }
            catch { }

            // Очистка режима ожидания статической страницей поверх
            SlPopupWaitPage.IsVisible = false;
            // Short delay after hiding the wait layer.
            await Task.Delay(100);
        }

        // Закрыть страницу
        private void ClosePage()
        {
            // Used as the callback of the success message.
            Navigation.RemovePage(this);
        }

        // Запрос данных Приветствия
        public void getWellcomeData()
        {
            // Loads the page title, the prompt and the example text for the service.
            // getWellcomeDataOk copies them into the header and labels.
            string vResult = "";
            string vError = "";
            string vErrorServer = "";
            // Welcome data request.
            PaymentOnceClass.getWellcomePaymentLs(vServiceid, vElementserviceid,
                out vResult, out vError, out vErrorServer, out v_well_come, out v_well_example, out v_well_name);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError((vError + vErrorServer));
                return;
            }
        }
        public void getWellcomeDataOk()
        {
            // The prompt is shown on all three steps.
            StSlNavigatePanel.SetHeaderText(v_well_name);
            lbWellCome.Text = v_well_come;
            lbWellLs.Text = v_well_come;
            FixedWellcomeLs.Text = v_well_come;
            // Example label.
            lbWellComeExample.Text = LocalesClass.GetMessage("ReestrationExample") + v_well_example;
        }
        // Запрос данных
        public void getDataLs()
        {
            string vResult = "";
            string vError = "";
            string vErrorServer = "";
            // vLs is passed in and also received back as an out value, so the server's version
            // replaces what the user typed. The other out values fill the v_* fields that
            // getDataLsOk and createPaymentLs use.
            PaymentOnceClass.getPaymentLs(vServiceid, vElementserviceid, vLs, vDeviceId, out vResult, out vError, out vErrorServer, out vLs,
                 out v_struct_amount, out v_struct_period, out v_info, out v_counters, out v_dolg, out v_datedolg, out v_receiver, out v_tagsout, out v_minmaxamount);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError((vError + vErrorServer));
                return;
            }
        }
        public void getDataLsOk()
        {
            // Переход и установка элементов вывода
            FixedLs.Text = entLs.Text;
            // The labels show the raw entry text, not the cleaned vLs.
            lbLs.Text = entLs.Text;

            // Выбранный источник переводит в стиль selected
            SlSourceData.SetStyleSource("selected");

            // Both bindings are reset to the current source so the selected style shows the right
            // item.
            SlSourceData.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = null;
            SlSourceData.BindingContext = pcurrsourceitem;
            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;

            // Выводим счетчики
            slCounters.IsVisible = false;
            // Removes the editor from any earlier lookup, so repeated lookups do not stack
            // editors. A new editor is built only when counters came back.
            slCounters.Children.Clear();
            if (v_counters != null && v_counters != "")
            {
                // Counter editor setup.
                string vStyle = "counter pragma=FMCNT";
                inCountFamily = new InputCounterFamilyMainView();
                inCountFamily.ElementName = "CN";
                inCountFamily.ElementPrompt = LocalesClass.GetMessage("PaymentFieldInputData");
                inCountFamily.ElementStyle = vStyle;
                // The editor starts from the server's counter string, and OnApprovePaymentLs reads
                // it back through GetValue.
                inCountFamily.SetValue(v_counters);

                slCounters.Children.Add(inCountFamily);
                slCounters.IsVisible = true;
            }
            // Выводим период
            slPeriod.IsVisible = false;
            // Same rebuild pattern for the period editor.
            slPeriod.Children.Clear();
            if (v_struct_period != null && v_struct_period != "")
            {
                // Period editor style.
                string vStyle = "pragma=DMY+Dots";
                // The first character is the style and the value starts at index 2, so the string
                // needs at least two characters. For example, "3;X" gives style "3", a read-only
                // editor and the value "X".
                v_style_period = v_struct_period.Substring(0, 1);
                // Style "3" makes the period read-only.
                if (v_style_period == "3") vStyle += "+ReadOnly";
                inDateInterval = new InputDateIntervalView();
                inDateInterval.ElementName = "PR";
                inDateInterval.ElementPrompt = LocalesClass.GetMessage("PaymentDatePeriod");
                inDateInterval.ElementStyle = vStyle;
                // Editor value taken from index 2 onward.
                inDateInterval.SetValue(v_struct_period.Substring(2));

                slPeriod.Children.Add(inDateInterval);
                slPeriod.IsVisible = true;
            }
            // Выводим долг
            lbDolg.Text = "";
            // Debt row reset before checking.
            slDolg.IsVisible = false;
            if (v_dolg != null && v_dolg != "")
            {
                // Uses the second ';'-separated part as the amount, so v_dolg must contain at
                // least one ';'. For example, "X;1500" shows 1500 formatted with the source
                // currency and puts "1500" in the amount entry.
                string[] v_masdolg = v_dolg.Split(';');
                // Debt text built with the source currency.
                lbDolg.Text = LocalesClass.GetMessage("PaymentFieldDataDolg") + " " + MoneyIntStrToMoneyStr(v_masdolg[1]) + " " + pcurrsourceitem.currencyiso;
                // A zero debt leaves the amount entry unchanged.
                if (v_masdolg[1] != "0")
                    entAmount.Text = v_masdolg[1];
                if (v_datedolg != null && v_datedolg != "")
                {
                    // The date is appended after a fixed Russian preposition, not a localized
                    // string.
                    lbDolg.Text += " на " + v_datedolg;
                }
                // показываем долг
                slDolg.IsVisible = true;
            }

            // Центральная панель для вывода
            CentralStartPaymentLs.IsVisible = false;
            // Нижняя панель для вывода
            stBottomPanel.IsVisible = false;
            // Платеж,Параметры платежа
            CentralInputPaymentLs.IsVisible = true;
            // Move from step 1 to the input step. Next now calls OnFeePaymentLs.
            stNextPanel.IsVisible = true;
        }

    }

}
