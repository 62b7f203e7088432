/*
 * Shows the user's statements in a pull-to-refresh list and offers two actions: creating a new
 * statement and opening a printable PDF of an existing one. A refresh runs DoSprav, which fills
 * spravItemCollection in place through SpravClientClass.SpravLoad, and then DoSpravOk, both passed
 * as delegates to App.RootPg.showWaitAsync2. The create action passes StartCreateSpravTo and
 * StartCreateSpravToOk the same way. The isActive flag is shared by most handlers as a re-entry
 * guard. Wait, message, error, request and menu views are stacked over the whole grid, and
 * App.RootPg shows or clears them.
 */
using System;
using DalroNo;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Cards.Data;
using CardItemClass = DalroNo.CardItemClass;


namespace ValsaTo
{
	public class SpravPage : ContentPage
	{

		#region Объекты  страницы

		/// <summary>
		/// Bound as the list's ItemsSource. DoSprav fills it in place rather than replacing it, and
		/// the print handler indexes into it by position.
		/// </summary>
		public ObservableCollection<DepositItemClass> spravItemCollection = new ObservableCollection<DepositItemClass>();
		public DepositItemClass pcurritem;
		public int selectedRec;
		public int detailsRow;
		public int vCountOper;
		/// <summary>
		/// Re-entry guard shared by the handlers. Each checks it, sets it, and clears it when done,
		/// so a second tap or gesture during work is ignored.
		/// </summary>
		public bool isActive;
		public bool isArchive;

		/// <summary>
		/// Pan offsets for OnPanUpdated. Zero means "not yet recorded", so all four are reset at
		/// the start and end of each gesture.
		/// </summary>
		private double initialX = 0;
		private double finalX = 0;
		private double initialY = 0;
		private double finalY = 0;

		public int vIsSchedule;
		public string selectAction;
		public ImageSource selectImg;
		public Uri selectURL;

		WaitPageView WpView;
		WaitPageView WpViewAfter;
		MessageInfoView InfoMsgView;
		ErrorView ErrView;
		RequestInfoView RegView;
		MainMenuView MenuView;
		public StackLayout SlPopExt, SlShadExt;

		//---------------------------------
		public string vNewDepositName;
        public string vDateFinishGuarant = "";
        public string vSubjectId = "";
        public int vTypeId = 0;
		public CardItemClass cardItem;
		public AccountItemClass accountItem;

		/// <summary>
		/// Create-flow inputs: StartCreateSpravToOk hands cardItem to the new page if set,
		/// otherwise accountItem.
		/// </summary>
		public bool SetAutoExtention = true;

		/// создание нового справки
		private CreateSpravPage pageSpravCreate;

		#endregion

		#region Объекты формы

		public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
		public StandartNavigateTopPanel StSlNavigatePanel;

		/// <summary>
		/// Seven rows: the navigation panel sits in row 0 and the list in row 3. Elements added
		/// with a span of 7 cover the whole page.
		/// </summary>
		public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
														"10*,2*,1,85*,1*,1*,1*", "*", null, null, false);

		StackLayout StackLayoutStartSprav = CreatorClass.CreatorStack(new StackLayout
		{
			Padding = new Thickness(10, 0, 10, 0),
		},
					 "HFE,VFE", "ListInto_Background",
					 null, null);

		public Label lblCountPayment = CreatorClass.CreatorLabel(new Label(),
						"HFE,VFE,HTC,VTC", "CentralPanel_Text",
						"70", null, null,
						"MySprav", null, null, null);
		ListView lstSprav = CreatorClass.CreatorListView(
                 new ListView(ListViewCachingStrategy.RecycleElement), "400",
                 "ListInto_Background", true);

        public StackLayout slTimeExec;
        public Label lblTimeExec = CreatorClass.CreatorLabel(new Label(),
									"HCE,HTC,VTC,FB", "NavigatePanel_Text",
									"36", null, null,
		                            "OperationHeader", null, null, null);

		StackLayout SlFloatButton;
		StackLayout SlFloatButtonMenu;

		StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
		StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
		StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

		#endregion

		#region Процедуры Основной формы

