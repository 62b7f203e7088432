/*
 * Builds a Xamarin.Forms page that shows operation statistics for a chosen number of past days as
 * an OxyPlot pie chart, with a colour-keyed list of the same items below it. loadStartData fills
 * the three choice lists, restores the saved filter into vCountDay, vTypeCount and vTypeSchema,
 * then loads the items into typeItemCollection and draws the chart from them. The filter panel
 * changes those three values through selection dialogs, and OnButExecFilterDataClicked reloads the
 * data behind the wait popup. Tapping a row puts that item into a one-element collection and hands
 * it to an OperationPage through GetSelectedItems. The isActive flag is shared by most handlers so
 * overlapping taps are ignored while one is running.
 */
using Xamarin.Forms;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalroNo;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;

namespace ValsaTo
{
	public class OperationStatisticPage : ContentPage
	{
	// переменные класса
		public bool isActive = false;
		public bool isArchive = false; // Признак формирования реестра (если = true - отображаем дилоговое окно или реестр, == false - отображаем список реестров)
		/// <summary>
		/// Pan start and end offsets, shared by OnPanUpdated and OnPanFilterUpdated; both handlers
		/// reset all four to 0 when a gesture starts and when it completes.
		/// </summary>
		double initialX = 0; double finalX = 0; // изменение позиции по Х
		double initialY = 0; double finalY = 0; // изменение позиции по Y
		public int selectedRec = 0; // количество выбранных записей в реестре на оплату
		public int detailsRow = 0; // Признак отображения детализации в реестре операций

		public int vCountOperRee = 0; // Признак, что открыт реестр операций
		public string vAccount = ""; // Текущий счет из реестра операций
		public string vCard = ""; // Текущая карта из реестра операций

	// Инициализация pop-ups-страниц
		WaitPageView WpView;
		MessageInfoView InfoMsgView;
		ErrorView ErrView;
		RequestInfoView RegView;
		MainMenuView MenuView;
		SprSelectView SpView;
		
	// Текущие значения всплывающих страниц
		public StackLayout SlPopExt;
		public StackLayout SlShadExt;

		public string vId = ""; // текущей ид-р записи

		/// <summary>
		/// The same model object is reused for every load; loadPieChartToOk clears its series and
		/// rebuilds them rather than creating a new model.
		/// </summary>
		PlotModel plotModel = new PlotModel();

		/// <summary>
		/// Holds the loaded statistic items; it is both the pie slice data and the ItemsSource of
		/// the legend list, and row taps index into it by position.
		/// </summary>
		public ObservableCollection<OperationItemClass> typeItemCollection = new ObservableCollection<OperationItemClass>();
		public ObservableCollection<SprItemClass> periodItemCollection = new ObservableCollection<SprItemClass>();
		public ObservableCollection<SprItemClass> typeCountItemCollection = new ObservableCollection<SprItemClass>();
		public ObservableCollection<SprItemClass> typeSchemaItemCollection = new ObservableCollection<SprItemClass>();

		/// <summary>
		/// Always rebuilt as a single item with isOn set before GetSelectedItems runs, so the
		/// selected count there is 1 when reached from a row tap.
		/// </summary>
		public ObservableCollection<OperationItemClass> operationReeStartItemCollection = new ObservableCollection<OperationItemClass>();
		public OperationItemClass pcurritemoper;
		public OperationItemClass pcurritem;
		public SprItemClass ptypeperiod;
		public SprItemClass ptypecount;
		public SprItemClass ptypeschema;

		/// <summary>
		/// Days of history to request; 7 matches the first entry that loadItems puts in
		/// periodItemCollection, and it stays 7 if no saved filter supplies a period.
		/// </summary>
		public int vCountDay = 7;
		/// <summary>
		/// 0 sizes the slices by operation count, any other value by amount.
		/// </summary>
		public int vTypeCount = 0;
		/// <summary>
		/// 0 shows the pie chart; any other value hides it and leaves only the list.
		/// </summary>
		public int vTypeSchema = 0;

		/// <summary>
		/// Index into the plot model's default palette for the next legend colour; it is reset to 0
		/// at the start of each chart build and when the palette runs out.
		/// </summary>
		public int vnumColor = 0;


