/*
 * Shows the statement for one deposit or credit agreement, with a header block holding that
 * agreement's details above a pull-to-refresh list of its operations. The constructor builds the
 * layout and popup views once. PreparePage then sets the statement type and binds the matching
 * empty collection. AgreementDetails fills the header and sets the id and currency that the load
 * uses. A refresh hands DoStatementTo and DoStatementToOk to App.RootPg.showWaitAsync2, and the
 * shared isActive flag keeps the navigation, refresh and pan handlers from overlapping.
 */
using System;
using Xamarin.Forms;
using DalroNo;
using System.Collections.ObjectModel;

namespace ValsaTo
{
        public class StatementPage : ContentPage
    {
        /// <summary>
        /// Re-entry flag shared by the back, menu, refresh and pan handlers; each one returns at
        /// once while it is true, so a second tap or pull is ignored while an action is in
        /// progress.
        /// </summary>
        public bool isActive = false;
        public int selectedRec = 0;
        /// <summary>
        /// Operation count that the load call returns through its out parameter in DoStatementTo;
        /// it is reset to 0 before each load and shown by DoStatementToOk.
        /// </summary>
        public int vCountOper = 0;
        /// <summary>
        /// Id and currency code of the chosen agreement, set by AgreementDetails and passed to the
        /// statement load; until AgreementDetails runs they are null.
        /// </summary>
        public string vSelectedId;
        public string vSelectedCurriso;
        /// <summary>
        /// Pan tracking state for OnPanUpdated, where 0 means no reading captured yet, so all four
        /// are zeroed when a gesture starts and when it completes.
        /// </summary>
        double initialX = 0;
        double finalX = 0;
        double initialY = 0;
        double finalY = 0;
        /// <summary>
        /// The agreements passed to PreparePage; AgreementDetails reads the deposit one when it is
        /// not null and otherwise the credit one.
        /// </summary>
        public DepositItemClass pcurritemdepos;
        public CreditItemClass pcurritemcred;
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        /// <summary>
        /// Backing lists for the ListView; PreparePage and the refresh code pick one by
        /// vTypeStatement, and the load calls fill the chosen one in place.
        /// </summary>
        public ObservableCollection<DepositItemClass> depositItemCollection = new ObservableCollection<DepositItemClass>();
        public ObservableCollection<CreditItemClass> creditItemCollection = new ObservableCollection<CreditItemClass>();
        /// <summary>
        /// 0 selects the deposit path, and any other value, including the initial -1, selects the
        /// credit path in every branch below.
        /// </summary>
        public int vTypeStatement = -1;
        /// <summary>
        /// Row template with three rows and four columns, where the outer columns are thin margins;
        /// the background stack spans the whole grid, the info label spans all rows in column 1,
        /// and currency, amount and date are stacked in column 2.
        /// </summary>
        public class lstStatementCell : ViewCell
        {
            public Grid grView;
            private StackLayout slView;
            public Label lbInfo, lbCurrency, lbFormatAmount, lbDate;
            public lstStatementCell()
            {
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "30*,30*,40*", "1*,60*,38*,1*", null, null);
                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
                lbInfo = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HSE,VS,HTS,VTS", "CentralPanel_Text", "52", null, "info", null, null, null, null);
                lbCurrency = CreatorClass.CreatorLabel(new Label(), "HE,VC,HTE,VTC,FB", "CentralPanel_Text", "60", null, "curriso", null, null, null, null);
                lbFormatAmount = CreatorClass.CreatorLabel(new Label(), "HE,VS,HTS,VTC,FB,LBN", "CentralPanel_Text", "60", null, "amount", null, null, null, null);
                lbDate = CreatorClass.CreatorLabel(new Label(), "HE,VS,HTS,VTC", "CentralPanel_Text", "60", null, "expdate", null, null, null, null);
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 3);
                Grid.SetColumnSpan(slView, 4);
                grView.Children.Add(lbInfo, 1, 0);
                Grid.SetRowSpan(lbInfo, 3);
                grView.Children.Add(lbCurrency, 2, 0);
                // The amount's text color is bound to isoncolor on each item, so the color can
                // differ from row to row.
                lbFormatAmount.SetBinding(Label.TextColorProperty, "isoncolor");
                grView.Children.Add(lbFormatAmount, 2, 1);
                grView.Children.Add(lbDate, 2, 2);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Rows by the numbered comment: 0 navigation panel, 2 agreement detail block, 4 operation
        /// count, 5 the list; rows 1, 3 and 6 are spacers, and the popup layers span all seven.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
            //0               1           2            3              4               5               6
            "10*,              1*,         16*,           1*,           8*,             62*,           2*",
            "*",
            null, null, false);

