/*
 * Builds a page for opening a new account: the user picks a fee source and a currency, and Next
 * checks both, asks for the service fee, sends the request and then shows a confirmation. The
 * constructor lays out a three-row grid. The navigation panel sits in row 0 and the central panel
 * in row 2, with three overlay layers spanning every row. It then fills the source list and loads
 * currency lists, and finally calls SetPopupData to fill the overlays. Choices come back through
 * App.RootPg: dialogs leave DialogModalSourceItemSelected or DialogModalItemIndex there, and the
 * callbacks copy them into pcurrsourceitem and the hidden id label that OnCreateAccountNext reads.
 * The isActive flag is shared by all handlers, so taps that arrive while one handler is running
 * are dropped.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalroNo;
using Cards;
using Cards.Data;
using Plugin.PayCards;
using LocalesClass = DalroNo.LocalesClass;

namespace ValsaTo
{
    /// <summary>
    /// Page state is the chosen source item, the hidden currency id label and the isActive flag;
    /// the service calls go through the single CardRequestsClass made in the constructor.
    /// </summary>
    public class CreateAccountPage : ContentPage
    {
        /// <summary>
        /// Each handler returns at once when this is true, and otherwise sets it for the length of
        /// its work. Every return path shown here sets it back to false, so a second tap during a
        /// push, dialog or service call is ignored.
        /// </summary>
        public bool isActive = false;
        public int selectedRec = 0;
        public int IsStarted= 0;

        //  Popup
        private WaitPageView WpView;
        /// <summary>
        /// Unlike the other views, this one goes into SlPopupWaitPage rather than SlPopupPage, so
        /// it is what ShowStaticWaitPage reveals while the service is called.
        /// </summary>
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SprSelectView SpView;
        private SourcePaymentView SrView;
        //

        public StackLayout SlPopExt;
        /// <summary>
        /// Together with SlPopExt, these are public handles to the popup and shadow layers; both
        /// stay null until SetPopupData runs at the end of the constructor.
        /// </summary>
        public StackLayout SlShadExt;

        /// <summary>
        /// Created once in the constructor; OnCreateAccountNext uses it first for GetServiceFee and
        /// then for RequestAccount.
        /// </summary>
        private CardRequestsClass this_requests_archive;
        /// <summary>
        /// Null means no fee source is chosen, and Next refuses to go on. Only SetSelectedData
        /// assigns it, from App.RootPg.DialogModalSourceItemSelected.
        /// </summary>
        public InputSourceItemClass pcurrsourceitem = null;
        /// <summary>
        /// Filled in the constructor by DoInputSourceWithoutPicker and handed to the source dialog
        /// as the list to choose from.
        /// </summary>
        public ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        //  Black panel header
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        
        //
        StackLayout CentralCreateAccount=null;
 
        /// <summary>
        /// Hidden label that stores the id of the chosen currency. Null or empty means nothing is
        /// chosen and Next refuses; its text is the currency value sent to both service calls.
        /// </summary>
        public Label sprVCardCurrency_Id=null;
        /// <summary>
        /// Visible counterpart of the id label. It starts with the prompt text and is rewritten by
        /// OnChooseVCardCurrency_Callback with either the item name or the prompt again.
        /// </summary>
        public Label sprVCardCurrency_Label=null;
        public StackLayout slVCardCurrency=null;
        public StackLayout slVCardCurrencySelect = null;
        //
        StackLayout SlSourceData = null;
        StackLayout SlFirterSource = null;
        StackLayout sHeaderSelectted = null;
        Label sHeaderSourceType = null;
        Label sHeaderSelectNow = null;
        Label sHeaderIcon = null;
        Label sHeaderIconClose = null;
        StackLayout StackLayoutCurrentSource = null;
        Label CurrentSourceIcon = null;
        Label CurrentSourceNumber = null;
        Label CurrentSourceRest = null;
        Label CurrentSourceCurrency = null;
        Label CurrentSourceName = null;
        StandartButtonBottomNext stBottomPanel;

        //  Invisible popup
        private StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();
        //

        public CreateAccountPage()
        {
            //
            //  Main page
            //
            NavigationPage.SetHasNavigationBar(this, false);
            
        // Root layout: the empty header on top and the main grid under it, set as the page
        // content.
        StackLayout SlMain = new StackLayout {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"))            
        };

            //  Parent + Empty header
            SlMain.Children.Add(StSlEmptyHaeder);
            //  Content
            StGrMain= CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,78*", "*");
            // The grid made above has rows weighted 10:2:78 and one column. The navigation panel
            // goes in row 0 and the central panel in row 2; row 1 gets no content here apart from
            // the overlays, which span all three rows.
            SlMain.Children.Add(StGrMain);
            //
            this.Content = SlMain;            
            //
            //  Navigate panel
            //
            StSlNavigatePanel = new StandartNavigateTopPanel(
                LocalesClass.GetMessage("*HdrAccountCreate"),
                OnButRetClicked,
                null,
                null,
                "false",
                null,
                null);
            // The back action of the top panel uses OnButRetClicked, the same handler as the
            // Cancel button, so both first dismiss an open popup and only otherwise leave the
            // page.
            StGrMain.Children.Add(StSlNavigatePanel, 0,0);
            //  VCardCurrency element
            Label lb = new Label();
            // The label is hidden before it goes to CreatorLabel, so the id it holds is never
            // shown; only sprVCardCurrency_Label is seen by the user.
            lb.IsVisible = false;
            sprVCardCurrency_Id = CreatorClass.CreatorLabel(lb,       "HS",         "CentralPanel_Text", "42", null, null, null, null, null, null);
            sprVCardCurrency_Label = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,LBT", "CentralPanel_Text", "45", null, null, "*ChooseOneFromList", null, null, null);
            //  Source data block
            SlSourceData = new StandartItemSource(
                "SourceFilterBind",
                out sHeaderSourceType,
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
                OnButCancelSourceClicked, null, null, null, null, null, null);
            //  Buttons panel
            stBottomPanel = new StandartButtonBottomNext(
                "cancel", "*Cancel", OnButRetClicked,
                "exec", "*Next", OnCreateAccountNext,
                null, null, null,
                null, null, null,
                null, null, null
                );
            // The bottom panel wires Cancel to OnButRetClicked and Next to OnCreateAccountNext.
            stBottomPanel.setStylePanel("finish");

            //  Currency select header
            slVCardCurrencySelect = CreatorClass.CreatorStack(new StackLayout {
                Children = {
                    CreatorClass.CreatorLabel(new Label(),                         "HSE,HTS,VTC,FB", "CentralPanel_Text", "48", null, null, "*CurrencyOfNewAccount", null, null, null),
                    CreatorClass.CreatorLabel(new Label { Text = "\uF103" },   "HE,VTC,HTC",     "CentralPanel_Text", "85", "FA.Light.LabelStyle", null, null, null, null, null),
                }}, "OH,HFE", null, null, null);
            //  VCard currency block
            slVCardCurrency = CreatorClass.CreatorStack(new StackLayout {
                Children = {
                    slVCardCurrencySelect,
                    sprVCardCurrency_Label,
                    sprVCardCurrency_Id,
                    new BoxView {
                        HeightRequest = 2,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))
                    },
                }}, "HFE", null, null, null);
            // A single tap anywhere on the currency block, whether header, label or underline,
            // opens the currency picker.
            TapGestureRecognizer tapVCardCurrency = new TapGestureRecognizer();
            tapVCardCurrency.NumberOfTapsRequired = 1;
            tapVCardCurrency.Tapped += OnChooseVCardCurrency;
            slVCardCurrency.GestureRecognizers.Add(tapVCardCurrency);
            //
            Xamarin.Forms.StackLayout slBtnVCard = CreatorClass.CreatorStack(
                new StackLayout {
                Children = {
                                CreatorClass.CreatorLabel(new Label(),                         "HSE,HTS,VTC,FB", "CentralPanel_Text", "36", null, null, "*Warning", null, null, null),
                                CreatorClass.CreatorLabel(new Label { Text = "\uF05A" }, "HE,VTC,HTC",     "ButtonActiveAction_Background", "85", "FA.Light.LabelStyle", null, null, null, null, null),
                }}, "OH,HFE", null, OnHelpButton_VCard, null);
            //
            StackLayout stLayoutDesc = new StackLayout()
            {
                Children = {
                                CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC,FB", "CentralPanel_Text", "36", null, null, "*Warning_AccountDovidka", null, null, null),
                                CreatorClass.CreatorLabel(new Label { Text = "\uF05A" , WidthRequest = 120, }, "HEE,VTC,HTC", "ButtonActiveAction_Background", "80", "FA.Light.LabelStyle", null, null, null, null, null),
                }
            };
            // Tapping this row opens the help page through OnHelpButton_AccountDovidka; the row
            // built below does the same for OnHelpButton_AccountReglament.
            Xamarin.Forms.StackLayout slBtnDesc= CreatorClass.CreatorStack(stLayoutDesc, "OH,HFE", null, OnHelpButton_AccountDovidka, null);

            StackLayout stLayoutReglament = new StackLayout()
            {
                Children = {
                                CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC,FB", "CentralPanel_Text", "36", null, null, "*Warning_AccountReglament", null, null, null),
                                CreatorClass.CreatorLabel(new Label { Text = "\uF05A" , WidthRequest=120, }, "HEE,VTC,HTC", "ButtonActiveAction_Background", "80", "FA.Light.LabelStyle", null, null, null, null, null),
                }
            };
            Xamarin.Forms.StackLayout slBtnReglament = CreatorClass.CreatorStack(stLayoutReglament, "OH,HFE", null, OnHelpButton_AccountReglament, null);

            //  Central panel
            CentralCreateAccount = CreatorClass.CreatorStack(
                new StackLayout
                {
                    Padding = new Thickness(10,0,10,0),
                    Margin = new Thickness(0,0,0,0),
                    Spacing = 0,
                    Children = {
                        //
                        CreatorClass.CreatorStack(new StackLayout {
                            Margin = new Thickness(10,0,10,0),
                            Padding = new Thickness(0,0,0,0),
                            Spacing = 0,
                            Children = {
                            //
                            //  VCurrency
                            CreatorClass.CreatorLabel(new Label(),  "HFE,HTC,VTC,FB", "CentralPanel_Text", "50",    null, null, "*HdrAccountCreate", null, null, null),
                            CreatorClass.CreatorStack(new StackLayout {HeightRequest=5}, "HFE",null,null,null),
                            //
                            //  Source context
                            CreatorClass.CreatorLabel(new Label(),  "HFE,HTS,VTC,FB", "CentralPanel_Text", "46",    null, null, "*FeeSource", null, null, null),
                            CreatorClass.CreatorStack(new StackLayout {HeightRequest=5}, "HFE", null,null,null),
                            SlSourceData,
                            CreatorClass.CreatorStack(new StackLayout {HeightRequest=5}, "HFE", null,null,null),
                            //  VCard Currency
                            slVCardCurrency,
                            CreatorClass.CreatorStack(new StackLayout {HeightRequest=5}, "HFE", null,null,null),
                            //  Went to help
                            slBtnVCard,
                            CreatorClass.CreatorLabel(new Label(),  "HFE,HTS,VTC", "CentralPanel_Text", "36",  null, null, "*Warning_VCardReglament", null, null, null),
                            //  Request to information
                            slBtnDesc,
                            slBtnReglament,
                            //
                        }}, "HFE,VFE", null, null, null),
                        // Buttons panel
                        stBottomPanel }}, 
                "HFE,VFE",
                "ListInto_Background",
                null, null); 
            //
            StGrMain.Children.Add(CentralCreateAccount, 0, 2);
            
            //  Add popup (wait page)
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            // Spanning three rows makes each overlay cover the whole grid, the navigation panel
            // included. Grid children added later draw on top, so the popup layer lies over the
            // shadow layer, which lies over the wait layer.
            Grid.SetRowSpan(SlPopupWaitPage, 3);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);

            //  Input source
            string pacc, pscheme, pbal;
            // Fills inputSourceItemCollection for the source dialog; the three out values are not
            // read anywhere in this page.
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out pacc, out pscheme, out pbal);

            //*  Create some classes & databindings
            this_requests_archive = new CardRequestsClass();
            //
            Cards.Data.All.CardCurrencies.Load(false); // --  Для Выбора Валюты VCard
            // AccountCurrencies is the list that OnChooseVCardCurrency shows and that the callback
            // indexes into, so it must be loaded before the currency block can be tapped.
            Cards.Data.All.AccountCurrencies.LoadAllCurrencyAll(false);

            //
            //  Create popup(all)
            //
            SetPopupData();
        }

        /// <summary>
        /// Creates the dialog views and places them in the overlay layers, then publishes the two
        /// layers through SlPopExt and SlShadExt. Each call adds a fresh set of views.
        /// </summary>
        public void SetPopupData()
        {
            //  Page template
            WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            SpView = new SprSelectView();
            SrView = new SourcePaymentView();

            // Message, error, request-info and menu views share SlPopupPage, so the App.RootPg
            // helpers that receive SlPopupPage work inside this layer.
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);

            SlPopupWaitPage.Children.Add(WpViewAfter);

            // The selector and source-payment views go into the same popup layer as the message
            // views.
            SlPopupPage.Children.Add(SpView);
            SlPopupPage.Children.Add(SrView);

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }
        //
        //  Main button pressed (Return & close page)
        //
        public void OnButRetClicked(object sender, System.EventArgs e)
        {
            // Back first closes the popup stack when the popup layer is visible, so an open dialog
            // is dismissed without leaving the page. Only when no popup shows is the page removed
            // from navigation.
            if (isActive == true) return;
            if (SlPopupPage.IsVisible == true)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
            }
            else
            {
                isActive = true;
                Navigation.RemovePage(this);
            }
            // Resets the flag after either branch.
            isActive = false;
        }
        //
        //  Return to main page
        //
        public void OnButRetMainMenuClicked(object sender, System.EventArgs e)
        {
            // Opens the main menu inside this page's popup and shadow layers, under the same
            // isActive guard.
            if (isActive == true) return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        //
        //  Source account select
        //
        public void OnButSelectSourceClicked(object sender, System.EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;

            try
            {
                // SetSelectedData is handed to the dialog as the callback that applies
                // App.RootPg.DialogModalSourceItemSelected to this page.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {}
            isActive = false;
        }
        //
        //  Source account clear
        //
        public void OnButCancelSourceClicked(object sender, System.EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;

            // Clearing the shared selection and then calling SetSelectedData takes the null
            // branch, which empties pcurrsourceitem and hides the current-source block.
            App.RootPg.DialogModalSourceItemSelected = null;
            isActive = false;
            SetSelectedData();
        }
        //
        // Callback - set source data
        //
        public void SetSelectedData()
        {
            // Null selection hides the block and leaves pcurrsourceitem null, so Next will show
            // MsgErr_NoFeeSource.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pcurrsourceitem = null;
                StackLayoutCurrentSource.IsVisible = false;
            }
            else
            {
                pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;
                // The binding context is reset to null first, so that choosing the same item
                // object again still rebinds the source labels instead of leaving a stale binding.
                StackLayoutCurrentSource.BindingContext = null;
                StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
                StackLayoutCurrentSource.IsVisible = true;
            }
        }
        //
        //  Help button on VCard Currency 
        //
        private async void OnHelpButton_VCard(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;
            //
            HelpViewerPage newPage = new HelpViewerPage();
            // InfoName picks which help content the pushed page shows; the other two help handlers
            // differ only in this key.
            newPage.InfoName = "vcardopening";
            //  
            await Navigation.PushAsync(newPage);
            //  If wait
            if (App.RootPg.IsWaitAfterPush == true) await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            isActive = false;
        }
        //
        //  Help button on Account reference
        //
        private async void OnHelpButton_AccountDovidka(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;
            //
            HelpViewerPage newPage = new HelpViewerPage();
            newPage.InfoName = "dovidkagvfo";
            //  
            await Navigation.PushAsync(newPage);
            //  If wait
            if (App.RootPg.IsWaitAfterPush == true) await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            isActive = false;
        }
        //
        //  Help button on Account contract
        //
        private async void OnHelpButton_AccountReglament(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;
            //
            HelpViewerPage newPage = new HelpViewerPage();
            newPage.InfoName = "reglament";
            //  
            await Navigation.PushAsync(newPage);
            //  If wait
            if (App.RootPg.IsWaitAfterPush == true) await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            isActive = false;
        }
        //
        //  Choose VCard Currency
        //
        private async void OnChooseVCardCurrency(object sender, EventArgs e)
        {
            if (isActive == true) return;
            // The picker is only opened here; isActive is cleared as soon as the dialog is shown,
            // and the choice arrives later in OnChooseVCardCurrency_Callback.
            isActive = true;
            //
            //  Currency single column only  
            App.RootPg.showSprItemViewDialog("0", Cards.Data.All.AccountCurrencies, OnChooseVCardCurrency_Callback,
                DalroNo.LocalesClass.GetMessage("CurrencyOfNewVCard"),
                null, null, null,
                SlPopupPage,  SlPopupShadowPage);
            //  If wait
            if (App.RootPg.IsWaitAfterPush == true) await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// Applies the picker result from App.RootPg.DialogModalItemIndex to the two currency
        /// labels.
        /// </summary>
        public void OnChooseVCardCurrency_Callback()
        {
            // A negative index means no choice: with -1, the id becomes "" and the label shows the
            // prompt, so Next then stops with MsgErr_NoCurrency. With index 2, the third
            // AccountCurrencies entry supplies its id to the hidden label and its name to the
            // visible one.
            if (App.RootPg.DialogModalItemIndex < 0)
            {
                sprVCardCurrency_Id.Text = "";
                sprVCardCurrency_Label.Text = Cards.LocalesClass.GetMessage("ChooseOneFromList");
            }
            else
            {
                SprItemClass item = Cards.Data.All.AccountCurrencies[App.RootPg.DialogModalItemIndex];
                sprVCardCurrency_Id.Text = item.id;
                sprVCardCurrency_Label.Text = item.name;
            }
        }
        //
        //  Next button
        //
        private async void OnCreateAccountNext(object sender, EventArgs e)
        {
            if (isActive == true) return;
            isActive = true;
            //
            App.successheader = LocalesClass.GetMessage("HdrAccountCreate");
            App.errorheader = LocalesClass.GetMessage("HdrAccountCreate");

            //  Check input data
            if (pcurrsourceitem == null)
            {
                // Missing source: shows the error, clears isActive and returns before the wait
                // overlay or any service call.
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "",
                    LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Checked second, so a user missing both choices is told about the source first.
            if (sprVCardCurrency_Id.Text == null || sprVCardCurrency_Id.Text == "")
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoCurrency"), "",
                LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            //  Call service
            ShowStaticWaitPage();
            //
            await Task.Delay(300);
            System.GC.Collect();
            //  Call service
            if (this_requests_archive.GetServiceFee(CardRequestsClass.cFeeType_NEWACCOUNT, pcurrsourceitem, sprVCardCurrency_Id.Text, "")=="")
            {
                // An empty result from GetServiceFee counts as failure; App.errortext supplies the
                // message, and both isActive and the wait overlay are cleared before returning.
                App.RootPg.showAppMessage2(1, App.errortext, "",
                    LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                ClearStaticWaitPage();
                await Task.Delay(300);
                return;
            }
            //  
            String pReqId = "123";
            String pNotSms = "1";
            
            // Sends the chosen source and currency id. pReqId and pNotSms receive whatever
            // RequestAccount writes, and the test below reads only pReqId.
            this_requests_archive.RequestAccount(pcurrsourceitem, sprVCardCurrency_Id.Text, out pReqId, out pNotSms);

            // RequestAccount signals success by leaving pReqId non-empty; an empty pReqId takes the
            // error branch and shows App.errortext. The starting value "123" is always overwritten
            // by the out parameter, so only what RequestAccount writes decides the branch.
            if (pReqId != "")
            {
                // On success the confirmation dialog gets ClosePage as its callback, and right
                // after it the help page opens with the HdrReadWithAttention header over this
                // page.
                App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("Confirm_VCardAgreement"), "",
                    Cards.LocalesClass.GetMessage("Yes_I_Confirm"), "", ClosePage,  SlPopupPage, SlPopupShadowPage);
                //
                HelpViewerPage newPage = new HelpViewerPage();
                newPage.InfoHead = Cards.LocalesClass.GetMessage("HdrReadWithAttention");
                newPage.InfoName = "dovidkagvfo";
                //  
                await Navigation.PushAsync(newPage);
            }
            else
            {
                // Failure path for the request itself, again using App.errortext as the message.
                App.RootPg.showAppMessage2(1, App.errortext, "",
                    LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            }
            //
            ClearStaticWaitPage();
            //  If wait
            if (App.RootPg.IsWaitAfterPush == true) await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            // isActive is cleared only after the wait overlay is hidden and the optional delay is
            // done; the session check then runs outside the guard.
            isActive = false;
            //  Return to login page
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        //  After
        public void ShowStaticWaitPage()
        {
            // Shows the wait layer that holds WpViewAfter; it covers the whole grid because of its
            // row span.
            SlPopupWaitPage.IsVisible = true;
        }
        public void ClearStaticWaitPage()
        {
            // Hides the wait layer again; OnCreateAccountNext calls this on both the fee-failure
            // path and the end path.
            SlPopupWaitPage.IsVisible = false;
        }
        //
        //  Close this page
        //
        private void ClosePage()
        {
            // RemovePage takes this page out of the navigation stack wherever it sits, so it works
            // even with the help page pushed above it by OnCreateAccountNext.
            Navigation.RemovePage(this);
        }
    }
}
