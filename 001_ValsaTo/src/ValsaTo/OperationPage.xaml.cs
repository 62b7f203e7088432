/*
 * Builds a page that lists payment operations in three modes: current operations, an archive
 * queried by date range and source, and a Ree list that setReeOperParam switches to before the
 * page is shown. Row taps, the pan gesture and the bottom buttons set pcurritem and show a detail
 * panel. From that panel an operation can be printed, copied into a new payment or transfer, sent
 * once more from a chosen source, or deleted. Server calls share one pattern: a Do*, exec* or
 * similar work method makes the request and reports through App.RootPg.SetRequestResult and the
 * wait-page error or success text. It is then handed, with its *Ok partner, to
 * App.RootPg.showWaitAsync2. Most handlers share the isActive field as a busy guard, returning at
 * once while it is set, so one action runs at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalroNo;

namespace ValsaTo
{
    /// <summary>
    /// Keeps all page state in fields: the item lists, the current operation and source, and the
    /// filter values that the Do* methods read when they run without arguments.
    /// </summary>
    public class OperationPage : ContentPage
    {
        /// <summary>
        /// Static, so every OperationPage instance shares one source list. The constructor passes
        /// it to SourceItemClass.DoInputSourceWithoutPicker, and ReturnInputItemSource and
        /// SetSelectedDataReturnSource index into it by position.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
        /// <summary>
        /// Backs lstOperation. The load methods fill it, and row taps index it by the item's bound
        /// _currnumber, so an item's _currnumber has to equal its position here.
        /// </summary>
        public ObservableCollection<OperationItemClass> operationItemCollection;
        /// <summary>
        /// The operation shown in the detail panel; print, copy, resend and single delete all act
        /// on it. OnButOperationSelectDeleteClicked sets it to null before its delete dialog.
        /// </summary>
        public OperationItemClass pcurritem;
        /// <summary>
        /// Source chosen for the archive filter, copied from
        /// App.RootPg.DialogModalSourceItemSelected by SetSelectedData; while it is null
        /// DoArchiveOperation leaves vAccount and vCard as they are.
        /// </summary>
        public InputSourceItemClass pcurrsourceitem;
        /// <summary>
        /// Source chosen for resending an operation; the v*Source fields filled from it by
        /// ReturnInputItemSource are what execPaymentOnce actually sends.
        /// </summary>
        public InputSourceItemClass pitemsource;
        /// <summary>
        /// Input for Ree mode: setReeOperParam stores the caller's collection here, and DoOperation
        /// passes it with vDateStart and vDateFinish to OperationExecReeLoad.
        /// </summary>
        public ObservableCollection<OperationItemClass> operationReeStartItemCollection;
        public string vDateStart;
        public string vDateFinish;
        /// <summary>
        /// When true, DoOperation runs the Ree load instead of the ordinary load filtered by
        /// vAccount and vCard; only setReeOperParam sets it.
        /// </summary>
        public Boolean IsReeLoad = false;
        /// <summary>
        /// Number of isOn rows counted by OnButOperationSelectDeleteClicked, shown in its
        /// confirmation text.
        /// </summary>
        public int selectedRec;
        /// <summary>
        /// Is 1 while OnButDetailClicked or SetCurrentOperation opens a row, and 0 otherwise;
        /// Handle_ItemSelected skips an event that arrives while it is 1 and resets it.
        /// </summary>
        public int detailsRow;
        public string vAccount;
        public string vCard;
        public string vPrintFileName;
        /// <summary>
        /// Busy guard for the handlers: a guarded handler returns at once while it is true, sets it
        /// for the length of its work and clears it afterwards. OnButRetClicked leaves it true once
        /// it removes the page.
        /// </summary>
        public bool isActive;
        /// <summary>
        /// False on the current tab, true in the archive and Ree modes. It decides whether a list
        /// selection flips isOn or opens the detail panel, and which of the two source blocks the
        /// detail panel shows.
        /// </summary>
        public bool isArchive;
        /// <summary>
        /// Pan tracking for OnPanUpdated; that method explains how the two X values decide a swipe.
        /// </summary>
        private double initialX, finalX;
        private double initialY, finalY;
        public int vCountOper;
        public string vId;
        /// <summary>
        /// Position in inputSourceItemCollection of the resend source; starts at -1, meaning none.
        /// </summary>
        public int vIdRowSource;
        /// <summary>
        /// Empty until ReturnInputItemSource runs. OnButPaymentOnceClicked refuses to resend while
        /// it is empty, and execPaymentOnce treats the value account differently from any other.
        /// </summary>
        public string vTypeSource;
        public string vIdSource;
        public string vNumberSource;
        public string vNameSource;
        public string vNameSourceFull;
        public string vCurrency;
        public string vCurrencyISO;
        public string vDeviceId;
        public string vTypeTransfer;
        /// <summary>
        /// Template fields: CloneOperation fills them from
        /// OperationClientClass.TemplateOperationLoad, and CloneOperationOk reads them when it
        /// prefills a TransferPage.
        /// </summary>
        public string vtmpAmount;
        public string vtmpSrcCurrency;
        public string vtmpDstType;
        public string vtmpDstCurrency;
        public string vtmpDstNumber;
        public string vtmpDstMfo;
        public string vtmpDstInn;
        public string vtmpDstName;
        public string vtmpDstIban;
        public string vtmpDestination;

        //============================================
        private WaitPageView WpView;
        /// <summary>
        /// Goes into SlPopupWaitPage, the full-screen overlay toggled directly by this page, not
        /// into SlPopupPage.
        /// </summary>
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SourcePaymentView SrView;
        /// <summary>
        /// Public handles to the popup and shadow layers, set at the end of SetPopupData for code
        /// outside the page.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;
        private OperationReePage pageOperationRee;
        /// <summary>
        /// Tab to re-highlight in OnAppearing: 1 is current, 2 is archive. OnButOperationReeClicked
        /// highlights tab 3 without storing it here, so coming back from that page restores the
        /// earlier tab.
        /// </summary>
        public int currTab;
        /// <summary>
        /// Amount parsed in OnButPaymentOnceClicked and sent by execPaymentOnce; it lives in a
        /// field because execPaymentOnce takes no arguments when the wait helper calls it.
        /// </summary>
        private string vAmount;

        //====================================================
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        public StandartTabTopPanel StSlTabPanel;
        public Grid StGrMain;
        
        //Старт просмотра шаблонов
        private StackLayout StackLayoutStartOperation;
        public Label lblCountPayment;
        private ListView lstOperation;
        public StackLayout slTimeExec;
        public Label lblTimeExec;
        //End
        
        //Старт фильтра архива
        private StackLayout StackLayoutArchiveFilter;
        private DatePicker dateStart, dateFinish;
        private StackLayout SlSourceData;
        private StackLayout SlFirterSource;
        private StackLayout sHeaderSelectted;
        private Label sHeaderSourceType,sHeaderSelectNow,sHeaderIcon,sHeaderIconClose;
        private StackLayout StackLayoutCurrentSource;
        private Label CurrentSourceIcon, CurrentSourceNumber, CurrentSourceRest, CurrentSourceCurrency, CurrentSourceName;
        //End

        //Старт деталей шаблона
        private StackLayout StackLayoutPaymentDetail;
        private StackLayout slSelectSource1;
        private StackLayout sHeaderSelectted1;
        private StackLayout sHeaderSelect1;
        private Label sHeaderSourceType1,sHeaderSelectNow1,sHeaderIcon1,sHeaderIconClose1;
        //====
        private StackLayout GridCurrentSource1;
        private Label imgCurrentSource1,lblCurrentNumberSource1,lblCurrentRestSource1,lblCurrentCurrencySource1,lblCurrentNameSource1;
        private StackLayout slCurrentSource;
        
        private Label lblDetailPaymentSource;
        private Label lblDetailPaymentName,lblDestPaymentStatus,entAmount;

        private StandartButtonBottom SlBottomButton;
        //End

        //START DIALOG POPUPS
        private StackLayout SlPopupWaitPage = new StandartMainPageSlPopWait();
        /// <summary>
        /// The three popup layers are added last to the grid and span all its rows. SlPopupWaitPage
        /// is shown and hidden directly by this page, while SlPopupPage and SlPopupShadowPage are
        /// passed to every App.RootPg dialog and wait call.
        /// </summary>
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();
        //END DIALOG POPUPS

        public OperationPage()
        {
            vAccount = "";
            vCard = "";
            vPrintFileName = "";
            operationItemCollection = new ObservableCollection<OperationItemClass>();
            operationReeStartItemCollection = new ObservableCollection<OperationItemClass>();

            string vs = "";
            string vd = "";
            string vm = "";
            vId = "";
            vIdRowSource = -1;
            vTypeSource = "";
            vIdSource = "";
            vNumberSource = "";
            vNameSource = "";
            vNameSourceFull = "";
            vCurrency = "";
            vCurrencyISO = "";
            vDeviceId = "";
            vTypeTransfer = "";

            vtmpAmount = "";
            vtmpSrcCurrency = "";
            vtmpDstType = "";
            vtmpDstCurrency = "";
            vtmpDstNumber = "";
            vtmpDstMfo = "";
            vtmpDstInn = "";
            vtmpDstName = "";
            vtmpDstIban = "";
            vtmpDestination = "";

            NavigationPage.SetHasNavigationBar(this, false);

            // The third string gives the rows and the fourth the columns: seven rows in one
            // column, matching the seven-row spans given to the popup layers below.
            StGrMain = CreatorClass.CreatorGrid(new Grid(),"ListInto_Background","10*,9*,8*,70*,1*,1*,1*","*");

            //Старт просмотра шаблонов
            var StackLayoutStartOperation1 = new StackLayout() { Padding = new Thickness(10, 0, 10, 0) };
            StackLayoutStartOperation = CreatorClass.CreatorStack(StackLayoutStartOperation1, "HFE,VFE", "ListInto_Background");
            lblCountPayment = CreatorClass.CreatorLabel(new Label(),"HFE,VFE,HTC,VTC","CentralPanel_Text","60",null,null,"OperationHeader");
            //============
            lstOperation = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "500", "ListInto_Background", true);
            // The list uses RecycleElement, so a recycled cell gets a row's data only through
            // bindings; the tap recognizers therefore take their row number from the bound
            // _currnumber.
            lstOperation.ItemTemplate = new DataTemplate
            (() =>
            {
                lstOperationCell lstOperationCell = new lstOperationCell();

                // tapOper is the first recognizer added to grView, so OnOperSelected finds it at
                // GestureRecognizers[0] of the tapped Grid.
                var tapOper = new TapGestureRecognizer();
                tapOper.NumberOfTapsRequired = 1;
                tapOper.Tapped += OnOperSelected;
                tapOper.SetBinding(TapGestureRecognizer.CommandParameterProperty,"_currnumber");

                // One tapDetail instance is added to both lbDestination and lbDetail. On each
                // label it is the only and first recognizer, which OnButDetailClicked reads back.
                var tapDetail = new TapGestureRecognizer();
                tapDetail.NumberOfTapsRequired = 1;
                tapDetail.Tapped += OnButDetailClicked;
                tapDetail.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                lstOperationCell.grView.GestureRecognizers.Add(tapOper);
                lstOperationCell.lbDestination.GestureRecognizers.Add(tapDetail);
                lstOperationCell.lbDetail.GestureRecognizers.Add(tapDetail);

                return lstOperationCell;
            });
            // Handle_ItemTapped clears the selection after each tap. That raises ItemSelected
            // again with a null item, which Handle_ItemSelected ignores, so the same row can be
            // chosen twice in a row.
            lstOperation.ItemTapped += Handle_ItemTapped;
            lstOperation.ItemSelected += Handle_ItemSelected;
            lstOperation.Refreshing += OnListOperationRefresh; ;
            StackLayoutStartOperation.Children.Add(lstOperation);
            // This single recognizer instance is also added to the detail panel, so a left swipe
            // on the list or on the details opens the main menu.
            var PanGestureRecStart = new PanGestureRecognizer();
            PanGestureRecStart.PanUpdated += OnPanUpdated;
            StackLayoutStartOperation.GestureRecognizers.Add(PanGestureRecStart);

            //Старт фильтра архива
            dateStart = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", null, null, null, 0);
            dateFinish = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", null, null, null, 0);
            // StandartItemSource returns its inner labels and stacks through out parameters;
            // StackLayoutCurrentSource is the part that SetSelectedData binds and hides.
            SlSourceData = new StandartItemSource("SourceFilterBind", out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose, out SlFirterSource, out sHeaderSelectted, out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName,out StackLayoutCurrentSource,OnButSelectSourceClicked,OnButCancelSourceClicked, null, null, null, null, null, "ListInto_Background");
            // Starts hidden. OnButArchiveOperationClicked shows it, and OnButExecFilterDataClicked
            // or OnButClosePaymentOnceClicked hide it again.
            var StackLayoutArchiveFilter1 = new StackLayout() { Padding = 0, Margin = new Thickness(10,10,10,10), IsVisible = false };
            
            var FilterScrollWindow = (
                new StackLayout()
                {
                    Spacing = 0,
                    Padding = 0,
                    Margin = 0,
                    Children =
                {
                    new StackLayout() { HeightRequest=10 },
                    CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC", "CentralPanel_Text", "70", null, null, "PaymentDatePeriod"),
                    new StackLayout() { HeightRequest=10 },
                    CreatorClass.CreatorStack(new StackLayout()
                    {
                        Spacing = 0,
                        Margin = new Thickness(0, 0, 0, 0),
                        Padding = new Thickness(10, 0, 10, 10),
                        Children =
                        {
                            CreatorClass.CreatorStack(new StackLayout()
                            {
                                Spacing = 0,
                                Padding = 0,
                                Margin = new Thickness(0,0,0,0),
                                Children =
                                {
                                    dateStart,
                                    CreatorClass.CreatorEntryLine(new BoxView(), null, 0)
                                }
                            }, "HS", null),
                            CreatorClass.CreatorStack(new StackLayout()
                            {
                                Spacing = 0,
                                Margin = new Thickness(10,0,0,0),
                                Padding = 0,
                                Children =
                                {
                                    dateFinish,
                                    CreatorClass.CreatorEntryLine(new BoxView(), null, 0)
                                }
                            }, "HEE", null)
                        }
                    }, "HFE,OH", null),
                    new StackLayout() { HeightRequest=10 },
                    SlSourceData,
                    new StackLayout() { HeightRequest=10 },
                    CreatorClass.CreatorStack(new StackLayout()
                    {
                        Margin = new Thickness(20, 0, 20, 0),
                        Padding = new Thickness(20, 20, 20, 20),
                        Spacing = 0,
                        Children =
                        {
                            new StandartActiveButton("PaymentLoadData","70",OnButExecFilterDataClicked)
                        }
                    }, null, null)
                }
                }
            );
            var FilterScroll = new StandartScrollView();
            FilterScroll.Content = CreatorClass.CreatorMaterialStack(FilterScrollWindow, "List_Background");
            StackLayoutArchiveFilter1.Children.Add(FilterScroll);
            StackLayoutArchiveFilter = CreatorClass.CreatorStack(StackLayoutArchiveFilter1, "HFE", "ListInto_Background");
            //End

            //Старт детали шаблона
            var StackLayoutPaymentDetail1 = new StackLayout() { Padding = 0, Margin = 0, IsVisible = false, Spacing=0 };
            // Source picker for resending, visible only when isArchive is true; its out labels are
            // the ones ReturnInputItemSource fills.
            slSelectSource1 = new StandartItemSource("SourceBindImage",out sHeaderSourceType1, out sHeaderSelectNow1, out sHeaderIcon1, out sHeaderIconClose1, out sHeaderSelect1, out sHeaderSelectted1, out imgCurrentSource1, out lblCurrentNumberSource1, out lblCurrentRestSource1, out lblCurrentCurrencySource1, out lblCurrentNameSource1, out GridCurrentSource1, OnButSelectReturnSourceClicked)
            {
                IsVisible = false
            };

            lblDetailPaymentSource = CreatorClass.CreatorLabel(new Label(), "HFE", "CentralPanel_Text", "60");
            // Read-only source text for the current tab, shown when isArchive is false; this block
            // and slSelectSource1 swap together wherever isArchive changes.
            slCurrentSource = CreatorClass.CreatorMaterialStack(new StackLayout()
            {
                Children =
                    {
                        new StackLayout() { HeightRequest=10 },
                        CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "60", null, null, "HeaderItemSource"),
                        lblDetailPaymentSource,
                        new StackLayout() { HeightRequest=10 }
                    }
            },"List_Background","HFE");

            // The three value labels, like their captions below, call OnButOperationSendClicked on
            // tap and so open the print page.
            lblDetailPaymentName = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text","60",null,null,null,null, OnButOperationSendClicked);
            lblDestPaymentStatus = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text","60",null,null,null,null, OnButOperationSendClicked);
            // entAmount is a Label. OnButPaymentOnceClicked parses the amount to resend from its
            // Text or, when that is null, its FormattedText.
            entAmount = CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text","70",null,null,null,null, OnButOperationSendClicked);

            var DetailScrollWindow = (
                new StackLayout()
                {
                    Children =
                    {
                        new StackLayout() { HeightRequest=10 },
                        CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text", "60", null, null, "PaymentName", null, OnButOperationSendClicked),
                        lblDetailPaymentName,
                        CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text","60",null, null, "PaymentStatus", null, OnButOperationSendClicked),
                        lblDestPaymentStatus,
                        CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text","60",null, null, "PaymentAmount", null, OnButOperationSendClicked),
                        entAmount,
                        new StackLayout() { HeightRequest=10 }
                    }
                }
            );

            var ContParam = new StackLayout()
            {
                Spacing=0,
                Padding=0,
                Margin=new Thickness(20, 0, 20, 0),
                Children =
                    {
                        new StackLayout() { HeightRequest=10 },
                        slSelectSource1,
                        slCurrentSource,
                        CreatorClass.CreatorStack(new StackLayout() { HeightRequest=20 }, "HFE", null),
                        CreatorClass.CreatorMaterialStack(DetailScrollWindow,"List_Background"),
                        CreatorClass.CreatorStack(new StackLayout() { HeightRequest=20 }, "HFE", null),
                        CreatorClass.CreatorStack(new StackLayout(), "VFE", null)
                    }
            };

            var DetailScroll = new StandartScrollView();
            DetailScroll.Content = CreatorClass.CreatorStack(ContParam, "VFE", null);

            // Four entries matched by position: copy goes to OnButPaymentCopyClicked, the basket
            // entry to OnButPaymentOnceClicked, print to OnButOperationSendClicked and delete to
            // OnButOperationDeleteClicked.
            SlBottomButton = new StandartButtonBottom("250", 4,
                                                        "PaymentCopy,PaymentToBasket,PrintData,PaymentDelete",
                                                        "\uF3E5,\uF07A,\uF02F,\uF1F8",
                                                        OnButPaymentCopyClicked, 
                                                        OnButPaymentOnceClicked, 
                                                        OnButOperationSendClicked, 
                                                        OnButOperationDeleteClicked);

            StackLayoutPaymentDetail1.Children.Add(DetailScroll);
            StackLayoutPaymentDetail1.Children.Add(SlBottomButton);
            // Hidden until a row is opened. It is placed in row 1 and spans six rows, covering the
            // tabs, count and list but leaving the navigation bar in row 0 visible.
            StackLayoutPaymentDetail = CreatorClass.CreatorStack(StackLayoutPaymentDetail1, "HFE,VFE", "ListInto_Background");
            StackLayoutPaymentDetail.GestureRecognizers.Add(PanGestureRecStart);
            //End

            var cont1 = new StackLayout() { Spacing = 0, Padding = 0, Margin = 0, IsVisible = false };

            lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text","36",null,null,"OperationHeader");
            cont1.Children.Add(CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1));
            cont1.Children.Add(lblTimeExec);
            // Starts hidden; DoOperationOk and DoArchiveOperationOk show it with the time of the
            // last load, and OnButArchiveOperationClicked hides it again.
            slTimeExec = CreatorClass.CreatorStack(cont1, "HFE,VS", "NavigatePanel_Background");

            //START Шапка страницы
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("OperationHeader"), this.OnButRetClicked, null, this.OnButRetMainMenuClicked);

            //Верхнее меню
            StSlTabPanel = new StandartTabTopPanel(3, "OperationCurrentHeader", "OperationArchiveHeader", "OperationReestrHeader",
                                                    this.OnButCurrentOperationClicked, this.OnButArchiveOperationClicked, this.OnButOperationReeClicked);
            // The page opens on the current tab, and currTab mirrors it so that OnAppearing can
            // restore the highlight.
            StSlTabPanel.SetActiveTab(1);
            currTab = 1;

            // Children.Add takes column then row: the navigation bar goes in row 0, the tabs in
            // row 1 and the count label in row 2.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StSlTabPanel, 0, 1);

            StGrMain.Children.Add(lblCountPayment, 0, 2);
            // The list covers rows 3 and 4. The archive filter covers rows 2 to 6, so while it is
            // visible it hides the count label and the list.
            StGrMain.Children.Add(StackLayoutStartOperation, 0, 3);
            Grid.SetRowSpan(StackLayoutStartOperation, 2);
            StGrMain.Children.Add(StackLayoutArchiveFilter, 0, 2);
            Grid.SetRowSpan(StackLayoutArchiveFilter, 5);
            // Added after the list and filter, so it draws above them when visible.
            StGrMain.Children.Add(StackLayoutPaymentDetail, 0, 1);
            Grid.SetRowSpan(StackLayoutPaymentDetail, 6);
            // Added last with a seven-row span from row 0, so the popup layers sit above every
            // other view.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            var cont = new StackLayout();
            cont.Children.Add(StSlEmptyHaeder);
            cont.Children.Add(StGrMain);

            Content = CreatorClass.CreatorStack(cont,"HFE,VFE","ListInto_Background");

            // Both pickers default to today, so an untouched filter asks for a single-day range.
            dateStart.Date = DateTime.Now;
            dateFinish.Date = DateTime.Now;
            lstOperation.ItemsSource = operationItemCollection;

            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out vs, out vd, out vm, null);

            // When the source list holds at least one item, the first becomes the default resend
            // source, so vTypeSource is set before any row is opened. With an empty list
            // OnButPaymentOnceClicked reports that no source is chosen.
            if (inputSourceItemCollection.Count >0)
            {
                pitemsource = inputSourceItemCollection[0];
                ReturnInputItemSource(0);
            }

            SetPopupData();
        }

        /// <summary>
        /// Re-highlights the stored tab each time the page appears again, for example after a
        /// pushed page is closed; exceptions from the tab panel are swallowed.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                StSlTabPanel.SetActiveTab(currTab);
            }
            catch { }
        }

        /// <summary>
        /// Creates the dialog and wait views and adds them to SlPopupPage, except WpViewAfter,
        /// which goes to SlPopupWaitPage. It builds new views on each call.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();

            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();

            MenuView = new MainMenuView();
            SrView = new SourcePaymentView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupPage.Children.Add(SrView);

            SlPopupWaitPage.Children.Add(WpViewAfter);

            this.SlPopExt = SlPopupPage;
            this.SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// Fixes the filter to one card or account and hides the source chooser. With the chooser
        /// hidden, pcurrsourceitem is not changed from the filter panel, and DoArchiveOperation
        /// sends these values whenever it is null.
        /// </summary>
        public void SetStaticFilter(string vc,string va)
        {
            SlSourceData.IsVisible = false;
            vCard = vc;
            vAccount = va;
        }

        /// <summary>
        /// Switches the page into Ree mode before it is shown. DoOperation will load through
        /// OperationExecReeLoad, the tabs are hidden, the header changes, and rows open details as
        /// in the archive, with the resend source picker in the detail panel.
        /// </summary>
        public void setReeOperParam(string vds,string vdf, ObservableCollection<OperationItemClass> operationReeStart)
        {
            operationReeStartItemCollection = operationReeStart;
            vDateStart = vds;
            vDateFinish = vdf;
            StSlTabPanel.IsVisible = false;
            IsReeLoad = true;
            isArchive = true;
            SlBottomButton.setVisibleToLabel(0, false, 0, false, 0, false, 4, !isArchive, 0, false);
            slSelectSource1.IsVisible = isArchive;
            slCurrentSource.IsVisible = !isArchive;
            StSlNavigatePanel.SetHeaderText(LocalesClass.GetMessage("OperationReestrHeader"));
        }

        //Команды на странице и на верхней панели
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            // Back handling in priority order: an open popup is closed first, then an open detail
            // or filter panel, and only then is the page removed. The popup branch sets isActive
            // around the close so other handlers wait meanwhile.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if (StackLayoutPaymentDetail.IsVisible | StackLayoutArchiveFilter.IsVisible)
            {
                OnButClosePaymentOnceClicked(sender, e);
                return;
            }
            isActive = true;
            
            // isActive stays true from here on, so no guarded handler of this page runs after it
            // leaves the stack.
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Hides the detail panel, then opens the main menu popup over this page.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            
            StackLayoutPaymentDetail.IsVisible = false;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Returning true stops the platform's own back navigation; OnButRetClicked, posted to the
        /// main thread, decides what to close.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnButRetClicked(null, null);
            });
            return true;
        }

        public void OnButPrintCurrentClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            isActive = false;
        }

        /// <summary>
        /// Opens PrintPDF for pcurritem. isActive stays set until the push completes, so repeated
        /// taps cannot push a second page.
        /// </summary>
        public async void OnButOperationSendClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            PrintPDF pgcont = new PrintPDF("phototextpdfmailOperationData");
            pgcont.SetOperItem(pcurritem);
            await Navigation.PushAsync(pgcont);

            isActive = false;
        }

        /// <summary>
        /// Switches to the current tab and reloads. Clearing DialogModalSourceItemSelected and
        /// calling SetSelectedData drops any archive source, so pcurrsourceitem becomes null and
        /// the source block is hidden.
        /// </summary>
        public async void OnButCurrentOperationClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            StSlTabPanel.SetActiveTab(1);
            currTab = 1;
            App.RootPg.DialogModalSourceItemSelected = null;
            SetSelectedData();
            isArchive = false;
            SlBottomButton.setVisibleToLabel(0, false, 0, false, 0, false, 4, !isArchive, 0, false);
            slSelectSource1.IsVisible = isArchive;
            slCurrentSource.IsVisible = !isArchive;
            StackLayoutArchiveFilter.IsVisible = false;
            // The list stays unbound while DoOperation refills operationItemCollection;
            // DoOperationOk binds it again.
            lstOperation.ItemsSource = null;
            try
            {
                await App.RootPg.showWaitAsync2(this.DoOperation, this.DoOperationOk, null, SlPopupPage, SlPopupShadowPage);

            }
            catch { };
            // The wait call's exceptions are swallowed, so isActive is always cleared before the
            // session check.
            isActive = false;

            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();

            }
            catch { };
            //========
        }

        /// <summary>
        /// Switches to the archive tab without any server call. The list is emptied, the count
        /// shows zero and the filter panel opens; the query itself runs from
        /// OnButExecFilterDataClicked.
        /// </summary>
        public void OnButArchiveOperationClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            StSlTabPanel.SetActiveTab(2);
            currTab = 2;
            App.RootPg.DialogModalSourceItemSelected = null;
            SetSelectedData();
            isArchive = true;
            SlBottomButton.setVisibleToLabel(0, false, 0, false, 0, false, 4, !isArchive, 0, false);
            slSelectSource1.IsVisible = isArchive;
            slCurrentSource.IsVisible = !isArchive;
            operationItemCollection.Clear();
            // Setting ItemsSource to null and back makes the ListView rebind to the now-empty
            // collection.
            lstOperation.ItemsSource = null;
            lstOperation.ItemsSource = operationItemCollection;
            StackLayoutArchiveFilter.IsVisible = true;
            vCountOper = 0;
            lblCountPayment.Text = LocalesClass.GetMessage("OperationArchiveHeader") + " ("+vCountOper.ToString()+")";
            lblTimeExec.IsVisible = false;
            slTimeExec.IsVisible = false;

            isActive = false;
        }

        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Don't retain any reference of the item tapped on the ListView. 
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Ignores the null selection raised by Handle_ItemTapped, any event while busy, and one
        /// event while detailsRow is 1. On the current tab a selection only flips isOn, which marks
        /// the row for OnButOperationSelectDeleteClicked. In archive and Ree modes it copies the
        /// item into the detail labels and shows the panel.
        /// </summary>
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if ((e.SelectedItem == null) | (isActive) | (detailsRow == 1))
            {
                detailsRow = 0;
                return;
            }
            if (!isArchive)
            {
                OperationItemClass pCurrItem1 = (OperationItemClass)((ListView)sender).SelectedItem;
                pCurrItem1.isOn = !pCurrItem1.isOn;
                return;
            }

            //START Вывод деталей
            pcurritem = (OperationItemClass)((ListView)sender).SelectedItem;

            lblDetailPaymentSource.Text = pcurritem.nameplat;
            lblDetailPaymentName.Text = pcurritem.destinationext;
            lblDestPaymentStatus.Text = pcurritem.statustext;
            entAmount.Text = pcurritem.amountpay;

            StackLayoutPaymentDetail.IsVisible = true;
            //END
            isActive = false;
            detailsRow = 0;
        }

        /// <summary>
        /// Opens the detail panel for a tapped row grid, in every mode, unlike Handle_ItemSelected.
        /// The row number is the recognizer's CommandParameter, bound to _currnumber; for example a
        /// value of 3 shows operationItemCollection[3].
        /// </summary>
        public void OnOperSelected(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            //START Вывод деталей
            int r;
            Grid o3 = (Grid)sender;
            TapGestureRecognizer recO = (TapGestureRecognizer)o3.GestureRecognizers[0];
            Object gro2 = (Object)recO.CommandParameter;
            // ToString lets the bound value arrive as a number or as text; a value that does not
            // parse leaves the panel closed and releases the guard.
            if (!int.TryParse(gro2.ToString(), out r))
            {
                isActive = false;
                return;
            }
            pcurritem = operationItemCollection[r];

            lblDetailPaymentSource.Text = pcurritem.nameplat;
            lblDetailPaymentName.Text = pcurritem.destinationext;
            lblDestPaymentStatus.Text = pcurritem.statustext;
            entAmount.Text = pcurritem.amountpay;

            StackLayoutPaymentDetail.IsVisible = true;
            //END
            isActive = false;
            detailsRow = 0;
        }

        /// <summary>
        /// Detects a leftward swipe. initialX holds the first nonzero TotalX of a gesture and
        /// finalX the latest one, and on completion the menu opens when initialX &gt; finalX. For
        /// example, updates of -8 then -120 give -8 &gt; -120, so the menu opens, while 8 then 120
        /// do not. With a single update finalX stays 0, so one update of 8 also opens it.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            // Started resets both pairs, so values from an earlier gesture do not carry into this
            // one.
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = 0;
                initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0)
                    initialX = e.TotalX;
                else
                    finalX = e.TotalX;

                if (initialY == 0)
                    initialY = e.TotalY;
                else
                    finalY = e.TotalY;
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                initialX = finalX = 0;
                initialY = finalY = 0;
            }
            isActive = false;
        }

        /// <summary>
        /// Opens details like OnOperSelected, but for the destination and detail labels that carry
        /// the shared tapDetail recognizer. detailsRow is 1 while it runs, and Handle_ItemSelected
        /// skips a selection that arrives in that state.
        /// </summary>
        public void OnButDetailClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            detailsRow = 1;
            //START Вывод деталей
            int r;
            Label o3 = (Label)sender;
            TapGestureRecognizer recO = (TapGestureRecognizer)o3.GestureRecognizers[0];
            Object gro2 = (Object)recO.CommandParameter;
            if (!int.TryParse(gro2.ToString(), out r))
            {
                isActive = false;
                return;
            }
            pcurritem = operationItemCollection[r];

            lblDetailPaymentSource.Text = pcurritem.nameplat;
            lblDetailPaymentName.Text = pcurritem.destinationext;
            lblDestPaymentStatus.Text = pcurritem.statustext;
            entAmount.Text = pcurritem.amountpay;

            StackLayoutPaymentDetail.IsVisible = true;
            //END
            isActive = false;
            detailsRow = 0;
        }

        /// <summary>
        /// Closes both overlay panels; OnButRetClicked calls it whenever either of them is visible.
        /// </summary>
        public void OnButClosePaymentOnceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            StackLayoutPaymentDetail.IsVisible = false;
            StackLayoutArchiveFilter.IsVisible = false;

            isActive = false;
        }

        /// <summary>
        /// Starts a new payment from pcurritem, chosen by typename. mobile, toothercard and
        /// paymentLs open their creation pages prefilled with the payer identifier and amount. Any
        /// other type is loaded from the server by CloneOperation, and CloneOperationOk picks the
        /// page.
        /// </summary>
        public async void OnButPaymentCopyClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            if (pcurritem.typename == "mobile")
            {
                // The short delay yields to the UI loop, so the overlay can appear before the new
                // page is built and pushed.
                SlPopupWaitPage.IsVisible = true;
                await Task.Delay(100);
                
                CreateMobilePaymentPage pgPaymentMobile = new CreateMobilePaymentPage();
                pgPaymentMobile.SetStartData(pcurritem.identpayer, pcurritem.amountpaystr,"");
                await Navigation.PushAsync(pgPaymentMobile);
                
                SlPopupWaitPage.IsVisible = false;
                await Task.Delay(100);
            }
            else if (pcurritem.typename == "toothercard")
            {
                SlPopupWaitPage.IsVisible = true;
                await Task.Delay(100);

                CreateCardPaymentPage pgPaymentCard = new CreateCardPaymentPage();
                pgPaymentCard.SetStartData(pcurritem.identpayer, pcurritem.amountpaystr,"");
                await Navigation.PushAsync(pgPaymentCard);

                SlPopupWaitPage.IsVisible = false;
                await Task.Delay(100);
            }
            else if (pcurritem.typename == "paymentLs")
            {
                SlPopupWaitPage.IsVisible = true;
                await Task.Delay(100);

                CreateLsPaymentPage pgPaymentLs = new CreateLsPaymentPage();
                // paymentLs also passes the service ids, and its page needs a server call before
                // it can be shown. A non-empty App.errortext after that call means it failed, so
                // the page is dropped and only the session check runs.
                pgPaymentLs.SetStartData(pcurritem.identpayer, pcurritem.amountpaystr, "", pcurritem.serviceid, pcurritem.elementserviceid);
                await App.RootPg.showWaitAsync2(pgPaymentLs.getWellcomeData, pgPaymentLs.getWellcomeDataOk, null, SlPopupPage, SlPopupShadowPage);

                if (App.errortext != "")
                {
                    pgPaymentLs = null;
                    await App.RootPg.ReturnToLoginPageIfSessionEnded();
                }
                else
                {
                    await Navigation.PushAsync(pgPaymentLs);
                }

                SlPopupWaitPage.IsVisible = false;
                await Task.Delay(100);
            }
            else
            {
                // Exceptions from the template load are swallowed, and isActive is released before
                // the session check as well as at the end.
                try
                {
                    await App.RootPg.showWaitAsync2(this.CloneOperation, this.CloneOperationOk, null, SlPopupPage, SlPopupShadowPage);
                }
                catch { };
                // When App.RootPg.IsWaitAfterPush is set, the page waits ConfigClass.waitAfterPush
                // before accepting input again.
                if (App.RootPg.IsWaitAfterPush)
                {
                    await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
                }
                isActive = false;
                try
                {
                    await App.RootPg.ReturnToLoginPageIfSessionEnded();

                }
                catch { };
            }

            isActive = false;
        }

        /// <summary>
        /// Asks for confirmation. StartDeleteOperation runs as the dialog callback and deletes
        /// pcurritem.
        /// </summary>
        public void OnButOperationDeleteClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            App.RootPg.showAppMessage2(2,LocalesClass.GetMessageUpperStart("PaymentDelete")+" ?", LocalesClass.GetMessage("OperationHeader"), LocalesClass.GetMessage("sayYes"), LocalesClass.GetMessage("sayNo"), new DialogCallbackFunc(StartDeleteOperation),  SlPopupPage,  SlPopupShadowPage);

            isActive = false;
        }

        /// <summary>
        /// Counts the rows marked with isOn. pcurritem is then set to null, so the delete that
        /// follows runs with no current item.
        /// </summary>
        public void OnButOperationSelectDeleteClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            int cnt = operationItemCollection.Count;
            selectedRec = 0;
            // Counts the rows flagged on the current tab; with three flagged rows the confirmation
            // text shows 3.
            for (int i = 0; i < cnt; i++)
            {
                if (operationItemCollection[i].isOn)
                {
                    selectedRec++;
                }
            }
            // With nothing flagged, only an error message is shown and no delete dialog opens.
            if (selectedRec == 0)
            {
                App.RootPg.showAppMessage2(1,LocalesClass.GetMessage("BasketPaymentNotSelected"),LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",null,  SlPopupPage,  SlPopupShadowPage);
                isActive = false;
                return;
            }
            pcurritem = null;
            App.RootPg.showAppMessage2(2, LocalesClass.GetMessage("BasketPaymentSelected") + " - "+selectedRec.ToString()+"\n"+ LocalesClass.GetMessage("PaymentDelete") + " ?", LocalesClass.GetMessage("OperationHeader"), LocalesClass.GetMessage("sayYes"), LocalesClass.GetMessage("sayNo"), new DialogCallbackFunc(StartDeleteOperation), SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        //BUTTON OPERATION RE
        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            try
            {
                // Opens the source dialog over inputSourceItemCollection; SetSelectedData runs as
                // its callback and binds the chosen source into the filter panel.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            isActive = false;
        }
        
        /// <summary>
        /// Highlights tab 3 and prepares an OperationReePage by running its start request under the
        /// wait view. A non-empty App.errortext drops the page and runs the session check;
        /// otherwise the page is pushed. Exceptions are swallowed, and the optional waitAfterPush
        /// delay runs before isActive is released.
        /// </summary>
        public async void OnButOperationReeClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            
            StSlTabPanel.SetActiveTab(3);
            try
            {
                pageOperationRee = new OperationReePage();
                await App.RootPg.showWaitAsync2(pageOperationRee.DoOperationReeStartTo, pageOperationRee.DoOperationReeStartToOk, null, SlPopupPage, SlPopupShadowPage);
                if (App.errortext != "")
                {
                    pageOperationRee = null;
                    await App.RootPg.ReturnToLoginPageIfSessionEnded();
                }
                else
                {
                    await Navigation.PushAsync(pageOperationRee);
                }
                
            }
            catch { };
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// Pull-to-refresh handler. While busy it only stops the spinner. Otherwise it reloads
        /// through DoOperation, meaning the current or Ree list whatever tab is active, and rebinds
        /// the list even after a failed load.
        /// </summary>
        public async void OnListOperationRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                lstOperation.IsRefreshing = false;
                return;
            }
            isActive = true;

            lstOperation.ItemsSource = null;
            try
            {
                await App.RootPg.showWaitAsync2(this.DoOperation, this.DoOperationOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { };
            lstOperation.ItemsSource = operationItemCollection;
            isActive = false;
            lstOperation.IsRefreshing = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();

            }
            catch { };
        }



        /// <summary>
        /// Clears the chosen filter source; isActive is released before SetSelectedData, which
        /// hides the source block. vAccount and vCard keep whatever an earlier DoArchiveOperation,
        /// SetStaticFilter or SetFilterParam put there.
        /// </summary>
        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            App.RootPg.DialogModalSourceItemSelected = null;
            isActive = false;
            SetSelectedData();
        }

        /// <summary>
        /// Runs the archive query for the dates and source in the filter panel. The panel closes
        /// first, and DoArchiveOperationOk rebinds the list.
        /// </summary>
        public async void OnButExecFilterDataClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            StackLayoutArchiveFilter.IsVisible = false;
            lstOperation.ItemsSource = null;            
            try
            {
                await App.RootPg.showWaitAsync2(this.DoArchiveOperation, this.DoArchiveOperationOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { };
            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();

            }
            catch { };
        }

        /// <summary>
        /// Opens the source dialog for resending; the choice comes back through
        /// SetSelectedDataReturnSource.
        /// </summary>
        public void OnButSelectReturnSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            try
            {
                App.RootPg.showSourcePaymentViewDialog("0", SetSelectedDataReturnSource, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            isActive = false;
        }

        /// <summary>
        /// Takes the dialog's choice and applies it by its _currnumber, which must be its position
        /// in inputSourceItemCollection. A cancelled dialog clears pitemsource but leaves the
        /// v*Source fields from the previous choice.
        /// </summary>
        public void SetSelectedDataReturnSource()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pitemsource = null;
                return;
            }
            pitemsource = App.RootPg.DialogModalSourceItemSelected;
            ReturnInputItemSource(pitemsource._currnumber);
        }

        /// <summary>
        /// Resends pcurritem once from the chosen source. It needs a source and a nonzero amount;
        /// StrToMoneyIntStr results of "" or "0" are rejected with a message. The FormattedText
        /// fallback covers the case where SetCurrentOperation filled the amount label.
        /// </summary>
        public async void OnButPaymentOnceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            
            if (vTypeSource == "")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("InputSourceNot"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            vAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text ?? entAmount.FormattedText?.ToString() ?? "");
            if ((vAmount == "") | (vAmount == "0"))
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("PaymentAmountInput"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            try
            {
                await App.RootPg.showWaitAsync2(this.execPaymentOnce, this.execPaymentOnceOk, null, SlPopupPage, SlPopupShadowPage);

            }
            catch { };
            isActive = false;
        }
        //END

        //CODE
        public void SetSelectedData()
        {
            // Syncs the filter source with App.RootPg.DialogModalSourceItemSelected.
            // BindingContext is set to null first, so the bindings refresh even when the same item
            // is chosen again, since assigning an equal value raises no change.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pcurrsourceitem = null;
                StackLayoutCurrentSource.IsVisible = false;
                return;
            }
            pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;
            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
            StackLayoutCurrentSource.IsVisible = true;
        }

        /// <summary>
        /// Creates an OperationReePage and reports OK unless App.errortext is already set, in which
        /// case the page is dropped; StartReeOperationOk then pushes the page.
        /// </summary>
        public void StartReeOperation()
        {
            pageOperationRee = new OperationReePage();
            if (App.errortext != "")
            {
                pageOperationRee = null;
                return;
            }
            App.RootPg.SetRequestResult("OK");
        }

        public async void StartReeOperationOk()
        {
            await Navigation.PushAsync(pageOperationRee);
        }

        /// <summary>
        /// Dialog callback for both delete paths. Any nonzero DialogModalResult ends it. With 0 it
        /// runs deleteCurrentOperation under the wait view, then the session check, swallowing
        /// exceptions.
        /// </summary>
        public async void StartDeleteOperation()
        {
            if (App.RootPg.DialogModalResult != 0)
            {
                isActive = false;
                return;
            }
            isActive = true;
            try
            {
                await App.RootPg.showWaitAsync2(this.deleteCurrentOperation, this.deleteCurrentOperationOk, null, SlPopupPage, SlPopupShadowPage);
                await App.RootPg.ReturnToLoginPageIfSessionEnded();

            }
            catch { };
            isActive = false;
        }

        /// <summary>
        /// Work method for the generic copy. It resets the template fields, then loads them for
        /// pcurritem.id. A non-OK result stores vErr followed by vMessage as the wait page error.
        /// </summary>
        public void CloneOperation()
        {
            string vRes = "";
            string vErr = "";
            string vMessage = "";
            vTypeTransfer = "";
            vtmpAmount = "";
            vtmpSrcCurrency = "";
            vtmpDstType = "";
            vtmpDstCurrency = "";
            vtmpDstNumber = "";
            vtmpDstMfo = "";
            vtmpDstInn = "";
            vtmpDstName = "";
            vtmpDstIban = "";
            vtmpDestination = "";

            OperationClientClass.TemplateOperationLoad(pcurritem.id,out vRes,out vErr,out vMessage, out vtmpAmount, out vtmpSrcCurrency, out vtmpDstType, out vtmpDstCurrency, out vtmpDstNumber, out vtmpDstMfo, out vtmpDstInn, out vtmpDstName, out vtmpDestination, out vtmpDstIban, out vTypeTransfer);
            App.RootPg.SetRequestResult(vRes);
            if (vRes != "OK")
            {
                App.RootPg.SetWaitPageError(vErr + vMessage);
                return;
            }
        }

        /// <summary>
        /// Maps the loaded transfer type to TransferPage codes: owncard and ownacc give 0,
        /// foreigncard 1, foreignacc 2 and foreignbank 3, and each code picks its header. For
        /// example, foreignacc sets code 2 and the foreign-account header. A payment type opens
        /// PaymentEntryPage cloned from the operation id, and any other type opens nothing.
        /// </summary>
        public void CloneOperationOk()
        {
            if (vTypeTransfer == "owncard" | vTypeTransfer == "ownacc" | vTypeTransfer == "foreigncard" | vTypeTransfer == "foreignacc" | vTypeTransfer == "foreignbank")
            {
                TransferPage pgcont = new TransferPage();
                if (vTypeTransfer == "owncard" | vTypeTransfer == "ownacc")
                {
                    pgcont.vTypeTransfer = "0";
                }
                if (vTypeTransfer == "foreigncard")
                {
                    pgcont.vTypeTransfer = "1";
                }
                if (vTypeTransfer == "foreignacc")
                {
                    pgcont.vTypeTransfer = "2";
                }
                if (vTypeTransfer == "foreignbank")
                {
                    pgcont.vTypeTransfer = "3";
                }
                switch (pgcont.vTypeTransfer)
                {
                    case "0":
                        pgcont.SetHeader(LocalesClass.GetMessage("TransferToMyCardOrAccount"));
                        break;
                    case "1":
                        pgcont.SetHeader(LocalesClass.GetMessage("TransferToForeignCardMyBank"));
                        break;
                    case "2":
                        pgcont.SetHeader(LocalesClass.GetMessage("TransferToForeignAccountMyBank"));
                        break;
                    case "3":
                        pgcont.SetHeader(LocalesClass.GetMessage("TransferToForeignBank"));
                        break;
                    default:
                        pgcont.SetHeader(LocalesClass.GetMessage("TransferToMyCardOrAccount"));
                        break;
                }
                // LoadSourcePayment reports failure through App.errortext; in that case the page
                // is dropped instead of pushed.
                pgcont.LoadSourcePayment();
                if (App.errortext != "")
                {
                    pgcont = null;
                    return;
                }
                // PushAsync is not awaited, so SetTransferParam fills the transfer fields right
                // after the push starts.
                Navigation.PushAsync(pgcont);
                pgcont.SetTransferParam(vtmpAmount, vtmpDstType, vtmpDstCurrency, vtmpDstName, vtmpDstNumber, vtmpDstInn, vtmpDstMfo, vtmpDestination, vtmpDstIban);
                return;
            }
            if (vTypeTransfer == "payment")
            {
                Cards.Payments.PaymentEntryPage pgcont = new Cards.Payments.PaymentEntryPage();
                pgcont.CloneOldPayment(pcurritem.id);
                Navigation.PushAsync(pgcont);
            }
        }

        /// <summary>
        /// Passes pcurritem, which is null after a multi-select, together with the whole list to
        /// BasketClass.deleteCurrentOperation. The success text carries vErr after the message. The
        /// request result is set to OK in both branches, unlike the load methods, which pass vRes
        /// on.
        /// </summary>
        public void deleteCurrentOperation()
        {
            string vRes="";
            string vErr="";
            string vMessage="";

            BasketClass.deleteCurrentOperation(pcurritem, operationItemCollection, out vRes, out vErr, out vMessage);

            if (vRes != "OK")
            {
                App.RootPg.SetWaitPageError(vErr + vMessage);
            }
            else
            {
                App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("SuccessMove") + "\n " + vErr);
            }
            App.RootPg.SetRequestResult("OK");
        }

        /// <summary>
        /// Reloads the list by calling DoOperation and DoOperationOk directly, within this call
        /// rather than under a wait view, then closes the detail panel.
        /// </summary>
        public void deleteCurrentOperationOk()
        {
            lstOperation.ItemsSource = null;            
            DoOperation();
            DoOperationOk();
            StackLayoutPaymentDetail.IsVisible = false;
        }

        /// <summary>
        /// Copies the source at position oitem into the resend fields and the picker labels. A
        /// negative index, such as the initial -1, changes nothing, and a position past the end of
        /// the list throws.
        /// </summary>
        public void ReturnInputItemSource(int oitem)
        {
            if (oitem < 0)
            {
                return;
            }
            InputSourceItemClass pitem = inputSourceItemCollection[oitem];
            vIdRowSource = oitem;
            vTypeSource = pitem.typesource;
            vIdSource = pitem.idsource;
            vNumberSource = pitem.numbersource;
            vNameSource = pitem.namesource;
            vNameSourceFull = pitem.namesourcefull;
            vCurrency = pitem.currency;
            vCurrencyISO = pitem.currencyiso;
            vDeviceId = pitem.deviceid;
            imgCurrentSource1.Text = pitem.imagelabel;
            lblCurrentNumberSource1.Text = pitem.numbersource;
            lblCurrentCurrencySource1.Text = pitem.currencyiso;
            lblCurrentNameSource1.Text = pitem.namesource;
            lblCurrentRestSource1.Text = pitem.reststr;
            // The balance label is shown only when the item's financyaldata_isvisible flag is
            // true.
            lblCurrentRestSource1.IsVisible = pitem.financyaldata_isvisible;

        }
        
        /// <summary>
        /// Work method for the list. Outside Ree mode it loads operations for vAccount and vCard;
        /// in Ree mode it sends the stored collection and the date strings. Both paths fill
        /// operationItemCollection and vCountOper, and a non-OK vRes becomes the wait page error.
        /// </summary>
        public void DoOperation()
        {
            string vRes = "";
            string vErr = "";
            string vMessage = "";
            
            if (!IsReeLoad)
            {
                OperationClientClass.OperationLoad(operationItemCollection,vAccount,vCard,out vRes,out vErr,out vMessage,out vCountOper);                
            }
            else
            {
                OperationClientClass.OperationExecReeLoad(operationReeStartItemCollection, operationItemCollection, vDateStart, vDateFinish, out vRes, out vErr, out vMessage, out vCountOper);                
            }
            App.RootPg.SetRequestResult(vRes);

            if (vRes != "OK")
            {
                App.RootPg.SetWaitPageError(vErr + vMessage);
                return;
            }
        }

        /// <summary>
        /// Shows the count and the load time, formatted as hours:minutes then day.month.year with
        /// literal dots. It rebinds the list so the ListView picks up the refilled collection.
        /// </summary>
        public void DoOperationOk()
        {
            lblCountPayment.Text = LocalesClass.GetMessage("OperationReestrAllCount") + " ("+vCountOper.ToString()+")";
            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;
            slTimeExec.IsVisible = true;
            lstOperation.ItemsSource = null;
            lstOperation.ItemsSource = operationItemCollection;
        }

        /// <summary>
        /// Dates are sent as day.month.year, for example 05.03.2024. The quoted dots keep the
        /// separator literal whatever the culture. A chosen account or card sets its own field and
        /// clears the other.
        /// </summary>
        public void DoArchiveOperation()
        {
            string vRes, vErr, vMessage;
            string vStartDate;
            string vFinishDate;

            vStartDate = dateStart.Date.ToString("dd'.'MM'.'yyyy");
            vFinishDate = dateFinish.Date.ToString("dd'.'MM'.'yyyy");
            if (pcurrsourceitem != null)
            {
                if (pcurrsourceitem.typesource == "account")
                {
                    vAccount = pcurrsourceitem.numbersource;
                    vCard = "";
                }
                else
                {
                    vCard = pcurrsourceitem.numbersource;
                    vAccount = "";
                }
            }

            // When no source is chosen, the vAccount and vCard values already held are sent
            // unchanged.
            OperationClientClass.OperationArchiveLoad(operationItemCollection, vAccount, vCard, vStartDate, vFinishDate, out vRes, out vErr, out vMessage, out vCountOper);
            App.RootPg.SetRequestResult(vRes);

            if (vRes != "OK")
            {
                App.RootPg.SetWaitPageError(vErr + vMessage);
                return;
            }
        }

        /// <summary>
        /// Same display update as DoOperationOk, run after the archive query.
        /// </summary>
        public void DoArchiveOperationOk()
        {
            lblCountPayment.Text = LocalesClass.GetMessage("OperationReestrAllCount") + " (" + vCountOper.ToString() + ")";
            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;
            slTimeExec.IsVisible = true;
            lstOperation.ItemsSource = null;
            lstOperation.ItemsSource = operationItemCollection;
        }

        /// <summary>
        /// For an account source the id is sent empty and the account number goes as the name; any
        /// other source sends its stored id with an empty name. With no source it returns without
        /// setting any request result.
        /// </summary>
        public void execPaymentOnce()
        {
            string vRes="";
            string vErr="";
            string vMessage="";
            string vSourceId = vIdSource;
            string vSourceName = "";
            
            if (vTypeSource == "")
            {
                return;
            }
            if (vTypeSource == "account")
            {
                vSourceId = "";
                vSourceName = vNumberSource;
            }

            PaymentOnceClass.execPaymentOnce(pcurritem.id, vSourceId, vSourceName, vCurrency, vDeviceId, vAmount, out vRes, out vErr, out vMessage);
            App.RootPg.SetRequestResult(vRes);
            if (vRes != "OK")
            {
                App.RootPg.SetWaitPageError(vErr + vMessage);
            }
            else
            {                
                App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("PaymentCreateOk"));
            }
        }

        /// <summary>
        /// Closes the detail panel once the resend has run.
        /// </summary>
        public void execPaymentOnceOk()
        {
            StackLayoutPaymentDetail.IsVisible = false;
        }

        /// <summary>
        /// Opens details for the item in operationItemCollection whose id equals pcr.id, so the
        /// shown object is the list's own instance. detailsRow serves as the found flag and is
        /// reset at the end. Unlike the tap handlers, it fills the amount through FormattedText
        /// from formatamount. With no match, the panel and pcurritem stay as they were.
        /// </summary>
        public void SetCurrentOperation(OperationItemClass pcr)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            
            detailsRow = 0;
            //START Вывод деталей
            int cnt = operationItemCollection.Count;
            for (int r = 0; r < cnt; r++)
            {
                var tmpar = operationItemCollection[r];
                if (tmpar.id == pcr.id)
                {
                    pcurritem = operationItemCollection[r];
                    detailsRow = 1;
                    break;
                }
            }
            if (detailsRow == 1)
            {
                lblDetailPaymentSource.Text = pcurritem.nameplat;
                lblDetailPaymentName.Text = pcurritem.destinationext;
                lblDestPaymentStatus.Text = pcurritem.statustext;
                entAmount.FormattedText = pcurritem.formatamount;
                StackLayoutPaymentDetail.IsVisible = true;
            }

            //END
            isActive = false;
            detailsRow = 0;
        }

        /// <summary>
        /// Sets the card and account filter used by DoOperation and DoArchiveOperation, leaving the
        /// source chooser visible.
        /// </summary>
        public void SetFilterParam(string vAcc,string vCrd)
        {
            vAccount = vAcc;
            vCard = vCrd;
        }

        /// <summary>
        /// Shows the full-screen wait overlay; being async void, the caller does not wait for the
        /// delay.
        /// </summary>
        public async void ShowStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(100);
        }

        /// <summary>
        /// Hides the full-screen wait overlay, again without the caller waiting for the delay.
        /// </summary>
        public async void ClearStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = false;
            await Task.Delay(100);
        }

        /// <summary>
        /// Row view for lstOperation: a grid of three rows and five columns whose outer columns are
        /// narrow margins. The names passed to CreatorLabel, such as nameplat and amountpay, match
        /// OperationItemClass members that the detail code above reads.
        /// </summary>
        public class lstOperationCell : ViewCell
        {
            public Grid grView;
            private StackLayout slView;
            public Label lbStatusText;
            public Label lbNamePlat;
            public Label lbFormatAmount;
            public Label lbCurrency;
            public Label lbDatePlat;
            public Label lbLAmountFee;
            public Label lbAmountFee;
            public Label lbArrowNext;
            public Label lbDetail;
            public Label lbDestination;

            public lstOperationCell()
            {
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "25*,25*,50*", "3*,54*,28*,12*,3*");
                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
                lbStatusText = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,VTC,HTE", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "statuscolortext");
                lbNamePlat = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTE,LBT", "CentralPanel_Text", "54", null, "nameplat");
                lbFormatAmount = CreatorClass.CreatorLabel(new Label(), "HFE,HTE,VTE,FB,LBN", "CentralPanel_Text", "60", null, "amountpay");
                lbCurrency = CreatorClass.CreatorLabel(new Label(), "HFE,HTE,VTE,FB", "CentralPanel_Text", "60", null, "currency");
                lbDatePlat = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTE,LBN", "CentralPanel_Text", "54", null, "dateplat");
                lbLAmountFee = CreatorClass.CreatorLabel(new Label(), "HEE,HTE,VTE,FB,LBN", "CentralPanel_Text", "60", null, null, "PaymentAmountFee");
                lbAmountFee = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HE,HTE,VTE,FB,LBN", "CentralPanel_Text", "60", null, "amountpayfee");
                lbArrowNext = CreatorClass.CreatorLabel(new Label() { Text = "\uF054" }, "VFE,HFE,VTC,HTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle");
                lbDetail = CreatorClass.CreatorLabel(new Label(), "HFE,VFE", null, "40");
                lbDestination = CreatorClass.CreatorLabel(new Label(), "HTS,VTC,FB", "CentralPanel_Text", "52", null, "nameplatext");

                // slView is the card background spanning the whole cell; the labels added after it
                // draw on top.
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 3);
                Grid.SetColumnSpan(slView, 5);
                // Positions are column then row: name, amount and currency sit in row 0, date and
                // fee in row 1, destination and status in row 2.
                grView.Children.Add(lbStatusText, 3, 2);
                grView.Children.Add(lbNamePlat, 1, 0);
                grView.Children.Add(lbFormatAmount, 2, 0);
                grView.Children.Add(lbCurrency, 3, 0);
                grView.Children.Add(lbDatePlat, 1, 1);
                Grid.SetColumnSpan(lbDatePlat, 2);

                var slAmountFee = CreatorClass.CreatorStack(new StackLayout()
                {
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0,
                    Children =
                    {
                        lbLAmountFee,
                        lbAmountFee
                    }
                }, "OH", null);
                grView.Children.Add(slAmountFee, 2, 1);
                Grid.SetColumnSpan(slAmountFee, 2);
                // lbDetail fills the narrow right column and carries the tap recognizer that calls
                // OnButDetailClicked.
                grView.Children.Add(lbDetail, 4, 1);
                Grid.SetRowSpan(lbDetail, 4);
                grView.Children.Add(lbDestination, 1, 2);
                Grid.SetColumnSpan(lbDestination, 2);
                grView.Margin = new Thickness(0, 5, 0, 5);

                View = grView;
            }
        }
    }
}
