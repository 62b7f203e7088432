/*
 * Runs a multi-step screen for adding money to an existing deposit, either at once or as a
 * scheduled transfer. SetDepositIdData is the entry point: it copies the chosen deposit into
 * fields and labels, loads payment sources in the deposit's currency and preselects the first one.
 * Row 4 of the main grid holds three panels (amount entry, schedule setup and code confirmation)
 * that are swapped by toggling IsVisible, and each has its own bottom button bar in row 5. Button
 * handlers check the input, then run server calls through App.RootPg wait dialogs, passing worker
 * and follow-up methods as callbacks. The shared isActive flag blocks overlapping taps, and
 * results such as vIdApprove, vPayId and vFee are kept in fields that later steps read.
 */
using Xamarin.Forms;
using System;

using System.Collections.ObjectModel;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Globalization;

using NordaLia;
using DalroNo;

namespace ValsaTo
{
    /// <summary>
    /// State lives in public string fields that the steps hand to each other: the vd fields
    /// describe the target deposit, the v fields the selected payment source, and the schedule
    /// fields the options read back from contentTypeSchedule.
    /// </summary>
    public class DepositAddPage : ContentPage
    {
        /// <summary>
        /// Read-only view of isSourceSelected for binding. No change notification is raised, so
        /// OnButStartConfirmClicked resets the binding contexts to make bound views read it again.
        /// </summary>
        public bool isSourceSelected_isvisible
        {
            get { return isSourceSelected; }
        }
        /// <summary>
        /// Inverse of isSourceSelected, so one view can show before the source is locked and
        /// another after.
        /// </summary>
        public bool isSourceNotSelected_isvisible
        {
            get { return !isSourceSelected; }
        }

        /// <summary>
        /// Index into inputSourceItemCollection of the chosen source. The value -1 means none, and
        /// ReturnInputItemSource ignores negative values.
        /// </summary>
        public int vIdRowSource;
        /// <summary>
        /// Stays empty until a source is chosen, and OnButStartConfirmClicked stops without a
        /// message while it is empty.
        /// </summary>
        public string vTypeSource;
        public string vIdSource;
        public string vNumberSource;
        public string vNameSource;
        public string vNameSourceFull;
        public string vCurrency;
        /// <summary>
        /// Compared with vdCurrencyISO before a top-up starts; a mismatch shows DepositCreateError2
        /// and stops the step.
        /// </summary>
        public string vCurrencyISO;
        public string vDeviceId;
        public string vSession;
        /// <summary>
        /// Fee string filled by the fee requests. It is shown in the closing message after
        /// MoneyIntStrToMoneyStr formats it.
        /// </summary>
        public string vFee;
        /// <summary>
        /// Amount sent in every request, taken from StrToMoneyIntStr of the entry text. An empty
        /// result is replaced by "0".
        /// </summary>
        public string vdAmount;
        public string errcreate;
        /// <summary>
        /// Approval id returned by DepositAdd and sent back with the entered code in approveDeposit
        /// and reloadSmsDeposit. It is cleared at the start of each confirm attempt.
        /// </summary>
        public string vIdApprove;

        public string vdDepositId;
        public string vdCurrencyISO;
        /// <summary>
        /// Bounds for the added amount as integer strings. SetDepositIdData divides the minimum by
        /// 100 to prefill the entry, and OnButStartConfirmClicked divides both bounds by 100 before
        /// the range check.
        /// </summary>
        public string vdAmountAddmin;
        public string vdAmountAddmax;
        public string vdAccount;
        public string vdDest;
        public string vdEndDate;
        /// <summary>
        /// Set by DepositAdd. The value "1" makes execAddDepositToOk close the page instead of
        /// showing the code panel.
        /// </summary>
        public string vNotSms;
        public int countReloadSms;
        /// <summary>
        /// Re-entry guard shared by all handlers. Each handler returns early while it is true and
        /// sets it before doing work, so a second tap during an await or an open dialog is ignored.
        /// </summary>
        public bool isActive;
        /// <summary>
        /// Decimal separator of the current culture, read once in the constructor.
        /// </summary>
        public string sp;

        public ObservableCollection<SprItemClass> typeScheduleItemCollection;
        public ObservableCollection<SprItemClass> NdayMonthItemCollection;
        public ObservableCollection<SprItemClass> NdayWeekItemCollection;

        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        SprSelectView SpView;
        SourcePaymentView SrView;

        /// <summary>
        /// Source preselected by LoadSourcePayment or picked in the dialog. ReturnInputItemSource
        /// copies its fields into the v fields.
        /// </summary>
        public InputSourceItemClass pitemsource;
        /// <summary>
        /// Second source, handed to contentTypeSchedule and read back from it. Its list is
        /// inputSource2ItemCollection.
        /// </summary>
        public InputSourceItemClass pitemsource2;
        public SprItemClass pitemschedule;
        public SprItemClass pitemdayschedule;
        public SprItemClass pitemweekschedule;

        public string v2TypeSource;
        public string v2IdSource;
        public string v2NumberSource;
        public string v2NameSource;
        public string v2NameSourceFull;
        public string v2Currency;
        public string v2CurrencyISO;
        public string v2DeviceId;

