/*
 * Shows the user's accounts as a list that switches between active and closed accounts, with a
 * count header, a time-stamped footer, a floating action menu and stacked popup layers for wait,
 * message, error, request and menu views. The constructor only builds the layout, and the list has
 * no items source until DoInitialize runs. Every reload goes through DoLoad, which fetches
 * Data.All.Accounts for the current mode, copies any error text into App, then re-binds the labels
 * and the list on the main thread. A row tap stores the chosen item in accountItemSelected for
 * DoShowDetails, which pushes a details page only when App.errortext is empty. One isActive flag
 * keeps the page's handlers from running over each other.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using DalroNo;
using Cards.Data;
using ValsaTo;

namespace Cards
{
    public class AccountsPage : ContentPage
    {
        /// <summary>
        /// Chooses which set DoLoad asks Data.All.Accounts.Load for, and which texts the header and
        /// switch label show.
        /// </summary>
        private bool switchToClosedAccounts = false;
        /// <summary>
        /// Hand-off slot from the tap handlers to DoShowDetails, which reads it once and clears it.
        /// </summary>
        private AccountItemClass accountItemSelected = null;

        /// <summary>
        /// Names the other list, not the shown one: while closed accounts are shown it offers
        /// "ActiveAccounts", otherwise "ClosedAccounts".
        /// </summary>
        public string switch_ButtonText { get
            {
                if (switchToClosedAccounts)
                {
                    return LocalesClass.GetMessageUpperStart("ActiveAccounts");
                }
                return LocalesClass.GetMessageUpperStart("ClosedAccounts");
            }
        }
        public ImageSource switch_ButtonImage
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Bound to lblCountPayment; it raises no change notice, so Internal_DoRefreshControls
        /// resets the binding context to make the label read it again.
        /// </summary>
        public string listheader_Text
        {
            get
            {
                // Counts whatever set was loaded last, so the same count serves both modes; e.g. 3
                // closed accounts give the "YouHaveNClosedAccounts" text formatted with 3.
                int n = Data.All.Accounts.Count;
                if (n == 0)
                {
                    if (switchToClosedAccounts)
                    {
                        return LocalesClass.GetMessage("NoClosedAccounts");
                    }
                    return LocalesClass.GetMessage("NoAccounts");
                }
                if (switchToClosedAccounts)
                {
                    return string.Format(LocalesClass.GetMessage("YouHaveNClosedAccounts"), n);
                }
                return string.Format(LocalesClass.GetMessage("YouHaveNAccounts"), n);
            }
        }
        public ImageSource listheader_Image
        {
            get
            {
                return null;
            }
        }
        public string listfooter_Text
        {
            get
            {
                // Formats the local time as zero-padded hours:minutes followed by day.month.year,
                // e.g. 09:05 at the start. The value is read each time the binding is refreshed,
                // so it shows the moment of the last load.
                return string.Format(LocalesClass.GetMessage("InformationAtMoment"), DateTime.Now.ToString("HH:mm dd.MM.yyyy"));
            }
        }

        /// <summary>
        /// Popup views built in SetPopupData; WpViewAfter lives in the separate wait layer, all
        /// others in SlPopupPage.
        /// </summary>
        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;

        /// <summary>
        /// Expose this page's popup and shadow layers to code outside the page; both are assigned
        /// in SetPopupData.
        /// </summary>
        public StackLayout SlPopExt = null;
        public StackLayout SlShadExt = null;

        #region Controls

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;

        public Grid StGrMain;

        private StackLayout StackLayoutStartDatazone;
        public Label lblCountPayment;
        ListView lstDatazone;
        public StackLayout slTimeExec;
        public Label lblTimeExec;

        private StackLayout SlFloatButton;
        private StackLayout SlFloatButtonMenu;

        private StandartMainPageSlPopWait SlPopupWaitPage;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;
        #endregion

        public AccountsPage()
        {
            #region Controls
            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // Seven weighted rows: 0 navigation panel, 2 count label, 3 and 4 list, 6 footer; the
            // float button and the overlays are placed over these rows below.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,5*,70*,5*,3*,5*", "*", null, null, false);
            StackLayoutStartDatazone = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE",
                 "CentralPanel_Background", null, null);
            lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "42", null, "listheader_Text");
            // RecycleElement reuses cells while scrolling, so each cell's content has to come from
            // its bindings, as lstDatazoneCell does.
            lstDatazone = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "342", "ListInto_Background");
            lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null,
                "listfooter_Text");
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();
            // Hides the system bar; the custom StandartNavigateTopPanel in row 0 handles back and
            // menu.
            NavigationPage.SetHasNavigationBar(this, false);
            Content = CreatorClass.CreatorStack(new StackLayout() { Children = { StSlEmptyHaeder, StGrMain } }, "HFE,VFE", "ListInto_Background", null, null);
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("HeaderAccounts"), OnReturnClicked, null, OnMainMenuClicked);

            // Each cell gets its own tap recognizer whose CommandParameter is bound to the item's
            // "_currnum". OnAccountClicked uses that value as an index into Data.All.Accounts, so
            // it has to match the item's position in that collection.
            lstDatazone.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new lstDatazoneCell();
                var tapGestures = new TapGestureRecognizer();
                tapGestures.NumberOfTapsRequired = 1;
                tapGestures.Tapped += OnAccountClicked;
                tapGestures.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("_currnum"));
                cell.grView.GestureRecognizers.Add(tapGestures);
                return cell;
            });

            // Selection is a second path to the details page alongside the cell tap; both are held
            // back by isActive.
            lstDatazone.ItemTapped += OnListItemTapped;
            lstDatazone.ItemSelected += OnListItemSelected;
            lstDatazone.Refreshing += OnListRefresh;
             
            StackLayoutStartDatazone.Children.Add(lstDatazone);

            SlFloatButton = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = 0,
                Padding = new Thickness(0, 0, 20, 0),
                Spacing = 0,
                Children =
                {
                    new StandartRoundButton("\uf067", "90", "FA.Solid.LabelStyle",
                        OnFloatMenuShowClicked),
                }
            }, "HEE", null, null, null);
            // Full-page shadowed menu, hidden at start; its buttons call the OnShevronButton
            // handlers, and each of them closes the menu first.
            SlFloatButtonMenu = CreatorClass.CreatorStack(new StackLayout()
            {
                Padding=new Thickness(20,50,20,50), Margin = 0, Spacing = 15, IsVisible = false,
                Children =
                {
                    new StandartActiveButton("CreateAccount", "60",
                        OnShevronButton_TopMiddle, null, null,null,null,"outMenu"),
                    new StandartActiveButton("ActiveAccounts", "60",
                        OnShevronButton_TopLeft, null, null,null,null,"outMenu"),
                    new StandartActiveButton("ClosedAccounts", "60",
                        OnShevronButton_TopRight, null, null,null,null,"outMenu"),
                    new StandartActiveButton("*SentRequests", "60",
                        OnShevronButton_TopMiddleBack, null, null,null,null,"outMenu"),
                    CreatorClass.CreatorStack(new StackLayout()
                    {
                        Margin = 0, Padding=0, Spacing = 0,
                        Children =
                        {
                            new StandartRoundButton( "\uf00d", "90",
                                "FA.Solid.LabelStyle", OnFloatMenuHideClicked,"outMenu"),
                        }
                    }, "HEE", null, null, null)
                }
            }, "HFE,VFE", "Shadow_Background", null, null);
            // Footer with a separator line and the time label; it stays hidden as built.
            slTimeExec = CreatorClass.CreatorStack(new StackLayout() { Spacing=0,Padding=0,Margin=0,IsVisible=false,Children = {
                CreatorClass.CreatorEntryLine(new BoxView(),"Shadow_Navigate_1",1),
                lblTimeExec,
            }}, "HFE,VS", "NavigatePanel_Background", null, null);
            #endregion
            // Later children of a Grid are drawn on top, so this order stacks the list under the
            // float button, the float button under its menu, and all of them under the three popup
            // layers.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(StackLayoutStartDatazone, 0, 3);
            // The list spans rows 3 and 4, while the float button spans rows 4 to 6 and sits over
            // the bottom of the list.
            Grid.SetRowSpan(StackLayoutStartDatazone, 2);
            StGrMain.Children.Add(slTimeExec, 0, 6);

            StGrMain.Children.Add(SlFloatButton, 0, 4);
            Grid.SetRowSpan(SlFloatButton, 3);
            StGrMain.Children.Add(SlFloatButtonMenu, 0, 0);
            Grid.SetRowSpan(SlFloatButtonMenu, 7);

            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // Must run after the popup layers above exist, because it fills them.
            SetPopupData();
        }

        /// <summary>
        /// Creates fresh popup views and puts them in the page's popup layers. Calling it again
        /// would add a second set to the same layers.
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

            SlPopExt = SlPopupPage; SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// Call after construction to set the row height, attach the collection and run the first
        /// load; the load runs on the calling thread, while the UI updates are queued to the main
        /// thread.
        /// </summary>
        public void DoInitialize()
        {
            lstDatazone.RowHeight = (int)PrgConstants.GetRealHeightLayoutSize("350");
            lstDatazone.ItemsSource = null;
            lstDatazone.ItemsSource = Data.All.Accounts;

            DoLoad();
        }
        private void Internal_DoRefreshControls()
        {
            StackLayoutStartDatazone.BindingContext = null; StackLayoutStartDatazone.BindingContext = this;
            lblCountPayment.BindingContext = null; lblCountPayment.BindingContext = this;
            slTimeExec.BindingContext = null; slTimeExec.BindingContext = this;
        }
        /// <summary>
        /// The UI steps are queued on the main thread whichever thread this runs on, because it
        /// also runs as the work delegate of showWaitAsync2. The load between them is synchronous,
        /// so the list stays hidden until fresh data is bound.
        /// </summary>
        private void DoLoad()
        {
            Device.BeginInvokeOnMainThread(() => { lstDatazone.IsVisible = false; });
            // Passes the current mode, so switchToClosedAccounts has to be set before a reload.
            Data.All.Accounts.Load(true, switchToClosedAccounts);

            // Only a non-empty error is copied into App; an empty result leaves App.errortext as
            // it was.
            if (Data.All.Accounts.errorText != "")
            {
                App.errorheader = Title;
                App.errortext = Data.All.Accounts.errorText;
            }

            Device.BeginInvokeOnMainThread(() => 
            {
                Internal_DoRefreshControls();

                // Setting null first makes the ListView drop and read the collection again even
                // though it is the same object.
                lstDatazone.ItemsSource = null;
                lstDatazone.ItemsSource = Data.All.Accounts;
                lstDatazone.IsVisible = true;
            });
        }

        /// <summary>
        /// Reads and clears accountItemSelected before queuing the UI work, so a second call with
        /// no new selection does nothing. The details page is built and loaded on the main thread,
        /// and it is pushed only when App.errortext is empty after its load; otherwise it is
        /// dropped.
        /// </summary>
        private void DoShowDetails()
        {
            if (accountItemSelected == null)
            {
                return;
            }
            var tmpAccountItem = accountItemSelected;
            accountItemSelected = null;
            Device.BeginInvokeOnMainThread(async () => 
            {
                AccountDetailsPage accountDetailsPage = new AccountDetailsPage();
                accountDetailsPage.BindToItem(tmpAccountItem); accountDetailsPage.DoLoad();
                if (App.errortext != "")
                {
                    accountDetailsPage = null;
                }
                else
                {
                    await Navigation.PushAsync(accountDetailsPage);
                }
            });
        }

        /// <summary>
        /// The flag is set before the load because DoLoad and the header text both read it; the
        /// list is emptied so old rows are not shown during the wait. As an async void method it
        /// returns to its caller at its first await.
        /// </summary>
        private async void DoSwitchClosed(bool newClosed)
        {
            switchToClosedAccounts = newClosed;
            lstDatazone.ItemsSource = null;
            await App.RootPg.showWaitAsync2(DoLoad, null, null, SlPopupPage, SlPopupShadowPage);
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Shared busy flag: each guarded handler returns at once while it is set and clears it
        /// when done, so at most one of them runs its work at a time.
        /// </summary>
        bool isActive = false;

        #region navigatepanel touch
        /// <summary>
        /// Switches to active accounts. DoSwitchClosed returns at its first await, so the flag is
        /// cleared while the reload may still be running.
        /// </summary>
        public void OnShevronButton_TopLeft(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            // OnFloatMenuHideClicked has no isActive check, so it still runs here after the flag
            // has been set.
            OnFloatMenuHideClicked(null, null);
            DoSwitchClosed(false);
            isActive = false;
        }
        public async void OnShevronButton_TopMiddle(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            DoCreateAccount();
            // When the root page asks for it, the flag stays set for ConfigClass.waitAfterPush
            // after the push, so repeated taps in that time are ignored.
            if (App.RootPg.IsWaitAfterPush)
            {
                await System.Threading.Tasks.Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        /// <summary>
        /// Loads card requests on a new RequestPage behind the wait popup, then pushes that page
        /// only if App.errortext is empty; otherwise it checks whether the session ended.
        /// </summary>
        public async void OnShevronButton_TopMiddleBack(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            RequestPage pageWRequest = new RequestPage();
            pageWRequest.SetTypeRequest("card");
            await App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, SlPopupPage, SlPopupShadowPage);
            // The flag is cleared before the push or session check, so those steps are not
            // guarded.
            isActive = false;
            if (App.errortext != "")
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else
            {
                await Navigation.PushAsync(pageWRequest);
            }
        }
        public void OnShevronButton_TopRight(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            DoSwitchClosed(true);
            isActive = false;
        }

        /// <summary>
        /// PushAsync is not awaited, so this returns before the navigation finishes.
        /// </summary>
        private void DoCreateAccount()
        {
            System.GC.Collect();
            CreateAccountPage createAccountPage = new CreateAccountPage();
            Navigation.PushAsync(createAccountPage);
        }
        #endregion
        /// <summary>
        /// Shows a fixed debug alert.
        /// </summary>
        async void OnPendingDevelopment(object sender, EventArgs e)
        {
            await DisplayAlert("DEBUG", "Development pending action", "Dismiss");
        }
        #region Linear events
        /// <summary>
        /// Clearing the selection lets the same row be chosen again; it also raises ItemSelected
        /// with null, which OnListItemSelected ignores.
        /// </summary>
        private void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Shows the wait overlay and gives it 500 ms before the details load runs under
        /// showWaitAsync2. The selection is cleared afterwards, and the overlay and flag are
        /// released only after any after-push delay.
        /// </summary>
        private async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            if (isActive)
            {
                return;
            }
            isActive = true;
            accountItemSelected = (AccountItemClass)e.SelectedItem;
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(500);
            await App.RootPg.showWaitAsync2(DoShowDetails, null, null, SlPopupPage, SlPopupShadowPage);
            ((ListView)sender).SelectedItem = null;
            if (App.RootPg.IsWaitAfterPush)
            {
                await System.Threading.Tasks.Task.Delay(ConfigClass.waitAfterPush);
            }
            SlPopupWaitPage.IsVisible = false;
            isActive = false;
            // Runs after the flag is released, so it is not guarded.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Cell-tap path to the details page. The sender is the cell's grView, and its first
        /// recognizer is the one added in the item template, whose parameter holds the item index.
        /// </summary>
        public async void OnAccountClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            if (!int.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter.ToString(),out int n))
            {
                // A missing number releases the flag before returning, so the page stays usable.
                isActive = false; return;
            }
            // The parsed number indexes the collection directly; e.g. "_currnum" 2 selects
            // Data.All.Accounts[2].
            accountItemSelected = Data.All.Accounts[n];
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(500);
            await App.RootPg.showWaitAsync2(DoShowDetails, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            {
                await System.Threading.Tasks.Task.Delay(ConfigClass.waitAfterPush);
            }
            SlPopupWaitPage.IsVisible = false;
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }
        /// <summary>
        /// Pull-to-refresh handler. When the page is busy it only stops the spinner. Otherwise it
        /// empties the list, reloads behind the wait popup and then stops the spinner.
        /// </summary>
        public async void OnListRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                ((ListView)sender).IsRefreshing = false;
                return;
            }
            isActive = true;
            lstDatazone.ItemsSource = null;
            await App.RootPg.showWaitAsync2(DoLoad, null, null, SlPopupPage, SlPopupShadowPage);
            ((ListView)sender).IsRefreshing = false;
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }
        #endregion

        #region navigatepanel events
        /// <summary>
        /// Leaves the flag set after removing the page, so no other guarded handler on this page
        /// runs afterwards.
        /// </summary>
        public void OnReturnClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            this.Navigation.RemovePage(this);
        }
        /// <summary>
        /// Opens the main menu inside this page's popup and shadow layers.
        /// </summary>
        public void OnMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        /// <summary>
        /// Pan offsets for OnSwipeRightToLeft: the first non-zero TotalX of a gesture and the
        /// latest one after it.
        /// </summary>
        private double initialX = 0;
        private double finalX = 0;
        /// <summary>
        /// Opens the menu when the pan ends further left than its first sample. For example, a
        /// first Running TotalX of 5 and a last of -80 gives 5 &gt; -80, so the menu opens. A first
        /// sample of exactly 0 is not kept, and the next sample becomes initialX.
        /// </summary>
        private void OnSwipeRightToLeft(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                this.initialX = this.finalX = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (this.initialX == 0)
                {
                    this.initialX = e.TotalX;
                }
                else
                {
                    this.finalX = e.TotalX;
                }
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                if (this.initialX > this.finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                this.initialX = this.finalX = 0;
            }
            isActive = false;
        }
        #endregion

        /// <summary>
        /// Swaps the round button for the full menu; the swap is guarded so it cannot overlap other
        /// handlers.
        /// </summary>
        public void OnFloatMenuShowClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            SlFloatButton.IsVisible = false;
            SlFloatButtonMenu.IsVisible = true;
            isActive = false;
        }

        /// <summary>
        /// Has no isActive check because the menu handlers call it after setting the flag; with a
        /// check it would always return early there.
        /// </summary>
        public void OnFloatMenuHideClicked(object sender, EventArgs e)
        {
            SlFloatButtonMenu.IsVisible = false;
            SlFloatButton.IsVisible = true;
        } 

        /// <summary>
        /// Row layout for one account: a background stack over columns 0 and 1 and rows 0 to 4,
        /// with name, amount and IBAN in rows 1 to 3 of column 1. Its fields are filled by bindings
        /// to the item's "name", "reststr", "curriso" and "iban".
        /// </summary>
        public class lstDatazoneCell : ViewCell
        {
            public Grid grView;
            StackLayout slView;
            public Label lbName;
            public StackLayout slamount;
            public Label lbAmountRest;
            public Label lbCurrency;
            public Label lbIban;

            public lstDatazoneCell()
            {
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,30*,30*,20*,10*,5", "5*,95*");
                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background");

                
                lbName = CreatorClass.CreatorLabel(new Label(), "HАE,VАУ,HTS,VTS,LBT", "CentralPanel_Text", "56", null, "name");

                slamount = CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 },
                    "HFE,OH", null, null, null);
                lbAmountRest = CreatorClass.CreatorLabel(new Label(), "HS,VFE,HTS,VTE,FB,LBN,BFT", "CentralPanel_Text", "70", null, "reststr");
                // The currency label has a fixed scaled width, so it keeps its size while the rest
                // label shares the row.
                lbCurrency = CreatorClass.CreatorLabel(new Label() { WidthRequest =PrgConstants.GetRealWidthSize("180"),Margin = new Thickness(0, 0, 10, 0) },
                    "HEE,VFE,HTE,VTE,FB", "ListInto_Text", "70", null, "curriso");
                lbIban = CreatorClass.CreatorLabel(new Label(), "HTS,VTC,LBM", "CentralPanel_Text", "50", null, "iban");

                // The item's "financyaldata_isvisible" value can hide the balance, while the
                // currency label stays visible.
                lbAmountRest.SetBinding(IsVisibleProperty, new Binding("financyaldata_isvisible"));
                slamount.Children.Add(lbAmountRest);
                slamount.Children.Add(lbCurrency);
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 5); Grid.SetColumnSpan(slView, 2);
                grView.Children.Add(lbName, 1, 1);
                grView.Children.Add(slamount, 1, 2);
                grView.Children.Add(lbIban, 1, 3);
                grView.Margin = new Thickness(0,5,0,5);

                View = grView;
            }
        }
    }
}
