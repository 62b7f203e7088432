/*
 * Shows a list of debt operations, lets the user mark rows, pick a payment source and run the
 * marked rows. The constructor builds the layout, fills the shared source list and takes the first
 * source. Pull-to-refresh loads rows through DoOperDebtTo and DoOperDebtToOk, and the run buttons
 * execute them through execOperDebtTo and execOperDebtToOk, both via App.RootPg.showWaitAsync2.
 * The v* source fields are written by ReturnInputItemSource and read by execOperDebtTo. Most
 * handlers share the isActive flag, so only one runs at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using DalroNo;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using ZXing;
using ZXing.QrCode;
using ZXing.Common;

using Plugin.Connectivity;

namespace ValsaTo
{


    /// <summary>
    /// Page holding the debt list, the source panel, the run time line and the bottom button bar,
    /// with a popup layer over all of them.
    /// </summary>
    public class OperationDebtPage : ContentPage
    {
        /// <summary>
        /// Busy flag. A handler sets it while it works and clears it afterwards, and most handlers
        /// return at once while it is set.
        /// </summary>
        public bool isActive;
        /// <summary>
        /// Number of rows with isOn set, counted again each time OnButStartApproveBasketClicked
        /// runs.
        /// </summary>
        public int selectedRec;
        public int detailsRow;

        /// <summary>
        /// Index of the current source in inputSourceItemCollection. It is -1 until
        /// ReturnInputItemSource is called with a non-negative index.
        /// </summary>
        public int vIdRowSource;
        /// <summary>
        /// The fields from here down to vDeviceId are copied from the chosen source. execOperDebtTo
        /// reads the type, id, number, currency and device id.
        /// </summary>
        public string vTypeSource;
        public string vIdSource;
        public string vNumberSource;
        public string vNameSource;
        public string vNameSourceFull;
        public string vCurrency;
        public string vCurrencyISO;
        public string vDeviceId;

        /// <summary>
        /// Popup views made in SetPopupData and added to SlPopupPage.
        /// </summary>
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        SourcePaymentView SrView;

        /// <summary>
        /// Public handles to the popup and shadow layouts, assigned at the end of SetPopupData.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Horizontal and vertical pan samples. They are reset to zero when a gesture starts and
        /// when it completes.
        /// </summary>
        private double initialX = 0;
        private double finalX = 0;
        private double initialY = 0;
        private double finalY = 0;

        /// <summary>
        /// Rows loaded by OperationDebtLoad and bound to lstBasket. A row's isOn marks it for
        /// execution and for the count badge.
        /// </summary>
        public ObservableCollection<OperationItemClass> operdebtItemCollection = new ObservableCollection<OperationItemClass>();
        /// <summary>
        /// Set inside the counting loop, so after the loop it holds the last row.
        /// </summary>
        public OperationItemClass pcurritem;
        /// <summary>
        /// Currently chosen source. Null means none is chosen, and OnButStartApproveBasketClicked
        /// then returns without doing anything.
        /// </summary>
        public InputSourceItemClass pitemsource;

        /// <summary>
        /// Static, so every instance of this page shares it, and each constructor call fills it
        /// again.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        /// <summary>
        /// Row count reported by OperationDebtLoad in DoOperDebtTo and shown by DoOperDebtToOk.
        /// </summary>
        int vCount;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        
        public StandartNavigateTopPanel StSlNavigatePanel;

        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid { }, "ListInto_Background",
                                                "10*,2*,6*,17*,45*,4*,4*,12*",
                                                "*",
                                                null, null, false);

        StackLayout StackLayoutOperDebt = CreatorClass.CreatorStack(new StackLayout { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background", null, null);

        public Label lblCountPayment = CreatorClass.CreatorLabel(new Label { }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, null, "OperationHeader", null, null, null);

        ListView lstBasket = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "450", "ListInto_Background", true);

        public StackLayout slTimeExec;
        public Label lblTimeExec = CreatorClass.CreatorLabel(new Label { }, "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, null, "OperationHeader", null, null, null);

        StackLayout SlSourceData;

        StackLayout SlFirterSource;
        StackLayout sHeaderSelectted;
        Label sHeaderSourceType;
        Label sHeaderSelectNow;
        Label sHeaderIcon;
        Label sHeaderIconClose;

        StackLayout StackLayoutCurrentSource;
        Label imgCurrentSource;
        Label lblCurrentNumberSource;
        Label lblCurrentRestSource;
        Label lblCurrentCurrencySource;
        Label lblCurrentNameSource;

        Label lblCircleCount;
        Label lblDataCount;
        /// <summary>
        /// Marked row count shown on the badge by CountStartReeOper.
        /// </summary>
        int v_CountSelectOper;
        /// <summary>
        /// Error text from the last DebtExec call. execOperDebtToOk appends it to the success
        /// message even when the request was OK.
        /// </summary>
        string v_ClientError = "";

        StandartButtonBottom SlBottomButton;

        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        public OperationDebtPage()
        {
            #region public переменные данной формы
            isActive = false;

            vIdRowSource = -1;
            vTypeSource = "";
            vIdSource = "";
            vNumberSource = "";
            vNameSource = "";
            vNameSourceFull = "";
            vCurrency = "";
            vCurrencyISO = "";
            vDeviceId = "";

            #endregion

            // Only receives out values that are thrown away.
            string s = "";
            
            // Badge icon and count label start hidden and are handed to the bottom bar.
            // CountStartReeOper shows them when at least one row is marked.
            lblCircleCount = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HFE,VFE,HTC,VTC", "ButtonActiveAction_Background", "100", "FA.Solid.LabelStyle", null, "\uF111", null, null, null);
            lblDataCount = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HFE,VFE,HTC,VTC,FB", "BottomActivePanel_Text", "46", null, null, null, null, null, null);

            NavigationPage.SetHasNavigationBar(this, false);
            Content = CreatorClass.CreatorStack(new StackLayout { Children = { StSlEmptyHaeder, StGrMain } }, "HFE,VFE", "ListInto_Background", null, null);

            // The back button goes to OnButRetClicked and the menu button to
            // OnButRetMainMenuClicked.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("DebtHeader"), OnButRetClicked, null, OnButRetMainMenuClicked, null, null, null);

            // Tapping clears the selection so the same row can raise ItemSelected again on the
            // next tap. The null selection that clearing causes is ignored by Handle_ItemSelected.
            lstBasket.ItemTapped += Handle_ItemTapped;
            lstBasket.ItemTemplate = new DataTemplate(() =>
            {
                return new lstBasketCell();
            });
            lstBasket.ItemSelected += Handle_ItemSelected;
            // Pull-to-refresh is the only place shown here that loads the rows.
            lstBasket.Refreshing += OnListPaymentRefresh;
            StackLayoutOperDebt.Children.Add(lstBasket);

            // A horizontal swipe over the list can open the main menu; see OnPanUpdated.
            PanGestureRecognizer panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            StackLayoutOperDebt.GestureRecognizers.Add(panGesture);

            // The out parameters return the header and current-source labels, which
            // ReturnInputItemSource fills later. Select goes to OnButSelectReturnSourceClicked and
            // cancel goes to OnButCancelSourceClicked.
            SlSourceData = new StandartItemSource("SourceFilterBind",
                                  out sHeaderSourceType,
                                  out sHeaderSelectNow,
                                  out sHeaderIcon,
                                  out sHeaderIconClose,
                                  out SlFirterSource,
                                  out sHeaderSelectted,
                                  out imgCurrentSource,
                                  out lblCurrentNumberSource,
                                  out lblCurrentRestSource,
                                  out lblCurrentCurrencySource,
                                  out lblCurrentNameSource,
                                  out StackLayoutCurrentSource,
                                  OnButSelectReturnSourceClicked,
                                  OnButCancelSourceClicked);
            SlSourceData.Margin = new Thickness(10, 0, 10, 5);
            
            // Three buttons whose handlers follow the same order as the keys: go to basket, run
            // marked rows, run all rows. The count badge is attached to the bar.
            SlBottomButton = new StandartButtonBottom("300", 3,
                               "GoToBasket,PaymentOnly,PaymentAll",
                               "\uF07A,\uF14A,\uF560",
                               OnButGoToBacketClicked, OnButStartApproveBasketClicked, OnButStartApproveBasketAllClicked,
                               lblIconDop1: lblCircleCount, lblTextDop1: lblDataCount);

            slTimeExec = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                IsVisible = false,
                Children = {
                    CreatorClass.CreatorEntryLine(new BoxView(),"Shadow_Navigate_1", 1),
                    lblTimeExec
                }
            }, "HFE,VS", "NavigatePanel_Background");

            // The rows used are 0 for navigation, 2 for the count, 3 for the source, 4 for the
            // list, 5 for the time line and 7 for the buttons. Rows 1 and 6 stay empty.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(lblCountPayment, 0, 2);

            StGrMain.Children.Add(SlSourceData, 0, 3);

            StGrMain.Children.Add(StackLayoutOperDebt, 0, 4);

            StGrMain.Children.Add(slTimeExec, 0, 5);

            StGrMain.Children.Add(SlBottomButton, 0, 7);
            
            // Shadow and popup are added last and span all eight rows, so they cover the whole
            // page when shown.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 8);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 8);

            operdebtItemCollection.Clear();
            lstBasket.ItemsSource = operdebtItemCollection;

            // Fills the shared source list for the national currency and drops the three out
            // strings. With at least one source, the first one becomes current. With none,
            // pitemsource stays null and the run buttons do nothing.
            SourceItemClass.DoInputSourceCurrency(inputSourceItemCollection, "0", ConfigClass.CurrencyNac, out s, out s, out s);
            if (inputSourceItemCollection.Count > 0)
            {
                StackLayoutCurrentSource.IsVisible = true;
                pitemsource = inputSourceItemCollection[0];
                ReturnInputItemSource(0);
            }

            SetPopupData();

        }

        /// <summary>
        /// Makes new popup views and appends them to SlPopupPage. Each call adds another set.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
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

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }


        /// <summary>
        /// Counts rows with isOn and updates the badge. For example, five rows with two marked show
        /// "2" and the badge is visible; zero marked hides it. Called after a toggle and after each
        /// load.
        /// </summary>
        public void CountStartReeOper()
        {
            v_CountSelectOper = 0;
            for(int i = 0; i < operdebtItemCollection.Count; i++)
            {
                if(operdebtItemCollection[i].isOn)
                { v_CountSelectOper++; }
            }
            lblDataCount.Text = v_CountSelectOper.ToString();

            lblCircleCount.IsVisible = false;
            lblDataCount.IsVisible = false;

            if (v_CountSelectOper > 0)
            {
                lblCircleCount.IsVisible = true;
                lblDataCount.IsVisible = true;
            }

        }

        /// <summary>
        /// While a popup is open, back closes the popup instead of leaving the page. Otherwise the
        /// page removes itself and leaves isActive set, so its handlers stop acting.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            if (SlPopupPage.IsVisible == true)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            isActive = true;
            Navigation.RemovePage(this);

        }

        /// <summary>
        /// Opens the main menu in this page's popup layer.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;

        }

        /// <summary>
        /// Runs only with a source chosen and at least one marked row. With no marked rows it shows
        /// an error message and stops.
        /// </summary>
        public void OnButStartApproveBasketClicked(object sender, EventArgs e)
        {
            //пускать только при выбранном оригинальном источнике
            if (pitemsource == null)
            {
                return;
            }

            // The source check comes before the busy check, so returning for a missing source
            // leaves isActive untouched.
            if (isActive)
                return;
            isActive = true;

            int vrowcountItemsSource = operdebtItemCollection.Count;

            // Reset before counting so the total reflects only the rows marked now.
            selectedRec = 0;
            for (int i = 0; i < vrowcountItemsSource; i++)
            {
                pcurritem = operdebtItemCollection[i];
                if (pcurritem.isOn)
                {
                    selectedRec++;
                }
            }
            if (selectedRec == 0)
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("BasketPaymentNotSelected"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            try
            {
                // StartExecOperDebt is async void, so this call returns at its first await and the
                // try only sees exceptions raised before that point.
                StartExecOperDebt();
            }
            catch
            { }

            isActive = false;

        }

        /// <summary>
        /// Marks every row, then clears isActive before delegating, because
        /// OnButStartApproveBasketClicked returns at once while it is set. Rows stay marked even if
        /// that call stops for a missing source.
        /// </summary>
        public void OnButStartApproveBasketAllClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            SelectAllRows();
            isActive = false;
            OnButStartApproveBasketClicked(sender, e);
        }

        /// <summary>
        /// Builds a BasketPage and runs its load and completion methods under the wait view. If
        /// App.errortext is empty afterwards, the basket is inserted beneath this page and this
        /// page is popped, so back from the basket skips this page. Otherwise the basket is dropped
        /// and the user stays here.
        /// </summary>
        public async void OnButGoToBacketClicked(object sender, EventArgs e)
        {
            
            if (isActive)
                return;
            isActive = true;

            try
            {
                GC.Collect();

                BasketPage pageWBasket = new BasketPage();
                                
                await App.RootPg.showWaitAsync2(pageWBasket.DoBasketTo, pageWBasket.DoBasketToOk, null, SlPopupPage, SlPopupShadowPage);
                

                if (App.errortext != "")
                { pageWBasket = null; }
                else
                {
                    Navigation.InsertPageBefore(pageWBasket, this);
                    // With ConfigureAwait(false) the rest may resume off the UI thread. Only the
                    // optional delay and the isActive reset follow.
                    await Navigation.PopAsync().ConfigureAwait(false);
                    
                }
             }
            catch { }
            // Waits the configured time before releasing isActive when App.RootPg asks for a pause
            // after navigation.
            if (App.RootPg.IsWaitAfterPush) { await Task.Delay(ConfigClass.waitAfterPush); }
            isActive = false;

        }
        
        /// <summary>
        /// When another action is running, this only stops the refreshing spinner and does not
        /// load.
        /// </summary>
        public async void OnListPaymentRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                lstBasket.IsRefreshing = false;
                return;
            }
            isActive = true;
            // The list is detached before loading so the collection can be refilled off the list;
            // it is attached again once the load ends, whatever the result.
            lstBasket.ItemsSource = null;
            try
            {
                // DoOperDebtTo sends the request and fills the rows, and DoOperDebtToOk updates
                // the labels and list from the result.
                await App.RootPg.showWaitAsync2(DoOperDebtTo, DoOperDebtToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            lstBasket.ItemsSource = operdebtItemCollection;
            isActive = false;
            lstBasket.IsRefreshing = false;
            // ReturnToLoginPageIfSessionEnded runs after every refresh, whether the request succeeded or failed;
            // its exceptions are swallowed so the refreshing spinner is already off.
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
            
        }

        /// <summary>
        /// The first nonzero Running TotalX becomes initialX and each later one becomes finalX. On
        /// Completed the menu opens when initialX &gt; finalX. For example, samples 12 then -80
        /// open the menu. A single sample of 12 leaves finalX at 0, and 12 &gt; 0 also opens it. Y
        /// samples are recorded but do not affect the outcome.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = 0;
                finalX = 0;
                initialY = 0;
                finalY = 0;
            }

            if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0)
                { initialX = e.TotalX; }
                else
                { finalX = e.TotalX; }

                if(initialY == 0)
                { initialY = e.TotalY; }
                else
                { finalY = e.TotalY; }

            }

            if (e.StatusType == GestureStatus.Completed)
            {
                // Together the two tests amount to initialX > finalX. Equal values do nothing.
                if ((initialX < finalX) == false)
                {
                    if (initialX > finalX)
                    {
                        App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                    }
                }

                initialX = 0;
                finalX = 0;
                initialY = 0;
                finalY = 0;
            }
            isActive = false;
        }

        /// <summary>
        /// Sets isOn on every row without updating the badge.
        /// </summary>
        public void SelectAllRows()
        {
            int vrowcountItemsSource;
            vrowcountItemsSource = operdebtItemCollection.Count;
            for (int i = 0; i < vrowcountItemsSource; i++)
            {
                operdebtItemCollection[i].isOn = true;
            }
        }

       

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// Ignores the null selection caused by Handle_ItemTapped and any tap during busy work.
        /// Otherwise it flips the row's mark and recounts. The cell binds its icon colour to
        /// selectcolor.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if( (e.SelectedItem == null)  || (isActive == true))
            { return; }
            OperationItemClass pselitem = (OperationItemClass)((ListView)sender).SelectedItem;
            pselitem.isOn = !pselitem.isOn;
            CountStartReeOper();
        }




        /// <summary>
        /// Opens the source dialog over the shared source list. SetSelectedDataReturnSource is
        /// called back with the choice.
        /// </summary>
        public void OnButSelectReturnSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            try
            {
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedDataReturnSource, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            isActive = false;
            return;

        }

        /// <summary>
        /// A null choice clears pitemsource and hides the current-source panel, but the v* fields
        /// keep their old values. Otherwise the chosen item's _currnumber is used as its index into
        /// inputSourceItemCollection.
        /// </summary>
        public void SetSelectedDataReturnSource()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                //если пользователь сбросил нажатием кнопки отмена
                pitemsource = null;
                StackLayoutCurrentSource.IsVisible = false;
                return;
            }
            
            pitemsource = App.RootPg.DialogModalSourceItemSelected;

            ReturnInputItemSource(pitemsource._currnumber);
            StackLayoutCurrentSource.IsVisible = true;
        }

        /// <summary>
        /// Negative indexes are ignored. An index at or past Count makes the collection indexer
        /// throw ArgumentOutOfRangeException. The method copies the source's fields into the v*
        /// fields and its texts into the panel labels.
        /// </summary>
        public void ReturnInputItemSource(int oitem)
        {
            if (oitem < 0)
                return;

            InputSourceItemClass pdata = inputSourceItemCollection[oitem];

            vIdRowSource = oitem;
            vTypeSource = pdata.typesource;
            vIdSource = pdata.idsource;
            vNumberSource = pdata.numbersource;
            vNameSource = pdata.namesource;
            vNameSourceFull = pdata.namesourcefull;
            vCurrency = pdata.currency;
            vCurrencyISO = pdata.currencyiso;
            vDeviceId = pdata.deviceid;

            imgCurrentSource.Text = pdata.imagelabel;
            lblCurrentNumberSource.Text = pdata.numbersource;
            lblCurrentCurrencySource.Text = pdata.currencyiso;
            lblCurrentNameSource.Text = pdata.namesource;
            lblCurrentRestSource.Text = pdata.reststr;

            // The balance label is shown only when the source says its financial data is visible.
            lblCurrentRestSource.IsVisible = pdata.financyaldata_isvisible;
        }

        /// <summary>
        /// Runs the execution under the wait view, then lets App.RootPg return to login when the
        /// session has ended.
        /// </summary>
        public async void StartExecOperDebt()
        {
            
            await App.RootPg.showWaitAsync2(execOperDebtTo, execOperDebtToOk, null, SlPopupPage, SlPopupShadowPage);
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// OperationDebtLoad fills operdebtItemCollection in place and reports the row count in
        /// vCount. On a non-OK result, the error and message are joined into the wait view's error.
        /// </summary>
        public void DoOperDebtTo()
        {
            string requestresult = "";
            string rez_Err = "";
            string rez_Mess = "";

            vCount = 0;

            OperationClientClass.OperationDebtLoad(operdebtItemCollection, out requestresult, out rez_Err, out rez_Mess, out vCount);

            App.RootPg.SetRequestResult(requestresult);
            if (requestresult != "OK")
            { App.RootPg.SetWaitPageError(rez_Err + rez_Mess); }
           
        }

        /// <summary>
        /// Does its work only when App.requestresult is "OK". It then sets the header to the
        /// localized text plus the row count and stamps the time as hours, minutes, day, month and
        /// year. Clearing and rebinding ItemsSource makes the list show the refilled rows. The
        /// badge is recounted in every case.
        /// </summary>
        public void DoOperDebtToOk()
        {
            if (App.requestresult == "OK")
            {
                lblCountPayment.Text = LocalesClass.GetMessage("DebtHeaderList") + " " + vCount.ToString();

                lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
                
                lblTimeExec.IsVisible = true;
                slTimeExec.IsVisible = true;
                SlBottomButton.setVisibleToLabel(1, false);

                // The source panel is shown only when rows were loaded.
                if (vCount > 0)
                { SlSourceData.IsVisible = true; }
                else
                { SlSourceData.IsVisible = false; }

                lstBasket.ItemsSource = null;
                lstBasket.ItemsSource = operdebtItemCollection;

            }
            CountStartReeOper();
        }


        /// <summary>
        /// With no source type, returns before any request and before SetRequestResult is called.
        /// For type "account", the id is sent empty and the source number goes as the card
        /// argument; other types send the id with an empty card.
        /// </summary>
        public void execOperDebtTo()
        {
            string requestresult = "";
            string rez_Err = "";
            string rez_Mess = "";

            string v_idsource = vIdSource;
            string v_card = "";

            if(vTypeSource == "")
            {
                return;
            }

            if(vTypeSource == "account")
            {
                v_idsource = "";
                v_card = vNumberSource;
            }

            // Sends the rows together with the source arguments. Which rows are executed depends
            // on DebtExec, which gets the whole collection.
            OperationClientClass.DebtExec(operdebtItemCollection, v_idsource, v_card, vCurrency, vDeviceId, out requestresult, out rez_Err, out rez_Mess);

            App.RootPg.SetRequestResult(requestresult);
            
            // Kept for execOperDebtToOk whatever the result.
            v_ClientError = rez_Err;

            if (requestresult != "OK")
            { App.RootPg.SetWaitPageError(rez_Err + rez_Mess); }


        }
        /// <summary>
        /// Shows the localized success text, then a line break and any client error returned by
        /// DebtExec.
        /// </summary>
        public void execOperDebtToOk()
        {
            SlBottomButton.setVisibleToLabel(1, true);
            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("SuccessMove")+"\n "+ v_ClientError);
        }

        /// <summary>
        /// Clears the dialog's choice and releases isActive before calling
        /// SetSelectedDataReturnSource, so that method takes its null branch and hides the source
        /// panel.
        /// </summary>
        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            App.RootPg.DialogModalSourceItemSelected = null;
            isActive = false;
            SetSelectedDataReturnSource();
        }

        /// <summary>
        /// Row cell. Grid.Children.Add takes column then row: the background spans every cell, the
        /// two square icons overlap in column 0 across three rows, and date and time sit in row 0.
        /// Amount and currency sit in row 1, and the destination spans columns 1 to 3 in row 2.
        /// </summary>
        public class lstBasketCell : ViewCell
        {
            public Grid grView = CreatorClass.CreatorGrid(new Grid { }, "ListInto_Background",
                                                "25*,25*,50*",
                                                "10*,30*,40*,20*",
                                                null, null, false);
            private StackLayout slView = CreatorClass.CreatorListStack(new StackLayout { }, "List_Background");

            public Label lbImg = CreatorClass.CreatorLabel(new Label { Text = "\uF0C8" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "50", "FA.Solid.LabelStyle", null);
            public Label lbImgStatic = CreatorClass.CreatorLabel(new Label { Text = "\uF0C8" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "80", "FA.Light.LabelStyle", null);

            public Label lbDatePlat = CreatorClass.CreatorLabel(new Label { }, "HS,VC,HTS,VTC,LBT", "CentralPanel_Text", "60", null, "dateplat");
            public Label lbTimePlat = CreatorClass.CreatorLabel(new Label { }, "HS,VC,HTS,VTC,LBT", "CentralPanel_Text", "60", null, "timeplat");
            public Label lbAmount = CreatorClass.CreatorLabel(new Label { }, "VFE,HTE,VTE,FB,LBN", "CentralPanel_Text", "60", null, "amountpay");
            public Label lbCurrency = CreatorClass.CreatorLabel(new Label { }, "HFE,VFE,HTC,VTE,FB", "CentralPanel_Text", "60", null, "currencyiso");
            public Label lbDestination = CreatorClass.CreatorLabel(new Label { }, "HTS,VTC", "CentralPanel_Text", "56", null, "nameplatext");

            public lstBasketCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 3);
                Grid.SetColumnSpan(slView, 4);

                grView.Children.Add(lbImgStatic, 0, 0);
                Grid.SetRowSpan(lbImgStatic, 3);

                // Added after lbImgStatic so it draws on top. Its colour, bound to selectcolor, is
                // what distinguishes marked rows.
                grView.Children.Add(lbImg, 0, 0);
                Grid.SetRowSpan(lbImg, 3);
                lbImg.SetBinding(Label.TextColorProperty, "selectcolor");

                grView.Children.Add(lbDatePlat, 1, 0);
                grView.Children.Add(lbTimePlat, 2, 0);

                grView.Children.Add(lbAmount, 2, 1);
                grView.Children.Add(lbCurrency, 3, 1);

                grView.Children.Add(lbDestination, 1, 2);
                Grid.SetColumnSpan(lbDestination, 3);

                // The vertical margin separates neighbouring rows in the list.
                grView.Margin = new Thickness(0, 5, 0, 5);

                View = grView;
            }

        }

    }
}
