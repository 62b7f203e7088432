/*
 * Builds a Xamarin.Forms page that lists cards from the shared CardsLst collection. The list can
 * switch between active and closed cards, each row has its own actions, and there is a reorder
 * mode driven by CardsLst._planning. The constructor builds a seven-row grid holding a navigation
 * panel, a header with the count and arrange controls, the ListView, a floating button and its
 * menu, and full-height overlay layers for wait, shadow and popup views. Loads go through
 * App.RootPg.showWaitAsync2, which is given DoLoad and DoLoadOk as callbacks. Most handlers return
 * early while the shared isActive flag is set, and several store cardItemSelected before opening
 * another page for that card.
 */
using System;
using System.Threading.Tasks;

using System.Runtime;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DalroNo;

using static Cards.Data.All;
using Cards.Data;
using CardItemClass = Cards.Data.CardItemClass;

namespace Cards {
    /// <summary>
    /// The page is its own binding source: Internal_DoRefreshControls makes it the binding context
    /// of the root stack, and the header labels and menu button bind to the string and bool
    /// properties below.
    /// </summary>
    public class CardsPage : ContentPage  {
        /// <summary>
        /// None of these getters raise change notifications, so bound views only see new values
        /// when the binding context is reset. Here the Arrange label shows only when active cards
        /// are listed and no reorder plan is open.
        /// </summary>
        public bool is_arrangestart_visible { get { return !switchToClosedCards && !CardsLst._planning; } }
        /// <summary>
        /// This is the exact reverse of the planning part of is_arrangestart_visible, so Save and
        /// Cancel never show together with Arrange.
        /// </summary>
        public bool is_arrangecontrols_visible { get { return CardsLst._planning; } }
        /// <summary>
        /// The text names the list the user would switch to. While closed cards are shown it reads
        /// "ActiveCards", otherwise "ClosedCards".
        /// </summary>
        public string switch_ButtonText {
            get {
                if (switchToClosedCards) return LocalesClass.GetMessage("ActiveCards"); else return LocalesClass.GetMessage("ClosedCards");
            }
        }
        public ImageSource switch_ButtonImage {
            get {
                return null;
            }
        }
        /// <summary>
        /// The header text picks a message by count and mode. For example, 3 active cards gives the
        /// "YouHaveNСards" format filled with 3, and 0 closed cards gives "NoClosedCards".
        /// </summary>
        public string listheader_Text {
            get {
                int cnt = CardsLst.Count;
                if (cnt == 0) {
                    if (switchToClosedCards) return LocalesClass.GetMessage("NoClosedCards"); else return LocalesClass.GetMessage("NoCards");
                } else {
                    if (switchToClosedCards) return string.Format(LocalesClass.GetMessage("YouHaveNClosedСards"), cnt);
                    else return string.Format(LocalesClass.GetMessage("YouHaveNСards"), cnt);
                }
            }
        }
        public ImageSource listheader_Image {
            get {
                return null;
            }
        }
        /// <summary>
        /// The current time is read on every get, so the stamp only moves when the binding is
        /// re-read.
        /// </summary>
        public string listfooter_Text {
            get {
                return string.Format(LocalesClass.GetMessage("InformationAtMoment"), DateTime.Now.ToString("HH:mm dd.MM.yyyy"));
            }
        }

        /// <summary>
        /// Chooses which list CardsLst.Load fetches. Only DoSwitchClosed flips it, and the header
        /// and switch-button texts read it.
        /// </summary>
        private bool switchToClosedCards = false;
        /// <summary>
        /// Set by the row handlers from CardsLst by index and then handed to the page opened for
        /// that card. Do_Perevip and Do_UnBlock do nothing while it is null.
        /// </summary>
        private CardItemClass cardItemSelected = null;
        private ValsaTo.WaitPageView WpView;
        private ValsaTo.MessageInfoView InfoMsgView;
        private ValsaTo.ErrorView ErrView;
        private ValsaTo.RequestInfoView RegView;
        private ValsaTo.MainMenuView MenuView;
        private ValsaTo.WaitPageView WpViewAfter;
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;
        public StackLayout StackLayoutStartDatazone;
        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        public StackLayout StButtonOrder;
        public Label lblCountPayment;
        public StackLayout StackLayoutListCard;
        ListView lstDatazone;
        public StackLayout slTimeExec;
        public Label lblTimeExec;

        private StackLayout SlFloatButton;
        private StackLayout SlFloatButtonMenu;
        private StandartMainPageSlPopWait SlPopupWaitPage;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;
        /// <summary>
        /// A re-entrancy guard shared by most handlers. Every path that sets it must clear it
        /// again, or every guarded control stops responding.
        /// </summary>
        private bool isActive = false;

        /// <summary>
        /// Swipe state for OnSwipeRightToLeft: initialX holds the first nonzero pan offset and
        /// finalX the latest one.
        /// </summary>
        private double initialX = 0;
        private double finalX = 0;

