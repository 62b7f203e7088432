/*
 * A Xamarin.Forms page that lists guarantee items, shows one item's details, and starts follow-up
 * actions: creating a guarantee, opening a request page, and printing the selected item's
 * agreement. The constructor builds every view in a seven-row grid and layers the detail panel, a
 * floating menu and popup overlays over the list. Loading runs through App.RootPg.showWaitAsync2,
 * with DoGuarant filling guarantItemCollection and DoGuarantOk refreshing the list and timestamp.
 * The isActive flag is shared by nearly all handlers so that only one action runs at a time.
 * SetTypeData must be called before loading or creating, because DoGuarant and
 * StartCreateGuarantTo read the values it stores.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ValsaTo
{
    /// <summary>
    /// Page holding the guarantee list, its detail panel and its popups; every handler returns
    /// early while isActive is set.
    /// </summary>
    public class GuarantPage : ContentPage
    {

        /// <summary>
        /// Backing collection bound to lstGuarant; DoGuarant hands this same instance to the
        /// loader, so its contents are replaced in place rather than by a new collection.
        /// </summary>
        public ObservableCollection<DalroNo.DepositItemClass> guarantItemCollection = new ObservableCollection<DalroNo.DepositItemClass>();
        /// <summary>
        /// Item chosen in the list; GuarantDetails and OnButGuarantPrintClicked read it, and it
        /// keeps its value after the detail panel closes.
        /// </summary>
        public DalroNo.DepositItemClass pcurritem;
        public int selectedRec;
        public int detailsRow;
        /// <summary>
        /// Count returned by the loader in DoGuarant; it is reset to 0 before each load.
        /// </summary>
        public int vCountOper = 0;

        /// <summary>
        /// Busy flag for one action at a time. Each guarded handler sets it on entry and clears it
        /// when done. OnButRetClicked leaves it set after removing the page, so no later handler
        /// acts on the removed page.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// Set to false by OnButCurrentGuarantClicked and passed, negated, to the bottom button's
        /// visibility call.
        /// </summary>
        public bool isArchive = false;
        /// <summary>
        /// Pan tracking: OnPanUpdated stores the first and last TotalX seen during a gesture here
        /// and resets them to 0.0 on start and on completion.
        /// </summary>
        private double initialX = 0.0;
        private double finalX = 0.0;
        private double initialY = 0.0;
        private double finalY = 0.0;
        public int vIsSchedule = 0;
        public string selectAction;
        public ImageSource selectImg;
        public Uri selectURL;

        /// <summary>
        /// Popup views made in SetPopupData; WpViewAfter goes on the wait overlay, while the others
        /// go on SlPopupPage.
        /// </summary>
        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;

        /// <summary>
        /// Public aliases of SlPopupPage and SlPopupShadowPage, set in SetPopupData.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        public string vNewDepositName;
        /// <summary>
        /// Values stored by SetTypeData: the subject id and type id are passed to the loader, and
        /// all three are passed on to CreateGuarantPage.
        /// </summary>
        public string vDateFinishGuarant = "";
        public string vSubjectId = "";
        public int vTypeId;

        public bool SetAutoExtention = true;

        private CreateGuarantPage pageGuarantCreate;

        #region Инициализация элементов формы основные

        public DalroNo.StandartMainEmptyHeader StSlEmptyHaeder = new DalroNo.StandartMainEmptyHeader();
        public DalroNo.StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Main grid with seven row entries; the constructor places the children by row index 0 to
        /// 6, and each overlay spans all seven rows.
        /// </summary>
        public Grid StGrMain = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                "10*,2*,1,85*,1*,1*,1*", "*");

        #endregion

        #region Инициализация элементов полей окна

        private StackLayout StackLayoutStartDeposit = DalroNo.CreatorClass.CreatorStack(
                new StackLayout() { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background");
        public Label lblCountPayment = DalroNo.CreatorClass.CreatorLabel(new Label(),
            "HFE,VFE,HTC,VTC", "CentralPanel_Text", "70", null, null, "OperationHeader");
        /// <summary>
        /// Uses RecycleElement caching, so cells are reused between rows and must get their content
        /// from the bound item.
        /// </summary>
        private ListView lstGuarant = DalroNo.CreatorClass.CreatorListView(
            new ListView(ListViewCachingStrategy.RecycleElement), "400", "ListInto_Background");
        public StackLayout slTimeExec;
        public Label lblTimeExec = DalroNo.CreatorClass.CreatorLabel(new Label(),
            "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, null, "OperationHeader");

        private StackLayout SlFloatButton;
        private StackLayout SlFloatButtonMenu;

        private StackLayout StackLayoutGuarantDetail;
        private Label lblDetailGuarantName = DalroNo.CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTS,VTC", "CentralPanel_Text", "60");
        private Label lblDetailGuarantDate = DalroNo.CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTS,VTC", "CentralPanel_Text", "60");
        private Label lblDetailGuarantFio = DalroNo.CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTS,VTC", "CentralPanel_Text", "60");
        private Label lblDetailGuarantDocument = DalroNo.CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTS,VTC", "CentralPanel_Text", "60");
        private Label lblDetailGuarantInfo = DalroNo.CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTS,VTC", "CentralPanel_Text", "52");

        private DalroNo.StandartButtonBottom SlBottomButton;

        private DalroNo.StandartMainPageSlPopWait SlPopupWaitPage = new DalroNo.StandartMainPageSlPopWait();
        private DalroNo.StandartMainPageSlPopShadow SlPopupShadowPage = new DalroNo.StandartMainPageSlPopShadow();
        private DalroNo.StandartMainPageSlPopup SlPopupPage = new DalroNo.StandartMainPageSlPopup();

        #endregion

        /// <summary>
        /// Builds the whole view tree, wires the list and gesture events, places everything in the
        /// grid, then creates the popup views.
        /// </summary>
        public GuarantPage()
        {

            // The built-in navigation bar is hidden; StSlNavigatePanel provides the back and menu
            // buttons instead.
            NavigationPage.SetHasNavigationBar(this, false);

            Content = DalroNo.CreatorClass.CreatorStack(new StackLayout
            {
                Children = {
                    StSlEmptyHaeder,
                    StGrMain
                }
            }, "HFE,VFE", "ListInto_Background");

            // Back goes to OnButRetClicked and the menu button to OnButRetMainMenuClicked; the
            // header text is replaced later in OnButCurrentGuarantClicked.
            StSlNavigatePanel = new DalroNo.StandartNavigateTopPanel(
                DalroNo.LocalesClass.GetMessage("DepositGuarantCurrent"), OnButRetClicked, null, OnButRetMainMenuClicked);

            lstGuarant.ItemTemplate = new DataTemplate(() => {
                return new lstGuarantCell();
            });
            // Tapping clears the selection so the same row can be chosen again; the null selection
            // this causes is ignored in Handle_ItemSelected.
            lstGuarant.ItemTapped += Handle_ItemTapped;
            lstGuarant.ItemSelected += Handle_ItemSelected;
            lstGuarant.Refreshing += OnListGuarantRefresh;

            StackLayoutStartDeposit.Children.Add(lstGuarant);
            // One recognizer instance is attached to both the list area and the detail panel, so a
            // swipe on either one goes to OnPanUpdated.
            var pgestureRecognizer = new PanGestureRecognizer();
            pgestureRecognizer.PanUpdated += OnPanUpdated;
            StackLayoutStartDeposit.GestureRecognizers.Add(pgestureRecognizer);

            SlFloatButton = DalroNo.CreatorClass.CreatorStack(new StackLayout
            {
                Margin = 0,
                Padding = new Thickness(0, 0, 20, 30),
                Spacing = 0,
                Children = {
                    new DalroNo.StandartRoundButton("\uf067", "90", "FA.Solid.LabelStyle",
                        OnFloatMenuShowClicked, null)
                },
            }, "HEE,VEE");

            // Full-screen shadowed menu, hidden at first. OnFloatMenuShowClicked swaps it with the
            // round button, and its own close button or either menu action hides it again.
            SlFloatButtonMenu = DalroNo.CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = new Thickness(20, 50, 20, 50),
                Margin = 0,
                Spacing = 0,
                IsVisible = false,
                Children = {
                    new StackLayout{HeightRequest = 10},
                    new DalroNo.StandartActiveButton("DepositGuarantAdd", "60",
                        OnButCreateGuarantClicked, null, null, null, null, "outMenu"),
                    new StackLayout{HeightRequest = 10},
                    new DalroNo.StandartActiveButton("DepositRequest", "60",
                        OnButRequestGuarantClicked, null, null, null, null, "outMenu"),
                    new StackLayout{HeightRequest = 10},
                    DalroNo.CreatorClass.CreatorStack(new StackLayout
                    {
                        Margin = 0,
                        Padding = new Thickness(0, 0, 10, 0),
                        Spacing = 0,
                        Children = {
                            new DalroNo.StandartRoundButton("\uf00d", "90", "FA.Solid.LabelStyle",
                                OnFloatMenuHideClicked, "outMenu")
                        },
                    }, "HEE")
                },
            }, "HFE,VFE", "Shadow_Background");

            // Print button for the detail panel; OnButGuarantPrintClicked runs on tap, and
            // GuarantDetails sets whether label 1 is shown for each item.
            SlBottomButton = new DalroNo.StandartButtonBottom("280", 1,
                  "PrintDocumentData", "\uf02f", OnButGuarantPrintClicked);

            // Detail panel for the selected item, hidden until GuarantDetails fills its labels and
            // shows it.
            StackLayoutGuarantDetail = DalroNo.CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                IsVisible = false,
                Children = {
                    new DalroNo.StandartScrollView{
                        Content =
                            DalroNo.CreatorClass.CreatorStack(new StackLayout{
                                Children = {
                                    new StackLayout{
                                        HeightRequest = 10
                                    },
                                    DalroNo.CreatorClass.CreatorStack(new StackLayout{
                                        Margin = new Thickness(10, 0, 10, 0),
                                        Spacing = 0,
                                        Padding = 0,
                                        Children = {
                                            DalroNo.CreatorClass.CreatorMaterialStack(new StackLayout{
                                                Padding = 10,
                                                Children = {
                                                    new StackLayout{
                                                        HeightRequest = 10
                                                    },
                                                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text",
                                                        "52", null, null, "DepositTypeGuarant"),
                                                    lblDetailGuarantName,
                                                    new StackLayout{
                                                        HeightRequest = 10
                                                    },
                                                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text",
                                                        "52", null, null, "DepositAgreementTo"),
                                                    lblDetailGuarantDate,
                                                    new StackLayout{
                                                        HeightRequest = 10
                                                    },
                                                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text",
                                                        "52", null, null, "DepositTypeGuarantTo"),
                                                    lblDetailGuarantFio,
                                                    new StackLayout{
                                                        HeightRequest = 10
                                                    },
                                                    new BoxView{
                                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                                        VerticalOptions = LayoutOptions.EndAndExpand,
                                                        HeightRequest = 2,
                                                        Color = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("Shadow_Navigate_3"))
                                                    },
                                                    lblDetailGuarantInfo,
                                                    new StackLayout{
                                                        HeightRequest = 20
                                                    }
                                                },
                                            }, "List_Background", "HFE,VFE"),
                                        },
                                    }, "HFE"),
                                    DalroNo.CreatorClass.CreatorStack(new StackLayout(), "VFE"),
                                    SlBottomButton,
                                },
                            }, "VFE")
                    },
                },
            }, "HFE,VFE", "ListInto_Background");
            StackLayoutGuarantDetail.GestureRecognizers.Add(pgestureRecognizer);

            slTimeExec = DalroNo.CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                IsVisible = false,
                Children = {
                    DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", enheight:1),
                    lblTimeExec,
                },
            }, "HFE,VS", "NavigatePanel_Background");

            // Grid children added later are drawn over earlier ones, so the popup overlays added
            // last sit above the list, the floating button and the detail panel.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // The list fills rows 3 and 4. The floating button spans rows 3 to 6. The detail panel
            // spans rows 1 to 6, which leaves the navigation panel in row 0 visible.
            StGrMain.Children.Add(StackLayoutStartDeposit, 0, 3);
            Grid.SetRowSpan(StackLayoutStartDeposit, 2);
            StGrMain.Children.Add(SlFloatButton, 0, 3);
            Grid.SetRowSpan(SlFloatButton, 4);
            // Rows 0 to 6 of the full grid, so the open menu covers the navigation panel too.
            StGrMain.Children.Add(SlFloatButtonMenu, 0, 0);
            Grid.SetRowSpan(SlFloatButtonMenu, 7);
            StGrMain.Children.Add(StackLayoutGuarantDetail, 0, 1);
            Grid.SetRowSpan(StackLayoutGuarantDetail, 6);
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // Binds the list to the shared collection before any load; refresh and DoGuarantOk
            // detach and reattach this same source.
            lstGuarant.ItemsSource = guarantItemCollection;
              
            SetPopupData();

        }

        /// <summary>
        /// Creates the popup views and places them on the overlay layouts. It is run once from the
        /// constructor; calling it again would add a second set of views.
        /// </summary>
        public void SetPopupData()
        {

            // Информация о запросе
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

            // Exposes the popup and shadow layouts to code outside the page through the public
            // fields.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;

            // This waiting view sits on the separate wait overlay that OnButGuarantPrintClicked
            // shows directly.
            SlPopupWaitPage.Children.Add(WpViewAfter);

        }

        /// <summary>
        /// Back action, closing the topmost layer first: an open popup, then the detail panel, and
        /// only then the page itself.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            if (SlPopupPage.IsVisible == true)
            {

                // isActive is held while the popup stack is cleared so that no other handler
                // starts during the call.
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;

                return;
            }

            if (StackLayoutGuarantDetail.IsVisible == true)
            {
                // Called while isActive is still false, so the close handler's own guard lets it
                // run.
                OnButClosePaymentOnceClicked(sender, e);

                return;
            }

            isActive = true;
            // isActive stays true after removal, so later events on this page return at once.
            this.Navigation.RemovePage(this);

        }

        /// <summary>
        /// Opens the main menu popup. It has no isActive check, so it runs even during another
        /// action and clears the flag when it returns.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {

            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;

        }

        /// <summary>
        /// Consumes the hardware back button by returning true, and queues the page's own back
        /// logic on the main thread.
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
        /// Switches to the current (non-archive) view, then reloads the list through the wait popup
        /// with DoGuarant as the work step and DoGuarantOk as the follow-up.
        /// </summary>
        public async void OnButCurrentGuarantClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            isActive = true;

            // Called while isActive is already set; the hide handler has no guard, so it still
            // runs.
            OnFloatMenuHideClicked(null, null);

            isArchive = false;
            StSlNavigatePanel.SetHeaderText(DalroNo.LocalesClass.GetMessageUpperStart("MyGuarant"));

            // Shows or hides labels 1 and 3 of the bottom button according to the archive flag.
            SlBottomButton.setVisibleToLabel(1, !isArchive, 0, false, 3, !isArchive, 0, false);

            SlFloatButton.IsVisible = true;

            #region Проверка входа в раздел

            await App.RootPg.showWaitAsync2(DoGuarant, DoGuarantOk, null, SlPopupPage, SlPopupShadowPage);

            // The flag is cleared before the session check, so the page accepts input again even
            // when that check navigates away.
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();

            #endregion

        }

        /// <summary>
        /// Resets the selection so the next tap on the same row raises ItemSelected again.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Opens details for the chosen row. It ignores the null selection caused by
        /// Handle_ItemTapped and any selection made while another action runs.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)

        {

            if (e.SelectedItem == null || isActive)
            {
                return;
            }

            pcurritem = (DalroNo.DepositItemClass)((ListView)sender).SelectedItem;

            GuarantDetails();

        }

        /// <summary>
        /// Starts guarantee creation through the wait popup: StartCreateGuarantTo builds the next
        /// page, and StartCreateGuarantToOk pushes it.
        /// </summary>
        public async void OnButCreateGuarantClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            isActive = true;

            OnFloatMenuHideClicked(null, null);

            await App.RootPg.showWaitAsync2(StartCreateGuarantTo, StartCreateGuarantToOk, null, SlPopupPage, SlPopupShadowPage);

            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public async void OnButRequestGuarantClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            isActive = true;

            OnFloatMenuHideClicked(null, null);

            // The request type is set before loading, so DoRequestLoad runs for guarantee
            // requests.
            RequestPage pageWRequest = new RequestPage();
            pageWRequest.SetTypeRequest("guarant");
            await App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, SlPopupPage, SlPopupShadowPage);

            isActive = false;

            // The request page is pushed only when its load left App.errortext empty. Otherwise
            // control goes to ReturnToLoginPageIfSessionEnded.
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
        /// Stores the request type, subject id and finish date that DoGuarant and
        /// StartCreateGuarantTo read; it must be called before either one runs.
        /// </summary>
        public void SetTypeData(int vTypeReq, string vSubId, string vDateFinish)
        {

            vTypeId = vTypeReq;

            vSubjectId = vSubId;
            vDateFinishGuarant = vDateFinish;

        }

        /// <summary>
        /// Builds CreateGuarantPage with the stored type data. It reports "OK" only when
        /// App.errortext is empty after construction; otherwise it drops the page and forces a
        /// garbage collection.
        /// </summary>
        public void StartCreateGuarantTo()
        {

            pageGuarantCreate = new CreateGuarantPage();

            pageGuarantCreate.SetTypeData(vTypeId, vSubjectId,
                vDateFinishGuarant);

            if (App.errortext == "")
            {
                App.RootPg.SetRequestResult("OK");
            }
            else
            {
                pageGuarantCreate = null;
                GC.Collect();
            }

        }

        /// <summary>
        /// Pushes the page made by StartCreateGuarantTo; it depends on that step having kept
        /// pageGuarantCreate set.
        /// </summary>
        public async void StartCreateGuarantToOk()
        {
            await this.Navigation.PushAsync(pageGuarantCreate);
        }

        /// <summary>
        /// Opens the main menu on a leftward swipe. The first nonzero TotalX is kept as initialX
        /// and the latest as finalX. For example, TotalX values -5, -40 and -120 give initialX = -5
        /// and finalX = -120, and since -5 &gt; -120 the menu opens on completion.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {

            // Pan events that arrive while another action holds isActive are dropped, including
            // Started and Completed.
            if (isActive)
                return;
            isActive = true;

            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0.0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                // A zero value means no movement has been recorded yet, so the first nonzero
                // reading becomes the start point.
                if (initialX == 0.0)
                {
                    initialX = e.TotalX;
                }
                else
                {
                    finalX = e.TotalX;
                }

                if (initialY == 0.0)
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
                
                if (initialX > finalX)
                {

                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

                }

                // Resets the tracking so the next gesture starts clean even when no Started event
                // is seen.
                initialX = finalX = initialY = finalY = 0.0;

            }

            isActive = false;

        }

        /// <summary>
        /// Copies the selected item's fields into the detail labels, hides the floating button and
        /// shows the panel. It requires pcurritem to be set, as Handle_ItemSelected does before
        /// calling.
        /// </summary>
        public void GuarantDetails()
        {

            if (isActive)
            {
                return;
            }

            isActive = true;

            SetAutoExtention = false;

            lblDetailGuarantName.Text = pcurritem.name;
            lblDetailGuarantFio.Text = pcurritem.cname;
            lblDetailGuarantDocument.Text = pcurritem.dest + " " + pcurritem.docseria + " " + pcurritem.docnum;
            lblDetailGuarantInfo.Text = pcurritem.info;
            lblDetailGuarantDate.Text = pcurritem.enddate;

            SlFloatButton.IsVisible = false;
            StackLayoutGuarantDetail.IsVisible = true;

            // The item's openrb24 flag decides whether label 1 of the print button is shown.
            SlBottomButton.setVisibleToLabel(1, pcurritem.openrb24);

            isActive = false;

        }

        /// <summary>
        /// Closes the detail panel and brings back the floating button; pcurritem keeps its value.
        /// </summary>
        public void OnButClosePaymentOnceClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            isActive = true;

            StackLayoutGuarantDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;

            isActive = false;

        }

        /// <summary>
        /// Pull-to-refresh handler. While another action is running it only stops the refresh
        /// spinner, because the spinner would otherwise keep spinning.
        /// </summary>
        public async void OnListGuarantRefresh(object sender, EventArgs e)
        {

            if (isActive)
            {
                lstGuarant.IsRefreshing = false;
                return;
            }

            isActive = true;

            // The list is detached while the loader works on the shared collection, and it is
            // reattached after the wait completes.
            lstGuarant.ItemsSource = null;
            await App.RootPg.showWaitAsync2(DoGuarant, DoGuarantOk, null, SlPopupPage, SlPopupShadowPage);

            lstGuarant.ItemsSource = guarantItemCollection;
            isActive = false;

            lstGuarant.IsRefreshing = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();

        }

        /// <summary>
        /// Opens the PDF page for the selected item. It returns at once when the item has no id;
        /// this check comes before the busy check.
        /// </summary>
        public async void OnButGuarantPrintClicked(object sender, EventArgs e)
        {

            if (pcurritem.id == null || pcurritem.id == "")
            {
                return;
            }

            if (isActive)
            {
                return;
            }

            isActive = true;

            // Shows the wait overlay, and the 500 ms delay gives it time to render before the PDF
            // page is built and pushed.
            SlPopupWaitPage.IsVisible = true;

            await Task.Delay(500);

            // The string argument selects the print form, and SetIdItem passes the selected item's
            // id.
            PrintPDF pageWPdfBig = new PrintPDF("photopdfmailGuarantAgreement");
            pageWPdfBig.SetIdItem(pcurritem.id);
            await this.Navigation.PushAsync(pageWPdfBig);

            SlPopupWaitPage.IsVisible = false;

            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();

        }

        /// <summary>
        /// Work step for showWaitAsync2. It loads items into guarantItemCollection for the stored
        /// subject and type, passes the result code to SetRequestResult, and on any code other than
        /// "OK" sets the wait page error to info followed by result text.
        /// </summary>
        public void DoGuarant()
        {

            string vCode;
            string vInfo;
            string vRes;

            vCountOper = 0;

            DalroNo.GuarantClientClass.GuarantLoad(guarantItemCollection, vSubjectId, vTypeId.ToString(),
                out vCode, out vInfo, out vRes, out vCountOper);

            App.RootPg.SetRequestResult(vCode);

            if (vCode != "OK")
            {
                App.RootPg.SetWaitPageError(vInfo + vRes);
            }

        }

        /// <summary>
        /// Follow-up after a load. It stamps the time shown in hours:minutes then day.month.year
        /// with literal dots, and resets ItemsSource to null and back so the list rebuilds its rows
        /// from the collection.
        /// </summary>
        public void DoGuarantOk()
        {

            lblTimeExec.Text = DalroNo.LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;

            lstGuarant.ItemsSource = null;
            lstGuarant.ItemsSource = guarantItemCollection;

        }

        /// <summary>
        /// Swaps the round button for the full-screen menu, guarded by isActive.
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
        /// No isActive guard, so the menu action handlers can call this while they hold the flag.
        /// </summary>
        public void OnFloatMenuHideClicked(object sender, EventArgs e)
        {

            SlFloatButtonMenu.IsVisible = false;
            SlFloatButton.IsVisible = true;

        }

        /// <summary>
        /// List cell: a background stack spanning the card, with the name, finish date and
        /// name-line labels placed in column 1. The labels use the same property names (name,
        /// cname, enddate) that GuarantDetails reads from the item.
        /// </summary>
        public class lstGuarantCell : ViewCell
        {

            public Grid grView;
            StackLayout slView;
            public Label lbName;
            public Label lbFio;
            public Label lbInfo;
            StackLayout slDateFinish;

            public lstGuarantCell()
            {

                #region Определения для всех ListView
                // Five row entries and three column entries; slView spans all rows and columns, so
                // it forms the card background under the labels.
                grView = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                    "5,30,30,90*,10*", "20,99*,10");

                slView = DalroNo.CreatorClass.CreatorListStack(new StackLayout(), "List_Background");
                #endregion

                #region Создание блоков информации
                lbName = DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB,LBT", "CentralPanel_Text",
                    "60", null, "name");
                lbFio = DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text",
                    "56", null, "cname");
                lbInfo = DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text",
                    "52", null, "info");

                // Row pairing a fixed caption with the item's end date, offset 10 units to the
                // right of the caption.
                slDateFinish = DalroNo.CreatorClass.CreatorStack(new StackLayout()
                {
                    Padding = 0,
                    Spacing = 0,
                    Margin = 0,
                    Children = {
                        DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,VFE,VTE,FB", "CentralPanel_Text",
                            "52", null, null, "DepositAgreementTo"),
                        DalroNo.CreatorClass.CreatorLabel(new Label(){Margin = new Thickness(10, 0, 0, 0)},
                            "HFE,VFE,VTE,HTS,FB", "CentralPanel_Text",
                            "60", null, "enddate"),
                    }
                }, "HFE,OH");
                #endregion

                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 5);
                Grid.SetColumnSpan(slView, 3);

                grView.Children.Add(lbName, 1, 1);
                grView.Children.Add(slDateFinish, 1, 2);
                grView.Children.Add(lbFio, 1, 3);

                // The vertical margin separates adjacent cards in the list.
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;

            }

        }

    }

}
