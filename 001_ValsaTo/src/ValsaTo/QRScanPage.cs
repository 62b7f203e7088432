/*
 * Shows a full-screen QR scanner page, passes the decoded text back through App.RootPg.QRResult
 * and then removes itself from navigation. The constructor builds the layout, clears the shared
 * result and starts the scanner, whose result event is wired to scanView_OnScanResult.
 * SetPopupData fills the popup layer that other code reaches through SlPopExt and SlShadExt. The
 * first scan result stores the text, runs the callback given to SetLocaleParam and closes the
 * page, while isActive and IsScanReady keep a back press or a second scan from repeating these
 * steps.
 */
using System;
using Xamarin.Forms;
using DalroNo;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using ZXing.Net.Mobile.Forms;

namespace ValsaTo
{
    /// <summary>
    /// Класс, описывающий элементы представления базовой реализации страницы с QR-кодом
    /// </summary>
    public class QRScanPage : ContentPage
    {
        /// <summary>
        /// Re-entry guard shared by the back handler and the scan handler; while it is true, both
        /// return at once.
        /// </summary>
        public bool isActive;
        public int selectedRec;
        public int IsStarted;

        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;

        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Set by the first scan result and never cleared in this class, so every later result on
        /// this page instance is ignored.
        /// </summary>
        private bool IsScanReady;
        /// <summary>
        /// Callback from SetLocaleParam; a null value means a scan only stores the text and closes
        /// the page.
        /// </summary>
        private DialogCallbackFunc internalFunc;

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        private Grid GrQRCode;
        private ZXingScannerView scanView;
        private ZXingDefaultOverlay overlay;
        private StackLayout SlPopupShadowPage;
        private StackLayout SlPopupPage;

        /// <summary>
        /// Класс, описывающий элементы представления базовой реализации страницы с QR-кодом
        /// </summary>
        public QRScanPage() 
        {
            //Заголовок страницы
            NavigationPage.SetHasNavigationBar(this, false);
            StSlEmptyHaeder = new StandartMainEmptyHeader();

            //Собственно вся страница
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,8*,60*,4*,4*,12*", "*");

            //Сетка для вывода QR кода
            GrQRCode = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "*", "*");

            //Попапы сообщений, лоадер и т.п.
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            StackLayout SlMain = new StackLayout()
            { 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"))
            };

            SlMain.Children.Add(StSlEmptyHaeder);
            SlMain.Children.Add(StGrMain);

            Content = SlMain;
            
            scanView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsScanning = true,
                AutomationId = "zxingScannerView"
            };
            scanView.OnScanResult += scanView_OnScanResult;

            overlay = new ZXingDefaultOverlay
            {
                TopText = LocalesClass.GetMessage("TransferQRCodeGo"),
                BottomText = LocalesClass.GetMessage("TransferQRCodeWait"),
                AutomationId = "zxingDefaultOverlay"
            };

            GrQRCode.Children.Add(scanView, 0, 0);
            // Added after the scanner into the same cell, so the overlay texts are drawn over the
            // camera picture.
            GrQRCode.Children.Add(overlay,0, 0);

            //Navigate Button
            StSlNavigatePanel = new StandartNavigateTopPanel(
                        LocalesClass.GetMessage("TransferQRCode")
                        , OnButRetClicked
                        , null, null, "false"
                    );

            // The seven star rows total 100 parts: the navigation panel takes row 0 (10), the
            // scanner grid spans rows 2 to 4 (8+60+4 = 72), and rows 1, 5 and 6 stay empty.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(GrQRCode, 0, 2);
            Grid.SetRowSpan(GrQRCode, 3);
            // Both popup layers span all seven rows and are added after the scanner grid, so in
            // drawing order they lie above the camera view.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // The shared result is cleared for each new page, so a value read after this page
            // closes comes from this page's scan and not from an earlier one.
            App.RootPg.QRResult = null;

            // Must run after SlPopupPage and SlPopupShadowPage exist, since it adds into them and
            // exports them.
            SetPopupData();
        }

        /// <summary>
        /// Установка поп-апов
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();

            //Добавляем все в обертку
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);

            //Экспортрируем в общие переменные
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// Установка внутренней функции выполняемой при успешном сканировании
        /// </summary>
        /// <param name="vType">Тип РКИ</param>
        /// <param name="InternalExecFunc">Внутренняя функция выполняемая при успешном сканировании</param>
        public void SetLocaleParam(string vType, DialogCallbackFunc InternalExecFunc)
        {
            // Replaces any earlier callback; the scan handler reads this field when a result
            // arrives.
            internalFunc = InternalExecFunc;
        }

        /// <summary>
        /// Событие при нажатии на кнопку назад
        /// </summary>
        /// <param name="sender">Объект</param>
        /// <param name="e">Параметр</param>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            // With a popup shown, back closes the popup stack and the page stays; only with no
            // popup does back leave the page.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;

                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);

                isActive = false;
            }
            else
            {
                // isActive stays true because the page is being removed, so further taps and scans
                // are ignored.
                isActive = true;
                Navigation.RemovePage(this);
            }
        }

        /// <summary>
        /// Обратка события, - распознавания штрихкода
        /// </summary>
        /// <param name="result">Строка штрихкода</param>
        public void scanView_OnScanResult(ZXing.Result result)
        {
            // Checked and set before the isActive test, so every result after the first stops
            // here.
            if (IsScanReady) return;//провека повтора

            IsScanReady = true;

            if (isActive) return;

            isActive = true;

            // Storing the text, running the callback and removing the page are posted to the main
            // thread. QRResult is set before the callback so the callback can read the new value.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Extract the QR code data from the result object
                App.RootPg.QRResult = result.Text;

                if (internalFunc != null)
                    internalFunc();//Функция пост-действия

                isActive = false;
                Navigation.RemovePage(this);
            });
        }


    }
}
