/*
 * Builds a page where the user picks the account a service fee is charged to, sees that fee, can
 * open a document template, and submits a request. The constructor lays out the grid, fills the
 * static source list and preselects its first item. SetCardData or SetAccountData stores the
 * chosen card or account and refreshes the fee. The source picker writes its choice to
 * App.RootPg.DialogModalSourceItemSelected and calls SetSelectedData back. OnReCreateSpravNext
 * checks the source, queries the fee again and then registers the request with the card or account
 * id. Every handler shares the isActive flag, so only one of them runs at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalroNo;
using Cards.Data;
using Cards;

namespace ValsaTo
{
    public class CreateSpravPage : ContentPage
	{
		/// <summary>
		/// Static, so every instance of the page shares one list. Each constructor run passes it to
		/// DoInputSourceWithoutPicker, and the picker dialog reads it.
		/// </summary>
		public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
		/// <summary>
		/// Reentrancy guard for the handlers. Each handler returns at once while it is true and
		/// clears it when it finishes.
		/// </summary>
		public bool isActive = false;
		public int selectedRec = 0;
		public int IsStarted = 0;
		/// <summary>
		/// Request type code. The same value goes to every GetServiceFee call and to
		/// RequestRegisterSprav, so fee and submission refer to one request kind.
		/// </summary>
		public string vTypeRequest = "10";
		public DalroNo.CardItemClass cardItemSelected;
		public Cards.Data.AccountItemClass accountItemSelected;
		Cards.Data.CardRequestsClass this_requests_archive;
		/// <summary>
		/// The selected fee source. When it is null, the submit is refused with MsgErr_NoFeeSource.
		/// </summary>
		public InputSourceItemClass pcurrsourceitem;

		#region popup in create page
		private WaitPageView WpView;
		private WaitPageView WpViewAfter;
		private MessageInfoView InfoMsgView;
		private ErrorView ErrView;
		private RequestInfoView RegView;
		private MainMenuView MenuView;
		private SprSelectView SpView;
		private SourcePaymentView SrView;
		public StackLayout SlPopExt;
		public StackLayout SlShadExt;
		#endregion

		public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
		public StandartNavigateTopPanel StSlNavigatePanel;
		/// <summary>
		/// Four rows sized 10:2:87:1. Row 0 holds the navigation panel and row 2 the form; the
		/// popup layers later span all four.
		/// </summary>
		public Grid StGrMain = 
			CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,87*,1*", "*");
		StackLayout CentralReCreateVCard, SlSourceData, SlFirterSource, sHeaderSelectted;
		Label sHeaderSourceType, sHeaderSelectNow, sHeaderIcon, sHeaderIconClose;
		StackLayout StackLayoutCurrentSource;
		private Label CurrentSourceIcon, CurrentSourceNumber, CurrentSourceRest, CurrentSourceCurrency, CurrentSourceName;
		/// <summary>
		/// Fee text, filled from GetServiceFee. It is hidden whenever the lookup returns an empty
		/// string.
		/// </summary>
		public Label lbAmountFee = CreatorClass.CreatorLabel(new Label(),"HS","CentralPanel_Text","100");

		StandartButtonBottomNext stBottomPanel;
		StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
		StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
		StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        public CreateSpravPage()
        {
			NavigationPage.SetHasNavigationBar(this, false);

			StackLayout slreg = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
				Children = {StSlEmptyHaeder, StGrMain}
			};
			// The page body is the empty header stacked over the main grid, which keeps the system
			// navigation bar hidden.
			this.Content = slreg;

			StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("MySpravAdd"),
				OnButRetClicked, null, null, "false", null, null);
			StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

			// The out parameters hand back the labels and stacks inside the source block, so later
			// code can bind and show StackLayoutCurrentSource directly.
			SlSourceData = new StandartItemSource(
                                                            "SourceBind", 
		                                                    out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose, out SlFirterSource, out sHeaderSelectted,  
                                                            out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource, 
		                                                    OnButSelectSourceClicked, OnButCancelSourceClicked, null, null, null, null, null,
		                                                    "ListInto_Background");

			// Cancel and exec buttons. Cancel shares OnButRetClicked with the top panel's back
			// action.
			stBottomPanel = new StandartButtonBottomNext(
				"cancel", "*Cancel", OnButRetClicked,
				"exec", "*CloseAccountExec", OnReCreateSpravNext, null, null, null, null, null, null, null, null, null);
			stBottomPanel.setStylePanel("finish");

			StackLayout SlEmV = new StackLayout
			{
				Padding = new Thickness(10, 0, 10, 0),
				Margin = 0,
				Spacing = 0,
				Children =
				{
					new StandartScrollView
					{
						Content = CreatorClass.CreatorStack(new StackLayout
						{
							Margin = 0,
							Padding = 0,
							Spacing = 0,
							Children =
							{
								CreatorClass.CreatorMaterialStack(new StackLayout
								{
									Margin = 0,
									Padding = 0,
									Spacing = 0,
									Children = 
									{
										CreatorClass.CreatorStack(new StackLayout {HeightRequest = 10}, "HFE", null, null, null),
										CreatorClass.CreatorLabel(new Label(),"HFE,HTS,VTC,FB","CentralPanel_Text","46", null, null, "*FeeSource", null, null, null),
										CreatorClass.CreatorStack(new StackLayout {HeightRequest = 10}, "HFE", null, null, null),
										SlSourceData,
										CreatorClass.CreatorStack(new StackLayout {HeightRequest = 10}, "HFE", null, null, null),
										CreatorClass.CreatorLabel(new Label(),"HFE,HTS,VTC,FB","CentralPanel_Text","46", null, null, "*Fee", null, null, null),
										lbAmountFee,
										new StackLayout
										{
											HorizontalOptions = LayoutOptions.FillAndExpand,
											HeightRequest= 10
										},
										new StandartActiveButton("*MySpravAccountTemplate","70",OnButSpravPrintTemplateClicked, null, null, null, null, null),
										new StackLayout
										{
											HorizontalOptions = LayoutOptions.FillAndExpand,
											HeightRequest= 10
										}
									}
								},"List_Background", null, 0, 0)
							}
						},"HFE", null, null, null)
					},

					CreatorClass.CreatorStack(new StackLayout
					{
						HeightRequest= 40
					}, "HFE,VEE", null, null, null),
					CreatorClass.CreatorStack(new StackLayout
					{
						Margin = 0,
						Padding = 0,
						Spacing = 0,
					Children = {stBottomPanel}}, "HFE,VEE", "CentralPanel_Text", null, null)
				}
			};
			CentralReCreateVCard = CreatorClass.CreatorStack(SlEmV, "HFE,VFE", "ListInto_Background", null, null);
			StGrMain.Children.Add(CentralReCreateVCard, 0, 2);

			// popup in create page
			StGrMain.Children.Add(SlPopupWaitPage, 0, 0); Grid.SetRowSpan(SlPopupWaitPage, 4);
			StGrMain.Children.Add(SlPopupShadowPage, 0, 0); Grid.SetRowSpan(SlPopupShadowPage, 4);
			StGrMain.Children.Add(SlPopupPage, 0, 0); Grid.SetRowSpan(SlPopupPage, 4);

            string a = "", b = "", c = ""; 
            // The first three out values are not read afterwards; only the collection filled for
            // this call is used.
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out a, out b, out c, "980", null);
            // With an empty list no source is preselected, pcurrsourceitem stays null and the
            // source panel keeps its default visibility.
            if (inputSourceItemCollection.Count > 0) { 
                pcurrsourceitem = inputSourceItemCollection[0];
                                   // Clearing BindingContext first makes the bindings refresh even
                                   // when the same item is assigned again.
                                   StackLayoutCurrentSource.BindingContext = null;
                                   StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
                                   StackLayoutCurrentSource.IsVisible = true;
            }
            this_requests_archive = new Cards.Data.CardRequestsClass();

			SetPopupData();
		}
		/// <summary>
		/// Creates each popup view and adds it to the popup layer. WpViewAfter goes to the wait
		/// layer instead. The layers are exposed through SlPopExt and SlShadExt for code outside
		/// the page.
		/// </summary>
		public void SetPopupData() {

			WpView = new WaitPageView();
			WpViewAfter = new WaitPageView();
			InfoMsgView = new MessageInfoView();
			ErrView = new ErrorView();
			RegView = new RequestInfoView();
			MenuView = new MainMenuView();
			SpView = new SprSelectView();
			SrView = new SourcePaymentView();
			SlPopupPage.Children.Add(WpView);
			SlPopupPage.Children.Add(InfoMsgView);
			SlPopupPage.Children.Add(ErrView);
			SlPopupPage.Children.Add(RegView);
			SlPopupPage.Children.Add(MenuView);
			SlPopupWaitPage.Children.Add(WpViewAfter);
			SlPopupPage.Children.Add(SpView);
			SlPopupPage.Children.Add(SrView);

			SlPopExt = SlPopupPage;
			SlShadExt = SlPopupShadowPage;
		}

        public async void OnButSpravPrintTemplateClicked(object sender, EventArgs e)
		{
            if (isActive) return; isActive = true;
			// The wait overlay shows for 500 ms before the template page is pushed, so the tap
			// gets visible feedback.
			SlPopupWaitPage.IsVisible = true;
			await Task.Delay(500);

			// An empty id is set on the template viewer, so it opens the generic template and not
			// one tied to a card or account.
			PrintPDF fl = new PrintPDF("photopdfmailSpravAgreementTemplate");
			fl.SetIdItem("");
			await Navigation.PushAsync(fl);
			SlPopupWaitPage.IsVisible = false;

			isActive = false;
			// After the template page is pushed, control returns through ReturnToLoginPageIfSessionEnded, as it
			// does after a submit.
			await App.RootPg.ReturnToLoginPageIfSessionEnded();
		}

	    public void OnButRetClicked(object sender, EventArgs e)
		{
            if (isActive) return;
			// Back closes any open popup first. Only when no popup is visible does it leave the
			// page.
			if (SlPopupPage.IsVisible)
			{
                isActive = true;
				App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
				isActive = false;
			}
			else
			{
                isActive = true;
				Navigation.RemovePage(this);
			}
			isActive = false;
		}

		public void OnButRetMainMenuClicked(object sender, EventArgs e)
		{
            if (isActive) return; isActive = true;
			// Opens the main menu inside this page's own popup and shadow layers.
			App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
			isActive = false;
		}

		/// <summary>
		/// Called by the opener to pass the card. The fee does not depend on the card here; it is
		/// recomputed from the current source.
		/// </summary>
		public void SetCardData(DalroNo.CardItemClass crd)
		{
			cardItemSelected = crd;
            

			// App.errortext is cleared before the lookup, so an empty result shows only a message
			// written by this call.
			App.errortext = ""; String tmpFeeInfo = this_requests_archive.GetServiceFee(vTypeRequest, pcurrsourceitem, "", "");
			if (tmpFeeInfo == "")
			{
				// The label is updated through the main-thread dispatcher so this method can be
				// called off the UI thread.
				Device.BeginInvokeOnMainThread(() => 
				{
					lbAmountFee.Text = App.errortext; lbAmountFee.IsVisible = false;
				});
			}
			else 
			{
				Device.BeginInvokeOnMainThread(() => 
				{
					lbAmountFee.Text = tmpFeeInfo; lbAmountFee.IsVisible = true;
				});
			}

		}

		public void SetAccountData(Cards.Data.AccountItemClass acc)
		{
			// Same flow as SetCardData, but for an account. Either id, or both, may end up in the
			// registration.
			accountItemSelected = acc;

			App.errortext = ""; String tmpFeeInfo = this_requests_archive.GetServiceFee(vTypeRequest, pcurrsourceitem, "", "");
			if (tmpFeeInfo == "")
			{
				Device.BeginInvokeOnMainThread(() => 
				{
					lbAmountFee.Text = App.errortext; lbAmountFee.IsVisible = false;
				});
			}
			else 
			{
				Device.BeginInvokeOnMainThread(() => 
				{
					lbAmountFee.Text = tmpFeeInfo; lbAmountFee.IsVisible = true;
				});
			}
		}

		public void OnButSelectSourceClicked(object sender, EventArgs e)
		{
			if (isActive) return; isActive = true;

			try
			{
				// The picker takes SetSelectedData as its callback. Any exception is swallowed so
				// isActive is still reset and the button keeps working.
				App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
			}
			catch { }

			isActive = false;
		}

		public void OnButCancelSourceClicked(object sender, EventArgs e)
		{
			if (isActive) return; isActive = true;
			// Clears the shared selection and then reuses SetSelectedData, which sees null and
			// hides the source panel.
			App.RootPg.DialogModalSourceItemSelected = null;
			isActive = false;
			SetSelectedData();
		}

		public void SetSelectedData()
		{
			// A null selection leaves no source. A later submit then stops at the
			// MsgErr_NoFeeSource check.
			if (App.RootPg.DialogModalSourceItemSelected == null)
			{
				pcurrsourceitem = null;
				StackLayoutCurrentSource.IsVisible = false;
			}
			else
			{
				pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected as InputSourceItemClass;
				StackLayoutCurrentSource.BindingContext = null; 
				StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
				StackLayoutCurrentSource.IsVisible = true;

				// Recomputes the fee for the newly chosen source; an empty result hides the fee
				// label.
				String tmpFeeInfo = this_requests_archive.GetServiceFee(vTypeRequest, pcurrsourceitem, "", "");
				if (tmpFeeInfo == "")
				{
					lbAmountFee.Text = App.errortext; lbAmountFee.IsVisible = false;
				}
				else 
				{
					Device.BeginInvokeOnMainThread(() => 
					{
						lbAmountFee.Text = tmpFeeInfo; lbAmountFee.IsVisible = true;
					});
				}
			}
		}

		private async void OnReCreateSpravNext(object sender, EventArgs e)
		{
			if (isActive) return; isActive = true;

			// Both headers are set to the same title, so whichever message follows carries it.
			App.successheader = DalroNo.LocalesClass.GetMessage("HdrGuarantCreate"); App.errorheader = DalroNo.LocalesClass.GetMessage("HdrGuarantCreate");

			if (pcurrsourceitem == null) { App.RootPg.showAppMessage2(AppMessageTypes.Error, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage); isActive = false; return; }
			// Shows the wait overlay, then pauses 300 ms so it can render before the blocking fee
			// and registration calls run.
			ShowStaticWaitPage(); await Task.Delay(300); GC.Collect();

			// The fee is queried again at submit time. An empty answer aborts before registration
			// and shows App.errortext.
			string test = this_requests_archive.GetServiceFee(vTypeRequest, pcurrsourceitem, "", "");
			if (test == "")
			{
				App.RootPg.showAppMessage2(AppMessageTypes.Error, App.errortext, "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage); isActive = false;
                ClearStaticWaitPage(); await Task.Delay(300); return;
			}

			String mess = "", printnumvalue = "";

            // A missing card or account is sent as an empty id. For example, with only an account
            // chosen the call gets "" and the account id.
            this_requests_archive.RequestRegisterSprav(
                pcurrsourceitem, vTypeRequest, cardItemSelected != null ? cardItemSelected.id : "", accountItemSelected != null ? accountItemSelected.id : "", out mess, out printnumvalue);
                // A non-empty mess counts as success. The success dialog is given ClosePage, so
                // confirming it removes the page; the error dialog keeps the page open.
                if (mess != "")
			{
				App.RootPg.showAppMessage2(AppMessageTypes.Success, Cards.LocalesClass.GetMessage("Warning_VCardReglamentOk"), "", DalroNo.LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);
			}
			else
			{
				App.RootPg.showAppMessage2(AppMessageTypes.Error, App.errortext, "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
			}
			ClearStaticWaitPage();
            // When the root page asks for it, isActive stays set for ConfigClass.waitAfterPush
            // more milliseconds, so taps during that delay are ignored.
            if (App.RootPg.IsWaitAfterPush == true) await Task.Delay(ConfigClass.waitAfterPush);

			isActive = false;
			await App.RootPg.ReturnToLoginPageIfSessionEnded();
		}

		public void ShowStaticWaitPage()
		{
			SlPopupWaitPage.IsVisible = true;
		}

		public void ClearStaticWaitPage()
		{
			SlPopupWaitPage.IsVisible = false;
		}

		/// <summary>
		/// Used as the success dialog's callback; removes this page from the navigation stack
		/// without a back animation.
		/// </summary>
		private void ClosePage()
		{
			Navigation.RemovePage(this);
		}
    }
}
