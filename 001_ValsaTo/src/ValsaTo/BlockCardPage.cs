/*
 * Builds a page for blocking the current card: the user picks a blocking reason from a list
 * dialog, can open a help page, and confirms with the bottom Block button, which calls BlockCard
 * on the card set through SetCardData. The constructor lays out a three-row grid and stacks three
 * popup layers over all rows. SetPopupData must run after those layers exist, because it fills
 * them with the dialog views. Every handler shares the public isActive flag as a re-entry guard,
 * so a tap that arrives while a handler is running is ignored. The chosen reason is kept only in
 * the hidden id label, and the execute handler reads it back as the reason code.
 */
namespace ValsaTo
{
    using System;
    using System.Threading.Tasks;
    using Cards;
    using Cards.Data;
    using DalroNo;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using CardItemClass = Cards.Data.CardItemClass;

    public class BlockCardPage : ContentPage
    {
        /// <summary>
        /// Re-entry guard shared by the handlers below: each one sets it on entry and clears it
        /// before returning, and a handler that finds it already set returns at once.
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
        private SprSelectView SpView;
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;
        /// <summary>
        /// Card to block. It stays null until SetCardData is called, and while it is null the Block
        /// button only runs the session check.
        /// </summary>
        public CardItemClass cardItemSelected;

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        private StackLayout CentralCardBlocking;
        /// <summary>
        /// Invisible label holding the id of the chosen reason. A null or empty text means no
        /// reason has been chosen, and OnBlockingExecute rejects that case.
        /// </summary>
        public Label sprBlockingReason_Id;
        public Label sprBlockingReason_Label;
        public StackLayout slTyperBlockingReason;

        public StackLayout slTyperBlockingReasonSelect;

        private StandartButtonBottomNext stBottomPanel;

        private StandartMainPageSlPopWait SlPopupWaitPage;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;

        public BlockCardPage()
        {
            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // Rows are weighted 10:2:78. The navigation panel goes in row 0 and the blocking form
            // in row 2, while row 1 holds no content of its own.
            StGrMain = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,78*", "*", null, null, false);

            sprBlockingReason_Id = DalroNo.CreatorClass.CreatorLabel(new Label() { IsVisible = false }, "HS", "CentralPanel_Text", "42", null, null, null, null, null, null);
            // Starts with the localized prompt text and is replaced by the reason text in
            // OnChooseBlockingReason_Callback.
            sprBlockingReason_Label = DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,LBT", "CentralPanel_Text", "45", null, null, "*ChooseOneFromList", null, null, null);


            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // The page draws its own top panel in row 0, so the system navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("ListInto_Background")),
                Children = {
                    StSlEmptyHaeder,
                    StGrMain,
                }
            };

            // Both this back control and the Cancel button go to OnButRetClicked, which closes an
            // open popup first and removes the page only when no popup is open.
            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("*BlockCard"), OnButRetClicked, null, null, "false", null, null);
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            slTyperBlockingReasonSelect = DalroNo.CreatorClass.CreatorStack(
                new StackLayout()
                {
                    Children =
                    {
                        DalroNo.CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC,FB", "CentralPanel_Text", "48", null, null, "*ChooseBlockingReason", null, null, null),
                        DalroNo.CreatorClass.CreatorLabel(new Label(){Text = "\uF103"}, "HE,VTC,HTC", "CentralPanel_Text", "85", "FA.Light.LabelStyle", null, null, null, null, null),
                    }
                }
                , "OH,HFE", null, null, null);

            // Tappable reason selector made of the header row, the chosen reason text, the hidden
            // id and an underline. The tap gesture added below opens the reason list.
            slTyperBlockingReason = DalroNo.CreatorClass.CreatorStack(
            new StackLayout()
            {
                Children =
                    {
                        slTyperBlockingReasonSelect,
                        sprBlockingReason_Label,
                        sprBlockingReason_Id,
                        new BoxView()
                        {
                            HeightRequest=2,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                            Color=Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_Text"))
                        },
                    }
            }
            , "HFE", null, null, null);

