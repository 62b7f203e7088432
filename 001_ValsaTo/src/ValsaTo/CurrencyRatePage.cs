/*
 * Shows a full-screen list of currency rates, with a back button in the header and an overlay
 * popup layer for wait, message, error, request and menu views. The constructor builds a seven-row
 * grid and places the navigation panel and the list in it. It then stacks the popup shadow and the
 * popup over all rows and fills the popup through SetPopupData. The list is bound to
 * currencyItemCollection, which DoCurrency passes to CurrencyClass.CurrencyOnlineStart. The button
 * handlers share the isActive flag, so taps are ignored while one is running, and the flag stays
 * set once the page removes itself.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using DalroNo;

namespace ValsaTo
{
    public class CurrencyRatePage : ContentPage
    {
        /// <summary>
        /// Re-entry guard shared by both button handlers and item selection: it is set around popup
        /// work and left true after the page removes itself from navigation.
        /// </summary>
        public bool isActive;

        public int selectedRec;
        public int IsStarted;

        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;

        public StackLayout SlPopExt;
        public StackLayout SlShadExt;
        
        /// <summary>
        /// Assigned as the list's ItemsSource in the constructor; because it is observable, items
        /// added or removed later appear in the list without resetting the source.
        /// </summary>
        public ObservableCollection<CurrencyItemClass> currencyItemCollection = new ObservableCollection<CurrencyItemClass>();
        

        public BankDivisionItemClass pcurritem;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();

        public StandartNavigateTopPanel StSlNavigatePanel;

        /// <summary>
        /// Seven weighted rows totalling 100: the header takes row 0 (10%), the list covers rows 2
        /// to 4 (8+60+4 = 72%), and rows 1, 5 and 6 hold nothing from this page; there is a single
        /// star column.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,8*,60*,4*,4*,12*","*", null, null, false);
        StackLayout StackLayoutCurrency = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
            Padding = new Thickness(10, 0, 10, 0)
        };

        /// <summary>
        /// RecycleElement reuses cells as rows scroll, so each cell must take its per-item values
        /// from bindings rather than setting them once.
        /// </summary>
        ListView lstCurrency = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "350", "ListInto_Background", false);

        StackLayout SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StackLayout SlPopupPage = new StandartMainPageSlPopup();

        public CurrencyRatePage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            StackLayout stackLayoutMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children = {
                StSlEmptyHaeder,
                StGrMain}
            };

            Content = stackLayoutMain;

            // Both the caption and the value in the cell's third row bind IsVisible to the item's
            // _notconvert, so the pair always shows or hides together.
            lstCurrency.ItemTemplate = new DataTemplate(() =>
            {
                lstCurrencyCell currCell = new lstCurrencyCell();
                currCell.lbratenbu.SetBinding(IsVisibleProperty, "_notconvert");
                currCell.lbratenbut.SetBinding(IsVisibleProperty, "_notconvert");
                return currCell;
            });

            lstCurrency.ItemTapped += Handle_ItemTapped;
            lstCurrency.ItemSelected += Handle_ItemSelected;
          
            StackLayoutCurrency.Children.Add(lstCurrency);

            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("CurrencyRateHeader"),
                OnButRetClicked, null, null, "false", null, null);

            StGrMain.Children.Add(StSlNavigatePanel,  0, 0);
            StGrMain.Children.Add(StackLayoutCurrency, 0, 2);
            Grid.SetRowSpan(StackLayoutCurrency, 3);


			// The shadow and popup are added after the content so they draw above it, and each
			// spans all seven rows to cover the whole page.
			StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
			Grid.SetRowSpan(SlPopupShadowPage, 7);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
			Grid.SetRowSpan(SlPopupPage, 7);

            currencyItemCollection.Clear();
            lstCurrency.ItemsSource = currencyItemCollection;
           
            SetPopupData();

        }
		/// <summary>
		/// Creates the five popup views, adds them to the popup layer in order and exposes the
		/// popup and shadow layouts through SlPopExt and SlShadExt. Each call adds five more
		/// children.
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

			SlPopExt = SlPopupPage;
			SlShadExt = SlPopupShadowPage;

		}
		/// <summary>
		/// With the popup visible, this closes it through App.RootPg and releases the guard.
		/// Otherwise it removes this page and leaves isActive true, so repeated taps during removal
		/// do nothing.
		/// </summary>
		public void OnButRetClicked(object sender, EventArgs e)
		{
			if (isActive)
			{
				return;
			}
			else
			{
				if (SlPopupPage.IsVisible)
				{
					isActive = true;
					App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
					isActive = false;
					return;
				}
				else
				{
					isActive = true;
					Navigation.RemovePage(this);
					return;
				}
			}
		}
		/// <summary>
		/// Shows the main menu in this page's popup and shadow layers through App.RootPg, with
		/// isActive held only for the duration of the call.
		/// </summary>
		public void OnButRetMainMenuClicked(object sender, EventArgs e)
		{
			if (isActive)
			{
				return;
			}
			else
			{
				isActive = true;

				App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
				isActive = false;
				return;

			}
		}

        /// <summary>
        /// Clearing SelectedItem makes the ListView raise ItemSelected with a null item, which
        /// Handle_ItemSelected returns from, so a tapped row does not stay highlighted.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; // de-select the row
			
		}
		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null || isActive)
			{
				return;
			}
		}
		/// <summary>
		/// Passes the same collection the list is bound to, so whatever CurrencyOnlineStart puts
		/// into it is what the list shows.
		/// </summary>
		public void DoCurrency()
		{
			CurrencyClass.CurrencyOnlineStart(currencyItemCollection);
		}


		/// <summary>
		/// Row template for one currency: a 3x3 grid (rows 35/35/30, columns 25/37/38) with a
		/// background stack spanning every cell. The ISO label fills column 0, captions sit in
		/// column 1 and values in column 2, with one row each for buy, sell and the third rate.
		/// </summary>
		public class lstCurrencyCell : ViewCell
        {
            Grid grView = CreatorClass.CreatorGrid(new Grid (), "ListInto_Background", "35*,35*,30*", "25*,37*,38*", null, null, false);
            StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);

            public Label lbball = CreatorClass.CreatorLabel(new Label { Text = "\uF111" }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "200", "FA.Light.LabelStyle", null, null, null, null, null);

            public Label lbisostr = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "50", null, "currisostr", null, null, null, null);

            public Label lbratebuy = CreatorClass.CreatorLabel(new Label(), "LBN,HCE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, null, "CurrencyRateBuy", null, null, null);
            public Label lbratesell = CreatorClass.CreatorLabel(new Label(), "LBN,HCE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, null, "CurrencyRateSell", null, null, null);
            public Label lbratenbu = CreatorClass.CreatorLabel(new Label(), "LBN,HCE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, null, "CurrencyRateNbu", null, null, null);


            public Label lbratebuyt = CreatorClass.CreatorLabel(new Label(), "LBN,HCE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, "currbuy", null, null, null, null);
            public Label lbratesellt = CreatorClass.CreatorLabel(new Label(), "LBN,HCE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, "currcell", null, null, null, null);
            public Label lbratenbut = CreatorClass.CreatorLabel(new Label(), "LBN,HCE,VFE,HTC,VTC", "CentralPanel_Text", "48", null, "currnbu", null, null, null, null);

            public lstCurrencyCell()
            {
                
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 3);
                Grid.SetColumnSpan(slView, 3);
                grView.Children.Add(lbisostr, 0, 0);
                Grid.SetRowSpan(lbisostr, 3);
                grView.Children.Add(lbratebuy, 1, 0);
                grView.Children.Add(lbratesell, 1, 1);
                grView.Children.Add(lbratenbu, 1, 2);
                grView.Children.Add(lbratebuyt, 2, 0);
                grView.Children.Add(lbratesellt, 2, 1);
                grView.Children.Add(lbratenbut, 2, 2);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;

            }


        }
    }
}
