/*
 * Builds a registration screen with two panels that share one grid row: a form for phone, last,
 * first and middle name, and an approval-code panel that starts hidden. Popup and shadow layers
 * sit above both panels and span every row. Completing each entry hides the form for a second and
 * then moves focus to the next entry; the last entry or the Next button validates the form and
 * hands DoInfoLogin and DoInfoLoginOk to App.RootPg.showWaitAsync2, which uses this page's popup
 * layers. Every handler shares the isActive flag, so a second tap or keyboard completion is
 * ignored while one is running. Results are kept in the o-prefixed fields, and the page removes
 * itself once the approve step reports "OK".
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using DalroNo;
using ZXing.Net.Mobile.Forms;
using NordaLia;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ValsaTo
{
	public partial class InfoRegisterPage : ContentPage
	{
		/// <summary>
		/// Re-entry guard shared by the handlers; the focus and submit handlers set it first and
		/// clear it on every exit path, so a tap during a delay or request returns at once.
		/// </summary>
		public Boolean isActive;
		/// <summary>
		/// Filled through out parameters of LoginDataClass; the value "OK" means success and is the
		/// only value the page acts on.
		/// </summary>
		public String oResult;
		/// <summary>
		/// Client and internal errors are joined into one wait-page error string, e.g. "A" + ""
		/// gives "A".
		/// </summary>
		public String oClientError;
		public String oInternalError;
		/// <summary>
		/// Set by DoInfoLogin and passed back by DoInfoApprove, so the approve call expects a login
		/// call to have run first.
		/// </summary>
		public String oVId;
		public String oErrorOk;

		private WaitPageView WpView;
		private MessageInfoView InfoMsgView;
		private ErrorView ErrView;
		private RequestInfoView RegView;
		public StackLayout SlPopExt;
		public StackLayout SlShadExt;
		public ObservableCollection<BannerItemClass> bannerItemCollection;
		public StandartMainEmptyHeader StSlEmptyHaeder;
		public StandartNavigateTopPanel StSlNavigatePanel;
		public Grid StGrMain;
		private StackLayout StackLayoutLoginInput;
		private StackLayout StackLayoutButtonLogin;
		private Entry entPhone;
		private Entry entLastName;
		private Entry entFirstName;
		private Entry entMiddleName;
		private StackLayout StackLayoutApproveLogin;
		private StackLayout StackLayoutButtonApprove;

		private Entry entApprove;
		private StandartMainPageSlPopShadow SlPopupShadowPage;
		private StandartMainPageSlPopup SlPopupPage;

		public InfoRegisterPage()
		{
			oResult = "";
			oClientError = "";
			oInternalError = "";
			oVId = "";
			oErrorOk = "";
			bannerItemCollection = new ObservableCollection<BannerItemClass>();
			StSlEmptyHaeder = new StandartMainEmptyHeader();
			// Row weights 12, 2, 83 and 3 put the navigation panel in row 0 and the input panels
			// in row 2, which gets 83 of 100 parts of the height.
			StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "12*,2*,83*,3*", "*", null, null, false);
			SlPopupShadowPage = new StandartMainPageSlPopShadow();
			SlPopupPage = new StandartMainPageSlPopup();
			NavigationPage.SetHasNavigationBar(this, false);
			Content = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("AllSpace_Background")),
				Children = {
					StSlEmptyHaeder,
					StGrMain
				}
			};
			StSlNavigatePanel = new StandartNavigateTopPanel("ReestrationInApp", OnButRetClicked, null, null, "false");
			// Phone input is reformatted on every change by InputPhoneTextChanged; completing it
			// moves focus to last name, then first name, then middle name.
			entPhone = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC, HTS,HS", "Numeric", "70", "ReestrationPhone", null, InputPhoneTextChanged, OnButPhoneCompleted);
			entLastName = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HS", "Default", "70", "ReestrationLastName", null, InputFioTextChanged, OnButLastNameCompleted);
			entFirstName = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HS", "Default", "70", "ReestrationFirstName", null, InputFioTextChanged, OnButFirstNameCompleted);
			// Completing the middle name submits the form directly; middle name is the one field
			// the submit handler does not require.
			entMiddleName = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC,HTS,HS", "Default", "70", "ReestrationMiddleName", null, null, OnButLoginClicked);
			// create login button panel
			StackLayoutButtonLogin = CreatorClass.CreatorStack(new StackLayout
			{
				Padding = new Thickness(0, 10, 0, 0),
				Spacing = 20,
				Margin = new Thickness(10, 0, 10, 0),
				Children = {
					CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTC", "CentralPanel_Text", "70", null, null, "ReturnStep", null, OnButRetClicked),
					new StandartActiveButton("NextStep", "70", OnButLoginClicked)
				}
			}, "OH,HFE");
			// create approve button panel
			StackLayoutButtonApprove = CreatorClass.CreatorStack(new StackLayout
			{
				Padding = new Thickness(0, 30, 0, 0),
				Spacing = 20,
				Margin = new Thickness(10, 0, 10, 0),
				Children = {
					CreatorClass.CreatorLabel(new Label(), "HS,HTS,VTC", "CentralPanel_Text", "70", null, null, "ReturnStep", null, OnButRetClicked),
					new StandartActiveButton("ReestrationApprove", "70", OnButApproveClicked)
				}
			}, "OH,HFE");
			// Completing the code entry runs the same handler as the approve button.
			entApprove = CreatorClass.CreatorEntry(new ExtendedEntry(), "VC, HTS,HC", "Numeric", "70", "EnterApproveCode", null, null, OnButApproveClicked);
			// create login input panel
			StackLayoutLoginInput = CreatorClass.CreatorStack(new StackLayout
			{
				Margin = new Thickness(20, 0, 20, 0),
				Padding = 0,
				Spacing = 0,
				Children = {
					CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "50", null, null, "HelloNewUser"),
					entPhone,
					CreatorClass.CreatorEntryLine(new BoxView()),
					CreatorClass.CreatorLabel(new Label(), "HS,HTC,VTC,FB", "CentralPanel_Text", "50", null, null, "ReestrationPhoneExample"),
					entLastName,
					CreatorClass.CreatorEntryLine(new BoxView()),
					new StackLayout
					{
						HeightRequest=10
					},
					entFirstName,
					CreatorClass.CreatorEntryLine(new BoxView()),
					new StackLayout
					{
						HeightRequest=10
					},
					entMiddleName,
					CreatorClass.CreatorEntryLine(new BoxView()),
					StackLayoutButtonLogin
				}
			}, "HFE,VFE", "ListInto_Background");
			// create approve panel
			StackLayoutApproveLogin = CreatorClass.CreatorStack(new StackLayout
			{
				IsVisible=false,
				Margin = new Thickness(20, 0, 20, 0),
				Padding = 0,
				Spacing = 0,
				Children = {
					CreatorClass.CreatorLabel(new Label(), "HC,VC,HTC", "CentralPanel_Text", "50", null, null, "ReestrationApproveCode"),
					entApprove,
					CreatorClass.CreatorEntryLine(new BoxView()),
					new StackLayout
					{
						HeightRequest=10
					},
					StackLayoutButtonApprove
				}

			}, "HFE,VFE");
			// Both input panels share row 2 and overlap, so which one is shown depends only on
			// their IsVisible values.
			StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
			StGrMain.Children.Add(StackLayoutLoginInput, 0, 2);
			StGrMain.Children.Add(StackLayoutApproveLogin, 0, 2);

			// Added last so the shadow and popup draw over every other child; the row span of 4
			// covers the whole grid.
			StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
			Grid.SetRowSpan(SlPopupShadowPage, 4);
			StGrMain.Children.Add(SlPopupPage, 0, 0);
			Grid.SetRowSpan(SlPopupPage, 4);
			entPhone.Text = "";
			entLastName.Text = "";
			entFirstName.Text = "";
			entMiddleName.Text = "";
			// Must run after SlPopupPage and SlPopupShadowPage are created, because it adds
			// children to them.
			SetPopupData();
		}

		/// <summary>
		/// Each call adds another set of four views to the popup layer, and it exposes the popup
		/// and shadow layers through SlPopExt and SlShadExt.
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

		/// <summary>
		/// A null value leaves the current text alone; any other value is passed through the phone
		/// formatter, because setting Text raises TextChanged.
		/// </summary>
		public void SetPhoneNumber(String vPhone)
        {
			if(vPhone != null)
            {
				entPhone.Text = vPhone;
			}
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
		/// Clearing the selection raises this event again with a null item, which the first check
		/// ignores. The flag is held only while the launch is started, because its task is not
		/// awaited.
		/// </summary>
		void Handle_BannerItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null)
				return;
			isActive = true;
			Launcher.OpenAsync(new Uri(((BannerItemClass)((ListView)sender).SelectedItem).href));
			isActive = false;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

        /// <summary>
        /// Removes this page from the navigation stack; does nothing while another handler holds
        /// isActive.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
			Navigation.RemovePage(this);
		}

		/// <summary>
		/// Returning true consumes the hardware back press; the removal goes through
		/// OnButRetClicked on the main thread, so it obeys the isActive guard.
		/// </summary>
		protected override Boolean OnBackButtonPressed()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				OnButRetClicked(null, null);
			});
			return true;
		}
		/// <summary>
		/// isActive stays set during the 1000 ms delay, so the other handlers return until focus
		/// has moved to the last-name entry.
		/// </summary>
		public async void OnButPhoneCompleted(object sender, EventArgs e)
        {
			if (isActive)
                return;
			isActive = true;
			try { entPhone.Unfocus(); }
			catch { }
			StackLayoutLoginInput.IsVisible = false;
			await Task.Delay(1000);
			StackLayoutLoginInput.IsVisible = true;
			try { entLastName.Focus(); }
			catch { }

			isActive = false;
		}
		public async void OnButLastNameCompleted(object sender, EventArgs e)
		{
			if (isActive)
				return;
			isActive = true;
			try { entLastName.Unfocus(); }
			catch { }

			StackLayoutLoginInput.IsVisible = false;
			await Task.Delay(1000);
			StackLayoutLoginInput.IsVisible = true;
			try { entFirstName.Focus(); }
			catch { }

			isActive = false;
		}
		public async void OnButFirstNameCompleted(object sender, EventArgs e)
		{
			if (isActive)
				return;
			isActive = true;
			try { entFirstName.Unfocus(); }
			catch { }
			StackLayoutLoginInput.IsVisible = false;
			await Task.Delay(1000);
			StackLayoutLoginInput.IsVisible = true;
			try { entMiddleName.Focus(); }
			catch { }

			isActive = false;
		}
		public async void OnButLoginClicked(object sender, EventArgs e)
		{
			if (isActive)
				return;
			isActive = true;

			// Every entry loses focus before validation; an exception thrown here is ignored.
			try
			{
				entPhone.Unfocus();
				entLastName.Unfocus();
				entFirstName.Unfocus();
				entMiddleName.Unfocus();
			}
			catch { }

			// проверим данные
			if (entPhone.Text == "" || entPhone.Text == null)
			{
				App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("AlertNotPhone"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",null, SlPopupPage,SlPopupShadowPage);
				isActive = false;
				return;
			}
			if (entLastName.Text == "" || entLastName.Text == null)
			{
				App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("AlertNotLastName"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",null, SlPopupPage, SlPopupShadowPage);
				isActive = false;
				return;
			}
			if (entFirstName.Text == "" || entFirstName.Text == null)
			{
				App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("AlertNotFirstName"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",null, SlPopupPage, SlPopupShadowPage);
				isActive = false;
				return;
			}
            // Exceptions from the wait call are swallowed, so isActive is always reset afterwards.
            try
			{
				await App.RootPg.showWaitAsync2(DoInfoLogin, DoInfoLoginOk, null, SlPopupPage, SlPopupShadowPage);
			}
			catch { }
			isActive = false;
		}
		public async void OnButApproveClicked(object sender, EventArgs e)
		{
			if (isActive)
				return;
			isActive = true;

			try { entApprove.Unfocus(); }
			catch { }

			if (entApprove.Text == "" || entApprove.Text == null)
			{
				App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("AlertNotApproveCode"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "",null, SlPopupPage, SlPopupShadowPage);
				isActive = false;
				return;
			}
			// Cleared so that an "OK" left over from the login call cannot remove the page if the
			// approve call fails before it sets oResult.
			oResult = "";
			try
			{
				await App.RootPg.showWaitAsync2(DoInfoApprove, DoInfoApproveOk, null, SlPopupPage, SlPopupShadowPage);
			}
			catch { }
			isActive = false;
			// The page is removed only after the wait call has returned and the guard has been
			// released.
			if (oResult == "OK")
            {
				Navigation.RemovePage(this);
			}
		}

		public void DoInfoLogin()
		{
			// Outputs are reset before the call so that earlier values do not carry over into this
			// attempt.
			oResult = "";
			oClientError = "";
			oInternalError = "";
			LoginDataClass.LoginInfo(entPhone.Text, entLastName.Text, entFirstName.Text, entMiddleName.Text, out oVId, out oResult, out oClientError, out oInternalError);
			// The result is reported to the root page before any error text, which is set only
			// when the result is not "OK".
			App.RootPg.SetRequestResult(oResult);
			if (oResult != "OK")
			{
				App.RootPg.SetWaitPageError(oClientError + oInternalError);
			}
		}
		public void DoInfoLoginOk()
		{
			StackLayoutLoginInput.IsVisible = false;
			// Hides the form and passes DoInfoLoginFinish as the message callback, which removes
			// the page.
			App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("ReestrationSuccess"), "", LocalesClass.GetMessage("OK"),"", DoInfoLoginFinish, SlPopupPage, SlPopupShadowPage);
		}
		public void DoInfoLoginFinish()
        {
			Navigation.RemovePage(this);
		}
		public void DoInfoApprove()
		{
			// Uses the oVId saved by the login step together with the entered code.
			LoginDataClass.DoApproveInfo(entApprove.Text, oVId, out oErrorOk, out oResult, out oClientError, out oInternalError);
			App.RootPg.SetRequestResult(oResult);
			if (oResult == "OK")
			{
				App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("ReestrationSuccess"));
			}
			else
			{
				App.RootPg.SetWaitPageError(oClientError + oInternalError);
			}
		}
		public void DoInfoApproveOk()
		{
			// Hides the approval panel after a successful approve call.
			StackLayoutApproveLogin.IsVisible = false;
		}

		private void InputFioTextChanged(object sender, TextChangedEventArgs e)
		{
			((Entry)sender).Text = e.NewTextValue.ToUpper();
		}

		private void InputPhoneTextChanged(object sender, TextChangedEventArgs e)
		{
			((Entry)sender).Text = CommUtilsClass.ToPhone(e.NewTextValue);
		}


	}
}
