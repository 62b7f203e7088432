/*
 * Shows the client's deposits in a list and lets the user open one, see its details and start
 * follow-up actions on it. Most actions run through App.RootPg.showWaitAsync2, which is given a
 * work method that calls DepositClientClass or builds the next page, plus a companion method that
 * updates the UI or pushes that page. The work methods report their outcome through
 * App.RootPg.SetRequestResult or App.errortext. The shared pcurritem holds the deposit chosen in
 * the list, and the detail actions read it, while isArchive and vIsSchedule decide what DoDeposit
 * loads and what a selection does. The isActive flag keeps handlers from overlapping, and
 * SetAutoExtention keeps programmatic changes of the auto-extension switch from sending a request.
 */
using DalroNo;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValsaTo
{
    public class DepositPage : ContentPage
    {

        /// <summary>
        /// Backing collection of the list; DoDeposit hands this same instance to
        /// DepositClientClass.DepositLoad, and OnButDepositSelectedClicked indexes into it.
        /// </summary>
        public ObservableCollection<DepositItemClass> depositItemCollection = new ObservableCollection<DepositItemClass>();

        /// <summary>
        /// Deposit the user picked last; set by Handle_ItemSelected or OnButDepositSelectedClicked
        /// and read by DepositDetails and every add, return, statement, rename, print and extension
        /// action, so those must run only after a selection.
        /// </summary>
        public DepositItemClass pcurritem;
        public int selectedRec;
        public int detailsRow;
        public int vCountOper;

        /// <summary>
        /// Busy flag: nearly every handler returns at once while it is set, so a second tap during
        /// a request or page push is ignored. Each handler that sets it must clear it on all its
        /// paths.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// Chosen by the current and archive menu buttons before DoDeposit runs; it selects which
        /// deposits DepositLoad returns and hides the action buttons and switch in DepositDetails.
        /// </summary>
        public bool isArchive = false;
        /// <summary>
        /// Pan offsets captured by OnPanUpdated between gesture start and completion; they are
        /// reset to 0 at both ends of a gesture.
        /// </summary>
        private double initialX = 0;
        private double finalX = 0;
        private double initialY = 0;
        private double finalY = 0;

        /// <summary>
        /// 1 switches the page into the mode set by SetDepositScheduleAdd, where a tapped deposit
        /// opens the add page directly instead of the details panel.
        /// </summary>
        public int vIsSchedule = 0;

        public string selectAction;
        public ImageSource selectImg;
        public Uri selectURL;

        // Виджеты по статусу
        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;

        /// <summary>
        /// Expose the popup and shadow containers built in the constructor.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        public String vNewDepositName;
         /// <summary>
         /// Guard for the switch's Toggled handler: while false, OnSetAutoExtention ignores
         /// changes, so code can set IsToggled without sending a request.
         /// </summary>
         public Boolean SetAutoExtention = true;

        /// <summary>
        /// Pages built inside a wait-callback work method and pushed afterwards by the matching Ok
        /// method; they are set to null when App.errortext reports a failure.
        /// </summary>
        private DepositAddPage pageDepositAdd;
        private DepositReturnPage pageDepositReturn;
        private DepositCreatePage pageDepositCreate;
        private StatementPage pageDepositStatement;

        //Графические переменные страницы
        // СЛОЖНЫЕ ОБЪЕКТЫ
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;

        /// <summary>
        /// Seven-entry size list; the RowSpan of 7 used below for the overlays matches this count,
        /// so those overlays cover the whole grid.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,5*,80*,1*,1*,1*", "*");

        private StackLayout StackLayoutStartDeposit = CreatorClass.CreatorStack(new StackLayout { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background");
        public Label lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "70", null, null, "OperationHeader");
        /// <summary>
        /// RecycleElement reuses cells while scrolling, so lstDepositCell must not hold per-item
        /// state beyond what its template provides.
        /// </summary>
        private ListView lstDeposit = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "490", "ListInto_Background", true);
        public StackLayout slTimeExec;
        public Label lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, null, "OperationHeader");

        private StackLayout SlFloatButton;
        private StackLayout SlFloatButtonMenu;

        private StackLayout StackLayoutDepositDetail;
        private Label lblDetailDepositName = CreatorClass.CreatorLabel(new Label(), "HFE,VC,HTC,VTC,FB", "CentralPanel_Text", "68");
        private Label lblDetailDepositAmount = CreatorClass.CreatorLabel(new Label(), "VC,HTE,VTC,FB", "CentralPanel_Text", "62");
        private Label lblDetailDepositCurrency = CreatorClass.CreatorLabel(new Label(), "VE,HTS,VTE,FB", "CentralPanel_Text", "56");
        private Label lblDetailDepositConditionExt = CreatorClass.CreatorLabel(new Label(), "HFE,VC,HTC", "CentralPanel_Text", "50");
        private Label lblDetailDepositDocNum = CreatorClass.CreatorLabel(new Label(), "HFE,VC,HTC,VTC,FB", "CentralPanel_Text", "52");

        /// <summary>
        /// Colors come from PrgConstants keys. Its Toggled event goes to OnSetAutoExtention.
        /// </summary>
        public Switch swAutyoExtend = new Switch
        {
            ThumbColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive")),
            OnColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconInfo"))
        };
        private StandartButtonBottom SlBottomButton;

        // Виджеты для попапа
        private StandartMainPageSlPopWait SlPopupWaitPage;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;
        /// <summary>
        /// Builds the popup containers first, because the grid placement below and SetPopupData
        /// both use them. It then assembles the list, the floating buttons, the detail panel and
        /// the grid layers, and finally binds the collection.
        /// </summary>
        public DepositPage()
        {
            //Попап
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // Запрет на показ родного Navigation Bar
            NavigationPage.SetHasNavigationBar(this, false);

            Content = CreatorClass.CreatorStack(new StackLayout
            {
                Children = {
                   StSlEmptyHaeder,
                   StGrMain
                }
            }, "HFE,VFE", "ListInto_Background");

            // Back and main-menu handlers are wired here; the middle handler slot is left null.
            StSlNavigatePanel = new StandartNavigateTopPanel(
                                      LocalesClass.GetMessage("DepositCurrent"),
                                      new EventHandler(OnButRetClicked),
                                      null,
                                      new EventHandler(OnButRetMainMenuClicked));

            // Every row is built by lstDepositCell.
            lstDeposit.ItemTemplate = new DataTemplate(() => new lstDepositCell());

            // Tapping clears the selection, while ItemSelected does the work; Refreshing is the
            // list's pull-to-refresh.
            lstDeposit.ItemTapped += Handle_ItemTapped;
            lstDeposit.ItemSelected += Handle_ItemSelected;
            lstDeposit.Refreshing += OnListDepositRefresh;

            StackLayoutStartDeposit.Children.Add(lstDeposit);

            // The same recognizer instance is attached to the list layout here and to the detail
            // panel further down, so a left swipe on either opens the main menu.
            var mSwypeMainScreen2 = new PanGestureRecognizer();
            mSwypeMainScreen2.PanUpdated += OnPanUpdated;
            StackLayoutStartDeposit.GestureRecognizers.Add(mSwypeMainScreen2);

            // Флоат кнопка вызова окна
            SlFloatButton = CreatorClass.CreatorStack(new StackLayout {
                Margin = 0,
                Padding = new Thickness(0, 0, 20, 30),
                Spacing = 0,
                Children = {
                    new StandartRoundButton("\uF067", "90", "FA.Solid.LabelStyle",
                       new EventHandler(OnFloatMenuShowClicked))
                }}, "HEE,VEE");

            // Окно флоат кнопок создания
            SlFloatButtonMenu = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(20, 50, 20, 50),
                Margin = 0,
                Spacing = 0,
                IsVisible = false,
                Children = { new StackLayout { HeightRequest = 10 },
                              new StandartActiveButton("DepositAdd", "60", new EventHandler(OnButCreateDepositClicked), null, null, null, null, "outMenu"),
                              new StackLayout { HeightRequest = 10 },
                              new StandartActiveButton("DepositCurrent", "60", new EventHandler(OnButCurrentDepositClicked), null, null, null, null, "outMenu"),
                              new StackLayout { HeightRequest = 10 },
                              new StandartActiveButton("DepositRequest", "60", new EventHandler(OnButRequestDepositClicked), null, null, null, null, "outMenu"),
                              new StackLayout { HeightRequest = 10 },
                              new StandartActiveButton("DepositArchive", "60", new EventHandler(OnButArchiveDepositClicked), null, null, null, null, "outMenu"),
                              new StackLayout { HeightRequest = 10 },
                              CreatorClass.CreatorStack(new StackLayout {
                                  Margin = 0,
                                  Padding = new Thickness(0, 0, 10, 0),
                                  Spacing = 0,
                                  Children = {
                                      new StandartRoundButton("\uF00D", "90", "FA.Solid.LabelStyle",
                                         new EventHandler(OnFloatMenuHideClicked), "outMenu"),
                                  }
                              }, "HEE")}
            }, "HFE,VFE", "Shadow_Background");

            // The five comma-separated keys are listed in the same order as the five handlers that
            // follow: add, statement, return, rename and print. The remaining handler slots are
            // null.
            SlBottomButton = new StandartButtonBottom("280", 5, "DepositMustAddNow,DepositMustReestsNow,DepositMustReturnNow,BtnRename,PrintDogData", "",
                              new EventHandler(OnButDepositCurrentAddClicked),
                              new EventHandler(OnButDepositCurrentReestrClicked),
                              new EventHandler(OnButDepositCurrentReturnClicked),
                              new EventHandler(OnButDepositRenameClicked),
                              new EventHandler(OnButDepositPrintClicked),
                              null, null, null, null, null, null, null, null, null, null, null, null, null,null,null,null,null,null); 

            // Attached after the switch's initial state is set, so only later changes reach
            // OnSetAutoExtention.
            swAutyoExtend.Toggled += OnSetAutoExtention;

            // Hidden until DepositDetails fills its labels and shows it;
            // OnButClosePaymentOnceClicked hides it again.
            StackLayoutDepositDetail = CreatorClass.CreatorStack(new StackLayout
            {
                IsVisible = false,
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children =
                {
                    new StandartScrollView {
                    Content = CreatorClass.CreatorStack(new StackLayout
                    {
                        Children =
                        {
                            new StackLayout { HeightRequest = 10 },

                            CreatorClass.CreatorStack(new StackLayout
                            {
                                Margin = new Thickness(10, 0, 10, 0),
                                Children =
                                {
                                    CreatorClass.CreatorMaterialStack(
                                        new StackLayout
                                        {
                                            Padding = 10,
                                            Children = {
                                                new StackLayout {
                                                    HeightRequest = 20
                                                },
                                                lblDetailDepositName,
                                                CreatorClass.CreatorStack( new StackLayout  {
                                                        Padding = new Thickness(20, 0, 0, 0),
                                                    Children = {
                                                     lblDetailDepositAmount,
                                                     lblDetailDepositCurrency
                                                    }
                                                }, "OH,HFE"),
                                                lblDetailDepositConditionExt,
                                                lblDetailDepositDocNum,

                                                CreatorClass.CreatorStack( new StackLayout  {
                                                    Children = {
                                                    CreatorClass.CreatorLabel(new Label(), "HEE,VC,HTC,VTC,FB", "CentralPanel_Text", "52", null, null, "DepositExtend"),
                                                     swAutyoExtend
                                                    }
                                                }, "OH,HFE"),
                                                new StackLayout {
                                                    HeightRequest = 20
                                                }
                                            }
                                        }, "List_Background", "HFE,VFE"),
                                  }
                                }, "HFE"),

                             CreatorClass.CreatorStack(new StackLayout(),  "VFE"),

                            SlBottomButton
                        }
                    }, "VFE")}
                }
            }, "HFE,VFE", "ListInto_Background");

            StackLayoutDepositDetail.GestureRecognizers.Add(mSwypeMainScreen2);

            // Holds lblTimeExec under a separator line; hidden initially.
            slTimeExec = CreatorClass.CreatorStack(new StackLayout
            {
                IsVisible = false,
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children =
                {
                    CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1),
                    lblTimeExec
                }
            }, "HFE,VS", "NavigatePanel_Background");

            // Children added later are drawn above earlier ones in a Xamarin.Forms Grid. That is
            // why the floating menu, the detail panel and the three popup layers come after the
            // list, with the popup layers last so they cover everything.
            StGrMain. Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(StackLayoutStartDeposit, 0, 3);
                Grid.SetRowSpan(StackLayoutStartDeposit, 2);
            StGrMain.Children.Add(SlFloatButton, 0, 3);
                Grid.SetRowSpan(SlFloatButton, 4);
            // Covers all rows so the open floating menu, with its shadow background, overlays the
            // whole page.
            StGrMain.Children.Add(SlFloatButtonMenu, 0, 0);
                Grid.SetRowSpan(SlFloatButtonMenu, 7);
            // Starts at row 1, leaving the navigation panel in row 0 visible above the details.
            StGrMain.Children.Add(StackLayoutDepositDetail, 0, 1);
                Grid.SetRowSpan(StackLayoutDepositDetail, 6);
            // Wait, shadow and message layers, each spanning all seven rows.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
                Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
                Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
                Grid.SetRowSpan(SlPopupPage, 7); 

            // Заполнение попапа
            SetPopupData();

            // Bound last; DoDepositOk and OnListDepositRefresh later detach and reattach this same
            // collection.
            lstDeposit.ItemsSource = depositItemCollection;
        }

        /// <summary>
        /// Creates the message views, puts five of them into the popup layer and the second wait
        /// view into the wait layer, and publishes the popup and shadow layers through SlPopExt and
        /// SlShadExt. It must run after the constructor has created those layers.
        /// </summary>
        public void SetPopupData()
        {
            // Добавление Попапа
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

            // Same instances as the private popup and shadow layers, not copies.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
            SlPopupWaitPage.Children.Add(WpViewAfter);
        }


        /// <summary>
        /// Back handling in priority order: an open popup is closed first, then an open detail
        /// panel, and only when neither is shown is the page removed from the navigation stack.
        /// </summary>
        public void OnButRetClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            // isActive is held only around the popup clearing call.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Delegates to OnButClosePaymentOnceClicked, which has its own isActive guard; that
            // guard passes because isActive was checked false above.
            if (StackLayoutDepositDetail.IsVisible)
            {
                OnButClosePaymentOnceClicked(sender, e);
            }
            else
            {
                // isActive stays set on this path.
                isActive = true;
                Navigation.RemovePage(this);
            }
        }

        /// <summary>
        /// Opens the app's main-menu popup over this page; unlike most handlers it does not check
        /// isActive first.
        /// </summary>
        public void OnButRetMainMenuClicked(Object sender, EventArgs e)
        {
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the hardware back press is handled, so the platform
        /// does not pop the page itself. The page's own back logic is queued on the main thread
        /// instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() => {
                OnButRetClicked(null, null);
            });

            return true;
        }

        /// <summary>
        /// Switches the list to current deposits. isArchive must be set before the wait call
        /// because DoDeposit reads it. The session check runs after isActive is cleared.
        /// </summary>
        public async void OnButCurrentDepositClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            // Clearing isArchive here makes the two isArchive-based flags below true, so the
            // related action buttons are shown in current mode.
            isArchive = false;
            StSlNavigatePanel.SetHeaderText(LocalesClass.GetMessageUpperStart("DepositCurrent"));

            SlBottomButton.setVisibleToLabel(1, !(isArchive), 0, false, 3, !(isArchive), 0, false, 0, false);
            SlFloatButton.IsVisible = true;

            // DoDeposit does the loading and DoDepositOk refreshes the count label and list; the
            // cast picks the WaitCallbackFunc form of the work method.
            await App.RootPg.showWaitAsync2((WaitCallbackFunc)DoDeposit, DoDepositOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();

        }

        /// <summary>
        /// Same flow as OnButCurrentDepositClicked, but with isArchive set to true, so DoDeposit
        /// loads archived deposits and the action buttons passed !isArchive are hidden.
        /// </summary>
        public async void OnButArchiveDepositClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            OnFloatMenuHideClicked(null, null);
            isArchive = true;
            StSlNavigatePanel.SetHeaderText(LocalesClass.GetMessageUpperStart("DepositArchive"));

            SlBottomButton.setVisibleToLabel(1, !(isArchive), 0, false, 3, !(isArchive), 0, false, 0, false);
            SlFloatButton.IsVisible = true;

            await App.RootPg.showWaitAsync2((WaitCallbackFunc)DoDeposit, DoDepositOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Clearing the selection lets the same row be tapped again, because ItemSelected fires
        /// only when the selection changes; the null selection this produces is filtered out by
        /// Handle_ItemSelected.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Reacts to a row selection. It records the item in pcurritem, then either starts the add
        /// flow in schedule mode or opens the details panel.
        /// </summary>
        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Выход, если что не так
            if (e.SelectedItem == null || isActive == true) return;

            // Read from the ListView rather than from e.SelectedItem; both hold the same object at
            // this point.
            pcurritem = (DepositItemClass)((ListView)sender).SelectedItem;

            // In schedule mode only deposits with isAdd allow an add. Any other deposit gets the
            // DepositCreateError10 message, and the details panel is not opened.
            if (vIsSchedule == 1)
            {
                if (pcurritem.isAdd ==  false) {
                    App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError10"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    return;
                }

                // StartAddDepositTo builds the add page for pcurritem and StartAddDepositToOk
                // pushes it.
                await App.RootPg.showWaitAsync2((WaitCallbackFunc)StartAddDepositTo, StartAddDepositToOk, null, SlPopupPage, SlPopupShadowPage);

                await App.RootPg.ReturnToLoginPageIfSessionEnded();
 
            } else 
            {
                DepositDetails();
            }

        }

        /// <summary>
        /// Selection by a tap gesture on a Grid. The row index is read from the CommandParameter of
        /// the Grid's first gesture recognizer. The sender must be a Grid with a
        /// TapGestureRecognizer first, or the casts throw.
        /// </summary>
        public async void OnButDepositSelectedClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            Grid sl = (Grid)sender;

                int vSelectIndex;
                // A parameter that is not an integer ends the handler with no selection. A parsed
                // index must lie within depositItemCollection: for example 2 picks the third
                // deposit, and an index past the end throws.
                if (Int32.TryParse(((TapGestureRecognizer)sl.GestureRecognizers[0]).CommandParameter.ToString(), out vSelectIndex))
                {
                    pcurritem = depositItemCollection[vSelectIndex];
                }
                else
                {
                    isActive = false;
                    return;
                }
            
            // Cleared before the branch below, so DepositDetails, which checks isActive, can still
            // run.
            isActive = false;

            if (vIsSchedule == 1)
            {

                if (pcurritem.isAdd == false)
                {
                    App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DepositCreateError10"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    return;
                }

                await App.RootPg.showWaitAsync2((WaitCallbackFunc)StartAddDepositTo, StartAddDepositToOk, null, SlPopupPage, SlPopupShadowPage);

                await App.RootPg.ReturnToLoginPageIfSessionEnded();

            }
            else
            {
                DepositDetails();
            }
        }

        /// <summary>
        /// Hides the floating menu, then builds DepositCreatePage inside the wait flow;
        /// StartCreateDepositToOk pushes it.
        /// </summary>
        public async void OnButCreateDepositClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            OnFloatMenuHideClicked(null, null);

            await App.RootPg.showWaitAsync2((WaitCallbackFunc)StartCreateDepositTo, StartCreateDepositToOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();

        }

        /// <summary>
        /// Builds a RequestPage for the deposit request type and lets the wait flow run its
        /// DoRequestLoad, with no Ok callback. The page is pushed only when App.errortext is empty
        /// afterwards; otherwise only the session check runs.
        /// </summary>
        public async void OnButRequestDepositClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            OnFloatMenuHideClicked(null, null);

            RequestPage pageWRequest = new RequestPage();
            pageWRequest.SetTypeRequest("deposit");

            await App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            if (App.errortext != "")
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else
            {
                await this.Navigation.PushAsync(pageWRequest);
            }

        }

        /// <summary>
        /// Add action from the details panel. Unlike the menu handlers, isActive is cleared only
        /// after the session check.
        /// </summary>
        public async void OnButDepositCurrentAddClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            await App.RootPg.showWaitAsync2((WaitCallbackFunc)StartAddDepositTo, StartAddDepositToOk, null, SlPopupPage, SlPopupShadowPage);

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
            isActive = false;


        }

        /// <summary>
        /// Statement action: DoDepositStatementTo builds and fills a StatementPage for pcurritem,
        /// and DoDepositStatementToOk pushes it.
        /// </summary>
        public async void OnButDepositCurrentReestrClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            await App.RootPg.showWaitAsync2((WaitCallbackFunc)DoDepositStatementTo, DoDepositStatementToOk, null, SlPopupPage, SlPopupShadowPage);
            await App.RootPg.ReturnToLoginPageIfSessionEnded();

            isActive = false;

        }

        
        /// <summary>
        /// Return action: deposits flagged isClose go to DepositReturnPage; for the others only an
        /// explanatory message is shown.
        /// </summary>
        public async void OnButDepositCurrentReturnClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            if (pcurritem.isClose) 
            {
                    await App.RootPg.showWaitAsync2((WaitCallbackFunc)StartReturnDepositTo, StartReturnDepositToOk, null, SlPopupPage, SlPopupShadowPage);
                    await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else
            {
                // A vip value of exactly the string 1 selects the VIP wording; any other value,
                // including null, falls through to the branch message.
                if (pcurritem.vip == "1") {
                    App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("DepositMustReturnAlertVip"), "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                }
                else
                {
                    // The message template's {%division%} and {%address%} markers are replaced
                    // with the deposit's branchnumber and branchaddress.
                    App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("DepositMustReturnAlert").Replace("{%division%}", pcurritem.branchnumber).Replace("{%address%}", pcurritem.branchaddress), "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                }
                }

            isActive = false;

        }

        /// <summary>
        /// Work half of the create flow. Building DepositCreatePage may set App.errortext; an empty
        /// value reports OK, and a non-empty one drops the page so the Ok method has nothing to
        /// push.
        /// </summary>
        public void StartCreateDepositTo()
        {
            pageDepositCreate = new DepositCreatePage();

            // This success test checks for an empty errortext, while the add and return builders
            // below check for a non-empty one; the outcomes are the same.
            if (App.errortext == "")
            {
                App.RootPg.SetRequestResult("OK");
            }
            else
            {
                pageDepositCreate = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Pushes the page left by StartCreateDepositTo, so it relies on that method having kept
        /// pageDepositCreate.
        /// </summary>
        public async void StartCreateDepositToOk()
        {
            await this.Navigation.PushAsync(pageDepositCreate);
        }

        /// <summary>
        /// Work half of the add flow. vIsSchedule is copied before SetDepositIdData so the new page
        /// knows which mode it serves; afterwards App.errortext decides between dropping the page
        /// and reporting OK.
        /// </summary>
        public void StartAddDepositTo()
        {
            pageDepositAdd = new DepositAddPage();

            pageDepositAdd.vIsSchedule = vIsSchedule;
            pageDepositAdd.SetDepositIdData(pcurritem);

            if (App.errortext != "")
            {
                pageDepositAdd = null;
                GC.Collect();
            }
            else
            {
                App.RootPg.SetRequestResult("OK");
            }
        }

        /// <summary>
        /// Pushes the page built by StartAddDepositTo.
        /// </summary>
        public async void StartAddDepositToOk()
        {
            await this.Navigation.PushAsync(pageDepositAdd);
        }

        /// <summary>
        /// Same pattern as StartAddDepositTo, for DepositReturnPage.
        /// </summary>
        public void StartReturnDepositTo()
        {
            pageDepositReturn = new DepositReturnPage();
            pageDepositReturn.SetDepositIdData(pcurritem);

            if (App.errortext != "")
            {
                pageDepositReturn = null;
                GC.Collect();
            }
            else
            {
                App.RootPg.SetRequestResult("OK");
            }
        }

        /// <summary>
        /// Pushes the page built by StartReturnDepositTo.
        /// </summary>
        public async void StartReturnDepositToOk()
        {
            await this.Navigation.PushAsync(pageDepositReturn);
        }

        /// <summary>
        /// Detects a left swipe. isActive both skips the gesture during other work and is held for
        /// each event. On Running, the first nonzero TotalX is stored as initialX and later ones as
        /// finalX. On Completed, initialX greater than finalX opens the menu. Example: TotalX -5
        /// then -120 gives -5 &gt; -120, so the menu opens.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                // Every gesture starts from zero so values from an earlier pan do not leak in.
                initialX = finalX = initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0)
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
            else if (e.StatusType == GestureStatus.Completed)
            {

                // A single Running event leaves finalX at 0, so the comparison is then between the
                // one captured offset and 0.
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                };

                initialX = finalX = initialY = finalY = 0;
            };
            isActive = false;
        }

        /// <summary>
        /// Copies pcurritem into the detail labels and sets the action buttons and switch for the
        /// current mode, then swaps the floating button for the detail panel. Returns at once when
        /// isActive is set.
        /// </summary>
        public  void DepositDetails()
        {
            if (isActive) return;
            isActive = true;
            // Disabled before the switch is set programmatically below, so setting IsToggled does
            // not run OnSetAutoExtention and send an extension request.
            SetAutoExtention = false;
            lblDetailDepositName.Text = pcurritem.name;
            lblDetailDepositAmount.Text = pcurritem.amount;
            lblDetailDepositCurrency.Text = pcurritem.curriso;
            lblDetailDepositConditionExt.Text = pcurritem.info;
            // Document number and date joined by one space.
            lblDetailDepositDocNum.Text = pcurritem.docnum + " " + pcurritem.docdate;
            
                // In current mode the add slot follows the item's isAdd and slot 5 follows
                // openrb24. In archive mode the add slot is forced off and the switch is hidden.
                if (!isArchive)
                {
                    SlBottomButton.setVisibleToLabel(1, pcurritem.isAdd, 0, false, 0, false, 0, false, 5, pcurritem.openrb24);
                    // The switch appears only when the deposit allows at least one extension
                    // change.
                    swAutyoExtend.IsVisible = pcurritem.isExtendOn || pcurritem.isExtendOff;
                    // The switch starts on when isExtendOff is set and off otherwise.
                    if (pcurritem.isExtendOff)
                    {
                        swAutyoExtend.IsToggled = true;
                    }
                    else
                    {
                        swAutyoExtend.IsToggled = false;
                    }
                    // Re-enabled only in current mode; in archive mode it stays false, which
                    // matches the hidden switch.
                    SetAutoExtention = true;

                }
                else
                {
                    SlBottomButton.setVisibleToLabel(1, false, 0, false, 0, false, 0, false, 5, pcurritem.openrb24);
                    swAutyoExtend.IsVisible = false;
                }

                        SlFloatButton.IsVisible = false;
                        StackLayoutDepositDetail.IsVisible = true;
            isActive = false;

        }

        /// <summary>
        /// Hides the detail panel and brings the floating button back, unless isActive is set.
        /// </summary>
        public void OnButClosePaymentOnceClicked(Object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            StackLayoutDepositDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;
            isActive = false;
        }

        // Перезаполнить список
        public async void OnListDepositRefresh(Object sender, EventArgs e)
        {
            // Pull-to-refresh. When busy it only stops the spinner, otherwise the spinner would
            // keep running. Otherwise it detaches the list while DoDeposit fills the collection,
            // reattaches it, and then stops the spinner.
            if (isActive)
            {
                lstDeposit.IsRefreshing = false;
                return;

            }

            isActive = true;
            lstDeposit.ItemsSource = null;

            await App.RootPg.showWaitAsync2((WaitCallbackFunc)DoDeposit, DoDepositOk, null, SlPopupPage, SlPopupShadowPage);
            lstDeposit.ItemsSource = depositItemCollection;
            isActive = false;

            lstDeposit.IsRefreshing = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Toggled handler of the switch. It turns SetAutoExtention off before dispatching, so the
        /// handler's own revert of IsToggled does not re-enter here. The new state picks the on or
        /// the off request.
        /// </summary>
        public void OnSetAutoExtention ( Object sender, EventArgs e)
        {
            if (!SetAutoExtention) return;
            SetAutoExtention = false;
            if (swAutyoExtend.IsToggled)
            {
                OnButStartExtionOnClicked(sender, e);
            }
            else 
            {
                OnButStartExtionOffClicked(sender, e);
            }
        }

        // Включить длительную пролонгацию
        public async void OnButStartExtionOnClicked(Object sender, EventArgs e)
        {
            // Reverts the switch at once so it shows the confirmed state only after
            // execExtendOnDepositToOk sets it on; that revert fires Toggled again but is ignored
            // because SetAutoExtention is false.
            if (isActive) return;
            isActive = true;
            swAutyoExtend.IsToggled = false;

            await App.RootPg.showWaitAsync2((WaitCallbackFunc)execExtendOnDepositTo, execExtendOnDepositToOk, null, SlPopupPage, SlPopupShadowPage);

            // Re-enabled after the wait call so the user can toggle again.
            SetAutoExtention = true;

            // When the root page reports a wait after a push, isActive is held for
            // ConfigClass.waitAfterPush more milliseconds before other handlers may run.
            if (App.RootPg.IsWaitAfterPush == true)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };

            isActive = false;

        }

        // Отключить длительную пролонгацию
        public async void OnButStartExtionOffClicked(Object sender, EventArgs e)
        {
            // Mirror of OnButStartExtionOnClicked: reverts the switch to on and sends the off
            // request; execExtendOffDepositToOk turns it off on success.
            if (isActive) return;
            isActive = true;
            swAutyoExtend.IsToggled = true;

            await App.RootPg.showWaitAsync2((WaitCallbackFunc)execExtendOffDepositTo, execExtendOffDepositToOk, null, SlPopupPage, SlPopupShadowPage);
            SetAutoExtention = true;

            if (App.RootPg.IsWaitAfterPush == true)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };

            isActive = false;

        }

        // Печать договора
        public async void OnButDepositPrintClicked(Object sender, EventArgs e)
        {

            // The id check comes before the isActive check, so a deposit with no id does nothing
            // and leaves isActive untouched.
            if (pcurritem.id == null || pcurritem.id == "") return;

            if (isActive) return;
            isActive = true;

            // Shows the wait layer and waits 500 ms before building the PDF page. The layer is
            // hidden only after the push returns.
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(500);
            PrintPDF prpPdf = new PrintPDF("photopdfmailDepositAgreement");
            prpPdf.SetIdItem(pcurritem.id);
            await this.Navigation.PushAsync(prpPdf);
            SlPopupWaitPage.IsVisible = false;
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
            
        }

        // Получение вклада

        public void DoDeposit()
        {
            // Work half of every list load. It passes the shared collection, isArchive and
            // vIsSchedule to DepositLoad, stores the reported count in vCountOper for DoDepositOk,
            // and reports the request status to the root page.
            string vReq, vErr, vErrText;

            vCountOper = 0;

            DepositClientClass.DepositLoad(depositItemCollection, isArchive, vIsSchedule, out vReq, out vErr, out vErrText, out vCountOper);

            // Результат
            App.RootPg.SetRequestResult(vReq);

            // On failure the error code and text are joined with no separator for the wait page.
            if (vReq != "OK")
            {
                App.RootPg.SetWaitPageError(vErr + vErrText);
            };
        }


        /// <summary>
        /// UI half of the list load: it sets the header count and the time of the load, then
        /// rebinds the list.
        /// </summary>
        public void DoDepositOk()
        {
            // Обновление ListView
            if (isArchive == true)
            {
                // Example: a count of 3 gives the localized archive title followed by a space and
                // (3).
                lblCountPayment.Text = LocalesClass.GetMessage("DepositArchive") + " (" + vCountOper.ToString() + ")";
            }
            else
            {
                lblCountPayment.Text = LocalesClass.GetMessage("DepositCurrent") + " (" + vCountOper.ToString() + ")";
            }

            // The quoted dots in the format are literal, so the day, month and year always use
            // dots whatever the device culture.
            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;


            // Assigning null first makes the ListView rebind even though the same collection
            // instance is set again.
            lstDeposit.ItemsSource = null;
            lstDeposit.ItemsSource = depositItemCollection;

        }

        // Получение выписки
        public void DoDepositStatementTo()
        {
            // Builds the statement page and runs its preparation, agreement, statement and
            // statement-Ok steps in that order. It drops the page when App.errortext is non-empty
            // afterwards.
            pageDepositStatement = new StatementPage();

            // The 0 and null are passed as given, with pcurritem as the deposit.
            pageDepositStatement.PreparePage(0, pcurritem, null);
            pageDepositStatement.AgreementDetails();
            pageDepositStatement.DoStatementTo();
            pageDepositStatement.DoStatementToOk();

            if (App.errortext != "")
            {
                pageDepositStatement = null;
                GC.Collect();
            }

        }

        /// <summary>
        /// Pushes the page built by DoDepositStatementTo.
        /// </summary>
        public async void DoDepositStatementToOk()
        {
            await this.Navigation.PushAsync(pageDepositStatement);
        }


        // Включить автоматическую пролонгацию 
        public void execExtendOnDepositTo()
        {
            // Sends the deposit id with flag 1 to DepositAutoExtend and reports the result. On
            // failure the code and text are joined for the wait page.
            string vReq, vErr, vErrText;

            DepositClientClass.DepositAutoExtend(pcurritem.id, "1", out vReq, out vErr, out vErrText);

            // Результат
            App.RootPg.SetRequestResult(vReq);

            if (vReq != "OK")
            {
                App.RootPg.SetWaitPageError(vErr + vErrText);
            };
        }

        // Отключить автоматическую пролонгацию 
        public void execExtendOffDepositTo()
        {
            // Same as execExtendOnDepositTo, with flag 0.
            string vReq, vErr, vErrText;

            DepositClientClass.DepositAutoExtend(pcurritem.id, "0", out vReq, out vErr, out vErrText);

            // Результат
            App.RootPg.SetRequestResult(vReq);

            if (vReq != "OK")
            {
                App.RootPg.SetWaitPageError(vErr + vErrText);
            };
        }

        /// <summary>
        /// Sets the switch to on to show the confirmed state, then shows the success message.
        /// finishDepositAutoExtendOk is passed to that message call.
        /// </summary>
        public void execExtendOnDepositToOk()
        {
            swAutyoExtend.IsToggled = true;
            App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("DepositExtendLongOnOk"), "", LocalesClass.GetMessage("OK"), "", finishDepositAutoExtendOk, SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// Sets the switch to off to show the confirmed state, then shows the success message with
        /// finishDepositAutoExtendOk.
        /// </summary>
        public void execExtendOffDepositToOk()
        {
            swAutyoExtend.IsToggled = false;
            App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("DepositExtendLongOffOk"), "", LocalesClass.GetMessage("OK"), "", finishDepositAutoExtendOk, SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// Runs from the success messages. isActive is cleared first because
        /// OnButClosePaymentOnceClicked and OnListDepositRefresh both return at once while it is
        /// set. It then closes the details and reloads the list so the changed extension state is
        /// shown.
        /// </summary>
        public void finishDepositAutoExtendOk()
        {
            isActive = false;
            OnButClosePaymentOnceClicked(null, null);
            OnListDepositRefresh(null, null);

        }

        // Выполнить для создания операций по обслуживанию вклада
        public void SetDepositScheduleAdd()
        {
            // Called on a fresh page before it is used; sets schedule mode, hides the floating
            // menu button and sets the schedule header.
            vIsSchedule = 1;

            SlFloatButton.IsVisible = false;
            StSlNavigatePanel.SetHeaderText(LocalesClass.GetMessage("DepositForAddSchedule"));
        }

        // Вызов кнопки флоат 
        public void OnFloatMenuShowClicked(Object sender, EventArgs e)
        {
            // Swaps the round button for the full floating menu.
            if (isActive) return;
            isActive = true;
            SlFloatButton.IsVisible = false;
            SlFloatButtonMenu.IsVisible = true;
            isActive = false;
        }

        // Закрытие кнопки флоат 
        public void OnFloatMenuHideClicked(Object sender, EventArgs e)
        {
            // No isActive check, because the menu handlers call it while they already hold
            // isActive.
            SlFloatButtonMenu.IsVisible = false;
            SlFloatButton.IsVisible = true;
        }


        // Переименование вклада
        public void OnButDepositRenameClicked(Object sender, EventArgs e)
        {
            // Holds isActive only while the rename page is built and the push starts. The push is
            // not awaited, so isActive is cleared before it finishes.
            if (isActive) return;
            isActive = true;
            DepositRenameDetails();
            isActive = false;
        }

        // Создание страницы переименования вклада
        public void DepositRenameDetails()
        {
            // The rename page gets the selected deposit before it is pushed.
            DepositRenamePage pgDepositRename = new DepositRenamePage();
            pgDepositRename.SetDepositData(pcurritem);

           Navigation.PushAsync(pgDepositRename);
        }

        // Копирование в буфер по нажатию ЛЕЙБЛА
        public async void OnClipBoardCopyLabelClicked(Object sender, EventArgs e)
        {
            // Hands the tapped object to CommUtilsClass to copy its text.
            await CommUtilsClass.CopyToClipboardFromObject(sender);
        }

        // Вставка из буфера по нажатию ЛЕЙБЛА
        public async void OnClipBoardPasteLabelClicked(Object sender, EventArgs e)
        {
            // Hands the tapped object to CommUtilsClass to paste the clipboard into it.
            await CommUtilsClass.PasteClipboardToObject(sender);
        }

        // Класс представления списка вкладов

        public class lstDepositCell : ViewCell
        {
            /// <summary>
            /// Row template for the deposit list. A background stack and a content stack share the
            /// one grid cell. The content has four stacks: an icon with the name, the date with
            /// amount and currency, the document number and date, and the info text.
            /// </summary>
            public Grid grView;
            private StackLayout slView;

            private StackLayout slName;
            private StackLayout slAmount;
            private StackLayout slDoc;
            private StackLayout slInfo;

            public lstDepositCell()
            {
                // Single-cell grid; everything added to it below sits in cell 0,0.
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "100*", "*");

                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background");

                // The sixth CreatorLabel argument names the item field for each label. name,
                // amount, curriso, docnum, docdate and info are the same fields DepositDetails
                // copies into the detail labels.
                slName = CreatorClass.CreatorStack(new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Margin = new Thickness(10, 2, 10, 2),
                    Children =
                      {
                          CreatorClass.CreatorLabel(new Label { Text ="\uF51E" }, "HS,VFE,VTS,HTC", "CentralPanel_Text", "80", "FA.Regular.LabelStyle"),
                          CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB,LBT", "CentralPanel_Text", "60", null, "name"),
                      }
                }, "HFE,OH");

                slAmount= CreatorClass.CreatorStack(new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Margin = new Thickness(10, 2, 10, 2),
                    Children =
                      {
                            CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTC,FB", "CentralPanel_Text", "42", null, "expdate"),
                          CreatorClass.CreatorLabel(new Label(), "HFE,HTE,VTE,FB,LBN", "CentralPanel_Text", "56", null, "amount"),
                          CreatorClass.CreatorLabel(new Label(), "HEE,HTE,VTE,FB", "CentralPanel_Text", "56", null, "curriso"),
                      }
                }, "HFE,OH");

                slDoc = CreatorClass.CreatorStack(new StackLayout
                {
                    Padding = 0,
                    Spacing = 5,
                    Margin = new Thickness(10, 2, 10, 2),
                    Children =
                      {
                          CreatorClass.CreatorLabel(new Label(), "HTS,VTC", "CentralPanel_Text", "42", null, "docnum"),
                          CreatorClass.CreatorLabel(new Label(), "HTS,VTC", "CentralPanel_Text", "42", null, "docdate"),
                      }
                }, "HFE,OH");

                slInfo = CreatorClass.CreatorStack(new StackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0,
                    Children =
                      {
                           CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(15, 0, 15, 5) }, "HTS,VTC,LBT", "CentralPanel_Text", "36",null, "info")
                      }
                }, "HFE,VEE");

                // Рабочий список
                grView.Children.Add(slView, 0, 0);

                StackLayout slCan = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 5),
                    Padding = 0,
                    Spacing = 0,
                    Children = {
                        slName,
                        slAmount,
                        slDoc,
                        slInfo
                    }
                };

                StackLayout slChild = CreatorClass.CreatorStack(slCan, "HFE,VFE");

                grView.Children.Add(slView, 0, 0);
                // Added after slView so the content is drawn on top of the background stack.
                grView.Children.Add(slChild, 0, 0);

                grView.Margin = new Thickness(0, 5, 0, 5);

                // The grid becomes the cell's visual content.
                View = grView;
            }
        }

    }
}
