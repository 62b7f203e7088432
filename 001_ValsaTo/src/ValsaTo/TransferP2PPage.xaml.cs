/*
 * Builds a page for a card-to-card transfer. The user picks a debit source and enters an amount,
 * then four backend calls create a payment transaction, and its page is loaded into an embedded
 * web view. The web view's navigation handlers watch for the two return addresses set before the
 * calls start: the error address brings the form back, and the success address shows a final
 * message that closes the page. A shared isActive flag blocks a second button handler while one
 * runs, and vIsNavigateActive stops the web handlers once a return address has been handled.
 * Popup, shadow and wait layers cover the whole grid and are passed to the root page's dialog
 * helpers.
 */
using DalroNo;
using NordaLia;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace ValsaTo
{
    public class TransferP2PPage : ContentPage
    {
        /// <summary>
        /// Re-entry guard shared by the button handlers and OnCreateStartP2PTransferNext; each of
        /// them returns at once while it is true and clears it when done.
        /// </summary>
        public bool isActive;
        public int selectedRec;
        public int IsStarted;
        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SourcePaymentView SrView;
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Source used for the transfer; VerifyRecCard reads its idsource, so it must be set before
        /// Next is pressed.
        /// </summary>
        public InputSourceItemClass pcurrsourceitem;

        /// <summary>
        /// Filled in the constructor by DoInputSourceWithoutPicker and handed to the source
        /// selection dialog.
        /// </summary>
        public ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        /// <summary>
        /// These fields carry data between the steps of VerifyRecCard and to the navigation
        /// handlers: vAmount, vHttpOk and vHttpError are set in OnCreateStartP2PTransferNext, and
        /// the rest come out of the backend calls.
        /// </summary>
        public string vDesc;
        public string vAmount;
        public string vMerchantId;
        public string vMerchantKey;
        public string vHttpOk;
        public string vHttpError;
        public string vHttpTransaction;
        public string vIdTransaction;
        public string vStatus;

        /// <summary>
        /// Set once a return address is met, so later navigation events of the transaction view are
        /// ignored; VerifyRecCardOk clears it before loading a new transaction page.
        /// </summary>
        public bool vIsNavigateActive=false;
        /// <summary>
        /// Creates the popup content views and puts them into the popup container, except the
        /// after-push wait view, which goes into the separate wait layer. It is called at the end
        /// of the constructor, and SlPopExt and SlShadExt then expose the popup and shadow
        /// containers.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            SrView = new SourcePaymentView();

        // добавление доп. панелей на всплывающие окна
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);  
            SlPopupPage.Children.Add(MenuView);
            SlPopupWaitPage.Children.Add(WpViewAfter);
            SlPopupPage.Children.Add(SrView);        

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// Back action for the header arrow and the Cancel button, undoing one level per press. A
        /// visible receipt web view is hidden first, then an open popup is cleared, and only
        /// otherwise is the page removed from navigation. While vIsNavigateActive is true the popup
        /// branch is skipped, so Back removes the page even while the final message is open.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            if (CentralCreateP2PWebKvit.IsVisible)
            {
                CentralCreateP2PWebKvit.IsVisible = false;
                return;
            }


            if (SlPopupPage.IsVisible && !vIsNavigateActive)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
            }
            else
            {
                isActive = true;
                {
                    Navigation.RemovePage(this);
                };
            }
            isActive = false;

        }

        /// <summary>
        /// Opens the main menu in this page's popup layers under the same re-entry guard.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        // Format with spaces
        private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text raises TextChanged again; the inequality check ends that loop once the
            // text already equals its formatted form.
            var NewText = (Entry)sender;
            string Newvalue = CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (NewText.Text != Newvalue)
            {
                NewText.Text = Newvalue;
            }
        }
        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                // SetSelectedData is passed as the dialog callback; any exception is swallowed, so
                // isActive is still reset below.
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, new DialogCallbackFunc(SetSelectedData), SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            isActive = false;
        }
        /// <summary>
        /// Clears the dialog selection and then calls SetSelectedData, which returns on the null
        /// selection, so the source already in pcurrsourceitem and on screen stays as it was.
        /// </summary>
        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            App.RootPg.DialogModalSourceItemSelected = null;
            isActive = false;
            SetSelectedData();
        }

        /// <summary>
        /// Copies the dialog's chosen source into pcurrsourceitem and shows it; nothing changes
        /// when no item was chosen.
        /// </summary>
        public void SetSelectedData()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                return;
            }
            pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;
            // Setting BindingContext to null first forces the bindings to refresh even when the
            // same object is chosen again.
            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
            StackLayoutCurrentSource.IsVisible = true;
        }



        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Main grid; row 0 holds the navigation panel and row 2 the central panels that replace
        /// one another.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,1,90*", "*");


        /// <summary>
        /// Three panels share grid row 2, and only one is meant to be shown at a time: the input
        /// form, the transaction web page and the receipt web page.
        /// </summary>
        StackLayout CentralCreateP2PTransfer;
        StackLayout CentralCreateP2PWeb;
        WebView webP2P = new WebView() { VerticalOptions = LayoutOptions.FillAndExpand };

        StackLayout CentralCreateP2PWebKvit;
        WebView webP2PKvit = new WebView() { VerticalOptions = LayoutOptions.FillAndExpand };


        StackLayout SlSourceData;
        StackLayout SlFirterSource;
        StackLayout sHeaderSelectted; // Выбранный источник
        Label sHeaderSourceType;
        Label sHeaderSelectNow;
        Label sHeaderIcon;
        Label sHeaderIconClose;
        StackLayout StackLayoutCurrentSource;
        Label CurrentSourceIcon;
        Label CurrentSourceNumber;
        Label CurrentSourceRest;
        Label CurrentSourceCurrency;
        Label CurrentSourceName;

        StackLayout slAmount;
        Entry entAmount;
        StandartButtonBottomNext stBottomPanel;

        /// <summary>
        /// Overlay layers that span all grid rows; they are added to the grid last, so they draw
        /// above the panels.
        /// </summary>
        StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();


        public TransferP2PPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children = 
                {
                    StSlEmptyHaeder,
                    StGrMain
                }
            };

            // OnButRetClicked serves both the header back arrow and the bottom Cancel button.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("*HdrTransferP2p"), OnButRetClicked);
            StGrMain.Children.Add(StSlNavigatePanel, 0,0);
            SlSourceData = new StandartItemSource("SourceFilterRec", out sHeaderSourceType, out sHeaderSelectNow,
                                     out sHeaderIcon, out sHeaderIconClose, 
                                     out SlFirterSource, out sHeaderSelectted,
                                     out CurrentSourceIcon, out CurrentSourceNumber, 
                                     out CurrentSourceRest, out  CurrentSourceCurrency, out CurrentSourceName,
                                     out StackLayoutCurrentSource,
                                     OnButSelectSourceClicked, OnButCancelSourceClicked);

            // Both the keyboard's completion and the Next button run OnCreateStartP2PTransferNext.
            entAmount = CreatorClass.CreatorEntry(new ExtendedEntry(), "HFE,HTS", "Numeric", "100", "PaymentAmountInput",
                                null, InputSummaTextChanged, OnCreateStartP2PTransferNext);

            slAmount = CreatorClass.CreatorStack(new StackLayout
                                                    {
                                                        Spacing = 0,
                                                        Margin = 0,
                                                        Padding = new Thickness(10, 0, 10, 0),
                                                        Children =
                                                        {
                                                            CreatorClass.CreatorLabel(new Label { Padding = 0, Margin = 0 },
                                                                "HTS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmount"),
                                                            entAmount,
                                                            CreatorClass.CreatorEntryLine(new BoxView())
                                                        }
                                                    },
                                                    "HFE");
                            
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked, 
                                                        "exec", "*Next", OnCreateStartP2PTransferNext);
            stBottomPanel.setStylePanel("finish");

            CentralCreateP2PTransfer = CreatorClass.CreatorStack(new StackLayout
                                                                    {
                                                                        Padding = new Thickness(0, 0, 0, 0),
                                                                        Margin = 0,
                                                                        Spacing = 0,
                                                                        Children =
                                                                        {
                                                                            CreatorClass.CreatorStack(new StackLayout
                                                                                {
                                                                                    Margin = new Thickness(10, 0, 10, 0),
                                                                                    Padding = 0,
                                                                                    Spacing = 0,
                                                                                    Children =
                                                                                    {
                                                                                        CreatorClass.CreatorStack(new StackLayout
                                                                                                                    { HeightRequest = 10 },
                                                                                                                    "HFE"),
                                                                                        SlSourceData,
                                                                                        CreatorClass.CreatorStack(new StackLayout
                                                                                                                    { HeightRequest = 20 },
                                                                                                                    "HFE"),
                                                                                        slAmount
                                                                                    }
                                                                                },
                                                                                "HFE,VFE"),
                                                                            stBottomPanel
                                                                        }
                                                                    },
                    "HFE,VFE",
                    "ListInto_Background");

            // The transaction view's handlers drive the return-address logic; the receipt view's
            // handlers only toggle the wait layer.
            webP2P.Navigated += OnNavigateFinish;
            webP2P.Navigating += OnBeforeNavigate;
            CentralCreateP2PWeb = CreatorClass.CreatorStack(new StackLayout { IsVisible = false, Children = { webP2P } },
                    "HFE,VFE",
                    "ListInto_Background");

            webP2PKvit.Navigated += OnNavigateFinishKvit;
            webP2PKvit.Navigating += OnBeforeNavigateKvit;
            CentralCreateP2PWebKvit = CreatorClass.CreatorStack(new StackLayout { IsVisible = false, Children = { webP2PKvit } },
                    "HFE,VFE",
                    "ListInto_Background");


            // The overlays are added after the panels and span all three rows, so they are drawn
            // over everything else, with the wait layer lowest and the popup layer on top.
            StGrMain.Children.Add(CentralCreateP2PTransfer, 0, 2);
            StGrMain.Children.Add(CentralCreateP2PWeb, 0, 2);
            StGrMain.Children.Add(CentralCreateP2PWebKvit, 0, 2);
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);                            
            Grid.SetRowSpan(SlPopupWaitPage, 3);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);                            
            Grid.SetRowSpan(SlPopupShadowPage, 3);
            StGrMain.Children.Add(SlPopupPage, 0, 0);        
            Grid.SetRowSpan(SlPopupPage, 3);
                     

        // Данные источников списания
            string pIdCurrencyReceipt="";
            string pNationalCurrencyReceipt=""; 
            string pCurrencyReceipt="";            

        // Данные источников списания
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "3", out pIdCurrencyReceipt, out pNationalCurrencyReceipt, out pCurrencyReceipt,
                                                                "980", "card");

 
            // The default source is the first item in the list. The loop below replaces it with
            // the item whose idsource matches the root page's current source, and the last match
            // wins. With an empty list pcurrsourceitem stays null and nothing is bound.
            if (inputSourceItemCollection.Count>0)
            {
                pcurrsourceitem = inputSourceItemCollection[0];
            }
            for (int i = 0; i < inputSourceItemCollection.Count; i++)
            {
                if ((App.RootPg.GetCurrentItemSource() != null) 
                        && (inputSourceItemCollection[i].idsource == App.RootPg.GetCurrentItemSource().idsource))
                {
                    pcurrsourceitem=inputSourceItemCollection[i];
                }
            }
            if (pcurrsourceitem != null)
            {          
                StackLayoutCurrentSource.BindingContext = null;
                StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
            }

            // The amount starts at zero, which Next rejects until the user enters a larger value.
            entAmount.Text = "0";

            // SetPopupData needs the popup layers that were created in field initializers and
            // added to the grid above.
            SetPopupData();

        }

        // начало описания вариантов перевода P2P
        private async void StartCreateP2PTransferStar()
        {

            // The request chain is VerifyRecCard, run through showWaitAsync2 with VerifyRecCardOk
            // as its second argument and this page's popup layers for the wait display.
            string vResult="";

            // запрос + ожидание
            await App.RootPg.showWaitAsync2(VerifyRecCard, VerifyRecCardOk, null, SlPopupPage, SlPopupShadowPage);

            // выход
            App.RootPg.SetRequestResult(vResult);
            if (vResult == "OK")
            {
                App.RootPg.showAppMessage2(PrgConstants.MessageInfomation, LocalesClass.GetMessage("DepositExtendLongOnOk"), "", LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            };

        }
    
        /// <summary>
        /// Four backend steps run in order. It verifies the card source and gets the description,
        /// gets the merchant id and key, creates the transaction from the merchant data, amount,
        /// description and both return addresses, then registers the payment page for the source.
        /// Each status goes to SetRequestResult, and the first one not equal to "OK" stops the
        /// chain with its message and field text set as the wait page error, so no later step runs
        /// on values from a failed step.
        /// </summary>
        private void VerifyRecCard()
        {
            string pDmndErr;
            string pMesErr;
            string pFldErr;
            PaymentSelectClass.PaymentCardP2PVerify(pcurrsourceitem.idsource, out pDmndErr, out pMesErr, out pFldErr, out vDesc);
            App.RootPg.SetRequestResult(pDmndErr);
            if (pDmndErr != "OK")
            {
                App.RootPg.SetWaitPageError(pMesErr + pFldErr);
                return;
            }
            PaymentSelectClass.PaymentCardP2PGetMerchant(out pDmndErr, out pMesErr, out pFldErr, out vMerchantId, out vMerchantKey);
            App.RootPg.SetRequestResult(pDmndErr);
            if (pDmndErr != "OK")
            {
                App.RootPg.SetWaitPageError(pMesErr + pFldErr);
                return;
            }
            // vHttpTransaction from this call is the address that VerifyRecCardOk loads.
            PaymentSelectClass.PaymentCardP2PCreateTransaction(vMerchantId, vMerchantKey, vAmount, vDesc, vHttpOk, vHttpError,
                                                                out pDmndErr,  out pMesErr, out pFldErr, out vIdTransaction, out vStatus, out vHttpTransaction);
            App.RootPg.SetRequestResult(pDmndErr);
            if (pDmndErr != "OK")
            {
                App.RootPg.SetWaitPageError(pMesErr + pFldErr);
                return;
            }
            PaymentSelectClass.PaymentCardP2PCreateUrlPage(pcurrsourceitem.idsource, vAmount, vDesc, vIdTransaction, vStatus,
                                                            out pDmndErr,  out pMesErr, out pFldErr);
            App.RootPg.SetRequestResult(pDmndErr);
            if (pDmndErr != "OK")
            {
                App.RootPg.SetWaitPageError(pMesErr + pFldErr);
                return;
            }
        }

        /// <summary>
        /// Clears vIsNavigateActive so the navigation handlers react to the new page, then loads
        /// the transaction address and shows the web panel in the form's row.
        /// </summary>
        public void VerifyRecCardOk()
        {
            vIsNavigateActive = false;
            webP2P.Source = vHttpTransaction;
            CentralCreateP2PWeb.IsVisible = true;
        }


        private async void OnCreateStartP2PTransferNext(object sender, System.EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;


            // The converted value is divided by 100 with integer division: 99 gives 0 and is
            // rejected, while 150 gives 1 and passes. The check stops the flow before any backend
            // call.
            if (Convert.ToInt64(Convert.ToDecimal(CommUtilsClass.StrToMoneyIntStr(entAmount.Text))) / 100 <= 0)
            {
                App.RootPg.showAppMessage2(PrgConstants.MessageError, LocalesClass.GetMessage("TransferCurrencyError3"),
                                        LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"),
                                            "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // vAmount keeps the string returned by StrToMoneyIntStr, the same value checked above.
            vAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text);
            if (vAmount == "") vAmount = "0";

            // Return addresses that the navigation handlers compare against; IsReturnAddress
            // matches them only by scheme, host, port and path.
            vHttpOk = "https://www.payments-site.example/ru/licenziya-i-razresheniya/";
            vHttpError = " https://www.payments-site.example/ru/db-rynsrbyberye-rnsbye-vrywr5ey-n-wesbry5bevyhrwe-45-yu/";

            StartCreateP2PTransferStar();

            // Optional pause from configuration after a push; then the guard is cleared and the
            // root page may return to login if the session has ended.
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);


            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
            return;
        }

        /// <summary>
        /// Runs for each navigation of the transaction view, and the error address is checked
        /// before the success address. Both cancel the load, set vIsNavigateActive and hide the web
        /// panel. Error shows the form again, while success shows a message whose OK closes the
        /// page. e.Cancel is set before any await, because only the synchronous part of an async
        /// void handler affects the event.
        /// </summary>
        private async void OnBeforeNavigate(object sender, WebNavigatingEventArgs e)
        {
            if (vIsNavigateActive) return;
            var url = e.Url.ToString();
            if (IsReturnAddress(url, vHttpError))
            {
                vIsNavigateActive = true;
                e.Cancel = true;
                CentralCreateP2PWeb.IsVisible = false;
                CentralCreateP2PTransfer.IsVisible = true;
            }
            else if (IsReturnAddress(url, vHttpOk))
            {
                vIsNavigateActive = true;
                e.Cancel = true;
                CentralCreateP2PWeb.IsVisible = false;
                App.RootPg.showAppMessage2(PrgConstants.MessageInfomation, LocalesClass.GetMessage("TransferP2PFinish"),
                                        "", LocalesClass.GetMessage("OK"), "", new DialogCallbackFunc(ClosePage), 
                                            SlPopupPage, SlPopupShadowPage);
            }
            else if (url.IndexOf("/invoice/") >= 0)
            {
                // Any address containing "/invoice/" opens in the system browser instead of the
                // embedded view.
                e.Cancel = true;
                await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            else
            {
                // Other loads show the wait layer, and OnNavigateFinish hides it when the load
                // completes.
                ShowStaticWaitPage();
                await Task.Delay(300);

            }

        }

        /// <summary>
        /// Matches when scheme, host and port are equal and the paths are equal after trailing
        /// slashes are removed; query and fragment are ignored. Scheme and host compare
        /// case-insensitively, the path case-sensitively. For example, path "/a/b/" with "?x=1"
        /// matches "/a/b", but "/A/b" does not. Empty, blank or non-absolute input gives false.
        /// </summary>
        private static bool IsReturnAddress(string url, string returnUrl)
        {
            if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(returnUrl)) return false;
            Uri target;
            Uri expected;
            // Trimming both strings lets an address with surrounding spaces still parse.
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out target)
                || !Uri.TryCreate(returnUrl.Trim(), UriKind.Absolute, out expected))
            {
                return false;
            }
            return string.Equals(target.Scheme, expected.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(target.Host, expected.Host, StringComparison.OrdinalIgnoreCase)
                && target.Port == expected.Port
                && string.Equals(target.AbsolutePath.TrimEnd('/'), expected.AbsolutePath.TrimEnd('/'), StringComparison.Ordinal);
        }

        private async void OnNavigateFinish(object sender, WebNavigatedEventArgs args)
        {
            // After a return address is handled, finish events no longer touch the wait layer.
            if (vIsNavigateActive) return;
            ClearStaticWaitPage();
            await Task.Delay(300);
        }

        /// <summary>
        /// The receipt view's handlers toggle the wait layer on every load without checking
        /// vIsNavigateActive.
        /// </summary>
        private async void OnBeforeNavigateKvit(object sender, WebNavigatingEventArgs e)
        {
            ShowStaticWaitPage();
            await Task.Delay(300);
        }

        private async void OnNavigateFinishKvit(object sender, WebNavigatedEventArgs args)
        {
            ClearStaticWaitPage();
            await Task.Delay(300);
        }



        /// <summary>
        /// Callback of the success message shown in OnBeforeNavigate.
        /// </summary>
        private void ClosePage()
        {
            // окончательное закрытие окна
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// The wait layer spans all rows and sits above the web panels, so it covers the page while
        /// it is visible.
        /// </summary>
        public void ShowStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = true;
        }


        public void ClearStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = false;
        }


    }
}
