/*
 * Shows the client's current or archived credits as a list, with a detail panel for one credit and
 * a button that opens its statement. The constructor builds every layer on one grid, binds the
 * list to creditItemCollection, wires list, swipe and button handlers, and calls SetPopupData last
 * to fill the popup layer. Loading goes through App.RootPg.showWaitAsync2, which is given DoCredit
 * to fill the collection through CreditClientClass.CreditLoad and DoCreditOk to update the header
 * and rebind the list. The isArchive flag chooses which set is loaded. The shared isActive flag
 * makes most handlers return at once while another one is running.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using DalroNo;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace ValsaTo
{
	public class CreditPage : ContentPage
    {
        /// <summary>
        /// Filled in place by CreditClientClass.CreditLoad in DoCredit and used as the list's
        /// ItemsSource; OnButCreditDetailClicked also indexes into it directly.
        /// </summary>
        public ObservableCollection<CreditItemClass> creditItemCollection;
        /// <summary>
        /// Credit shown by CreditDetails and handed to the statement page; it is null until a row
        /// is chosen, so it must be set before CreditDetails or DoCreditStatementTo runs.
        /// </summary>
        public CreditItemClass pcurritem;
        public int selectedRec = 0; //Индекс выделенной строки перед событием
        public int detailsRow = 0; //Индекс выделенной строки
        /// <summary>
        /// Record count returned by CreditLoad; DoCreditOk shows it in brackets in the header.
        /// </summary>
        public int vCountOper;

        #region "Элементы интерфейса"
        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;

        private RequestInfoView RegView;
        private MainMenuView MenuView;

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        private StackLayout StackLayoutStartCredit;
        public Label lblCountPayment;
        private ListView lstCredit;
        public StackLayout slTimeExec;
        public Label lblTimeExec;
        private StackLayout SlFloatButton;
        private StackLayout SlFloatButtonMenu;
        private StackLayout StackLayoutCreditDetail;
        private Label lblDetailCreditName;
        private Label lblDetailCreditAmount;
        private Label lblDetailCreditCurrency;
        private Label lblDetailCreditConditionExt;
        private Label lblDetailCreditDocNum;
        private StandartButtonBottom SlBottomButton;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;
        #endregion

        #region "Глобальные переменные и константы"
        /// <summary>
        /// Re-entry guard shared by most handlers: each returns while it is true, sets it for its
        /// own work and clears it afterwards. It stays true after OnButRetClicked removes the page.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// Read by DoCredit to choose current or archived credits and by DoCreditOk for the header
        /// text; the two menu buttons set it before loading.
        /// </summary>
        public bool isArchive = false;

        /// <summary>
        /// Pan tracking for OnPanUpdated, where 0.0 means "not yet recorded"; all four values are
        /// reset when a gesture starts and when it completes.
        /// </summary>
        double initialX;
        double finalX;
        double initialY;
        double finalY;
        #endregion
        public int vIsSchedule = 0;

        /// <summary>
        /// Public references to the popup layer and its shadow, assigned in SetPopupData.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Created in DoCreditStatementTo and pushed in DoCreditStatementToOk, so it only carries
        /// the page from one of these calls to the other.
        /// </summary>
        StatementPage pageCreditStatement;

        #region "Запуск страницы"
        public CreditPage()
        {
            //Инициализируем объекты
            creditItemCollection = new ObservableCollection<CreditItemClass>();

            StSlEmptyHaeder = new StandartMainEmptyHeader();

            #region "Main"
            // Children below are placed in rows 0 to 6, which matches the seven weights in this
            // string; spans of 7 cover the whole grid.
            StGrMain = new Grid().CreatorGrid("AllSpace_Background", "10*,2*,5*,70*,5*,3*,5*");

            StackLayoutStartCredit = new StackLayout { Padding = new Thickness(10, 0, 10, 0) }.CreatorStack("HFE,VFE", "CentralPanel_Background");

            lblCountPayment = new Label().CreatorLabel("HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "42", null, null, "OperationHeader");

            // RecycleElement makes the ListView reuse cells while scrolling, so each lstCreditCell
            // shows whatever item it is currently bound to.
            lstCredit = new ListView(ListViewCachingStrategy.RecycleElement).CreatorListView("480", "ListInto_Background", true);

            lblTimeExec = new Label().CreatorLabel("HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, null, "OperationHeader");

            lstCredit.ItemTemplate = new DataTemplate(() => { return new lstCreditCell(); });
            //События
            lstCredit.ItemTapped += Handle_ItemTapped;
            // Selecting a row opens the detail panel; tapping then clears the selection in
            // Handle_ItemTapped.
            lstCredit.ItemSelected += Handle_ItemSelected;
            lstCredit.Refreshing += OnListCreditRefresh;

            StackLayoutStartCredit.Children.Add(lstCredit);

            // This single recognizer is shared with the detail panel further down, so both panels
            // feed the same OnPanUpdated handler and the same pan fields.
            PanGestureRecognizer panGestureRecognizer = new PanGestureRecognizer();
            panGestureRecognizer.PanUpdated += OnPanUpdated;
            StackLayoutStartCredit.GestureRecognizers.Add(panGestureRecognizer);
            //Кнопка в правом нижнем углу
            SlFloatButton = new StackLayout
            {
                Margin = 0,
                Padding = new Thickness(0, 0, 20, 30),
                Spacing = 0,
                Children =
                {
                    new StandartRoundButton("\uF067","90","FA.Solid.LabelStyle",OnFloatMenuShowClicked),
                }
            }.CreatorStack("HEE,VEE");
            //Меню выбора текущих и архивных кредитов
            SlFloatButtonMenu = new StackLayout
            {
                Padding = new Thickness(20, 50, 20, 50),
                Margin = 0,
                Spacing = 15,
                IsVisible = false,
                Children =
                {
                    new StandartActiveButton("CreditCurrent","60",OnButCurrentCreditClicked,null,null,null,null,"outMenu"),
                    new StandartActiveButton("CreditArchive","60",OnButArchiveCreditClicked,null,null,null,null,"outMenu"),
                    new StackLayout {Margin = 0, 
                                     Padding = 0,
                                     Spacing = 0,
                                     Children = 
                                    {
                                        new StandartRoundButton("\uF00D","90","FA.Solid.LabelStyle",OnFloatMenuHideClicked)}
                                }.CreatorStack("HEE")
                }
            }.CreatorStack("HFE,VFE", "Shadow_Background");

            //Кнопка перехода к выписке по кредиту
            SlBottomButton = new StandartButtonBottom("300", 1, "DepositMustReestsNow", "\uF15C", OnButCreditCurrentReestrClicked);

            #endregion
            #region "CreditDetails"

            lblDetailCreditName = new Label().CreatorLabel("HFE,VC,HTC,VTC,FB", "CentralPanel_Text", "68",null, null);
            lblDetailCreditAmount = new Label().CreatorLabel("VC,HTE,VTC,FB", "CentralPanel_TextAdd", "62",null, null);
            lblDetailCreditCurrency = new Label().CreatorLabel("VE,HTS,VTE,FB", "CentralPanel_TextAdd", "56",null, null);
            lblDetailCreditConditionExt = new Label().CreatorLabel("HFE,VC,HTC", "CentralPanel_Text", "50",null, null);
            lblDetailCreditDocNum = new Label().CreatorLabel("HFE,VC,HTC,VTC,FB", "CentralPanel_TextAdd", "52",null, null);

            StackLayoutCreditDetail = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                Children =
                {
                    new StandartScrollView
                    {
                        Content = new StackLayout
                        {
                            Children =
                            {
                                new StackLayout { HeightRequest = 10 },
                                new StackLayout
                                {
                                    Padding = 10,
                                    Children =
                                    {
                                        lblDetailCreditName,
                                        new StackLayout
                                        {
                                            Children =
                                            {
                                                lblDetailCreditAmount,
                                                lblDetailCreditCurrency
                                            }
                                        }.CreatorStack("OH,HFE"),
                                        lblDetailCreditConditionExt,
                                        lblDetailCreditDocNum
                                    }
                                }.CreatorStack("HFE,VFE", "ListInto_Background"),
                                SlBottomButton
                            }
                        }.CreatorStack("VFE")
                    }
                }
            }.CreatorStack("HFE,VFE", "AllSpace_Background");
            // Same recognizer instance as the list panel, so a left swipe over the details also
            // opens the menu popup.
            StackLayoutCreditDetail.GestureRecognizers.Add(panGestureRecognizer);

            #endregion

            //Тень всплывающих окон
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // The system bar is hidden; StSlNavigatePanel provides the back and main menu buttons
            // instead.
            NavigationPage.SetHasNavigationBar(this, false);

            Content = new StackLayout
            {
                Children =
                        {
                            StSlEmptyHaeder,
                            StGrMain
                        }
            }.CreatorStack("HFE,VFE", "AllSpace_Background");

            // Back goes to OnButRetClicked and the menu button to OnButRetMainMenuClicked.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("CreditCurrent"), OnButRetClicked, null, OnButRetMainMenuClicked, null);

            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            //Строка под зеленой линией
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            //StackLayout отображения списка кредитов
            StGrMain.Children.Add(StackLayoutStartCredit, 0, 3);
            // The list covers rows 3 and 4.
            Grid.SetRowSpan(StackLayoutStartCredit, 2);

            slTimeExec = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                IsVisible = false,
                Children =
                {
                    new BoxView().CreatorEntryLine("Shadow_Navigate_1", 1, null, false),
                    lblTimeExec
                }
            }.CreatorStack("HFE,VS", "NavigatePanel_Background");

            StGrMain.Children.Add(slTimeExec, 0, 6);
            //FloatButton в правом нижнем углу
            StGrMain.Children.Add(SlFloatButton, 0, 3);
            // The float button shares rows 3 to 5 with the list and is added after it, so it is
            // drawn on top of the list.
            Grid.SetRowSpan(SlFloatButton, 3);
            //Меню FloatButton в правом нижнем углу
            StGrMain.Children.Add(SlFloatButtonMenu, 0, 0);
            // The float menu covers all seven rows as an overlay with its own background, hidden
            // until OnFloatMenuShowClicked.
            Grid.SetRowSpan(SlFloatButtonMenu, 7);
            //StackLayout детализации кредита
            StGrMain.Children.Add(StackLayoutCreditDetail, 0, 1);
            // The detail panel covers rows 1 to 6, so the navigation panel in row 0 stays visible
            // while details are shown.
            Grid.SetRowSpan(StackLayoutCreditDetail, 6);
            //Всплывающие окна
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            // The shadow and popup are added last, so they are drawn above every other child of
            // the grid.
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);
            //Передаем источник данных   
            lstCredit.ItemsSource = creditItemCollection;
            //Переконфигурируем Popup
            SetPopupData();
        }
        /// <summary>
        /// Must run after SlPopupPage and SlPopupShadowPage exist, which is why the constructor
        /// calls it at the end; each call adds five more views to the popup layer.
        /// </summary>
        public void SetPopupData()
        {
            //"Создаем объекты класса окон выдачи сообщений"
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();

            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            //Добавляем созданные объекты на всплывающую страницу
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);

            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            //Отдаем наружу для использования StackLayout
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }
        #endregion

        #region "Служебные методы"
        /// <summary>
        /// Back is handled from the top layer down: open popups first, then the detail panel, and
        /// only then the page itself.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            //Проверяем не нажали ли на эту же кнопку
            if (isActive)
                return;
            //При наличии всплывающих окон закрываем их
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            //При открытом окне детализации обрабатываем его
            if (StackLayoutCreditDetail.IsVisible)
            {
                // isActive is still false here, so OnButClosePaymentOnceClicked passes its own
                // guard and hides the details.
                OnButClosePaymentOnceClicked(sender, e);
                return;
            }
            //Закрываем страницу
            isActive = true;
            // isActive is left true, so handlers that fire after removal return at once.
            Navigation.RemovePage(this);
        }
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;

            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }
        /// <summary>
        /// isArchive is set before DoCredit reads it, and the list is detached so it stays empty
        /// until DoCreditOk rebinds it. Exceptions from the wait and from the session check are
        /// caught, and isActive is released between the two awaits.
        /// </summary>
        public async void OnButCurrentCreditClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;

            // Called directly, since this handler has already set isActive; it closes the menu
            // overlay and brings back the float button.
            OnFloatMenuHideClicked(null, null);
            StSlNavigatePanel.SetHeaderText(LocalesClass.GetMessageUpperStart("CreditCurrent"));
            isArchive = false;
            lstCredit.ItemsSource = null;

            try
            {
                await App.RootPg.showWaitAsync2(DoCredit, () => { DoCreditOk(); }, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }
        /// <summary>
        /// Same flow as OnButCurrentCreditClicked, but with isArchive set to true and the archive
        /// header text.
        /// </summary>
        public async void OnButArchiveCreditClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;

            OnFloatMenuHideClicked(null, null);
            StSlNavigatePanel.SetHeaderText(LocalesClass.GetMessageUpperStart("CreditArchive"));
            isArchive = true;
            lstCredit.ItemsSource = null;
            try
            {
                await App.RootPg.showWaitAsync2(DoCredit, () => { DoCreditOk(); }, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }
        #endregion

        #region "Работа со списком кредитов"
        /// <summary>
        /// Clearing the selection lets a later tap on the same row raise ItemSelected again; the
        /// null selection this raises is ignored by Handle_ItemSelected.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;//Деактивируем выделенную строку
        }
        /// <summary>
        /// Ignores the null that comes from clearing the selection, and any selection made while
        /// another handler holds isActive.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null || isActive)
                return;

            pcurritem = (CreditItemClass)((ListView)sender).SelectedItem;
            CreditDetails();
        }
        /// <summary>
        /// Finds the credit from the index stored as CommandParameter of the first gesture
        /// recognizer on the tapped Grid.
        /// </summary>
        public void OnButCreditDetailClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            //Определяем выбранный кредит и передаем в "детализацию"
            int vIndex;
            // A parameter that is not an integer ends the handler and releases isActive.
            if (!int.TryParse(((sender as Grid).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter.ToString(), out vIndex))
            {
                isActive = false;
                return;
            }

            // The parsed index must fall inside creditItemCollection, or the indexer throws.
            pcurritem = creditItemCollection[vIndex];
            // Released before CreditDetails, which has its own guard and would otherwise return
            // without showing anything.
            isActive = false;

            CreditDetails();
        }
        /// <summary>
        /// DoCreditStatementTo builds the statement page and DoCreditStatementToOk pushes it;
        /// isActive stays set until the push and the optional delay are over.
        /// </summary>
        public async void OnButCreditCurrentReestrClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;

            try
            {
                await App.RootPg.showWaitAsync2(DoCreditStatementTo, () => { DoCreditStatementToOk(); }, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            // When App.RootPg asks for it, waits ConfigClass.waitAfterPush before releasing
            // isActive, so taps right after the push are still ignored.
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }
        #endregion

        #region "Обработка событий жестов"
        /// <summary>
        /// Opens the menu popup on a leftward swipe. For example, Running updates with TotalX -5
        /// and then -60 give initialX -5 and finalX -60, and Completed sees -5 &gt; -60.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    initialX = finalX = initialY = finalY = 0.0;
                    break;

                case GestureStatus.Running:
                    // The first nonzero Running value becomes the start; later values overwrite
                    // the end. After only one update, finalX stays 0 and the start is compared
                    // with 0.
                    if (initialX == 0.0)
                        initialX = e.TotalX;
                    else
                        finalX = e.TotalX;

                    if (initialY == 0.0)
                        initialY = e.TotalY;
                    else
                        finalY = e.TotalY;
                    break;

                case GestureStatus.Completed:
                    // Only horizontal movement decides; the Y values are recorded but not
                    // compared.
                    if (initialX > finalX)
                    { //Движение влево
                        App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                    }
                    initialX = finalX = initialY = finalY = 0.0;
                    break;
            }
            isActive = false;
        }
        #endregion

        #region "Получение информации по кредиту"
        //Просмотр детальной информации по кредиту
        public void CreditDetails()
        {
            if (isActive)
                return;
            isActive = true;
            //Заполняем шаблон информацией
            lblDetailCreditName.Text = pcurritem.name;
            lblDetailCreditAmount.FormattedText = pcurritem.formatamount;
            lblDetailCreditCurrency.Text = pcurritem.curriso;
            lblDetailCreditConditionExt.Text = pcurritem.info;
            lblDetailCreditDocNum.Text = pcurritem.docnum + " " + pcurritem.docdate;

            // The float button is hidden while details are open; OnButClosePaymentOnceClicked
            // shows it again.
            SlFloatButton.IsVisible = false;
            StackLayoutCreditDetail.IsVisible = true;

            isActive = false;
        }
        public void OnButClosePaymentOnceClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;

            StackLayoutCreditDetail.IsVisible = false;
            SlFloatButton.IsVisible = true;

            isActive = false;
        }
        //Обновление реестра
        public async void OnListCreditRefresh(object sender, EventArgs e)
        {
            // A pull while busy only stops the refresh indicator, so the list does not stay in
            // refreshing state.
            if (isActive)
            {
                lstCredit.IsRefreshing = false;
                return;
            }
            isActive = true;
            // The list is detached during the load and rebound afterwards, even when the load
            // fails or throws.
            lstCredit.ItemsSource = null;

            try
            {
                await App.RootPg.showWaitAsync2(DoCredit, () => DoCreditOk(), null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            lstCredit.ItemsSource = creditItemCollection;
            isActive = false;

            lstCredit.IsRefreshing = false;

            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }
        /// <summary>
        /// CreditLoad fills creditItemCollection and returns the response code, error text, detail
        /// text and count. Any response other than "OK" passes the error and detail text, joined
        /// without a separator, to the wait page.
        /// </summary>
        public void DoCredit()
        {
            string v_output_resp = "";
            string v_output_err = "";
            string v_output_detail = "";
            vCountOper = 0;

            // isArchive decides whether current or archived credits are requested.
            CreditClientClass.CreditLoad(creditItemCollection, isArchive, out v_output_resp, out v_output_err, out v_output_detail, out vCountOper);
            App.RootPg.SetRequestResult(v_output_resp);
            if (v_output_resp != "OK")
                App.RootPg.SetWaitPageError(v_output_err + v_output_detail);
        }
        public void DoCreditOk()
        {
            // Builds the header as the localized title plus the count, for example "(3)" after the
            // title when vCountOper is 3.
            if (isArchive)
                lblCountPayment.Text = LocalesClass.GetMessage("CreditArchive") + " (" + vCountOper.ToString() + ")";
            else
                lblCountPayment.Text = LocalesClass.GetMessage("CreditCurrent") + " (" + vCountOper.ToString() + ")";

            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;

            // Setting null and then the collection again forces the ListView to rebind to the
            // refilled collection.
            lstCredit.ItemsSource = null;
            lstCredit.ItemsSource = creditItemCollection;
        }

        /// <summary>
        /// Prepares the statement page for pcurritem in a fixed order: PreparePage, then
        /// AgreementDetails, then DoStatementTo, then DoStatementToOk.
        /// </summary>
        public void DoCreditStatementTo()
        {
            pageCreditStatement = new StatementPage();
            pageCreditStatement.PreparePage(1, null, pcurritem);
            pageCreditStatement.AgreementDetails();
            pageCreditStatement.DoStatementTo();
            pageCreditStatement.DoStatementToOk();

            // If App.errortext holds any text, the page is dropped and "OK" is not reported to the
            // wait page.
            if (App.errortext != "")
            {
                pageCreditStatement = null;
                GC.Collect();
                return;
            }
            // Reported only after the page has been prepared; DoCreditStatementToOk then pushes
            // pageCreditStatement.
            App.RootPg.SetRequestResult("OK");
        }
        public async void DoCreditStatementToOk()
        {
            await Navigation.PushAsync(pageCreditStatement);
        }
        #endregion
        #region "Служебные функции"
        public void OnFloatMenuShowClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            SlFloatButton.IsVisible = false;
            SlFloatButtonMenu.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Has no isActive guard, so the menu handlers can call it while they already hold the
        /// flag.
        /// </summary>
        public void OnFloatMenuHideClicked(object sender, EventArgs e)
        {
            SlFloatButtonMenu.IsVisible = false;
            SlFloatButton.IsVisible = true;
        }
        #endregion

        /// <summary>
        /// Row template for the credit list, with four horizontal stacks for name, amount, document
        /// data and info. Several of the last string arguments (name, curriso, docnum, docdate,
        /// info) are the same member names that CreditDetails reads from CreditItemClass.
        /// </summary>
        public class lstCreditCell : ViewCell
        {
            public Grid grView;
            StandartListStack slView;
            StackLayout slName;
            StackLayout slAmount;
            StackLayout slDoc;
            StackLayout slInfo;
            public lstCreditCell()
            {
                grView = new Grid().CreatorGrid("List_Background", "100*,5");

                slView = new StandartListStack();
                slView.Spacing = 0;
                slView.Margin = new Thickness(0);
                slView.Padding = new Thickness(0);

                // Icon label followed by the credit name.
                slName = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Spacing = 0,
                    Children =
                    {
                        new Label{Text = "\uF51E"}.CreatorLabel("HS,VFE,VTS,HTC", "CentralPanel_Icon", "80", "FA.Regular.LabelStyle"),
                        new Label().CreatorLabel("HFE,HTC,VTC,FB,LBT", "ListInto_Text", "60", null, "name")
                    },
                    Margin = new Thickness(10, 2, 10, 2)
                }.CreatorStack("HFE,OH");

                // Three labels in one row: expdate at the start, amount filling the space, curriso
                // at the end.
                slAmount = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Spacing = 0,
                    Children =
                    {
                        new Label().CreatorLabel("HS,HTS,VTC,FB", "ListInto_Text", "42"  , null, "expdate"),
                        new Label().CreatorLabel("HFE,HTE,VTE,FB,LBN", "ListIntoAdd_Text", "56"  , null, "amount"),
                        new Label().CreatorLabel("HEE,HTE,VTE,FB", "ListIntoAdd_Text", "56"  , null, "curriso")
                        },
                    Margin = new Thickness(10, 2, 10, 2)
                }.CreatorStack("HFE,OH");

                // Document number and date side by side, spaced 5 apart.
                slDoc = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Spacing = 5,
                    Children =
                    {
                        new Label().CreatorLabel("HTS,VTC", "ListIntoAdd_Text", "42"  , null, "docnum"),
                        new Label().CreatorLabel("HTS,VTC", "ListIntoAdd_Text", "42"  , null, "docdate")
                        },
                    Margin = new Thickness(10, 2, 10, 2)
                }.CreatorStack("HFE,OH");

                // Extra info text, with its own margin on the label instead of on the stack.
                slInfo = new StackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0,
                    Children =
                    {
                        new Label{Margin = new Thickness(15,0,15,5) }.CreatorLabel("HTS,VTC,LBT", "ListInto_Text", "36"  , null, "info")
                    }
                }.CreatorStack("HFE,VEE");

                slView.Children.Add(slName);
                slView.Children.Add(slAmount);
                slView.Children.Add(slDoc);
                slView.Children.Add(slInfo);

                // The list stack takes the first cell of a grid with two columns, 100* and 5.
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 1);
                Grid.SetColumnSpan(slView, 1);

                View = grView;
            }
        }
    }
}
