/*
 * Shows the SMS-notification phone numbers set up for one card, lets the user remove one or
 * register a new number, and opens the archive of such requests. A caller sets the card with
 * BindToItem or DoLoad(cardItem) and then loads it. DoLoad_Current fills the collection that backs
 * the list. Delete and create each run inside the shared wait popup, then reload the list and ask
 * the root page to check the session. DoChangeUI switches between the list zone and the create
 * form, and most handlers check the shared isActive flag so a second tap during a running action
 * is ignored.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cards.Data;
using DalroNo;
using ValsaTo;
using Xamarin.Forms;
using CardItemClass = Cards.Data.CardItemClass;

namespace Cards
{
    public class CardSmsinfoPage : ContentPage
    {
        /// <summary>
        /// The card whose settings are shown; every load, delete and create method returns early
        /// while this is null.
        /// </summary>
        private CardItemClass this_card;
        /// <summary>
        /// Collection bound as the list's ItemsSource; DoLoad_Current refills it from the card id,
        /// and a successful delete also removes the item from it directly.
        /// </summary>
        private CardSmsInfoSettingsClass this_card_smsinfos;
        private CardSmsInfoArchivedRequestsClass this_card_smsinfoarchive;
        /// <summary>
        /// Item picked by a tap or list selection; DoActivateListItem consumes it and clears it
        /// again.
        /// </summary>
        private CardSmsInfoSettingClass smsinfoItemSelected;
        /// <summary>
        /// Set from the tapped delete icon's bound item before the confirmation dialog, and read by
        /// DoDeleteCurrentSmsinfo once the user confirms.
        /// </summary>
        private CardSmsInfoSettingClass smsinfoItemToDelete;
        /// <summary>
        /// Holds the id returned by RequestDeletion; a non-empty value is what marks the request as
        /// accepted.
        /// </summary>
        private string requestDeleteId = "";
        private string requestCreateId = "";
        private string vNotSms = "1";

        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        private SprSelectView SpView;

        public LocalContactsClass _addrbook { get; set; }
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        private StandartButtonBottom SlBottomButton;
        private StackLayout StackLayoutStartDatazone;
        private StackLayout CentralCurrentDatazone;
        public Label lblCountPayment;
        private ListView lstCurrentDatazone;
        public StackLayout slTimeExec;                           //контейнер перед окном кнопок
        /// <summary>
        /// Label shown in slTimeExec below a separator line.
        /// </summary>
        public Label lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, null, null, null, null, null);                               //заголовок

        private StackLayout CentralCreateNewForm;
        private Entry edtNewPhone;
        private Label imgDropdown;
        private StackLayout slPaymentEntryContainer; //контейнер для всей формы
        private StandartButtonBottomNext stBottomPanel;               //Нижняя панель кнопок
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        /// <summary>
        /// Text for the archive header: with a null or empty archive collection it gives the
        /// NoArchiveRequests message, otherwise the count is formatted into
        /// YouHaveNArchiveRequests, so 3 archived requests produce that message with 3 filled in.
        /// </summary>
        public string archiveheader_Text
        {
            get
            {
                int archiveallcount = 0;
                if (this_card_smsinfoarchive != null)
                    archiveallcount = this_card_smsinfoarchive.Count;
                if (archiveallcount == 0)
                    return LocalesClass.GetMessage("NoArchiveRequests");
                else
                    return string.Format(LocalesClass.GetMessage("YouHaveNArchiveRequests"), archiveallcount);
            }
        }

        //Constructor Start
        public CardSmsinfoPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // Top panel with a back handler and a main-menu handler; its header text is replaced
            // with the card's formatted header on every control refresh.
            StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("OperationHeader"), OnReturnClicked, null, OnMainMenuClicked, null, null, null);
            // Seven proportional rows used below by row index: 0 navigation panel, 2 count label,
            // 3 to 5 the list, 6 the bottom buttons, and row 1 left empty as a gap.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,5*,63*,4*,4*,12*", "*", null, null, false);

            CentralCurrentDatazone = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background", null, null);
            lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "42", null, null, null, null, null, null);
            // RecycleElement reuses cells as rows scroll, so each cell's content must come from
            // bindings, which the cell template below relies on.
            lstCurrentDatazone = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "300", "ListInto_Background", true);

            // Each cell gets two tap recognizers. The row tap carries the item's _currnum value,
            // later parsed as an index into the settings collection. The cross icon tap carries
            // the whole item through the "." binding, and the delete handler casts it back.
            lstCurrentDatazone.ItemTemplate = new DataTemplate(() =>
            {
                lstCurrentCell cell = new lstCurrentCell();
                TapGestureRecognizer GRViewTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                GRViewTap.Tapped += OnBuCardSMSClicked;
                GRViewTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnum");

                TapGestureRecognizer GRArrowTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                GRArrowTap.Tapped += OnDeleteCurrentItem;
                GRArrowTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                cell.grView.GestureRecognizers.Add(GRViewTap);
                cell.lbArrowDel.GestureRecognizers.Add(GRArrowTap);

                return cell;
            });

            //Обработка кликов
            lstCurrentDatazone.ItemTapped += OnListItemTapped;
            // Selection and tap handlers work together: a tap clears SelectedItem, and the
            // resulting null selection is ignored by OnListItemSelected.
            lstCurrentDatazone.ItemSelected += OnListItemSelected;
            lstCurrentDatazone.Refreshing += OnListRefresh;

            CentralCurrentDatazone.Children.Add(lstCurrentDatazone);

            // Footer of the create form: cancel goes back to the list, exec validates and submits
            // the new number.
            stBottomPanel = new StandartButtonBottomNext("cancel", "*Cancel", OnCreateCancelled, "exec", "*CloseAccountExec", OnCreateNext);
            stBottomPanel.setStylePanel("finish");

            // Two bottom buttons, one opening the create form and one opening the request archive.
            SlBottomButton = new StandartButtonBottom("300", 2, "*AddNewPhone,*ArchiveOfRequests", "\uf0fe,\uf187", OnShevronButton_TopMiddle, OnShevronButton_TopRight, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

            // Contact-book icon next to the phone entry; tapping it opens the contact picker, and
            // the constructor hides it if creating the address book throws.
            imgDropdown = CreatorClass.CreatorLabel(new Label { Text = "\uf500" }, "HSE,VCE,HTS,VTC,FB,LBT", "CentralPanel_Text", "80", "FA.Light.LabelStyle", null, null, null, OnChooseContact, null);
            edtNewPhone = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "", Margin = 0 }, "HFE,VS,HTS", "Numeric", "70", "*NewPhonePlaceholder", null, null, null);

            slPaymentEntryContainer = CreatorClass.CreatorStack(new StackLayout() { Children = {
                CreatorClass.CreatorLabel(new Label(), "VS,HTS,VTC,FB,LBT", "CentralPanel_Text", "46", null, null, "*NewPhoneForSmsInfo", null, null, null),
                CreatorClass.CreatorStack(new StackLayout() { Children = { edtNewPhone, imgDropdown } }, "OH,HFE", null, null, null),
                CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false)
            }}, "HFE", null, null, null);

            // Create form, hidden at start, placed over the same rows as the count label, list and
            // bottom buttons, so DoChangeUI only toggles visibility to swap between the two.
            CentralCreateNewForm = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,
                IsVisible = false,
                Children = {
                    // Отступ
                	CreatorClass.CreatorStack( new StackLayout(){ HeightRequest=10}, "HFE", null, null, null),
                    slPaymentEntryContainer,
                    // Отступ
                    CreatorClass.CreatorStack( new StackLayout(){ HeightRequest=40}, "HFE", null, null, null),
                    CreatorClass.CreatorStack( new StackLayout{ Children =
                    {
                        CreatorClass.CreatorLabel(new Label(),"HFE,HTC", "CentralPanel_Text", "56", null, null, "*Warning_VCardReglamentSms", null, null, null),
                        CreatorClass.CreatorLabel(new Label(){ Margin=new Thickness(0,0,10,0), WidthRequest=30 },"HE,VTS", "ButtonActiveAction_Background", "70", "FA.Light.LabelStyle", null, "\uf05a", null, null, null)
                    }}, "OH,HFE", "ListInto_Background", null, null),
                    stBottomPanel
                }} , "HFE,VFE", "ListInto_Background", null, null);

            //Multiline subitem
            slTimeExec = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Padding = 0, Margin = 0, IsVisible = false, Children = {
               CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1, null, false),
               lblTimeExec
            }}, "HFE,VS", "ListInto_Background", null, null);


            //GRID ASSIGNMENT BLOCK
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            // Row 2 holds the count label, then the list zone spans rows 3 to 5.
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(CentralCurrentDatazone, 0, 3);
                Grid.SetRowSpan(CentralCurrentDatazone, 3);
            StGrMain.Children.Add(SlBottomButton, 0, 6);
            // The create form covers rows 2 to 6 and is added after the list and buttons, so when
            // visible it lies above them.
            StGrMain.Children.Add(CentralCreateNewForm, 0, 2);
                Grid.SetRowSpan(CentralCreateNewForm, 5);
            // Both popup layers span all seven rows and are added last, so in Grid child order
            // they draw above every other view.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
                Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
                Grid.SetRowSpan(SlPopupPage, 7);

            // The empty header stacks above the grid and the result becomes the page content; its
            // binding context is reset in Internal_DoRefreshControls.
            StackLayoutStartDatazone = CreatorClass.CreatorStack(new StackLayout() { Children = { StSlEmptyHaeder, StGrMain } }, "HFE,VFE", "ListInto_Background", null, null);
            Content = StackLayoutStartDatazone;

            // Collections are created empty here so the list and the archive header have objects
            // before any card is loaded.
            this_card_smsinfos = new CardSmsInfoSettingsClass();
            this_card_smsinfoarchive = new CardSmsInfoArchivedRequestsClass();
            DoInitialize();

            //грузим контакты
            try
            {
                // The contacts load is started without waiting; OnChooseContact loads again and
                // awaits it before the picker is shown.
                _addrbook = new LocalContactsClass();

                Task.Run(async () =>
                {
                    await _addrbook.LoadAll();
                });
                imgDropdown.IsVisible = true;
            }
            catch (Exception)
            {
                _addrbook = null;
                imgDropdown.IsVisible = false;
            }

            // Popup views must exist before any handler calls the root page with SlPopupPage and
            // SlPopupShadowPage.
            SetPopupData();
        }
        //Constructor End

        public void SetPopupData()
        {
            // Creates the six overlay views and adds them to the popup layer in this order; the
            // root page's dialog and wait calls receive that layer as the host to show them in.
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

        public void DoInitialize()
        {
        }

        /// <summary>
        /// Setting each binding context to null first and then assigning it again forces bindings
        /// to re-read values even when the object is unchanged. It dereferences this_card, so
        /// callers reach it only after a card is set.
        /// </summary>
        private void Internal_DoRefreshControls()
        {
            CentralCurrentDatazone.BindingContext = null;
            CentralCurrentDatazone.BindingContext = this;
            StackLayoutStartDatazone.BindingContext = null;
            StackLayoutStartDatazone.BindingContext = BindingContext;

            StSlNavigatePanel.SetHeaderText(this_card.cardpageheader_formattedstr);
        }


        /// <summary>
        /// Returning true stops the platform from popping the page itself; the queued
        /// OnReturnClicked removes it instead through the same path as the top-panel back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnReturnClicked(null, null);
            });
            return true;
        }

        /// <summary>
        /// Sets the card, makes it the page's binding context and refreshes the bound controls and
        /// header; touches views, so DoLoad(cardItem) queues it on the main thread.
        /// </summary>
        public void BindToItem(CardItemClass cardItem)
        {
            this_card = cardItem;
            BindingContext = cardItem;
            Internal_DoRefreshControls();
        }

        /// <summary>
        /// Hides and empties the list on the main thread, loads the card's settings synchronously,
        /// then queues a second block that rebinds, scrolls to the first item and shows the list. A
        /// load error is stored in App.errorheader and App.errortext rather than thrown; the list
        /// is still shown with whatever the collection holds.
        /// </summary>
        public void DoLoad_Current()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lstCurrentDatazone.IsVisible = false;
                lstCurrentDatazone.ItemsSource = null;
            });
            if (this_card == null)
                return;

            this_card_smsinfos.Load(true, this_card.id);

            if (this_card_smsinfos.errorText != "")
            {
                App.errorheader = Title;
                App.errortext = this_card_smsinfos.errorText;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Internal_DoRefreshControls();

                lstCurrentDatazone.ItemsSource = this_card_smsinfos;
                // ScrollTo needs an existing item, so an empty collection skips it.
                if (this_card_smsinfos.Count > 0)
                    lstCurrentDatazone.ScrollTo(this_card_smsinfos[0], ScrollToPosition.Start, false);
                lblCountPayment.Text = LocalesClass.GetMessage("CurrentSettings");

                lstCurrentDatazone.IsVisible = true;
            });

        }

        /// <summary>
        /// Clears selection, pending delete and both request ids before any reload, so stale values
        /// from an earlier action cannot be reused. It reloads only while the list zone is visible;
        /// with the create form showing, it only resets state.
        /// </summary>
        public void DoLoad()
        {
            smsinfoItemSelected = null;
            smsinfoItemToDelete = null;
            requestDeleteId = "";
            requestCreateId = "";

            if (this_card == null)
                return;
            if (CentralCurrentDatazone.IsVisible)
                DoLoad_Current();
        }

        /// <summary>
        /// this_card is assigned immediately so the following DoLoad() sees it, while the view
        /// binding is queued to the main thread. With a null argument this only reloads the current
        /// card.
        /// </summary>
        public void DoLoad(CardItemClass cardItem = null)
        {
            if (cardItem != null)
            {
                this_card = cardItem;
                Device.BeginInvokeOnMainThread(() =>
                {
                    BindToItem(cardItem);
                });
            }
            // Resolves to the parameterless overload, which is an exact match without using a
            // default argument.
            DoLoad();
        }

        /// <summary>
        /// Runs inside the wait popup after the user confirms. Both headers are set up front so
        /// whichever message the popup shows carries the delete title. A non-empty request id means
        /// the server accepted the request; the item is then removed locally, the return to the
        /// list is queued, and the settings are reloaded. With an empty id nothing else changes
        /// here.
        /// </summary>
        public void DoDeleteCurrentSmsinfo()
        {
            if (this_card == null)
                return;
            if (smsinfoItemToDelete == null)
                return;
            App.successheader = LocalesClass.GetMessage("HdrCardSmsinfoDelete");
            App.errorheader = LocalesClass.GetMessage("HdrCardSmsinfoDelete");
            requestCreateId = "";
            smsinfoItemToDelete.RequestDeletion(out requestDeleteId, out vNotSms);

            if (requestDeleteId != "")
            {
                this_card_smsinfos.Remove(smsinfoItemToDelete);
                smsinfoItemToDelete = null;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Runs on the UI thread before the reload below shows its results.
                    // Clearing here keeps the state empty.
                    requestDeleteId = "";
                    smsinfoItemSelected = null;
                    App.successtext = LocalesClass.GetMessage("MsgOperationSuccessful");
                    Internal_DoRefreshControls();
                    DoChangeUI(c_ChangeUI_CurrentInform);
                });
                DoLoad_Current();
            }
        }
        /// <summary>
        /// Trims the entered number, writes the trimmed text back to the entry on the main thread,
        /// validates it, and only then sends the creation request. On success the extra
        /// Warning_SmsinfoCreate text is appended to the success message, the list view is restored
        /// and the settings are reloaded.
        /// </summary>
        public void DoCreateNewSmsinfo()
        {
            if (this_card == null)
                return;
            App.successheader = LocalesClass.GetMessage("HdrCardSmsinfoCreate");
            App.errorheader = LocalesClass.GetMessage("HdrCardSmsinfoCreate");
            requestDeleteId = "";
            smsinfoItemToDelete = null;

            string tmpNewPhoneNumber = edtNewPhone.Text.Trim();
            if (tmpNewPhoneNumber != edtNewPhone.Text)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    edtNewPhone.Text = tmpNewPhoneNumber;
                });
            }

            // Accepts exactly ten digits starting with 0: "0501234567" matches, while "501234567",
            // "+0501234567" or an eleven-digit number fail and set MsgErr_BadPhone without sending
            // anything.
            Regex pattern = new Regex(@"^0\d{9}$");

            if (!pattern.IsMatch(tmpNewPhoneNumber))
            {
                App.errortext = LocalesClass.GetMessage("MsgErr_BadPhone");
                return;
            }

            requestCreateId = "";
            // RequestCreation fills requestCreateId; an empty result leaves the form open with the
            // entered number.
            this_card_smsinfos.RequestCreation(tmpNewPhoneNumber, out requestCreateId, out vNotSms);

            if (requestCreateId != "")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    requestCreateId = "";
                    smsinfoItemSelected = null;
                    App.successtext = LocalesClass.GetMessage("MsgOperationSuccessful")+"\n\n"+ LocalesClass.GetMessage("Warning_SmsinfoCreate"); 
                    Internal_DoRefreshControls();
                    DoChangeUI(c_ChangeUI_CurrentInform);
                });
                DoLoad_Current();
            }
        }


        private void Internal_HideCentralZones()
        {
            CentralCurrentDatazone.IsVisible = false;
            CentralCreateNewForm.IsVisible = false;
        }

        /// <summary>
        /// Selectors for DoChangeUI: 0 shows the list zone, 100 the create form.
        /// </summary>
        private const byte c_ChangeUI_CurrentInform = 0;
        private const byte c_ChangeUI_CreateNewForm = 100;

        /// <summary>
        /// Hides both zones first so at most one is visible; a value matching neither constant
        /// leaves both hidden.
        /// </summary>
        private void DoChangeUI(byte changeUI)
        {
            Internal_HideCentralZones();
            switch (changeUI)
            {
                case c_ChangeUI_CurrentInform:
                    CentralCurrentDatazone.IsVisible = true;
                    break;
                case c_ChangeUI_CreateNewForm:
                    CentralCreateNewForm.IsVisible = true;
                    break;
            }
        }
        /// <summary>
        /// Moves the mark to the chosen item: all marks are reset, the chosen one is marked, and
        /// ItemsSource is detached and reattached around that so the recycled cells redraw with the
        /// new mark. It also drops any pending delete target.
        /// </summary>
        public void DoActivateListItem()
        {
            if (smsinfoItemSelected != null)
            {
                var temp = smsinfoItemSelected;
                smsinfoItemSelected = null;
                smsinfoItemToDelete = null;
                lstCurrentDatazone.ItemsSource = null;
                this_card_smsinfos.ResetAllMarked();
                temp.Mark();
                lstCurrentDatazone.ItemsSource = this_card_smsinfos;
            }
        }

        private async void OnActionCurrent(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            DoChangeUI(c_ChangeUI_CurrentInform);

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        private async void OnActionCreate(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            DoChangeUI(c_ChangeUI_CreateNewForm);

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// The sender is the cross label, whose first recognizer carries the bound item as
        /// CommandParameter. The flag is released once the confirmation dialog is shown, not when
        /// the user answers; the delete itself runs from the callback.
        /// </summary>
        private async void OnDeleteCurrentItem(object sender, EventArgs args)
        {
            if (isActive) return;
            isActive = true;

            smsinfoItemToDelete = (CardSmsInfoSettingClass)((TapGestureRecognizer)((Label)sender).GestureRecognizers[0]).CommandParameter;
            App.RootPg.showAppMessage2(2, smsinfoItemToDelete.name, LocalesClass.GetMessage("HdrCardSmsinfoDelete") + "?", LocalesClass.GetMessage("Delete"), LocalesClass.GetMessage("Cancel"), OnDeleteCurrentItem_Callback, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// Called by the confirmation dialog when the user picks Delete; smsinfoItemToDelete still
        /// holds the item set by OnDeleteCurrentItem.
        /// </summary>
        public async void OnDeleteCurrentItem_Callback()
        {
            // The delete runs inside the wait popup. ReturnToLoginPageIfSessionEnded is called after every
            // server operation here, and after the refresh and create flows as well.
            await App.RootPg.showWaitAsync2(DoDeleteCurrentSmsinfo, null, null, SlPopupPage, SlPopupShadowPage);
            await App.RootPg.ReturnToLoginPageIfSessionEnded();            
        }

        /// <summary>
        /// Unfocus is wrapped so that an exception from it cannot stop the return to the list.
        /// </summary>
        private async void OnCreateCancelled(object sender, EventArgs args)
        {
            if (isActive) return;
            isActive = true;
            try
            {
                edtNewPhone.Unfocus();
            }
            catch { }
            DoChangeUI(c_ChangeUI_CurrentInform);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// Validation, the request and the reload all run inside DoCreateNewSmsinfo under the wait
        /// popup; the session check comes after the busy flag is cleared.
        /// </summary>
        private async void OnCreateNext(object sender, EventArgs args)
        {
            if (isActive) return;
            isActive = true;
            try
            {
                edtNewPhone.Unfocus();
            }
            catch { }

            await App.RootPg.showWaitAsync2(DoCreateNewSmsinfo, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void OnShevronButton_TopLeft(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            DoChangeUI(c_ChangeUI_CurrentInform);
            await App.RootPg.showWaitAsync2(DoLoad, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Only swaps to the create form; the entry keeps whatever text it had from an earlier
        /// attempt.
        /// </summary>
        private async void OnShevronButton_TopMiddle(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            DoChangeUI(c_ChangeUI_CreateNewForm);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// Prepares a request page for the "sms" type and loads its data inside this page's wait
        /// popup before deciding whether to navigate.
        /// </summary>
        private async void OnShevronButton_TopRight(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            RequestPage pageWRequest = new RequestPage();
            pageWRequest.SetTypeRequest("sms");
            await App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, SlPopupPage, SlPopupShadowPage);

            // The flag is cleared before navigation. The archive page opens only when loading left
            // App.errortext empty; otherwise it goes to ReturnToLoginPageIfSessionEnded.
            isActive = false;
            if (App.errortext != "")
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else
                await Navigation.PushAsync(pageWRequest);
        }
        /// <summary>
        /// Returns before touching the busy flag when the constructor could not create the address
        /// book. Awaiting LoadAll here makes sure the contacts are loaded before the picker opens,
        /// whatever state the constructor's unawaited load reached.
        /// </summary>
        private async void OnChooseContact(object sender, EventArgs args)
        {
            if (_addrbook == null) { return; }
            if (isActive) return;
            isActive = true;
            await _addrbook.LoadAll();

            // Opens the search dialog over this page's popup layer with the current entry text as
            // the starting value; the chosen index is read back in OnChooseContact_Callback.
            App.RootPg.showSprItemViewDialog("0", _addrbook, OnChooseContact_Callback,
            LocalesClass.GetMessage("FindAndChooseContact"), edtNewPhone.Text,
            null, null, SlPopupPage,
            SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;

        }
        /// <summary>
        /// A negative DialogModalItemIndex means nothing was chosen and clears the entry; otherwise
        /// the contact's id becomes the phone text, which must still pass the ten-digit check when
        /// submitted.
        /// </summary>
        public void OnChooseContact_Callback()
        {
            if (App.RootPg.DialogModalItemIndex < 0)
            {
                edtNewPhone.Text = "";
                return;
            }
            SprItemClass itemChoosen = _addrbook[App.RootPg.DialogModalItemIndex];
            edtNewPhone.Text = itemChoosen.id;
        }

        private async void OnPendingDevelopment(object sender, EventArgs e)
        {
            await DisplayAlert("DEBUG", "Development pending action", "Dismiss");
        }

        /// <summary>
        /// Clearing the selection right after a tap keeps a row from staying highlighted; the
        /// selection change this causes arrives with a null item.
        /// </summary>
        private void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        private bool isActive;
        private async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isActive) return;
            // Ignores the null selection produced when the handlers clear SelectedItem.
            if (e.SelectedItem == null) return;
            isActive = true;
            // Picks the item only while the list zone is visible; otherwise DoActivateListItem has
            // nothing to do.
            if (CentralCurrentDatazone.IsVisible)
                smsinfoItemSelected = (CardSmsInfoSettingClass)e.SelectedItem;

            DoActivateListItem();
            ((ListView)sender).SelectedItem = null;
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// The sender is the row's grid, and its first recognizer carries _currnum as
        /// CommandParameter. A value that does not parse as an int releases the flag and returns. A
        /// parsed value is used directly as an index into the settings collection.
        /// </summary>
        public async void OnBuCardSMSClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            int num;
            if (!(int.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter.ToString(), out num)))
            {
                isActive = false;
                return;
            }
            if (CentralCurrentDatazone.IsVisible)
                smsinfoItemSelected = this_card_smsinfos[num];

            DoActivateListItem();
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// While another action holds the flag, the pull-to-refresh spinner is stopped at once so
        /// it does not keep spinning. Otherwise the list is detached, reloaded in the wait popup
        /// and the spinner stopped afterwards.
        /// </summary>
        public async void OnListRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                ((ListView)sender).IsRefreshing = false;
                return;
            }
            isActive = true;
            lstCurrentDatazone.ItemsSource = null;
            await App.RootPg.showWaitAsync2(DoLoad, null, null, SlPopupPage, SlPopupShadowPage);
            ((ListView)sender).IsRefreshing = false;
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// The flag is set and not cleared here; the page is removed from the navigation stack.
        /// </summary>
        public void OnReturnClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            Navigation.RemovePage(this);
        }
        /// <summary>
        /// Opening the menu popup is synchronous, so the flag is released in the same call.
        /// </summary>
        public void OnMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;

        }


        double initialX = 0;
        double finalX = 0;
        private void OnSwipeRightToLeft(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = 0;
                finalX = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0)
                {
                    initialX = e.TotalX;
                }
                else
                {
                    finalX = e.TotalX;
                }
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                initialX = 0;
                finalX = 0;
            }

            isActive = false;
        }

        /// <summary>
        /// Row layout: the first definition string gives the rows and the second the columns, as in
        /// the main grid, whose seven entries match its row indices 0 to 6. A background stack
        /// spans the first three rows and all five columns, and the id and name labels sit in
        /// column 1, rows 1 and 2. The cross icon fills the 30-unit column 0 across both text rows.
        /// </summary>
        public class lstCurrentCell : ViewCell
        {
            public Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                                   "5,25*,75*,5",
                                   "30,99*,5,1*,5", null, null, false);

            StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
            /// <summary>
            /// Both text labels bind to formatted properties of the row item, so their content
            /// follows the binding context the list assigns to the recycled cell.
            /// </summary>
            public Label lbIdPlat = CreatorClass.CreatorLabel(new Label(), "HSE,VCE,HTS,VTC,FB,LBT", "CentralPanel_Text", "36", null, "id_formattedstr", null, null, null, null);
            public Label lbNamePlat = CreatorClass.CreatorLabel(new Label(), "HSE,VCE,HTS,VTC,LBW", "CentralPanel_Text", "50", null, "name_formattedstr", null, null, null, null);
            public Label lbArrowDel = CreatorClass.CreatorLabel(new Label { Text = "\uf00d" }, "VFE,HFE,VTC,HTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle", null, null, null, null, null);
            public lstCurrentCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 3);
                Grid.SetColumnSpan(slView, 5);

                grView.Children.Add(lbIdPlat, 1, 1);
                grView.Children.Add(lbNamePlat, 1, 2);
                grView.Children.Add(lbArrowDel, 0, 1);
                Grid.SetRowSpan(lbArrowDel, 2);
                View = grView;
            }

        }
    }
}
