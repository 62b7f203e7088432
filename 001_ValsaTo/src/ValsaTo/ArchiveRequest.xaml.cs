/*
 * Shows a list of operation records loaded for a date range and type. The list has pull-to-refresh
 * and a print icon on each row that opens a PDF page for that record. The constructor builds a
 * seven-row grid holding a navigation panel, the list area and two overlay layers, then fills the
 * popup layer through SetPopupData. On refresh, DoRequestLoad runs on a worker task, fills
 * operationItemCollection through OperationClientClass and rebinds the list on the UI thread. The
 * isActive flag is shared by the back, menu and print handlers, so only one of their actions runs
 * at a time.
 */
using System;

namespace ValsaTo
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using DalroNo;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Net.Http;
    using Xamarin.Forms;

    public class RequestPage : ContentPage
    {
        /// <summary>
        /// Busy flag read and set by the back, menu and print handlers; while it is true any
        /// further tap on them returns at once.
        /// </summary>
        public bool isActive = false;
        public int selectedRec = 0;
        public int IsStarted = 0;
        public int vCountOper = 0;

        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Filled in place by OperationRequestAllLoad; a row's _currnumber is later used as an
        /// index into this collection, so both must stay in step.
        /// </summary>
        public ObservableCollection<OperationItemClass> operationItemCollection = new ObservableCollection<OperationItemClass>();
        public OperationItemClass pcurritem;

        /// <summary>
        /// Date range and type are passed unchanged to the loader; they start empty and must be set
        /// by the caller, vtypeid through SetTypeRequest, before a refresh.
        /// </summary>
        public string vdstart = "";
        public string vdfinish = "";
        public string vtypeid = "";

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        private StackLayout StackLayoutRequest;
        private RefreshView refreshlstRequest;
        private CollectionView lstRequest;
        private StackLayout SlPopupShadowPage;
        private StackLayout SlPopupPage;

        public RequestPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // Seven rows: the navigation panel sits in row 0, the list covers rows 2 to 5, and
            // both popup layers span all seven.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,8*,60*,4*,14*,2*", "*"
                , null, null, false);
            StackLayoutRequest = new StackLayout();
            StackLayoutRequest.HorizontalOptions = LayoutOptions.FillAndExpand;
            StackLayoutRequest.VerticalOptions = LayoutOptions.FillAndExpand;
            StackLayoutRequest.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"));
            StackLayoutRequest.Padding = new Thickness(10, 0, 10, 0);

            refreshlstRequest = new RefreshView();
            lstRequest = new CollectionView();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            StackLayout StackLayoutMain = new StackLayout();
            StackLayoutMain.HorizontalOptions = LayoutOptions.FillAndExpand;
            StackLayoutMain.VerticalOptions = LayoutOptions.FillAndExpand;
            StackLayoutMain.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"));

            StackLayoutMain.Children.Add(StSlEmptyHaeder);
            StackLayoutMain.Children.Add(StGrMain);

            this.Content = StackLayoutMain;

            //Refresh
            refreshlstRequest.Command = new Command(async () =>
            {
                // The list is hidden while loading. Only on Android is the source cleared and
                // DoRequestLoad awaited on a worker task; other platforms just toggle the list and
                // the spinner.
                lstRequest.IsVisible = false;
                refreshlstRequest.IsRefreshing = true;
                if (Device.RuntimePlatform == "Android")
                {
                    lstRequest.ItemsSource = null;
                    await System.Threading.Tasks.Task.Run(() => DoRequestLoad());
                }
                lstRequest.IsVisible = true;
                refreshlstRequest.IsRefreshing = false;

            });

            refreshlstRequest.Content = lstRequest;


            lstRequest.ItemTemplate = new DataTemplate(() =>
            {
                // Each row is a small grid whose background stack is added first and spans three
                // rows and four columns, so it lies under the labels placed after it.
                Grid itemGrid = CreatorClass.CreatorGrid(new Grid(), null, "35,20,Auto*,10", "5,15*,85*,5", null, "HFE", false);
                StackLayout backStack = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);

                Label nameLabel = CreatorClass.CreatorLabel(new Label(), "FB,HFE,VFE,HTS,VTC,LBT", "CentralPanel_Text", "60"
                  , null, "nameplat", null, null, null, null);

                Label statusLabel = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,VTC,HTC", "CentralPanel_Text", "100"
                  , "FA.Regular.LabelStyle", "statuscolortext", null, null, null, null);

                Label nameExtLabel = CreatorClass.CreatorLabel(new Label(), "HFE,HTE", "CentralPanel_Text", "60"
                , null, "nameplatext", null, null, null, null);

                Label dateLabel = CreatorClass.CreatorLabel(new Label(), "HTS,VTC,LBN", "CentralPanel_Text", "50"
                  , null, "dateplat", null, null, null, null);

                Label printLabel = CreatorClass.CreatorLabel(new Label(), "HFE,VTS,HTC", "CentralPanel_Text", "100"
                , "FA.Regular.LabelStyle", null, "\xf02f", null, null, null);

                itemGrid.Children.Add(backStack, 0, 0);
                Grid.SetRowSpan(backStack, 3);
                Grid.SetColumnSpan(backStack, 4);


                // Column 1 holds the status glyph in row 0 and the print icon in row 2; column 2
                // holds name, date and extra name in rows 0 to 2.
                itemGrid.Children.Add(statusLabel, 1, 0);

                itemGrid.Children.Add(printLabel, 1, 2);

                itemGrid.Children.Add(nameLabel, 2, 0);
                itemGrid.Children.Add(dateLabel, 2, 1);
                itemGrid.Children.Add(nameExtLabel, 2, 2);

                //Устанока событий нажатия на ячейки списка
                TapGestureRecognizer printTap = new TapGestureRecognizer();
                printTap.NumberOfTapsRequired = 1;
                printTap.Tapped += OnOperSelected;
                // The row's _currnumber becomes the tap's CommandParameter, which OnOperSelected
                // reads back to find the item; the icon is shown only when the item's isprint
                // binding is true.
                printTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                printLabel.GestureRecognizers.Add(printTap);

                //Привязка к видимости
                printLabel.SetBinding(StackLayout.IsVisibleProperty, "isprint");

                itemGrid.Margin = new Thickness(0, 5, 0, 5);
                return itemGrid;
            });


            StackLayoutRequest.Children.Add(refreshlstRequest);

            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("DepositRequest"), OnButRetClicked, null, OnButRetMainMenuClicked,
              null, null, null);

            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StackLayoutRequest, 0, 2);
            Grid.SetRowSpan(StackLayoutRequest, 4);

            // The overlay layers are added after the content, so they draw on top of it.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);


            //Установка пустой коллекции
            operationItemCollection.Clear();
            // The empty collection is bound here, so the list has a source before the first
            // refresh.
            lstRequest.ItemsSource = operationItemCollection;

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

            // Exposes the two overlay layers through public fields for code outside this page.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            // When a popup is open, back closes the popup stack instead of the page and clears
            // isActive again, so the page stays usable.
            if (SlPopupPage.IsVisible)
            {
                //Признак "занятости"
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;

                return;
            }

            // isActive stays true after the page is removed, so any later back or menu tap returns
            // early.
            isActive = true;

            Navigation.RemovePage(this);
        }

        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            isActive = true;

            // The busy flag is held only while the menu popup is being set up.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {

            if (e.SelectedItem == null || isActive)
                return; // has been set to null, do not 'process' tapped event

        }

        public async void OnOperSelected(object sender, EventArgs e)
        {
            if (isActive)
                return;

            //Признак "занятости"
            isActive = true;

            int index = 0;
            // Reads the first gesture recognizer of the tapped label, which is printTap, and
            // parses its CommandParameter; for example, a parameter of "3" selects
            // operationItemCollection[3]. If parsing fails, the flag is cleared and nothing opens.
            if (!Int32.TryParse(((TapGestureRecognizer)(new List<Xamarin.Forms.IGestureRecognizer>(((Label)sender).GestureRecognizers))[0])
                .CommandParameter.ToString(), out index))
            {
                isActive = false;
                return;
            }

            pcurritem = operationItemCollection[index];
            

            // Opens the PDF page for the selected item's id; the busy flag is cleared only after
            // the push completes.
            PrintPDF printPage = new PrintPDF("photopdfmailCurrencyExchange");
            printPage.SetIdItem(pcurritem.id);
            await Navigation.PushAsync(printPage);

            isActive = false;
        }

        public void SetTypeRequest(string vt)
        {
            vtypeid = vt;
        }

        public void DoRequestLoad()
        {
            string result = "";
            string errorPart1 = "";
            string errorPart2 = "";
            // Fills operationItemCollection in place and writes the status, two error parts and
            // the operation count into vCountOper; any result other than "OK" shows the joined
            // error parts on the wait page.
            OperationClientClass.OperationRequestAllLoad(operationItemCollection, vdstart, vdfinish, vtypeid
                , out result, out errorPart1, out errorPart2, out vCountOper);
            if (result != "OK")
                App.RootPg.SetWaitPageError(errorPart1 + errorPart2);

            // are on a background thread, so we need to marshal to the UI thread
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // This is the code that we want to run on the UI thread
                lstRequest.ItemsSource = null;
                // Setting ItemsSource to null just before and rebinding the same collection makes
                // the list redraw the items that were filled on the worker task.
                lstRequest.ItemsSource = operationItemCollection;
            });


        }
    }
}
