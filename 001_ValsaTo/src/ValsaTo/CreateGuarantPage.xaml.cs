/*
 * Builds a screen where the user picks a fee source account, sees the service fee and an end date,
 * and enters a person's surname, first name and patronymic plus either a tax number or a document
 * series and number, then sends a registration request. The constructor lays out the controls and
 * preselects the first entry of the shared source list. SetTypeData must be called next: it stores
 * the request type and subject id and asks CardRequestsClass for the fee. Choosing or clearing a
 * source goes through App.RootPg and returns through SetSelectedData, which recomputes the fee.
 * OnReCreateGuarantNext validates the entries and submits. The isActive flag is shared by all
 * handlers to block repeated or overlapping taps.
 */
using Cards.Data;
using DalroNo;
using NordaLia;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CardItemClass = Cards.Data.CardItemClass;

namespace ValsaTo
{
    public class CreateGuarantPage : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares one list. The constructor refills it, and
        /// the source selection dialog is handed this same collection.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        // Флаг активации меню, чтобы не вызвать метод несколько раз
        public bool isActive = false;

        // Номер записи в коллекциях в базе
        public int selectedRec;

        // Статус работы страницы
        public int IsStarted = 0;
        /// <summary>
        /// Text form of the request type, set by SetTypeData. Until then it is empty, and any fee
        /// request made earlier passes an empty type.
        /// </summary>
        public string vTypeRequest = "";
        /// <summary>
        /// Kept only for request types 7, 8 and 9, and empty otherwise. When it is empty,
        /// OnReCreateGuarantNext skips the whole submission block.
        /// </summary>
        public string vSubjectId = "";
        /// <summary>
        /// Set by SetTypeData and copied into lbDateFinish for display. It is not passed to the
        /// registration request.
        /// </summary>
        public string vDateFinishGuarant = "";
        /// <summary>
        /// This field and the five below are filled by OnReCreateGuarantNext from the entries, with
        /// CR and LF removed and the text trimmed. Each becomes "" when its entry has no text.
        /// </summary>
        public string vLastName = "";
        public string vFirstName = "";
        public string vMiddleName = "";
        public string vInn = "";
        public string vDocSeria = "";
        public string vDocNumber = "";

        // Всплывающие представления
        WaitPageView WpView;
        /// <summary>
        /// Added to SlPopupWaitPage rather than SlPopupPage, so ShowStaticWaitPage can show it
        /// without touching the other popup layer.
        /// </summary>
        WaitPageView WpViewAfter;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        SprSelectView SpView;
        SourcePaymentView SrView;

        // Размещение всплывающих объектов на странице
        public StackLayout SlPopExt;
        /// <summary>
        /// Public handles to the popup and shadow layers, assigned in SetPopupData once the views
        /// are attached.
        /// </summary>
        public StackLayout SlShadExt;

        // Объект карты, с которой работаем
        public CardItemClass cardItemSelected;

        // Объекты обмена с сервером по операциям с картами в архиве
        CardRequestsClass this_requests_archive = new CardRequestsClass();

        // Стандартный счет списания
        public InputSourceItemClass pcurrsourceitem;

        // Основные объекты страницы
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        /// <summary>
        /// Created in the constructor with OnButRetClicked as its return handler, then placed in
        /// grid row 0.
        /// </summary>
        public StandartNavigateTopPanel StSlNavigatePanel;
        // Основной layout страницы

        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,87*,1*", "*");
        StackLayout CentralReCreateVCard;
        StackLayout SlSourceData;
        StackLayout SlFirterSource;
        StackLayout sHeaderSelectted;


        Label sHeaderSourceType;
        Label sHeaderSelectNow;
        Label sHeaderIcon;
        Label sHeaderIconClose;

        /// <summary>
        /// Its BindingContext is the currently selected source item (pcurrsourceitem). It is hidden
        /// when no source is chosen.
        /// </summary>
        StackLayout StackLayoutCurrentSource;
        Label CurrentSourceIcon;
        Label CurrentSourceNumber;
        Label CurrentSourceRest;
        Label CurrentSourceCurrency;
        Label CurrentSourceName;

