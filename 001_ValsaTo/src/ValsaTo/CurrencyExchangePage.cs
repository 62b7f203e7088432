/*
 * Runs a two-step currency operation between the user's own payment sources: pick a sender, a
 * receiver and an amount, then review a server quote and confirm it. The constructor builds a
 * seven-row grid in which the operation menu and the operation form fill the same rows and are
 * swapped by visibility, with wait, shadow and popup layers above them. The chosen sender and
 * receiver are held in pitemsource and pitemrec, and vTypeExchange decides which sources each side
 * may use. getRate writes the quote into pitemrec, the review step binds to it, and
 * execCurrencyExchange sends those same fields back. A shared isActive flag makes most handlers
 * ignore taps while another action is running.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaTo
{
    public class CurrencyExchangePage : ContentPage
    {
        public DalroNo.InputSourceItemClass pcurrsourceitem;

        /// <summary>
        /// Full list of sender candidates, loaded by LoadSourceForPayment with source kind "0";
        /// SetClientExchange filters it into inputFromItemCollection for the current exchange type.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DalroNo.InputSourceItemClass> inputSourceItemCollection = new System.Collections.ObjectModel.ObservableCollection<DalroNo.InputSourceItemClass>();

        /// <summary>
        /// Sender for the current operation. StartSetClientExchange nulls it, and it stays null
        /// when no sender passes the type's currency filter; OnButStartCurrencyExchangeClicked then
        /// stops with TransferCurrencyError1.
        /// </summary>
        public DalroNo.InputSourceItemClass pitemsource;

        /// <summary>
        /// Full list of receiver candidates, loaded by LoadSourceForPayment with source kind "3"
        /// and filtered into inputToItemCollection by SetClientExchange.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DalroNo.InputSourceItemClass> inputRecItemCollection = new System.Collections.ObjectModel.ObservableCollection<DalroNo.InputSourceItemClass>();

        /// <summary>
        /// Receiver for the current operation. getRate also writes the quoted amounts, fee and rate
        /// into this object, together with copies of the sender's display fields, so the review
        /// step binds to this one object alone.
        /// </summary>
        public DalroNo.InputSourceItemClass pitemrec;

        /// <summary>
        /// Senders allowed for the current exchange type. Each SetClientExchange call rebuilds it,
        /// and the sender picker dialog offers only these items.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DalroNo.InputSourceItemClass> inputFromItemCollection = new System.Collections.ObjectModel.ObservableCollection<DalroNo.InputSourceItemClass>();

        /// <summary>
        /// Receivers allowed for the current exchange type, rebuilt by SetClientExchange and
        /// offered by the receiver picker dialog.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DalroNo.InputSourceItemClass> inputToItemCollection = new System.Collections.ObjectModel.ObservableCollection<DalroNo.InputSourceItemClass>();

        /// <summary>
        /// Items walked by Handle_CurrItemTapped; that handler returns at once while this list is
        /// empty.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DalroNo.CurrencyItemClass> currencyItemCollection = new System.Collections.ObjectModel.ObservableCollection<DalroNo.CurrencyItemClass>();

        /// <summary>
        /// Rate rows filled by DoCurrencyStart in the constructor and then shown by lstCurrency.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DalroNo.CurrencyItemClass> currencyOnlineItemCollection = new System.Collections.ObjectModel.ObservableCollection<DalroNo.CurrencyItemClass>();

        /// <summary>
        /// Operation menu rows. DoSwitchToMainMenu refills it, and lstMenuItems displays it.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DalroNo.MainMenuItemClass> menuItemCollection = new System.Collections.ObjectModel.ObservableCollection<DalroNo.MainMenuItemClass>();

        public string selectAction;

        public int selectedRec;

        public int detailsRow;

        public string vAccount = "";

        public string vCard = "";

        public string vPrintFileName = "";

        /// <summary>
        /// Exchange type chosen from the menu: 0, 1 or 2, set by StartSetClientExchange.
        /// SetClientExchange filters by it, and SetAmountCurrency uses it to decide which side each
        /// amount entry belongs to.
        /// </summary>
        public int vTypeExchange;

        /// <summary>
        /// Currency set by SetClientExchange from the side that is not restricted to code "980". It
        /// is reset to empty at the start of every SetClientExchange call.
        /// </summary>
        public string vCurrencyOper = "";

        /// <summary>
        /// Currency code of the side bound to the alternative amount entry, set by
        /// SetAmountCurrency. getRate sends it only when the main amount is zero, so that the
        /// request names the currency of the amount it carries.
        /// </summary>
        public string vAmountCurrency = "";

        /// <summary>
        /// Overwritten by the out parameter of OperationCurrencyExec in execCurrencyExchange; the
        /// reset to "1" there only survives if that call throws.
        /// </summary>
        public string vNotSms = "1";

        /// <summary>
        /// Re-entry flag shared by most handlers. Each one returns at once while it is true, sets
        /// it before its work and clears it afterwards. A handler that calls another guarded
        /// handler must not be holding it at that moment, or the inner call returns without doing
        /// anything.
        /// </summary>
        public bool isActive;

        public bool isArchive;

        /// <summary>
        /// Pan tracking values used by OnPanUpdated. They are reset to 0 when a pan starts and
        /// again when it completes.
        /// </summary>
        double initialX;


        double finalX;


        double initialY;


        double finalY;

        public int vCountOper;

        /// <summary>
        /// Identifier returned by OperationCurrencyExec. execCurrencyExchange clears it to empty
        /// before each request.
        /// </summary>
        public string vId = "";

        public ImageSource selectImg;

        public System.Uri selectURL;

        /// <summary>
        /// Popup views created by SetPopupData, which the constructor calls last. They are null
        /// while the rest of construction runs.
        /// </summary>
        WaitPageView WpView;

        WaitPageView WpViewAfter;

        MessageInfoView InfoMsgView;

        ErrorView ErrView;

        RequestInfoView RegView;

        MainMenuView MenuView;

        SourcePaymentView SrView;

        /// <summary>
        /// Public handles to the popup and shadow layers, assigned in SetPopupData.
        /// </summary>
        public StackLayout SlPopExt;

        public StackLayout SlShadExt;

        public DalroNo.StandartMainEmptyHeader StSlEmptyHaeder = new DalroNo.StandartMainEmptyHeader();

        public DalroNo.StandartNavigateTopPanel StSlNavigatePanel;

        /// <summary>
        /// Seven proportional rows that sum to 100 stars. Row 3 therefore takes 63 percent of the
        /// height. The navigation panel sits in row 0, the menu and the operation form both span
        /// rows 2 to 6, and the wait, shadow and popup layers span all seven rows.
        /// </summary>
        public Grid StGrMain = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,1*,6*,63*,4*,4*,12*", "*", null, null, false);

        StackLayout StackLayoutNewOperation;

        /// <summary>
        /// Title of the operation form. StartSetClientExchange sets its text from the exchange
        /// type.
        /// </summary>
        Label LabelOperation = DalroNo.CreatorClass.CreatorLabel(new Label()
        {
            Margin = 0,
            Padding = new Thickness(0)
        }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);

        StackLayout StackLayoutStartOperationNew;

        DalroNo.StandartButtonBottomNext stBottomPanelStartOperationNew;

        StackLayout slAmountCurr;

        Entry entAmountCurr;

        StackLayout slAmountCurrAlt;

        Entry entAmountCurrAlt;

        StackLayout SlSourceData;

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

        StackLayout SlSourceDataRec;

        StackLayout SlFirterSourceRec;

        StackLayout sHeaderSelecttedRec;

        Label sHeaderSourceTypeRec;

        Label sHeaderSelectNowRec;

        Label sHeaderIconRec;

        Label sHeaderIconCloseRec;

        StackLayout StackLayoutCurrentRec;

        Label CurrentSourceIconRec;

        Label CurrentSourceNumberRec;

        Label CurrentSourceRestRec;

        Label CurrentSourceCurrencyRec;

        Label CurrentSourceNameRec;

        StackLayout StackLayoutNextRateOperation;

        DalroNo.StandartButtonBottomNext stBottomPanelNextRate;

        DalroNo.StandartButtonBottomNext stBottomPanelFinishOperation;

        /// <summary>
        /// Holds the rates list and the operation menu. OnButRetClicked and the close handlers test
        /// its visibility to tell whether the menu or the form is on screen.
        /// </summary>
        StackLayout StackLayoutMainButton = DalroNo.CreatorClass.CreatorStack(new StackLayout()
        {
            Padding = 0,
            Margin = 0
        }, "HFE,VFE", "ListInto_Background", null, null);

        StackLayout StackLayoutCurrency = DalroNo.CreatorClass.CreatorStack(new StackLayout()
        {
            Margin = 0,
            Padding = 0,
            Spacing = 0
        }, "HS", null, null, null);

        StackLayout StackLayoutMenu = DalroNo.CreatorClass.CreatorStack(new StackLayout()
        {
            Margin = 0,
            Padding = 0,
            Spacing = 0
        }, "HFE,VFE", null, null, null);

        /// <summary>
        /// Rates list. Handle_ItemCurrencyTapped clears the selection after every tap, so no row
        /// stays selected.
        /// </summary>
        ListView lstCurrency = DalroNo.CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "100", "ListInto_Background", false);

        ListView lstMenuItems = DalroNo.CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "160", "ListInto_Background", false);

        Image imPictureSend = new Image
        {
            Aspect = Aspect.AspectFit,
            IsOpaque = true,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        Image imPictureRec = new Image
        {
            Aspect = Aspect.AspectFit,
            IsOpaque = true,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        /// <summary>
        /// Success text of the review step. It is hidden until approveCurrencyExchangeOk shows it,
        /// and DoStartCurrencyExchangeOk hides it again.
        /// </summary>
        Label lbResultOk = DalroNo.CreatorClass.CreatorLabel(new Label()
        {
            Margin = 0,
            Padding = new Thickness(0),
            IsVisible = false
        }, "HFE,HTC,VTS", "CentralPanel_Text", "80", null, null, "TransferCurrencyCreateOk", null, null, null);

        /// <summary>
        /// Wait, shadow and popup layers. They are added to StGrMain after the content, so they are
        /// drawn above it; the App.RootPg dialog helpers receive SlPopupPage and SlPopupShadowPage.
        /// </summary>
        DalroNo.StandartMainPageSlPopWait SlPopupWaitPage = new DalroNo.StandartMainPageSlPopWait();

        DalroNo.StandartMainPageSlPopShadow SlPopupShadowPage = new DalroNo.StandartMainPageSlPopShadow();

        DalroNo.StandartMainPageSlPopup SlPopupPage = new DalroNo.StandartMainPageSlPopup();

        public CurrencyExchangePage()
        {
            // Hides the platform navigation bar, because StSlNavigatePanel supplies the back and
            // menu buttons for this page.
            NavigationPage.SetHasNavigationBar(this, false);
            StackLayout slPageContent = new StackLayout();
            slPageContent.Children.Add(StSlEmptyHaeder);
            slPageContent.Children.Add(StGrMain);
            Content = DalroNo.CreatorClass.CreatorStack(slPageContent, "HFE,VFE", "ListInto_Background", null, null);
            // The top panel's back button runs OnButRetClicked and its menu button runs
            // OnButRetMainMenuClicked, so both routes go through the isActive guard.
            StSlNavigatePanel = new DalroNo.StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("TransferCurrencyHeader"), OnButRetClicked, null, OnButRetMainMenuClicked, null, null, null);

            // Each rate row is a lstCurrencyCell. Its labels bind to the fields of
            // currencyOnlineItemCollection items.
            lstCurrency.ItemTemplate = new DataTemplate(() => new lstCurrencyCell());
            lstCurrency.ItemTapped += Handle_ItemCurrencyTapped;
            StackLayoutCurrency.Children.Add(lstCurrency);

            lstMenuItems.ItemTemplate = new DataTemplate(() =>
            {
                lstMenuCell menuCell = new lstMenuCell();
                TapGestureRecognizer tapMenu = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapMenu.Tapped += OnButChangeTypeExchangeMenuClicked;
                tapMenu.SetBinding(TapGestureRecognizer.CommandParameterProperty, "todo");
                SwipeGestureRecognizer swipeLeft = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
                swipeLeft.Swiped += OnMainMenuShow;
                SwipeGestureRecognizer swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
                swipeRight.Swiped += OnMainMenuShow;
                menuCell.lbMenuIcon.GestureRecognizers.Add(tapMenu);
                menuCell.lbMenuIcon.GestureRecognizers.Add(swipeLeft);
                menuCell.lbMenuIcon.GestureRecognizers.Add(swipeRight);
                menuCell.lbMenuText.GestureRecognizers.Add(tapMenu);
                menuCell.lbMenuText.GestureRecognizers.Add(swipeLeft);
                menuCell.lbMenuText.GestureRecognizers.Add(swipeRight);
                menuCell.lbMenuArrow.GestureRecognizers.Add(tapMenu);
                menuCell.lbMenuArrow.GestureRecognizers.Add(swipeLeft);
                menuCell.lbMenuArrow.GestureRecognizers.Add(swipeRight);
                // The row background only takes swipes, so a tap that lands outside the three
                // labels starts no action.
                menuCell.slView.GestureRecognizers.Add(swipeLeft);
                menuCell.slView.GestureRecognizers.Add(swipeRight);
                return menuCell;
            });
            lstMenuItems.ItemTapped += OnItemMenuTapped;
            StackLayoutMenu.Children.Add(lstMenuItems);
            // Rates go above the menu in the same container, and both are hidden together when an
            // operation starts.
            StackLayoutMainButton.Children.Add(StackLayoutCurrency);
            StackLayoutMainButton.Children.Add(StackLayoutMenu);

            // Buttons of the review step: the cancel side goes back to the input step through
            // OnButCloseCurrencyCreateClicked, and the exec side runs
            // OnButCreateCurrencyExchangeClicked to carry out the quoted exchange.
            stBottomPanelNextRate = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnButCloseCurrencyCreateClicked, "exec", "NextStepCreate", OnButCreateCurrencyExchangeClicked, null, null, null, null, null, null, null, null, null);
            stBottomPanelNextRate.setStylePanel("finish");
            // Shown in place of stBottomPanelNextRate once the exchange succeeds. Its only button
            // opens the operation archive.
            stBottomPanelFinishOperation = new DalroNo.StandartButtonBottomNext(null, null, null, "next", "NextStepToRequest", OnButArchiveOperationClicked, null, null, null, null, null, null, null, null, null);
            stBottomPanelFinishOperation.setStylePanel("finish");
            stBottomPanelFinishOperation.IsVisible = false;

            // Sender card of the review step. Its labels bind to the sender copies that getRate
            // writes into pitemrec (numbersourcesend, sendreststr, currencyisosend and
            // namesendsource), because the whole review step has pitemrec as its binding context.
            Label lbSendName = DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,LBT", "CentralPanel_Text", "56", null, "namesendsource", null, null, null, null);
            // Rows 5,30,30,20,5 and columns 5,45*,40*,15*,5. The name label spans columns 1 to 3
            // of row 3, and the outer rows and columns act as padding.
            Grid grSend = DalroNo.CreatorClass.CreatorGrid(new Grid(), null, "5,30,30,20,5", "5,45*,40*,15*,5", null, "HS", false);
            grSend.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "FB", "CentralPanel_Text", "56", null, null, "TransferCurrencySender", null, null, null), 1, 1);
            grSend.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "LBT", "CentralPanel_Text", "56", null, "numbersourcesend", null, null, null, null), 1, 2);
            grSend.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTE,FB,LBN", "CentralPanel_Text", "60", null, "sendreststr", null, null, null, null), 2, 2);
            grSend.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTE,FB", "CentralPanel_Text", "60", null, "currencyisosend", null, null, null, null), 3, 2);
            grSend.Children.Add(lbSendName, 1, 3);
            Grid.SetColumnSpan(lbSendName, 3);

            // Receiver card. It binds to pitemrec's own fields, which are the same object as the
            // review context.
            Label lbRecName = DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,LBT", "CentralPanel_Text", "56", null, "namesource", null, null, null, null);
            Grid grRec = DalroNo.CreatorClass.CreatorGrid(new Grid(), null, "5,30,30,20,5", "5,45*,40*,15*,5", null, "HS", false);
            grRec.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "FB", "CentralPanel_Text", "56", null, null, "TransferCurrencyReceiver", null, null, null), 1, 1);
            grRec.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "LBT", "CentralPanel_Text", "56", null, "numbersource", null, null, null, null), 1, 2);
            grRec.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTE,FB,LBN", "CentralPanel_Text", "60", null, "reststr", null, null, null, null), 2, 2);
            grRec.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTE,FB", "CentralPanel_Text", "60", null, "currencyiso", null, null, null, null), 3, 2);
            grRec.Children.Add(lbRecName, 1, 3);
            Grid.SetColumnSpan(lbRecName, 3);

            StackLayout slSend = new StackLayout() { Spacing = 0, Padding = 0, Margin = 0 };
            slSend.Children.Add(grSend);
            StackLayout slRec = new StackLayout() { Spacing = 0, Padding = 0, Margin = 0 };
            slRec.Children.Add(grRec);

            // Quoted debit amount next to the sender currency code; restsend is set by getRate.
            StackLayout slSendAmount = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };
            slSendAmount.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "VTE,FB", "CentralPanel_Text", "60", null, "restsend", null, null, null, null));
            slSendAmount.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "VTE,FB", "CentralPanel_Text", "60", null, "currencyisosend", null, null, null, null));

            // Quoted credit amount next to the receiver's own currency code.
            StackLayout slRecAmount = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };
            slRecAmount.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "VTE,FB", "CentralPanel_Text", "60", null, "restrec", null, null, null, null));
            slRecAmount.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "VTE,FB", "CentralPanel_Text", "60", null, "currencyiso", null, null, null, null));

            // Fee amount, shown in the sender's currency.
            StackLayout slFeeAmount = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };
            slFeeAmount.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "VTE,FB", "CentralPanel_Text", "60", null, "restfee", null, null, null, null));
            slFeeAmount.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "VTE,FB", "CentralPanel_Text", "60", null, "currencyisosend", null, null, null, null));

            // Quoted send amount, receive amount, fee and rate, separated by 10-unit spacers.
            StackLayout slRateAmounts = new StackLayout() { Margin = 2, Spacing = 0, Padding = new Thickness(10, 0, 10, 0) };
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 10 }, "HFE", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "50", null, null, "TransferCurrencyAmountSender", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorStack(slSendAmount, "OH", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 10 }, "HFE", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "50", null, null, "TransferCurrencyAmountReceiver", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorStack(slRecAmount, "OH", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 10 }, "HFE", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "50", null, null, "PaymentAmountFee", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorStack(slFeeAmount, "OH", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 10 }, "HFE", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "50", null, null, "TransferCurrencyRate", null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "VTE,FB", "CentralPanel_Text", "60", null, "restrate", null, null, null, null));
            slRateAmounts.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 10 }, "HFE", null, null, null));

            StackLayout slRateContent = new StackLayout() { Spacing = 0, Padding = 10, Margin = 0 };
            slRateContent.Children.Add(DalroNo.CreatorClass.CreatorMaterialStack(slSend, "List_Background", "HFE", 0, 5));
            slRateContent.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 10 }, "HFE", null, null, null));
            slRateContent.Children.Add(DalroNo.CreatorClass.CreatorMaterialStack(slRec, "List_Background", "HFE", 0, 5));
            slRateContent.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 10 }, "HFE", null, null, null));
            slRateContent.Children.Add(DalroNo.CreatorClass.CreatorMaterialStack(slRateAmounts, "List_Background", "HFE", 0, 5));

            DalroNo.StandartScrollView svRate = new DalroNo.StandartScrollView();
            svRate.Content = DalroNo.CreatorClass.CreatorStack(slRateContent, "HFE", null, null, null);

            // The review step starts hidden; getRateOk shows it once a quote arrives.
            StackLayout slNextRate = new StackLayout() { Spacing = 0, Padding = new Thickness(10, 0, 10, 0), Margin = 0, IsVisible = false };
            slNextRate.Children.Add(svRate);
            slNextRate.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE", null, null, null));
            slNextRate.Children.Add(lbResultOk);
            slNextRate.Children.Add(stBottomPanelNextRate);
            slNextRate.Children.Add(stBottomPanelFinishOperation);
            StackLayoutNextRateOperation = DalroNo.CreatorClass.CreatorStack(slNextRate, "HFE,VFE", "ListInto_Background", null, null);

            // Main amount entry. Its text is kept in money format by InputSummaTextChanged, and
            // OnButStartCurrencyExchangeClicked is also handed to the helper. Its currency label
            // binds currencyiso from the side SetAmountCurrency places in slAmountCurr.
            entAmountCurr = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "HFE,HTS", "Numeric", "100", "PaymentAmountInput", null, InputSummaTextChanged, OnButStartCurrencyExchangeClicked);
            // The handler runs on both focus and unfocus, and it zeroes the alternative entry.
            entAmountCurr.Focused += OnFocusAmt;
            entAmountCurr.Unfocused += OnFocusAmt;
            StackLayout slAmount = new StackLayout() { Spacing = 0, Margin = 0, Padding = 0 };
            slAmount.Children.Add(entAmountCurr);
            slAmount.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HE,VC,HTE,VTE,FB", "CentralPanel_Text", "100", null, "currencyiso", null, null, null, null));
            slAmountCurr = DalroNo.CreatorClass.CreatorStack(slAmount, "OH", null, null, null);

            // Alternative amount entry for the other side's currency. Focus and unfocus zero the
            // main entry, so filling one box clears the other.
            entAmountCurrAlt = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "HFE,HTS", "Numeric", "100", "PaymentAmountInput", null, InputSummaTextChanged, OnButStartCurrencyExchangeClicked);
            entAmountCurrAlt.Focused += OnFocusAmtAlt;
            entAmountCurrAlt.Unfocused += OnFocusAmtAlt;
            StackLayout slAmountAlt = new StackLayout() { Spacing = 0, Margin = 0, Padding = 0 };
            slAmountAlt.Children.Add(entAmountCurrAlt);
            slAmountAlt.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HE,VC,HTE,VTE,FB", "CentralPanel_Text", "100", null, "currencyiso", null, null, null, null));
            slAmountCurrAlt = DalroNo.CreatorClass.CreatorStack(slAmountAlt, "OH", null, null, null);

            // Buttons of the input step: cancel goes back to the menu, and next requests a quote.
            stBottomPanelStartOperationNew = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnButCloseCurrencyExchangeClicked, "next", "NextStep", OnButStartCurrencyExchangeClicked, null, null, null, null, null, null, null, null, null);

            // Sender selector. The out parameters hand back its inner labels and stacks;
            // StackLayoutCurrentSource is the part rebound whenever pitemsource changes, and
            // OnButSelectReturnSourceClicked opens the picker.
            SlSourceData = new DalroNo.StandartItemSource("SourceFilterSend", out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose, out SlFirterSource, out sHeaderSelectted, out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource, OnButSelectReturnSourceClicked, null, null, null, null, null, null, null);
            // Receiver selector, built the same way; StackLayoutCurrentRec follows pitemrec, and
            // OnButSelectReturnRecClicked opens the picker.
            SlSourceDataRec = new DalroNo.StandartItemSource("SourceFilterRec", out sHeaderSourceTypeRec, out sHeaderSelectNowRec, out sHeaderIconRec, out sHeaderIconCloseRec, out SlFirterSourceRec, out sHeaderSelecttedRec, out CurrentSourceIconRec, out CurrentSourceNumberRec, out CurrentSourceRestRec, out CurrentSourceCurrencyRec, out CurrentSourceNameRec, out StackLayoutCurrentRec, OnButSelectReturnRecClicked, null, null, null, null, null, null, null);

            StackLayout slInputAmount = new StackLayout() { Spacing = 0, Margin = 0, Padding = new Thickness(10, 0, 10, 0) };
            slInputAmount.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { Padding = 0, Margin = 0 }, "HTS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmount", null, null, null));
            slInputAmount.Children.Add(slAmountCurr);
            slInputAmount.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));

            StackLayout slInputAmountAlt = new StackLayout() { Spacing = 0, Margin = 0, Padding = new Thickness(10, 0, 10, 0) };
            slInputAmountAlt.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = 0, Padding = 0 }, "HTS,FB", "CentralPanel_Text", "56", null, null, "TextOr", null, null, null));
            slInputAmountAlt.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 2 }, "HFE", null, null, null));
            slInputAmountAlt.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = 0, Padding = 0 }, "HTS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmountNational", null, null, null));
            slInputAmountAlt.Children.Add(slAmountCurrAlt);
            slInputAmountAlt.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));

            // Input step from top to bottom: sender, receiver, main amount, then the alternative
            // amount with its "or" caption.
            StackLayout slStartContent = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };
            slStartContent.Children.Add(SlSourceData);
            slStartContent.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 10 }, "HFE", null, null, null));
            slStartContent.Children.Add(SlSourceDataRec);
            slStartContent.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 5 }, "HFE", null, null, null));
            slStartContent.Children.Add(DalroNo.CreatorClass.CreatorStack(slInputAmount, "HFE", null, null, null));
            slStartContent.Children.Add(DalroNo.CreatorClass.CreatorStack(slInputAmountAlt, "HFE", null, null, null));

            DalroNo.StandartScrollView svStart = new DalroNo.StandartScrollView();
            svStart.Content = DalroNo.CreatorClass.CreatorStack(slStartContent, "HFE", null, null, null);

            StackLayout slStart = new StackLayout() { Spacing = 0, Padding = new Thickness(10, 0, 10, 0), Margin = 0 };
            slStart.Children.Add(svStart);
            slStart.Children.Add(stBottomPanelStartOperationNew);
            StackLayoutStartOperationNew = DalroNo.CreatorClass.CreatorStack(slStart, "HFE,VFE", "ListInto_Background", null, null);

            StackLayout slOperationHeader = new StackLayout() { Spacing = 0, Margin = 0, Padding = 0 };
            slOperationHeader.Children.Add(LabelOperation);

            // The operation form starts hidden, so the page opens on the menu.
            StackLayout slNewOperation = new StackLayout() { Padding = 0, Margin = 0, Spacing = 0, IsVisible = false };
            slNewOperation.Children.Add(DalroNo.CreatorClass.CreatorStack(slOperationHeader, "VS", null, null, null));
            slNewOperation.Children.Add(StackLayoutStartOperationNew);
            slNewOperation.Children.Add(StackLayoutNextRateOperation);
            StackLayoutNewOperation = DalroNo.CreatorClass.CreatorStack(slNewOperation, "HFE,VFE", "ListInto_Background", null, null);

            // The form and the menu share rows 2 to 6 and only one is visible at a time. The three
            // overlay layers are added last and span all seven rows.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StackLayoutNewOperation, 0, 2);
            Grid.SetRowSpan(StackLayoutNewOperation, 5);
            StGrMain.Children.Add(StackLayoutMainButton, 0, 2);
            Grid.SetRowSpan(StackLayoutMainButton, 5);
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // Loads the rates before lstCurrency is bound to them, then loads both source lists
            // with first-item defaults, fills the menu, and creates the popup views last.
            DoCurrencyStart();
            lstCurrency.ItemsSource = currencyOnlineItemCollection;
            lstMenuItems.ItemsSource = menuItemCollection;
            LoadSourceForPayment();
            DoSwitchToMainMenu();
            SetPopupData();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Delay(200);
        }

        public void DoSwitchToMainMenu()
        {

            menuItemCollection.Clear();
            menuItemCollection.Add(new DalroNo.MainMenuItemClass { _currnumber = 0, todo = "buy", icon = "\uF662", title = DalroNo.LocalesClass.GetMessageUpperStart("CurrencyExchangeBuy"), subtitle = DalroNo.LocalesClass.GetMessage("CurrencyExchangeBuy") });
            menuItemCollection.Add(new DalroNo.MainMenuItemClass { _currnumber = 1, todo = "cell", icon = "\uF4C0", title = DalroNo.LocalesClass.GetMessageUpperStart("CurrencyExchangeSend"), subtitle = DalroNo.LocalesClass.GetMessage("CurrencyExchangeSend") });
            menuItemCollection.Add(new DalroNo.MainMenuItemClass { _currnumber = 2, todo = "change", icon = "\uF0ec", title = DalroNo.LocalesClass.GetMessageUpperStart("CurrencyExchangeConv"), subtitle = DalroNo.LocalesClass.GetMessage("CurrencyExchangeConv") });
            menuItemCollection.Add(new DalroNo.MainMenuItemClass { _currnumber = 3, todo = "request", icon = "\uF022", title = DalroNo.LocalesClass.GetMessageUpperStart("TransferCurrencyToRequest"), subtitle = DalroNo.LocalesClass.GetMessage("TransferCurrencyToRequest") });
            menuItemCollection.Add(new DalroNo.MainMenuItemClass { _currnumber = 4, todo = "account", icon = "\uF555", title = DalroNo.LocalesClass.GetMessageUpperStart("CurrencyExchangeOpenAcc"), subtitle = DalroNo.LocalesClass.GetMessage("CurrencyExchangeOpenAcc") });

        }

        /// <summary>
        /// Clears the selection so that the tapped row doesn't stay highlighted. The actions are
        /// started by the cell's tap recognizer instead.
        /// </summary>
        void OnItemMenuTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }


        public void OnButChangeTypeExchangeMenuClicked(object sender, EventArgs e)
        {
            string actstr = DalroNo.CommUtilsClass.GetCommandParameter(sender);
            switch (actstr)
            {
                case "buy":
                    {
                        OnButChangeTypeExchangeBuyClicked(sender, e);
                        break;
                    }
                case "cell":
                    {
                        OnButChangeTypeExchangeSendClicked(sender, e);
                        break;
                    }
                case "change":
                    {
                        OnButChangeTypeExchangeConvClicked(sender, e);
                        break;
                    }
                case "request":
                    {
                        OnButArchiveOperationClicked(sender, e);
                        break;
                    }
                case "account":
                    {
                        OnButAccountCreateClicked(sender, e);
                        break;
                    }
            }
        }

        /// <summary>
        /// Fills the full sender and receiver lists and, when a list isn't empty, preselects its
        /// first item and its picture. The result code and texts from DoInputSourceWithoutPicker
        /// are not checked here, so a failed load simply leaves the lists as they were filled.
        /// </summary>
        public void LoadSourceForPayment()
        {
            string rescode;
            string resmessage;
            string tekst;
            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out rescode, out resmessage, out tekst);
            if (inputSourceItemCollection.Count > 0)
            {
                pitemsource = inputSourceItemCollection[0];
                imPictureSend.Source = pitemsource.pictureimage;
            }
            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputRecItemCollection, "3", out rescode, out resmessage, out tekst);
            if (inputRecItemCollection.Count > 0)
            {
                pitemrec = inputRecItemCollection[0];
                imPictureRec.Source = pitemrec.pictureimage;
            }
        }


        /// <summary>
        /// Prepares the form for one exchange type. It clears both picks so that only
        /// SetClientExchange's filtered choices remain, and rebinds the selector displays through
        /// null so they refresh even when the same object comes back. It then sets the title and
        /// moves the amount entries to the right sides. A type outside 0 to 2 leaves the title
        /// empty.
        /// </summary>
        public void StartSetClientExchange(int TypeExchange)
        {
            vTypeExchange = TypeExchange;
            LabelOperation.Text = "";
            pitemsource = null;
            pitemrec = null;
            SetClientExchange(TypeExchange);
            StackLayoutCurrentSource.BindingContext = null;
            if (pitemsource != null) StackLayoutCurrentSource.BindingContext = pitemsource;
            StackLayoutCurrentRec.BindingContext = null;
            if (pitemrec != null) StackLayoutCurrentRec.BindingContext = pitemrec;
            switch (TypeExchange)
            {
                case 0:
                    LabelOperation.Text = DalroNo.LocalesClass.GetMessage("CurrencyExchangeBuy");
                    break;
                case 1:
                    LabelOperation.Text = DalroNo.LocalesClass.GetMessage("CurrencyExchangeSend");
                    break;
                case 2:
                    LabelOperation.Text = DalroNo.LocalesClass.GetMessage("CurrencyExchangeConv");
                    break;
            }
            SetAmountCurrency();
        }

        /// <summary>
        /// Filters both source lists for the given type and picks defaults. For each side it keeps
        /// the items whose currency passes that side's test, and it prefers the item returned by
        /// App.RootPg.GetCurrentItemSource() when its idsource is among them; otherwise it takes
        /// the first match. If a side has no match, its pick is left unchanged.
        /// </summary>
        public void SetClientExchange(int TypeExchange)
        {
            inputFromItemCollection.Clear();
            inputToItemCollection.Clear();
            bool isselected = false;
            bool isselectedrec = false;
            vCurrencyOper = "";

            if (TypeExchange == 0)
            {
                // Type 0 keeps only "980" senders and sends to any receiver whose currency isn't
                // "980", taking vCurrencyOper from the receiver.
                for (int i = 0; i < inputSourceItemCollection.Count; i++)
                {
                    if (inputSourceItemCollection[i].currency == "980")
                    {
                        inputFromItemCollection.Add(inputSourceItemCollection[i]);
                        // The match is by idsource alone, and GetCurrentItemSource() is called
                        // again for every comparison.
                        if (App.RootPg.GetCurrentItemSource() != null && inputSourceItemCollection[i].idsource == App.RootPg.GetCurrentItemSource().idsource)
                        {
                            isselected = true;
                        }
                    }
                }
                if (inputFromItemCollection.Count > 0)
                {
                    if (isselected)
                    {
                        // The pick becomes the object from App.RootPg rather than the list element
                        // with the same idsource.
                        pitemsource = App.RootPg.GetCurrentItemSource();
                    }
                    else
                    {
                        pitemsource = inputFromItemCollection[0];
                    }
                    imPictureSend.Source = pitemsource.pictureimage;
                }
                for (int i = 0; i < inputRecItemCollection.Count; i++)
                {
                    if (inputRecItemCollection[i].currency != "980")
                    {
                        inputToItemCollection.Add(inputRecItemCollection[i]);
                        if (App.RootPg.GetCurrentItemSource() != null && inputRecItemCollection[i].idsource == App.RootPg.GetCurrentItemSource().idsource)
                        {
                            isselectedrec = true;
                        }
                    }
                }
                if (inputToItemCollection.Count > 0)
                {
                    if (isselectedrec)
                    {
                        pitemrec = App.RootPg.GetCurrentItemSource();
                        vCurrencyOper = App.RootPg.GetCurrentItemSource().currencyiso;
                    }
                    else
                    {
                        pitemrec = inputToItemCollection[0];
                        vCurrencyOper = inputToItemCollection[0].currencyiso;
                    }
                    imPictureRec.Source = pitemrec.pictureimage;
                }

            }
            else if (TypeExchange == 1)
            {
                // Type 1 reverses type 0: senders must not be "980", receivers must be "980", and
                // vCurrencyOper comes from the sender.
                for (int i = 0; i < inputSourceItemCollection.Count; i++)
                {
                    if (inputSourceItemCollection[i].currency != "980")
                    {
                        inputFromItemCollection.Add(inputSourceItemCollection[i]);
                        if (App.RootPg.GetCurrentItemSource() != null && inputSourceItemCollection[i].idsource == App.RootPg.GetCurrentItemSource().idsource)
                        {
                            isselected = true;
                        }
                    }
                }
                if (inputFromItemCollection.Count > 0)
                {
                    if (isselected)
                    {
                        pitemsource = App.RootPg.GetCurrentItemSource();
                        vCurrencyOper = App.RootPg.GetCurrentItemSource().currencyiso;
                    }
                    else
                    {
                        pitemsource = inputFromItemCollection[0];
                        vCurrencyOper = inputFromItemCollection[0].currencyiso;
                    }
                    imPictureSend.Source = pitemsource.pictureimage;
                }
                for (int i = 0; i < inputRecItemCollection.Count; i++)
                {
                    if (inputRecItemCollection[i].currency == "980")
                    {
                        inputToItemCollection.Add(inputRecItemCollection[i]);
                        if (App.RootPg.GetCurrentItemSource() != null && inputRecItemCollection[i].idsource == App.RootPg.GetCurrentItemSource().idsource)
                        {
                            isselectedrec = true;
                        }
                    }
                }
                if (inputToItemCollection.Count > 0)
                {
                    if (isselectedrec)
                    {
                        pitemrec = App.RootPg.GetCurrentItemSource();
                    }
                    else
                    {
                        pitemrec = inputToItemCollection[0];
                    }
                    imPictureRec.Source = pitemrec.pictureimage;
                }
            }
            else if (TypeExchange == 2)
            {
                // Type 2 excludes "980" on both sides. vCurrencyOper is set only when the chosen
                // item has code "978", and it is set from currency rather than currencyiso.
                for (int i = 0; i < inputSourceItemCollection.Count; i++)
                {
                    if (inputSourceItemCollection[i].currency != "980")
                    {
                        inputFromItemCollection.Add(inputSourceItemCollection[i]);
                        if (App.RootPg.GetCurrentItemSource() != null && inputSourceItemCollection[i].idsource == App.RootPg.GetCurrentItemSource().idsource)
                        {
                            isselected = true;
                        }
                    }
                }
                if (inputFromItemCollection.Count > 0)
                {
                    if (isselected)
                    {
                        pitemsource = App.RootPg.GetCurrentItemSource();
                        if (pitemsource.currency == "978")
                        {
                            vCurrencyOper = App.RootPg.GetCurrentItemSource().currency;
                        }
                    }
                    else
                    {
                        pitemsource = inputFromItemCollection[0];
                        if (pitemsource.currency == "978")
                        {
                            vCurrencyOper = inputFromItemCollection[0].currency;
                        }
                    }
                    imPictureSend.Source = pitemsource.pictureimage;
                }
                // The receiver side in type 2 ignores the current App.RootPg item and always takes
                // the first match.
                for (int i = 0; i < inputRecItemCollection.Count; i++)
                {
                    if (inputRecItemCollection[i].currency != "980")
                    {
                        inputToItemCollection.Add(inputRecItemCollection[i]);
                    }
                }
                if (inputToItemCollection.Count > 0)
                {
                    pitemrec = inputToItemCollection[0];
                    if (pitemrec.currency == "978")
                    {
                        vCurrencyOper = inputFromItemCollection[0].currency;
                    }
                    imPictureRec.Source = pitemrec.pictureimage;
                }
            }
        }


        /// <summary>
        /// Creates the popup views and adds them to the popup layer; WpViewAfter goes into the
        /// separate wait layer. It must run before any handler passes SlPopupPage to App.RootPg.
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
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
            SlPopupWaitPage.Children.Add(WpViewAfter);
            SlPopupPage.Children.Add(SrView);
        }

        /// <summary>
        /// Moves the list one item further on each tap and wraps around. Example with 3 items:
        /// tapping index 1 scrolls item 2 to the start; tapping index 2 gives i = 3, which is not
        /// below 3, so item 0 is made visible.
        /// </summary>
        void Handle_CurrItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            if (currencyItemCollection.Count == 0)
                return;
            DalroNo.CurrencyItemClass pitem = (DalroNo.CurrencyItemClass)e.Item;
            if (pitem == null)
                return;
            int i = currencyItemCollection.IndexOf(pitem);
            if (i < 0)
                return;
            i = i + 1;
            if (i < currencyItemCollection.Count)
            {
                pitem = currencyItemCollection[i];
                ((ListView)sender).ScrollTo(pitem, ScrollToPosition.Start, true);
            }
            else
            {
                i = 0;
                pitem = currencyItemCollection[i];
                ((ListView)sender).ScrollTo(pitem, ScrollToPosition.MakeVisible, true);
            }
        }

        void Handle_CurrItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }


        /// <summary>
        /// Goes back one level by checking the screens from the top down. An open popup is closed
        /// first. If the menu is visible, the page is removed. On the form, the input step returns
        /// to the menu and the review step returns to the input step. In the menu and page-removal
        /// branches isActive stays true, which blocks further handlers.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            // isActive is raised only around the popup clearing, so that the next back press is
            // accepted once the popup is gone.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if (StackLayoutMainButton.IsVisible)
            {
                isActive = true;
                Navigation.RemovePage(this);
                return;
            }
            // The close handlers called here take isActive themselves, so this branch must not set
            // it first.
            if (StackLayoutNewOperation.IsVisible)
            {
                if (StackLayoutStartOperationNew.IsVisible)
                {
                    OnButCloseCurrencyExchangeClicked(sender, e);
                    return;
                }
                if (StackLayoutNextRateOperation.IsVisible)
                {
                    OnButCloseCurrencyCreateClicked(sender, e);
                    return;
                }
                StackLayoutNewOperation.IsVisible = false;
                StackLayoutMainButton.IsVisible = true;
                return;
            }
            if (StackLayoutMainButton.IsVisible == false)
            {
                StackLayoutMainButton.IsVisible = true;
                return;
            }

            isActive = true;
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Opens the main menu popup through App.RootPg, guarded so that a double tap can't open it
        /// twice.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Returning true stops the platform's default back handling. The page's own back logic is
        /// posted to the main thread, with null sender and arguments, which OnButRetClicked never
        /// reads.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnButRetClicked(null, null);
            });
            return true;
        }

        /// <summary>
        /// Starts a type 0 operation. It hides the menu, runs the start callbacks through the wait
        /// popup, and then calls StartSetClientExchange(0) even if that throws. The send and
        /// convert handlers below do the same with types 1 and 2.
        /// </summary>
        public async void OnButChangeTypeExchangeBuyClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            StackLayoutMainButton.IsVisible = false;
            try
            {
                await App.RootPg.showWaitAsync2(DoStartCurrencyExchange, DoStartCurrencyExchangeOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            // Runs after the wait helper, so its picks and amount bindings replace whatever the
            // start callbacks left in place.
            StartSetClientExchange(0);
            isActive = false;
        }

        public async void OnButChangeTypeExchangeSendClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            StackLayoutMainButton.IsVisible = false;
            try
            {
                await App.RootPg.showWaitAsync2(DoStartCurrencyExchange, DoStartCurrencyExchangeOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            StartSetClientExchange(1);
            isActive = false;
        }

        public async void OnButChangeTypeExchangeConvClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            StackLayoutMainButton.IsVisible = false;
            try
            {
                await App.RootPg.showWaitAsync2(DoStartCurrencyExchange, DoStartCurrencyExchangeOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            // Called last, so type 2's filters and amount sides replace the type 0 setup that
            // DoStartCurrencyExchangeOk may have applied.
            StartSetClientExchange(2);
            isActive = false;
        }

        /// <summary>
        /// Loads the exchange request list into a new RequestPage under the wait popup, then checks
        /// App.errortext. Empty means success, and the page is pushed; otherwise the session check
        /// may return to login. isActive is cleared before the navigation awaits.
        /// </summary>
        public async void OnButArchiveOperationClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            RequestPage pageWRequest = new RequestPage();
            pageWRequest.SetTypeRequest("exchange");
            await App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            if (App.errortext == "")
            {
                await Navigation.PushAsync(pageWRequest);
                return;
            }
            else
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
        }

        /// <summary>
        /// Reformats the typed amount with StrToMoneyStr. Writing Text raises this event again, and
        /// the inequality test ends that loop once the text is already in formatted form.
        /// </summary>
        void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            string actstr = DalroNo.CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (entry.Text != actstr)
                entry.Text = actstr;
        }

        /// <summary>
        /// Drops focus from the main amount entry and holds isActive for 300 ms, so that taps
        /// during that time are ignored. A failure to unfocus is swallowed.
        /// </summary>
        public async void OnEntryAmountExit(object sender, EventArgs e)
        {

            if (isActive)
                return;
            isActive = true;
            try
            {
                entAmountCurr.Unfocus();
            }
            catch
            {
            }
            await Task.Delay(300);
            isActive = false;
            return;
        }

        /// <summary>
        /// Zeroes the alternative amount whenever the main entry gains or loses focus, so that
        /// normally only one amount is non-zero when a quote is requested. While
        /// OnButStartCurrencyExchangeClicked unfocuses this entry, isActive is set and this returns
        /// early, so the alternative amount is kept.
        /// </summary>
        public void OnFocusAmt(object sender, FocusEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            entAmountCurrAlt.Text = "0";
            isActive = false;
        }

        /// <summary>
        /// Zeroes the main amount when the alternative entry gains or loses focus. getRate then
        /// falls back to the alternative amount and vAmountCurrency.
        /// </summary>
        public void OnFocusAmtAlt(object sender, FocusEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            entAmountCurr.Text = "0";
            isActive = false;
        }

        /// <summary>
        /// Opens the main menu on a leftward pan. The first non-zero TotalX becomes initialX and
        /// later values overwrite finalX. Example: running values 5 and then -40 give initialX 5
        /// and finalX -40; 5 &gt; -40, so the menu opens. With only one running event, finalX stays
        /// 0 and any positive first value opens it. Only the X values decide.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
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
            else if (e.StatusType == GestureStatus.Completed)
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
        /// Resets the form to the input step directly, without the wait popup, and swallows any
        /// exception.
        /// </summary>
        public void OnButOperationAddClicked(object sender, EventArgs e)
        {
            try
            {
                DoStartCurrencyExchangeOk();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the picker with only the senders allowed for the current type;
        /// SetSelectedDataReturnSource is the callback that applies the choice. isActive is held
        /// only for the call itself.
        /// </summary>
        public void OnButSelectReturnSourceClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.showSourcePaymentViewDialogExists(inputFromItemCollection, SetSelectedDataReturnSource, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Same as the sender picker, but for receivers from inputToItemCollection, with
        /// SetSelectedDataReturnRec as the callback.
        /// </summary>
        public void OnButSelectReturnRecClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.showSourcePaymentViewDialogExists(inputToItemCollection, SetSelectedDataReturnRec, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Validates the input step, then requests a quote. The checks run in order: the amount,
        /// then a sender present, then a receiver present, then different currencies, and each
        /// failure shows an error and releases isActive. Unfocusing the entry first lets OnFocusAmt
        /// run, but it returns early because isActive is set.
        /// </summary>
        public async void OnButStartCurrencyExchangeClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            try
            {
                entAmountCurr.Unfocus();
            }
            catch
            {
            }
            await Task.Delay(300);
            // Each amount is cut to whole hundreds by integer division. Example: if
            // StrToMoneyIntStr gives "2500", the check value is 25; "99" gives 0 and counts as no
            // amount.
            Int64 checksum = (Convert.ToInt64(Convert.ToDecimal(DalroNo.CommUtilsClass.StrToMoneyIntStr(entAmountCurr.Text)))) / 100;
            Int64 checksumalt = (Convert.ToInt64(Convert.ToDecimal(DalroNo.CommUtilsClass.StrToMoneyIntStr(entAmountCurrAlt.Text)))) / 100;
            // Passes if either box holds an amount, which matches getRate's fallback from the main
            // box to the alternative box.
            if (checksum <= 0 && checksumalt <= 0)
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("TransferCurrencyError3"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if (pitemsource == null)
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("TransferCurrencyError1"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if (pitemrec == null)
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("TransferCurrencyError2"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Compares the currency fields of the two picks; a match means there is nothing to
            // exchange.
            if (pitemrec.currency == pitemsource.currency)
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("TransferCurrencyError4"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            try
            {
                // getRate is the request and getRateOk the follow-up handed to the wait helper.
                // The session check then returns to login if the session has ended. Exceptions are
                // swallowed, so isActive is always cleared.
                await App.RootPg.showWaitAsync2(getRate, getRateOk, null, SlPopupPage, SlPopupShadowPage);
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch
            {
            }
            isActive = false;
        }

        /// <summary>
        /// Executes the exchange quoted in pitemrec through the wait popup, then runs the session
        /// check. Failures leave the review step on screen.
        /// </summary>
        public async void OnButCreateCurrencyExchangeClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            try
            {
                await App.RootPg.showWaitAsync2(execCurrencyExchange, execCurrencyExchangeOk, null, SlPopupPage, SlPopupShadowPage);
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch
            {
            }
            isActive = false;
        }


        /// <summary>
        /// Leaves the form for the menu without clearing the picks or the amounts.
        /// </summary>
        public void OnButCloseCurrencyExchangeClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            StackLayoutNewOperation.IsVisible = false;
            StackLayoutMainButton.IsVisible = true;
            isActive = false;
        }

        /// <summary>
        /// Returns from the review to the input step. A new quote must then be requested before
        /// execution, because the exec button exists only in the review step.
        /// </summary>
        public void OnButCloseCurrencyCreateClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            StackLayoutNextRateOperation.IsVisible = false;
            StackLayoutStartOperationNew.IsVisible = true;
            isActive = false;
        }

        /// <summary>
        /// Opens the account creation page. When App.RootPg.IsWaitAfterPush is set, isActive is
        /// held for ConfigClass.waitAfterPush more, so that repeated taps can't push a second page.
        /// </summary>
        public async void OnButAccountCreateClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            DoCreateAccount();
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }
            isActive = false;
        }


        /// <summary>
        /// Forces a garbage collection, builds the page, and posts the push to the main thread;
        /// this method returns before the navigation finishes.
        /// </summary>
        private void DoCreateAccount()
        {
            GC.Collect();
            CreateAccountPage acccrd = new CreateAccountPage();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(acccrd);
            });
        }

        /// <summary>
        /// Callback of the sender picker. A null selection keeps the current sender. Rebinding
        /// through null refreshes the display even when the same object comes back, and
        /// SetAmountCurrency runs again because the amount labels depend on the picks.
        /// </summary>
        public void SetSelectedDataReturnSource()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null) return;
            pitemsource = App.RootPg.DialogModalSourceItemSelected;
            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = pitemsource;
            imPictureSend.Source = pitemsource.pictureimage;
            SetAmountCurrency();
        }

        /// <summary>
        /// Callback of the receiver picker; it mirrors the sender callback for pitemrec.
        /// </summary>
        public void SetSelectedDataReturnRec()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null) return;
            pitemrec = App.RootPg.DialogModalSourceItemSelected;
            StackLayoutCurrentRec.BindingContext = null;
            StackLayoutCurrentRec.BindingContext = pitemrec;
            imPictureRec.Source = pitemrec.pictureimage;
            SetAmountCurrency();
        }


        /// <summary>
        /// Decides which pick each amount entry belongs to, because their currency labels bind to
        /// the stack's context, and records the other side's currency in vAmountCurrency. Type 0:
        /// main entry on the receiver, alternative entry on the sender. Type 1: the reverse. Type
        /// 2: the side with code "978" goes on the main entry; if both sides have it, the receiver
        /// check runs second and wins.
        /// </summary>
        public void SetAmountCurrency()
        {
            // Both contexts are cleared first, so when a required pick is missing the entries show
            // no currency.
            slAmountCurr.BindingContext = null;
            slAmountCurrAlt.BindingContext = null;
            switch (vTypeExchange)
            {
                case 0:
                    {
                        if (pitemrec != null)
                        {
                            slAmountCurr.BindingContext = pitemrec;
                            slAmountCurrAlt.BindingContext = pitemsource;
                            if (pitemsource != null)
                                vAmountCurrency = pitemsource.currency;
                        }
                        break;
                    }
                case 1:
                    {
                        if (pitemsource != null)
                        {
                            slAmountCurr.BindingContext = pitemsource;
                            slAmountCurrAlt.BindingContext = pitemrec;
                            if (pitemrec != null)
                                vAmountCurrency = pitemrec.currency;
                        }
                        break;
                    }
                case 2:
                    {
                        if (pitemsource != null && pitemsource.currency == "978")
                        {
                            slAmountCurr.BindingContext = pitemsource;
                            slAmountCurrAlt.BindingContext = pitemrec;
                            vAmountCurrency = pitemrec.currency;
                        }
                        if (pitemrec != null && pitemrec.currency == "978")
                        {
                            slAmountCurr.BindingContext = pitemrec;
                            slAmountCurrAlt.BindingContext = pitemsource;
                            vAmountCurrency = pitemsource.currency;
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Requests a quote and stores it on pitemrec. If the main amount is "0", the alternative
        /// amount is sent with vAmountCurrency as its currency; otherwise the main amount is sent
        /// with an empty currency. A failed result is passed to the wait popup and pitemrec is left
        /// unchanged.
        /// </summary>
        public void getRate()
        {
            string rescode;
            string resmessage;
            string tekst;
            string summacur = "0";
            string vcurrency = "";
            if (DalroNo.CommUtilsClass.StrToMoneyIntStr(entAmountCurr.Text) == "0")
            {
                summacur = DalroNo.CommUtilsClass.StrToMoneyIntStr(entAmountCurrAlt.Text);
                vcurrency = vAmountCurrency;
            }
            else
            {
                summacur = DalroNo.CommUtilsClass.StrToMoneyIntStr(entAmountCurr.Text);
            }
            string restsendstr;
            string restrecstr;
            string restfeestr;
            string restrate;
            DalroNo.OperationClientClass.OperationCurrencyRateLoad(pitemsource.typesource,
                                                                    pitemsource.idsource,
                                                                    pitemsource.numbersource,
                                                                    pitemrec.typesource,
                                                                    pitemrec.idsource,
                                                                    pitemrec.numbersource,
                                                                    summacur,
                                                                    pitemsource.currency,
                                                                    pitemrec.currency,
                                                                    vcurrency,
                                                                    out rescode,
                                                                    out resmessage,
                                                                    out tekst,
                                                                    out restsendstr,
                                                                    out restrecstr,
                                                                    out restfeestr,
                                                                    out restrate);
            // The result code is handed to App.RootPg before it is checked, and the wait helper
            // then presents the outcome.
            App.RootPg.SetRequestResult(rescode);
            if (rescode != "OK")
            {
                App.RootPg.SetWaitPageError(resmessage + tekst);
                return;
            }
            // Turns the returned minor-unit strings into display text. Example: if StrToNumber
            // yields 123456, dividing by 100.0 gives 1234.56, shown as "1,234.56" with the current
            // culture's separators. The raw strings are kept as well, because execCurrencyExchange
            // sends them back unchanged.
            pitemrec.restsend = string.Format("{0:###,###,###,###,##0.00}", (long)DalroNo.CommUtilsClass.StrToNumber(restsendstr) / 100.0);
            pitemrec.restsendstr = restsendstr;
            pitemrec.restrecstr = restrecstr;
            pitemrec.restfeestr = restfeestr;
            pitemrec.restrate = restrate;
            pitemrec.restrec = string.Format("{0:###,###,###,###,##0.00}", (long)DalroNo.CommUtilsClass.StrToNumber(restrecstr) / 100.0);
            pitemrec.restfee = string.Format("{0:###,###,###,###,##0.00}", (long)DalroNo.CommUtilsClass.StrToNumber(restfeestr) / 100.0);
            // Copies the sender's fields onto the receiver object so that the review step's sender
            // card can bind to pitemrec.
            pitemrec.numbersourcesend = pitemsource.numbersource;
            pitemrec.currencysend = pitemsource.currency;
            pitemrec.currencyisosend = pitemsource.currencyiso;
            pitemrec.sendrest = pitemsource.rest;
            pitemrec.sendreststr = pitemsource.reststr;
            pitemrec.namesendsource = pitemsource.namesource;
        }

        /// <summary>
        /// Switches to the review step and rebinds it through null, so that the new quote values
        /// are shown even though pitemrec is the same object.
        /// </summary>
        public void getRateOk()
        {
            StackLayoutStartOperationNew.IsVisible = false;
            StackLayoutNextRateOperation.BindingContext = null;
            StackLayoutNextRateOperation.BindingContext = pitemrec;
            StackLayoutNextRateOperation.IsVisible = true;
        }

        /// <summary>
        /// Executes the exchange with the quoted send amount, receive amount and rate kept on
        /// pitemrec by the last getRate. The returned identifier and flag go into vId and vNotSms,
        /// and a failure is passed to the wait popup.
        /// </summary>
        public void execCurrencyExchange()
        {
            string rescode;
            string resmessage;
            string tekst;
            vId = "";
            vNotSms = "1";
            DalroNo.OperationClientClass.OperationCurrencyExec(pitemsource.typesource,
                                                                pitemsource.idsource,
                                                                pitemsource.numbersource,
                                                                pitemsource.currency,
                                                                pitemrec.typesource,
                                                                pitemrec.idsource,
                                                                pitemrec.numbersource,
                                                                pitemrec.currency,
                                                                pitemrec.restsendstr,
                                                                pitemrec.restrecstr,
                                                                pitemrec.restrate,
                                                                out rescode,
                                                                out resmessage,
                                                                out tekst,
                                                                out vId,
                                                                out vNotSms);
            App.RootPg.SetRequestResult(rescode);
            if (rescode != "OK")
            {
                App.RootPg.SetWaitPageError(resmessage + tekst);
                return;
            }
            return;
        }

        /// <summary>
        /// Follow-up after a successful execution; it only swaps the review step's buttons.
        /// </summary>
        public void execCurrencyExchangeOk()
        {
            approveCurrencyExchangeOk();
        }

        /// <summary>
        /// Replaces the review buttons with the archive button and shows the success text, so the
        /// same quote can't be executed again from this screen.
        /// </summary>
        public void approveCurrencyExchangeOk()
        {
            stBottomPanelNextRate.IsVisible = false;
            stBottomPanelFinishOperation.IsVisible = true;
            lbResultOk.IsVisible = true;
        }

        /// <summary>
        /// Sends no request; it only reports success, so that the wait helper goes on to
        /// DoStartCurrencyExchangeOk.
        /// </summary>
        public void DoStartCurrencyExchange()
        {
            App.RootPg.SetRequestResult("OK");
        }

        /// <summary>
        /// Resets the form to a fresh input step. Picks are rebuilt for type 0, the amount entries
        /// are bound to the receiver and sender when a receiver exists, both amounts are zeroed,
        /// the review and success elements are hidden, and the form is shown. The type handlers set
        /// their own type afterwards.
        /// </summary>
        public void DoStartCurrencyExchangeOk()
        {
            pitemsource = null;
            pitemrec = null;
            StartSetClientExchange(0);
            StackLayoutCurrentSource.BindingContext = null;
            if (pitemsource != null) StackLayoutCurrentSource.BindingContext = pitemsource;
            StackLayoutCurrentRec.BindingContext = null;
            if (pitemrec != null)
            {
                StackLayoutCurrentRec.BindingContext = pitemrec;
                slAmountCurr.BindingContext = null;
                slAmountCurr.BindingContext = pitemrec;
                slAmountCurrAlt.BindingContext = null;
                slAmountCurrAlt.BindingContext = pitemsource;
            }
            entAmountCurr.Text = "0";
            entAmountCurrAlt.Text = "0";
            stBottomPanelFinishOperation.IsVisible = false;
            lbResultOk.IsVisible = false;
            stBottomPanelNextRate.IsVisible = true;
            StackLayoutNextRateOperation.IsVisible = false;
            StackLayoutStartOperationNew.IsVisible = true;
            StackLayoutNewOperation.IsVisible = true;
        }

        /// <summary>
        /// Swipe target for menu rows; it reuses the guarded menu-popup handler.
        /// </summary>
        public void OnMainMenuShow(object sender, EventArgs e)
        {
            OnButRetMainMenuClicked(sender, e);
        }

        /// <summary>
        /// Clears the selection after each tap so that no rate row stays highlighted.
        /// </summary>
        void Handle_ItemCurrencyTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Fills currencyOnlineItemCollection through CurrencyOnlineStart. The constructor calls it
        /// before the list is bound.
        /// </summary>
        public void DoCurrencyStart()
        {
            DalroNo.CurrencyClass.CurrencyOnlineStart(currencyOnlineItemCollection);
        }

        /// <summary>
        /// Row view for the rates list, with an icon, a buy value and a sell value bound to
        /// curricon, currbuy and currcell.
        /// </summary>
        public class lstCurrencyCell : ViewCell
        {
            public Grid grView;

            DalroNo.StandartListStack slView;
            public Label lbCurrIco;
            public Label lbCurrBuy;
            public Label lbCurrSale;

            public lstCurrencyCell()
            {
                // Ten columns: the icon sits in column 3, buy in column 5 and sell in column 6,
                // and the remaining columns act as spacing.
                grView = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "*", "20,15*,20,10*,10*,25*,25*,20,15*,20", null, null, false);
                slView = new DalroNo.StandartListStack(null) { };
                lbCurrIco = DalroNo.CreatorClass.CreatorLabel(new Label { }, "VFE,HFE,VTS,HTC", "CentralPanel_Text", "70", "FA.Solid.LabelStyle", "curricon", null, null, null, null);
                lbCurrBuy = DalroNo.CreatorClass.CreatorLabel(new Label
                {
                    Margin = 0,
                    Padding = new Thickness(0)
                }, "HFE,VFE,HTS,VTS,FB,LBN", "CentralPanel_Text", "60", null, "currbuy", null, null, null, null);
                lbCurrSale = DalroNo.CreatorClass.CreatorLabel(new Label
                {
                    Margin = 0,
                    Padding = new Thickness(0)
                }, "HFE,VFE,HTS,VTS,FB,LBN", "CentralPanel_Text", "60", null, "currcell", null, null, null, null);
                grView.Children.Add(lbCurrIco, 3, 0);
                grView.Children.Add(lbCurrBuy, 5, 0);
                grView.Children.Add(lbCurrSale, 6, 0);
                View = grView;
            }
        }

        /// <summary>
        /// Row view for the operation menu. The page's item template attaches tap and swipe
        /// recognizers to its public labels and background.
        /// </summary>
        public class lstMenuCell : ViewCell
        {
            /// <summary>
            /// Seven columns: the icon goes in column 1, the text in 3 and the arrow in 5, while
            /// the background stack spans all of them.
            /// </summary>
            Grid grView = DalroNo.CreatorClass.CreatorGrid(new Grid(), null, "*", "20,15*,20,70*,20,15*,20", null, null, false);
            /// <summary>
            /// Transparent background that spans the row, so swipes anywhere in the row are caught.
            /// </summary>
            public DalroNo.StandartListStack slView = new DalroNo.StandartListStack(null) { BackgroundColor = Color.Transparent };
            public Label lbMenuIcon = DalroNo.CreatorClass.CreatorLabel(new Label { }, "HFE,VFE,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "icon", null, null, null, null);
            public Label lbMenuText = DalroNo.CreatorClass.CreatorLabel(new Label { }, "HFE,VFE,VTC,HTS", "CentralPanel_Text", "60", null, "title", null, null, null, null);
            public Label lbMenuArrow = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uf054" }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "48", "FA.Light.LabelStyle", null, null, null, null, null);
            public lstMenuCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetColumnSpan(slView, 7);
                grView.Children.Add(lbMenuIcon, 1, 0);
                grView.Children.Add(lbMenuText, 3, 0);
                grView.Children.Add(lbMenuArrow, 5, 0);
                View = grView;
            }
        }
    }
}
