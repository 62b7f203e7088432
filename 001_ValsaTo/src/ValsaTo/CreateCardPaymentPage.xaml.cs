/*
 * A page for paying to a card number. The user picks a funding source, then enters a 16-digit
 * recipient card number by typing it, scanning it with the camera or reading it over NFC, and then
 * enters an amount. Next asks for the fee and shows an approval panel, from which the payment can
 * go to the basket, be executed now, or be saved as a schedule. Each step is a panel that is shown
 * or hidden, and the back handler undoes one step per press. String fields such as vCard, vAmount,
 * vFee and the schedule values are filled by one step and read by the next. The isActive flag
 * keeps taps from starting a second action while one is still running.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.PayCards;
using DalroNo;

namespace ValsaTo
{
  /// <summary>
  /// The page holds three step panels inside CentralCard (entry, approval, schedule) and four
  /// bottom button panels in the same grid row. Visibility flags decide which of each is shown, and
  /// the handlers below switch them together.
  /// </summary>
  public class CreateCardPaymentPage : ContentPage
  {
    /// <summary>
    /// This is the re-entrancy guard. Each action handler returns at once while it is true, sets it
    /// before doing work, and clears it on every exit path, including the early validation returns.
    /// </summary>
    public bool isActive = false;
    public int  selectedRec = 0;

    public int IsStarted = 0;
    
    public string vTypeRequest = "10";

    /// <summary>
    /// These popup views are created and attached to the popup stacks in SetPopupData, which the
    /// constructor calls last.
    /// </summary>
    WaitPageView           WpView;
    WaitPageView           WpViewAfter;
    MessageInfoView        InfoMsgView;
    ErrorView              ErrView;
    RequestInfoView        RegView;
    MainMenuView           MenuView;
    SprSelectView          SpView;
    SourcePaymentView      SrView;
    /// <summary>
    /// Public references to this page's popup and shadow stacks, assigned in SetPopupData, so code
    /// outside the page can reach them.
    /// </summary>
    public StackLayout     SlPopExt;
    public StackLayout     SlShadExt;

    /// <summary>
    /// This receives the payment id from createCardPayment. It is then passed to BasketExec when
    /// the user chooses to pay now.
    /// </summary>
    string vId = "";
    /// <summary>
    /// This field has no initializer, so it stays null until SetStartData or the Next step sets it.
    /// OnAppearing uses that null to decide whether to load a saved card number.
    /// </summary>
    string vCard;
    /// <summary>
    /// OnAppearing copies any non-empty value into the amount entry, so the default "0" shows as 0.
    /// Next overwrites it with the integer string taken from the entry.
    /// </summary>
    string vAmount = "0";
    /// <summary>
    /// Written by getCardFee during the Next step and shown as money on the approval panel. It is
    /// reset to "0" before each request.
    /// </summary>
    string vFee = "0";
    /// <summary>
    /// This is set only through SetStartData and passed to createCardPayment unchanged.
    /// </summary>
    string vAddressId = "";
    /// <summary>
    /// These ids describe the first source. They are filled just before createCardPayment; a card
    /// source fills only vCardId, and any other type fills only vAccountId.
    /// </summary>
    string vCardId = "";
    string vAccountId = "";
    string vDeviceId = "";
    /// <summary>
    /// BasketExec returns these counts. When both are still "0" after the call, the payment is
    /// treated as not executed.
    /// </summary>
    string vCountApp = "0";
    string vCount = "0";
    /// <summary>
    /// These are extra texts returned by the fee lookup and shown under the fee on the approval
    /// panel.
    /// </summary>
    string vMes1 = "";
    string vMes2 = "";

    /// <summary>
    /// Set by the two approve buttons. When true, ApproveCardPayment also executes the new basket
    /// item.
    /// </summary>
    bool IsPaymentNow = false;
    /// <summary>
    /// Set by SetScheduleData. In this mode the approval step shows stNextSchedulePanel instead of
    /// stSavePanel, and the back handler restores that same panel.
    /// </summary>
    bool IsOnlySchedule = false;

    /// <summary>
    /// These hold the second source's ids, taken from pitemsource2 in the same card-or-account way
    /// as the first source. All three are blank when no second source is chosen.
    /// </summary>
    string vCardId2 = "";
    string vAccountId2 = "";
    string vDeviceId2 = "";

    /// <summary>
    /// OnAppearing runs each time the page comes to the front. This flag limits its loading of the
    /// card and amount fields to the first time.
    /// </summary>
    bool IsAppearing = false;

    public Cards.Data.CardItemClass        cardItemSelected;
    public InputSourceItemClass            pcurrsourceitem;
    /// <summary>
    /// Both collections are filled in the constructor with the same arguments. The first feeds
    /// source selection on this page; the second is handed to the schedule view for choosing a
    /// second source.
    /// </summary>
    public ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
    public ObservableCollection<InputSourceItemClass> inputSource2ItemCollection = new ObservableCollection<InputSourceItemClass>();
    /// <summary>
    /// This is filled from the schedule view when a schedule is saved, and stays null until then.
    /// </summary>
    public InputSourceItemClass            pitemsource2;    
    /// <summary>
    /// This collection is passed to BasketExec when the payment is executed right away.
    /// </summary>
    ObservableCollection<OperationItemClass>    basketItemCollection = new ObservableCollection<OperationItemClass>();

    /// <summary>
    /// This is "1" for a schedule and "0" otherwise. It is kept as a string because it goes to
    /// createCardPayment as it is.
    /// </summary>
    public string vIsSchedule = "0";
    public int    vIsScheduleThis = 0;
    /// <summary>
    /// These schedule parameters are read from the schedule view on save and reset by
    /// ClearScheduleData for non-schedule payments. vScheduleIdOld comes only from SetScheduleData.
    /// </summary>
    string  vElementschedule = "";
    string  vNday = "";
    string  vExecschedulenow = "0";
    string  vExecschedulecredit = "0";
    string  vDatefinishschedule = "";
    string  vScheduleIdOld = "";

    /// <summary>
    /// Backing field for Card, which holds the last camera scan result.
    /// </summary>
    PayCard _card;

    public StandartMainEmptyHeader      StSlEmptyHaeder = new StandartMainEmptyHeader();
    public StandartNavigateTopPanel     StSlNavigatePanel;
    /// <summary>
    /// All parts of the page are placed in this grid: the top panel in row 0, the source in row 2,
    /// the step panels in row 3, the buttons in row 4, and the overlays across all rows.
    /// </summary>
    public Grid                         StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,1*,16*,63*,9*,1*", "*", null, null, false);
    StackLayout                         slWainingVersion;
    StackLayout                         CentralCard;
    StackLayout                         CentralCreateCard;
    StandartItemSource                  SlSourceData;
    StackLayout                         SlFirterSource;
    StackLayout                         sHeaderSelectted;
    Label                               sHeaderSourceType;
    Label                               sHeaderSelectNow;
    Label                               sHeaderIcon;
    Label                               sHeaderIconClose;
    StackLayout                         StackLayoutCurrentSource;
    Label                               CurrentSourceIcon;
    Label                               CurrentSourceNumber;
    Label                               CurrentSourceRest;
    Label                               CurrentSourceCurrency;
    Label                               CurrentSourceName;
    Entry                               entCard;
    Label                               lblPayPass;
    Entry                               entAmount;
    StackLayout                         slAmount;
    /// <summary>
    /// This label sits beside the amount entry and shows the current source's currency code, set in
    /// the constructor.
    /// </summary>
    Label                               CurrAmount = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HE,VC,HTE,VTE,FB", "CentralPanel_Text", "100");
    StackLayout                         CentralApproveCard;
    Label                               FixedNumber;
    Label                               FixedAmount;
    Label                               FixedFee;
    Label                               FixedMes1;
    Label                               FixedMes2;
    StandartButtonBottomNext            stBottomPanel;
    StandartButtonBottomNext            stSavePanel;
    StandartButtonBottomNext            stNextSchedulePanel;
    StandartButtonBottomNext            stSaveSchedulePanel;
    StandartActiveButton                btnToSchdule;
    StackLayout                         slTypeSchedule;
    public SprScheduleView              contentTypeSchedule;
    StandartMainPageSlPopWait           SlPopupWaitPage = new StandartMainPageSlPopWait();
    StandartMainPageSlPopShadow         SlPopupShadowPage = new StandartMainPageSlPopShadow();
    StandartMainPageSlPopup             SlPopupPage = new StandartMainPageSlPopup();

    /// <summary>
    /// The setter only stores a new value. It raises no change notification, so bindings are not
    /// refreshed by it.
    /// </summary>
    public PayCard Card
    {
      get => _card;

      set
      {
        if (_card != value)
        {
          _card = value;
        }
      }
    }

    ///////////////////////////////////////////////////////////////////
    // Конструктор
    ///////////////////////////////////////////////////////////////////
    
    public CreateCardPaymentPage()
    {
      // The page draws its own top panel, whose back action is OnButRetClicked, in place of the
      // navigation bar.
      NavigationPage.SetHasNavigationBar(this, false);

      StackLayout bg = new StackLayout();
      bg.HorizontalOptions = LayoutOptions.FillAndExpand;
      bg.VerticalOptions   = LayoutOptions.FillAndExpand;
      bg.BackgroundColor   = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"));
      bg.Children.Add(StSlEmptyHaeder);
      bg.Children.Add(StGrMain);
      Content = bg;

      // The back arrow of the top panel goes through the same step-unwinding handler as the Cancel
      // buttons.
      StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("TransferToForeignCardForeignBank"), OnButRetClicked, null, null, "false");
      StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

      // StandartItemSource returns its inner labels and stacks through out parameters, so the page
      // can rebind and show or hide the current source directly. Its select and cancel actions
      // call the two handlers given here.
      SlSourceData = new StandartItemSource("SourceBind", out sHeaderSourceType,
                                                          out sHeaderSelectNow,
                                                          out sHeaderIcon,
                                                          out sHeaderIconClose, 
                                                          out SlFirterSource,
                                                          out sHeaderSelectted,
                                                          out CurrentSourceIcon,
                                                          out CurrentSourceNumber,
                                                          out CurrentSourceRest,
                                                          out CurrentSourceCurrency,
                                                          out CurrentSourceName,
                                                          out StackLayoutCurrentSource,    
                                             OnButSelectSourceClicked,
                                             OnButCancelSourceClicked,
                                             null, null, null, null, null, "List_Background");
      
      // This is the step-one panel and the only bottom panel visible at start. The three panels
      // after it sit in the same grid row, hidden.
      stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked,
                                                       "next", "*Next", cmdStart_MobilePayment_OnClicked);
      stBottomPanel.Margin = new Thickness(10, 0, 10, 0);

      // On the approval step this panel offers back, put in basket, and pay now. The last two both
      // go through ApproveCardPayment, and only IsPaymentNow tells them apart.
      stSavePanel  = new StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked,
                                                  "next", "PaymentToBasket", cmdApprove_MobilePayment_OnClicked,
                                                  null, null, null, null, null, null, 
                                                  "exec", "PaymentNow", cmdApproveExec_MobilePayment_OnClicked);
      stSavePanel.Margin = new Thickness(10, 0, 10, 0);
      stSavePanel.IsVisible = false;

      // This panel replaces stSavePanel on the approval step in schedule-only mode. Its Next opens
      // the schedule step.
      stNextSchedulePanel = new StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked,
                                                         "next", "*Next", cmdButToSchedule_OnClicked);
      stNextSchedulePanel.Margin = new Thickness(10, 0, 10, 0);
      stNextSchedulePanel.IsVisible = false;
      
      // Shown only on the schedule step. Its action validates the schedule and then creates the
      // payment with vIsSchedule "1".
      stSaveSchedulePanel = new StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked,
                                                         "exec", "PaymentToShedule", cmdApproveSchedule_MobilePayment_OnClicked);
      stSaveSchedulePanel.Margin = new Thickness(10, 0, 10, 0);
      stSaveSchedulePanel.IsVisible = false;
      stSaveSchedulePanel.setStylePanel("finish");
      
      // The recipient card entry. Each text change is reformatted by InputCardTextChanged.
      entCard = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(),"VC,HTS,HFE","Numeric","80",null,null,InputCardTextChanged,null);
      
      // The amount entry also receives cmdStart_MobilePayment_OnClicked, the same handler as the
      // Next button, and its text changes go through InputSummaTextChanged.
      entAmount = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "HFE,HTS", "Numeric", "100", "PaymentAmountInput", null, InputSummaTextChanged, cmdStart_MobilePayment_OnClicked);
      entAmount.Text = "0";

      StackLayout w2 = new StackLayout() { Spacing = 0 };
      w2.Margin = 0;
      w2.Padding = 0;
      w2.Children.Add(entAmount);
      w2.Children.Add(CurrAmount);

      slAmount = CreatorClass.CreatorStack(w2, "OH", null, null, null);

      // Tapping this label starts an NFC read through OnButReadNFCCardDataClicked.
      lblPayPass = CreatorClass.CreatorLabel(new Label(),"HE,HTC,VTC","CentralPanel_Text","120",
                                             "FA.Light.LabelStyle",null, "\uf8dd",null,OnButReadNFCCardDataClicked);
      
      // Off Android the NFC label starts hidden. OnAppearing later sets its visibility from the
      // device's NFC check instead.
      if (Device.RuntimePlatform != Device.Android)
      {
        lblPayPass.IsVisible = false; 
      }

      // This builds step one: the card number section with its scan buttons, then the amount
      // section with its currency label.
      StackLayout wcr = new StackLayout();
      wcr.Padding = 0;
      wcr.Margin  = 0;
      wcr.Spacing = 0;
      
      StackLayout wcrnum = new StackLayout();
      wcrnum.Margin  = 0;
      wcrnum.Padding = new Thickness(10, 0, 10, 0);
      wcrnum.Spacing = 0;
      StackLayout wcrnum02 = new StackLayout();
      wcrnum02.HeightRequest = 10;
      wcrnum.Children.Add(CreatorClass.CreatorStack(wcrnum02, "HFE", null, null, null));

      wcrnum.Children.Add(CreatorClass.CreatorLabel(new Label(),"HFE,HTS,VTC,FB","CentralPanel_Text","60",null,null,"TransferRecCard",null,null));
      wcrnum.Children.Add(entCard);
      wcrnum.Children.Add(CreatorClass.CreatorEntryLine(new BoxView(), null, 0));
      
      StackLayout wcrnuml = new StackLayout();
      wcrnuml.HeightRequest = 40;
      wcrnum.Children.Add(CreatorClass.CreatorStack(wcrnuml, "HFE", null, null, null));

      StackLayout wcrnumbtn = new StackLayout();
      wcrnumbtn.Margin  = new Thickness(20, 0, 20, 0);
      wcrnumbtn.Padding = 0;
      wcrnumbtn.Spacing = 100;
      // Tapping this label opens the camera card scan in OnButReadCardDataClicked.
      wcrnumbtn.Children.Add(CreatorClass.CreatorLabel(new Label(),"HS,HTS,VTC","CentralPanel_Text","120",
                                                       "FA.Light.LabelStyle",null, "\uf030",null,OnButReadCardDataClicked));
      wcrnumbtn.Children.Add(lblPayPass);
      wcrnum.Children.Add(CreatorClass.CreatorStack(wcrnumbtn, "OH,HFE", null, null, null));

      wcr.Children.Add(CreatorClass.CreatorStack(wcrnum, "HFE", "ListInto_Background", null, null));

      StackLayout wcr2 = new StackLayout();
      wcr2.Margin  = 0;
      wcr2.Padding = new Thickness(10, 0, 10, 0);
      wcr2.Spacing = 0;
      StackLayout wcr2a02 = new StackLayout();
      wcr2a02.HeightRequest = 30;
      wcr2.Children.Add(wcr2a02);

      Label w3 = new Label() { Padding = 0 };
      w3.Margin = 0;
      wcr2.Children.Add(CreatorClass.CreatorLabel(w3, "HTS,FB", "CentralPanel_Text", "60", null, null, "PaymentAmount", null, null, null));
      wcr2.Children.Add(slAmount);
      wcr2.Children.Add(CreatorClass.CreatorEntryLine(new BoxView(), null, 0));
      StackLayout wcr2a = new StackLayout();
      wcr2a.HeightRequest = 20;
      wcr2.Children.Add(wcr2a);

      wcr.Children.Add(CreatorClass.CreatorStack(wcr2, "HFE", "ListInto_Background", null, null));

      // Step one panel, visible at start and hidden once the fee lookup succeeds.
      CentralCreateCard = CreatorClass.CreatorStack(wcr, "HFE,VFE", "ListInto_Background", null, null);
      // _______________________________________________________________________________________________________




      
      FixedNumber = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "80"); 
      // These approval labels are filled by StartCardPaymentOk from the entries and the fee lookup
      // results.
      FixedAmount = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "80"); 
      FixedFee    = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60"); 
      FixedMes1   = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "50"); 
      FixedMes2   = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_IconError", "60"); 
      
      btnToSchdule = new StandartActiveButton("*BtnPayment_ToSchedule", "70",cmdButToSchedule_OnClicked); 
      btnToSchdule.IsVisible = false;
   
      // The approval panel starts hidden. It is shown after a successful fee lookup and hidden
      // again by back or by moving to the schedule step.
      StackLayout wca = new StackLayout();
      wca.IsVisible = false;
      wca.Padding = 0;
      wca.Margin  = 0;
      wca.Spacing = 0;
      StackLayout wcb = new StackLayout();
      wcb.Margin  = 0;
      wcb.Padding = new Thickness(30, 0, 30, 0);
      wcb.Spacing = 0;   
    
      wcb.Children.Add(CreatorClass.CreatorLabel(new Label(),"HFE,HTS,VTC,FB","CentralPanel_Text","60",null,null,"TransferRecCard",null,null));
      wcb.Children.Add(FixedNumber);
      StackLayout wcb02 = new StackLayout();
      wcb02.HeightRequest = 10;
      wcb.Children.Add(CreatorClass.CreatorStack(wcb02, "HFE", null, null, null));

      wcb.Children.Add(CreatorClass.CreatorLabel(new Label(),"HFE,HTS,VTC,FB","CentralPanel_Text","60",null,null,"PaymentAmount",null,null));
      wcb.Children.Add(FixedAmount);
      StackLayout wcb03 = new StackLayout();
      wcb03.HeightRequest = 10;
      wcb.Children.Add(CreatorClass.CreatorStack(wcb03, "HFE", null, null, null));

      wcb.Children.Add(CreatorClass.CreatorLabel(new Label(),"HFE,HTS,VTC,FB","CentralPanel_Text","60",null,null,"PaymentAmountFee",null,null));
      wcb.Children.Add(FixedFee);
      StackLayout wcb04 = new StackLayout();
      wcb04.HeightRequest = 10;
      wcb.Children.Add(CreatorClass.CreatorStack(wcb04, "HFE", null, null, null));

      wcb.Children.Add(FixedMes1);
      StackLayout wcb05 = new StackLayout();
      wcb05.HeightRequest = 10;
      wcb.Children.Add(CreatorClass.CreatorStack(wcb05, "HFE", null, null, null));

      wcb.Children.Add(FixedMes2);
      StackLayout wcb06 = new StackLayout();
      wcb06.HeightRequest = 10;
      wcb.Children.Add(CreatorClass.CreatorStack(wcb06, "HFE", null, null, null));
      
      wcb.Children.Add(btnToSchdule);

      wca.Children.Add(CreatorClass.CreatorStack(wcb, "HFE,VSE", "ListInto_Background", null, null));

      CentralApproveCard = CreatorClass.CreatorStack(wca, "HFE,VFE", "ListInto_Background", null, null);

      // The schedule view is given this page's popup and shadow stacks so its own dialogs open in
      // them.
      contentTypeSchedule = new SprScheduleView();
      contentTypeSchedule.SetStackPopUp(SlPopupPage, SlPopupShadowPage);

      // Step three, the schedule editor, hidden until cmdButToSchedule_OnClicked shows it.
      StackLayout ws = new StackLayout() { Spacing = 0 };
      ws.Padding = new Thickness(10, 10, 10, 10);
      ws.Margin  = 0;
      ws.IsVisible = false;
      ws.Children.Add(contentTypeSchedule);

      slTypeSchedule = CreatorClass.CreatorStack(ws, "HFE,VFE", null, null, null);

      // The three step panels are stacked in one container, and the handlers keep only one of them
      // visible at a time.
      StackLayout wcfull = new StackLayout();
      wcfull.Padding = new Thickness(10, 0, 10, 0);
      wcfull.Margin  = 0;
      wcfull.Spacing = 0;
      wcfull.Children.Add(CentralCreateCard);
      wcfull.Children.Add(CentralApproveCard);
      wcfull.Children.Add(slTypeSchedule);
      
      CentralCard = CreatorClass.CreatorStack(wcfull, "HFE,VFE", "ListInto_Background", null, null);
      
      // wait warning version
      StackLayout wvers = new StackLayout();
      // This overlay waits for an NFC read. Tapping its text or its close glyph calls
      // OnButWarningCloseClicked.
      wvers.IsVisible = false;
      wvers.Padding   = 0;
      wvers.Margin    = 0;
      wvers.Spacing   = 0;
      
      StackLayout wvers000 = new StackLayout();
      wvers000.Padding = 0;
      wvers000.Margin  = new Thickness(20, 0, 20, 0);
      wvers000.Spacing = 0;

      StackLayout wvers001 = new StackLayout();
      StackLayout wvers002a = new StackLayout();
      wvers002a.Padding = 0;
      wvers002a.Margin  = new Thickness(0, 10, 0, 10);
      wvers002a.Spacing = 0;
      StackLayout wvers002a1 = new StackLayout();
      wvers002a1.Margin  = new Thickness(0, 10, 0, 10);
      wvers002a1.Children.Add(CreatorClass.CreatorLabel(new Label(),"HS","ButtonActiveAction_Text","60",null,null,"PayPassAlert",null,OnButWarningCloseClicked,null));
      wvers002a.Children.Add(CreatorClass.CreatorStack(wvers002a1, "HFE", null, null, null));
      wvers002a.Children.Add(CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(20, 0, 0, 5),
                                                                     Text = "\uf00d",
                                                                     WidthRequest = 30 }, "HEE,VTS","ButtonActiveAction_Text","80",
                      "FA.Light.LabelStyle",null, null, null, OnButWarningCloseClicked, null));
      wvers001.Children.Add(CreatorClass.CreatorStack(wvers002a, "OH,HFE", null, null, null));

      wvers000.Children.Add(CreatorClass.CreatorMaterialStack(wvers001, "ButtonActiveAction_Background", null, 0, 0));
      
      StackLayout wvers999 = new StackLayout();
      wvers999.HeightRequest = 300;
      wvers000.Children.Add(CreatorClass.CreatorStack(wvers999, "HFE", null, null, null));
      wvers.Children.Add(CreatorClass.CreatorStack(wvers000, "HFE,VEE", null, null, null));

      slWainingVersion = CreatorClass.CreatorStack(wvers, "HFE,VFE", null, null, null);
      slWainingVersion.BackgroundColor = PrgConstants.GetColorGradientHexWaitPage(2);

      // _______________________________________________________________________________________________________
      
      StGrMain.Children.Add(SlSourceData, 0, 2);
      // The step container goes in row 3 and all four button panels share row 4, so the page
      // relies on only one of them being visible.
      StGrMain.Children.Add(CentralCard, 0, 3);

      StGrMain.Children.Add(stBottomPanel, 0, 4 );
      StGrMain.Children.Add(stSavePanel, 0, 4 );
      StGrMain.Children.Add(stNextSchedulePanel, 0, 4 );
      StGrMain.Children.Add(stSaveSchedulePanel, 0, 4 );
      
      // Each overlay spans six rows so it covers the whole grid. Because they are added after the
      // content, they sit above it, in the order wait, shadow, popup, then NFC overlay.
      StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
      Grid.SetRowSpan(SlPopupWaitPage, 6);
      
      StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
      Grid.SetRowSpan(SlPopupShadowPage, 6);

      StGrMain.Children.Add(SlPopupPage, 0, 0);
      Grid.SetRowSpan(SlPopupPage, 6);

      StGrMain.Children.Add(slWainingVersion, 0, 0);
      Grid.SetRowSpan(slWainingVersion, 6);

      // The three out strings from each fill are not used afterward.
      string sst1 = "";
      string sst2 = "";
      string sst3 = "";
      SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out sst1, out sst2, out sst3, "980");
      SourceItemClass.DoInputSourceWithoutPicker(inputSource2ItemCollection, "0", out sst1, out sst2, out sst3, "980");
      // The first source is preselected when one exists. With an empty list pcurrsourceitem stays
      // null, and Next then shows MsgErr_NoFeeSource.
      if (inputSourceItemCollection.Count > 0)
      {
        pcurrsourceitem = inputSourceItemCollection[0];
        StackLayoutCurrentSource.BindingContext = null;
        StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
        StackLayoutCurrentSource.IsVisible = true;
      }
      
      if (pcurrsourceitem != null) CurrAmount.Text = pcurrsourceitem.currencyiso;

      // The schedule view starts with empty schedule values and no second source.
      contentTypeSchedule.SetScheduleDataParams(vElementschedule, vNday, vDatefinishschedule, vExecschedulenow, vExecschedulecredit, inputSource2ItemCollection, pitemsource2);

      BindingContext = this;
      
      // This runs last so that the popup views are attached after the stacks are already in the
      // grid.
      SetPopupData();
    }

    ///////////////////////////////////////////////////////////////////
    // Setter of Popup
    ///////////////////////////////////////////////////////////////////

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

      SlPopupPage.Children.Add(WpView);
      SlPopupPage.Children.Add(InfoMsgView);
      SlPopupPage.Children.Add(ErrView);
      SlPopupPage.Children.Add(RegView);
      SlPopupPage.Children.Add(MenuView);

      SlPopupWaitPage.Children.Add(WpViewAfter);

      SlPopupPage.Children.Add(SpView);
      SlPopupPage.Children.Add(SrView);

      // These expose the stacks that now hold the popup views.
      SlPopExt = SlPopupPage;
      SlShadExt = SlPopupShadowPage;
    }
    
    ///////////////////////////////////////////////////////////////////
    // Модальная страница закрыть
    ///////////////////////////////////////////////////////////////////
      
    public void OnButRetClicked(object sender, EventArgs e)
    {
      // Each back press undoes only one layer, in this order: NFC overlay, open popup, schedule
      // step, approval step, and otherwise leaving the page. For example, back on the schedule
      // step shows the approval panel again with stSavePanel, or with stNextSchedulePanel in
      // schedule-only mode.
      if (isActive) return;

      if (slWainingVersion.IsVisible)
      {
        slWainingVersion.IsVisible = false;
        return;
      }
      // ___________________________________________________
      
      if (SlPopupPage.IsVisible)
      {
        // isActive is held only around clearing the popup stacks, so the back action cannot run
        // twice during it.
        isActive = true;
        
        App.RootPg.clearStackPopup(SlPopupPage,SlPopupShadowPage);
        
        isActive = false;
        return;
      }
      // ___________________________________________________

      if (slTypeSchedule.IsVisible)
      {
        slTypeSchedule.IsVisible = false;
        stSaveSchedulePanel.IsVisible = false;
        CentralApproveCard.IsVisible = true;
        
        if (IsOnlySchedule)
        {
          stNextSchedulePanel.IsVisible = true;        
        }
        else
        {
          stSavePanel.IsVisible = true;        
        }
        return;
      }
      // _______________________________________________________________________________________________________

      if (CentralApproveCard.IsVisible)
      {
        // ReturnSourceStyle restores the selectable source style and shows stBottomPanel. The
        // branch below also hides the schedule-only Next panel.
        ReturnSourceStyle();
        CentralApproveCard.IsVisible = false;
        if (IsOnlySchedule)
        {
          stNextSchedulePanel.IsVisible = false;        
        }
        else
        {
          stSavePanel.IsVisible = false;        
        }
        stBottomPanel.IsVisible = true;
        CentralCreateCard.IsVisible = true;
        return;
      }
      // _______________________________________________________________________________________________________

      isActive = true;
      // With no inner layer open, back removes this page from the navigation stack.
      Navigation.RemovePage(this);

      isActive = false;
    }

    ///////////////////////////////////////////////////////////////////
    // Input format
    ///////////////////////////////////////////////////////////////////

    private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
    {
      // The text is written back only when formatting changed it. Once the formatted value is
      // stable, the new TextChanged sees an equal string and stops.
      Entry w = (Entry)sender;
      string s = CommUtilsClass.StrToMoneyStr(e.NewTextValue);
      if (w.Text != s) w.Text = s;
    }

    public void OnButRetMainMenuClicked(object sender, EventArgs e)
    {
      // This opens the main menu in this page's popup stacks, guarded by isActive like the other
      // actions.
      if (isActive) return;

      isActive = true;
      App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
      
      isActive = false;
    }

    ///////////////////////////////////////////////////////////////////
    // Setter start data - from other pages
    ///////////////////////////////////////////////////////////////////
    public void SetStartData(string card, string amount, string addressid)
    {
      // Other pages call this before the page appears. OnAppearing then puts vCard and vAmount
      // into the entries, and vAddressId is sent with the payment.
      vCard = card;
      vAmount = amount;
      vAddressId = addressid;
    }
    /// <summary>
    /// This switches the page to schedule-only mode. With null it only resets the schedule view.
    /// Otherwise it keeps the operation id as vScheduleIdOld and looks for the second source by id,
    /// or by account number and currency together. The loop does not stop early, so the last match
    /// in the list wins.
    /// </summary>
    public void SetScheduleData(OperationItemClass pcurroper)
    {
      IsOnlySchedule = true;
      vIsSchedule = "1";
      
      btnToSchdule.IsVisible = false;

      InputSourceItemClass pdata2 = null;
      
      if (pcurroper == null)
      {
        contentTypeSchedule.SetScheduleDataParams("", "", "", "0", "0", inputSource2ItemCollection, pdata2);
        return;
      }
      
      vScheduleIdOld = pcurroper.id;

      for (int i = 0; i < inputSource2ItemCollection.Count; i++)
      {
        if (pcurroper.schedule_id2 == inputSource2ItemCollection[i].idsource 
         || (pcurroper.schedule_acc2 == inputSource2ItemCollection[i].numbersource 
          && pcurroper.schedule_curr2 == inputSource2ItemCollection[i].currency))
        {
          pdata2 = inputSource2ItemCollection[i];
        }
      }

      // The execute-now flag is always passed as "0" here. The other schedule values come from the
      // operation.
      contentTypeSchedule.SetScheduleDataParams(pcurroper.schedule_id, pcurroper.schedule_nday, pcurroper.schedule_datefinish,
                                                "0", pcurroper.schedule_enablecrd, inputSource2ItemCollection, pdata2);
    }

    /// <summary>
    /// This selects the source whose idsource equals the card's id. Rebinding is posted to the main
    /// thread. With a null card or no match, the earlier selection stays.
    /// </summary>
    public void SetCardData(Cards.Data.CardItemClass crd)
    {
      cardItemSelected = crd;

      if (cardItemSelected != null)
      {
        for (int i = 0; i < inputSourceItemCollection.Count; i++)
        {
          if (cardItemSelected.id == inputSourceItemCollection[i].idsource)
          {
            pcurrsourceitem = inputSourceItemCollection[i];
            Device.BeginInvokeOnMainThread(() =>
            {
              StackLayoutCurrentSource.BindingContext = null;
              StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
            });
          }
        }
      }
    }

    // Выбрать источник

    public void OnButSelectSourceClicked(object sender, EventArgs e)
    {
      // The source can only be changed on step one. After the fee lookup the chosen source is
      // locked in.
      if (!CentralCreateCard.IsVisible) return;
      
      if (isActive) return;

      isActive = true;
      
      try
      {
        // Any exception from opening the dialog is swallowed, so isActive is still cleared below.
        App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
      }
      catch
      {
      }
      
      isActive = false;
    }
    
    /// <summary>
    /// Clearing the shared dialog selection and then calling SetSelectedData leaves the page with
    /// no source.
    /// </summary>
    public void OnButCancelSourceClicked(object sender, EventArgs e)
    {
      if (isActive) return;

      isActive = true;
      
      App.RootPg.DialogModalSourceItemSelected = null;
      
      isActive = false;

      SetSelectedData();
    }

    /// <summary>
    /// This is the dialog's callback and is also used by cancel. It copies the dialog's selection,
    /// and null hides the source row and clears pcurrsourceitem.
    /// </summary>
    public void SetSelectedData()
    {
      if (App.RootPg.DialogModalSourceItemSelected == null)
      {
        pcurrsourceitem = null;
        StackLayoutCurrentSource.IsVisible = false;
        return;
      }

      pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;
      
      // Setting the BindingContext to null first forces the row to rebind even when the same
      // object is chosen again.
      StackLayoutCurrentSource.BindingContext = null;
      StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
      
      StackLayoutCurrentSource.IsVisible = true;
    }
    
    // Старт payment card

    private async void cmdStart_MobilePayment_OnClicked(object sender, EventArgs e)
    {
      // Checks run in order (source chosen, card number, amount), and the first failure shows a
      // message and ends the handler. Only when all pass does the fee lookup run under the wait
      // helper.
      if (isActive) return;

      isActive = true;

      if (pcurrsourceitem == null)
      {
        App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "",
                          DalroNo.LocalesClass.GetMessage("OK"), "",
                          null, SlPopupPage, SlPopupShadowPage);

        isActive = false;
        return;
      }
            
      vCard = "";
      try
      {
        // Line breaks and spaces are removed before the length check. For example, "1234 5678 9012
        // 3456" becomes 16 characters and passes. A null entry text throws and lands in the catch
        // as "".
        vCard = entCard.Text.Replace("\n", "").Replace("\r", "").Replace(" ","").Trim(); 
      }
      catch
      {
        vCard = "";
      }        

      // The check counts characters, not digits, so only strings of exactly 16 characters get past
      // it.
      if (string.IsNullOrEmpty(vCard) || vCard.Length != 16)
      {
        App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("TransferRecCardBad"), "",
                          DalroNo.LocalesClass.GetMessage("OK"), "", 
                          null, SlPopupPage, SlPopupShadowPage);                

        isActive = false;
        return;
      }
      
      // The amount is sent as the integer string that StrToMoneyIntStr produces. A result of "" or
      // "0" is rejected below.
      vAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text);

      if (vAmount == "" | vAmount == "0")
      {
        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferNotAmount"), LocalesClass.GetMessage("ERROR"),
                                   LocalesClass.GetMessage("OK"), "",
                                   null, SlPopupPage, SlPopupShadowPage);              
        isActive = false;
        return;
      }
      
      // The wait helper runs StartCardPayment, with StartCardPaymentOk as the success step.
      await App.RootPg.showWaitAsync2(StartCardPayment, StartCardPaymentOk, null, SlPopupPage, SlPopupShadowPage);

      isActive = false;
    }

    /// <summary>
    /// Runs under the wait helper. It fills vFee, vMes1 and vMes2 through out parameters, then
    /// reports "OK" or the error text through SetRequestResult and SetWaitPageError.
    /// </summary>
    private void StartCardPayment()
    {
      string vsres = "";
      string vsmes = "";
      string vsdetail = "";

      vFee = "0";
      
      PaymentOnceClass.getCardFee(vCard, vAmount, out vsres, out vsmes, out vsdetail, out vFee, out vMes1, out vMes2);
      
      App.RootPg.SetRequestResult(vsres);
      if (vsres != "OK")
      {
        App.RootPg.SetWaitPageError(vsmes + vsdetail);
        return;
      }
    }

    /// <summary>
    /// This moves from step one to the approval step. The card number is shown as entered, spaces
    /// included, while the amount and fee go through money formatting.
    /// </summary>
    private void StartCardPaymentOk()
    {
      FixedNumber.Text = entCard.Text;
      FixedAmount.Text = CommUtilsClass.StrToMoneyStr(entAmount.Text);
      FixedFee.Text    = CommUtilsClass.StrToMoneyStr(vFee);
      FixedMes1.Text   = vMes1;
      FixedMes2.Text   = vMes2;

      // The "selected" style marks the source as fixed. ReturnSourceStyle switches it back to
      // "select".
      SlSourceData.SetStyleSource("selected");

      SlSourceData.BindingContext = null;
      StackLayoutCurrentSource.BindingContext = null;

      SlSourceData.BindingContext = pcurrsourceitem;
      StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
      
      CentralCreateCard.IsVisible    = false;
      stBottomPanel.IsVisible        = false;

      CentralApproveCard.IsVisible   = true;

      // The bottom panel chosen here must match the one the back handler restores for the same
      // mode.
      if (IsOnlySchedule)
      {
        stNextSchedulePanel.IsVisible  = true;        
      }
      else
      {
        stSavePanel.IsVisible     = true;
      }
    }
    
    // Approve Schedule/PaymentNow card
    private async void cmdApprove_MobilePayment_OnClicked(object sender, EventArgs e)
    {
      if (isActive) return;
      
      isActive = true;
      
      vIsSchedule = "0";
      IsPaymentNow = false;
      await App.RootPg.showWaitAsync2(ApproveCardPayment, ApproveCardPaymentOk, null, SlPopupPage, SlPopupShadowPage);
      
      isActive = false;
    }
    /// <summary>
    /// Same as the basket action, except IsPaymentNow makes ApproveCardPayment also execute the
    /// created item.
    /// </summary>
    private async void cmdApproveExec_MobilePayment_OnClicked(object sender, EventArgs e)
    {
      if (isActive) return;
      
      isActive = true;

      IsPaymentNow = true;

      vIsSchedule = "0";
      await App.RootPg.showWaitAsync2(ApproveCardPayment, ApproveCardPaymentOk, null, SlPopupPage, SlPopupShadowPage);
      
      isActive = false;
    }

    /// <summary>
    /// Runs under the wait helper for all three approve actions. It assumes pcurrsourceitem is set,
    /// which the Next step checks. It creates the payment and, when IsPaymentNow is set, executes
    /// it at once. Each failure stops with an error text.
    /// </summary>
    private void ApproveCardPayment()
    {
      string vsres = "";
      string vsmes = "";
      string vsdetail = "";

      // For a non-schedule payment the schedule fields, vScheduleIdOld included, are emptied so
      // that values left from an abandoned schedule step are not sent.
      if (vIsSchedule == "0")
      {
        ClearScheduleData();
      }
      
      vFee = "0";
      
      vDeviceId = pcurrsourceitem.deviceid;
  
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

      // The second-source ids are cleared first, so a null pitemsource2 sends all three as blank.
      vCardId2 = "";
      vAccountId2 = "";
      vDeviceId2 = ""; 

      if (pitemsource2 != null)
      {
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
      
      // A single request carries both sources, the recipient card, the amount and every schedule
      // field. vId receives the new payment's id.
      PaymentOnceClass.createCardPayment(vCardId,vAccountId,vAddressId,vCard,vDeviceId,vAmount, 
        vCardId2, vAccountId2, vDeviceId2, vIsSchedule, vElementschedule, vNday, vExecschedulenow, 
        vDatefinishschedule, vExecschedulecredit, vScheduleIdOld, out vsres, out vsmes, out vsdetail, out vId);

      App.RootPg.SetRequestResult(vsres);
      if (vsres != "OK")
      {
        App.RootPg.SetWaitPageError(vsmes + vsdetail);
        return;
      }
      
      if (IsPaymentNow)
      {
        vsres = "";
        vsmes = "";
        vsdetail = "";
        
        // The counts are reset before execution so the both-zero check below reflects only this
        // call.
        vCount = "0";
        vCountApp = "0";
        
        // Execute item from basket
        DalroNo.BasketClass.BasketExec(basketItemCollection, vId, out vsres, out vsmes, out vsdetail, out vCount,out vCountApp );
        
        App.RootPg.SetRequestResult(vsres);
        if (vsres != "OK")
        {
          App.RootPg.SetWaitPageError(vsmes + vsdetail);
          return;
        }

        // A successful call that reports zero in both counts is turned into an error with
        // PaymentNotExec.
        if ((vCountApp == "0") && (vCount == "0"))
        {
          vsres = "ERROR";
          App.RootPg.SetRequestResult(vsres);
          App.RootPg.SetWaitPageError(LocalesClass.GetMessage("PaymentNotExec"));
          return;
        }
      }
    }

    /// <summary>
    /// Shows the schedule or payment message with ClosePage as its callback, then saves the card
    /// number for the next visit. Any failure while saving is ignored.
    /// </summary>
    private async void ApproveCardPaymentOk()
    {
      if (vIsSchedule == "1")
      {
        App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("SchedulePaymentGood"), "",
                                      LocalesClass.GetMessage("OK"), "",
                                      ClosePage, SlPopupPage, SlPopupShadowPage);
      }
      else
      {
        App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("PaymentCreateNowOk"),  "",
                                      LocalesClass.GetMessage("OK"), "",
                                      ClosePage, SlPopupPage, SlPopupShadowPage);
      }
      
      try 
      {
        await CommUtilsClass.SkSaveCredentialCard(vCard);
      }
      catch
      {
      }
    }
    
    // Approve Schedule/PaymentNow card
    private async void cmdApproveSchedule_MobilePayment_OnClicked(object sender, EventArgs e)
    {
      // Reads the schedule values from the schedule view and checks that a schedule kind is chosen
      // and that kinds "4" and "9" have a day. It then runs the same create path with vIsSchedule
      // "1", so the schedule fields are not cleared.
      if (isActive) return;
      
      isActive = true;
      
      IsPaymentNow = false;

      vIsSchedule = "1";

      contentTypeSchedule.GetScheduleDataParams(out vElementschedule, out vNday, out vDatefinishschedule, out vExecschedulenow, out vExecschedulecredit, out pitemsource2);

      if (vElementschedule == "")
      {
        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError6"), LocalesClass.GetMessage("ERROR"), 
                                   LocalesClass.GetMessage("OK"), "",
                                   null, SlPopupPage, SlPopupShadowPage);
        isActive = false;
        
        return;
      }

      // The day is kept only for kinds "4" and "9". For example, kind "4" with an empty day gives
      // DepositCreateError7, while kind "2" with day "15" has its day cleared and goes on.
      if (vElementschedule != "4" & vElementschedule != "9") vNday = "";

      if ((vElementschedule == "4" | vElementschedule == "9") & vNday == "")
      {
        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError7"), LocalesClass.GetMessage("ERROR"), 
                                   LocalesClass.GetMessage("OK"), "",
                                   null, SlPopupPage, SlPopupShadowPage);
        isActive = false;
        
        return;
      }

      await App.RootPg.showWaitAsync2(ApproveCardPayment, ApproveCardPaymentOk, null, SlPopupPage, SlPopupShadowPage);
      
      isActive = false;
    }
    
    // Start schedule
    
    private void cmdButToSchedule_OnClicked(object sender, EventArgs e)
    {
      // Moves from the approval step to the schedule step by hiding the approval panel and both
      // approval button panels. Back from there returns according to IsOnlySchedule.
      if (isActive) return;
      
      isActive = true;

      CentralApproveCard.IsVisible   = false;
      stSavePanel.IsVisible = false;
      stNextSchedulePanel.IsVisible = false;
      
      stSaveSchedulePanel.IsVisible = true;
      slTypeSchedule.IsVisible = true;

      isActive = false;
    }
    
    /// <summary>
    /// Restores every schedule field to the defaults used at construction.
    /// </summary>
    private void ClearScheduleData()
    {
      vElementschedule = "";
      vNday = "";
      vExecschedulenow = "0";
      vExecschedulecredit = "0";
      vDatefinishschedule = "";
      vScheduleIdOld = "";
    }

    /// <summary>
    /// This undoes the "selected" source style set by StartCardPaymentOk and swaps back to the
    /// step-one buttons.
    /// </summary>
    private void ReturnSourceStyle()
    {
      SlSourceData.SetStyleSource("select");
      stSavePanel.IsVisible = false;
      stBottomPanel.IsVisible = true;
    }
    
    ///////////////////////////////////////////////////////////////////
    // StaticWaitPage
    ///////////////////////////////////////////////////////////////////

    public void ShowStaticWaitPage()
    {
      // These two methods show and hide the full-page wait overlay that was added in the
      // constructor.
      SlPopupWaitPage.IsVisible = true;
    }

    public void ClearStaticWaitPage()
    {
      SlPopupWaitPage.IsVisible = false;
    }
    
    ///////////////////////////////////////////////////////////////////////
    // При открытии, закрытии, переключении окон, активизации окна
    ///////////////////////////////////////////////////////////////////////

    protected async override void OnAppearing()
    {
      // The first time only, this shows the wait overlay, fills the card and amount entries, sets
      // the NFC label from the device check, and then hides the overlay again.
      base.OnAppearing();

      if (IsAppearing) return;
      
      IsAppearing = true;
      
      SlPopupWaitPage.IsVisible = true;

      await Task.Delay(100);

      try
      {
        // A non-null vCard from SetStartData is used as is, even when it is empty. Only a null
        // vCard loads the saved number into App.RootPg.SkCard. For example, SetStartData("", ...)
        // leaves the entry blank and skips the saved card.
        if (vCard != null)
        {
          entCard.Text = vCard;
        }
        else
        {
          await CommUtilsClass.SkLoadCredentialCard();

          try
          {
            entCard.Text = App.RootPg.SkCard;
          }
          catch
          {
          }
        }
      }
      catch
      {

      }

      try
      {
        if (vAmount != null && vAmount != "")
        {
          entAmount.Text = vAmount;
        }
      }
      catch
      {

      }
     
      // This replaces the platform-based visibility set in the constructor with the device's own
      // NFC check.
      lblPayPass.IsVisible = DependencyService.Get<NordaLia.IDevicePermission>().NFCExists();

      SlPopupWaitPage.IsVisible = false;
      
      await Task.Delay(100);
    }

    /// <summary>
    /// ToCard reformats every change. Setting Text to an equal value raises no further change, so
    /// the loop ends once the formatted text is stable.
    /// </summary>
    private void InputCardTextChanged(object sender, TextChangedEventArgs e)
    {
      Entry w = (Entry)sender;
      w.Text = CommUtilsClass.ToCard(e.NewTextValue);
    }

    ///////////////////////////////////////////////////////////////////////
    //Close page
    ///////////////////////////////////////////////////////////////////////

    private void ClosePage()
    {
      // This is the callback of the success messages and removes the page from the navigation
      // stack.
      Navigation.RemovePage(this);
    }
    
    public async void OnButReadCardDataClicked(object sender, EventArgs e)
    {
      try
      {
        try
        {
          // ConfigureAwait(true) resumes on the captured context before entCard is written. A null
          // result or an empty number leaves the entry unchanged, and all exceptions are
          // swallowed.
          var result = await CrossPayCards.Current.ScanAsync().ConfigureAwait(true);
          Card = result;
          if (Card != null)
          {
            if (Card.CardNumber != null && Card.CardNumber != "")
            {
              entCard.Text = Card.CardNumber;
            }
          }
        }
        catch
        {
        }
      }
      catch
      {

      }

      return;
    }

    /// <summary>
    /// Shows the waiting overlay, asks for NFC with "NFC_Enable", and subscribes to "CardInfo".
    /// When a read arrives, the work runs on the main thread: a non-empty number fills the entry,
    /// then NFC is disabled by message and by the device service, and the overlay is hidden.
    /// </summary>
    public void OnButReadNFCCardDataClicked(object sender, EventArgs e)
    {
      slWainingVersion.IsVisible = true;

      MessagingCenter.Send<object>(this, "NFC_Enable");
      
      MessagingCenter.Subscribe<object, string>(this, "CardInfo", (send, arg) =>
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          if (arg != null && arg != "")
          {
            entCard.Text = arg;
          }

          MessagingCenter.Send<object>(this, "NFC_Disable");

          slWainingVersion.IsVisible = false;

          DependencyService.Get<NordaLia.IDevicePermission>().NFCDisable();
        });
      });
    }

    /// <summary>
    /// Closing the overlay disables NFC in both ways, as a completed read does, without waiting for
    /// a card.
    /// </summary>
    public void OnButWarningCloseClicked(object s, EventArgs e)
    {
      MessagingCenter.Send<object>(this, "NFC_Disable");

      DependencyService.Get<NordaLia.IDevicePermission>().NFCDisable();
      
      slWainingVersion.IsVisible = false;
    }
  }
}
