/*
 * A page that lists bank divisions and shows the details of the one the user picks.
 * BankDivisionClass.DivisionLoad fills divisionItemCollection inside DoDivision, and DoDivisionOk
 * rebinds the list to that collection. Selecting a row copies its fields into the detail labels
 * and shows the detail panel over the list. The back path closes an open popup first, then the
 * detail panel, and only then removes the page. The shared isActive flag keeps taps and back
 * presses from running while another handler is in progress.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalroNo;

namespace ValsaTo
{
	public class DivisionPage : ContentPage
	{
		/// <summary>
		/// Guard flag shared by all handlers; each one returns at once while it is true.
		/// </summary>
		public bool isActive;
		public int selectedRec;
		public int IsStarted=0;

		public System.Collections.ObjectModel.ObservableCollection<BankDivisionItemClass> divisionItemCollection
								= new System.Collections.ObjectModel.ObservableCollection<BankDivisionItemClass>();
		/// <summary>
		/// Item last picked in the list; DivisionDetails reads its fields.
		/// </summary>
		public BankDivisionItemClass pcurritem;


		WaitPageView WpView;
		MessageInfoView InfoMsgView;
		ErrorView ErrView;
		RequestInfoView RegView;
		MainMenuView MenuView;

		/// <summary>
		/// Public handles to the popup container and its shadow, assigned in SetPopupData.
		/// </summary>
		public StackLayout SlPopExt;
		public StackLayout SlShadExt;

		public StandartMainEmptyHeader StSlEmptyHaeder;
		public StandartNavigateTopPanel StSlNavigatePanel;
		public Grid StGrMain;

		StackLayout StackLayoutDivision;
		ListView lstDivision;
		StackLayout StackLayoutDivisionDetail;
		StandartScrollView ScvDivisionDetail;
		StackLayout StlvDivisionDetail;
		StackLayout dtStack;

		Label lblNameDivision;
		Label lblSchedule;
		Label lblCity;
		Label lblAddress;
		Label lblPhone;
		Label lblService;

		StandartMainPageSlPopShadow SlPopupShadowPage;
		StandartMainPageSlPopup SlPopupPage;

		public DivisionPage ()
		{

			this.StSlEmptyHaeder = new StandartMainEmptyHeader();
			// Seven rows weighted 10,2,8,60,4,4,12: navigation panel in row 0, list in rows 2 to
			// 4, map button in row 6.
			this.StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,8*,60*,4*,4*,12*", "*");

			this.StackLayoutDivision = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, 
														 VerticalOptions = LayoutOptions.FillAndExpand, 
														 BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
														 Padding = new Thickness(10, 0, 10, 0) };
			
			this.lstDivision = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "500","ListInto_Background");

			this.StackLayoutDivisionDetail = CreatorClass.CreatorStack(new StackLayout { IsVisible = false, 
																							Padding = new Thickness(10,0,10,5)	}, null, 
																							"ListInto_Background");

			this.ScvDivisionDetail = new StandartScrollView();
			this.StlvDivisionDetail = CreatorClass.CreatorStack(new StackLayout(), null);

			this.lblNameDivision 	= CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "60");
			this.lblSchedule 		= CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "50");
			this.lblCity 	 		= CreatorClass.CreatorLabel(new Label(), "FB,HTS", "CentralPanel_Text", "70");
			this.lblAddress 		= CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "50");
			this.lblPhone 	 		= CreatorClass.CreatorLabel(new Label(), "FB,HTS", "CentralPanel_Text", "56");
			this.lblService 	 		= CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "56");

			this.SlPopupShadowPage = new StandartMainPageSlPopShadow();
			this.SlPopupPage = new StandartMainPageSlPopup();

			NavigationPage.SetHasNavigationBar(this,false);

			Content = new StackLayout { BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
										HorizontalOptions =  LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand,
										Children = { StSlEmptyHaeder,
													 StGrMain } };

			lstDivision.ItemTemplate = new DataTemplate(typeof(lstDivisionCell));
			lstDivision.ItemTapped += Handle_ItemTapped;
			lstDivision.ItemSelected += Handle_ItemSelected;
			StackLayoutDivision.Children.Add(lstDivision);

			this.StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("InfoDivision"),
																					new EventHandler(OnButRetClicked), null,
																					new EventHandler(OnButRetMainMenuClicked));

			this.StGrMain.Children.Add(this.StSlNavigatePanel, 0, 0);
			this.StGrMain.Children.Add(this.StackLayoutDivision, 0, 2);
				// Grid.Children.Add takes column then row, so the list starts at row 2 and spans
				// rows 2 to 4.
				Grid.SetRowSpan(this.StackLayoutDivision, 3);

			this.StGrMain.Children.Add(new StandartButtonBottom(null, 1, "MapPlace", 
																"\uF0AC", new EventHandler(OnButMapClicked)), 0, 6);

			this.StGrMain.Children.Add(this.StackLayoutDivisionDetail, 0, 1);
				// The detail panel spans rows 1 to 6, covering both the list and the map button
				// while it is visible.
				Grid.SetRowSpan(this.StackLayoutDivisionDetail, 6);

 			this.dtStack = CreatorClass.CreatorMaterialStack(new StackLayout { Margin = 10, Padding = 10,
																				  Children = { CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 },"HFE"),
														 								       lblNameDivision,
														 								       lblCity,
														 								       lblSchedule,
														 								       lblAddress,
														 								       lblPhone,
														 								       lblService,
														 								       CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 10 },"HFE") }},
																"List_Background");

				StlvDivisionDetail.Children.Add(new BoxView{ Color = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 10});
				StlvDivisionDetail.Children.Add(dtStack);

				StackLayoutDivisionDetail.Children.Add(new StandartScrollView {
	                Content = StlvDivisionDetail
                });

			// The shadow and the popup are added last and span all seven rows, so they are drawn
			// above every other child.
			this.StGrMain.Children.Add(this.SlPopupShadowPage, 0, 0);
				Grid.SetRowSpan(this.SlPopupShadowPage, 7);
			this.StGrMain.Children.Add(this.SlPopupPage, 0, 0);
				Grid.SetRowSpan(this.SlPopupPage, 7);


			divisionItemCollection.Clear();
			// The list stays bound to this same collection instance, which DoDivision later fills.
			lstDivision.ItemsSource = divisionItemCollection;

			this.SetPopupData();
		}

		/// <summary>
		/// Creates the five overlay views inside the popup container. It runs after SlPopupPage is
		/// already in the grid, and it exposes the popup and its shadow through SlPopExt and
		/// SlShadExt.
		/// </summary>
		public void SetPopupData()
		{
			this.WpView = new WaitPageView();
			this.InfoMsgView = new MessageInfoView();
			this.ErrView = new ErrorView ();
			this.RegView = new RequestInfoView();
			this.MenuView = new MainMenuView();

			this.SlPopupPage.Children.Add(this.WpView);
			this.SlPopupPage.Children.Add(this.InfoMsgView);
			this.SlPopupPage.Children.Add(this.ErrView);
			this.SlPopupPage.Children.Add(this.RegView);
			this.SlPopupPage.Children.Add(this.MenuView);

			this.SlPopExt = this.SlPopupPage;
			this.SlShadExt = this.SlPopupShadowPage;
		}

		/// <summary>
		/// Back handling in priority order: clear an open popup, else hide the detail panel, else
		/// remove the page. isActive is set before RemovePage and is not cleared, so handlers on
		/// this page stop running after removal.
		/// </summary>
		public void OnButRetClicked(object sender, EventArgs e)
		{
			if (isActive) return;

			if (this.SlPopupPage.IsVisible)
			{
                isActive = true;
				App.RootPg.clearStackPopup(this.SlPopupPage, this.SlPopupShadowPage);
                isActive = false;
				return;
			}

			if (this.StackLayoutDivisionDetail.IsVisible)
			{
				OnButCloseDivisionClicked(sender, e);
				return;
			}

            isActive = true;
            this.Navigation.RemovePage(this);
		}

		public void OnButRetMainMenuClicked(object sender, EventArgs e)
		{
            if (isActive) return;
            isActive = true;
            App.RootPg.setMenuPopupPage(this.SlPopupPage, this.SlPopupShadowPage);
            isActive = false;
        }

		/// <summary>
		/// Returns true to consume the hardware back button and sends it through the same
		/// three-step logic as the on-screen back button.
		/// </summary>
		protected override bool OnBackButtonPressed ()
        {
            Device.BeginInvokeOnMainThread (() => {
                OnButRetClicked(null, null);
            });
            return true;
        }

		public void OnButCloseDivisionClicked(object sender, EventArgs e)
		{
            if (isActive) return;
			this.StackLayoutDivisionDetail.IsVisible = false;
		}

		/// <summary>
		/// Clearing the selection after a tap lets a later tap on the same row raise ItemSelected
		/// again. The null selection this causes is ignored by Handle_ItemSelected.
		/// </summary>
		void Handle_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			ListView lv = sender as ListView;
			lv.SelectedItem = null;
		}

		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null || isActive) return;
			pcurritem = (BankDivisionItemClass)((ListView)sender).SelectedItem;
			DivisionDetails();
		}

		/// <summary>
		/// Opens the division map in a help viewer page. isActive stays set until the push finishes
		/// and, when RootPg asks for it, an extra delay has passed.
		/// </summary>
		public async void OnButMapClicked(object sender, EventArgs e)
		{
			if (isActive) return;
            isActive = true;

            Cards.HelpViewerPage Page = new Cards.HelpViewerPage();
			Page.InfoHead = StSlNavigatePanel.GetHeaderText();
			// The yyyyMMddHHmmss timestamp appended as a query string makes the address differ
			// from one second to the next.
			Page.InfoWebUrl = ConfigClass.DivisionPageAddress + "?" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
			await Navigation.PushAsync(Page);

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
			}

            isActive = false;
		}

		/// <summary>
		/// Copies the current item's fields into the detail labels and shows the detail panel. It
		/// needs pcurritem to be set, which Handle_ItemSelected does first.
		/// </summary>
		public void DivisionDetails()
		{
			if (isActive) return;
			isActive = true;

			lblNameDivision.Text =  pcurritem.namedivision;
			lblSchedule.Text =  pcurritem.schedule;
			lblCity.Text = pcurritem.city;
			lblAddress.Text =  pcurritem.address;
			lblPhone.Text = pcurritem.phone;
			lblService.Text = pcurritem.service;

			this.StackLayoutDivisionDetail.IsVisible = true;

			isActive = false;
		}

		/// <summary>
		/// Loads the divisions into divisionItemCollection. Any code other than "OK" is reported to
		/// RootPg as the error text plus the extra text. The request result is then set to "OK" in
		/// every case.
		/// </summary>
		public void DoDivision()
		{
			string strerrcode = "";
			string strerrtext = "";
            string straddtext = "";

			BankDivisionClass.DivisionLoad (divisionItemCollection, out strerrcode, out strerrtext, out straddtext);

			if (strerrcode != "OK")
			{
				App.RootPg.SetWaitPageError (strerrtext + straddtext);
			}

			App.RootPg.SetRequestResult("OK");
		}

		/// <summary>
		/// Setting ItemsSource to null and back to the same collection forces the ListView to
		/// rebuild its rows.
		/// </summary>
		public void DoDivisionOk()
		{
			lstDivision.ItemsSource = null;
			lstDivision.ItemsSource = divisionItemCollection;
		}


		/// <summary>
		/// Row template for the list. Each label's final argument matches the item member name that
		/// DivisionDetails reads.
		/// </summary>
		public class lstDivisionCell : ViewCell 
		{
			Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
													"20*,20*,20*,20*,20*", "3*,40*,24*,30*,3*");
			StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(),"List_Background");
			public Label lblnd = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,HTS,VTS", "CentralPanel_Text", "60", null, "namedivision");
			public Label lblsch = CreatorClass.CreatorLabel(new Label(), "VS,HSE,HTS,VTS,LBT", "CentralPanel_Text", "50", null, "schedule");
			public Label lblct = CreatorClass.CreatorLabel(new Label(), "FB,VS,HSE,HTS,VTS", "CentralPanel_Text", "56", null, "city");
			public Label lbladr = CreatorClass.CreatorLabel(new Label(), "VS,HSE,VTS,HTS,LBT", "CentralPanel_Text", "50", null, "address");
			public Label lblphone = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,VTS,HTS,FB", "CentralPanel_Text", "50", null, "phone");
			public Label lblservice = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,VTS,HTS,LBT", "CentralPanel_Text", "50", null, "service");
			public Label lblebml = CreatorClass.CreatorLabel(new Label {Text = "\uF054"}, "VFE,HFE,VTC,HTS", "CentralPanel_Text", "100", "FA.Light.LabelStyle");

			public lstDivisionCell()
			{
				grView.Children.Add(slView, 0, 0);
					// The background stack spans all 5 rows and 5 columns, so the labels added
					// after it sit on top of it.
					Grid.SetRowSpan(slView, 5);
					Grid.SetColumnSpan(slView, 5);

				grView.Children.Add(lblnd, 1, 0);
				// Row 0 holds the name in column 1 and the city across columns 2 and 3. Each later
				// row spans columns 1 to 3.
				grView.Children.Add(lblct, 2, 0);
					Grid.SetColumnSpan(lblct, 2);
				grView.Children.Add(lbladr, 1, 1);
					Grid.SetColumnSpan(lbladr, 3);
				grView.Children.Add(lblsch, 1, 2);
					Grid.SetColumnSpan(lblsch, 2);
				grView.Children.Add(lblphone, 1, 3);
					Grid.SetColumnSpan(lblphone, 3);
				grView.Children.Add(lblservice, 1, 4);
					Grid.SetColumnSpan(lblservice, 3);

			grView.Margin = new Thickness(0, 5, 0, 5);

				View = grView;

			}

		}
	}
}
