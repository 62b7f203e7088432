/*
 * Drives a two-step registration screen: the user enters a phone number, then an approval code,
 * and on success the page hands off to a newly built CameraPage. The constructor builds two panels
 * in the same grid cell and shows only one at a time, plus popup and shadow layers that the wait
 * and message dialogs draw into. Each button or entry handler checks and sets isActive so that
 * only one action runs at once. The login step stores oVId, which the approve step sends back. The
 * approve step fills oClientId, which is passed to the camera page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace ValsaTo
{
    public class InfoRegisterDocPage : ContentPage
    {
        /// <summary>
        /// Busy flag shared by all handlers; while true, taps, completions and back presses are
        /// ignored.
        /// </summary>
        public bool isActive;

        /// <summary>
        /// Filled by the data-layer calls through out parameters; "OK" in oResult is the only value
        /// treated as success.
        /// </summary>
        public string oResult;
        public string oClientError;
        public string oInternalError;


        /// <summary>
        /// Set by the login step and needed by the approve step, so approval only makes sense after
        /// a successful login request.
        /// </summary>
        public string oVId;
        public string oClientId;


        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;

        /// <summary>
        /// Exposes the popup and shadow layers to other code; they are assigned in SetPopupData.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        public DalroNo.StandartMainEmptyHeader StSlEmptyHaeder = new DalroNo.StandartMainEmptyHeader();
        public DalroNo.StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// The grid is built from a star-height string. The navigation panel sits in row 0, the
        /// input panels in row 2, and the popup layers span four rows from row 0.
        /// </summary>
        public Grid StGrMain = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "12*,8*,75*,5*", "*");

        StackLayout StackLayoutLoginInput;
        StackLayout StackLayoutButtonLogin;

        Entry entPhone;

        StackLayout StackLayoutApproveLogin;
        StackLayout StackLayoutButtonApprove;
        Entry entApprove;



        /// <summary>
        /// Overlay layers placed over the whole grid, passed to every App.RootPg dialog call on
        /// this page.
        /// </summary>
        DalroNo.StandartMainPageSlPopShadow SlPopupShadowPage = new DalroNo.StandartMainPageSlPopShadow();
        DalroNo.StandartMainPageSlPopup SlPopupPage = new DalroNo.StandartMainPageSlPopup();

        public InfoRegisterDocPage()
        {

            oResult = "";
            oClientError = "";
            oInternalError = "";


            oVId = "";
            oClientId = "";


            NavigationPage.SetHasNavigationBar(this, false);
            StackLayout StLayer = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("ListInto_Background")) };
            StLayer.Children.Add(StSlEmptyHaeder);
            StLayer.Children.Add(StGrMain);



            Content = StLayer;



            StSlNavigatePanel = new DalroNo.StandartNavigateTopPanel("ReestrationInImage", OnButRetClicked);

            // Pressing the keyboard's done key on the phone entry runs OnButPhoneCompleted. On the
            // code entry it goes straight to OnButApproveClicked.
            entPhone = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC, HTS,HS", "Numeric", "70", "ReestrationPhone", null, null, OnButPhoneCompleted);
            entApprove = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC, HTS,HC", "Numeric", "70", "EnterApproveCode", null, null, OnButApproveClicked);




            // Both button rows pair a "return" label that closes the page with a forward button
            // for the current step.
            StackLayoutButtonLogin = DalroNo.CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 20,

                Margin = new Thickness(10, 0, 10, 0),
                Children = {
                        DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTC", "CentralPanel_Text", "70",  null,null,"ReturnStep", null, OnButRetClicked),
                        new DalroNo.StandartActiveButton("NextStep", "70",OnButLoginClicked),
                    }
            }, "OH,HFE");





            StackLayoutButtonApprove = DalroNo.CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(0, 30, 0, 00),
                Spacing = 20,

                Margin = new Thickness(10, 0, 10, 0),
                Children = {
                        DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTC", "CentralPanel_Text", "70",  null,null,"ReturnStep", null, OnButRetClicked),
                        new DalroNo.StandartActiveButton("ReestrationApprove","70",OnButApproveClicked),
                    }
            }, "OH,HFE");




            StackLayoutLoginInput = DalroNo.CreatorClass.CreatorStack(new StackLayout
            {
                Margin = new Thickness(20, 0, 20, 0),
                Padding = new Thickness(0, 0, 0,0),
                Spacing = 0,
                Children =
                {

                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "50","HelloNewUserDoc"),
                    entPhone,
                    DalroNo.CreatorClass.CreatorEntryLine(new BoxView()),
                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HS,HTC,VTC,FB", "CentralPanel_Text", "50","ReestrationPhoneExample"),
                    new StackLayout { HeightRequest =  20 },
                    StackLayoutButtonLogin
                }
                      ,
            }, "HFE,VFE", "ListInto_Background");



            // Starts hidden and shares grid cell (0,2) with the login panel; DoInfoLoginDocOk
            // swaps their visibility.
            StackLayoutApproveLogin = DalroNo.CreatorClass.CreatorStack(new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(20, 0, 20, 0),
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                Children =
                {

                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HC,VC,HTC", "CentralPanel_Text", "50","ReestrationApproveCode"),
                    entApprove,
                    DalroNo.CreatorClass.CreatorEntryLine(new BoxView()),
                    new StackLayout { HeightRequest =  10 },
                    StackLayoutButtonApprove
                }
                      ,
            }, "HFE,VFE");






            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StackLayoutLoginInput, 0, 2);
            StGrMain.Children.Add(StackLayoutApproveLogin, 0, 2);
            // The overlays are added after the panels, so Grid draws them on top; the row span of
            // four makes them cover every row.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 4);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 4);

            entPhone.Text = "";

            // Must run after the overlays are in the grid, since it fills SlPopupPage with the
            // dialog views.
            SetPopupData();
        }


        /// <summary>
        /// Adds one instance each of the wait, message, error and request views to the popup layer,
        /// then publishes both layers through the public fields.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void Handle_BannerItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Opens the tapped banner's href with the system launcher; the null check skips the event
        /// raised when the selection is cleared.
        /// </summary>
        void Handle_BannerItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;
            isActive = true;
            Xamarin.Essentials.Launcher.OpenAsync(new Uri(((DalroNo.BannerItemClass)((ListView)sender).SelectedItem).href));
            isActive = false;

        }
        protected override void OnAppearing()
        {

            base.OnAppearing();
        }

        /// <summary>
        /// Closes the page by removing it from the navigation stack, unless another action is
        /// running.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the page is removed only through
        /// OnButRetClicked and its isActive check.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() => {
                OnButRetClicked(null, null);
            });

            return true;
        }


        /// <summary>
        /// Briefly hides the phone panel for one second, then continues with the login request.
        /// </summary>
        public async void OnButPhoneCompleted(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try
            {
                entPhone.Unfocus();
            }
            catch (Exception)
            {
            }

            StackLayoutLoginInput.IsVisible = false;
            await Task.Delay(1000);
            StackLayoutLoginInput.IsVisible = true;
            // isActive must be cleared before calling OnButLoginClicked, otherwise that method's
            // guard would return at once and no request would be sent.
            isActive = false;
            OnButLoginClicked(sender, e);
        }
        /// <summary>
        /// Checks that a phone number was entered, then passes the request and its follow-up to the
        /// shared wait dialog.
        /// </summary>
        public async void OnButLoginClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try
            {
                entPhone.Unfocus();
            }
            catch (Exception)
            {
            }

            // An empty or null phone shows a localized alert in the popup layer and releases the
            // busy flag without contacting the server.
            if (entPhone.Text == "" || entPhone.Text == null)
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotPhone"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            try
            {
                // DoInfoLoginDoc does the request and DoInfoLoginDocOk switches to the code panel.
                // The surrounding catch means isActive is still reset below if this call throws.
                await App.RootPg.showWaitAsync2(DoInfoLoginDoc, DoInfoLoginDocOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch (Exception)
            {

            }
            isActive = false;

        }

        public async void OnButApproveClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try
            {
                entApprove.Unfocus();
            }
            catch (Exception)
            {
            }

            // Same empty-or-null check as the phone step, using the approval-code alert text.
            if (entApprove.Text == "" || entApprove.Text == null)
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("AlertNotApproveCode"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            oResult = "";
            try
            {
                await App.RootPg.showWaitAsync2(DoInfoApproveDoc, DoInfoApproveDocOk, null, SlPopupPage, SlPopupShadowPage);
            }
            catch (Exception)
            {

            }
            isActive = false;

        }


        /// <summary>
        /// Resets the result fields, sends the phone number, and reports the outcome to the root
        /// page's wait dialog.
        /// </summary>
        public void DoInfoLoginDoc()
        {
            oResult = "";
            oClientError = "";
            oInternalError = "";


            // The out parameters overwrite oVId and all result strings, even when the request
            // fails.
            DalroNo.LoginDataClass.LoginInfoDoc(entPhone.Text, out oVId, out oResult, out oClientError, out oInternalError);
            App.RootPg.SetRequestResult(oResult);
            if (oResult != "OK")
            {
                // The client and internal error texts are joined directly, so the dialog shows
                // whichever of them is non-empty, or both run together.
                App.RootPg.SetWaitPageError(oClientError + oInternalError);
                return;
            }

        }

        /// <summary>
        /// Swaps the phone panel for the approval panel and clears any code left from an earlier
        /// attempt.
        /// </summary>
        public void DoInfoLoginDocOk()
        {
            StackLayoutLoginInput.IsVisible = false;
            entApprove.Text = "";
            StackLayoutApproveLogin.IsVisible = true;
        }



        /// <summary>
        /// Sends the code together with oVId from the login step; on "OK", oClientId holds the
        /// value later given to the camera page.
        /// </summary>
        public void DoInfoApproveDoc()
        {
            DalroNo.LoginDataClass.DoApproveDocInfo(entApprove.Text, oVId, out oClientId, out oResult, out oClientError, out oInternalError);
            App.RootPg.SetRequestResult(oResult);
            if (oResult != "OK")
            {
                App.RootPg.SetWaitPageError(oClientError + oInternalError);
                return;
            }
            App.RootPg.SetWaitPageSuccess(DalroNo.LocalesClass.GetMessage("ReestrationSuccess"));


        }


        /// <summary>
        /// Runs after approval: hides the code panel, prepares a CameraPage for the client, and
        /// either opens it or closes this page.
        /// </summary>
        public async void DoInfoApproveDocOk()
        {
            StackLayoutApproveLogin.IsVisible = false;
            try
            {
                // The camera page is stored on App and receives the client id before its own
                // DoCamera step runs through the wait dialog.
                App.CameraPg = new CameraPage();

                App.CameraPg.vInfoClientId = oClientId;

                await App.RootPg.showWaitAsync2(App.CameraPg.DoCamera, App.CameraPg.DoCameraOk, null, SlPopupPage, SlPopupShadowPage);
                // A non-empty App.errortext counts as a camera failure. The page reference is
                // dropped, and after a three-second pause this page closes without opening the
                // camera.
                if (App.errortext != "")
                {
                    App.CameraPg = null;
                    await Task.Delay(3000);
                    Navigation.RemovePage(this);
                    return;
                }

                // The camera page is pushed before this page is removed, so the registration page
                // never returns after a successful hand-off.
                await Navigation.PushAsync(App.CameraPg);
                Navigation.RemovePage(this);
            }
            catch (Exception)
            {
            }
        }
    }

}
