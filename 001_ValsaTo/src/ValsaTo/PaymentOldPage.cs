/*
 * Shows a list of earlier payment operations and lets the user reopen one, pick a debit source,
 * edit the amount, and then resend it, clone it into a new transfer or payment page, or print it.
 * DoPaymentOnce fills the static source collection and the bound operation collection, then picks
 * source row 0. Tapping a row finds the operation by its _currnumber into pcurritem, and
 * SelectPayment shows the detail panel. The resend and copy buttons run a work method and a
 * success method through App.RootPg.showWaitAsync2, and pass data between them through this page's
 * fields. Every handler shares the isActive flag so that only one action runs at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using NordaLia;
using DalroNo;
using Cards.Payments;

namespace ValsaTo
{
    /// <summary>
    /// Page for previous payments. The list layer and the detail layer sit in the same grid, and
    /// the popup layers are drawn over both.
    /// </summary>
    public class PaymentOldPage : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares the same source rows.
        /// ReturnInputItemSource and LoadHeaderSource index it by row number, so a source's
        /// _currnumber must equal its position in this collection.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
        /// <summary>
        /// Bound as the ItemsSource of lstPaymentOnce. PaymentOldLoad fills it, and the tap and
        /// select handlers search it by _currnumber.
        /// </summary>
        public ObservableCollection<OperationItemClass> paymentOnceItemCollection = new ObservableCollection<OperationItemClass>();
        /// <summary>
        /// The operation opened in the detail panel. execPaymentOnceTo, CloneOperationTo,
        /// CloneOperationToOk and the print handler all read its id or data, so it must be set by a
        /// row choice before any of them runs.
        /// </summary>
        public OperationItemClass pcurritem = null;

        // Параметры выбранного источника списания/получения
        public int vIdRowSource = -1;
        public string vTypeSource = "";
        public string vIdSource = "";
        public string vNumberSource = "";
        public string vNameSource = "";
        public string vNameSourceFull = "";
        public string vCurrency = "";
        public string vDeviceId = "";
        public string vId = "";
        public string vAmount = "";
        public string oResult = "";

        /// <summary>
        /// Count of operations returned by PaymentOldLoad, shown in brackets in the lblCountPayment
        /// header.
        /// </summary>
        public int vCountOperRee = 0;
        /// <summary>
        /// Re-entrancy guard. Each handler returns at once while it is set, sets it for the
        /// duration of its work, and clears it on exit. In async handlers it stays set across the
        /// awaits, so taps made during a wait or a navigation are ignored.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// Pan tracking values used by OnPanUpdated. Zero means no position has been recorded yet
        /// in the current gesture.
        /// </summary>
        double initialX;
        double finalX;
        double initialY;
        double finalY;

        /// <summary>
        /// Popup views created by SetPopupData and hosted inside SlPopupPage, which App.RootPg uses
        /// for wait, message, error and menu dialogs.
        /// </summary>
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        SourcePaymentView SrView;
        /// <summary>
        /// The fields from here to vtmpIban are written by CloneOperationTo from the loaded
        /// template and read later by CloneOperationToOk. They carry the template data from the
        /// work step to the success step of the copy action.
        /// </summary>
        string vTypeTransfer = ""; // тип операции.
        string vtmpAmount = ""; // сумма - возможно не передавать
        string vtmpSrcCurrency = ""; // исходная валюта. 
        string vtmpDstCurrency = ""; // валюта получения
        string vtmpDstType = ""; // тип перевода: CARD - на карту/ACCOUNT - на счёт
        string vtmpDstNumber = ""; // номер карты или счета
        string vtmpDstMfo = ""; // МФО банка получателя
        string vtmpDstInn = ""; // ИНН получателя
        string vtmpDstName = ""; // Имя получателя
        string vtmpDestination = ""; // назначение платежа
        string vtmpIban = ""; // iban

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        StackLayout StackLayoutStartOperation;
        public Label lblCountPayment;
        ListView lstPaymentOnce;
        public StackLayout slTimeExec;
        public Label lblTimeExec;
        StackLayout StackLayoutPaymentDetail;
        StackLayout slSelectSource1;
        StackLayout sHeaderSelectted1;
        StackLayout sHeaderSelect1;
        Label sHeaderSourceType1;
        Label sHeaderSelectNow1;
        Label sHeaderIcon1;
        Label sHeaderIconClose1;
        StackLayout GridCurrentSource1;
        Label imgCurrentSource1;
        Label lblCurrentNumberSource1;
        Label lblCurrentRestSource1;
        Label lblCurrentCurrencySource1;
        Label lblCurrentNameSource1;
        Label lblDetailPaymentName;
        Label lblDestPaymentName;
        Entry entAmount;
        StandartButtonBottom SlBottomButton;
        StandartMainPageSlPopShadow SlPopupShadowPage;
        StandartMainPageSlPopup SlPopupPage;

        public PaymentOldPage ()
        {
            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // Seven star rows sized 10, 2, 5, 70, 5, 3 and 5 parts of 100. The navigation panel
            // takes row 0, the count label row 2, the list rows 3 to 4, the detail panel rows 1 to
            // 6, and both popup layers rows 0 to 6.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,5*,70*,5*,3*,5*", "*");

            StackLayoutStartOperation = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10, 0, 10, 0) },
                                                                  "HFE,VFE", "ListInto_Background");
            lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "60",
                                                        null, null, "OperationHeader", null, null, null);
            // RecycleElement reuses cells between items, so per-item values must come through
            // bindings. This is why the item template binds the tap parameter to _currnumber
            // instead of setting it directly.
            lstPaymentOnce = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "330", "ListInto_Background", true);

            lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36",
                                                    null, null, "OperationHeader", null, null, null);

            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // The system navigation bar is hidden. StandartNavigateTopPanel below supplies the
            // title along with the back callback and the main-menu callback.
            NavigationPage.SetHasNavigationBar(this, false);
            Content = CreatorClass.CreatorStack(new StackLayout()
            { 
                Children = { StSlEmptyHaeder, StGrMain }
            }, "HFE,VFE", "ListInto_Background");
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("PaymentOld"),
                                                             OnButRetClicked, null, OnButRetMainMenuClicked);
            // Each cell gets one tap recognizer on grViewOper, and its CommandParameter is bound
            // to the item's _currnumber. OnButPaymentSelectClicked reads GestureRecognizers[0], so
            // this must remain the first recognizer added to grViewOper.
            lstPaymentOnce.ItemTemplate = new DataTemplate(() =>
            {
                lstPaymentOnceCell lItem = new lstPaymentOnceCell();
                TapGestureRecognizer oClick = new TapGestureRecognizer();
                oClick.NumberOfTapsRequired = 1;
                oClick.Tapped += OnButPaymentSelectClicked;
                oClick.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                lItem.grViewOper.GestureRecognizers.Add(oClick);

                return lItem;
            });

            // Tapping clears the selection at once. The selection handler ignores a null
            // selection, so clearing it does not reopen anything, and the same row can be chosen
            // again later.
            lstPaymentOnce.ItemTapped += Handle_ItemTypeTapped;
            lstPaymentOnce.ItemSelected += Handle_ItemTypeSelected;
            StackLayoutStartOperation.Children.Add(lstPaymentOnce);

            // One pan recognizer instance is attached to both the list container and, further
            // down, the detail panel, so a leftward swipe on either layer opens the main menu.
            PanGestureRecognizer ptap = new PanGestureRecognizer();
            ptap.PanUpdated += OnPanUpdated;
            StackLayoutStartOperation.GestureRecognizers.Add(ptap);

            // StandartItemSource hands back its inner labels through out parameters.
            // LoadHeaderSource writes the chosen source into the ...Source1 labels, and tapping
            // the block calls OnButSelectReturnSourceClicked.
            slSelectSource1 = new StandartItemSource("SourceBindImage", out sHeaderSourceType1, out sHeaderSelectNow1, out sHeaderIcon1, out sHeaderIconClose1, out sHeaderSelect1, out sHeaderSelectted1,
                                                   out imgCurrentSource1, out lblCurrentNumberSource1, out lblCurrentRestSource1, out lblCurrentCurrencySource1, out lblCurrentNameSource1, out GridCurrentSource1,
                                                   OnButSelectReturnSourceClicked);

            lblDetailPaymentName = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "56");
            lblDestPaymentName = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "56");
            // InputSummaTextChanged reformats the text on every change, including the value that
            // SelectPayment assigns.
            entAmount = CreatorClass.CreatorEntry(new ExtendedEntry() { Text = "" }, "HFE,HTS", "Numeric", "100"
                                                    , "PaymentAmountInput", null, InputSummaTextChanged);
            // Three buttons whose label keys and icon characters are paired by position. They are
            // wired in the same order: the first key runs OnButPaymentOnceClicked, the second
            // OnButPaymentCopyClicked, and the third OnButPaymentPrintClicked.
            SlBottomButton = new StandartButtonBottom("280", 3, "PaymentToBasket,PaymentCopy,PrintData", "\uF07A,\uF0C5,\uF02F"
                                                       , OnButPaymentOnceClicked, OnButPaymentCopyClicked, OnButPaymentPrintClicked);

            // Detail panel, hidden at first. SelectPayment shows it, and
            // OnButClosePaymentOnceClicked or the back button hides it. It spans rows 1 to 6, so
            // when visible it covers the list.
            StackLayoutPaymentDetail = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0, Margin = 0, Padding = 0, IsVisible = false,
                Children =
                {
                    new StandartScrollView()
                    {
                        Content = CreatorClass.CreatorStack(new StackLayout()
                        {
                            Spacing = 0, Margin = 0, Padding = 0,
                            Children =
                            {
                                new StackLayout() { HeightRequest = 10 },
                                CreatorClass.CreatorStack(new StackLayout()
                                {
                                    Spacing = 0, Padding = 0, Margin = new Thickness(10, 0, 10, 0),
                                    Children = { slSelectSource1 }
                                }, "HFE"),
                                new StackLayout() { HeightRequest = 20 },
                                CreatorClass.CreatorStack(new StackLayout()
                                {
                                    Spacing = 0, Margin = new Thickness(15, 0, 15, 0), Padding = 0,
                                    Children =
                                    {
                                        CreatorClass.CreatorMaterialStack(new StackLayout()
                                        {
                                            Children =
                                            {
                                                new StackLayout() { HeightRequest = 10 },
                                                CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text", "56", null, null, "PaymentName"),
                                                lblDetailPaymentName,
                                                CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text", "56", null, null, "PaymentDestination"),
                                                lblDestPaymentName,
                                                CreatorClass.CreatorLabel(new Label(), "HSE,FB", "CentralPanel_Text", "56", null, null, "PaymentAmount"),
                                                entAmount,
                                                CreatorClass.CreatorEntryLine(new BoxView()),
                                                new StackLayout() { HeightRequest = 10 }
                                            }
                                        }, "List_Background", "HFE", 0, 0)
                                    }
                                }, "HFE,VFE"),
                                CreatorClass.CreatorStack(new StackLayout(), "VFE"),
                                SlBottomButton
                            }
                        }, "VFE")
                    }
                }
            }, "HFE,VFE", "ListInto_Background");
            StackLayoutPaymentDetail.GestureRecognizers.Add(ptap);

            // Container for the time-of-data label. The container starts hidden, and DoPaymentOnce
            // sets only the label's text and visibility.
            StackLayout slDetailOperTimeExec = new StackLayout() { Spacing = 0, Padding = 0, Margin = 0, IsVisible = false };
            slDetailOperTimeExec.Children.Add(CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1));
            slDetailOperTimeExec.Children.Add(lblTimeExec);
            slTimeExec = CreatorClass.CreatorStack(slDetailOperTimeExec, "HFE,VS", "NavigatePanel_Background");

            // Children added later are drawn above earlier ones, so the shadow and popup layers
            // are added last to cover both the list and the detail panel.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(StackLayoutStartOperation, 0, 3);
            Grid.SetRowSpan(StackLayoutStartOperation, 2);
            StGrMain.Children.Add(StackLayoutPaymentDetail, 0, 1);
            Grid.SetRowSpan(StackLayoutPaymentDetail, 6);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);
            // The collection is emptied and then bound, so the list starts blank until
            // DoPaymentOnce loads it.
            paymentOnceItemCollection.Clear();
            lstPaymentOnce.ItemsSource = paymentOnceItemCollection;
            SetPopupData();
        }

        /// <summary>
        /// Builds the six popup views and places them in SlPopupPage. Each call adds a new set, so
        /// the constructor calls it once.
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
        }

        #region Процедуры открытия окон закрытия окон, программ.

        /// <summary>
        /// Back handling works in priority order. An open popup is closed first, then an open
        /// detail panel, and only then is the page removed. The Unfocus call is wrapped in
        /// try/catch so that a failure to drop the keyboard cannot block navigation.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            try
            { entAmount.Unfocus(); }
            catch
            {
            }
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                // isActive is held while the popup stack is cleared, so other handlers cannot act
                // until it is done.
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if (StackLayoutPaymentDetail.IsVisible)
            {
                // Called before isActive is set, because OnButClosePaymentOnceClicked checks and
                // sets the flag itself.
                OnButClosePaymentOnceClicked(sender, e);
                return;
            }
            // isActive is not cleared after the page is removed, so any handler that still fires
            // on the departing page returns at once.
            isActive = true;
            Navigation.RemovePage(this);
        }

        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            try
            { entAmount.Unfocus(); }
            catch
            {
            }
            // Opens the main menu inside this page's popup layers. The flag guards only the call
            // itself.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the platform does not pop
        /// the page itself. The same logic as the on-screen back button then runs on the main
        /// thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(()=>   {
                OnButRetClicked(null, null);
            });
            return true;
        }

        /// <summary>
        /// The direction of a horizontal swipe decides whether the menu opens. For example, a
        /// leftward drag whose first Running update has TotalX = -5 and whose later update has -60
        /// gives initialX -5 &gt; finalX -60, so the menu opens. A rightward drag from 5 to 80 does
        /// not. With only one Running update, finalX stays 0 and the test compares against zero.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;

            // Handle the pan
            if (e.StatusType == GestureStatus.Started)
            {
                // Store the current position
                initialX = finalX = initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                // Set new position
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
                // Positions are reset after the test, so the next gesture starts from zero even if
                // no Started event arrives.
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                initialX = finalX = initialY = finalY = 0;
            }
            isActive = false;
        }

        /// <summary>
        /// Clearing SelectedItem lets a later tap on the same row raise ItemSelected again, because
        /// that event fires only when the selection changes.
        /// </summary>
        void Handle_ItemTypeTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; // de-select the row
            return;
        }

        /// <summary>
        /// Opens the chosen row's operation through its _currnumber. A null selection, which the
        /// tap handler's clearing produces, is ignored, as is a negative number.
        /// </summary>
        void Handle_ItemTypeSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // don't do anything if we just de-selected the row
            if (e.SelectedItem == null || isActive) return;
            int currnum = (((OperationItemClass)((ListView)sender).SelectedItem)._currnumber);
            if (currnum < 0)
                return;
            OperationItemClass pcr;
            // The lookup goes by number rather than by list position, so it still finds the right
            // item after the collection is reordered or reloaded.
            SearchOperationCollectionElement(currnum, paymentOnceItemCollection, out pcr);
            pcurritem = pcr;
            SelectPayment();
            isActive = false;
            return;
        }

        /// <summary>
        /// Обработка нажатия операции.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButPaymentSelectClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            int currnum;
            if (!Int32.TryParse((((Grid)sender).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter.ToString(), out
            currnum))
            {
                isActive = false;
                return;
            }
            OperationItemClass pcr;
            SearchOperationCollectionElement(currnum, paymentOnceItemCollection, out pcr);
            pcurritem = pcr;
            SelectPayment();

            isActive = false;
            return;
        }

        /// <summary>
        /// Выбор значений операции.
        /// </summary>
        public void SelectPayment()
        {
            lblDetailPaymentName.Text = pcurritem.nameplat;
            lblDestPaymentName.Text = pcurritem.nameplatext;
            entAmount.Text = pcurritem.amountpaystr;

            StackLayoutPaymentDetail.IsVisible = true;
        }

        /// <summary>
        /// Ищет нужный элемент операции по номеру.
        /// </summary>
        /// <param name="currnum"></param>
        public void SearchOperationCollectionElement(int currnum, ObservableCollection<OperationItemClass> paymentOnceItemCollection, out OperationItemClass pcr)
        {
            pcr = null;
            int paymcnt = paymentOnceItemCollection.Count;
            for (int i = 0; i < paymcnt; i++)
            {
                if (paymentOnceItemCollection[i]._currnumber == currnum)
                {
                    pcr = paymentOnceItemCollection[i];

                    break;
                }
            }
        }

        /// <summary>
        /// Закрытие детализации платежа.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButClosePaymentOnceClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            StackLayoutPaymentDetail.IsVisible = false;
            isActive = false;
            return;
        }

        /// <summary>
        /// Печать квитанции.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnButPaymentPrintClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            // Печать квитанции. Отправка в любое доступное приложение
            PrintPDF printpdf = new PrintPDF("phototextpdfmailOperationData");
            printpdf.SetOperItem(pcurritem);
            await Navigation.PushAsync(printpdf);
            isActive = false;
        }

        /// <summary>
        /// выполняет валидацию и форматирование числа суммы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            string tempstr2 = CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (entry.Text != tempstr2)
            {
                entry.Text = tempstr2;
            }
        }

        #endregion

        #region Процедуры выполнения операций и частные процедуры выполнения.

        /// <summary>
        /// Выполнение платежа по шаблону.
        /// </summary>
        public async void OnButPaymentOnceClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            try
            { entAmount.Unfocus(); }
            catch
            {
            }
            if (vTypeSource == "")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("InputSourceNot"),
                                                LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"),
                                                "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // This local hides the field of the same name. The field is not updated here; the
            // value is used only for the zero check, and execPaymentOnceTo parses the entry again.
            string vAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text);
            if (vAmount == "" || vAmount == "0")
            {
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("PaymentAmountInput"),
                                                LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"),
                                                "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Перезаписываем параметры выбранного вида источника
            ReturnInputItemSource(vIdRowSource);

            // Выполняем сохранение операции. В случае ошибки - выходим.

            try
            {
                await App.RootPg.showWaitAsync2(execPaymentOnceTo, execPaymentOnceToOk, null,
                                                                         SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            // После всех процедур - выходим
            isActive = false;
            try
            { await App.RootPg.ReturnToLoginPageIfSessionEnded(); }
            catch
            {
            }
        }




        /// <summary>
        /// Copies the opened operation into a new entry page. CloneOperationTo loads the template
        /// under the wait popup, and CloneOperationToOk opens the matching page. When
        /// IsWaitAfterPush is set, a configured delay runs before the flag clears, keeping taps
        /// blocked while the new page settles.
        /// </summary>
        async public void OnButPaymentCopyClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            try
            { entAmount.Unfocus(); }
            catch
            {
            }
            // Клонируем операцию и переходим в необходимое окно.
            // Выполняем сохранение операции. В случае ошибки - выходим.
            try
            {
                await App.RootPg.showWaitAsync2(CloneOperationTo, CloneOperationToOk, null,
                                           SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            // После всех процедур - выходим
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            try
            { await App.RootPg.ReturnToLoginPageIfSessionEnded(); }
            catch
            {
            }
        }


        /// <summary>
        /// Засылает платеж в корзину.
        /// </summary>
        public async void OnButGoToBacketClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            GC.Collect();
            try
            { entAmount.Unfocus(); }
            catch
            {
            }
            try
            {
                BasketPage pageWBasket = new BasketPage();
                // Грузим профиль из базы данных и открываем страницу

                await App.RootPg.showWaitAsync2(pageWBasket.DoBasketTo, pageWBasket.DoBasketToOk, null,
                                                                         SlPopupPage, SlPopupShadowPage);
                if (App.errortext != "")
                {
                    pageWBasket = null;
                    await App.RootPg.ReturnToLoginPageIfSessionEnded();
                }
                else
                {
                    await Navigation.PushAsync(pageWBasket);
                    StackLayoutPaymentDetail.IsVisible = false;
                }
            }
            catch
            {
            }
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            return;
        }

        /// <summary>
        /// Выбор источника списания.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnButSelectReturnSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            App.RootPg.showSourcePaymentViewDialog("0", SetSelectedDataReturnSource, SlPopupPage, SlPopupShadowPage);
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
            isActive = false;
        }

        /// <summary>
        /// Функция, возвращаемая в источник после выбора.
        /// </summary>
        public void SetSelectedDataReturnSource()
        {
            if (App.RootPg.DialogModalSourceItemSelected is null)
                return;
            InputSourceItemClass pcr = App.RootPg.DialogModalSourceItemSelected;
            ReturnInputItemSource(pcr._currnumber);
        }

        /// <summary>
        /// Возвращает параметры исходного источника.
        /// </summary>
        /// <param name="oitem"></param>
        public void ReturnInputItemSource(int oitem)
        {
            if (oitem < 0)
                return;
            InputSourceItemClass pcr = inputSourceItemCollection[oitem];
            vIdRowSource = oitem;
            vTypeSource = pcr.typesource;
            vIdSource = pcr.idsource;
            vNumberSource = pcr.numbersource;
            vNameSource = pcr.namesource;
            vNameSourceFull = pcr.namesourcefull;
            vCurrency = pcr.currency;
            vDeviceId = pcr.deviceid;
            // Грузим выбранное в шапку
            LoadHeaderSource();
        }

        /// <summary>
        /// Загружает параметры выбранного источника в шапку.
        /// </summary>
        public void LoadHeaderSource()
        {
            InputSourceItemClass pcr = inputSourceItemCollection[vIdRowSource];
            imgCurrentSource1.Text = pcr.imagelabel;
            lblCurrentNumberSource1.Text = pcr.numbersource;
            lblCurrentCurrencySource1.Text = pcr.currencyiso;
            lblCurrentNameSource1.Text = pcr.namesource;
            lblCurrentRestSource1.Text = pcr.reststr;
            lblCurrentRestSource1.IsVisible = pcr.financyaldata_isvisible;
        }

        /// <summary>
        /// Делает выборку список операций по оплатам, открывает страницу с этими данными.
        /// </summary>
        public void DoPaymentOnce()
        {
            // Загружаем профиль и платежи.

            string retstr = "";
            string errortext = "";
            string errortext2 = "";
            // Reset so that a failed load shows "(0)" rather than a stale count.
            vCountOperRee = 0;

            //Загружаем список карт
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0"
                                                                               , out retstr
                                                                               , out errortext
                                                                               , out errortext2);
            App.RootPg.SetRequestResult("OK");
            if (errortext != "" || errortext2 != "")
            {
                App.RootPg.SetWaitPageError(errortext + errortext2);
                return;
            }
            // Задаем параметры первого источника
            if (inputSourceItemCollection.Count > 0)
            {
                // Row 0 becomes the default source. With no sources, vTypeSource stays "" and
                // OnButPaymentOnceClicked refuses to send.
                ReturnInputItemSource(0);
            }


            PaymentOnceClass.PaymentOldLoad(paymentOnceItemCollection, out retstr, out errortext, out errortext2
                                                   , out vCountOperRee);
            if (retstr != "OK")
            {
                App.RootPg.SetWaitPageError(errortext + errortext2);
            }
            // Основной список платежей и шаблонов
            lblCountPayment.Text = LocalesClass.GetMessage("SelectOperRee") + " (" + vCountOperRee.ToString() + ")" ;
            // Stamps the load time as 24-hour time followed by day.month.year. The quoted dots
            // keep the dot as a literal separator whatever the culture.
            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;
        }

        public void FinishPaymentOnce()
        {
        }

        public void StartBasket()
        {
            oResult = "ОК";
        }

        /// <summary>
        /// Work step for resending. It clears the request result and sends the operation id with
        /// the source, currency, device and the amount parsed again from the entry. For an
        /// "account" source the id is left empty and the account number is sent instead. Any other
        /// type sends the id with an empty number. An empty source type returns with the result
        /// still "".
        /// </summary>
        public void execPaymentOnceTo()
        {
            // Выполняем платеж
            oResult = "";

            string retstr;
            string errortext;
            string errortext2;
            App.RootPg.SetRequestResult("");
            string idsource = vIdSource;
            string numbersource = "";
            if (vTypeSource == "")
                return;
            if (vTypeSource == "account")
            {
                idsource = "";
                numbersource = vNumberSource;
            }
            PaymentOnceClass.execPaymentOnce(pcurritem.id, idsource, numbersource,
                                              vCurrency, vDeviceId,
                                              CommUtilsClass.StrToMoneyIntStr(entAmount.Text)
                                              , out retstr, out errortext, out errortext2);
            // The send's result string is handed to App.RootPg, and its error text goes to the
            // wait page when the result is not "OK".
            App.RootPg.SetRequestResult(retstr);
            if (retstr != "OK")
            {
                App.RootPg.SetWaitPageError(errortext + errortext2);
                return;
            }
        }

        /// <summary>
        /// Success step paired with execPaymentOnceTo; it shows the localised confirmation on the
        /// wait page.
        /// </summary>
        public void execPaymentOnceToOk()
        {
            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("PaymentCreateOk"));
        }




        /// <summary>
        /// Загрузка параметров операции для клонирования.
        /// </summary>
        public void CloneOperationTo()
        {
            // Выполняем клонирование операции платежа
            string retstr;
            string errortext;
            string errortext2;
            vTypeTransfer = ""; // тип операции.
            vtmpAmount = ""; // сумма - возможно не передавать
            vtmpSrcCurrency = ""; // исходная валюта. 
            vtmpDstCurrency = ""; // валюта получения
            vtmpDstType = ""; // тип перевода: CARD - на карту/ACCOUNT - на счёт
            vtmpDstNumber = ""; // номер карты или счета
            vtmpDstMfo = ""; // МФО банка получателя
            vtmpDstInn = ""; // ИНН получателя
            vtmpDstName = ""; // Имя получателя
            vtmpDestination = ""; // назначение платежа
            vtmpIban = ""; // iban
            OperationClientClass.TemplateOperationLoad(pcurritem.id, out retstr
                                     , out errortext, out errortext2, out vtmpAmount, out vtmpSrcCurrency
                                     , out vtmpDstType, out vtmpDstCurrency, out vtmpDstNumber, out vtmpDstMfo,
                                     out vtmpDstInn, out vtmpDstName, out vtmpDestination, out vtmpIban
                                     , out vTypeTransfer);
            App.RootPg.SetRequestResult(retstr);
            if (retstr != "OK")
            {
                App.RootPg.SetWaitPageError(errortext + errortext2);
                return;
            }
        }



        /// <summary>
        /// Chooses the target page from the loaded type. The own-card and own-account types map to
        /// TransferPage type "0", foreigncard to "1", foreignacc to "2" and foreignbank to "3"; for
        /// example, "foreignacc" gets the foreign-account header. "payment" opens PaymentEntryPage
        /// with the old operation cloned, and any other type opens nothing.
        /// </summary>
        public async void CloneOperationToOk()
        {
            if (vTypeTransfer == "owncard" || vTypeTransfer == "ownacc" || vTypeTransfer == "foreigncard" ||
                  vTypeTransfer == "foreignacc" || vTypeTransfer == "foreignbank")
            {
                // Создаём класс данных, передаём на страницу перевода.
                TransferPage pageTrCreate = new TransferPage();
                if (vTypeTransfer == "owncard" || vTypeTransfer == "ownacc")
                {
                    pageTrCreate.vTypeTransfer = "0";
                }
                if (vTypeTransfer == "foreigncard")
                {
                    pageTrCreate.vTypeTransfer = "1";
                }
                if (vTypeTransfer == "foreignacc")
                {
                    pageTrCreate.vTypeTransfer = "2";
                }
                if (vTypeTransfer == "foreignbank")
                {
                    pageTrCreate.vTypeTransfer = "3";
                }
                switch (pageTrCreate.vTypeTransfer)
                {
                    case "0":
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToMyCardOrAccount")); break;
                    case "1":
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignCardMyBank")); break;
                    case "2":
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignAccountMyBank")); break;
                    case "3":
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToForeignBank")); break;

                    default:
                        pageTrCreate.SetHeader(LocalesClass.GetMessage("TransferToMyCardOrAccount")); break;
                }
                // The transfer page loads its sources first. It is pushed only when App.errortext
                // is empty, and the template values are applied after the push, not before.
                pageTrCreate.LoadSourcePayment();
                if (App.errortext == "")
                {
                    await Navigation.PushAsync(pageTrCreate);
                    // Далее загружаем данные в источник
                    pageTrCreate.SetTransferParam(vtmpAmount, vtmpDstType, vtmpDstCurrency, vtmpDstName, vtmpDstNumber, vtmpDstInn
                                                   , vtmpDstMfo, vtmpDestination, vtmpIban);
                }
                else
                {
                    pageTrCreate = null;
                }
            }
            if (vTypeTransfer == "payment")
            {
                // Страница платежа.
                PaymentEntryPage pageCreatePayment = new PaymentEntryPage();
                pageCreatePayment.CloneOldPayment(pcurritem.id);
                await Navigation.PushAsync(pageCreatePayment);
            }
        }


        #endregion
        /// <summary>
        /// Row template. Its outer grid has rows sized "*" and 5 and columns in 15/78/7 parts.
        /// Header items show the icon and title in row 0 through isHeader. Operation items show
        /// grViewOper, which spans all three columns, through isNotHeader. Inside grViewOper, the
        /// name spans columns 1 to 2 of the top row, and the second row holds the status text and
        /// the amount. slView is spread across two rows and four columns behind them.
        /// </summary>
        public class lstPaymentOnceCell : Xamarin.Forms.ViewCell
        {
            public Grid grView;
            public Grid grViewOper;
            StackLayout slView;
            public Label imPay;
            public StackLayout slImgPay;
            public Label lbNamePlat;
            public Label lbWorktrend;
            public Label lbAmount;
            public lstPaymentOnceCell()
            {
                grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "*,5", "15*,78*,7*");
                grViewOper = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "65*,35*,1"
                                , "5,50*,45*,5*", null, null, false);
                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);

                imPay = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text"
                                        , "120", "FA.Light.LabelStyle", "emblemaworktrend", null, null, null, null);
                slImgPay = CreatorClass.CreatorStack(new StackLayout()
                {
                    Margin = 0, Spacing = 0,
                    Children =
                    {
                        CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,FB", "CentralPanel_Text", "70", null, "nameworktrend")
                    }
                }, "HFE,VFE");
                lbNamePlat = CreatorClass.CreatorLabel(new Label(), "HS,VCE,HTS,VTC", "CentralPanel_Text"
                                                                            , "50", null, "nameplat");
                lbWorktrend = CreatorClass.CreatorLabel(new Label(), "HS,VCE,HTS,VTC", "CentralPanel_Text"
                                                                            , "46", null, null, "PaymentSelectWorktrendOldLast");
                lbAmount = CreatorClass.CreatorLabel(new Label(), "HE,VC,HTE,VTC,FB,LBN", "CentralPanel_Text"
                                                                            , "58", null, "amountpay");
                imPay.SetBinding(Label.IsVisibleProperty, "isHeader");
                slImgPay.SetBinding(Label.IsVisibleProperty, "isHeader");
                grView.Children.Add(imPay, 0, 0);
                grView.Children.Add(slImgPay, 1, 0);
                grViewOper.SetBinding(Grid.IsVisibleProperty, "isNotHeader");
                grViewOper.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 2);
                Grid.SetColumnSpan(slView, 4);
                grViewOper.Children.Add(lbNamePlat, 1, 0);
                Grid.SetColumnSpan(lbNamePlat, 2);
                grViewOper.Children.Add(lbWorktrend, 1, 1);
                grViewOper.Children.Add(lbAmount, 2, 1);
                grView.Children.Add(grViewOper, 0, 0);
                Grid.SetColumnSpan(grViewOper, 3);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }
    }
}
