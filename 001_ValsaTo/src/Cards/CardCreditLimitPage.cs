/*
 * A page that submits a credit limit request for one card and lets the user open the related
 * agreement document. The constructor builds a grid holding a navigation bar, an input form and
 * three overlay layers, and a caller binds a card through DoLoad. The Next button passes
 * DoCreateNewCreditlimit to App.RootPg.showWaitAsync2, with DoCreateNewCreditlimit_Ok as its
 * follow-up. The agreement link passes DoLoadPassportPotreb and DoLoadPassportPotrebOk the same
 * way. A shared isActive flag makes every handler ignore input while another action on this page
 * is running.
 */
using Xamarin.Forms;
using DalroNo;
using System;
using ValsaTo;

namespace Cards
{
    /// <summary>
    /// Navigation-bar-less page whose popups are hosted in its own overlay layers, which are handed
    /// to App.RootPg for wait screens, messages and the menu.
    /// </summary>
    public class CardCreditLimitPage : ContentPage
    {
        // Данные по карте
        private Cards.Data.CardItemClass this_card; // текущая карта
        /// <summary>
        /// Object whose RequestCreation call creates the request; it is built in the constructor,
        /// so it exists before any card is bound.
        /// </summary>
        private Cards.Data.CardCreditLimitSettingsClass this_card_creditlimits;
        private Cards.Data.CardCreditLimitArchivedRequestsClass this_card_creditlimitarchive;

        /// <summary>
        /// Holds the id returned by RequestCreation; an empty string means no request is pending,
        /// and it is cleared by DoLoad and after a successful creation.
        /// </summary>
        private string requestCreateId = ""; // Идентификатор запроса на кредитный лимит
        /// <summary>
        /// Second output of RequestCreation; it is written there but not read anywhere on this
        /// page.
        /// </summary>
        private string vNotSms = "0"; // Смс-код не требуется

        // Шапка страницы (отступ)
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        // Всплывающие окна
        private WaitPageView WpView;
        /// <summary>
        /// Popup views created in SetPopupData and placed inside SlPopupPage.
        /// </summary>
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        // Страница просмотра пользовательского соглашения
        private HelpViewerPage help_page;

        // - основные данные
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,78*", "*");
        /// <summary>
        /// Kept as a field, not only as Content, so Internal_DoRefreshControls can reset its
        /// binding.
        /// </summary>
        StackLayout StackLayoutStartDatazone;   // Основной контейнер
        public StandartNavigateTopPanel StSlNavigatePanel; // Навигационная панель

        private StandartMainPageSlPopWait   SlPopupWaitPage = new StandartMainPageSlPopWait();    // Мигающая иконка
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();  // Shadow
        private StandartMainPageSlPopup     SlPopupPage  = new StandartMainPageSlPopup();   // Страница Всплывающие окна

        // - Создать запрос
        StackLayout CentralCreateNewForm;   // Панель ввода данных
        /// <summary>
        /// Tappable row that opens the agreement through OnButReadDocumentFondClicked.
        /// </summary>
        public StackLayout slAgreementUser; // Панель просмотра пользовательского соглашения
        private StandartButtonBottomNext stBottomPanel; // Нижняя панель кнопок

        // - Признаки действий, действий и т.д.
        private bool isActive = false; // Страница занята
        /// <summary>
        /// Swipe tracking: the first TotalX reported while the finger moves, and the latest one
        /// after it.
        /// </summary>
        double initialX = 0;
        double finalX = 0;

        // Конструктор страницы
        public CardCreditLimitPage ()
        {
            // Установить главную панель
            NavigationPage.SetHasNavigationBar(this, false);

            // Assigns the page content and the field in one expression, so both refer to the same
            // layout.
            Content = StackLayoutStartDatazone = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children = {
                    StSlEmptyHaeder,
                    StGrMain
                }
            };

