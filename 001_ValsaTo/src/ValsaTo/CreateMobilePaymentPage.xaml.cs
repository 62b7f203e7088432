/*
 * Builds a one-page flow for sending a payment to a phone number. The user picks a paying card or
 * account, types a 10-digit number or picks one from the device contacts, enters an amount and
 * sees the fee. The payment is then added to the basket, executed at once or saved as a schedule.
 * Three stages share one grid row for content and one for buttons, and IsVisible switches between
 * them: the entry form with stBottomPanel, the confirmation with stSavePanel or
 * stNextSchedulePanel, and the schedule form with stSaveSchedulePanel; OnButRetClicked steps back
 * through them in reverse. Contacts load in OnAppearing, DoLoadRow flattens them into AllRecords,
 * and the Filter property narrows them into FilteredRecords, which the list is bound to. Requests
 * run through App.RootPg.showWaitAsync2 with a worker and a follow-up method that share the page's
 * v-prefixed string fields, and the button handlers are guarded by isActive.
 */
using Cards;
using DalroNo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaTo
{

    /// <summary>
    /// Keeps all of the flow's state in fields; the page sets itself as its own BindingContext so
    /// the contact list can bind to FilteredRecords here.
    /// </summary>
    public class CreateMobilePaymentPage : ContentPage
    {
        /// <summary>
        /// Re-entrancy guard: handlers return at once while it is true and set it back to false on
        /// their exit paths, so a second tap during an awaited request is ignored.
        /// </summary>
        public bool isActive = false;
        public int selectedRec;
        public int IsStarted;
        public string vTypeRequest = "10";

        WaitPageView WpView;
        WaitPageView WpViewAfter;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        SprSelectView SpView;
        SourcePaymentView SrView;
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;

        /// <summary>
        /// Request state shared by the entry, fee and create steps; vAmount and vFee start as "0",
        /// vId receives the created operation's id from createMobilePayment and is then passed to
        /// BasketExec.
        /// </summary>
        string vId = "";
        string vPhone = "";
        string vAmount = "0";
        string vFee = "0";
        string vAddressId = "";

        /// <summary>
        /// Identifiers of the paying source; ApproveMobilePayment fills one of vCardId and
        /// vAccountId, depending on whether the source type is "card", and leaves the other empty.
        /// </summary>
        string vCardId = "";
        string vAccountId = "";
        string vDeviceId = "";
        /// <summary>
        /// Counts returned by BasketExec; when both come back as "0", the immediate execution is
        /// reported as an error.
        /// </summary>
        string vCountApp = "0";
        string vCount = "0";

        /// <summary>
        /// IsPaymentNow chooses between basket-only and immediate execution in
        /// ApproveMobilePayment; IsOnlySchedule, set by SetScheduleData, makes the confirmation
        /// stage offer the schedule path instead of the save panel.
        /// </summary>
        bool IsPaymentNow;
        bool IsOnlySchedule;

        /// <summary>
        /// Ids of the optional second source used by a schedule; all three stay empty when
        /// pitemsource2 is null.
        /// </summary>
        string vCardId2 = "";
        string vAccountId2 = "";
        string vDeviceId2 = "";

        /// <summary>
        /// Card the page was opened for; SetCardData uses its id to preselect the matching paying
        /// source.
        /// </summary>
        public DalroNo.CardItemClass cardItemSelected = null;
        public DalroNo.InputSourceItemClass pcurrsourceitem = null;
        /// <summary>
        /// Both collections are filled in the constructor by the same call; the first feeds the
        /// paying-source dialog, the second is handed to the schedule view.
        /// </summary>
        public ObservableCollection<DalroNo.InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<DalroNo.InputSourceItemClass>();
        public ObservableCollection<DalroNo.InputSourceItemClass> inputSource2ItemCollection = new ObservableCollection<DalroNo.InputSourceItemClass>();
        /// <summary>
        /// Second source for a schedule; OnApproveScheduleMobylePayment fills it from the schedule
        /// view and ApproveMobilePayment reads it.
        /// </summary>
        public DalroNo.InputSourceItemClass pitemsource2 = null;

        /// <summary>
        /// Contact rows built from the phone book, deduplicated by a 10-digit id and sorted by
        /// name; the _currnumber values in AllRecords are indexes into this collection.
        /// </summary>
        public ObservableCollection<DalroNo.SprItemClass> contaktItemCollection = new ObservableCollection<DalroNo.SprItemClass>();
        ObservableCollection<OperationItemClass> basketItemCollection = new ObservableCollection<OperationItemClass>();

        /// <summary>
        /// Raw contacts: the first list is appended to on every LoadContact call and never cleared,
        /// and the id check while building rows keeps repeats out; the Android list is replaced on
        /// each load.
        /// </summary>
        ObservableCollection<Contact> contactsCollect = new ObservableCollection<Contact>();
        List<PhoneContactInfo> contactsCollectAndroid = new List<PhoneContactInfo>();

        /// <summary>
        /// Schedule parameters as strings; they are filled from the schedule view before a
        /// scheduled save and reset by ClearScheduleData for a plain payment, while vScheduleIdOld
        /// carries the id of the operation given to SetScheduleData.
        /// </summary>
        public string vIsSchedule = "0";
        public int vIsScheduleThis;
        string vElementschedule = "";
        string vNday = "";
        string vExecschedulenow = "0";
        string vExecschedulecredit = "0";
        string vDatefinishschedule = "";
        string vScheduleIdOld = "";

        public DalroNo.StandartMainEmptyHeader StSlEmptyHaeder = new DalroNo.StandartMainEmptyHeader();
        public DalroNo.StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Six rows with star weights summing to 100: navigation bar in row 0, source panel in row
        /// 2, stage content in row 3, and all four button panels stacked in row 4, where the stage
        /// switches show one of them.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,1*,16*,63*,9*,1*", "*", null, null, false);
        StackLayout CentralMobile;
        StackLayout CentralCreateMobile;

        //filterControl
        DalroNo.StandartItemSource SlSourceData;
        StackLayout SlFirterSource;

        StackLayout sHeaderSelectted;
        Label sHeaderSourceType;
        Label sHeaderSelectNow;
        Label sHeaderIcon;
        Label sHeaderIconClose;

        StackLayout StackLayoutCurrentSource;
        Label CurrentSourceIcon;
        Label CurrentSourceNumber;
        Label CurrentSourceRest;
        Label CurrentSourceCurrency;
        Label CurrentSourceName;

        Entry entPhone;

        Entry entAmount;
        /// <summary>
        /// Places the amount entry and the payer's currency code side by side.
        /// </summary>
        StackLayout slAmount;
        Label CurrAmount;
        Label NotContactAccess;
        CollectionView lstSourceItem;
        /// <summary>
        /// Backing fields for the two bindable properties; their setters raise OnPropertyChanged
        /// only when the value actually changes.
        /// </summary>
        List<SprFindItemClass> _filteredRecords;
        private string _filter;
        /// <summary>
        /// Full set of contact rows, rebuilt by DoLoadRow; it is null until DoLoadRow has run once.
        /// </summary>
        public List<SprFindItemClass> AllRecords { get; set; }
        /// <summary>
        /// Bound to lstSourceItem.ItemsSource; assigning a different list raises the notification
        /// that refreshes the list on screen.
        /// </summary>
        public List<SprFindItemClass> FilteredRecords
        {
            get => _filteredRecords;
            set
            {
                if (_filteredRecords != value)
                {
                    _filteredRecords = value;
                    OnPropertyChanged(nameof(FilteredRecords));
                }
            }
        }

        /// <summary>
        /// Set from the phone entry on every keystroke; a new value re-runs FilterRecords, while
        /// assigning the same text does nothing.
        /// </summary>
        public string Filter
        {
            get => _filter;
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    OnPropertyChanged(nameof(Filter));
                    FilterRecords();
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match over id, name and nameext; a null member counts as no
        /// match through the ?. and == true pattern. For example, the filter "345" keeps a row
        /// whose id is "3456789012". An empty or null filter shows AllRecords as they are.
        /// </summary>
        private void FilterRecords()
        {
            if (string.IsNullOrEmpty(_filter))
            {
                FilteredRecords = AllRecords;
            }
            else
            {
                FilteredRecords = AllRecords.Where(x =>
                    x.id?.ToString().ToLower().Contains(_filter.ToLower()) == true ||
                    x.name?.ToString().ToLower().Contains(_filter.ToLower()) == true ||
                    x.nameext?.ToLower().Contains(_filter.ToLower()) == true
                ).ToList();
            }
        }

        /// <summary>
        /// Confirmation stage: read-only copies of the number, amount and fee, filled in
        /// StartMobilePaymentOk.
        /// </summary>
        StackLayout CentralApproveMobile;
        Label FixedNumber;
        Label FixedAmount;
        Label FixedFee;

        /// <summary>
        /// stBottomPanel belongs to the entry stage and stSavePanel to the confirmation stage; the
        /// schedule pair replaces them while scheduling.
        /// </summary>
        DalroNo.StandartButtonBottomNext stBottomPanel;
        DalroNo.StandartButtonBottomNext stSavePanel;

        //Panel buttons schedule
        DalroNo.StandartButtonBottomNext stNextSchedulePanel;
        DalroNo.StandartButtonBottomNext stSaveSchedulePanel;
        DalroNo.StandartActiveButton btnToSchdule;

        StackLayout slTypeSchedule;
        public SprScheduleView contentTypeSchedule;

        //Собственные модальные попапы
        DalroNo.StandartMainPageSlPopWait SlPopupWaitPage = new DalroNo.StandartMainPageSlPopWait();
        /// <summary>
        /// Overlay layers; they are added to the grid after everything else and span all six rows,
        /// so they sit above the content. SlPopupPage and the shadow layer are passed together to
        /// each App.RootPg dialog call in this class.
        /// </summary>
        DalroNo.StandartMainPageSlPopShadow SlPopupShadowPage = new DalroNo.StandartMainPageSlPopShadow();
        DalroNo.StandartMainPageSlPopup SlPopupPage = new DalroNo.StandartMainPageSlPopup();

        /// <summary>
        /// Builds every view once; later stage changes only toggle IsVisible and never rebuild
        /// views.
        /// </summary>
        public CreateMobilePaymentPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            StackLayout MainPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("ListInto_Background"))
            };
            MainPanel.Children.Add(StSlEmptyHaeder);
            MainPanel.Children.Add(StGrMain);
            Content = MainPanel;

            //Верхняя мобильная назигационная панель
            StSlNavigatePanel = new DalroNo.StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("MyMobilePayment"), OnButRetClicked, null, null, "false");
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            //Панель отправителя
            SlSourceData = new DalroNo.StandartItemSource("SourceBind", out sHeaderSourceType, out sHeaderSelectNow, out sHeaderIcon, out sHeaderIconClose, out SlFirterSource, out sHeaderSelectted, out CurrentSourceIcon, out CurrentSourceNumber, out CurrentSourceRest, out CurrentSourceCurrency, out CurrentSourceName, out StackLayoutCurrentSource, OnButSelectSourceClicked, OnButCancelSourceClicked, null, null, null, null, null, "List_Background");

            //Нижняя панель
            stBottomPanel = new DalroNo.StandartButtonBottomNext("cancel", "*Cancel", OnButRetClicked, "next", "*Next", OnStartMobylePayment) { Margin = new Thickness(10, 0, 10, 0) };
            // The save panel carries three buttons: return, add to basket (OnApproveMobylePayment)
            // and pay now (OnApproveExecMobylePayment).
            stSavePanel = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked, "next", "PaymentToBasket", OnApproveMobylePayment, null, null, null, null, null, null, "exec", "PaymentNow", OnApproveExecMobylePayment) { Margin = new Thickness(10, 0, 10, 0), IsVisible = false };

            // Shown instead of stSavePanel when IsOnlySchedule is set; its next button opens the
            // schedule form.
            stNextSchedulePanel = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked, "next", "*Next", OnButStartSchedule) { Margin = new Thickness(10, 0, 10, 0), IsVisible = false };
            stSaveSchedulePanel = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnButRetClicked, "exec", "PaymentToShedule", OnApproveScheduleMobylePayment) { Margin = new Thickness(10, 0, 10, 0), IsVisible = false };
            stSaveSchedulePanel.setStylePanel("finish");

            // Typing in the phone entry drives the contact filter through InputPhoneTextChanged.
            entPhone = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC,HTS,HFE", "Default", "70", null, null, InputPhoneTextChanged, null);

            // The amount entry reformats itself on each change, and it is also given
            // OnStartMobylePayment as a handler, the same method the next button uses.
            entAmount = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "HFE,HTS", "Numeric", "100", "PaymentAmountInput", null, InputSummaTextChanged, OnStartMobylePayment);
            entAmount.Text = "0";

            CurrAmount = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HE,VC,HTE,VTE,FB", "CentralPanel_Text", "100", null, null, null, null, null, null);
            slAmount = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                Children = {
                    entAmount,
                    CurrAmount
                    }
            }, "OH");

            NotContactAccess = CreatorClass.CreatorLabel(new Label() { IsVisible = false }, "HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "70", null, null, "ReestrationPhoneAddressAccess", null, null, null);

            // Fixed height of 250; its items come from the FilteredRecords binding, which resolves
            // against the page once BindingContext is set at the end of the constructor.
            lstSourceItem = new CollectionView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, HeightRequest = 250 };
            lstSourceItem.SetBinding(ItemsView.ItemsSourceProperty, "FilteredRecords");

            // Each row is a grid with a background stack spanning all cells and the label in the
            // centre cell; the tap recognizer carries the row's _currnumber as CommandParameter,
            // which OnItemSelected reads back.
            lstSourceItem.ItemTemplate = new DataTemplate(() =>
            {
                Grid rrr = CreatorClass.CreatorGrid(new Grid(), null, "15,Auto*,15", "2*,96*,2*", null, null, false);
                StackLayout dp = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);

                Label en = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "VTC", "CentralPanel_Text", "60", null, "name", null, null, null, null);

                rrr.Children.Add(dp, 0, 0);
                Grid.SetRowSpan(dp, 3);
                Grid.SetColumnSpan(dp, 3);
                rrr.Children.Add(en, 1, 1);

                var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapGestureRecognizer.Tapped += OnItemSelected;
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                rrr.GestureRecognizers.Add(tapGestureRecognizer);

                rrr.Padding = new Thickness(0, 3, 0, 3);

                return rrr;
            });

            // Entry stage: the phone input with the contact list below it, then the amount with
            // the source currency code beside it.
            CentralCreateMobile = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children = {
                    CreatorClass.CreatorMaterialStack(new StackLayout
                    {
                        Spacing = 0,
                        Padding = 0,
                        Margin = 0,
                        Children = {
                        CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = new Thickness(10, 0, 10, 0),
                            Margin = 0,
                            Spacing = 0,
                            Children = {
                                CreatorClass.CreatorStack(new StackLayout {HeightRequest = 10 }, "HFE"),
                                CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, null, "ReestrationPhonePaymentLabel"),
                                entPhone,
                                CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false),
                                CreatorClass.CreatorStack(new StackLayout {HeightRequest = 10 }, "HFE"),
                                lstSourceItem,
                                NotContactAccess
                            }
                        },"HFE", "ListInto_Background"),
                        CreatorClass.CreatorStack(new StackLayout
                        {
                            Margin = 0,
                            Padding = new Thickness(10, 0, 10, 0),
                            Spacing = 0,
                            Children = {
                                new DalroNo.StandartScrollView {
                                    Content = CreatorClass.CreatorStack(new StackLayout
                                    {
                                        Margin = 0,
                                        Padding = 0,
                                        Spacing = 0,
                                        Children = {
                                             new StackLayout{HeightRequest = 10 },
                                             CreatorClass.CreatorLabel(new Label { Padding = 0, Margin = 0 }, "HTS,FB", "CentralPanel_Text", "50", null, null, "PaymentAmount"),
                                             slAmount,
                                             CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false),
                                             new StackLayout{HeightRequest = 10 }
                                        }
                                    }, null, null, null, null)
                                }
                            }
                        },"HFE","ListInto_Background")
                        }
                    }, "ListInto_Background", null, 0, 0),
                }
            }, "HFE,VFE", "ListInto_Background");

            FixedNumber = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "80", null, null, null, null, null, null);
            FixedAmount = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "80", null, null, null, null, null, null);
            FixedFee = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60", null, null, null, null, null, null);
            // Lets a normal payment switch to scheduling from the confirmation stage;
            // SetScheduleData hides it when the page is opened for scheduling only.
            btnToSchdule = new DalroNo.StandartActiveButton("*BtnPayment_ToSchedule", "70", OnButStartSchedule);

            CentralApproveMobile = CreatorClass.CreatorStack(new StackLayout
            {
                IsVisible = false,
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout
                    {
                        Padding = new Thickness(30, 0, 30, 0),
                        Margin = 0,
                        Spacing = 0,
                        Children = {
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60", null, null, "ReestrationPhone"),
                            FixedNumber,
                            CreatorClass.CreatorStack(new StackLayout {HeightRequest = 20 }, "HFE"),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60", null, null, "PaymentAmount"),
                            FixedAmount,
                            CreatorClass.CreatorStack(new StackLayout {HeightRequest = 20 }, "HFE"),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "60", null, null, "PaymentAmountFee"),
                            FixedFee,
                            CreatorClass.CreatorStack(new StackLayout {HeightRequest = 30 }, "HFE"),
                            btnToSchdule
                        }
                    }, "HFE,VSE", "ListInto_Background"),
                }
            }, "HFE,VFE", "ListInto_Background");

            // The schedule view shares the page's popup layers for its own dialogs.
            contentTypeSchedule = new SprScheduleView();
            contentTypeSchedule.SetStackPopUp(SlPopupPage, SlPopupShadowPage);

            slTypeSchedule = CreatorClass.CreatorStack(new StackLayout { IsVisible = false, Spacing = 0, Padding = 10, Margin = 0, Children = { contentTypeSchedule } }, "HFE,VFE");

            CentralMobile = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,
                Children = {
                  CentralCreateMobile,
                  CentralApproveMobile,
                  slTypeSchedule
                    }
            }, "HFE,VFE", "ListInto_Background");

            StGrMain.Children.Add(SlSourceData, 0, 2);

            StGrMain.Children.Add(CentralMobile, 0, 3);
            StGrMain.Children.Add(stBottomPanel, 0, 4);

            StGrMain.Children.Add(stSavePanel, 0, 4);

            StGrMain.Children.Add(stNextSchedulePanel, 0, 4);
            StGrMain.Children.Add(stSaveSchedulePanel, 0, 4);

            // Added after the content and button panels so the overlays are drawn on top of every
            // row.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 6);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 6);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 6);

            // Fills both source collections and discards the three out strings. The first source
            // found becomes the default payer, and its currency code is shown next to the amount.
            string a, b, c;
            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out a, out b, out c, "980");
            DalroNo.SourceItemClass.DoInputSourceWithoutPicker(inputSource2ItemCollection, "0", out a, out b, out c, "980");

            if (inputSourceItemCollection.Count > 0)
            {
                pcurrsourceitem = inputSourceItemCollection[0];
                // Clearing BindingContext first makes the bound labels refresh even when the same
                // item was bound before; later rebinds use the same reset.
                StackLayoutCurrentSource.BindingContext = null;
                StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
                StackLayoutCurrentSource.IsVisible = true;
            }

            if (pcurrsourceitem != null)
            {
                CurrAmount.Text = pcurrsourceitem.currencyiso;
            }

            // Starts the schedule view with the empty defaults from the field initializers and no
            // second source.
            contentTypeSchedule.SetScheduleDataParams(vElementschedule, vNday, vDatefinishschedule, vExecschedulenow, vExecschedulecredit, inputSource2ItemCollection, pitemsource2);

            BindingContext = this;
            SetPopupData();
        }


        /// <summary>
        /// Creates the dialog views once and places them in the popup layers; SlPopExt and
        /// SlShadExt expose the two layers outside the page.
        /// </summary>
        public void SetPopupData()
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
            SlPopupWaitPage.Children.Add(WpViewAfter);
            SlPopupPage.Children.Add(SpView);
            SlPopupPage.Children.Add(SrView);

            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// Copies the new text into Filter, which re-filters the contact list; OnAppearing detaches
        /// this handler while it writes the preset number.
        /// </summary>
        private void InputPhoneTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            Filter = e.NewTextValue;
        }

        /// <summary>
        /// Back navigation leaves the innermost open state first. An open popup is closed first;
        /// otherwise the schedule form returns to confirmation, and confirmation returns to the
        /// entry stage. Only from the entry stage is the page removed.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            if (SlPopupPage.IsVisible == true)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // Returning from the schedule form shows the panel that led there: stNextSchedulePanel
            // in schedule-only mode, otherwise stSavePanel.
            if (slTypeSchedule.IsVisible == true)
            {
                slTypeSchedule.IsVisible = false;
                stSaveSchedulePanel.IsVisible = false;

                CentralApproveMobile.IsVisible = true;
                if (IsOnlySchedule == true)
                {
                    stNextSchedulePanel.IsVisible = true;
                }
                else
                {
                    stSavePanel.IsVisible = true;
                }
                isActive = false;
                return;
            }

            if (CentralApproveMobile.IsVisible == true)
            {
                // ReturnSourceStyle already hides stSavePanel and shows stBottomPanel; the lines
                // below also hide stNextSchedulePanel in the schedule-only case.
                ReturnSourceStyle();

                CentralApproveMobile.IsVisible = false;

                if (IsOnlySchedule == true)
                {
                    stNextSchedulePanel.IsVisible = false;
                }
                else
                {
                    stSavePanel.IsVisible = false;
                }
                stBottomPanel.IsVisible = true;

                CentralCreateMobile.IsVisible = true;  //окно

                isActive = false;
                return;
            }

            isActive = true;
            Navigation.RemovePage(this);
            isActive = false;
        }

        /// <summary>
        /// Normalizes the typed text with StrToMoneyStr. Writing back only when the result differs
        /// stops the loop: the write raises TextChanged again, and that second pass finds the text
        /// already normalized.
        /// </summary>
        private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            string chk = DalroNo.CommUtilsClass.StrToMoneyStr(e.NewTextValue);

            if (entry.Text != chk)
                entry.Text = chk;
        }

        /// <summary>
        /// Opens the main menu in this page's popup layers.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Presets applied in OnAppearing, so this must be called before the page appears: the
        /// phone goes into the entry and the filter, and the amount into the amount entry.
        /// vAddressId is sent unchanged to createMobilePayment.
        /// </summary>
        public void SetStartData(string phone, string amount, string addressid)
        {
            vPhone = phone;
            vAmount = amount;
            vAddressId = addressid;
        }

        /// <summary>
        /// Switches the page to schedule-only mode. With no operation, the schedule view is reset
        /// to empty values; otherwise the operation's id goes into vScheduleIdOld and its schedule
        /// settings are loaded. The second source is matched by id, or by account number plus
        /// currency, and the loop does not stop, so the last match wins. The local pitemsource2
        /// shadows the field; the field is filled later from GetScheduleDataParams.
        /// </summary>
        public void SetScheduleData(OperationItemClass pcurroper)
        {
            IsOnlySchedule = true;

            vIsSchedule = "1";
            btnToSchdule.IsVisible = false;

            InputSourceItemClass pitemsource2 = null;


            if (pcurroper == null)
            {
                contentTypeSchedule.SetScheduleDataParams("", "", "", "0", "0", inputSource2ItemCollection, pitemsource2);
                return;
            }

            vScheduleIdOld = pcurroper.id;
           
            for (int i = 0; i < inputSource2ItemCollection.Count; i++)
            {
                if ((pcurroper.schedule_id2 == inputSource2ItemCollection[i].idsource) || ((pcurroper.schedule_acc2 == inputSource2ItemCollection[i].numbersource) && (pcurroper.schedule_curr2 == inputSource2ItemCollection[i].currency)))
                { 
                    pitemsource2 = inputSource2ItemCollection[i];
                }
            }

            contentTypeSchedule.SetScheduleDataParams(pcurroper.schedule_id, pcurroper.schedule_nday, pcurroper.schedule_datefinish, "0", pcurroper.schedule_enablecrd, inputSource2ItemCollection, pitemsource2);
        }

        /// <summary>
        /// Preselects the paying source whose idsource equals the card id; with no match, the
        /// current source stays. The rebinding is posted to the main thread, so it runs on the UI
        /// thread whichever thread calls this.
        /// </summary>
        public void SetCardData(DalroNo.CardItemClass crd)
        {
            cardItemSelected = crd;

            //сохраняем входящие данные
            if (cardItemSelected != null)
            {
                for (int i = 0; i < inputSourceItemCollection.Count; i++)
                {
                    if (cardItemSelected.id == inputSourceItemCollection[i].idsource)
                    {
                        pcurrsourceitem = inputSourceItemCollection[i];

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            StackLayoutCurrentSource.BindingContext = null;
                            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
                        });
                    }
                }
            }

        }


        /// <summary>
        /// Works only on the entry stage. Opens the source dialog with SetSelectedData as callback;
        /// any exception from the dialog call is swallowed, so the guard is released afterwards.
        /// </summary>
        public void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            if (CentralCreateMobile.IsVisible == false) return;
            if (isActive) return;

            isActive = true;
            try
            {
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollection, new DialogCallbackFunc(SetSelectedData), SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            isActive = false;
        }


        /// <summary>
        /// Clears the dialog's shared selection and then applies it, which empties pcurrsourceitem
        /// and hides the source panel.
        /// </summary>
        public void OnButCancelSourceClicked(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;
            App.RootPg.DialogModalSourceItemSelected = null;
            isActive = false;

            SetSelectedData();
        }

        /// <summary>
        /// Reads the selection the source dialog left in App.RootPg.DialogModalSourceItemSelected;
        /// null means no payer, and OnStartMobylePayment will then refuse to continue.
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

            StackLayoutCurrentSource.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;
            StackLayoutCurrentSource.IsVisible = true;
        }

        /// <summary>
        /// Validates the entry stage before the fee request. A payer must be chosen, the phone must
        /// be exactly 10 characters and all digits, and the amount must be neither empty nor "0".
        /// For example, "3456789012" passes, while "+123456789" has the right length but fails the
        /// digit check. Each failure shows a message and releases the guard.
        /// </summary>
        async void OnStartMobylePayment(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            if (pcurrsourceitem == null)  // нету счета/карты отправителя
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_NoFeeSource"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            vPhone = "";
            try
            {
                // Line breaks and surrounding spaces are stripped; a null Text throws inside the
                // try and leaves vPhone empty, which then fails the length check.
                vPhone = entPhone.Text.Replace("\n", "").Replace("\r", "").Trim();
            }
            catch
            {
                vPhone = "";
            }

            if (vPhone == null || vPhone == "" || vPhone.Length != 10)
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_BadPhone"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            foreach (char chk in vPhone.ToCharArray())
            {
                if (char.IsDigit(chk) == false)
                {
                    App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("MsgErr_BadPhone"), "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }

            }

            // vAmount keeps the form produced by StrToMoneyIntStr, and that form is what the fee
            // and create requests receive.
            vAmount = CommUtilsClass.StrToMoneyIntStr(entAmount.Text);
            if (vAmount == "" | vAmount == "0")
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("TransferNotAmount"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // StartMobilePayment is the worker and StartMobilePaymentOk the follow-up that moves
            // to the confirmation stage; the guard stays set until the wait call completes.
            await App.RootPg.showWaitAsync2(StartMobilePayment, StartMobilePaymentOk, null, SlPopupPage, SlPopupShadowPage);

            isActive = false; ;
            return;
        }

        /// <summary>
        /// Asks for the fee of the current phone and amount. The first out string is reported to
        /// App.RootPg as the request result; if it is not "OK", the other two strings, joined,
        /// become the error on the wait page.
        /// </summary>
        void StartMobilePayment()
        {
            string a, b, c;

            vFee = "0";
            DalroNo.PaymentOnceClass.getMobileFee(vPhone, vAmount, out a, out b, out c, out vFee);
            App.RootPg.SetRequestResult(a);

            if (a != "OK")
            {
                App.RootPg.SetWaitPageError(b + c);
            }
        }

        /// <summary>
        /// Copies the entered values into the confirmation labels, switches the source panel to its
        /// selected style and moves from the entry stage to confirmation; schedule-only mode shows
        /// the next-to-schedule panel instead of the save panel.
        /// </summary>
        void StartMobilePaymentOk()
        {
            FixedNumber.Text = entPhone.Text;
            FixedAmount.Text = CommUtilsClass.StrToMoneyStr(entAmount.Text);
            FixedFee.Text = CommUtilsClass.StrToMoneyStr(vFee);
            SlSourceData.SetStyleSource("selected");

            SlSourceData.BindingContext = null;
            StackLayoutCurrentSource.BindingContext = null;

            SlSourceData.BindingContext = pcurrsourceitem;
            StackLayoutCurrentSource.BindingContext = pcurrsourceitem;

            CentralCreateMobile.IsVisible = false;
            stBottomPanel.IsVisible = false;
            CentralApproveMobile.IsVisible = true;

            if (IsOnlySchedule == true)
            {
                stNextSchedulePanel.IsVisible = true;
            }
            else
            {
                stSavePanel.IsVisible = true;
            }

        }

        /// <summary>
        /// Adds the payment to the basket without running it; both flag values select a plain,
        /// non-scheduled payment.
        /// </summary>
        async void OnApproveMobylePayment(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;

            vIsSchedule = "0";
            IsPaymentNow = false;
            await App.RootPg.showWaitAsync2(ApproveMobilePayment, ApproveMobilePaymentOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Same as the basket path, except that IsPaymentNow makes ApproveMobilePayment execute the
        /// created item immediately.
        /// </summary>
        async void OnApproveExecMobylePayment(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;

            IsPaymentNow = true;
            vIsSchedule = "0";
            await App.RootPg.showWaitAsync2(ApproveMobilePayment, ApproveMobilePaymentOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Shared worker for all three save paths. A non-scheduled save clears the schedule fields
        /// first, so none of them reach the request. Each source maps to a card id or an account id
        /// by its typesource, and the second source is optional. pcurrsourceitem is dereferenced
        /// without a null check, so it must still be set when this runs.
        /// </summary>
        void ApproveMobilePayment()
        {
            string a, b, c;

            if (vIsSchedule == "0")
            {
                ClearScheduleData();
            }

            vFee = "0";
            vDeviceId = pcurrsourceitem.deviceid;
            if (pcurrsourceitem.typesource == "card")
            {
                vCardId = pcurrsourceitem.idsource;
                vAccountId = "";
            }
            else
            {
                vCardId = "";
                vAccountId = pcurrsourceitem.idsource;
            }

            vCardId2 = "";
            vAccountId2 = "";
            vDeviceId2 = "";

            if (pitemsource2 != null)
            {
                vDeviceId2 = pitemsource2.deviceid;
                if (pitemsource2.typesource == "card")
                {
                    vCardId2 = pitemsource2.idsource;
                    vAccountId2 = "";
                }
                else
                {
                    vCardId2 = "";
                    vAccountId2 = pitemsource2.idsource;
                }
            }

            DalroNo.PaymentOnceClass.createMobilePayment(vCardId, vAccountId, vAddressId, vPhone, vDeviceId, vAmount, vCardId2, vAccountId2, vDeviceId2, vIsSchedule, vElementschedule, vNday, vExecschedulenow, vDatefinishschedule, vExecschedulecredit, vScheduleIdOld, out a, out b, out c, out vId);
            App.RootPg.SetRequestResult(a);
            if (a != "OK")
            {
                App.RootPg.SetWaitPageError(b + c);
                return;
            }

            // Only an immediate payment is executed; the basket and schedule paths end after
            // creation, and BasketExec receives the new vId.
            if (IsPaymentNow == true)
            {
                a = "";
                b = "";
                c = "";

                vCount = "0";
                vCountApp = "0";
                DalroNo.BasketClass.BasketExec(basketItemCollection, vId, out a, out b, out c, out vCount, out vCountApp);
                App.RootPg.SetRequestResult(a);
                if (a != "OK")
                {
                    App.RootPg.SetWaitPageError(b + c);
                    return;
                }
                else
                {
                    // A successful BasketExec with both counts at "0" is still turned into an
                    // ERROR result with the PaymentNotExec text.
                    if ((vCountApp == "0") && (vCount == "0"))  //бывает такое: каждый платеж проходит по особым условиям
                    {
                        a = "ERROR";
                        App.RootPg.SetRequestResult(a);
                        App.RootPg.SetWaitPageError(DalroNo.LocalesClass.GetMessage("PaymentNotExec"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the success text by vIsSchedule and passes ClosePage to the message as its
        /// callback.
        /// </summary>
        void ApproveMobilePaymentOk()
        {
            if (vIsSchedule == "1")
            {
                App.RootPg.showAppMessage2(0, DalroNo.LocalesClass.GetMessage("SchedulePaymentGood"), "", DalroNo.LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);
            }
            else
            {
                App.RootPg.showAppMessage2(0, DalroNo.LocalesClass.GetMessage("PaymentCreateNowOk"), "", DalroNo.LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);
            }

        }

        /// <summary>
        /// Reads the schedule form and checks it. An empty element type is rejected. nday is kept
        /// only for element "4" or "9" and is required for them. For example, element "4" with an
        /// empty nday shows DepositCreateError7, while element "1" with nday "5" proceeds with nday
        /// cleared.
        /// </summary>
        async void OnApproveScheduleMobylePayment(object sender, EventArgs e)
        {
            if (isActive) return;

            isActive = true;

            IsPaymentNow = false;
            vIsSchedule = "1";

            contentTypeSchedule.GetScheduleDataParams(out vElementschedule, out vNday, out vDatefinishschedule, out vExecschedulenow, out vExecschedulecredit, out pitemsource2);
            if (vElementschedule == "")
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("DepositCreateError6"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            if ((vElementschedule != "4") & (vElementschedule != "9"))
            {
                vNday = "";
            }

            if ((vElementschedule == "4" | vElementschedule == "9") & vNday == "")
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("DepositCreateError7"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            await App.RootPg.showWaitAsync2(ApproveMobilePayment, ApproveMobilePaymentOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Opens the schedule form from either btnToSchdule or stNextSchedulePanel, hiding both
        /// confirmation panels so only the save-schedule panel remains.
        /// </summary>
        void OnButStartSchedule(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            CentralApproveMobile.IsVisible = false;

            stSavePanel.IsVisible = false;
            stNextSchedulePanel.IsVisible = false;
            stSaveSchedulePanel.IsVisible = true;

            slTypeSchedule.IsVisible = true;

            isActive = false;
        }

        /// <summary>
        /// Resets the schedule fields to the same defaults as their initializers, including the old
        /// schedule id.
        /// </summary>
        void ClearScheduleData()
        {
            vElementschedule = "";
            vNday = "";
            vExecschedulenow = "0";
            vExecschedulecredit = "0";
            vDatefinishschedule = "";
            vScheduleIdOld = "";
        }

        /// <summary>
        /// Reverses the selected style set in StartMobilePaymentOk and restores the entry stage's
        /// button panel.
        /// </summary>
        void ReturnSourceStyle()
        {
            SlSourceData.SetStyleSource("select");
            stSavePanel.IsVisible = false;
            stBottomPanel.IsVisible = true;
        }

        /// <summary>
        /// Let outside code show or hide the full-screen wait layer.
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
        /// Reads contacts through Xamarin.Essentials. For each phone, "-", spaces, parentheses and
        /// the character with code 160 are removed, numbers shorter than 10 characters are dropped,
        /// and the last 10 characters become the id. For example, "+12 (345) 678-90-12" becomes
        /// "+123456789012" and then "3456789012". An id already present is skipped, so a number
        /// saved under two contacts appears once, under the contact read first.
        /// </summary>
        public async Task LoadContact()
        {
            try
            {
                // Any failure here is swallowed, and a null result returns at once; with nothing
                // collected, the method returns before touching the rows.
                var contacts = await Xamarin.Essentials.Contacts.GetAllAsync();
                if (contacts == null)
                    return;

                foreach (var contact in contacts)
                    contactsCollect.Add(contact);
            }
            catch { }

            if (contactsCollect.Count <= 0) return;

            try
            {
                contaktItemCollection.Clear();
                int vnumber = 0;

                for (var i = 0; i < contactsCollect.Count; i++)
                {
                    for (var j = 0; j < contactsCollect[i].Phones.Count; j++)
                    {
                        string strPhoneAsID = contactsCollect[i].Phones[j].PhoneNumber; ;

                        if (strPhoneAsID == null || strPhoneAsID == "") continue;
                        strPhoneAsID = strPhoneAsID.Replace("-", "").Replace(" ", "").Replace("(", "").Replace(")", "").Replace((string)(Char.ToString((char)160)), "");
                        if (strPhoneAsID == null || strPhoneAsID == "" || strPhoneAsID.Length < 10) continue;

                        strPhoneAsID = strPhoneAsID.Substring(strPhoneAsID.Length - 10, 10);

                        if (contaktItemCollection.Any(p => p.id == strPhoneAsID))
                            continue;

                        contaktItemCollection.Add(new DalroNo.SprItemClass { _currnumber = vnumber, id = strPhoneAsID, name = contactsCollect[i].DisplayName + "\n" + contactsCollect[i].Phones[j].PhoneNumber, nameext = contactsCollect[i].Phones[j].PhoneNumber });
                        vnumber = vnumber + 1;
                    }
                }

                // Sorting by name, which starts with the display name, replaces the collection;
                // the _currnumber values set above no longer follow this order, so DoLoadRow
                // renumbers the rows.
                contaktItemCollection = new ObservableCollection<DalroNo.SprItemClass>(contaktItemCollection.OrderBy(ic => ic.name).ToList());
            }
            catch (Exception) { }
           
        }

        /// <summary>
        /// Android variant: the same normalization and deduplication, applied to the name and
        /// number pairs from the platform contact service; a failure or a null result returns
        /// before the rows are cleared.
        /// </summary>
        public async Task LoadContactAndroid()
        {
            try
            {
                contactsCollectAndroid = await DependencyService.Get<NordaLia.IContactService>().GetAllPhoneContactsAsync();

                if (contactsCollectAndroid == null)
                    return;
            }
            catch
            {
                return;
            }

            if (contactsCollectAndroid.Count <= 0) return;

            try
            {
                contaktItemCollection.Clear();
                int vnumber = 0;
           
                for (var i = 0; i < contactsCollectAndroid.Count; i++)
                {
                    string strPhoneAsID = contactsCollectAndroid[i].ContactNumber; ;

                    if (strPhoneAsID == null || strPhoneAsID == "") continue;
                    strPhoneAsID = strPhoneAsID.Replace("-", "").Replace(" ", "").Replace("(", "").Replace(")", "").Replace((string)(Char.ToString((char)160)), "");
                    if (strPhoneAsID == null || strPhoneAsID == "" || strPhoneAsID.Length < 10) continue;

                    strPhoneAsID = strPhoneAsID.Substring(strPhoneAsID.Length - 10, 10);

                    if (contaktItemCollection.Any(p => p.id == strPhoneAsID))
                        continue;

                    contaktItemCollection.Add(new DalroNo.SprItemClass { _currnumber = vnumber, id = strPhoneAsID, name = contactsCollectAndroid[i].ContactName + "\n" + contactsCollectAndroid[i].ContactNumber, nameext = contactsCollectAndroid[i].ContactNumber });
                    vnumber = vnumber + 1;

                }

                contaktItemCollection = new ObservableCollection<DalroNo.SprItemClass>(contaktItemCollection.OrderBy(ic => ic.name).ToList());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the wait layer, loads contacts for the platform, rebuilds the list rows and then
        /// applies the preset phone and amount from SetStartData; with no contacts, the list is
        /// replaced by the no-access label.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(100);

            if (Device.RuntimePlatform == Device.Android)
            {
                await LoadContactAndroid();
            }
            else
            {
                await LoadContact();
            }

            DoLoadRow(contaktItemCollection);

            if (contaktItemCollection.Count < 1)
            {
                lstSourceItem.IsVisible = false;
                NotContactAccess.IsVisible = true;
            }
            try
            {
                if (vPhone != null)
                {
                    // The handler is detached while the preset number is written, so the write
                    // does not go through Filter. _filter is then set directly, without a change
                    // notification, and the handler is reattached.
                    entPhone.TextChanged -= InputPhoneTextChanged;
                    entPhone.Text = vPhone;
                }
            }
            catch { }

            if (vPhone != null)
            {
                try
                {
                    _filter = vPhone;
                }
                catch { }
                entPhone.TextChanged += InputPhoneTextChanged;
            }

            try
            {
                // Writing the amount goes through InputSummaTextChanged, which reformats it.
                if (vAmount != null && vAmount != "")
                {
                    entAmount.Text = vAmount;
                }
            }
            catch { }

            // The wait layer is hidden once the presets are applied.
            SlPopupWaitPage.IsVisible = false;
            await Task.Delay(100);
        }

        /// <summary>
        /// Copies the contact rows into a new AllRecords on the main thread, numbering them 0, 1, 2
        /// in collection order, then reapplies the current filter. Because the numbers follow the
        /// order of contaktItemCollection, _currnumber is the index OnItemSelected uses to get the
        /// number back.
        /// </summary>
        public void DoLoadRow(ObservableCollection<DalroNo.SprItemClass> localSprItemCollection)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AllRecords = new List<SprFindItemClass>();

                int vnumber = 0;
                foreach (var item in localSprItemCollection)
                {
                    try
                    {
                        AllRecords.Add(new SprFindItemClass() { _currnumber = vnumber, id = item.id, name = item.name, nameext = item.nameext });
                    }
                    catch (Exception) { continue; }
                    vnumber = vnumber + 1;
                }

                FilterRecords();
            });
        }

        /// <summary>
        /// Reads the row's _currnumber from the first tap recognizer of the tapped grid and puts
        /// that contact's 10-digit id into the phone entry; the resulting TextChanged narrows the
        /// list to that number. A parameter that does not parse as an integer is ignored.
        /// </summary>
        public void OnItemSelected(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            var tappedItem = (Grid)sender;
            var tapping = (TapGestureRecognizer)tappedItem.GestureRecognizers[0];
            int cn;
            if (int.TryParse(tapping.CommandParameter.ToString(), out cn) == false)
            {
                isActive = false;
                return;
            }

            entPhone.Text = contaktItemCollection[cn].id;
            isActive = false;
        }

        /// <summary>
        /// Removes this page from the navigation stack; ApproveMobilePaymentOk passes it to the
        /// success messages as their callback.
        /// </summary>
        void ClosePage()
        {
            Navigation.RemovePage(this);
        }
      
    }
}
