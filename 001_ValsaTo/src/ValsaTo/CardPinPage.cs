/*
 * Lets the user ask for a card PIN to be sent by SMS, with a service fee charged to a source
 * account the user picks. The constructor builds the layout: a top navigation panel, a fee-source
 * selector, a fee panel that starts hidden, a bottom button bar, and three overlay layers stacked
 * over the whole grid. It then fills the shared source collection and creates the popup views.
 * Picking a source runs SetSelectedData, which stores the item, shows it and calls GetFee. The
 * exec button asks for the fee again and then submits the request. The shared isActive flag stops
 * a handler from running while another is in progress, and SetCardData must be called first,
 * because fee lookup and submission are skipped while cardItemSelected is null.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cards.Data;
using DalroNo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CardItemClass = DalroNo.CardItemClass;

namespace ValsaTo
{
    /// <summary>
    /// Класс отображения для Заявка на выдачу пин кода
    /// </summary>
    public class CardPinPage : ContentPage
    {
        // класс страниц можно реализовать через свои линейные - но можно использовать
        // типовые из библиотеки, что быстрее и единообразней
        public bool isActive = false;
        public int selectedRec = 0;

        // список источников списания отслеживается в глобал
        // это делается потому что в универсальной функции значения нужно записывать в массив
        // а массив можно инициализировать только в конструкторе страниц (или я чего-то не знаю...)
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection  = new ObservableCollection<InputSourceItemClass>();

        // данные для доступа к объектам popup элементов на формах
        private WaitPageView WpView;
        /// <summary>
        /// Unlike the other views, this one goes into the wait overlay, so it appears whenever
        /// ShowStaticWaitPage makes that layer visible.
        /// </summary>
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SourcePaymentView SrView;

        /// <summary>
        /// Public aliases for the popup and shadow layers, set in SetPopupData; they stay null
        /// until the constructor reaches that call.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        // выбранная информация, которую нужно для заявки или проверки
        public CardItemClass cardItemSelected;
        public int IsStarted = 0;

        /// <summary>
        /// The same instance serves both the fee lookup in GetFee and the fee check and SMS PIN
        /// request in OnCreateSmspinNext.
        /// </summary>
        CardRequestsClass this_requests_archive = new CardRequestsClass();

        /// <summary>
        /// Null means no fee source is chosen; GetFee returns early on null, and OnCreateSmspinNext
        /// shows an error instead of sending.
        /// </summary>
        public InputSourceItemClass pcurrsourceitem;

        // объявляем ссылки на используемые элементы главной страницы
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// The navigation panel goes in row 0 and the central content in row 2, while the overlays
        /// span all three rows; no child is added to row 1 here.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,78*");

        private StackLayout CentralCreateSmspin;
        private StackLayout CentralFeeSmspin;
        private Label sLabelFee;

        private StackLayout SlSourceData;
        private StackLayout SlFirterSource;
        private StackLayout sHeaderSelectted;
        private Label sHeaderSourceType;
        private Label sHeaderSelectNow;
        private Label sHeaderIcon;
        private Label sHeaderIconClose;

        // Выбранный источник списания
        private StackLayout StackLayoutCurrentSource;
        private Label CurrentSourceIcon;
        private Label CurrentSourceNumber;
        private Label CurrentSourceRest;
        private Label CurrentSourceCurrency;
        private Label CurrentSourceName;

        private StandartButtonBottomNext stBottomPanel;

        /// <summary>
        /// The wait, shadow and popup layers are added to the grid in that order, so the popup
        /// layer draws above the shadow layer, which draws above the wait layer.
        /// </summary>
        private StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        public CardPinPage()
        {
            // The system navigation bar is hidden because the top panel added below supplies its
            // own back button.
            NavigationPage.SetHasNavigationBar(this, false);

            // далее - общая подготовка страницы
            StackLayout StSlMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
            };

            // пустая широкая строка - создается типовым создателем
            StSlMain.Children.Add(StSlEmptyHaeder);

            // главная часть страницы - тоже в основном будет состоять из типовых частей
            StSlMain.Children.Add(StGrMain);

            // это на главной странице
            this.Content = StSlMain;

            //верх страницы - из типовых библиотечных классов
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("*HdrAskSmspin"), OnButRetClicked);
            // The back button in this panel uses the same handler as the cancel button, so it
            // closes an open popup before it leaves the page.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // Источник списания комиссии
            SlSourceData = new StandartItemSource(
                "SourceFilterBind",
                out sHeaderSourceType,
                out sHeaderSelectNow,
                out sHeaderIcon,
                out sHeaderIconClose,
                out SlFirterSource,
                out sHeaderSelectted,
                out CurrentSourceIcon,
                out CurrentSourceNumber,
                out CurrentSourceRest,
                out CurrentSourceCurrency,
                out CurrentSourceName,
                out StackLayoutCurrentSource,
                OnButSelectSourceClicked,
                OnButCancelSourceClicked

            );

            // Cancel runs OnButRetClicked and exec runs OnCreateSmspinNext, which sends the
            // request.
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked, "exec", "*CloseAccountExec", OnCreateSmspinNext);
            stBottomPanel.setStylePanel("finish");

            // GetFee writes the fee text here; the label keeps its previous text when a lookup
            // returns nothing.
            sLabelFee = CreatorClass.CreatorLabel(new Label(), "HFE,HTS", "CentralPanel_Text", "70");

            // Stays hidden until SetSelectedData finds a selected source, and is hidden again when
            // the selection is cleared.
            CentralFeeSmspin = CreatorClass.CreatorStack(new StackLayout
            {
                Children =
                {
                    CreatorClass.CreatorLabel(new Label(), "HFE,HTS,FB", "CentralPanel_Text", "50", default, default, "*ServiceFeeInUahNew"),
                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 10 }, "HFE"),
                    sLabelFee,
                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 10 }, "HFE")
                },
                IsVisible = false,
                Spacing = 0,
                Padding = 0,
                Margin = new Thickness(10, 0, 10, 0),
            }, "HFE,VFE");

            // главная часть
            CentralCreateSmspin = CreatorClass.CreatorStack(new StackLayout
            {
                Children =
                {
                    CreatorClass.CreatorStack(new StackLayout
                    {
                        Children =
                        {
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "50", default, default, "*HdrAskSmspin"),
                            CreatorClass.CreatorStack(new StackLayout { HeightRequest = 10 }, "HFE"),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "56", default, default, "*FeeSource"),
                            CreatorClass.CreatorStack(new StackLayout { HeightRequest = 10 }, "HFE"),
                            SlSourceData,
                            CreatorClass.CreatorStack(new StackLayout { HeightRequest = 20 }, "HFE"),
                            CentralFeeSmspin,
                        },
                        Spacing = 0,
                        Padding = 0,
                        Margin = new Thickness(10, 0, 10, 0),

                    }, "HFE,VFE"),
                    stBottomPanel
                },
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,
            }, "HFE,VFE", "CentralPanel_Background");
            StGrMain.Children.Add(CentralCreateSmspin, 0, 2);

            // Each overlay spans all three rows so that, when visible, it covers the navigation
            // panel as well as the content.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 3);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);

            // выбирается тот источник списания, который указан как приемлемый для комиссии
            // В документации сказано - брать только первый доступный
            string retrieve_source_cur = "";
            string retrieve_source_num = "";
            string retrieve_source_ser = "";
            // Fills the static collection that the source dialog later lists; the three out values
            // are not used further here.
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out retrieve_source_cur, out retrieve_source_num, out retrieve_source_ser, null);

            // очереди заявок и прочие
            this_requests_archive     = new CardRequestsClass();

            // Runs last, after the overlay fields exist, so the popup views have a layer to join
            // and SlPopExt and SlShadExt are set.
            SetPopupData();

        }

        /// <summary>
        /// The constructor calls this once; each call creates new view instances and appends
        /// another set to the overlays.
        /// </summary>
        public void SetPopupData()
        {
            // данные по всплывающих формах
            WpView          = new WaitPageView();
            WpViewAfter     = new WaitPageView();

            InfoMsgView     = new MessageInfoView();
            ErrView         = new ErrorView();
            RegView         = new RequestInfoView();
            MenuView        = new MainMenuView();
            SrView          = new SourcePaymentView();

            // These views sit in SlPopupPage, the layer that every root-page dialog call on this
            // page receives.
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupPage.Children.Add(SrView);

            SlPopupWaitPage.Children.Add(WpViewAfter);

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        // Стандартная кнопка возвращения назад
        public void OnButRetClicked(object sender, EventArgs e)
        {
            // Ignores the press while another handler holds the flag.
            if (isActive == true)
                return;

            // When a popup is open, back only clears the popup and shadow layers. For example,
            // with the source dialog showing, the first press closes the dialog and a second press
            // leaves the page.
            if (SlPopupPage.IsVisible == true)
            {
                isActive = true;

                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);

                isActive = false;
            }
            else
            {
                isActive = true;
                // Removes this page from the navigation stack rather than popping it.
                Navigation.RemovePage(this);
            }

            // Clears the flag after either branch.
            isActive = false;
        }

        // кнопка в главное меню
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive == true)
                return;

            isActive = true;
            // Opens the menu inside this page's popup and shadow layers.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        /// <summary>
        /// Сохраняет данные выбранной карты
        /// </summary>
        /// <param name="crd"></param>
        public void SetCardData(CardItemClass crd)
        {
            // GetFee and OnCreateSmspinNext read the id from this card.
            cardItemSelected = crd;
        }

        // события выбора из коллекции счетов для списания
        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            if (isActive == true)
                return;

            isActive = true;

            try
            {
                // SetSelectedData is passed as the callback and reads the choice from
                // App.RootPg.DialogModalSourceItemSelected.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {

            }

            isActive = false;
        }

        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive == true)
                return;

            isActive = true;

            // Clearing the shared selection makes the SetSelectedData call below take its null
            // branch, which hides the current-source block and the fee panel.
            App.RootPg.DialogModalSourceItemSelected = null;

            isActive = false;

            SetSelectedData();
            CentralFeeSmspin.IsVisible = false;
        }

        public void SetSelectedData()
        {
            // No selection: the stored source is dropped and both the source block and the fee
            // panel are hidden.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pcurrsourceitem = null;
                StackLayoutCurrentSource.IsVisible = false;
                CentralFeeSmspin.IsVisible = false;
                return;
            }

            pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;
            // Setting the context to null first makes the bindings refresh even when the user
            // picks the same object again.
            StackLayoutCurrentSource.BindingContext     = null;
            StackLayoutCurrentSource.BindingContext     = pcurrsourceitem;
            StackLayoutCurrentSource.IsVisible          = true;

            // GetFee is async void and not awaited, so the fee panel becomes visible before the
            // lookup finishes and shows the old label text until then.
            GetFee();
            CentralFeeSmspin.IsVisible = true;
        }

        /// <summary>
        /// Needs both a card and a source; when either is missing it returns without showing the
        /// wait overlay or changing the label.
        /// </summary>
        public async void GetFee()
        {
            // если нет карты, то дальше и не продвигаемся
            if (cardItemSelected == null)
                return;

            // если не выбран источник комиссии fee
            if (pcurrsourceitem == null)
                return;

            ShowStaticWaitPage();

            // GetServiceFee runs synchronously right after this, so the short delay gives the UI a
            // chance to draw the wait overlay first.
            await Task.Delay(300);

            System.GC.Collect();

            string t_fee = this_requests_archive.GetServiceFee(CardRequestsClass.cFeeType_SENDSMSWITHPIN, pcurrsourceitem, "980", cardItemSelected.id);

            // An empty string signals a failed lookup, and the label then keeps its previous
            // value.
            if (t_fee != "")
            {
                sLabelFee.Text = t_fee;
            }

            ClearStaticWaitPage();
            await Task.Delay(300);

        }

        /// <summary>
        /// Flow: check the source, show the wait overlay, look up the fee, send the request, then
        /// report success or error through the root page's message popup.
        /// </summary>
        private async void OnCreateSmspinNext(object sender, EventArgs e)
        {
            if (isActive == true)
                return;

            isActive = true;

            // When no card is set, nothing is sent, but the optional pause and the session check
            // below still run.
            if (cardItemSelected != null)
            {
                // визуализация для передачи callback корректного значения
                App.successheader = LocalesClass.GetMessage("HdrAskSmspin");
                App.errorheader = LocalesClass.GetMessage("HdrAskSmspin");

                // если не выбран источник fee
                if (pcurrsourceitem == null)
                {
                    // No fee source: the error message is shown, the flag is released and the
                    // method returns before the wait overlay appears.
                    App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }

                ShowStaticWaitPage();

                await Task.Delay(300);

                System.GC.Collect();

                // обязательно узнать размер комиссии для отпраки SendSmsWithPin
                string t_fee = this_requests_archive.GetServiceFee(CardRequestsClass.cFeeType_SENDSMSWITHPIN, pcurrsourceitem, "980", cardItemSelected.id);
                // An empty fee result stops the send. The message shown comes from App.errortext,
                // and the overlay is cleared before returning.
                if (t_fee == "")
                {
                    App.RootPg.showAppMessage2(1, App.errortext, "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);

                    isActive = false;

                    ClearStaticWaitPage();

                    await Task.Delay(300);

                    return;
                }

                // запрос выпуска смс с пин кодом
                string docnum = "";
                // SMSPHONE: в API 3.17.1 уже не указывается  (смс-банк используюется нынешний).
                string strPhoneNum = "1";

                // A non-empty docnum counts as success.
                this_requests_archive.RequestSmspin(cardItemSelected.id, pcurrsourceitem, "980", out docnum, out strPhoneNum);
                if (docnum != "")
                {
                    // ClosePage is passed as the message callback, so confirming the success
                    // message removes the page.
                    App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("MsgOperationSuccessful"), "", LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);
                }
                else
                {
                    // On failure the page stays open and the message text comes from
                    // App.errortext.
                    App.RootPg.showAppMessage2(1, App.errortext, "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                }

                // Runs after either message is shown, so the wait overlay stays up until a result
                // has been reported.
                ClearStaticWaitPage();
            }

            // можно возвратиться на корневую страницу
            if (App.RootPg.IsWaitAfterPush == true) await Task.Delay(ConfigClass.waitAfterPush);

            // The flag is released before the session check, so the check runs on every path that
            // reaches here, including when no card is set.
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void ShowStaticWaitPage()
        {
            // Makes visible the wait overlay, the layer that holds WpViewAfter and covers all
            // three grid rows.
            SlPopupWaitPage.IsVisible = true;
        }

        public void ClearStaticWaitPage()
        {
            // Hides that overlay again; GetFee and OnCreateSmspinNext call this on each path that
            // showed it.
            SlPopupWaitPage.IsVisible = false;
        }

        private void ClosePage()
        {
            // Runs as the callback of the success message.
            Navigation.RemovePage(this);
        }
    }
}
