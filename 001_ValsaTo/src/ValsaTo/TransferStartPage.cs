using Cards;
using Cards.Payments;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using DalroNo;
using LocalesClass = DalroNo.LocalesClass;

namespace ValsaTo
{
    public class TransferStartPage : ContentPage
    {
        /// <summary>
        /// Re-entrancy guard shared by the tap and button handlers. Each handler returns at once
        /// while it is true, sets it before starting its work, and clears it when finished, so a
        /// double tap cannot open two pages.
        /// </summary>
        public bool isActive = false;

        public int selectedRec = 0;
        /// <summary>
        /// Transfer type code copied into each new TransferPage by StartTransferTo: "0" to my card
        /// or account, "1" to a card of our bank, "2" to an account of our bank, "3" to another
        /// bank, "4" for the deposit return. Any other value gets the same header as "0".
        /// </summary>
        private string vType = "0";
        /// <summary>
        /// Set to 1 only by SetSchedule. It hides the last three menu entries, blocks the
        /// card-payment and deposit-return handlers, and is passed on to every TransferPage built.
        /// </summary>
        public int vIsSchedule;
        /// <summary>
        /// Count of saved individual transfers, written as an out value by
        /// OperationClientClass.IndividualTransLoad in DoIndividualTransfer.
        /// </summary>
        public int vCountRec = 0;

        /// <summary>
        /// Recipient fields parsed from a scanned QR code in SetParamQRCode. They are held here
        /// until StartTransferToQrCodeOk commits them into pageTrCreate.
        /// </summary>
        private string voNameRec = "";
        private string voIbanRec = "";
        private string voInnRec = "";
        private string voAmount = "";
        private string voDest = "";

        /// <summary>
        /// Dialog views created in SetPopupData. WpViewAfter lives in the wait overlay; the rest
        /// share the popup overlay.
        /// </summary>
        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;

        /// <summary>
        /// Public handles to the popup and shadow overlays, assigned at the end of SetPopupData so
        /// other code can reach this page's panels.
        /// </summary>
        public StackLayout SlPopExt = null;
        public StackLayout SlShadExt = null;

        /// <summary>
        /// Transfer page prepared by StartTransferTo and pushed by one of the Ok continuations. It
        /// is null until the first preparation, and again after one that fails.
        /// </summary>
        private TransferPage pageTrCreate = null;

        /// <summary>
        /// Saved individual transfers, filled by DoIndividualTransfer and bound to lstIndividual.
        /// pcurritem holds the row the user last selected.
        /// </summary>
        public ObservableCollection<OperationItemClass> indtransItemCollection = new ObservableCollection<OperationItemClass>();
        public OperationItemClass pcurritem = null;
        private PaymentEntryPage pageOperation;

        public ObservableCollection<MainMenuItemClass> menuItemCollection = new ObservableCollection<MainMenuItemClass>();
        /// <summary>
        /// When true, StartTransferForeignCardTo clears the current payment source before building
        /// its payment page.
        /// </summary>
        public bool ClearSourcePayment;

        // ========================================
        // Главная внешняя сетка 
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;

