/*
 * Builds a Xamarin.Forms sign-in page entirely in code and takes the user through a chain of
 * steps. The steps are phone lookup, login and password, pin code or fingerprint, SMS code
 * confirmation, and first-time activation with a new password. Six step panels share one grid
 * cell, and the handlers switch which one is visible. Server work runs in Do* methods that are
 * handed, with a follow-up method, to App.RootPg.showWaitAsync2; they report through the shared
 * oResult field, where "OK" means success. A single isActive flag guards almost every handler
 * against re-entry, so each exit path must reset it. After a successful sign-in the page pushes
 * App.StartPg and removes itself from the navigation stack.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using NordaLia;
using DalroNo;


namespace ValsaTo
{
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// Re-entry guard shared by nearly every handler, by the SMS listener and by several
        /// follow-up methods. Handlers return at once while it is true. Code that calls another
        /// guarded handler resets it to false first, as the SMS listener does before
        /// OnButApproveClicked; otherwise the call would return without doing anything.
        /// </summary>
        public bool isActive;
        /// <summary>
        /// Outcome of the latest server call, written through out parameters by the Do* methods.
        /// "OK" means success and any other value means failure. Callers compare it right after
        /// showWaitAsync2 returns, and some of them clear it to "" before the next attempt.
        /// </summary>
        public string oResult;
        /// <summary>
        /// Client-facing error text from the last server call. It is joined with oInternalError to
        /// build the wait-page error message.
        /// </summary>
        public string oClientError;
        public string oInternalError;
        /// <summary>
        /// Set by DoTouchIdAuth to the result of the fingerprint prompt. It is false whenever the
        /// prompt was skipped or threw.
        /// </summary>
        public bool isTouchAuth;
        /// <summary>
        /// Stored fingerprint preference, read from saved credentials as a string; only "1" enables
        /// the fingerprint path. It is written back unchanged by SkSaveCredentials after a password
        /// login.
        /// </summary>
        public string isTouchId;
        /// <summary>
        /// Whether the device reports a usable fingerprint sensor. DoTouchIdInit refreshes it on
        /// each run.
        /// </summary>
        public bool isTouchIdExists;
        public bool isEnterFieldFocus;
        /// <summary>
        /// Raised once in OnAppearing after the card BIN list has been loaded.
        /// </summary>
        public bool isBinCardLoad;
        /// <summary>
        /// Currency rows shown in the header list. The same rows are copied into the start page's
        /// collection by LoadCurrencyStartPage just before navigation.
        /// </summary>
        public ObservableCollection<CurrencyItemClass> currencyItemCollection;
        
        string vNotAskSMS;
        // data fields
        string oClientCount;
        string oClientId;
        string oClientStatus;
        string oClientLogin;
        string oClientIsActivate;
        string oClientFio;
        // selected fields
        string vSelectedPhone;
        string vSelectedIdClient;
        string vSelectedLogin;
        /// <summary>
        /// Makes OnAppearing run its start-up sequence only once, even though the page can appear
        /// again after pages pushed on top of it are popped.
        /// </summary>
        public bool isAppearing;
        /// <summary>
        /// Popup views placed inside SlPopupPage by SetPopupData. WpViewAfter is the only child of
        /// SlPopupWaitPage, which ShowStaticWaitPage and ClearStaticWaitPage toggle.
        /// </summary>
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        WaitPageView WpViewAfter;
        /// <summary>
        /// Currency rate page built in StartCurrencyRate and pushed by StartCurrencyRateOk. It is
        /// set to null when App.errortext reports a failure.
        /// </summary>
        CurrencyRatePage pageCurrencyRate;
        public bool isSet;

        // layout
        public StackLayout stEmblema;
        public DalroNo.StandartMainEmptyHeader StSlEmptyHaeder;
        /// <summary>
        /// Root grid of the visible page. It starts hidden behind the splash stack stEmblema, and
        /// OnAppearing swaps the two once start-up has finished.
        /// </summary>
        public Grid StGrMain;
        public StackLayout slHeader;
        public Grid StGridHeader;
        public DalroNo.StandartImage imgEmblemLogin;
        public StackLayout StackLayoutCenterBand;
        ListView lstCurrency;
        StackLayout StackLayoutLoginData;
        /// <summary>
        /// Single-cell grid that holds all six step panels on top of one another. Only the
        /// visibility flags set by the handlers decide which step the user sees.
        /// </summary>
        public Grid StGrLoginData;
        StackLayout StackLayoutStartLoginByPhone;
        Entry entPhoneInit;
        StackLayout SlentStartLogin;
        /// <summary>
        /// Optional login field on the phone step. DoTouchIdInit reveals it when a phone lookup
        /// matched more than one client, and its text is sent as vSelectedLogin on the next lookup.
        /// </summary>
        Entry entStartLogin;
        StackLayout StackLayoutLoginInput;
        Label lblWellcome;
        StackLayout StackLayoutStandardLogin;
        /// <summary>
        /// Wrapper around the login entry. It is shown only for the demo account or after a fresh
        /// phone lookup; for a stored regular user only the password is asked.
        /// </summary>
        StackLayout SlentLogin;
        Entry entLogin;
        Entry entPassword;
        Label pwdClose;
        Label pwdOpen;
        StackLayout StackLayoutLoginByPinCode;
        Label lblentPincode;
        Entry entPincodeLogin;
        Label pwdPinClose;
        Label pwdPinOpen;
        StackLayout StackLayoutTouchIdLogin;
        StackLayout StackLayoutButtonLogin;
        StackLayout StackLayoutApproveLogin;
        Entry entApprove;
        StackLayout StackLayoutButtonApprove;
        Label butCancel;
        StackLayout StackLayoutFirstLogin1_0;
        Entry entPhone;
        Label butCancelNewLogin0;
        StackLayout StackLayoutFirstLogin1_1;
        StackLayout SlentFirstLogin;
        Entry entFirstLogin;
        Entry entFirstLoginApprove;
        Label LblNewLogin;
        Entry entApproveFirstCode;
        Label butCancelNewLogin;
        StackLayout StackLayoutFirstLogin1_2;
        Entry entFirstPassword;
        Label pwdFirstClose;
        Label pwdFirstOpen;
        Entry entApproveFirstPassword;
        Label pwdAppFirstClose;
        Label pwdAppFirstOpen;
        StackLayout StackLayoutFirstLogin2;
        Label butCancelFirstLogin;
        Label SlFloatButton;
        StackLayout SlFloatButtonMenu;
        Label LblNameDevice;
        /// <summary>
        /// Three full-height overlays stacked over the page. SlPopupWaitPage is the static wait
        /// cover. SlPopupShadowPage and SlPopupPage are passed to showWaitAsync2 and
        /// showAppMessage2 as the dimmer and dialog host.
        /// </summary>
        StackLayout SlPopupWaitPage;
        StackLayout SlPopupShadowPage;
        StackLayout SlPopupPage;
        Image StartEmblema;

        public LoginPage()
        {
            // Client fields start as "nothing known": count "0", with empty id and login. If
            // DoClientDataByClientId finds no stored client id, DoTouchIdInit reads this state as
            // "show phone lookup with the phone field focused".
            oResult = "";
            oClientError = "";
            oInternalError = "";
            isTouchId = "";
            isEnterFieldFocus = true;
            vNotAskSMS = "2";
            oClientCount = "0";
            oClientId = ("");
            oClientStatus = ("");
            oClientLogin = ("");
            oClientIsActivate = ("");
            oClientFio = ("");
            vSelectedPhone = ("");
            vSelectedIdClient = ("");
            vSelectedLogin = ("");
            currencyItemCollection = new ObservableCollection<CurrencyItemClass>();

            // Build layout
            StSlEmptyHaeder = new DalroNo.StandartMainEmptyHeader();
            // The first string gives four proportional rows that add up to 100. On an 800-unit
            // tall grid they come to about 80, 40, 600 and 80. The header is placed in row 0, the
            // login steps in row 2 and the footer in row 3. Row 1 stays empty as a gap, and the
            // overlays added at the end span all four rows.
            StGrMain = DalroNo.CreatorClass.CreatorGrid(new Grid { IsVisible = false }, "List_Background", "10*,5*,75*,10*", "*", null, null, false);
            // Header grid with two proportional rows and four columns. The emblem sits in column 1
            // (40*) and the currency list in column 2 (60*), between two fixed 30-unit margins.
            StGridHeader = DalroNo.CreatorClass.CreatorGrid(new Grid(), null, "99*,1*", "30,40*,60*,30", null, null, false);
            imgEmblemLogin = new DalroNo.StandartImage("ValsaTo.img.emblemLoginPage.png", -1, null);
            lstCurrency = DalroNo.CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement) { BackgroundColor = Color.Transparent }, "240", null, false);
            StGrLoginData = DalroNo.CreatorClass.CreatorGrid(new Grid(), null, "*", "*", null, null, false);
            SlentStartLogin = new StackLayout { Padding = 0, Margin = 0, Spacing = 0, IsVisible = false };
            lblWellcome = DalroNo.CreatorClass.CreatorLabel(new Label { Padding = new Thickness(10, 0, 10, 0) }, "HFE,HTC,FB", "CentralPanel_TextAdd", "60", null, null, "WellcomeToRB24", null, null, null);
            var touchIdStack = new StackLayout { Margin = 0, Padding = 0, Spacing = 0, IsVisible = false };
            touchIdStack.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HTC", "CentralPanel_Text", "60", null, null, "TouchIdEnter", null, null, null));
            StackLayoutTouchIdLogin = DalroNo.CreatorClass.CreatorStack(touchIdStack, "VS", null, null, null);
            LblNameDevice = DalroNo.CreatorClass.CreatorLabel(new Label { Padding = new Thickness(0, 10, 0, 10) }, "HFE,HTC,VTC,FB", "ButtonActiveAction_Text", "60", null, null, null, null, null, null);
            SlPopupWaitPage = new DalroNo.StandartMainPageSlPopWait();
            SlPopupShadowPage = new DalroNo.StandartMainPageSlPopShadow();
            SlPopupPage = new DalroNo.StandartMainPageSlPopup();
            BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("Emblema_Background"));
            stEmblema = DalroNo.CreatorClass.CreatorStack(new StackLayout { Padding = 0, Margin = 0, Spacing = 0 }, "HFE,VFE", "Emblema_Background", null, null);

            // Each currency row is rendered by the nested lstCurrencyCell.
            lstCurrency.ItemTemplate = new DataTemplate(typeof(lstCurrencyCell));
            // Tapping clears the selection, and a new selection opens the currency rate page.
            // Together they let the same row be tapped again.
            lstCurrency.ItemTapped += Handle_ItemTapped;
            lstCurrency.ItemSelected += Handle_ItemSelected;

            // Header
            StGridHeader.Children.Add(imgEmblemLogin, 1, 0);
            var currencyStack = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };
            currencyStack.Children.Add(lstCurrency);
            StGridHeader.Children.Add(DalroNo.CreatorClass.CreatorStack(currencyStack, "HFE,VFE", null, null, null), 2, 0);
            var headerStack = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            headerStack.Children.Add(StGridHeader);
            var headerShadow = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            // Three one-pixel lines in successive shadow colours under the header, giving a
            // stepped shadow edge.
            headerShadow.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("Shadow_Navigate_1")) });
            headerShadow.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("Shadow_Navigate_2")) });
            headerShadow.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("Shadow_Navigate_3")) });
            headerStack.Children.Add(DalroNo.CreatorClass.CreatorStack(headerShadow, "HFE,VE", null, null, null));
            slHeader = DalroNo.CreatorClass.CreatorStack(headerStack, "HFE,VFE", "List_Background", null, null);

            // Start login by phone
            entPhoneInit = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VEE", "Numeric", "70", "EnterInitPhone", null, new EventHandler<TextChangedEventArgs>(InputPhoneTextChanged), new EventHandler(OnButLoadDataByPhone));
            // Completing the optional login field also runs the phone lookup, so that the phone
            // and the login are sent together.
            entStartLogin = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HC,HTC", "Default", "70", "EnterLogin", null, null, new EventHandler(OnButLoadDataByPhone));
            SlentStartLogin.Children.Add(entStartLogin);
            SlentStartLogin.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            var startByPhone = new StackLayout { VerticalOptions = LayoutOptions.Start };
            startByPhone.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Padding = new Thickness(10, 0, 10, 0) }, "FB,HS,VFE,VTE", "CentralPanel_TextAdd", "50", null, null, "AlertWellcomeToApp", null, null, null));
            var phoneRow = new StackLayout { Margin = new Thickness(7, 0, 7, 0), Padding = 0, Spacing = 0, HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("250") };
            var phonePrefix = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            phonePrefix.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Padding = DalroNo.PrgConstants.GetThicknessByPhone() }, "HS,VFE,VTE", "CentralPanel_Text", "70", null, null, "+ 38 ", null, null, null));
            phoneRow.Children.Add(DalroNo.CreatorClass.CreatorStack(phonePrefix, "HS", null, null, null));
            var phoneInput = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            phoneInput.Children.Add(entPhoneInit);
            phoneInput.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            phoneRow.Children.Add(DalroNo.CreatorClass.CreatorStack(phoneInput, "HFE", null, null, null));
            startByPhone.Children.Add(DalroNo.CreatorClass.CreatorStack(phoneRow, "OH", null, null, null));
            startByPhone.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout { HeightRequest = 10 }, "HFE", null, null, null));
            startByPhone.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Padding = new Thickness(10, 0, 10, 0) }, "HFE,HTC", "CentralPanel_TextAdd", "50", null, null, "EnterInitPhoneExt1", null, null, null));
            startByPhone.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout { HeightRequest = 10 }, "HFE", null, null, null));
            startByPhone.Children.Add(SlentStartLogin);
            var startButtons = new StackLayout { Margin = new Thickness(10, 0, 10, 20), Spacing = 30 };
            // Starts the client lookup by phone (and optional login) in OnButLoadDataByPhone.
            startButtons.Children.Add(new DalroNo.StandartActiveButton("NextStep", "70", new EventHandler(OnButLoadDataByPhone), null, null, null, null, null));
            startByPhone.Children.Add(DalroNo.CreatorClass.CreatorStack(startButtons, "HFE", null, null, null));
            StackLayoutStartLoginByPhone = DalroNo.CreatorClass.CreatorStack(startByPhone, "VS", "List_Background", null, null);

            // Standard login
            entLogin = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HTC,HC", "Default", "70", "EnterLogin", null, null, new EventHandler(OnButLoginCompleted));
            entPassword = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HTS,HC", "Password", "70", "EnterPassword", null, null, new EventHandler(OnButLoginClicked));
            // Pair of eye icons for the password field: pwdClose starts visible, pwdOpen hidden.
            // Cases 3 and 4 of OnButPwdChangeClicked swap them and toggle masking of entPassword.
            pwdClose = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF023", WidthRequest = DalroNo.PrgConstants.GetRealWidthSize("150") }, "HE,HTC,VTC", "NavigatePanel_Icon", "70", "FA.Light.LabelStyle", null, null, "3*", new EventHandler(OnButPwdChangeClicked), null);
            pwdOpen = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF3C1", WidthRequest = DalroNo.PrgConstants.GetRealWidthSize("150"), IsVisible = false }, "HE,HTC,VTC", "NavigatePanel_Icon", "70", "FA.Light.LabelStyle", null, null, "4*", new EventHandler(OnButPwdChangeClicked), null);
            var loginInput = new StackLayout { Padding = 0, Margin = 0, Spacing = 0, IsVisible = false };
            loginInput.Children.Add(entLogin);
            loginInput.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            SlentLogin = DalroNo.CreatorClass.CreatorStack(loginInput, "", null, null, null);
            var standardLogin = new StackLayout { Padding = new Thickness(0, 10, 0, 0), Margin = 0, Spacing = 0 };
            standardLogin.Children.Add(SlentLogin);
            var passwordRow = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            var passwordInput = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            passwordInput.Children.Add(entPassword);
            passwordRow.Children.Add(DalroNo.CreatorClass.CreatorStack(passwordInput, "HFE", null, null, null));
            passwordRow.Children.Add(pwdClose);
            passwordRow.Children.Add(pwdOpen);
            standardLogin.Children.Add(DalroNo.CreatorClass.CreatorStack(passwordRow, "OH,HFE", null, null, null));
            standardLogin.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            StackLayoutStandardLogin = DalroNo.CreatorClass.CreatorStack(standardLogin, "VS", null, null, null);

            // Login by pin code
            pwdPinClose = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF023", WidthRequest = DalroNo.PrgConstants.GetRealWidthSize("150") }, "HE,HTC,VTC", "NavigatePanel_Icon", "70", "FA.Light.LabelStyle", null, null, "1*", new EventHandler(OnButPwdChangeClicked), null);
            pwdPinOpen = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF3C1", WidthRequest = DalroNo.PrgConstants.GetRealWidthSize("150"), IsVisible = false }, "HE,HTC,VTC", "NavigatePanel_Icon", "70", "FA.Light.LabelStyle", null, null, "2*", new EventHandler(OnButPwdChangeClicked), null);
            // Enter in the pin field checks the pin against the stored one, just like the EnterTo
            // button below.
            entPincodeLogin = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC, HTS,HC", "PasswordNumeric", "70", "EnterApprovePinCode", null, null, new EventHandler(OnButStartLoginPincodeClicked));
            lblentPincode = DalroNo.CreatorClass.CreatorLabel(new Label { Padding = new Thickness(10, 0, 10, 0) }, "HC,VC,HTS", "CentralPanel_Text", "48", null, null, "EnterTypeAuthToAppHeader", null, null, null);
            var pinLogin = new StackLayout { Padding = 0, Margin = 0, Spacing = 0, IsVisible = false };
            var pinContent = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };
            pinContent.Children.Add(new StackLayout { HeightRequest = 10 });
            pinContent.Children.Add(lblentPincode);
            pinContent.Children.Add(new StackLayout { HeightRequest = 10 });
            var pinRow = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            var pinInput = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            pinInput.Children.Add(entPincodeLogin);
            pinRow.Children.Add(DalroNo.CreatorClass.CreatorStack(pinInput, "HFE", null, null, null));
            pinRow.Children.Add(pwdPinClose);
            pinRow.Children.Add(pwdPinOpen);
            pinContent.Children.Add(DalroNo.CreatorClass.CreatorStack(pinRow, "OH,HFE", null, null, null));
            pinContent.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            pinLogin.Children.Add(DalroNo.CreatorClass.CreatorStack(pinContent, "HFE", null, null, null));
            pinLogin.Children.Add(new StackLayout { HeightRequest = 30 });
            var pinButtons = new StackLayout { Padding = 0, Margin = 0, Spacing = 30 };
            // Cancel leaves pin mode for the login-and-password form; it does not go back to the
            // phone step.
            pinButtons.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,VTC,HTS,FB", "ButtonPanelText_Text", "70", null, null, "CANCEL", null, new EventHandler(OnButReturnToStartLoginClicked), null));
            pinButtons.Children.Add(new DalroNo.StandartActiveButton("EnterTo", "70", new EventHandler(OnButStartLoginPincodeClicked), null, null, null, null, null));
            pinLogin.Children.Add(DalroNo.CreatorClass.CreatorStack(pinButtons, "HFE,OH", null, null, null));
            StackLayoutLoginByPinCode = DalroNo.CreatorClass.CreatorStack(pinLogin, "HFE,VS", null, null, null);

            // Login buttons
            var loginButtons = new StackLayout { Padding = new Thickness(0, 30, 0, 0), Spacing = 20, Margin = 0 };
            // Buttons under the password form: switch user (logs out and restarts DoTouchIdInit),
            // password help text, and sign-in.
            loginButtons.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HF,HTC", "ButtonPanelText_Text", "70", null, null, "ChangeUserButton", null, new EventHandler(OnButClientLogouutClicked), null));
            loginButtons.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HF,HTC", "ButtonPanelText_Text", "70", null, null, "IsForgetPassword", null, new EventHandler(OnButForgetPasswordClicked), null));
            loginButtons.Children.Add(new DalroNo.StandartActiveButton("EnterTo", "70", new EventHandler(OnButLoginClicked), null, null, null, null, null));
            StackLayoutButtonLogin = DalroNo.CreatorClass.CreatorStack(loginButtons, "HFE", null, null, null);

            // Approve by SMS code
            entApprove = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HC,HTC", "Numeric", "80", "EnterApproveCode", null, null, new EventHandler(OnButApproveClicked));
            // Back from the SMS step to the login form.
            butCancel = DalroNo.CreatorClass.CreatorLabel(new Label(), "HC,HTS,VTC,FB", "ButtonPanelText_Text", "70", null, null, "ReturnStep", null, new EventHandler(OnButReturnToLoginClicked), null);
            var approveButtons = new StackLayout { Padding = 0, Spacing = 40, Margin = new Thickness(5, 30, 5, 0) };
            approveButtons.Children.Add(butCancel);
            approveButtons.Children.Add(new DalroNo.StandartActiveButton("EnterTo", "70", new EventHandler(OnButApproveClicked), null, null, null, null, null));
            StackLayoutButtonApprove = DalroNo.CreatorClass.CreatorStack(approveButtons, "HFE,OH", null, null, null);
            var approveLogin = new StackLayout { IsVisible = false };
            var approveScroll = new DalroNo.StandartScrollView();
            var approveContent = new StackLayout { Spacing = 0, Padding = new Thickness(0, 40, 0, 0), Margin = 0 };
            approveContent.Children.Add(entApprove);
            approveContent.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            approveContent.Children.Add(StackLayoutButtonApprove);
            var smsNote = new StackLayout { Padding = new Thickness(0, 30, 0, 0), Spacing = 0, Margin = new Thickness(5, 0, 5, 0) };
            smsNote.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(0, 5, 0, 5) }, "HCE,VTC,HTC,FB", "CentralPanel_Text", "50", null, null, "SMSNotLogin", null, null, null));
            approveContent.Children.Add(DalroNo.CreatorClass.CreatorStack(smsNote, "VE", null, null, null));
            approveScroll.Content = DalroNo.CreatorClass.CreatorStack(approveContent, null, null, null, null);
            approveLogin.Children.Add(approveScroll);
            // SMS confirmation panel. DoLoginOk shows it once the server has accepted the login
            // and password.
            StackLayoutApproveLogin = DalroNo.CreatorClass.CreatorStack(approveLogin, "VFE", "List_Background", null, null);

            // Login input
            var loginInputStack = new StackLayout { Spacing = 0, Padding = 0, Margin = 0 };
            var loginScroll = new DalroNo.StandartScrollView();
            var loginContent = new StackLayout { Spacing = 0, Padding = 0, Margin = 0 };
            loginContent.Children.Add(lblWellcome);
            loginContent.Children.Add(StackLayoutStandardLogin);
            loginContent.Children.Add(StackLayoutLoginByPinCode);
            loginContent.Children.Add(StackLayoutTouchIdLogin);
            loginContent.Children.Add(StackLayoutButtonLogin);
            loginScroll.Content = DalroNo.CreatorClass.CreatorStack(loginContent, "HFE,VFE", null, null, null);
            loginInputStack.Children.Add(loginScroll);
            StackLayoutLoginInput = DalroNo.CreatorClass.CreatorStack(loginInputStack, "HFE", "List_Background", null, null);

            // First login: phone
            entPhone = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HTC,VTC", "Numeric", "70", "EnterFinPhone", null, null, new EventHandler(OnButFirstLogin0Clicked));
            butCancelNewLogin0 = DalroNo.CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HS,HTS,VTC,FB", "ButtonPanelText_Text", "55", null, null, "CANCEL", null, new EventHandler(OnButCancelFirstLoginClicked), null);
            var firstLogin0 = new StackLayout { Padding = new Thickness(20, 0, 20, 0), Spacing = 0, IsVisible = false };
            var firstLogin0Scroll = new DalroNo.StandartScrollView();
            var firstLogin0Content = new StackLayout { Spacing = 0, Padding = 0, Margin = 5 };
            firstLogin0Content.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(0, 5, 0, 5) }, "HFE,HTC,VTC,FB", "CentralPanel_Text", "60", null, null, "EnterStartActivate", null, null, null));
            firstLogin0Content.Children.Add(new StackLayout { WidthRequest = 30 });
            firstLogin0Content.Children.Add(entPhone);
            firstLogin0Content.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            firstLogin0Content.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HC,FB", "CentralPanel_Text", "50", null, null, "ReestrationPhoneExample", null, null, null));
            var firstLogin0Buttons = new StackLayout { Spacing = 30, Margin = new Thickness(10, 0, 10, 20), Padding = new Thickness(0, 40, 0, 0) };
            firstLogin0Buttons.Children.Add(butCancelNewLogin0);
            firstLogin0Buttons.Children.Add(new DalroNo.StandartActiveButton("NextStep", "70", new EventHandler(OnButFirstLogin0Clicked), null, null, null, null, null));
            firstLogin0Content.Children.Add(DalroNo.CreatorClass.CreatorStack(firstLogin0Buttons, "OH,HFE", null, null, null));
            firstLogin0Scroll.Content = DalroNo.CreatorClass.CreatorStack(firstLogin0Content, null, null, null, null);
            firstLogin0.Children.Add(firstLogin0Scroll);
            StackLayoutFirstLogin1_0 = DalroNo.CreatorClass.CreatorStack(firstLogin0, "VFE", "List_Background", null, null);

            // First login: login and activation code
            entFirstLogin = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HTC,HC", "Default", "70", "EnterLogin", null, null, null);
            // New login entry inside newLoginStack, which starts hidden. Its text is still sent by
            // DoActivate, empty or not.
            entFirstLoginApprove = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HTC,HC", "Default", "70", "EnterNewLogin", null, null, null);
            LblNewLogin = DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HTS,FB", "CentralPanel_Text", "48", null, null, "LblEnterNewLogin", null, null, null);
            var firstLoginInput = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            firstLoginInput.Children.Add(entFirstLogin);
            firstLoginInput.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            SlentFirstLogin = DalroNo.CreatorClass.CreatorStack(firstLoginInput, null, null, null, null);
            // Enter in the activation code field goes on to the new-password step after checking
            // that the login and the code are both filled.
            entApproveFirstCode = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HTC,VTC", "Numeric", "70", "EnterActivationCode", null, null, new EventHandler(OnButNextFirstLoginClicked));
            butCancelNewLogin = DalroNo.CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HS,HTS,VTC,FB", "ButtonPanelText_Text", "55", null, null, "CANCEL", null, new EventHandler(OnButCancelFirstLoginClicked), null);
            var firstLogin1 = new StackLayout { Padding = new Thickness(20, 0, 20, 0), Spacing = 0, IsVisible = false };
            var firstLogin1Scroll = new DalroNo.StandartScrollView();
            var firstLogin1Content = new StackLayout { Spacing = 0, Padding = 0, Margin = 5 };
            firstLogin1Content.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(0, 5, 0, 5) }, "HFE,HTC,VTC,FB", "CentralPanel_Text", "60", null, null, "EnterStartContActivate", null, null, null));
            firstLogin1Content.Children.Add(new StackLayout { WidthRequest = 30 });
            firstLogin1Content.Children.Add(SlentFirstLogin);
            var newLoginStack = new StackLayout { IsVisible = false };
            newLoginStack.Children.Add(entFirstLoginApprove);
            newLoginStack.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            newLoginStack.Children.Add(LblNewLogin);
            firstLogin1Content.Children.Add(newLoginStack);
            firstLogin1Content.Children.Add(entApproveFirstCode);
            firstLogin1Content.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            var firstLogin1Buttons = new StackLayout { Spacing = 30, Margin = new Thickness(10, 0, 10, 20), Padding = new Thickness(0, 40, 0, 0) };
            firstLogin1Buttons.Children.Add(butCancelNewLogin);
            firstLogin1Buttons.Children.Add(new DalroNo.StandartActiveButton("NextStep", "70", new EventHandler(OnButNextFirstLoginClicked), null, null, null, null, null));
            firstLogin1Content.Children.Add(DalroNo.CreatorClass.CreatorStack(firstLogin1Buttons, "OH,HFE", null, null, null));
            firstLogin1Scroll.Content = DalroNo.CreatorClass.CreatorStack(firstLogin1Content, null, null, null, null);
            firstLogin1.Children.Add(firstLogin1Scroll);
            StackLayoutFirstLogin1_1 = DalroNo.CreatorClass.CreatorStack(firstLogin1, "VFE", "List_Background", null, null);

            // First login: new password
            entFirstPassword = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC, HTS,HC", "Password", "70", "EnterNewPassword", null, null, new EventHandler(OnButPasswordEnter));
            pwdFirstClose = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF023", WidthRequest = DalroNo.PrgConstants.GetRealWidthSize("150") }, "HE,HTC,VTC", "NavigatePanel_Icon", "70", "FA.Light.LabelStyle", null, null, "5*", new EventHandler(OnButPwdChangeClicked), null);
            pwdFirstOpen = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF3C1", WidthRequest = DalroNo.PrgConstants.GetRealWidthSize("150"), IsVisible = false }, "HE,HTC,VTC", "NavigatePanel_Icon", "70", "FA.Light.LabelStyle", null, null, "6*", new EventHandler(OnButPwdChangeClicked), null);
            entApproveFirstPassword = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC, HTS,HC", "Password", "70", "EnterRepeateNewPassword", null, null, new EventHandler(OnButApproveFirstLoginClicked));
            pwdAppFirstClose = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF023", WidthRequest = DalroNo.PrgConstants.GetRealWidthSize("150") }, "HE,HTC,VTC", "NavigatePanel_Icon", "70", "FA.Light.LabelStyle", null, null, "7*", new EventHandler(OnButPwdChangeClicked), null);
            pwdAppFirstOpen = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF3C1", WidthRequest = DalroNo.PrgConstants.GetRealWidthSize("150"), IsVisible = false }, "HE,HTC,VTC", "NavigatePanel_Icon", "70", "FA.Light.LabelStyle", null, null, "8*", new EventHandler(OnButPwdChangeClicked), null);
            butCancelFirstLogin = DalroNo.CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HS,HTS,VTC,VFE,FB", "ButtonPanelText_Text", "55", null, null, "CANCEL", null, new EventHandler(OnButCancelFirstLoginClicked), null);
            // Activation button row. It starts hidden and is shown by OnButNextFirstLoginClicked
            // and OnButNextFirstLogin0Clicked.
            var firstLoginButtons = new StackLayout { Spacing = 15, Margin = new Thickness(5, 0, 5, 0), Padding = new Thickness(0, 20, 0, 0), IsVisible = false };
            firstLoginButtons.Children.Add(butCancelFirstLogin);
            firstLoginButtons.Children.Add(new DalroNo.StandartActiveButton("ActivateNow", "70", new EventHandler(OnButApproveFirstLoginClicked), null, null, null, null, null));
            StackLayoutFirstLogin2 = DalroNo.CreatorClass.CreatorStack(firstLoginButtons, "OH,HFE", null, null, null);
            var firstLogin2 = new StackLayout { Padding = new Thickness(20, 0, 20, 0), Spacing = 0, Margin = 0, IsVisible = false };
            var firstLogin2Scroll = new DalroNo.StandartScrollView();
            var firstLogin2Content = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };
            var firstPasswordRow = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            var firstPasswordInput = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            firstPasswordInput.Children.Add(entFirstPassword);
            firstPasswordRow.Children.Add(DalroNo.CreatorClass.CreatorStack(firstPasswordInput, "HFE", null, null, null));
            firstPasswordRow.Children.Add(pwdFirstClose);
            firstPasswordRow.Children.Add(pwdFirstOpen);
            firstLogin2Content.Children.Add(DalroNo.CreatorClass.CreatorStack(firstPasswordRow, "HFE,OH", null, null, null));
            firstLogin2Content.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            var approvePasswordRow = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            var approvePasswordInput = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            approvePasswordInput.Children.Add(entApproveFirstPassword);
            approvePasswordRow.Children.Add(DalroNo.CreatorClass.CreatorStack(approvePasswordInput, "HFE", null, null, null));
            approvePasswordRow.Children.Add(pwdAppFirstClose);
            approvePasswordRow.Children.Add(pwdAppFirstOpen);
            firstLogin2Content.Children.Add(DalroNo.CreatorClass.CreatorStack(approvePasswordRow, "HFE,OH", null, null, null));
            firstLogin2Content.Children.Add(DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            firstLogin2Content.Children.Add(new StackLayout { HeightRequest = 20 });
            firstLogin2Content.Children.Add(StackLayoutFirstLogin2);
            firstLogin2Scroll.Content = firstLogin2Content;
            firstLogin2.Children.Add(firstLogin2Scroll);
            StackLayoutFirstLogin1_2 = DalroNo.CreatorClass.CreatorStack(firstLogin2, "VFE", "List_Background", null, null);

            // Login data
            StGrLoginData.Children.Add(StackLayoutStartLoginByPhone, 0, 0);
            StGrLoginData.Children.Add(StackLayoutLoginInput, 0, 0);
            StGrLoginData.Children.Add(StackLayoutApproveLogin, 0, 0);
            StGrLoginData.Children.Add(StackLayoutFirstLogin1_0, 0, 0);
            StGrLoginData.Children.Add(StackLayoutFirstLogin1_1, 0, 0);
            StGrLoginData.Children.Add(StackLayoutFirstLogin1_2, 0, 0);
            var loginData = new StackLayout { Padding = new Thickness(20, 0, 20, 0), Margin = 0, Spacing = 0 };
            loginData.Children.Add(StGrLoginData);
            StackLayoutLoginData = DalroNo.CreatorClass.CreatorStack(loginData, "HFE,VFE", "List_Background", null, null);

            // Footer
            SlFloatButton = DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF129" }, "HFE,VFE,HTC,VTC", "NavigatePanel_Text", "80", "FA.Light.LabelStyle", null, null, null, new EventHandler(OnFloatMenuShowClicked), null);
            // Footer columns: fixed 10-unit edges, the policy links in column 1 (50*), the menu
            // button in column 4 and the contact centre button in column 5.
            var footerGrid = DalroNo.CreatorClass.CreatorGrid(new Grid(), null, "*", "10,50*,10*,10*,15*,15*,10", null, null, false);
            var policyStack = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };
            policyStack.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HS", "NavigatePanel_Text", "46", null, null, "Policy", null, new EventHandler(OnImgPolicyClicked), null));
            policyStack.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Padding = new Thickness(0, 5, 0, 0) }, "HS,FB", "NavigatePanel_Text", "46", null, null, "PolicyPublic", null, new EventHandler(OnImgPolicyPublicClicked), null));
            footerGrid.Children.Add(DalroNo.CreatorClass.CreatorStack(policyStack, "VFE,HFE", null, null, null), 1, 0);
            footerGrid.Children.Add(SlFloatButton, 4, 0);
            footerGrid.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Text = "\uF4AD" }, "HFE,VFE,HTC,VTC", "NavigatePanel_Text", "80", "FA.Light.LabelStyle", null, null, null, new EventHandler(OnContactCenterClicked), null), 5, 0);
            var footer = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };
            footer.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("Shadow_Navigate_4")) });
            footer.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("Shadow_Navigate_3")) });
            footer.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("Shadow_Navigate_2")) });
            var footerContent = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = 0, Padding = 0, Spacing = 0 };
            footerContent.Children.Add(footerGrid);
            footer.Children.Add(footerContent);
            var footerStack = DalroNo.CreatorClass.CreatorStack(footer, "HFE,VFE", null, null, null);

            // Float menu
            var floatMenu = new StackLayout { Padding = new Thickness(20, 5, 20, 5), Margin = 0, Spacing = 5, IsVisible = false };
            floatMenu.Children.Add(LblNameDevice);
            floatMenu.Children.Add(new DalroNo.StandartActiveButton("ReestrationInApp", "60", new EventHandler(OnButInfoClientRequestClicked), null, null, null, null, "outMenu"));
            floatMenu.Children.Add(new DalroNo.StandartActiveButton("ReestrationInDemo", "60", new EventHandler(OnButDemoLoginClicked), null, null, null, null, "outMenu"));
            floatMenu.Children.Add(new DalroNo.StandartActiveButton("BankAndDepartment", "60", new EventHandler(OnImgDivisionClicked), null, null, null, null, "outMenu"));
            floatMenu.Children.Add(new DalroNo.StandartActiveButton("ReestrationInImage", "60", new EventHandler(OnButInfoClientRequestDocClicked), null, null, null, null, "outMenu") { IsVisible = false });
            floatMenu.Children.Add(new DalroNo.StandartActiveButton("MyExit", "60", new EventHandler(OnButClientLogouutClicked), null, null, null, null, "outMenu"));
            floatMenu.Children.Add(new DalroNo.StandartActiveButton("DisplayParams", "60", new EventHandler(OnButDisplayParamClicked), null, null, null, null, "outMenu") { IsVisible = true });
            floatMenu.Children.Add(new DalroNo.StandartActiveButton("DisplayParams", "60", new EventHandler(OnButFrameClicked), null, null, null, null, "outMenu") { IsVisible = false });
            var closeMenu = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };
            // Round close button for the floating menu.
            closeMenu.Children.Add(new DalroNo.StandartRoundButton("\uF00D", "90", "FA.Light.LabelStyle", new EventHandler(OnFloatMenuHideClicked), "outMenu"));
            floatMenu.Children.Add(DalroNo.CreatorClass.CreatorStack(closeMenu, "HEE", null, null, null));
            SlFloatButtonMenu = DalroNo.CreatorClass.CreatorStack(floatMenu, "HFE,VFE", "Shadow_Background", null, null);

            // Page
            var root = new StackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            root.Children.Add(StSlEmptyHaeder);
            root.Children.Add(StGrMain);
            root.Children.Add(stEmblema);
            Content = DalroNo.CreatorClass.CreatorStack(root, "HFE,VFE", "Emblema_Background", null, null);
            StGrMain.Children.Add(slHeader, 0, 0);
            StGrMain.Children.Add(StackLayoutLoginData, 0, 2);
            StGrMain.Children.Add(footerStack, 0, 3);
            // Each overlay is placed in row 0 and then spans all four rows. Children added later
            // draw on top, so SlPopupPage lies above the shadow layer, which lies above the wait
            // cover and the menu.
            StGrMain.Children.Add(SlFloatButtonMenu, 0, 0);
            Grid.SetRowSpan(SlFloatButtonMenu, 4);
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 4);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 4);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 4);
            NavigationPage.SetHasNavigationBar(this, false);

            // SMS code received
            NordaLia.Utilities.Subscribe<string>(this, NordaLia.Events.SmsRecieved, (string code) =>
            {
                if (isActive)
                {
                    return;
                }
                isActive = true;
                try
                {
                    if ((code != null) && (code != ""))
                    {
                        var str = Regex.Match(code, @"\d+").Value;
                        entApprove.Text = str;
                        // The flag is released before the call because OnButApproveClicked is
                        // itself guarded and would otherwise return at once.
                        isActive = false;
                        OnButApproveClicked(null, null);
                    }
                }
                catch
                {
                }
                isActive = false;
            });
            App.RootPg.clearPtococolApp();
            lstCurrency.ItemsSource = currencyItemCollection;

            // DoLoadInternalData is async void. This try only covers its synchronous start, and
            // the constructor goes on without waiting for the credential loads.
            try
            {
                DoLoadInternalData();
            }
            catch
            {
            }
            entLogin.Text = "";
            entPassword.Text = "";
            App.isBackPressedOnLogin = false;

            // The popup views must exist before any showAppMessage2 or showWaitAsync2 call uses
            // SlPopupPage.
            SetPopupData();

            App.RootPg.deactivateAnimation();
            App.RootPg.activateWaitAfterPush();
            // Device description joined with semicolons. Example: maker "Maker", model "ModelA",
            // idiom Phone gives "Maker;ModelA;Phone".
            App.RootPg.DevName = string.Concat(DeviceInfo.Manufacturer, ";", DeviceInfo.Model, ";", DeviceInfo.Idiom.ToString());
            App.RootPg.DevPlatform = DeviceInfo.Platform.ToString();
            App.RootPg.DevVersionOS = DeviceInfo.VersionString.ToString();
            // The same facts on three lines in the floating menu: maker and model, idiom, then
            // platform and OS version.
            LblNameDevice.Text = (string.Concat(DeviceInfo.Manufacturer, " ", DeviceInfo.Model, "\n", DeviceInfo.Idiom.ToString(), "\n", App.RootPg.DevPlatform, " ", App.RootPg.DevVersionOS));
            imgEmblemLogin.Source = DalroNo.PrgConstants.GetLoginEmblem();
        }
        /// <summary>
        /// Creates the dialog views inside the popup hosts. Calling it twice would add a second set
        /// of children.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            SlPopupPage.Children.Add(WpView);
            InfoMsgView = new MessageInfoView();
            SlPopupPage.Children.Add(InfoMsgView);
            ErrView = new ErrorView();
            SlPopupPage.Children.Add(ErrView);
            RegView = new RequestInfoView();
            SlPopupPage.Children.Add(RegView);
            WpViewAfter = new WaitPageView();
            SlPopupWaitPage.Children.Add(WpViewAfter);
        }
        /// <summary>
        /// Starts the platform SMS listener. Codes it receives arrive through the SmsRecieved
        /// subscription set up in the constructor.
        /// </summary>
        public void StartListenToSmsRetriever()
        {
            NordaLia.CommonServices.ListenToSmsRetriever();
        }
        /// <summary>
        /// Asks for each runtime permission whose stored marker is empty or null. They are
        /// requested one after another, and any exception skips the remaining requests without
        /// being reported.
        /// </summary>
        async Task CheckAndSetPermissions()
        {
            try
            {
                // Camera
                if ((App.RootPg.SkPerCamera == "") || (App.RootPg.SkPerCamera == null))
                {
                    await CommUtilsClass.CheckAndRequestCameraPermission();
                }
                // Flash
                if ((App.RootPg.SkPerFlashLight == "") || (App.RootPg.SkPerFlashLight == null))
                {
                    await CommUtilsClass.CheckAndRequestFlashlightPermission();
                }
                // access storage
                if ((App.RootPg.SkPerStorage == "") || (App.RootPg.SkPerStorage == null))
                {
                    await CommUtilsClass.CheckAndRequestStoragePermission();
                }
                // access call
                if ((App.RootPg.SkPerContact == "") || (App.RootPg.SkPerContact == null))
                {
                    await CommUtilsClass.CheckAndRequestContactPermission();
                }
                // access geolocation
                if ((App.RootPg.SkPerGeo == "") || (App.RootPg.SkPerGeo == null))
                {
                    await CommUtilsClass.CheckAndRequestLocationPermission();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Chooses the first screen and, where possible, signs in without typing. It first
        /// refreshes the client data from the stored client id. A client still to activate, or one
        /// with no id, no login and a match count other than "1", goes to the phone step. Otherwise
        /// the stored sign-in type decides: "0" or empty gives login and password, "1" gives
        /// fingerprint, "2" gives the pin code, and anything else gives login and password. A
        /// fingerprint success reuses the stored ticket and falls back to a full login with the
        /// stored credentials.
        /// </summary>
        public async Task DoTouchIdInit()
        {
            await Task.Delay(100);
            // Get Data Client If Exists
            DoClientDataByClientId();
            // A client marked for activation goes back to the phone step, whose lookup then leads
            // into activation through DoClientDataByPhoneOk.
            if ((oClientIsActivate != "") && (oClientIsActivate != null) && (oClientIsActivate == ("1")))
            {
                StackLayoutLoginInput.IsVisible = false;
                await Task.Delay(100);
                StackLayoutStartLoginByPhone.IsVisible = true;
                try
                {
                    entPhoneInit.Unfocus();
                    await Task.Delay(100);
                    entPhoneInit.Focus();
                }
                catch
                {
                }
                return;
            }
            else
            {
                if ((oClientId == "") || (oClientId == null))
                {
                    if ((oClientLogin == "") || (oClientLogin == null))
                    {
                        // The condition comes down to "count is not "1"". Example: count "3" shows
                        // the phone step with the login field visible and focused, while "0" or ""
                        // focuses the phone field instead.
                        if ((oClientCount == "") || (oClientCount == null) || (oClientCount == "0") || (oClientCount != ("1")))
                        {
                            StackLayoutLoginInput.IsVisible = false;
                            StackLayoutStartLoginByPhone.IsVisible = true;
                            SlentStartLogin.IsVisible = false;
                            if ((oClientCount != null) && (oClientCount != "") && (oClientCount != "0") && (oClientCount != ("1")))
                            {
                                SlentStartLogin.IsVisible = true;
                                try
                                {
                                    entStartLogin.Unfocus();
                                    await Task.Delay(100);
                                    entStartLogin.Focus();
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    entPhoneInit.Unfocus();
                                    await Task.Delay(100);
                                    entPhoneInit.Focus();
                                }
                                catch
                                {
                                }
                            }
                            return;
                        }
                    }
                }
                // Past this point the phone step is hidden. If the login panel is hidden too,
                // another step is on screen, and the method leaves it untouched.
                StackLayoutStartLoginByPhone.IsVisible = false;
                if (!StackLayoutLoginInput.IsVisible)
                {
                    return;
                }
            }
            string vusername = "";
            string vpassword = "";
            string vtypeauth = "";
            try
            {
                // SkGetParamByName reads values from the most recent Sk load call, so each read
                // must follow the matching load.
                await DalroNo.CommUtilsClass.SkLoadCredentials();
                vusername = DalroNo.CommUtilsClass.SkGetParamByName("Username");
                vpassword = DalroNo.CommUtilsClass.SkGetParamByName("Password");
                isTouchId = DalroNo.CommUtilsClass.SkGetParamByName("TouchID");
                vtypeauth = DalroNo.CommUtilsClass.SkGetParamByName("TypeAuth");
                var vpincode = DalroNo.CommUtilsClass.SkGetParamByName("PinCode");
                var vthemeapp = DalroNo.CommUtilsClass.SkGetParamByName("ThemeApp");
                if (vusername != null && vusername != "")
                {
                    entLogin.Text = (vusername);
                    // The demo account gets its password filled in and keeps the login field
                    // visible. Regular stored users see only the password field.
                    if (vusername==(DalroNo.ConfigClass.demologin))
                    {
                        try
                        {
                            entPassword.Text = (DalroNo.ConfigClass.demopassword);
                        }catch
                        {
                        }
                        SlentLogin.IsVisible = true;
                    }else
                    {
                        SlentLogin.IsVisible = false;
                    }
                }
                // The "not ask SMS" preference is loaded only when the credential load succeeds.
                await DalroNo.CommUtilsClass.SkLoadNotAskSMS();
                vNotAskSMS = DalroNo.CommUtilsClass.SkGetParamByName("NotAskSMS");
            }
            catch (Exception)
            {
                vusername = ("");
                vpassword = ("");
                vtypeauth = ("0");
                isTouchId = ("0");
            }
            isTouchIdExists = false;
            try
            {
                // Passing false asks whether fingerprint is available without counting alternative
                // device authentication.
                isTouchIdExists = await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(false);
            }
            catch (Exception)
            {
                isTouchIdExists = false;
            }
            // Standard mode. The 100 ms pauses let the visibility changes apply before focus
            // moves, and focus lands on the login field only when it is shown.
            if ((vtypeauth == "") || (vtypeauth == null) || (vtypeauth == ("0")))
            {
                isTouchId = ("0");
                StackLayoutTouchIdLogin.IsVisible = false;
                StackLayoutLoginByPinCode.IsVisible = false;
                await Task.Delay(100);
                StackLayoutStandardLogin.IsVisible = true;
                StackLayoutButtonLogin.IsVisible = true;
                try
                {
                    entPassword.Unfocus();
                    await Task.Delay(100);
                    entPassword.Text = entPassword.Text;
                    if (SlentLogin.IsVisible)
                    {
                        entLogin.Focus();
                    }
                    else
                    {
                        entPassword.Focus();
                    }
                }catch
                {
                }
            }else if (vtypeauth == "1")
            {
                if ((isTouchId == ("1")))
                {
                    if (isTouchIdExists)
                    {
                        // On iOS the fingerprint prompt always appears. On other platforms it is
                        // skipped while App.isBackPressedOnLogin is set, which ClosePageImmediate
                        // raises.
                        if ((!App.isBackPressedOnLogin)||(Device.RuntimePlatform== "iOS"))
                        {
                            StackLayoutStandardLogin.IsVisible = false;
                            StackLayoutButtonLogin.IsVisible = false;
                            StackLayoutTouchIdLogin.IsVisible = true;
                            await DoTouchIdAuth();
                            if (isTouchAuth)
                            {
                                string vticket = "";
                                string vtimevalue = "";
                                await DalroNo.CommUtilsClass.SkLoadCredentialTicket();
                                await DalroNo.CommUtilsClass.SkLoadCredentialTimeValue();
                                await DalroNo.CommUtilsClass.SkLoadCredentialClientId();
                                vticket = DalroNo.CommUtilsClass.SkGetParamByName("Ticket");
                                vtimevalue = DalroNo.CommUtilsClass.SkGetParamByName("TimeValue");
                                var vClientId = DalroNo.CommUtilsClass.SkGetParamByName("ClientId");
                                DalroNo.ConfigClass.ticket = vticket;
                                DalroNo.ConfigClass.clientid = vClientId;
                                DalroNo.ConfigClass.timeValue = vtimevalue;
                                // The stored ticket is reused only when both the ticket and its
                                // time value are non-empty. DoBasketCountVerify then checks the
                                // ticket with the server.
                                if ((vticket!=("")) && (vtimevalue != ("")) && (vticket != null) && (vtimevalue != null))
                                { 
                                    ShowStaticWaitPage();
                                    await App.RootPg.showWaitAsync2(DoBasketCountVerify, DoApproveOk, null, SlPopupPage, SlPopupShadowPage);
                                    if (oResult == ("OK"))
                                    {
                                        App.StartPg.isAppearing = true;
                                        App.RootPg.subscribePushMessage();
                                        App.StartPg.DoInitialize();
                                        LoadCurrencyStartPage();
                                        await Navigation.PushAsync(App.StartPg);
                                        await Task.Delay(50);
                                        StackLayoutLoginInput.IsVisible = true;
                                        SlFloatButton.IsVisible = true;
                                        App.isBackPressedOnLogin = false;
                                        ClearStaticWaitPage();
                                        // The start page is already pushed, so removing this page
                                        // leaves it as the only page reachable by going back.
                                        Navigation.RemovePage(this);
                                        return;
                                    }
                                    else
                                    {
                                        ClearStaticWaitPage();
                                    }
                                }
                                // Ticket missing or rejected: a full login runs with the stored
                                // username and password. A null sender skips the shortcut and the
                                // credential save inside OnButLoginClicked.
                                oResult = ("");
                                entLogin.Text = (vusername);
                                entPassword.Text = (vpassword);
                                OnButLoginClicked(null, null);
                            }
                            else
                            {
                                // Fingerprint failed or was cancelled, so the password form is
                                // shown instead.
                                StackLayoutTouchIdLogin.IsVisible = false;
                                await Task.Delay(100);
                                StackLayoutStandardLogin.IsVisible = true;
                                StackLayoutButtonLogin.IsVisible = true;
                                try
                                {
                                    entPassword.Unfocus();
                                    await Task.Delay(100);
                                    entPassword.Text = entPassword.Text;
                                    if (SlentLogin.IsVisible)
                                    {
                                        entLogin.Focus();
                                    }
                                    else
                                    {
                                        entPassword.Focus();
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            isTouchId = ("0");
                            StackLayoutTouchIdLogin.IsVisible = false;
                            await Task.Delay(100);
                            StackLayoutStandardLogin.IsVisible = true;
                            StackLayoutButtonLogin.IsVisible = true;
                            try
                            {
                                entPassword.Unfocus();
                                await Task.Delay(100);
                                entPassword.Text = entPassword.Text;
                                if (SlentLogin.IsVisible)
                                {
                                    entLogin.Focus();
                                }
                                else
                                {
                                    entPassword.Focus();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        isTouchId = ("0");
                        StackLayoutTouchIdLogin.IsVisible = false;
                        await Task.Delay(100);
                        StackLayoutStandardLogin.IsVisible = true;
                        StackLayoutButtonLogin.IsVisible = true;
                        try
                        {
                            entPassword.Unfocus();
                            await Task.Delay(100);
                            entPassword.Text = entPassword.Text;
                            if (SlentLogin.IsVisible)
                            {
                                entLogin.Focus();
                            }
                            else
                            {
                                entPassword.Focus();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    isTouchId = ("0");
                    StackLayoutTouchIdLogin.IsVisible = false;
                    await Task.Delay(100);
                    StackLayoutStandardLogin.IsVisible = true;
                    StackLayoutButtonLogin.IsVisible = true;
                    try
                    {
                        entPassword.Unfocus();
                        await Task.Delay(100);
                        entPassword.Text = entPassword.Text;
                        if (SlentLogin.IsVisible)
                        {
                            entLogin.Focus();
                        }
                        else
                        {
                            entPassword.Focus();
                        }
                    }
                    catch
                    {
                    }
                }
            }else if (vtypeauth=="2")
            {
                // Pin mode hides the password form and buttons and reloads the pin header text.
                StackLayoutStandardLogin.IsVisible = false;
                StackLayoutButtonLogin.IsVisible = false;
                lblentPincode.Text = (DalroNo.LocalesClass.GetMessage("EnterTypeAuthToAppHeader"));
                StackLayoutLoginByPinCode.IsVisible = true;
                await Task.Delay(100);
                if (!App.isBackPressedOnLogin)
                {
                    try
                    {
                        // Focus goes to the pin field only when no dialog is open and the
                        // back-pressed flag is clear, so the keyboard does not appear over a
                        // popup.
                        if ((!SlPopupShadowPage.IsVisible) && (!SlPopupPage.IsVisible))
                        {
                            entPincodeLogin.Focus();
                        }
                    }catch
                    {
                    }
                }
            }
            else
            {
                isTouchId = ("0");
                StackLayoutTouchIdLogin.IsVisible = false;
                await Task.Delay(100);
                StackLayoutStandardLogin.IsVisible = true;
                StackLayoutButtonLogin.IsVisible = true;
                try
                {
                    entPassword.Unfocus();
                    await Task.Delay(100);
                    entPassword.Text = entPassword.Text;
                    if (SlentLogin.IsVisible)
                    {
                        entLogin.Focus();
                    }
                    else
                    {
                        entPassword.Focus();
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Shows the fingerprint prompt only when isTouchId is "1". The title replaces "{fiouser},"
        /// with the client name and a comma; for example, a template "{fiouser}, confirm" with the
        /// name "Client" becomes "Client, confirm". Any exception counts as a failed
        /// authentication.
        /// </summary>
        public async Task DoTouchIdAuth()
        {
            isTouchAuth = false;
            if (!(isTouchId==("1")))
            {
                return;
            }
            try
            {
                await DalroNo.CommUtilsClass.SkLoadCredentials();
                var vusername = DalroNo.CommUtilsClass.SkGetParamByName("Username");
                var vpassword = DalroNo.CommUtilsClass.SkGetParamByName("Password");
                var vtouchid = DalroNo.CommUtilsClass.SkGetParamByName("TouchID");
                var vtypeauth = DalroNo.CommUtilsClass.SkGetParamByName("TypeAuth");
                var vpincode = DalroNo.CommUtilsClass.SkGetParamByName("PinCode");
                var vthemeapp = DalroNo.CommUtilsClass.SkGetParamByName("ThemeApp");
                Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration config = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration(DalroNo.LocalesClass.GetMessage("TouchIdHeader").Replace("{fiouser},", oClientFio + ","), DalroNo.LocalesClass.GetMessage("ToolsEnter"));
                Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResult authResult = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(config);
                isTouchAuth = authResult.Authenticated;
            }
            catch (Exception)
            {
                isTouchAuth = false;
            }
        }
        /// <summary>
        /// Reloads the placeholders and labels after a locale change.
        /// </summary>
        public void SetLocaleMessage()
        {
                entLogin.Placeholder = DalroNo.LocalesClass.GetMessage("EnterLogin");
                entPassword.Placeholder = DalroNo.LocalesClass.GetMessage("EnterPassword");
                entApprove.Placeholder = DalroNo.LocalesClass.GetMessage("EnterApproveCode");
                entFirstLogin.Placeholder = DalroNo.LocalesClass.GetMessage("EnterLogin");
                entFirstLoginApprove.Placeholder = DalroNo.LocalesClass.GetMessage("EnterNewLogin");
                LblNewLogin.Text = DalroNo.LocalesClass.GetMessage("LblEnterNewLogin");
                butCancelNewLogin.Text = DalroNo.LocalesClass.GetMessage("CANCEL");
                entFirstPassword.Placeholder = DalroNo.LocalesClass.GetMessage("EnterNewPassword");
                entApproveFirstPassword.Placeholder = DalroNo.LocalesClass.GetMessage("EnterRepeateNewPassword");
                entApproveFirstCode.Placeholder = DalroNo.LocalesClass.GetMessage("EnterActivationCode");
                butCancelFirstLogin.Text = DalroNo.LocalesClass.GetMessage("CANCEL");
        }
        /// <summary>
        /// Clearing the selection right after a tap lets the same row raise ItemSelected again next
        /// time.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Waits 1.5 s and then fills App.RootPg.sprBinCard with the card BIN list. OnAppearing
        /// awaits it, so the rest of start-up starts no sooner than that delay.
        /// </summary>
        public async Task LoadCardBin()
        {
            // Waiting
            await Task.Delay(1500);
            // Load Data
            DalroNo.CurrencyClass.CardBinSprLoad(App.RootPg.sprBinCard);
        }
        /// <summary>
        /// The null check stops the reset on the next line from re-entering this handler. Rows open
        /// the rate page only when the currency list has items.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            ((ListView)sender).SelectedItem = null;
            if (currencyItemCollection.Count == 0)
            {
                return;
            }
            OnImgRequestCurrensyClicked(sender, e);
        }
        void Handle_BannerItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Opens the href of the selected BannerItemClass with the system launcher. OpenAsync is
        /// not awaited, and exceptions are ignored.
        /// </summary>
        void Handle_BannerItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            isActive = true;
            App.RootPg.addPtococolApp("Handle_BannerItemSelected isActive = true");
            try
            {
                Launcher.OpenAsync(new Uri(((BannerItemClass)((ListView)sender).SelectedItem).href));
            }
            catch
            {
            }
            App.RootPg.addPtococolApp("Handle_BannerItemSelected isActive = false");
            isActive = false;
        }
        /// <summary>
        /// Start-up order: load the BIN list, start currency loading, rebind the list, draw the
        /// splash image, request permissions on Android, pick the first screen under the static
        /// wait cover, clear a demo ticket, and finally swap the splash for the main grid.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (isAppearing)
            {
                return;
            }
            isAppearing = true;
            // read bin card file
            await LoadCardBin();
            // Currency Online
            DoCurrencyStart();
            // Setting the source to null and then back forces the ListView to rebind to the
            // collection.
            lstCurrency.ItemsSource = null;
            lstCurrency.ItemsSource = currencyItemCollection;
            if (!isBinCardLoad)
            {
                isBinCardLoad = true;
            }
            // Emblema
            await DrawStartImage();
            // check and set permissions
            if (Device.RuntimePlatform == "Android" && DeviceInfo.VersionString.Substring(0, 1) != "5")
            {
                await CheckAndSetPermissions();
            }
            ShowStaticWaitPage();
            await DoTouchIdInit();
            // A demo session leaves no ticket behind for the next sign-in.
            if (App.RootPg.isDemoClient())
            {
                DalroNo.ConfigClass.ticket = "";
            }
            App.RootPg.clearDemoClient();
            ClearStaticWaitPage();
            // Emblema
            stEmblema.IsVisible = false;
            StGrMain.IsVisible = true;
        }
        /// <summary>
        /// Always reports the back press as handled. The posted action closes any open dialog,
        /// shadow or menu first, and exits the app only when none of them is visible.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(()=> {
                if (SlPopupShadowPage.IsVisible || SlPopupPage.IsVisible || SlFloatButtonMenu.IsVisible)
                {
                    SlPopupShadowPage.IsVisible = false;
                    SlPopupPage.IsVisible = false;
                    OnFloatMenuHideClicked(null, null);
                    return;
                }
                DependencyService.Get<IFinishApp>().ExitApp();
            });
            return true;
        }
        /// <summary>
        /// Hides the login panel for 300 ms and then shows it again before moving focus to the
        /// password field.
        /// </summary>
        public async void OnButLoginCompleted(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                entLogin.Unfocus();
            }
            catch
            {
            }
            StackLayoutLoginInput.IsVisible = false;
            await Task.Delay(300);
            StackLayoutLoginInput.IsVisible = true;
            try
            {
                entPassword.Focus();
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Compares the entered pin with the stored PinCode and then tries the stored ticket. An
        /// empty stored pin, an empty entry or any difference (stored "1234", typed "1243") shows
        /// an error. If the ticket is missing or rejected, the stored username and password are
        /// placed in the form and a full login runs.
        /// </summary>
        public async void OnButStartLoginPincodeClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            string vusername = "";
            string vpassword = "";
            string vtypeauth = "";
            string vpincode = "";
            try
            {
                await DalroNo.CommUtilsClass.SkLoadCredentials();
                vusername = DalroNo.CommUtilsClass.SkGetParamByName("Username");
                vpassword = DalroNo.CommUtilsClass.SkGetParamByName("Password");
                isTouchId = DalroNo.CommUtilsClass.SkGetParamByName("TouchID");
                vtypeauth = DalroNo.CommUtilsClass.SkGetParamByName("TypeAuth");
                vpincode = DalroNo.CommUtilsClass.SkGetParamByName("PinCode");
                var vthemeapp = DalroNo.CommUtilsClass.SkGetParamByName("ThemeApp");
            }
            catch (Exception)
            {
                vusername = ("");
                vpassword = ("");
                vpincode = ("");
                isTouchId = ("0");
            }
            // Filled now so that the fallback OnButLoginClicked call at the end has credentials to
            // send.
            entLogin.Text = vusername;
            entPassword.Text = vpassword;
            if ((vpincode==null)||(vpincode=="")||(entPincodeLogin.Text==null)||(entPincodeLogin.Text=="")||(!(entPincodeLogin.Text==vpincode)))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotPinCodeError"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Released before the ticket check so that the guarded OnButLoginClicked fallback can
            // run.
            isActive = false;
            // Check Security
            string vticket = ("");
            string vtimevalue = ("");
            await DalroNo.CommUtilsClass.SkLoadCredentialTicket();
            await DalroNo.CommUtilsClass.SkLoadCredentialTimeValue();
            await DalroNo.CommUtilsClass.SkLoadCredentialClientId();
            vticket = DalroNo.CommUtilsClass.SkGetParamByName("Ticket");
            vtimevalue = DalroNo.CommUtilsClass.SkGetParamByName("TimeValue");
            var vClientId = DalroNo.CommUtilsClass.SkGetParamByName("ClientId");
            DalroNo.ConfigClass.ticket = vticket;
            DalroNo.ConfigClass.timeValue = vtimevalue;
            DalroNo.ConfigClass.clientid = vClientId;
            if ((vticket != ("")) && (vtimevalue != ("")) && (vticket != null) && (vtimevalue != null))
            {
                ShowStaticWaitPage();
                await App.RootPg.showWaitAsync2(DoBasketCountVerify, DoApproveOk, null, SlPopupPage, SlPopupShadowPage);
                if (oResult == ("OK"))
                {
                    entPincodeLogin.Text = "";
                    App.StartPg.isAppearing = true;
                    App.RootPg.subscribePushMessage();
                    App.StartPg.DoInitialize();
                    LoadCurrencyStartPage();
                    await Navigation.PushAsync(App.StartPg);
                    await Task.Delay(50);
                    App.isBackPressedOnLogin = false;
                    StackLayoutLoginInput.IsVisible = true;
                    SlFloatButton.IsVisible = true;
                    ClearStaticWaitPage();
                    Navigation.RemovePage(this);
                    return;
                }
                else
                {
                    ClearStaticWaitPage();
                }
            }
            oResult = "";
            OnButLoginClicked(null, null);
        }
        /// <summary>
        /// Posts to the main thread to set the flag that stops DoTouchIdInit from showing the
        /// fingerprint prompt (except on iOS) and the pin autofocus.
        /// </summary>
        public void ClosePageImmediate()
        {
            Device.BeginInvokeOnMainThread(()=> {
                App.isBackPressedOnLogin = true;
            });
        }
        /// <summary>
        /// Returning false stops the timer, so ClosePageImmediate runs once, one second after this
        /// call.
        /// </summary>
        public void StartTimerRequest()
        {
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                try
                {
                    ClosePageImmediate();
                }catch (Exception)
                {
                }
                return false;
            });
        }
        /// <summary>
        /// Signs in with login and password. With a non-null sender (a button or the Enter key), a
        /// match with the stored username and password first tries the saved ticket. Otherwise
        /// DoLogin runs and DoLoginOk opens the SMS step. Spaces and non-breaking spaces are
        /// removed from the login but not from the password, so "user 01" is compared and sent as
        /// "user01".
        /// </summary>
        public async void OnButLoginClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            // UnFocus Entrys
            try
            {
                entLogin.Unfocus();
                entPassword.Unfocus();
                entPincodeLogin.Unfocus();
            }
            catch
            {
            }
            if ((entLogin.Text == "") || (entLogin.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotLogin"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if ((entPassword.Text == "") || (entPassword.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotPassword"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            // Calls from code pass a null sender and skip this shortcut, which needs an exact
            // match with the stored username and password.
            if (sender != null)
            {
                string vusername = "";
                string vpassword = "";
                try
                {
                    await DalroNo.CommUtilsClass.SkLoadCredentials();
                    vusername = DalroNo.CommUtilsClass.SkGetParamByName("Username");
                    vpassword = DalroNo.CommUtilsClass.SkGetParamByName("Password");
                    isTouchId = DalroNo.CommUtilsClass.SkGetParamByName("TouchID");
                    var vtypeauth = DalroNo.CommUtilsClass.SkGetParamByName("TypeAuth");
                    var vpincode = DalroNo.CommUtilsClass.SkGetParamByName("PinCode");
                    var vthemeapp = DalroNo.CommUtilsClass.SkGetParamByName("ThemeApp");
                }
                catch (Exception)
                {
                    vusername = ("");
                    vpassword = ("");
                    isTouchId = ("0");
                }
                if ((vusername != null) && (vusername != "") && (vusername == entLogin.Text.Replace(" ","").Replace("\u00A0", "")) &&
                    (vpassword != null) && (vpassword != "") && (vpassword == entPassword.Text))
                {
                    // Check Security
                    string vticket = ("");
                    string vtimevalue = ("");
                    await DalroNo.CommUtilsClass.SkLoadCredentialTicket();
                    await DalroNo.CommUtilsClass.SkLoadCredentialTimeValue();
                    await DalroNo.CommUtilsClass.SkLoadCredentialClientId();
                    vticket = DalroNo.CommUtilsClass.SkGetParamByName("Ticket");
                    vtimevalue = DalroNo.CommUtilsClass.SkGetParamByName("TimeValue");
                    var vClientId = DalroNo.CommUtilsClass.SkGetParamByName("ClientId");
                    // ADD Parameters
                    DalroNo.ConfigClass.ticket = vticket;
                    DalroNo.ConfigClass.timeValue = vtimevalue;
                    DalroNo.ConfigClass.clientid = vClientId;
                    if ((vticket != ("")) && (vtimevalue != ("")) && (vticket != null) && (vtimevalue != null))
                    {
                        ShowStaticWaitPage();
                        await App.RootPg.showWaitAsync2(DoBasketCountVerify, DoApproveOk, null, SlPopupPage, SlPopupShadowPage);
                        if (oResult == ("OK"))
                        {
                            //Save Credentials
                            await DalroNo.CommUtilsClass.SkSaveCredentials(entLogin.Text.Replace(" ", "").Replace("\u00A0", ""), entPassword.Text, isTouchId, "0", "", DalroNo.ConfigClass.ticket, DalroNo.ConfigClass.clientid, DalroNo.ConfigClass.timeValue, App.RootPg.MainThemeApp);
                            entPincodeLogin.Text = "";
                            App.StartPg.isAppearing = true;
                            App.RootPg.subscribePushMessage();
                            App.StartPg.DoInitialize();
                            LoadCurrencyStartPage();
                            await Navigation.PushAsync(App.StartPg);
                            await Task.Delay(30);
                            App.isBackPressedOnLogin = false;
                            StackLayoutLoginInput.IsVisible = true; 
                            SlFloatButton.IsVisible = true;
                            ClearStaticWaitPage();
                            Navigation.RemovePage(this);
                            return;
                        }
                        else
                        {
                            ClearStaticWaitPage();
                            oResult = "";
                        }
                    }
                }
            }
            // Standart login proccess
            try
            {
                // Standard path: DoLogin sends the credentials, and DoLoginOk switches to the SMS
                // code step.
                await App.RootPg.showWaitAsync2(DoLogin, DoLoginOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            // Credentials are saved only for user-started logins whose last call set oResult to
            // "OK".
            if ((sender != null) && (oResult == "OK"))
            {
                // Save Credentials
                await DalroNo.CommUtilsClass.SkSaveCredentials(entLogin.Text.Replace(" ", "").Replace("\u00A0", ""), entPassword.Text, isTouchId, "0", "", DalroNo.ConfigClass.ticket, DalroNo.ConfigClass.clientid, DalroNo.ConfigClass.timeValue, App.RootPg.MainThemeApp);
            }
            isActive = false;
        }
        /// <summary>
        /// Asks for confirmation before the demo login, with StartLoginDemo as the yes callback.
        /// The flag is cleared right away so that the callback is not blocked by it.
        /// </summary>
        public void OnButDemoLoginClicked(object sender, EventArgs e)
        {
            OnFloatMenuHideClicked(sender, e);
            if (isActive)
            {
                return;
            }
            isActive = true;
            App.RootPg.showAppMessage2(2, DalroNo.LocalesClass.GetMessage("ReestrationDemoMesText"), DalroNo.LocalesClass.GetMessage("ReestrationDemoMesHeader"), DalroNo.LocalesClass.GetMessage("sayYes"), DalroNo.LocalesClass.GetMessage("sayNo"),StartLoginDemo, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        /// <summary>
        /// Marks the session as demo and signs in with the configured demo account. DoLoginDemoOk
        /// then fills a fixed code and runs approval.
        /// </summary>
        public async void StartLoginDemo()
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                entLogin.Unfocus();
                entPassword.Unfocus();
                entPincodeLogin.Unfocus();
            }
            catch
            {
            }
            try
            {
                App.RootPg.setDemoClient();
                await App.RootPg.showWaitAsync2(DoLoginDemo, DoLoginDemoOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Sends the SMS code. On "OK" it loads the start page, copies the currency rows, pushes
        /// the start page and removes this one. The flag is released before navigation, and oResult
        /// is set back to "OK" after it.
        /// </summary>
        public async void OnButApproveClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                entApprove.Unfocus();
            }
            catch
            {
            }
            if ((entApprove.Text == "") || (entApprove.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotApproveCode"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            oResult = ("");
            ShowStaticWaitPage();
            await App.RootPg.showWaitAsync2(DoApprove, DoApproveOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            if (oResult == "OK")
            {
                App.StartPg.isAppearing = true;
                App.RootPg.subscribePushMessage();
                App.StartPg.DoInitialize();
                LoadCurrencyStartPage();
                await Navigation.PushAsync(App.StartPg);
                await Task.Delay(50);
                App.isBackPressedOnLogin = false;
                StackLayoutLoginInput.IsVisible = true;
                SlFloatButton.IsVisible = true;
                ClearStaticWaitPage();
                Navigation.RemovePage(this);
                oResult = ("OK");
             }
            // Also runs after a successful approval; clearing a wait cover that is already hidden
            // has no effect.
            ClearStaticWaitPage();
        }
        /// <summary>
        /// First activation, step 0: checks that the phone is filled in and asks the server for an
        /// activation code. DoStartCodeOk then moves to the code step.
        /// </summary>
        public async void OnButFirstLogin0Clicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                entPhone.Unfocus();
            }
            catch
            {
            }
            if ((entPhone.Text == "") || (entPhone.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotPhone"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            try
            {
                await App.RootPg.showWaitAsync2(DoStartCode, DoStartCodeOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Resets the activation wizard to its phone step. It hides the other panels and the menu
        /// button, clears all five activation fields and shows the login wrapper again.
        /// </summary>
        public void OnButFirstLoginClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                entLogin.Unfocus();
            }
            catch
            {
            }
            try
            {
                entPassword.Unfocus();
            }
            catch
            {
            }
            try
            {
                entPincodeLogin.Unfocus();
            }
            catch
            {
            }
            StackLayoutLoginInput.IsVisible = false;
            StackLayoutApproveLogin.IsVisible = false;
            StackLayoutStartLoginByPhone.IsVisible = false;
            SlFloatButton.IsVisible = false;
            SlentFirstLogin.IsVisible = true;
            entFirstLogin.Text = "";
            entFirstLoginApprove.Text = "";
            entFirstPassword.Text = "";
            entApproveFirstPassword.Text = "";
            entApproveFirstCode.Text = "";
            StackLayoutFirstLogin1_2.IsVisible = false;
            StackLayoutFirstLogin2.IsVisible = false;
            StackLayoutFirstLogin1_0.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Clears the optional new-login field.
        /// </summary>
        public void OnButChangeFirstLoginClicked(object sender, EventArgs e)
        {
            entFirstLoginApprove.Text = "";
        }
        public void OnButReturnToLoginClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            StackLayoutApproveLogin.IsVisible = false;
            StackLayoutLoginInput.IsVisible = true;
            SlFloatButton.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Leaves pin or fingerprint mode for the password form, clears both fields and restarts
        /// the SMS listener.
        /// </summary>
        public void OnButReturnToStartLoginClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                StartListenToSmsRetriever();
            } catch
            {
            }
            entLogin.Text = "";
            entPassword.Text = "";
            StackLayoutTouchIdLogin.IsVisible = false;
            StackLayoutLoginByPinCode.IsVisible = false;
            StackLayoutStandardLogin.IsVisible = true;
            StackLayoutButtonLogin.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Shows the SMS step again.
        /// </summary>
        public void OnButReturnToSMSClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            StackLayoutApproveLogin.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Leaves activation from any step, clears the login form and returns to it.
        /// </summary>
        public void OnButCancelFirstLoginClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            StackLayoutFirstLogin1_0.IsVisible = false;
            StackLayoutFirstLogin1_1.IsVisible = false;
            StackLayoutFirstLogin1_2.IsVisible = false;
            StackLayoutFirstLogin2.IsVisible = false;
            entLogin.Text = "";
            entPassword.Text = "";
            StackLayoutLoginInput.IsVisible = true;
            SlFloatButton.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Skips from the phone step to the code step with the activation buttons visible.
        /// </summary>
        public void OnButNextFirstLogin0Clicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            StackLayoutFirstLogin1_0.IsVisible = false;
            StackLayoutFirstLogin1_1.IsVisible = true;
            StackLayoutFirstLogin2.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Code step: requires a login and an activation code, then shows the new-password step and
        /// focuses it after 300 ms.
        /// </summary>
        public async void OnButNextFirstLoginClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                entApproveFirstCode.Unfocus();
            } catch
            {
            }
            try
            {
                entFirstLogin.Unfocus();
            }
            catch
            {
            }
            if ((entFirstLogin.Text == "") || (entFirstLogin.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotLogin"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if ((entApproveFirstCode.Text == "") || (entApproveFirstCode.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotActivationCode"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            StackLayoutFirstLogin1_1.IsVisible = false;
            StackLayoutFirstLogin1_2.IsVisible = true;
            StackLayoutFirstLogin2.IsVisible = true;
            try
            {
                entFirstPassword.Unfocus();
                await Task.Delay(300);
                entFirstPassword.Focus();
            }catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Checks the activation fields in order and stops at the first failure with its own
        /// message: login, password, repeated password, match between them, IsPasswordCorrect rule,
        /// then the code. Once they pass, DoActivate runs on the server.
        /// </summary>
        public async void OnButApproveFirstLoginClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            if ((entFirstLogin.Text == "") || (entFirstLogin.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotLogin"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if ((entFirstPassword.Text == "") || (entFirstPassword.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotPassword"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if ((entApproveFirstPassword.Text == "") || (entApproveFirstPassword.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotApprovePassword"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if (entFirstPassword.Text != entApproveFirstPassword.Text)
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertApproveNotEqPassword"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if (!DalroNo.CommUtilsClass.IsPasswordCorrect(entApproveFirstPassword.Text))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotPasswordCorrect"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            if ((entApproveFirstCode.Text == "") || (entApproveFirstCode.Text == null))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotActivationCode"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            try
            {
                await App.RootPg.showWaitAsync2(DoActivate, null, null, SlPopupPage, SlPopupShadowPage);
            }catch
            {
            }
            isActive = false;
            // After activation the saved credentials and client fields are cleared, so
            // DoTouchIdInit starts from the phone lookup or the login form as a fresh user.
            if (oResult == "OK")
            {
                try
                {
                    isTouchId = "";
                    // Save start login method = standard
                    DalroNo.CommUtilsClass.SkDeleteCredentials();
                    ClearCurrentLogin();
                    StackLayoutFirstLogin1_0.IsVisible = false;
                    StackLayoutFirstLogin1_1.IsVisible = false;
                    StackLayoutFirstLogin1_2.IsVisible = false;
                    StackLayoutFirstLogin2.IsVisible = false;
                    entLogin.Text = "";
                    entPassword.Text = "";
                    StackLayoutLoginInput.IsVisible = true;
                    SlFloatButton.IsVisible = true;
                    await DoTouchIdInit();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Shows the forgotten-password help text as a message with a single OK button.
        /// </summary>
        public void OnButForgetPasswordClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            App.RootPg.showAppMessage2(0, DalroNo.LocalesClass.GetMessage("AlertHelpForgetPassword"), DalroNo.LocalesClass.GetMessage("AlertHelp"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        /// <summary>
        /// Takes the guard and releases it again, with no other effect.
        /// </summary>
        public void OnButCloseBannerClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            isActive = false;
        }
        /// <summary>
        /// Opens the registration page and passes it the phone from the phone step.
        /// DoClientDataByPhoneOk calls it for a phone with no match, after clearing isActive. If
        /// App.errortext is non-empty after the page is built, nothing is pushed.
        /// </summary>
        public async  void OnButInfoClientRequestClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(sender, e);
            try
            {
                InfoRegisterPage p = new InfoRegisterPage();
                if (App.errortext!="")
                {
                    p = null;
                }
                else
                {
                    p.SetPhoneNumber((entPhoneInit.Text));
                    await Navigation.PushAsync(p);
                }
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Same pattern as the request page, for the document-based registration page.
        /// </summary>
        public async void OnButInfoClientRequestDocClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(sender, e);
            try
            {
                InfoRegisterDocPage p = new InfoRegisterDocPage();
                if (App.errortext != "")
                {
                    p = null;
                }
                else
                {
                    await Navigation.PushAsync(p);
                }
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Logs out through App.RootPg, clears the four login and phone fields, and reruns
        /// DoTouchIdInit to choose the first screen again.
        /// </summary>
        public async void OnButClientLogouutClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(sender, e);
            try
            {
                App.RootPg.StartLogout();
                try
                {
                    entLogin.Text = ("");
                    entPassword.Text = ("");
                    entStartLogin.Text = ("");
                    entPhoneInit.Text = ("");
                }catch
                {
                }
            }catch
            {
            }
            try
            {
                await DoTouchIdInit();
            }catch
            {
            }
            isActive = false;
        }
        public void OnButFrameClicked(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Diagnostic alert listing the screen metrics. width1100 is 1100 multiplied by screenD2X,
        /// so a factor of 0.5 shows 550.
        /// </summary>
        public async void OnButDisplayParamClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(sender, e);
            await DisplayAlert("DISPLAY DATA","screenWidthReal="+App.screenWidthReal.ToString()+"\n"+"screenHeightReal="+App.screenHeightReal.ToString() + "\n" + "screenWidth=" + App.screenWidth.ToString() + "\n" + "screenHeight=" + App.screenHeight.ToString() + "\n" + "screenD2X=" + App.screenD2X.ToString() + "\n" + "screenD2Y=" + App.screenD2Y.ToString() + "\n" + "screenD2XR=" + App.screenD2XR.ToString() + "\n" + "screenD2YR=" + App.screenD2YR.ToString() + "\n" + "DisplayMetricsDensity=" + App.DisplayMetricsDensity.ToString() + "\n" + "DisplayMetricsYdpi=" + App.DisplayMetricsYdpi.ToString() + "\n" + "DisplayMetricsXdpi=" + App.DisplayMetricsXdpi.ToString()+ "\n" + "fontScale=" + App.fontScale.ToString() + "\n" + "width1100=" + (1100*App.screenD2X).ToString() + "\n" + "height300=" + imgEmblemLogin.Height.ToString()+ "\n" + "MainPage.Width=" + Xamarin.Forms.Application.Current.MainPage.Width.ToString() + "\n" + "MainPage.Height=" + Xamarin.Forms.Application.Current.MainPage.Height.ToString(), "OK");
            isActive = false;
        }
        /// <summary>
        /// Opens the branches web page. The current local time as fourteen digits (yyyyMMddHHmmss)
        /// is appended as the query, so the address changes every second.
        /// </summary>
        public async void OnImgDivisionClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(sender, e);
            try
            {
                Cards.HelpViewerPage pg = new Cards.HelpViewerPage();
                pg.InfoHead = DalroNo.LocalesClass.GetMessage("ToBankCashBoxSmall");
                pg.InfoWebUrl = ConfigClass.DivisionPageAddress+"?"+DateTime.Now.ToString("yyyyMMddHHmmss");
                pg.HeaderClick = 1;
                await Navigation.PushAsync(pg);
            }
            catch
            {
            }
            // When wait-after-push is on, the flag stays held for ConfigClass.waitAfterPush, so
            // taps made while the new page opens are ignored.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        public async void OnImgPolicyClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                Cards.HelpViewerPage pg = new Cards.HelpViewerPage();
                pg.InfoHead = DalroNo.LocalesClass.GetMessage("PolicyHeader");
                // Every "LANG" in the configured address is replaced by the current locale before
                // the time query is added.
                pg.InfoWebUrl = ConfigClass.PolicyPageAddress.Replace("LANG", ConfigClass.locale) + "?" + DateTime.Now.ToString("yyyyMMddHHmmss");
                await Navigation.PushAsync(pg);
            }
            catch
            {
            }
            isActive = false;
        }
        public async void OnImgPolicyPublicClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                Cards.HelpViewerPage pg = new Cards.HelpViewerPage();
                pg.InfoHead = DalroNo.LocalesClass.GetMessage("PolicyPublic");
                pg.InfoWebUrl = ConfigClass.PublicPageAddress;
                await Navigation.PushAsync(pg);
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Hides the footer button while the menu overlay is open.
        /// </summary>
        public void OnFloatMenuShowClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            SlFloatButton.IsVisible = false;
            SlFloatButtonMenu.IsVisible = true;
            isActive = false;
        }
        /// <summary>
        /// Has no guard, so guarded handlers can call it to close the menu before their own work.
        /// </summary>
        public void OnFloatMenuHideClicked(object sender, EventArgs e)
        {
            SlFloatButtonMenu.IsVisible = false;
            SlFloatButton.IsVisible = true;
        }
        public void OnContactCenterClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                CommUtilsClass.ShowContactCenter(this);
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Runs inside showWaitAsync2. It sends the login (spaces and non-breaking spaces removed)
        /// and the password, then reports the result to RootPg. On failure the wait page shows the
        /// client and internal errors joined together.
        /// </summary>
        public void DoLogin()
        {
            DalroNo.LoginDataClass.Login(entLogin.Text.Replace(" ", "").Replace("\u00A0", ""), entPassword.Text, out oResult, out oClientError, out oInternalError);
            App.RootPg.SetRequestResult(oResult);
            if (!(oResult == "OK"))
            {
                App.RootPg.SetWaitPageError(oClientError + oInternalError);
            }
        }
        public void DoLoginDemo()
        {
            DalroNo.LoginDataClass.Login(ConfigClass.demologin, ConfigClass.demopassword, out oResult, out oClientError, out oInternalError);
            App.RootPg.SetRequestResult(oResult);
            if (!(oResult == "OK"))
            {
                App.RootPg.SetWaitPageError(oClientError + oInternalError);
            }
        }
        /// <summary>
        /// Follow-up to DoLogin: leaves the login form for the SMS step, clears the code and pin
        /// fields, and starts listening for the SMS. Releasing isActive here lets the SMS listener
        /// and the approve button act while the step is open.
        /// </summary>
        public void DoLoginOk()
        {
            StackLayoutLoginInput.IsVisible = false;
            SlFloatButton.IsVisible = false;
            entApprove.Text = ("");
            entPincodeLogin.Text = "";
            try
            {
                StartListenToSmsRetriever();
            } catch
            {
            }
            StackLayoutApproveLogin.IsVisible = true;
            isActive = false;
            App.RootPg.addPtococolApp("DoLoginOk = false");
        }
        /// <summary>
        /// The demo account takes the SMS step with a fixed code and approves at once. isActive is
        /// released first so that OnButApproveClicked is not blocked.
        /// </summary>
        public void DoLoginDemoOk()
        {
            StackLayoutLoginInput.IsVisible = false;
            SlFloatButton.IsVisible = false;
            entApprove.Text = ("123456");
            entPincodeLogin.Text = "";
            StackLayoutApproveLogin.IsVisible = true;
            isActive = false;
            App.RootPg.addPtococolApp("DoLoginDemoOk = false");
            OnButApproveClicked(null, null);
        }
        /// <summary>
        /// Sends the SMS code from entApprove, then reports the result to RootPg, with the joined
        /// error text on failure.
        /// </summary>
        public void DoApprove()
        {
            DalroNo.LoginDataClass.DoApprove(entApprove.Text, out oResult, out oClientError, out oInternalError);
            App.RootPg.SetRequestResult(oResult);
            if (!(oResult == "OK"))
            {
                App.RootPg.SetWaitPageError(oClientError + oInternalError);
            }
        }
        /// <summary>
        /// Hides every activation and SMS panel before navigation and sets the start page's
        /// vSelectedData to 1.
        /// </summary>
        public void DoApproveOk()
        {
            StackLayoutFirstLogin1_0.IsVisible = false;
            StackLayoutFirstLogin1_1.IsVisible = false;
            StackLayoutFirstLogin1_2.IsVisible = false;
            StackLayoutFirstLogin2.IsVisible = false;
            StackLayoutApproveLogin.IsVisible = false;
            App.StartPg.vSelectedData = 1;
        }
        /// <summary>
        /// Requests an activation code with the phone and the login, both with spaces and
        /// non-breaking spaces removed. At step 0 the login is empty unless StartActivationExt
        /// filled it.
        /// </summary>
        public void DoStartCode()
        {
            string vPhone = entPhone.Text.Replace(" ", "").Replace("\u00A0", "");
            string log = entFirstLogin.Text.Replace(" ", "").Replace("\u00A0", "");
            DalroNo.LoginDataClass.DoGetStartCode(vPhone, log, out oResult, out oClientError, out oInternalError);
            App.RootPg.SetRequestResult(oResult);
            if (!(oResult == "OK"))
            {
                App.RootPg.SetWaitPageError(oClientError + oInternalError);
            }
        }
        /// <summary>
        /// Moves to the code step and focuses the code field after 500 ms.
        /// </summary>
        public async void DoStartCodeOk()
        {
            StackLayoutFirstLogin1_0.IsVisible = false;
            StackLayoutFirstLogin1_1.IsVisible = true;
            try
            {
                entApproveFirstCode.Unfocus();
                await Task.Delay(500);
                entApproveFirstCode.Focus();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Sends the five activation values as typed. On "OK" the wait page shows the activation
        /// success message; otherwise it shows the joined errors.
        /// </summary>
        public void DoActivate()
        {
            DalroNo.LoginDataClass.DoActivate(entFirstLogin.Text, entFirstLoginApprove.Text, entFirstPassword.Text, entApproveFirstPassword.Text, entApproveFirstCode.Text, out oResult, out oClientError, out oInternalError);
            App.RootPg.SetRequestResult(oResult);
            if (oResult == "OK")
            {
                App.RootPg.SetWaitPageSuccess(DalroNo.LocalesClass.GetMessage("AlertOKActivation"));
            }
            else
            {
                App.RootPg.SetWaitPageError(oClientError + oInternalError);
            }
        }
        public void DoCurrencyStart()
        {
            DalroNo.CurrencyClass.CurrencyOnlineStart(currencyItemCollection);
        }
        /// <summary>
        /// Checks whether the saved ticket is still accepted, by requesting the basket counts with
        /// it. Only oResult is kept; the counts and the greeting are discarded. It blocks on the
        /// async loads because it is passed to showWaitAsync2 as a plain method. A demo session
        /// sends an empty ticket.
        /// </summary>
        public void DoBasketCountVerify()
        {
            oResult = ("");
            string vCountContract = ("");
            string vCountPayment = ("");
            string vWellcome = ("");
            string vticket = "";
            if (!App.RootPg.isDemoClient())
            {
                Task.Run(() => DalroNo.CommUtilsClass.SkLoadCredentialTicket()).GetAwaiter().GetResult();
                vticket = DalroNo.CommUtilsClass.SkGetParamByName("Ticket");
            }
            Task.Run(() => DalroNo.CommUtilsClass.SkLoadCredentialTimeValue()).GetAwaiter().GetResult();
            var vtimevalue  = DalroNo.CommUtilsClass.SkGetParamByName("TimeValue");
            DalroNo.ConfigClass.ticket = vticket;
            DalroNo.ConfigClass.timeValue = vtimevalue; 
            DalroNo.BasketClass.BasketCount(1, out oResult, out vCountContract, out vCountPayment, out vWellcome);
            App.RootPg.SetRequestResult(oResult);
        }
        /// <summary>
        /// Reads the stored client id and username for DoTouchIdInit. When the stored look-password
        /// flag is "1", the pin and the three password fields start unmasked, and their icon pairs
        /// are switched.
        /// </summary>
        public async void DoLoadInternalData()
        {
            await DalroNo.CommUtilsClass.SkLoadCredentials();
            await DalroNo.CommUtilsClass.SkLoadCredentialClientId();
            await DalroNo.CommUtilsClass.SkLoadCredentialLookPassword();
            oClientId = (App.RootPg.SkClientId);
            oClientLogin = (App.RootPg.SkUserName);
            if (App.RootPg.SkLookPassword == "1")
            {
                entFirstPassword.IsPassword = false;
                pwdFirstOpen.IsVisible = false;
                pwdFirstClose.IsVisible = true;
                entApproveFirstPassword.IsPassword = false;
                pwdAppFirstOpen.IsVisible = false;
                pwdAppFirstClose.IsVisible = true;
                entPassword.IsPassword = false;
                pwdOpen.IsVisible = false;
                pwdClose.IsVisible = true;
                entPincodeLogin.IsPassword = false;
                pwdPinClose.IsVisible = false;
                pwdPinOpen.IsVisible = true;
            }
        }
        /// <summary>
        /// Refreshes client data from the stored client id before DoTouchIdInit decides the screen.
        /// With no stored id it only clears the phone and rebuilds the greeting from the fields as
        /// they stand. It runs on the caller's thread without a wait page.
        /// </summary>
        public void DoClientDataByClientId()
        {
            vSelectedPhone = ("");
            vSelectedIdClient = App.RootPg.SkClientId;
            if ((vSelectedIdClient != null) && (vSelectedIdClient!=""))
            {
                // Call Server
                oClientCount = ("0");
                oClientId = ("");
                oClientStatus = ("-1");
                oClientLogin = App.RootPg.SkUserName;
                oClientIsActivate = ("0");
                oClientFio = ("");
                string vClientError = "";
                string vClientCounr = "";
                string vInternalError = "";
                DalroNo.ClientInfoClass.ClientDataByPhone(vSelectedPhone, vSelectedIdClient, vSelectedLogin, out oClientCount, out oClientId, out oClientStatus, out oClientLogin, out oClientIsActivate, out oClientFio, out vClientError, out vClientCounr, out vInternalError);
                App.RootPg.SetRequestResult(vClientError);
                if (!(vClientError == "OK"))
                {
                    App.RootPg.SetWaitPageError(vClientCounr + vInternalError);
                }
            }
            DoClientDataByClientIdOk();
        }
        /// <summary>
        /// Puts the client name into the greeting. An empty name leaves only the comma.
        /// </summary>
        public void DoClientDataByClientIdOk()
        {
            lblWellcome.Text = (DalroNo.LocalesClass.GetMessage("WellcomeToRB24").Replace("{fiouser},", oClientFio + ","));
        }
        /// <summary>
        /// Lookup by the phone and optional login taken in OnButLoadDataByPhone. It resets the
        /// client fields first, so a failed call still leaves the "nothing known" values.
        /// </summary>
        public void DoClientDataByPhone()
        {
            // Call Server
            oClientCount = ("0");
            oClientId = ("");
            oClientStatus = ("-1");
            oClientLogin = ("");
            oClientIsActivate = ("0");
            oClientFio = ("");
            string vClientError = "";
            string vClientCounr = "";
            string vInternalError = "";
            DalroNo.ClientInfoClass.ClientDataByPhone(vSelectedPhone, vSelectedIdClient, vSelectedLogin, out oClientCount, out oClientId, out oClientStatus, out oClientLogin, out oClientIsActivate, out oClientFio, out vClientError, out vClientCounr, out vInternalError);
            App.RootPg.SetRequestResult(vClientError);
            if (!(vClientError == "OK"))
            {
                App.RootPg.SetWaitPageError(vClientCounr + vInternalError);
            }
        }
        /// <summary>
        /// Chooses the next step from the lookup result. No login and several matches ("3") keeps
        /// the count, clears the rest and reruns DoTouchIdInit, which shows the login filter field.
        /// No login and count "0" opens registration. A login with status other than "1" is
        /// refused. Activation flag "1" asks to activate. Otherwise the login form opens.
        /// </summary>
        public async void DoClientDataByPhoneOk()
        {
            lblWellcome.Text = (DalroNo.LocalesClass.GetMessage("WellcomeToRB24").Replace("{fiouser},", oClientFio+","));
            SlentLogin.IsVisible = true;
            if ((oClientLogin == "") || (oClientLogin == null))
            {
                // login es not exists
                if ((oClientCount != "") && (oClientCount != null) && (oClientCount != "0") && (oClientCount != ("1")))
                {
                    oClientId = ("");
                    oClientStatus = ("-1");
                    oClientLogin = ("");
                    oClientIsActivate = ("0");
                    oClientFio = ("");
                    await DoTouchIdInit();
                    return;
                }
                if ((oClientCount != "") && (oClientCount != null) && (oClientCount == ("0")))
                {
                    // Query - new client
                    isActive = false;
                    OnButInfoClientRequestClicked(null, null);
                    return;
                }
            }else
            {
                // login es exists
                // check client status
                if ((oClientStatus != "") && (oClientStatus != null) && (oClientStatus != ("1")))
                {
                    isActive = false;
                    App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("EnterAccessDenied"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    return;
                }
                else
                {
                    entLogin.Text = (oClientLogin);
                    if ((oClientIsActivate != "") && (oClientIsActivate != null) && (oClientIsActivate == ("1")))
                    {
                        // request for first activation
                        isActive = false;
                        // StartActivationExt runs when the message is confirmed and goes straight
                        // into the activation wizard with the known login.
                        App.RootPg.showAppMessage2(0, DalroNo.LocalesClass.GetMessage("EnterStartActivateExt"), "", DalroNo.LocalesClass.GetMessage("OK"), "", StartActivationExt, SlPopupPage, SlPopupShadowPage);
                        return;
                    }
                    else
                    {
                        StackLayoutStartLoginByPhone.IsVisible = false;
                        StackLayoutLoginInput.IsVisible = true;
                        if (oClientLogin == DalroNo.ConfigClass.demologin)
                        {
                            try
                            {
                                entPassword.Text = (DalroNo.ConfigClass.demopassword);
                            }catch
                            {
                            }
                            SlentLogin.IsVisible = true;
                        }
                        else
                        {
                            SlentLogin.IsVisible = false;
                        }
                        await DoTouchIdInit();
                    }
                }
            }
        }
        /// <summary>
        /// Opens the activation wizard with the known login and the phone from the phone step,
        /// spaces removed. It then requests the activation code at once, skipping the manual phone
        /// step.
        /// </summary>
        void StartActivationExt()
        {
            OnButFirstLoginClicked(null, null);
            if ((oClientLogin != ("")) || (oClientLogin != null))
            {
                SlentFirstLogin.IsVisible = false;
                try
                {
                    entFirstLogin.Text = (oClientLogin);
                    var phone = entPhoneInit.Text;
                    this.entPhone.Text = phone.Replace(" ", "");
                    OnButFirstLogin0Clicked(null, null);
                }catch
                {
                }
            }
        }
        /// <summary>
        /// Starts the client lookup. The formatted phone must be at least 13 characters long,
        /// counting whatever formatting ToPhone inserts. Shorter input shows an error and keeps the
        /// flag released.
        /// </summary>
        public async void OnButLoadDataByPhone(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                entPhoneInit.Unfocus();
            }catch
            {
            }
            vSelectedPhone = entPhoneInit.Text;
            vSelectedLogin = entStartLogin.Text;
            if ((vSelectedPhone == null) || (vSelectedPhone == "") || (vSelectedPhone.Length < 13))
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertBadPhoneNumber"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            try
            {
                await App.RootPg.showWaitAsync2(DoClientDataByPhone, DoClientDataByPhoneOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Reformats each edit with ToPhone. Assigning Text raises TextChanged again, and the chain
        /// stops once ToPhone returns the text already present.
        /// </summary>
        void InputPhoneTextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).Text = CommUtilsClass.ToPhone(e.NewTextValue);
        }
        /// <summary>
        /// Resets the lookup fields to "nothing known". oClientFio is left as it is.
        /// </summary>
        public void ClearCurrentLogin()
        {
            // data fields
            oClientCount = ("0");
            oClientId = ("");
            oClientStatus = ("-1");
            oClientLogin = ("");
            oClientIsActivate = ("0");
        }
        /// <summary>
        /// Enter in the new-password field redraws the step after 500 ms and moves focus to the
        /// repeat field.
        /// </summary>
        public async void OnButPasswordEnter(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                entFirstPassword.Unfocus();
            }
            catch
            {
            }
            StackLayoutFirstLogin1_2.IsVisible = false;
            await Task.Delay(500);
            StackLayoutFirstLogin1_2.IsVisible = true;
            try
            {
                entApproveFirstPassword.Focus();
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// Eye icons pass an index through their first tap recognizer. Odd cases unmask a field and
        /// even cases mask it again: 1/2 pin, 3/4 password, 5/6 new password, 7/8 repeated
        /// password. A non-numeric parameter or an unknown index changes nothing.
        /// </summary>
        public void OnButPwdChangeClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            int vIndx;
            // The sender must be a Label whose first gesture recognizer is a TapGestureRecognizer;
            // any other sender makes the casts throw.
            if (!int.TryParse(((TapGestureRecognizer)((Label)sender).GestureRecognizers[0]).CommandParameter.ToString(), out vIndx))
            {
                isActive = false;
                return;
            }
            switch (vIndx)
            {
                case 1:
                    pwdPinClose.IsVisible = false;
                    pwdPinOpen.IsVisible = true;
                    entPincodeLogin.IsPassword = false;
                    break;
                case 2:
                    pwdPinOpen.IsVisible = false;
                    pwdPinClose.IsVisible = true;
                    entPincodeLogin.IsPassword = true;
                    break;
                case 3:
                    pwdClose.IsVisible = false;
                    pwdOpen.IsVisible = true;
                    entPassword.IsPassword = false;
                    break;
                case 4:
                    pwdOpen.IsVisible = false;
                    pwdClose.IsVisible = true;
                    entPassword.IsPassword = true;
                    break;
                case 5:
                    pwdFirstClose.IsVisible = false;
                    pwdFirstOpen.IsVisible = true;
                    entFirstPassword.IsPassword = false;
                    break;
                case 6:
                    pwdFirstOpen.IsVisible = false;
                    pwdFirstClose.IsVisible = true;
                    entFirstPassword.IsPassword = true;
                    break;
                case 7:
                    pwdAppFirstClose.IsVisible = false;
                    pwdAppFirstOpen.IsVisible = true;
                    entApproveFirstPassword.IsPassword = false;
                    break;
                case 8:
                    pwdAppFirstOpen.IsVisible = false;
                    pwdAppFirstClose.IsVisible = true;
                    entApproveFirstPassword.IsPassword = true;
                    break;
                default:
                    break;
            }
            isActive = false;
         }
        /// <summary>
        /// Builds the currency rate page under the wait popup and pushes it when the build
        /// succeeds.
        /// </summary>
        public async void OnImgRequestCurrensyClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            OnFloatMenuHideClicked(sender, e);
            try
            {
                await App.RootPg.showWaitAsync2(StartCurrencyRate, StartCurrencyRateOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        /// <summary>
        /// Builds the rate page and loads its data. A non-empty App.errortext discards the page so
        /// that StartCurrencyRateOk is left without one.
        /// </summary>
        public void StartCurrencyRate()
        {
            GC.Collect();
            pageCurrencyRate = new CurrencyRatePage();
            pageCurrencyRate.DoCurrency();
            if (App.errortext != "")
            {
                pageCurrencyRate = null;
                GC.Collect();
            }
        }
        public async void StartCurrencyRateOk()
        {
            await Navigation.PushAsync(pageCurrencyRate);
        }
        /// <summary>
        /// Shows WpViewAfter as a full-page cover between the start of a stored-ticket check and
        /// navigation.
        /// </summary>
        public void ShowStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = true;
        }
        public void ClearStaticWaitPage()
        {
            SlPopupWaitPage.IsVisible = false;
        }
        /// <summary>
        /// Adds the splash image, filling and cropping to the splash stack, then waits 200 ms so
        /// that it can render before the next start-up step.
        /// </summary>
        async Task DrawStartImage()
        {
            double vrealWidth = (stEmblema.Width) / 478;
            float vMargin = (float)(0);
            StartEmblema = new Image
            {
                IsOpaque = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,

                Source = ImageSource.FromResource("ValsaTo.img.radikstart.png")
            };
            StartEmblema.Margin = new Thickness(vMargin, vMargin);
            stEmblema.Children.Add(StartEmblema);
            await Task.Delay(200);
        }
        /// <summary>
        /// Copies each currency row into a new object in the start page's list. It appends and does
        /// not clear the target, so each call adds the full set again.
        /// </summary>
        void LoadCurrencyStartPage()
        {
            for(int i=0;i<currencyItemCollection.Count;i++)
            {
                CurrencyItemClass item = currencyItemCollection[i];
                App.StartPg.currencyItemCollection.Add(new CurrencyItemClass { image = item.image, datecurr = item.datecurr, currisostr = item.currisostr, curriso = item.curriso, currnbu = item.currnbu, currbuy = item.currbuy, currcell = item.currcell, currtext = item.currtext, curricon = item.curricon });
            }
        }
        /// <summary>
        /// Same handling as the SMS subscription in the constructor: the first digit run becomes
        /// the code and approval starts.
        /// </summary>
        private void ApplySmsCode(String code)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            try
            {
                if ((code != null) && (code != ""))
                {
                    var str = Regex.Match(code, @"\d+").Value;
                    entApprove.Text = str;
                    isActive = false;
                    OnButApproveClicked(null, null);
                }
            }
            catch
            {
            }
            isActive = false;
        }
        /// <summary>
        /// List cell with a single grid holding an icon label and a text label. The strings
        /// "curricon" and "currtext" match the CurrencyItemClass properties of the same names that
        /// LoadCurrencyStartPage copies.
        /// </summary>
        public class lstCurrencyCell : ViewCell
        {
            Grid grView = DalroNo.CreatorClass.CreatorGrid(new Grid(), null, "*", "*", null, null, false);
            public Label lbcurricon = DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTE,VTC", "NavigatePanel_Text", "80", "FA.Solid.LabelStyle", "curricon", null, null, null, null);
            public Label lbcurrtxt = DalroNo.CreatorClass.CreatorLabel(new Label(), "LBN,FB,VTC,HTE,HE,VFE", "NavigatePanel_Text", "70", null, "currtext", null, null, null, null);

            public lstCurrencyCell()
            {
                grView.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout
                {
                    Children = {
                        lbcurricon,
                        lbcurrtxt,
                    }
                }, "OH", null, null, null), 0, 0);

                View = grView;
            }
        }
    }
}
