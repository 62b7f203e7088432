/*
 * Builds the screen for ordering a new virtual card. The user picks a source that pays the fee and
 * a currency for the card, and Next checks both, asks for the service fee and then sends the card
 * request. The constructor lays out a three-row grid: the navigation panel goes in row 0, the form
 * in row 2, and three overlay layers span all rows. SetPopupData then fills those layers with
 * dialog views. Choices come back through callbacks that read shared state on App.RootPg
 * (DialogModalSourceItemSelected, DialogModalItemIndex), so each callback must run after its
 * dialog has set that state. The tap handlers share the isActive flag, so a tap is ignored while
 * another handler is still running.
 */
using DalroNo;
using ValsaTo;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ValsaTo
{
    public class CreateCardPage : ContentPage
    {
        //*** контроль нажатия **********
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
        /// <summary>
        /// Re-entrancy guard. Each tap handler returns at once while it is true and sets it back to
        /// false when it finishes. In the async handlers it stays true across their awaits, so a
        /// second tap during a dialog, push or request is dropped.
        /// </summary>
        public bool isActive = false;
        public int selectedRec = 0;
        public int IsStarted = 0;
        private WaitPageView WpView;//страница ожидания
        private WaitPageView WpViewAfter;//страница ожидания ПОСЛЕ
        private MessageInfoView InfoMsgView;//страница с доп сообщением
        private ErrorView ErrView;//страница с сообщением об ошибке
        private RequestInfoView RegView;//страница с информацией о заявке

        /// <summary>
        /// SlPopExt is a public alias that SetPopupData sets to the popup overlay layer; until
        /// SetPopupData runs it is null.
        /// </summary>
        public StackLayout SlPopExt; private MainMenuView MenuView;
        private SprSelectView SpView;
        private SourcePaymentView SrView;
        /// <summary>
        /// Public alias for the shadow overlay layer, also set in SetPopupData.
        /// </summary>
        public StackLayout SlShadExt;
        //----------------------------------------
        //**** контроль запретов ******************************
        //******************************************************
        private Cards.Data.CardRequestsClass this_requests_archive;
        //******************************************************
        public DalroNo.InputSourceItemClass pcurrsourceitem = null;

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;

        StackLayout CentralReCreateVCard;

        /// <summary>
        /// Hidden label that holds the id of the chosen card currency. OnCreateVCardNext treats
        /// null or empty Text as "no currency chosen", and the currency callback resets it to ""
        /// when the dialog returns no choice.
        /// </summary>
        public Label sprVCardCurrency_Id;
        /// <summary>
        /// Visible label that shows the chosen currency's name, or the prompt text when nothing is
        /// chosen.
        /// </summary>
        public Label sprVCardCurrency_Label;
        public StackLayout slVCardCurrency = null;
        public StackLayout slVCardCurrencySelect = null;

        /// <summary>
        /// Block for the payment source. StandartItemSource builds it and returns its inner
        /// controls through the out parameters in the constructor.
        /// </summary>
        StackLayout SlSourceData = null;
        StackLayout SlFirterSource;
        StackLayout sHeaderSelectted;
        Label sHeaderSourceType;
        Label sHeaderSelectNow;
        Label sHeaderIcon;
        Label sHeaderIconClose;
        /// <summary>
        /// Panel that shows the selected source. It is visible only while a source is selected, and
        /// its BindingContext is that source item.
        /// </summary>
        StackLayout StackLayoutCurrentSource;
        Label CurrentSourceIcon;
        Label CurrentSourceNumber;
        Label CurrentSourceRest;
        Label CurrentSourceCurrency;
        Label CurrentSourceName;

        private StandartButtonBottomNext stBottomPanel;
        private StandartMainPageSlPopWait SlPopupWaitPage;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;
        //***********************************************
        //************* Конструктор страницы
        //***********************************************
        //
        public CreateCardPage()
        {
            //
            StSlEmptyHaeder = new StandartMainEmptyHeader();

            // The grid has three rows. Row 0 gets the navigation panel and row 2 the form. Nothing
            // is placed in row 1 alone; only the overlay layers cover it.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                                                "10*,2*,78*",
                                                "*",
                                                null, null, false);
            //---------------
            sprVCardCurrency_Id = CreatorClass.CreatorLabel(
                                                        new Label() { IsVisible = false },
                                                        "HS",
                                                        "CentralPanel_Text",
                                                        "42", null, null, null, null, null, null);

            // Starts with a prompt to choose from the list; OnChooseVCardCurrency_Callback later
            // replaces it with the chosen currency's name.
            sprVCardCurrency_Label = CreatorClass.CreatorLabel(
                                                        new Label(),
                                                        "HFE,HTS,VTC,LBT",
                                                        "CentralPanel_Text",
                                                        "45", null, null,
                                                        "*ChooseOneFromList", null, null, null);
            //*** создаем экран ожидания
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            //*** создаем экран затенения
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            //*** создаем экран popup
            SlPopupPage = new StandartMainPageSlPopup();

            //-------------------
            //---- здесь разместим части страницы -
            NavigationPage.SetHasNavigationBar(this, false);
            // The empty header sits above the main grid, and this stack becomes the page content.
            StackLayout MainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children = {
                            StSlEmptyHaeder,
                            StGrMain
                }
            };

            Content = MainStack;

            // The back button of the top panel and the Cancel button at the bottom both go to
            // OnButRetClicked.
            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("*HdrVirtualCardCreate"),
                                    OnButRetClicked, null, null, "false", null, null);
            // The navigation panel takes row 0 of the main grid.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            //-----------------------
            //*** панель с данными об источнике платежа
            //*** блок с информацией о источнике
            SlSourceData = new StandartItemSource("SourceFilterBind",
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
                                     OnButSelectSourceClicked, OnButCancelSourceClicked,
                                     null, null, null, null, null, null) as StackLayout;
            //===== блок внизу с кнопками
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel",
                                                            OnButRetClicked,
                                                            "exec", "*Next",
                                                            OnCreateVCardNext,
                                                            null, null, null, null, null, null, null, null, null);
            // The bottom panel holds Cancel and Next, and Next runs OnCreateVCardNext.
            stBottomPanel.setStylePanel("finish");
            //------Выбор Валюты виртуальной карты--------------------------
            StackLayout w1 = new StackLayout();
            // Caption of the row that opens the currency choice.
            w1.Children.Add(CreatorClass.CreatorLabel(
                                    new Label(),
                                    "HSE,HTS,VTC,FB",
                                    "CentralPanel_Text",
                                    "48", null, null,
                                    "*CurrencyOfNewVCard",
                                    null, null, null));
            // Icon label next to the caption, drawn with the FA.Light label style.
            w1.Children.Add(CreatorClass.CreatorLabel(
                                    new Label() { Text = "\uf103" },
                                    "HE,VTC,HTC",
                                    "CentralPanel_Text",
                                    "85",
                                    "FA.Light.LabelStyle",
                                    null, null, null, null, null));
            // Caption and icon form one horizontal row.
            slVCardCurrencySelect = CreatorClass.CreatorStack(w1,
                                        "OH,HFE",
                                        null, null, null);

            //--- подготовка данных о выборе Валюты---
            StackLayout SlVCardCurrency = new StackLayout
            {
                Children = {
                        slVCardCurrencySelect,
                        sprVCardCurrency_Label,
                        sprVCardCurrency_Id,
                        new BoxView() { HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Color = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text")) }
                    }
            };
            // The whole currency block, meaning the caption row, the name label, the hidden id and
            // the divider, is wrapped so that one tap gesture covers all of it.
            slVCardCurrency = CreatorClass.CreatorStack(SlVCardCurrency,
                                        "HFE",
                                        null, null, null);
            // A single tap on the currency block opens the currency dialog through
            // OnChooseVCardCurrency.
            TapGestureRecognizer currencyTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            currencyTap.Tapped += OnChooseVCardCurrency;
            slVCardCurrency.GestureRecognizers.Add(currencyTap);

            //----------------------
            //---- блок с кнопкой помощи
            //========================
            StackLayout w2 = new StackLayout();
            w2.Children.Add(CreatorClass.CreatorLabel(
                                new Label(),
                                "HSE,HTS,VTC,FB",
                                "CentralPanel_Text",
                                "48", null, null,
                                "*Warning",
                                null, null, null));
            w2.Children.Add(CreatorClass.CreatorLabel(
                                new Label() { Text = "\uf05a" },
                                "HE,VTC,HTC",
                                "ButtonActiveAction_Background",
                                "85",
                                "FA.Light.LabelStyle",
                                null, null, null, null, null));
            // Tapping this row runs OnHelpButton_VCard, which opens the help page for virtual card
            // opening.
            StackLayout SlHelpButton_VCard =
                        CreatorClass.CreatorStack(w2,
                                    "OH,HFE",
                                    null, OnHelpButton_VCard, null);
            //------------------
            //---- блок Создание вирутальной карты---
            StackLayout SlCreateVCardButtons = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout
                    {
                        Margin = new Thickness(10, 0, 10, 0),
                        Padding = 0,
                        Spacing = 0,
                        Children = {
                                    CreatorClass.CreatorLabel(new Label(),
                                        "HFE,HTC,VTC,FB", "CentralPanel_Text","50", null, null,
                                        "*HdrVirtualCardCreate",
                                        null, null, null),
                                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 5,} ,
                                        "HFE", null, null, null),
                                    CreatorClass.CreatorLabel(new Label(),
                                        "HFE,HTS,VTC,FB", "CentralPanel_Text","46", null, null,
                                        "*FeeSource",
                                        null, null, null),
                                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 5,} ,
                                        "HFE", null, null, null),
                                    SlSourceData,
                                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 5,} ,
                                        "HFE", null, null, null),
                                    slVCardCurrency,
                                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 5,} ,
                                        "HFE", null, null, null),
                                    SlHelpButton_VCard,
                                    CreatorClass.CreatorLabel(new Label(),
                                        "HFE,HTS,VTC", "CentralPanel_Text",
                                        "50", 
                                        null, null, "*Warning_VCardReglament", null, null, null),
                            }
                    },
                    "HFE,VFE", null, null, null),
                    stBottomPanel
                }
            };
            // The form and the bottom buttons together fill row 2 of the main grid.
            CentralReCreateVCard = CreatorClass.CreatorStack(SlCreateVCardButtons,
                                        "HFE,VFE",
                                        "ListInto_Background",
                                        null, null);
            //-------------------------
            StGrMain.Children.Add(CentralReCreateVCard, 0, 2);
            //---------------------------------
            //----- компоненты для формирования выпадающих окон - 
            //
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            // The wait layer spans all three rows so it covers the whole page when shown.
            Grid.SetRowSpan(SlPopupWaitPage, 3);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            // The shadow layer is added after the wait layer, so it is drawn above it.
            Grid.SetRowSpan(SlPopupShadowPage, 3);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            // The popup layer is added last and spans all rows, so dialogs appear above the shadow
            // and all page content.
            Grid.SetRowSpan(SlPopupPage, 3);
            //-------------------

            //
            //
            string sCardCurrency = "";
            // Out targets for the call below.
            string sCardCount = "";
            string sCardDetails = "";
            // The call receives the static inputSourceItemCollection, the same collection that
            // OnButSelectSourceClicked later hands to the source dialog.
            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0",
                                            out sCardCurrency,
                                            out sCardCount,
                                            out sCardDetails,
                                            null, null);
            //
            this_requests_archive = new Cards.Data.CardRequestsClass();
            //-----
            Cards.Data.All.CardCurrencies.Load(false);
            // Both currency lists are loaded before the user acts. The currency dialog lists
            // Cards.Data.All.CardCurrencies, and the callback indexes into it by the selected
            // position.
            Cards.Data.All.AccountCurrencies.LoadAllCurrencyAll(false);
            //----- настроим машину ожидания
            SetPopupData();
            

        }//-----------  конец НАСТРОЙКИ страницы -------



        /// <summary>
        /// Creates the dialog views and adds them to the overlay layers: WpViewAfter goes into the
        /// wait layer and every other view into the popup layer. It then publishes the popup and
        /// shadow layers through SlPopExt and SlShadExt. The constructor calls it once; a second
        /// call would add a second set of views to the same layers.
        /// </summary>
        public void SetPopupData()
        {
            //--создаем аппаратный контроль выезжающих блоков
            //Создали аппаратный контрол для ожидания
            WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();

            //Создали аппаратный контрол для дополнительного сообщения
            InfoMsgView = new MessageInfoView();

            //Создали аппаратный контрол для сообщения об ошибке
            ErrView = new ErrorView();

            //Создали аппаратный контрол для информации о заявке
            RegView = new RequestInfoView();

            // The menu, list-choice and payment-source views are created here and added to the
            // popup layer below.
            MenuView = new MainMenuView();
            SpView = new SprSelectView();
            SrView = new SourcePaymentView();


            //Контрол ожидания
            SlPopupPage.Children.Add(WpView);
            //страница инфо сообщения
            SlPopupPage.Children.Add(InfoMsgView);
            //страница сообщения об ошибке
            SlPopupPage.Children.Add(ErrView);
            //страница для информации о заявке
            SlPopupPage.Children.Add(RegView);
            //Страница popup - меню
            SlPopupPage.Children.Add(MenuView);
            //слоеная - Контрол ожидания
            SlPopupWaitPage.Children.Add(WpViewAfter);

            SlPopupPage.Children.Add(SpView);

            SlPopupPage.Children.Add(SrView);

            // Other code can reach the popup layer through SlPopExt only after this line.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;

        }


        //-----------------
        //обработка кнопок навигации


        //контроль нажатия кнопки вернуться назад
        public void OnButRetClicked(object sender, EventArgs e)
        {
            // Ignore the tap while another handler is running.
            if (isActive == true) { return; }//наше событие
            //
            // если открыто popup-panel - то закроем только ее
            //
            if (SlPopupPage.IsVisible)
            {
                // When a popup is open, Back closes only the popup through
                // App.RootPg.clearStackPopup, and the page stays.
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
            }
            else
            {
                isActive = true;
                // With no popup open, Back takes this page off the navigation stack.
                Navigation.RemovePage(this);
            }
            // Resets the guard on both branches.
            isActive = false;
        }//

        // go to MainMenu page
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive == true) { return; }//наше событие
            isActive = true;
            // Opens the main menu inside this page's popup and shadow layers.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        //контроль нажатия кнопки выбора источника оплаты
        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            // The guard blocks repeated taps while the source dialog is being opened.
            if (isActive == true) { return; }//наше событие
            isActive = true;
            try
            {
                // Shows the source dialog over this page and lists inputSourceItemCollection.
                // SetSelectedData runs when the user makes a choice and reads it from
                // App.RootPg.DialogModalSourceItemSelected.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection,
                                    new DialogCallbackFunc(SetSelectedData),
                                    SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
                // Any exception from opening the dialog is ignored, and the guard is still reset
                // below.
                ;
            }
            isActive = false;
        }//

        //контроль нажатия кнопки отмены источника оплаты
        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive == true) { return; }//наше событие
            isActive = true;
            // Clears the shared selection so that the SetSelectedData call below takes its
            // "nothing selected" branch and hides the source panel.
            App.RootPg.DialogModalSourceItemSelected = null;
            isActive = false;
            //
            SetSelectedData();
        }//
        //
         //обработка метода после определения результата
        public void SetSelectedData()
        {
            // With no selection, pcurrsourceitem becomes null, so OnCreateVCardNext will stop with
            // the "no fee source" message.
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                pcurrsourceitem = null;
                StackLayoutCurrentSource.IsVisible = false;
                return;
            }//--если не выбран источник
            //
            //--если выбран источник
            //
            pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;
            // BindingContext is first set to null so the bindings refresh even when the same item
            // is chosen again; setting the same object twice would not raise a change.
            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
            StackLayoutCurrentSource.IsVisible = true;
        }//
        //
        //контроль нажатия кнопки HELP

        private async void OnHelpButton_VCard(object sender, EventArgs e)
        {
            // The guard stays set until the help page has been pushed and the optional delay has
            // passed.
            if (isActive == true) { return; }//наше событие
            isActive = true;
            //
            var ChangePage = new Cards.HelpViewerPage();
            // InfoName selects which help content the help page shows.
            ChangePage.InfoName = "vcardopening";
            //
            await Navigation.PushAsync(ChangePage);
            // When App.RootPg.IsWaitAfterPush is set, the handler waits ConfigClass.waitAfterPush
            // before taking taps again.
            if (App.RootPg.IsWaitAfterPush) { await System.Threading.Tasks.Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            //
            isActive = false;
        }

        //
        private async void OnChooseVCardCurrency(object sender, EventArgs e)
        {
            // Ignore the tap while another handler is running.
            if (isActive == true) { return; }//наше событие
            isActive = true;
            // Opens the list of card currencies in this page's popup layer.
            // OnChooseVCardCurrency_Callback runs after the user's choice.
            App.RootPg.showSprItemViewDialog("0",
                                                Cards.Data.All.CardCurrencies,
                                                new DialogCallbackFunc(OnChooseVCardCurrency_Callback),
                                                DalroNo.LocalesClass.GetMessage("CurrencyOfNewVCard"),
                                                null, null, null,
                                                SlPopupPage, SlPopupShadowPage);
            // Same optional pause after the push before the guard is released.
            if (App.RootPg.IsWaitAfterPush) { await System.Threading.Tasks.Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
        }

        public void OnChooseVCardCurrency_Callback()
        {
            // A negative index means nothing was chosen. The id is cleared, so Next reports a
            // missing currency, and the prompt text comes back.
            if (App.RootPg.DialogModalItemIndex < 0)
            {
                sprVCardCurrency_Id.Text = "";
                sprVCardCurrency_Label.Text = Cards.LocalesClass.GetMessage("ChooseOneFromList");
                return;
            }
            //
            var selectedCurrency = Cards.Data.All.CardCurrencies[App.RootPg.DialogModalItemIndex];
            // Stores the id for the fee and request calls and shows the name. With index 2, for
            // example, the id and name of the third entry in CardCurrencies are used.
            sprVCardCurrency_Id.Text = selectedCurrency.id;
            sprVCardCurrency_Label.Text = selectedCurrency.name;
            //
        }//


        //--------
        //модуль осуществляет премещение на страницу подтверждения параметров платежа
        private async void OnCreateVCardNext(object sender, EventArgs e)
        {
            // Ignore the tap while another handler is running.
            if (isActive == true) { return; }//наше событие
            isActive = true;

            // Sets the success and error headers to the card-creation title before any message can
            // be shown.
            App.successheader = DalroNo.LocalesClass.GetMessage("HdrCardCreate");
            App.errorheader = DalroNo.LocalesClass.GetMessage("HdrCardCreate");

            // The two checks run before the wait layer appears, so returning from them needs only
            // the guard reset.
            if (pcurrsourceitem == null)
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "",
                                    DalroNo.LocalesClass.GetMessage("OK"), "",
                                    null,
                                    SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }//---
            // An empty hidden id means no currency has been chosen yet.
            if (sprVCardCurrency_Id.Text == null || sprVCardCurrency_Id.Text == "")
            {

                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoCurrency"), "",
                                    DalroNo.LocalesClass.GetMessage("OK"), "",
                                    null,
                                    SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            //
            ShowStaticWaitPage();
            // Gives the wait layer a chance to be drawn before the synchronous calls below.
            await System.Threading.Tasks.Task.Delay(300);
            //---
            GC.Collect();
            //
            //
            if (this_requests_archive.GetServiceFee(
                                        Cards.Data.CardRequestsClass.cFeeType_NEWVIRTUALCARD,
                                        pcurrsourceitem,
                                        sprVCardCurrency_Id.Text, "") == "")
            {
                // An empty fee result counts as failure; the message text comes from
                // App.errortext.
                App.RootPg.showAppMessage2(1, App.errortext, "",
                                    DalroNo.LocalesClass.GetMessage("OK"), "",
                                    null,
                                    SlPopupPage, SlPopupShadowPage);
                isActive = false;
                // Hides the wait layer and pauses briefly before returning from the failure
                // branch.
                ClearStaticWaitPage();
                await System.Threading.Tasks.Task.Delay(300);
                return;
            }//------
             //--- сквозной процесс - на каждый шаг - свой запрос серверу
            //---
            string sReqId = "";
            // Both values are overwritten by RequestVCard through its out parameters.
            string sReqVer = "1";
            // Sends the card request. An empty sReqId marks failure, and App.errortext then holds
            // the message.
            this_requests_archive.RequestVCard(pcurrsourceitem, sprVCardCurrency_Id.Text, out sReqId, out sReqVer);
            //--
            if (sReqId != "")
            {
                // On success, the confirmation message waits in this page's popup layer. Its
                // callback ClosePage removes this page once the user confirms.
                App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("Confirm_VCardAgreement"), "",
                                    Cards.LocalesClass.GetMessage("Yes_I_Confirm"), "",
                                    new DialogCallbackFunc(ClosePage),
                                    SlPopupPage, SlPopupShadowPage);
                // The notice page is pushed over this page, so the confirmation message is waiting
                // when the user returns.
                var ChangePage2 = new Cards.HelpViewerPage();
                ChangePage2.InfoHead = Cards.LocalesClass.GetMessage("HdrReadWithAttention");
                // InfoName selects the notice content, and InfoHead sets its title.
                ChangePage2.InfoName = "dovidkagvfo";
                await Navigation.PushAsync(ChangePage2);
            }
            else 

            {
                // Failure branch; it shows App.errortext with an OK button and no callback.
                App.RootPg.showAppMessage2(1, App.errortext, "",
                                    DalroNo.LocalesClass.GetMessage("OK"), "",
                                    null,
                                    SlPopupPage, SlPopupShadowPage);
            }
            //---
            ClearStaticWaitPage();
            // Optional pause after the push, before the guard is released.
            if (App.RootPg.IsWaitAfterPush)
            {
                await System.Threading.Tasks.Task.Delay(DalroNo.ConfigClass.waitAfterPush);
            }//-----
            isActive = false;
            // Runs after the guard is released and may send the user to the login page if the
            // session has ended.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }


        //===========================
        //управление ПОПАП формами ожидания
        public void ShowStaticWaitPage()
        {
            // Shows the wait layer, which spans the whole grid.
            SlPopupWaitPage.IsVisible = true;
        }

        public void ClearStaticWaitPage()
        {
            // Hides the wait layer. Each path through OnCreateVCardNext that shows it also calls
            // this.
            SlPopupWaitPage.IsVisible = false;
        }


        //
        private void ClosePage()
        {
            // Called as the callback of the confirmation message after a successful request, so
            // the order screen is not reachable again by going back.
            Navigation.RemovePage(this);//--страница НЕ должна остаться в КЭШе

        }///


    }//
}//