        /// <summary>
        /// The value 0 selects the immediate top-up path and any other value the schedule path.
        /// Both OnButStartConfirmClicked and OnButApproveClicked branch on it, and as an int field
        /// it starts at 0.
        /// </summary>
        public int vIsSchedule;
        /// <summary>
        /// Schedule kind chosen in contentTypeSchedule. The kinds "4" and "9" are the ones that
        /// also need vNday.
        /// </summary>
        public string vElementschedule;
        public string vNday;
        /// <summary>
        /// Flags kept as strings with a default of "0". They are passed to the schedule view and to
        /// CreateTransferPaymentData.
        /// </summary>
        public string vExecschedulenow;
        public string vExecschedulecredit;
        public string vDatefinishschedule;

        public string vScheduleIdOld;
        /// <summary>
        /// Payment id returned by CreateTransferPaymentData; approveScheduleTransfer sends it back
        /// with the code.
        /// </summary>
        public string vPayId;
        public string vTemplateId;

        /// <summary>
        /// Becomes true after the first step's Next. From then on OnButSelectSourceClicked refuses
        /// to open the source dialog, which locks the source for the rest of the flow.
        /// </summary>
        public bool isSourceSelected;

        /// <summary>
        /// Pan tracking: the initial values are the first nonzero sample and the final values the
        /// latest one. All four are reset at Started and at Completed.
        /// </summary>
        double initialX;
        double finalX;
        double initialY;
        double finalY;
        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        /// <summary>
        /// Header that shows the chosen source. Its constructor hands back the inner labels through
        /// out arguments, so LoadHeaderSource can fill them directly.
        /// </summary>
        StandartItemSource SlSourceData;
        StackLayout SlFirterSource;
        StackLayout sHeaderSelectted;
        Label sHeaderSourceType;
        Label sHeaderSelectNow;
        Label sHeaderIcon;
        Label sHeaderIconClose;
        StackLayout StackLayoutCurrentSource;
        Label CurrentSourceIcon;
        Label CurrentSourceNumber;
        Label CurrentSourceRest;
        Label CurrentSourceCurrency;
        Label CurrentSourceName;

        /// <summary>
        /// Step one panel with the deposit details and the amount entry; it is the only panel
        /// visible at start.
        /// </summary>
        StackLayout slTypeDepositNext;
        Label lblCurrentDepositName;
        Label lblCurrentDepositAmount;
        Label lblCurrentDepositCurrencyiso;
        Label lblCurrentDepositExpDate;
        Label lblCurrentDepositInfo;
        Label lblCurrentDepositDocNum;
        Label lblCurrentDepositDocDate;
        Entry entAmount;
        Label lbCurrAmount;
        StackLayout slAmount;

        /// <summary>
        /// Step two panel, used only on the schedule path and hidden at start.
        /// </summary>
        StackLayout slTypeSchedule;
        public SprScheduleView contentTypeSchedule;

        /// <summary>
        /// Final panel for entering the approval code, hidden until a server step asks for a code.
        /// </summary>
        StackLayout slConfirmDeposit;
        Label lblCurrentDepositNameS;
        Label lblCurrentDepositDocNumS;
        Label lblCurrentDepositDocDateS;
        Label lblCurrentDepositAmountS;
        Label lbCurrAmountS;
        Label labApprove;
        Entry entApprove;

        /// <summary>
        /// One bottom bar per panel. The code shows and hides each bar together with its panel.
        /// </summary>
        StandartButtonBottomNext slTypeDepositNextBtn;
        StandartButtonBottomNext slTypeScheduleBtn;
        StandartButtonBottomNext slConfirmDepositBtn;

        /// <summary>
        /// Popup layers laid over the whole grid. The dialogs built in SetPopupData live inside
        /// SlPopupPage.
        /// </summary>
        StandartMainPageSlPopShadow SlPopupShadowPage;
        StandartMainPageSlPopup SlPopupPage;

        /// <summary>
        /// These lists are static, so every DepositAddPage instance shares them. LoadSourcePayment
        /// refills them for the current deposit's currency.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
        public static ObservableCollection<InputSourceItemClass> inputSource2ItemCollection = new ObservableCollection<InputSourceItemClass>();

