/*
 * Lets the user request that a selected card be unblocked, after picking an account to pay the fee
 * from. The constructor builds a three-row grid with the navigation panel, the source picker with
 * Cancel/Next buttons, and three overlay layers (wait, shadow, popup) that cover every row. The
 * source dialog reports its choice through App.RootPg.DialogModalSourceItemSelected, and
 * SetSelectedData copies it into pcurrsourceitem. OnCreateUnblockNext needs both that item and a
 * card set through SetCardData. It first checks the fee with GetServiceFee, then sends
 * RequestUnblock, and shows each result in the popup layer. One isActive flag guards every handler
 * against re-entry.
 */
using System;

using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Cards.Data;

using DalroNo;
using CardItemClass = Cards.Data.CardItemClass;

namespace ValsaTo
{
    public class UnblockCardPage : ContentPage
    {
        /// <summary>
        /// Re-entry guard shared by the click handlers. Each handler returns at once while it is
        /// true, sets it for its own work and clears it afterwards, so a double tap does not start
        /// a second operation.
        /// </summary>
        public bool isActive = false;

        public int selectedRec = 0;

        public int IsStarted = 0;

        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SourcePaymentView SrView;


        /// <summary>
        /// Static, so every instance of this page shares one collection. Each constructor passes it
        /// to DoInputSourceWithoutPicker with "0", and the source dialog lists its items.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        public CardItemClass cardItemSelected;

        private CardRequestsClass this_requests_archive;

        public InputSourceItemClass pcurrsourceitem;

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;

        public Grid StGrMain;


        private StackLayout CentralCreateUnblock;
        private StackLayout SlSourceData, SlFirterSource, sHeaderSelectted;
        private Label sHeaderSourceType, sHeaderSelectNow, sHeaderIcon, sHeaderIconClose;
        private StackLayout StackLayoutCurrentSource;
        private Label CurrentSourceIcon, CurrentSourceNumber, CurrentSourceRest, CurrentSourceCurrency, CurrentSourceName;

        private StandartButtonBottomNext stBottomPanel;

        private StandartMainPageSlPopWait SlPopupWaitPage;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;


        public UnblockCardPage()
		{
            StSlEmptyHaeder = new StandartMainEmptyHeader();

            // Row heights 10*, 2* and 78* are shares of 90. Row 0 holds the navigation panel and
            // row 2 the central content. Nothing is placed in row 1, so it acts as a gap.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,78*", "*");
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();


            NavigationPage.SetHasNavigationBar(this, false);

            var stForm = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"))

            };
            stForm.Children.Add(StSlEmptyHaeder);
            stForm.Children.Add(StGrMain);

