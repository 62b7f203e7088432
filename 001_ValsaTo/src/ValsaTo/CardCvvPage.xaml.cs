/*
 * Presents a page that asks for an SMS carrying the card's CVV to be sent, with the fee charged to
 * a source the user picks. The constructor builds a three-row grid holding the navigation panel, a
 * gap and the central form, and lays wait, shadow and popup stacks across all rows; SetPopupData
 * fills those overlays. The user picks a source through a root-page dialog whose result
 * SetSelectedData copies into pcurrsourceitem, and SetCardData must supply the card before Next
 * does any request. On Next the page checks the fee with GetServiceFee, then calls RequestSmscvv
 * and closes itself once success is acknowledged. Each button handler shares the isActive flag to
 * drop taps while another one runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Net.Http.Headers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;
using System.Net.Http;

using DalroNo;

using Cards.Data;
using CardItemClass = DalroNo.CardItemClass;

namespace ValsaTo
{
    public class CardCvvPage : ContentPage
    {
        /// <summary>
        /// Re-entrancy guard: each button handler returns at once while it is true and resets it
        /// when done, so a second tap during a popup or an await is ignored.
        /// </summary>
        public bool isActive = false;
        public int selectedRec;
        /// <summary>
        /// Static, so every instance of the page shares one list of fee sources; the constructor
        /// fills it and the source dialog reads it.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass> { };
        public int IsStarted = 0;

        WaitPageView WpView;
        WaitPageView WpViewAfter;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        SourcePaymentView SrView;
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Card the SMS is requested for, set through SetCardData; while it is null, Next skips the
        /// request and only waits out the push delay and checks the session.
        /// </summary>
        public CardItemClass cardItemSelected;
        CardRequestsClass this_requests_archive;

        /// <summary>
        /// Fee source currently chosen; null means none, which Next rejects with an error message.
        /// </summary>
        public InputSourceItemClass pcurrsourceitem;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;

        /// <summary>
        /// Rows are weighted 10*, 2* and 78*: the navigation panel goes in row 0, row 1 stays empty
        /// as a gap, and the form goes in row 2.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                                                               "10*,2*,78*",
                                                               @"*",
                                     null, (string)null, false);
        StackLayout CentralCreateSmscvv;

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

        StandartButtonBottomNext stBottomPanel;

        StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        public CardCvvPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            StackLayout StackLayoutArchive = new StackLayout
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
            Content = StackLayoutArchive;

            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("*HdrAskSmscvv"),
                                      OnButRetClicked, null, null, "false");
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // StandartItemSource hands back its inner labels and stacks through out parameters;
            // StackLayoutCurrentSource is later shown, hidden and rebound by SetSelectedData.
            SlSourceData = new StandartItemSource("SourceFilterBind",
                                                            out sHeaderSourceType, out sHeaderSelectNow,
                                                            out sHeaderIcon, out sHeaderIconClose,
                                                            out SlFirterSource,
                                                            out sHeaderSelectted,
                                                            out CurrentSourceIcon, out CurrentSourceNumber,
                                                            out CurrentSourceRest,
                                                            out CurrentSourceCurrency, out CurrentSourceName,
                                                            out StackLayoutCurrentSource,
                                                            OnButSelectSourceClicked, OnButCancelSourceClicked);

            // Cancel reuses OnButRetClicked, so it either closes an open popup or leaves the page;
            // Next starts the request.
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel",
                                                         OnButRetClicked,
                                                         "exec", "*Next",
                                                         OnCreateSmscvvNext);

            stBottomPanel.setStylePanel("finish");

            CentralCreateSmscvv = CreatorClass.CreatorStack(new StackLayout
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
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB",
                                    "CentralPanel_Text", "50", (string)null, (string)null, "*HdrAskSmscvv",
                                    (string)null, null, (string)null),
                            CreatorClass.CreatorStack(new StackLayout
                            {
                                HeightRequest = 10
                            }, "HFE"),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB",
                                    "CentralPanel_Text", "56", (string)null, (string)null, "*FeeSource",
                                    (string)null, null, (string)null),
                            CreatorClass.CreatorStack(new StackLayout
                            {
                                HeightRequest = 10
                            }, "HFE"),
                            SlSourceData
                        }
                    }, (string)"HFE,VFE"),
                    stBottomPanel
                }
            }, (string)"HFE,VFE", (string)"ListInto_Background");
            StGrMain.Children.Add(CentralCreateSmscvv, 0, 2);

            // The overlays are added after the form and span all three rows so they cover the
            // whole page; the popup stack is added last and therefore draws above the shadow and
            // wait layers.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 3);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);

            string pcurrcode = "";
            string pcurrname = "";
            string pcurrcaption = "";
            // Fills the shared source collection that the source dialog later lists.
            SourceItemClass.DoInputSourceWithoutPicker(CardCvvPage.inputSourceItemCollection, "0",
                                        out pcurrcode, out pcurrname, out pcurrcaption);

            this_requests_archive = new CardRequestsClass();

            // Creates the overlay views that later popups are shown in.
            SetPopupData();
        }

        /// <summary>
        /// Places the popup views in the popup stack and a separate wait view in the wait stack,
        /// then exposes the popup and shadow stacks through SlPopExt and SlShadExt.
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

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// Back and Cancel: if a popup is open it is cleared and the page stays; otherwise the page
        /// removes itself from the navigation stack.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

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

            // Resets the guard on both paths, including after the page has been removed.
            isActive = false;
        }

        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            // Opens the main menu inside this page's own popup and shadow stacks.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        public void SetCardData(CardItemClass crd)
        {
            cardItemSelected = crd;
        }

        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            try
            {
                // The dialog lists the shared sources and calls SetSelectedData when the user
                // chooses; an exception from opening it is caught so the guard is still released.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection,
                                                new DialogCallbackFunc(SetSelectedData),
                                                SlPopupPage, SlPopupShadowPage);
            }
            catch (Exception)
            {
            }

            isActive = false;
        }

        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            // Clears the root page's selection so that SetSelectedData below reads null, hides the
            // current-source panel and nulls pcurrsourceitem.
            App.RootPg.DialogModalSourceItemSelected = null;

            isActive = false;

            // Runs after the guard is released; it checks no guard itself.
            SetSelectedData();
        }

        /// <summary>
        /// Copies the dialog result from App.RootPg into pcurrsourceitem and shows or hides the
        /// source panel to match.
        /// </summary>
        public void SetSelectedData()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pcurrsourceitem = null;
                StackLayoutCurrentSource.IsVisible = false;
            }
            else
            {
                pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;

                // Setting null first forces the bindings to refresh even when the same item object
                // is chosen again.
                StackLayoutCurrentSource.BindingContext = null;
                StackLayoutCurrentSource.BindingContext = pcurrsourceitem;

                StackLayoutCurrentSource.IsVisible = true;
            }
        }

        // Next Step
        private async void OnCreateSmscvvNext(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            if (cardItemSelected != null)
            {
                App.successheader = LocalesClass.GetMessage("HdrAskSmscvv");
                App.errorheader = LocalesClass.GetMessage("HdrAskSmscvv");

                // Checked before the wait overlay is shown, so nothing has to be hidden on this
                // early return.
                if (pcurrsourceitem == null)
                {
                    App.RootPg.showAppMessage2(_Message.MessageIsError, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"),
                            "", LocalesClass.GetMessage("OK"), "",
                            null, SlPopupPage, SlPopupShadowPage);

                    isActive = false;

                    return;
                }

                ShowStaticWaitPage();
                // The short await yields to the UI loop so the wait overlay can draw before the
                // fee and request calls, which return their results directly, hold the thread.
                await Task.Delay(300);
                GC.Collect();

                // An empty result from the fee check counts as failure, and App.errortext is shown
                // as the reason; the same "980" argument is passed here and to RequestSmscvv.
                if (this_requests_archive.GetServiceFee(CardRequestsClass.cFeeType_SENDSMSWITHCVV, pcurrsourceitem, "980", cardItemSelected.id) == "")
                {
                    App.RootPg.showAppMessage2(_Message.MessageIsError, App.errortext,
                            "", LocalesClass.GetMessage("OK"), "",
                            null, SlPopupPage, SlPopupShadowPage);

                    isActive = false;

                    ClearStaticWaitPage();
                    await Task.Delay(300);

                    return;
                }

                string cardreq = "";
                string ok = "1";

                // Success is judged by cardreq alone: a non-empty value shows the success message,
                // whose OK button runs ClosePage; an empty one shows App.errortext.
                this_requests_archive.RequestSmscvv(cardItemSelected.id, pcurrsourceitem, "980",
                                                            out cardreq, out ok);

                if (cardreq != "")
                {
                    App.RootPg.showAppMessage2(_Message.MessageIsInfo, Cards.LocalesClass.GetMessage("MsgOperationSuccessful"), "", LocalesClass.GetMessage("OK"), "",
                        ClosePage, SlPopupPage, SlPopupShadowPage);
                }
                else
                {
                    App.RootPg.showAppMessage2(_Message.MessageIsError, App.errortext,
                            "", LocalesClass.GetMessage("OK"), "",
                            null, SlPopupPage, SlPopupShadowPage);
                }

                ClearStaticWaitPage();
            }

            // The guard stays set through this configured delay, so a repeated tap right after the
            // request is ignored.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }

            isActive = false;

            // Runs for every Next that reaches the end, even with no card selected; the early
            // error returns skip it.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Toggles only the wait stack, which holds WpViewAfter; the popup and shadow stacks are
        /// left as they are.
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
        /// Passed as the success message's callback, so the page leaves only after the user
        /// acknowledges success.
        /// </summary>
        private void ClosePage()
        {
            Navigation.RemovePage(this);
        }
    }
}
