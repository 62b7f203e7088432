/*
 * Builds a page for searching payment receivers and opening the chosen one. The constructor lays
 * out a main grid, loads the category list and shows a finder panel over the results. The find
 * button checks the input, hides the finder and runs FindPayments through the root page's wait
 * popup. FindPayments loads the matches into collectionFoundPayments and rebinds the list. A
 * tapped result either opens a payment page chosen by its typepayment, or, for the extra item with
 * a negative _notnumber, starts a transfer page. Most handlers share the isActive flag, so a
 * second tap, swipe or search is ignored while one is running.
 */
using Cards;
using Cards.Payments;
using DalroNo;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValsaTo
{
    public class PaymentFindAndRunPage : ContentPage
    {
        /// <summary>
        /// Only adds the schedule prefix in pageheader_formattedstr; nothing on this page sets it.
        /// </summary>
        private bool _isScheduleService = false;
        /// <summary>
        /// Results shown in lstSelectAllPayment. OnPaymentSelected indexes it by each item's
        /// _currnumber, so that value must equal the item's position.
        /// </summary>
        ObservableCollection<PaymentSelectItemClass> collectionFoundPayments = new ObservableCollection<PaymentSelectItemClass>();
        /// <summary>
        /// Categories filled once by loadWorktrend and shown in lstWorktrend.
        /// </summary>
        ObservableCollection<SprItemClass> paymentWorktrendCollection = new ObservableCollection<SprItemClass>();

        /// <summary>
        /// Category filter passed to the loader; null means no category was chosen or the chosen
        /// one was cleared.
        /// </summary>
        SprItemClass pcurritemworktrend;
        /// <summary>
        /// The payment being opened, read by DoOpenPaymentEntry when its queued navigation runs.
        /// </summary>
        PaymentSelectItemClass pcurritemsel;

#pragma warning disable CS0414
        /// <summary>
        /// Shared guard: handlers return early while it is true, and DoBackpedal leaves it set once
        /// the page is removed.
        /// </summary>
        bool isActive = false;
        /// <summary>
        /// Pan tracking: OnPanUpdated keeps the first non-zero TotalX/TotalY as initial and later
        /// ones as final, and resets all four at start and end.
        /// </summary>
        double initialX = 0;
        double finalX = 0;
        double initialY = 0;
        double finalY = 0;
#pragma warning restore CS0414

        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;

        /// <summary>
        /// "1" selects the recommended header text and makes DoRefinePaymentsList append the "no
        /// acceptable payment" item.
        /// </summary>
        string _recommended = "";
        string _commonid = "";
        string _worktrendid = "";
        string _regionid = "";
        string _cityid = "";
        string _addressid = "";
        /// <summary>
        /// Filled from App.GetClientAddress in the constructor; addr_isVisible and addr_text read
        /// it.
        /// </summary>
        string _addresstext = "";

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Main grid. Row 0 holds the navigation panel, 2 the search button, 3 the list header, 4
        /// the results and 6 the count footer; the finder spans rows 1 to 7.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,12*,10*,57*,2*,5*,2*", "*", null, null, false);

        //Панель выбранных сценариев
        StackLayout StackLayoutStartTypePayment = new StackLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
            Padding = new Thickness(10, 00, 10, 00)
        };

        //Панель выбранных сценариев
        ListView lstSelectAllPayment = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "340", "ListInto_Background", true);

        //Светящийся задник
        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();

        //Превый слой меню
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        /// <summary>
        /// Assigned the page's root content in the constructor; its BindingContext is reset to
        /// refresh the list bindings.
        /// </summary>
        StackLayout StackLayoutSelectAllPayment;
        StackLayout slStartList;
        /// <summary>
        /// Shows the client address and is hidden by the addr_isVisible binding when the address is
        /// empty.
        /// </summary>
        Label lbStartList = CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,LT", "CentralPanel_Text", "60", null, "addr_text", null, null, null, null);
        Label lbStartListAdd = CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,LT", "CentralPanel_Text", "60", null, "listheader_formattedstr", null, null, null, null);
        public StackLayout slTimeExec;
        public Label lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,LT,FB", "CentralPanel_Text", "50", null, "listfooter_formattedstr", null, null, null, null);
        StackLayout SlButtonSearch;
        /// <summary>
        /// Finder panel laid over rows 1 to 7. Hiding it reveals the results, and DoBackpedal uses
        /// its visibility to decide between returning to the finder and leaving the page.
        /// </summary>
        StackLayout StackLayoutFinder;
        Entry entFindText;
        Xamarin.Forms.Switch swRegion;
        ListView lstWorktrend = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "200", "ListInto_Background", false);
        StackLayout SlFilterData;
        Grid GrSearch;
        Label lblSelectWorktrend;

        /// <summary>
        /// These getters raise no change notification; bound views re-read them only when a
        /// BindingContext is reset to this page.
        /// </summary>
        public string pageheader_formattedstr
        {
            get
            {
                string str = "";
                if (_isScheduleService) str = Cards.LocalesClass.GetMessage("HdrSchedule") + " - ";
                return str + Cards.LocalesClass.GetMessage("HdrPaymentsSearch");
            }
        }
        public string listheader_formattedstr
        {
            get
            {
                if (_recommended == "1") return Cards.LocalesClass.GetMessage("HdrRecommendedPayments");
                else return Cards.LocalesClass.GetMessage("HdrSelectPayment");
            }
        }

        /// <summary>
        /// Footer count text. A count of 0 or 1 is shown as 0, so 1 result reads as 0 and 5 reads
        /// as 5.
        /// </summary>
        public string listfooter_formattedstr
        {
            get
            {
                int pkre = collectionFoundPayments.Count;
                if (pkre <= 1) pkre = 0;

                return string.Format(Cards.LocalesClass.GetMessage("ReceiversFound"), pkre);
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty address; null and "" both hide the address label.
        /// </summary>
        public bool addr_isVisible
        {
            get
            {
                return (_addresstext != null & _addresstext != "");
            }
        }

        public string addr_text
        {
            get
            {
                return _addresstext;
            }
        }

        /// <summary>
        /// Stores the filters for the next load and resets both binding contexts, so the header and
        /// finder bindings pick up the new _recommended. It loads nothing itself.
        /// </summary>
        public void StartNewSearch(string recommended = "", string commonid = "", string worktrendid = "", string regionid = "", string cityid = "")
        {
            _recommended = recommended;
            _commonid = commonid;
            _worktrendid = worktrendid;
            _regionid = regionid;
            _cityid = cityid;
            StackLayoutSelectAllPayment.BindingContext = null;
            StackLayoutSelectAllPayment.BindingContext = this;
            StackLayoutFinder.BindingContext = null;
            StackLayoutFinder.BindingContext = this;
        }

        /// <summary>
        /// Loads the results, then resets the binding contexts on the main thread so the header,
        /// footer and address labels re-read their getters. The find button runs it inside
        /// showWaitAsync2.
        /// </summary>
        public void FindPayments()
        {
            loadSelectedAllPayment();
            Device.BeginInvokeOnMainThread(() =>
            {
                StackLayoutSelectAllPayment.BindingContext = null;
                StackLayoutSelectAllPayment.BindingContext = this;
                StackLayoutFinder.BindingContext = null;
                StackLayoutFinder.BindingContext = this;
            });
        }

        /// <summary>
        /// Builds the layout and wires the handlers, then loads the address, popups and categories
        /// in that order. The address is read after the binding contexts are set, so address
        /// bindings show it only after the next context reset.
        /// </summary>
        public PaymentFindAndRunPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            StackLayout bg = new StackLayout();
            bg.Children.Add(StSlEmptyHaeder);
            bg.Children.Add(StGrMain);
            // The root stack holds the empty header above the main grid and is also kept as
            // StackLayoutSelectAllPayment.
            Content = StackLayoutSelectAllPayment = CreatorClass.CreatorStack(bg, "HFE,VFE", "ListInto_Background");

            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("TypePaymentSearchAll"),
            new EventHandler(OnButRetClicked), null, new EventHandler(OnButRetMainMenuClicked));
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // Each recycled cell gets a one-tap recognizer on its grid whose CommandParameter is
            // bound to the item's _currnumber. OnPaymentSelected reads it back as
            // GestureRecognizers[0] of that grid.
            lstSelectAllPayment.ItemTemplate = new DataTemplate(() =>
            {
                var ev = new TapGestureRecognizer();
                ev.NumberOfTapsRequired = 1;
                ev.Tapped += OnPaymentSelected;
                ev.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                var gr = new lstSelectAllPaymentCell();
                gr.grView.GestureRecognizers.Add(ev);
                return gr;
            });
            // Tapping clears the selection so the same row can be selected again. The null
            // selection that follows is ignored by the null check in the selection handlers.
            lstSelectAllPayment.ItemTapped += Handle_ItemTapped;
            lstSelectAllPayment.Refreshing += OnListAllPaymentRefresh;
            lstSelectAllPayment.ItemSelected += OnPaymentListItemSelected;
            StackLayoutStartTypePayment.Children.Add(lstSelectAllPayment);
            // A swipe on the results area can open the main menu; see OnPanUpdated.
            PanGestureRecognizer pgr = new PanGestureRecognizer();
            pgr.PanUpdated += OnPanUpdated;
            StackLayoutStartTypePayment.GestureRecognizers.Add(pgr);
            StGrMain.Children.Add(StackLayoutStartTypePayment, 0, 4);

            StackLayout slA = new StackLayout()
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0
            };
            slA.Children.Add(CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1));
            slA.Children.Add(lblTimeExec);
            slTimeExec = CreatorClass.CreatorStack(slA, "HFE", "ListInto_Background");
            StGrMain.Children.Add(slTimeExec, 0, 6);

            // Works through the page's BindingContext, which is set later in this constructor.
            lbStartList.SetBinding(IsVisibleProperty, "addr_isVisible");
            StackLayout slB = new StackLayout()
            {
                Margin = 0
            };
            slB.Children.Add(lbStartList);
            slB.Children.Add(lbStartListAdd);
            slStartList = CreatorClass.CreatorStack(slB, "HFE,VCE");
            StGrMain.Children.Add(slStartList, 0, 3);

            StackLayout slC = new StackLayout()
            {
                Margin = new Thickness(20, 00, 20, 00)
            };
            // Shows the finder panel again; see OnButStartSearchClicked.
            slC.Children.Add(new StandartActiveButton("TypePaymentSearchContinue", "70",
                new EventHandler(OnButStartSearchClicked)));
            SlButtonSearch = CreatorClass.CreatorStack(slC, "HFE,VFE");
            StGrMain.Children.Add(SlButtonSearch, 0, 2);

            //--Finder panel----------------------------
            lstWorktrend.ItemTemplate = new DataTemplate(() =>
            {
                return new lstWorktrendCell();
            });
            lstWorktrend.ItemTapped += Handle_ItemTapped;
            lstWorktrend.ItemSelected += OnWorktrendListItemSelected;

            entFindText = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC, HTS,HS", "Default", "70", "TypePaymentSearch");
            // When toggled, loadSelectedAllPayment sends empty region and city ids to the loader.
            swRegion = new Xamarin.Forms.Switch
            {
                IsToggled = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ThumbColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive")),
                OnColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconInfo"))
            };
            lblSelectWorktrend = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10,0,0,0) }, "HFE,HTS,FB,LBT", "CentralPanel_Text", "60", null, null, "PaymentCategory");

            SlFilterData = CreatorClass.CreatorStack(new StackLayout
            {
                Children = {
                    CreatorClass.CreatorMaterialStack(new StackLayout
                    {
                        Children =
                        {
                        new StackLayout { HeightRequest = 10},
                        CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC", "CentralPanel_Text", "60", null, null, "*TypeSearchFilter"),
                        entFindText,
                        CreatorClass.CreatorEntryLine(new BoxView(), null, 0),
                        new StackLayout { HeightRequest = 10},
                        CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = 0,
                            Spacing = 0,
                            Children =
                            {
                                CreatorClass.CreatorLabel(new Label { Padding = new Thickness(10, 0, 20,  0)}, "HS,VTC", "CentralPanel_Text", "60", null, null, "*TypeSearchRegion"),
                                swRegion
                            }
                        }, "HFE,OH"),
                        new StackLayout { HeightRequest = 10},
                        lblSelectWorktrend,
                        new StackLayout { HeightRequest = 10},
                        new StandartActiveButton("*FindAndChooseReceiver", "70", new EventHandler(OnFinderButton_Find)),
                        }
                    }, "List_Background", null, 0, 0)
                }
            }, "HFE,VEE");

            GrSearch = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "42*,10,58*,10", "*");
            GrSearch.Children.Add(CreatorClass.CreatorStack(new StackLayout()
            {
                Children =
                {
                    CreatorClass.CreatorLabel(new Label(), "HFE,HTC,FB,LBT", "CentralPanel_Text", "50", null, null, "PaymentCategorySelect"),
                        lstWorktrend
                }
            }, "HFE,VFE"), 0, 0);
            GrSearch.Children.Add(new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 2,
                Color = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_3"))
            }, 0, 1);
            GrSearch.Children.Add(SlFilterData, 0, 2);
            StackLayoutFinder = CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = new Thickness(20, 20, 20, 0),
                IsVisible = true,
                Children =
                {
                    GrSearch
                }
            }, "HFE,VFE", "ListInto_Background");
            StGrMain.Children.Add(StackLayoutFinder, 0, 1);
            // Spans rows 1 to 7, covering everything below the navigation panel.
            Grid.SetRowSpan(StackLayoutFinder, 7);
            // The popup layers are added last and span all eight rows, so they are drawn above
            // every other child of the grid.
            StGrMain.Children.Add(SlPopupShadowPage);
            Grid.SetRowSpan(SlPopupShadowPage, 8);
            StGrMain.Children.Add(SlPopupPage);
            Grid.SetRowSpan(SlPopupPage, 8);
            //--------------------------------------------
            StackLayoutSelectAllPayment.BindingContext = null;
            StackLayoutSelectAllPayment.BindingContext = this;
            StackLayoutFinder.BindingContext = null;
            StackLayoutFinder.BindingContext = this;
            // Done before loadWorktrend, and SetPopupData must also run first, because a failed
            // load reports through SetWaitPageError.
            App.GetClientAddress(out _addressid, out _addresstext);
            SetPopupData();
            loadWorktrend();
        }

        /// <summary>
        /// Creates the wait, info, error, request and menu views and puts them in SlPopupPage. The
        /// root page's wait, message and menu calls on this page all receive that layer and its
        /// shadow.
        /// </summary>
        public void SetPopupData()
        {
            //Окошко процесса ожидания
            WpView = new WaitPageView();

            //Окошко просмотра информационного сообщения
            InfoMsgView = new MessageInfoView();

            //Окошко просмотра сообщения об ошибке
            ErrView = new ErrorView();

            //Окошко просмотра сообщения о регистрации
            RegView = new RequestInfoView();

            //Окошко с дополнительными настройками
            MenuView = new MainMenuView();

            //Формируем Popup окошек
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
        }

        /// <summary>
        /// Ignored while another action holds isActive.
        /// </summary>
        void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            DoBackpedal();
        }

        /// <summary>
        /// Holds isActive only during this synchronous call that shows the menu popup.
        /// </summary>
        void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }



        /// <summary>
        /// Picks the next page by the selected item's typepayment. "mobile" opens the mobile
        /// payment page. "paymentLs" first loads its opening data under the wait popup and opens
        /// the page only if App.errortext stays empty. Any other type is bound to the pay service
        /// with the item's ids and parameters. The work is queued on the main thread, so the method
        /// returns as soon as it is queued.
        /// </summary>
        private void DoOpenPaymentEntry()
        {
            System.GC.Collect();

            PaymentEntryPage pageWOperation = new PaymentEntryPage();
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (pcurritemsel.typepayment == "mobile")
                {
                    CreateMobilePaymentPage pg = new CreateMobilePaymentPage();
                    await Navigation.PushAsync(pg);
                }
                else if (pcurritemsel.typepayment == "paymentLs")
                {
                    CreateLsPaymentPage pgPaymentLs = new CreateLsPaymentPage();
                    // Only the item's sid and eid come from the selection; the other start values
                    // are fixed here.
                    pgPaymentLs.SetStartData("", "0", "", pcurritemsel.sid, pcurritemsel.eid);

                    await App.RootPg.showWaitAsync2(pgPaymentLs.getWellcomeData, pgPaymentLs.getWellcomeDataOk, null, SlPopupPage, SlPopupShadowPage);
                    // A non-empty App.errortext after the load means the page is dropped and the
                    // session check may send the user to login.
                    if (App.errortext != "")
                    {
                        pgPaymentLs = null;
                        await App.RootPg.ReturnToLoginPageIfSessionEnded();
                    }
                    else
                    {
                        await Navigation.PushAsync(pgPaymentLs);
                    }
                }
                else
                {

                    pageWOperation.BindToPayService(pcurritemsel.sid, pcurritemsel.eid, pcurritemsel.vid, pcurritemsel.name, pcurritemsel.paramname, pcurritemsel.paramvalue);

                    await Navigation.PushAsync(pageWOperation);
                }
            });
        }

        /// <summary>
        /// Queues navigation to the transfer start page on the main thread and returns immediately.
        /// </summary>
        private void DoStartTransfer()
        {
            System.GC.Collect();
            TransferStartPage pageWTransferStart = new TransferStartPage();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(pageWTransferStart);
            });
        }

        /// <summary>
        /// Runs for the extra item with a negative _notnumber. Both branches open the transfer
        /// page; the recommended branch also resets _recommended to "0". Callers invoke it without
        /// await, so they go on to their delay and release isActive without waiting for it.
        /// </summary>
        private async void DoFindMore()
        {
            if (_recommended == "1") //Выбор перевода клиенту
            {
                _recommended = "0";
                await App.RootPg.showWaitAsync2(DoStartTransfer, null, null, SlPopupPage, SlPopupShadowPage);
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else //Выбор перевода клиенту
            {
                await App.RootPg.showWaitAsync2(DoStartTransfer, null, null, SlPopupPage, SlPopupShadowPage);
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
        }

        //Список платежей
        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        //Выбор платежа из списка
        private async void OnPaymentListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The non-short-circuit | still evaluates both sides; either a null selection or a
            // running action stops here.
            if (e.SelectedItem == null | isActive) return;

            pcurritemsel = (PaymentSelectItemClass)e.SelectedItem;

            if (pcurritemsel == null)
                return;

            isActive = true;

            // A negative _notnumber marks the item appended by DoRefinePaymentsList.
            if (pcurritemsel._notnumber < 0) DoFindMore();
            else
            {
                await App.RootPg.showWaitAsync2(DoOpenPaymentEntry, null, null, SlPopupPage, SlPopupShadowPage);
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }

            // Optional pause from ConfigClass before isActive is released, so a quick second tap
            // during navigation is still ignored.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        //Панель категорий платежей
        private void OnWorktrendListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Category choice only updates the label and pcurritemworktrend; no search is run
            // until the find button is pressed.
            if (e.SelectedItem == null | isActive) return;

            pcurritemworktrend = (SprItemClass)e.SelectedItem;

            if (pcurritemworktrend == null)
                return;

            lblSelectWorktrend.Text = pcurritemworktrend.name;
            // An item with id "99999" still shows its name in the label, but pcurritemworktrend
            // becomes null, so the search runs without a category filter.
            if (pcurritemworktrend.id == "99999") pcurritemworktrend = null;
        }

        // Кнопка выбора платежа просмотра списка по сценарию
        private async void OnButStartSearchClicked(object sender, EventArgs e)
        {
            // Brings the finder back over the results; it does not touch isActive.
            StackLayoutFinder.IsVisible = true;

            await Task.Delay(100);
            await Task.Delay(200);
        }

        // Перемещение пользователя по списку платежей
        private async void OnPaymentSelected(object sender, EventArgs e)
        {
            if (isActive)
                return;

            isActive = true;

            int curr = 0;
            // The sender is the cell's grid, and the parameter is the _currnumber bound in the
            // item template. A value that does not parse releases the guard and does nothing.
            if (!(int.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter.ToString(), out curr)))
            {
                isActive = false;
                return;
            }

            // An index outside the collection throws here, so _currnumber must match the item's
            // position.
            pcurritemsel = collectionFoundPayments[curr];

            if (pcurritemsel == null)
            {
                isActive = false;
                return;
            }

            if (pcurritemsel._notnumber < 0) DoFindMore();
            else
            {
                await App.RootPg.showWaitAsync2(DoOpenPaymentEntry, null, null, SlPopupPage, SlPopupShadowPage);
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        //Кнопка поиска по параметрам
        private async void OnFinderButton_Find(object sender, EventArgs e)
        {
            if (isActive)
                return;

            isActive = true;

            string searchfield = "";

            try
            {
                entFindText.Unfocus();
            }
            catch { }

            try
            {
                searchfield = "";
                // A null Text throws inside Replace and is caught, leaving an empty field. The
                // trimmed value is only used for the length check; the loader later receives the
                // raw entFindText.Text.
                searchfield = entFindText.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch { searchfield = ""; }

            if (searchfield == "" || searchfield == null || searchfield.Length < 3)
            {
                if (pcurritemworktrend == null)
                {
                    App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertSearchTwoSmallPayment"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }
            }

            StackLayoutFinder.IsVisible = false;

            // Resetting to "0" means a search from this button never gets the extra "no acceptable
            // payment" item. Clearing ItemsSource empties the list before loading.
            _recommended = "0";
            lstSelectAllPayment.ItemsSource = null;

            await App.RootPg.showWaitAsync2(FindPayments, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
            // The refresh indicator is cleared and the session checked only after the guard is
            // released.
            lstSelectAllPayment.IsRefreshing = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        //Кнопка обновления списока всех платежных сценариев
        private async void OnListAllPaymentRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                lstSelectAllPayment.IsRefreshing = false;
                return;
            }

            isActive = true;

            isActive = false;
            lstSelectAllPayment.IsRefreshing = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }


        //Переход обратно при нажатии на кнопку назад
        protected bool DoBackpedal()
        {
            if (!StackLayoutFinder.IsVisible)
            {
                try { entFindText.Unfocus(); }
                catch { }
                StackLayoutFinder.IsVisible = true;
            }
            else
            {
                isActive = true;
                Navigation.RemovePage(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always consumes the hardware back press. The real handling is queued to the main thread,
        /// and the base handler is called only when DoBackpedal removed the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DoBackpedal()) base.OnBackButtonPressed();
            });
            return true;
        }

        /// <summary>
        /// Opens the main menu when a drag ends with a smaller TotalX than its first recorded one.
        /// For example, first Running TotalX 5, last -40, then Completed: 5 &gt; -40 opens the
        /// menu. The guard is set and cleared within each call, so pan events are dropped only
        /// while another action holds it.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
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
                // A zero value counts as not yet recorded, so the first non-zero TotalX becomes
                // initialX and later ones overwrite finalX.
                if (initialX == 0) initialX = e.TotalX;
                else finalX = e.TotalX;
                if (initialY == 0) initialY = e.TotalY;
                else finalY = e.TotalY;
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
        /// In recommended mode, appends a pseudo-item whose _currnumber is its own index and whose
        /// _notnumber is -1. Selecting it leads to DoFindMore. Exceptions while adding are
        /// swallowed.
        /// </summary>
        private void DoRefinePaymentsList()
        {
            try
            {
                if (_recommended == "1")
                {
                    collectionFoundPayments.Add(new PaymentSelectItemClass()
                    {
                        _currnumber = collectionFoundPayments.Count,
                        _notnumber = -1,
                        name = Cards.LocalesClass.GetMessage("NoAcceptablePayment"),
                        nameext = Cards.LocalesClass.GetMessage("NoPaymentInRecommended"),
                        paramname = "",
                        paramvalue = "",
                        isOn = false,
                        pictureworktrend = "PayWorktrendOther"
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Fills collectionFoundPayments from PaymentSelectClass using the category, raw search
        /// text, region and city ids, common id and recommended flag. On a result other than "OK"
        /// it reports the joined error texts to the wait page and leaves the list unbound.
        /// </summary>
        private void loadSelectedAllPayment()
        //Загрузка всех предустановленных сценариев
        {
            string result = "", errortext = "", errorlongtext = "";
            string _region_id = _regionid;
            string _city_id = _cityid;
            // With the switch on, the region and city filters are dropped for this load only; the
            // stored _regionid and _cityid stay unchanged.
            if (swRegion.IsToggled)
            {
                _region_id = "";
                _city_id = "";
            }
            PaymentSelectClass.PaymentSelectAllLoad(collectionFoundPayments,
                pcurritemworktrend,  entFindText.Text,
                _region_id, _city_id, 
                _commonid, _recommended, out result, out errortext, out errorlongtext);
            if (result != "OK")
            {
                App.RootPg.SetWaitPageError(errortext + errorlongtext);
                return;
            }

            // UI changes are posted to the main thread. The extra item is appended before binding,
            // and ItemsSource is nulled first so the list rebinds to the same collection instance.
            Device.BeginInvokeOnMainThread(() =>
            {
                DoRefinePaymentsList();
                lstSelectAllPayment.ItemsSource = null;
                lstSelectAllPayment.ItemsSource = collectionFoundPayments;
                // Scrolls to the first item without animation; it is skipped when the list is
                // empty.
                if(collectionFoundPayments.Count >0 )
                    lstSelectAllPayment.ScrollTo(collectionFoundPayments[0], ScrollToPosition.Start, false);
            });
        }

        /// <summary>
        /// Loads the categories once from the constructor. On a result other than "OK" it reports
        /// the error to the wait page and leaves lstWorktrend unbound.
        /// </summary>
        private void loadWorktrend()
        //Загрузка категорий
        {
            string result = "", errortext = "", errorlongtext = "";
            PaymentSelectClass.PaymentClientWorktrendLoad(paymentWorktrendCollection, out result, out errortext, out errorlongtext);
            if (result != "OK")
            {
                App.RootPg.SetWaitPageError(errortext + errorlongtext);
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                lstWorktrend.ItemsSource = null;
                lstWorktrend.ItemsSource = paymentWorktrendCollection;
            });
        }


        /// <summary>
        /// Result row with two rows and three columns. The background stack spans the whole grid,
        /// and the icon spans both rows of the first column. Name sits at column 1, row 0 and the
        /// extension text at column 1, row 1. grView is public so the page template can attach the
        /// tap recognizer to it.
        /// </summary>
        public class lstSelectAllPaymentCell : ViewCell
        {
            public Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "50*,50*", "20*,73*,7*");
            StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background");
            public Label lblimg = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "90", "FA.Light.LabelStyle", "emblemaworktrend", null, null, null, null );
            public Label lblname = CreatorClass.CreatorLabel(new Label(), "VFE,HTS,VTC,FB", "CentralPanel_Text", "46", null, "name", null, null, null, null);
            public Label lblext = CreatorClass.CreatorLabel(new Label(), "VFE,HTS,VTS", "CentralPanel_Text", "46", null, "nameext", null, null, null, null);
            public lstSelectAllPaymentCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 2);
                Grid.SetColumnSpan(slView, 3);

                grView.Children.Add(lblimg, 0, 0);
                Grid.SetRowSpan(lblimg, 2);

                grView.Children.Add(lblname, 1, 0);
                grView.Children.Add(lblext, 1, 1);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }

        /// <summary>
        /// Single-row category cell: the background stack spans all three columns, the icon is in
        /// column 0 and the name in column 1.
        /// </summary>
        public class lstWorktrendCell : ViewCell
        {
            public Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "100*", "20*,73*,7*");
            StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background");
            public Label lblimg = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "90", "FA.Light.LabelStyle", "emblemaworktrend", null, null, null, null);
            public Label lblname = CreatorClass.CreatorLabel(new Label(), "VFE,HTS,VTC", "CentralPanel_Text", "56", null, "name", null, null, null, null);
            public lstWorktrendCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetColumnSpan(slView, 3);

                grView.Children.Add(lblimg, 0, 0);

                grView.Children.Add(lblname, 1, 0);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }
    }
}
