/*
 * Serves as the app's navigation root and as a hub of shared state: session and device strings,
 * the selected payment source, a text log and a few flags. It also drives every popup and wait
 * overlay. Each popup method works on a pair of StackLayouts, a popup and a shadow.
 * clearStackPopup hides the known child views by their runtime type name, one view is then filled
 * in and made visible, and the pair is handed to App.SetPopupStack. The wait methods clear App's
 * result and message fields, show a WaitPageView, run a callback on a background thread, then hide
 * the overlay and react to what the callback left in App.requestresult, App.errortext and
 * App.successtext. SetMenuActionItem builds pages through these wait methods and falls back to
 * ReturnToLoginPageIfSessionEnded on errors, while PreStartLogout and StartLogout end the session
 * and swap StartPage for the login page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalroNo;

namespace ValsaTo
{
    /// <summary>
    /// A NavigationPage subclass whose public fields are read and written by other pages through
    /// App.RootPg, so most state here is shared and not owned by any one screen.
    /// </summary>
    public class RootPage : NavigationPage
    {
        public int DialogModalResult = -1;
        public InputSourceItemClass DialogModalSourceItemSelected;
        /// <summary>
        /// Created non-null at construction, so readers can add to or enumerate it without a null
        /// check.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<SprCardBinClass> sprBinCard = new System.Collections.ObjectModel.ObservableCollection<SprCardBinClass>();
        /// <summary>
        /// Text log built by addPtococolApp, one newline-terminated record per call, and reset to
        /// empty by clearPtococolApp.
        /// </summary>
        public string oPtococolApp = "";
        public int DialogModalItemIndex = -1;
        /// <summary>
        /// Theme as a string, "0" by default; loadMainTheme overwrites it and falls back to "0"
        /// when no stored value exists.
        /// </summary>
        public string MainThemeApp = "0";

        public string SkUserName = "";
        public string SkPassword = "";
        public string SkTouchId = "";

        public string SkTypeAuth = "0";
        public string SkPincode = "";
        public string SkTheme = "0";
        public string SkClientId = "";
        public string SkTicket = "";
        public string SkTimeValue = "";
        public string SkLookPassword = "0";
        public string SkNotAskSMS = "";
        public string SkPerCamera = "";
        public string SkPerGeo = "";
        public string SkPerContact = "";
        public string SkPerStorage = "";
        public string SkPerFlashLight = "";
        public string SkEmail = "";
        public string SkCard = "";

        public string DevName = "";
        public string DevPlatform = "";
        public string DevVersionOS = "";
        public string DevVersionApp = "";

        public string ResultClientError = "";
        public string ResultInternalError = "";
        public string ResultOperation = "";
        /// <summary>
        /// The payment source that pages start with: set by SetCurrentItemSource, nulled by
        /// ClearCurrentItemSource, and null whenever nothing has been chosen.
        /// </summary>
        InputSourceItemClass SelectedSource;
        public string QRResult;
        public bool FoundMessages = false;
        public bool DemoClient = false;
        public Boolean IsAnimation = false;
        public Boolean IsWaitAfterPush = false;

        public StackLayout _slPop, _slShad;

        /// <summary>
        /// Puts no page on the stack; CreateStartNavigationPage must be called afterwards so that
        /// LoginPg becomes the first page.
        /// </summary>
        public RootPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            this.BackgroundColor = Color.FromHex("#0091d3");

        }

        /// <summary>
        /// Only stores the three strings in fields of this page; it does not touch App.errortext or
        /// App.requestresult, which the wait methods read.
        /// </summary>
        public void SetResultOperation(string vResultOperation, string vClientError, string vInternalError)
        {
            ResultOperation = vResultOperation;
            ResultClientError = vClientError;
            ResultInternalError = vInternalError;
        }

        /// <summary>
        /// Picks SelectedSource from App.StartPg.inputSourceItemCollection. The default is entry 0.
        /// Mode 0 targets the idsource equal to the first card's id, mode 1 targets the card
        /// selected on StartPage, and any other mode keeps entry 0. For example, with sources A
        /// (idsource "7") and B (idsource "9") and a first card id of "9", mode 0 selects B; with a
        /// card id of "5" nothing matches and A stays selected. With an empty collection
        /// SelectedSource is not assigned at all and keeps its earlier value.
        /// </summary>
        public void SetCurrentItemSource(int vTypeSelect)
        {
            // Starts null, so with no sources the loop below never runs and this value is never
            // compared.
            string tmpIdCurrentSource = null;
            if (App.StartPg.inputSourceItemCollection.Count > 0)
            {
                tmpIdCurrentSource = App.StartPg.inputSourceItemCollection[0].idsource;
                SelectedSource = App.StartPg.inputSourceItemCollection[0];
            }

            switch (vTypeSelect)
            {
                case 0:
                    // With no cards the target stays the idsource of entry 0, so the loop below
                    // lands on entry 0.
                    if (Cards.Data.All.Cards.Count > 0)
                    {
                        tmpIdCurrentSource = Cards.Data.All.Cards[0].id;
                    }
                    break;
                case 1:
                    // A null selection leaves the target at entry 0's idsource, the same result as
                    // when no card is selected.
                    if (App.StartPg.cardItemSelected != null)
                    {
                        tmpIdCurrentSource = App.StartPg.cardItemSelected.id;
                    }
                    break;
            }


            // Linear search that stops at the first equal idsource, so with duplicate ids the
            // earliest entry wins.
            for (int i = 0; i < App.StartPg.inputSourceItemCollection.Count; i++)
            {
                if (App.StartPg.inputSourceItemCollection[i].idsource == tmpIdCurrentSource)
                {
                    SelectedSource = App.StartPg.inputSourceItemCollection[i];
                    break;
                }
            }

        }

        /// <summary>
        /// May return null after ClearCurrentItemSource or before any selection; the payment
        /// branches of SetMenuActionItem check for that before reading currency.
        /// </summary>
        public InputSourceItemClass GetCurrentItemSource()
        {
            return SelectedSource;
        }

        public void ClearCurrentItemSource()
        {
            SelectedSource = null;
        }
        /// <summary>
        /// The push is started but not awaited, so this returns before LoginPg is on the stack.
        /// </summary>
        public void CreateStartNavigationPage()
        {
            _ = Navigation.PushAsync(App.LoginPg);
        }

        /// <summary>
        /// Resetting requestresult to "" means showWaitAsync2 takes its error branch unless the
        /// background callback sets "OK". The header goes back to the localized "ERROR" text, so a
        /// custom header from an earlier call does not carry over.
        /// </summary>
        public void ClearWaitPageError()
        {
            App.requestresult = "";
            App.errortext = "";
            App.errorheader = LocalesClass.GetMessage("ERROR");
        }

        /// <summary>
        /// The success header is reset to the localized "SuccessResult" text for the same reason.
        /// </summary>
        public void ClearWaitPageSuccess()
        {
            App.successtext = "";
            App.successheader = LocalesClass.GetMessage("SuccessResult");
        }

        /// <summary>
        /// Any non-empty text makes the wait methods show the error dialog, and it makes
        /// SetMenuActionItem skip pushing the page it just built.
        /// </summary>
        public void SetWaitPageError(string err)
        {

            App.errortext = err;

        }

        /// <summary>
        /// Only the exact string "OK" selects the success branch of showWaitAsync2; StartLogout
        /// sets it on completion.
        /// </summary>
        public void SetRequestResult(string res)
        {
            App.requestresult = res;
        }

        public string GetRequestResult()
        {
            return (App.requestresult);
        }

        /// <summary>
        /// Any non-empty text makes showWaitAsync2 and mainTask show a message dialog after the
        /// work finishes.
        /// </summary>
        public void SetWaitPageSuccess(string text)
        {

            App.successtext = text;

        }

        /// <summary>
        /// Runs callBackFunc off the UI thread behind the wait overlay in slPopup, then picks
        /// successFunc when App.requestresult is "OK" and errorFunc otherwise. After that it shows
        /// an error dialog and then a success dialog for whichever App texts are set. Both texts
        /// are cleared first, so the dialogs reflect only this run. slPopup is expected to hold a
        /// WaitPageView.
        /// </summary>
        public async System.Threading.Tasks.Task showWaitAsync2(WaitCallbackFunc callBackFunc, WaitCallbackFunc successFunc, WaitCallbackFunc errorFunc, StackLayout slPopup, StackLayout slShadow)
        {
            ClearWaitPageError();
            ClearWaitPageSuccess();
            // Hides every other popup view and the shadow first, so the wait overlay is the only
            // view showing.
            clearStackPopup(slPopup, slShadow);

            WaitPageView tmpWp = null;
            // Every WaitPageView child is hidden while scanning, and the last one found is the one
            // used.
            foreach (View my in slPopup.Children)
            {

                if (my.GetType().Name == "WaitPageView")
                {
                    tmpWp = (WaitPageView)my;
                    my.IsVisible = false;
                    tmpWp.HorizontalOptions = LayoutOptions.FillAndExpand;
                    tmpWp.VerticalOptions = LayoutOptions.FillAndExpand;
                }
            }
            tmpWp.IsVisible = true;
            tmpWp.SetIndicator(true);
            slShadow.IsVisible = true;
            slPopup.IsVisible = true;

            // The callback runs on the thread pool. It must report back only through the App
            // fields, such as requestresult and errortext, because Xamarin.Forms views have to be
            // changed on the UI thread.
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Background work
                callBackFunc();
            });

            // After the await, execution continues on the caller's context, which is normally the
            // UI thread, so the views can be hidden here.
            tmpWp.SetIndicator(false);
            slPopup.IsVisible = false;
            slShadow.IsVisible = false;


            // The comparison is exact and case-sensitive, so "ok" or "OK " count as failure.
            if (App.requestresult == "OK")
            {
                if (successFunc != null)
                {
                    successFunc();
                }
            }
            else
            {
                if (errorFunc != null)
                {
                    errorFunc();
                }
            }

            // The dialogs are checked after the callbacks, so a successFunc or errorFunc that sets
            // errortext or successtext still gets its message shown.
            if (App.errortext != "")
            {
                App.RootPg.showAppMessage2(1, App.errortext, App.errorheader, LocalesClass.GetMessage("OK"), "", null, slPopup, slShadow);

            }

            // When both texts are set, this second showAppMessage2 call clears the stack first, so
            // the success message replaces the error dialog on screen.
            if (App.successtext != "")
            {
                App.RootPg.showAppMessage2(0, App.successtext, App.successheader, DalroNo.LocalesClass.GetMessage("OK"), "", null, slPopup, slShadow);
            }

        }


        /// <summary>
        /// Same overlay and dialog flow as showWaitAsync2, but with no success or error callbacks
        /// and with no failure when slPopup holds no WaitPageView. App.requestresult is reset but
        /// never read here.
        /// </summary>
        public async System.Threading.Tasks.Task mainTask(WaitCallbackFunc callBackFunc, StackLayout slPopup, StackLayout slShadow)
        {
            ClearWaitPageError();
            ClearWaitPageSuccess();
            clearStackPopup(slPopup, slShadow);

            WaitPageView tmpWp = null;
            foreach (View my in slPopup.Children)
            {

                if (my.GetType().Name == "WaitPageView")
                {
                    tmpWp = (WaitPageView)my;
                    my.IsVisible = false;
                    tmpWp.HorizontalOptions = LayoutOptions.FillAndExpand;
                    tmpWp.VerticalOptions = LayoutOptions.FillAndExpand;
                }
            }

            // A missing WaitPageView is allowed here; only the shadow and the empty popup are
            // shown while the work runs.
            if (tmpWp is null == false)
            {
                tmpWp.SetIndicator(true);
            }
            slShadow.IsVisible = true;
            slPopup.IsVisible = true;

            await System.Threading.Tasks.Task.Run(() =>
            {
                // Background work
                callBackFunc();
            });

            // The layouts are hidden before the indicator is stopped, so the user never sees the
            // indicator change state.
            slPopup.IsVisible = false;
            slShadow.IsVisible = false;
            if (tmpWp is null == false)
            {
                tmpWp.SetIndicator(false);
            }

            if (App.errortext != "")
            {
                App.RootPg.showAppMessage2(1, App.errortext, App.errorheader, LocalesClass.GetMessage("OK"), "", null, slPopup, slShadow);

            }

            if (App.successtext != "")
            {
                App.RootPg.showAppMessage2(0, App.successtext, App.successheader, DalroNo.LocalesClass.GetMessage("OK"), "", null, slPopup, slShadow);
            }

        }

        /// <summary>
        /// Runs the work behind the overlay and shows no dialog afterwards; the caller must read
        /// App.errortext or App.successtext itself to react to the outcome.
        /// </summary>
        public async System.Threading.Tasks.Task showWaitNoMessage(WaitCallbackFunc callBackFunc, StackLayout slPopup, StackLayout slShadow)
        {
            ClearWaitPageError();
            ClearWaitPageSuccess();
            clearStackPopup(slPopup, slShadow);

            WaitPageView tmpWp = null;
            foreach (View my in slPopup.Children)
            {

                if (my.GetType().Name == "WaitPageView")
                {
                    tmpWp = (WaitPageView)my;
                    my.IsVisible = false;
                    tmpWp.HorizontalOptions = LayoutOptions.FillAndExpand;
                    tmpWp.VerticalOptions = LayoutOptions.FillAndExpand;
                }
            }
            if (tmpWp is null == false)
            {
                tmpWp.SetIndicator(true);
            }
            slShadow.IsVisible = true;
            slPopup.IsVisible = true;

            await System.Threading.Tasks.Task.Run(() =>
            {
                // Background work
                callBackFunc();
            });

            slPopup.IsVisible = false;
            slShadow.IsVisible = false;
            if (tmpWp is null == false)
            {
                tmpWp.SetIndicator(false);
            }

        }


        /// <summary>
        /// Runs the work behind the overlay and, instead of showing dialogs, calls
        /// InternalExecFuncErr when App.errortext is set and InternalExecFuncOk when
        /// App.successtext is set. Both run, error first, if both texts are set, and neither runs
        /// if both are empty. App.requestresult plays no part here.
        /// </summary>
        public async System.Threading.Tasks.Task showWaitSuccess(WaitCallbackFunc callBackFunc, WaitCallbackFunc InternalExecFuncOk, WaitCallbackFunc InternalExecFuncErr, StackLayout slPopup, StackLayout slShadow)
        {
            ClearWaitPageError();
            ClearWaitPageSuccess();
            clearStackPopup(slPopup, slShadow);

            WaitPageView tmpWp = null;
            foreach (View my in slPopup.Children)
            {

                if (my.GetType().Name == "WaitPageView")
                {
                    tmpWp = (WaitPageView)my;
                    my.IsVisible = false;
                    tmpWp.HorizontalOptions = LayoutOptions.FillAndExpand;
                    tmpWp.VerticalOptions = LayoutOptions.FillAndExpand;
                }
            }
            if (tmpWp is null == false)
            {
                tmpWp.SetIndicator(true);
            }
            slShadow.IsVisible = true;
            slPopup.IsVisible = true;

            await System.Threading.Tasks.Task.Run(() =>
            {
                // Background work
                callBackFunc();
            });

            slPopup.IsVisible = false;
            slShadow.IsVisible = false;

            if (tmpWp is null == false)
            {
                tmpWp.SetIndicator(false);
            }

            if (App.errortext != "")
            {
                if (InternalExecFuncErr != null)
                {
                    InternalExecFuncErr();
                }
            }
            if (App.successtext != "")
            {
                if (InternalExecFuncOk != null)
                {
                    InternalExecFuncOk();
                }
            }
        }

        /// <summary>
        /// Shows one dialog in slPopup: type 0 uses MessageInfoView, type 1 uses ErrorView, and
        /// type 2 uses RequestInfoView with a second escape button. InternalExecFunc goes to the
        /// view as its callback. Any other type, or a missing view, leaves an empty popup and
        /// shadow visible. slShadow may be null but slPopup may not.
        /// </summary>
        public void showAppMessage2(int vTypeMessage, string vText, string vUpperText, string vButtonText, string vButtonEscText, DialogCallbackFunc InternalExecFunc, StackLayout slPopup, StackLayout slShadow)
        {
            MessageInfoView tmpMessageView = null;
            ErrorView tmpErrorView = null;
            RequestInfoView tmpRequestView = null;

            // Clears first so that a dialog already open in this pair, such as the wait overlay or
            // an earlier message, is hidden before the new one appears.
            clearStackPopup(slPopup, slShadow);

            // If a type occurs more than once among the children, the last one found is the one
            // filled in.
            foreach (View my in slPopup.Children)
            {

                switch (my.GetType().Name)
                {
                    case "MessageInfoView":
                        tmpMessageView = (MessageInfoView)my;
                        break;
                    case "ErrorView":
                        tmpErrorView = (ErrorView)my;
                        break;
                    case "RequestInfoView":
                        tmpRequestView = (RequestInfoView)my;
                        break;
                }
            }

            switch (vTypeMessage)
            {
                case 0:
                    if (tmpMessageView != null)
                    {
                        tmpMessageView.SetLocaleParam(vText, vUpperText, vButtonText, InternalExecFunc);
                        tmpMessageView.HorizontalOptions = LayoutOptions.FillAndExpand;
                        tmpMessageView.VerticalOptions = LayoutOptions.FillAndExpand;
                        tmpMessageView.IsVisible = true;
                    }
                    break;
                case 1:
                    if (tmpErrorView != null)
                    {
                        tmpErrorView.SetLocaleParam(vText, vUpperText, vButtonText, InternalExecFunc);
                        tmpErrorView.HorizontalOptions = LayoutOptions.FillAndExpand;
                        tmpErrorView.VerticalOptions = LayoutOptions.FillAndExpand;
                        tmpErrorView.IsVisible = true;
                    }
                    break;
                case 2:
                    if (tmpRequestView != null)
                    {
                        // Only the request view takes vButtonEscText; the other two types ignore
                        // it.
                        tmpRequestView.SetLocaleParam(vText, vUpperText, vButtonText, vButtonEscText, InternalExecFunc);
                        tmpRequestView.HorizontalOptions = LayoutOptions.FillAndExpand;
                        tmpRequestView.VerticalOptions = LayoutOptions.FillAndExpand;
                        tmpRequestView.IsVisible = true;
                    }
                    break;
            }
            if (slShadow != null)
            {
                slShadow.IsVisible = true;
            }

            slPopup.IsVisible = true;
            // Registers this pair with App so that later code working on App.slPopup and
            // App.slShadow, such as clearPopupPage, acts on this dialog.
            App.SetPopupStack(slPopup, slShadow);
        }

        /// <summary>
        /// Hides the children of slPopup whose runtime type name exactly matches one of the seven
        /// names below. A subclass of one of these views has its own type name and stays visible,
        /// and views of other types are left as they are. slPopup must not be null; slShadow may
        /// be.
        /// </summary>
        public void clearStackPopup(StackLayout slPopup, StackLayout slShadow)
        {
            foreach (View my in slPopup.Children)
            {

                switch (my.GetType().Name)
                {
                    case "MainMenuView":
                        {
                            MainMenuView tmpView = (MainMenuView)my;
                            tmpView.IsVisible = false;
                        }
                        break;
                    case "MessageInfoView":
                        {
                            MessageInfoView tmpView = (MessageInfoView)my;
                            tmpView.IsVisible = false;
                        }
                        break;
                    case "ErrorView":
                        {
                            ErrorView tmpView = (ErrorView)my;
                            tmpView.IsVisible = false;
                        }
                        break;
                    case "RequestInfoView":
                        {
                            RequestInfoView tmpView = (RequestInfoView)my;
                            tmpView.IsVisible = false;
                        }
                        break;
                    case "WaitPageView":
                        {
                            WaitPageView tmpView = (WaitPageView)my;
                            tmpView.IsVisible = false;
                        }
                        break;
                    case "SprSelectView":
                        {
                            SprSelectView tmpView = (SprSelectView)my;
                            tmpView.IsVisible = false;
                        }
                        break;
                    case "SourcePaymentView":
                        {
                            SourcePaymentView tmpView = (SourcePaymentView)my;
                            tmpView.IsVisible = false;
                        }
                        break;
                }
            }
            slPopup.IsVisible = false;
            if (slShadow != null)
            {
                slShadow.IsVisible = false;
            }

        }

        /// <summary>
        /// Opens the SourcePaymentView in slPopup, set up for vTypeSource, with InternalExecFunc as
        /// its result callback. It returns early, with nothing shown, when slPopup is null or holds
        /// no SourcePaymentView. In the second case the stack has already been cleared and App's
        /// error and success texts have already been reset.
        /// </summary>
        public void showSourcePaymentViewDialog(string vTypeSource, DialogCallbackFunc InternalExecFunc, StackLayout slPopup = null, StackLayout slShadow = null)
        {
            ClearWaitPageError();
            ClearWaitPageSuccess();

            if (slPopup == null)
            {
                return;
            }
            clearStackPopup(slPopup, slShadow);
            SourcePaymentView tmpView = null;
            foreach (View my in slPopup.Children)
            {
                if (my.GetType().Name == "SourcePaymentView")
                {
                    tmpView = (SourcePaymentView)my;
                    my.IsVisible = false;
                }
            }
            if (tmpView == null)
            {
                return;
            }

            // The view is set up before it is made visible, so the user never sees it with stale
            // parameters.
            tmpView.SetLocaleParam(vTypeSource, InternalExecFunc);
            tmpView.IsVisible = true;
            tmpView.HorizontalOptions = LayoutOptions.FillAndExpand;
            tmpView.VerticalOptions = LayoutOptions.FillAndExpand;
            slShadow.IsVisible = true;
            slPopup.IsVisible = true;
            App.SetPopupStack(slPopup, slShadow);
        }

        /// <summary>
        /// Same flow as showSourcePaymentViewDialog, but the view is filled from a caller-supplied
        /// collection of sources instead of a source type string.
        /// </summary>
        public void showSourcePaymentViewDialogExists(System.Collections.ObjectModel.ObservableCollection<InputSourceItemClass> inputSourceCollection, DialogCallbackFunc InternalExecFunc, StackLayout slPopup = null, StackLayout slShadow = null)
        {
            ClearWaitPageError();
            ClearWaitPageSuccess();

            if (slPopup == null)
            {
                return;
            }
            clearStackPopup(slPopup, slShadow);
            SourcePaymentView tmpView = null;
            foreach (View my in slPopup.Children)
            {
                if (my.GetType().Name == "SourcePaymentView")
                {
                    tmpView = (SourcePaymentView)my;
                    my.IsVisible = false;
                }
            }
            if (tmpView == null)
            {
                return;
            }

            tmpView.SetLocaleParamExists(inputSourceCollection, InternalExecFunc);
            tmpView.IsVisible = true;
            tmpView.HorizontalOptions = LayoutOptions.FillAndExpand;
            tmpView.VerticalOptions = LayoutOptions.FillAndExpand;
            slShadow.IsVisible = true;
            slPopup.IsVisible = true;
            App.SetPopupStack(slPopup, slShadow);
        }

        /// <summary>
        /// Same flow as showSourcePaymentViewDialog, with a currency passed to the view as well as
        /// the source type.
        /// </summary>
        public void showSourcePaymentCurrencyViewDialog(string vTypeSource, string vCurrency, DialogCallbackFunc InternalExecFunc, StackLayout slPopup = null, StackLayout slShadow = null)
        {
            ClearWaitPageError();
            ClearWaitPageSuccess();

            if (slPopup == null)
            {
                return;
            }
            clearStackPopup(slPopup, slShadow);
            SourcePaymentView tmpView = null;
            foreach (View my in slPopup.Children)
            {
                if (my.GetType().Name == "SourcePaymentView")
                {
                    tmpView = (SourcePaymentView)my;
                    my.IsVisible = false;
                }
            }
            if (tmpView == null)
            {
                return;
            }

            tmpView.SetLocaleParamCurrency(vTypeSource, vCurrency, InternalExecFunc);
            tmpView.IsVisible = true;
            tmpView.HorizontalOptions = LayoutOptions.FillAndExpand;
            tmpView.VerticalOptions = LayoutOptions.FillAndExpand;
            slShadow.IsVisible = true;
            slPopup.IsVisible = true;
            App.SetPopupStack(slPopup, slShadow);
        }

        /// <summary>
        /// Hides whatever popup pair is currently held in App.slPopup and App.slShadow; it behaves
        /// the same as clearPopupPage.
        /// </summary>
        public void clearModalMessage()
        {
            clearStackPopup(App.slPopup, App.slShadow);
        }

        /// <summary>
        /// SetMenuActionItem calls this when the action does not come from a page, to close the
        /// menu or dialog that is still open.
        /// </summary>
        public void clearPopupPage()
        {

            clearStackPopup(App.slPopup, App.slShadow);

        }

        /// <summary>
        /// Opens the SprSelectView in slPopup with the given items, style and default data. A
        /// search text is applied only when FindText is non-null. It returns early when slPopup is
        /// null or holds no SprSelectView.
        /// </summary>
        public void showSprItemViewDialog(string vTypeSource, System.Collections.ObjectModel.ObservableCollection<SprItemClass> localSprItemCollection, DialogCallbackFunc InternalExecFunc, string HeaderText = null, string FindText = null, string StyleForm = null, string defdata = null, StackLayout slPopup = null, StackLayout slShadow = null)
        {

            ClearWaitPageError();
            ClearWaitPageSuccess();

            if (slPopup == null)
            {
                return;
            }
            clearStackPopup(slPopup, slShadow);
            SprSelectView tmpView = null;
            foreach (View my in slPopup.Children)
            {
                if (my.GetType().Name == "SprSelectView")
                {
                    tmpView = (SprSelectView)my;
                    my.IsVisible = false;
                }
            }
            if (tmpView == null)
            {
                return;
            }

            tmpView.SetLocaleParam(vTypeSource, localSprItemCollection, InternalExecFunc, StyleForm, defdata);
            if (FindText != null)
            {
                tmpView.SetFindText(FindText);
            }

            // Here the pair is registered with App before the view is made visible, whereas the
            // other show methods register it last.
            App.SetPopupStack(slPopup, slShadow);
            tmpView.IsVisible = true;
            tmpView.HorizontalOptions = LayoutOptions.FillAndExpand;
            tmpView.VerticalOptions = LayoutOptions.FillAndExpand;
            slShadow.IsVisible = true;
            slPopup.IsVisible = true;
        }

        /// <summary>
        /// Clears the pair and then makes every MainMenuView child visible, along with the shadow
        /// when one is given and the popup itself.
        /// </summary>
        public void setMenuPopupPage(StackLayout slPopup, StackLayout slShadow)
        {
            clearStackPopup(slPopup, slShadow);
            foreach (View my in slPopup.Children)
            {
                if (my.GetType().Name == "MainMenuView")
                {
                    MainMenuView tmpView = (MainMenuView)my;
                    tmpView.IsVisible = true;
                }
            }
            if (slShadow != null)
            {
                slShadow.IsVisible = true;
            }
            slPopup.IsVisible = true;
            App.SetPopupStack(slPopup, slShadow);
        }

        /// <summary>
        /// When App.errortext contains one of five session-ending markers, it resets navigation to
        /// the login page. The markers are the literal "access denied" and four localized messages.
        /// For example, "Request failed: access denied" triggers the reset, while a null or
        /// unrelated text returns without any change.
        /// </summary>
        public async System.Threading.Tasks.Task ReturnToLoginPageIfSessionEnded()
        {
            if (App.errortext == null)
            {
                return;
            }
            // IndexOf(string) is a case-sensitive, culture-sensitive search, so "Access Denied"
            // does not match the literal. The single | evaluates all five searches even after one
            // has matched.
            if (App.errortext.IndexOf("access denied") >= 0 | App.errortext.IndexOf(DalroNo.LocalesClass.GetMessage("ErrorAccessTicket")) >= 0 | App.errortext.IndexOf(DalroNo.LocalesClass.GetMessage("ErrorEmptyTicket")) >= 0
                | App.errortext.IndexOf(DalroNo.LocalesClass.GetMessage("ErrorAccessDenied")) >= 0
                | App.errortext.IndexOf(DalroNo.LocalesClass.GetMessage("ErrorAccessNewEnter")) >= 0
                )
            {

                // Pops to the root, waits 50 ms, and then pushes LoginPg with isActive set to
                // false before it appears.
                await Navigation.PopToRootAsync();
                await System.Threading.Tasks.Task.Delay(50);
                App.LoginPg.isActive = false;
                await Navigation.PushAsync(App.LoginPg);
                // StartPg is removed only after LoginPg has been pushed. App.StartPg is then
                // replaced by a new instance, so later code that goes through App.StartPg gets a
                // page with no loaded data.
                Navigation.RemovePage(App.StartPg);
                App.StartPg = new StartPage();
                await System.Threading.Tasks.Task.Delay(50);


            }

        }

        /// <summary>
        /// Runs a return code that another page sends to StartPage ("FromOtherPage") as the menu
        /// item of that name, the way StartPage's own menu buttons do.
        /// </summary>
        public void processReturnCode(string returnCode)
        {
            SetMenuActionItem(returnCode, true, true, null, null);
        }

        /// <summary>
        /// Routes a menu item name to its page. Each page is built behind a wait overlay, its
        /// loader runs on a background thread through showWaitAsync2, and the page is pushed only
        /// if App.errortext stays empty. Otherwise the error dialog is shown and ReturnToLoginPageIfSessionEnded
        /// decides whether the session has ended. An unknown itemName pushes nothing. Because this
        /// is async void, exceptions are not seen by the caller.
        /// </summary>
        public async void SetMenuActionItem(string itemName, bool fromPage = false, bool clearSourcePayment = true, StackLayout menuPop = null, StackLayout menuShad = null)
        {

            // By default, wait overlays and dialogs go to StartPage's own popup pair; menuPop and
            // menuShad can replace it below.
            StackLayout tmpSlPop = App.StartPg.SlPopExt;
            StackLayout tmpSlShad = App.StartPg.SlShadExt;
            // When the call comes from a page (fromPage true), the open popup is left as it is
            // rather than being cleared.
            if (fromPage == false)
            {
                App.RootPg.clearPopupPage();
            }
            // With more than 7 pages on the stack, for example 8, the stack is first popped back
            // to the root and StartPage's pair is kept even if menuPop or menuShad was given.
            // menuShad is still used as the branch's wait shade below.
            if (this.Navigation.NavigationStack.Count > 7)
            {
                App.SetPopupStack(tmpSlPop, tmpSlShad);
                await ReturnToStartPage();
            }
            else
            {
                if (menuPop != null)
                {
                    tmpSlPop = menuPop;
                }
                if (menuShad != null)
                {
                    tmpSlShad = menuShad;
                }
            }

            // The client address is cleared on every menu action, so no page inherits an address
            // chosen on another page. The error text is cleared too, so the checks below see only
            // errors from this call.
            App.ClearClientAddress();
            ClearWaitPageError();

            // When the source is kept, SetCurrentItemSource(1) chooses it from the card selected
            // on StartPage.
            if (clearSourcePayment)
            {
                ClearCurrentItemSource();
            }
            else
            {
                SetCurrentItemSource(1);
            }

            switch (itemName)
            {
                case "main":
                    // With only one page on the stack there is nothing to pop, so "main" does
                    // nothing.
                    if (this.Navigation.NavigationStack.Count > 1)
                    {
                        App.SetPopupStack(tmpSlPop, tmpSlShad);
                        await ReturnToStartPage();
                    }
                    break;
                // Shared pattern for page branches: a wait shade appears (StartPage's static wait
                // page, or menuShad when given), a 100 ms delay lets it draw, and the page is
                // built on the UI thread. The shade is then hidden, the page's loader runs in the
                // background through showWaitAsync2, and the page is pushed only when the loader
                // left no error text.
                case "cards":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageCards = new Cards.CardsPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageCards.DoLoad, pageCards.DoLoadOk, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            // The unpushed page is dropped, and the session check decides whether
                            // to go back to the login page.
                            pageCards = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageCards);
                        }
                        break;
                    }
                case "accounts":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageAccounts = new Cards.AccountsPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageAccounts.DoInitialize, null, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageAccounts = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageAccounts);
                        }
                        break;
                    }
                case "operations":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageWOperation = new OperationPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageWOperation.DoOperation, pageWOperation.DoOperationOk, null, tmpSlPop, tmpSlShad);
                        if (App.errortext != "")
                        {
                            pageWOperation = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWOperation);
                        }

                        break;
                    }
                case "payments":
                    {

                        // For this branch a source whose currency differs from
                        // ConfigClass.CurrencyNac is dropped, so the payment page starts with no
                        // source instead of one in another currency.
                        if (GetCurrentItemSource() != null)
                        {
                            if (GetCurrentItemSource().currency != ConfigClass.CurrencyNac)
                            {
                                ClearCurrentItemSource();
                            }
                        }

                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        PaymentAddressPage pageWPaymentType = new PaymentAddressPage();


                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageWPaymentType.DoAddressClientTo, pageWPaymentType.DoAddressClientToOk, null, tmpSlPop, tmpSlShad);
                        if (App.errortext != "")
                        {
                            pageWPaymentType = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWPaymentType);
                        }

                        break;
                    }
                case "paymentsold":
                    {

                        // Same currency check as "payments", applied before the older payment page
                        // is built.
                        if (GetCurrentItemSource() != null)
                        {
                            if (GetCurrentItemSource().currency != ConfigClass.CurrencyNac)
                            {
                                ClearCurrentItemSource();
                            }
                        }

                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        PaymentOldPage pagePaymentOnce = new PaymentOldPage();


                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pagePaymentOnce.DoPaymentOnce, null, null, tmpSlPop, tmpSlShad);
                        if (App.errortext != "")
                        {
                            pagePaymentOnce = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pagePaymentOnce);
                        }

                        break;
                    }
                case "mobile":
                    {
                        // Same currency check as "payments", applied before the mobile payment
                        // page is built.
                        if (GetCurrentItemSource() != null)
                        {
                            if (GetCurrentItemSource().currency != ConfigClass.CurrencyNac)
                            {
                                ClearCurrentItemSource();
                            }
                        }

                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        var pageCreateMobilePayment = new CreateMobilePaymentPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        // No loader runs for this page, so App.errortext holds whatever was left
                        // from earlier in this call.
                        if (App.errortext != "")
                        {
                            pageCreateMobilePayment = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageCreateMobilePayment);
                        }
                        break;
                    }
                case "transfer":
                    {

                        // A cleared source is replaced by the first card's source (mode 0). When
                        // clearSourcePayment is false, the source was already chosen by
                        // SetCurrentItemSource(1) above.
                        if (clearSourcePayment)
                        {
                            SetCurrentItemSource(0);
                        }

                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        var pageWTransfer = new TransferStartPage();

                        // The page receives the flag, so it can tell whether its source came from
                        // the first card or from the card selected on StartPage.
                        pageWTransfer.ClearSourcePayment = clearSourcePayment;

                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        // This branch has no loader and no error check, so the transfer page is
                        // always pushed.
                        await this.Navigation.PushAsync(pageWTransfer);
                        break;
                    }
                case "deposits":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageWDeposit = new DepositPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        await App.RootPg.showWaitAsync2(pageWDeposit.DoDeposit, pageWDeposit.DoDepositOk, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageWDeposit = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWDeposit);
                        }
                        break;
                    }
                case "credits":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageWCredit = new CreditPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageWCredit.DoCredit, pageWCredit.DoCreditOk, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageWCredit = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWCredit);
                        }

                        break;
                    }
                case "request":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        var pageWRequest = new RequestPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, tmpSlPop, tmpSlShad);
                        if (App.errortext != "")
                        {
                            pageWRequest = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWRequest);
                        }

                        break;
                    }
                case "discover":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        var pageWDiscover = new DiscoverPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageWDiscover.DoRequestLoad, null, null, tmpSlPop, tmpSlShad);
                        if (App.errortext != "")
                        {
                            pageWDiscover = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWDiscover);
                        }

                        break;
                    }
                case "schedule":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageWSchedule = new SchedulePage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        await App.RootPg.showWaitAsync2(pageWSchedule.DoScheduleTo, pageWSchedule.DoScheduleToOk, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageWSchedule = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWSchedule);
                        }
                        break;
                    }
                case "statistic":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        var pageWStatistic = new OperationStatisticPage();

                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageWStatistic.loadStartData, null, null, tmpSlPop, tmpSlShad);
                        if (App.errortext != "")
                        {
                            pageWStatistic = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWStatistic);
                        }
                        break;
                    }
                case "basket":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageWBasket = new BasketPage();

                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        await App.RootPg.showWaitAsync2(pageWBasket.DoBasketTo, pageWBasket.DoBasketToOk, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageWBasket = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWBasket);
                        }
                        break;
                    }
                case "debt":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageWDebt = new OperationDebtPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        await App.RootPg.showWaitAsync2(pageWDebt.DoOperDebtTo, pageWDebt.DoOperDebtToOk, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageWDebt = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWDebt);
                        }
                        break;
                    }
                case "division":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageWDivision = new DivisionPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        // Unlike the other branches, the overlay and any dialogs go to the
                        // division page's own popup pair, because that page is the one about to be
                        // shown.
                        await App.RootPg.showWaitAsync2(pageWDivision.DoDivision, pageWDivision.DoDivisionOk, null, pageWDivision.SlPopExt, pageWDivision.SlShadExt);
                        if (App.errortext != "")
                        {
                            pageWDivision = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWDivision);
                        }

                        break;
                    }
                case "bankomat":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        var pageWBankomat = new BankomatPage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        await App.RootPg.showWaitAsync2(pageWBankomat.DoBankomat, null, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageWBankomat = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWBankomat);
                        }
                        break;
                    }
                case "exit":
                    {
                        // Asks for confirmation with a request dialog whose callback is
                        // PreStartLogout, so logout starts only from the dialog's callback.
                        App.RootPg.showAppMessage2(2, DalroNo.LocalesClass.GetMessage("GoToExitAppRequest") + @" ?", DalroNo.LocalesClass.GetMessage("GoToExitAppHeader"), DalroNo.LocalesClass.GetMessage("sayYes"), DalroNo.LocalesClass.GetMessage("sayNo"), PreStartLogout, tmpSlPop, tmpSlShad);

                        // Returns at once, skipping the final hide below, so the question stays on
                        // screen.
                        return;
                    }
                case "message":
                    {

                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        ClientMessagePage pageWUserMessage = new ClientMessagePage();

                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        await App.RootPg.showWaitAsync2(pageWUserMessage.DoMessage, pageWUserMessage.DoMessageOk, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageWUserMessage = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWUserMessage);
                        }

                        break;
                    }
                case "tools":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        var pageWUserInfo = new UserInfoPage();

                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        await App.RootPg.showWaitAsync2(pageWUserInfo.DoCurrencyStart, pageWUserInfo.DoCurrencyStartOk, null, tmpSlPop, tmpSlShad);
                        if (App.errortext != "")
                        {
                            pageWUserInfo = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWUserInfo);
                        }

                        break;
                    }
                case "imagedoc":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);


                        var pageWCanera = new CameraPage();

                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        await App.RootPg.showWaitAsync2(pageWCanera.DoCamera, pageWCanera.DoCameraOk, null, tmpSlPop, tmpSlShad);

                        if (App.errortext != "")
                        {
                            pageWCanera = null;
                            // Waits 3 seconds before the session check, so the error dialog shown
                            // by showWaitAsync2 stays up that long before navigation may change.
                            await System.Threading.Tasks.Task.Delay(3000);
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {

                            await this.Navigation.PushAsync(pageWCanera);

                        }
                        break;
                    }
                case "transfercurrency":
                    {

                        // A source is chosen from the first card (mode 0) only when none is set
                        // yet, so a source kept from StartPage's selection stays.
                        if (GetCurrentItemSource() == null)
                        {
                            SetCurrentItemSource(0);
                        }

                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);

                        var pageWExchange = new CurrencyExchangePage();

                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        // No loader runs for this page, so the check sees only error text that was
                        // already there.
                        if (App.errortext != "")
                        {
                            pageWExchange = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWExchange);


                        }
                        break;
                    }
                case "safe":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        var pageWSafe = new SafePage();
                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }

                        await App.RootPg.showWaitAsync2(pageWSafe.DoSafe, pageWSafe.DoSafeOk, null, tmpSlPop, tmpSlShad);
                        if (App.errortext != "")
                        {
                            pageWSafe = null;
                            await App.RootPg.ReturnToLoginPageIfSessionEnded();
                        }
                        else
                        {
                            await this.Navigation.PushAsync(pageWSafe);
                        }

                        break;

                    }
                case "connect":
                    {
                        if (menuShad is null)
                        {
                            App.StartPg.ShowStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = true;
                        }
                        await System.Threading.Tasks.Task.Delay(100);
                        // Any exception from ShowContactCenter is swallowed, and no page is pushed
                        // for this item.
                        try
                        {
                            CommUtilsClass.ShowContactCenter(this);
                        }
                        catch { }

                        await System.Threading.Tasks.Task.Delay(100);

                        if (menuShad is null)
                        {
                            App.StartPg.ClearStaticWaitPage();
                        }
                        else
                        {
                            menuShad.IsVisible = false;
                        }
                        break;
                    }
            }


            // Whatever branch ran (but exit, whose question stays open), the popup last registered
            // through App.SetPopupStack is hidden at the end, unless the branch left an error: its
            // dialog stays open.
            if (App.errortext != "")
            {
                return;
            }
            // Each pair of the layouts is checked for null on its own, so a missing shadow does
            // not stop the popup from being hidden.
            if (App.slShadow != null)
            {
                App.slShadow.IsVisible = false;
            }
            if (App.slPopup != null)
            {
                App.slPopup.IsVisible = false;
            }

        }

        /// <summary>
        /// Clears all topic subscriptions and then subscribes to "general", plus "client_" followed
        /// by ConfigClass.clientid when that id is non-empty. For example, clientid "42" gives the
        /// topics "general" and "client_42", and an empty id gives only "general".
        /// </summary>
        public void subscribePushMessage()
        {
            string clientId = ConfigClass.clientid;
            // Unsubscribing first means a previous client's topic does not stay active after a
            // login with another id.
            unSubscribePushMessage();

            if (!String.IsNullOrEmpty(clientId))
            {
                DependencyService.Get<IFCM>().Subscribe(new String[] { @"general", @"client_" + clientId });
            }
            else
            {
                DependencyService.Get<IFCM>().Subscribe(new String[] { @"general" });
            }

            var message = DependencyService.Get<IFCM>().Token;
        }

        /// <summary>
        /// Drops every topic subscription through the platform service that DependencyService
        /// resolves for IFCM.
        /// </summary>
        public void unSubscribePushMessage()
        {

            DependencyService.Get<IFCM>().UnsubscribeAll();

        }

        /// <summary>
        /// Runs StartLogout behind the wait overlay of App's current popup pair and then shows
        /// LoginPg. StartPg is removed from the stack and App.StartPg is replaced with a new
        /// StartPage. The login page is pushed whatever the logout call returned. Because this is
        /// async void, the dialog callback that starts it does not wait for it.
        /// </summary>
        public async void PreStartLogout()
        {
            unSubscribePushMessage();
            await App.RootPg.showWaitAsync2(StartLogout, null, null, App.slPopup, App.slShadow);

            await Navigation.PushAsync(App.LoginPg);
            Navigation.RemovePage(App.StartPg);
            App.StartPg = new StartPage();
        }

        /// <summary>
        /// Runs as a background callback inside showWaitAsync2. It calls the logout service,
        /// deletes the stored credentials and drops the push subscriptions. It then marks the
        /// request "OK" so that showWaitAsync2 takes its success branch.
        /// </summary>
        public void StartLogout()
        {
            string lSessionid = "";
            string lClientError = "";
            string lInternalError = "";

            // The session id and both error strings returned here are kept only in locals, so a
            // failed logout still continues with clearing local state.
            LoginDataClass.Logout(out lSessionid, out lClientError, out lInternalError);
            CommUtilsClass.SkDeleteCredentials();
            unSubscribePushMessage();

            // Any exception while clearing the login page's fields is swallowed, so the result
            // below is still set.
            try
            {
                App.LoginPg.ClearCurrentLogin();
            }
            catch
            { }
            App.RootPg.SetRequestResult("OK");
        }


        /// <summary>
        /// FoundMessages, DemoClient, IsAnimation and IsWaitAfterPush are public fields, so these
        /// set, clear and is methods change the same values that other code can also assign
        /// directly.
        /// </summary>
        public void setFoundMessages()
        {
            this.FoundMessages = true;
        }

        public void clearFoundMessages()
        {
            this.FoundMessages = false;
        }

        public bool isFoundMessages()
        {
            return (this.FoundMessages);
        }

        public void setDemoClient()
        {
            this.DemoClient = true;
        }

        public void clearDemoClient()
        {
            this.DemoClient = false;
        }

        public bool isDemoClient()
        {
            return (this.DemoClient);
        }

        public void clearPtococolApp()
        {
            this.oPtococolApp = "";
        }

        /// <summary>
        /// Appends the record followed by "\n"; for example, adding "a" and then "b" to an empty
        /// log gives "a\nb\n".
        /// </summary>
        public void addPtococolApp(string NewRecords)
        {
            this.oPtococolApp += NewRecords + "\n";
        }

        public string getPtococolApp()
        {
            return (this.oPtococolApp);
        }



        public void activateAnimation()
        {
            this.IsAnimation = true;
        }

        public void deactivateAnimation()
        {
            this.IsAnimation = false;
        }

        public void activateWaitAfterPush()
        {
            this.IsWaitAfterPush = true;
        }

        public void deactivateWaitAfterPush()
        {
            this.IsWaitAfterPush = false;
        }


        /// <summary>
        /// Sets the theme to "0" before the await, so code reading MainThemeApp during the load
        /// sees the default. It then reads the "ThemeApp" value from the stored credentials and
        /// keeps "0" when that value is null.
        /// </summary>
        public async System.Threading.Tasks.Task loadMainTheme()
        {
            MainThemeApp = "0";
            await CommUtilsClass.SkLoadCredentialThemeApp();
            MainThemeApp = CommUtilsClass.SkGetParamByName("ThemeApp");
            if (MainThemeApp == null)
            {
                MainThemeApp = "0";
            }

        }

        /// <summary>
        /// Only persists vtheme; MainThemeApp keeps its old value until loadMainTheme runs again.
        /// </summary>
        public async System.Threading.Tasks.Task saveMainTheme(string vtheme)
        {
            await CommUtilsClass.SkSaveCredentialThemeApp(vtheme);
        }
        /// <summary>
        /// Pops to the root page and pauses 50 ms before returning, so the caller's next navigation
        /// starts from a stack that has settled.
        /// </summary>
        public async System.Threading.Tasks.Task ReturnToStartPage()
        {
            await Navigation.PopToRootAsync();
            await System.Threading.Tasks.Task.Delay(50);

        }
    }


}
