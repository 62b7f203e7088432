/*
 * Shows a pull-to-refresh list of operations that OperationClientClass.OperationDiscover loads
 * into a shared ObservableCollection. Each row's icon opens a PDF page for that operation. The
 * constructor builds a seven-row grid that holds a navigation panel, the list block, and a shadow
 * layer and a popup layer that cover every row. SetPopupData then fills the popup layer with wait,
 * info, error, request and menu views. A refresh runs DoRequestLoad, which refills the collection
 * and rebinds the list on the main thread. The isActive flag keeps button and tap handlers from
 * starting a second action while one is running.
 */
using System;


using Xamarin.Forms;

using ZXing;


using System.Collections.ObjectModel;




using System.Windows.Input;

using DalroNo;

using static DalroNo.LocalesClass;




namespace ValsaTo

{
       public class DiscoverPage : ContentPage

    {

        public Grid StGrMain;

        RefreshView refreshlstRequest; 


       


        CollectionView lstRequest;


        /// <summary>
        /// Re-entrancy guard shared by the back, menu and tap handlers. It is set before an action
        /// and cleared after it, except after RemovePage, where it stays true.
        /// </summary>
        public bool isActive;

        public int selectedRec;



        public int IsStarted = 0; //Стартовала страница

        public StackLayout SlPopExt;

        public StackLayout SlShadExt;

    


        /// <summary>
        /// Operation count that OperationDiscover reports through its out parameter.
        /// </summary>
        public int vCountOper = 0;
        /// <summary>
        /// One instance is kept for the page's life. DoRequestLoad refills it, and OnOperSelected
        /// indexes it with a row's _currnumber, so positions must match those numbers.
        /// </summary>
        public ObservableCollection<OperationItemClass> operationItemCollection;

        public OperationItemClass pcurritem;



        public string vdstart = "";
        public string vdfinish = "";
        public string vtypeid = "";




        private StackLayout StackLayoutRequest;




        public StandartMainEmptyHeader StSlEmptyHaeder;

        public StandartNavigateTopPanel StSlNavigatePanel;


        private StackLayout SlPopupShadowPage;

        private StackLayout SlPopupPage;

        private WaitPageView WpView;



        private MessageInfoView InfoMsgView;

        private ErrorView ErrView;

        private RequestInfoView RegView;


        private MainMenuView MenuView;


        public DiscoverPage()

        {

            operationItemCollection = new ObservableCollection<OperationItemClass>();


            StSlEmptyHaeder = new StandartMainEmptyHeader();

            // Row weights 10,2,8,60,4,14,2 add up to 100. The navigation panel in row 0 gets 10%
            // of the height, and the list block spanning rows 2 to 5 gets 8+60+4+14 = 86%.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,8*,60*,4*,14*,2*", "*",
                                              null, null, false);


            StackLayout VsLayoutBlock = new StackLayout
            {

                HorizontalOptions = LayoutOptions.FillAndExpand,

                VerticalOptions = LayoutOptions.FillAndExpand,


                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),

                Padding = new Thickness(10, 0, 10, 0)

            };

            StackLayoutRequest = VsLayoutBlock;

            refreshlstRequest = new RefreshView();
            lstRequest = new CollectionView();


            SlPopupShadowPage = new StandartMainPageSlPopShadow();

            SlPopupPage = new StandartMainPageSlPopup();


    // The system navigation bar is hidden; StSlNavigatePanel takes its place.
    NavigationPage.SetHasNavigationBar(this, false);



           Content = new StackLayout
            {

                HorizontalOptions = LayoutOptions.FillAndExpand,

                VerticalOptions = LayoutOptions.FillAndExpand,


                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),

