/*
 * Builds the client's settings page as a scrolling stack of sections, where each button or switch
 * either sends work through App.RootPg.showWaitAsync2 or writes device storage directly. A handler
 * copies entry text into the v-fields on the UI thread, then passes a Do method that reads those
 * fields as the work step and a matching Ok or Err method that updates the view. isActive blocks a
 * second action while one is running, and isInit mutes the switch callbacks while code sets the
 * switches. A password change takes two requests: the first reveals the SMS-code block, and the
 * approval completes it and stores the new password for quick login. Every RootPg dialog call is
 * given this page's own popup layers, SlPopupPage and SlPopupShadowPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalroNo;

namespace ValsaTo
{
    /// <summary>
    /// "tools" menu page: the client's profile and settings. Server side: login change, password
    /// change with its SMS approval, access from many devices and a feedback note. Device side
    /// (SecureStorage and application properties, read by Login and App at the next start):
    /// quick login by PIN or fingerprint, NotAskSMS, LookPassword, theme and locale.
    /// DoCurrencyStart runs on the wait worker and must leave App.errortext "" on success.
    /// </summary>
    public class UserInfoPage : ContentPage
    {
        /// <summary>
        /// Busy flag. Each action handler sets it before its first await and clears it on every
        /// exit path, so a second tap while a request or dialog is running does nothing.
        /// OnButRetClicked sets it for good before removing the page.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// True only while code sets switch states (DoCurrencyStartOk, DoManyDevicesErr). The three
        /// toggle callbacks return at once while it is set, so loading or restoring a value does
        /// not send a request or write storage.
        /// </summary>
        bool isInit = false;

        /// <summary>
        /// Input copied from the entries on the UI thread before the wait starts. The Do methods
        /// read these fields instead of the views. vLogin also holds the current login, which the
        /// login-change and feedback requests send.
        /// </summary>
        string vLogin = "";
        string vNewLogin = "";
        string vOldPassword = "";
        string vNewPassword = "";
        string vApprovePassword = "";
        string vApproveCode = "";
        string vManyDevices = "";
        string vNotifyText = "";

        // Themes with a palette of their own in PrgConstants.GetMessageSelect.
        ObservableCollection<SprItemClass> themeItemCollection = new ObservableCollection<SprItemClass>
        {
            new SprItemClass { _currnumber = 0, id = "0", name = DalroNo.LocalesClass.GetMessage("ThemeColourDefault") },
            new SprItemClass { _currnumber = 1, id = "1", name = DalroNo.LocalesClass.GetMessage("ThemeColourDarkness") },
            new SprItemClass { _currnumber = 2, id = "5", name = DalroNo.LocalesClass.GetMessage("ThemeColourVip") },
            new SprItemClass { _currnumber = 3, id = "6", name = DalroNo.LocalesClass.GetMessage("ThemeColourFiftyRaldavo") },
            new SprItemClass { _currnumber = 4, id = "7", name = DalroNo.LocalesClass.GetMessage("ThemeColourNightRaldavo") },
        };

        /// <summary>
        /// One instance of each popup view, created in SetPopupData and held inside SlPopupPage.
        /// </summary>
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        SprSelectView SpView;

        /// <summary>
        /// Page layout: the empty header sits above StGrMain. In the grid, row 0 is the navigation
        /// panel, row 2 the scrolling sections, and rows 1 and 3 stay empty.
        /// </summary>
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,87*,1*", "*");

        /// <summary>
        /// Filled by DoCurrencyStartOk from ConfigClass and vLogin after the profile has loaded.
        /// </summary>
        Label lblFio = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "56");
        Label lblPhone = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "56");
        Label lblLogin = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "56");
        Label lblDateIdent = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "56");
        /// <summary>
        /// Shows the quick-login mode chosen by ShowTypeAuth. lblTheme and lblLocale follow the
        /// last pick so the user sees it before a restart.
        /// </summary>
        Label lblTypeAuth = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "56");
        Label lblTheme = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "56");
        Label lblLocale = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "56");
        /// <summary>
        /// Text fields read by the handlers. Login, approve code and feedback are trimmed, but
        /// passwords and PINs are taken exactly as typed.
        /// </summary>
        Entry entNewLogin, entOldPassword, entNewPassword, entApprovePassword, entApproveCode, entPincode, entPincodeApprove, entNotify;
        /// <summary>
        /// Hidden until DoPasswordChangeOk reveals it, and hidden again by DoPasswordChangeOk's
        /// counterpart DoApprovePasswordOk.
        /// </summary>
        StackLayout StackLayoutPasswordApprove;
        /// <summary>
        /// Switch callbacks fire on every change, including ones made by code, which is why they
        /// check isInit.
        /// </summary>
        StandartSwitchButton swManyDevices, swLookPassword, swNotAskSMS;

        /// <summary>
        /// Wait, shadow and popup layers of this page. They are handed to each RootPg dialog call
        /// so that messages, waits and the theme picker appear over this page.
        /// </summary>
        StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        /// <summary>
        /// Builds the static layout only. Data comes later through DoCurrencyStart and
        /// DoCurrencyStartOk.
        /// </summary>
        public UserInfoPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            Content = CreatorClass.CreatorStack(new StackLayout
            {
                Children = { StSlEmptyHaeder, StGrMain }
            }, "HFE,VFE", "ListInto_Background");

            // Back runs OnButRetClicked and the menu button runs OnButRetMainMenuClicked. No
            // handler is passed for the middle slot.
            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("ToolsHeader"),
                OnButRetClicked, null, OnButRetMainMenuClicked);
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            entNewLogin = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "Default", "70", "EnterNewLogin");
            entOldPassword = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "Password", "70", "EnterCurrentPassword");
            entNewPassword = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "Password", "70", "EnterNewPassword");
            entApprovePassword = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "Password", "70", "EnterRepeateNewPassword");
            entApproveCode = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "Numeric", "70", "EnterApproveCode");
            entPincode = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "PasswordNumeric", "70", "EnterApprovePinCode");
            entPincodeApprove = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "PasswordNumeric", "70", "EnterApprovePinCodeAdd");
            entNotify = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "Default", "70", "HelloNewTextNotify");

            // Switch states are set in DoCurrencyStartOk from server and stored values, under
            // isInit.
            swManyDevices = new StandartSwitchButton(null, "EnterManyDevices", "CentralPanel_IconActive", false, OnManyDevicesToggled);
            swLookPassword = new StandartSwitchButton(null, "ToolsLookPassword", "CentralPanel_IconActive", false, OnLookPasswordToggled);
            swNotAskSMS = new StandartSwitchButton(null, "SMSNotEnter", "CentralPanel_IconActive", false, OnNotAskSMSToggled);

            // Second step of the password change: the SMS code field and its approve button.
            StackLayoutPasswordApprove = CreatorClass.CreatorStack(new StackLayout
            {
                IsVisible = false,
                Children =
                {
                    CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,LBW", "CentralPanel_Text", "50", null, null, "ApproveCodeChange"),
                    entApproveCode,
                    CreatorClass.CreatorEntryLine(new BoxView()),
                    new StandartActiveButton("ApproveAction", "70", OnButApprovePasswordClicked)
                }
            }, "HFE");

            // The theme section passes OnButThemeClicked as the stack's tap handler, so tapping
            // the theme name opens the picker.
            StackLayout slTools = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Children =
                {
                    //- клиент
                    Section("ToolsUser", lblFio,
                        Caption("ToolsPhone"), lblPhone,
                        Caption("EnterLogin"), lblLogin,
                        Caption("DataNextIdantificate"), lblDateIdent),
                    //- смена логина
                    Section("ToolsLoginChange",
                        CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,LBW", "CentralPanel_Text", "46", null, null, "EnterNewLoginAlert"),
                        entNewLogin, CreatorClass.CreatorEntryLine(new BoxView()),
                        new StandartActiveButton("ToolsLoginChange", "70", OnButLoginChangeClicked)),
                    //- смена пароля
                    Section("ToolsPasswordChange",
                        entOldPassword, CreatorClass.CreatorEntryLine(new BoxView()),
                        entNewPassword, CreatorClass.CreatorEntryLine(new BoxView()),
                        entApprovePassword, CreatorClass.CreatorEntryLine(new BoxView()),
                        new StandartActiveButton("ToolsPasswordChange", "70", OnButPasswordChangeClicked),
                        StackLayoutPasswordApprove),
                    //- одновременный доступ
                    Section("ToolsManyDevice", swManyDevices),
                    //- способ входа в приложение
                    Section("ToolsEnter", lblTypeAuth,
                        entPincode, CreatorClass.CreatorEntryLine(new BoxView()),
                        entPincodeApprove, CreatorClass.CreatorEntryLine(new BoxView()),
                        new StandartActiveButton("ToolsEnterExt2", "70", OnButTypeAuthPinClicked),
                        new StandartActiveButton("ToolsEnterExt3", "70", OnButTypeAuthTouchClicked),
                        new StandartActiveButton("ToolsEnterExt1", "70", OnButTypeAuthPasswordClicked)),
                    //- отображение пароля, СМС
                    Section("ToolsLocaleChangeExt", swLookPassword, swNotAskSMS),
                    //- цветовая палитра
                    Section("MyTheme", CreatorClass.CreatorStack(new StackLayout { Children = { lblTheme } }, "HFE", null, OnButThemeClicked)),
                    //- язык приложения
                    Section("ToolsLocaleChange", lblLocale,
                        new StandartActiveButton("ToolsLocaleExt1", "70", OnButLocaleRuClicked),
                        new StandartActiveButton("ToolsLocaleExt2", "70", OnButLocaleUaClicked)),
                    //- отзыв
                    Section("ReestrationInNotifyHeader",
                        entNotify, CreatorClass.CreatorEntryLine(new BoxView()),
                        new StandartActiveButton("ReestrationInNotify", "70", OnButNotifyClicked)),
                    new StackLayout { HeightRequest = 20 }
                }
            }, "HFE", "ListInto_Background");

            // Only the section stack scrolls. The navigation panel in row 0 stays fixed.
            StGrMain.Children.Add(new StandartScrollView { Content = slTools }, 0, 2);

            // Added after the content and spanning all four rows, so the layers cover the whole
            // page. The later popup layer sits above the shadow and wait layers.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0); Grid.SetRowSpan(SlPopupWaitPage, 4);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0); Grid.SetRowSpan(SlPopupShadowPage, 4);
            StGrMain.Children.Add(SlPopupPage, 0, 0); Grid.SetRowSpan(SlPopupPage, 4);

            // Must run after the layers exist, because it fills SlPopupPage.
            SetPopupData();
        }

        /// <summary>
        /// Smaller caption label placed above each profile value in the client section.
        /// </summary>
        static Label Caption(string key)
        {
            return CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "46", null, null, key);
        }

        /// <summary>
        /// One block of the page: a bold header over its views on the list background.
        /// </summary>
        static StackLayout Section(string header, params View[] views)
        {
            // Inner padded stack holding the header and views; CreatorMaterialStack then wraps it
            // on the list background.
            StackLayout sl = new StackLayout { Padding = new Thickness(10, 10, 10, 10) };
            sl.Children.Add(CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "60", null, null, header));
            foreach (View v in views) sl.Children.Add(v);
            return CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 5),
                Children = { CreatorClass.CreatorMaterialStack(sl, "List_Background", null, 0, 0) }
            }, "HFE");
        }

        /// <summary>
        /// Gives the page exactly one wait, message, error, request, menu and picker view, all
        /// inside SlPopupPage, the layer passed to every RootPg dialog call below.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            SpView = new SprSelectView();
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupPage.Children.Add(SpView);
        }

        #region Загрузка данных
        /// <summary>
        /// Worker: the profile (Client/getClientData into ConfigClass), the login
        /// (Client/getClientIdData) and the stored device settings.
        /// </summary>
        public void DoCurrencyStart()
        {
            // Worker step. Both requests run in order, and the first result other than "OK" stops
            // the method with the client and internal error texts joined together.
            string vResult = "", vClientError = "", vInternalError = "", vPhone = "";
            // Loads the profile into ConfigClass, which DoCurrencyStartOk reads for name, phone,
            // identification date and the many-devices flag.
            ClientInfoClass.ClientIfnoStart(out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            // Writes vLogin and vNewLogin straight into the fields. The phone returned here goes
            // to a local, and the phone label uses ConfigClass.phone instead.
            ClientInfoClass.ClientDataById(out vPhone, out vLogin, out vNewLogin, out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            // The method is synchronous on the worker, so the storage loads are awaited with
            // Wait(). They finish before DoCurrencyStartOk reads the App.RootPg Sk values.
            CommUtilsClass.SkLoadCredentials().Wait();
            CommUtilsClass.SkLoadNotAskSMS().Wait();
        }

        public void DoCurrencyStartOk()
        {
            // Setting the switches from code raises their callbacks; isInit keeps those from
            // sending a many-devices request or rewriting storage.
            isInit = true;
            lblFio.Text = ConfigClass.fio;
            lblPhone.Text = ConfigClass.phone;
            lblLogin.Text = vLogin;
            lblDateIdent.Text = ConfigClass.dateIdent;
            // Only "1" turns a switch on. Any other value, including null, leaves it off.
            swManyDevices.SetSwitchData(ConfigClass.ismanydevices == "1" ? 1 : 0);
            swLookPassword.SetSwitchData(App.RootPg.SkLookPassword == "1" ? 1 : 0);
            swNotAskSMS.SetSwitchData(App.RootPg.SkNotAskSMS == "1" ? 1 : 0);
            isInit = false;
            ShowTypeAuth();
            // Starts from the first theme, then overrides with the item whose id equals SkTheme.
            // An unknown or null SkTheme leaves the first name shown. Example: SkTheme "6" matches
            // the item at index 3.
            lblTheme.Text = themeItemCollection[0].name;
            foreach (SprItemClass it in themeItemCollection)
            {
                if (it.id == App.RootPg.SkTheme) lblTheme.Text = it.name;
            }
            // Only "UA" shows the second locale. Anything else, including an unset property, shows
            // the first.
            string sLocale = CommUtilsClass.GetAppProperty("locale");
            lblLocale.Text = DalroNo.LocalesClass.GetMessage(sLocale == "UA" ? "ToolsLocaleExt2" : "ToolsLocaleExt1");
        }

        /// <summary>
        /// The way Login will open: TypeAuth "2" = PIN, "1" with TouchID "1" = fingerprint,
        /// anything else = login and password.
        /// </summary>
        void ShowTypeAuth()
        {
            // Example: TypeAuth "1" with TouchId "0" falls through to login and password. TypeAuth
            // "2" shows PIN whatever TouchId holds.
            string key = "LoginTypeAuthLoginPassword";
            if (App.RootPg.SkTypeAuth == "2") key = "LoginTypeAuthPinCode";
            else if (App.RootPg.SkTypeAuth == "1" && App.RootPg.SkTouchId == "1") key = "LoginTypeAuthToichId";
            lblTypeAuth.Text = DalroNo.LocalesClass.GetMessage(key);
        }
        #endregion

        #region Смена логина
        async void OnButLoginChangeClicked(object sender, EventArgs e)
        {
            // The guard pattern repeats in each action handler below: return if busy, set busy,
            // and clear it on the validation exit and after the wait.
            if (isActive) return;
            isActive = true;
            // Unfocus closes the keyboard before the popup. Any exception it throws is ignored so
            // the action still runs.
            try { entNewLogin.Unfocus(); } catch { }
            // Replace removes inner spaces as well, so " ab c " becomes "abc". Trim then removes
            // any other edge whitespace.
            vNewLogin = entNewLogin.Text == null ? "" : entNewLogin.Text.Replace(" ", "").Trim();
            if (vNewLogin == "")
            {
                ShowError("AlertNotLogin");
                isActive = false;
                return;
            }
            // DoLoginChange is the work step and DoLoginChangeOk the follow-up. No error step is
            // given, so on failure the entry keeps the typed login.
            await App.RootPg.showWaitAsync2(DoLoginChange, DoLoginChangeOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            // Runs after the wait ends, with isActive already cleared.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void DoLoginChange()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            // Sends the login as it was loaded or last changed, together with the new one.
            ClientInfoClass.ClientLoginChangeById(vLogin, vNewLogin, out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            App.RootPg.SetWaitPageSuccess(DalroNo.LocalesClass.GetMessage("SuccessMove"));
        }

        /// <summary>
        /// vLogin takes the new value, so a later login change or feedback request sends it.
        /// </summary>
        public void DoLoginChangeOk()
        {
            lblLogin.Text = vLogin = vNewLogin;
            entNewLogin.Text = "";
        }
        #endregion

        #region Смена пароля
        /// <summary>
        /// Checks run in order and the first failure is the one shown. Example: old "x", new "a1",
        /// repeat "a2" reports the mismatch before the strength check in IsPasswordCorrect runs.
        /// </summary>
        async void OnButPasswordChangeClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try { entOldPassword.Unfocus(); entNewPassword.Unfocus(); entApprovePassword.Unfocus(); } catch { }
            vOldPassword = entOldPassword.Text ?? "";
            vNewPassword = entNewPassword.Text ?? "";
            vApprovePassword = entApprovePassword.Text ?? "";
            string vError = "";
            if (vOldPassword == "") vError = "AlertNotPassword";
            else if (vNewPassword == "") vError = "AlertNotNewPassword";
            else if (vApprovePassword == "") vError = "AlertNotApprovePassword";
            else if (vNewPassword != vApprovePassword) vError = "AlertApproveNotEqPassword";
            else if (!CommUtilsClass.IsPasswordCorrect(vNewPassword)) vError = "AlertNotPasswordCorrect";
            if (vError != "")
            {
                ShowError(vError);
                isActive = false;
                return;
            }
            await App.RootPg.showWaitAsync2(DoPasswordChange, DoPasswordChangeOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void DoPasswordChange()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            // Sends old, new and repeated passwords. On "OK" the follow-up reveals the code block;
            // the password is not stored yet.
            ClientInfoClass.ClientChangePassword(vOldPassword, vNewPassword, vApprovePassword, out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK") App.RootPg.SetWaitPageError(vClientError + vInternalError);
        }

        /// <summary>
        /// The server has sent an SMS code; the change is finished by OnButApprovePasswordClicked.
        /// </summary>
        public void DoPasswordChangeOk()
        {
            // Clears any code left from an earlier attempt before the block is shown.
            entApproveCode.Text = "";
            StackLayoutPasswordApprove.IsVisible = true;
        }

        async void OnButApprovePasswordClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try { entApproveCode.Unfocus(); } catch { }
            // Only edge whitespace is trimmed; the code is otherwise sent as typed.
            vApproveCode = entApproveCode.Text == null ? "" : entApproveCode.Text.Trim();
            if (vApproveCode == "")
            {
                ShowError("AlertNotApproveCode");
                isActive = false;
                return;
            }
            await App.RootPg.showWaitAsync2(DoApprovePassword, DoApprovePasswordOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void DoApprovePassword()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            // Confirms the pending change with the SMS code. vNewPassword still holds the value
            // sent in the first step, and DoApprovePasswordOk stores it.
            LoginDataClass.DoApprovePassword(vApproveCode, out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            App.RootPg.SetWaitPageSuccess(DalroNo.LocalesClass.GetMessage("SuccessMove"));
        }

        /// <summary>
        /// The stored password is what quick login falls back to, so it follows the change.
        /// </summary>
        public async void DoApprovePasswordOk()
        {
            // Returns the section to its starting state: block hidden and all three password
            // fields empty.
            StackLayoutPasswordApprove.IsVisible = false;
            entOldPassword.Text = "";
            entNewPassword.Text = "";
            entApprovePassword.Text = "";
            // Only the password argument is non-null, so the stored touch ID, auth type and PIN
            // are kept.
            await SaveCredentials(null, null, null, vNewPassword);
        }
        #endregion

        #region Одновременный доступ
        /// <summary>
        /// The switch has already changed when this runs, so GetSwitchData gives the wanted state,
        /// sent as "1" or "0".
        /// </summary>
        async void OnManyDevicesToggled()
        {
            if (isInit) return;
            vManyDevices = swManyDevices.GetSwitchData() == 1 ? "1" : "0";
            isActive = true;
            // No success step, because the switch already shows the new state. The error step puts
            // it back.
            await App.RootPg.showWaitAsync2(DoManyDevices, null, DoManyDevicesErr, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void DoManyDevices()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            // Sends the flag only. ConfigClass.ismanydevices is not changed here, so
            // DoManyDevicesErr restores the loaded value.
            ClientInfoClass.ClientManyDevices(vManyDevices, out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK") App.RootPg.SetWaitPageError(vClientError + vInternalError);
        }

        /// <summary>
        /// The switch goes back to the value the server still has.
        /// </summary>
        public void DoManyDevicesErr()
        {
            // isInit stops the restore from calling OnManyDevicesToggled and sending the old value
            // again.
            isInit = true;
            swManyDevices.SetSwitchData(ConfigClass.ismanydevices == "1" ? 1 : 0);
            isInit = false;
        }
        #endregion

        #region Способ входа
        /// <summary>
        /// Writes the quick-login keys that Login reads through SkLoadCredentials (TouchID,
        /// TypeAuth, PinCode, Password); a null argument keeps the stored value. The other stored
        /// credentials are written back unchanged.
        /// </summary>
        async Task SaveCredentials(string touchid, string typeauth, string pincode, string password)
        {
            // Reloads every stored part into App.RootPg first, because SkSaveCredentials writes
            // all keys at once. Without these loads, the save would write back whatever App.RootPg
            // held at that moment.
            await CommUtilsClass.SkLoadCredentials();
            await CommUtilsClass.SkLoadCredentialTicket();
            await CommUtilsClass.SkLoadCredentialClientId();
            await CommUtilsClass.SkLoadCredentialTimeValue();
            // Defaults when neither the argument nor the stored value exists: touch "0", type "0",
            // theme "0", and "" for the rest. Example: a PIN save passes ("0", "2", "1234", null),
            // so the password stays SkPassword.
            await CommUtilsClass.SkSaveCredentials(App.RootPg.SkUserName ?? "",
                password ?? App.RootPg.SkPassword ?? "",
                touchid ?? App.RootPg.SkTouchId ?? "0",
                typeauth ?? App.RootPg.SkTypeAuth ?? "0",
                pincode ?? App.RootPg.SkPincode ?? "",
                App.RootPg.SkTicket ?? "", App.RootPg.SkClientId ?? "", App.RootPg.SkTimeValue ?? "",
                App.RootPg.SkTheme ?? "0");
        }

        async void OnButTypeAuthPinClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try { entPincode.Unfocus(); entPincodeApprove.Unfocus(); } catch { }
            // Rules in order: both fields filled, then at least four digits only, then equal.
            // Example: "123" or "12a4" fails the size rule; "1234" against "1243" fails equality.
            string vPin = entPincode.Text ?? "";
            string vPinApprove = entPincodeApprove.Text ?? "";
            string vError = "";
            if (vPin == "" || vPinApprove == "") vError = "AlertNotPinCode";
            else if (!System.Text.RegularExpressions.Regex.IsMatch(vPin, "^[0-9]{4,}$")) vError = "AlertNotPinCodeSize";
            else if (vPin != vPinApprove) vError = "AlertNotPinCodeEqual";
            if (vError != "")
            {
                ShowError(vError);
                isActive = false;
                return;
            }
            // Choosing a PIN turns fingerprint off and sets type "2", which ShowTypeAuth shows as
            // PIN.
            await SaveCredentials("0", "2", vPin, null);
            entPincode.Text = "";
            entPincodeApprove.Text = "";
            SavedTypeAuth();
        }

        async void OnButTypeAuthTouchClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            // Passing "" instead of null replaces the stored PIN with an empty one.
            await SaveCredentials("1", "1", "", null);
            SavedTypeAuth();
        }

        async void OnButTypeAuthPasswordClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            // Both quick modes turned off and the PIN emptied, so Login falls back to login and
            // password.
            await SaveCredentials("0", "0", "", null);
            SavedTypeAuth();
        }

        /// <summary>
        /// Last step of every auth handler. It refreshes the label from App.RootPg, confirms the
        /// change, and releases the isActive flag those handlers leave set.
        /// </summary>
        void SavedTypeAuth()
        {
            ShowTypeAuth();
            App.RootPg.showAppMessage2(0, DalroNo.LocalesClass.GetMessage("SuccessMove"), DalroNo.LocalesClass.GetMessage("ToolsEnter"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }
        #endregion

        #region Отображение пароля, СМС
        /// <summary>
        /// Device-only setting, written straight to storage with no server request.
        /// </summary>
        async void OnLookPasswordToggled()
        {
            if (isInit) return;
            await CommUtilsClass.SkSaveCredentialLookPassword(swLookPassword.GetSwitchData() == 1 ? "1" : "0");
        }

        async void OnNotAskSMSToggled()
        {
            if (isInit) return;
            await CommUtilsClass.SkSaveCredentialNotAskSMS(swNotAskSMS.GetSwitchData() == 1 ? "1" : "0");
        }
        #endregion

        #region Тема и язык
        /// <summary>
        /// Opens the picker over the fixed theme list with the filter hidden ("nofilter").
        /// SetSelectedTheme runs only when a row is picked.
        /// </summary>
        void OnButThemeClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            App.RootPg.showSprItemViewDialog("0", themeItemCollection, SetSelectedTheme, DalroNo.LocalesClass.GetMessage("SelectNewTheme"), null, "nofilter", null, SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// The theme is read once at start (App → RootPage.loadMainTheme), so it shows after a
        /// restart. MainThemeApp follows too, because Login saves it again with the credentials.
        /// </summary>
        public async void SetSelectedTheme()
        {
            // The picker sets the index to -1 before showing, and cancelling leaves it there. The
            // range check also rejects any index outside the list. Example: the third row gives 2,
            // so it = id "5".
            if (App.RootPg.DialogModalItemIndex < 0 || App.RootPg.DialogModalItemIndex >= themeItemCollection.Count) return;
            SprItemClass it = themeItemCollection[App.RootPg.DialogModalItemIndex];
            // Stores the item's id, not its position. The ids 0, 1, 5, 6, 7 are not consecutive.
            await App.RootPg.saveMainTheme(it.id);
            App.RootPg.MainThemeApp = it.id;
            lblTheme.Text = it.name;
            ShowRestartInfo();
        }

        /// <summary>
        /// The two buttons store the codes "RU" and "UA".
        /// </summary>
        void OnButLocaleRuClicked(object sender, EventArgs e)
        {
            SetLocale("RU");
        }

        void OnButLocaleUaClicked(object sender, EventArgs e)
        {
            SetLocale("UA");
        }

        /// <summary>
        /// The locale property is read once at start (App constructor).
        /// </summary>
        void SetLocale(string sLocale)
        {
            // Only the property is written. The new locale applies at the next start, and
            // ShowRestartInfo says so.
            if (isActive) return;
            CommUtilsClass.SetAppProperty("locale", sLocale);
            lblLocale.Text = DalroNo.LocalesClass.GetMessage(sLocale == "UA" ? "ToolsLocaleExt2" : "ToolsLocaleExt1");
            ShowRestartInfo();
        }

        /// <summary>
        /// Shared by theme and locale changes, since neither applies before a restart.
        /// </summary>
        void ShowRestartInfo()
        {
            App.RootPg.showAppMessage2(0, DalroNo.LocalesClass.GetMessage("SelectThemeOk"), DalroNo.LocalesClass.GetMessage("SelectTheme"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
        }
        #endregion

        #region Отзыв
        /// <summary>
        /// Same guard and wait pattern as the login change, with the feedback text trimmed and
        /// required.
        /// </summary>
        async void OnButNotifyClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try { entNotify.Unfocus(); } catch { }
            vNotifyText = entNotify.Text == null ? "" : entNotify.Text.Trim();
            if (vNotifyText == "")
            {
                ShowError("AlertNotNotifyText");
                isActive = false;
                return;
            }
            await App.RootPg.showWaitAsync2(DoNotify, DoNotifyOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void DoNotify()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            // Sends ConfigClass profile data with vLogin and the text. The third value is passed
            // as "".
            LoginDataClass.LoginInfoNotify(ConfigClass.clientid, ConfigClass.fio, "", ConfigClass.phone, vLogin, vNotifyText,
                out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            App.RootPg.SetWaitPageSuccess(DalroNo.LocalesClass.GetMessage("AlertNotifySaveOk"));
        }

        public void DoNotifyOk()
        {
            // Cleared only by the follow-up, so a failed send keeps the text for another try.
            entNotify.Text = "";
        }
        #endregion

        #region Навигация
        /// <summary>
        /// Error messages pass 1 as the first argument, while the success and restart messages pass
        /// 0.
        /// </summary>
        void ShowError(string key)
        {
            App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage(key), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// A first back press closes an open popup instead of leaving the page. isActive is then
        /// set and never cleared, so nothing else runs while the page is removed.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            if (SlPopupPage.IsVisible)
            {
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                return;
            }
            isActive = true;
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Opens the main menu in this page's popup layers unless an action is running.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// The hardware back button is routed through OnButRetClicked on the main thread. Returning
        /// true marks the press as handled, so the platform does not pop the page itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() => { OnButRetClicked(null, null); });
            return true;
        }
        #endregion
    }
}