        public CardsPage() : base () {
            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // There are seven proportional rows. The navigation panel sits in row 0, the header in
            // row 2, the list in rows 3–4 and the floating button in rows 4–6. Row 1 only adds
            // spacing.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,10*,65*,5*,3*,5*", "*", null, null);
            lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VS,HTC,VTC", "CentralPanel_Text", "56", null, "listheader_Text", null, null, null);
            StackLayoutListCard = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background");
            // RecycleElement reuses cells across items, so a row must get its data only through
            // bindings. That is why the tap recognizers below bind their CommandParameter instead
            // of capturing an item.
            lstDatazone = new ListView(ListViewCachingStrategy.RecycleElement) { IsPullToRefreshEnabled = true, RowHeight = (int)PrgConstants.GetRealHeightLayoutSize("400") };
            lstDatazone.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"));
            lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, "listfooter_Text", null, null, null);
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // The system bar is hidden because the page draws its own StandartNavigateTopPanel in
            // grid row 0.
            NavigationPage.SetHasNavigationBar(this, false);

            StackLayoutStartDatazone = CreatorClass.CreatorStack(
                new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 }
                    .Add(StSlEmptyHaeder)
                    .Add(StGrMain),
                    "HFE,VFE", "ListInto_Background") as StackLayout;
            // Content is assigned before the grid is filled. Children added later still appear
            // because StGrMain is the same instance already placed in this stack.
            Content = StackLayoutStartDatazone;