		public SpravPage()
		{
			// Hides the platform navigation bar; StSlNavigatePanel supplies its own back and menu
			// buttons instead.
			NavigationPage.SetHasNavigationBar(this, false);
			Content = CreatorClass.CreatorStack(new StackLayout
												{
													Children = { StSlEmptyHaeder, StGrMain },
												}, "HFE,VFE", "ListInto_Background",
												null, null);

			StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("MySprav"),
				new EventHandler(OnButRetClicked), null,
				new EventHandler(OnButRetMainMenuClicked), null, null, null);

			#region Настройка ListView

			// Each cell's print icon is shown only when the item's openrb24 is true. The icon's
			// tap carries the item's _currnumber, which OnButSpravPrintClicked reads back from the
			// label's first gesture recognizer.
			lstSprav.ItemTemplate = new DataTemplate(() =>
			{
				//Define View
				lstSpravCell cell1 = new lstSpravCell();

				//Define Binding
				cell1.lbPrint.SetBinding(IsVisibleProperty, "openrb24");

                TapGestureRecognizer t0Detail = new TapGestureRecognizer();
				t0Detail.NumberOfTapsRequired = 1;
				t0Detail.Tapped += OnButSpravPrintClicked;
				t0Detail.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");

				cell1.lbPrint.GestureRecognizers.Add(t0Detail);

				return cell1;
			});

			// Настройка списка
			lstSprav.ItemTapped += Handle_ItemTapped;
			lstSprav.Refreshing += OnListSpravRefresh;

			StackLayoutStartSprav.Children.Add(lstSprav);

			// The pan recognizer sits on the list's container, so a leftward swipe over the list
			// opens the main menu.
			PanGestureRecognizer panGesture = new PanGestureRecognizer();
			panGesture.PanUpdated += OnPanUpdated;
			StackLayoutStartSprav.GestureRecognizers.Add(panGesture);

			StackLayout stlFloatButton = new StackLayout { Spacing = 0, Padding = new Thickness(0, 0, 20, 30), Margin = new Thickness(0, 0, 0, 0) };
			stlFloatButton.Children.Add(new StandartRoundButton("\uF067", "90", "FA.Solid.LabelStyle", new EventHandler(OnFloatMenuShowClicked), null));

			SlFloatButton = CreatorClass.CreatorStack(stlFloatButton, "HEE,VEE",
												 null,
												 null, null);

			// Hidden overlay with the "add statement" button and a close button.
			// OnFloatMenuShowClicked and OnFloatMenuHideClicked swap its visibility with
			// SlFloatButton.
			StackLayout stlFloatButtonMenu = new StackLayout
													{
														Spacing = 0, Padding = new Thickness(20, 50, 20, 50), Margin = new Thickness(0, 0, 0, 0),
														IsVisible = false,
														Children = {
															new StackLayout { HeightRequest = 10 },
															new StandartActiveButton("MySpravAdd", "60", new EventHandler(OnButCreateSpravClicked), null, null, null,null, "outMenu"),
															new StackLayout { HeightRequest = 10 },
															CreatorClass.CreatorStack(new StackLayout
															{
																Spacing = 0, Padding = new Thickness(0, 0, 10, 0), Margin = new Thickness(0, 0, 0, 0),
																Children = {
																	new StandartRoundButton("\uF00D", "90", "FA.Solid.LabelStyle", new EventHandler(OnFloatMenuHideClicked), "outMenu"),
																},
															}, "HEE",null, null, null),
														}
													};

			SlFloatButtonMenu = CreatorClass.CreatorStack(stlFloatButtonMenu, "HFE,VFE",
											 "Shadow_Background",
											 null, null);

