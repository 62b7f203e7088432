/*
 * Lists the user's scheduled operations on a page built in code, opens one into a detail panel,
 * and starts add, change, delete and reload requests. Long actions pass App.RootPg.showWaitAsync2
 * a pair of methods. The first, ending in To, calls ScheduleClass or prepares a page and reports
 * through SetRequestResult or SetWaitPageError. The second, ending in ToOk, refreshes the list or
 * pushes that page. Fields such as pcurritem, vCurrentAction, the vtmp strings and the page fields
 * carry data from one step to the next. The shared isActive flag makes most handlers ignore input
 * while another action runs.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalroNo;


namespace ValsaTo
{
    /// <summary>
    /// The constructor assembles the whole visual tree through CreatorClass helpers, and the page
    /// keeps references only to the views it later fills or toggles.
    /// </summary>
    public class SchedulePage : ContentPage
    {
        /// <summary>
        /// Backing store for lstOperation. ScheduleClass.ScheduleLoad refills it in place, and the
        /// row taps index into it by the bound _currnumber value, so its order must match those
        /// numbers.
        /// </summary>
        public ObservableCollection<OperationItemClass> operationItemCollection = new ObservableCollection<OperationItemClass>();
        /// <summary>
        /// The schedule shown in the detail panel. Delete, change and action requests all read its
        /// id, so a row must be opened before those buttons are used.
        /// </summary>
        public OperationItemClass pcurritem;
        public InputSourceItemClass pcurrsourceitem;
        public int selectedRec;
        /// <summary>
        /// Set to 1 while OnButDetailClicked runs. Handle_ItemSelected treats 1 as a signal to
        /// clear it and not reopen the detail panel.
        /// </summary>
        public int detailsRow;
        /// <summary>
        /// Row count returned by ScheduleLoad, shown in brackets in lblCountPayment.
        /// </summary>
        public int vCountOper;
        /// <summary>
        /// Letters copied from the selected item's schedule_action. SetActionSchedule looks for D
        /// and E in it.
        /// </summary>
        public string vAction = "";
        /// <summary>
        /// Action code (R, A or D) that ActionCurrentScheduleTo sends together with pcurritem.id.
        /// </summary>
        public string vCurrentAction = "";
        /// <summary>
        /// Handlers that find this flag true return at once. Those that set it clear it again on
        /// their exit paths, except the back path that removes the page.
        /// </summary>
        public bool isActive;
        public bool isArchive;
        /// <summary>
        /// Pan samples. OnPanUpdated stores the first non-zero TotalX of a gesture and the latest
        /// one after it, and compares them when the gesture completes.
        /// </summary>
        double initialX;
        double finalX;
        double initialY;
        double finalY;
        public string vId = "";
        /// <summary>
        /// Popup views that SetPopupData places into SlPopupPage and SlPopupWaitPage.
        /// </summary>
        WaitPageView WpView;
        WaitPageView WpViewAfter;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        private StackLayout StackLayoutStartOperation;
        public Label lblCountPayment;
        private ListView lstOperation;
        public StackLayout slTimeExec;
        public Label lblTimeExec;
        private StackLayout SlFloatButton;
        private StackLayout SlFloatButtonMenu;
        private StackLayout StackLayoutPaymentDetail;
        private StackLayout slCurrentSource;
        private Label lblDetailPaymentSource;
        private Label lblDetailPaymentNumber;
        private Label lblDetailPaymentRest;
        private Label lblDetailPaymentCurrency;
        private Label lblDetailPaymentName;
        private Label lblDestPaymentStatus;
        private Label lblDestPaymentCredit;
        private Label entAmount;
        private StandartButtonBottom SlBottomButton;
        private StackLayout SlPopupWaitPage;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;
        /// <summary>
        /// Template fields filled by CloneScheduleTo and read by CloneScheduleToOk to prefill a
        /// transfer page. CloneScheduleTo blanks them before each load.
        /// </summary>
        string vTypeTransfer = "";
        string vtmpAmount = "";
        string vtmpDstType = "";
        string vtmpDstCurrency= "";
        string vtmpDstNumber = "";
        string vtmpDstMfo = "";
        string vtmpDstInn = "";
        string vtmpDstName = "";
        string vtmpDestination = "";
        string vtmpIban = "";
        string vtmpCountry = "";
        string vtmpScheduleId = "";
        string vtmpScheduleDow = "";
        string vtmpScheduleDom = "";
        string vtmpScheduleUntil = "";
        string vtmpScheduleCredit = "";
        string vtmpAltType = "";
        string vtmpAltId = "";
        string vtmpAltNumber = "";
        string vtmpAltCurrency = "";
        string vtmpSrcType = "";
        string vtmpSrcId = "";
        string vtmpSrcNumber = "";
        string vtmpSrcCurrency = "";
        /// <summary>
        /// Pages built in a work step and pushed by the matching follow-up step. Each follow-up
        /// uses its field without a null check, so it relies on the work step having succeeded.
        /// </summary>
        TransferStartPage pageTransfer;
        PaymentAddressPage pagePaymentType;
        DepositPage pageDeposit;
        Cards.Payments.PaymentEntryPage pagePOperation;

        /// <summary>
        /// Builds the visual tree, wires the list, pan and button events, and places every layer in
        /// the seven-row StGrMain. Only then does it bind the list and create the popup views.
        /// </summary>
        public SchedulePage()
        {
            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // Seven proportional rows summing to 100: header, a thin gap, the count label, the
            // main list area, and three lower rows shared by the list and the float button.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,5*,70*,5*,3*,5*", "*", null, null, false);
            StackLayoutStartOperation = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background", null, null);
            lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, null, "OperationHeader", null, null, null);
            // RecycleElement reuses cells as the list scrolls, so a cell's content must come from
            // its bindings rather than from per-item setup code.
            lstOperation = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "700", "ListInto_Background", true);
            lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, null, "OperationHeader", null, null, null);
            lblDetailPaymentSource = CreatorClass.CreatorLabel(new Label(), "HFE", "CentralPanel_Text", "60", null, null, null, null, null, null);
            lblDetailPaymentNumber = CreatorClass.CreatorLabel(new Label(), "HS,LBT", "CentralPanel_Text", "60", null, null, null, null, null, null);
            lblDetailPaymentRest = CreatorClass.CreatorLabel(new Label(), "HFE", "CentralPanel_Text", "60", null, null, null, null, null, null);
            lblDetailPaymentCurrency = CreatorClass.CreatorLabel(new Label(), "HEE,HTE,FB", "CentralPanel_Text", "60", null, null, null, null, null, null);
            lblDetailPaymentName = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "60", null, null, null, null, null, null);
            lblDestPaymentStatus = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "60", null, null, null, null, null, null);
            lblDestPaymentCredit = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "60", null, null, null, null, null, null);
            entAmount = CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "70", null, null, null, null, null, null);
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();
            NavigationPage.SetHasNavigationBar(this, false);
            // The empty header sits above StGrMain, and every other layer is stacked inside that
            // grid.
            Content = CreatorClass.CreatorStack(new StackLayout()
            {
                Children = { StSlEmptyHaeder, StGrMain }
            }, "HFE,VFE", "ListInto_Background", null, null);
            // The top panel gets the back and main-menu handlers; its other slots are left null.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("ScheduleHeader"), new EventHandler(OnButRetClicked), null, new EventHandler(OnButRetMainMenuClicked), null, null, null);
            // Each row is a lstOperationCell built by CreateOperationCell, which also attaches the
            // row tap handlers.
            lstOperation.ItemTemplate = new DataTemplate(CreateOperationCell);
            lstOperation.ItemTapped += Handle_ItemTapped;
            lstOperation.ItemSelected += Handle_ItemSelected;
            lstOperation.Refreshing += OnListOperationRefresh;
            StackLayoutStartOperation.Children.Add(lstOperation);
            // One recognizer serves both the list area and the detail panel (it is added again
            // below), so a leftward swipe on either one opens the main menu.
            PanGestureRecognizer PanelPan = new PanGestureRecognizer();
            PanelPan.PanUpdated += OnPanUpdated;
            StackLayoutStartOperation.GestureRecognizers.Add(PanelPan);
            // Round plus button in the lower right that opens the add menu. It is hidden whenever
            // the detail panel or the menu is open.
            SlFloatButton = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = 0, Padding = new Thickness(0, 0, 20, 30), Spacing = 0,
                Children = { new StandartRoundButton("\uf067", "90", "FA.Solid.LabelStyle", new EventHandler(OnFloatMenuShowClicked), null) }
            }, "HEE,VEE", null, null, null);
            // Full-screen shaded menu with the four add actions and a close button. It starts
            // hidden.
            SlFloatButtonMenu = CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = new Thickness(20, 50, 20, 50), Margin = 0, Spacing = 15, IsVisible = false,
                Children = { new StandartActiveButton("ScheduleTransferAdd", "60", new EventHandler(OnButScheduleTransferClicked), null, null, null, null, "outMenu"),
                             new StandartActiveButton("SchedulePaymentAdd", "60", new EventHandler(OnButSchedulePaymentClicked), null, null, null, null, "outMenu"),
                             new StandartActiveButton("MyMobilePayment", "60", new EventHandler(OnButSchedulePaymentMobileClicked), null, null, null, null, "outMenu"),
                             new StandartActiveButton("ScheduleDepositAdd", "60", new EventHandler(OnButScheduleDepositClicked), null, null, null, null, "outMenu"),
                             CreatorClass.CreatorStack(new StackLayout() {
                                 Margin = 0, Padding = 0, Spacing = 0,
                                 Children = { new StandartRoundButton("\uf00d", "90", "FA.Solid.LabelStyle", new EventHandler(OnFloatMenuHideClicked), "outMenu") }
                             }, "HEE", null, null, null)
                           }
            }, "HFE,VFE", "Shadow_Background", null, null);
            // Card inside the detail panel showing the source name, number and currency of the
            // selected schedule.
            slCurrentSource = CreatorClass.CreatorMaterialStack(new StackLayout()
            {
                Children = { new StackLayout() { HeightRequest = 10 },
                             CreatorClass.CreatorStack(new StackLayout() {
                                 Margin = 0, Padding = 0, Spacing = 0,
                                 Children = { lblDetailPaymentNumber, lblDetailPaymentCurrency }
                             }, "HFE,OH", null, null, null),
                             lblDetailPaymentSource,
                             new StackLayout() { HeightRequest = 10 }
                           }
            }, "ListInto_Background", "HFE", 0, 0);
            // Two bottom buttons, delete and change, in that order. SetActionSchedule later
            // switches them by index 1 and 2 from the item's action letters.
            SlBottomButton = new StandartButtonBottom("250", 2, "PaymentDelete,SchedulePaymentChange", "\uf1f8,\uf044", new EventHandler(OnButOperationDeleteClicked), new EventHandler(OnButPaymentCopyClicked), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            StandartScrollView svPaymentDetail = new StandartScrollView();
            svPaymentDetail.Content = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0, Padding = 0, Margin = new Thickness(20, 0, 20, 0),
                Children = { CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE", null, null, null),
                             CreatorClass.CreatorMaterialStack(new StackLayout() {
                                 Children = { new StackLayout() { HeightRequest = 10 },
                                              CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text", "60", null, null, "PaymentName", null, null, null),
                                              lblDetailPaymentName,
                                              CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text", "60", null, null, "PaymentStatus", null, null, null),
                                              lblDestPaymentStatus,
                                              CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text", "60", null, null, "ScheduleExecCredit", null, null, null),
                                              lblDestPaymentCredit,
                                              CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text", "60", null, null, "PaymentAmount", null, null, null),
                                              entAmount,
                                              CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "60", null, null, "HeaderItemSource", null, null, null),
                                              slCurrentSource,
                                              CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE", null, null, null)
                                            }
                             }, "List_Background", null, 0, 0),
                             CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 20 }, "HFE", null, null, null),
                             CreatorClass.CreatorStack(new StackLayout(), "VFE", null, null, null)
                           }
            }, "VFE", null, null, null);
            // Detail panel for one schedule. It stays hidden until a row is chosen and covers rows
            // 1 to 6 when shown.
            StackLayoutPaymentDetail = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0, Padding = 0, Margin = 0, IsVisible = false,
                Children = { svPaymentDetail, SlBottomButton }
            }, "HFE,VFE", "ListInto_Background", null, null);
            StackLayoutPaymentDetail.GestureRecognizers.Add(PanelPan);
            slTimeExec = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0, Padding = 0, Margin = 0, IsVisible = false,
                Children = { CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1, null, false), lblTimeExec }
            }, "HFE,VS", "NavigatePanel_Background", null, null);
            // Children are added in stacking order, and later additions are drawn on top, so the
            // popup layers added last cover the menu, the detail panel and the list. Spans: list
            // rows 3-6, float button rows 3-5, detail panel rows 1-6, menu and popups rows 0-6.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(StackLayoutStartOperation, 0, 3);
            Grid.SetRowSpan(StackLayoutStartOperation, 4);
            StGrMain.Children.Add(SlFloatButton, 0, 3);
            Grid.SetRowSpan(SlFloatButton, 3);
            StGrMain.Children.Add(SlFloatButtonMenu, 0, 0);
            Grid.SetRowSpan(SlFloatButtonMenu, 7);
            StGrMain.Children.Add(StackLayoutPaymentDetail, 0, 1);
            Grid.SetRowSpan(StackLayoutPaymentDetail, 6);
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);
            // Bound once here. The refresh and reload paths set ItemsSource to null and then back
            // to this same collection.
            lstOperation.ItemsSource = operationItemCollection;
            // Runs after the popup layers exist, which the assignments above guarantee.
            SetPopupData();
        }
        /// <summary>
        /// Creates the wait, info, error, request and main-menu views inside the popup layer, plus
        /// a second wait view in SlPopupWaitPage. It then exposes both popup layers through
        /// SlPopExt and SlShadExt. Calling it a second time would add a second set of children.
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
        /// <summary>
        /// The back action works from the top layer down: an open popup is closed first, then an
        /// open detail panel, and only after that is the page itself removed.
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
                return;
            }
            if (StackLayoutPaymentDetail.IsVisible)
            {
                OnButClosePaymentOnceClicked(sender, e);
                return;
            }
            // isActive stays true after the page is removed, so any further taps on this instance
            // are ignored.
            isActive = true;
            Navigation.RemovePage(this);
        }
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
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
        /// Returning true consumes the hardware back press. The same layered back logic then runs
        /// on the main thread instead.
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
        /// Hides the menu, then lets StartScheduleTransferTo build a TransferStartPage inside the
        /// wait popup and StartScheduleTransferToOk push it. Any exception from the wait call is
        /// swallowed, so the flag is still cleared.
        /// </summary>
        public async void OnButScheduleTransferClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            try
            {
                await App.RootPg.showWaitAsync2(StartScheduleTransferTo, StartScheduleTransferToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
                // dummy
            }
            // When App.RootPg reports IsWaitAfterPush, the flag stays set for a further
            // ConfigClass.waitAfterPush delay, which blocks repeat taps during the page
            // transition.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        /// <summary>
        /// Same flow as adding a transfer, but the work step prepares a PaymentAddressPage in
        /// schedule mode.
        /// </summary>
        public async void OnButSchedulePaymentClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            try
            {
                await App.RootPg.showWaitAsync2(StartSchedulePaymentTo, StartSchedulePaymentToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
                // dummy
            }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        /// <summary>
        /// Does not use the wait popup. It shows SlPopupWaitPage directly, opens a
        /// CreateMobilePaymentPage with null schedule data, and hides the overlay again after the
        /// push.
        /// </summary>
        public async void OnButSchedulePaymentMobileClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            SlPopupWaitPage.IsVisible = true;
            // Awaiting a short delay returns control to the UI loop, which gives the overlay a
            // chance to appear before the new page is built.
            await Task.Delay(100);
            CreateMobilePaymentPage pgPaymentMobile = new CreateMobilePaymentPage();
            pgPaymentMobile.SetScheduleData(null);
            await Navigation.PushAsync(pgPaymentMobile);
            SlPopupWaitPage.IsVisible = false;
            await Task.Delay(100);
            isActive = false;
        }
        /// <summary>
        /// Same flow as adding a transfer, with a DepositPage prepared in schedule mode.
        /// </summary>
        public async void OnButScheduleDepositClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            try
            {
                await App.RootPg.showWaitAsync2(StartScheduleDepositTo, StartScheduleDepositToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
                // dummy
            }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        /// <summary>
        /// Clearing the selection lets the same row be tapped again. The null selection this causes
        /// reaches Handle_ItemSelected, which then only resets detailsRow.
        /// </summary>
        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (sender is ListView lst)
                lst.SelectedItem = null;
        }

        /// <summary>
        /// Fills the detail panel from the newly selected item and shows it. It is skipped while
        /// busy or when detailsRow is 1, and detailsRow is reset to 0 on every path.
        /// </summary>
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                detailsRow = 0;
                return;
            }

            if (isActive || detailsRow == 1)
            {
                detailsRow = 0;
                return;
            }
            if (sender is ListView lstView)
            {
                // The cast throws if the list holds anything other than OperationItemClass.
                pcurritem = (OperationItemClass)lstView.SelectedItem;
                lblDetailPaymentSource.Text = pcurritem.nameshort;
                lblDetailPaymentCurrency.Text = pcurritem.currencyiso;
                lblDetailPaymentRest.Text = pcurritem.amountrest;
                lblDetailPaymentNumber.Text = pcurritem.nameplatext;
                lblDetailPaymentName.Text = pcurritem.destinationext;
                lblDestPaymentStatus.Text = pcurritem.statustext;
                entAmount.Text = pcurritem.amountpay;
                lblDestPaymentCredit.Text = pcurritem.schedule_enablecredit;
                vAction = pcurritem.schedule_action;
                SetActionSchedule();
            }
            SlFloatButton.IsVisible = false;
            StackLayoutPaymentDetail.IsVisible = true;
            isActive = false;
            detailsRow = 0;
        }
        /// <summary>
        /// Tap on a whole row. The row number comes from the CommandParameter of the first gesture
        /// recognizer on the tapped view, which CreateOperationCell binds to _currnumber; a value
        /// that is not an integer aborts the tap and clears the flag. The number is used as an
        /// index, so "2" selects operationItemCollection[2] and must be within the collection's
        /// range.
        /// </summary>
        public void OnBtnOperScheduleSelected(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            if (!int.TryParse((((TapGestureRecognizer)((View)sender).GestureRecognizers[0]).CommandParameter).ToString(), out int rec_number))
            {
                isActive = false;
                return;
            }
            pcurritem = operationItemCollection[rec_number];
            lblDetailPaymentSource.Text = pcurritem.nameshort;
            lblDetailPaymentCurrency.Text = pcurritem.currencyiso;
            lblDetailPaymentRest.Text = pcurritem.amountrest;
            lblDetailPaymentNumber.Text = pcurritem.nameplatext;
            lblDetailPaymentName.Text = pcurritem.destinationext;
            lblDestPaymentStatus.Text = pcurritem.statustext;
            entAmount.Text = pcurritem.amountpay;
            lblDestPaymentCredit.Text = pcurritem.schedule_enablecredit;
            vAction = pcurritem.schedule_action;
            SetActionSchedule();

            SlFloatButton.IsVisible = false;
            StackLayoutPaymentDetail.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Swipe detection. Started resets the samples. Running stores the first non-zero TotalX as
        /// the start and each later one as the end. Completed opens the main menu when start &gt;
        /// end. Example: samples -4, -30, -90 give start -4 and end -90, so the menu opens; samples
        /// 4 and 30 give start 4 and end 30, so nothing happens.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Updates that arrive while any action holds the flag are dropped entirely, including
            // Started and Completed events.
            if (this.isActive)
                return;
            this.isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            if (e.StatusType == GestureStatus.Running)
            {
                if(initialX == 0)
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
            if (e.StatusType == GestureStatus.Completed)
            {
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                initialX = finalX = initialY = finalY = 0;
            }
            this.isActive = false;
        }
        /// <summary>
        /// Tap on a row's overlay label. Works like OnBtnOperScheduleSelected, but keeps detailsRow
        /// at 1 while it runs so that a selection change in between is skipped. It does not set
        /// vAction itself; SetActionSchedule reads that from pcurritem. On a parse failure
        /// detailsRow stays 1 until Handle_ItemSelected clears it.
        /// </summary>
        public void OnButDetailClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            detailsRow = 1;
            if (!int.TryParse((((TapGestureRecognizer)((View)sender).GestureRecognizers[0]).CommandParameter).ToString(), out int rec_number))
            {
                isActive = false;
                return;
            }
            pcurritem = operationItemCollection[rec_number];
            lblDetailPaymentSource.Text = pcurritem.nameshort;
            lblDetailPaymentCurrency.Text = pcurritem.currencyiso;
            lblDetailPaymentRest.Text = pcurritem.amountrest;
            lblDetailPaymentNumber.Text = pcurritem.nameplatext;
            lblDetailPaymentName.Text = pcurritem.destinationext;
            lblDestPaymentStatus.Text = pcurritem.statustext;
            lblDestPaymentCredit.Text = pcurritem.schedule_enablecredit;
            entAmount.Text = pcurritem.amountpay;
            SetActionSchedule();

            SlFloatButton.IsVisible = false;
            StackLayoutPaymentDetail.IsVisible = true;
            isActive = false;
            detailsRow = 0;
        }

        /// <summary>
        /// Closes the detail panel and brings back the float button. The back action also reaches
        /// this method.
        /// </summary>
        public void OnButClosePaymentOnceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            StackLayoutPaymentDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Shows a yes/no dialog with StartDeleteOperation as its callback, which decides from
        /// App.RootPg.DialogModalResult. The flag is cleared right after the dialog is shown, not
        /// after the answer.
        /// </summary>
        public void OnButOperationDeleteClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            App.RootPg.showAppMessage2(2, LocalesClass.GetMessageUpperStart("PaymentDelete") + " ?", LocalesClass.GetMessage("ScheduleHeader"), LocalesClass.GetMessage("sayYes"), LocalesClass.GetMessage("sayNo"), StartDeleteOperation, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        /// <summary>
        /// Sends action code R for pcurritem. The detail panel closes first,
        /// ActionCurrentScheduleTo makes the request and ActionCurrentScheduleToOk reloads the
        /// list. ReturnToLoginPageIfSessionEnded is awaited only after the flag is cleared.
        /// </summary>
        public async void OnButOperationStartClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            vCurrentAction = "R";
            StackLayoutPaymentDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;
            await App.RootPg.showWaitAsync2(ActionCurrentScheduleTo, ActionCurrentScheduleToOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }
        /// <summary>
        /// Same as the start action, but with code A.
        /// </summary>
        public async void OnButOperationStopClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            vCurrentAction = "A";
            StackLayoutPaymentDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;
            await App.RootPg.showWaitAsync2(ActionCurrentScheduleTo, ActionCurrentScheduleToOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }
        /// <summary>
        /// Change button, which chooses the editor by pcurritem.typename. mobile opens
        /// CreateMobilePaymentPage prefilled with payer and amount. paymentLs prefills
        /// CreateLsPaymentPage and loads its start data through the wait popup. Any other type
        /// loads the stored template via CloneScheduleTo and lets CloneScheduleToOk choose the
        /// page. Both prefilled pages also receive pcurritem through SetScheduleData.
        /// </summary>
        public async void OnButPaymentCopyClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            if ( pcurritem.typename == "mobile" )
            {
                SlPopupWaitPage.IsVisible = true;
                await Task.Delay(100);
                CreateMobilePaymentPage pgPaymentMobile = new CreateMobilePaymentPage();
                pgPaymentMobile.SetStartData(pcurritem.identpayer, pcurritem.amountpaystr, "");
                pgPaymentMobile.SetScheduleData(pcurritem);
                await Navigation.PushAsync(pgPaymentMobile);
                SlPopupWaitPage.IsVisible = false;
                await Task.Delay(100);
            }
            else if (pcurritem.typename == "paymentLs")
            {
                SlPopupWaitPage.IsVisible = true;
                await Task.Delay(100);
                CreateLsPaymentPage pgPaymentLs = new CreateLsPaymentPage();
                pgPaymentLs.SetStartData(pcurritem.identpayer, pcurritem.amountpaystr, "", pcurritem.serviceid, pcurritem.elementserviceid);
                pgPaymentLs.SetScheduleData(pcurritem);
                await App.RootPg.showWaitAsync2(pgPaymentLs.getWellcomeData, pgPaymentLs.getWellcomeDataOk, null, SlPopupPage, SlPopupShadowPage);
                // A non-empty App.errortext after the load means the page is dropped and never
                // pushed.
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
                await App.RootPg.showWaitAsync2(CloneScheduleTo, CloneScheduleToOk, null, SlPopupPage, SlPopupShadowPage);
                if (App.RootPg.IsWaitAfterPush)
                {
                    await Task.Delay(ConfigClass.waitAfterPush);
                }
            }
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }
        /// <summary>
        /// Pull-to-refresh. If busy, the spinner stops at once and nothing is reloaded. Otherwise
        /// the list is detached while DoScheduleTo refills the collection, then rebound, and the
        /// spinner stops only after the wait finishes.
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
            await App.RootPg.showWaitAsync2(DoScheduleTo, DoScheduleToOk, null, SlPopupPage, SlPopupShadowPage);
            lstOperation.ItemsSource = operationItemCollection;
            isActive = false;
            lstOperation.IsRefreshing = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }
        /// <summary>
        /// Enables the bottom buttons from the letters in pcurritem.schedule_action: D sets index 1
        /// and E sets index 2, while the other pairs carry index 0 and false. Example: "DE" enables
        /// both, "E" enables only index 2, and null or an empty string enables neither.
        /// </summary>
        public void SetActionSchedule()
        {
            bool e_preactive = false;
            bool e_active = false;
            vAction = pcurritem.schedule_action;
            if(vAction!=""&& vAction!=null)
            {
                if(vAction.IndexOf("D")>=0)
                {
                    e_preactive = true;
                }
                if (vAction.IndexOf("E") >= 0)
                {
                    e_active = true;
                }
            }
            SlBottomButton.setVisibleToLabel(1, e_preactive, 2, e_active, 0, false, 0, false, 0, false);
        }
        /// <summary>
        /// Dialog callback. Only a DialogModalResult of 0 goes on to send code D; any other result
        /// just clears the flag.
        /// </summary>
        public async void StartDeleteOperation()
        {
            if (App.RootPg.DialogModalResult != 0)
            {
                isActive = false;
                return;
            }
            isActive = true;
            vCurrentAction = "D";
            StackLayoutPaymentDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;
            await App.RootPg.showWaitAsync2(ActionCurrentScheduleTo, ActionCurrentScheduleToOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }
        /// <summary>
        /// Work step for codes R, A and D. It sends the code with pcurritem.id, closes the detail
        /// panel and passes the result string to App.RootPg. On any result other than OK it shows
        /// the first error text followed by the second.
        /// </summary>
        public void ActionCurrentScheduleTo()
        {
            string r_result = "";
            string r_error = "";
            string r_errorus = "";
            ScheduleClass.PaymentScheduleAction(pcurritem.id, vCurrentAction, out r_result, out r_error, out r_errorus);
            StackLayoutPaymentDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;
            App.RootPg.SetRequestResult(r_result);
            if (r_result != "OK")
            {
                App.RootPg.SetWaitPageError(r_error + r_errorus);
                return;
            }
        }
        /// <summary>
        /// Follow-up after a schedule action. It reloads the list synchronously by calling both
        /// reload steps directly, then shows the success message.
        /// </summary>
        public void ActionCurrentScheduleToOk()
        {
            StackLayoutPaymentDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;
            // ItemsSource is detached before ScheduleLoad refills the collection, and
            // DoScheduleToOk rebinds it.
            lstOperation.ItemsSource = null;
            DoScheduleTo();
            DoScheduleToOk();
            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("SuccessMove"));
        }
        /// <summary>
        /// Refills operationItemCollection in place from ScheduleClass.ScheduleLoad, with an empty
        /// second argument, and stores the row count after zeroing vCountOper. Only OK counts as
        /// success; any other result goes to SetWaitPageError.
        /// </summary>
        public void DoScheduleTo()
        {
            string r_result = "";
            string r_error = "";
            string r_errorus = "";
            vCountOper =0;
            ScheduleClass.ScheduleLoad(operationItemCollection, "", out r_result, out r_error, out r_errorus, out vCountOper);
            App.RootPg.SetRequestResult(r_result);
            if (r_result != "OK")
            {
                App.RootPg.SetWaitPageError(r_error + r_errorus);
                return;
            }

        }
        /// <summary>
        /// Rebinds the list and writes the header as the localised text plus the count in brackets,
        /// so a vCountOper of 3 ends in " (3)". It also stamps lblTimeExec with the current local
        /// time as HH:mm followed by day, month and year. The quoted dots stay literal whatever the
        /// culture's date separator.
        /// </summary>
        public void DoScheduleToOk()
        {
            lstOperation.ItemsSource = null;
            lstOperation.ItemsSource = operationItemCollection;
            lblCountPayment.Text = LocalesClass.GetMessage("SelectOperSchedule") + " (" + vCountOper.ToString() + ")";
            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;
        }
        /// <summary>
        /// Loads the stored template for pcurritem.id into the vtmp fields and vTypeTransfer,
        /// clearing them first. CloneScheduleToOk then uses vTypeTransfer to decide which editor to
        /// open.
        /// </summary>
        public void CloneScheduleTo()
        {
            string r_result = "";
            string r_error = "";
            string r_errorus = "";
            vTypeTransfer = "";
            vtmpAmount = "";
            vtmpDstType = "";
            vtmpDstCurrency = "";
            vtmpDstNumber = "";
            vtmpDstMfo = "";
            vtmpDstInn = "";
            vtmpDstName = "";
            vtmpDestination = "";
            vtmpIban = "";
            vtmpScheduleId = "";
            vtmpScheduleDow = "";
            vtmpScheduleDom = "";
            vtmpScheduleUntil = "";
            vtmpScheduleCredit = "";
            vtmpAltType = "";
            vtmpAltId = "";
            vtmpAltNumber = "";
            vtmpAltCurrency = "";
            vtmpSrcType = "";
            vtmpSrcId = "";
            vtmpSrcNumber = "";
            vtmpSrcCurrency = "";
            ScheduleClass.TemplateScheduleLoad(pcurritem.id,
                                                             out r_result, out r_error, out r_errorus,
                                                             out vtmpAmount, out vtmpDstType, out vtmpDstCurrency, out vtmpDstNumber, out vtmpDstMfo, out vtmpDstInn, out vtmpDstName, out vtmpDestination, out vtmpIban,
                                                             out vTypeTransfer,
                                                             out vtmpScheduleId, out vtmpScheduleDow, out vtmpScheduleDom, out vtmpScheduleUntil, out vtmpScheduleCredit,
                                                             out vtmpSrcType, out vtmpSrcId, out vtmpSrcNumber, out vtmpSrcCurrency,
                                                             out vtmpAltType, out vtmpAltId, out vtmpAltNumber, out vtmpAltCurrency
                                                            );
            App.RootPg.SetRequestResult(r_result);
            if (r_result != "OK")
            {
                App.RootPg.SetWaitPageError(r_error + r_errorus);
                return;
            }
        }
        /// <summary>
        /// Maps the template type to an editor. owncard and ownacc become transfer type 0,
        /// foreigncard 1, foreignacc 2 and foreignbank 3, and each code selects its header. The
        /// page loads its sources, and only if App.errortext is empty is it pushed and then filled
        /// with the template values, including the old schedule id. Type payment opens a
        /// PaymentEntryPage told to replace the old schedule; any other type opens nothing.
        /// </summary>
        public async void CloneScheduleToOk()
        {
            if (vTypeTransfer == "owncard" || vTypeTransfer == "ownacc" || vTypeTransfer == "foreigncard" || vTypeTransfer == "foreignacc" || vTypeTransfer == "foreignbank")
            {
                TransferPage pageTrCreate = new TransferPage();
                pageTrCreate.vIsSchedule = 1;
                if(vTypeTransfer == "owncard" || vTypeTransfer == "ownacc")
                {
                    pageTrCreate.vTypeTransfer = "0";
                }
                if (vTypeTransfer == "foreigncard")
                {
                    pageTrCreate.vTypeTransfer = "1";
                }
                if(vTypeTransfer == "foreignacc")
                {
                    pageTrCreate.vTypeTransfer = "2";
                }
                if(vTypeTransfer == "foreignbank")
                {
                    pageTrCreate.vTypeTransfer = "3";
                }
                switch(pageTrCreate.vTypeTransfer)
                {
                    case "0":
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToMyCardOrAccount"));
                        break;
                    case "1":
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignCardMyBank"));
                        break;
                    case "2":
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignAccountMyBank"));
                        break;
                    case "3":
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignBank"));
                        break;
                    default:
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToMyCardOrAccount"));
                        break;
                }
                pageTrCreate.LoadSourcePayment();
                if (App.errortext == "")
                {
                    // The parameters are set after the push completes, on a page that is already
                    // on the navigation stack.
                    await Navigation.PushAsync(pageTrCreate);
                    pageTrCreate.SetTransferParamSchedule(pcurritem.id, 
                                                                    vtmpAmount,
                                                                    vtmpDstType, vtmpDstCurrency, vtmpDstName, vtmpDstNumber, vtmpDstInn, vtmpDstMfo,
                                                                    vtmpDestination, vtmpIban, vtmpCountry,
                                                                    vtmpScheduleId, vtmpScheduleDow, vtmpScheduleDom, vtmpScheduleUntil, vtmpScheduleCredit,
                                                                    vtmpSrcType, vtmpSrcId, vtmpSrcNumber, vtmpSrcCurrency,
                                                                    vtmpAltType, vtmpAltId, vtmpAltNumber, vtmpAltCurrency
                                                                    );
                }
                else
                {
                    pageTrCreate = null;
                }
            }
            else if (vTypeTransfer == "payment")
            {
                Cards.Payments.PaymentEntryPage pageTpCreate = new Cards.Payments.PaymentEntryPage();
                pageTpCreate.ReplaceOldSchedule(pcurritem.id);
                await Navigation.PushAsync(pageTpCreate);
            }
        }
        /// <summary>
        /// Work step for adding a scheduled payment. It builds a PaymentAddressPage in schedule
        /// mode and loads its address list; a non-empty App.errortext drops the page and skips the
        /// OK result.
        /// </summary>
        public void StartSchedulePaymentTo()
        {
            pagePaymentType = new PaymentAddressPage();
            pagePaymentType.StartScheduleOper();
            pagePaymentType.DoAddressClientTo();

            if (App.errortext != "")
            {
                pagePaymentType = null;
                return;
            }
            App.RootPg.SetRequestResult("OK");
        }
        /// <summary>
        /// Requires pagePaymentType from a successful work step.
        /// </summary>
        public async void StartSchedulePaymentToOk()
        {
            pagePaymentType.DoAddressClientToOk();
            await Navigation.PushAsync(pagePaymentType);
        }
        /// <summary>
        /// Builds a PaymentEntryPage for a new scheduled mobile payment with fixed arguments and
        /// the MyMobilePayment title. On error the page is dropped and no OK result is set.
        /// </summary>
        public void StartSchedulePaymentMobileTo()
        {
            pagePOperation = new Cards.Payments.PaymentEntryPage();
            pagePOperation.StartNewSchedule("2002", "100000","4", LocalesClass.GetMessage("MyMobilePayment"), "", "");
            if (App.errortext != "")
            {
                pagePOperation = null;
                return;
            }
            App.RootPg.SetRequestResult("OK");
        }
        public async void StartSchedulePaymentMobileToOk()
        {
            await Navigation.PushAsync(pagePOperation);
        }
        /// <summary>
        /// Builds the transfer start page and reports OK unless App.errortext is set. In that case
        /// the reference is dropped and a garbage collection is forced.
        /// </summary>
        public void StartScheduleTransferTo()
        {
            pageTransfer = new TransferStartPage();
            if (App.errortext == "")
            {
                App.RootPg.SetRequestResult("OK");
                return;
            }
            pageTransfer = null;
            GC.Collect();
        }
        /// <summary>
        /// Puts the page into schedule mode before pushing it.
        /// </summary>
        public async void StartScheduleTransferToOk()
        {
            pageTransfer.SetSchedule();
            await Navigation.PushAsync(pageTransfer);
        }
        /// <summary>
        /// Runs both the deposit page's load and its follow-up synchronously inside this work step,
        /// after setting vIsSchedule to 1. On error it also clears isActive itself.
        /// </summary>
        public void StartScheduleDepositTo()
        {
            pageDeposit = new DepositPage();
            pageDeposit.vIsSchedule = 1;
            pageDeposit.DoDeposit();
            pageDeposit.DoDepositOk();
            if (App.errortext != "")
            {
                pageDeposit = null;
                isActive = false;
                return;
            }
            App.RootPg.SetRequestResult("OK");
        }
        public async void StartScheduleDepositToOk()
        {
            pageDeposit.SetDepositScheduleAdd();
            await Navigation.PushAsync(pageDeposit);
        }
        /// <summary>
        /// Swaps the float button for the full-screen add menu.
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
        /// Has no isActive check, so the add handlers can call it while they hold the flag.
        /// </summary>
        public void OnFloatMenuHideClicked(object sender, EventArgs e)
        {
            SlFloatButtonMenu.IsVisible = false;
            SlFloatButton.IsVisible = true;
        }
        /// <summary>
        /// Builds one list cell and attaches two tap recognizers, both bound to the item's
        /// _currnumber. The whole grid opens the row through OnBtnOperScheduleSelected, and the
        /// overlay label opens it through OnButDetailClicked. Both handlers read
        /// GestureRecognizers[0], so each recognizer must stay first on its view.
        /// </summary>
        private object CreateOperationCell()
        {
            lstOperationCell cid = new lstOperationCell();
            TapGestureRecognizer TapLstOperation = new TapGestureRecognizer();
            TapLstOperation.NumberOfTapsRequired = 1;
            TapLstOperation.Tapped += OnBtnOperScheduleSelected;
            TapLstOperation.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
            TapGestureRecognizer TapLstOperationDetail = new TapGestureRecognizer();
            TapLstOperationDetail.NumberOfTapsRequired = 1;
            TapLstOperationDetail.Tapped += OnButDetailClicked;
            TapLstOperationDetail.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
            cid.grView.GestureRecognizers.Add(TapLstOperation);
            cid.lbClick.GestureRecognizers.Add(TapLstOperationDetail);
            return cid;
        }
        /// <summary>
        /// Row view: a 5x5 grid with fixed 10-unit outer rows and columns around proportional inner
        /// ones, a full-span background, and labels bound by name to OperationItemClass properties.
        /// </summary>
        public class lstOperationCell : ViewCell
        {
            public Grid grView;
            private StackLayout slView;
            public Label lbStatusInfo;
            public Label lbStatusText;
            public Label lbNamePlat;
            public Label lbFormatAmount;
            public Label lbCurrency;
            public Label lbDatePlat;
            public Label lbClick;
            public Label lbInfo;
            public BoxView bxCross;
            public StackLayout slScheduleData;
            public lstOperationCell()
            {
                // Column weights 44/12/44 and row weights 38/49/13 split the inner area, and the
                // fixed 10s form the margins.
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10,44*,12*,44*,10", "10,38*,49*,13*,10", null, null, false);
                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
                lbStatusInfo = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,VTS,HTC", "CentralPanel_Text", "70", "FA.Light.LabelStyle", null, "\uf05a", null, null, null);
                lbStatusText = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,VTC,HTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "statuscolortext", null, null, null, null);
                lbNamePlat = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 10, 0) }, "HFE,VFE,HTC,VTC,LBT", "CentralPanel_Text", "50", null, "nameplatext", null, null, null, null);
                lbFormatAmount = CreatorClass.CreatorLabel(new Label(), "HTE,VTC,FB,LBN", "CentralPanel_Text", "60", null, "amountpay", null, null, null, null);
                lbCurrency = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "60", null, "currency", null, null, null, null);
                lbDatePlat = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,LBT", "CentralPanel_Text", "50", null, "dateplat", null, null, null, null);
                lbClick = CreatorClass.CreatorLabel(new Label(), "HFE,VFE", "CentralPanel_Text", "50", null, null, null, null, null, null);
                lbInfo = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "48", null, "destination", null, null, null, null);
                bxCross = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HeightRequest = 2,
                    Color = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_3"))
                };
                slScheduleData = CreatorClass.CreatorStack(new StackLayout() {
                    Margin = 0, Padding = 0, Spacing = 0,
                    Children = { CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "50", null, "schedule_until", null, null, null, null),
                                                    CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "45", null, "schedule_name", null, null, null, null),
                                                    CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "50", null, "schedule_date", null, null, null, null)
                                              }
                    }, "HFE,VFE", null, null, null);
                // The background is added first so that it sits under all the labels.
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 5);
                Grid.SetColumnSpan(slView, 5);
                grView.Children.Add(lbStatusInfo, 3, 1);
                grView.Children.Add(lbInfo, 1, 1);
                Grid.SetColumnSpan(lbInfo, 2);
                // bxCross shares cell (1,1) with lbInfo. With EndAndExpand it sits as a 2-unit
                // line at the bottom of that row, across three columns.
                grView.Children.Add(bxCross, 1, 1);
                Grid.SetColumnSpan(bxCross, 3);
                grView.Children.Add(lbNamePlat, 1, 2);
                grView.Children.Add(lbFormatAmount, 2, 2);
                grView.Children.Add(lbCurrency, 3, 2);
                // lbClick has no text or binding. It spans rows 1 to 3 and columns 1 to 3 above
                // the labels added before it, so taps there reach OnButDetailClicked.
                // slScheduleData is added later and sits above it in row 3.
                grView.Children.Add(lbClick, 1, 1);
                Grid.SetRowSpan(lbClick, 3);
                Grid.SetColumnSpan(lbClick, 3);
                grView.Children.Add(slScheduleData, 1, 3);
                Grid.SetColumnSpan(slScheduleData, 3);
                // A vertical margin of 5 separates consecutive rows.
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }

    }
}