            Content = stForm;

            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("*HdrAskUnblock"), OnButRetClicked, null, null, "false");
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);


            // The out parameters hand back the controls created inside the source widget.
            // StackLayoutCurrentSource is the one SetSelectedData later shows, hides and rebinds.
            SlSourceData = new StandartItemSource("SourceFilterBind",
                out sHeaderSourceType, out sHeaderSelectNow,
                out sHeaderIcon, out sHeaderIconClose, out SlFirterSource, out sHeaderSelectted,
                out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out  CurrentSourceCurrency, out   CurrentSourceName,
                out StackLayoutCurrentSource, OnButSelectSourceClicked, OnButCancelSourceClicked);



            stBottomPanel = new StandartButtonBottomNext(
                    L1Style: "cancel", L1Text: "*Cancel", evL1: OnButRetClicked, R1Style: "exec", R1Text: "*Next",
                    evR1: OnCreateUnblockNext);
            stBottomPanel.setStylePanel("finish");


            var BgStack = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,

                Children =
                {
                    CreatorClass.CreatorStack(new StackLayout
                    {
                        Margin = new Thickness(10, 0, 10, 0),
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "50", null, null, "*HdrAskUnblock"),
                            CreatorClass.CreatorStack(new StackLayout { HeightRequest = 10 }, "HFE"),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "56", null, null, "*FeeSource"),
                            CreatorClass.CreatorStack(new StackLayout { HeightRequest = 10 }, "HFE"),
                            SlSourceData
                        }
                    },"HFE,VFE"),

                stBottomPanel
            }
            };

            CentralCreateUnblock = CreatorClass.CreatorStack(BgStack, "HFE,VFE", "ListInto_Background");
            StGrMain.Children.Add(CentralCreateUnblock, 0, 2);


            // The overlays are added after the content and span all three rows, so they draw above
            // it. Among them, later children sit on top: the popup over the shadow over the wait
            // layer.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 3);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);


            string tlayoutlevel;
            string scurrdata;
            string scurrname;

            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out tlayoutlevel, out scurrdata, out scurrname);

            this_requests_archive = new CardRequestsClass();


            // Runs after SlPopupPage and SlPopupWaitPage exist, because it adds its views into
            // them.
            SetPopupData();
        }

 
        /// <summary>
        /// Builds the dialog views. WpViewAfter goes into the wait layer and the rest into the
        /// popup layer. The popup and shadow layers are then exposed through SlPopExt and
        /// SlShadExt.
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
            SlPopupWaitPage.Children.Add(WpViewAfter);
            SlPopupPage.Children.Add(SrView);

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }


        /// <summary>
        /// If the popup layer is showing, Back only closes the popup stack. Otherwise it removes
        /// this page from the navigation stack.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            if (this.SlPopupPage.IsVisible)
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

            // Reached on both branches, so the guard is always released.
            isActive = false;

        }

        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            isActive = true;

            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        /// <summary>
        /// Must be called before Next. While cardItemSelected is null, OnCreateUnblockNext skips
        /// the fee check and the request entirely.
        /// </summary>
        public void SetCardData(CardItemClass crd)
        {
            cardItemSelected = crd;
        }


        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            isActive = true;

            try
            {
                // SetSelectedData is passed as the callback that applies the user's choice. Any
                // exception is swallowed so that isActive is still reset below.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {

            }
            isActive = false;
        }

        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            isActive = true;

            // Clearing the shared selection and then calling SetSelectedData sets pcurrsourceitem
            // to null and hides the source panel. The call comes after the guard is released.
            App.RootPg.DialogModalSourceItemSelected = null;

            isActive = false;

            SetSelectedData();

        }

        public void SetSelectedData()
        {
            // A null selection means no fee source, so Next will stop with the no-fee-source
            // message.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pcurrsourceitem = null;

                StackLayoutCurrentSource.IsVisible = false;
                return;
            }

            pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;

            // Resetting the context to null first makes the bindings refresh even when the same
            // object is chosen again.
            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;

            StackLayoutCurrentSource.IsVisible = true;

        }

        /// <summary>
        /// Exits early with a message when the fee source is missing or the fee check returns an
        /// empty string. Otherwise it sends the request and shows success or App.errortext.
        /// </summary>
        private async void OnCreateUnblockNext(object sender, EventArgs e)
        {
            if (isActive)
                return;

            isActive = true;

            if (this.cardItemSelected != null)
            {
                App.successheader = DalroNo.LocalesClass.GetMessage("HdrAskUnblock");
                App.errorheader = DalroNo.LocalesClass.GetMessage("HdrAskUnblock");

                if (pcurrsourceitem == null)
                {
                    App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }

                ShowStaticWaitPage();

                // The await gives the UI thread a chance to draw the wait layer. The fee and
                // request calls that follow are not awaited.
                await Task.Delay(300);

                GC.Collect();

                // An empty string from GetServiceFee counts as failure, and the error is read from
                // App.errortext. The same "980" literal is passed here and to RequestUnblock.
                if (this_requests_archive.GetServiceFee(CardRequestsClass.cFeeType_UNBLOCKCARD, pcurrsourceitem, "980", cardItemSelected.id) == "")
                {
                    App.RootPg.showAppMessage2(1, App.errortext, "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    ClearStaticWaitPage();
                    await Task.Delay(300);
                    return;
                }

                string rid = "";
                string comm = "1";

                // Success is judged only by rid. A non-empty request id means the request was
                // accepted.
                this_requests_archive.RequestUnblock(cardItemSelected.id, pcurrsourceitem, "980", out rid, out comm);

                if (rid != "")
                {
                    // Refreshes the card shown on the start page. ClosePage is passed as the
                    // callback for the success message, so this page is removed once it is
                    // dismissed.
                    App.StartPg.SetCurrentCardItem();
                    App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("MsgOperationSuccessful"), "", DalroNo.LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);

                }
                else
                {
                    App.RootPg.showAppMessage2(1, App.errortext, "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                }

                // Hides the wait layer after either result. The message popup stays up in its own
                // layer.
                ClearStaticWaitPage();
            }

            // Also runs when no card was selected, so the optional delay and the session check
            // still happen.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }


            isActive = false;
            // The guard is cleared before the session check, so the handler can run again while
            // that check is awaited.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();

        }

        public void ShowStaticWaitPage()
        {
            // Shows the wait layer added in the constructor. It spans the whole grid, so it covers
            // the form while a request is running.
            SlPopupWaitPage.IsVisible = true;
        }

        public void ClearStaticWaitPage()
        {
            // Hides the wait layer again. Every path that calls ShowStaticWaitPage reaches this
            // before the handler returns.
            SlPopupWaitPage.IsVisible = false;
        }

        /// <summary>
        /// Callback for the success message. It removes this page without the isActive check.
        /// </summary>
        void ClosePage()
        {
            Navigation.RemovePage(this);
        }


    }
}
