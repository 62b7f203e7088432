/*
 * Shows a menu of ways to output one server-side document: as formatted text, an image, a PDF link
 * or an email, depending on which substrings the style string passed to the constructor contains.
 * A tap, swipe or list selection leads to DoLoadData, which stores the chosen action in
 * printAction and dispatches on it. Every server path goes through Internal_RequestPreparePdf,
 * which uses printStyle to pick a controller and method, posts a form, and returns a file name;
 * the image and PDF paths then build download addresses from that name. Callers must fill the
 * card, account, operation, id and date fields through the Set methods before an action runs,
 * because the request builder reads them. The shared isActive flag keeps handlers from
 * overlapping, and results reach the UI through App.RootPg.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Newtonsoft.Json.Linq;

using Cards.Data;
using Cards.Utils;
using DalroNo;
using CardItemClass = Cards.Data.CardItemClass;
using OperationItemClass = DalroNo.OperationItemClass;

namespace ValsaTo
{
	public class PrintPDF : ContentPage
	{
		/// <summary>
		/// Guard shared by every handler on the page: a handler returns at once while it is true.
		/// OnButRetClicked leaves it true after removing the page, so no later handler runs on a
		/// closing page.
		/// </summary>
		public bool isActive = false;

        private WaitPageView WpView;
        private WaitPageView WpViewAfter;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;

        private MainMenuView MenuView;

        /// <summary>
        /// Aliases of SlPopupPage and SlPopupShadowPage, assigned in SetPopupData; the message
        /// calls after a request pass these rather than the private fields.
        /// </summary>
        public StackLayout SlPopExt, SlShadExt;

        /// <summary>
        /// Rows of the action menu, rebuilt by DoSwitchToMenu and bound to lstDataItem at the end
        /// of the constructor.
        /// </summary>
        public ObservableCollection<MainMenuItemClass> menuItemCollection = new ObservableCollection<MainMenuItemClass>();

        /// <summary>
        /// Inputs read by Internal_RequestPreparePdf and the text formatters; set through
        /// SetCardItem, SetAccountItem and SetOperItem before an action is chosen.
        /// </summary>
        public CardItemClass        this_card    = null;
        public AccountItemClass     this_account = null;
        public OperationItemClass   this_operation = null;

        /// <summary>
        /// IdentId is the main record id for most styles; IdentId2 is sent only by the statement
        /// style, as account[id].
        /// </summary>
        public string IdentId = null;
        public string IdentId2 = null;

        /// <summary>
        /// Style string given to the constructor; DoSwitchToMenu, Internal_RequestPreparePdf and
        /// GetPrintErrorMessage all test it by substring, so it must not be null.
        /// </summary>
        public string printStyle;

        /// <summary>
        /// Image produced by Internal_imagesource, handed to the viewer page with ImgByteData,
        /// which holds the same bytes.
        /// </summary>
        public ImageSource imgDoc         = null;

        /// <summary>
        /// Last action chosen ("text", "photo", "pdf" or "mail"); only the value "mail" changes the
        /// request Internal_RequestPreparePdf builds. emailFileDoc holds the cleaned address sent
        /// as emailrec.
        /// </summary>
        public string printAction;
        public string emailFileDoc = "";

        /// <summary>
        /// Period bounds sent as d1/d2 for the registry style and as date[first]/date[last] for the
        /// statement style; set by SetReeData.
        /// </summary>
        public string dateStart = null;
        public string dateFinish = null;

        public byte[] ImgByteData = null;
 
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel = null;

        /// <summary>
        /// Main page grid with seven proportional rows: navigation in row 0, the menu list in row
        /// 3, and the email panel and popups spanning several rows.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "AllSpace_Background", "10*,2*,5*,63*,1*,10*,3*", "*", null, null, false);

        /// <summary>
        /// Container for the menu list, placed in row 3 of StGrMain.
        /// </summary>
        private StackLayout StackLayoutData = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Background")),
            Padding = new Thickness(10, 0, 10, 0),
        };

        private ListView lstDataItem = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "160");

        /// <summary>
        /// Email entry and the panel around it; the panel starts hidden and is shown only by the
        /// "mail" action.
        /// </summary>
        private Entry entEmailSend;
        private StackLayout slEmailSend;

        /// <summary>
        /// Overlays added to every row of StGrMain: the wait overlay shows during requests, and the
        /// popup and shadow layers hold the message views.
        /// </summary>
        private StandartMainPageSlPopWait SlPopupWaitPage = new StandartMainPageSlPopWait();
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();

        /// <summary>
        /// Row template for the menu: a seven-column grid with a full-width background stack and
        /// the icon, title and arrow labels in the odd columns.
        /// </summary>
        public class lstDataCell : ViewCell
		{
			/// <summary>
			/// The star columns 1, 3 and 5 receive the icon, text and arrow; the fixed columns
			/// between them act as gutters.
			/// </summary>
			private Grid grView = CreatorClass.CreatorGrid(new Grid(), "CentralPanel_Background", "*", "20,15*,20,70*,20,15*,20");

            /// <summary>
            /// Spans all seven columns as a background; the constructor gives it only the swipe
            /// recognizers, not the tap one.
            /// </summary>
            public StandartListStack slView = new StandartListStack { BackgroundColor = Color.Transparent };

			/// <summary>
			/// The icon and text labels take their content from the item's icon and title
			/// properties by binding.
			/// </summary>
			public Label lbMenuIcon = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC", "CentralPanel_TextAdd", "80", "FA.Light.LabelStyle", "icon");
			public Label lbMenuText = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,VTC,HTS", "CentralPanel_Text", "60", tbBProp:"title");

			public Label lbMenuArrow = CreatorClass.CreatorLabel(new Label { Text = "\uF054" }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "48", "FA.Light.LabelStyle");


			/// <summary>
			/// Assembles the row: the background stack goes in first so the three labels, added
			/// after it in the same row, are drawn above it.
			/// </summary>
			public lstDataCell()
			{
				grView.Children.Add(slView, 0, 0); Grid.SetColumnSpan(slView, 7);

				grView.Children.Add(lbMenuIcon, 1, 0);
                grView.Children.Add(lbMenuText, 3, 0);
                grView.Children.Add(lbMenuArrow, 5, 0);

				View = grView;
			}
		}

 		/// <summary>
 		/// Builds the layout, wires gestures and list events, creates the popups, then fills and
 		/// binds the menu; printStyle must be set before DoSwitchToMenu runs because the menu is
 		/// derived from it.
 		/// </summary>
 		public PrintPDF(string prStyle)
 		{
			NavigationPage.SetHasNavigationBar(this, false);

            printStyle = prStyle;
		    Content = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("AllSpace_Background")),
				Children =
				{
					StSlEmptyHaeder,
                    StGrMain,				
				}
			};

            // Each row gets one tap recognizer that opens the item's action, and two swipe
            // recognizers (right and left) that both act as the back button.
            lstDataItem.ItemTemplate = new DataTemplate(() =>
            {
                lstDataCell cn = new lstDataCell();

                TapGestureRecognizer tgr = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                };

                tgr.Tapped += OnButMainMenuClicked;
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "todo");

                SwipeGestureRecognizer sgrm = new SwipeGestureRecognizer
				{
					Direction = SwipeDirection.Right,
				};
                sgrm.Swiped += OnButRetClicked;

                SwipeGestureRecognizer sgrr = new SwipeGestureRecognizer
				{
					Direction = SwipeDirection.Left
				};
				sgrr.Swiped += OnButRetClicked;

				// The same recognizer instances are shared by the three labels, so a tap anywhere
				// on icon, text or arrow opens the same action.
				cn.lbMenuIcon.GestureRecognizers.Add(tgr);
				cn.lbMenuIcon.GestureRecognizers.Add(sgrm);
				cn.lbMenuIcon.GestureRecognizers.Add(sgrr);

				cn.lbMenuText.GestureRecognizers.Add(tgr);
				cn.lbMenuText.GestureRecognizers.Add(sgrm);
				cn.lbMenuText.GestureRecognizers.Add(sgrr);

				cn.lbMenuArrow.GestureRecognizers.Add(tgr);
				cn.lbMenuArrow.GestureRecognizers.Add(sgrm);
				cn.lbMenuArrow.GestureRecognizers.Add(sgrr);

				// The background stack receives only the swipes, so a tap there is not handled by
				// tgr.
				cn.slView.GestureRecognizers.Add(sgrm);
				cn.slView.GestureRecognizers.Add(sgrr);

				return cn;
			});

            // ItemTapped clears the selection so the same row can be picked again; ItemSelected is
            // a second route to the same action as the tap recognizer.
            lstDataItem.ItemTapped += OnItemTapped;
            lstDataItem.ItemSelected += OnItemSelected;

            StackLayoutData.Children.Add(lstDataItem);

                        // Both finishing the entry and pressing the confirm button call
                        // OnSendToEmail; isActive keeps the two from sending twice.
                        entEmailSend = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry { Text = "" }, "HFE", "Default", "70", "*RekvizGetMail", ev: new EventHandler(OnSendToEmail));

            // Hidden email panel: entry, underline, spacer and a confirm button; it becomes
            // visible when the "mail" action runs and covers rows 1 to 6.
            slEmailSend = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = 0, Margin = 20, Spacing = 0, IsVisible = false,
                Children =
                {
                    entEmailSend,
                    CreatorClass.CreatorEntryLine(new BoxView()),
                    new StackLayout { HeightRequest = 20 },
                    CreatorClass.CreatorStack(new StackLayout
                    {
                         Margin = new Thickness(20, 0, 20, 0), Padding = 20, Spacing = 0,
                         Children =
                         {
                             new StandartActiveButton("sayYes", "80", OnSendToEmail)
                         }
                    })
                }
            }, "HFE,VFE", "CentralPanel_Background");
            // Navigation Row = 0

            StSlNavigatePanel = new StandartNavigateTopPanel("SelectItemSpr", OnButRetClicked, null, null, "false");

            // The navigation panel goes in row 0, the menu list in row 3, and the email panel
            // spans rows 1 to 6 so it covers the list while visible.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            // Navigation Row = 3

            StGrMain.Children.Add(StackLayoutData, 0, 3);

            // Navigation Row = 1

            StGrMain.Children.Add(slEmailSend, 0, 1); Grid.SetRowSpan(slEmailSend, 6);

            // Navigation dynamic

            StGrMain.Children.Add(SlPopupShadowPage, 0, 0); Grid.SetRowSpan(SlPopupShadowPage, 7);
            // The overlays are added after the content and span all seven rows, so they are drawn
            // on top of everything when made visible.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0); Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0); Grid.SetRowSpan(SlPopupPage, 7);
            // Popups are created before the menu is filled, so SlPopExt and SlShadExt are set
            // before any handler can use them.
            SetPopupData();
            DoSwitchToMenu();

            lstDataItem.ItemsSource = menuItemCollection;
        }

        /// <summary>
        /// Creates the popup views once: five go into the popup layer and a second wait view into
        /// the wait layer, then the public aliases are pointed at the popup and shadow layers.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupWaitPage.Children.Add(WpViewAfter);

            SlPopExt = SlPopupPage; SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// Validates the typed address, asks the server to email the document, and reports the
        /// result; on success it stores the address and closes the page after the message.
        /// </summary>
        private async void OnSendToEmail(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;


            // A null Text makes Replace throw, and the catch turns that into an empty address, so
            // the check below also covers an empty entry.
            try { emailFileDoc = ""; emailFileDoc = entEmailSend.Text.Replace("\n", "").Replace("\r", "").Trim(); } catch { emailFileDoc = ""; }

            if ((emailFileDoc == "") || (emailFileDoc == null) || (emailFileDoc.IndexOf("@") <= 2) || (emailFileDoc.Length < 5))
            {
                App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("RekvizErrorMail"), DalroNo.LocalesClass.GetMessage("ERROR"), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }

            // The short delay lets the wait overlay appear before the request, which runs
            // synchronously inside Internal_info_emailfile.
            SlPopupWaitPage.IsVisible = true;
            await Task.Delay(100);

            string sth = Internal_info_emailfile();
            

            SlPopupWaitPage.IsVisible = false;

            // Internal_RequestPreparePdf records OK or ERROR on App.RootPg; this check reads that
            // recorded result.
            if (App.RootPg.GetRequestResult() != "OK")
            {
                App.RootPg.showAppMessage2(1, GetPrintErrorMessage(App.errortext), App.errorheader, DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopExt, SlShadExt);
            }
            else
            {
                // The address is saved only after a successful send; a failure while saving is
                // ignored so it cannot hide the success message.
                try { await CommUtilsClass.SkSaveCredentialEmail(emailFileDoc); } catch { }
                // FinishPrint is passed as the callback, so the page is removed once the success
                // message is confirmed.
                App.RootPg.showAppMessage2(0, Cards.LocalesClass.GetMessage("MsgOperationSuccessful"), Cards.LocalesClass.GetMessage("RekvizSendMail"), DalroNo.LocalesClass.GetMessage("OK"), "", FinishPrint, SlPopExt, SlShadExt);
            }

            isActive = false;
        }

        /// <summary>
        /// Removes this page from the navigation stack without popping, which works even when it is
        /// not the top page.
        /// </summary>
        private void FinishPrint() { this.Navigation.RemovePage(this); }

		/// <summary>
		/// Returning true consumes the hardware back button; the same three-step back logic as the
		/// navigation panel runs on the main thread.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
            Device.BeginInvokeOnMainThread(() =>
			{
                OnButRetClicked(null, null);
			});

			return true;
		}

		/// <summary>
		/// Back works in steps: the first call closes an open popup, the next hides the email
		/// panel, and only then is the page removed.
		/// </summary>
		public void OnButRetClicked(object sender, EventArgs e)
		{
            if (isActive) { return; }

            if (SlPopupPage.IsVisible) 
            { 
                isActive = true; 
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false; 
                return;
            }

            if (slEmailSend.IsVisible)
            {
                slEmailSend.IsVisible = false;
                return;
            }

            // isActive stays true after the page is removed, so no queued handler can run on a
            // closing page.
            isActive = true;

            this.Navigation.RemovePage(this);
		}

        /// <summary>
        /// Opens the main-menu popup through the root page, guarded by isActive.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        /// <summary>
        /// Tap handler for a menu row: reads the action from the recognizer's bound parameter and
        /// starts DoLoadData without awaiting it, so the guard covers only the start of the load
        /// and the optional delay after it.
        /// </summary>
        public async void OnButMainMenuClicked(object sender, EventArgs e)
		{
            if (isActive) { return; }
            isActive = true;

		    DoLoadData(CommUtilsClass.GetCommandParameter(sender));

            if (App.RootPg.IsWaitAfterPush) { await Task.Delay(ConfigClass.waitAfterPush); }

            isActive = false;
        }

		/// <summary>
		/// Clearing the selection lets the same row be selected again; the change fires
		/// OnItemSelected with a null item, which does nothing.
		/// </summary>
		void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}

		/// <summary>
		/// Runs the selected row's action; clearing SelectedItem inside raises this event again,
		/// but that nested call returns at once because isActive is already true.
		/// </summary>
		async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
            if (isActive) { return; }

            MainMenuItemClass item = e.SelectedItem as MainMenuItemClass;
            isActive = true;

			if (item != null)
			{
				GC.Collect();
                lstDataItem.SelectedItem = null;

                DoLoadData(item.todo);

                if (App.RootPg.IsWaitAfterPush) { await Task.Delay(ConfigClass.waitAfterPush); }
			}
            isActive = false;
        }

        /// <summary>
        /// Setters that store the inputs Internal_RequestPreparePdf reads; they must run before an
        /// action is chosen.
        /// </summary>
        public void SetCardItem(CardItemClass it) {
            this_card = it;
        }

        public void SetAccountItem(AccountItemClass it)
        {
            this_account = it;
        }

        public void SetOperItem(OperationItemClass it)
        {
            this_operation = it;
        }

        public void SetIdItem(string vId)
        {
            IdentId = vId;
        }

        /// <summary>
        /// Sets the id, date range and optional account id used by the registry and statement
        /// styles; vIdAccount becomes IdentId2 and is sent as account[id].
        /// </summary>
        public void SetReeData(string vId, string vdateStart, string vDateFinish, string vIdAccount = null)
        {
            IdentId = vId; 
            IdentId2 = vIdAccount;
            dateStart = vdateStart; 
            dateFinish = vDateFinish;
        }

        /// <summary>
        /// Rebuilds the menu with one row per keyword found in printStyle, always in the order
        /// text, photo, pdf, mail. For example "photopdfmailDepositAgreement" gives photo, pdf and
        /// mail, while "phototextpdfmailOperationData" also gives text.
        /// </summary>
        public void DoSwitchToMenu()
        {
            menuItemCollection.Clear();

            if (printStyle.IndexOf("text") >= 0) { menuItemCollection.Add(new MainMenuItemClass { _currnumber = 0, todo = "text", icon = "\uF15C", title = Cards.LocalesClass.GetMessage("RekvizText"), subtitle = LocalesClass.GetMessage("RekvizText") }); }

            if (printStyle.IndexOf("photo") >= 0) { menuItemCollection.Add(new MainMenuItemClass { _currnumber = 1, todo = "photo", icon = "\uF030", title = Cards.LocalesClass.GetMessage("RekvizImage"), subtitle = LocalesClass.GetMessage("RekvizImage") }); }

            if (printStyle.IndexOf("pdf") >= 0) { menuItemCollection.Add(new MainMenuItemClass { _currnumber = 2, todo = "pdf", icon = "\uF1C1", title = Cards.LocalesClass.GetMessage("RekvizDownloadPdf"), subtitle = Cards.LocalesClass.GetMessage("RekvizDownloadPdf") }); }

            if (printStyle.IndexOf("mail") >= 0) { menuItemCollection.Add(new MainMenuItemClass { _currnumber = 3, todo = "mail", icon = "\uF0E0", title = Cards.LocalesClass.GetMessage("RekvizSendMail"), subtitle = LocalesClass.GetMessage("RekvizSendMail") }); }
        }

        /// <summary>
        /// Picks a request from the first printStyle substring that matches, posts it, and returns
        /// the document name from the reply's "name" field, or "" when required input is missing or
        /// the server reports an error. When printAction is "mail", each variant uses its send
        /// method and adds emailrec and typespr "0".
        /// </summary>
        private string Internal_RequestPreparePdf(CardItemClass cardItem = null, AccountItemClass accountItem = null, OperationItemClass operItem = null, string IdentId = null)
		{
            FormUrlEncodedContent content = null;

            // The checks run in a fixed order and only the first match applies; a longer style
            // must come before any style that is its prefix, as the SpravAgreementTemplate check
            // does before SpravAgreement.
            if (printStyle.IndexOf("photopdfmailAccountRekvizit") >= 0)
            {
                if (accountItem == null) { return ""; }

                if (printAction == "mail") { content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                        new KeyValuePair<string, string>("appdata[method]", "printAccountSendSprData"),
                        new KeyValuePair<string, string>("accountid", accountItem.id),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                        new KeyValuePair<string, string>("appdata[method]", "printAccountSprData"),
                        new KeyValuePair<string, string>("accountid", accountItem.id),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailAccCardRekvizit") >= 0)
            {
                // For this style the card id goes in the accountid field with a leading "*"; card
                // id "123" is sent as "*123".
                if (cardItem == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                        new KeyValuePair<string, string>("appdata[method]", "printAccountSendSprData"),
                        new KeyValuePair<string, string>("accountid", "*" + cardItem.id),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                        new KeyValuePair<string, string>("appdata[method]", "printAccountSprData"),
                        new KeyValuePair<string, string>("accountid", "*" + cardItem.id),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailAccountSpravkaClose") >= 0)
            {
                if (accountItem == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendAccountCloseAgreement"),
                        new KeyValuePair<string, string>("accountid", accountItem.id),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                        new KeyValuePair<string, string>("appdata[method]", "printAccountCloseAgreement"),
                        new KeyValuePair<string, string>("accountid", accountItem.id),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailCardOverdraft") >= 0)
            {
                // Overdraft agreements are addressed by a record id when IdentId is set, with
                // cardid empty; otherwise the card's id is sent as cardid with an empty recordid,
                // and a missing card ends the request.
                String cardId = "";
                String IdComposite = "";

                if (IdentId != null) { IdComposite = IdentId; }
                else
                {
                    if (cardItem == null) { return ""; }
                    cardId = cardItem.id;
                }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendCreditLimitAgreement"),
                        new KeyValuePair<string, string>("cardid", cardId),
                        new KeyValuePair<string, string>("recordid", IdComposite),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                        new KeyValuePair<string, string>("appdata[method]", "printCreditLimitAgreement"),
                        new KeyValuePair<string, string>("recordid", IdComposite),
                        new KeyValuePair<string, string>("cardid", cardId),
                });
                }
            }
            else if (printStyle.IndexOf("photopdfmailCardOpen") >= 0)
			{
				if (cardItem == null) {  return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendCardVirtualAgreement"),
                        new KeyValuePair<string, string>("cardid", cardItem.id),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                        new KeyValuePair<string, string>("appdata[method]", "printCardVirtualAgreement"),
                        new KeyValuePair<string, string>("cardid", cardItem.id),
                    });
                }
			}
            else if (printStyle.IndexOf("photopdfmailCardAgreementClose") >= 0)
            {
                if (cardItem == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendAccountCloseAgreement"),
                        new KeyValuePair<string, string>("cardid", cardItem.id),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                        new KeyValuePair<string, string>("appdata[method]", "printAccountCloseAgreement"),
                        new KeyValuePair<string, string>("cardid", cardItem.id),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailDepositAgreement") >= 0)
            {
                if (IdentId == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendContractDocDeposit"),
                        new KeyValuePair<string, string>("depoid", IdentId),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"),
                        new KeyValuePair<string, string>("appdata[method]", "printContractDocDeposit"),
                        new KeyValuePair<string, string>("depoid", IdentId),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailOperationRee") >= 0)
            {
                // The registry request always sends one id (count "1", id[0]) together with the d1
                // and d2 date bounds.
                if (IdentId == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendRegistryData"),
                        new KeyValuePair<string, string>("cmd", "registry"),
                        new KeyValuePair<string, string>("d1", dateStart),
                        new KeyValuePair<string, string>("d2", dateFinish),
                        new KeyValuePair<string, string>("count", "1"),
                        new KeyValuePair<string, string>("id[0]", IdentId),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                        new KeyValuePair<string, string>("appdata[method]", "printRegistryData"),
                        new KeyValuePair<string, string>("cmd", "registry"),
                        new KeyValuePair<string, string>("d1", dateStart),
                        new KeyValuePair<string, string>("d2", dateFinish),
                        new KeyValuePair<string, string>("count", "1"),
                        new KeyValuePair<string, string>("id[0]", IdentId),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailStatementDoc") >= 0)
            {
                // At least one of the card id and the account id is required; each one is added
                // only when present, so the request may carry either or both.
                if ((IdentId == null) && (IdentId2 == null)) { return ""; }

                if (printAction == "mail")
                {
                    List<KeyValuePair<string, string>> msgArray = new List<KeyValuePair<string, string>> {};
                    msgArray.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"));
                    msgArray.Add(new KeyValuePair<string, string>("appdata[method]", "printSendStatementDoc"));
                    msgArray.Add(new KeyValuePair<string, string>("cmd", "statement"));
                    msgArray.Add(new KeyValuePair<string, string>("date[first]", dateStart));
                    msgArray.Add(new KeyValuePair<string, string>("date[last]", dateFinish));
                    // Only the mailed statement sends count "1"; the print variant goes without
                    // it.
                    msgArray.Add(new KeyValuePair<string, string>("count", "1"));
                    msgArray.Add(new KeyValuePair<string, string>("emailrec", emailFileDoc));
                    msgArray.Add(new KeyValuePair<string, string>("typespr", "0"));

                    if (IdentId != null) { msgArray.Add(new KeyValuePair<string, string>("card[id]", IdentId)); }
                    if (IdentId2 != null) { msgArray.Add(new KeyValuePair<string, string>("account[id]", IdentId2)); }

                    content = new FormUrlEncodedContent(msgArray);
                }
                else
                {
                    List<KeyValuePair<string, string>> msgArray = new List<KeyValuePair<string, string>> { };
                    msgArray.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"));
                    msgArray.Add(new KeyValuePair<string, string>("appdata[method]", "printStatementDoc"));
                    msgArray.Add(new KeyValuePair<string, string>("cmd", "statement"));
                    msgArray.Add(new KeyValuePair<string, string>("date[first]", dateStart));
                    msgArray.Add(new KeyValuePair<string, string>("date[last]", dateFinish));
                    if (IdentId != null) { msgArray.Add(new KeyValuePair<string, string>("card[id]", IdentId)); }
                    if (IdentId2 != null) { msgArray.Add(new KeyValuePair<string, string>("account[id]", IdentId2)); }

                    content = new FormUrlEncodedContent(msgArray);
                }

            }
            else if (printStyle.IndexOf("photopdfmailCurrencyExchange") >= 0)
            {
                if (IdentId == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendCurrencyExchange"),
                        new KeyValuePair<string, string>("cmd", "cuexprint"),
                        new KeyValuePair<string, string>("count", "1"),
                        new KeyValuePair<string, string>("id[0]", IdentId),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
                        new KeyValuePair<string, string>("appdata[method]", "printCurrencyExchange"),
                        new KeyValuePair<string, string>("cmd", "cuexprint"),
                        new KeyValuePair<string, string>("count", "1"),
                        new KeyValuePair<string, string>("id[0]", IdentId),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailSafeAgreement") >= 0)
            {
                if (IdentId == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientSafe"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendSafeAgreement"),
                        new KeyValuePair<string, string>("contractid", IdentId),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientSafe"),
                        new KeyValuePair<string, string>("appdata[method]", "printSafeAgreement"),
                        new KeyValuePair<string, string>("contractid", IdentId),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailGuarantAgreement") >= 0)
            {
                if (IdentId == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientGuarant"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendGuarantAgreement"),
                        new KeyValuePair<string, string>("contractid", IdentId),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientGuarant"),
                        new KeyValuePair<string, string>("appdata[method]", "printGuarantAgreement"),
                        new KeyValuePair<string, string>("contractid", IdentId),
                   });
                }
            }
            else if (printStyle.IndexOf("photopdfmailSpravAgreementTemplate") >= 0)
            {
                // The template variant sends contractid as an empty string plus the "tepmlate"
                // field; IdentId must still be set even though it is not sent.
                if (IdentId == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientSprav"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendSpravAgreementTemplate"),
                        new KeyValuePair<string, string>("contractid", ""),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                        new KeyValuePair<string, string>("tepmlate", "template"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientSprav"),
                        new KeyValuePair<string, string>("appdata[method]", "printSpravAgreementTemplate"),
                        new KeyValuePair<string, string>("contractid", ""),
                        new KeyValuePair<string, string>("tepmlate", "template"),
                    });
                }
            }
            else if (printStyle.IndexOf("photopdfmailSpravAgreement") >= 0)
            {
                if (IdentId == null) { return ""; }

                if (printAction == "mail")
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientSprav"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendSpravAgreement"),
                        new KeyValuePair<string, string>("contractid", IdentId),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientSprav"),
                        new KeyValuePair<string, string>("appdata[method]", "printSpravAgreement"),
                        new KeyValuePair<string, string>("contractid", IdentId),
                    });
                }
            }
            else if (printStyle.IndexOf("phototextpdfmailOperationData") >= 0)
			{
                // This branch reads the id from the this_operation field rather than from the
                // operItem parameter and sends it under the key id[].
                if (this_operation.id == null) { return ""; }

                if (printAction == "mail") { content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
                        new KeyValuePair<string, string>("appdata[method]", "printSendBasketPayment"),
                        new KeyValuePair<string, string>("cmd", "print"),
                        new KeyValuePair<string, string>("count", "1"),
                        new KeyValuePair<string, string>("id[]", this_operation.id),
                        new KeyValuePair<string, string>("emailrec", emailFileDoc),
                        new KeyValuePair<string, string>("typespr", "0"),
                    });
                }
                else
                {
                    content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
                        new KeyValuePair<string, string>("appdata[method]", "printBasketPayment"),
                        new KeyValuePair<string, string>("cmd", "print"),
                        new KeyValuePair<string, string>("count", "1"),
                        new KeyValuePair<string, string>("id[]", this_operation.id),
                    });
                }
			}

			// The request goes to the server address with the session ticket appended; the form
			// content is posted through Receiver and the reply is parsed as JSON.
			string realAdrr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
			Receiver receiver = new Receiver();
			string responseMessage = receiver.SendAndReceiveDoc ("POST", realAdrr, "", content);
			content = null;

			JObject resultJObject = JObject.Parse(responseMessage);

            String eMessage = ReceiverResponse.ErrorMessage(resultJObject);
            // An error text that is not empty, or is null, marks the request as failed on the root
            // page and returns "", so callers skip their follow-up step.
            if ((eMessage != "") || (eMessage == null))
            {
                App.RootPg.SetWaitPageError(eMessage);
                App.RootPg.SetRequestResult("ERROR");

                return "";
            }

            String fmString = "";

			// A reply without a usable "name" is treated as a failure: the result is set to ERROR
			// and "" is returned.
			try
			{
				fmString = ((string)resultJObject["name"]);
                App.RootPg.SetRequestResult("OK");
            }
			catch (Exception)
			{
				fmString = "";

                App.RootPg.SetRequestResult("ERROR");
            }

            return fmString;
		}

        /// <summary>
        /// Prepares the document on the server, then downloads its image from the "printjpg/"
        /// address built from the returned name; any failure leaves imgDoc null.
        /// </summary>
        public async Task Internal_imagesource()
		{
			imgDoc = null;

			string requestString = Internal_RequestPreparePdf(this_card, this_account, this_operation, IdentId);
			if (requestString != "")
			{
				try
				{
					string realAdrr = ConfigClass.ServerAddress + "printjpg/" + requestString;
					Uri realUri = new Uri(realAdrr);

					// Each call builds a new cookie container, handler and client; redirects are
					// not followed and the no-cache header asks for a fresh image.
					CookieContainer cookieContainer = new CookieContainer();

					HttpClientHandler handler = new HttpClientHandler
					{
						AllowAutoRedirect = false,
						UseCookies = true,
						CookieContainer = cookieContainer,
					};

					HttpClient httpClient = new HttpClient(handler)
					{
						DefaultRequestHeaders =
						{
							CacheControl = new CacheControlHeaderValue
							{
								NoCache = true,
							},
						}
					};

					byte[] imageAsBytes = await httpClient.GetByteArrayAsync(realUri);
					// The stream factory wraps the same byte array on each call, so the image can
					// be reloaded; the bytes are also kept in ImgByteData for the viewer page.
					imgDoc = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
					ImgByteData = imageAsBytes;
				}
				catch (Exception)
				{
					imgDoc = null;
				}
			}
		}

        /// <summary>
        /// For "mail" the server sends the document itself; the returned name only signals success,
        /// and "" is turned into null.
        /// </summary>
        private string Internal_info_emailfile()
        {
            string requestString = Internal_RequestPreparePdf(this_card, this_account, this_operation, IdentId);
            if (requestString != "") { return requestString;  }

            return null;
        }

        /// <summary>
        /// Builds the "print/" address for the prepared document; an empty name or an invalid
        /// address gives null, which DoLoadData reports as an error.
        /// </summary>
        private Uri Internal_info_pdfUri()
		{
			Uri realUri = null;

			string requestString = Internal_RequestPreparePdf(this_card, this_account, this_operation, IdentId);
			if (requestString != "")
			{
				try
				{
					string realAdrr = ConfigClass.ServerAddress + "print/" + requestString;
					realUri = new Uri(realAdrr);
				}
				catch (Exception)
				{
					realUri = null;
				}
			}

			return realUri;
		}

        /// <summary>
        /// Dispatches a menu action while the wait overlay is shown. printAction must be set first
        /// because Internal_RequestPreparePdf reads it to choose between print and mail requests.
        /// </summary>
        private async void DoLoadData(string vAction)
		{
			printAction = vAction;

            // The old error header is cleared so that a message shown now cannot carry one from an
            // earlier request.
            App.errorheader = "";
			SlPopupWaitPage.IsVisible = true;
			await Task.Delay(100);

			// Photo: download the image, then show it with its bytes on a viewer page, or report
			// the recorded error.
			if (vAction == "photo")
			{
				await Internal_imagesource();
                if (App.RootPg.GetRequestResult() != "OK")
                {
                    App.RootPg.showAppMessage2(1, GetPrintErrorMessage(App.errortext), App.errorheader, DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopExt, SlShadExt);
                }
                else
                {
                    Cards.HelpViewerPage showHelp = new Cards.HelpViewerPage
                    {
                        InfoHead = Cards.LocalesClass.GetMessage("OperationDetails"),
                        InfoSubject = Cards.LocalesClass.GetMessage("OperationDetails"),
                        InfoImage = imgDoc,
                        imageAsBytes = ImgByteData,
                    };

                    await this.Navigation.PushAsync(showHelp);
                }
            }
			else if (vAction == "text")
			{
                Cards.HelpViewerPage showHelp = new Cards.HelpViewerPage
                {
                    InfoHead = Cards.LocalesClass.GetMessage("OperationDetails"),
                    InfoSubject = Internal_payhead_formattedstr(this_operation),
                    InfoText = Internal_payinfo_formattedstr(this_operation),
                };

                showHelp.SetTextShare();

                await this.Navigation.PushAsync(showHelp);
			}
			else if (vAction == "pdf")
			{
                Uri tmpUri = Internal_info_pdfUri();

                if (tmpUri != null)
                {
                    if (await Launcher.CanOpenAsync(tmpUri))
                    { 
                        await Launcher.OpenAsync(tmpUri);
                    }
                    else
                    {
                        App.RootPg.showAppMessage2(1, Cards.LocalesClass.GetMessage("ViewAlertLoadPDF"), App.errorheader, DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopExt, SlShadExt);
                    }
                }
                else
                {
                    App.RootPg.showAppMessage2(1, GetPrintErrorMessage(App.errortext), App.errorheader, DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopExt, SlShadExt);
                }
			}
            else if (vAction == "mail")
            {
                await CommUtilsClass.SkLoadCredentialEmail();
                try { entEmailSend.Text = App.RootPg.SkEmail; } catch { }

                slEmailSend.IsVisible = true;
            }

            // The overlay is hidden after every action; the final delay gives the UI time to
            // redraw.
            SlPopupWaitPage.IsVisible = false;
            await Task.Delay(100);
		}
        /// <summary>
        /// Prefers the error text recorded by the request; otherwise it chooses a fixed localized
        /// alert depending on whether printStyle contains "AccountRekvizit".
        /// </summary>
        private string GetPrintErrorMessage(String errortext)
        {
            if ((errortext != "") && (errortext != null)) { return errortext; }

            if (printStyle.IndexOf("AccountRekvizit") >= 0) { return Cards.LocalesClass.GetMessage("ViewAlertAccountRekvizit"); }
            else { return Cards.LocalesClass.GetMessage("ViewAlertOverdraftPrintData"); }
        }
        /// <summary>
        /// Builds a one-line heading: amount, currency, destination and date in brackets. The
        /// two-character sequence "/n" in the destination becomes a space, so "Rent/nMay" becomes
        /// "Rent May".
        /// </summary>
        private static string Internal_payhead_formattedstr(OperationItemClass oper)
        {
            string reformed = oper.destination;

            if (reformed != "") { reformed = reformed.Replace("/n", " "); }

            return oper.amountpay + " " + oper.currency + "  " + reformed + "  [" + oper.dateplat + "]";
        }

        /// <summary>
        /// Builds the multi-line body: date, amount, fee, details, payer and status. The detailed
        /// destination is used unless it is empty, in which case the short one is used, and each
        /// "|" in it starts a new line.
        /// </summary>
        private static string Internal_payinfo_formattedstr(OperationItemClass oper)
        {
            string reformed = oper.destinationext;

            if (reformed == "") { reformed = oper.destination; }

            // The fee line always uses the localized "UAH" label rather than oper.currency, and
            // nameplat, prefixed with a space, is inserted into the localized "PayedFrom" pattern
            // through string.Format.
            return Cards.LocalesClass.GetMessage("DateTime") + ": " + oper.dateplat + "\n" +
                   Cards.LocalesClass.GetMessage("Amount") + ": " + oper.amountpay + " " + oper.currency + "\n" +
                   Cards.LocalesClass.GetMessage("Fee") + ": " + oper.amountpayfee + " " + Cards.LocalesClass.GetMessage("UAH") + "\n" +
                   "\n" + reformed.Replace("|", "\n").Trim() + "\n" +
                   "\n" + string.Format(Cards.LocalesClass.GetMessage("PayedFrom"), " " + oper.nameplat) + "\n" +
                   "\n" + oper.statustext;
        }
    }
}
