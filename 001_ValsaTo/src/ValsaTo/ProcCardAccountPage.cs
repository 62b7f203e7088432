/*
 * Builds a screen with a header and a warning text, and on save calls ProcCard on a selected card
 * or ProcAccount on a selected account, then reports the outcome in a popup. The caller constructs
 * the page and hands it a card or an account through SetCardData or SetAccountData before save is
 * pressed. The return, menu and save handlers share one isActive flag, so a tap that arrives while
 * another handler is running is dropped. A wait overlay, a shadow layer and a popup stack are laid
 * over the whole grid. The popup and shadow stacks are passed to App.RootPg, which shows messages
 * and menus in them.
 */
using System;
using System.Threading.Tasks;
using Cards.Data;

using NordaLia;
using Xamarin.Forms;
using DalroNo;
using CardItemClass = Cards.Data.CardItemClass;

namespace ValsaTo
{
    public class ProcCardAccountPage : ContentPage
    {
        /// <summary>
        /// Reentrancy guard checked first by every handler. OnProcSaved keeps it set across its
        /// awaits, so save and return taps are ignored until the operation and any post-push delay
        /// finish.
        /// </summary>
        public bool isActive;

        public int selectedRec;
        public int IsStarted;

        WaitPageView WpView = null;
        WaitPageView WpViewAfter = null;
        MessageInfoView InfoMsgView = null;
        ErrorView ErrView = null;
        RequestInfoView RegView = null;
        MainMenuView MenuView = null;

        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// When both this and accountItemSelected are set, OnProcSaved uses the card and ignores
        /// the account.
        /// </summary>
        public Cards.Data.CardItemClass cardItemSelected;
        public Cards.Data.AccountItemClass accountItemSelected;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;

        /// <summary>
        /// The three star rows split the height 10:2:78, so a 900-unit grid gets rows of 100, 20
        /// and 780. The top panel goes in row 0 and the central panel in row 2, leaving row 1 as a
        /// gap.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,78*", "*", null, null, false);

        StackLayout CentralCardAccountProc;

        StandartButtonBottomNext stBottomPanel;

        StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        public ProcCardAccountPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            StackLayout StSlGlobal = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children =
                {
                    StSlEmptyHaeder,
                    StGrMain
                }
            };
            this.Content = StSlGlobal;

            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("*HdrProcCard"), 
                OnButRetClicked, null, null, "false", null, null);

            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            stBottomPanel = new StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked,
                "exec", "*Save", OnProcSaved);
            stBottomPanel.setStylePanel("finish");

            CentralCardAccountProc = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0),
                Spacing = 0,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout
                    {
                        Margin = new Thickness(10, 0, 10, 0),
                        Children = {
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "50", null,
                            null, "*HdrProcCard", null,null, null ),
                            CreatorClass.CreatorStack(new StackLayout
                            {
                                HeightRequest = 10
                            }, "HFE", null, null, null),
                            CreatorClass.CreatorLabel(new Label(), "VS,HTS,VTC", "CentralPanel_Text", "56", null,
                            null, "*Warning_VCardReglament", null,null, null )
                        }
                    }, "HFE,VFE", null, null, null),
                    stBottomPanel
                }
            }, "HFE,VFE", "CentralPanel_Background", null, null);

            StGrMain.Children.Add(CentralCardAccountProc, 0, 2);

            // Each overlay spans all three rows and is added after the content, so it draws over
            // it. The popup stack is added last and sits above the shadow, which sits above the
            // wait overlay.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 3);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);

            // Must run after the overlay stacks are placed in the grid, because it fills them with
            // the wait, message, error, request and menu views.
            SetPopupData();
        }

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
            // Publishes the same popup and shadow stacks so code outside the page can target this
            // page's popups.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) { return; }

            // An open popup is closed through App.RootPg first, and the page is removed only when
            // no popup is visible, so each tap backs out one level.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            isActive = true;
            this.Navigation.RemovePage(this);
            isActive = false;
        }

        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) { return; }

            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        public void SetCardData(CardItemClass crd)
        {
            cardItemSelected = crd;
        }

        public void SetAccountData(AccountItemClass acc)
        {
            accountItemSelected = acc;
        }

        async void OnProcSaved(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            // When neither a card nor an account is set, the operation and its popups are skipped.
            // The post-push wait and the session check below still run.
            if((cardItemSelected != null) || (accountItemSelected != null))
            {
                ShowStaticWaitPage();
                // Awaiting the delay returns control to the UI loop so the wait overlay can be
                // drawn before the synchronous ProcCard or ProcAccount call occupies the thread.
                await Task.Delay(300);
                System.GC.Collect();

                App.successheader = Cards.LocalesClass.GetMessage("HdrProcCard");
                App.errorheader = Cards.LocalesClass.GetMessage("HdrProcCard");

                Boolean Result = false;

                if (cardItemSelected != null)
                {
                    Result = cardItemSelected.ProcCard(cardItemSelected.id);
                }
                else
                {
                    Result = accountItemSelected.ProcAccount(accountItemSelected.id);
                }

                if (Result)
                {
                    // On success the start page refreshes its current card item, and the message's
                    // OK callback is ClosePage, which removes this page. On failure the message
                    // shows App.errortext with no callback, so the page stays open for another
                    // try.
                    App.StartPg.SetCurrentCardItem();
                    App.RootPg.showAppMessage2(0,
                        Cards.LocalesClass.GetMessage("MsgOperationSuccessful"), "",
                        DalroNo.LocalesClass.GetMessage("OK"), "", new DialogCallbackFunc(ClosePage), SlPopupPage, SlPopupShadowPage);
                }
                else
                {
                    App.RootPg.showAppMessage2(1,
                        App.errortext, "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                }
                // The overlay is hidden as soon as the message is requested, without waiting for
                // the user to dismiss it.
                ClearStaticWaitPage();
            }

            // When App.RootPg asks for it, the guard stays set for an extra
            // ConfigClass.waitAfterPush, so taps are blocked during that time as well.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
            // Runs after the guard is released, whether or not an operation was attempted.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void ShowStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = true;
        }

        public void ClearStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = false;
        }

        /// <summary>
        /// Passed as the OK callback of the success message only.
        /// </summary>
        private void ClosePage()
        {
            this.Navigation.RemovePage(this);
        }
    }
}