        // ========================================
        // Главная сетка 
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "List_Background", "10*,2*,1*,64*,4*,4*,15*", "*");
        // Структура элементов
        public StackLayout StMenuTransfer = CreatorClass.CreatorStack(new StackLayout(), "HFE,VFE");
        /// <summary>
        /// The seven row weights of StGrMain line up with rows 0 to 6 used in the constructor. The
        /// navigation panel sits in row 0, this menu in row 3, and the individual list spans rows 4
        /// to 6 (4*, 4* and 15*).
        /// </summary>
        ListView lstMenuItems = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RetainElement), "150");

        /// <summary>
        /// Container for the saved individual transfers: a thin separator line above lstIndividual.
        /// </summary>
        public StackLayout StIndividualTransfer = CreatorClass.CreatorStack(new StackLayout(), "HFE,VFE");
        ListView lstIndividual = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RetainElement), "200");


        // ========================================
        // Выплывающие дополнительные страницы:
        //      - панели клиента
        //      - сообщения об ошибке
        //      - сообщения об информации
        //      - панель ожидания
        private StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();           // Окно ожидания
        /// <summary>
        /// The shadow and popup overlays are added to the grid after the content, so they draw
        /// above it. SlPopupPage is added last and is the topmost layer.
        /// </summary>
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();     // Окно тени
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();                   // Базовое окно для страниц выплывающих с экрана

        /// <summary>
        /// Конструктор страницы переводов
        /// </summary>
        public TransferStartPage()
        {

            // ======================================== 
            // Сгенерировать главное окно
            NavigationPage.SetHasNavigationBar(this, false);

            // Outer stack: the empty header on top, then the main grid. The stack becomes the page
            // content with full fill and the list background.
            StackLayout pnExt = new StackLayout();

            pnExt.Children.Add(StSlEmptyHaeder);
            pnExt.Children.Add(StGrMain);

            this.Content = CreatorClass.CreatorStack(pnExt, "HFE,VFE", "List_Background");

            // ========================================
            // Добавление панели навигации
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("MyTransfer"),
                OnButRetClicked, null,
                OnButRetMainMenuClicked, null,
                null, null);

            // ========================================
            // Дополнительные настройки

            lstMenuItems.ItemTemplate = new DataTemplate(() =>
            {
                // One template instance per menu row. All three labels get the same single-tap
                // recognizer, so a tap on the icon, the text or the arrow reaches
                // OnButMainMenuClicked.
                var lstMenuCel = new lstMenuCell();

                TapGestureRecognizer tapMenu = new TapGestureRecognizer();
                tapMenu.NumberOfTapsRequired = 1;
                tapMenu.Tapped += OnButMainMenuClicked;

                tapMenu.SetBinding(TapGestureRecognizer.CommandParameterProperty, "todo");

                // Для каждого из Label устанавливаем распознаватели
                lstMenuCel.lbMenuIcon.GestureRecognizers.Add(tapMenu);
                lstMenuCel.lbMenuText.GestureRecognizers.Add(tapMenu);
                lstMenuCel.lbMenuArrow.GestureRecognizers.Add(tapMenu);

                return lstMenuCel;
            });

            StMenuTransfer.Children.Add(lstMenuItems);

            // ========================================
            lstIndividual.ItemTemplate = new DataTemplate(() =>
            {
                // The individual-transfer cell declares its bindings itself, so no recognizers are
                // attached here. Selection is handled through the ListView events below.
                var lstMenuCel = new lstIndividualCell();

                return lstMenuCel;
            });

            // ItemTapped clears the selection and ItemSelected starts the transfer. Together they
            // let the same row be chosen again later.
            lstIndividual.ItemTapped += Handle_ItemTapped;
            lstIndividual.ItemSelected += Handle_ItemSelected;


            // Two-unit-high strip in the list background colour, separating the menu from the
            // individual transfers.
            StIndividualTransfer.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand,
                                                            HeightRequest = 2, 
                                                            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("List_Background")) });
            StIndividualTransfer.Children.Add(lstIndividual);

            // ==================================================
            // Главная сетка
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            // StIndividualTransfer starts at row 4 and spans three rows, covering the rest of the
            // grid below the menu.
            StGrMain.Children.Add(StMenuTransfer, 0, 3);
            StGrMain.Children.Add(StIndividualTransfer, 0, 4);
            Grid.SetRowSpan(StIndividualTransfer, 3);

            // ==================================================
            //  Панели закрывания страницы
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            // The overlays start at row 0 and span all seven rows, so each one covers the whole
            // page when it is visible.
            Grid.SetRowSpan(SlPopupWaitPage, 7);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);

            // Added last of the three, so dialogs shown here sit above both the shadow and the
            // wait panels.
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // установка всплывающих диалоговых окон
            SetPopupData();

            // Запуск стартовой программы
            this.DoSwitchToMainMenu();

            // Load first, then bind. DoIndividualTransferOk assigns the collection that
            // DoIndividualTransfer has just filled.
            this.DoIndividualTransfer();
            this.DoIndividualTransferOk();

        }

        /// <summary>
        /// Switches the page into schedule mode. It rebuilds the menu with the four-item list,
        /// replacing the seven-item list from the constructor. The flag then reaches each
        /// TransferPage through StartTransferTo.
        /// </summary>
        public void SetSchedule()
        {
            vIsSchedule = 1;
            this.DoSwitchToMainMenuSchedule();
        }


        // ==================================================
        // Установка диалоговых окон
        public void SetPopupData()
        {
            // Создаем окна диалогов
            WpView = new WaitPageView();
            // Two wait views are made. WpView is placed with the dialogs in SlPopupPage, while
            // WpViewAfter goes into the separate wait overlay that handlers toggle directly.
            WpViewAfter = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();

            // Добавляем в общую всплывающюю страницу
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);

            SlPopupWaitPage.Children.Add(WpViewAfter);

            // Exposes the overlay panels only after all views have been added to them.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }
        // ==================================================
        // ОБРАБОТЧИКИ СОБЫТИЙ
        // ==================================================
        /// <summary>
        /// Нажатие на пункт меню переводов
        /// </summary>

        // ==================================================
        public void OnButMainMenuClicked(object sender, EventArgs e)
        {

            // Ignore menu taps while another handler is still running.
            if (isActive)
            {
                return;
            }

            string vparam = CommUtilsClass.GetCommandParameter(sender);

            switch (vparam)
            {
                case "tomycardaccount":
                    OnButStartTransferToMyCardClicked(sender, e);
                    break;
                case "tobankcard":
                    OnButStartTransferToOurCardClicked(sender, e);
                    break;
                case "tobankaccount":
                    OnButStartTransferToOurAccountClicked(sender, e);
                    break;
                case "tootheraccount":
                    OnButStartTransferToForeignBankClicked(sender, e);
                    break;
                case "toothercard":
                    OnButStartTransferToForeignCardClicked(sender, e);
                    break;
                case "fromothercard":
                    OnButStartTransferFromForeignCardClicked(sender, e);
                    break;
                case "currencyexchange":
                    OnButStartTransferCurrencyClicked(sender, e);
                    break;
                case "qrcode":
                    OnButSelectQRClicked(sender, e);
                    break;
            }

        }

        public void DoSwitchToMainMenu()
        {

            // Clearing first keeps repeated calls from appending a second copy of the entries.
            this.menuItemCollection.Clear();

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 0,
                todo = "tomycardaccount",
                icon = "\uf021",
                title = LocalesClass.GetMessageUpperStart("TransferToMyCardOrAccount"),
                subtitle = LocalesClass.GetMessage("TransferToMyCardOrAccount")
            });

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 1,
                todo = "tobankcard",
                icon = "\uf53c",
                title = LocalesClass.GetMessageUpperStart("TransferToForeignCardMyBank"),
                subtitle = LocalesClass.GetMessage("TransferToForeignCardMyBank")
            });

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 2,
                todo = "tobankaccount",
                icon = "\uf03b",
                title = LocalesClass.GetMessageUpperStart("TransferToForeignAccountMyBank"),
                subtitle = LocalesClass.GetMessage("TransferToForeignAccountMyBank")
            });

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 3,
                todo = "tootheraccount",
                icon = "\uf570",
                title = LocalesClass.GetMessageUpperStart("TransferToForeignBank"),
                subtitle = LocalesClass.GetMessage("TransferToForeignBank")
            });


            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 4,
                todo = "toothercard",
                icon = "\uf09d",
                title = LocalesClass.GetMessageUpperStart("TransferToForeignCardForeignBank"),
                subtitle = LocalesClass.GetMessage("TransferToForeignCardForeignBank")
            });

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 5,
                todo = "currencyexchange",
                icon = "\uf53d",
                title = LocalesClass.GetMessageUpperStart("TransferCurrencyExchange"),
                subtitle = LocalesClass.GetMessage("TransferCurrencyExchange")
            });

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 6,
                todo = "qrcode",
                icon = "\uf029",
                title = LocalesClass.GetMessage("TransferQRCodeHeader"),
                subtitle = LocalesClass.GetMessage("TransferQRCodeHeader")
            });


            // Resetting to null before assigning the same collection makes the ListView take it as
            // a new source and rebuild every cell.
            this.lstMenuItems.ItemsSource = null;
            this.lstMenuItems.ItemsSource = menuItemCollection;

        }
        // ==================================================
        public void DoSwitchToMainMenuSchedule()
        {

            // Schedule-mode menu: only the first four entries of the full menu (keys
            // tomycardaccount, tobankcard, tobankaccount, tootheraccount), numbered 0 to 3.
            this.menuItemCollection.Clear();

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 0,
                todo = "tomycardaccount",
                icon = "\uf021",
                title = LocalesClass.GetMessageUpperStart("TransferToMyCardOrAccount"),
                subtitle = LocalesClass.GetMessage("TransferToMyCardOrAccount")
            });

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 1,
                todo = "tobankcard",
                icon = "\uf53c",
                title = LocalesClass.GetMessageUpperStart("TransferToForeignCardMyBank"),
                subtitle = LocalesClass.GetMessage("TransferToForeignCardMyBank")
            });

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 2,
                todo = "tobankaccount",
                icon = "\uf03b",
                title = LocalesClass.GetMessageUpperStart("TransferToForeignAccountMyBank"),
                subtitle = LocalesClass.GetMessage("TransferToForeignAccountMyBank")
            });

            this.menuItemCollection.Add(new MainMenuItemClass()
            {
                _currnumber = 3,
                todo = "tootheraccount",
                icon = "\uf570",
                title = LocalesClass.GetMessageUpperStart("TransferToForeignBank"),
                subtitle = LocalesClass.GetMessage("TransferToForeignBank")
            });

            this.lstMenuItems.ItemsSource = null;
            this.lstMenuItems.ItemsSource = menuItemCollection;
        }

        /// <summary>
        /// Loads the saved individual transfers into indtransItemCollection and stores their count
        /// in vCountRec. The result code, error text and header outputs land in locals and are not
        /// kept.
        /// </summary>
        public void DoIndividualTransfer()
        {
            string vResCode = "";
            string vErrText = "";
            string vHeader = "";

            OperationClientClass.IndividualTransLoad(indtransItemCollection, out vResCode, out vErrText, out vHeader, out vCountRec);
        }

        /// <summary>
        /// Rebinds lstIndividual to the collection, with the same null-then-assign reset used for
        /// the menu.
        /// </summary>
        public void DoIndividualTransferOk()
        {
            this.lstIndividual.ItemsSource = null;
            this.lstIndividual.ItemsSource = indtransItemCollection;
        }

        /// <summary>
        /// Clearing the selection raises ItemSelected again with a null item, which
        /// Handle_ItemSelected ignores. It also makes a second tap on the same row count as a new
        /// selection.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Starts a transfer from a saved individual transfer. The chosen item is stored in
        /// pcurritem, vType is set to "2", and StartTransferTo plus StartTransferToIndividualOk are
        /// passed to showWaitAsync2.
        /// </summary>
        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Null arrives when Handle_ItemTapped clears the selection, so there is nothing to
            // open.
            if (e.SelectedItem == null)
            {
                return;
            }

            if (isActive)
            {
                return;
            }

            // The item is captured before any await, so the continuation reads the row that was
            // actually tapped.
            isActive = true;
            pcurritem = (OperationItemClass)((ListView)sender).SelectedItem;

            // Example: with vType "2", StartTransferTo gives the page the
            // TransferToForeignAccountMyBank header before the individual data is applied.
            vType = "2";
            try
            {
                // Exceptions from the wait and preparation sequence are swallowed, so isActive is
                // still cleared below.
                await App.RootPg.showWaitAsync2(StartTransferTo, StartTransferToIndividualOk, null,
                                                SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }

            // When App.RootPg.IsWaitAfterPush is set, the guard stays up for an extra
            // ConfigClass.waitAfterPush delay after the push, so quick repeat taps are still
            // dropped.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }

        // Простое перечисление
        public async void StartTransferToIndividualOk()
        {
            // ТОЛЬКО перевод
            pageTrCreate.pinditem = pcurritem;
            // pinditem is assigned before SetIndividualTransfer, and both happen before the push,
            // so the page shows the saved transfer when it appears. This relies on pageTrCreate
            // already having been built by StartTransferTo.
            pageTrCreate.SetIndividualTransfer();
            await Navigation.PushAsync(pageTrCreate);
        }


        /// <summary>
        /// Обработчик нажатия на клавишу Назад
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButRetClicked(object sender, EventArgs e)
        {

            // The back button first closes any open popup, and only otherwise leaves the page.
            if (isActive)
            {
                return;
            }

            // Если мы на панели - закрываем ее
            if (SlPopupPage.IsVisible == true)
            {
                // isActive is raised around clearStackPopup so that no other handler starts while
                // the popup stack is being cleared.
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // isActive is left true because the page removes itself, so this instance ignores any
            // later taps.
            isActive = true;

            Navigation.RemovePage(this);

        }

        /// <summary>
        /// Обработчик нажатия на клавишу Главное Меню
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            // Shows the main-menu popup on this page's own popup and shadow overlays.
            isActive = true;

            // Показываем панель выбора
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;

        }


        /// <summary>
        /// Обработчик нажатия на клавишу Перевод на мою карту или счет
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnButStartTransferToMyCardClicked(object sender, EventArgs e)
        {

            // ========================================
            if (isActive)
            {
                return;
            }

            // The handlers for type codes 0 to 3 share one pattern: set the guard, set vType, run
            // StartTransferTo through showWaitAsync2 with StartTransferToOk, optionally wait
            // ConfigClass.waitAfterPush, then clear the guard.
            isActive = true;

            // ========================================
            // Готовим данные для данных 
            vType = "0";

            // StartTransferToOk pushes whatever StartTransferTo left in pageTrCreate, so the two
            // delegates depend on each other's order.
            try
            {
                await App.RootPg.showWaitAsync2(StartTransferTo, StartTransferToOk, null,
                                                SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }
        /// <summary>
        /// Обработчик нажатия на клавишу Перевод на карту нашего банка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnButStartTransferToOurCardClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            // vType "1" selects the TransferToForeignCardMyBank header in StartTransferTo.
            isActive = true;

            // ========================================
            // Готовим данные для данных 
            vType = "1";

            try
            {
                await App.RootPg.showWaitAsync2(StartTransferTo, StartTransferToOk, null,
                                                SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }
        /// <summary>
        /// Обработчик нажатия на клавишу Перевод на счет нашего банка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnButStartTransferToOurAccountClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            // vType "2" selects the TransferToForeignAccountMyBank header in StartTransferTo.
            isActive = true;

            // ========================================
            // Готовим данные для данных 
            vType = "2";

            try
            {
                await App.RootPg.showWaitAsync2(StartTransferTo, StartTransferToOk, null,
                                                SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }
        /// <summary>
        /// Обработчик нажатия на клавишу Перевод на счет другого банка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnButStartTransferToForeignBankClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            // vType "3" selects the TransferToForeignBank header. The QR path also uses this code.
            isActive = true;

            // ========================================
            // Готовим данные для данных 
            vType = "3";

            try
            {
                await App.RootPg.showWaitAsync2(StartTransferTo, StartTransferToOk, null,
                                                SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }

        // перевод на карту ДРУГОГО банка
        public async void OnButStartTransferToForeignCardClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            // Payment to a card of another bank. It does not go through StartTransferTo; it opens
            // a CreateCardPaymentPage for the card held in App.StartPg.cardItemOldSelected.
            isActive = true;

            // ========================================
            if (vIsSchedule == 1)
            {
                // In schedule mode this kind of transfer is refused with an error dialog, and the
                // guard is cleared before returning.
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferNotSchedule"),
                                           LocalesClass.GetMessage("ERROR"),
                                           LocalesClass.GetMessage("OK"),
                                           "", null,
                                           SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Showing the wait overlay and then awaiting a short delay gives the UI loop a chance
            // to draw the overlay before the new page is built.
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(100);

            CreateCardPaymentPage pageWOperation = new CreateCardPaymentPage();
            pageWOperation.SetCardData(App.StartPg.cardItemOldSelected);
            await Navigation.PushAsync(pageWOperation);


            {
                if (App.RootPg.IsWaitAfterPush)
                {
                    await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
                }
            }

            // Устанавливаем задержку для исключения дурацкие оповещения 
            SlPopupWaitPage.IsVisible = false;
            await Task.Delay(100);

            // A second optional waitAfterPush delay, after the overlay is hidden, keeps the guard
            // up a little longer.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }

        // Перевод с карты ДРУГОГО банка
        public async void OnButStartTransferFromForeignCardClicked(object sender, EventArgs e)
        {
             if (isActive)
             {
                 return;
             }

            isActive = true;

           
            try
            {
                // Transfer from a card of another bank: a TransferP2PPage opens directly behind
                // the wait overlay. A failure during the push is swallowed, and the guard is still
                // cleared at the end.
                SlPopupWaitPage.IsVisible = true;
                await Task.Delay(300);

                TransferP2PPage pageWOperation = new TransferP2PPage();
                await Navigation.PushAsync(pageWOperation);

                // Устанавливаем задержку для исключения дурацкие оповещения 
                SlPopupWaitPage.IsVisible = false;
                await Task.Delay(300);
            }
            catch
            {
            }
 
            {
                if (App.RootPg.IsWaitAfterPush)
                {
                    await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
                }
            }

            isActive = false;          
        }

        /// <summary>
        /// Deposit return, type code "4". It follows the shared showWaitAsync2 pattern but is
        /// refused in schedule mode, like the card-payment handler.
        /// </summary>
        public async void OnButStartTransferReturnDepositClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            isActive = true;

            // ========================================
            // Готовим данные для данных 
            vType = "4";
            // vType is already "4" when schedule mode aborts, and it stays so until another
            // handler changes it.
            if (vIsSchedule == 1)
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferNotSchedule"),
                                           LocalesClass.GetMessage("ERROR"),
                                           LocalesClass.GetMessage("OK"),
                                           "", null,
                                           SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            try
            {
                await App.RootPg.showWaitAsync2(StartTransferTo, StartTransferToOk, null,
                                                SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }


        /// <summary>
        /// Currency exchange. The exchange page loads its own data through its
        /// DoStartCurrencyExchange pair instead of StartTransferTo.
        /// </summary>
        public async void OnButStartTransferCurrencyClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            isActive = true;


            // The overlay is hidden again after the try block, so it disappears whether or not the
            // push happened.
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(500);

            // ========================================

            try
            {
                // ========================================

                CurrencyExchangePage pageWOperation = new CurrencyExchangePage();

                // The page's own preparation and continuation are handed to showWaitAsync2.
                // Whether the page is pushed is decided afterwards from App.errortext.
                await App.RootPg.showWaitAsync2(pageWOperation.DoStartCurrencyExchange, pageWOperation.DoStartCurrencyExchangeOk, null,
                                                SlPopupPage, SlPopupShadowPage);

                // A non-empty App.errortext means preparation failed, so the page is dropped
                // instead of pushed.
                if (App.errortext != "")
                {
                    pageWOperation = null;
                }
                else
                {
                    await Navigation.PushAsync(pageWOperation);
                }
            }
            catch
            {
            }

            SlPopupWaitPage.IsVisible = false;

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }


        /// <summary>
        /// Preparation step for typed transfers. It builds a fresh TransferPage, copies vType and
        /// vIsSchedule into it, sets the header by type code, then loads the payment sources.
        /// Example: vType "4" gives the TransferToReturnDeposit header; an unknown code such as "7"
        /// falls back to TransferToMyCardOrAccount.
        /// </summary>
        public void StartTransferTo()
        {

            // ========================================
            pageTrCreate = new TransferPage();
            // The type and schedule values are set before SetButtonData and LoadSourcePayment are
            // called on the page.
            pageTrCreate.vTypeTransfer = vType;
            pageTrCreate.vIsSchedule = vIsSchedule;
            pageTrCreate.SetButtonData();

            switch (vType)
            {
                case "0":
                    pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToMyCardOrAccount"));
                    break;
                case "1":
                    pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignCardMyBank"));
                    break;
                case "2":
                    pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignAccountMyBank"));
                    break;
                case "3":
                    pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignBank"));
                    break;
                case "4":
                    pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToReturnDeposit"));
                    break;
                default:
                    pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToMyCardOrAccount"));
                    break;
            }

            // App.errortext is read right after LoadSourcePayment. A non-empty value discards the
            // page by setting pageTrCreate to null.
            pageTrCreate.LoadSourcePayment();
            if (App.errortext != "")
            {
                pageTrCreate = null;
            }
        }

        /// <summary>
        /// Continuation paired with StartTransferTo. It pushes the page prepared there.
        /// </summary>
        public async void StartTransferToOk()
        {
            await Navigation.PushAsync(pageTrCreate);
        }

        /// <summary>
        /// QR continuation. The fields parsed by SetParamQRCode are committed into the prepared
        /// page before it is pushed.
        /// </summary>
        public async void StartTransferToQrCodeOk()
        {
            // ========================================
            if (pageTrCreate != null)
            {
                pageTrCreate.CommitParamQRCode(voNameRec, voIbanRec, voInnRec, voAmount, voDest);
            }
            // ========================================
            await Navigation.PushAsync(pageTrCreate);
        }


        /// <summary>
        /// Preparation for a card-to-card payment through PaymentEntryPage. The current payment
        /// source is cleared when ClearSourcePayment is set, or when its currency differs from
        /// ConfigClass.CurrencyNac, so only a source in that currency carries over.
        /// </summary>
        public void StartTransferForeignCardTo()
        {
            // ========================================
            if (ClearSourcePayment)
            {
                App.RootPg.ClearCurrentItemSource();
            }

            // GetCurrentItemSource is called once for the null check and once for the currency
            // comparison.
            if (App.RootPg.GetCurrentItemSource() != null && (App.RootPg.GetCurrentItemSource().currency != ConfigClass.CurrencyNac))
            {
                App.RootPg.ClearCurrentItemSource();
            }

            // ========================================
            pageOperation = new PaymentEntryPage();
            // The service codes passed here are literal values bound into the page.
            pageOperation.BindToPayService("2005", "0", "9", LocalesClass.GetMessage("TransferToForeighCardUkr"), "", "");

            // ========================================
            if (App.errortext == "")
            {
                App.RootPg.SetRequestResult("OK");
            }
            else
            {
                // When App.errortext is set the page is dropped and a collection is forced.
                // Otherwise the request result is recorded as "OK".
                pageOperation = null;
                System.GC.Collect();
            }

        }

        /// <summary>
        /// Continuation paired with StartTransferForeignCardTo. It pushes pageOperation.
        /// </summary>
        public async void StartTransferForeignCardToOk()
        {
            await Navigation.PushAsync(pageOperation);
        }

        /// <summary>
        /// Событие открытия панели меню
        /// </summary>
        public void OnMainMenuShow(object sender, EventArgs e)
        {
            // Forwards to OnButRetMainMenuClicked, so it is subject to the same isActive guard.
            OnButRetMainMenuClicked(sender, e);
        }

        /// <summary>
        /// Opens the QR scanner behind the wait overlay. SetParamQRCode is registered with the
        /// scanner under the "QRCode" key, so scan results come back through it.
        /// </summary>
        public async void OnButSelectQRClicked(object sender, EventArgs e)
        {

            if (isActive)
            {
                return;
            }

            isActive = true;

            try
            {
                SlPopupWaitPage.IsVisible = true;
                await Task.Delay(200);

                try
                {
                    
                    QRScanPage vQRPage = new QRScanPage();
                    // The callback is attached before the push, so it is in place as soon as the
                    // scanner page is shown.
                    vQRPage.SetLocaleParam("QRCode", SetParamQRCode);

                    await Navigation.PushAsync(vQRPage);
                    // isActive is cleared right after the push, not only at the end. This lets a
                    // later call of OnButStartTransferToForeignBankQrCodeClicked pass its guard
                    // even before this method finishes its delays.
                    isActive = false;
                }
                catch
                {

                }

                isActive = false;

                SlPopupWaitPage.IsVisible = false;
                await Task.Delay(200);
            }
            catch
            {

            }

            isActive = false;
        }

        /// <summary>
        /// Handles a scan. It resets the five recipient fields, then parses into them. Only type
        /// codes "3" and "2" start a transfer; a failed parse shows the raw scan text in an alert.
        /// </summary>
        private async void SetParamQRCode()
        {
            string vInfo = "";
            string vTrino = "3";

            voNameRec = "";
            voIbanRec = "";
            voInnRec = "";
            voAmount = "";
            voDest = "";

            // vInfo keeps the raw scan result only so it can be shown in the error alert.
            if (App.RootPg.QRResult != null)
            {
                vInfo = App.RootPg.QRResult;
            }

            if (CommUtilsClass.ParseParamQRCode(out voNameRec, out voIbanRec, out voInnRec, out voAmount, out voDest, out vTrino))
            {
                // Example: a parsed type code of "2" opens a transfer to an account of our bank,
                // and "3" a transfer to another bank. A successful parse with any other code does
                // nothing.
                if (vTrino == "3" || vTrino == "2")
                {
                    OnButStartTransferToForeignBankQrCodeClicked(vTrino);
                }
            }
            else
            {
                await DisplayAlert("QR-код", LocalesClass.GetMessage("TransferQRCodeError") + ":\n" + vInfo, "OK");
            }
        }

        /// <summary>
        /// Same flow as the typed handlers, but the type comes from the QR parse and the
        /// continuation is StartTransferToQrCodeOk, which fills the page from the voNameRec,
        /// voIbanRec, voInnRec, voAmount and voDest fields.
        /// </summary>
        public async void OnButStartTransferToForeignBankQrCodeClicked(string TypeTrans)
        {

            if (isActive)
            {
                return;
            }

            isActive = true;

            // ========================================
            // Готовим данные для данных 
            vType = TypeTrans;

            // StartTransferTo runs with the QR type code, so the header matches the parsed type.
            try
            {
                await App.RootPg.showWaitAsync2(StartTransferTo, StartTransferToQrCodeOk, null,
                                                SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }

            isActive = false;
        }

        /// <summary>
        /// Ячейка пункта меню переводов
        /// </summary>
        public class lstMenuCell : ViewCell
        {
            /// <summary>
            /// Seven columns. The 20-unit columns 0, 2, 4 and 6 are spacers; the remaining width is
            /// split 15:70:15 among the icon, text and arrow columns 1, 3 and 5.
            /// </summary>
            Grid grView = CreatorClass.CreatorGrid(new Grid(), "List_Background", "*", "20,15*,20,70*,20,15*,20");

            public StandartListStack slView = new StandartListStack() { BackgroundColor = Color.Transparent };

            /// <summary>
            /// The icon label binds to the item's icon property and the text label to title. The
            /// arrow label has fixed text and no binding.
            /// </summary>
            public Label lbMenuIcon = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "icon");
            public Label lbMenuText = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,VTC,HTS", "CentralPanel_Text", "60", null, "title");
            public Label lbMenuArrow = CreatorClass.CreatorLabel(new Label() { Text = "\uf054" }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "48", "FA.Light.LabelStyle");

            /// <summary>
            /// slView spans all seven columns behind the labels as the row's background.
            /// </summary>
            public lstMenuCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetColumnSpan(slView, 7);

                grView.Children.Add(lbMenuIcon, 1, 0);
                grView.Children.Add(lbMenuText, 3, 0);
                grView.Children.Add(lbMenuArrow, 5, 0);

                View = grView;
            }

        }

        /// <summary>
        /// Same layout as lstMenuCell, but for an individual-transfer row.
        /// </summary>
        public class lstIndividualCell : ViewCell
        {
            Grid grView = CreatorClass.CreatorGrid(new Grid(), "List_Background", "*", "20,15*,20,70*,20,15*,20");

            public StandartListStack slView = new StandartListStack() { BackgroundColor = Color.Transparent };

            /// <summary>
            /// Binds the transfertext and elementserviceid properties of the item instead of icon
            /// and title.
            /// </summary>
            public Label lbMenuIcon = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "transfertext");
            public Label lbMenuText = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,VTC,HTS", "CentralPanel_Text", "60", null, "elementserviceid");
            public Label lbMenuArrow = CreatorClass.CreatorLabel(new Label() { Text = "\uf054" }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "48", "FA.Light.LabelStyle");

            public lstIndividualCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetColumnSpan(slView, 7);

                grView.Children.Add(lbMenuIcon, 1, 0);
                grView.Children.Add(lbMenuText, 3, 0);
                grView.Children.Add(lbMenuArrow, 5, 0);

                View = grView;
            }

        }
    }
}