                Children = {


                        StSlEmptyHaeder,  StGrMain
            }
            };


            //Обработчик  refresh
            ICommand refreshCommand= new Command(async () =>
            {


                // The list is hidden and the spinner shown while loading. A load happens only on
                // Android; on any other platform the command only toggles visibility and the
                // spinner.
                lstRequest.IsVisible = false;

                refreshlstRequest.IsRefreshing = true;

   


                    if (Xamarin.Forms.Device.RuntimePlatform == "Android")

                    {
                        // The list is detached before the background load changes the collection;
                        // DoRequestLoad reattaches it on the main thread.
                        lstRequest.ItemsSource = null;

                        // Task.Run moves the load off the UI thread, and the await keeps the list
                        // hidden until the load has finished.
                        await System.Threading.Tasks.Task.Run(() => DoRequestLoad());
                    }


                lstRequest.IsVisible = true;

                // The spinner is switched off once DoRequestLoad has returned.
                refreshlstRequest.IsRefreshing = false;



            });




            refreshlstRequest.Command = refreshCommand;



                refreshlstRequest.Content = lstRequest;




            // Each row view is built by CreateOperationItemView, and its bindings resolve against
            // an OperationItemClass item.
            lstRequest.ItemTemplate = new DataTemplate(() => { 	return (CreateOperationItemView()) ; });


            StackLayoutRequest.Children.Add(refreshlstRequest);


            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("MyDiscover"), 
                                                             OnButRetClicked, null, OnButRetMainMenuClicked, null, null, null);



             StGrMain.Children.Add(StSlNavigatePanel,0,0);




            StGrMain.Children.Add(StackLayoutRequest, 0, 2); Grid.SetRowSpan(StackLayoutRequest, 4);
 
          

          // Both overlay layers span all seven rows. They are added after the panel and the list,
          // so they draw above them.
          StGrMain.Children.Add(SlPopupShadowPage, 0, 0); Grid.SetRowSpan(SlPopupShadowPage, 7);

          StGrMain.Children.Add(SlPopupPage, 0, 0); Grid.SetRowSpan(SlPopupPage, 7);





            // The constructor binds the empty collection but loads nothing; data first arrives
            // through a refresh or a DoRequestLoad call.
            operationItemCollection.Clear();

            lstRequest.ItemsSource = operationItemCollection;




            SetPopupData();




        }


        /// <summary>
        /// Creates one instance of each popup view in the popup layer, then exposes the popup and
        /// shadow layers through SlPopExt and SlShadExt.
        /// </summary>
        public void SetPopupData()

        {

            //Экран ожидания

            WpView = new WaitPageView();


            //попап информ сообщения

            InfoMsgView = new MessageInfoView();


            //Ошибка

            ErrView = new ErrorView();

            //Запрос подтверждения карты

            RegView = new RequestInfoView();


            //Главное меню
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
        /// Back first closes any open popups and stays on the page. Only when the popup layer is
        /// hidden does it remove this page, and then isActive is left true.
        /// </summary>
        public void OnButRetClicked(object sender, System.EventArgs e)

        {

            if (isActive) return; 

            if (SlPopupPage.IsVisible)

            {

                //Закрытие любых попапов


                isActive = true;

                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);

                isActive = false;


                return;


            }



            isActive = true;


            Navigation.RemovePage(this);


        }

        /// <summary>
        /// Opens the main menu in this page's popup and shadow layers.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, System.EventArgs e)

        {

            if (isActive) return;



            isActive = true;


            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;

        }




        /// <summary>
        /// Handles a tap on a row's print icon. The guard is set on the same line as the early
        /// return.
        /// </summary>
        public async void OnOperSelected(object sender, EventArgs e)

        {


            if (isActive)

                return; isActive = true;


            Label slbl = (Label)sender;


            // The first gesture recognizer is the one CreateOperationItemView adds, with
            // CommandParameter bound to _currnumber. For example, "3" selects
            // operationItemCollection[3].
            string svalue = ((TapGestureRecognizer)slbl.GestureRecognizers[0]).CommandParameter.ToString();


            int iievent;


            // A value that is not an integer releases the guard and ignores the tap.
            if (!int.TryParse(svalue, out iievent))
            {


                isActive = false;

                return;
            }


            pcurritem = operationItemCollection[iievent];




            // The selected item's id is given to the PDF page before it is pushed. The guard is
            // cleared only after the push completes.
            PrintPDF PDFpg = new PrintPDF("photopdfmailCardOverdraft");

            PDFpg.SetIdItem(pcurritem.id);


            await Navigation.PushAsync(PDFpg);


            isActive = false;
        }



        public void SetTypeRequest(string vt)

        {


            vtypeid = vt;
        }




        /// <summary>
        /// Fills the shared collection through OperationDiscover, which reports a status, error
        /// text and message through out parameters.
        /// </summary>
        public void DoRequestLoad()

        {



            string svBank = "";

            string svErrInfo = "";

            string TxtMessage = "";


            OperationClientClass.OperationDiscover(operationItemCollection, out svBank, out svErrInfo, out TxtMessage, out vCountOper);




            // Any status other than "OK" shows the error text followed by the message on the wait
            // page. The list is still rebound afterwards.
            if (svBank != "OK")



            {


                App.RootPg.SetWaitPageError(svErrInfo + TxtMessage);



            }



            // This method can run on a worker thread from the refresh command, so the rebinding is
            // sent to the main thread. Setting null first makes the CollectionView take the
            // collection again.
            Device.BeginInvokeOnMainThread(() =>

            {

                lstRequest.ItemsSource = null;

                lstRequest.ItemsSource = operationItemCollection;



            });



        }





        /// <summary>
        /// Same steps as the refresh command, except that on Android DoRequestLoad runs on the
        /// calling thread and blocks it until the load ends.
        /// </summary>
        void RefreshRequestList()


        { 

            lstRequest.IsVisible = false;

            refreshlstRequest.IsRefreshing = true;



            if (Xamarin.Forms.Device.RuntimePlatform == "Android")

            {
                lstRequest.ItemsSource = null;

                DoRequestLoad();
            }


            lstRequest.IsVisible = true;

            refreshlstRequest.IsRefreshing = false;

        }








        object CreateOperationItemView()


        {




            // Row heights "35,20,Auto*,10" and columns "5,15*,85*,5" leave 5-unit edge columns
            // around the icon column and the text column.
            Grid GrOpUnit = CreatorClass.CreatorGrid(new Grid(), null, "35,20,Auto*,10", "5,15*,85*,5",

                                                          null, "HFE", false);



            StackLayout SlOpSep = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);





            Label LbOpName = CreatorClass.CreatorLabel(new Label(), "FB,HFE,VFE,HTS,VTC,LBT", "CentralPanel_Text", "60",
                               null, "destination", null, null, null, null);



            Label LbOpDatePlat = CreatorClass.CreatorLabel(new Label(), "HTS,VTC,LBN", "CentralPanel_Text", "50",
                     null, "dateplat", null, null, null, null);



            Label LbOpAmountPay = CreatorClass.CreatorLabel(new Label(), "HE", "CentralPanel_Text", "60",
   null, "amountpay", null, null, null, null); ;



            Label LbOpMount = CreatorClass.CreatorLabel(new Label(), "HS,FB", "CentralPanel_Text", "60",
                              null, null, "PaymentAmount", null, null, null);


            Label LbOpImg = CreatorClass.CreatorLabel(new Label(), "HFE,VTS,HTC", "CentralPanel_Text", "100",
   "FA.Regular.LabelStyle", null, "\uf02f", null, null, null);




            // The background stack spans the first three rows and all four columns, so it sits
            // behind every label.
            GrOpUnit.Children.Add(SlOpSep, 0, 0); Grid.SetRowSpan(SlOpSep, 3); Grid.SetColumnSpan(SlOpSep, 4);


            GrOpUnit.Children.Add(LbOpImg, 1, 2);


            GrOpUnit.Children.Add(LbOpName, 2, 0);
            GrOpUnit.Children.Add(LbOpDatePlat, 2, 1);

            // The amount caption and the amount value share row 2 of the text column.
            GrOpUnit.Children.Add(LbOpMount, 2, 2);
            GrOpUnit.Children.Add(LbOpAmountPay, 2, 2);





            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

            tapGestureRecognizer.NumberOfTapsRequired = 1;

            tapGestureRecognizer.Tapped += OnOperSelected;

            // Binding the tap parameter to _currnumber lets OnOperSelected find the row's item by
            // index.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("_currnumber"));




            LbOpImg.GestureRecognizers.Add(tapGestureRecognizer);

             


            // The icon, and so the tap target, shows only for items whose isprint is true.
            LbOpImg.SetBinding(Label.IsVisibleProperty, new Binding("isprint"));



            // The top and bottom margins of 5 space the rows apart.
            GrOpUnit.Margin = new Thickness(0, 5, 00, 5);



            return GrOpUnit;


        }






    }



}