            // The panel's back action removes this page, and its menu action opens the main-menu
            // popup.
            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("*HeaderCards"), OnReturnClicked, null, OnMainMenuClicked);

            // These visibility bindings resolve against the page only once
            // Internal_DoRefreshControls sets it as the binding context of
            // StackLayoutStartDatazone.
            var lblArrange = CreatorClass.CreatorLabel(new Label(), "HE,HTC,VTC,FB", "CentralPanel_Text", "52", null, null, "*Arrange", null, OnArrangeCards_Begin);
            lblArrange.SetBinding(Label.IsVisibleProperty, "is_arrangestart_visible");
            var lblSave = CreatorClass.CreatorLabel(new Label(), "HE,HTC,VTC,FB", "CentralPanel_Text", "52", null, null, "*SaveCardPlan", null, OnArrangeCards_Save);
            lblSave.SetBinding(Label.IsVisibleProperty, "is_arrangecontrols_visible");
            var lblCancel = CreatorClass.CreatorLabel(new Label(), "HS,HTC,VTC,FB", "CentralPanel_Text", "52", null, null, "*Cancel", null, OnArrangeCards_Cancel);
            lblCancel.SetBinding(Label.IsVisibleProperty, "is_arrangecontrols_visible");

            // Layout of the header: the count label sits above a row with Cancel on the left and
            // Arrange/Save on the right, pushed apart by an expanding empty stack.
            StButtonOrder = CreatorClass.CreatorStack(
                new StackLayout() { Padding = new Thickness(10, 0, 10, 0), Margin = 0, Spacing = 0 }
                    .Add(lblCountPayment)
                    .Add(CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 }
                        .Add(lblCancel)
                        .Add(new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand })
                        .Add(lblArrange)
                        .Add(lblSave), "HFE,OH")
                    ),
                "HFE,VFE");

            // Each cell gets six single-tap recognizers. Four bind their parameter to "_currnum",
            // the row index that the handlers parse. The up/down pair bind to ".", the item
            // itself, which the move handlers cast to CardItemClass. The handlers read
            // GestureRecognizers[0] of the tapped label, so each label's recognizer must stay
            // first.
            lstDatazone.ItemTemplate = new DataTemplate(() => {
                var s = new lstDatazoneCell();

                var tapGestureRecognizerCred1 = new TapGestureRecognizer();
                tapGestureRecognizerCred1.NumberOfTapsRequired = 1;
                tapGestureRecognizerCred1.Tapped += OnBtnCardCloseSelected;
                tapGestureRecognizerCred1.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnum");

                var tapGestureRecognizerCred11 = new TapGestureRecognizer();
                tapGestureRecognizerCred11.NumberOfTapsRequired = 1;
                tapGestureRecognizerCred11.Tapped += OnBtnCardPerevip;
                tapGestureRecognizerCred11.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnum");

                var tapGestureRecognizerCred12 = new TapGestureRecognizer();
                tapGestureRecognizerCred12.NumberOfTapsRequired = 1;
                tapGestureRecognizerCred12.Tapped += OnBtnCardUnblocked;
                tapGestureRecognizerCred12.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnum");

                var tapGestureRecognizerCred13 = new TapGestureRecognizer();
                tapGestureRecognizerCred13.NumberOfTapsRequired = 1;
                tapGestureRecognizerCred13.Tapped += OnBtnCardClosePrint;
                tapGestureRecognizerCred13.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnum");

                var tapGestureRecognizerCred14 = new TapGestureRecognizer();
                tapGestureRecognizerCred14.NumberOfTapsRequired = 1;
                tapGestureRecognizerCred14.Tapped += OnArrangeCards_MoveUp;
                tapGestureRecognizerCred14.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var tapGestureRecognizerCred15 = new TapGestureRecognizer();
                tapGestureRecognizerCred15.NumberOfTapsRequired = 1;
                tapGestureRecognizerCred15.Tapped += OnArrangeCards_MoveDown;
                tapGestureRecognizerCred15.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                s.lbClose.GestureRecognizers.Add(tapGestureRecognizerCred1);
                s.lbPerevip.GestureRecognizers.Add(tapGestureRecognizerCred11);
                s.lbUnblock.GestureRecognizers.Add(tapGestureRecognizerCred12);
                s.lbPrintClose.GestureRecognizers.Add(tapGestureRecognizerCred13);
                s.lbUp.GestureRecognizers.Add(tapGestureRecognizerCred14);
                s.lbDown.GestureRecognizers.Add(tapGestureRecognizerCred15);

                return s;
            });

            // Tapping or selecting a row only clears the selection, so rows never stay
            // highlighted. The real actions come from the label taps inside the cell.
            lstDatazone.ItemTapped += OnListItemTapped;
            lstDatazone.ItemSelected += OnListItemSelected;
            lstDatazone.Refreshing += OnListRefresh;
            StackLayoutListCard.Add(lstDatazone);

            // This round button opens SlFloatButtonMenu. Because it spans rows 4–6, it overlaps
            // the bottom of the list.
            SlFloatButton = CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = new Thickness(0, 0, 20, 0), Spacing = 0 }
                                .Add(new StandartRoundButton("\uf067", "90", "FA.Solid.LabelStyle", OnFloatMenuShowClicked)),
                                    "HEE");

            // The menu starts hidden and is shown in place of the float button. Its third button
            // has no fixed text and binds to switch_ButtonText instead. It spans all seven rows on
            // a shadow background, so it covers the page while open.
            SlFloatButtonMenu = CreatorClass.CreatorStack(new StackLayout() {
                Padding = new Thickness(20, 50, 20, 50), Margin = 0, Spacing = 15, IsVisible = false
            }.Add(new StandartActiveButton("*CreateVirtual", "60", OnShevronButton_TopLeft, null, null, null, null, "outMenu")
            ).Add(new StandartActiveButton("*SentRequests", "60", OnShevronButton_TopMiddle, null, null, null, null, "outMenu")
            ).Add(new StandartActiveButton(null, "60", OnShevronButton_TopRight, null, null, "switch_ButtonText", null, "outMenu")
            ).Add(CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 }
                        .Add(new StandartRoundButton("\uF00D", "90", "FA.Solid.LabelStyle", OnFloatMenuHideClicked, "outMenu")),
                        "HEE")
            ), "HFE,VFE", "Shadow_Background");

            var nStSlWaitValuesHeader = new StackLayout() { Spacing = 0, Padding = 0, Margin = 0, IsVisible=false }
                .Add(CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1"))
                .Add(lblTimeExec);

            slTimeExec = CreatorClass.CreatorStack(nStSlWaitValuesHeader, "HFE,VS", "NavigatePanel_Background") as StackLayout;

            // Grid children added later are drawn on top. Adding the menu, then the wait, shadow
            // and popup layers last lets each of them cover everything placed before it.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StButtonOrder, 0, 2);
            StGrMain.Children.Add(StackLayoutListCard, 0, 3);
            Grid.SetRowSpan(StackLayoutListCard, 2);
            StGrMain.Children.Add(SlFloatButton, 0, 4);
            // Starting at row 4 with a span of 3, the float button covers rows 4, 5 and 6.
            Grid.SetRowSpan(SlFloatButton, 3);

            StGrMain.Children.Add(SlFloatButtonMenu, 0, 0);
            Grid.SetRowSpan(SlFloatButtonMenu, 7);

            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 7);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // This must run after SlPopupPage, SlPopupShadowPage and SlPopupWaitPage are created,
            // because it adds views into them.
            SetPopupData();

            // This is posted to the main thread instead of run inline. It drops any unsaved
            // reorder plan and binds the list. Setting ItemsSource to null first makes the
            // ListView rebuild even when the same CardsLst instance is assigned again; the rest of
            // the page uses the same pattern.
            Device.BeginInvokeOnMainThread(() =>
            {
                CardsLst.CancelCardsPlan();

                lstDatazone.ItemsSource = null;
                lstDatazone.ItemsSource = CardsLst;
            });
        }
        /// <summary>
        /// Creates the popup views, puts five of them into SlPopupPage and the second wait view
        /// into SlPopupWaitPage, then exposes the popup and shadow layers through SlPopExt and
        /// SlShadExt. A second call would add the views again.
        /// </summary>
        public void SetPopupData() {
            WpView = new ValsaTo.WaitPageView();
            WpViewAfter = new ValsaTo.WaitPageView();
            InfoMsgView = new ValsaTo.MessageInfoView();
            ErrView = new ValsaTo.ErrorView();
            RegView = new ValsaTo.RequestInfoView();
            MenuView = new ValsaTo.MainMenuView();

            SlPopupPage.Add(WpView);
            SlPopupPage.Add(InfoMsgView);
            SlPopupPage.Add(ErrView);
            SlPopupPage.Add(RegView);
            SlPopupPage.Add(MenuView);

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;

            SlPopupWaitPage.Add(WpViewAfter);
        }

        /// <summary>
        /// Clearing the context and setting it back forces every binding under the root stack to
        /// re-read the page getters. For example, after OpenCardsPlan sets _planning, this is what
        /// makes Save and Cancel appear and Arrange disappear.
        /// </summary>
        private void Internal_DoRefreshControls() {
            StackLayoutStartDatazone.BindingContext = null;
            StackLayoutStartDatazone.BindingContext = this;
        }
        /// <summary>
        /// This is the load step handed to showWaitAsync2. It sets up the payment source, then
        /// reloads CardsLst for the current mode. A non-empty errorText is stored in
        /// App.errorheader and App.errortext with the page Title as header; otherwise "OK" is
        /// reported through SetRequestResult. It does not touch the list view; DoLoadOk does that.
        /// </summary>
        public void DoLoad() {
            DoLoadPaymentSource();

            GC.Collect();

            CardsLst.Load(true, switchToClosedCards);
            if (CardsLst.errorText != "") {
                ValsaTo.App.errorheader = Title;
                ValsaTo.App.errortext = CardsLst.errorText;
            } else {
                ValsaTo.App.RootPg.SetRequestResult("OK");
            }
        }
        /// <summary>
        /// The follow-up to DoLoad. It hides the list, refreshes the page bindings so the count
        /// header and arrange controls match the new data, rebinds CardsLst, and shows the list
        /// again.
        /// </summary>
        public void DoLoadOk() {
            lstDatazone.IsVisible = false;
            Internal_DoRefreshControls();
            lstDatazone.ItemsSource = null;
            lstDatazone.ItemsSource = CardsLst;
            lstDatazone.IsVisible = true;
        }
        /// <summary>
        /// Passes PaySources and "0" to SourceItemClass.DoInputSourceWithoutPicker. The three out
        /// values are thrown away, and "OK" is reported whatever that call produced.
        /// </summary>
        private void DoLoadPaymentSource() {
            var cur = "";
            var curName = "";
            var ib = "";

            SourceItemClass.DoInputSourceWithoutPicker(PaySources, "0", out cur, out curName, out ib);

            ValsaTo.App.RootPg.SetRequestResult("OK");
        }
               
        private void DoShowDetails() {
            if (CardsLst._planning) return;
            if (cardItemSelected == null) return;

            var current = cardItemSelected;

            cardItemSelected = null;

            SlPopupWaitPage.IsVisible = true;
            Task.Delay(500);
            SlPopupWaitPage.IsVisible = false;
        }

        /// <summary>
        /// This is the work step for the details flow. It stops when a reorder plan is open or no
        /// card was picked, and otherwise just reports "OK".
        /// </summary>
        private void DoShowDetailsAsync() {
            if (CardsLst._planning) return;
            if (cardItemSelected == null) return;

            ValsaTo.App.RootPg.SetRequestResult("OK");
        }

        /// <summary>
        /// Uses up the selection by clearing cardItemSelected, so a later tap starts fresh, then
        /// shows the wait overlay for 500 ms.
        /// </summary>
        private async void DoShowDetailsAsyncOk() {
            if (cardItemSelected == null) return;

            var current = cardItemSelected;

            cardItemSelected = null;
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(500);
            SlPopupWaitPage.IsVisible = false;
        }

        /// <summary>
        /// The page removal is queued on the main thread instead of run at once, and happens only
        /// when the stack already holds 7 or more pages. This keeps repeated create flows from
        /// growing the stack without limit. CreateCardPage is pushed right after the removal is
        /// queued.
        /// </summary>
        private void DoCreateVirtualCard() {
            Device.BeginInvokeOnMainThread(() => {
                if (Navigation.NavigationStack.Count >= 7) {
                    Navigation.RemovePage(this);
                }
            });

            GC.Collect();

            var p = new ValsaTo.CreateCardPage();
            Navigation.PushAsync(p);
        }

        /// <summary>
        /// Flips the list mode, clears the list, and reloads through DoLoad/DoLoadOk, which read
        /// the new flag, then checks the session. It is async void, so OnShevronButton_TopRight
        /// releases isActive after its optional delay without waiting for this load.
        /// </summary>
        private async void DoSwitchClosed() {
            switchToClosedCards = !switchToClosedCards;
            lstDatazone.ItemsSource = null;

            await ValsaTo.App.RootPg.showWaitAsync2(DoLoad, DoLoadOk, null, SlPopupPage, SlPopupShadowPage);
            await ValsaTo.App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Enters reorder mode. CardsLst opens a plan and each item is flagged with _planning, then
        /// the page bindings are refreshed so Save/Cancel replace Arrange.
        /// </summary>
        public async void OnArrangeCards_Begin(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            lstDatazone.ItemsSource = null;

            lstDatazone.IsVisible = false;
            CardsLst.OpenCardsPlan();

            for(int i = 0; i< CardsLst.Count; i++) {
                CardsLst[i]._planning = true;
            }

            Internal_DoRefreshControls();

            // The list is detached from its stack, rebound and added back, so its rows are laid
            // out again with the planning flags set. The hint message follows.
            StackLayoutListCard.Children.Clear();

            lstDatazone.ItemsSource = CardsLst;

            lstDatazone.IsVisible = true;
            StackLayoutListCard.Children.Add(lstDatazone);

            ValsaTo.App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("ReorderCardsHint"), LocalesClass.GetMessage("ReorderCards"), DalroNo.LocalesClass.GetMessage("OK"), "", null,
                SlPopupPage, SlPopupShadowPage
            );

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /// <summary>
        /// Leaves reorder mode without saving. The plan is cancelled and the bindings refreshed,
        /// then the list is reloaded through DoLoad/DoLoadOk, so it shows the stored order again.
        /// </summary>
        public async void OnArrangeCards_Cancel(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            CardsLst.CancelCardsPlan();
            Internal_DoRefreshControls();

            lstDatazone.ItemsSource = null;

            await ValsaTo.App.RootPg.showWaitAsync2(DoLoad, DoLoadOk, null, SlPopupPage, SlPopupShadowPage);
            await ValsaTo.App.RootPg.ReturnToLoginPageIfSessionEnded();

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /// <summary>
        /// SaveCardsPlan runs as the work step with no follow-up callback. Only the page bindings
        /// are refreshed afterwards; the list source is not reset here.
        /// </summary>
        public async void OnArrangeCards_Save(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            await ValsaTo.App.RootPg.showWaitAsync2(CardsLst.SaveCardsPlan, null, null, SlPopupPage, SlPopupShadowPage);
            Internal_DoRefreshControls();

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        public async void OnArrangeCards_MoveUp(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            // The up/down recognizers bind "." and not "_currnum", so the parameter is the row's
            // CardItemClass itself and needs no index lookup.
            var param = (CardItemClass)((sender as Label).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;

            // The offset -1 moves the item one place up. When ChangeCardsPlan returns false, the
            // reorder hint is shown with message type 1.
            if (!CardsLst.ChangeCardsPlan(param, -1))
                ValsaTo.App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("ReorderCardsHint"), LocalesClass.GetMessage("ReorderCards"), DalroNo.LocalesClass.GetMessage("OK"), "", null,
                    SlPopupPage, SlPopupShadowPage
                );

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        public async void OnArrangeCards_MoveDown(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            var param = (CardItemClass)((sender as Label).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;

            // The offset +1 moves the item one place down. The failure handling matches MoveUp.
            if (!CardsLst.ChangeCardsPlan(param, 1))
                ValsaTo.App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("ReorderCardsHint"), LocalesClass.GetMessage("ReorderCards"), DalroNo.LocalesClass.GetMessage("OK"), "", null,
                    SlPopupPage, SlPopupShadowPage
                );

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /// <summary>
        /// The menu is hidden first. OnFloatMenuHideClicked has no guard, so calling it while
        /// isActive is set still works.
        /// </summary>
        public async void OnShevronButton_TopLeft(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;
            OnFloatMenuHideClicked(null, null);

            DoCreateVirtualCard();

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }
        public async void OnShevronButton_TopMiddle(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;
            OnFloatMenuHideClicked(null, null);

            // The request page is built and loaded under the wait overlay before it is pushed, so
            // it opens with its data already fetched.
            var pageWRequest = new ValsaTo.RequestPage();
            pageWRequest.SetTypeRequest("card");

            await ValsaTo.App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, SlPopupPage, SlPopupShadowPage);

            // The guard is released before navigating. A non-empty App.errortext after the request
            // load goes to ReturnToLoginPageIfSessionEnded instead of opening the request page.
            isActive = false;

            if (ValsaTo.App.errortext != "") {
                await ValsaTo.App.RootPg.ReturnToLoginPageIfSessionEnded();
            } else await Navigation.PushAsync(pageWRequest);
        }
        /// <summary>
        /// DoSwitchClosed is async void and is not awaited here, so the guard waits only for the
        /// optional delay, not for the reload.
        /// </summary>
        public async void OnShevronButton_TopRight(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;
            OnFloatMenuHideClicked(null, null);

            DoSwitchClosed();

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }
        private async void OnPendingDevelopment(object sender, EventArgs e) {
            await DisplayAlert("DEBUG", "Development pending action", "Dismiss");
        }

        /// <summary>
        /// Clearing SelectedItem on every tap stops a second tap on the same row from being ignored
        /// as an unchanged selection.
        /// </summary>
        private void OnListItemTapped(object sender, ItemTappedEventArgs e) {
            if (sender != null) (sender as ListView).SelectedItem = null;
        }
        private void OnListItemSelected(object sender, SelectedItemChangedEventArgs e) {
            // don't do anything if we just de-selected the row
            if (e.SelectedItem == null) return;

            // Setting SelectedItem to null raises ItemSelected again with a null item, and the
            // check above ends that second call.
            if ((sender != null)) (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// The details flow for a row. The label's parameter is the row index, and a value that
        /// does not parse releases the guard and returns.
        /// </summary>
        public async void OnBtnCardImageSelected(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            // The parameter comes from "_currnum" and is parsed from its string form. For example,
            // "2" selects CardsLst[2].
            var param = ((sender as Label).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;
            var num = 0;
            if (!Int32.TryParse(param.ToString(), out num)) {
                isActive = false;
                return;
            }

            cardItemSelected = CardsLst[num];

            // The details flow runs only outside reorder mode. In reorder mode, the tap just
            // records cardItemSelected.
            if (!CardsLst._planning) {              
                await ValsaTo.App.RootPg.showWaitAsync2(DoShowDetailsAsync, DoShowDetailsAsyncOk, null, SlPopupPage, SlPopupShadowPage);
            }

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;

            await ValsaTo.App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Opens the close flow for the tapped card. The selected card is passed to
        /// CloseAccountPage, and PrepareDataToClose runs before the push. The static wait overlay
        /// stays up until the push completes. The 100 ms delays hand control back to the UI around
        /// the overlay changes.
        /// </summary>
        public async void OnBtnCardCloseSelected(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            var param = ((sender as Label).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;
            var num = 0;
            if (!Int32.TryParse(param.ToString(), out num)) {
                isActive = false;
                return;
            }

            cardItemSelected = CardsLst[num];

            // In reorder mode, the close icon does nothing beyond setting cardItemSelected.
            if (!CardsLst._planning) {
                ShowStaticWaitPage();
                await Task.Delay(100);

                ValsaTo.CloseAccountPage p = new ValsaTo.CloseAccountPage();
                p.cardItemSelected = cardItemSelected;
                p.PrepareDataToClose();
                await Navigation.PushAsync(p);

                ClearStaticWaitPage();
                await Task.Delay(100);
            }

            if (ValsaTo.App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;

            await ValsaTo.App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// While another action holds the guard, the spinner is stopped at once so the pull gesture
        /// does not stay stuck. Otherwise the list is reloaded and rebound, and the guard is
        /// released before the session check.
        /// </summary>
        public async void OnListRefresh(object sender, EventArgs e) {
            if (isActive) {
                (sender as ListView).IsRefreshing = false;
                return;
            }

            isActive = true;
            lstDatazone.ItemsSource = null;
            await ValsaTo.App.RootPg.showWaitAsync2(DoLoad, DoLoadOk, null, SlPopupPage, SlPopupShadowPage);
            (sender as ListView).IsRefreshing = false;
            lstDatazone.ItemsSource = CardsLst;
            isActive = false;

            await ValsaTo.App.RootPg.ReturnToLoginPageIfSessionEnded();
        }
        /// <summary>
        /// The guard is set and not cleared, so no later guarded action can run while the page is
        /// being removed.
        /// </summary>
        public void OnReturnClicked(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            Navigation.RemovePage(this);
        }
        /// <summary>
        /// The guard only brackets the popup call, because setMenuPopupPage is not awaited.
        /// </summary>
        public void OnMainMenuClicked(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            ValsaTo.App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                       
            isActive = false;
        }        

        /// <summary>
        /// Running events record the first nonzero TotalX as initialX and each later one as finalX.
        /// On Completed, a smaller finalX means the finger moved left and opens the menu. For
        /// example, readings of -10 and then -120 give -10 &gt; -120, so the menu opens. Both
        /// values are reset after each gesture.
        /// </summary>
        private void OnSwipeRightToLeft(object sender, PanUpdatedEventArgs e) {
            if (isActive)
                return;
            isActive = true;

            switch (e.StatusType) {
                case GestureStatus.Started: {
                        initialX = finalX = 0;
                        break;
                    }
                case GestureStatus.Running: {
                        if (initialX == 0) initialX = e.TotalX; else finalX = e.TotalX;
                        break;
                    }
                case GestureStatus.Completed: {
                        if (initialX > finalX) ValsaTo.App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                        initialX = finalX = 0;
                        break;
                    }
            }
            isActive = false;
        }
        /// <summary>
        /// Swaps the round button for the full menu. OnFloatMenuHideClicked reverses the swap.
        /// </summary>
        public void OnFloatMenuShowClicked(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            SlFloatButton.IsVisible = false;
            SlFloatButtonMenu.IsVisible = true;

            isActive = false;
        }
        public void OnFloatMenuHideClicked(object sender, EventArgs e) {
            SlFloatButtonMenu.IsVisible = false;
            SlFloatButton.IsVisible = true;
        }
        /// <summary>
        /// Same index lookup as the other row handlers. The unblock flow is skipped while a reorder
        /// plan is open.
        /// </summary>
        public void OnBtnCardUnblocked(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            var param = ((sender as Label).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;
            var num = 0;
            if (!Int32.TryParse(param.ToString(), out num)) {
                isActive = false;
                return;
            }

            cardItemSelected = CardsLst[num];

            if (!CardsLst._planning) {
                Do_UnBlock();
            }

            isActive = false;
        }
        /// <summary>
        /// Same index lookup. Do_Perevip is async void and not awaited, so isActive is cleared
        /// before its page is pushed.
        /// </summary>
        public void OnBtnCardPerevip(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            var param = ((sender as Label).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;
            var num = 0;
            if (!Int32.TryParse(param.ToString(), out num)) {
                isActive = false;
                return;
            }

            cardItemSelected = CardsLst[num];

            if (!CardsLst._planning) {
                Do_Perevip();
            }

            isActive = false;
        }
        /// <summary>
        /// Opens a PrintPDF page for the tapped card, using the template name given here. Unlike
        /// the close, unblock and Perevip handlers, this one does not check _planning.
        /// </summary>
        public async void OnBtnCardClosePrint(object sender, EventArgs e) {
            if (isActive) return;
            isActive = true;

            var param = ((sender as Label).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;
            var num = 0;
            if (!Int32.TryParse(param.ToString(), out num)) {
                isActive = false;
                return;
            }

            cardItemSelected = CardsLst[num];

            var p = new ValsaTo.PrintPDF("photopdfmailCardAgreementClose");
            p.SetCardItem(cardItemSelected);

            await Navigation.PushAsync(p);
            isActive = false;
        }
        /// <summary>
        /// Shows the wait overlay and waits 300 ms. It then builds PerevipCardPage with the
        /// selected card and pushes it, and hides the overlay once the push completes.
        /// </summary>
        public async void Do_Perevip() {
            if (cardItemSelected == null) return;

            ShowStaticWaitPage();
            await Task.Delay(300);

            GC.Collect();

            var p = new ValsaTo.PerevipCardPage();
            p.SetCardData(cardItemSelected);

            await Navigation.PushAsync(p);

            ClearStaticWaitPage();
        }

        /// <summary>
        /// Cards whose availiable_unblock is false get a "MsgOperationProhibited" error popup
        /// instead of navigation. The rest follows the same overlay, delay and push sequence as
        /// Do_Perevip, using UnblockCardPage.
        /// </summary>
        public async void Do_UnBlock() {
            if (cardItemSelected == null) return;

            if (!cardItemSelected.availiable_unblock) {
                ValsaTo.App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("MsgOperationProhibited"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null,
                    SlPopupPage, SlPopupShadowPage);
                return;
            }

            ShowStaticWaitPage();
            await Task.Delay(300);

            GC.Collect();

            var p = new ValsaTo.UnblockCardPage();
            p.SetCardData(cardItemSelected);

            await Navigation.PushAsync(p);

            ClearStaticWaitPage();

        }

        /// <summary>
        /// Shows SlPopupWaitPage, the overlay layer that holds WpViewAfter. ClearStaticWaitPage
        /// hides it again.
        /// </summary>
        public void ShowStaticWaitPage() {
            SlPopupWaitPage.IsVisible = true;
        }

        public void ClearStaticWaitPage() {
            SlPopupWaitPage.IsVisible = false;
        }

        /// <summary>
        /// The row cell. Its grid has four proportional rows plus a fixed 5-unit bottom row, and
        /// five columns sized 20/30/20/15/15. Icons sit at the sides and text fills columns 1–3;
        /// every value comes from bindings on the item.
        /// </summary>
        public class lstDatazoneCell : ViewCell {
            public Grid grView;
            StackLayout slView;
            public Label lbEmblem;
            public Label lbClose;
            public Label lbNumber;
            public Label lbCurrency;
            public Label lbFormatAmount;
            public Label lbIban;
            public Label lbName;
            public Label lbPerevip;
            public Label lbUnblock;
            public Label lbPrintClose;
            public StackLayout slOrder;
            public Label lbUp;
            public Label lbDown;
            
            public lstDatazoneCell() : base() {
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                    "25*,25*,25*,25*,5",
                    "20*,30*,20*,15*,15*", null, null) as Grid;

                // slView spans rows 0–3 and all five columns as the row's background. The fixed
                // bottom row stays outside it and acts as a gap between rows.
                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background");
                lbEmblem = CreatorClass.CreatorLabel(new Label() { Text = "\uf09d" }, "VFE,HFE,VTC,HTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle");
                lbClose = CreatorClass.CreatorLabel(new Label() { Text = "\uf410" }, "VFE,HFE,VTC,HTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle");
                lbNumber = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,LBT", "CentralPanel_Text", "60", null, "number_formattedstr");
                lbCurrency = CreatorClass.CreatorLabel(new Label() { WidthRequest = PrgConstants.GetRealWidthSize("180"), Margin = new Thickness(0, 0, 10, 0) }, "HS,HTS,VTE,FB,LBN", "CentralPanel_Text", "60", null, "curriso");
                lbFormatAmount = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB,LBN", "CentralPanel_Text", "60", null, "availamount_FS");
                lbIban = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,LBT", "CentralPanel_Text", "46", null, "iban");
                lbName = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,LBT", "CentralPanel_Text", "56", null, "name");
                lbPerevip = CreatorClass.CreatorLabel(new Label() { Text = "\uf364", Margin = new Thickness(0, 0, 0, 0) }, "VFE,HFE,HTC,VTC,HTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle");
                lbUnblock = CreatorClass.CreatorLabel(new Label() { Text = "\uf13e", Margin = new Thickness(0, 0, 0, 0), Padding = 0 }, "VFE,HFE,HTC,VTC,HTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle");
                lbPrintClose = CreatorClass.CreatorLabel(new Label() { Text = "\uf02f", Margin = new Thickness(0, 0, 0, 0), Padding = 0 }, "VFE,HFE,HTC,VTC,HTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle");

                slOrder = CreatorClass.CreatorStack(new StackLayout() {  Padding = 0, Margin = new Thickness(0, 0, 0, 15) }, "HFE,VFE", "List_Background");
                lbUp = CreatorClass.CreatorLabel(new Label() {  }, "HFE,VFE,HTC,VTS,FB,LBN", "CentralPanel_Text", "90", "FA.Light.LabelStyle", null, "\uf139");
                lbDown = CreatorClass.CreatorLabel(new Label() {  }, "HFE,VFE,HTC,VTС,FB,LBN", "CentralPanel_Text", "90", "FA.Light.LabelStyle", null, "\uf13a");

                // The reorder arrows get a fixed 20×20 size request.
                lbUp.WidthRequest = 20;
                lbUp.HeightRequest = 20;

                lbDown.WidthRequest = 20;
                lbDown.HeightRequest = 20;

                // The arrows show only when the item's planning_card binding is true. They share
                // column 4 with the unblock and print-close icons.
                lbUp.SetBinding(IsVisibleProperty, "planning_card");
                lbDown.SetBinding(IsVisibleProperty, "planning_card");

                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 4);
                Grid.SetColumnSpan(slView, 5);

                // In column 0, the card icon fills the top two rows and the close icon, when its
                // binding allows, fills the bottom two.
                grView.Children.Add(lbEmblem, 0, 0);
                Grid.SetRowSpan(lbEmblem, 2);

                lbClose.SetBinding(IsVisibleProperty, "cardforclose_isvisible");
                grView.Children.Add(lbClose, 0, 2);
                Grid.SetRowSpan(lbClose, 2);

                grView.Children.Add(lbNumber, 1, 0);
                Grid.SetColumnSpan(lbNumber, 3);

                lbFormatAmount.SetBinding(IsVisibleProperty, "financyaldata_isvisible");
                // Currency and amount share one horizontal stack in row 1. The amount is hidden
                // when financyaldata_isvisible is false.
                grView.Children.Add(CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 } .Add(lbCurrency).Add(lbFormatAmount), "OH,HFE"), 1, 1);
                // The stack has no field, so it is reached as the last child just added to grView.
                Grid.SetColumnSpan(grView.Children[grView.Children.Count-1], 3);

                grView.Children.Add(lbIban, 1, 2);
                Grid.SetColumnSpan(lbIban, 3);

                grView.Children.Add(lbName, 1, 3);
                Grid.SetColumnSpan(lbName, 3);

                lbPerevip.SetBinding(IsVisibleProperty, "cardforperevip_isvisible");
                // The Perevip icon sits in column 3 of the top two rows, inside the span of the
                // text labels that cover columns 1–3.
                grView.Children.Add(lbPerevip, 3, 0);
                Grid.SetRowSpan(lbPerevip, 2);

                lbUnblock.SetBinding(IsVisibleProperty, "is_unblockbutton_visible");
                grView.Children.Add(lbUnblock, 4, 0);
                Grid.SetRowSpan(lbUnblock, 2);

                lbPrintClose.SetBinding(IsVisibleProperty, "closerb24");
                // Column 4 holds unblock over print-close, in the same cells as the up/down
                // arrows. The visibility bindings decide which icons appear.
                grView.Children.Add(lbPrintClose, 4, 2);
                Grid.SetRowSpan(lbPrintClose, 2);

                grView.Children.Add(lbUp, 4, 0);
                Grid.SetRowSpan(lbUp, 2);

                grView.Children.Add(lbDown, 4, 2);
                Grid.SetRowSpan(lbDown, 2);

                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;                
            }
        }
    }
}
