/*
 * Loads operation registries for a date range into a list, lets the user mark registries, and then
 * opens an OperationPage for them or a PDF print page for one registry. The bottom buttons set a
 * range of one month, three months or one year, or open a filter panel with two date pickers. Each
 * load hides the filter and detaches the list from its collection. It then passes
 * DoOperationReeStartTo (fetch) and DoOperationReeStartToOk (display) to
 * App.RootPg.showWaitAsync2, and afterwards checks whether the session has ended. The isActive
 * flag is a guard: handlers that check it return at once while another action holds it. Wait,
 * message, error, request and menu views live in SlPopupPage, which is stacked over
 * SlPopupShadowPage.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Essentials;

using ValsaTo;
using DalroNo;
using Newtonsoft.Json.Linq;
using static Xamarin.Essentials.Permissions;

namespace ValsaTo
{
    public class OperationReePage : ContentPage
    {
        /// <summary>
        /// Registries from the latest load; each item's isOn flag marks whether the user has
        /// selected it. The same instance is handed to OperationPage, so the selection travels with
        /// it.
        /// </summary>
        public ObservableCollection<OperationItemClass> operationReeStartItemCollection = new ObservableCollection<OperationItemClass>();
        /// <summary>
        /// Scratch reference reused by GetSelectedItems while it counts selected items.
        /// </summary>
        public OperationItemClass pcurritem = new OperationItemClass();
        /// <summary>
        /// Count of selected items computed by GetSelectedItems; zero blocks opening the operation
        /// page.
        /// </summary>
        public int selectedRec;
        /// <summary>
        /// When this is 1, the next selection event is ignored and the flag goes back to 0.
        /// </summary>
        public int detailsRow;
        /// <summary>
        /// Number of operations reported by the server load, shown in brackets in the header label.
        /// </summary>
        public int vCountOper = 0;
        public int vCountOperRee = 0;
        /// <summary>
        /// Guard shared by the handlers that check it: set while an action runs and cleared
        /// afterwards, so a second tap during a load or navigation does nothing.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// Pan gesture tracking: the initial values hold the first TotalX/TotalY seen during a pan,
        /// the final values hold the latest ones.
        /// </summary>
        double initialX = 0.0;
        double finalX = 0.0;
        double initialY = 0.0;
        double finalY = 0.0;
        public string vId = ""; // Проверка значения
        public int vIdRowSource = -1; // [1]- номер строки в списке
        public string vTypeSource = ""; // карта- employeecard; счет-accountnumber 
        public string vIdSource = ""; // id карты или счета
        public string vNumberSource = "";
        public string vNameSource = "";
        public string vNameSourceFull = "";
        public string vCurrency = "";
        public string vCurrencyISO = "";
        public string vDeviceId = "";
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        /// <summary>
        /// Dates of the last completed load in dd.MM.yyyy form. The print page uses these, not the
        /// pickers, so printing matches what is listed.
        /// </summary>
        string v_DateStart = "";
        string v_DateFinish = "";

        /// <summary>
        /// Number of items with isOn set, as shown in the bottom badge.
        /// </summary>
        int v_CountSelectOper = 0;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Seven rows (10,2,8,65,1,1,13 star units) in one column: row 0 is the top panel, row 2
        /// the count header, row 3 the list and row 6 the bottom buttons; rows 4 and 5 are thin
        /// spacers.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,8*,65*,1*,1*,13*","*",null,null,false);
        StackLayout CentralCurrentOperation = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10,0,10,0) }, "HFE,VFE", "ListInto_Background", null,null);
        /// <summary>
        /// Header above the list; after a load, DoOperationReeStartToOk replaces its text with the
        /// period and operation count.
        /// </summary>
        public Label lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text","60", null, null, "OperationReestrHeader");
        /// <summary>
        /// RecycleElement reuses cells, so each cell's state must come from bindings; the tap
        /// recognizer's parameter is bound for this reason and not set in code.
        /// </summary>
        ListView lstOperationRee = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement),"360","ListInto_Background", true);
        public StackLayout slTimeExec;
        public Label lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36",null,null,"OperationHeader");
        StandartButtonBottom SlBottomButton;
        /// <summary>
        /// Circle badge and count text, passed to the bottom button bar; CountStartReeOper shows
        /// both only when at least one registry is marked.
        /// </summary>
        Label lblCircleCount = CreatorClass.CreatorLabel(new Label(){IsVisible=false}, "HFE,VFE,HTC,VTC", "ButtonActiveAction_Background", "100", "FA.Solid.LabelStyle", null, "\uF111");
        Label lblDataCount = CreatorClass.CreatorLabel(new Label() { IsVisible = false }, "HFE,VFE,HTC,VTC,FB", "BottomActivePanel_Text", "46"); 
        StackLayout StackLayoutArchiveFilter;
        /// <summary>
        /// Pickers that define the load period; the month, quarter and year buttons overwrite them
        /// before loading.
        /// </summary>
        DatePicker dateStart = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70");
        DatePicker dateFinish = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70");
        /// <summary>
        /// Shadow and popup layers are added to the grid last, so they span all seven rows and draw
        /// above the rest of the page.
        /// </summary>
        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        public OperationReePage()
        {
            // The page draws its own top panel, so the platform navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
            StackLayout StPage = new StackLayout();
            StPage.Children.Add(StSlEmptyHaeder);
            StPage.Children.Add(StGrMain);
            Content = CreatorClass.CreatorStack(StPage, "HFE,VFE", "ListInto_Background",null,null);
            // Wires the top panel's back and main-menu buttons to this page's handlers.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("OperationReestrHeader"), OnButRetClicked,null, OnButRetMainMenuClicked);

            // Each row is built in code. The marker icon's colour is bound to selectcolor, and the
            // print arrow gets a single-tap recognizer whose CommandParameter is bound to
            // _currnumber. OnButPrintDetailClicked reads that value as the row's index.
            lstOperationRee.ItemTemplate = new DataTemplate(() =>
            {
                lstOperationCell opCell = new lstOperationCell();
                opCell.lbImg.SetBinding(Label.TextColorProperty, "selectcolor");
                var tr = new TapGestureRecognizer();
                tr.NumberOfTapsRequired = 1;
                // OnButPrintDetailClicked reads GestureRecognizers[0], so this tap recognizer must
                // stay the first one on lbArrowNext.
                tr.Tapped += OnButPrintDetailClicked;
                tr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                opCell.lbArrowNext.GestureRecognizers.Add(tr);
                return opCell;
            }
            );
            // Tapping toggles a row's isOn through ItemSelected; ItemTapped then clears the
            // selection so the same row can be tapped again.
            lstOperationRee.ItemTapped += Handle_ItemTapped;
            lstOperationRee.ItemSelected += Handle_ItemSelected;
            lstOperationRee.Refreshing += OnListOperationRefresh;
            CentralCurrentOperation.Children.Add(lstOperationRee);
            // Hidden filter panel with the period pickers and a load button; it covers the middle
            // of the page while visible.
            StackLayoutArchiveFilter = CreatorClass.CreatorStack(new StackLayout { Margin = 0, Padding = 10, IsVisible = false }, "HFE", "ListInto_Background");
            StackLayoutArchiveFilter.Children.Add(new StandartScrollView
            {
                Content = CreatorClass.CreatorMaterialStack(new StackLayout()
                { Spacing = 0, Padding = 0, Margin = 0, Children = {
                  new StackLayout() { HeightRequest = 10 },
                  CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC", "CentralPanel_Text", "70", null, null, "PaymentDatePeriod"),
                  new StackLayout() { HeightRequest = 10 },
                  CreatorClass.CreatorStack(new StackLayout{ Spacing=0,Margin=0, Padding= new Thickness(20,0,20,10),Children={
                         CreatorClass.CreatorStack(new StackLayout() { Spacing=0,Margin=0,Padding=0, Children = { dateStart, CreatorClass.CreatorEntryLine(new BoxView(),null,0) } },"HS"),
                         CreatorClass.CreatorStack(new StackLayout() { Spacing=0,Padding=0,Margin=new Thickness(10,0,0,0),Children = { dateFinish,CreatorClass.CreatorEntryLine(new BoxView(),null,0) } },"HEE"),
                  }},"HFE,OH"),
                  new StackLayout() { HeightRequest = 20 },
                  CreatorClass.CreatorStack(new StackLayout() { Margin = new Thickness(20, 0, 20, 0), Padding = 20,Spacing=0, Children={
                        new StandartActiveButton("PaymentLoadData", "80",OnButExecFilterDataClicked) } })
                }
                }, "List_Background", "VFE")  //StackLayoutArchiveFilter
            }
              );

            // Five captions and the five handlers after them appear in the same order: month,
            // three months, year, custom interval and open details; the two badge labels come
            // last.
            SlBottomButton = new StandartButtonBottom("270", 5, "OperationReestrFilterMonth,OperationReestrFilterQuoteYear,OperationReestrFilterYear,OperationReestrFilterInterval,OperationReestrDetail", "",
                OnButOperationReeMonthClicked, OnButOperationReeYearQuoteClicked, OnButOperationReeYearClicked, OnButIntervalClicked, OnButStartOperationSelectClicked,
                null,null,null,null,null,null,null,null,lblCircleCount, lblDataCount);

            // Time-of-data strip, built hidden; DoOperationReeStartToOk makes it visible after the
            // first successful display.
            StackLayout StSlTime = new StackLayout{ Spacing = 0, Padding = 0, Margin=0, IsVisible=false};
            StSlTime.Children.Add(CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1));
            StSlTime.Children.Add(lblTimeExec);
            slTimeExec = CreatorClass.CreatorStack(StSlTime, "HFE,VS", "NavigatePanel_Background");

            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(CentralCurrentOperation, 0, 3);
            StGrMain.Children.Add(StackLayoutArchiveFilter, 0, 1);
            // Spanning rows 1 to 6 lets the filter cover the header, list and bottom buttons while
            // it is open.
            Grid.SetRowSpan(StackLayoutArchiveFilter, 6);

            StGrMain.Children.Add(SlBottomButton, 0, 6);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            dateStart.Date = System.DateTime.Now;
            dateFinish.Date = System.DateTime.Now;
            lstOperationRee.ItemsSource = operationReeStartItemCollection;

            // The first period is the last three months. The list stays unbound and empty until a
            // load fills it.
            dateStart.Date = System.DateTime.Now.AddMonths(-3);
            dateFinish.Date = System.DateTime.Now;
            lstOperationRee.ItemsSource = null;
            DoOperationReeStartBefore();
            SetPopupData();

        } // constructor OperationReePage()

        /// <summary>
        /// Creates the popup views once and stacks them in SlPopupPage, where App.RootPg's popup
        /// methods can show them.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);

        } // SetPopupData

        /// <summary>
        /// Recounts marked items on every call instead of tracking changes. For example, 3 items
        /// with isOn out of 10 give "3" and a visible badge; with 0, both badge labels are hidden.
        /// </summary>
        public void CountStartReeOper()
        {
            this.v_CountSelectOper = 0;
            for (int i = 0; i < operationReeStartItemCollection.Count; i++)
            {
                if (operationReeStartItemCollection[i].isOn == true) 
                { 
                   this.v_CountSelectOper += 1; 
                }
            }
            lblDataCount.Text = this.v_CountSelectOper.ToString();
            lblCircleCount.IsVisible = false;
            lblDataCount.IsVisible = false;
            if (v_CountSelectOper > 0)
            {
                lblCircleCount.IsVisible = true;
                lblDataCount.IsVisible = true;
            }


        } // CountStartReeOper()

        /// <summary>
        /// Back goes one level at a time: first it closes an open popup, then it closes the filter
        /// panel, and only then does it remove the page from navigation.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            if (SlPopupPage.IsVisible) // есть активное окно
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            else if (StackLayoutArchiveFilter.IsVisible) // Если не активно и открыт фильтр архива
            {
                // Called directly, so it runs its own isActive check; isActive must be false here,
                // and it is, because this branch does not set it.
                OnButReturnOperationClicked(sender, e);
                return;
            }
            else
            {
                isActive = true;
                Navigation.RemovePage(this);
            }
        } // OnButRetClicked

        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            isActive = true;
            // Opens the main menu inside this page's popup layers.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;

        } // OnButRetMainMenuClicked


        /// <summary>
        /// Returning true stops the default hardware back; the same layered back logic runs on the
        /// main thread instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(()=>{
                OnButRetClicked(null,null);
            });
            return true;
        }

        /// <summary>
        /// Only shows the filter panel; loading waits for the panel's button, which uses the picker
        /// dates exactly as chosen.
        /// </summary>
        public void OnButIntervalClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            isActive = true;
            this.StackLayoutArchiveFilter.IsVisible = true;
            isActive = false;
        } // OnButIntervalClicked

        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // The null case also covers the event raised when Handle_ItemTapped clears the
            // selection, so that event toggles nothing.
            if (e.SelectedItem == null || isActive == true || detailsRow ==1)
            {
                detailsRow = 0; return;
            }
            OperationItemClass pcurritem = (OperationItemClass)((ListView)sender).SelectedItem;
            // Flips the mark on the chosen registry and refreshes the badge count; the icon colour
            // follows through the selectcolor binding.
            pcurritem.isOn = !pcurritem.isOn;
            CountStartReeOper();
        } // Handle_ItemSelected

        public void OnListOperationRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                // The pull-to-refresh indicator is always stopped, so the spinner does not stay
                // on.
                lstOperationRee.IsRefreshing = false;
                return;
            }
            isActive = true;
            isActive = false;
            lstOperationRee.IsRefreshing = false; // останавливается индикатор обновл
        } // OnListOperationRefresh

        public async void OnButPrintDetailClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            isActive = true;
            // Reads the row index bound to the arrow's tap recognizer; a value that does not parse
            // as an int is dropped and the guard is released.
            string dt = ((TapGestureRecognizer)(((Label)sender).GestureRecognizers[0])).CommandParameter.ToString();
            int resVal = 0;
            if (!int.TryParse(dt, out resVal)) { isActive = false; return; }
            int lstCount = operationReeStartItemCollection.Count;
            // Opens the print page only when the index falls within the collection. For example,
            // index 2 with 5 items prints item 2's id; index 7 matches no item and nothing opens.
            for (int i = 0; i < lstCount; i++)
            {
                if (i == (int)resVal)
                {
                    PrintPDF printForm = new PrintPDF("photopdfmailOperationRee");
                    // Passes the registry id with the dates of the last completed load.
                    printForm.SetReeData(this.operationReeStartItemCollection[i].id, this.v_DateStart, this.v_DateFinish);
                    await Navigation.PushAsync(printForm);
                    break;
                }
            }
            isActive = false;
        }

        public async void OnButExecFilterDataClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            isActive = true;
            try
            {
                // Loads with the picker dates as they are. Exceptions are swallowed so that
                // isActive is always reset afterwards.
                lstOperationRee.ItemsSource = null;
                DoOperationReeStartBefore();
                await App.RootPg.showWaitAsync2(this.DoOperationReeStartTo, this.DoOperationReeStartToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            isActive = false;
            try
            {
                // Runs after isActive is released, so a session-end redirect is not blocked by the
                // guard.
                await App.RootPg.ReturnToLoginPageIfSessionEnded(); // Проверка блокировки (если блокировка, возврат на форму входа)
            }
            catch { }

        } // OnButExecFilterDataClicked

        public async void OnButOperationReeYearClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            isActive = true;
            try
            {
                // Sets a one-year period ending now, then loads the same way as the filter button.
                dateStart.Date = System.DateTime.Now.AddYears(-1);
                dateFinish.Date = System.DateTime.Now;
                lstOperationRee.ItemsSource = null;
                DoOperationReeStartBefore();
                await App.RootPg.showWaitAsync2(this.DoOperationReeStartTo, this.DoOperationReeStartToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded(); // Проверка блокировки (если блокировка, возврат на форму входа)
            }
            catch { }

        } // OnButOperationReeYearClicked

        public async void OnButOperationReeYearQuoteClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            isActive = true;
            try
            {
                // Sets a three-month period ending now, the same range the page starts with.
                dateStart.Date = System.DateTime.Now.AddMonths(-3);
                dateFinish.Date = System.DateTime.Now;
                lstOperationRee.ItemsSource = null;
                DoOperationReeStartBefore();
                await App.RootPg.showWaitAsync2(this.DoOperationReeStartTo, this.DoOperationReeStartToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded(); // Проверка блокировки (если блокировка, возврат на форму входа)
            }
            catch { }

        } // OnButOperationReeYearQuoteClicked

        public async void OnButOperationReeMonthClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            isActive = true;
            // Sets a one-month period ending now; unlike the other period handlers, this one has
            // no try blocks around the load or the session check.
            dateStart.Date = System.DateTime.Now.AddMonths(-1);
            dateFinish.Date = System.DateTime.Now;
            DoOperationReeStartBefore();
            lstOperationRee.ItemsSource = null;
            await App.RootPg.showWaitAsync2(this.DoOperationReeStartTo, this.DoOperationReeStartToOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded(); // Проверка блокировки (если блокировка, возврат на форму входа)

        } // OnButOperationReeMonthClicked

        /// <summary>
        /// Counts the marked registries. With none marked, it shows an error popup and releases the
        /// guard; otherwise it prepares an OperationPage, loads its data through the wait popup and
        /// then pushes it.
        /// </summary>
        public async void GetSelectedItems()
        {
            if (isActive) return;
            isActive = true;
            int j = operationReeStartItemCollection.Count;
            this.selectedRec = 0;
            string pDateStart;
            string pDateFinish;

            for (int i = 0; i < j; i++)
            {
                pcurritem = operationReeStartItemCollection[i];
                if (pcurritem.isOn) { this.selectedRec += 1; }
            }
            if (this.selectedRec == 0)
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("BasketPaymentNotSelected"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"),"",null, this.SlPopupPage, this.SlPopupShadowPage);
                this.isActive = false;
                return;
            }
            // Загрузка операций для реестра
            OperationPage pageWOperation = new OperationPage();
            // The quoted dots in the format keep a literal '.' separator whatever the culture's
            // date separator is, giving two-digit day and month and a four-digit year.
            pDateStart = this.dateStart.Date.ToString("dd'.'MM'.'yyyy");
            pDateFinish = this.dateFinish.Date.ToString("dd'.'MM'.'yyyy");
            // Passes the current picker dates and the whole collection, with each item's isOn
            // flag, to the operation page.
            pageWOperation.setReeOperParam(pDateStart, pDateFinish, this.operationReeStartItemCollection);

            // The operation page's data is loaded before the page is pushed.
            await App.RootPg.showWaitAsync2(pageWOperation.DoOperation, pageWOperation.DoOperationOk, null, SlPopupPage, SlPopupShadowPage);
            await Navigation.PushAsync(pageWOperation);
            isActive = false;

        } // GetSelectedItems

        public void OnButStartOperationSelectClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            // The guard is released before the call because GetSelectedItems checks isActive
            // itself and would return at once if it were still set.
            isActive = true;
            isActive = false;
            GetSelectedItems();
        } // OnButStartOperationSelectClicked

        public void OnButReturnOperationClicked(object sender, EventArgs e)
        {
            if (isActive) return; // предыдущее действие выполняется
            isActive = true;
            this.StackLayoutArchiveFilter.IsVisible = false;
            isActive = false;

        } // OnButReturnOperationClicked

        /// <summary>
        /// A pan whose first recorded TotalX is greater than its last opens the menu, meaning a
        /// leftward swipe. For example, first 5 and last -40 give 5 &gt; -40, so the menu opens. A
        /// zero value means "not yet recorded", so a first TotalX of exactly 0 is skipped.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX==0) { initialX = e.TotalX; } else { finalX = e.TotalX; }
                if (initialY == 0) { initialY = e.TotalY; } else { finalY = e.TotalY; }
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                if (initialX > finalX) // влево
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                initialX = finalX = initialY = finalY = 0;
            }
            isActive = false;
        }

        public void OnButDateStartDownClicked(object sender, EventArgs e)
        {
            try
            {
                // Focus opens the platform's date picker dialog; any exception is ignored.
                this.dateStart.Focus(); // выпадает список выбора даты
            }
            catch { }
        } // OnButDateStartDownClicked

        public void OnButDateFinishDownClicked(object sender, EventArgs e)
        {
            try
            {
                this.dateFinish.Focus(); // выпадает список выбора даты
            }
            catch { }
        } // OnButDateFinishDownClicked

        // загрузка для списка операций реестра
        public void DoOperationReeStartBefore()
        {
            // Every load first closes the filter and shows the list area.
            this.StackLayoutArchiveFilter.IsVisible = false;
            CentralCurrentOperation.IsVisible = true;
        } // DoOperationReeStartBefore

        /// <summary>
        /// Fetch step run by showWaitAsync2. It stores the period, clears the collection and fills
        /// it with OperationStartReeLoad, and it reports the result code and any error text to
        /// App.RootPg.
        /// </summary>
        public void DoOperationReeStartTo()
        {
            string pServerResult = "";
            string pServerResultComment = "";
            string pResultText = "";

            string dateStart = this.dateStart.Date.ToString("dd'.'MM'.'yyyy");
            string dateFinish = this.dateFinish.Date.ToString("dd'.'MM'.'yyyy");
            // These saved dates are what the header and the print page show, even if the pickers
            // change later.
            this.v_DateStart = dateStart;
            this.v_DateFinish = dateFinish;
            // Clearing stops a new load from appending to the previous results; the list is
            // detached during the load and is bound again in DoOperationReeStartToOk.
            this.operationReeStartItemCollection.Clear();
            vCountOper = 0;

            // загрузка операций реестра
            OperationClientClass.OperationStartReeLoad(operationReeStartItemCollection, dateStart, dateFinish, out pServerResult, out pServerResultComment, out pResultText, out vCountOper);
            App.RootPg.SetRequestResult(pServerResult);
            if (pServerResult != "OK")
            {
                // показать ошибку
                App.RootPg.SetWaitPageError(pServerResultComment + pResultText);
            }
        } // DoOperationReeStartTo

        /// <summary>
        /// Display step. It reads v_DateStart, v_DateFinish and vCountOper set by
        /// DoOperationReeStartTo, so it must run after it. For example, a count of 12 ends the
        /// header with " (12)".
        /// </summary>
        public void DoOperationReeStartToOk()
        {
            lblCountPayment.Text = LocalesClass.GetMessage("OperationReestrHeader") + " " + this.v_DateStart + "-" + this.v_DateFinish + " (" + vCountOper.ToString() + ")";
            // Shows when the data was loaded, in HH:mm dd.MM.yyyy form.
            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            slTimeExec.IsVisible = true;
            // Setting ItemsSource to null first makes the ListView rebind even though the same
            // collection instance is assigned again.
            lstOperationRee.ItemsSource = null;
            lstOperationRee.ItemsSource = operationReeStartItemCollection;
            // Loaded items may already carry isOn values, so the badge is recounted.
            CountStartReeOper();
        } // DoOperationReeStartToOk

        /// <summary>
        /// Row layout: three rows (30,30,40) by five columns (9,53,25,10,3). The background stack
        /// spans the whole cell, and the icons fill column 0 across all rows.
        /// </summary>
        public class lstOperationCell : ViewCell
        {
            public Grid grView = CreatorClass.CreatorGrid(new Grid(),"ListInto_Background","30*,30*,40*", "9*,53*,25*,10*,3*");
            StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background");
            /// <summary>
            /// Solid square drawn over lbImgStatic's light square of the same glyph; its colour
            /// comes from the selectcolor binding set in the item template.
            /// </summary>
            public Label lbImg = CreatorClass.CreatorLabel(new Label { Text = "\uF0C8" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "50", "FA.Solid.LabelStyle");
            public Label lbImgStatic = CreatorClass.CreatorLabel(new Label { Text = "\uF0C8" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "80", "FA.Light.LabelStyle");
            public Label lbMsgCount = CreatorClass.CreatorLabel(new Label(), "VFE,HE,VTC,HTE", "CentralPanel_Text","60",null,null,"OperationReestrAllCount");
            public Label lbCount = CreatorClass.CreatorLabel(new Label(), "VFE,HE,VTC,HTE,FB,LBN", "CentralPanel_Text", "60",null, "countoper");
            public Label lbFormatAmount = CreatorClass.CreatorLabel(new Label(), "VFE,HE,VTC,HTE,FB,LBN", "CentralPanel_Text", "60", null, "amountpay");
            public Label lbNamePlat = CreatorClass.CreatorLabel(new Label(), "HS,VFE,HTS,VTS,FB,LBT", "CentralPanel_Text", "52", null, "nameplat");
            /// <summary>
            /// Print arrow in column 3 of the last row; the item template attaches the tap
            /// recognizer that opens the print page.
            /// </summary>
            public Label lbArrowNext = CreatorClass.CreatorLabel(new Label { Text = "\uF02F" }, "VFE,HFE,VTC,HTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle");
            public lstOperationCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 3);
                Grid.SetColumnSpan(slView, 5);
                // lbImgStatic is added before lbImg, so the bound-colour icon draws on top of the
                // static outline.
                grView.Children.Add(lbImgStatic, 0, 0);
                Grid.SetRowSpan(lbImgStatic, 3);
                grView.Children.Add(lbImg, 0, 0);
                Grid.SetRowSpan(lbImg, 3);
                grView.Children.Add(lbMsgCount, 1, 0);
                grView.Children.Add(lbCount, 3, 0);
                grView.Children.Add(lbFormatAmount, 2, 1);
                Grid.SetColumnSpan(lbFormatAmount, 2);
                grView.Children.Add(lbNamePlat, 1, 2);
                Grid.SetColumnSpan(lbNamePlat, 2);
                grView.Children.Add(lbArrowNext, 3, 2);
                grView.Margin = new Thickness(0,5,0,5);
                View = grView;
            } // lstOperationCell

        } // lstOperationCell

    } // public class OperationReePage : ContentPage

} // namespace ValsaTo
