/*
 * Builds a page where the user picks a fee source and a division for the card passed in through
 * SetCardData, sees the service fee, and sends a re-creation request with the Next button. The
 * constructor lays out a three-row grid and loads the shared source list and the division list. It
 * then calls SetPopupData, which fills the popup and wait overlays that every dialog call
 * receives. The pickers report back through callbacks: SetSelectedData stores the chosen source in
 * pcurrsourceitem, and OnChooseVCardDivision_Callback writes the division code into a hidden
 * label. OnReCreateVCardNext reads both, rechecks the fee, sends the request and shows the
 * outcome, while the isActive flag makes the handlers ignore input while another one is running.
 */
using Cards.Data;
using DalroNo;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using CardItemClass = Cards.Data.CardItemClass;

namespace ValsaTo
{
    public class PerevipCardPage : ContentPage
    {
        #region Поля
        /// <summary>
        /// A shared guard against re-entry. Each handler returns at once while this is true, sets
        /// it before doing its work and clears it on its exit paths, so a double tap cannot open
        /// two dialogs or send two requests.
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
        private SprSelectView SpView;
        private SourcePaymentView SrView;

        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Set only by SetCardData. While it is null, the Next handler sends nothing and goes
        /// straight to its closing steps.
        /// </summary>
        public CardItemClass cardItemSelected;
        private CardRequestsClass this_requests_archive;
        /// <summary>
        /// The chosen fee source. It is null until a source is picked and becomes null again after
        /// the cancel button; the Next handler refuses to continue while it is null.
        /// </summary>
        public InputSourceItemClass pcurrsourceitem;
        /// <summary>
        /// Filled once in the constructor. The division dialog returns an index into this
        /// collection, so its order must not change between showing the dialog and running the
        /// callback.
        /// </summary>
        public ObservableCollection<SprItemClass> divisionItemCollection;
        private SprItemClass this_division;

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        private StackLayout CentralReCreateVCard;

        /// <summary>
        /// The hidden division code. The Next handler checks and sends this text, not the visible
        /// name.
        /// </summary>
        public Label sprVCardDivision_Id;
        public Label sprVCardDivision_Label;
        public StackLayout slVCardDivision;
        public StackLayout slVCardDivisionSelect;

        private StackLayout SlSourceData;
        private StackLayout SlFirterSource;
        private StackLayout sHeaderSelectted;
        private Label sHeaderSourceType;
        private Label sHeaderSelectNow;
        private Label sHeaderIcon;
        private Label sHeaderIconClose;
        private StackLayout StackLayoutCurrentSource;
        private Label CurrentSourceIcon;
        private Label CurrentSourceNumber;
        private Label CurrentSourceRest;
        private Label CurrentSourceCurrency;
        private Label CurrentSourceName;

        public Label lbAmountFee;
        private StandartButtonBottomNext stBottomPanel;

        private StandartMainPageSlPopWait SlPopupWaitPage;
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;
        #endregion


        #region Конструкторы
        public PerevipCardPage()
        {
            //Необходимая инициализация компонентов
            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // The rows split the height 10:2:78. The navigation panel goes into row 0 and the form
            // into row 2, and the overlays added later span all three rows.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,78*", "*");

			sprVCardDivision_Id = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HS", "CentralPanel_Text", "42");
            sprVCardDivision_Label = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,LBT", "CentralPanel_Text", "45", tbText: "*ChooseOneFromList");

            lbAmountFee = CreatorClass.CreatorLabel(new Label(), "HS", "CentralPanel_Text", "100");

            SlPopupWaitPage = new StandartMainPageSlPopWait(); //Добавляем SlPopupWaitPage здесь, чтобы она была выше основного содержимого
            SlPopupShadowPage = new StandartMainPageSlPopShadow();  //Добавляем SlPopupShadowPage здесь она была выше основного содержимого
            SlPopupPage = new StandartMainPageSlPopup();  //Крайним добавляем здесь, чтобы она была выше всего


            NavigationPage.SetHasNavigationBar(this, false);


            this.Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children = {
                    StSlEmptyHaeder,
                    StGrMain,
                }
            };




            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("*RenewCard"), OnButRetClicked, null, null, "false");
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            SlSourceData = new StandartItemSource("SourceFilterBind",
												  out sHeaderSourceType,
												  out sHeaderSelectNow,
												  out sHeaderIcon,
												  out sHeaderIconClose,
												  out SlFirterSource,
												  out sHeaderSelectted,
												  //Значение текущего выбранного источника платежа
												  out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource,
												  OnButSelectSourceClicked, OnButCancelSourceClicked);

