/*
 * Shows the client's cards in a swipeable carousel, each card with a front and a back face. Below
 * it are a currency list and a tools menu that is rebuilt for whichever card is current, and
 * tapping a tool opens that tool's detail page. The constructor sets the localized labels and runs
 * DoLoad synchronously, which fetches payment sources and the shared card list. Initialization
 * then builds the popups, the carousel and the list templates on the main thread and starts a
 * ten-minute message timer. DoLoadClientCardOk copies the shared list into AllCards, selects the
 * first card, and hands off to SetCurrentCardItem, which rebinds the panels and the menu. Request
 * outcomes travel through shared state (App.errortext and App.RootPg's request result), and the
 * isActive flag makes every handler return at once while another action is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using DalroNo;
using NordaLia;

namespace ValsaTo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StartPage : ContentPage
	{
		/// <summary>
		/// Re-entrancy guard shared by every handler: each returns at once while it is true,
		/// otherwise sets it, does its work and clears it. It starts true in the constructor and
		/// stays true until Initialization's main-thread block clears it, so taps and carousel
		/// events that arrive before the popups and carousel exist are ignored.
		/// </summary>
		private bool isActive = false;
		public int vSelectedData = 0;
		public string oResult = "";
		public string oClientError = "";
		public string oInternalError = "";
		public string vBasketCount;
		public string vMessageCount;
		public int vRequestDepositCount;
		public int vRequestDepositExecCount;
		/// <summary>
		/// Reset to 0 by SetCounters on the first appearance of the page.
		/// </summary>
		public int vStartReturn = 0;
        /// <summary>
        /// Counts VirifyToFinish calls made while willFinish is set; OnAppearing resets it to 0 on
        /// every appearance.
        /// </summary>
        public int vCounterExit = 0;
        /// <summary>
        /// Threshold for vCounterExit: FinishApp runs on the call that pushes the counter above 30,
        /// that is the 31st counted call.
        /// </summary>
        public int vCounterMaxExit = 30;
        /// <summary>
        /// While false, strings published as "OnMessageReceived" are shown as an info popup on this
        /// page's SlPopupPage.
        /// </summary>
        public bool isAppearing = false;
		/// <summary>
		/// Filled with message items by DoMessageCountTimer through
		/// ClientInfoClass.MessagesLoadCurrentTime.
		/// </summary>
		public ObservableCollection<OperationItemClass> newmesItemCollection = new ObservableCollection<OperationItemClass>();
        /// <summary>
        /// Item source of lstCurrency, rebound in the constructor and again on the first
        /// OnAppearing; DoCurrencyStart fills it.
        /// </summary>
        public ObservableCollection<CurrencyItemClass> currencyItemCollection = new ObservableCollection<CurrencyItemClass>();
        /// <summary>
        /// Rows of the tools menu for the current card, rebuilt from scratch by DoLoadToolsMenu.
        /// </summary>
        public ObservableCollection<MainMenuItemClass> menuToolsItemCollection = new ObservableCollection<MainMenuItemClass>();
        /// <summary>
        /// Payment sources loaded by DoLoadPaymentSource; GetDebSource searches it to set each
        /// card's debsource flag.
        /// </summary>
        public ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
        /// <summary>
        /// Chooses between the open-card and closed-card lists in DoLoad, and which "no cards"
        /// label shows when the list is empty. When true, payment sources are not reloaded.
        /// </summary>
        private bool switchToClosedCards = false;
        /// <summary>
        /// The carousel's item source: a field-by-field copy of Cards.Data.All.Cards rebuilt by
        /// FillCurrentCardData, so index j here matches index j in the shared list.
        /// </summary>
        public List<CardItemClass> AllCards {get;set;}
		/// <summary>
		/// The AllCards copy of the card on screen. Null means no card is selected, and
		/// SetCurrentCardItem, DoLoadToolsMenu and several actions return early on it.
		/// </summary>
		public CardItemClass cardItemSelected =null;
		Cards.Data.OperationsClass this_card_operations;
		Cards.Data.StatementsClass this_card_statements;
		/// <summary>
		/// The entry in the shared Cards.Data.All.Cards list whose _currnum matches
		/// cardItemSelected; most detail pages receive this object rather than the AllCards copy.
		/// </summary>
		public Cards.Data.CardItemClass cardItemOldSelected = null;
		public string selectAction;
		public ImageSource selectImg;
        public Uri selectURL;
        /// <summary>
        /// Index into AllCards taken from the carousel item's _currnum. SetCurrentCardItem and
        /// OnCardSelectDetail index AllCards with it, so _currnum must equal the card's position in
        /// the list.
        /// </summary>
        private int CurrentCardIndex = 0;
        /// <summary>
        /// False only until the first OnAppearing has run its load block; later appearances skip
        /// that block and keep the current carousel position.
        /// </summary>
        private bool notAppearing = false;
        private DateTime _statementDate1;
        private DateTime _statementDate2;
        /// <summary>
        /// While true, VirifyToFinish counts calls toward forcing the app to finish; OnAppearing
        /// clears it on every appearance.
        /// </summary>
        private bool willFinish = false;
        public string vTypeTransfer;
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
        /// <summary>
        /// Popup views created once by SetPopupData. WpViewAfter lives alone in SlPopupWaitPage,
        /// the overlay that ShowStaticWaitPage and ClearStaticWaitPage toggle; the rest go into
        /// SlPopupPage.
        /// </summary>
        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;

        // Other pages
        private ClientMessagePage pageUserMessage;
        private CurrencyRatePage pageCurrencyRate;

        /// <summary>
        /// Public handles to this page's popup and shadow containers, set in SetPopupData, so that
        /// other code can pass them to App.RootPg (OnButDocumentSendClicked reads them through
        /// App.StartPg).
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Builds a new Command on every read, wrapping SetLongPressLabel. The long-press effect on
        /// the card-number and IBAN labels runs it with the label itself as the parameter.
        /// </summary>
        public System.Windows.Input.ICommand SetLongPressLabelCommand
        {
            get
            {
                return new Xamarin.Forms.Command(SetLongPressLabel);
            }
        }

        public void SetLongPressLabel(object sender)
        {
            // The parameter is the label that CreateCarouselView set as the effect's command
            // parameter, which is why the cast to Label holds.
            CommUtilsClass.SetLongPressData((Label)sender);
        }

        public StartPage()
        {
            // Raised before anything else, so handlers ignore input until Initialization releases
            // it on the main thread.
            isActive = true;

            // Created before DoInitialize and any later FillCurrentCardData call, because that
            // method clears and refills this list.
            AllCards = new List<CardItemClass>();

            // Must run before the label assignments below, since the named XAML elements are
            // created here.
            InitializeComponent();

            lblVersionAlert.Text = DalroNo.LocalesClass.GetMessage("VersionAlert");
            lblVersionAlertRequest.Text = DalroNo.LocalesClass.GetMessage("VersionAlertRequest");
            lblCancel.Text = DalroNo.LocalesClass.GetMessage("Cancel");
            lblNameMainMenu.Text = DalroNo.LocalesClass.GetMessage("NameMainMenu");
            lblMyRequests.Text = DalroNo.LocalesClass.GetMessage("MyRequests");
            lblMyBasket.Text = DalroNo.LocalesClass.GetMessage("MyBasket");
            lblMyTools.Text = DalroNo.LocalesClass.GetMessage("MyTools");
            lblMyBankConnect.Text = DalroNo.LocalesClass.GetMessage("MyBankConnect");
            lblMyExit.Text = DalroNo.LocalesClass.GetMessage("MyExit");
            lblMyImageDoc.Text = DalroNo.LocalesClass.GetMessage("MyImageDoc");
            lblConnectToBank.Text = DalroNo.LocalesClass.GetMessage("ConnectToBank");
            lblCurrencyRateHeader.Text = DalroNo.LocalesClass.GetMessage("CurrencyRateHeader");
            lblNoCards.Text = Cards.LocalesClass.GetMessage("NoCards");
            lblNoClosedCards.Text = Cards.LocalesClass.GetMessage("NoClosedCards");

            // DoLoad runs synchronously on the constructing thread, fetching payment sources and
            // the card list before the page is shown; its outcome is left in App.RootPg's request
            // result.
            DoInitialize();

            // Lets bindings in the XAML resolve against this page's public members.
            BindingContext = this;

            lstCurrency.ItemsSource = currencyItemCollection;
            lstMenuToolsItems.ItemsSource = menuToolsItemCollection;

            // Sets up the floating bottom buttons and wires OnMobileItemClick to two of them; the
            // three calls below then switch slots 1 to 3 to the "ThisBackActive" state.
            SlFloatButton.setStandartButtonBottom(null, OnMobileItemClick, "2", null, OnMobileItemClick, "3", "Mobile.png", 0, "13");
            SlFloatButton.setChangeButton(1, "ThisBackActive");
            SlFloatButton.setChangeButton(2, "ThisBackActive");
            SlFloatButton.setChangeButton(3, "ThisBackActive");

            // Runs on the thread pool. Initialization posts its UI work to the main thread, so the
            // constructor returns before the popups and carousel exist.
            Task.Run(() => Initialization());


            // This button is only shown by DoLoadClientCardOk when the open-card list is empty.
            btnGoToAccount.setStandartActiveButton(OnAccountMobileItemClick, "*NoCardsGoToAccount");

            // Subscribed for the page's lifetime; the string that comes in is shown as-is in an
            // info popup, and only while isAppearing is false.
            MessagingCenter.Subscribe<string>(this, "OnMessageReceived", (sender) =>
            {
                Console.WriteLine("--->" + "start_page: " + sender + ".");
                if (this.isAppearing == false)
                {
                    CommonLib.showMessageInfo(SlPopupPage, sender);
                }
            });

            // Routes messages from other pages by their sender string. "StartPage" hands arg to
            // RootPg.processReturnCode, "page_reaload" does a full network refresh, and
            // "page_load_card" only rebinds the card list already loaded. Any other sender is
            // ignored, and publishers must match these spellings exactly.
            MessagingCenter.Subscribe<string, string>(this, "FromOtherPage", (sender, arg) =>
            {
                switch (sender)
                {
                    case "StartPage":
                        App.RootPg.processReturnCode(arg);
                        break;
                    case "page_reaload":
                        refreshCardData();
                        break;
                    case "page_load_card":
		        // Posted to the main thread because it touches views. The first delay lets the
		        // wait overlay render before the synchronous DoLoadClientCardOk occupies the
		        // thread.
		        Device.BeginInvokeOnMainThread(async () =>
                    {
                        ShowStaticWaitPage();
                        await Task.Delay(100);
			DoLoadClientCardOk();
                        await Task.Delay(100);
                        ClearStaticWaitPage();
                    });
                        break;
                }
            });
        }

        /// <summary>
        /// Full refresh: builds a fresh carousel, shows the pull-to-refresh spinner and the wait
        /// overlay, then reloads from the network through DoLoad. If the result is not "OK" it
        /// hands over to ReturnToLoginPageIfSessionEnded and stops; otherwise it rebinds the cards
        /// and hides both indicators.
        /// </summary>
        public void refreshCardData()
        {
            Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Must come first: it replaces lstDatazone with a new instance, and
                        // DoLoadClientCardOk later sets that instance's Position and ItemsSource.
                        CreateCarouselView();
                        refreshlstRequest.IsRefreshing = true;
                        ShowStaticWaitPage();
                        await Task.Delay(100);
                        DoLoad();
                        if (App.RootPg.GetRequestResult() != "OK")
                        {
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                            return;
                        }
                        DoLoadClientCardOk();
                        ClearStaticWaitPage();
                        await Task.Delay(100);
                        refreshlstRequest.IsRefreshing = false;
                });
        }

        /// <summary>
        /// Builds a new Command wrapping refreshCardData on every read.
        /// </summary>
        public ICommand refreshCommand => new Command(refreshCardData);

        /// <summary>
        /// Builds a new CarouselView on each call and swaps it into slCardBox. Each item is a 1x1
        /// grid that stacks two grids in the same cell: the front face, bound to visible_face, and
        /// the back face, bound to visible_oborot. Their bound visibility decides which face shows,
        /// and tapping the card runs OnCardSelectDetail, which toggles visible_return.
        /// </summary>
        private void CreateCarouselView()
        {
            lstDatazone = new Xamarin.Forms.CarouselView
            {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    PeekAreaInsets = 10,
                    Loop = false,
            };

            lstDatazone.ItemTemplate = new DataTemplate(() =>
            {
                // The first size string holds the 8 row heights and the second the 5 column
                // widths, which matches the image spanning 8 rows and 5 columns below. The star
                // columns split whatever width is left after the two 10-unit margins; at 320 wide,
                // 300 remain and become 126, 81 and 93.
                Grid grCardBody = CreatorClass.CreatorGrid(new Grid(),
                            "ListInto_Background", "14*,14*,20*,12*,12*,12*,16*,5", "10,42*,27*,31*,10");
                        grCardBody.SetBinding(IsVisibleProperty, "visible_face");

                Image imgCard = new Image { Margin = 0, IsOpaque = true, Aspect = Aspect.Fill };
                        imgCard.SetBinding(Image.SourceProperty, "cardimage");

                Label lblStatText = CreatorClass.CreatorLabel(new Label(),
                            "FB,HFE,VFE,HTC,VTC,LBT", "CardPanel_Text", "46",
                            null, "stattext");
                        lblStatText.SetBinding(Label.TextColorProperty, "stattext_colorvalue");
                        lblStatText.SetBinding(IsVisibleProperty, "stattext_visible");

                Label lblHolderName = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,VFE,HTE,VTE,LBT", "CardPanel_Text", "48",
                            null, "holdername_formattedstr");

                Label lblProcRest = CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(0,0,10,0) },
                            "HFE,VFE,HTE,VTC,LBT", "CardPanel_Text", "56",
                            null, "procresttext");
                        lblProcRest.SetBinding(IsVisibleProperty, "procrest_visible");

                // Tapping this label runs OnMenuTooIsItemSelected, whose "proccard" case opens
                // DoProcCard; the label's visibility follows mustproc_visible.
                Label lblProcCard = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,HTC,LBT", "CardPanel_Text", "52",
                            null, null, "ActivateNow",
                            "*proccard", OnMenuTooIsItemSelected);
                        lblProcCard.SetBinding(IsVisibleProperty, "mustproc_visible");

                StackLayout stProc_Card = new StackLayout{ Margin = 0, Padding = 0, Spacing = 0,
                        Children = { lblProcCard }
                    };

                // This wrapper stack gets its own binding to visible_face, so the label inside
                // hides along with the front face.
                StackLayout stProcCard = CreatorClass.CreatorStack(stProc_Card, "HFE,VFE", null);
                        stProcCard.SetBinding(IsVisibleProperty, "visible_face");

                Label lblCurrentInfo = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HS,HTS,FB,FMT,LBN", "CardPanel_Text", "80",
                            null, "availamount_FS");
                        lblCurrentInfo.SetBinding(IsVisibleProperty, "financyaldata_isvisible");

                // The available amount and the currency code sit side by side, 10 units apart;
                // only the amount label has a visibility binding.
                StackLayout stCurrentInfo = new StackLayout { Margin = 0, Padding = 0, Spacing = 10,
                        Children = { lblCurrentInfo, CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HTS,FB,LBN", "CardPanel_Text", "80", null, "curriso")}
                    };

                StackLayout stAccountBody = CreatorClass.CreatorStack(stCurrentInfo, "HFE,VFE,OH");

                // The three title and value pairs below share the row layout: titles go in column
                // 1 and values in column 2, on rows 3, 4 and 5.
                Label lblCreditLimit = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,VFE,HTS,VTE,LBM", "CardPanel_ActiveText", "42",
                            null, null, "*creditLimit");
                        lblCreditLimit.SetBinding(IsVisibleProperty, "financyallimitdata_isvisible");

                Label lblOverdraft = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,VFE,HTE,VTC,FB,FMT,LBN", "CardPanel_Text", "60",
                            null, "overdraft_FS");
                        lblOverdraft.SetBinding(IsVisibleProperty, "financyallimitdata_isvisible");

                Label lblAmountOtherTitle = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                           "HFE,VFE,HTS,VTE,LBM", "CardPanel_ActiveText", "42",
                            null, null, "*AmountOther");
                        lblAmountOtherTitle.SetBinding(IsVisibleProperty, "financyallimitdata_isvisible");

                Label lblAmountOther = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,VFE,HTE,VTC,FB,FMT,LBN", "CardPanel_Text", "60",
                            null, "amountother_FS");
                        lblAmountOther.SetBinding(IsVisibleProperty, "financyallimitdata_isvisible");

                Label lblOverPayTitle = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                           "HFE,VFE,HTS,VTE,LBM", "CardPanel_ActiveText", "42",
                            null, null, "*AccountOverAmount");
                        lblOverPayTitle.SetBinding(IsVisibleProperty, "overpaydata_isvisible");

                Label lblOverPay = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,VFE,HTE,VTC,FB,FMT,LBN", "CardPanel_Text", "60",
                            null, "overamount_FS");
                        lblOverPay.SetBinding(IsVisibleProperty, "overpaydata_isvisible");

                Label lblFullCardName = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = new Thickness(15,0,0,0) },
                            "HFE,VFE,VTS,LBT", "CardPanel_Text", "60",
                            null, "name");

                // The card image spans every row and column as the background, and it is added
                // first so the labels added later draw over it.
                grCardBody.Children.Add(imgCard, 0, 0); Grid.SetRowSpan(imgCard, 8); Grid.SetColumnSpan(imgCard, 5);
                grCardBody.Children.Add(lblStatText, 2, 0); Grid.SetColumnSpan(lblStatText, 2);
                // Grid.Children.Add takes column then row: the holder name goes in column 1 of row
                // 0 and spans 3 columns, sharing the row with the status text in columns 2 and 3.
                grCardBody.Children.Add(lblHolderName, 1, 0); Grid.SetColumnSpan(lblHolderName, 3);
                grCardBody.Children.Add(stAccountBody, 1, 2); Grid.SetColumnSpan(stAccountBody, 2);//INfoAccount
                grCardBody.Children.Add(lblProcRest, 1, 1); Grid.SetColumnSpan(lblProcRest, 4);
                // Placed at column 3, row 2, spanning 2 columns and 2 rows, to the right of the
                // account amounts.
                grCardBody.Children.Add(stProcCard, 3, 2); Grid.SetColumnSpan(stProcCard, 2); Grid.SetRowSpan(stProcCard, 2);

                grCardBody.Children.Add(lblCreditLimit, 1, 3);
                grCardBody.Children.Add(lblOverdraft, 2, 3);
                grCardBody.Children.Add(lblAmountOtherTitle, 1, 4);
                grCardBody.Children.Add(lblAmountOther, 2, 4);
                grCardBody.Children.Add(lblOverPayTitle, 1, 5);
                grCardBody.Children.Add(lblOverPay, 2, 5);
                grCardBody.Children.Add(lblFullCardName, 1, 6); Grid.SetColumnSpan(lblFullCardName, 3);

                // The back face uses the same 8 row heights but different columns; at 300 units of
                // star width the columns become 48, 159 and 93, which gives the card number and
                // IBAN the wide middle column.
                Grid grCardBodyReturn = CreatorClass.CreatorGrid(new Grid(),
                            "ListInto_Background", "14*,14*,20*,12*,12*,12*,16*,5", "10,16*,53*,31*,10");
                        grCardBodyReturn.SetBinding(IsVisibleProperty, "visible_oborot");

                Image imgCardOn = new Image { Margin = 0, IsOpaque = true, Aspect = Aspect.Fill };
                        imgCardOn.SetBinding(Image.SourceProperty, "cardimageret");

                Label lblCardNumberTitle = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,VFE,HTS,VTC,LBM", "CardPanel_ActiveText", "50",
                            null, null, "*CardNumberFullThis");

                Label lblCardNumber = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,VFE,HTS,VTC,LBN", "CardPanel_Text", "56",
                            null, "fullnumber_formattedstr");
                        // The effect is resolved by its registered "group.name" key. A long press
                        // runs SetLongPressLabelCommand with the label as the parameter, which
                        // SetLongPressLabel casts back to Label.
                        lblCardNumber.Effects.Add(Effect.Resolve("Raldavo.LongPressedEffect"));
                        effects.LongPressedEffect.SetCommand(lblCardNumber, SetLongPressLabelCommand);
                        effects.LongPressedEffect.SetCommandParameter(lblCardNumber, lblCardNumber);

                // The "IBAN" caption is literal text, not localized, and it is the only label on
                // the back face without a binding.
                Label lblCardIban = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0, Text = "IBAN" }, "HFE,VFE,HTS,VTC,LBM",
                            "CardPanel_ActiveText", "50");

                Label lblCardIbanNumber = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = 0 },
                            "HFE,VFE,HTS,VTC,LBN", "CardPanel_Text", "48",
                            null, "iban");
                        lblCardIbanNumber.Effects.Add(Effect.Resolve("Raldavo.LongPressedEffect"));
                        effects.LongPressedEffect.SetCommand(lblCardIbanNumber, SetLongPressLabelCommand);
                        effects.LongPressedEffect.SetCommandParameter(lblCardIbanNumber, lblCardIbanNumber);

                Label lblCardDate = CreatorClass.CreatorLabel(new Label{ Margin = 0, Padding = new Thickness(0,0,20,0) },
                            "HFE,VFE,HTS,VTC,FB,LBN", "CardPanel_Text", "50",
                            null, "expdate");

                grCardBodyReturn.Children.Add(imgCardOn, 0, 0); Grid.SetRowSpan(imgCardOn, 8); Grid.SetColumnSpan(imgCardOn, 5);
                grCardBodyReturn.Children.Add(lblCardNumberTitle, 1, 1);
                grCardBodyReturn.Children.Add(lblCardNumber, 2, 1); Grid.SetColumnSpan(lblCardNumber, 2);
                grCardBodyReturn.Children.Add(lblCardIban, 1, 2);
                grCardBodyReturn.Children.Add(lblCardIbanNumber, 2, 2); Grid.SetColumnSpan(lblCardIbanNumber, 2);
                grCardBodyReturn.Children.Add(lblCardDate, 1, 6); Grid.SetColumnSpan(lblCardDate, 2);

                // Both faces occupy cell (0,0), so they overlap exactly; only their bound
                // IsVisible values decide which one is seen.
                Grid grCardAll = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "*", "*");
                        grCardAll.Children.Add(grCardBody, 0, 0);
                        grCardAll.Children.Add(grCardBodyReturn, 0, 0);

                StackLayout vsCard = new StackLayout
                    {
                        Children = { grCardAll },
                    };

                // The tap covers the whole card. OnCardSelectDetail acts on
                // AllCards[CurrentCardIndex], not on the tapped item, so it flips whichever card
                // is current.
                var tgrCard = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                    };
                        tgrCard.Tapped += OnCardSelectDetail;

                        vsCard.GestureRecognizers.Add(tgrCard);

                return vsCard;
            });
            // Hooked after the template is in place; carousel swipes reach OnCurrentItemChanged,
            // which updates the selection unless isActive is set.
            lstDatazone.CurrentItemChanged += OnCurrentItemChanged;
            // Links the page's indicator dots to this carousel instance; every rebuild has to
            // re-link them.
            lstDatazone.IndicatorView = CarouselIndicator;

            // Clearing slCardBox first keeps repeated calls from stacking old carousels; the
            // refresh view and indicator are added back in this order.
            refreshlstRequest.Content = lstDatazone;

		    slCardBox.Children.Clear();
            slCardBox.Children.Add(refreshlstRequest);
            slCardBox.Children.Add(CarouselIndicator);
        }

        /// <summary>
        /// Called once from Initialization on the main thread. Each call creates and adds another
        /// full set of popup views, and it sets SlPopExt and SlShadExt to this page's containers.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
 
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);

            SlPopupWaitPage.Children.Add(WpViewAfter);

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        public void OnButWarningCloseClicked(object sender, EventArgs e)
        {
            slWainingVersion.IsVisible = false;
        }

        /// <summary>
        /// Picks the store link by platform: "iOS" gets AppStoreUrl and any other platform gets
        /// PlayMarketUrl. It opens the link only when Launcher reports that the URI can be opened,
        /// and otherwise does nothing.
        /// </summary>
        public async void OnButWarningReloadClicked(object sender, EventArgs e)
        {
            Uri uri_go = null;
            if (Device.RuntimePlatform == "iOS"){
                uri_go = new Uri(ConfigClass.AppStoreUrl);
            }else{
                uri_go = new Uri(ConfigClass.PlayMarketUrl);
            }
            if (uri_go != null) {
                var supports = await Launcher.CanOpenAsync(uri_go);
                if (supports){
                    await Launcher.OpenAsync(uri_go);
                }    
            }
        }

        /// <summary>
        /// Every appearance resets the exit counter and willFinish, clears the client address and
        /// shows waiting messages. The first appearance alone also reloads limit types, rebinds the
        /// cards (back to the first card), sets the version banner and resets the counters.
        /// </summary>
        protected override async void OnAppearing()
        {   
            base.OnAppearing();
            willFinish = false;
            vCounterExit = 0;
            if (notAppearing == false){
                lstCurrency.ItemsSource = currencyItemCollection;
                Cards.Data.All.CardLimitTypes.Load(false);

                DoLoadClientCardOk();

                // The banner shows when the server's minor version is newer than the local one;
                // see CheckVersion.
                slWainingVersion.IsVisible = CheckVersion();
                await SetCounters();
                await Task.Delay(50);
            }

        

            // Set after the first load so that returning from a detail page does not rebind the
            // cards and jump the carousel back to the first card.
            notAppearing = true;
            App.ClearClientAddress();

            // Messages found are shown via ShowNewMessage, which is not awaited here, so
            // OnAppearing ends before the message flow finishes.
            if (App.RootPg.isFoundMessages())
            {
                ShowNewMessage();
            }

        }

        /// <summary>
        /// Compares only the second dot-separated part of each version string. Local "1.12.3"
        /// against a server "1.13.0" compares 12 with 13 and returns true; against "2.3" it
        /// compares 12 with 3 and returns false. A null or empty server version returns false, and
        /// a missing or non-numeric part counts as 0.
        /// </summary>
        private bool CheckVersion()
        {
            // DevApp
            if ((App.RootPg.DevVersionApp == null)||(App.RootPg.DevVersionApp == "")){
                return false;
            }
            string vLocVer = DalroNo.LocalesClass.GetMessage("Version");
            string[] vLocVerData = vLocVer.Split(new char[] {'.'});
            string[] vDevVerData = App.RootPg.DevVersionApp.Split(new char[] {'.'});
            int iLocVerData = 0;
            int iDevVerData = 0;
            int decount = 0;
            foreach(string arrayData in vLocVerData)
            {
                // Only index 1 is parsed; the loop still walks every part but ignores the rest.
                if (decount == 1){
                    int.TryParse(arrayData, out iLocVerData);
                }
                decount++;
            }
            decount = 0;
            foreach(string arrayData in vDevVerData)
            {
                if (decount == 1){
                    int.TryParse(arrayData, out iDevVerData);
                }
                decount++;
            }
            if (iDevVerData > iLocVerData){
                return true;
            }
            return false;
        }

        /// <summary>
        /// An async void method returns to the caller as soon as it reaches the delay, so the
        /// caller never waits for it. Callers that need the overlay rendered first add their own
        /// Task.Delay.
        /// </summary>
        public async void ShowStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(100);
        }

        public async void ClearStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = false;
            await Task.Delay(100);
        }

        /// <summary>
        /// When IsWaitAfterPush is set, it waits the configured delay before and after. It hands
        /// StartMessage and StartMessageOk to RootPg.showWaitAsync2 with this page's popup
        /// containers. Found messages are cleared only if that call does not throw, and any
        /// exception is swallowed.
        /// </summary>
        public async void ShowNewMessage()
        {
			if (App.RootPg.IsWaitAfterPush)
			{
				await Task.Delay(ConfigClass.waitAfterPush);
			}
            try
            {
                await App.RootPg.showWaitAsync2(StartMessage, StartMessageOk, null, SlPopupPage, SlPopupShadowPage);
                App.RootPg.clearFoundMessages();
            }
            catch
            {
            }
			if (App.RootPg.IsWaitAfterPush)
			{
				await Task.Delay(ConfigClass.waitAfterPush);
			}
		}

        public void SetLocaleMessage()
        {
        }

        /// <summary>
        /// The back action is layered: while a popup is visible it only closes the popup stack;
        /// otherwise it calls GoToLoginPage(true), which asks the platform to exit the app.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive){ return; }
            isActive = true;
            if (SlPopupPage.IsVisible)
            {
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
            }
            else
            {
                GoToLoginPage(true);
            }

            isActive = false;
        }

        /// <summary>
        /// Returning true stops the default back navigation; the real handling is posted to the
        /// main thread so it runs after this callback returns.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnButRetClicked(null, null);
            });
            return true;
        }

        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive){ return; }
            isActive = true;
            // Opens the main menu inside this page's popup containers; the guard only covers the
            // synchronous call.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        private void Handle_CurrItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Builds a CameraPage and runs its DoCamera and DoCameraOk steps through showWaitAsync2
        /// using App.StartPg's containers. A non-empty App.errortext means failure: the page is
        /// dropped and, after 3 seconds, the session is checked. Otherwise the page is pushed.
        /// Exceptions are swallowed, and the guard is released at the end either way.
        /// </summary>
        public async void OnButDocumentSendClicked(object sender, EventArgs e)
        {
            if (isActive){ return; }
            isActive = true;
            try{
                var pageWCanera = new CameraPage();
                    await App.RootPg.showWaitAsync2(pageWCanera.DoCamera, pageWCanera.DoCameraOk,
                        null, App.StartPg.SlPopExt, App.StartPg.SlShadExt);
                    if (App.errortext != ""){
                        pageWCanera = null;
                        await Task.Delay(3000);
                        await App.RootPg.ReturnToLoginPageIfSessionEnded();
                    }else{
                        await Navigation.PushAsync(pageWCanera);
                    }
            }catch{
            }
			if (App.RootPg.IsWaitAfterPush)
			{
				await Task.Delay(ConfigClass.waitAfterPush);
			}
            isActive = false;
        }

        public async void OnButMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive){ return; }
            isActive = true;
            try{
                // The sender's command parameter is used as the menu action name; if this throws,
                // the guard is cleared and the method continues to the same final release.
                App.RootPg.SetMenuActionItem(CommUtilsClass.GetCommandParameter(sender), true, true, null, null);
            }catch{
                isActive = false;
            }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        public void DoMessageCount()
        {
            // Only vMessageCount is kept; the three other out values are discarded.
            string vMessParms01 = "";
            string vMessParms02 = "";
            string vMessParms03 = "";
            vMessageCount = "0";
            ClientInfoClass.MessageCount(out vMessParms01,
                out vMessParms02, out vMessParms03,
                out vMessageCount);
        	Device.BeginInvokeOnMainThread(() =>
        	{
        	});
        }

        /// <summary>
        /// Called every 600 seconds by the timer in StartTimerRequest. Besides the count, it loads
        /// messages into newmesItemCollection and passes isFixedNewMessage through (the timer
        /// passes false).
        /// </summary>
        public void DoMessageCountTimer(bool isFixedNewMessage)
        {
	        string vMessParms01 = "";
	        string vMessParms02 = "";
	        string vMessParms03 = "";
	        vMessageCount = "0";
	        ClientInfoClass.MessageCount(out vMessParms01,
	            out vMessParms02, out vMessParms03,
	            out vMessageCount);
	        ClientInfoClass.MessagesLoadCurrentTime(newmesItemCollection, isFixedNewMessage);
        }        

        /// <summary>
        /// With false it builds a new LoginPage, pushes it, then removes this page and stores a
        /// fresh StartPage in App.StartPg, whose constructor runs its own DoLoad. With true it asks
        /// the platform IFinishApp service to exit and swallows any failure.
        /// </summary>
        public async void GoToLoginPage(bool loadloginpage = false)
        {
            if (!loadloginpage)
            {
                App.LoginPg.isEnterFieldFocus = false;
                App.LoginPg = null;
                GC.Collect();
                App.LoginPg = new LoginPage();
                // The login page is pushed before this page is removed, so the navigation stack is
                // never left empty.
                await Navigation.PushAsync(App.LoginPg);
                App.LoginPg.ClosePageImmediate();
                Navigation.RemovePage(App.StartPg);
                App.StartPg = null;
                GC.Collect();
                App.StartPg = new StartPage();
            }
            else
            {
                try{
                    DependencyService.Get<IFinishApp>().ExitApp();
                }catch {
                }
            }
        }

        public async Task SetCounters()
        {
            vStartReturn = 0;
            await Task.Delay(50);
        }

        /// <summary>
        /// Returns the current willFinish. While it is set, each call adds one to vCounterExit; the
        /// call that moves it from 30 to 31 calls FinishApp and clears willFinish, so that call
        /// returns false.
        /// </summary>
        public bool VirifyToFinish()
        {
            if (willFinish){
                vCounterExit++;
                if (vCounterExit > vCounterMaxExit){
                    DependencyService.Get<IFinishApp>().FinishApp();
                    willFinish = false;
                }
            }
            return willFinish;
        }

        /// <summary>
        /// First half of the message flow: builds the message page and loads it with DoMessage. A
        /// non-empty App.errortext means the load failed, and the page reference is dropped.
        /// </summary>
        public void StartMessage()
        {
            GC.Collect();
            pageUserMessage = new ClientMessagePage();
            pageUserMessage.DoMessage();
            if (App.errortext != ""){
                pageUserMessage = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Second half: it needs the page left by a successful StartMessage, finishes it with
        /// DoMessageOk and pushes it.
        /// </summary>
        public async void StartMessageOk()
        {
            pageUserMessage.DoMessageOk();
            await Navigation.PushAsync(pageUserMessage);
        }

        /// <summary>
        /// Same two-step pattern as StartMessage. The caller, OnImgRequestCurrensyClicked, pushes
        /// the page only when the request result is "OK".
        /// </summary>
        public void StartCurrencyRate()
        {
            GC.Collect();
            pageCurrencyRate = new CurrencyRatePage();
            pageCurrencyRate.DoCurrency();
            if (App.errortext != ""){
                pageCurrencyRate = null;
                GC.Collect();
            }
        }

        public async void StartCurrencyRateOk()
        {
            await Navigation.PushAsync(pageCurrencyRate);
        }

        public void DoCurrencyStart()
        {
            // Fills currencyItemCollection, which lstCurrency displays.
            CurrencyClass.CurrencyOnlineStart(currencyItemCollection);
        }

        public void StartTimerRequest()
        {
            // Fires every 600 seconds (ten minutes); returning true keeps the timer repeating, and
            // the catch makes sure a failing refresh still reaches that return.
            Device.StartTimer(TimeSpan.FromSeconds(600), () =>
            {
                try{
                    DoMessageCountTimer(false);
                }catch(Exception){
                }  
                return true;
            });
        }


        /// <summary>
        /// Shows the overlay, loads currency rates synchronously, and pushes the rate page only
        /// when the request result is "OK". It waits the post-push delay when configured, then
        /// hides the overlay.
        /// </summary>
        public async void OnImgRequestCurrensyClicked(object sender, EventArgs e)
        {
            if (isActive){ return; }
            isActive = true;

            ShowStaticWaitPage();

            StartCurrencyRate();
            if (App.RootPg.GetRequestResult() == "OK"){
                StartCurrencyRateOk();
            }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            ClearStaticWaitPage();
            isActive = false;
        }

        /// <summary>
        /// Writes an entry and an exit record to RootPg's protocol around the contact-center call;
        /// failures in that call are swallowed.
        /// </summary>
        public void OnContactCenterClicked(object sender, EventArgs e)
        {
            if (isActive){ return; }
            isActive = true;
            App.RootPg.addPtococolApp("OnContactCenterClicked = true");
            try{
                CommUtilsClass.ShowContactCenter(this);
            }catch{
            }
            isActive = false;
            App.RootPg.addPtococolApp("OnContactCenterClicked = false");
        }

        /// <summary>
        /// Clearing the selection lets the same row be tapped again.
        /// </summary>
        private void Handle_ItemCurrencyTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private void Handle_ItemCurrencySelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null, and this return ends
            // that second pass.
            if (e.SelectedItem == null){
                return;
            }
            ((ListView)sender).SelectedItem = null;
            // With no currency items loaded, a selection does nothing; otherwise it opens the rate
            // page as the currency button does.
            if (currencyItemCollection.Count==0){
                return;
            }
            OnImgRequestCurrensyClicked(sender, e);
        }

        public void DoCardAccountReloadSessionData()
        {
            ClientInfoClass.ClientCardReload();
            ClientInfoClass.ClientAccountReload();
        }

        public void DoInitialize()
        {
            // Only a synchronous DoLoad; the constructor relies on it to have the card list ready
            // before the first OnAppearing.
            DoLoad();
        }

        /// <summary>
        /// Starts what the page has and nothing else starts: the popup views (SlPopExt/SlShadExt),
        /// the card carousel with its template, the row templates of the currency and tools lists
        /// (nested cells, which XAML cannot name; the tools rows get their taps from
        /// CreateMenuCell), and the message timer. Then it releases the guard that the constructor
        /// set. Runs on the thread pool (constructor), so the views are built on the main thread.
        /// </summary>
        public void Initialization()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetPopupData();
                CreateCarouselView();
                lstCurrency.ItemTemplate = new DataTemplate(typeof(lstCurrencyCell));
                lstMenuToolsItems.ItemTemplate = new DataTemplate(CreateMenuCell);
                isActive = false;
            });
            StartTimerRequest();
        }

        /// <summary>
        /// Payment sources are reloaded only for the open-card view, and they have to be in place
        /// before FillCurrentCardData, which reads them through GetDebSource. The shared card list
        /// is cleared and reloaded. A non-empty errorText becomes App.errorheader and App.errortext
        /// with the result "ERROR"; otherwise the result is "OK".
        /// </summary>
        private void DoLoad()
        {
            if (!switchToClosedCards)
            {
                DoLoadPaymentSource();
            }

			Cards.Data.All.Cards.Clear();
            Cards.Data.All.Cards.Load(true, switchToClosedCards);
            // An empty errorText is the success signal, and the page title becomes the error
            // header on failure.
            if (Cards.Data.All.Cards.errorText != "")
            {
                App.errorheader = Title;
                App.errortext = Cards.Data.All.Cards.errorText;
                App.RootPg.SetRequestResult("ERROR");
                return;
            }
            App.RootPg.SetRequestResult("OK");
        }

        private void DoLoadPaymentSource()
        {
            // The three out values are discarded; only the filled inputSourceItemCollection is
            // used.
            string ebwpSourceADD = "";
            string ActiveCountADD = "";
            string visibleСountADD = "";
            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out ActiveCountADD, out visibleСountADD,
                out ebwpSourceADD);
            // The result is set to "OK" regardless of what the source call returned; DoLoad
            // overwrites it once cards load.
            App.RootPg.SetRequestResult("OK");
        }

        private void FillCurrentCardData()
        {
            // Rebuilt from scratch on each call, so AllCards always has the same count and order
            // as the shared list.
            AllCards.Clear();
            for (int j = 0; j < Cards.Data.All.Cards.Count; j++)
            {
                // Every field is copied as-is except debsource, which becomes "1" when the card
                // appears among the loaded payment sources and "0" otherwise.
                AllCards.Add(new CardItemClass
                {
                    id = Cards.Data.All.Cards[j].id,
                    number = Cards.Data.All.Cards[j].number,
                    fullnumber = Cards.Data.All.Cards[j].fullnumber,
                    accountid = Cards.Data.All.Cards[j].accountid,
                    accountnum = Cards.Data.All.Cards[j].accountnum,
                    curriso = Cards.Data.All.Cards[j].curriso,
                    currnbu = Cards.Data.All.Cards[j].currnbu,
                    expdate = Cards.Data.All.Cards[j].expdate,
                    name = Cards.Data.All.Cards[j].name,
                    docnum = Cards.Data.All.Cards[j].docnum,
                    docdate = Cards.Data.All.Cards[j].docdate,
                    additional = Cards.Data.All.Cards[j].additional,
                    chargeable = Cards.Data.All.Cards[j].chargeable,
                    statcode = Cards.Data.All.Cards[j].statcode,
                    stattext = Cards.Data.All.Cards[j].stattext,
                    debt = Cards.Data.All.Cards[j].debt,
                    isvirtual = Cards.Data.All.Cards[j].isvirtual,
                    ishavecvv = Cards.Data.All.Cards[j].ishavecvv,
                    pcdate = Cards.Data.All.Cards[j].pcdate,
                    pctime = Cards.Data.All.Cards[j].pctime,
                    pcrest = Cards.Data.All.Cards[j].pcrest,
                    date = Cards.Data.All.Cards[j].date,
                    time = Cards.Data.All.Cards[j].time,
                    rest = Cards.Data.All.Cards[j].rest,
                    availamount = Cards.Data.All.Cards[j].availamount,
                    availonline = Cards.Data.All.Cards[j].availonline,
                    availdate = Cards.Data.All.Cards[j].availdate,
                    availtime = Cards.Data.All.Cards[j].availtime,
                    amountmin = Cards.Data.All.Cards[j].amountmin,
                    amounthold = Cards.Data.All.Cards[j].amounthold,
                    amountother = Cards.Data.All.Cards[j].amountother,
                    productid = Cards.Data.All.Cards[j].productid,
                    productname = Cards.Data.All.Cards[j].productname,
                    deviceid = Cards.Data.All.Cards[j].deviceid,
                    overdraft = Cards.Data.All.Cards[j].overdraft,
                    debetable = Cards.Data.All.Cards[j].debetable,
                    creditable = Cards.Data.All.Cards[j].creditable,
                    debsource = GetDebSource("card", Cards.Data.All.Cards[j].id, Cards.Data.All.Cards[j].number),
                    isclosed = Cards.Data.All.Cards[j].isclosed,
                    iban = Cards.Data.All.Cards[j].iban,
                    limitexists = Cards.Data.All.Cards[j].limitexists,
                    limitcashamount = Cards.Data.All.Cards[j].limitcashamount,
                    limitcashcount = Cards.Data.All.Cards[j].limitcashcount,
                    limitposamount = Cards.Data.All.Cards[j].limitposamount,
                    limitposcount = Cards.Data.All.Cards[j].limitposcount,
                    limitperiod = Cards.Data.All.Cards[j].limitperiod,
                    limitfinish = Cards.Data.All.Cards[j].limitfinish,
                    iszp = Cards.Data.All.Cards[j].iszp,
                    mbwork = Cards.Data.All.Cards[j].mbwork,
                    overamount = Cards.Data.All.Cards[j].overamount,
                    overdate = Cards.Data.All.Cards[j].overdate,
                    overfindate = Cards.Data.All.Cards[j].overfindate,
                    cardnum_isvisible = Cards.Data.All.Cards[j].cardnum_isvisible,
                    _currnum = Cards.Data.All.Cards[j]._currnum,
                    _count = Cards.Data.All.Cards[j]._count,
                    numbefore = Cards.Data.All.Cards[j].numbefore,
                    numafter = Cards.Data.All.Cards[j].numafter,
                    fullnumberprev = Cards.Data.All.Cards[j].fullnumberprev,
                    fullnumbernext = Cards.Data.All.Cards[j].fullnumbernext,
                    oinrb24 = Cards.Data.All.Cards[j].oinrb24,
                    clinrb24 = Cards.Data.All.Cards[j].clinrb24,
                    overexists = Cards.Data.All.Cards[j].overexists,
                    overrb24 = Cards.Data.All.Cards[j].overrb24,
                    procrest = Cards.Data.All.Cards[j].procrest,
                    mustproc = Cards.Data.All.Cards[j].mustproc,

                });
            }

            // A List raises no change notifications, so this assignment is how the carousel picks
            // up the rebuilt cards.
            lstDatazone.ItemsSource = AllCards;
            BindingContext = this;
        }

        /// <summary>
        /// Rebinds from the shared list without any network call. With cards, it selects index 0 in
        /// both lists, moves the carousel to position 0 and shows the float labels. With none, it
        /// shows the open or closed "no cards" label, shows the accounts button only in the open
        /// view and hides the float labels. It then syncs the panels and the menu.
        /// </summary>
        private void DoLoadClientCardOk()
        {
            // Cleared first so that, with an empty list, SetCurrentCardItem and DoLoadToolsMenu
            // return early.
            cardItemSelected = null;
            if ((Cards.Data.All.Cards != null) && (Cards.Data.All.Cards.Count > 0))
            {
                cardItemOldSelected = Cards.Data.All.Cards[0];
                CurrentCardIndex = 0;
                lstDatazone.Position = 0;
                FillCurrentCardData();
                // Must follow FillCurrentCardData, since AllCards is empty until it has run.
                cardItemSelected = AllCards[0];
                SetCardOldItemSelected();
            }
            if ((Cards.Data.All.Cards == null) || (Cards.Data.All.Cards.Count < 1))
            {
                lblNoCards.IsVisible = !switchToClosedCards;
                lblNoClosedCards.IsVisible = switchToClosedCards;
                btnGoToAccount.IsVisible = !switchToClosedCards;
                slCardNoData.IsVisible = true;
                SlFloatButton.setVisibleToLabel(1, false, 2, false, 3, false, 0, false, 0, false);
            }
            else
            {
                slCardNoData.IsVisible = false;
                SlFloatButton.setVisibleToLabel(1, true, 2, true, 3, true, 0, false, 0, false);
            }
            SetCurrentCardItem();
            DoLoadToolsMenu();
        }

        /// <summary>
        /// Finds the shared-list entry whose _currnum matches cardItemSelected. It needs a non-null
        /// cardItemSelected whenever the shared list exists. With duplicate numbers the last match
        /// wins, and with no match the previous value stays.
        /// </summary>
        private void SetCardOldItemSelected()
        {
            if (Cards.Data.All.Cards == null)
            { 
                return;
            }
            for (int i = 0; i < Cards.Data.All.Cards.Count; i++)
            {
                if (Cards.Data.All.Cards[i]._currnum == cardItemSelected._currnum)
                {
                    cardItemOldSelected = Cards.Data.All.Cards[i];
                }
            }
        }

        /// <summary>
        /// Ignored while isActive is set, which includes the window before Initialization runs. The
        /// new card's _currnum becomes the index that SetCurrentCardItem reads from AllCards.
        /// </summary>
        void OnCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (isActive){ return; }
            isActive = true;
            cardItemSelected = e.CurrentItem as CardItemClass;
            CurrentCardIndex = cardItemSelected._currnum;
            SetCardOldItemSelected();
            SetCurrentCardItem();
            isActive = false;
        }

        /// <summary>
        /// Rereads the card from AllCards by CurrentCardIndex and re-points the info panel, the
        /// float buttons and the current-card panel at it. Float labels 1 to 3 follow
        /// is_debetable_visible. It ends by rebuilding the tools menu.
        /// </summary>
        public void SetCurrentCardItem()
        {
            if (cardItemSelected == null)
            {
                return;
            }
            cardItemSelected = AllCards[CurrentCardIndex];
            SetCardOldItemSelected();
            // Setting the context to null first forces bindings to re-evaluate even when the same
            // card object is assigned again.
            StackLayoutInfo_Tools.BindingContext = null;
            StackLayoutInfo_Tools.BindingContext = cardItemSelected;
            SlFloatButton.BindingContext = null;
            SlFloatButton.BindingContext = cardItemSelected;
            SlFloatButton.setVisibleToLabel(1, cardItemSelected.is_debetable_visible, 2, cardItemSelected.is_debetable_visible, 3, cardItemSelected.is_debetable_visible, 0, false, 0, false);
             slCardCurrent.BindingContext = null;
             slCardCurrent.BindingContext = cardItemSelected;
             // Toggling visibility off and on forces the panel to lay out again after the rebind.
             slCardCurrent.IsVisible = false;
             slCardCurrent.IsVisible = true;
            DoLoadToolsMenu();
        }

        public void OnCardSelectDetail(object sender, EventArgs e)
        {
            if (isActive){ return; }
            isActive = true;
            // Flips the current card's visible_return flag, which the template's face bindings are
            // built around.
            AllCards[CurrentCardIndex].visible_return = !AllCards[CurrentCardIndex].visible_return;
            cardItemSelected = AllCards[CurrentCardIndex];
            SetCardOldItemSelected();
            isActive = false;
        }

        public void DoLoadToolsMenu()
        {
            if (cardItemSelected == null)
            {
                return;
            }
            menuToolsItemCollection.Clear();
            if (cardItemSelected.financyallimitdata_isvisible)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 0,
                    todo = "tomycard",
                    icon = "\uF345",
                    title = Cards.LocalesClass.GetMessage("ViewCardTransferTo"),
                    subtitle = Cards.LocalesClass.GetMessage("ViewCardTransferTo")
                });
            }
            // Added for every selected card; _currnumber values run 0 to 16, and none of the
            // entries here uses 3.
            menuToolsItemCollection.Add(new MainMenuItemClass
            {
                _currnumber = 1,
                todo = "statement",
                icon = "\uF15C",
                title = Cards.LocalesClass.GetMessage("ViewCardStatement"),
                subtitle = Cards.LocalesClass.GetMessage("ViewCardStatementExt")
            });
            if (cardItemSelected.availiable_setup)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 2,
                    todo = "security",
                    icon = "\uF505",
                    title = Cards.LocalesClass.GetMessage("CardDesncity"),
                    subtitle = Cards.LocalesClass.GetMessage("CardDesncity")
                });
            }
            if ((cardItemSelected.iszp_active)&&(!cardItemSelected.statcode_isblocked))
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 4,
                    todo = "limitover",
                    icon = "\uF51E",
                    title = Cards.LocalesClass.GetMessage("CardCreditLimit"),
                    subtitle = Cards.LocalesClass.GetMessage("CardCreditLimit")
                });
            }
            if (cardItemSelected.is_blockbutton_visible)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 5,
                    todo = "block",
                    icon = "\uF023",
                    title = Cards.LocalesClass.GetMessage("BlockCard"),
                    subtitle = Cards.LocalesClass.GetMessage("BlockCard")
                });
            }
            if (cardItemSelected.is_unblockbutton_visible)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 6,
                    todo = "unblock",
                    icon = "\uF3C1",
                    title = Cards.LocalesClass.GetMessage("UnblockCard"),
                    subtitle = Cards.LocalesClass.GetMessage("UnblockCard")
                });
            }
            
            if (cardItemSelected.cardforperevip_isvisible)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 7,
                    todo = "perevip",
                    icon = "\uF364",
                    title = Cards.LocalesClass.GetMessage("RenewCard"),
                    subtitle = Cards.LocalesClass.GetMessage("RenewCard")
                });
            }

            if (cardItemSelected.is_debetable_visible)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 8,
                    todo = "operations",
                    icon = "\uF0D6",
                    title = Cards.LocalesClass.GetMessage("ViewCurrentOperations"),
                    subtitle = Cards.LocalesClass.GetMessage("ViewCurrentOperations")
                });
            }
            // SMS informing needs a card that is neither closed nor blocked and also allows setup.
            if ((!cardItemSelected.statcode_isclosed)&&(!cardItemSelected.statcode_isblocked)&&(cardItemSelected.availiable_setup))
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 9,
                    todo = "smsinfo",
                    icon = "\uF7CD",
                    title = Cards.LocalesClass.GetMessage("SmsInforming"),
                    subtitle = Cards.LocalesClass.GetMessage("SmsInforming")
                });
            }
            if ((cardItemSelected.is_cvvbutton_visible)&&(!cardItemSelected.statcode_isblocked))
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 10,
                    todo = "cvv",
                    icon = "\uF086",
                    title = Cards.LocalesClass.GetMessage("SmsWithCvv"),
                    subtitle = Cards.LocalesClass.GetMessage("SmsWithCvv")
                });
            }
            if ((cardItemSelected.is_pinbutton_visible)&&(!cardItemSelected.statcode_isblocked))
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 11,
                    todo = "pin",
                    icon = "\uF653",
                    title = Cards.LocalesClass.GetMessage("SmsWithPin"),
                    subtitle = Cards.LocalesClass.GetMessage("SmsWithPin")
                });
            }
            if ((!cardItemSelected.statcode_isclosed)&&(!cardItemSelected.statcode_isblocked))
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 12,
                    todo = "rename",
                    icon = "\uF044",
                    title = Cards.LocalesClass.GetMessage("RenameCard"),
                    subtitle = Cards.LocalesClass.GetMessage("RenameCard")
                });
            }
            if (cardItemSelected.availiable_setup)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 13,
                    todo = "rekvaccount",
                    icon = "\uF02F",
                    title = Cards.LocalesClass.GetMessage("ViewAccountPrintAll"),
                    subtitle = Cards.LocalesClass.GetMessage("ViewAccountPrintAll")
                });
            }
            if ((cardItemSelected.isoverrb24)&&(!cardItemSelected.statcode_isblocked))
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 14,
                    todo = "printdogover",
                    icon = "\uF02F",
                    title = Cards.LocalesClass.GetMessage("ViewOverdraftPrintData"),
                    subtitle = Cards.LocalesClass.GetMessage("ViewOverdraftPrintData")
                });
            }
            if (cardItemSelected.openrb24)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 15,
                    todo = "printdogopen",
                    icon = "\uF02F",
                    title = Cards.LocalesClass.GetMessage("ViewOpenDogPrintData"),
                    subtitle = Cards.LocalesClass.GetMessage("ViewOpenDogPrintData")
                });
            }
            if (cardItemSelected.cardforclose_isvisible)
            {
                menuToolsItemCollection.Add(new MainMenuItemClass
                {
                    _currnumber = 16,
                    todo = "closeaccount",
                    icon = "\uF2D3",
                    title = Cards.LocalesClass.GetMessage("CloseAccountRest"),
                    subtitle = Cards.LocalesClass.GetMessage("CloseAccountRest")
                });
            }
            // Setting null first makes the list rebind all its rows to the rebuilt collection.
            lstMenuToolsItems.ItemsSource = null;
            lstMenuToolsItems.ItemsSource = menuToolsItemCollection;
        }

        /// <summary>
        /// Shows the overlay and waits 100 ms so it renders before the page is built. The payment
        /// page gets the AllCards copy of the current card, and the overlay is hidden after the
        /// optional post-push delay.
        /// </summary>
        public async void OnMobileItemClick(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(100);
            var pageCMP = new CreateMobilePaymentPage();
            pageCMP.SetCardData(cardItemSelected);
            await Navigation.PushAsync(pageCMP);
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            SlPopupWaitPage.IsVisible = false;
            await Task.Delay(100);           
            isActive = false;
        }

        /// <summary>
        /// The "go to accounts" button shown when there are no cards: opens the accounts section
        /// as the menu item "accounts" does.
        /// </summary>
        public async void OnAccountMobileItemClick(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;
            App.RootPg.SetMenuActionItem("accounts", true, true, null, null);
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// Clearing the selection lets the same tools row be tapped twice in a row.
        /// </summary>
        private void OnListToolsItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Dispatcher for tools rows and the card's "proccard" label, keyed by the sender's command
        /// parameter. Most cases start async void methods without awaiting them, so the guard can
        /// be released before the target page has been pushed. "transfer", "payments" and "mobile"
        /// go to RootPg with the second flag true, "message" with it false, and unknown keys do
        /// nothing.
        /// </summary>
        public async void OnMenuTooIsItemSelected(object sender, EventArgs e)
        {
            if (isActive){ return; }
            isActive = true;
            var commdParam = CommUtilsClass.GetCommandParameter(sender);
            switch (commdParam)
            {
                case "smsinfo":
                    DoShowCardSmsinfo();
                    break;
                case "cvv":
                    DoShowCardSmscvv();
                    break;
                case "pin":
                    DoShowCardSmspin();
                    break;
                case "transfer":
                case "payments":
                case "mobile":
					App.RootPg.SetMenuActionItem(CommUtilsClass.GetCommandParameter(sender), true, false, null, null);
                    break;
				case "message":
					App.RootPg.SetMenuActionItem(CommUtilsClass.GetCommandParameter(sender), false, false, null, null);
                    break;

                case "rekvaccount":
                    DoShowSpravAndRekvisit();
                    break;
                case "printdogover":
                    DoShowOverdraftStart();
                    break;
                case "printdogopen":
                    DoShowOpenDogStart();
                    break;
                case "closeaccount":
                    DoShowCloseAccountStart();
                    break;
                case "rename":
                    DoStartRenameCard();
                    break;
                case "operations":
                    DoLoad_Operations();
                    break;
                case "statement":
                    DoLoad_Statement();
                    break;
                case "tomycard":
                    DoTransfer_ToMyCard();
                    break;
                case "block":
                    Do_Block();
                    break;
                case "unblock":
                    Do_UnBlock();
                    break;
                case "limitover":
                    Do_LimitOver();
                    break;
                case "security":
                    // Released first because Do_Secure_Start checks isActive itself and would
                    // otherwise return at once.
                    isActive = false;
                     Do_Secure_Start();
                    break;
                case "perevip":
                    DoPereVirtualCard();
                    break;
                case "proccard":
                    DoProcCard();
                    break;
                default:
                    break;
            }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// The card-page openers share one pattern: show the overlay, wait 300 ms so it renders,
        /// collect garbage, build the page with the shared-list card entry, push it, then hide the
        /// overlay.
        /// </summary>
        private async void DoPereVirtualCard()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pagePerevipCard = new PerevipCardPage();
            pagePerevipCard.SetCardData(cardItemOldSelected);
            await Navigation.PushAsync(pagePerevipCard);
            ClearStaticWaitPage();
        }

        /// <summary>
        /// Opens the account certificate page when the request result is "OK". After that it always
        /// calls ReturnToLoginPageIfSessionEnded.
        /// </summary>
        private async void Do_Sprav_Start()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var sprav = new SpravPage();
            sprav.SetCardData(cardItemSelected);
            try{
                await App.RootPg.showWaitAsync2(sprav.DoSprav, sprav.DoSpravOk,
                            null, SlPopupPage, SlPopupShadowPage);
                if (App.RootPg.GetRequestResult() == "OK"){
                    await Navigation.PushAsync(sprav);
                }
            }catch{
            }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
            try{
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }catch{
            }
            ClearStaticWaitPage();
        }

        /// <summary>
        /// Refuses with an error popup when the card does not allow setup. Otherwise the SMS page
        /// loads its data first, and a non-empty App.errortext means nothing is pushed, though the
        /// overlay is still hidden.
        /// </summary>
        private async void DoShowCardSmsinfo()
        {
            if (!cardItemSelected.availiable_setup)
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgOperationProhibited"),
                DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"),
                "", null, SlPopupPage, SlPopupShadowPage);
                return;
            }

            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pageSmsInfo = new Cards.CardSmsinfoPage();
            pageSmsInfo.DoLoad(cardItemOldSelected);
            if (App.errortext != ""){
                pageSmsInfo = null;
            }else{
                await Navigation.PushAsync(pageSmsInfo);
            }
            ClearStaticWaitPage(); 
        }

        private async void DoShowCardSmscvv()
        {
            // CVV is offered only when ishavecvv is exactly "1"; any other value, including empty,
            // shows the "data not available" popup.
            if (cardItemSelected.ishavecvv != "1")
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgDataNotAvailiable"),
                DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"),
                "", null, SlPopupPage, SlPopupShadowPage);
                return;
            }

            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pageSmsInfo = new CardCvvPage();
            pageSmsInfo.SetCardData(cardItemSelected);
			await Navigation.PushAsync(pageSmsInfo); 
			ClearStaticWaitPage(); 
        }

        /// <summary>
        /// Has no check of its own; the menu offers "pin" only for cards showing the PIN button
        /// that are not blocked.
        /// </summary>
        private async void DoShowCardSmspin()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pageSmsInfo = new CardPinPage();
            pageSmsInfo.SetCardData(cardItemSelected);
			await Navigation.PushAsync(pageSmsInfo); 
        	ClearStaticWaitPage();
        }

        
        /// <summary>
        /// The close page gets the card through its field and prepares its data before the push;
        /// after hiding the overlay it waits another 100 ms.
        /// </summary>
        private async void DoShowCloseAccountStart()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pageCloseAccount = new CloseAccountPage();
            pageCloseAccount.cardItemSelected = cardItemOldSelected;
            pageCloseAccount.PrepareDataToClose();
            await Navigation.PushAsync(pageCloseAccount);

            ClearStaticWaitPage();
            await Task.Delay(100);
        }

        private async void DoShowOverdraftStart()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            // The three PrintPDF openers differ only in the template key passed to the
            // constructor.
            var pagePrintPDF = new PrintPDF("photopdfmailCardOverdraft");
            pagePrintPDF.SetCardItem(cardItemOldSelected);
            await Navigation.PushAsync(pagePrintPDF);

            ClearStaticWaitPage();
        }

        private async void DoShowOpenDogStart()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pagePrintPDF = new PrintPDF("photopdfmailCardOpen");
            pagePrintPDF.SetCardItem(cardItemOldSelected);
            await Navigation.PushAsync(pagePrintPDF);

            ClearStaticWaitPage();
        }

        /// <summary>
        /// Offers requisites or a certificate in an action sheet. The choice is matched by its
        /// localized text, so Cancel or a dismissal matches neither option and does nothing.
        /// </summary>
        private async void DoShowSpravAndRekvisit()
        {
            string vActionCancel = DalroNo.LocalesClass.GetMessage("Cancel");
            string vActionRekv = Cards.LocalesClass.GetMessage("ViewAccountPrintData");
            string vActionSprav = Cards.LocalesClass.GetMessage("MySpravAccount");
            string[] vDestructiveFirst = null;
            vDestructiveFirst = new string[] { vActionRekv,
                                                vActionSprav };
            var action2 = await DisplayActionSheet(Cards.LocalesClass.GetMessage("ViewAccountPrintAll"),
                                vActionCancel, null, vDestructiveFirst);
            if (action2 == vActionSprav)
            {
                Do_Sprav_Start();
            }
            else if (action2 == vActionRekv)
            {
                DoShowRekvAccount();
            }
        }

        private async void DoShowRekvAccount()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pagePrintPDF = new PrintPDF("photopdfmailAccCardRekvizit");
            pagePrintPDF.SetCardItem(cardItemOldSelected);
            await Navigation.PushAsync(pagePrintPDF);

            ClearStaticWaitPage();
        }

        /// <summary>
        /// No overlay here; the page gets the shared-list entry plus the display name from the
        /// AllCards copy.
        /// </summary>
        private async void DoStartRenameCard()
        {
            var pagePcc = new RenameCardAccountPage();
            pagePcc.SetCardData(cardItemOldSelected);
            pagePcc.SetCardName(cardItemSelected.name);
            await Navigation.PushAsync(pagePcc);
        }

        /// <summary>
        /// A card whose additional is "0" filters operations by account number, and any other card
        /// by card id. Operations load synchronously; on error the session is checked and nothing
        /// is pushed, otherwise the page finishes loading and is pushed.
        /// </summary>
        public async void DoLoad_Operations()
        {
			if (cardItemSelected == null)
			{
				return;
			}
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pageOper = new OperationPage();
            if (cardItemSelected.additional == "0"){
                pageOper.SetStaticFilter("", cardItemSelected.accountnum);
            }else{
                pageOper.SetStaticFilter(cardItemSelected.id, "");
            }
            pageOper.DoOperation();
            if (App.errortext != ""){
                pageOper = null;
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }else{
                pageOper.DoOperationOk();
                await Navigation.PushAsync(pageOper);
            }
            ClearStaticWaitPage();
        }

        public void OnMainMenuScrolledLeft(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets RootPg's current item source to 1 before building the transfer page, and shows the
        /// overlay directly for 300 ms on each side.
        /// </summary>
        public async void DoTransfer_ToMyCard()
        {
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(300);

            App.RootPg.SetCurrentItemSource(1);
            var pageP2PTransfer = new TransferP2PPage();
            await Navigation.PushAsync(pageP2PTransfer);

            SlPopupWaitPage.IsVisible = false;
            await Task.Delay(300);
        }

        /// <summary>
        /// The statement page is prepared with null as its first argument and the shared-list card
        /// as its second, and it is pushed without an overlay.
        /// </summary>
        public async void DoLoad_Statement()
        {
            if (cardItemSelected == null)
            {
                return;
            }
            var pageStatement = new AccountStatementPage();
                pageStatement.PreparePage(null, cardItemOldSelected);
            await Navigation.PushAsync(pageStatement);
        }

        /// <summary>
        /// Opens the block page for the shared-list card with no check; the menu lists "block" only
        /// when is_blockbutton_visible is set.
        /// </summary>
        public async void Do_Block()
        {
            var pagePccBlock = new BlockCardPage();
            pagePccBlock.SetCardData(cardItemOldSelected);
            await Navigation.PushAsync(pagePccBlock);

        }

        /// <summary>
        /// Besides the null check, the card must allow unblocking, or an error popup is shown and
        /// nothing opens.
        /// </summary>
        public async void Do_UnBlock()
        {
            if (cardItemSelected == null)
            {
                return;
            }
            if (!cardItemSelected.availiable_unblock)
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgOperationProhibited"),
                DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"),
                "", null, SlPopupPage, SlPopupShadowPage);
                return;
            }

            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pagePcc = new UnblockCardPage();
            pagePcc.SetCardData(cardItemOldSelected);
            await Navigation.PushAsync(pagePcc);
            ClearStaticWaitPage();
        }


        /// <summary>
        /// Requires setup to be allowed. If the limit page fails to load, App.errortext is shown in
        /// a popup and the overlay stays for another second before it is hidden.
        /// </summary>
        public async void Do_LimitOver()
        {
            if (cardItemSelected == null)
            {
                return;
            }
            if (!cardItemSelected.availiable_setup)
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgOperationProhibited"),
                DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"),
                "", null, SlPopupPage, SlPopupShadowPage);
                return;
            }

            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pageLimit = new Cards.CardCreditLimitPage();
            pageLimit.DoLoad(cardItemOldSelected);
            if (App.errortext != ""){
                pageLimit = null;
                App.RootPg.showAppMessage2(1, App.errortext,
                    DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"),
                    "", null, SlPopupPage, SlPopupShadowPage);
                await Task.Delay(1000);
            }else{
                await Navigation.PushAsync(pageLimit);
            }
            ClearStaticWaitPage();
        }

        /// <summary>
        /// The guard check here is the reason the "security" case clears isActive before calling;
        /// the flag is set and cleared at once and not held while the rules page opens.
        /// </summary>
        private void Do_Secure_Start()
        {
            if (isActive){ return; }
            isActive = true;
            isActive = false;
            DoShowCardRules();
        }

        /// <summary>
        /// Same pattern as Do_LimitOver, applied to the card rules page.
        /// </summary>
        public async void DoShowCardRules()
        {
            if (cardItemSelected == null)
            {
                return;
            }
            if (!cardItemSelected.availiable_setup)
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgOperationProhibited"),
                DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"),
                "", null, SlPopupPage, SlPopupShadowPage);
                return;
            }

            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pageRules = new Cards.CardRulesPage();
            pageRules.DoLoad(cardItemOldSelected);
            if (App.errortext != ""){
                pageRules = null;
                App.RootPg.showAppMessage2(1, App.errortext,
                    DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"),
                    "", null, SlPopupPage, SlPopupShadowPage);
                await Task.Delay(1000);
            }else{
                await Navigation.PushAsync(pageRules);
            }
            ClearStaticWaitPage();
        }

        /// <summary>
        /// Swiping left or right on any tools row opens the main menu popup.
        /// </summary>
        public void OnMainMenuShow(object sender, EventArgs e)
        {
            OnButRetMainMenuClicked(sender, e);
        }

        private async void DoProcCard()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
            GC.Collect();
            var pageProcCard = new ProcCardAccountPage();
            pageProcCard.SetCardData(cardItemOldSelected);
            await Navigation.PushAsync(pageProcCard);
            ClearStaticWaitPage();
        }

        /// <summary>
        /// Returns "1" when some payment source matches the type, id and number exactly, and "0"
        /// otherwise, including when the collection is empty. It reads the collection through
        /// App.StartPg, so it sees the page registered there.
        /// </summary>
        public string GetDebSource(string sourceType, string sourceId, string sourceNumber)
        {
            string vReult = "0";
            for (int j = 0; j < App.StartPg.inputSourceItemCollection.Count; j++)
            {
                if ((App.StartPg.inputSourceItemCollection[j].typesource == sourceType) &&
                    (App.StartPg.inputSourceItemCollection[j].idsource == sourceId) &&
                    (App.StartPg.inputSourceItemCollection[j].numbersource == sourceNumber))
                {
                    vReult = "1";
                    break;
                }
            }
            return vReult;
        }

        object CreateMenuCell()
        {
        	var vsMenu = new lstMenuCell();
	            var tapAction = new TapGestureRecognizer();
                        tapAction.NumberOfTapsRequired = 1;
                        tapAction.Tapped += OnMenuTooIsItemSelected;
                        tapAction.SetBinding(TapGestureRecognizer.CommandParameterProperty, "todo");
	            var SwipeLeft = new SwipeGestureRecognizer();
	                        SwipeLeft.Direction = SwipeDirection.Left;
	                        SwipeLeft.Swiped += OnMainMenuShow;
	            var SwipeRight = new SwipeGestureRecognizer();
	                        SwipeRight.Direction = SwipeDirection.Right;
	                        SwipeRight.Swiped += OnMainMenuShow;
	            vsMenu.lbMenuIcon.GestureRecognizers.Add(tapAction);
	            vsMenu.lbMenuIcon.GestureRecognizers.Add(SwipeLeft);
	            vsMenu.lbMenuIcon.GestureRecognizers.Add(SwipeRight);
	            vsMenu.lbMenuText.GestureRecognizers.Add(tapAction);
	            vsMenu.lbMenuText.GestureRecognizers.Add(SwipeLeft);
	            vsMenu.lbMenuText.GestureRecognizers.Add(SwipeRight);
	            vsMenu.lbMenuArrow.GestureRecognizers.Add(tapAction);
	            vsMenu.lbMenuArrow.GestureRecognizers.Add(SwipeLeft);
	            vsMenu.lbMenuArrow.GestureRecognizers.Add(SwipeRight);
	            vsMenu.slView.GestureRecognizers.Add(SwipeLeft);
	            vsMenu.slView.GestureRecognizers.Add(SwipeRight);
        	return vsMenu;
        }

        /// <summary>
        /// Currency row: an icon bound to curricon and a text bound to currtext, held in one stack
        /// inside a single-cell grid.
        /// </summary>
        public class lstCurrencyCell: ViewCell
        {
        	Grid grView = CreatorClass.CreatorGrid(new Grid(), null, "*", "*");
        	public Label lbcurricon = CreatorClass.CreatorLabel(new Label(),
				            	"HFE,VFE,HTE,VTC", "NavigatePanel_Text", "80", "FA.Solid.LabelStyle", "curricon");
	        public Label lbcurrtxt = CreatorClass.CreatorLabel(new Label(),
				            	"LBN,FB,VTC,HTE,HE,VFE", "NavigatePanel_Text", "70", null, "currtext");
        	public lstCurrencyCell()
            {
                Grid.IGridList<View> vCollection = grView.Children;
	            vCollection.Add(CreatorClass.CreatorStack(new StackLayout {
	            	Children = {
	            		lbcurricon, lbcurrtxt }}, "OH")
					, 0, 0);
                View = grView;
            }
        }

        /// <summary>
        /// Tools row with seven columns: fixed gaps of 20 and 15 and star columns 12, 80 and 8. At
        /// 360 wide, 65 units are fixed and the remaining 295 split into about 35, 236 and 24. The
        /// icon sits in column 1, the text in 3 and the arrow in 5.
        /// </summary>
        public class lstMenuCell: ViewCell
        {
        	Grid grView = CreatorClass.CreatorGrid(new Grid(), null, "*", "20,12*,15,80*,15,8*,15");
			public StandartListStack slView = new StandartListStack(null){BackgroundColor=Color.Transparent};
        	public Label lbMenuIcon = CreatorClass.CreatorLabel(new Label(),
				            	"HFE,VFE,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "icon");
	        public Label lbMenuText = CreatorClass.CreatorLabel(new Label(),
				            	"HFE,VFE,VTC,HTS", "CentralPanel_Text", "60", null, "title");
	        /// <summary>
	        /// Its text is a fixed glyph drawn with the FA.Light.LabelStyle style, and it has no
	        /// binding.
	        /// </summary>
	        public Label lbMenuArrow = CreatorClass.CreatorLabel(new Label{Text = "\uF054"},
				            	"HFE,VFE,HTC,VTC", "CentralPanel_Text", "48", "FA.Light.LabelStyle");
        	public lstMenuCell()
            {
				// The background stack spans all seven columns behind the labels and is added
				// first, so the labels draw over it.
				grView.Children.Add(slView, 0, 0); Grid.SetColumnSpan(slView, 7);
	            grView.Children.Add(lbMenuIcon, 1, 0);
	            grView.Children.Add(lbMenuText, 3, 0);
	            grView.Children.Add(lbMenuArrow, 5, 0);
                View = grView;
            }
        }
    }
}