        public Label lbDateFinish = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "60");              // Дата окончания
        /// <summary>
        /// Receives the fee text from GetServiceFee. It is hidden whenever that call returns an
        /// empty string.
        /// </summary>
        public Label lbAmountFee = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "100");               // Сумма комиссии

        // Признак - ИНН или Документ
        StandartSwitchButton slRadioNotInn;

        /// <summary>
        /// Every one of the six entries uses InputFioTextChanged, so the names, the tax number and
        /// the document fields are all forced to upper case.
        /// </summary>
        Entry entLastName;
        Entry entFirstName;
        Entry entMiddleName;
        Entry entInn;
        Entry entDocSeria;
        Entry entDocNumber;

        /// <summary>
        /// Exactly one of slInn and slDoc is visible at a time; SetIdentData switches between them.
        /// slDoc starts hidden, which matches the switch default of false.
        /// </summary>
        StackLayout slInn;
        StackLayout slDoc;


        // Стандартная Нижняя панель кнопок
        StandartButtonBottomNext stBottomPanel;

        // Основные объекты всплывающих окон
        StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        /// <summary>
        /// These three layers are added to the grid after the central content, so they are drawn
        /// over it when made visible.
        /// </summary>
        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        public CreateGuarantPage()
        {
            // Отключаем заготовку под последующие
            NavigationPage.SetHasNavigationBar(this, false);

            // The empty header sits above the grid; all other content, the popups included, lives
            // inside StGrMain.
            StackLayout stkPrincipal = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children =
                    {
                        StSlEmptyHaeder,
                        StGrMain,
                    }
            };
            Content = stkPrincipal;

            // Основной Навигатор заголовка
            StSlNavigatePanel = new StandartNavigateTopPanel(
                HeaderText: LocalesClass.GetMessage("DepositGuarantAdd"),
                returnClick: OnButRetClicked
            );

            // Основной Навигатор заголовка 
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // Выбор счета списания *************************************
            SlSourceData = new StandartItemSource("SourceBind",
                out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose, out SlFirterSource, out sHeaderSelectted,
                out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource,
                evSelect: OnButSelectSourceClicked,
                evClose: OnButCancelSourceClicked, sColor: "ListInto_Background");

            // Используем переключатель ИНН или Документ
            slRadioNotInn = new StandartSwitchButton(
                slColor: "List_Background",
                slHeader: "DepositGuarantWarning3",
                vTumbColor: "CentralPanel_IconActive",
                swDefault: false,
                extFun: new StandartSwitchButton.WaitCallbackFunc(SetIdentData)
            );

            // Ввод информации по заемщику
            entLastName = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HFE", "Default", "70", "ReestrationLastName", null,
                InputFioTextChanged, OnButLastNameCompleted);

            // Pressing Completed moves focus from surname to first name (OnButLastNameCompleted)
            // and from first name to patronymic (OnButFirstNameCompleted). The patronymic entry
            // has no Completed handler, so the chain ends there.
            entFirstName = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HFE", "Default", "70", "ReestrationFirstName", null,
                InputFioTextChanged, OnButFirstNameCompleted);
            entMiddleName = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HFE", "Default", "70", "ReestrationMiddleName", null,
                InputFioTextChanged, null);

            // Uses the "Numeric" keyboard type. The length of its text is checked later, when the
            // request is submitted.
            entInn = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HFE", "Numeric", "70", "ReestrationInn", null,
                InputFioTextChanged, null);
            entDocSeria = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HFE", "Default", "70", "ReestrationDocSeria", null,
                InputFioTextChanged, null);
            entDocNumber = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HFE", "Default", "70", "ReestrationDocNumber", null,
                InputFioTextChanged, null);

            slInn = CreatorClass.CreatorStack(new StackLayout() {
                Children =
                {
                    entInn, // ИНН
                    CreatorClass.CreatorEntryLine(new BoxView()),  // линия
                    new StackLayout {HeightRequest = 10}

                }
            }, "HFE");

            // Starts invisible because the switch starts in tax number mode.
            slDoc = CreatorClass.CreatorStack(new StackLayout() {
                IsVisible = false,
                Children =
                {
                    entDocSeria, // серия документа
                    CreatorClass.CreatorEntryLine(new BoxView()),  // линия
                    new StackLayout {HeightRequest = 10},
                    entDocNumber, // номер документа
                    CreatorClass.CreatorEntryLine(new BoxView()),  // линия
                    new StackLayout {HeightRequest = 10},
                }
            }, "HFE");

            // Нижняя панель с кнопками
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked,
                "exec", "*CloseAccountExec", OnReCreateGuarantNext);
            // Applies the "finish" style to the bottom panel. Its "exec" button triggers
            // OnReCreateGuarantNext, and "cancel" shares OnButRetClicked with the top panel.
            stBottomPanel.setStylePanel("finish");

            // The form sits in a scroll view, and the bottom button panel sits below the scroll
            // view, so the buttons do not scroll away with the form fields.
            StackLayout stkMain = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,

                Children =
                {
                    new StandartScrollView(){
                        Content = CreatorClass.CreatorStack(new StackLayout{
                            Margin = 0,
                            Padding = 0,
                            Spacing = 0,
                            Children ={
                                CreatorClass.CreatorMaterialStack(new StackLayout{
                                    Margin = 0,
                                    Padding = 0,
                                    Spacing = 0,
                                    Children ={
                                        // Заголовок2
                                        CreatorClass.CreatorStack(new StackLayout {HeightRequest = 10}, "HFE"),


                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "46",
                                            tbText: "*FeeSource"),                  // Платить со счета
                                        CreatorClass.CreatorStack(new StackLayout{HeightRequest = 10}, "HFE"),         // Отступ

                                        SlSourceData,  // Заголовок счета списания

                                        CreatorClass.CreatorStack(new StackLayout{HeightRequest = 10}, "HFE"),         // Отступ
                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "46",
                                            tbText: "*Fee"),                  // Комиссия
                                        lbAmountFee,

                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "46",
                                            tbText: "DepositGuarantWarning1"),          // Предупреждение

                                        CreatorClass.CreatorStack(new StackLayout{HeightRequest = 10}, "HFE"),         // Отступ

                                        // Информация по открытию счета
                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "50", tbText: "DepositHeaderData"), // Платежная информация

                                        entLastName,  // поле ввода фамилии
                                        CreatorClass.CreatorEntryLine(new BoxView()),                                       // линия

                                        new StackLayout{HeightRequest = 10},              // Отступ
                                        entFirstName,  // поле ввода имени
                                        CreatorClass.CreatorEntryLine(new BoxView()),                                       // линия

                                        new StackLayout{HeightRequest = 10},              // Отступ
                                        entMiddleName,  // поле ввода отчества
                                        CreatorClass.CreatorEntryLine(new BoxView()),                                       // линия

                                        CreatorClass.CreatorStack(new StackLayout{HeightRequest = 10}, "HFE"),              // Отступ
                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "46",
                                            tbText: "DepositGuarantWarning2"),          // Примечание
                                        CreatorClass.CreatorStack(new StackLayout{HeightRequest = 10}, "HFE"),              // Отступ

                                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "50",
                                            tbText: "ScheduleDateFinish"),                  // Дата окончания
                                        lbDateFinish,                                       // Дата окончания

                                        new StackLayout { HeightRequest = 10, HorizontalOptions = LayoutOptions.FillAndExpand},     // Отступ

                                        slRadioNotInn, // Переключатель ИНН или Документ

                                        slInn, // Тип идентификации - ИНН
                                        slDoc // Тип идентификации - документ
                                        }
                                    }, "List_Background") // border-контейнер
                                }
                            }, "HFE") // StackLayout
                        },

                    CreatorClass.CreatorStack(new StackLayout{HeightRequest = 40}, "HFE,VEE"),     // Отступ

                    CreatorClass.CreatorStack(new StackLayout {
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0,
                        Children = 
                        {
                        stBottomPanel
                        }},
                        "HFE,VEE",
                        "CentralPanel_Text"
                        ),

                }
            };

            // Центральная часть
            CentralReCreateVCard = CreatorClass.CreatorStack(stkMain, "HFE,VFE", "ListInto_Background");

            // The central content goes in grid row 2, below the navigation panel in row 0.
            StGrMain.Children.Add(CentralReCreateVCard, 0, 2);

            // Главные - всплывающие страницы
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            // Each popup layer starts at row 0 and spans four rows, one for each entry in the
            // grid's row string, so it covers the whole page.
            Grid.SetRowSpan(SlPopupWaitPage, 4);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 4);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 4);

            // Меняем счет по умолчанию - гривна
            string BindAccount = "";
            string BindName = "";
            string BindCurrency = "";
            // Refills the shared static collection, passing "0" and "980". If the collection ends
            // up empty, no default source is chosen and pcurrsourceitem stays null; submission is
            // then refused with MsgErr_NoFeeSource.
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out BindAccount, out BindName, out BindCurrency, "980");

            // если ошибка, не ставим по умолчанию
            if (inputSourceItemCollection.Count > 0)
            {
                pcurrsourceitem = inputSourceItemCollection[0];
                // Setting null before the item makes the bindings re-evaluate even when the same
                // object is assigned again, because assigning an equal value raises no change.
                StackLayoutCurrentSource.BindingContext = null;
                StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
                StackLayoutCurrentSource.IsVisible = true;
            }

            // Объекты обмена с сервером по операциям с картами
            this_requests_archive = new CardRequestsClass();

            // Создание всплывающих объектов
            SetPopupData();
        }


        /// <summary>
        /// Создание всплывающих объектов
        /// </summary>
        public void SetPopupData()
        {
            // Главные - всплывающие страницы
            WpView = new WaitPageView();
            // Creates the popup views. All of them except WpViewAfter go into SlPopupPage, so
            // OnButRetClicked treats any one of them as an open popup to close.
            WpViewAfter = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();

            SpView = new SprSelectView();
            SrView = new SourcePaymentView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);

            // Only the wait view goes in the separate wait layer, which ShowStaticWaitPage and
            // ClearStaticWaitPage toggle directly.
            SlPopupWaitPage.Children.Add(WpViewAfter);

            SlPopupPage.Children.Add(SpView);
            SlPopupPage.Children.Add(SrView);

            // Assigned last, so these handles point to layers that already hold their views.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;

        }

        /// <summary>
        /// Заполнение с учетом выбранного типа
        /// </summary>
        /// <param name="vTypeReq"></param>
        /// <param name="vSubId"></param>
        /// <param name="vDateFinish"></param>
        public void SetTypeData(Int32 vTypeReq, string vSubId, string vDateFinish)
        {
            // For example, 8 becomes "8". This string is what every later fee request and the
            // registration request receive.
            vTypeRequest = vTypeReq.ToString();
            vDateFinishGuarant = vDateFinish;
            lbDateFinish.Text = vDateFinishGuarant;
            // Types 7, 8 and 9 keep the given subject id. Any other value, for example 5, clears
            // it, and the Next button then skips submission.
            switch (vTypeReq)
            {
                case 7:
                    vSubjectId = vSubId;
                    break;
                case 8:
                    vSubjectId = vSubId;
                    break;
                case 9:
                    vSubjectId = vSubId;
                    break;
                default:
                    vSubjectId = "";
                    break;
            }

            // Расчет стоимости услуги
            App.errortext = "";
            // App.errortext is cleared just before this call, so any text in it afterwards comes
            // from this call. An empty return counts as failure: the label is given that text but
            // hidden.
            string sFeeInfo = this_requests_archive.GetServiceFee(vTypeRequest, pcurrsourceitem, "", vSubjectId);
            if (sFeeInfo == "") {
                // Label changes are posted to the main thread, so this method can be called from a
                // thread other than the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbAmountFee.Text = App.errortext;
                    lbAmountFee.IsVisible = false;
                });
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                lbAmountFee.Text = sFeeInfo;
                lbAmountFee.IsVisible = true;
            });
        }

        /// <summary>
        /// Установка признака заполнения идентификационных данных по ИНН или документу
        /// </summary>
        private void SetIdentData()
        {
            // 1 - заполнение документа
            if(slRadioNotInn.GetSwitchData() == 1)
            {
                // Document mode clears the tax number, so a value typed earlier is not sent
                // together with the document data.
                entInn.Text = "";
                slInn.IsVisible = false;
                slDoc.IsVisible = true;
                return;
            }
            // иначе - заполнение ИНН
            entDocSeria.Text = "";
            // Tax number mode clears both document fields for the same reason, then shows the tax
            // number block.
            entDocNumber.Text = "";
            slDoc.IsVisible = false;
            slInn.IsVisible = true;
        }

        /// <summary>
        /// Upper-cases the text as it is typed. Setting Text raises TextChanged again, but the text
        /// is then already upper case. For example, typing "a" sets "A"; the second event sets "A"
        /// again, which is no change, so the loop stops.
        /// </summary>
        private void InputFioTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = ((Entry)sender);
            entry.Text = e.NewTextValue.ToUpper();
        }
        /// <summary>
        /// Сработала кнопка NEXT на клавиатуре
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnButLastNameCompleted(object sender, EventArgs e)
        {
            // Если режим повтора нажатия, просто выходим
            if (isActive)
            {
                // While isActive is set, this handler ignores repeat presses, and so does every
                // other handler that checks the flag.
                return;
            }
            isActive = true;

            try
            {
                // Убираем фокус
                entLastName.Unfocus();
            }
            catch { };

            // The one-second pause keeps isActive set the whole time. A Next or Back tap during
            // that second is therefore ignored.
            await Task.Delay(1000);
            // Устанавливаем фокус
            try
            {
                entFirstName.Focus();
            }
            catch { };

            // Reset after the focus change, so the next Completed or button press is accepted
            // again.
            isActive = false;
        }
        /// <summary>
        /// Сработала кнопка NEXT на клавиатуре
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnButFirstNameCompleted(object sender, EventArgs e)
        {
            // Если режим повтора нажатия, просто выходим
            if (isActive)
            {
                // Same guard and one-second delay as OnButLastNameCompleted, here moving focus
                // from the first name to the patronymic.
                return;
            }
            isActive = true;

            try
            {
                // Убираем фокус
                entFirstName.Unfocus();
            }
            catch { };

            await Task.Delay(1000);
            // Устанавливаем фокус
            try
            {
                entMiddleName.Focus();
            }
            catch { };

            isActive = false;
        }


        /// <summary>
        /// Вернуться назад с очисткой
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            // Если режим повтора нажатия, просто выходим
            if (isActive)
            {
                // A tap while another handler holds isActive is dropped, not queued.
                return;
            }

            // Если какое-либо всплывающее меню - закрываем его
            if (SlPopupPage.IsVisible)
            {
                // When any popup is open, Back only closes the popup layer and its shadow; the
                // page stays.
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Возвращаем предыдущую страницу, всплывающие страницы очищаются в App
            isActive = true;
            // Removes this page from the navigation stack directly, without a pop animation call,
            // and returns to whatever page is below it.
            this.Navigation.RemovePage(this);
            isActive = false;
        }

        /// <summary>
        /// Все меню появляется под заголовком
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            // Если режим повтора нажатия, просто выходим
            if (isActive)
            {
                return;
            }
            isActive = true;
            // Shows the main menu inside this page's own popup and shadow layers.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }


        /// <summary>
        /// Установить выбранную карту
        /// </summary>
        /// <param name="crd"></param>
        public void SetCardData(CardItemClass crd)
        {
            // The card is only stored. The fee request below uses the current type, source and
            // subject, not the card.
            cardItemSelected = crd;
            // Расчет стоимости услуги
            string sFeeInfo = this_requests_archive.GetServiceFee(vTypeRequest, pcurrsourceitem, "", vSubjectId);
            // An empty result hides the fee label, as in SetTypeData.
            if (sFeeInfo == "") {
                lbAmountFee.Text = App.errortext;
                lbAmountFee.IsVisible = false;
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                lbAmountFee.Text = sFeeInfo;
                lbAmountFee.IsVisible = true;
            });
        }

        /// <summary>
        /// Вывод окна выбора счета списания
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            // The same guard as the other handlers. The flag is released right after the dialog is
            // shown, not when it closes.
            if (isActive)
            {
                return;
            }
            isActive = true;

            try
            {
                // The dialog receives the shared source list and reports the user's choice by
                // calling SetSelectedData. Any exception while opening it is swallowed, and the
                // flag is still reset.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            isActive = false;
        }

        /// <summary>
        /// Очистить счет списания
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            // Clearing the shared selection makes SetSelectedData take its null branch, which
            // empties pcurrsourceitem and hides the source block.
            App.RootPg.DialogModalSourceItemSelected = null;
            // Reset before SetSelectedData runs, so the flag is already free while the source data
            // is being updated.
            isActive = false;
            SetSelectedData();
        }


        /// <summary>
        /// Установка данных
        /// </summary>
        public void SetSelectedData()
        {
            // With no selection, the fee label keeps its last text and visibility; only the source
            // block is hidden.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pcurrsourceitem = null;
                StackLayoutCurrentSource.IsVisible = false;
                return;
            }

            // Takes the item chosen in the dialog and rebinds the source block with the same
            // null-then-item step as the constructor.
            pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;
            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
            StackLayoutCurrentSource.IsVisible = true;
            // Расчет стоимости услуги
            string sFeeInfo = this_requests_archive.GetServiceFee(vTypeRequest, pcurrsourceitem, "", vSubjectId);
            if (sFeeInfo == "")
            {
                lbAmountFee.Text = App.errortext;
                lbAmountFee.IsVisible = false;
                return;
            }
            // As in SetCardData, only the success path is posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                lbAmountFee.Text = sFeeInfo;
                lbAmountFee.IsVisible = true;
            });
        }

        /// <summary>
        /// Начало дальнейших операций после выбора карты для дальнейшей привязки и перехода
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnReCreateGuarantNext(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            // Held for the whole validation and submission, including the awaited delays. It is
            // released on every early return.
            isActive = true;

            // Получить информацию по заемщику
            try
            {
                // Reading Text when it is null throws, and the catch turns that into "". For
                // example, " ABC\r\n" becomes "ABC". The same step repeats for each field below.
                vLastName = entLastName.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vLastName = "";
            }
            try
            {
                vFirstName = entFirstName.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vFirstName = "";
            }
            try
            {
                vMiddleName = entMiddleName.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vMiddleName = "";
            }
            try
            {
                vInn = entInn.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vInn = "";
            }
            try
            {
                vDocSeria = entDocSeria.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vDocSeria = "";
            }
            try
            {
                vDocNumber = entDocNumber.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vDocNumber = "";
            }

            // Если не заполнены - выходим
            if (vLastName == "" || vFirstName == "" || vMiddleName == "")
            {

                // All three name parts are required. Any one of them empty shows
                // MsgErr_NoFioGuarant and stops.
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFioGuarant"), "", LocalesClass.GetMessage("OK"), "", null,
                        SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Если не заполнена информация по документу - выходим
            if (vInn == "" && vDocSeria == "" && vDocNumber == "")
            {

                // Fails only when the tax number and both document fields are all empty. A
                // document series alone, with no number, passes this check.
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoDocGuarant"), "", LocalesClass.GetMessage("OK"), "", null,
                        SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Проверка длины УНП
            if(vInn != "" && vInn != null)
            {
                // A non-empty tax number must be exactly 10 characters after trimming. For
                // example, 9 or 11 characters show the same MsgErr_NoDocGuarant message as missing
                // data.
                if (vInn.Length != 10)
                {

                    App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoDocGuarant"), "", LocalesClass.GetMessage("OK"), "", null,
                            SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }
            }

            // Сохраняем тип операции
            if (vSubjectId != "")
            {
                // The success and error headers are set before the source check, so they stay set
                // even if submission stops at that check.
                App.successheader = LocalesClass.GetMessage("HdrGuarantCreate");
                App.errorheader = LocalesClass.GetMessage("HdrGuarantCreate");

                // A fee source is required only at this point. The earlier checks do not look at
                // it.
                if (pcurrsourceitem == null)
                {
                    App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "", LocalesClass.GetMessage("OK"), "", null,
                            SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }

                // Запускаем окно ожидания
                ShowStaticWaitPage();

                // Микропаузв
                await Task.Delay(300);

                try
                {
                    // Wrapped so that an exception here cannot interrupt the submission.
                    GC.Collect();
                }
                catch { };

                // Расчет стоимости услуги
                string ffeeWithSpace = this_requests_archive.GetServiceFee(vTypeRequest, pcurrsourceitem, "", vSubjectId);
                // The fee is fetched again right before submitting. An empty result shows
                // App.errortext, releases isActive, hides the wait layer, and skips the
                // registration request.
                if (ffeeWithSpace == "")
                {
                    App.RootPg.showAppMessage2(1, App.errortext, "", LocalesClass.GetMessage("OK"), "", null,
                            SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    ClearStaticWaitPage();
                    // Микропаузв
                    try
                    {
                        await Task.Delay(300);
                    }
                    catch { };
                    return;
                }

                // Both are out arguments, so the call below must assign them. Their initial values
                // are always replaced.
                string sMessageOutAfter = "", strHeaderAfter = "1";

                // Обмен с сервером
                this_requests_archive.RequestRegisterGuarant(
                    pcurrsourceitem,
                    // Тип запроса
                    vTypeRequest,
                    // Идентификатор субъекта
                    vSubjectId,
                    vLastName,
                    vFirstName,
                    vMiddleName,
                    vInn,
                    vDocSeria,
                    vDocNumber,
                    out sMessageOutAfter,
                    out strHeaderAfter);

                // Закрываем окна ожидания
                ClearStaticWaitPage();

                // Открываем окно ошибок, если неверный код
                if (sMessageOutAfter != "")
                {
                    // A non-empty message counts as success: the localized
                    // Warning_VCardReglamentOk text is shown, and ClosePage is passed as the
                    // callback. The returned text itself is not displayed.
                    App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("Warning_VCardReglamentOk"), "", LocalesClass.GetMessage("OK"), "", ClosePage,
                            SlPopupPage, SlPopupShadowPage);
                }
                else
                {
                    // An empty message shows App.errortext, and the page stays open for another
                    // attempt.
                    App.RootPg.showAppMessage2(1, App.errortext, "", LocalesClass.GetMessage("OK"), "", null,
                            SlPopupPage, SlPopupShadowPage);
                }
            }

            // Пауза после возврата с закрытием всех страниц
            if (App.RootPg.IsWaitAfterPush)
            {
                // Reached after a submission and also when vSubjectId is empty. In that second
                // case the button does nothing except this optional pause and the session check.
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            // Released before the session check, so the page accepts taps again even while that
            // check is awaited.
            isActive = false;

            // Обмен успешен
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Показать статическую страницу wait
        /// </summary>
        public void ShowStaticWaitPage()
        {
            // Only toggles the wait layer. The WaitPageView inside it was added once in
            // SetPopupData.
            SlPopupWaitPage.IsVisible = true;
        }

        /// <summary>
        /// Очистить статическую страницу wait
        /// </summary>
        public void ClearStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = false;
        }

        /// <summary>
        /// Закрыть страницу до возвращения на 1-ю
        /// </summary>
        private void ClosePage()
        {
            // Used as the callback of the success message. It removes this page in the same way as
            // OnButRetClicked does.
            this.Navigation.RemovePage(this);
        }
    }
}
