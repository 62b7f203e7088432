/*
 * Page that lists bank machines in a list bound to an observable collection, with a top navigation
 * panel, a bottom map button and two overlay layers for popups. The constructor builds the grid
 * and binds the list, then SetPopupData fills the popup layer. DoBankomat loads the items into the
 * bound collection and reports a failed load through the root page. The isActive flag is shared by
 * the button handlers, so a second tap is ignored while one action is still running.
 */
using DalroNo;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace ValsaTo
{
    public class BankomatPage : ContentPage
    {
        /// <summary>
        /// Re-entry guard: each button handler returns at once while it is set, and sets it for the
        /// length of its work.
        /// </summary>
        public bool isActive = false;
        public int selectedRec;
        public int IsStarted = 0;
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;
        /// <summary>
        /// Bound once as the ItemsSource; DoBankomat fills this same instance, so the list follows
        /// its change notifications without being rebound.
        /// </summary>
        public ObservableCollection<BankDivisionItemClass> bankomatItemCollection = new ObservableCollection<BankDivisionItemClass>();
        public BankDivisionItemClass pcurritem = null;
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,8*,60*,4*,4*,12*", "*", null, null, false);
        StackLayout StackLayoutBankomat = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
            Padding = new Thickness(10, 0, 10, 0)
        };
        /// <summary>
        /// RecycleElement reuses cell objects for different rows as the list scrolls.
        /// </summary>
        ListView lstBankomat = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "380", "ListInto_Background", false);
        StackLayout SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StackLayout SlPopupPage = new StandartMainPageSlPopup();
        public BankomatPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            StackLayout slm = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"))
            };
            slm.Children.Add(StSlEmptyHaeder);
            slm.Children.Add(StGrMain);
            Content = slm;
            lstBankomat.ItemTemplate = new DataTemplate(() => { return new lstBankomatCell(); });
            lstBankomat.ItemTapped += Handle_ItemTapped;
            lstBankomat.ItemSelected += Handle_ItemSelected;
            StackLayoutBankomat.Children.Add(lstBankomat);
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("InfoBankomat"), OnButRetClicked, null, OnButRetMainMenuClicked, null, null, null);
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StackLayoutBankomat, 0, 2);
            // The list spans rows 2 to 4 of the main grid, between the navigation panel in row 0
            // and the map button in row 6.
            Grid.SetRowSpan(StackLayoutBankomat, 3);
            StGrMain.Children.Add(new StandartButtonBottom(null, 1, "MapPlace", "\uF0AC", OnButMapClicked, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null), 0, 6);
            // The shadow and popup layers are added last and span all seven rows, so they draw
            // over everything else; the popup goes in after the shadow so it sits above it.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);
            bankomatItemCollection.Clear();
            lstBankomat.ItemsSource = bankomatItemCollection;
            SetPopupData();
        }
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
            // Exposes the same two layers publicly, so code holding the page can show or clear its
            // popups.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            // While a popup is open, the back button closes popups instead of leaving, and the
            // flag is reset so the page stays usable.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            isActive = true;
            // isActive is left true here, so the removed page ignores any further taps.
            Navigation.RemovePage(this);
        }
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView lst = (ListView)sender;
            // Clearing the selection right after a tap lets the same row be tapped again; it also
            // raises ItemSelected with a null item, which Handle_ItemSelected returns on.
            lst.SelectedItem = null;
        }
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if ((e.SelectedItem == null) || (isActive)) return;
        }
        public async void OnButMapClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try
            {
                Cards.HelpViewerPage hvp = new Cards.HelpViewerPage();
                hvp.InfoHead = StSlNavigatePanel.GetHeaderText();
                // The 14-digit timestamp of the current second is appended as a query string, so
                // opens in different seconds request different URLs.
                hvp.InfoWebUrl = ConfigClass.BankomatPageAddress + "?" + DateTime.Now.ToString("yyyyMMddHHmmss");
                await Navigation.PushAsync(hvp);
            }
            catch
            {
            }
            // The optional delay keeps isActive set a while longer after the push, so taps during
            // the page transition are ignored.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        public void DoBankomat()
        {
            string res = "", msg = "";
            string resR = "";
            // BankomatLoad fills the bound collection directly; any result other than "OK" joins
            // msg and resR into one error text for the root page.
            BankDivisionClass.BankomatLoad(bankomatItemCollection, out res, out msg, out resR);
            if (res != "OK")
            {
                App.RootPg.SetWaitPageError(msg + resR);
            }
        }
        /// <summary>
        /// Row cell: a background stack spans all five rows and three columns, and the four labels
        /// stack in the middle 90* column, in rows 0 to 3. Row 4 holds no label.
        /// </summary>
        public class lstBankomatCell : ViewCell
        {
            private Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "20*,30*,20*,20*,10*", "5*,90*,5*", null, null, false);
            private StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
            public Label lbls = CreatorClass.CreatorLabel(new Label(), "FB,HC,VFE,HTC,VTC", "CentralPanel_Text", "60", null, "city", null, null, null, null);
            public Label lbla = CreatorClass.CreatorLabel(new Label(), "HSE,VFE,HTS,VTS", "CentralPanel_Text", "50", null, "address", null, null, null, null);
            public Label lblname = CreatorClass.CreatorLabel(new Label(), "HSE,VFE,HTS,VTS", "CentralPanel_Text", "50", null, "namebank", null, null, null, null);
            public Label lbllocation = CreatorClass.CreatorLabel(new Label(), "HSE,VFE,HTS,VTS", "CentralPanel_Text", "50", null, "location", null, null, null, null);
            public lstBankomatCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 5);
                Grid.SetColumnSpan(slView, 3);
                grView.Children.Add(lbls, 1, 0);
                grView.Children.Add(lbla, 1, 1);
                grView.Children.Add(lblname, 1, 2);
                grView.Children.Add(lbllocation, 1, 3);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }
    }
}
