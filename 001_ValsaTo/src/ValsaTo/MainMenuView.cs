/*
 * Builds the main menu screen: a grid with an emblem row, a scrolling list of menu entries and
 * three overlay stacks that cover the whole grid. The constructor assembles the layout, fills the
 * bound collection through DoSwitchToMainMenu, and only then fills the overlays through
 * SetPopupData. Taps on the two emblem labels, tap gestures on a cell's labels and list selections
 * all end in App.RootPg.SetMenuActionItem with a command string, handing over the popup and wait
 * stacks. The isActive flag is shared by these handlers, so while one action and its optional
 * delay are running, any other tap or selection is ignored. Swiping left or right on a cell calls
 * App.RootPg.clearPopupPage instead.
 */
using System;
using System.Collections.ObjectModel;
using DalroNo;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace ValsaTo
{
	public class MainMenuView : ContentView
	{
        /// <summary>
        /// Bound as the ListView's ItemsSource, so clearing and refilling it in DoSwitchToMainMenu
        /// updates the visible list with no rebinding.
        /// </summary>
        public ObservableCollection<MainMenuItemClass> menuItemCollection;
        public MainMenuItemClass item;

        /// <summary>
        /// Re-entry guard shared by OnButMainMenuClicked and OnItemSelected. It is set before the
        /// menu action and cleared after it and any wait delay, so one path also blocks the other.
        /// </summary>
        public bool isActive;
        public int numPage;
        public bool notStartPage;

        /// <summary>
        /// These popup views are created and attached in SetPopupData. WpViewAfter goes into the
        /// wait overlay, and the other four go into the popup overlay.
        /// </summary>
        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private WaitPageView WpViewAfter;

        public StackLayout slCurrMenuPage;
        public Grid StGrMain;
        public Grid StGrEmblem;
        Image imgEmblemMenu;
        Label leftEmblem;
        Label rightEmblem;
        ListView lstMenuItems;

        /// <summary>
        /// Overlay stacks placed over every row of StGrMain. Their contents come from SetPopupData,
        /// and they are passed to SetMenuActionItem on each menu action.
        /// </summary>
        StackLayout SlPopupWaitPage;
        StackLayout SlPopupShadowPage;
        StackLayout SlPopupPage;

        public MainMenuView ()
		{
            menuItemCollection = new ObservableCollection<MainMenuItemClass>();
            numPage = 1;

            // Three star rows share the height 23:75:2, holding the emblem grid, the list, and an
            // empty strip. There is one column.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), null, "23*,75*,2*", "*");
            // Seven columns: fixed 20-unit gutters at 0, 2, 4 and 6, and star columns 1, 3 and 5
            // that split the rest 15:70:15. For a width of 480, 80 goes to gutters and the
            // remaining 400 gives 60, 280 and 60.
            StGrEmblem = CreatorClass.CreatorGrid(new Grid(), null, "65*,20*,15*", "20,15*,20,70*,20,15*,20");
            imgEmblemMenu = new Image()
            {
                WidthRequest = 230,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                IsOpaque = true,
            };

            // With RecycleElement, cell instances are reused for different items. Any per-item
            // data must come through bindings, not from values fixed when the cell is built.
            lstMenuItems = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "150");
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // Both emblem labels pass OnButMainMenuClicked with a command string ("main*" or
            // "message*"), so they use the same guarded path as menu cells.
            leftEmblem = CreatorClass.CreatorLabel(new Label { Text = "\uF015" },
                "VFE,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", null, null, "main*", OnButMainMenuClicked);
            rightEmblem = CreatorClass.CreatorLabel(new Label { Text = "\uF0E0" },
                "VFE,HTC,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", null, null, "message*", OnButMainMenuClicked);

            StGrMain.VerticalOptions = LayoutOptions.FillAndExpand;
            // The 20-high spacers above and below give the grid a fixed margin, while the grid
            // itself fills the remaining height.
            Content = CreatorClass.CreatorStack(
            new StackLayout
            {
                Children =
                {
                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 20 }, "OH"),
                    StGrMain,
                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 20 }, "OH")
                }
            }, "HFE,VFE", "List_Background");

            // Runs once for each cell the ListView creates, not for each item. The gestures set up
            // here stay with the cell while it is recycled.
            lstMenuItems.ItemTemplate = new DataTemplate(() =>
            {
                var listCell = new lstMenuCell();
                var OnButMainMenuClickedGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                };
                OnButMainMenuClickedGesture.Tapped += OnButMainMenuClicked;
                OnButMainMenuClickedGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "todo");

                var OnMainMenuCloseLeftGesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
                OnMainMenuCloseLeftGesture.Swiped += OnMainMenuClose;

                var OnMainMenuCloseRightGesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
                OnMainMenuCloseRightGesture.Swiped += OnMainMenuClose;

                // One instance of each recognizer is shared by all three labels. A tap on the
                // icon, the text or the arrow sends the same command, and a swipe on any of them
                // closes popups.
                listCell.lbMenuIcon.GestureRecognizers.Add(OnButMainMenuClickedGesture);
                listCell.lbMenuIcon.GestureRecognizers.Add(OnMainMenuCloseLeftGesture);
                listCell.lbMenuIcon.GestureRecognizers.Add(OnMainMenuCloseRightGesture);

                listCell.lbMenuText.GestureRecognizers.Add(OnButMainMenuClickedGesture);
                listCell.lbMenuText.GestureRecognizers.Add(OnMainMenuCloseLeftGesture);
                listCell.lbMenuText.GestureRecognizers.Add(OnMainMenuCloseRightGesture);

                listCell.lbMenuArrow.GestureRecognizers.Add(OnButMainMenuClickedGesture);
                listCell.lbMenuArrow.GestureRecognizers.Add(OnMainMenuCloseLeftGesture);
                listCell.lbMenuArrow.GestureRecognizers.Add(OnMainMenuCloseRightGesture);

                // The background stack gets only the swipe gestures. A tap on the gutters has no
                // tap gesture of its own and is left to the ListView's ItemTapped/ItemSelected
                // handling.
                listCell.slView.GestureRecognizers.Add(OnMainMenuCloseLeftGesture);
                listCell.slView.GestureRecognizers.Add(OnMainMenuCloseRightGesture);
                return listCell;
            });

            // ItemTapped clears the selection so the same row can raise ItemSelected again the
            // next time.
            lstMenuItems.ItemTapped += OnItemTapped;
            lstMenuItems.ItemSelected += OnItemSelected;

            // Children.Add takes the column and then the row. Both emblem labels sit in row 1, in
            // star columns 1 and 5, and the image spans all seven columns of row 0.
            StGrMain.Children.Add(StGrEmblem, 0, 0);
            StGrEmblem.Children.Add(imgEmblemMenu, 0, 0);
            Grid.SetColumnSpan(imgEmblemMenu, 7);
            StGrEmblem.Children.Add(leftEmblem, 1, 1);
            StGrEmblem.Children.Add(rightEmblem, 5, 1);
            StGrMain.Children.Add(lstMenuItems, 0, 1);

            // The overlays are added after the emblem and the list, so they are drawn above them.
            // The popup stack is added last and so lies on top of the wait and shadow stacks.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 3);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);

            imgEmblemMenu.Source = PrgConstants.GetMenuEmblem();
            lstMenuItems.ItemsSource = menuItemCollection;

            // The menu is filled before the overlays get their children. Both run during
            // construction, so the view is complete once the constructor returns.
            DoSwitchToMainMenu();
            SetPopupData();
        }

        /// <summary>
        /// Each call creates fresh views and appends them, so a second call adds another full set
        /// next to the first.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            WpViewAfter = new WaitPageView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);

            SlPopupWaitPage.Children.Add(WpViewAfter);
        }

        public void DoSwitchToMainMenu()
        {
            this.menuItemCollection.Clear();

            // my cards
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 0,
                todo = "cards",
                icon = "\uF09D",
                title = LocalesClass.GetMessageUpperStart("MyCard"),
                subtitle = LocalesClass.GetMessage("MyCardExt"),
            });

            // deposits
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 1,
                todo = "deposits",
                icon = "\uF51E",
                title = LocalesClass.GetMessageUpperStart("MyDeposit"),
                subtitle = LocalesClass.GetMessage("MyDepositExt"),
            });

            // my accounts
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 2,
                todo = "accounts",
                icon = "\uF555",
                title = LocalesClass.GetMessageUpperStart("MyAccount"),
                subtitle = LocalesClass.GetMessage("MyAccountExt"),
            });

            // transfer currency
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 3,
                todo = "transfercurrency",
                icon = "\uF53D",
                title = LocalesClass.GetMessageUpperStart("TransferCurrencyExchange"),
                subtitle = LocalesClass.GetMessage("MyTransferCurrencyExt"),
            });

            // quick transfers
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 4,
                todo = "transfer",
                icon = "\uF021",
                title = LocalesClass.GetMessageUpperStart("BtnQuickTransfer"),
                subtitle = LocalesClass.GetMessage("MyTransferExt"),
            });

            // mobile payment
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 5,
                todo = "mobile",
                icon = "\uF3CD",
                title = LocalesClass.GetMessageUpperStart("MyMobilePayment"),
                subtitle = LocalesClass.GetMessage("MyMobilePayment"),
            });

            // payment requisites
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 6,
                todo = "payments",
                icon = "\uF53A",
                title = LocalesClass.GetMessageUpperStart("PaymentAddressHeader"),
                subtitle = LocalesClass.GetMessage("MyPaymentExt"),
            });

            // payments schedule
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 7,
                todo = "schedule",
                icon = "\uF073",
                title = LocalesClass.GetMessageUpperStart("MySchedule"),
                subtitle = LocalesClass.GetMessage("MyScheduleExt"),
            });

            // safe regular payment
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 8,
                todo = "safe",
                icon = "\uF0A0",
                title = LocalesClass.GetMessageUpperStart("MySafe"),
                subtitle = LocalesClass.GetMessage("MySafeExt"),
            });

            // loans
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 9,
                todo = "credits",
                icon = "\uF4C0",
                title = LocalesClass.GetMessageUpperStart("MyCredit"),
                subtitle = LocalesClass.GetMessage("MyCreditExt"),
            });

            // e-docs
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 10,
                todo = "imagedoc",
                icon = "\uF030",
                title = LocalesClass.GetMessageUpperStart("MyImageDoc"),
                subtitle = LocalesClass.GetMessage("MyImageDocExt"),
            });

            // last ops
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 11,
                todo = "operations",
                icon = "\uF0D6",
                title = LocalesClass.GetMessage("PaymentLast"),
                subtitle = LocalesClass.GetMessage("PaymentLast"),
            });

            // archive ops
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 12,
                todo = "paymentsold",
                icon = "\uF570",
                title = LocalesClass.GetMessageUpperStart("PaymentOld"),
                subtitle = LocalesClass.GetMessage("PaymentOld"),
            });

            // debt
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 13,
                todo = "debt",
                icon = "\uF688",
                title = LocalesClass.GetMessageUpperStart("MyDebt"),
                subtitle = LocalesClass.GetMessage("MyDebtExt"),
            });

            // my statistics
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 14,
                todo = "statistic",
                icon = "\uF200",
                title = LocalesClass.GetMessageUpperStart("MyStatistic"),
                subtitle = LocalesClass.GetMessage("MyStatisticExt"),
            });

            // my divisions
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 15,
                todo = "division",
                icon = "\uF1AD",
                title = LocalesClass.GetMessageUpperStart("MyDivision"),
                subtitle = LocalesClass.GetMessage("MyDivisionExt"),
            });

            // my bank machines
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 16,
                todo = "bankomat",
                icon = "\uF788",
                title = LocalesClass.GetMessageUpperStart("MyBankomat"),
                subtitle = LocalesClass.GetMessage("MyBankomatExt"),
            });

            // discover our world
            menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 17,
                todo = "discover",
                icon = "\uF1EA",
                title = LocalesClass.GetMessageUpperStart("MyDiscover"),
                subtitle = LocalesClass.GetMessage("MyDiscoverExt"),
            });
        }

        /// <summary>
        /// Sequence: leave at once if another action is running, claim the flag, run the action for
        /// the sender's command parameter, optionally wait ConfigClass.waitAfterPush, then release
        /// the flag. A second tap during the await is dropped.
        /// </summary>
        public async void OnButMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            else
            {
                isActive = true;
            }
            App.RootPg.SetMenuActionItem(CommUtilsClass.GetCommandParameter(sender), true, true, SlPopupPage, SlPopupWaitPage);

            //Wait a little to avoid miss clicks when animation is being executed
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// ItemSelected fires only when the selection changes. Resetting it to null makes tapping
        /// the same row again count as a new selection.
        /// </summary>
        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Clearing SelectedItem inside this handler raises ItemSelected again with a null item.
        /// That nested call returns at the isActive check, because the flag is already set.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isActive)
            {
                return;
            }

            // A null item, as when the selection is cleared, skips the action, but the flag is
            // still set and then reset below.
            var item = e.SelectedItem as MainMenuItemClass;
            isActive = true;
            if (item != null)
            {
                // Forces a garbage collection before the navigation action starts.
                GC.Collect();
                this.lstMenuItems.SelectedItem = null;

                App.RootPg.SetMenuActionItem(item.todo, true, true, SlPopupPage, SlPopupWaitPage);

                //Wait a little to avoid miss clicks when animation is being executed
                if (App.RootPg.IsWaitAfterPush)
                {
                    await Task.Delay(ConfigClass.waitAfterPush);
                }
            }
            isActive = false;
        }

        /// <summary>
        /// Wired to the left and right swipe recognizers on every cell, so a horizontal swipe
        /// clears the popup page instead of running a menu action.
        /// </summary>
        public void OnMainMenuClose(object sender, EventArgs e)
        {
            App.RootPg.clearPopupPage();
        }

        // ячейка главного меню
        public class lstMenuCell : ViewCell
        {
            /// <summary>
            /// Uses the same seven-column pattern as the emblem grid, so the icon and arrow columns
            /// of each row line up under the emblem labels.
            /// </summary>
            private Grid grView = CreatorClass.CreatorGrid(new Grid(), null, "*", "20,15*,20,70*,20,15*,20", null, null, false);
            public StandartListStack slView = new StandartListStack (null)
                {
                    BackgroundColor = Color.Transparent
                };    
            /// <summary>
            /// The icon and text labels receive the item property names icon and title. The arrow
            /// has fixed glyph text, so it looks the same on every row.
            /// </summary>
            public Label lbMenuIcon = CreatorClass.CreatorLabel (new Label(),
                    "HFE,VFE,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "icon"),
                lbMenuText = CreatorClass.CreatorLabel (new Label(), "HFE,VFE,VTC,HTS", "CentralPanel_Text", 
                    "60", null, "title"),
                lbMenuArrow = CreatorClass.CreatorLabel (
                    new Label { Text = "\uF054" }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "48", "FA.Light.LabelStyle", null);
            
            /// <summary>
            /// The background stack is added first and spans all seven columns, so the labels in
            /// columns 1, 3 and 5 are drawn over it.
            /// </summary>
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