        StackLayout StackLayoutStatement = CreatorClass.CreatorStack(new StackLayout { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background", null, null);
        public Label lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "50", null, null, "OperationHeader", null, null, null);
        /// <summary>
        /// With RecycleElement, cell instances are reused for different items as the list scrolls.
        /// </summary>
        ListView lstStatement = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "400", "ListInto_Background", true);
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow(); // Замощение всей видимой части страницы
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup(); // Popup для страницы
        public StackLayout slTimeExec;
        public Label lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, null, "OperationHeader", null, null, null);
        StackLayout StackLayoutActionButton;
        private StackLayout slDetail = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
        /// <summary>
        /// Header grid with the same shape as a list row: name and amount in row 0, the document
        /// number in column 1 spanning rows 1 and 2, and the currency in column 2, row 1.
        /// </summary>
        public Grid StAgrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "30*,30*,39*", "2*,56*,40*,2*", null, null, false);
        public Label lblDetailName = CreatorClass.CreatorLabel(new Label(), "HS,VC,HTS,VTC,LBT", "CentralPanel_Text", "56", null, null, null, null, null, null),
            lblDetailAmount = CreatorClass.CreatorLabel(new Label(), "HE,VC,HTE,VTC,FB,LBN", "CentralPanel_Text", "56", null, null, null, null, null, null),
            lblDetailDocNum = CreatorClass.CreatorLabel(new Label(), "HS,VS,HTS,VTS", "CentralPanel_Text", "60", null, null, null, null, null, null),
            lblDetailCurrency = CreatorClass.CreatorLabel(new Label(), "HE,VC,HTE,VTC,FB", "CentralPanel_Text", "56", null, null, null, null, null, null);
        public StatementPage()
        {
            // The popup shadow and popup stacks are added to StGrMain last, so they are drawn
            // above all other rows.
            NavigationPage.SetHasNavigationBar(this, false);
            StackLayout StackLayoutAll = new StackLayout();
            StackLayoutAll.Children.Add(StSlEmptyHaeder); // Пустая панель в которой рисуется фон нижней панели
            StackLayoutAll.Children.Add(StGrMain); // Общий контейнер для всей страницы
            Content = CreatorClass.CreatorStack(StackLayoutAll, "HFE,VFE", "ListInto_Background", null, null); // Общий контейнер
            // Стандартный компонент - "NavigatePanel"
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("DepositMustReestsNow"), OnButRetClicked, null, OnButRetMainMenuClicked, null, null, null);
            lstStatement.ItemTemplate = new DataTemplate(() =>
            {
                return new lstStatementCell();
            });
            // Tapping only clears the selection, so a row never stays highlighted.
            lstStatement.ItemTapped += Handle_ItemTapped;
            lstStatement.Refreshing += OnListStatementRefresh;
            StackLayoutStatement.Children.Add(lstStatement);
            StAgrMain.Children.Add(slDetail, 0, 0);
            Grid.SetRowSpan(slDetail, 3);
            Grid.SetColumnSpan(slDetail, 4);
            StAgrMain.Children.Add(lblDetailName, 1, 0);
            StAgrMain.Children.Add(lblDetailAmount, 2, 0);
            StAgrMain.Children.Add(lblDetailDocNum, 1, 1);
            Grid.SetRowSpan(lblDetailDocNum, 2);
            StAgrMain.Children.Add(lblDetailCurrency, 2, 1);
            // Основные данные от агрегатного договора
            StackLayoutActionButton = CreatorClass.CreatorStack(new StackLayout { Margin = new Thickness(10, 0, 10, 0), Children = { StAgrMain } }, "HFE,VFE", null, null, null);
            slTimeExec = CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Padding = 0, Margin = 0, IsVisible = false, Children = { CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1, null, false), lblTimeExec } }, "HFE,VS", "NavigatePanel_Background", null, null);
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StackLayoutActionButton, 0, 2);
            StGrMain.Children.Add(lblCountPayment, 0, 4);
            StGrMain.Children.Add(StackLayoutStatement, 0, 5);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);
            // The popup views are created after SlPopupPage exists, since field initializers have
            // already run at this point.
            SetPopupData(); // Заполнение всплывающих объектов
        }
        // установить данные страницы
        public void PreparePage(int typeStatement, DepositItemClass pdepos = null, CreditItemClass pcred = null)
        {
            vTypeStatement = typeStatement;
            pcurritemdepos = pdepos;
            pcurritemcred = pcred;
            if (typeStatement == 0)
            {
                depositItemCollection.Clear();
                lstStatement.ItemsSource = depositItemCollection;
            }
            else
            {
                creditItemCollection.Clear();
                lstStatement.ItemsSource = creditItemCollection;
            }
        }
        /// <summary>
        /// All five popup views share one container, and their order in Children sets their
        /// stacking, with MenuView added last and so drawn on top.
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
        }
        /// <summary>
        /// Copies the agreement into the header labels and into vSelectedId and vSelectedCurriso,
        /// with the deposit taking priority when both are set; document number and date are joined
        /// by one space, so "N1" and "D1" give "N1 D1".
        /// </summary>
        public void AgreementDetails()
        {
            if (pcurritemdepos != null)
            {
                lblDetailName.Text = pcurritemdepos.name;
                lblDetailAmount.Text = pcurritemdepos.amount;
                lblDetailCurrency.Text = pcurritemdepos.curriso;
                lblDetailDocNum.Text = pcurritemdepos.docnum + " " + pcurritemdepos.docdate;
                vSelectedId = pcurritemdepos.id;
                vSelectedCurriso = pcurritemdepos.curriso;
            }
            else
            {
                lblDetailName.Text = pcurritemcred.name;
                lblDetailAmount.Text = pcurritemcred.amount;
                lblDetailCurrency.Text = pcurritemcred.curriso;
                lblDetailDocNum.Text = pcurritemcred.docnum + " " + pcurritemcred.docdate;
                vSelectedId = pcurritemcred.id;
                vSelectedCurriso = pcurritemcred.curriso;
            }
        }
        /// <summary>
        /// When the popup layer is visible it is closed and the page stays; otherwise the page
        /// removes itself from the navigation stack and isActive stays true, so later handler calls
        /// on this instance return at once.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            if (this.SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
            }
            else
            {
                isActive = true;
                Navigation.RemovePage(this);
            }
        }
        /// <summary>
        /// Opens the main menu popup over this page through the root page, under the same isActive
        /// guard.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// If another action holds isActive, the spinner is stopped and nothing loads. Otherwise
        /// the list is detached, the load runs through showWaitAsync2, and the collection that
        /// matches vTypeStatement is attached again.
        /// </summary>
        public async void OnListStatementRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                lstStatement.IsRefreshing = false;
                return;
            }
            isActive = true;
            // Detaching the source leaves the list empty while DoStatementTo runs, and
            // it is attached again once the load ends.
            lstStatement.ItemsSource = null;
            // Exceptions from the wait call are discarded, so the list is always rebound and
            // isActive is always cleared afterwards.
            try
            {
                await App.RootPg.showWaitAsync2(DoStatementTo, DoStatementToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            // Rebinding here as well as in DoStatementToOk gives the list a source again even when
            // that callback is not reached.
            if (vTypeStatement == 0)
                lstStatement.ItemsSource = depositItemCollection;
            else
                lstStatement.ItemsSource = creditItemCollection;
            isActive = false;
            lstStatement.IsRefreshing = false;
            // The session check runs only after isActive is cleared and the spinner is stopped,
            // and its exceptions are discarded too.
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }
        /// <summary>
        /// Swipe tracking: the first nonzero TotalX of a Running update becomes initialX and later
        /// updates overwrite finalX. On Completed, initialX greater than finalX means a leftward
        /// move and opens the menu popup; readings of 5 then -40 give 5 &gt; -40, so the menu
        /// opens.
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
                if (initialX == 0)
                    initialX = e.TotalX;
                else
                    finalX = e.TotalX;
                if (initialY == 0)
                    initialY = e.TotalY;
                else
                    finalY = e.TotalY;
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
        /// Loads into the collection chosen by vTypeStatement for vSelectedId and vSelectedCurriso,
        /// with status, error code, error message and count returned as out parameters.
        /// </summary>
        public void DoStatementTo()
        {
            string vStatus = "";
            string ErrCode = "";
            string ErrMsg = "";
            vCountOper = 0;
            if (vTypeStatement == 0)
                DepositClientClass.DepositStatementLoad(depositItemCollection, vSelectedId, vSelectedCurriso, out vStatus, out ErrCode, out ErrMsg, out vCountOper);
            else
                CreditClientClass.CreditStatementLoad(creditItemCollection, vSelectedId, vSelectedCurriso, out vStatus, out ErrCode, out ErrMsg, out vCountOper);
            // The status is always reported to the root page; any status other than "OK" also
            // sends ErrCode and ErrMsg, joined with no separator, as the wait page error.
            App.RootPg.SetRequestResult(vStatus);
            if (vStatus != "OK")
                App.RootPg.SetWaitPageError(ErrCode + ErrMsg);
        }
        /// <summary>
        /// Updates the count header, so 7 operations give the SelectDepositStatement text followed
        /// by " (7)", and stamps the local time in HH:mm dd.MM.yyyy form.
        /// </summary>
        public void DoStatementToOk()
        {
            lblCountPayment.Text = LocalesClass.GetMessage("SelectDepositStatement") + " (" + vCountOper.ToString() + ")";
            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;
            // Setting ItemsSource to null first makes the following assignment a real change even
            // when the same collection object is assigned again, so the ListView rebinds.
            lstStatement.ItemsSource = null;
            if (vTypeStatement == 0)
                lstStatement.ItemsSource = depositItemCollection;
            else
                lstStatement.ItemsSource = creditItemCollection;
        }
    }
}
