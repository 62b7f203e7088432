/*
 * Builds a Xamarin.Forms page that closes one card or account and sends its remaining balance
 * along a route the customer picks, then runs the close request and leaves the page. The caller
 * sets cardItemSelected or accountItemSelected and then calls PrepareDataToClose. That call fills
 * in the balance, filters the static source list into inputSourceItemCollectionNext and builds the
 * route list through GetSprTypeRoadData. Choosing a route in SetSelectedTypeRoadRest shows one
 * input panel, and OnCloseSaved validates that panel and asks for confirmation with
 * DoStartCloseCardAccount as the callback. DoStartCloseCardAccount runs DoCloseCardAccount under a
 * wait popup, and DoCloseCardAccountOk then shows a success message whose callback removes the
 * page. Every tap handler shares the public isActive flag as a guard that drops taps while another
 * action is in progress.
 */
using DalroNo;
using NordaLia;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValsaTo
{
    /// <summary>
    /// Holds all state for one close operation in instance fields. The two source collections are
    /// static, so every instance of the page shares them.
    /// </summary>
    public class CloseAccountPage : ContentPage
    {
        //Переменная управления активностью
        public bool isActive = false;
        public int selectedRec;
        public int IsStarted = 0;
        /// <summary>
        /// Popup views created in SetPopupData. WpViewAfter goes into the wait layer and the others
        /// go into SlPopupPage.
        /// </summary>
        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SprSelectView SpView;
        private SourcePaymentView SrView;
        /// <summary>
        /// Public handles to the popup and shadow layers. SetPopupData assigns them at the end of
        /// the constructor.
        /// </summary>
        public StackLayout SlPopExt;
        public StackLayout SlShadExt;
        /// <summary>
        /// Static, so all instances of the page read and write the same list. The constructor hands
        /// it to SourceItemClass.DoInputSourceWithoutPicker, and PrepareDataToClose filters it.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();
        /// <summary>
        /// Rebuilt by PrepareDataToClose with the sources that share the closed item's currency and
        /// differ from its IBAN. This is the list the source dialog offers.
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollectionNext = new ObservableCollection<InputSourceItemClass>();

        /// <summary>
        /// The caller is expected to set one of these two. PrepareDataToClose and
        /// DoCloseCardAccount use the card when it is not null and fall back to the account
        /// otherwise.
        /// </summary>
        public Cards.Data.CardItemClass cardItemSelected = null;
        public Cards.Data.AccountItemClass accountItemSelected = null;
        /// <summary>
        /// Source chosen for route "1": either the first filtered source or the one picked in the
        /// dialog. OnCloseSaved refuses route "1" while this is null.
        /// </summary>
        public InputSourceItemClass pitemsourcereturn = null;
        /// <summary>
        /// Route choices built by GetSprTypeRoadData. DialogModalItemIndex, returned by the
        /// selection dialog, is an index into this list.
        /// </summary>
        public ObservableCollection<SprItemClass> sprTypeItemCollection = new ObservableCollection<SprItemClass>();

        /// <summary>
        /// Id of the chosen route. It is "0" when no route applies and otherwise one of "1" to "4"
        /// as built by GetSprTypeRoadData. It decides both which panel is visible and which checks
        /// OnCloseSaved runs.
        /// </summary>
        private string vTypeRequestClose = "0";
        /// <summary>
        /// Identifiers and balance of the item being closed, filled by PrepareDataToClose.
        /// vAccountId is set only for an account and vCardId only for a card, so the other one
        /// keeps its earlier value.
        /// </summary>
        private string vAccountId = "";
        private string vSrcDevice;
        private string vCardId;
        private string vRecType;
        /// <summary>
        /// Recipient values sent with the request. OnCloseSaved clears all of them, then fills only
        /// those that belong to the chosen route.
        /// </summary>
        private string vRecId;
        private string vRest;
        private string vRecName;
        private string vRecInn;
        private string vRecIban;
        private string vRfCard;
        private string vRfIban;
        /// <summary>
        /// IBAN of the item being closed. It keeps that item out of the source list and replaces
        /// "{iban}" in the confirmation text.
        /// </summary>
        private string vIbanRec;

        /// <summary>
        /// Sits above StGrMain in the page's outer stack.
        /// </summary>
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Three rows sized 10, 2 and 78 parts. Row 0 holds the navigation panel and row 2 holds
        /// the form, while the three popup layers span all rows.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(
                        new Grid(),
                        "ListInto_Background",
                        "10*,2*,78*",
                        "*"
                    );

        StackLayout StackLayoutAccountClose;

        /// <summary>
        /// Shows the formatted balance that PrepareDataToClose copies from the selected card or
        /// account.
        /// </summary>
        public Label LabelRestClose = CreatorClass.CreatorLabel(
                        new Label(),
                        "HFE",
                        "CentralPanel_Text",
                        "80"
                    );

        /// <summary>
        /// Shows the name of the chosen route. GetSprTypeRoadData clears it when no route applies.
        /// </summary>
        public Label LabelTypeRestRoad = CreatorClass.CreatorLabel(
                        new Label(),
                        "HFE",
                        "CentralPanel_Text",
                        "60"
                    );

        /// <summary>
        /// Route row. Tapping it opens the route dialog, and it stays hidden while the balance is
        /// "0".
        /// </summary>
        public StackLayout slRoadRest;

        /// <summary>
        /// Built by StandartItemSource, which hands the inner labels back through out parameters so
        /// that ReturnRetSource can fill them.
        /// </summary>
        StackLayout SlSourceData;
        StackLayout SlFirterSource;
        StackLayout sHeaderSelectted;

        Label sHeaderSourceType, sHeaderSelectNow, sHeaderIcon, sHeaderIconClose;
        StackLayout StackLayoutCurrentSource;
        Label CurrentSourceIcon, CurrentSourceNumber, CurrentSourceRest, CurrentSourceCurrency, CurrentSourceName;

        /// <summary>
        /// Input panels for routes "4", "3" and "2". All start hidden, and SetSelectedTypeRoadRest
        /// shows at most one of them.
        /// </summary>
        StackLayout
            slTransferRecCard,
            slTransferRecIban,
            slTransferRecBank;

        /// <summary>
        /// Entries that OnCloseSaved reads and checks for routes "2" to "4".
        /// </summary>
        Entry
            entTransferRecCard,
            entTransferRecIban,
            entTransferRecBankName,
            entTransferRecBankIban,
            entTransferRecBankInn;

        /// <summary>
        /// Bottom panel whose cancel and execute buttons are wired to OnCloseCancelled and
        /// OnCloseSaved.
        /// </summary>
        StandartButtonBottomNext stBottomPanel;
        /// <summary>
        /// Overlay layers. They are added to StGrMain after the form so they sit above it, and
        /// SetPopupData fills them with the dialog views.
        /// </summary>
        private StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        /// <summary>
        /// Builds the whole layout in code, adds the overlay layers last and then fills them
        /// through SetPopupData.
        /// </summary>
        public CloseAccountPage()
        {
            // The page supplies its own StandartNavigateTopPanel, so the system bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);

            var StSlMainFotter = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"))
            };

            StSlMainFotter.Children.Add(StSlEmptyHaeder);
            StSlMainFotter.Children.Add(StGrMain);
            this.Content = StSlMainFotter;

            // The back button goes to OnButRetClicked and the menu button to
            // OnButRetMainMenuClicked.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("*CloseAccountStart"), OnButRetClicked, null, OnButRetMainMenuClicked, null);
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // The out parameters hand back the header and current-source labels that
            // ReturnRetSource later fills. Tapping the block runs OnButSelectSourceClicked, which
            // opens the source dialog.
            SlSourceData = new StandartItemSource("SourceNoName",
                                                    out sHeaderSourceType,
                                                    out sHeaderSelectNow,
                                                    out sHeaderIcon,
                                                    out sHeaderIconClose,
                                                    out SlFirterSource,
                                                    out sHeaderSelectted,
                                                    out CurrentSourceIcon,
                                                    out CurrentSourceNumber,
                                                    out CurrentSourceRest,
                                                    out CurrentSourceCurrency,
                                                    out CurrentSourceName,
                                                    out StackLayoutCurrentSource,
                                                    OnButSelectSourceClicked, null);

            // Card entry for route "4". InputCardTextChanged reformats every change to it.
            entTransferRecCard = CreatorClass.CreatorEntry(
                                                new ExtendedEntry { Text = "" },
                                                "HFE",
                                                "Numeric",
                                                "70",
                                                "TransferRecCard",
                                                null,
                                                InputCardTextChanged);
            slTransferRecCard = CreatorClass.CreatorStack(
                                   new StackLayout()
                                   {
                                       Margin = 0,
                                       Padding = 0,
                                       Spacing = 0,
                                       IsVisible = false,
                                       Children =
                                    {
                                         CreatorClass.CreatorLabel(new Label(),
                                                                    "HFE",
                                                                    "CentralPanel_Text",
                                                                    "50",
                                                                    null, null, "TransferRecCard"),
                                        entTransferRecCard,
                                        CreatorClass.CreatorEntryLine( new BoxView(),null,0)
                                    }
                                   },
                                   "HFE"
                                );

            // IBAN entry for route "3". It has no text handler, so its only cleanup happens in
            // OnCloseSaved, which strips line breaks and trims.
            entTransferRecIban = CreatorClass.CreatorEntry(
                                                new ExtendedEntry { Text = "" },
                                                "HFE",
                                                "Default",
                                                "70",
                                                "TransferRecIban");
            slTransferRecIban = CreatorClass.CreatorStack(
                                   new StackLayout()
                                   {
                                       Margin = 0,
                                       Padding = 0,
                                       Spacing = 0,
                                       IsVisible = false,
                                       Children =
                                    {
                                        CreatorClass.CreatorLabel(new Label(),
                                                                    "HFE",
                                                                    "CentralPanel_Text",
                                                                    "50",
                                                                    null, null, "TransferRecIban"),
                                        entTransferRecIban,
                                        CreatorClass.CreatorEntryLine( new BoxView(),null,0)
                                    }
                                   },
                                   "HFE"
                                );

            // Entries for route "2": the name, the IBAN and the field read into vRecInn.
            // OnButNameRecClick and OnButIbanRecClick move focus through them in that order.
            entTransferRecBankName = CreatorClass.CreatorEntry(
                                                new ExtendedEntry { Text = "" },
                                                "HFE",
                                                "Default",
                                                "70",
                                                "TransferRecName",
                                                null,
                                                InputNameTextChanged,
                                                OnButNameRecClick);
            entTransferRecBankIban = CreatorClass.CreatorEntry(
                                                new ExtendedEntry { Text = "" },
                                                "HFE",
                                                "Default",
                                                "70",
                                                "TransferRecIban",
                                                null,
                                                null,
                                                OnButIbanRecClick);
            entTransferRecBankInn = CreatorClass.CreatorEntry(
                                                new ExtendedEntry { Text = "" },
                                                "HFE",
                                                "Numeric",
                                                "70",
                                                "TransferRecInn",
                                                null,
                                                InputInnTextChanged);

            slTransferRecBank = CreatorClass.CreatorStack(
                                   new StackLayout()
                                   {
                                       Margin = 0,
                                       Padding = 0,
                                       Spacing = 0,
                                       IsVisible = false,
                                       Children =
                                    {
                                        CreatorClass.CreatorLabel(new Label(),
                                                                    "HFE",
                                                                    "CentralPanel_Text",
                                                                    "50",
                                                                    null, null, "TransferRecName"),
                                        entTransferRecBankName,
                                        CreatorClass.CreatorEntryLine( new BoxView(),null,0),

                                        CreatorClass.CreatorLabel(new Label(),
                                                                    "HFE",
                                                                    "CentralPanel_Text",
                                                                    "50",
                                                                    null, null, "TransferRecIban"),
                                        entTransferRecBankIban,
                                        CreatorClass.CreatorEntryLine( new BoxView(),null,0),

                                        CreatorClass.CreatorLabel(new Label(),
                                                                    "HFE",
                                                                    "CentralPanel_Text",
                                                                    "50",
                                                                    null, null, "TransferRecInn"),
                                        entTransferRecBankInn,
                                        CreatorClass.CreatorEntryLine( new BoxView(),null,0)
                                    }
                                   },
                                   "HFE"
                                );

            // Route row: a caption next to an icon glyph, placed above LabelTypeRestRoad.
            slRoadRest = CreatorClass.CreatorStack(
                                            new StackLayout()
                                            {
                                                Margin = new Thickness(2, 2, 2, 2),
                                                Spacing = 0,
                                                Padding = new Thickness(10, 0, 10, 0),
                                                Children =
                                                {
                                                    CreatorClass.CreatorStack(
                                                        new StackLayout()
                                                        {
                                                            Margin = new Thickness(5,1,5,1),
                                                            Spacing = 0,
                                                            Padding = 0,
                                                            Children =
                                                            {
                                                                CreatorClass.CreatorLabel(
                                                                    new Label {
                                                                        Margin = new Thickness(10, 0, 0, 0)
                                                                    } ,
                                                                    "HFE,HTC,VTC,FB",
                                                                    "CentralPanel_Text",
                                                                    "48",
                                                                    null,
                                                                    null,
                                                                    "*PayRestSendTo"
                                                                ),
                                                                CreatorClass.CreatorLabel(
                                                                    new Label
                                                                    {
                                                                        Text = '\uf103'.ToString(),
                                                                        Padding = new Thickness(10, 0, 0, 0)
                                                                    },
                                                                    "HE,HTS,VTC",
                                                                    "CentralPanel_Text",
                                                                    "100",
                                                                    "FA.Light.LabelStyle"
                                                                )
                                                            }
                                                        },
                                                        "VS,OH",
                                                        "ListInto_Background"
                                                    ),
                                                    LabelTypeRestRoad
                                                }
                                            },
                                            "HFE",
                                            "ListInto_Background"
                                        );
            // A single tap anywhere on the row opens the route dialog.
            TapGestureRecognizer tapslRestRoad = new TapGestureRecognizer();
            tapslRestRoad.NumberOfTapsRequired = 1;
            tapslRestRoad.Tapped += OnButTypeRoadRest;
            slRoadRest.GestureRecognizers.Add(tapslRestRoad);

            stBottomPanel = new StandartButtonBottomNext(
                                                        "cancel", "*CloseAccountCancel", OnCloseCancelled,
                                                        "exec", "*CloseAccountExec", OnCloseSaved
                                                    );
            stBottomPanel.setStylePanel("finish");

            // Form order from top to bottom: warning, caption, balance, divider, route row,
            // spacer, source panel, the three recipient panels and the buttons.
            StackLayoutAccountClose = CreatorClass.CreatorStack(
                                    new StackLayout
                                    {
                                        Padding = new Thickness(10, 0, 10, 0),
                                        Margin = 0,
                                        Spacing = 0,
                                        Children =
                                        {
                                            CreatorClass.CreatorLabel(new Label(),
                                                                "HFE,HTC",
                                                                "CentralPanel_Text",
                                                                "40",
                                                                null, null, "*Warning_VCardReglamentClose"),
                                            CreatorClass.CreatorLabel(new Label(),
                                                                "HFE,FB",
                                                                "CentralPanel_Text",
                                                                "46",
                                                                null, null, "*RestAvailiable"),
                                            LabelRestClose,
                                            new BoxView
                                            {
                                                HorizontalOptions = LayoutOptions.Fill,
                                                HeightRequest = 1,
                                                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))
                                            },
                                            slRoadRest,
                                            CreatorClass.CreatorStack(
                                                new StackLayout
                                                {
                                                    HeightRequest = 5
                                                },
                                                null
                                            ),
                                            SlSourceData,
                                            slTransferRecCard,
                                            slTransferRecIban,
                                            slTransferRecBank,
                                            stBottomPanel
                                        }
                                    },
                                    "HFE,VFE",
                                    "ListInto_Background"
                                );
            
            // The overlay layers are added after the form and span all three rows. Later grid
            // children draw above earlier ones, so the popup layer covers the shadow layer, which
            // covers the form.
            StGrMain.Children.Add(StackLayoutAccountClose, 0, 2);
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 3);

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);

            // Hands the shared static inputSourceItemCollection to SourceItemClass with type "0"
            // before PrepareDataToClose filters it.
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, "0", out string vTypeSource, out string vIdSource, out string vNameSource);

            SetPopupData();
        }

        /// <summary>
        /// Creates the dialog views and places them in the overlay layers, with only WpViewAfter
        /// going into the wait layer. It runs once from the constructor, and each further call
        /// would add another set of views, because it only calls Children.Add.
        /// </summary>
        public void SetPopupData()
        {
            this.WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();
            this.InfoMsgView = new MessageInfoView();
            this.ErrView = new ErrorView();
            this.RegView = new RequestInfoView();
            this.MenuView = new MainMenuView();
            this.SpView = new SprSelectView();
            this.SrView = new SourcePaymentView();

            this.SlPopupPage.Children.Add(this.WpView);
            this.SlPopupPage.Children.Add(this.InfoMsgView);
            this.SlPopupPage.Children.Add(this.ErrView);
            this.SlPopupPage.Children.Add(this.RegView);
            this.SlPopupPage.Children.Add(this.MenuView);

            this.SlPopupWaitPage.Children.Add(WpViewAfter);
            this.SlPopupPage.Children.Add(this.SpView);
            this.SlPopupPage.Children.Add(this.SrView);

            // Exposes the layers through public fields once they are filled.
            SlPopExt = this.SlPopupPage;
            SlShadExt = this.SlPopupShadowPage;
        }

        /// <summary>
        /// Выход из страницы выполнения
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            // Drops the tap while another handler holds the guard.
            if (isActive)
            {
                return;
            }

            // An open popup is closed first. The page itself leaves only on a back press made
            // while no popup is visible.
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                // The guard is held only for this synchronous call and then released, so the page
                // stays usable.
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            else
            {
                // The guard is not released after RemovePage, so any further taps reaching the
                // departing page are ignored.
                isActive = true;
                Navigation.RemovePage(this);
            }
        }

        /// <summary>
        /// Выход в главное меню
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            // Opens the main menu inside this page's overlay layers. The guard covers only this
            // synchronous call.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Requires cardItemSelected or accountItemSelected to be set; with both null, the account
        /// branch throws NullReferenceException. It can run again for another item, because it
        /// clears and rebuilds both the filtered source list and the route list.
        /// </summary>
        public void PrepareDataToClose()
        {
            var currnbu = "";

            // The card wins when both are set, and only that branch's id field is written.
            if (cardItemSelected == null)
            {
                LabelRestClose.FormattedText = accountItemSelected.restcurriso_formattedstr;
                currnbu = accountItemSelected.currnbu;
                vIbanRec = accountItemSelected.iban;
                vRest = accountItemSelected.rest;
                vAccountId = accountItemSelected.id;
                vSrcDevice = accountItemSelected.deviceid;
            }
            else
            {
                LabelRestClose.FormattedText = cardItemSelected.restcurriso_formattedstr;
                currnbu = cardItemSelected.currnbu;
                vIbanRec = cardItemSelected.iban;
                vRest = cardItemSelected.rest;
                vCardId = cardItemSelected.id;
                vSrcDevice = cardItemSelected.deviceid;
            }

            // Keeps sources in the closed item's currency and drops the item itself by its IBAN.
            // For example, with currnbu C and vIbanRec X, the sources (C, X), (C, Y) and (D, Z)
            // leave only (C, Y), which then becomes the default source.
            inputSourceItemCollectionNext.Clear();
            int selectedsource = 0;
            for (int i = 0; i < inputSourceItemCollection.Count; i++)
            {
                if (inputSourceItemCollection[i].currency == currnbu && inputSourceItemCollection[i].iban != vIbanRec)
                {
                    inputSourceItemCollectionNext.Add(inputSourceItemCollection[i]);
                }
            }

            // With no match, ReturnRetSource is not called: pitemsourcereturn keeps its earlier
            // value (null on a fresh page) and the current-source labels stay as they were.
            if (inputSourceItemCollectionNext.Count > 0)
            {
                pitemsourcereturn = inputSourceItemCollectionNext[selectedsource];

                ReturnRetSource(pitemsourcereturn);
            }

            // Runs last so that the route list reflects this item's currency and balance.
            GetSprTypeRoadData(currnbu, vRest);
        }

        /// <summary>
        /// Copies a source's display fields into the labels from StandartItemSource and shows the
        /// current-source panel. A null source leaves everything unchanged.
        /// </summary>
        public void ReturnRetSource(InputSourceItemClass si)
        {
            if (si == null)
            {
                return;
            }

            CurrentSourceIcon.Text = si.imagelabel;
            CurrentSourceNumber.Text = si.numbersource;
            CurrentSourceCurrency.Text = si.currencyiso;
            CurrentSourceName.Text = si.namesource;
            CurrentSourceRest.FormattedText = si.formatrest;
            // The balance label follows the source's own visibility flag, while the panel around
            // it is always shown.
            CurrentSourceRest.IsVisible = si.financyaldata_isvisible;
            StackLayoutCurrentSource.IsVisible = true;
        }
        /// <summary>
        /// Opens the source dialog with the filtered list, using SetSelectedDataRetSource as its
        /// callback. Exceptions from the dialog call are swallowed so that the guard is still
        /// released below.
        /// </summary>
        public async void OnButSelectSourceClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            try
            {
                App.RootPg.showSourcePaymentViewDialogExists(inputSourceItemCollectionNext, SetSelectedDataRetSource, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            // When the root page asks for it, the guard stays held for ConfigClass.waitAfterPush,
            // so taps made during that pause are dropped.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        /// <summary>
        /// Source dialog callback. A null DialogModalSourceItemSelected means nothing was picked,
        /// so the previous source stays.
        /// </summary>
        public void SetSelectedDataRetSource()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                return;
            }

            pitemsourcereturn = App.RootPg.DialogModalSourceItemSelected;

            ReturnRetSource(pitemsourcereturn);
        }

        /// <summary>
        /// Opens the route list with SetSelectedTypeRoadRest as its callback, under the same guard
        /// and post-push delay as the source dialog.
        /// </summary>
        async void OnButTypeRoadRest(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            try
            {
                App.RootPg.showSprItemViewDialog("0", sprTypeItemCollection, SetSelectedTypeRoadRest, null, null, null, null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        /// <summary>
        /// Assigning Text raises TextChanged again. The loop therefore stops only when
        /// CommUtilsClass.ToCard returns its input unchanged on the next pass.
        /// </summary>
        void InputCardTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            entry.Text = CommUtilsClass.ToCard(e.NewTextValue);
        }
        /// <summary>
        /// The 10 matches the upper bound that OnCloseSaved checks for vRecInn, which must also
        /// have at least 8 characters.
        /// </summary>
        void InputInnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            entry.Text = CommUtilsClass.ToNumericField(e.NewTextValue, 10);
        }
        /// <summary>
        /// The 38 matches the upper bound that OnCloseSaved checks for the name, which must also
        /// have at least 3 characters.
        /// </summary>
        void InputNameTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            entry.Text = CommUtilsClass.ToTextField(e.NewTextValue, 38);
        }

        /// <summary>
        /// Attached to the name entry through CreatorEntry. It moves focus to the IBAN entry, with
        /// each focus call in its own try so a failure in one does not stop the other.
        /// </summary>
        async void OnButNameRecClick(object sender, EventArgs e)
        {
            try
            {
                entTransferRecBankName.Unfocus();

            }
            catch
            {
            }

            // A 200 ms pause separates leaving one entry from focusing the next. The same pause
            // appears in OnButIbanRecClick and SetSelectedTypeRoadRest.
            await Task.Delay(200);
            try
            {
                entTransferRecBankIban.Focus();
            }
            catch
            {
            }

        }
        /// <summary>
        /// Next step of the same chain, moving from the IBAN entry to the entry read into vRecInn.
        /// </summary>
        async void OnButIbanRecClick(object sender, EventArgs e)
        {
            try
            {
                entTransferRecBankIban.Unfocus();

            }
            catch
            {
            }

            await Task.Delay(200);
            try
            {
                entTransferRecBankInn.Focus();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Route dialog callback, where a negative DialogModalItemIndex means no choice was made.
        /// The index selects from sprTypeItemCollection, so that list must not change between
        /// opening the dialog and this call.
        /// </summary>
        public async void SetSelectedTypeRoadRest()
        {
            if (App.RootPg.DialogModalItemIndex < 0)
            {
                return;
            }
            vTypeRequestClose = sprTypeItemCollection[App.RootPg.DialogModalItemIndex].id;
            LabelTypeRestRoad.Text = sprTypeItemCollection[App.RootPg.DialogModalItemIndex].name;

            // All panels are hidden first, so exactly one remains visible for a known id and none
            // for an id outside "1" to "4". For example, choosing id "3" shows slTransferRecIban
            // and focuses entTransferRecIban 200 ms later.
            SlSourceData.IsVisible = false;
            slTransferRecCard.IsVisible = false;
            slTransferRecIban.IsVisible = false;
            slTransferRecBank.IsVisible = false;
            switch (vTypeRequestClose)
            {
                case "1":
                    SlSourceData.IsVisible = true;
                    break;
                // Route "2" shows the three-field panel and focuses the name entry first, where
                // the focus chain of OnButNameRecClick begins.
                case "2":
                    slTransferRecBank.IsVisible = true;
                    await Task.Delay(200);
                    try
                    {
                        entTransferRecBankName.Focus();
                    }
                    catch
                    {
                    }
                    break;
                case "3":
                    slTransferRecIban.IsVisible = true;
                    await Task.Delay(200);
                    try
                    {
                        entTransferRecIban.Focus();
                    }
                    catch
                    {
                    }
                    break;
                case "4":
                    slTransferRecCard.IsVisible = true;
                    await Task.Delay(200);
                    try
                    {
                        entTransferRecCard.Focus();
                    }
                    catch
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the route list for the closed item and selects its first entry by default. For
        /// example, vCurrency "980" with a nonzero balance yields ids "1" to "4", while any other
        /// currency yields only "1".
        /// </summary>
        private void GetSprTypeRoadData(string vCurrency, string vRest)
        {
            int curridx = 0;
            vTypeRequestClose = "0";
            LabelTypeRestRoad.Text = "";

            slRoadRest.IsVisible = false;
            SlSourceData.IsVisible = false;

            slTransferRecCard.IsVisible = false;
            slTransferRecIban.IsVisible = false;
            slTransferRecBank.IsVisible = false;

            sprTypeItemCollection.Clear();

            // The balance is compared as text, so only exactly "0" takes this path. The route row
            // stays hidden, vTypeRequestClose stays "0" and the list stays empty, so OnCloseSaved
            // then skips all route checks.
            if (vRest == "0")
            {
                return;
            }

            if (vCurrency == "980")
            {
                sprTypeItemCollection.Add(new SprItemClass { _currnumber = curridx, id = "1", name = LocalesClass.GetMessage("TransferToMyCardOrAccount") }); curridx++;
                sprTypeItemCollection.Add(new SprItemClass { _currnumber = curridx, id = "2", name = LocalesClass.GetMessage("TransferToForeignBank") }); curridx++;
                sprTypeItemCollection.Add(new SprItemClass { _currnumber = curridx, id = "3", name = LocalesClass.GetMessage("TransferToForeignAccountMyBank") }); curridx++;
                sprTypeItemCollection.Add(new SprItemClass { _currnumber = curridx, id = "4", name = LocalesClass.GetMessage("TransferToForeignCardMyBank") });
            }
            else
            {
                sprTypeItemCollection.Add(new SprItemClass { _currnumber = curridx, id = "1", name = LocalesClass.GetMessage("TransferToMyCardOrAccount") });
            }
            // Defaults to the first route, which is always id "1" in both branches, and shows the
            // source panel that route needs.
            vTypeRequestClose = sprTypeItemCollection[0].id;
            LabelTypeRestRoad.Text = sprTypeItemCollection[0].name;

            slRoadRest.IsVisible = true;
            SlSourceData.IsVisible = true;

        }

        /// <summary>
        /// Cancel button. It drops focus from all five entries, each in its own try so one failure
        /// does not skip the rest.
        /// </summary>
        void OnCloseCancelled(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            try
            {
                entTransferRecCard.Unfocus();
            }
            catch
            {
            }
            try
            {
                entTransferRecIban.Unfocus();
            }
            catch
            {
            }

            try
            {
                entTransferRecBankName.Unfocus();
            }
            catch
            {
            }

            try
            {
                entTransferRecBankIban.Unfocus();
            }
            catch
            {
            }

            try
            {
                entTransferRecBankInn.Unfocus();
            }
            catch
            {
            }
            // The guard must be released first, because OnButRetClicked returns at once while
            // isActive is true.
            isActive = false;
            OnButRetClicked(sender, e);
        }

        /// <summary>
        /// Execute button. It validates the chosen route and, once every check passes, opens a
        /// confirmation with DoStartCloseCardAccount as its callback.
        /// </summary>
        void OnCloseSaved(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;

            try
            {
                entTransferRecCard.Unfocus();
            }
            catch
            {
            }
            try
            {
                entTransferRecIban.Unfocus();
            }
            catch
            {
            }

            try
            {
                entTransferRecBankName.Unfocus();
            }
            catch
            {
            }

            try
            {
                entTransferRecBankIban.Unfocus();
            }
            catch
            {
            }

            try
            {
                entTransferRecBankInn.Unfocus();
            }
            catch
            {
            }

            // Recipient values are cleared so that fields filled for an earlier route are not sent
            // with the current one.
            vRecType = "";
            vRecId = "";
            vRecName = "";
            vRecInn = "";
            vRecIban = "";
            vRfCard = "";
            vRfIban = "";

            // Each failed check shows an error message and releases the guard before returning. A
            // vTypeRequestClose of "0" matches no case and goes straight to confirmation.
            switch (vTypeRequestClose)
            {
                case "1":
                    // Route "1" needs pitemsourcereturn. It is set only when PrepareDataToClose
                    // found a matching source or the customer picked one.
                    if (pitemsourcereturn == null)
                    {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("InputSourceNot"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }
                    vRecType = pitemsourcereturn.typesource;
                    vRecId = pitemsourcereturn.idsource;
                    break;
                case "2":
                    // A null Text throws inside the try and ends up as an empty string, which then
                    // fails the length check below.
                    try
                    {
                        vRecName = "";
                        vRecName = entTransferRecBankName.Text.Replace("\n", "").Replace("\r", "").Trim();
                    }
                    catch
                    {
                        vRecName = "";
                    }
                    // The name must be 3 to 38 characters long after line breaks are removed and
                    // the ends trimmed. For example, "  Ab " becomes "Ab" and is refused.
                    if (vRecName.Length < 3 | vRecName.Length > 38)
                    {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecNameBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }
                    try
                    {
                        vRecInn = "";
                        vRecInn = entTransferRecBankInn.Text.Replace("\n", "").Replace("\r", "").Trim();
                    }
                    catch
                    {
                        vRecInn = "";
                    }
                    // vRecInn must be 8 to 10 characters long; its content is not checked here.
                    if (vRecInn.Length < 8 | vRecInn.Length > 10)
                    {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecInnBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }
                    try
                    {
                        vRecIban = "";
                        vRecIban = entTransferRecBankIban.Text.Replace("\n", "").Replace("\r", "").Trim();
                    }
                    catch
                    {
                        vRecIban = "";
                    }
                    // Only the length is checked: exactly 29 characters after trimming.
                    if (vRecIban.Length != 29)
                    {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecIbanBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }
                    break;
                case "3":
                    try
                    {
                        vRfIban = "";
                        vRfIban = entTransferRecIban.Text.Replace("\n", "").Replace("\r", "").Trim();
                    }
                    catch
                    {
                        vRfIban = "";
                    }
                    // Route "3" checks its own IBAN entry against the same length of 29.
                    if (vRfIban.Length != 29)
                    {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecIbanBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }
                    break;
                case "4":
                    try
                    {
                        vRfCard = "";
                        // Spaces are removed as well, so "1234 5678 9012 3456" counts as 16
                        // characters and passes.
                        vRfCard = entTransferRecCard.Text.Replace("\n", "").Replace("\r", "").Replace(" ", "").Trim();
                    }
                    catch
                    {
                        vRfCard = "";
                    }
                    if (vRfCard.Length != 16)
                    {
                        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("TransferRecCardBad"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                        isActive = false;
                        return;
                    }
                    break;
            }
            // The guard is released before the confirmation opens, and DoStartCloseCardAccount
            // sets it again when that callback runs.
            isActive = false;

            // Type 2 message with OK and Cancel buttons. Its text has "{iban}" replaced by the
            // IBAN of the closed item, and DoStartCloseCardAccount is passed as the callback.
            App.RootPg.showAppMessage2(2, Cards.LocalesClass.GetMessage("Warning_VCardReglamentCloseReq")
                                                    .Replace("{iban}", vIbanRec),
                                            Cards.LocalesClass.GetMessage("HdrCloseAccount"),
                                            LocalesClass.GetMessage("OK"),
                                            LocalesClass.GetMessage("Cancel"),
                                            DoStartCloseCardAccount, SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// Runs the close request under the wait popup, then reports the result, then checks
        /// whether the session has ended.
        /// </summary>
        async void DoStartCloseCardAccount()
        {
            isActive = true;
            // DoCloseCardAccount is handed to showWaitAsync2 together with the overlay layers.
            // DoCloseCardAccountOk runs only after that call has been awaited.
            await App.RootPg.showWaitAsync2(DoCloseCardAccount, null, null, SlPopupPage, SlPopupShadowPage);

            DoCloseCardAccountOk();
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Sends the close request with the values prepared by PrepareDataToClose and OnCloseSaved,
        /// using the card when it is set and the account otherwise.
        /// </summary>
        void DoCloseCardAccount()
        {
            if (cardItemSelected == null && accountItemSelected == null)
            {
                return;
            }

            // Sets the app-wide headers before the call, with the close-account title as the error
            // header.
            App.successheader = "";
            App.errorheader = Cards.LocalesClass.GetMessage("HdrCloseAccount");

            if (cardItemSelected != null)
            {
                // The seven recipient values are passed for every route; those the route does not
                // use are empty strings after OnCloseSaved.
                if (cardItemSelected.CloseCardTo(vTypeRequestClose,
                                                vAccountId,
                                                vCardId,
                                                vSrcDevice,
                                                vRest,
                                                vRecType,
                                                vRecId,
                                                vRecName,
                                                vRecInn,
                                                vRecIban,
                                                vRfCard,
                                                vRfIban
                                                    ))
                {
                    // Only a true result records "OK", and it is posted to the main thread rather
                    // than set here.
                    Device.BeginInvokeOnMainThread(() =>
                        App.RootPg.SetRequestResult("OK")
                    );
                }
            }
            else
            {
                if (accountItemSelected.CloseAccountTo(vTypeRequestClose,
                                                        vAccountId,
                                                        vCardId,
                                                        vSrcDevice,
                                                        vRest,
                                                        vRecType,
                                                        vRecId,
                                                        vRecName,
                                                        vRecInn,
                                                        vRecIban,
                                                        vRfCard,
                                                        vRfIban
                    ))
                {
                    Device.BeginInvokeOnMainThread(() =>
                        App.RootPg.SetRequestResult("OK")
                    );
                }
            }
        }

        /// <summary>
        /// Shows the success message only when the recorded result is "OK"; any other result
        /// returns without a message.
        /// </summary>
        void DoCloseCardAccountOk()
        {
            if (App.RootPg.GetRequestResult() != "OK")
            {
                return;
            }

            // ClosePage is the callback, so the page leaves after this message.
            App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("Warning_VCardReglamentCloseAdd"), Cards.LocalesClass.GetMessage("HdrCloseAccount"), LocalesClass.GetMessage("OK"), "", ClosePage, SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// Removes this page from the navigation stack directly, without going through
        /// OnButRetClicked.
        /// </summary>
        private void ClosePage()
        {
            Navigation.RemovePage(this);
        }
    }
}