            // Панель Navigate 
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("*CardCreditLimit"), OnReturnClicked,
                null, null, "false", null, null);
            // Row 0 of StGrMain (height 10*) holds the navigation bar; its back action is
            // OnReturnClicked.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // Кнопки навигации
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnReturnClicked,
                                                "exec", "*Next",  OnCreateNext, null, null, null, null, null,null,null,null,null);
            stBottomPanel.setStylePanel("finish");

            // Пользовательское соглашение
            slAgreementUser = CreatorClass.CreatorStack(new StackLayout
            {
                Children = {
                    CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC,FB", "CentralPanel_IconInfo", "48", null, null, "*Warning_CardCredDesc3"),
                    CreatorClass.CreatorLabel(new Label { Text = "\uF05A" }, "HE,VTC,HTC", "ButtonActiveAction_Background", "85", "FA.Light.LabelStyle"),
                }
            }, "OH,HFE", null, OnButReadDocumentFondClicked);

            // Центральная форма для ввода данных
            CentralCreateNewForm = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout
                    {
                       Margin = new Thickness (10, 0, 10, 0),
                       Padding = 0, 
                       Spacing = 0,
                       Children = {
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "46",  null, null, "*HdrCardCreditLimitCreate"),
                            CreatorClass.CreatorStack(new StackLayout { HeightRequest = 5}, "HFE"),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTS", "CentralPanel_Text", "48", null, null, "*Warning_CardCredDesc2"),
                            slAgreementUser,
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTS", "CentralPanel_Text", "48",  null, null, "*Warning_CardCredDesc1"),
                            CreatorClass.CreatorStack(new StackLayout { HeightRequest = 5}, "HFE"),
                            CreatorClass.CreatorStack(new StackLayout {  // Иконки

                            Children = {
                                        CreatorClass.CreatorLabel(new Label{ Text = "\uF51E", WidthRequest = PrgConstants.GetRealWidthSize("400")}, "HTC", "NavigatePanel_Icon", "200", "FA.Light.LabelStyle"),
                                        CreatorClass.CreatorLabel(new Label{ Text = "\uF155", WidthRequest = PrgConstants.GetRealWidthSize("400")}, "HTC", "NavigatePanel_Icon", "200", "FA.Light.LabelStyle"),
                                        CreatorClass.CreatorLabel(new Label{ Text = "\uF153", WidthRequest = PrgConstants.GetRealWidthSize("400")}, "HTC", "NavigatePanel_Icon", "200", "FA.Light.LabelStyle"),
                                }
                            }, "OH,HFE"),
                        },
                       }, "HFE,VFE"),
                    stBottomPanel
                }
            }, "HFE,VFE", "ListInto_Background");
            // The form fills row 2 (78*); in the shown code row 1 (2*) gets no child.
            StGrMain.Children.Add(CentralCreateNewForm, 0, 2); // Форма создания запроса

            // Всплывающие данные
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0); Grid.SetRowSpan(SlPopupWaitPage, 3);  // Мигающая иконка
            // The overlay layers are added after the content and span all three rows so they cover
            // the whole grid; children added later are drawn above earlier ones, so the popup
            // layer sits on top of the shadow and wait layers.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0); Grid.SetRowSpan(SlPopupShadowPage, 3); // Затеняющая страница
            StGrMain.Children.Add(SlPopupPage, 0, 0); Grid.SetRowSpan(SlPopupPage, 3);      // Всплывающие окна

            // Both data objects exist before DoLoad is called, so they never depend on a card
            // being bound.
            this_card_creditlimits = new Cards.Data.CardCreditLimitSettingsClass();
            this_card_creditlimitarchive = new Cards.Data.CardCreditLimitArchivedRequestsClass();

            // Clears App.errortext, which OnShevronButton_TopRight later checks.
            DoInitialize();

            // Must follow the adding of SlPopupPage to the grid, since the popup views go inside
            // that layer.
            SetPopupData();
            
        }

        // Установка всплывающих окон
        public void SetPopupData   ()
        {
            // Each popup view is created once per page and reused for every later wait screen or
            // message.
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

        // Первоначальная инициализация
        public void DoInitialize()
        {
            // An error text left over from an earlier page would otherwise make
            // OnShevronButton_TopRight stop before opening the request list.
            App.errortext = "";
        }

        // Блок процедур и функций по созданию данных на странице
        //
        // Обновить дынные на странице
        void Internal_DoRefreshControls()
        {
            // Setting null first forces every binding to re-evaluate, even when BindingContext is
            // the same object as before.
            StackLayoutStartDatazone.BindingContext = null;
            StackLayoutStartDatazone.BindingContext = this.BindingContext;
        }

        // Перезагрузить данные по карте
        public void BindToItem(Cards.Data.CardItemClass cardItem)
        {
            // The card is stored both for DoCreateNewCreditlimit and as the binding source for the
            // layout.
            this_card = cardItem;
            BindingContext = cardItem;
            Internal_DoRefreshControls();
        }

        // Загрузка данных
        public void DoLoad()
        {
            // Обнулить данные
            requestCreateId = "";
        }

        /// <summary>
        /// Inside this method, DoLoad() with no arguments resolves to the parameterless overload,
        /// so the call at the end does not recurse; a null card skips binding and only clears the
        /// request id.
        /// </summary>
        public void DoLoad(Cards.Data.CardItemClass cardItem = null)
        {
            if (cardItem != null)
            {
                this_card = cardItem;
                // this_card is set at once, so a request can use the card even before the UI
                // update queued on the main thread runs.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Подгрузка данных на страницу
                    BindToItem(cardItem);
                });
            }
            DoLoad();
        }

        // Создание запроса на кредитный лимит
        public void DoCreateNewCreditlimit()
        {
            // With no card bound, nothing is sent and no result is reported.
            if (this_card == null)
            {
                return;
            }
            // The same localized header is used for both the success and the error header, so any
            // message about this operation carries the request title.
            App.successheader = LocalesClass.GetMessage("HdrCardCreditLimitCreate");
            App.errorheader = LocalesClass.GetMessage("HdrCardCreditLimitCreate");

            // The card id goes in; the created request id and the SMS flag come out through the
            // two out parameters.
            this_card_creditlimits.RequestCreation(this_card.id, out requestCreateId, out vNotSms);

            // Окончание создания
            if (requestCreateId != "")
            {
                // The id is cleared and "OK" is reported on the main thread only when a non-empty
                // id came back; an empty id leaves no "OK" result.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    requestCreateId = "";
                    App.RootPg.SetRequestResult("OK");
                });
            }
        }
        // Обработка положительного результата
        public void DoCreateNewCreditlimit_Ok()
        {
            // Shows the success text followed by the credit creation warning, and hands ClosePage
            // to showAppMessage2 as its callback.
            App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("MsgOperationSuccessful") + "\n\n" + LocalesClass.GetMessage("Warning_CardCredCreate"), "", LocalesClass.GetMessage("OK"), "",
                          ClosePage,
                          SlPopupPage, SlPopupShadowPage);
        }
        //
        // Закрыть страницу
        //
        public void ClosePage()
        {
            // Removes the page directly from the navigation stack instead of popping it.
            Navigation.RemovePage(this);
        }
        //
        // Отменить создание запроса
        //
        private void OnCreateCancelled(System.Object sender, System.EventArgs e)
        {
            // Уже активен
            if (isActive) { return; }
            // The flag is set and cleared around a synchronous removal, so it only guards this
            // single call.
            isActive = true;
            Navigation.RemovePage(this);   // Закрыть страницу
            isActive = false;
        }
        //
        // Создать запрос на кредитный лимит
        //
        private async void OnCreateNext(System.Object sender, System.EventArgs e)
        {
            // Уже активен
            if (isActive) { return; }
            // Stays set during the whole wait screen and the optional delay, so repeated taps on
            // Next cannot send a second request.
            isActive = true;
            // Показать WAIT-страницу
            await App.RootPg.showWaitAsync2(DoCreateNewCreditlimit, DoCreateNewCreditlimit_Ok, null, SlPopupPage, SlPopupShadowPage);
            // Позволить странице принять состояние
            if (App.RootPg.IsWaitAfterPush)
                await System.Threading.Tasks.Task.Delay(ConfigClass.waitAfterPush);
            // Released before the session check, which may navigate away from this page.
            isActive = false;
            // Вернуться на стартовую страницу
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        //
        // Просмотр запросов по карте
        //
        private async void OnShevronButton_TopRight(System.Object sender, System.EventArgs e)
        {
            // Уже активен
            if (isActive) { return; }
            // The request list page is created and loaded while the wait screen is shown, before
            // it is pushed.
            isActive = true;
            // Перейти на страницу со списком запросов
            RequestPage pageWRequest = new RequestPage();
            pageWRequest.SetTypeRequest("card");
            await App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, SlPopupPage, SlPopupShadowPage);
            // Example: if DoRequestLoad left App.errortext non-empty, the session check runs and
            // the list page is never pushed.
            isActive = false;
            if (App.errortext != "")
            {
                //  При ошибке - вернуться на стартовую страницу
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
                return;
            }
            await Navigation.PushAsync(pageWRequest);
        }

        // Выход из панели обработки
        public void OnReturnClicked(object sender, EventArgs e)
        {

            // Уже активен
            if (isActive) { return; }
            // isActive is not cleared because the page is being removed, so further taps on it are
            // ignored.
            isActive = true;
            Navigation.RemovePage(this);   // Закрыть страницу
        }

        // Перейти в основное меню
        public void OnMainMenuClicked(System.Object sender, System.EventArgs e)
        {

            // Уже активен
            if (isActive) { return; }
            isActive = true;

            // Включить отображение меню
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            // Opening the menu is synchronous here, so the flag is released at once.
            isActive = false;
        }


        // Реакция на свайп вправо-влево
        private void OnSwipeRightToLeft(System.Object sender, PanUpdatedEventArgs e)
        {
            // The gesture is ignored while any other action on the page is running.
            if (isActive)
                return;
            isActive = true;
            switch (e.StatusType)
            {
                // Движение пальцем начато
                case GestureStatus.Started:
                    // Both positions are reset at the start of each gesture.
                    initialX = finalX = 0;
                    break;
                // Движение пальцем 
                case GestureStatus.Running:
                    // The first non-zero TotalX becomes initialX; every later update overwrites
                    // finalX.
                    if (initialX == 0)
                        initialX = e.TotalX;
                    else
                        finalX = e.TotalX;
                    break;
                // Палец тянули в сторону
                case GestureStatus.Completed:
                    // Example: TotalX -5 then -60 gives initialX -5 and finalX -60; -5 > -60, so a
                    // right-to-left swipe opens the menu.
                    if (initialX > finalX)
                    {
                        App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                    }
                    // Reset so the next gesture starts from zero even if no Started event arrives.
                    initialX = finalX = 0;
                    break;
            }
            isActive = false;
        }
        // ------------------------
        // Основные функции формы
        // ------------------------

        // Прочитать пользовательское соглашение
        public async void OnButReadDocumentFondClicked(System.Object sender, System.EventArgs e)
        {

            // Уже активен
            if (isActive) { return; }
            // Blocks other actions while the agreement is being prepared and opened.
            isActive = true;

            // Показать WAIT
            try
            {
                // Any exception from the wait flow is swallowed, so the code below still runs and
                // isActive is always released.
                await App.RootPg.showWaitAsync2(DoLoadPassportPotreb, DoLoadPassportPotrebOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }; 
           
            // Позволить странице принять состояние
           
            if (App.RootPg.IsWaitAfterPush)
                await System.Threading.Tasks.Task.Delay(ConfigClass.waitAfterPush);

           
            // Cleared only after the optional delay, so the pushed help page can settle before new
            // taps are handled.
            isActive = false;

        }

        // Загрузка пользовательского соглашения
        public void DoLoadPassportPotreb()
        {
            // A new viewer is built on each call; the previous help_page is replaced.
            help_page = new HelpViewerPage();
            help_page.InfoHead = LocalesClass.GetMessage("Warning_CardCredDesc3"); 
            // Key under which the viewer looks up the document to show.
            help_page.InfoName = "paspotrebcred";
            // Reporting "OK" is what this page does after the preparation; DoLoadPassportPotrebOk
            // is the follow-up given to showWaitAsync2 for it.
            App.RootPg.SetRequestResult("OK");   // Признак, что все в порядке
        }

        // Обработка положительного результата
        public async void DoLoadPassportPotrebOk()
        {
            // Pushes the viewer prepared by DoLoadPassportPotreb; it needs that method to have run
            // first, or help_page is still null.
            await Navigation.PushAsync(help_page);
        }
    }
}
