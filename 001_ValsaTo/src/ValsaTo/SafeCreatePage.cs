/*
 * Drives a two-step request screen for a deposit: the user picks a payment source and an end date,
 * a first bank call returns a fee and a request id, and a second call submits the request using
 * those values. SetDogSafe supplies the deposit and resets the form. OnButStartSafeClicked runs
 * the fee step through startSafeRequest; on success, startSafeRequestOk swaps the date picker for
 * a label, shows the fee and switches the bottom panel to its finish style. OnButFinishSafeClicked
 * then runs finishRequestSafe, which reuses the request id, fees and date stored by the first
 * step, and a success message closes the page through ClosePage. All button handlers share the
 * isActive flag to ignore taps while another is running, and dialogs are drawn in overlay layouts
 * stacked over the whole grid.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml; 
using Xamarin.Forms.PlatformConfiguration;
using DalroNo;


namespace ValsaTo
{
    public class SafeCreatePage : ContentPage
    {
        /// <summary>
        /// Re-entrancy guard shared by the button handlers: while it is true, further taps return
        /// at once; each handler sets it before working and clears it again on its exit paths.
        /// </summary>
        public bool isActive = false;
        public int selectedRec; 
	    public int IsStarted = 0;
	    /// <summary>
	    /// Static, so one list of payment sources is shared by every instance of the page; the
	    /// constructor loads and reads it, and the source dialog is given it.
	    /// </summary>
	    public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        //Dialog
	    private WaitPageView WpView;
	    private WaitPageView WpViewAfter;
	    private MessageInfoView InfoMsgView;
	    private ErrorView ErrView;
	    private RequestInfoView RegView;
	    private MainMenuView MenuView;
	    private SourcePaymentView SrView;
	    /// <summary>
	    /// Exposed references to this page's dialog and shadow layouts, assigned in SetPopupData so
	    /// other code can reach them.
	    /// </summary>
	    public StackLayout SlPopExt; //Только для модальных диалогов
	    public StackLayout SlShadExt; //Только для модальных диалогов
    
        //current dog
        public DepositItemClass pcurritem;
        
        //current source
        public InputSourceItemClass pitemsource;

        //Выходные параметры
        public string vAccountFee;
        /// <summary>
        /// Together with vAccountFee above, these are filled by SafeGetFee in startSafeRequest;
        /// vAccountFee and vAmountFee are sent back unchanged in finishRequestSafe, and
        /// vAmountFeeStr is the text shown to the user.
        /// </summary>
        public string vAmountFee;
        public string vAmountFeeStr;
        /// <summary>
        /// End date as text, taken from the picker when the fee step starts and sent in both bank
        /// calls.
        /// </summary>
        public string vDateFinish;
        /// <summary>
        /// Request id returned by the fee step; the final call sends it back, so finishing depends
        /// on a successful fee step.
        /// </summary>
        public string vRequestId;
        /// <summary>
        /// Status of the last bank call; any value other than "OK" is handled as a failure.
        /// </summary>
        string vResult;
        string vClientError;
        string vInternalError;
        
        //Основные блоки страницы
        public StandartNavigateTopPanel StSlNavigatePanel;
        public StandartMainEmptyHeader StSlEmptyHaeder;
        public Grid StGrMain;
        StackLayout CentralCreateSafe;

        //Current source
        private StackLayout SlSourceData;
        private StackLayout SlFirterSource;
        private StackLayout sHeaderSelectted;
        private Label sHeaderSourceType;
        private Label sHeaderSelectNow;
        private Label sHeaderIcon;
        private Label sHeaderIconClose;
        private StackLayout StackLayoutCurrentSource;
        private Label CurrentSourceIcon;
        private Label CurrentSourceNumber;
        private Label CurrentSourceRest;
        private Label CurrentSourceCurrency;
        private Label CurrentSourceName;

        //Данные по договору
        private DatePicker dateFinish;
        /// <summary>
        /// Read-only copy of the chosen end date, hidden until the fee step succeeds and the picker
        /// is hidden.
        /// </summary>
        private Label lblDateFinish = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HS,VTC", "CentralPanel_Text", "100");
        private BoxView bvDateFinish = CreatorClass.CreatorEntryLine(new BoxView());
        private StackLayout StackAmountFee = new StackLayout {Margin = 0,Padding = 0,Spacing = 0};
        private Label lblAmountFee = CreatorClass.CreatorLabel(new Label {}, "HS,VTC", "CentralPanel_Text", "100");

        //Нижняя часть страницы
        private StandartButtonBottomNext stBottomPanel;

        //Wait and error Page
	    private StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
	    private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        //****************************************************************************************************************************************
        //Конструктор клсса
        //****************************************************************************************************************************************
        public SafeCreatePage()
        {
          vResult = "";
          vClientError = "";
          vInternalError = "";

          StSlEmptyHaeder = new StandartMainEmptyHeader();
          // Main grid with three proportional rows of 10, 2 and 78 star units, so the top row gets
          // 10/90 of the height; the navigation panel goes in row 0 and the form in row 2.
          StGrMain = CreatorClass.CreatorGrid(new Grid {}, "ListInto_Background", "10*,2*,78*", "*");
          // Date picker shown as day.month.year; SetDogSafe sets its starting value.
          dateFinish = CreatorClass.CreatorDatePicker(new DatePicker { }, "VC", "70", null, "dd.MM.yyyy");
          
          //Создаем панель
	      NavigationPage.SetHasNavigationBar(this, false);
	    
	      // The empty header sits above the grid in a vertical stack that fills the page.
	      this.Content = new StackLayout
	      {
	        //Основные положения
	        HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
	        Children =
	          {
		        StSlEmptyHaeder,
	        	StGrMain,
	          }
	      };

          // Top panel with the page title; its back action goes to OnButRetClicked, the same
          // handler as the bottom cancel button.
          StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("MySafeExt"), OnButRetClicked, null, null, "false");
          StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

          //****************************************************************************************************************************************
          //Источник оплаты
          //****************************************************************************************************************************************
          SlSourceData = new StandartItemSource("SourceBind", out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose, out SlFirterSource,
                                                out sHeaderSelectted, out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource,
                                                OnButSelectReturnSourceClicked, OnButCancelSourceClicked);

          //Дата окончания и сумма комиссии
          StackAmountFee = CreatorClass.CreatorStack(new StackLayout {Children = {CreatorClass.CreatorLabel(new Label{Margin = new Thickness(10,0,0,0)}, "HS,VTC,FB", "CentralPanel_Text", "52", null, null, "PaymentAmount"), lblAmountFee}}, "HFE");
          // End-date block: the picker, its read-only label and underline, then the fee block;
          // SetDogSafe and startSafeRequestOk switch which of these are visible.
          StackLayout StGrOut = CreatorClass.CreatorStack(new StackLayout{Padding = new Thickness(10,0,10,0), Spacing = 0, Margin = 0,
                                                                                  Children={new StackLayout {HeightRequest = 10},
                                                                                            CreatorClass.CreatorLabel(new Label {Margin = new Thickness(10,0,0,0)}, "HFE,HTS,VTC,FB,LBN", "CentralPanel_Text", "60", null, null, "PaymentDateFinish"),
                                                                                            dateFinish,
                                                                                            lblDateFinish,
                                                                                            bvDateFinish,
                                                                                            new StackLayout {HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 10},
                                                                                            StackAmountFee
                                                                                           }}, "HFE");

          //****************************************************************************************************************************************
          //BOTTOM designer
          //****************************************************************************************************************************************
          stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked, "next", "NextStep", OnButStartSafeClicked,
                                                                null, null, null, "exec", "sayYes", OnButFinishSafeClicked);


          //Main central designer
          CentralCreateSafe = CreatorClass.CreatorStack(new StackLayout { Padding = new Thickness(10,0,10,0), Margin = 0, Spacing = 0, 
                                                                                  Children = { CreatorClass.CreatorStack(new StackLayout {Padding = 0, Spacing = 0, Margin = new Thickness(10,0,10,0),
                                                                                                                                   Children= {CreatorClass.CreatorStack(new StackLayout {HeightRequest = 10}, "HFE"),
                                                                                                                                              CreatorClass.CreatorLabel(new Label {}, "HFE,HTC,VTC,FB", "CentralPanel_Text", "60", null, null, "SelectItemSourceHeader"),
                                                                                                                                              CreatorClass.CreatorStack(new StackLayout {HeightRequest = 10}, "HFE"),
                                                                                                                                              SlSourceData, 
                                                                                                                                              StGrOut,
                                                                                                           }}, "HFE,VFE"),
                                                                                           stBottomPanel}}, "HFE,VFE", "ListInto_Background");

          // The form, with the source panel, end-date block and bottom buttons (cancel, next,
          // exec), fills row 2.
          StGrMain.Children.Add(CentralCreateSafe, 0, 2);

          //Dialog
          StGrMain.Children.Add(SlPopupWaitPage,0, 0);
          // Each overlay starts at row 0 and spans all three rows, so it covers the whole grid.
          // They are added after the form so they draw on top of it, with the dialog layout last
          // and therefore topmost.
          Grid.SetRowSpan(SlPopupWaitPage, 3);

          StGrMain.Children.Add(SlPopupShadowPage,0, 0); //темная подложка
          Grid.SetRowSpan(SlPopupShadowPage,3);

          StGrMain.Children.Add(SlPopupPage,0, 0);
          Grid.SetRowSpan(SlPopupPage,3);

          //****************************************************************************************************************************************
          //По умолчанию национальная валюта
          //****************************************************************************************************************************************
          string vSourceResult = "";
          string vSourceClientError = "";
          string vSourceInternalError = "";
          // Loads sources in the national currency into the shared collection; the page then
          // decides by the collection's count alone.
          SourceItemClass.DoInputSourceCurrency(inputSourceItemCollection, "0", ConfigClass.CurrencyNac, out vSourceResult, out vSourceClientError, out vSourceInternalError);

          //Текущий источник
          if (inputSourceItemCollection.Count > 0)
          {
            // The first item becomes the default source; with an empty collection no source is
            // chosen, and the source panel keeps its initial visibility.
            pitemsource = inputSourceItemCollection[0];
            // Clearing the context first makes the bindings re-apply even when the same object is
            // assigned again.
            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = pitemsource;
            StackLayoutCurrentSource.IsVisible = true;
          }

          // Builds the dialog views; the overlay layouts already exist because they are field
          // initializers.
          SetPopupData();
        }

        //Диалоги страницы
        public void SetPopupData()
        {
          // Creates one instance of each dialog view and places each in the dialog overlay, except
          // the second wait view, which goes into the wait overlay shown by ShowStaticWaitPage.
          WpView = new WaitPageView();
	      WpViewAfter = new WaitPageView();
	      InfoMsgView = new MessageInfoView();
	      ErrView = new ErrorView();
	      RegView = new RequestInfoView();
	      MenuView = new MainMenuView();
	      SrView = new SourcePaymentView();

	      SlPopupPage.Children.Add(WpView);
	      SlPopupPage.Children.Add(InfoMsgView); //Окно информационного сообщения
	      SlPopupPage.Children.Add(ErrView);
	      SlPopupPage.Children.Add(RegView);
	      SlPopupPage.Children.Add(MenuView);
	      SlPopupWaitPage.Children.Add(WpViewAfter);
          SlPopupPage.Children.Add(SrView);

	      SlPopExt = SlPopupPage;
	      SlShadExt = SlPopupShadowPage;
        }

        //Возврат через кнопку на странице
	    public void OnButRetClicked(object sender, EventArgs e)
	    {
	      // When a dialog is open, back closes the dialog stack instead of leaving the page;
	      // otherwise the page removes itself from navigation.
	      if (isActive == true) return;

	      if (SlPopupPage.IsVisible == true)
          {
	        isActive = true;
	        App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
            isActive = false;
	      }
	      else
	      {
              isActive = true;
	          this.Navigation.RemovePage(this);
	      }
            // Cleared again here so the guard is released after either branch.
            isActive = false;
	    }

	    //Главное меню
	    public void OnButRetMainMenuClicked(object sender, EventArgs e)
	    {
	      if (isActive == true) return;

	      isActive = true;
	      // Opens the main menu as a popup inside this page's overlays.
	      App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
	      isActive = false;
	    }

        public void OnButSelectReturnSourceClicked(object sender, EventArgs e)
        {
          if (isActive == true) return;

          isActive = true;

          // The dialog gets the shared source list and a callback. The guard is released when this
          // call returns, and the choice is applied later by SetSelectedDataReturnSource, which
          // reads DialogModalSourceItemSelected.
          App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, new DialogCallbackFunc(SetSelectedDataReturnSource), SlPopupPage, SlPopupShadowPage);

          isActive = false;
        }

        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
          if (isActive == true) return;

          isActive = true;

          // Clears both the app-wide dialog selection and the page's own source, so the refresh
          // below sees null and hides the source panel.
          App.RootPg.DialogModalSourceItemSelected = null;
          pitemsource = null;
    
          isActive = false;

          // Runs after the guard is released; it only changes the source panel.
          SetSelectedDataReturnSource();
        }

        public void SetSelectedDataReturnSource()
        {
          // A null selection, whether cancelled or never made, hides the current-source panel and
          // leaves pitemsource as it was.
          if (App.RootPg.DialogModalSourceItemSelected == null)
          {
            StackLayoutCurrentSource.IsVisible = false;
            return;
          }

          pitemsource = App.RootPg.DialogModalSourceItemSelected;
          StackLayoutCurrentSource.BindingContext = null;
          StackLayoutCurrentSource.BindingContext = pitemsource;
          StackLayoutCurrentSource.IsVisible = true;
        }

        //Активация страницы вклада
        public void SetDogSafe(DepositItemClass pdog)
        {
          // Must be called before the fee step: without a deposit, OnButStartSafeClicked returns
          // without a message.
          pcurritem = pdog;
          dateFinish.IsVisible = true;
          bvDateFinish.IsVisible = true;
          // Resets the form to its first state: the picker is visible with a default end date 30
          // days from today, and the fee and read-only date are hidden. A call on the 10th of a
          // 30-day month proposes the 10th of the next month.
          dateFinish.Date = DateTime.Today.AddDays(30);
          StackAmountFee.IsVisible = false;
          lblDateFinish.IsVisible = false;
        }

        //Сначала запустить процедуру сформировать заявку
        public async void OnButStartSafeClicked(object sender, EventArgs e)
        {
          if (isActive == true) return;

          isActive = true;

          // No deposit set: exit with no message.
          if (pcurritem == null)
          {
            isActive = false;
            return;
          }

          // No payment source: show a localized error dialog instead of calling the bank.
          if (pitemsource == null)
          {
            App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("InputSourceNot"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            return;
          }

          //Дата окончания договора
          vDateFinish = dateFinish.Date.ToString("dd'.'MM'.'yyyy");
          lblDateFinish.Text = vDateFinish;

          // The wait overlay is shown first, and the short await lets the screen update before the
          // synchronous bank call below holds the thread.
          ShowStaticWaitPage();
          await Task.Delay(300);
          GC.Collect();

          // On failure, the dialog text comes from App.errortext, and the guard is released before
          // the wait overlay is hidden.
          startSafeRequest();
          if (vResult != "OK")
          {
            App.RootPg.showAppMessage2(1, App.errortext, "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            ClearStaticWaitPage();
            await Task.Delay(300);
            return;
          }

          // On success, the bottom panel is switched to its finish style, whose exec action is
          // wired to OnButFinishSafeClicked.
          startSafeRequestOk();
          ClearStaticWaitPage();
          await Task.Delay(300);
          
          isActive = false;
        }

        //Запуск процедуры - запрос в банк
        public void startSafeRequest()
        {
          // Outputs are emptied before the call; SafeGetFee then assigns each of them through its
          // out parameters.
          vResult = "";
          vClientError = "";
          vInternalError = "";
          vAccountFee = "";
          vAmountFee = "";
          vAmountFeeStr = "";
          vRequestId = "";

          // Asks the bank for the fee for this source, deposit id and end date; the returned
          // request id and fee amounts are kept for finishRequestSafe.
          SafeClientClass.SafeGetFee("0", pitemsource.typesource, pitemsource.idsource, pcurritem.id, vDateFinish, out vRequestId, out vAccountFee, out vAmountFee, out vAmountFeeStr, out vResult, out vClientError, out vInternalError);
          // The status is reported to the root page; on failure, the client and internal error
          // texts are joined and passed as the wait-page error.
          App.RootPg.SetRequestResult(vResult);

          if (vResult != "OK")
          {
  	        App.RootPg.SetWaitPageError(vClientError + vInternalError);
          }
        }

        //Вывод результатов
        public void startSafeRequestOk()
        {
          // Fixes the date by replacing the picker with its label, shows the fee text and moves
          // the bottom panel to the finish style.
          dateFinish.IsVisible = false;
          bvDateFinish.IsVisible = false;
          stBottomPanel.setStylePanel("finishbutton");
          lblDateFinish.IsVisible = true;
          StackAmountFee.IsVisible = true;
          lblAmountFee.Text = vAmountFeeStr;
        }

        //Финальный запрос
        public async void OnButFinishSafeClicked(object sender, EventArgs e)
        {
          if (isActive == true) return;

          isActive = true;

          // Only the source is checked here; the deposit, date, request id and fees come from the
          // earlier fee step.
          if (pitemsource == null)
          {
            App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("InputSourceNot"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            return;
          }

          // Same wait-overlay sequence as the fee step: show, yield briefly, then run the
          // synchronous call.
          ShowStaticWaitPage();
          await Task.Delay(300);
          GC.Collect();

          finishRequestSafe();

          if (vResult != "OK")
          {
            App.RootPg.showAppMessage2(1, App.errortext, "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            ClearStaticWaitPage();
            await Task.Delay(300);
            return;
          }

          finishRequestSafeOk();
          ClearStaticWaitPage();
          await Task.Delay(300);

          isActive = false;
        }

        //Запуск процедуры - запрос в банк
        public void finishRequestSafe()
        {
          vResult = "";
          vClientError = "";
          vInternalError = "";

          // Sends the final request with the source details, the end date, request id and fee
          // values from the fee step, and the deposit id.
          SafeClientClass.execSafeRequest("0", pitemsource.typesource, pitemsource.idsource, pitemsource.numbersource, pitemsource.currency,
                                          vDateFinish, vRequestId, pcurritem.id, vAccountFee, vAmountFee, out vResult, out vClientError, out vInternalError);
          App.RootPg.SetRequestResult(vResult);

          if (vResult != "OK")
          {
  	        App.RootPg.SetWaitPageError(vClientError + vInternalError);
          }
        }

        //Вывод результатов
        public void finishRequestSafeOk()
        {
          // Success message whose callback, ClosePage, removes this page once the user confirms.
          App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("Warning_VCardReglamentOk"), "", LocalesClass.GetMessage("OK"), "", new DialogCallbackFunc(ClosePage), SlPopupPage, SlPopupShadowPage);
        }

        //Показать ожидавие на странице
        public void ShowStaticWaitPage()
	    {
          // The wait overlay spans the whole grid, so showing it covers the form.
          SlPopupWaitPage.IsVisible = true;
	    }

	    public void ClearStaticWaitPage()
	    {
          SlPopupWaitPage.IsVisible = false;
	    }

        //Закрыть страницу
        void ClosePage()
        {
          // Removes this page from the navigation stack; used as the callback of the final success
          // message.
          this.Navigation.RemovePage(this);
        }

    }
}
