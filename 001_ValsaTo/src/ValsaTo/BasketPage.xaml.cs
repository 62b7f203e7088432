/*
 * Shows a list of pending operations (the basket), where each tap on a row toggles its selection.
 * Tapping a row's amount, fee or destination opens a detail panel, and the bottom buttons delete
 * the selected rows, approve them, or approve all rows. All loading, approving and deleting goes
 * through App.RootPg.showWaitAsync2, which takes a worker (DoBasketTo, execBasketTo,
 * deleteCurrentOperationTo) and a completion callback. BasketClass reads and fills the single
 * shared basketItemCollection. Both completions after an approve or a delete reload the list by
 * calling DoBasketTo and DoBasketToOk directly. The shared isActive flag makes almost every
 * handler ignore input while another handler is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Plugin.Fingerprint.Abstractions;

using DalroNo;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace ValsaTo
{
    /// <summary>
    /// Builds its whole layout in code and keeps every piece it later changes as a field, so the
    /// handlers below can show, hide and refill them.
    /// </summary>
    public class BasketPage : ContentPage
    {
        /// <summary>
        /// Busy flag. Each handler returns at once when it is set, sets it while it works and
        /// clears it at the end, and row selection taps are ignored while it is set.
        /// </summary>
        public bool isActive;
        /// <summary>
        /// selectedRec is recounted from isOn by the approve and delete handlers and appears in the
        /// delete confirmation text; detailsRow is 1 only while OnButDetailClicked runs.
        /// </summary>
        public int selectedRec,
                   detailsRow;

        /// <summary>
        /// The five popup views are created and added to SlPopupPage by SetPopupData.
        /// </summary>
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
    
        RequestInfoView RegView;
        MainMenuView MenuView;

        /// <summary>
        /// Swipe tracking for OnPanUpdated. A value of 0 also means "not yet recorded", and the
        /// Started and Completed states reset all four.
        /// </summary>
        Double initialX;
        Double finalX;
        Double initialY;
        Double finalY;

        /// <summary>
        /// The one collection the list is bound to. BasketClass refills it in place, and the page
        /// resets ItemsSource to null and back so the ListView redraws.
        /// </summary>
        ObservableCollection<OperationItemClass> basketItemCollection = new ObservableCollection<OperationItemClass>();
        /// <summary>
        /// The item shown in the detail panel, set by OnButDetailClicked and passed to PrintPDF by
        /// OnButOperationSendClicked; it stays null until a detail tap.
        /// </summary>
        public OperationItemClass pcurritem;

        /// <summary>
        /// vCount and vTotalInfo come from BasketLoad, vCountApp from BasketExec for the approval
        /// message, and the field v_ClientError from deleteCurrentOperation for the delete message.
        /// </summary>
        string vCount = "",
               vTotalInfo = "",
               v_ClientError = "",
               vCountApp = "";

        /// <summary>
        /// Number of rows with isOn set, shown on both bottom badges.
        /// </summary>
        int v_CountSelectOper = 0;


        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;

        /// <summary>
        /// Seven rows weighted 10,2,8,60,4,4,12 (sum 100): navigation panel in row 0, count label
        /// in row 2, list in rows 3 and 4 (64% of the height) and bottom buttons in row 6.
        /// </summary>
        public Xamarin.Forms.Grid StGrMain = CreatorClass.CreatorGrid(new Xamarin.Forms.Grid(),
                                       "ListInto_Background",
                                       "10*,2*,8*,60*,4*,4*,12*",
                                       "*",
                                       null,
                                       null,
                                       false);


        Xamarin.Forms.StackLayout StackLayoutBasket;
        public Xamarin.Forms.Label lblCountPayment;
        Xamarin.Forms.ListView lstBasket;
        public Xamarin.Forms.StackLayout slTimeExec;
        public Xamarin.Forms.Label lblTimeExec;

        Xamarin.Forms.StackLayout StackLayoutPaymentDetail;

        Xamarin.Forms.StackLayout slCurrentSource;
        Xamarin.Forms.Label lblDetailPaymentSource,
                            lblDetailPaymentName, lblDestPaymentStatus, 
                            entAmount;
        StandartButtonBottom SlBottomButton;
        
        Xamarin.Forms.Label lblCircleCountDel, lblDataCountDel,
                            lblCircleCount, lblDataCount;

        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        /// <summary>
        /// The constructor only builds the layout and binds the empty collection; rows appear once
        /// DoBasketTo has run, for example on pull-to-refresh.
        /// </summary>
        public BasketPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            this.Content = CreatorClass.CreatorStack(new StackLayout { Children =   { StSlEmptyHaeder,
                                                                              StGrMain} },
                                                            "HFE,VFE",
                                                            "ListInto_Background",
                                                            null, null);

            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("BacketHeader"),
                                                             OnButRetClicked, null,
                                                             OnButRetMainMenuClicked,
                                                             null, null, null);

            // With RecycleElement, cells are reused across items, so per-row values must reach the
            // cell through bindings, as the tap parameter and colour below do.
            lstBasket = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "600", "ListInto_Background",
                                                     true);
            // In each cell, one TapGestureRecognizer is shared by the amount, fee and destination
            // labels. Its CommandParameter is bound to the item's _currnumber, which
            // OnButDetailClicked uses as the row's index in basketItemCollection.
            lstBasket.ItemTemplate = new DataTemplate(() =>
            {
                lstBasketCell clbp = new lstBasketCell();

                var tapGestureRecognizerP = new TapGestureRecognizer();
                tapGestureRecognizerP.NumberOfTapsRequired = 1;
                tapGestureRecognizerP.Tapped += OnButDetailClicked;
                // Because this recognizer is the first one added to each of the three labels,
                // OnButDetailClicked finds it at GestureRecognizers[0].
                tapGestureRecognizerP.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                clbp.lbFormatAmount.GestureRecognizers.Add(tapGestureRecognizerP);
                clbp.lbLAmountFee.GestureRecognizers.Add(tapGestureRecognizerP);
                clbp.lbDestination.GestureRecognizers.Add(tapGestureRecognizerP);

                // The selection mark's colour comes from the item's selectcolor property, not from
                // isOn directly.
                clbp.lbImg.SetBinding(Label.TextColorProperty, new Binding("selectcolor"));
                return clbp;
            });

            // ItemSelected toggles a row, and ItemTapped then clears the selection so the same row
            // can be toggled again.
            lstBasket.ItemTapped += Handle_ItemTapped;
            lstBasket.ItemSelected += Handle_ItemSelected;
            lstBasket.Refreshing += OnListPaymentRefresh;

            StackLayoutBasket = CreatorClass.CreatorStack(new StackLayout { Padding = new Thickness(10, 0, 10, 0),
                                                                         Children = { lstBasket } }, "HFE,VFE",
                                                                         "ListInto_Background",
                                                                         null, null);
            //Свайп
            PanGestureRecognizer panGesture = new PanGestureRecognizer();
            // The same recognizer is also attached to the detail panel, so both views share the
            // swipe fields and handler.
            panGesture.PanUpdated += OnPanUpdated;
            StackLayoutBasket.GestureRecognizers.Add(panGesture);


            // Its text is replaced by DoBasketToOk with the localized header plus the loaded
            // count.
            lblCountPayment = CreatorClass.CreatorLabel(new Label { }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "60",
                                                        null, null, "BacketHeaderList", null, null);

            // Sits in slTimeExec, which is created hidden.
            lblTimeExec = CreatorClass.CreatorLabel(new Label { }, "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36",
                                                        null, null, "OperationHeader", null, null);

            ////
            //Окно подробнее
            ////

            lblDetailPaymentSource = CreatorClass.CreatorLabel(new Label { }, "HFE", "CentralPanel_Text", "60",
                                                        null, null, null, null, null);

            // Detail card for the source: a fixed caption followed by lblDetailPaymentSource,
            // which OnButDetailClicked fills with the item's nameplat.
            slCurrentSource = CreatorClass.CreatorMaterialStack(new StackLayout { Margin = 2,
                                                                                  Padding = new Thickness(10,0,10,0),
                                                                            Children = { CreatorClass.CreatorLabel(new Label { }, "HS,FB",
                                                                                                  "CentralPanel_Text","60",
                                                                                                  null, null, "HeaderItemSource", null, null),
                                                                                         lblDetailPaymentSource,
                                                                                         new StackLayout{HeightRequest=10} } },
                                                                            "ListInto_Background", "HFE", 0, 0);

            // OnButOperationSendClicked is handed to these detail labels and to the two captions
            // below, all with the same handler.
            lblDetailPaymentName = CreatorClass.CreatorLabel(new Label { }, "HS", "CentralPanel_Text", "60",
                                                        null, null, null, null, OnButOperationSendClicked);

            lblDestPaymentStatus = CreatorClass.CreatorLabel(new Label { }, "HS", "CentralPanel_Text", "60",
                                                        null, null, null, null, OnButOperationSendClicked);

            entAmount = CreatorClass.CreatorLabel(new Label { }, "HS,FB", "CentralPanel_Text", "70",
                                                        null, null, null, null, OnButOperationSendClicked);

            /////Итоговая кнопка удаление
            lblCircleCountDel = CreatorClass.CreatorLabel(new Label { IsVisible=false},
                                                            "HFE,VFE,HTC,VTC", "ButtonActiveAction_Background", "100",
                                                            "FA.Solid.LabelStyle", null, "\uF111",
                                                            null, null);

            lblDataCountDel = CreatorClass.CreatorLabel(new Label { IsVisible = false },
                                                        "HFE,VFE,HTC,VTC,FB", "BottomActivePanel_Text", "46",
                                                        null, null, null, null, null);

            //Итоговая кнопка подтверждения
            lblCircleCount = CreatorClass.CreatorLabel(new Label { IsVisible=false },
                                                        "HFE,VFE,HTC,VTC", "ButtonActiveAction_Background", "100",
                                                        "FA.Solid.LabelStyle", null, "\uF111",
                                                        null, null);

            lblDataCount = CreatorClass.CreatorLabel(new Label { IsVisible = false },
                                                        "HFE,VFE,HTC,VTC,FB", "BottomActivePanel_Text", "46",
                                                        null, null, null, null, null);


            // Three buttons: the key list, the glyph list and the three handlers are given in the
            // same order, so they must stay aligned if a button is added or moved. The first label
            // pair is the delete badge and the second is the approve badge.
            SlBottomButton = new StandartButtonBottom("250", 3,
                                      "PaymentDelete,PaymentOnly,PaymentAll",
                                      "\uF1F8,\uF14A,\uF560",
                                      OnButStartDeleteBasketClicked,
                                      OnButStartApproveBasketClicked,
                                      OnButStartApproveBasketAllClicked,
                                      null, null,
                                      lblCircleCountDel, lblDataCountDel,
                                      lblCircleCount, lblDataCount,
                                      null, null, null, null, null, null);


            // Scrollable content of the detail panel: the source card, then a card holding the
            // name and amount captions with their values.
            StandartScrollView FillGroupDetail = new StandartScrollView
            {
                Content = CreatorClass.CreatorStack(new StackLayout
                {

                    Children = { new StackLayout{HeightRequest=10},
                        slCurrentSource,
                        CreatorClass.CreatorMaterialStack(new StackLayout { Padding = 10, 
                            Children = { new StackLayout{HeightRequest=10},
                                CreatorClass.CreatorLabel(new Label { }, "HSE,FB",
                                                                  "CentralPanel_Text","60",
                                                                  null, null, "PaymentName", null, OnButOperationSendClicked),
                                             lblDetailPaymentName, 
CreatorClass.CreatorLabel(new Label { }, "HSE,FB",
                                                                  "CentralPanel_Text","60",
                                                                  null, null, "PaymentAmount", null, OnButOperationSendClicked),
                                             entAmount,
                                             new StackLayout{HeightRequest=10}
            } },
            "List_Background", "HFE,VFE", 0, 0),
            } }, "VFE", null, null, null)
            };

            // Hidden until OnButDetailClicked fills it; OnButClosePaymentOnceClicked or the back
            // button hides it again.
            this.StackLayoutPaymentDetail = CreatorClass.CreatorStack(new StackLayout { Spacing=0,
                                                                                        Padding=20,
                                                                                        IsVisible = false,
                                                                            Children = { FillGroupDetail } },
                                                                            "HFE,VFE",
                                                                            "ListInto_Background",
                                                                            null, null);

            // Reuses panGesture, so a swipe over the open detail panel also reaches OnPanUpdated.
            StackLayoutPaymentDetail.GestureRecognizers.Add(panGesture);


            // Shares row 6 with SlBottomButton; it is added first, so the buttons are drawn over
            // it.
            this.slTimeExec = CreatorClass.CreatorStack(new StackLayout { Spacing=0, Padding=0,Margin=0,
                                                                            IsVisible=false,
                                                                            Children={  CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1,
                                                                                            null, false),
                                                                                        lblTimeExec } },
                                                                    "HFE,VS",
                                                                    "NavigatePanel_Background",
                                                                    null, null);


            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(StackLayoutBasket, 0, 3);
            // The list covers grid rows 3 and 4 (60* and 4*). The detail panel then covers rows 1
            // to 5, and the popup layers cover all 7 rows, so these later children are drawn above
            // the earlier ones.
            Grid.SetRowSpan(StackLayoutBasket, 2);

            StGrMain.Children.Add(slTimeExec, 0, 6);

            StGrMain.Children.Add(SlBottomButton, 0, 6);//StandartButtonBottom

            // Rows 0 and 6 stay uncovered, so the navigation panel and bottom buttons still work
            // while the detail panel is open.
            StGrMain.Children.Add(StackLayoutPaymentDetail, 0, 1);
            Grid.SetRowSpan(StackLayoutPaymentDetail, 5);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // ItemsSource is set to the collection once here; later code only detaches it to null
            // and reattaches it.
            basketItemCollection.Clear();
            lstBasket.ItemsSource = basketItemCollection;

            SetPopupData();
        }

        /// <summary>
        /// The constructor calls this once. Each call creates five new views and adds them to
        /// SlPopupPage.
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
        /// Counts selected rows and writes the count to both badges. All four badge labels are
        /// hidden first and shown again only if the count is above 0, so with 3 of 5 rows on both
        /// badges read "3", and with none they stay hidden.
        /// </summary>
        public void CountStartReeOper()
        {
            v_CountSelectOper = 0;
            for (int i = 0; i < basketItemCollection.Count; i++)
                if (basketItemCollection[i].isOn)
                    v_CountSelectOper++;
            lblDataCount.Text = v_CountSelectOper.ToString();
            lblDataCountDel.Text = v_CountSelectOper.ToString();
            lblCircleCount.IsVisible = false;
            lblDataCount.IsVisible = false;
            lblCircleCountDel.IsVisible = false;
            lblDataCountDel.IsVisible = false;
            if(v_CountSelectOper > 0)
            {
                lblCircleCount.IsVisible = true;
                lblDataCount.IsVisible = true;
                lblCircleCountDel.IsVisible = true;
                lblDataCountDel.IsVisible = true;
            }
        }


        ///*//////////////////////////////////////
        ///КОМАНДЫ
        ///*//////////////////////////////////////

        public void OnButRetClicked(object sender, EventArgs e)
        {
            // The back button first closes an open popup, then an open detail panel, and only
            // after that leaves the page.
            if (isActive) return;

            
            if (this.SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            if (this.StackLayoutPaymentDetail.IsVisible)
            {
                // isActive is still false here, so the close handler's own guard lets it run.
                this.OnButClosePaymentOnceClicked(sender, e);
                return;
            }

            // isActive stays set while the page removes itself, so further input on the page is
            // ignored.
            isActive = true;

            this.Navigation.RemovePage(this);
        }

        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        /// <summary>
        /// sender is the tapped label. Its first recognizer's CommandParameter holds the bound
        /// _currnumber text, which is parsed and used as an index: "2" opens
        /// basketItemCollection[2]. Text that does not parse leaves the panel closed, and a parsed
        /// number must be a valid index into the collection.
        /// </summary>
        public void OnButDetailClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            this.detailsRow = 1;
            int num = 0;

            if (!Int32.TryParse(((TapGestureRecognizer)((Label)sender).GestureRecognizers[0]).CommandParameter.ToString(), out num))
            {
                isActive = false;
                this.detailsRow = 0;
                return;
            }

            this.pcurritem = basketItemCollection[num];

            // Fills the detail labels from the item's nameplat, destinationext and amountpay
            // before making the panel visible.
            this.lblDetailPaymentSource.Text = pcurritem.nameplat;
            this.lblDetailPaymentName.Text = pcurritem.destinationext;
            this.entAmount.Text = pcurritem.amountpay;

            this.StackLayoutPaymentDetail.IsVisible = true;
            isActive = false;
            this.detailsRow = 0;
        }

        public void OnButClosePaymentOnceClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            this.StackLayoutPaymentDetail.IsVisible = false;
            isActive = false;
        }

        /// <summary>
        /// Opens a PrintPDF page for pcurritem; isActive is cleared only after PushAsync completes,
        /// so taps during navigation are ignored.
        /// </summary>
        public async void OnButOperationSendClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            var en = new PrintPDF("phototextpdfmailOperationData");
            en.SetOperItem(pcurritem);
            await Navigation.PushAsync(en);

            isActive = false;
        }

        /// <summary>
        /// Approves the selected rows. With none selected, a one-button error message is shown with
        /// no callback and nothing else happens.
        /// </summary>
        public async void OnButStartApproveBasketClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            int count = basketItemCollection.Count;

            selectedRec = 0;
            for (int i = 0; i < count; i++)
            {
                if (basketItemCollection[i].isOn) selectedRec++;
            }
            if (this.selectedRec == 0)
            {
                //Message Select Rec
                App.RootPg.showAppMessage2(1,
                                          LocalesClass.GetMessage("BasketPaymentNotSelected"),
                                          LocalesClass.GetMessage("ERROR"),
                                          LocalesClass.GetMessage("OK"),
                                          "", null,
                                          SlPopupPage,
                                          SlPopupShadowPage);
                isActive = false;
                return;
            }


            try
            {
                // execBasketTo sends the selection through BasketExec, and execBasketToOk reloads
                // the list and reports the count. Exceptions are swallowed so that isActive is
                // always cleared afterwards.
                await App.RootPg.showWaitAsync2(execBasketTo, execBasketToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            this.isActive = false;

            // ReturnToLoginPageIfSessionEnded is awaited after every approve, whether it succeeded or not. What
            // it does is decided inside App.RootPg.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Marks every row as selected, then clears isActive so the guard in
        /// OnButStartApproveBasketClicked passes. That call is not awaited. The badges are updated
        /// by the reload that follows the approval.
        /// </summary>
        public void OnButStartApproveBasketAllClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            SelectAllRows();
            isActive = false;

            OnButStartApproveBasketClicked(sender, e);
        }


        /// <summary>
        /// Only counts and confirms here. The yes/no dialog (type 2, with a callback) starts
        /// StartDeleteBacket, and isActive is cleared as soon as the dialog is shown, for example
        /// with the text "&lt;BasketPaymentSelected&gt; - 3" followed by the delete question.
        /// </summary>
        public void OnButStartDeleteBasketClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            int count = basketItemCollection.Count;
            selectedRec = 0;
            for (int i = 0; i < count; i++)
            {
                if (basketItemCollection[i].isOn) selectedRec++;
            }
            if (this.selectedRec == 0)
            {
                //Message Select Rec
                App.RootPg.showAppMessage2(1,
                                          LocalesClass.GetMessage("BasketPaymentNotSelected"),
                                          LocalesClass.GetMessage("ERROR"),
                                          LocalesClass.GetMessage("OK"),
                                          "", null,
                                          SlPopupPage,
                                          SlPopupShadowPage);
                isActive = false;
                return;
            }

            App.RootPg.showAppMessage2(2,
                                      LocalesClass.GetMessage("BasketPaymentSelected") + " - " + this.selectedRec.ToString() + "\n" +
                                      LocalesClass.GetMessage("BasketPaymentDelete") + " ?",
                                      LocalesClass.GetMessage("BacketHeader"),
                                      LocalesClass.GetMessage("sayYes"),
                                      LocalesClass.GetMessage("sayNo"),
                                      StartDeleteBacket,
                                      this.SlPopupPage,
                                      this.SlPopupShadowPage);

            isActive = false;
        }

        /// <summary>
        /// Pull-to-refresh. When busy, only the spinner is stopped. Otherwise the list is unbound
        /// while BasketLoad refills the collection, then rebound, and only after that is the
        /// spinner stopped.
        /// </summary>
        public async void OnListPaymentRefresh(object sender, EventArgs e)
        {
            if (isActive) { lstBasket.IsRefreshing = false; return; }
            isActive = true;


            lstBasket.ItemsSource = null;

            try
            {
                await App.RootPg.showWaitAsync2(DoBasketTo, DoBasketToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            lstBasket.ItemsSource = basketItemCollection;
            this.isActive = false;
            lstBasket.IsRefreshing = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }



        /// <summary>
        /// Ignores events while busy. During Running, the first nonzero TotalX is stored as
        /// initialX and each later one as finalX. On Completed the menu opens when initialX &gt;
        /// finalX; for example, TotalX 5, 20, -40 gives 5 &gt; -40 and opens it, while 5, 40 does
        /// not. The Y values are recorded but do not affect the result.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (this.isActive)
                return;
            this.isActive = true;

            // Handle the pan
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0;
            }

            if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0) initialX = e.TotalX;
                else finalX = e.TotalX;

                if (initialY == 0) initialY = e.TotalY;
                else finalY = e.TotalY;
            }

            if (e.StatusType == GestureStatus.Completed)
            {
                //Функция обработки свайпа вправо / влево
                if (initialX > finalX) App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

                this.initialX = finalX = 0;
                this.initialY = finalY = 0;
            }

            isActive = false;
        }


        /// <summary>
        /// Sets isOn on every row but does not recount the badges; CountStartReeOper does that.
        /// </summary>
        public void SelectAllRows()
        {
            int count = basketItemCollection.Count;

            for (int i = 0; i < count; i++)
            {
                basketItemCollection[i].isOn = true;
            }


        }

        /// <summary>
        /// Setting SelectedItem to null raises ItemSelected with null, which Handle_ItemSelected
        /// ignores, and lets the same row be selected again on the next tap.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = (ListView)sender;

            listView.SelectedItem = null;
        }

        /// <summary>
        /// Flips the row's isOn and recounts the badges; taps while busy leave the row unchanged.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null || this.isActive) return;
            var cell = (OperationItemClass)(((ListView)sender).SelectedItem);
            cell.isOn = !cell.isOn;
            CountStartReeOper();
        }

        /// <summary>
        /// Loads the basket into the shared collection and fills vCount and vTotalInfo. It stores
        /// the result with SetRequestResult and, when that is not "OK", sets the wait page error to
        /// the client error followed by the message. The local v_ClientError hides the field, so
        /// the field's text from a delete is not overwritten.
        /// </summary>
        public void DoBasketTo()
        {
            string v_AnswExec = "",
                   v_ClientError = "",
                   v_AnswMessage = "";

            vCount = "";
            vTotalInfo = "";


            BasketClass.BasketLoad(basketItemCollection, out vCount, out vTotalInfo,
                                   out v_AnswExec, out v_ClientError, out v_AnswMessage);

            App.RootPg.SetRequestResult(v_AnswExec);

            if (v_AnswExec != "OK") App.RootPg.SetWaitPageError(v_ClientError + v_AnswMessage);
        }

        /// <summary>
        /// Runs only on "OK" from App.requestresult: it writes the header plus vCount (vCount "4"
        /// gives "&lt;BacketHeaderList&gt; 4") and rebinds the list. The badges are recounted in
        /// every case.
        /// </summary>
        public void DoBasketToOk()
        {
            if (App.requestresult == "OK")
            {
                if (vCount != "0")
                    this.lblCountPayment.Text = LocalesClass.GetMessage("BacketHeaderList") + " " + vCount;
                else
                    this.lblCountPayment.Text = LocalesClass.GetMessage("BacketHeaderList") + " " + vCount;

                this.lstBasket.ItemsSource = null;

                this.lstBasket.ItemsSource = basketItemCollection;

            }
            CountStartReeOper();
        }

        /// <summary>
        /// v_ID stays an empty string in this call. BasketExec sets vCount and vCountApp, and
        /// vCountApp is later used in the success message.
        /// </summary>
        public void execBasketTo()
        {
            string v_AnswExec = "",
                    v_ClientError = "",
                    v_AnswMessage = "",
                    v_ID = "";


            BasketClass.BasketExec(basketItemCollection, v_ID,
                                   out v_AnswExec, out v_ClientError, out v_AnswMessage, out vCount, out vCountApp);

            App.RootPg.SetRequestResult(v_AnswExec);

            if (v_AnswExec != "OK") App.RootPg.SetWaitPageError(v_ClientError + v_AnswMessage);
        }

        public void execBasketToOk()
        {
            approveBasketToOk();
        }
        
        /// <summary>
        /// Reloads the list synchronously and then shows success with vCountApp, for example
        /// "&lt;SuccessMove&gt;\n &lt;BasketPaymentApproveCount&gt; - 2". DoBasketTo does not
        /// change vCountApp, so the count from BasketExec survives the reload, although the stored
        /// request result is replaced by the load's result.
        /// </summary>
        public void approveBasketToOk()
        {
            this.StackLayoutBasket.IsVisible = true;
            this.lstBasket.ItemsSource = null;
            DoBasketTo();
            DoBasketToOk();

            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("SuccessMove") + "\n " +
                                          LocalesClass.GetMessage("BasketPaymentApproveCount") + " - " + vCountApp);
        }

        /// <summary>
        /// Dialog callback. It goes ahead only when App.RootPg.DialogModalResult is 0; any other
        /// value just clears isActive. Unlike the approve path, the session check here is wrapped
        /// in its own try.
        /// </summary>
        public async void StartDeleteBacket()
        {
            if (App.RootPg.DialogModalResult != 0)
            {
                this.isActive = false;
                return;
            }

            this.isActive = true;
            try
            {
                await App.RootPg.showWaitAsync2(deleteCurrentOperationTo, deleteCurrentOperationToOk, null, this.SlPopupPage, this.SlPopupShadowPage);
            }
            catch { }

            this.isActive = false;
            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }
        }

        /// <summary>
        /// Writes into the field v_ClientError, not a local, so the text is still there when
        /// deleteCurrentOperationToOk builds its message.
        /// </summary>
        public void deleteCurrentOperationTo()
        {
            string v_AnswExec = "";
            string v_AnswMessage = "";

            BasketClass.deleteCurrentOperation(null, this.basketItemCollection,
                                               out v_AnswExec, out v_ClientError, out v_AnswMessage);

            App.RootPg.SetRequestResult(v_AnswExec);

            if (v_AnswExec != "OK") App.RootPg.SetWaitPageError(v_ClientError + v_AnswMessage);
        }

        /// <summary>
        /// Reloads the list, then shows success with the field v_ClientError from the delete
        /// appended; DoBasketTo's local of the same name leaves the field unchanged.
        /// </summary>
        public void deleteCurrentOperationToOk()
        {
            this.lstBasket.ItemsSource = null;
            DoBasketTo();
            DoBasketToOk();

            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("SuccessMove") + "\n " + v_ClientError);
        }


        /// <summary>
        /// Builds and wires a cell the same way as the constructor's DataTemplate lambda, with the
        /// same tap handler, binding and colour.
        /// </summary>
        private Object bls()
        {
            lstBasketCell clbp = new lstBasketCell();

            var tapGestureRecognizerP = new TapGestureRecognizer();
            tapGestureRecognizerP.NumberOfTapsRequired = 1;
            tapGestureRecognizerP.Tapped += this.OnButDetailClicked;
            tapGestureRecognizerP.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
            clbp.lbFormatAmount.GestureRecognizers.Add(tapGestureRecognizerP);
            clbp.lbLAmountFee.GestureRecognizers.Add(tapGestureRecognizerP);
            clbp.lbDestination.GestureRecognizers.Add(tapGestureRecognizerP);

            clbp.lbImg.SetBinding(Label.TextColorProperty, new Binding("selectcolor"));
            return clbp;
        }

        ///Class List Payment
        ///

        public class lstBasketCell : ViewCell
        {
            /// <summary>
            /// A 3-row by 5-column grid. Rows are weighted 25,25,50; columns are 3,54,28,12,3, with
            /// the outer 3% columns acting as side margins.
            /// </summary>
            public Grid grView;
            StackLayout slView;
            public Label lbImg, lbImgStatic,
                         lbNamePlat, lbFormatAmount, lbCurrency, lbDatePlat,
                         lbLAmountFee, lbAmountFee, lbDestination;

            public lstBasketCell()
            {
                // Grid.Children.Add below takes column first, then row.
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                                                 "25*,25*,50*",
                                                 "3*,54*,28*,12*,3*",
                                                 null, null, false);
                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);

                // lbImg and lbImgStatic use the same glyph in solid and light styles and share one
                // cell, so the coloured mark is drawn over the fixed outline.
                lbImg = CreatorClass.CreatorLabel( new Label { Text = "\uF0C8" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon",
                                                            "50", "FA.Solid.LabelStyle",
                                                            null, null, null, null);
                lbImgStatic = CreatorClass.CreatorLabel(new Label { Text = "\uF0C8" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon",
                                                                      "80", "FA.Light.LabelStyle",
                                                                      null, null, null, null, null);

                // The sixth argument names the item property each label shows (nameplat,
                // amountpay, currency, dateplat, amountpayfee, nameplatext); lbLAmountFee instead
                // gets the key PaymentAmountFee in the slot used elsewhere for localized text.
                lbNamePlat = CreatorClass.CreatorLabel(new Label { }, "HFE,VFE,HTS,VTE,LBT", "CentralPanel_Text",
                                                                      "54", null,
                                                                      "nameplat", null, null, null);

                lbFormatAmount = CreatorClass.CreatorLabel(new Label { }, "HFE,HTE,VTE,FB,LBN", "CentralPanel_Text",
                                                                      "60", null,
                                                                      "amountpay", null, null, null);

                lbCurrency = CreatorClass.CreatorLabel(new Label { }, "HFE,HTE,VTE,FB", "CentralPanel_Text",
                                                                      "60", null,
                                                                      "currency", null, null, null);
                
                lbDatePlat = CreatorClass.CreatorLabel(new Label { }, "HFE,VFE,HTS,VTE,LBN", "CentralPanel_Text",
                                                                      "54", null,
                                                                      "dateplat", null, null, null);

                lbLAmountFee = CreatorClass.CreatorLabel(new Label { }, "HEE,HTE,VTE,FB,LBN", "CentralPanel_Text",
                                                                      "60", null,
                                                                      null, "PaymentAmountFee", null, null);

                lbAmountFee = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HE,HTE,VTE,FB,LBN", "CentralPanel_Text",
                                                                      "60", null,
                                                                      "amountpayfee", null, null, null);

                lbDestination = CreatorClass.CreatorLabel(new Label { }, "HTS,VTC,FB", "CentralPanel_Text",
                                                                      "52", null,
                                                                      "nameplatext", null, null, null);


                // The background stack is added first and spans all rows and columns, so the
                // labels placed after it are drawn over it.
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 3);Grid.SetColumnSpan(slView, 5);
                grView.Children.Add(lbImgStatic, 3, 2); 
                grView.Children.Add(lbImg, 3, 2);
                grView.Children.Add(lbNamePlat, 1, 0);
                grView.Children.Add(lbFormatAmount, 2, 0);
                grView.Children.Add(lbCurrency, 3, 0);
                // The date spans columns 1 and 2 of row 1; the fee stack below starts in column 2
                // and spans 2 and 3, so the two share column 2.
                grView.Children.Add(lbDatePlat, 1, 1);Grid.SetColumnSpan(lbDatePlat, 2);

                // Puts the fee caption and the bound fee value side by side in one grid cell.
                var slamount = CreatorClass.CreatorStack(new StackLayout { Padding = 0,
                                                                        Margin = 0, Spacing=0,
                                                                        Children = { lbLAmountFee, lbAmountFee } },
                                                        "OH", null,
                                                        null,null);
                grView.Children.Add(slamount, 2, 1);Grid.SetColumnSpan(slamount, 2);


                // The destination spans columns 1 and 2 of row 2, beside the selection mark in
                // column 3.
                grView.Children.Add(lbDestination, 1, 2);Grid.SetColumnSpan(lbDestination, 2);

                // The 5-unit top and bottom margins separate the rows in the list.
                grView.Margin = new Thickness(0d,5d,0d,5d);
                this.View = grView;
            }
        }
    }
}