            // OnHelpButton_Block is passed to the creator for this warning row, linking the row to
            // the help page handler.
            StackLayout imStImgInfo = DalroNo.CreatorClass.CreatorStack(
                 new StackLayout()
                 {
                     Children =
                     {
                        DalroNo.CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC,FB", "CentralPanel_IconInfo", "48", null, null, "*Warning", null, null, null),
                        DalroNo.CreatorClass.CreatorLabel(new Label(){Text = "\uF05A"}, "HE,VTC,HTC", "ButtonActiveAction_Background", "85", "FA.Light.LabelStyle", null, null, null, null, null),
                     }
                 }
                 , "OH,HFE", null, OnHelpButton_Block, null);

            // Cancel returns through OnButRetClicked, and Block runs OnBlockingExecute.
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked, "exec", "*Block", OnBlockingExecute, null, null, null, null, null, null, null, null, null);
            stBottomPanel.setStylePanel("finish");

            var tapGestureRecognizer1 = new TapGestureRecognizer();
            tapGestureRecognizer1.NumberOfTapsRequired = 1;
            tapGestureRecognizer1.Tapped += OnChooseBlockingReason;
            slTyperBlockingReason.GestureRecognizers.Add(tapGestureRecognizer1);

            StackLayout lblchoiceList1 = new StackLayout()
            {
                Margin = new Thickness(10, 0, 10, 0),
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    DalroNo.CreatorClass.CreatorLabel(  new Label(),"HFE,HTC,VTC,FB","CentralPanel_Text","50",null,null,"*HdrCardBlocking",null, null, null),
                    DalroNo.CreatorClass.CreatorStack( new StackLayout() {  HeightRequest=10 }
                                                        , "HFE", null, null, null
                                                        ),
                    slTyperBlockingReason,
                    DalroNo.CreatorClass.CreatorStack(new StackLayout() {  HeightRequest=10 }
                                                        , "HFE", null, null, null
                                                        ),
                    imStImgInfo,
                    DalroNo.CreatorClass.CreatorStack(new StackLayout() {  HeightRequest=10 }
                                                        , "HFE", null, null, null
                                                        ),
                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HCE,VSE,HTC,VTS,LBW", "CentralPanel_Text", "56", null, null, "*Warning_ImmediateBlock",null, null, null),

                }
            };

            CentralCardBlocking = DalroNo.CreatorClass.CreatorStack(
                                         new StackLayout()
                                         {
                                             Padding = new Thickness(10, 0, 10, 0),
                                             Margin = 0,
                                             Spacing = 0,
                                             Children =
                                              {
                                                  DalroNo.CreatorClass.CreatorStack(lblchoiceList1,"HFE,VFE", null, null, null),
                                                  stBottomPanel
                                              },

                                         }, "HFE,VFE", "ListInto_Background", null, null);

            StGrMain.Children.Add(CentralCardBlocking, 0, 2);

            // The three popup layers are added after the form and span all three rows, so when
            // visible they cover the header and the form. Later children draw above earlier ones,
            // so the general popup layer is topmost.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 3);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);


            // Must follow the grid setup, because it adds its views into the popup layers created
            // above.
            SetPopupData();
        }

        /// <summary>
        /// Creates the dialog views and adds all but one to the general popup layer. The second
        /// wait view goes alone into the wait layer that ShowStaticWaitPage and ClearStaticWaitPage
        /// toggle. SlPopExt and SlShadExt expose the popup and shadow layers outside the page.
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


            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupWaitPage.Children.Add(WpViewAfter);
            SlPopupPage.Children.Add(SpView);

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// When a popup is open, back closes the popup stack instead of leaving the page; otherwise
        /// the page is removed from navigation. The guard is cleared on both paths.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            if (SlPopupPage.IsVisible)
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
            isActive = false;
        }

        /// <summary>
        /// Opens the main menu inside this page's popup and shadow layers, guarded like the other
        /// handlers.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Must be called before Block can do anything, since OnBlockingExecute skips all blocking
        /// work while the card is null.
        /// </summary>
        public void SetCardData(CardItemClass crd)
        {
            cardItemSelected = crd;
        }

        #region Методы выбора из списка значений

        /// <summary>
        /// Opens the reason list over this page's popup layers and registers
        /// OnChooseBlockingReason_Callback for the choice. The optional delay keeps the guard set a
        /// while longer, so taps during that time are ignored.
        /// </summary>
        private async void OnChooseBlockingReason(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.showSprItemViewDialog("0", Cards.Data.All.CardBlockingReasons.AsSprCollection(), OnChooseBlockingReason_Callback, Cards.LocalesClass.GetMessage("ChooseBlockingReason"), null, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// A negative index means nothing was chosen, so the id is cleared and the prompt restored,
        /// and a later Block tap reports the missing reason. Otherwise the index goes straight into
        /// the same reason list the dialog showed. For example, index 2 copies the third reason's
        /// id and text into the labels.
        /// </summary>
        public void OnChooseBlockingReason_Callback()
        {
            if (App.RootPg.DialogModalItemIndex < 0)
            {
                sprBlockingReason_Id.Text="";
                sprBlockingReason_Label.Text = Cards.LocalesClass.GetMessage("ChooseOneFromList");
                return;
            }
            CardBlockingReasonClass cLst = Cards.Data.All.CardBlockingReasons[App.RootPg.DialogModalItemIndex];
            sprBlockingReason_Id.Text = cLst.id;
            sprBlockingReason_Label.Text = cLst.text;
        }

        /// <summary>
        /// Pushes the help page with the info name for card blocking. The guard stays set until
        /// both the push and the optional delay finish.
        /// </summary>
        private async void OnHelpButton_Block(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            HelpViewerPage pg_sent = new HelpViewerPage();
            pg_sent.InfoName = "blockingcard";
            await Navigation.PushAsync(pg_sent);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        #endregion

        #region Блокировка карты
        /// <summary>
        /// Checks that a reason id is set, shows the wait layer, calls BlockCard with that id and
        /// reports the result in a message popup. On success it refreshes the start page's current
        /// card and passes ClosePage as the message callback. The session check at the end runs
        /// whether or not a card was set.
        /// </summary>
        private async void OnBlockingExecute(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            if (cardItemSelected != null)
            {
                // Both headers are set before the call, so either outcome is shown under the
                // blocking title.
                App.successheader = Cards.LocalesClass.GetMessage("HdrCardBlocking");
                App.errorheader = Cards.LocalesClass.GetMessage("HdrCardBlocking");

                // A missing reason shows an error and clears the guard here, because this early
                // return skips the guard reset at the end.
                if ((sprBlockingReason_Id.Text == null)||(sprBlockingReason_Id.Text == ""))
                {
                    App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoBlockReason"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }


                // Выполняем  блокировку

                ShowStaticWaitPage();
                // The pause gives the UI a chance to show the wait layer before the synchronous
                // BlockCard call holds this thread.
                await Task.Delay(300);
                GC.Collect();



                String in_Type = sprBlockingReason_Id.Text;
                // The reason id is passed as the blocking type. On false, the message shown is
                // whatever App.errortext holds.
                if (cardItemSelected.BlockCard(in_Type))
                {

                    App.StartPg.SetCurrentCardItem();
                    App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("MsgOperationSuccessful"), "", DalroNo.LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);
                }
                else
                {
                    App.RootPg.showAppMessage2(1, App.errortext, "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                }
                // The wait layer is hidden on both outcomes once the result message has been
                // requested.
                ClearStaticWaitPage();

            }
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            // The session check runs last, after the guard has been cleared, on every path that
            // reaches this point.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Toggles only the wait layer that holds WpViewAfter, which is separate from the dialog
        /// popup layer.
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
        /// Passed only to the success message, so only a successful block leads to this page being
        /// removed.
        /// </summary>
        private void ClosePage()
        {
            Navigation.RemovePage(this);
        }

        #endregion

    }
}