			StackLayout stlTimeExec = new StackLayout { Spacing = 0 , Padding = new Thickness(0, 0, 0, 0),
														Margin = new Thickness(0, 0, 0, 0),
														IsVisible = false,
														Children = 
														{
														    	CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1, null, false),
        	                                                    lblTimeExec
														},};
            slTimeExec = CreatorClass.CreatorStack(stlTimeExec, "HFE,VS",
                                                      "NavigatePanel_Background",
                                                      null, null);
            #endregion

			StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

			// The list spans rows 3–4 and the float button rows 3–6. The menu and popup layers are
			// added after them and span all seven rows, so they draw on top.
			StGrMain.Children.Add(StackLayoutStartSprav, 0, 3); Grid.SetRowSpan(StackLayoutStartSprav, 2);
			StGrMain.Children.Add(SlFloatButton, 0, 3); Grid.SetRowSpan(SlFloatButton, 4);
			StGrMain.Children.Add(SlFloatButtonMenu, 0, 0); Grid.SetRowSpan(SlFloatButtonMenu, 7);

			StGrMain.Children.Add(SlPopupWaitPage, 0, 0); Grid.SetRowSpan(SlPopupWaitPage, 7);
			StGrMain.Children.Add(SlPopupShadowPage, 0, 0); Grid.SetRowSpan(SlPopupShadowPage, 7);
			StGrMain.Children.Add(SlPopupPage, 0, 0); Grid.SetRowSpan(SlPopupPage, 7);

			lstSprav.ItemsSource = spravItemCollection;

			// Must run after the popup layers are in the grid, since it fills those same layer
			// objects.
			SetPopupData();
		}

		/// <summary>
		/// Builds the popup views. Five go into SlPopupPage, and WpViewAfter goes on its own into
		/// the separate wait layer. SlPopExt and SlShadExt expose the popup and shadow layers as
		/// public fields.
		/// </summary>
		public void SetPopupData()
		{
			/// Консруктор по выполнению
			WpView = new WaitPageView();
			/// Конструктор по окончанию выполнения скрывается автоматически
			WpViewAfter = new WaitPageView();
			/// Информация
			InfoMsgView = new MessageInfoView();
			/// Ошибка
			ErrView = new ErrorView();
			/// Подтвержедние запроса
			RegView = new RequestInfoView();
			/// Основное меню
			MenuView = new MainMenuView();

			SlPopupPage.Children.Add(WpView);
			SlPopupPage.Children.Add(InfoMsgView);
			SlPopupPage.Children.Add(ErrView);
			SlPopupPage.Children.Add(RegView);
			SlPopupPage.Children.Add(MenuView);

			SlPopExt = SlPopupPage;
			SlShadExt = SlPopupShadowPage;

			SlPopupWaitPage.Children.Add(WpViewAfter);

		}

		//Убирает выделение со строчки  ListView
		void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}

		#region Процедуры Кнопок общие --------------------------------------

		/// <summary>
		/// If a popup is open, it only clears the popup stack. Otherwise it removes this page,
		/// leaving isActive set because the page is gone.
		/// </summary>
		public void OnButRetClicked(object sender, EventArgs e)
		{
			// Защита от повторного нажатия. Реакция на первое
			if (isActive) return;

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
		}

		/// Открытие главного меню
		public void OnButRetMainMenuClicked(object sender, EventArgs e)
		{
			isActive = true;
			App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
			isActive = false;
		}

		//// Обработка нажатия аппаратной кнопки возврата на предыдущую страницу
		protected override bool OnBackButtonPressed()
		{
			// Returning true stops the platform's own back handling; the on-screen back logic then
			// runs on the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				OnButRetClicked(null, null);
			});
			return true;
		}

		#endregion Процедуры Кнопок общие --------------------------

		/// <summary>
		/// Closes the float menu before the wait popup appears. The session check runs after
		/// isActive is cleared.
		/// </summary>
		public async void OnButCreateSpravClicked(object sender, EventArgs e)
		{
			if (isActive) return;
			isActive = true;

			OnFloatMenuHideClicked(null, null);

			await App.RootPg.showWaitAsync2(StartCreateSpravTo, StartCreateSpravToOk, null, SlPopupPage, SlPopupShadowPage);

			isActive = false;

			await App.RootPg.ReturnToLoginPageIfSessionEnded();
		}


		public void SetCardData(CardItemClass cItem)
		{
			cardItem = cItem;
		}

		public void SetAccountData(AccountItemClass cItem)
        {
			accountItem = cItem;
        }

		/// <summary>
		/// Work step of the create flow. It constructs the creation page and reports "OK" only if
		/// App.errortext is empty; otherwise it discards the page and requests a collection.
		/// </summary>
		public void StartCreateSpravTo()
		{
			pageSpravCreate = new CreateSpravPage();

			if (App.errortext == "")
			{
				App.RootPg.SetRequestResult("OK");
			}
			else
			{
				pageSpravCreate = null;
				GC.Collect();
			}
		}

		/// <summary>
		/// Follow-up step of the create flow. cardItem takes precedence: accountItem is passed only
		/// when no card was set.
		/// </summary>
		public async void StartCreateSpravToOk()
		{
			if (cardItem != null)
			{
				pageSpravCreate.SetCardData(cardItem);
			}
			else
			{
				pageSpravCreate.SetAccountData(accountItem);
			}
			await Navigation.PushAsync(pageSpravCreate);
		}

		/// Свайп / перетаскивание пальцем 
		/// Инициализация происходит при первом движении, свайп влево открывает меню
		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			// The flag also blocks pan events while another handler is busy, so parts of a gesture
			// can be dropped.
			if (isActive)
				return;
			isActive = true;
			switch (e.StatusType)
			{
				case GestureStatus.Started:
					initialX = 0;
					finalX = 0;
					initialY = 0;
					finalY = 0;
					break;
				case GestureStatus.Running:
					// The first Running offset becomes the start and later ones the end. A first
					// offset of exactly 0 is not kept and is taken again next time.
					if (initialX == 0) initialX = e.TotalX; else finalX = e.TotalX;
					if (initialY == 0) initialY = e.TotalY; else finalY = e.TotalY;
					break;
				case GestureStatus.Completed:
					// A move leftward gives a smaller end than start. For example, a start of -5
					// and an end of -80 opens the menu. With only one Running event, finalX stays
					// 0 and the recorded offset is compared with zero.
					if (initialX > finalX)
					{
						App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
					}

					initialX = 0;
					finalX = 0;
					initialY = 0;
					finalY = 0;

					break;
			}
			isActive = false;
		}

		public async void OnListSpravRefresh(object sender, System.EventArgs e)
		{
			// While another action runs, it only stops the spinner, so the refresh is dropped
			// rather than queued.
			if (isActive)
			{
				lstSprav.IsRefreshing = false;
				return;
			}

			isActive = true;

			// Detaching the source while DoSprav fills spravItemCollection keeps the list from
			// reacting to each change during the load. It is attached again once the load ends.
			lstSprav.ItemsSource = null;

			await App.RootPg.showWaitAsync2(DoSprav, DoSpravOk, null, SlPopupPage, SlPopupShadowPage);

			lstSprav.ItemsSource = spravItemCollection;

			isActive = false;

			lstSprav.IsRefreshing = false;

			await App.RootPg.ReturnToLoginPageIfSessionEnded();
		}

		/// <Summary>
		/// Печать справки
		/// </Summary>
		public async void OnButSpravPrintClicked(object sender, EventArgs e)
		{
			if (isActive == true) return;
			isActive = true;

			int n;
			// The parameter is the item's _currnumber. If it is missing or not an integer, the tap
			// is ignored and the guard is reset.
			if (!int.TryParse(((TapGestureRecognizer)((Label)sender).GestureRecognizers[0]).CommandParameter.ToString(), out n))
			{
				isActive = false;
				return;
			}

			// n is used as a position in spravItemCollection, so _currnumber must match the item's
			// index in the current list.
			pcurritem = spravItemCollection[n];

			SlPopupWaitPage.IsVisible = true;
			// The short delay lets the wait overlay render before the PDF page is built and
			// pushed.
			await Task.Delay(500);
         
			PrintPDF pg = new PrintPDF("photopdfmailSpravAgreement");

			// The PDF page is keyed by the fixed name passed to its constructor and fetches the
			// document for the item's id.
			pg.SetIdItem(pcurritem.id);

			await Navigation.PushAsync(pg);

			SlPopupWaitPage.IsVisible = false;

			isActive = false;

			await App.RootPg.ReturnToLoginPageIfSessionEnded();
		}

		// Процедуры вызова справок-выписок ДБО

		public void DoSprav()
		{
			// SpravLoad fills spravItemCollection and sets the result code, error text, timing
			// text and operation count.
			string dataResult, dataError, timeExec;
			dataResult = "";
			dataError = "";
			timeExec = "";
			vCountOper = 0;

			SpravClientClass.SpravLoad(spravItemCollection,out dataResult, out dataError, out timeExec, out vCountOper);

			// The result string goes to the wait popup. Anything other than "OK" is shown as an
			// error built from the error and timing texts joined together.
			App.RootPg.SetRequestResult(dataResult);
			if (dataResult != "OK")
			{
				App.RootPg.SetWaitPageError(dataError + timeExec);
			}
		}

		public void DoSpravOk()
		{
			// Stamps the load time as hour:minute followed by day.month.year, with the dots quoted
			// as literals.
			lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd\'.\'MM\'.\'yyyy");
			lblTimeExec.IsVisible = true;
			// Setting the source to null and then back forces the list to rebind after the
			// in-place load.
			lstSprav.ItemsSource = null;
			lstSprav.ItemsSource = spravItemCollection;
		}

		#endregion Процедуры Основной формы ---------------------------------------

		#region Процедуры-функции для всплывающей области

		public void OnFloatMenuShowClicked(object sender, EventArgs e)
		{
			if (isActive) return;
			isActive = true;
			SlFloatButton.IsVisible = false;
			SlFloatButtonMenu.IsVisible = true;
			isActive = false;
		}

		/// <summary>
		/// Has no isActive check, so OnButCreateSpravClicked can call it after setting the flag.
		/// </summary>
		public void OnFloatMenuHideClicked(object sender, EventArgs e)
		{
			SlFloatButtonMenu.IsVisible = false;
			SlFloatButton.IsVisible = true;
		}

		#endregion

		#region Ячейка лист вью

		/// <summary>
		/// Row template. Its grid has three rows (30/30/40) and five columns (3/20/54/20/3), and
		/// the outer columns act as margins.
		/// </summary>
		public class lstSpravCell : ViewCell
		{
			public Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
																"30*,30*,40*", "3*,20*,54*,20*,3*", null, null, false);

			StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);

			public Label lbStatusText = CreatorClass.CreatorLabel(new Label(),
											"VFE,HFE,VTC,HTC", "CentralPanel_Text",
											"120", "FA.Light.LabelStyle", "statuscolortext",
											null, null, null, null);
			public Label lbDatePlat = CreatorClass.CreatorLabel(new Label(),
											"HFE,VFE,HTS,VTE,LBN", "CentralPanel_Text",
											"54", null, "docdate",
											null, null, null, null);

			public Label lbName = CreatorClass.CreatorLabel(new Label(),
											"HFE,VFE,FB,LBT", "CentralPanel_Text",
											"60", null, "name",
											null, null, null, null);

			public Label lbInfo = CreatorClass.CreatorLabel(new Label(),
											"HFE,HTS,VTC", "CentralPanel_Text",
											"52", null, "info",
											null, null, null, null);

			public Label lbPrint = CreatorClass.CreatorLabel(new Label(),
											"VFE,HFE,VTC,HTC", "CentralPanel_Text",
											"110", "FA.Light.LabelStyle", null,
											"\uF02F", null, null, null);

			public lstSpravCell()
			{
				// The background stack covers every row and column. The status label spans rows
				// 0–1 of column 1, and the date spans columns 2–3 of row 0. The name sits in row 1
				// of column 2, the info spans columns 1–2 of row 2, and the print icon spans rows
				// 1–2 of column 3.
				grView.Children.Add(slView, 0, 0); Grid.SetRowSpan(slView, 3); Grid.SetColumnSpan(slView, 5);
				grView.Children.Add(lbStatusText, 1, 0); Grid.SetRowSpan(lbStatusText, 2);
				grView.Children.Add(lbDatePlat, 2, 0);  Grid.SetColumnSpan(lbDatePlat, 2);
				grView.Children.Add(lbName, 2, 1); 
				grView.Children.Add(lbInfo, 1, 2);  Grid.SetColumnSpan(lbInfo, 2);
				grView.Children.Add(lbPrint, 3, 1);  Grid.SetRowSpan(lbPrint, 2);
				grView.Margin = new Thickness(0, 5, 0, 5);
				View = grView;
			}
		}

		#endregion

	}
}