			// Cancel and the back arrow share OnButRetClicked, so either one closes an open popup
			// first and leaves the page only when no popup is shown.
			stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked, "exec", "*Next", OnReCreateVCardNext);
			stBottomPanel.setStylePanel("finish");

            StackLayout tmpSL;

#region Выбор подразделения
            tmpSL = new StackLayout
            {
                Children = {
                    CreatorClass.CreatorLabel(new Label(), "HSE,HTS,VTC,FB", "CentralPanel_Text", "48",tbText:"*DivisionOfNewVCard"),
                    CreatorClass.CreatorLabel(new Label { Text="\uF103" }, "HE,VTC,HTC", "CentralPanel_Text", "85",tbStyle:"FA.Light.LabelStyle"),
                }
            };
            slVCardDivisionSelect = CreatorClass.CreatorStack(tmpSL, "OH,HFE");


            slVCardDivision = CreatorClass.CreatorStack(new StackLayout
            {
                Children = {
                        slVCardDivisionSelect,
                        sprVCardDivision_Label, //Это отображаемое текстовое значение
                        sprVCardDivision_Id, //Это код
                        new BoxView { HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text")), }, //Линия для доп эффекта
                    }
            }, "HFE");

            // The tap command passes a null sender and null arguments, which OnChooseVCardDivision
            // does not read.
            slVCardDivision.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => OnChooseVCardDivision(null, null))
            });
#endregion




            StackLayout tmpControlsStack = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0, Spacing = 0,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout{Margin = new Thickness(10, 0, 10, 0), Padding = 0, Spacing = 0,
                        Children = {
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "50",tbText:"*RenewCard"),
                            CreatorClass.CreatorStack(new StackLayout{HeightRequest = 10},"HFE"),

									CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "46",tbText:"*FeeSource"),
                            CreatorClass.CreatorStack(new StackLayout{HeightRequest = 10},"HFE"),
                            SlSourceData,

									slVCardDivision,
									CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "46",tbText:"*Warning"),
    								CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC", "CentralPanel_Text", "50",tbText:"*Warning_VCardReglamentPere"),
                            new StackLayout{HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 10},
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "46",tbText:"*Fee"), lbAmountFee,
                        },
                    }, "HFE,VFE"),
                    stBottomPanel,
                }
            }, "HFE,VFE", "ListInto_Background");


#region Спец компоновка
            StGrMain.Children.Add(CentralReCreateVCard = tmpControlsStack, 0, 2);

#endregion

            // A Xamarin.Forms grid draws later children over earlier ones, so adding the wait,
            // shadow and popup overlays after the form, in that order, puts the popup layer on
            // top.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0); //Обязательная запись
            Grid.SetRowSpan(SlPopupWaitPage, 3);

#region Попапы
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0); //Обязательная запись
            Grid.SetRowSpan(SlPopupShadowPage, 3);  //Чтобы закрасить фон после шапки

            StGrMain.Children.Add(SlPopupPage, 0, 0); //Обязательная запись
            Grid.SetRowSpan(SlPopupPage, 3);  //Обязательно записывать в конце. Чтобы он был выше всех
