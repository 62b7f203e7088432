/*
 * Code-built Xamarin.Forms page that lists the client's safe deposit agreements, shows one
 * agreement's details and opens follow-up pages for extending, printing, guarantee data and new
 * requests. The constructor builds the layout and stacks the popup, shadow and wait overlays in
 * one grid, then fills the payment sources. Loading runs DoSafe through App.RootPg.showWaitAsync2,
 * with DoSafeOk as the completion callback; both share safeItemCollection and vCountOper. Tapping
 * a row sets pcurritem, which the detail panel and later the print, extend and guarantee handlers
 * read. Most handlers share the isActive busy flag, so only one operation runs at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalroNo;
using Xamarin.Forms;

namespace ValsaTo
{
    public class SafePage : ContentPage
    {
        /// <summary>
        /// Rows shown by lstSafe; DoSafe fills it through SafeClientClass.SafeLoad.
        /// </summary>
        public ObservableCollection<DepositItemClass> safeItemCollection = new ObservableCollection<DepositItemClass>();
        public ObservableCollection<DepositItemClass> safeRequestItemCollection = new ObservableCollection<DepositItemClass>();

        /// <summary>
        /// Agreement picked in the list. Handle_ItemSelected sets it, and the detail, print, extend
        /// and guarantee handlers read it. It stays null until the first selection.
        /// </summary>
        public DepositItemClass pcurritem;

        /// <summary>
        /// All payment sources returned by SourceItemClass; inputSourceItemCollection holds the
        /// filtered subset.
        /// </summary>
        public ObservableCollection<InputSourceItemClass> inputSourceFullItemCollection = new ObservableCollection<InputSourceItemClass>();
        public ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        /// <summary>
        /// First source whose currency code is "980", or null when none matches.
        /// </summary>
        public InputSourceItemClass pitemsource;


        public int selectedRec = 0;
        public int detailsRow = 0;

        /// <summary>
        /// Record count reported by SafeLoad, shown in the header label by DoSafeOk.
        /// </summary>
        public int vCountOper = 0;

        /// <summary>
        /// Busy flag. Most handlers return at once while it is set, set it themselves and clear it
        /// when done, so overlapping taps, swipes and refreshes are dropped rather than queued.
        /// </summary>
        public bool isActive = false;

        /// <summary>
        /// Pan tracking for OnPanUpdated: the first nonzero cumulative offset goes into initial*,
        /// the latest into final*. All four reset to 0 when a gesture starts and when it completes.
        /// </summary>
        private double initialX = 0;
        private double finalX = 0;
        private double initialY = 0;
        private double finalY = 0;

        public String selectAction = "";
        public ImageSource selectImg = null;
        public Uri selectURL = null;


        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;

        private MainMenuView MenuView;

        /// <summary>
        /// Public references to the popup and shadow layouts, set in SetPopupData.
        /// </summary>
        public StackLayout SlPopExt = null;
        public StackLayout SlShadExt = null;

        public String vAccountFee;
        public String vAmountFee;
        public String vAmountFeeStr;
        public String vDateFinish;
        public String vRequestId;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;

        /// <summary>
        /// Seven proportional rows (10,2,5,70,5,3,5). The children added in the constructor are
        /// placed by these row indexes.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
            "10*,2*,5*,70*,5*,3*,5*", "*");

        private StackLayout StackLayoutStartSafe = CreatorClass.CreatorStack(new StackLayout()
            { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background");

        public Label lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC",
            "CentralPanel_Text", "60", null, null, "OperationHeader");

        private ListView lstSafe = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement),
            "540", "ListInto_Background", true);

        public StackLayout slTimeExec;
        public Label lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB",
            "NavigatePanel_Text", "36", null, null, "OperationHeader");

        private StackLayout SlFloatButton;

        private StackLayout SlFloatButtonMenu;

        private StackLayout StackLayoutSafeDetail;

        private Label lblDetailDepositDocNum = CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTC,VTC,FB", "CentralPanel_Text", "65");

        private Label lblDetailDepositConditionExt = CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTC,VTC,FB", "CentralPanel_Text", "60");

        private Label lblDetailDepositName = CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTC,VTC,FB", "CentralPanel_Text", "60");

        private Label lblDetailDepositDivName = CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTC,VTC,FB", "CentralPanel_Text", "60");

        private Label lblDetailDepositDivAddress = CreatorClass.CreatorLabel(new Label(),
            "HFE,VC,HTC,VTC,FB", "CentralPanel_Text", "60");

        private StandartButtonBottom SlBottomButton;

        
        private StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();



        public SafePage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var slMain = new StackLayout();

            slMain.Children.Add(StSlEmptyHaeder);
            slMain.Children.Add(StGrMain);

            Content = CreatorClass.CreatorStack(slMain, "HFE,VFE", 
                "ListInto_Background");


            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("MySafe"),
                OnButRetClicked, null, OnButRetMainMenuClicked);

            lstSafe.ItemTemplate = new DataTemplate(() =>
            {
                return new lstSafeCell();
            });

            lstSafe.ItemTapped += Handle_ItemTapped;
            lstSafe.ItemSelected += Handle_ItemSelected;

            lstSafe.Refreshing += OnListSafeRefresh;

            StackLayoutStartSafe.Children.Add(lstSafe);

            var recognizer = new PanGestureRecognizer();
            recognizer.PanUpdated += OnPanUpdated;
            StackLayoutStartSafe.GestureRecognizers.Add(recognizer);


            StackLayout slMenuPanel = new StackLayout { Margin = 0, Padding = new Thickness(0, 0, 20, 30), Spacing = 000 };
            slMenuPanel.Children.Add(new StandartRoundButton("\uf067", "90", "FA.Solid.LabelStyle",
                OnFloatMenuShowClicked));

            SlFloatButton = CreatorClass.CreatorStack(slMenuPanel, "HEE,VEE");

            StackLayout slOutMenuPanel = new StackLayout { Padding = new Thickness(20, 50, 20, 50), Margin = 0, Spacing = 15, IsVisible = false };
            slOutMenuPanel.Children.Add(new StandartActiveButton("CurrentSafeDog", "60", OnButCurrentDepositClicked, null, null,
                null, null, "outMenu"));
            slOutMenuPanel.Children.Add(new StandartActiveButton("DepositRequest", "60", OnButRequestDepositClicked, null, null,
                null, null, "outMenu"));
            slOutMenuPanel.Children.Add(CreatorClass.CreatorStack(new StackLayout
            {
                Margin = 0, Padding = 0, Spacing = 0,
                Children = { new StandartRoundButton("\uf00d", "90", "FA.Solid.LabelStyle", OnFloatMenuHideClicked, "outMenu") }
            }, "HEE"));

            SlFloatButtonMenu = CreatorClass.CreatorStack(slOutMenuPanel, "HFE,VFE", "Shadow_Background");


            // Two bottom buttons, whose comma-separated captions and icons pair in order with the
            // extend and print handlers.
            SlBottomButton = new StandartButtonBottom("280", 2, "SafeExtend,PrintDogData", "\uF0E2,\uF02F",
                OnButSafeExtendClicked, OnButSafePrintClicked);

            StackLayoutSafeDetail = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0, Padding = 0, Margin = 0, IsVisible = false,
                Children = {
                            new StackLayout { HeightRequest = 20 },
                            new StandartScrollView { Content = CreatorClass.CreatorStack(new StackLayout {
                                Spacing = 0, Padding = 0, Margin = new Thickness(10,0,10,0),
                                Children = {
                                    CreatorClass.CreatorMaterialStack(new StackLayout{ Children = {
                                        lblDetailDepositDocNum, new StackLayout { HeightRequest = 10 } ,
                                        lblDetailDepositConditionExt, new StackLayout { HeightRequest = 10 },
                                        lblDetailDepositName, new StackLayout { HeightRequest = 10 },
                                        lblDetailDepositDivName, new StackLayout { HeightRequest = 10 },
                                        lblDetailDepositDivAddress, 
                                        new StandartActiveButton("MyGuarant","70",OnButStartGuarant, null, null, null, null,null),
                                        new StackLayout { HeightRequest = 10 }
                                    } }, "List_Background", "HFE", 0, 0),
                             } }, "HFE")},
                            SlBottomButton,
                            }
            }, "HFE,VFE",
                    "ListInto_Background");
            // The same PanGestureRecognizer instance also serves StackLayoutStartSafe, so swipes
            // on the list and on the detail panel share one handler and one set of tracking
            // fields.
            StackLayoutSafeDetail.GestureRecognizers.Add(recognizer);

            var slNavigationService = new StackLayout { Spacing = 0, Padding = 0,
                Margin = 0, IsVisible = false,
                Children = {
                    CreatorClass.CreatorEntryLine(new BoxView { }, "Shadow_Navigate_1", 1),
                    lblTimeExec
                } };
            // Wrapped in a stack but not placed in StGrMain by this constructor.
            slTimeExec = CreatorClass.CreatorStack(slNavigationService, "HFE,VS", "NavigatePanel_Background");



            // Row 0 holds the navigation panel, row 2 the count label, and rows 3–4 the list. The
            // floating button spans rows 3–5, and the detail panel spans rows 1–6, covering the
            // list when visible. The float menu and the three overlays span all 7 rows. The
            // overlays are added last, so they draw above everything else.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(StackLayoutStartSafe, 0, 3);
            Grid.SetRowSpan(StackLayoutStartSafe, 2);
            StGrMain.Children.Add(SlFloatButton, 0, 3);
            Grid.SetRowSpan(SlFloatButton, 3);
            StGrMain.Children.Add(SlFloatButtonMenu, 0, 0);
            Grid.SetRowSpan(SlFloatButtonMenu, 7);
            StGrMain.Children.Add(StackLayoutSafeDetail, 0, 1);
            Grid.SetRowSpan(StackLayoutSafeDetail, 6);
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // The list binds to the shared collection before any load. DoSafe later fills this
            // same instance.
            lstSafe.ItemsSource = safeItemCollection;

            // Popups must exist before any handler calls showWaitAsync2 or showAppMessage2 with
            // SlPopupPage.
            SetPopupData();
            LoadSourceForPayment();
        }


        /// <summary>
        /// Creates the popup views and attaches them. The wait, message, error, request and menu
        /// views go into SlPopupPage; a separate wait view goes into SlPopupWaitPage, which
        /// OnButSafePrintClicked shows directly.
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


            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;

            SlPopupWaitPage.Children.Add(WpViewAfter);
        }

        /// <summary>
        /// Loads every payment source into inputSourceFullItemCollection and copies those with
        /// currency "980" into inputSourceItemCollection, preserving order. The output message
        /// values are not inspected here.
        /// </summary>
        public void LoadSourceForPayment()
        {
            String vmessagelog;
            String vmessagecode;
            String vmessagetext;

            // Cleared first, so an empty result leaves it null rather than a stale item.
            pitemsource = null;

            SourceItemClass.DoInputSourceWithoutPicker(inputSourceFullItemCollection, "0",
                out vmessagelog, out vmessagecode, out vmessagetext);

            for (int i = 0; i < inputSourceFullItemCollection.Count; i++)
            {
                if (inputSourceFullItemCollection[i].currency == "980")
                {
                    inputSourceItemCollection.Add(inputSourceFullItemCollection[i]);
                }
            }

            if (inputSourceItemCollection.Count > 0)
            {
                pitemsource = inputSourceItemCollection[0];
            }
        }




        /// <summary>
        /// Back handling works in layers. An open popup closes first, then an open detail panel;
        /// only when neither is showing is the page removed. For example, with details open and no
        /// popup, one back press hides the details and a second leaves the page.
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

            if (StackLayoutSafeDetail.IsVisible)
            {
                OnButClosePaymentOnceClicked(sender, e);

                return;
            }

            // Left set on purpose: the page is being removed, so later taps must do nothing.
            isActive = true;

            Navigation.RemovePage(this);
        }


        /// <summary>
        /// Opens the main menu popup. This does not check isActive, so it can open during another
        /// operation and then clears the flag.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            isActive = true;

            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        /// <summary>
        /// Always returns true, so the system back action is consumed and routed through
        /// OnButRetClicked on the UI thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to go back.
            // Return false if you want to go back.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnButRetClicked(null, null);
            });
            return true;
        }




        /// <summary>
        /// Reloads the agreement list. It hides the float menu, retitles the header and runs DoSafe
        /// under the wait overlay, with DoSafeOk to refresh the UI. The busy flag is cleared before
        /// the session check.
        /// </summary>
        public async void OnButCurrentDepositClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            OnFloatMenuHideClicked(null, null);

            StSlNavigatePanel.SetHeaderText(LocalesClass.GetMessageUpperStart("CurrentSafeDog"));

            SlFloatButton.IsVisible = true;

            WaitCallbackFunc pCallWaitThreadStart = new WaitCallbackFunc(DoSafe);
            
            await App.RootPg.showWaitAsync2(pCallWaitThreadStart, DoSafeOk, null, SlPopupPage, SlPopupShadowPage);


            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }


        /// <summary>
        /// Clearing the selection makes a tapped row selectable again. Clearing it raises
        /// ItemSelected with null, which Handle_ItemSelected ignores.
        /// </summary>
        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }


        /// <summary>
        /// Ignores null selections and selections made while busy; otherwise stores the row and
        /// opens the detail panel.
        /// </summary>
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null || isActive)
            {
                return;
            }

            pcurritem = (DepositItemClass)((ListView)sender).SelectedItem;

            DepositDetails();

        }



        /// <summary>
        /// Prepares a RequestPage of type "safe" by running its DoRequestLoad under the wait
        /// overlay. It pushes the page only when App.errortext is empty after the load; otherwise
        /// it goes to the session check.
        /// </summary>
        public async void OnButRequestDepositClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            OnFloatMenuHideClicked(null, null);

            RequestPage pageWRequest = new RequestPage();

            pageWRequest.SetTypeRequest("safe");

            WaitCallbackFunc pCallWaitThreadStart = new WaitCallbackFunc(pageWRequest.DoRequestLoad);

            await App.RootPg.showWaitAsync2(pCallWaitThreadStart, null, null, SlPopupPage, SlPopupShadowPage);


            isActive = false;

            if (App.errortext != "")
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else
            {
                await Navigation.PushAsync(pageWRequest);
            }

            SlFloatButton.IsVisible = true;

            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }



        /// <summary>
        /// Swipe detection. During Running, the first nonzero TotalX becomes initialX and later
        /// values overwrite finalX. On Completed, initialX &gt; finalX opens the menu popup. For
        /// example, readings of -4 then -90 give -4 &gt; -90, a leftward swipe. With a single
        /// Running event, finalX stays 0, so the test compares against 0.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Pan events that arrive while another operation holds the flag are dropped, including
            // Started and Completed events.
            if (isActive)
                return;
            isActive = true;

            if (e.StatusType == GestureStatus.Started)
            {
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
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }

                initialX = finalX = initialY = finalY = 0;
            }

            isActive = false;
        }



        /// <summary>
        /// Copies the selected agreement's fields into the detail labels and swaps the floating
        /// button for the detail panel. It requires pcurritem to be non-null.
        /// </summary>
        public void DepositDetails()
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            lblDetailDepositName.Text = pcurritem.name;
            lblDetailDepositConditionExt.Text = pcurritem.info;
            // Document number on the first line; the end date follows on a second line.
            lblDetailDepositDocNum.Text = pcurritem.docnum + "\n до " + pcurritem.enddate;

            lblDetailDepositDivName.Text = pcurritem.divname;
            lblDetailDepositDivAddress.Text = pcurritem.divaddress;

            SlFloatButton.IsVisible = false;

            StackLayoutSafeDetail.IsVisible = true;

            isActive = false;
        }



        /// <summary>
        /// Reverses DepositDetails: hides the panel and restores the floating button.
        /// OnButRetClicked calls it when back is pressed with details open.
        /// </summary>
        public void OnButClosePaymentOnceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;


            StackLayoutSafeDetail.IsVisible = false;

            SlFloatButton.IsVisible = true;

            isActive = false;
        }


        /// <summary>
        /// Pull-to-refresh. When busy, it just stops the spinner. Otherwise it detaches ItemsSource
        /// while DoSafe refills the shared collection, then reattaches it and stops the spinner.
        /// </summary>
        public async void OnListSafeRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                lstSafe.IsRefreshing = false;

                return;
            }

            isActive = true;


            lstSafe.ItemsSource = null;

            WaitCallbackFunc pCallWaitThreadStart = new WaitCallbackFunc(DoSafe);

            await App.RootPg.showWaitAsync2(pCallWaitThreadStart, DoSafeOk, null, SlPopupPage, SlPopupShadowPage);

            lstSafe.ItemsSource = safeItemCollection;
            isActive = false;

            lstSafe.IsRefreshing = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }



        /// <summary>
        /// Opens a PrintPDF page for the selected agreement's id. An empty or null id returns
        /// before the busy check. It reads pcurritem.id, so an agreement must have been selected,
        /// which is the case whenever the detail panel's button is visible.
        /// </summary>
        public async void OnButSafePrintClicked(object sender, EventArgs e)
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

            SlPopupWaitPage.IsVisible = true;

            // Keeps the wait overlay on screen for 500 ms before the PDF page is created and
            // pushed.
            await Task.Delay(500);

            PrintPDF pageWPDF = new PrintPDF("photopdfmailSafeAgreement");

            pageWPDF.SetIdItem(pcurritem.id);

            await Navigation.PushAsync(pageWPDF);

            SlPopupWaitPage.IsVisible = false;

            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }




        /// <summary>
        /// Work callback for showWaitAsync2. It resets vCountOper, lets SafeLoad fill
        /// safeItemCollection and the count, and hands the log status to App.RootPg. Any status
        /// other than "OK" also sets the wait-page error text to the message code followed by the
        /// message text.
        /// </summary>
        public void DoSafe()
        {
            String vmessagelog;
            String vmessagecode;
            String vmessagetext;

            vCountOper = 0;

            SafeClientClass.SafeLoad(safeItemCollection, out vmessagelog, out vmessagecode, out vmessagetext, out vCountOper);

            App.RootPg.SetRequestResult(vmessagelog);

            if (vmessagelog != "OK")
            {
                App.RootPg.SetWaitPageError(vmessagecode + vmessagetext);
            }
        }



        /// <summary>
        /// Completion callback. It shows the count as "label (n)", for example "(3)" for three
        /// records, and stamps the time in HH:mm dd.MM.yyyy form. Setting ItemsSource to null and
        /// back makes the ListView rebind to the refilled collection.
        /// </summary>
        public void DoSafeOk()
        {
            lblCountPayment.Text = LocalesClass.GetMessage("CurrentSafeDog") + " (" + vCountOper.ToString() + ")";

            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;

            lstSafe.ItemsSource = null;

            lstSafe.ItemsSource = safeItemCollection;

            StackLayoutStartSafe.IsVisible = true;
        }




        /// <summary>
        /// Swaps the round button for the full-screen float menu. The hide handler below does the
        /// reverse and has no busy check, so other handlers can call it while holding the flag.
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

        public void OnFloatMenuHideClicked(object sender, EventArgs e)
        {
            SlFloatButtonMenu.IsVisible = false;
            SlFloatButton.IsVisible = true;
        }


        /// <summary>
        /// Shows an error popup when nothing is selected; otherwise opens the extension page for
        /// pcurritem.
        /// </summary>
        public void OnButSafeExtendClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            if (pcurritem == null)
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("InputSourceNot"), LocalesClass.GetMessage("ERROR"),
                    LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;

                return;
            }

            // SafeExtendDetails is async void and not awaited, so isActive clears as soon as the
            // push starts, not when it finishes.
            SafeExtendDetails();

            isActive = false;
        }



        /// <summary>
        /// Hands the selected agreement to a new SafeCreatePage and pushes it.
        /// </summary>
        public async void SafeExtendDetails()
        {
            SafeCreatePage pageWCreate = new SafeCreatePage();

            pageWCreate.SetDogSafe(pcurritem);

            await Navigation.PushAsync(pageWCreate);
        }

        /// <summary>
        /// Hides the detail panel and starts the request flow. That flow checks isActive, so
        /// nothing further happens while another operation is running.
        /// </summary>
        public void CloseSafeDetail()
        {
            StackLayoutSafeDetail.IsVisible = false;

            OnButRequestDepositClicked(null, null);
        }



        /// <summary>
        /// Loads guarantee data for the selected agreement's id and document date under the wait
        /// overlay, with DoGuarantOk as the completion callback. It pushes the page only when
        /// App.errortext is empty.
        /// </summary>
        public async void OnButStartGuarant(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;

            GuarantPage pageWGuarant = new GuarantPage();

            pageWGuarant.SetTypeData(9, pcurritem.id, pcurritem.docdate);

            WaitCallbackFunc pCallWaitThreadStart = new WaitCallbackFunc(pageWGuarant.DoGuarant);

            await App.RootPg.showWaitAsync2(pCallWaitThreadStart, pageWGuarant.DoGuarantOk, null, SlPopupPage, SlPopupShadowPage);

            if (App.errortext != "")
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else
            {
                await Navigation.PushAsync(pageWGuarant);
            }

            isActive = false;
        }





        /// <summary>
        /// List row template. A background stack and a detail stack share grid cell 0,0, so the
        /// details draw over the background. The detail stack stacks four blocks: document number,
        /// expiry date, name with info, and division name with address. Labels are given the item
        /// property names docnum, expdate, name, info, divname and divaddress.
        /// </summary>
        public class lstSafeCell : ViewCell
        {
            public Grid grView;
            StackLayout slView;
            StackLayout slDoc;
            StackLayout slDate;
            StackLayout slInfo;
            StackLayout slDiv;

            public lstSafeCell()
            {
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                    "100*", "*");

                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background");

                StackLayout slDocView = new StackLayout
                {
                    Margin = new Thickness(10, 2, 10, 2), Padding = 0, Spacing = 0,
                    Children = {
                        CreatorClass.CreatorLabel(new Label { Text = "\uf0a0", WidthRequest = PrgConstants.GetRealWidthSize("130") },
                            "VFE,HS,VTE,HTS", "CentralPanel_Text", "100", "FA.Regular.LabelStyle"),
                        CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTE,FB,LBT", "CentralPanel_Text", "60", null,
                            "docnum")
                    }
                };

                slDoc = CreatorClass.CreatorStack(slDocView, "OH,HFE");

                // LayChild chains add children in order and return the same StackLayout.
                StackLayout slDate1View = new StackLayout { Margin = new Thickness(10, 0, 10, 2), Padding = 0, Spacing = 0 }.LayChild(CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTE,FB,LBT", "CentralPanel_Text", "48", null,
                        "expdate"));

                slDate = CreatorClass.CreatorStack(slDate1View, "OH,HFE");

                StackLayout slInfoView = new StackLayout { Margin = new Thickness(10, 0, 10, 2), Padding = 0, Spacing = 0 }.LayChild(CreatorClass.CreatorLabel(new Label(), "HTS,VTE",
                        "CentralPanel_Text", "50", null, "name"))
                                                            .LayChild(CreatorClass.CreatorLabel(new Label { Margin = new Thickness(15,0,15,0) }, "HTS,VTE",
                                                                    "CentralPanel_Text", "50", null, "info"));

                slInfo = CreatorClass.CreatorStack(slInfoView, "OH,HFE");

                StackLayout slDivView = new StackLayout { Margin = new Thickness(10, 0, 10, 2), Padding = 0, Spacing = 0 }.LayChild(CreatorClass.CreatorLabel(new Label(), "HTS,VTE,FB",
                        "CentralPanel_Text", "50", null, "divname"))
                                                            .LayChild(CreatorClass.CreatorLabel(new Label(), "HTS,VTE",
                                                                    "CentralPanel_Text", "56", null, "divaddress"));

                slDiv = CreatorClass.CreatorStack(slDivView, "HFE");


                grView.Children.Add(slView, 0, 0);

                StackLayout lstDetail = CreatorClass.CreatorStack(new StackLayout { Margin = 0, Padding = 0, Spacing = 0 }.LayChild(slDoc)
                                                                                        .LayChild(slDate)
                                                                                        .LayChild(slInfo)
                                                                                        .LayChild(slDiv), "HFE,VFE");

                // Added after slView, so it draws on top of the background stack in the same cell.
                grView.Children.Add(lstDetail, 0, 0);


                View = grView;
            }
        }

    }
}