        //============================================================================================
        public DepositAddPage()
        {

            // Every string field starts empty rather than null, so checks such as vTypeSource ==
            // "" work before any source is chosen.
            vIdRowSource = -1;
            vTypeSource = "";
            vIdSource = "";
            vNumberSource = "";
            vNameSource = "";
            vNameSourceFull = "";
            vCurrency = "";
            vCurrencyISO = "";
            vDeviceId = "";
            vSession = "";
            vFee = "";
            vdAmount = "";
            errcreate = "";
            vIdApprove = "";

            vdDepositId = "";
            vdCurrencyISO = "";
            vdAmountAddmin = "";
            vdAmountAddmax = "";
            vdAccount = "";
            vdDest = "";
            vdEndDate = "";
            // Defaults to "0", so the code step is shown unless DepositAdd reports otherwise.
            vNotSms = "0";
            sp = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

            typeScheduleItemCollection = new ObservableCollection<SprItemClass>();
            NdayMonthItemCollection = new ObservableCollection<SprItemClass>();
            NdayWeekItemCollection = new ObservableCollection<SprItemClass>();

            v2TypeSource = "";
            v2IdSource = "";
            v2NumberSource = "";
            v2NameSource = "";
            v2NameSourceFull = "";
            v2Currency = "";
            v2CurrencyISO = "";
            v2DeviceId = "";

            vElementschedule = "";
            vNday = "";
            vExecschedulenow = "0";
            vExecschedulecredit = "0";
            vDatefinishschedule = "";
            vScheduleIdOld = "";
            vPayId = "";
            vTemplateId = "";

            StSlEmptyHaeder = new StandartMainEmptyHeader();

            // Six proportional rows that sum to 100: row 0 holds navigation, row 2 the source
            // header, row 4 the step panels and row 5 the button bars, while rows 1 and 3 are
            // spacing. Row 4 gets 60 percent of the height.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,15*,1*,60*,12*", "*");
            //-------------------------------------------------------
            lblCurrentDepositName = CreatorClass.CreatorLabel(new Label(), "HS,FB,LBT", "CentralPanel_Text", "68");
            lblCurrentDepositAmount = CreatorClass.CreatorLabel(new Label(), "HS,LBN,FB", "CentralPanel_Text", "70");
            lblCurrentDepositCurrencyiso = CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "70");
            lblCurrentDepositExpDate = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "60");
            lblCurrentDepositInfo = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "50");
            lblCurrentDepositDocNum = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "52");
            lblCurrentDepositDocDate = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HS", "CentralPanel_Text", "52");

            lbCurrAmount = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 0, 10) }, "HE,VE,HTE,VTS", "CentralPanel_Text", "100");

            lblCurrentDepositNameS = CreatorClass.CreatorLabel(new Label(), "HS,FB,LBT", "CentralPanel_Text", "68");
            lblCurrentDepositDocNumS = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "52");
            lblCurrentDepositDocDateS = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HS", "CentralPanel_Text", "52");
            lblCurrentDepositAmountS = CreatorClass.CreatorLabel(new Label(), "HS,LBN,FB", "CentralPanel_Text", "100");
            lbCurrAmountS = CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "100");

            labApprove = CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "50", null, null, "DepositApproveCode");
            //-------------------------------------------------------
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // The page draws its own top panel, so the platform navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);

            Content = CreatorClass.CreatorStack(new StackLayout
            {
                Children = { StSlEmptyHaeder, StGrMain }
            }, "HFE,VFE", "ListInto_Background");

            // The back control goes to OnButRetClicked and the menu control to
            // OnButRetMainMenuClicked. The null slot gets no handler.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("DepositMustAddNowHeader"), new EventHandler(OnButRetClicked), null, new EventHandler(OnButRetMainMenuClicked));

            // The out parameters return the header's inner views, which this page updates in
            // LoadHeaderSource. A tap on the header calls OnButSelectSourceClicked.
            SlSourceData = new StandartItemSource("SourceFilterSend", out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose, out SlFirterSource, out sHeaderSelectted, out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource, new EventHandler(OnButSelectSourceClicked))
            { Margin = new Thickness(10, 0, 10, 0) };
            //-------------------------------------------------------   
            entAmount = CreatorClass.CreatorEntry(new ExtendedEntry(), "HFE,HTS", "Numeric", "120", "PaymentAmountInput", null, new EventHandler<TextChangedEventArgs>(InputSummaTextChanged));
            //-------------------------------------------------------   
            slAmount = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Margin = 0, Padding = 0, Children = { entAmount, lbCurrAmount } }, "OH");
            //-------------------------------------------------------
            slTypeDepositNext = CreatorClass.CreatorStack(
            new StackLayout()
            {
                Margin = new Thickness(10, 0, 10, 0),
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    new StandartScrollView()
                    {
                        // Summary card for the deposit, followed by the amount caption, the amount
                        // entry with its currency label, and an underline.
                        Content=CreatorClass.CreatorMaterialStack(new StackLayout()
                        {
                            Spacing=0,
                            Padding=0,
                            Margin=new Thickness(10, 0, 10, 0),
                            Children =
                            {
                                new StackLayout(){HeightRequest=10},
                                lblCurrentDepositName,
                                new StackLayout(){HeightRequest=10},
                                CreatorClass.CreatorStack(new StackLayout()
                                {
                                    Margin=0,
                                    Padding=0,
                                    Spacing=20,
                                    Children =
                                    {
                                        lblCurrentDepositAmount,
                                        lblCurrentDepositCurrencyiso
                                    }
                                }, "HFE,OH"),
                                new StackLayout(){HeightRequest=10},
                                lblCurrentDepositExpDate,
                                new StackLayout(){HeightRequest=10},
                                CreatorClass.CreatorStack(new StackLayout()
                                {
                                    Margin=0,
                                    Padding=0,
                                    Spacing=10,
                                    Children =
                                    {
                                        lblCurrentDepositDocNum,
                                        lblCurrentDepositDocDate
                                    }
                                }, "HFE,OH"),
                                new StackLayout(){HeightRequest=10},
                                CreatorClass.CreatorStack(new StackLayout()
                                {
                                    Margin=0,
                                    Padding=0,
                                    Spacing=0,
                                    Children =
                                    {
                                        CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "56", null, null, "PaymentAmount"),
                                        slAmount,
                                        CreatorClass.CreatorEntryLine(new BoxView(),null,0,null,false)
                                    }
                                }, "HFE"),
                                new StackLayout(){HeightRequest=10},
                            }
                        }, "List_Background")
                    }
                }
            }, "HFE", "ListInto_Background");
            //-------------------------------------------------------  
            contentTypeSchedule = new SprScheduleView();
            // Passes this page's popup layers so the schedule view can open its pickers on the
            // same overlay.
            contentTypeSchedule.SetStackPopUp(SlPopupPage, SlPopupShadowPage);
            //---------------------------------------
            slTypeSchedule = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0,
                Padding = 10,
                Margin = 0,
                IsVisible = false,
                Children =
                {
                    contentTypeSchedule
                }
            }, "HFE,VFE");
            //-------------------------------------------------------
            entApprove = CreatorClass.CreatorEntry(new ExtendedEntry(), "HFE,HTS", "Numeric", "70", "EnterApproveCode", null, null, new EventHandler(OnButApproveClicked));
            //-------------------------------------------------------  
            slConfirmDeposit = CreatorClass.CreatorStack(
            new StackLayout()
            {
                Margin = new Thickness(10, 20, 10, 20),
                Padding = 0,
                IsVisible = false,
                Children =
                {
                    new StandartScrollView()
                    {
                        Content=CreatorClass.CreatorMaterialStack(new StackLayout()
                        {
                            Spacing=0,
                            Padding=0,
                            Margin=new Thickness(10, 0, 10, 0),
                            Children =
                            {
                                new StackLayout(){HeightRequest=10},
                                lblCurrentDepositNameS,
                                new StackLayout(){HeightRequest=10},
                                CreatorClass.CreatorStack(new StackLayout()
                                {
                                    Margin=0,
                                    Padding=0,
                                    Spacing=0,
                                    Children =
                                    {
                                        lblCurrentDepositDocNumS,
                                        lblCurrentDepositDocDateS
                                    }
                                }, "HFE,OH"),
                                new StackLayout(){HeightRequest=10},
                                CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmount"),
                                CreatorClass.CreatorStack(new StackLayout()
                                {
                                    Margin=0,
                                    Padding=0,
                                    Spacing=20,
                                    Children =
                                    {
                                        lblCurrentDepositAmountS,
                                        lbCurrAmountS
                                    }
                                }, "HFE,OH"),
                                new StackLayout(){HeightRequest=30},
                                CreatorClass.CreatorStack(new StackLayout()
                                {
                                    Margin=0,
                                    Padding=0,
                                    Spacing=0,
                                    Children =
                                    {
                                        labApprove,
                                        entApprove,
                                        CreatorClass.CreatorEntryLine(new BoxView(),null,0,null),
                                    }
                                }, "HFE"),
                                new StackLayout(){HeightRequest=30},
                            }
                        }, "List_Background")
                    }
                }
            }, "HFE", "ListInto_Background");
            //-------------------------------------------------------  
            slTypeDepositNextBtn = new StandartButtonBottomNext("cancel", "ReturnStep", new EventHandler(OnButRetClicked), "next", "NextStep", new EventHandler(OnButStartConfirmClicked));
            // Bars for the later steps start hidden. Only one bar is visible at a time, matching
            // the visible panel in row 4.
            slTypeScheduleBtn = new StandartButtonBottomNext("cancel", "ReturnStep", new EventHandler(OnButRetClicked), "next", "NextStep", new EventHandler(OnButStartScheduleConfirmClicked)) { IsVisible = false };
            // Null is passed for the cancel parts, so this bar carries only the approve action.
            // Like the code entry's completion, that action runs OnButApproveClicked.
            slConfirmDepositBtn = new StandartButtonBottomNext(null, null, null, "exec", "ApproveAction", new EventHandler(OnButApproveClicked)) { IsVisible = false };
            slConfirmDepositBtn.setStylePanel("finish");
            //-------------------------------------------------------  
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            StGrMain.Children.Add(SlSourceData, 0, 2);

            // The three panels share row 4 and the three bars share row 5, so visibility decides
            // which pair shows.
            StGrMain.Children.Add(slTypeDepositNext, 0, 4);
            StGrMain.Children.Add(slTypeDepositNextBtn, 0, 5);

            StGrMain.Children.Add(slTypeSchedule, 0, 4);
            StGrMain.Children.Add(slTypeScheduleBtn, 0, 5);

            StGrMain.Children.Add(slConfirmDeposit, 0, 4);
            StGrMain.Children.Add(slConfirmDepositBtn, 0, 5);

            // Added last so the shadow and the popup draw on top of every row.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0); Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0); Grid.SetRowSpan(SlPopupPage, 7);

            // Binds the header views to this page so they can read the isSourceSelected
            // properties.
            SlSourceData.BindingContext = this;
            sHeaderSelectted.BindingContext = this;

            // Must run after SlPopupPage is created, because it adds the dialogs to it.
            SetPopupData();
        }

        //============================================================================================

        public void SetPopupData()
        {
            // Each page gets its own set of popup views placed inside its popup layer. App.RootPg
            // helpers receive SlPopupPage to show them.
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

        /// <summary>
        /// Fills both source lists with sources for the deposit's currnbu value, then preselects
        /// the first entry of the main list. A call counts as failed when mess or error is
        /// non-empty. The second list is loaded only if the first succeeded, and nothing is
        /// preselected when the list is empty.
        /// </summary>
        public void LoadSourcePayment(DepositItemClass pcurritem)
        {
            string resp;
            string mess;
            string error;

            SourceItemClass.DoInputSourceCurrency(inputSourceItemCollection, "0", pcurritem.currnbu, out resp, out mess, out error);
            // The | is a non-short-circuit or of two bools, so the branch runs only when both
            // messages are empty.
            if (!((mess != "") | (error != "")))
            {
                SourceItemClass.DoInputSourceCurrency(inputSource2ItemCollection, "0", pcurritem.currnbu, out resp, out mess, out error);
                if (!((mess != "") | (error != "")))
                {
                    if (inputSourceItemCollection.Count > 0)
                    {
                        // Index 0 is picked so the header shows a source without the user opening
                        // the dialog.
                        pitemsource = inputSourceItemCollection[0];
                        ReturnInputItemSource(0);
                    }                    
                }
                else
                {
                    App.RootPg.SetWaitPageError(mess + error);
                }
            }
            else
            {
                App.RootPg.SetWaitPageError(mess + error);
            }
        }

        /// <summary>
        /// Call this after construction and before any button is used, since the checks read
        /// vdAmountAddmin, vdAmountAddmax and vdCurrencyISO. It copies the deposit into fields and
        /// labels, loads the sources and seeds the schedule view.
        /// </summary>
        public void SetDepositIdData(DepositItemClass pcurritem)
        {
            vdDepositId = pcurritem.id;
            vdAmountAddmin = pcurritem.amountaddmin;
            vdAmountAddmax = pcurritem.amountaddmax;
            vdCurrencyISO = pcurritem.curriso;

            // Prefills the minimum amount. For example "150000" parses to 150000, dividing by
            // 100.00 gives 1500, and it is shown as 1500.00. int.Parse throws on an empty or
            // non-integer string.
            entAmount.Text = string.Format("{0:0.00}", Math.Round(int.Parse(vdAmountAddmin) / 100.00, 2));

            vdAccount = pcurritem.accountnum;
            vdDest = pcurritem.dest;
            // Both amount captions show the deposit's currency code.
            lbCurrAmount.Text = vdCurrencyISO;
            lbCurrAmountS.Text = vdCurrencyISO;
            //--------------------------------------------------
            lblCurrentDepositName.Text = pcurritem.name;
            lblCurrentDepositAmount.Text = pcurritem.amount;
            lblCurrentDepositCurrencyiso.Text = pcurritem.curriso;
            lblCurrentDepositExpDate.Text = pcurritem.expdate;
            lblCurrentDepositInfo.Text = pcurritem.info;
            lblCurrentDepositDocNum.Text = pcurritem.docnum;
            lblCurrentDepositDocDate.Text = pcurritem.docdate;
            //--------------------------------------------------
            lblCurrentDepositNameS.Text = pcurritem.name;
            lblCurrentDepositDocNumS.Text = pcurritem.docnum;
            lblCurrentDepositDocDateS.Text = pcurritem.docdate;
            //--------------------------------------------------
            LoadSourcePayment(pcurritem);
            //--------------------------------------------------
            vDatefinishschedule = pcurritem.enddate;
            // The schedule view gets the current schedule fields, the deposit's end date as finish
            // date, and the second source list loaded just above.
            contentTypeSchedule.SetScheduleDataParams(vElementschedule, vNday, vDatefinishschedule, vExecschedulenow, vExecschedulecredit, inputSource2ItemCollection, pitemsource2);
        }

        //============================================================================================
        public void OnButRetClicked(object sender, EventArgs e)
        {
            // Ignored while another action runs.
            if (isActive) return;

            // The first back press closes an open popup instead of leaving the page, and isActive
            // is released right after.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // isActive stays true after the removal, so late taps on the departing page do
            // nothing.
            isActive = true;
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// The hardware back button is routed through OnButRetClicked on the UI thread. Returning
        /// true stops the default pop, so popups close first.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() => {
                OnButRetClicked(null, null);
            });
            return true;
        }

        /// <summary>
        /// Opens the main menu popup on this page's overlay, guarded by isActive like the other
        /// handlers.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        public async void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            // Once isSourceSelected is set, the source is locked and the dialog no longer opens.
            if (isActive | isSourceSelected) return;

            isActive = true;
            // SetSelectedDataItemSource is handed in as the callback for the dialog's choice.
            App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, new DialogCallbackFunc(SetSelectedDataItemSource), SlPopupPage, SlPopupShadowPage);
            // An optional configured pause keeps isActive set a little longer after the dialog
            // opens, so repeated taps are absorbed.
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        public void SetSelectedDataItemSource()
        {
            // A null selection means no choice was made, and the current source stays.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                return;
            }
            pitemsource = App.RootPg.DialogModalSourceItemSelected;
            // _currnumber is used as the index into inputSourceItemCollection, so it must match
            // the item's position in that list.
            vIdRowSource = pitemsource._currnumber;
            ReturnInputItemSource(vIdRowSource);
        }

        /// <summary>
        /// Turns a horizontal swipe into opening the main menu: when the first recorded TotalX is
        /// greater than the last, the menu opens. For example, a first sample of 6 and a last of
        /// -90 give 6 &gt; -90, so the menu shows. A swipe to the right with 6 then 90 does
        /// nothing.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            if (e.StatusType == GestureStatus.Running)
            {
                // Zero means "not yet recorded", so samples equal to 0 keep being taken as the
                // start. With only one running sample finalX stays 0, so a single sample of 5 also
                // satisfies 5 > 0.
                if (initialX == 0)
                {
                    initialX = e.TotalX;
                }
                else
                {
                    finalX = e.TotalX;
                }

                if (initialY == 0)
                {
                    initialY = e.TotalY;
                }
                else
                {
                    finalY = e.TotalY;
                }
            }
            if (e.StatusType == GestureStatus.Completed)
            {
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                initialX = finalX = initialY = finalY = 0;
            }
            isActive = false;
        }

        /// <summary>
        /// Reformats typed text into money form on every change.
        /// </summary>
        void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            string val = CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            // Writing Text raises TextChanged again. Assigning only when the value differs ends
            // that loop once the text is already in normal form.
            if (entry.Text != val) entry.Text = val;
        }
        /// <summary>
        /// Rewrites the entry in money form on a focus event.
        /// </summary>
        void SummaVerify(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;
            entry.Text = CommUtilsClass.ToMoney(entry.Text);
        }

        //============================================================================================
        public async void OnButStartConfirmClicked(object sender, EventArgs e)
        {
            // The first step's Next button. It checks the source, the currency and the amount
            // range, then either creates the top-up at once or moves to the schedule panel.
            if (isActive) return;
            isActive = true;
            // A fresh attempt clears any approval id left from an earlier one.
            vIdApprove = "";
            // With no source picked the handler leaves without a message.
            if (vTypeSource == "")
            {
                isActive = false;
                return;
            }
            // The source must be in the deposit's currency; no conversion path exists here.
            if (vCurrencyISO != vdCurrencyISO)
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError2"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // The entry and both limits are divided by 100 with integer division before the
            // comparison, so only whole units are compared. With limits "100000" and "500000",
            // minval is 1000 and maxval is 5000, and an entry whose integer string is 99950 gives
            // 999 and is refused. Convert.ToDecimal throws on text that is not a number.
            long val = Convert.ToInt64(Convert.ToDecimal(CommUtilsClass.StrToMoneyIntStr(entAmount.Text))) / 100;
            long minval = Convert.ToInt64(Convert.ToDecimal(vdAmountAddmin)) / 100;
            long maxval = Convert.ToInt64(Convert.ToDecimal(vdAmountAddmax)) / 100;
            if ((val < minval) | (val > maxval))
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError4"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // The stored amount is the full integer string, not the divided value used in the
            // check.
            vdAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text);
            lblCurrentDepositAmountS.Text = entAmount.Text;
            // An empty result becomes "0" so the requests always carry a number.
            if (vdAmount == "") vdAmount = "0";
            // On the immediate path, execAddDepositTo does the server work and execAddDepositToOk
            // picks the next panel. The schedule path only swaps to the schedule panel.
            if (vIsSchedule == 0)
            {
                await App.RootPg.showWaitAsync2(new WaitCallbackFunc(execAddDepositTo), new WaitCallbackFunc(execAddDepositToOk), null, SlPopupPage, SlPopupShadowPage);
            }
            else
            {
                slTypeDepositNext.IsVisible = false;
                slTypeDepositNextBtn.IsVisible = false;
                slTypeSchedule.IsVisible = true;
                slTypeScheduleBtn.IsVisible = true;
            }
            // Locks the source on both paths, after the request or the panel swap.
            isSourceSelected = true;
            // Setting the context to null and back forces the bound views to read
            // isSourceSelected_isvisible and isSourceNotSelected_isvisible again, since no change
            // event is raised.
            SlSourceData.BindingContext = null;
            sHeaderSelectted.BindingContext = null;
            SlSourceData.BindingContext = this;
            sHeaderSelectted.BindingContext = this;
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// The schedule step's Next button. It reads the choices back from contentTypeSchedule,
        /// checks them, then requests the fee and creates the scheduled payment.
        /// </summary>
        public async void OnButStartScheduleConfirmClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            vIdApprove = "";
            // Cleared before reading so values from a previous attempt cannot pass the checks.
            vNday = "";
            vElementschedule = "";
            contentTypeSchedule.GetScheduleDataParams(out vElementschedule, out vNday, out vDatefinishschedule, out vExecschedulenow, out vExecschedulecredit, out pitemsource2);

            // A schedule kind is required.
            if (vElementschedule == "")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError6"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Only kinds "4" and "9" carry a day number; for any other kind the chosen day is
            // dropped so it is not sent.
            if ((vElementschedule != "4") & (vElementschedule != "9")) vNday = "";
            // For kinds "4" and "9" the day is required.
            if (((vElementschedule == "4") | (vElementschedule == "9")) & vNday == "")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError7"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Exceptions from the wait dialog are swallowed, so isActive is always released below.
            try
            {
                await App.RootPg.showWaitAsync2(new WaitCallbackFunc(startTransferTo), new WaitCallbackFunc(startTransferToOk), null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            try
            {
                // Runs after each server round, and its exceptions are swallowed as well.
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends the approval code for the active path: approveDeposit for an immediate top-up,
        /// approveScheduleTransfer for a schedule. StartClosePage and FinishBadConfirm are passed
        /// as the follow-up callbacks.
        /// </summary>
        public async void OnButApproveClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            // Both null and empty codes are refused before any request is made.
            if ((entApprove.Text == "") | (entApprove.Text == null))
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("AlertNotApproveCode"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            try
            {
                if (vIsSchedule == 0)
                {
                    await App.RootPg.showWaitSuccess(new WaitCallbackFunc(approveDeposit), new WaitCallbackFunc(StartClosePage), new WaitCallbackFunc(FinishBadConfirm), SlPopupPage, SlPopupShadowPage);
                }
                else
                {
                    await App.RootPg.showWaitSuccess(new WaitCallbackFunc(approveScheduleTransfer), new WaitCallbackFunc(StartClosePage), new WaitCallbackFunc(FinishBadConfirm), SlPopupPage, SlPopupShadowPage);
                }
            }
            catch
            {
            }
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch
            {
            }
        }
        //============================================================================================

        public void startTransferTo()
        {
            // Fee request for the scheduled transfer. The destination type "2" and the deposit
            // account vdAccount identify the target, and the returned fee is stored in vFee.
            string resp;
            string mess;
            string error;

            string IdDest = "2";
            string DestMultiNum = "";
            string PayMode = "";
            string DestSource = "";
            string DestAccount = vdAccount;
            string Session = "";

            // Cleared so a failed request leaves no fee from an earlier call.
            vSession = "";
            vFee = "";

            OperationClientClass.GetTransferFeeData(vDeviceId, vTypeSource, vIdSource, IdDest, DestMultiNum, PayMode,
                vNumberSource, DestSource, "",
                DestAccount, vCurrency,
                vdDest,
                "", "", "", "", "",
                vdAmount, DestAccount,
                out resp, out mess, out error, out vFee, out Session);

            // The result code is passed on to App.RootPg whether or not it is OK.
            App.RootPg.SetRequestResult(resp);

            if (resp != "OK")
            {
                App.RootPg.SetWaitPageError(mess + error);
                return;
            }
        }

        public void startTransferToOk()
        {
            // Runs as the follow-up of the fee step and creates the scheduled payment.
            execSchedulePaymentSelf();
        }

        /// <summary>
        /// Creates the scheduled payment from the source fields, the deposit account, the amount
        /// and all schedule fields, then stores the returned id in vPayId.
        /// </summary>
        public void execSchedulePaymentSelf()
        {
            string resp;
            string mess;
            string error;
            string IdDest = "2";
            string DestMultiNum = "";
            string PayMode = "";
            string DestSource = "";
            // vdAccount fills both account positions of the request.
            string SourceAmount = vdAccount;
            string DestAccount = "";
            string templateChecked = "1";

            // Cleared so an error leaves no id from an earlier attempt.
            vPayId = "";
            vTemplateId = "";
            OperationClientClass.CreateTransferPaymentData(vDeviceId, vTypeSource, vIdSource, IdDest, DestMultiNum, PayMode,
                vNumberSource, DestSource, DestAccount,
                SourceAmount, vCurrency,
                vdDest,
                "", "", "", "", "",
                vdAmount, SourceAmount,
                vIsSchedule, vElementschedule, vNday, vExecschedulenow, vDatefinishschedule, vScheduleIdOld, vExecschedulecredit,
                v2DeviceId, v2TypeSource, v2IdSource, v2NumberSource, v2Currency,
                out resp, out mess, out error, out vPayId);

            if (resp == "OK")
            {
                // templateChecked is fixed at "1" above, so success goes straight to
                // StartClosePage.
                if (templateChecked == "1")
                {
                    StartClosePage();
                }
                else
                {
                    slTypeSchedule.IsVisible = false;
                    slTypeScheduleBtn.IsVisible = false;
                    slConfirmDeposit.IsVisible = true;
                    slConfirmDepositBtn.IsVisible = true;
                }
            }
            else
            {
                App.RootPg.SetWaitPageError(mess + error);
            }
        }

        /// <summary>
        /// Sends vPayId, vTemplateId and the entered code, and reports the outcome text to the wait
        /// page.
        /// </summary>
        public void approveScheduleTransfer()
        {
            string resp;
            string mess;
            string error;
            ScheduleClass.PaymentScheduleApprove(vPayId, vTemplateId, entApprove.Text, out resp, out mess, out error);
            if (resp == "OK")
            {
                App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("SchedulePaymentGood"));
            }
            else
            {
                App.RootPg.SetWaitPageError(mess + error);
            }
        }

        /// <summary>
        /// Makes two server calls in order: the fee first, then the top-up itself. A failed fee
        /// call returns before DepositAdd, so DepositAdd runs only after an OK fee result.
        /// DepositAdd fills vIdApprove and vNotSms for the next step.
        /// </summary>
        public void execAddDepositTo()
        {
            string resp;
            string mess;
            string error;
            DepositClientClass.DepositFeeLoad("", "1", vdAmount, vTypeSource, vIdSource, "", vdDepositId, out vFee, out resp, out mess, out error);
            App.RootPg.SetRequestResult(resp);
            if (resp != "OK")
            {
                App.RootPg.SetWaitPageError(mess + error);
                return;
            }
            //-----------------------------------------

            resp = "";
            // The outputs are reset so leftovers from the fee call cannot be mistaken for the
            // second result.
            mess = "";
            error = "";
            DepositClientClass.DepositAdd(vdDepositId, vdAmount, vCurrency, vTypeSource, vIdSource, vNumberSource, out vIdApprove, out vNotSms, out resp, out mess, out error);
            App.RootPg.SetRequestResult(resp);
            if (resp != "OK")
            {
                App.RootPg.SetWaitPageError(mess + error);
                return;
            }
        }
        public void execAddDepositToOk()
        {
            // When DepositAdd reports that no code is needed the flow finishes now; otherwise the
            // code panel replaces step one.
            if (vNotSms == "1")
            {
                StartClosePage();
            }
            else
            {
                slTypeDepositNext.IsVisible = false;
                slTypeDepositNextBtn.IsVisible = false;
                slConfirmDeposit.IsVisible = true;
                slConfirmDepositBtn.IsVisible = true;
            }
        }

        /// <summary>
        /// Asks for the approval code to be sent again for vIdApprove, using the same deposit and
        /// source fields as DepositAdd. The success text comes from DepositCreateError9.
        /// </summary>
        public void reloadSmsDeposit()
        {
            string resp;
            string mess;
            string error;

            DepositClientClass.DepositAddReloadSms(vIdApprove, vdDepositId, vTypeSource, vIdSource, vNumberSource, vCurrency, out resp, out mess, out error);

            if (resp == "OK")
            {
                App.RootPg.SetWaitPageSuccess( LocalesClass.GetMessage("DepositCreateError9") );
            }
            else
            {
                App.RootPg.SetWaitPageError(mess + error);
            }
        }

        /// <summary>
        /// Shows the success text and header held on App as a plain message with no callback.
        /// </summary>
        public void FinishReloadSmsDeposit()
        {
            App.RootPg.showAppMessage2(0, App.successtext, App.successheader, LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
        }
        //============================================================================================

        public void ReturnInputItemSource(int oitem)
        {
            // A negative index means no selection and changes nothing; an index past the end of
            // the list throws.
            if (oitem < 0) return;
            InputSourceItemClass item = inputSourceItemCollection[oitem];

            // Copies the chosen source into the v fields that every later request reads, then
            // refreshes the header.
            vIdRowSource = oitem;
            vTypeSource = item.typesource;
            vIdSource = item.idsource;
            vNumberSource = item.numbersource;
            vNameSource = item.namesource;
            vNameSourceFull = item.namesourcefull;
            vCurrency = item.currency;
            vCurrencyISO = item.currencyiso;
            vDeviceId = item.deviceid;
            LoadHeaderSource();
        }

        public void LoadHeaderSource()
        {
            // Reads vIdRowSource, so ReturnInputItemSource must set it first.
            InputSourceItemClass item = inputSourceItemCollection[vIdRowSource];
            CurrentSourceIcon.Text = item.imagelabel;
            CurrentSourceNumber.Text = item.numbersource;
            CurrentSourceCurrency.Text = item.currencyiso;
            CurrentSourceName.Text = item.namesource;
            CurrentSourceRest.Text = item.reststr;
            // The balance label follows the item's financyaldata_isvisible.
            CurrentSourceRest.IsVisible = item.financyaldata_isvisible;
        }

        public void approveDeposit()
        {
            string resp;
            string mess;
            string error;

            // Pairs the id from DepositAdd with the entered code.
            DepositClientClass.DepositApprove(vIdApprove, entApprove.Text, out resp, out mess, out error);

            if (resp == "OK")
            {
                App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("DepositCreateError8"));
            }
            else
            {
                App.RootPg.SetWaitPageError(mess + error);
            }
        }

        /// <summary>
        /// Shows the success text plus the fee from vFee. FinishClosePage is passed as the dialog
        /// callback, and it removes the page.
        /// </summary>
        void StartClosePage()
        {
            App.RootPg.showAppMessage2(0, App.successtext + "\n" + LocalesClass.GetMessage("PaymentAmountFee") + " " + CommUtilsClass.MoneyIntStrToMoneyStr(vFee), App.successheader, LocalesClass.GetMessage("OK"), "", new DialogCallbackFunc(FinishClosePage), SlPopupPage, SlPopupShadowPage);
        }

        public void FinishClosePage()
        {
            // Last step of a successful flow: this page leaves the navigation stack.
            Navigation.RemovePage(this);
        }

        public void FinishBadConfirm()
        {
            // Shows the error text and header held on App with no follow-up, and the panels stay
            // as they are.
            App.RootPg.showAppMessage2(1, App.errortext, App.errorheader, LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
        }

    }
}