		public string vTypeTransfer = "";
		public string vtmpAmount = "";
		public string vtmpSrcCurrency = "";
		public string vtmpDstCurrency = "";
		public string vtmpDstType = "";
		public string vtmpDstNumber = "";
		public string vtmpDstMfo = "";
		public string vtmpDstInn = "";
		public string vtmpDstName = "";
		public string vtmpDstIban = "";
		public string vtmpDestination = "";
		public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
		public StandartNavigateTopPanel StSlNavigatePanel;
		/// <summary>
		/// Seven rows: row 0 holds the navigation panel, row 2 the header label, rows 1 to 6 are
		/// shared by the statistics panel and the filter panel, and the popup layers cover all
		/// seven.
		/// </summary>
		public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", 
			"10*,2*,5*,63*,4*,4*,12*", "*", null,null,false);
		StackLayout CentralCurrentOperation = CreatorClass.CreatorStack(new StackLayout { Padding = new Thickness(0, 0, 0, 0) },
			"HFE,VFE", "ListInto_Background");
		public Label lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC,FB",
			"CentralPanel_Text", "42",null,null, "OperationReestrHeader");
		public StackLayout gridLegend;
		PlotView Plot = new PlotView
		{
			VerticalOptions = LayoutOptions.FillAndExpand,
			Margin = new Thickness(0, 10, 0, 10),
			HeightRequest = PrgConstants.GetRealHeightLayoutSize("600"),
		};
		/// <summary>
		/// Legend list built with RecycleElement, so cells are reused and every per-row value must
		/// come through bindings rather than being set once in the cell.
		/// </summary>
		ListView layLegend = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement),
		"400", "ListInto_Background", false);
		/// <summary>
		/// Column 0 holds the chart and legend stack in row 0 and the interval button in row 2;
		/// column widths are proportional (84, 2, 14).
		/// </summary>
		public Grid grLegend = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "84*,2*,14*", "*",
				null, null, false);

		StackLayout slLegend;
		public StackLayout slTimeExec;
		public Label lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text",
			"36", null, null, "OperationHeader");

		StackLayout StackLayoutArchiveFilter;

		Label lblTypePeriod;
		Label lblTypeCount;
		Label lblTypeChart;

		StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
		StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

		public OperationStatisticPage()
		{
		// Стек верстки осн. страницы
			Content = CreatorClass.CreatorStack(new StackLayout{ 
			Children = {StSlEmptyHaeder, StGrMain}}, "HFE,VFE", "ListInto_Background");

		// Шапка навигации
			StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("OperationHeader"),
				OnButRetClicked, null, OnButRetMainMenuClicked);

			// Each generated cell gets its own tap recognizer whose CommandParameter is bound to
			// the item's _currnumber; OnButReeOperationSelectClicked reads it back from the first
			// gesture recognizer of the cell grid, so this tap recognizer must stay first in
			// grView's list.
			layLegend.ItemTemplate = new DataTemplate(() =>
			{
				lstOperationCell cell = new lstOperationCell();

				var opertapGestureRecognizer = new TapGestureRecognizer();
				opertapGestureRecognizer.NumberOfTapsRequired = 1;
				opertapGestureRecognizer.Tapped += OnButReeOperationSelectClicked;
				opertapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, 
					"_currnumber");
				cell.grView.GestureRecognizers.Add(opertapGestureRecognizer);
				// The coloured square is the label's background, bound to amountcolor, which
				// loadPieChartToOk fills for each item.
				cell.lbImg.SetBinding(Label.BackgroundColorProperty, "amountcolor");

				return cell;
			});
			// Tapping clears the selection, which raises ItemSelected again with a null item that
			// Handle_ItemStatSelected ignores, and lets the same row be picked again later.
			layLegend.ItemTapped += Handle_ItemStatTapped;
			layLegend.ItemSelected += Handle_ItemStatSelected;

			// One pan recognizer instance is shared by the list, its container, the plot stack and
			// the plot frame, so a leftward drag on any of them opens the filter panel.
			var panGestureRecognizer = new PanGestureRecognizer();
			panGestureRecognizer.PanUpdated += OnPanFilterUpdated;
			layLegend.GestureRecognizers.Add(panGestureRecognizer);

			gridLegend = CreatorClass.CreatorStack(new StackLayout
			{
				Margin = 0, Padding = 10, Spacing = 0,
				Children = { layLegend }
			}, "HFE,VFE", null);
			gridLegend.GestureRecognizers.Add(panGestureRecognizer);

			StackLayout slPlot = CreatorClass.CreatorStack(new StackLayout {
				Children = {Plot}, HeightRequest = PrgConstants.GetRealHeightLayoutSize("600") }, "HFE,VFE", null);
			StackLayout slPlotFrame = CreatorClass.CreatorStack(new StackLayout {
				Children = {slPlot}, HeightRequest = PrgConstants.GetRealHeightLayoutSize("600") }, "HFE,VS", null);
			slPlot.GestureRecognizers.Add(panGestureRecognizer);
			slPlotFrame.GestureRecognizers.Add(panGestureRecognizer);

			slLegend = CreatorClass.CreatorStack(new StackLayout { 
				Margin = 0, Padding = 0, Spacing = 10, Children = { slPlotFrame, gridLegend }
			}, "HFE,VFE", null);

			DalroNo.StandartButtonBottom slwidget = new DalroNo.StandartButtonBottom(
				 "250", 1, "OperationReestrFilterInterval", "\uF271", OnButIntervalClicked);
			// Row 1 is left empty as a spacer between the chart block and the interval button.
			grLegend.Children.Add(slLegend, 0, 0);
			grLegend.Children.Add(slwidget, 0, 2);

			CentralCurrentOperation.Children.Add(grLegend);

			// One tap recognizer is attached to the period label, its arrow and the surrounding
			// stack, so a tap anywhere on the row opens the period dialog; the count and chart
			// rows below repeat this pattern with their own recognizers.
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.NumberOfTapsRequired = 1;
			tapGestureRecognizer.Tapped += OnButSelectTypePeriodClicked;
			Label lblPeriodSelButton = new Label { Text = "\uF103" };
			lblPeriodSelButton = CreatorClass.CreatorLabel(lblPeriodSelButton, "HE,VFE,HTS,VTC", "CentralPanel_Text", "80",
				"FA.Light.LabelStyle");
			lblTypePeriod = CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC",
				"CentralPanel_Text", "56", null, null, null);
			StackLayout slFilterPeriod = new StackLayout
			{
				Spacing = 10,
				Padding = new Thickness(20, 0, 20, 0),
				Margin = new Thickness(10, 0, 10, 0),
				Children =
				{
					lblTypePeriod,
					lblPeriodSelButton,
				},
				HeightRequest = PrgConstants.GetRealHeightLayoutSize("150"),
			};
			StackLayout slReeParam = CreatorClass.CreatorStack(slFilterPeriod, "OH", "ListInto_Background");
			lblPeriodSelButton.GestureRecognizers.Add(tapGestureRecognizer);
			lblTypePeriod.GestureRecognizers.Add(tapGestureRecognizer);
			slReeParam.GestureRecognizers.Add(tapGestureRecognizer);

			var tapGestureRecognizerTypeCount = new TapGestureRecognizer();
			tapGestureRecognizerTypeCount.NumberOfTapsRequired = 1;
			tapGestureRecognizerTypeCount.Tapped += OnButSelectTypeCountClicked;
			Label lblTypeCountSelButton = new Label { Text = "\uF103" };
			lblTypeCountSelButton = CreatorClass.CreatorLabel(lblTypeCountSelButton, "HE,VFE,HTS,VTC", "CentralPanel_Text", "80",
				"FA.Light.LabelStyle");
			lblTypeCount = CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC", "CentralPanel_Text",
				"56", null, null, null);
			StackLayout slFilterTypeCount = new StackLayout
			{
				Spacing = 10,
				Padding = new Thickness(20, 0, 20, 0),
				Margin = new Thickness(10, 0, 10, 0),
				Children =
				{
					lblTypeCount,
					lblTypeCountSelButton,
				},
				HeightRequest = PrgConstants.GetRealHeightLayoutSize("150"),
			};
			StackLayout slReeTypeCount = CreatorClass.CreatorStack(slFilterTypeCount, "OH", "ListInto_Background");
			lblTypeCountSelButton.GestureRecognizers.Add(tapGestureRecognizerTypeCount);
			lblTypeCount.GestureRecognizers.Add(tapGestureRecognizerTypeCount);
			slReeTypeCount.GestureRecognizers.Add(tapGestureRecognizerTypeCount);

			var tapGestureRecognizerTypeChart = new TapGestureRecognizer();
			tapGestureRecognizerTypeChart.NumberOfTapsRequired = 1;
			tapGestureRecognizerTypeChart.Tapped += OnButSelectTypeChartClicked;
			Label lblTypeChartSelButton = new Label { Text = "\uF103" };
			lblTypeChartSelButton = CreatorClass.CreatorLabel(lblTypeChartSelButton, "HE,VFE,HTS,VTC", "CentralPanel_Text", "80",
				"FA.Light.LabelStyle");
			lblTypeChart = CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC", "CentralPanel_Text",
				"56", null, null, null);
			StackLayout slFilterTypeChart = new StackLayout
			{
				Spacing = 10,
				Padding = new Thickness(20, 0, 20, 0),
				Margin = new Thickness(10, 0, 10, 0),
				Children =
				{
					lblTypeChart,
					lblTypeChartSelButton,
				},
				HeightRequest = PrgConstants.GetRealHeightLayoutSize("150"),
			};
			StackLayout slReeTypeChart = CreatorClass.CreatorStack(slFilterTypeChart, "OH", "ListInto_Background");
			lblTypeChartSelButton.GestureRecognizers.Add(tapGestureRecognizerTypeChart);
			lblTypeChart.GestureRecognizers.Add(tapGestureRecognizerTypeChart);
			slReeTypeChart.GestureRecognizers.Add(tapGestureRecognizerTypeChart);

		// Панель фильтра статистики
			StackLayoutArchiveFilter = CreatorClass.CreatorStack(new StackLayout
			{
				Margin = 0,
				Padding = 10,
				IsVisible = false,
				Children =
				{
					new StandartScrollView { Content = CreatorClass.CreatorMaterialStack(new StackLayout
						{
							Spacing = 0, Padding =0, Margin = 0,
							Children =
							{
								new StackLayout{HeightRequest = 20},
								CreatorClass.CreatorLabel(new Label(),"HFE,HTC,VTC,FB", "CentralPanel_Text",
									"70", null, null, "PaymentFilter"),
								new StackLayout{HeightRequest = 20},
								CreatorClass.CreatorStack(new StackLayout
								{
									Spacing = 0,
									Margin = 0,
									Padding = 0,
									Children =
									{
										slReeParam,
										new StackLayout{HeightRequest = 10},
										slReeTypeCount,
										new StackLayout{HeightRequest = 10},
										slReeTypeChart,
									}
								}, "HFE", null, null, null),
								new StackLayout{HeightRequest = 20},
								CreatorClass.CreatorStack(new StackLayout
								{
									Margin = new Thickness(20, 0, 20, 0),
									Padding = 20,
									Spacing = 0,
									Children =
									{
										new StandartActiveButton("PaymentLoadData", "80", OnButExecFilterDataClicked)
									}
								}, null, null, null, null),
							}
						}, "List_Background", "VFE")
					},
				}
			}, "HFE", "ListInto_Background");

			// Kept hidden and not added to the page grid here; it only holds the execution-time
			// label.
			slTimeExec = CreatorClass.CreatorStack(new StackLayout
			{
				Spacing = 0,
				Padding = 0,
				Margin = 0,
				IsVisible = false,
				Children =
				{
					CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1),
					lblTimeExec
				}
			}, "HFE,VS", "NavigatePanel_Background");

			StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
			StGrMain.Children.Add(lblCountPayment, 0, 2);

			// The statistics panel and the filter panel occupy the same cells; only their
			// IsVisible flags decide which one is seen.
			StGrMain.Children.Add(CentralCurrentOperation, 0, 1);
			Grid.SetRowSpan(CentralCurrentOperation, 6);

			StGrMain.Children.Add(StackLayoutArchiveFilter, 0, 1);
			Grid.SetRowSpan(StackLayoutArchiveFilter, 6);

			// The shadow and popup layers are added last so they are drawn above all other grid
			// children when shown.
			StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
			Grid.SetRowSpan(SlPopupShadowPage, 7);
			StGrMain.Children.Add(SlPopupPage, 0, 0);
			Grid.SetRowSpan(SlPopupPage, 7);

			NavigationPage.SetHasNavigationBar(this, false); // Отключаем панель навигации - определяется ErrorPage

			// Binds the chart and the list to their shared data objects before any data is loaded;
			// both are filled later by loadStartData or the filter reload.
			Plot.Model = plotModel;
			layLegend.ItemsSource = typeItemCollection;

			// Popup views must exist before any RootPg dialog call, since every handler passes
			// SlPopupPage and SlPopupShadowPage to it.
			SetPopupData();
		}

		public  void SetPopupData()
		{
			// Each of the six popup views is created once per page and stacked in SlPopupPage;
			// which one is visible is left to the RootPg dialog methods that receive this layer.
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

			// Текущие значения всплывающих страниц
			SlPopExt = SlPopupPage;
			SlShadExt = SlPopupShadowPage;
		}

		/// <summary>
		/// Closes whatever overlay is open first and only leaves the page when nothing is open, so
		/// one back action never both hides a popup and navigates away.
		/// </summary>
		public void OnButRetClicked(object sender, EventArgs e)
		{
			if (isActive) return;

		// Если липсы открыты - закрываею их
			if (SlPopupPage.IsVisible || StackLayoutArchiveFilter.IsVisible)
			{
				isActive = true;

				App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
				StackLayoutArchiveFilter.IsVisible = false;
				
				isActive = false;
				return;
			}

			// isActive is left set after the page is removed, so further taps on the departing
			// page do nothing.
			isActive = true;
		// Возвращаемся назад ... 
			Navigation.RemovePage(this);
		}

		/// <summary>
		/// Opens the main menu inside this page's popup layers; the isActive guard only spans the
		/// call itself.
		/// </summary>
		public void OnButRetMainMenuClicked(object sender, EventArgs e)
		{
			if (isActive) return;
			isActive = true;

			// Заходим в Меню
			App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

			isActive = false;
		}

		/// <summary>
		/// Returning true suppresses the system back navigation; the same logic as the on-screen
		/// back button runs on the main thread instead.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				OnButRetClicked(null, null);
			});
			return true;
		}

		// Обработка липтов и нижней панели - открытие панели фильтра

		public void OnButIntervalClicked(object sender, EventArgs e)
		{
			// Only reveals the filter panel; the new filter is applied when the load button in
			// that panel calls OnButExecFilterDataClicked.
			if (isActive) return;

			isActive = true;
			StackLayoutArchiveFilter.IsVisible = true;
			isActive = false;
		}

		// Если жест свайп влево (вправо)
		void OnSwiped(object sender, SwipedEventArgs e)
		{
			// Both swipe directions open the filter panel.
			switch (e.Direction)
			{
				case SwipeDirection.Left:
					OnButIntervalClicked(null, null);
					break;

				case SwipeDirection.Right:
					OnButIntervalClicked(null, null);
					break;
			}
		}
		/// <summary>
		/// Hides the filter, shows the chart or list area for the chosen schema, then hands
		/// loadPieChartTo and loadPieChartToOk to showWaitAsync2 together with the popup layers.
		/// </summary>
		public async void OnButExecFilterDataClicked(object sender, EventArgs e)
		{
			if (isActive) return;
			isActive = true;

			StackLayoutArchiveFilter.IsVisible = false;

			loadPieChartBefore();
			await Task.Delay(300);
			// The list is detached before loadPieChartTo clears and refills typeItemCollection;
			// loadPieChartToOk binds it again afterwards.
			layLegend.ItemsSource = null;


			try
			{
			// Делаем запрос в процессе нашего транса вызываем WebService
				await App.RootPg.showWaitAsync2(loadPieChartTo, loadPieChartToOk, null,
					SlPopupPage, SlPopupShadowPage);
			}
			catch { }

			// The lock is released before ReturnToLoginPageIfSessionEnded is awaited. Any exception from either
			// call is swallowed, so isActive is always reset here.
			isActive = false;
			try
			{
				await App.RootPg.ReturnToLoginPageIfSessionEnded();
			}
			catch { }
		}

		public void OnButSelectTypePeriodClicked(object sender, EventArgs e)
		{
			if (isActive) return;
			isActive = true;
			
			// выбор периода статистики - обязательно
			try
			{
				// The dialog returns immediately; the choice arrives later through
				// SetSelectedDataTypePeriod, and isActive is released as soon as the dialog has
				// been started.
				App.RootPg.showSprItemViewDialog("0", periodItemCollection, SetSelectedDataTypePeriod, null,
					null, null, null, SlPopupPage, SlPopupShadowPage);
			}catch { }

			isActive = false;
		}
		public async void OnButSelectTypeCountClicked(object sender, EventArgs e)
		{
			if (isActive) return;
			isActive = true;

			// количественные показатели - обязательно
			try
			{
				App.RootPg.showSprItemViewDialog("0", typeCountItemCollection, SetSelectedDataTypeCount, null,
					null, null, null, SlPopupPage, SlPopupShadowPage);
			}
			catch { }

			// When RootPg asks for it, isActive is held for the configured extra delay, so a quick
			// second tap while the dialog opens is ignored.
			if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

			isActive = false;
		}
		public void OnButSelectTypeChartClicked(object sender, EventArgs e)
		{
			if (isActive) return;
			isActive = true;

			// Вид графика - обязательно
			try
			{
				App.RootPg.showSprItemViewDialog("0", typeSchemaItemCollection, SetSelectedDataTypeChart, null,
					null, null, null, SlPopupPage, SlPopupShadowPage);
			} catch { }


			isActive = false;
		}

		private void Handle_ItemStatTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}
		/// <summary>
		/// Any early return also resets detailsRow to 0, so a detailsRow of 1 blocks exactly one
		/// selection event.
		/// </summary>
		private void Handle_ItemStatSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null || isActive || detailsRow == 1) { detailsRow = 0; return; }

			// Установить признак, нажата запись из реестров (платежи с тех.обслуживанием)
			isArchive = true;
			// Only the id of the chosen item is carried over; the amounts are zeroed and isOn is
			// set so GetSelectedItems counts it as one selected record.
			OperationItemClass pstat = (OperationItemClass)((ListView)sender).SelectedItem;
			operationReeStartItemCollection.Clear();
			operationReeStartItemCollection.Add(new OperationItemClass { _currnumber = 0, id = pstat.id,
				amountpay = "0", amountpaystr = "0", amountpayfee = "0",
				amountpayfeestr = "0", isOn = true});

			// Сразу вызывем операцию на оплату
			GetSelectedItems();
		}

		/// <summary>
		/// Row tap path: the parameter bound to _currnumber is used as a position in
		/// typeItemCollection, so _currnumber must equal the item's index there, for example 2 for
		/// the third row.
		/// </summary>
		public void OnButReeOperationSelectClicked(object sender, EventArgs e)
		{
			if (isActive)
			{
				return;
			}

			// isActive is not released here on success; GetSelectedItems releases it after the
			// operation page is pushed or after reporting that nothing is selected.
			isActive = true;

			int result;
			bool test = Int32.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0])
			.CommandParameter.ToString(), out result);
			// A missing or non-numeric parameter ends the tap without doing anything.
			if (!test)
			{
				isActive = false;
				return;
			}

			pcurritemoper = typeItemCollection[result];
			operationReeStartItemCollection.Clear();

			operationReeStartItemCollection.Add(new OperationItemClass { _currnumber = 0, id = pcurritemoper.id,
				amountpay = "0", amountpaystr = "0", amountpayfee = "0",
				amountpayfeestr = "0", isOn = true});

			GetSelectedItems();
		}

		// Обработка жеста мышки или пальца на странице
		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{

			if (isActive)
				return;
			isActive = true;
			if (e.StatusType == GestureStatus.Started)
			{
				initialX = finalX = initialY = finalY = 0;
			}

			if (e.StatusType == GestureStatus.Running)
			{
				// The first Running sample with a non-zero offset becomes the start point and
				// every later one overwrites the end point, so a sample whose offset is exactly 0
				// is treated as not started yet.
				if (initialX == 0)
				{
					initialX = e.TotalX;
				}
				else
				{
					finalX = e.TotalX;
				}

				if (initialY == 0)
				{
					initialY = e.TotalY;
				}
				else
				{
					finalY = e.TotalY;
				}
			}

			if (e.StatusType == GestureStatus.Completed)
			{
				// Example: first sample TotalX 5, last TotalX -80, so 5 > -80 and the drag counts
				// as leftward; with a single sample finalX stays 0, so any positive first offset
				// also triggers.
				if (initialX > finalX)
				{
					// влево - право
					App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
				}
				initialX = finalX = initialY = finalY = 0;
			}

			isActive = false;
		}

		// Обработка жеста мышки или пальца на Filter Box
		void OnPanFilterUpdated(object sender, PanUpdatedEventArgs e)
		{
			if (e.StatusType == GestureStatus.Started)
			{
				initialX = finalX = initialY = finalY = 0;
			}

			if (e.StatusType == GestureStatus.Running)
			{
				if (initialX == 0)
				{
					initialX = e.TotalX;
				}
				else
				{
					finalX = e.TotalX;
				}

				if (initialY == 0)
				{
					initialY = e.TotalY;
				}
				else
				{
					finalY = e.TotalY;
				}
			}

			if (e.StatusType == GestureStatus.Completed)
			{
				if (initialX > finalX)
				{ // влево - право
					OnButIntervalClicked(null, null);
				}
				initialX = finalX = initialY = finalY = 0;
			}
		}

		// Установка данных выбора Статистического периода из спр-ка
		public void SetSelectedDataTypePeriod()
		{
			// DialogModalItemIndex is the position chosen in the dialog; a negative value means
			// nothing was chosen and the current period is kept.
			if (App.RootPg.DialogModalItemIndex < 0) return;

			ptypeperiod = periodItemCollection[App.RootPg.DialogModalItemIndex];

			lblTypePeriod.Text = ptypeperiod.name;
			// The item id is the day count, for example choosing the second entry gives index 1,
			// id "14", and vCountDay 14; a non-numeric id would make Int32.Parse throw.
			vCountDay = Int32.Parse(ptypeperiod.id);
		}
		// Установка данных выбора Типа и вида статистических показателей из спр-ка
		public void SetSelectedDataTypeCount()
		{
			if (App.RootPg.DialogModalItemIndex < 0) return;

			ptypecount = typeCountItemCollection[App.RootPg.DialogModalItemIndex];

			lblTypeCount.Text = ptypecount.name;
			// Ids in typeCountItemCollection are "0" and "1", so vTypeCount ends up 0 for the
			// count option and 1 for the amount option.
			vTypeCount = Int32.Parse(ptypecount.id);
		}
		// Установка данных выбора Вида статистики из спр-ка
		public void SetSelectedDataTypeChart()
		{
			if (App.RootPg.DialogModalItemIndex < 0) return;

			ptypeschema = typeSchemaItemCollection[App.RootPg.DialogModalItemIndex];

			lblTypeChart.Text = ptypeschema.name;
			// The table option has id "2", so vTypeSchema becomes 2 and loadPieChartBefore hides
			// the plot for it.
			vTypeSchema = Int32.Parse(ptypeschema.id);
		}

		// Заполняем справочник : вид статистики, вид количественных показателей
		public void loadItems()
		{
			// Each list is cleared first, so calling loadItems again does not duplicate entries;
			// _currnumber matches each item's position in its list.
			periodItemCollection.Clear();
			// Period ids are day counts: 7, 14, 31, 92, 183 and 365.
			periodItemCollection.Add(new SprItemClass { _currnumber = 0, id = "7",
				name = LocalesClass.GetMessage("OperationReestrFilterWeek") });
			periodItemCollection.Add(new SprItemClass { _currnumber = 1, id = "14",
				name = LocalesClass.GetMessage("OperationReestrFilter2Week") });
			periodItemCollection.Add(new SprItemClass { _currnumber = 2, id = "31",
				name = LocalesClass.GetMessage("OperationReestrFilterMonth") });
			periodItemCollection.Add(new SprItemClass { _currnumber = 3, id = "92",
				name = LocalesClass.GetMessage("OperationReestrFilterQuoteYear") });
			periodItemCollection.Add(new SprItemClass { _currnumber = 4, id = "183",
				name = LocalesClass.GetMessage("OperationReestrFilterHalfYear") });
			periodItemCollection.Add(new SprItemClass { _currnumber = 5, id = "365",
				name = LocalesClass.GetMessage("OperationReestrFilterYear") });

			typeCountItemCollection.Clear();
			typeCountItemCollection.Add(new SprItemClass { _currnumber = 0, id = "0",
				name = LocalesClass.GetMessage("StatisticaAllCount") });
			typeCountItemCollection.Add(new SprItemClass { _currnumber = 1, id = "1",
				name = LocalesClass.GetMessage("StatisticaAllAmount") });

			typeSchemaItemCollection.Clear();
			typeSchemaItemCollection.Add(new SprItemClass { _currnumber = 0, id = "0",
				name = LocalesClass.GetMessage("StatisticaDiagrammaCircle") });
			typeSchemaItemCollection.Add(new SprItemClass { _currnumber = 1, id = "2",
				name = LocalesClass.GetMessage("StatisticaTable") });
		}

		// Заполняем и выводим на лип статистики заполняем начальное значение порядковое количество дней отображения информации
		public void loadStatFilter()
		{
			string pstatus;
			string pmsgid;
			string pmsgformat;

		// настройка всплывающего окна
			lblTypePeriod.Text = "";
			// Labels are blanked first so that a missing or failed saved filter leaves them empty
			// instead of showing earlier text.
			lblTypeCount.Text = "";
			lblTypeChart.Text = "";

			// установка начальных значений для статистики до загрузки
			StatisticClass.StatFilterLoad(periodItemCollection, typeCountItemCollection, typeSchemaItemCollection,
				out pstatus, out pmsgid, out pmsgformat, out ptypeperiod, out ptypecount, out ptypeschema);
			// On a failed load the error is reported and the default values of vCountDay,
			// vTypeCount and vTypeSchema stay in effect.
			if (pstatus != "OK")
			{
				App.RootPg.SetWaitPageError(pmsgid + pmsgformat);
				return;
			}

			// выбор периода статистики - обязательно
			if (ptypeperiod != null)
			{
				// Each saved choice is applied only if it was found; a null item keeps the field's
				// current value and leaves its label blank.
				vCountDay = int.Parse(ptypeperiod.id);
				lblTypePeriod.Text = ptypeperiod.name;
			}
			// количественные показатели - обязательно
			if (ptypecount != null)
			{
				vTypeCount = int.Parse(ptypecount.id);
				lblTypeCount.Text = ptypecount.name;
			}
			// Вид графика - обязательно
			if (ptypeschema != null)
			{
				vTypeSchema = int.Parse(ptypeschema.id);
				lblTypeChart.Text = ptypeschema.name;
			}
		}

		// Сохраняем фильтр в кэше
		public void saveStatFilert()
		{

			string pstatus;
			string pmsgid;
			string pmsgformat;

			// The filter is stored as days, count type and schema joined with "|", for example
			// "31|1|0" for a month by amount as a pie chart.
			StatisticClass.SaveFilterStat(vCountDay.ToString() + "|" + vTypeCount.ToString() + "|" + vTypeSchema.ToString(),
				out pstatus, out pmsgid, out pmsgformat);
			if (pstatus != "OK")
				App.RootPg.SetWaitPageError(pmsgid + pmsgformat);
		}

		public void loadPieChartBefore()
		{
			gridLegend.IsVisible = false;

			// Only schema 0 shows the plot; gridLegend and the central panel end up visible in
			// both cases.
			if (vTypeSchema == 0) Plot.IsVisible = true; else Plot.IsVisible = false;
			gridLegend.IsVisible = true;
			CentralCurrentOperation.IsVisible = true;
		}

		// Запрос по работе с PieChart
		public void loadPieChartTo()
		{
			string pstatus;
			string pmsgid;
			string pmsgformat;

			// Определяем указанные даты обновления
			DateTime dt;
			// The range ends now and starts vCountDay days earlier, both formatted as
			// day.month.year with dots; the end date is passed to PieChartLoad before the start
			// date.
			DateTime nt = DateTime.Now;
			dt = nt.AddDays(-vCountDay);
			string vToDate = nt.ToString("dd'.'MM'.'yyyy");
			string vFromDate = dt.ToString("dd'.'MM'.'yyyy");

			// Очищаем коллекцию и вливаем данные из справочника
			typeItemCollection.Clear();

			// делаем запрос на список послений операций
			StatisticClass.PieChartLoad(typeItemCollection, vToDate, vFromDate,	out pstatus, out pmsgid, out pmsgformat);
			// The status is passed to RootPg before it is checked here, so RootPg receives both
			// success and failure results.
			App.RootPg.SetRequestResult(pstatus);

			// Проверка выполнения запроса
			if (pstatus != "OK")
			{
				App.RootPg.SetWaitPageError(pmsgid + pmsgformat);
				return;
			}
		}

		/// <summary>
		/// Saves the current filter even when nothing was loaded, then rebuilds the pie series and
		/// legend colours from typeItemCollection when it has items.
		/// </summary>
		public void loadPieChartToOk()
		{
			// Сохранение фильтра
			saveStatFilert();

			if (typeItemCollection.Count > 0)
			{
				// The plot is detached from its model while the series are replaced and attached
				// again once the new series is added.
				Plot.Model = null;
				plotModel.Series.Clear();
				PieSeries sPie = new PieSeries { StrokeThickness = 2.0, InsideLabelPosition = 0.8, AngleSpan = 360, StartAngle = 0 };
				Color col;

				vnumColor = 0;
				long summa = 0; // сумма для тортика


				for (int n = 0; n < typeItemCollection.Count; n++)
				{
					pcurritem = typeItemCollection[n];

					// Расчёт % операции
					if (vTypeCount == 0)
						summa = Convert.ToInt64(Convert.ToDecimal(pcurritem.countoper));
					else
						summa = Convert.ToInt64(Convert.ToDecimal(pcurritem.amountpay));
					// amountpay is read as a number of minor units and divided by 100, for example
					// "123456" becomes " 1,234.56" with the current culture's separators; the
					// slice size above is taken before this value replaces amountpay.
					string summafull = string.Format(" {0:###,###,###,###,##0.00}", ((long)CommUtilsClass.StrToNumber(pcurritem.amountpay) / 100d));

					// записываем подробный результат в список операций по объединению платежок и сумме. 
					typeItemCollection[n].amountpay = summafull;

					// Slices get a blank label, so the chart shows no item names and the list
					// below carries them.
					PieSlice pSlice = new PieSlice(" ", summa);
					pSlice.IsExploded = true;
					sPie.Slices.Add(pSlice);

					// цветные квадратики
					try
					{ col = Color.FromRgba(plotModel.DefaultColors[vnumColor].R, plotModel.DefaultColors[vnumColor].G,
							plotModel.DefaultColors[vnumColor].B, plotModel.DefaultColors[vnumColor].A); }
					catch
					{
						vnumColor = 0;
						col = Color.FromRgba(plotModel.DefaultColors[vnumColor].R, plotModel.DefaultColors[vnumColor].G, 
							plotModel.DefaultColors[vnumColor].B, plotModel.DefaultColors[vnumColor].A);
					}
					typeItemCollection[n].amountcolor = col;
					vnumColor++;
				}
				plotModel.Series.Add(sPie);
				Plot.Model = plotModel;

				// Zoom and pan are turned off on every axis the model has, so touch drags on the
				// plot do not move the chart.
				foreach (var axis in Plot.Model.Axes)
				{
					axis.IsZoomEnabled = false;
					axis.IsPanEnabled = false;
				}
			}

			// Resetting to null before binding the collection again makes the list rebuild its
			// cells from the updated amountpay and amountcolor values.
			layLegend.ItemsSource = null;
			layLegend.ItemsSource = typeItemCollection;
		}

		// загрузка данных из экрана по лицевому счету , вид статистики и максимальная сумма для верстки статистики
		public void loadStartData()
		{
			//Загружаем поля выбора фильтрации статистики
			loadItems(); // Заполняем фильтры
			loadStatFilter(); // Заполняем фильтры

			loadPieChartBefore();
			layLegend.ItemsSource = null;
			loadPieChartTo();
			loadPieChartToOk();
		}

		/// <summary>
		/// Sends the selected items and the current date range to a new OperationPage, runs its
		/// load behind the wait popup, then opens it; isActive is released at the end on both the
		/// error path and the success path.
		/// </summary>
		public async void GetSelectedItems()
		{
			string vDtB;
			string vDrE;

			// Определяем указанные даты
			DateTime dt;
			// The dates are computed the same way as in loadPieChartTo, so the operation page
			// covers the same vCountDay window as the chart.
			DateTime nt = DateTime.Now;
			dt = nt.AddDays(-vCountDay);
			vDtB = dt.ToString("dd'.'MM'.'yyyy");
			vDrE = nt.ToString("dd'.'MM'.'yyyy");

	// Посчитать количество выделенных записей и сформировать список дат
			int tmpmaxstr = operationReeStartItemCollection.Count;
			selectedRec = 0;
			for (int i = 0; i < tmpmaxstr; i++)
			{
				pcurritem = operationReeStartItemCollection[i];
				if (pcurritem.isOn) selectedRec++;
			}
			
			// With no record marked isOn the user gets an error and no page is created.
			if(selectedRec == 0)
			{
				App.RootPg.SetWaitPageError(LocalesClass.GetMessage("BasketPaymentNotSelected"));

				isActive = false;
				return;
			}

			OperationPage pageWOperation = new OperationPage();
			pageWOperation.setReeOperParam(vDtB, vDrE, operationReeStartItemCollection);
			// The operation page's own load and success steps run under this page's wait popup
			// before the page is shown, and the push waits for that to finish.
			await App.RootPg.showWaitAsync2(pageWOperation.DoOperation, pageWOperation.DoOperationOk, null,
				SlPopupPage, SlPopupShadowPage);
			await Navigation.PushAsync(pageWOperation);

			isActive = false;
		}

		/// <summary>
		/// Row layout for the legend list: a coloured square, the name across the top, then count
		/// and amount lines, all filled through bindings to the item's fields.
		/// </summary>
		public class lstOperationCell : ViewCell
		{
			public Grid grView;
			StackLayout slView;
			public Label lbImg;
			public Label lbNamePlat;
			public Label lbMsgCount;
			public Label lbCount;
			public Label lbMsgAmount;
			public Label lbFormatAmount;

			public lstOperationCell()
			{
				// Four proportional columns (45, 25, 27, 3) and five rows (15, 30, 30, 20, 5); the
				// background stack spans the upper four rows.
				grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "45*,25*,27*,3*", "15*,30*,30*,20*,5*",
				null, null, false);

				slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background");
				// Transparent text leaves only the bound background colour visible, so the label
				// works as a colour swatch matching the chart palette position.
				Label lblOperIcon = new Label { TextColor = Color.Transparent, Margin= 10 };
				lbImg = CreatorClass.CreatorLabel(lblOperIcon, "VFE,HFE", null, "48");

				lbNamePlat = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "50",
					null, "nameplat");
				lbMsgCount = CreatorClass.CreatorLabel(new Label(), "VFE,HS,VTC,HTS", "CentralPanel_Text",
					"56", null, null, "OperationReestrAllCount");
				lbCount = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,VTC,HTC,FB,LBN", "CentralPanel_Text",
					"70", null, "countoper");
				lbMsgAmount = CreatorClass.CreatorLabel(new Label(), "VFE,HS,VTC,HTS", "CentralPanel_Text",
					"56", null, null, "StatisticaAllAmount");
				lbFormatAmount = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,VTS,HTC,FB,LBN",
					"CentralPanel_Text", "70", null, "amountpay");

				grView.Children.Add(slView, 0, 0);
				Grid.SetRowSpan(slView, 4);
				Grid.SetColumnSpan(slView, 5);
				// The swatch takes column 0 over rows 0 to 2, and the text labels fill columns 1
				// to 3.
				grView.Children.Add(lbImg, 0, 0); // Иконка
				Grid.SetRowSpan(lbImg, 3);
				grView.Children.Add(lbNamePlat, 1, 0); // Название счета
				Grid.SetColumnSpan(lbNamePlat, 3);
				grView.Children.Add(lbMsgCount, 1, 1); // текст
				Grid.SetColumnSpan(lbMsgCount, 2);
				grView.Children.Add(lbCount, 3, 1); // количество
				grView.Children.Add(lbMsgAmount, 1, 2); // Заголовок
				grView.Children.Add(lbFormatAmount, 2, 2); // Сумма - цифрами
				Grid.SetColumnSpan(lbFormatAmount, 2);

				grView.Margin = new Thickness(0, 5, 0, 5);

				View = grView;
			}
		}
	}
}
