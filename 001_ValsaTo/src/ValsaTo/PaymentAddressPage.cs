/*
 * Lists the client's payment addresses and lets the user pick one, add one from a region, a city
 * and a street, or delete one, then opens the payment search with or without a picked address.
 * Every server call follows the same pattern: a tap handler checks and sets isActive, passes a Do…
 * work step and its …Ok step to App.RootPg.showWaitAsync2, then clears isActive and checks for an
 * ended session. Each work step fills a fresh collection and stores it in a field only when the
 * result is "OK", and the matching Ok step binds that field to its list or dialog. The picked
 * address is kept in pcurritem and also becomes the client address that PaymentFindAndRunPage
 * reads; deleting it clears both.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalroNo;

namespace ValsaTo
{
    /// <summary>
    /// "payments" menu page: the client's payment addresses. A picked address becomes the client
    /// address (App.SetClientAddress) and shows its old payments; from there, or without an
    /// address, the payment search (PaymentFindAndRunPage) is opened. New addresses are added
    /// from a region, a city and a street text; an address can be deleted.
    /// DoAddressClientTo runs on the wait worker and must leave App.errortext "" on success.
    /// </summary>
    public class PaymentAddressPage : ContentPage
    {
        /// <summary>
        /// Re-entry guard shared by all handlers: true from the start of a request until it ends,
        /// so further taps and the back button do nothing meanwhile.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// Set by StartScheduleOper; DoPaymentOldTo reads it to choose the schedule-only loader, so
        /// it must be set before an address is picked.
        /// </summary>
        bool isScheduleOper = false;

        /// <summary>
        /// Each of these collections is replaced as a whole by its work step, never changed item by
        /// item.
        /// </summary>
        ObservableCollection<ClientAddressItemClass> addressItemCollection = new ObservableCollection<ClientAddressItemClass>();
        ObservableCollection<OperationItemClass> paymentOldItemCollection = new ObservableCollection<OperationItemClass>();
        ObservableCollection<SprItemClass> regionItemCollection = new ObservableCollection<SprItemClass>();
        ObservableCollection<SprItemClass> cityItemCollection = new ObservableCollection<SprItemClass>();
        int vCountOldPayment = 0;

        /// <summary>
        /// The address shown in the detail panel; null when none is picked or after a delete, which
        /// the delete button checks.
        /// </summary>
        ClientAddressItemClass pcurritem = null;
        /// <summary>
        /// The region and city chosen in the new-address panel; a new region resets pcurrcity to
        /// null.
        /// </summary>
        SprItemClass pcurrregion = null;
        SprItemClass pcurrcity = null;
        /// <summary>
        /// The street as saved: the entry text without line breaks and trimmed, taken just before
        /// the save request.
        /// </summary>
        string vNewStreet = "";
        /// <summary>
        /// Built by DoFindPaymentTo and pushed by DoFindPaymentToOk.
        /// </summary>
        PaymentFindAndRunPage pageFind;

        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
        SprSelectView SpView;

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Four rows sized 10, 2, 87 and 1 parts of 100: the top panel goes in row 0 and the three
        /// content panels share row 2, while the popup layers span all rows.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,87*,1*", "*");

        StackLayout StackLayoutAddressList, StackLayoutAddressNew, StackLayoutAddressDetail;
        /// <summary>
        /// Both lists recycle their cells, so a cell shows whatever item it is handed next rather
        /// than keeping its first one.
        /// </summary>
        ListView lstAddress = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "200", "ListInto_Background");
        ListView lstPaymentOld = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "200", "ListInto_Background");
        /// <summary>
        /// Region and city labels start with their prompt text and are set back to it whenever the
        /// choice is cleared.
        /// </summary>
        Label lblRegion = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "56", null, null, "PaymentSelectRegion");
        Label lblCity = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "56", null, null, "PaymentSelectCity");
        Label lblAddressText = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC,FB", "CentralPanel_Text", "56");
        Label lblCountOldPayment = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "50");
        Entry entStreet;

        StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        /// <summary>
        /// Builds the whole page in code; the three content panels are stacked in the same grid
        /// cell and ShowPanel decides which one is seen.
        /// </summary>
        public PaymentAddressPage()
        {
            // The platform navigation bar is hidden; StSlNavigatePanel gives the back and
            // main-menu buttons instead.
            NavigationPage.SetHasNavigationBar(this, false);

            Content = CreatorClass.CreatorStack(new StackLayout
            {
                Children = { StSlEmptyHaeder, StGrMain }
            }, "HFE,VFE", "ListInto_Background");

            // The back handler and the main-menu handler are passed here; the middle action is
            // null.
            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("PaymentAddressHeader"),
                OnButRetClicked, null, OnButRetMainMenuClicked);
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            //- список адресов
            lstAddress.ItemTemplate = new DataTemplate(() => new lstAddressCell());
            // The selection is cleared in the handler, so picking the same address again raises
            // the event once more.
            lstAddress.ItemSelected += OnAddressSelected;
            StackLayoutAddressList = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Children =
                {
                    CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,LBW", "CentralPanel_Text", "50", null, null, "PaymentAddressAddInstr"),
                    lstAddress,
                    new StandartActiveButton("PaymentAddressAdd", "70", OnButAddressNewClicked),
                    new StandartActiveButton("PaymentAddressNotAddInstr", "70", OnButWithoutAddressClicked),
                    new StackLayout { HeightRequest = 10 }
                }
            }, "HFE,VFE", "ListInto_Background");
            // Only the address list is visible at first; the other two panels are created with
            // IsVisible false.
            StGrMain.Children.Add(StackLayoutAddressList, 0, 2);

            //- новый адрес: область, населенный пункт, улица
            entStreet = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE,HTS", "Default", "70", "PaymentSelectAddressStreet");
            // Region and city are chosen through tappable stacks that open a selection dialog;
            // only the street is typed.
            StackLayoutAddressNew = CreatorClass.CreatorStack(new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(10, 0, 10, 0),
                Children =
                {
                    CreatorClass.CreatorMaterialStack(new StackLayout
                    {
                        Children =
                        {
                            new StackLayout { HeightRequest = 10 },
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTC,VTC,FB", "CentralPanel_Text", "60", null, null, "PaymentAddressAdd"),
                            CreatorClass.CreatorStack(new StackLayout { Children = { lblRegion } }, "HFE", null, OnButRegionClicked),
                            CreatorClass.CreatorEntryLine(new BoxView()),
                            CreatorClass.CreatorStack(new StackLayout { Children = { lblCity } }, "HFE", null, OnButCityClicked),
                            CreatorClass.CreatorEntryLine(new BoxView()),
                            CreatorClass.CreatorLabel(new Label(), "HFE,HTS,VTC", "CentralPanel_Text", "50", null, null, "PaymentSelectAddressHeadStreet"),
                            entStreet,
                            CreatorClass.CreatorEntryLine(new BoxView()),
                            new StackLayout { HeightRequest = 10 },
                            new StandartActiveButton("PaymentSelectSaveAddress", "70", OnButAddressSaveClicked),
                            new StackLayout { HeightRequest = 10 }
                        }
                    }, "List_Background", null, 0, 0)
                }
            }, "HFE,VFE", "ListInto_Background");
            // The new-address panel sits in the same row 2 cell as the list.
            StGrMain.Children.Add(StackLayoutAddressNew, 0, 2);

            //- выбранный адрес: известные платежи, поиск платежа, удаление
            lstPaymentOld.ItemTemplate = new DataTemplate(() => new lstPaymentOldCell());
            // Selecting an old payment only clears the selection; it does not start a payment.
            lstPaymentOld.ItemSelected += OnPaymentOldSelected;
            // Shows the picked address, its old payments and the buttons for searching a payment
            // and deleting the address.
            StackLayoutAddressDetail = CreatorClass.CreatorStack(new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(10, 0, 10, 0),
                Children =
                {
                    lblAddressText,
                    lblCountOldPayment,
                    lstPaymentOld,
                    new StandartActiveButton("PaymentAddressPaymentWorktrendAdd", "70", OnButFindPaymentClicked),
                    new StandartActiveButton("PaymentSelectDeleteAddressHeader", "70", OnButAddressDeleteClicked),
                    new StackLayout { HeightRequest = 10 }
                }
            }, "HFE,VFE", "ListInto_Background");
            StGrMain.Children.Add(StackLayoutAddressDetail, 0, 2);

            // The three popup layers are added last and span all four rows, so they lie above
            // every panel when visible.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0); Grid.SetRowSpan(SlPopupWaitPage, 4);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0); Grid.SetRowSpan(SlPopupShadowPage, 4);
            StGrMain.Children.Add(SlPopupPage, 0, 0); Grid.SetRowSpan(SlPopupPage, 4);

            // The popup views must exist before any handler shows a wait page or a dialog.
            SetPopupData();
        }

        /// <summary>
        /// Adds the six popup views to SlPopupPage, the layer every showWaitAsync2 and dialog call
        /// on this page receives.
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

        /// <summary>
        /// SchedulePage's "new service payment": only payments that have a schedule are listed.
        /// </summary>
        public void StartScheduleOper()
        {
            // Only the flag and the header change here; the address list loads the same way in
            // both modes.
            isScheduleOper = true;
            // The header becomes the schedule title, a dash and the usual page title.
            StSlNavigatePanel.SetHeaderText(Cards.LocalesClass.GetMessage("HdrSchedule") + " - " + DalroNo.LocalesClass.GetMessage("PaymentAddressHeader"));
        }

        #region Адреса клиента
        /// <summary>
        /// Worker: loads the addresses into a new collection, so the bound list is never changed
        /// off the main thread; DoAddressClientToOk binds it.
        /// </summary>
        public void DoAddressClientTo()
        {
            // The loader fills the result and the two error texts through out parameters.
            string vResult = "", vClientError = "", vInternalError = "";
            ObservableCollection<ClientAddressItemClass> tmpCollection = new ObservableCollection<ClientAddressItemClass>();
            PaymentSelectClass.PaymentClientAddressLoad(tmpCollection, out vResult, out vClientError, out vInternalError);
            // The result is handed to the root page before checking it, so the wait page learns
            // the outcome even on failure.
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                // The client error and the internal error are joined into one text; either may be
                // empty.
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            // On failure the previous collection is kept, so the list is never bound to a
            // half-filled one.
            addressItemCollection = tmpCollection;
        }

        public void DoAddressClientToOk()
        {
            // Setting ItemsSource to null first makes the list rebuild even when the same
            // collection object is bound again.
            lstAddress.ItemsSource = null;
            lstAddress.ItemsSource = addressItemCollection;
        }

        /// <summary>
        /// Exactly one of the three panels is visible after each call; passing any other layout
        /// hides all three.
        /// </summary>
        void ShowPanel(StackLayout sl)
        {
            StackLayoutAddressList.IsVisible = sl == StackLayoutAddressList;
            StackLayoutAddressNew.IsVisible = sl == StackLayoutAddressNew;
            StackLayoutAddressDetail.IsVisible = sl == StackLayoutAddressDetail;
        }

        async void OnAddressSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The null case also comes from the handler's own SelectedItem = null below, which
            // raises the event again.
            if (e.SelectedItem == null || isActive) return;
            pcurritem = (ClientAddressItemClass)e.SelectedItem;
            lstAddress.SelectedItem = null;
            isActive = true;

            // The client address text joins city and address with a comma, for example city "A"
            // and address "B 5" give "A, B 5"; the same text is shown in the detail panel.
            App.SetClientAddress(pcurritem.id, pcurritem.city + ", " + pcurritem.address);
            lblAddressText.Text = pcurritem.city + ", " + pcurritem.address;
            // The old list and its count are cleared before the request, so a failed load does not
            // show the previous address's payments.
            lstPaymentOld.ItemsSource = null;
            lblCountOldPayment.Text = "";
            ShowPanel(StackLayoutAddressDetail);
            // The detail panel is already visible while its old payments load.
            await App.RootPg.showWaitAsync2(DoPaymentOldTo, DoPaymentOldToOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            // Runs after the guard is cleared, for every outcome of the request.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        void OnPaymentOldSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;
            lstPaymentOld.SelectedItem = null;
        }

        /// <summary>
        /// Worker: the old payments of the picked address (only scheduled ones in schedule mode).
        /// </summary>
        public void DoPaymentOldTo()
        {
            // Uses pcurritem.id, which the selection handler sets before this step runs.
            string vResult = "", vClientError = "", vInternalError = "";
            ObservableCollection<OperationItemClass> tmpCollection = new ObservableCollection<OperationItemClass>();
            if (isScheduleOper)
                PaymentOnceClass.PaymentOldAddressLoadForSchedule(tmpCollection, pcurritem.id, "", out vResult, out vClientError, out vInternalError, out vCountOldPayment);
            else
                PaymentOnceClass.PaymentOldAddressLoad(tmpCollection, pcurritem.id, "", out vResult, out vClientError, out vInternalError, out vCountOldPayment);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            // The count shown later is this collection's size, taken in DoPaymentOldToOk.
            paymentOldItemCollection = tmpCollection;
        }

        public void DoPaymentOldToOk()
        {
            // The label text is the localized prefix, a space and the item count, for example
            // prefix then " 3" for three payments.
            lblCountOldPayment.Text = DalroNo.LocalesClass.GetMessage("PaymentSelectWorktrendOld") + " " + paymentOldItemCollection.Count.ToString();
            lstPaymentOld.ItemsSource = paymentOldItemCollection;
        }
        #endregion

        #region Поиск и оплата
        /// <summary>
        /// Searching without an address clears both the picked address and the client address, so
        /// the search page opens without one.
        /// </summary>
        async void OnButWithoutAddressClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            // pcurritem null also means DoFindPaymentTo does not scope the search.
            pcurritem = null;
            App.ClearClientAddress();
            await StartFindPayment();
        }

        /// <summary>
        /// Keeps the address picked in the detail panel, so the search is scoped to its region and
        /// city.
        /// </summary>
        async void OnButFindPaymentClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            await StartFindPayment();
        }

        /// <summary>
        /// Shared by both search buttons; the caller has already checked isActive.
        /// </summary>
        async Task StartFindPayment()
        {
            isActive = true;
            await App.RootPg.showWaitAsync2(DoFindPaymentTo, DoFindPaymentToOk, null, SlPopupPage, SlPopupShadowPage);
            // When the root page asks for a pause after a push, isActive stays true through the
            // delay, so taps during it are ignored.
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Worker: the search page reads the client address in its constructor and loads its
        /// categories there; the picked address also scopes the search to its region and city.
        /// </summary>
        public void DoFindPaymentTo()
        {
            // Runs a full garbage collection before the search page is built.
            GC.Collect();
            pageFind = new PaymentFindAndRunPage();
            // Only the last two arguments are given, the picked address's region id and city id;
            // the first three are empty.
            if (pcurritem != null) pageFind.StartNewSearch("", "", "", pcurritem.regionid, pcurritem.cityid);
            // "OK" is reported only while App.errortext is still empty; otherwise no result is set
            // here.
            if (App.errortext == "") App.RootPg.SetRequestResult("OK");
        }

        public async void DoFindPaymentToOk()
        {
            // Pushes the page built by the work step onto this page's navigation stack.
            await Navigation.PushAsync(pageFind);
        }
        #endregion

        #region Новый адрес
        /// <summary>
        /// Needs no request: it resets the region, city and street and shows the new-address panel.
        /// </summary>
        void OnButAddressNewClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            pcurrregion = null;
            pcurrcity = null;
            lblRegion.Text = DalroNo.LocalesClass.GetMessage("PaymentSelectRegion");
            lblCity.Text = DalroNo.LocalesClass.GetMessage("PaymentSelectCity");
            entStreet.Text = "";
            ShowPanel(StackLayoutAddressNew);
        }

        /// <summary>
        /// Loads the region list from the server each time the region field is tapped.
        /// </summary>
        async void OnButRegionClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            await App.RootPg.showWaitAsync2(DoRegionLoad, DoRegionLoadOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void DoRegionLoad()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            ObservableCollection<SprItemClass> tmpCollection = new ObservableCollection<SprItemClass>();
            // The region list has no parameters; the city list below needs the chosen region's id.
            PaymentSelectClass.PaymentClientRegionLoad(tmpCollection, out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            regionItemCollection = tmpCollection;
        }

        public void DoRegionLoadOk()
        {
            // SetSelectedRegion is the callback the dialog receives; it reads the chosen position
            // from App.RootPg.DialogModalItemIndex.
            App.RootPg.showSprItemViewDialog("0", regionItemCollection, SetSelectedRegion, DalroNo.LocalesClass.GetMessage("PaymentSelectRegion"), null, null, null, SlPopupPage, SlPopupShadowPage);
        }

        public void SetSelectedRegion()
        {
            // An index outside 0 to Count - 1, such as -1, leaves the current region as it was.
            if (App.RootPg.DialogModalItemIndex < 0 || App.RootPg.DialogModalItemIndex >= regionItemCollection.Count) return;
            pcurrregion = regionItemCollection[App.RootPg.DialogModalItemIndex];
            lblRegion.Text = pcurrregion.name;
            // Another region makes the chosen city invalid.
            pcurrcity = null;
            lblCity.Text = DalroNo.LocalesClass.GetMessage("PaymentSelectCity");
        }

        /// <summary>
        /// A city can only be listed for a chosen region; without one an error dialog asks for the
        /// region and no request is made.
        /// </summary>
        async void OnButCityClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            if (pcurrregion == null)
            {
                // Dialog type 1 is the error message, with the region prompt as its text and one
                // OK button.
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage("PaymentSelectRegion"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                return;
            }
            isActive = true;
            await App.RootPg.showWaitAsync2(DoCityLoad, DoCityLoadOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void DoCityLoad()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            ObservableCollection<SprItemClass> tmpCollection = new ObservableCollection<SprItemClass>();
            // Reads pcurrregion.id, which OnButCityClicked has checked is not null.
            PaymentSelectClass.PaymentClientCityLoad(tmpCollection, pcurrregion.id, out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            cityItemCollection = tmpCollection;
        }

        public void DoCityLoadOk()
        {
            App.RootPg.showSprItemViewDialog("0", cityItemCollection, SetSelectedCity, DalroNo.LocalesClass.GetMessage("PaymentSelectCity"), null, null, null, SlPopupPage, SlPopupShadowPage);
        }

        public void SetSelectedCity()
        {
            // The same range check as for regions: an out-of-range index keeps the current city.
            if (App.RootPg.DialogModalItemIndex < 0 || App.RootPg.DialogModalItemIndex >= cityItemCollection.Count) return;
            pcurrcity = cityItemCollection[App.RootPg.DialogModalItemIndex];
            lblCity.Text = pcurrcity.name;
        }

        /// <summary>
        /// Validates locally first; the save request starts only when region, city and street are
        /// all given.
        /// </summary>
        async void OnButAddressSaveClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            // Any exception from removing focus is ignored so the save goes on.
            try { entStreet.Unfocus(); } catch { }
            // A null entry gives ""; for example " Main st\r\n" becomes "Main st".
            vNewStreet = entStreet.Text == null ? "" : entStreet.Text.Replace("\n", "").Replace("\r", "").Trim();
            string vError = "";
            // The first missing part in the order region, city, street is the one reported.
            if (pcurrregion == null) vError = "PaymentSelectRegion";
            else if (pcurrcity == null) vError = "PaymentSelectInptCityError";
            else if (vNewStreet == "") vError = "PaymentSelectInptStreetError";
            if (vError != "")
            {
                App.RootPg.showAppMessage2(1, DalroNo.LocalesClass.GetMessage(vError), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                // The guard is cleared on this early return, since no wait page follows.
                isActive = false;
                return;
            }
            await App.RootPg.showWaitAsync2(DoAddressSave, DoAddressSaveOk, null, SlPopupPage, SlPopupShadowPage);
            // The same pause after a push as in StartFindPayment, still under the guard.
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Worker: saves a new address (empty id, optype "add") for the client's own name, then
        /// reloads the list.
        /// </summary>
        public void DoAddressSave()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            // The city is sent both as its id and as its name; the client's last, first and
            // surname come from ConfigClass.
            PaymentSelectClass.PaymentAddressSave("", pcurrregion.id, pcurrcity.id, pcurrcity.name,
                "", vNewStreet, "", "", "",
                ConfigClass.lastname, ConfigClass.firstname, ConfigClass.surname, "add",
                out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            // The list reload runs in the same work step, and its own result replaces the save's
            // result.
            DoAddressClientTo();
        }

        /// <summary>
        /// Binds the reloaded list and returns to it from the new-address panel.
        /// </summary>
        public void DoAddressSaveOk()
        {
            DoAddressClientToOk();
            ShowPanel(StackLayoutAddressList);
        }
        #endregion

        #region Удаление адреса
        void OnButAddressDeleteClicked(object sender, EventArgs e)
        {
            // Needs a picked address; the button sits on the detail panel, which is shown only
            // after a pick.
            if (isActive || pcurritem == null) return;
            // Dialog type 2 asks a yes/no question; StartDeleteAddress runs as its callback.
            App.RootPg.showAppMessage2(2, DalroNo.LocalesClass.GetMessage("PaymentSelectDeleteAddress") + "?", DalroNo.LocalesClass.GetMessage("PaymentSelectDeleteAddressHeader"), DalroNo.LocalesClass.GetMessage("sayYes"), DalroNo.LocalesClass.GetMessage("sayNo"), StartDeleteAddress, SlPopupPage, SlPopupShadowPage);
        }

        public async void StartDeleteAddress()
        {
            // Any DialogModalResult other than 0 ends here without a request.
            if (App.RootPg.DialogModalResult != 0) return;
            isActive = true;
            await App.RootPg.showWaitAsync2(DoAddressDelete, DoAddressDeleteOk, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void DoAddressDelete()
        {
            string vResult = "", vClientError = "", vInternalError = "";
            // Deletes by the picked address's id, then reloads the list in the same work step.
            PaymentSelectClass.PaymentAddressDelete(pcurritem.id, out vResult, out vClientError, out vInternalError);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                App.RootPg.SetWaitPageError(vClientError + vInternalError);
                return;
            }
            DoAddressClientTo();
        }

        /// <summary>
        /// The deleted address may be the current client address, so both it and pcurritem are
        /// cleared before the list is shown again.
        /// </summary>
        public void DoAddressDeleteOk()
        {
            pcurritem = null;
            App.ClearClientAddress();
            DoAddressClientToOk();
            ShowPanel(StackLayoutAddressList);
        }
        #endregion

        #region Навигация
        /// <summary>
        /// Back closes an open popup first, then a sub-panel, and only then the page.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            // During a request back does nothing, so the page cannot be left while a work step
            // still uses its fields.
            if (isActive) return;
            try { entStreet.Unfocus(); } catch { }
            // An open popup is closed first and the panel stays as it was.
            if (SlPopupPage.IsVisible)
            {
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                return;
            }
            // From the new-address or detail panel, back returns to the address list.
            if (!StackLayoutAddressList.IsVisible)
            {
                ShowPanel(StackLayoutAddressList);
                return;
            }
            // The guard stays true after removal, so no later tap acts on this page.
            isActive = true;
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Opens the main menu in this page's popup layers.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// Returning true stops the platform's own back handling; the page's back logic is posted
        /// to the main thread instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() => { OnButRetClicked(null, null); });
            return true;
        }
        #endregion

        /// <summary>
        /// Each address row shows the city in bold above the street text; the last argument names
        /// city and address, the members OnAddressSelected joins.
        /// </summary>
        public class lstAddressCell : ViewCell
        {
            public lstAddressCell()
            {
                View = CreatorClass.CreatorStack(new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 5),
                    Padding = new Thickness(10, 0, 10, 0),
                    Spacing = 0,
                    Children =
                    {
                        CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,FB", "CentralPanel_Text", "56", null, "city"),
                        CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC", "CentralPanel_Text", "50", null, "address")
                    }
                }, "HFE,VFE", "List_Background");
            }
        }

        /// <summary>
        /// Each old payment row shows its name, extra name text and amount, the amount in bold.
        /// </summary>
        public class lstPaymentOldCell : ViewCell
        {
            public lstPaymentOldCell()
            {
                View = CreatorClass.CreatorStack(new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 5),
                    Padding = new Thickness(10, 0, 10, 0),
                    Spacing = 0,
                    Children =
                    {
                        CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,FB", "CentralPanel_Text", "50", null, "nameplat"),
                        CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC", "CentralPanel_Text", "46", null, "nameplatext"),
                        CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTE,VTC,FB", "CentralPanel_Text", "50", null, "amountpay")
                    }
                }, "HFE,VFE", "List_Background");
            }
        }
    }
}