#endregion



			string errr = "";
			string title_error = "";
			string description_error = "";

			// Fills the static list that the source dialog offers. The error outputs go into
			// locals that are not checked here.
			SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection,
																"0",
																out errr, out title_error, out description_error);


            // This must exist before SetCardData or the Next handler runs, because both use it to
            // ask for the fee and the Next handler also uses it to send the request.
            this_requests_archive = new CardRequestsClass();
			BankDivisionClass.CardDivisionLoad(divisionItemCollection = new ObservableCollection<SprItemClass>(),
				out errr, out title_error, out description_error);

            // This must run after the overlays are created, because it adds the dialog views into
            // them.
            SetPopupData(); //Обязательная запись
        }	//Конец конструктора
															#endregion

        /// <summary>
        /// Static, so every instance of this page shares one list and each constructor call reloads
        /// it.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();


        /// <summary>
        /// Creates the dialog views and puts them into the overlays, then publishes the popup and
        /// shadow layers through SlPopExt and SlShadExt.
        /// </summary>
        public void SetPopupData() //Обязательная запись
        {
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

            // WpViewAfter goes into the wait overlay and not the popup layer, so
            // ShowStaticWaitPage can show it without opening the popup layer.
            SlPopupWaitPage.Children.Add(WpViewAfter); //они слушают свои локальные эвенты

            SlPopupPage.Children.Add(SpView);

			SlPopupPage.Children.Add(SrView);

            //В этом методе загружается управление, которое нужно задействовать Его методы и свойства описывается во внешней странице
            //И ссылка также должна быть там.
            //В последнюю очередь делается присвоение локальных ссылок ссылкам во внешней странице
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// When a popup is visible, this closes the popup stack and keeps the page. Otherwise it
        /// removes the page from the navigation stack.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)  //Обработка двойных нажатий
                return;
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


        /// <summary>
        /// Opens the main menu inside this page's popup and shadow layers, using the same guard as
        /// the other handlers.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Asks for the fee with the source selected at the moment of the call, which is null if no
        /// source has been picked yet.
        /// </summary>
        public void SetCardData(CardItemClass crd)
        {
            cardItemSelected = crd;

			string tmpFeeInfo = this_requests_archive.GetServiceFee(CardRequestsClass.cFeeType_RENEWCARD, pcurrsourceitem, "", cardItemSelected.id);

			// An empty string means the fee could not be obtained. The error text is stored in the
			// label, but the label stays hidden.
			if (tmpFeeInfo == "")
			{
				lbAmountFee.Text = App.errortext;
				lbAmountFee.IsVisible = false;

				return;
			}

			// The label is updated on the main thread, so calling this method from a background
			// thread still changes the UI safely.
			Device.BeginInvokeOnMainThread(() =>
			{
				lbAmountFee.Text = tmpFeeInfo;
				lbAmountFee.IsVisible = true;
			});

        }

        /// <summary>
        /// Passes SetSelectedData as the dialog's callback. Exceptions from opening the dialog are
        /// caught, so the guard is always released.
        /// </summary>
        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
			if (isActive)
				return;
			isActive = true;

            try
            {
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, SetSelectedData, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
            }

            isActive = false;
        }


		/// <summary>
		/// Clears the shared selection before calling SetSelectedData, which then finds null, hides
		/// the source panel and resets pcurrsourceitem.
		/// </summary>
		public void OnButCancelSourceClicked(object sender, EventArgs e)
		{
			if (isActive)
				return;
			isActive = true;

            //Cancel button
			App.RootPg.DialogModalSourceItemSelected = null;

			isActive = false;

            SetSelectedData();
		}


        /// <summary>
        /// Reads the source chosen in the shared dialog slot on the root page. A null value means
        /// nothing is chosen, and the current source panel is hidden.
        /// </summary>
        public void SetSelectedData()
		{
			if (App.RootPg.DialogModalSourceItemSelected == null)
			{
				pcurrsourceitem = null;
				StackLayoutCurrentSource.IsVisible = false;
				return;
			}

			pcurrsourceitem = App.RootPg.DialogModalSourceItemSelected;

			// Setting the context to null first forces the bindings to refresh even when the same
			// object is chosen again.
			StackLayoutCurrentSource.BindingContext = null;
			StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
            StackLayoutCurrentSource.IsVisible = true;
        }



		/// <summary>
		/// async void because it is an event handler. Exceptions from the awaited delay would not
		/// reach the caller.
		/// </summary>
		private async void OnChooseVCardDivision(object sender, EventArgs e)
		{
			if (isActive)
				return;
			isActive = true;

			App.RootPg.showSprItemViewDialog("0", divisionItemCollection,
													OnChooseVCardDivision_Callback,
													DalroNo.LocalesClass.GetMessage("DivisionOfNewVCard"), null, null, null,
													SlPopupPage, SlPopupShadowPage);

			// The guard stays set during the optional delay, so taps made while the dialog is
			// opening are ignored.
			if (App.RootPg.IsWaitAfterPush)
				await Task.Delay(ConfigClass.waitAfterPush);

			isActive = false;
		}


		public void OnChooseVCardDivision_Callback()
		{
			// A negative index means no item was chosen. The code is cleared and the prompt is
			// shown again, so the Next handler will report that no division is selected.
			if (App.RootPg.DialogModalItemIndex < 0)
			{
				sprVCardDivision_Id.Text = "";
				sprVCardDivision_Label.Text = Cards.LocalesClass.GetMessage("ChooseOneFromList");
			}
			else
			{
				// For example, index 2 copies the third item's id into the hidden label and its
				// name into the visible one.
				this_division = divisionItemCollection[App.RootPg.DialogModalItemIndex];
				sprVCardDivision_Id.Text = this_division.id;
				sprVCardDivision_Label.Text = this_division.name;
			}
		}



		/// <summary>
		/// Checks the inputs, shows the wait overlay, asks for the fee again, sends the request and
		/// reports the result. Each early return clears the guard itself and skips the closing
		/// session check.
		/// </summary>
		private async void OnReCreateVCardNext(object sender, EventArgs e)
		{
			if (isActive)  //Обработка двойных нажатий
				return;
			isActive = true;

 			if (cardItemSelected != null)
			{
				App.successheader = DalroNo.LocalesClass.GetMessage("HdrCardReCreate");
				App.errorheader = DalroNo.LocalesClass.GetMessage("HdrCardReCreate");

                // The source is checked before the division, so when both are missing only the
                // source message appears.
                if (pcurrsourceitem == null)
                {
                    App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"),
											   "", DalroNo.LocalesClass.GetMessage("OK"), "", null,
											   SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }


				// Checks the hidden code label, which is empty both at start and after a dialog
				// closed with no choice.
				if (sprVCardDivision_Id.Text == null || sprVCardDivision_Id.Text == "")
				{
					App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoDivision"),
											   "", DalroNo.LocalesClass.GetMessage("OK"), "", null,
											   SlPopupPage, SlPopupShadowPage);
					isActive = false;
					return;
				}



                ShowStaticWaitPage();

                // The short pause lets the wait overlay render before the blocking fee and request
                // calls run.
                await Task.Delay(300);

                GC.Collect();


                // The fee is asked for again with the current source, because the source may have
                // changed since SetCardData ran.
                string tmpFee = this_requests_archive.GetServiceFee(CardRequestsClass.cFeeType_RENEWCARD,
																	pcurrsourceitem,
																	"", cardItemSelected.id);

                // An empty fee again means failure. The message uses App.errortext and the wait
                // overlay is hidden before returning.
                if (tmpFee == "")
				{
					App.RootPg.showAppMessage2(1, App.errortext,
											   "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
					isActive = false;

					ClearStaticWaitPage();
					await Task.Delay(300);

					return;
				}



                string Requester = "";
				string defNum = "1";

				// Requester receives the request's result. A non-empty value counts as success; an
				// empty value means the error is in App.errortext.
				this_requests_archive.RequestRecreateVCard(pcurrsourceitem, sprVCardDivision_Id.Text, cardItemSelected.currnbu, cardItemSelected.id,
														   out Requester, out defNum);

				if (Requester != "")
				{
					//hack для корректного обновления данных статической карты до update
					App.StartPg.SetCurrentCardItem();

					// ClosePage is passed as the message's callback, so the page is not removed
					// here.
					App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("MsgOperationSuccessful"),
											   "", DalroNo.LocalesClass.GetMessage("OK"), "", ClosePage,
											   SlPopupPage, SlPopupShadowPage);
				}
				else
				{
					App.RootPg.showAppMessage2(1, App.errortext,
											   "", DalroNo.LocalesClass.GetMessage("OK"), "", null,
											   SlPopupPage, SlPopupShadowPage);
				}
				// The wait overlay is hidden on both outcomes, after the message has been queued.
				ClearStaticWaitPage();
			}
			// This tail runs whenever a request was attempted, and also when no card was selected.
			// It ends by returning to the login page if the error text says the session ended.
			if (App.RootPg.IsWaitAfterPush)
				await Task.Delay(ConfigClass.waitAfterPush);

			isActive = false;
			await App.RootPg.ReturnToLoginPageIfSessionEnded();
		}


        /// <summary>
        /// Removes this page directly from the navigation stack; it is used as the callback after a
        /// successful request.
        /// </summary>
        void ClosePage()
        {
            Navigation.RemovePage(this);
        }


		/// <summary>
		/// The wait overlay spans all grid rows, so while it is visible it lies over the form and
		/// the navigation panel.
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
