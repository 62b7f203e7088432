/*
 * A Xamarin.Forms page that lets the user pick a date range, load the statement operations of one
 * account or one card, and show them as a list with a period header and credit/debit/balance
 * totals. PreparePage sets the account or card; the filter button or pull-to-refresh then runs
 * DoLoad_Statements through the root page's wait helper. DoLoad_Statements reads the two date
 * pickers, fills the StatementsClass collection, rebinds the header and footer and reveals the
 * statement panel over the filter panel. Tapping a row opens its payment details on a
 * HelpViewerPage, and the print icon pushes a PrintPDF page. Every handler shares the isActive
 * flag so only one action runs at a time.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using DalroNo;
using Cards;
using Cards.Data;
using Cards.Utils;
using CardItemClass = Cards.Data.CardItemClass;

namespace ValsaTo
{
    // page to show card statement
    public class AccountStatementPage : ContentPage
    {
        // window state 
        public bool isActive = false;
        public int selectedRec = -1; 

        // account statement            
        private StatementsClass this_account_statements = new StatementsClass();
        /// <summary>
        /// Holds the row chosen by a tap or a list selection until DoShowDetails takes it and sets
        /// this field back to null.
        /// </summary>
        private StatementItemClass statementItemSelected = null;
       
        // counter oper in account statement
        public int vCountOper = -1;

        /// <summary>
        /// Copies of the picker dates from the last load. Both start at today. The header is built
        /// from these copies, not from the pickers, so it keeps describing the loaded period after
        /// the user changes the pickers.
        /// </summary>
        private DateTime _statementDate1 = DateTime.Now.Date;
        private DateTime _statementDate2 = DateTime.Now.Date;

        /// <summary>
        /// Fills the StatementsOfPeriod template with one of three period texts: a single date, a
        /// calendar month name, or a from–to range of two dates.
        /// </summary>
        public string statementsheader_Text
        {
            get
            {
                // The same start and end day gives one date in dd.MM.yyyy form.
                if (_statementDate1.Date == _statementDate2.Date)
                {
                    return string.Format(Cards.LocalesClass.GetMessage("StatementsOfPeriod"),
                        string.Format("{0:dd.MM.yyyy}", _statementDate1));
                }
                else
                {
                    // A whole calendar month is shown as month name and year. The start must be
                    // the 1st of the same month and year as the end, and the end must be the
                    // month's last day. For example, an end on the 30th of a 30-day month plus one
                    // day gives the 1st, so the test passes.
                    if (_statementDate1.Year == _statementDate2.Year &&
                        _statementDate1.Month == _statementDate2.Month && _statementDate1.Day == 1)
                    {
                        if (_statementDate2.AddDays(1).Day == 1)
                        {
                            return string.Format(Cards.LocalesClass.GetMessage("StatementsOfPeriod"),
                                string.Format("{0:MMMM yyyy}", _statementDate1));
                        }
                    }
                    // Any other pair, including a month that starts on the 1st but ends early,
                    // falls through to the two-date range.
                    return string.Format(Cards.LocalesClass.GetMessage("StatementsOfPeriod"),
                        string.Format("{0:dd.MM.yyyy}", _statementDate1)+" - "+ string.Format("{0:dd.MM.yyyy}", _statementDate2)
                        );
                }
            }
        }

        /// <summary>
        /// Builds three lines joined by '\n': credit, debit and saldo. Each amount is formatted by
        /// MoneyIntStrToMoneyStr and followed by a currency code. It returns an empty string while
        /// the statement collection is null.
        /// </summary>
        public string statementsfooter_Text
        {
            get
            {
                string vCur = "";
                if (this_account_statements == null)
                {
                    return "";
                }
                if (vCur == "")
                {
                    if (this_account == null)
                    {
                        vCur = StrUtilsClass.MoneyIntStrToMoneyStr("0") + ' ' + this_card.curriso;
                    }
                    else
                    {
                        vCur = StrUtilsClass.MoneyIntStrToMoneyStr("0") + ' ' + this_account.curriso;
                    }
                }

                // With no account the card's currency code is used; when an account is set its
                // code wins, even if a card is also set.
                if (this_account == null)
                {
                    // вывод денег по карте
                    return Cards.LocalesClass.GetMessage("CreditAmount") + ":  " +
                        StrUtilsClass.MoneyIntStrToMoneyStr(this_account_statements.credit) + ' ' +
                        this_card.curriso + '\n' +
                        Cards.LocalesClass.GetMessage("DebetAmount") + ":  " +
                        StrUtilsClass.MoneyIntStrToMoneyStr(this_account_statements.debet) + ' ' +
                        this_card.curriso + '\n' +
                        Cards.LocalesClass.GetMessage("SaldoAmount") + ":  " +
                        StrUtilsClass.MoneyIntStrToMoneyStr(this_account_statements.saldo) + ' ' +
                        this_card.curriso;
                }
                else
                {
                    // вывод денег по счету     
                    return Cards.LocalesClass.GetMessage("CreditAmount") + ":  " +
                        StrUtilsClass.MoneyIntStrToMoneyStr(this_account_statements.credit) + ' ' +
                        this_account.curriso + '\n' +
                        Cards.LocalesClass.GetMessage("DebetAmount") + ":  " +
                        StrUtilsClass.MoneyIntStrToMoneyStr(this_account_statements.debet) + ' ' +
                        this_account.curriso + '\n' +
                        Cards.LocalesClass.GetMessage("SaldoAmount") + ":  " +
                        StrUtilsClass.MoneyIntStrToMoneyStr(this_account_statements.saldo) + ' ' +
                        this_account.curriso;
                }
            }
        }

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;  
        

        // page elements sinature
        StackLayout StackLayoutStatement;
        ListView lstStatement;
        StackLayout slStatementFooter;       
        StackLayout StackLayoutArchiveFilter;  

        DatePicker statementDate1;
        DatePicker statementDate2;       
        
        StandartMainPageSlPopShadow SlPopupShadowPage;
        StandartMainPageSlPopup SlPopupPage;       
      
        public AccountStatementPage()
        {
            StSlEmptyHaeder = new StandartMainEmptyHeader();

            // The main grid has one column and four rows sized 10*, 2*, 85* and 2*. Row 0 holds
            // the navigation panel and row 2 holds both the filter and the statement panels.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,85*,2*", "*");
            // RecycleElement reuses cell objects while scrolling, so each cell takes all its
            // content from bindings in the template below.
            lstStatement = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "500", "ListInto_Background", true);
            
            statementDate1 = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70");

            statementDate2 = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70");
       
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();
            
            // The system navigation bar is hidden; StSlNavigatePanel supplies the title and the
            // back button instead.
            NavigationPage.SetHasNavigationBar(this, false);
           

            // Build the page.
            StackLayout StackLayoutMain = new StackLayout();            
            StackLayoutMain.Children.Add(StSlEmptyHaeder);
            StackLayoutMain.Children.Add(StGrMain);
            Content = CreatorClass.CreatorStack(StackLayoutMain, "HFE,VFE", "ListInto_Background");

            // The top panel's back action is wired to OnButRetClicked, the same path the hardware
            // back button takes.
            StSlNavigatePanel = new StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("*ViewCardStatement"), OnButRetClicked, null, null, "false");

            // Each cell gets its own single-tap recognizer on grView. Its CommandParameter is
            // bound to the item's _currnum, which OnAccountDetailClicked uses as the index into
            // the statement collection. That handler reads GestureRecognizers[0], so this
            // recognizer has to stay the first one on grView.
            lstStatement.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new lstStatementCell();
                var tapinf = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                tapinf.Tapped += OnAccountDetailClicked;
                tapinf.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnum");
                cell.grView.GestureRecognizers.Add(tapinf);
                return cell;
            });

            // Tapping clears the selection, selecting opens the details, and pulling down reloads.
            // The cell tap recognizer and ItemSelected can both open details; isActive keeps a
            // second one from starting while the first runs.
            lstStatement.ItemTapped += OnListItemTapped;
            lstStatement.ItemSelected += this.OnListItemSelected;
            lstStatement.Refreshing += this.OnListRefresh;

            StackLayout StackLayoutfooter;
            // The footer row holds a 100-wide icon label that calls OnBtnCardClosePrint, next to a
            // label bound to statementsfooter_Text.
            StackLayoutfooter = new StackLayout
            {
                Children = {
                            CreatorClass.CreatorStack(
                            new StackLayout{
                                Margin = 0,
                                Padding = 0,
                                Spacing = 0,
                                Children ={

                                            CreatorClass.CreatorLabel(
                                                new Label(){
                                                    Padding = new Thickness(20, 0, 0, 0),
                                                    WidthRequest = 100
                                                    },
                                                "HS,VC",   
                                                "CentralPanel_Text","100","FA.Light.LabelStyle",null,
                                                "\uF02F",null,
                                                OnBtnCardClosePrint,
                                                null),                                            

                                            CreatorClass.CreatorLabel(
                                                new Label(),
                                                "HFE,HTS,VCE,VTC",   
                                                "CentralPanel_Text","50",null,
                                                "statementsfooter_Text",
                                                null,                                            
                                                null,null,null),                                           

                                    }}, "OH,HFE"),
                        }
            };
            slStatementFooter = CreatorClass.CreatorStack(StackLayoutfooter, "HFE,VEE,OH");

            // account Detail
            StackLayout StackLayout1;
            // The statement panel starts hidden. Its header label binds to statementsheader_Text,
            // and its binding context is only set once DoLoad_Statements has run.
            StackLayout1 = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,
                Children = {
                    CreatorClass.CreatorStack(
                    new StackLayout{
                        HeightRequest = PrgConstants.GetRealHeightLayoutSize("65"),
                        Children ={
                            CreatorClass.CreatorLabel(
                                new Label(),
                                    "HCE,VCE,HTC,VTC,FB,LBT",   
                                    "CentralPanel_Text","60",null,
                                    "statementsheader_Text",
                                    null,null,null,null),
                        }}, "HFE,OH"), 

                    lstStatement,
                    slStatementFooter
                }
            };
            StackLayoutStatement = CreatorClass.CreatorStack(StackLayout1, "HFE,VFE", "ListInto_Background");

            // send info filter
            StackLayout StackLayoutPayments;
            // The filter panel is a scrollable card with a period caption, the two date pickers
            // side by side, and the load button that calls OnButExecFilterDataClicked.
            StackLayoutPayments = new StackLayout
            {
                Margin = 0,
                Padding = 10,
                Children = {
                    new StandartScrollView{Content = 
                        CreatorClass.CreatorMaterialStack(
                        new StackLayout{
                            Margin = 0,
                            Padding = 0,
                            Spacing = 0,
                            Children = {
                                new StackLayout{ HeightRequest = 20 },

                                CreatorClass.CreatorLabel(
                                    new Label(),
                                    "HFE,HTC,VTC,FB",
                                    "CentralPanel_Text","70",null,
                                    null,
                                    "PaymentDatePeriod",
                                    null,null,null),

                                new StackLayout{ HeightRequest = 20 },

                                CreatorClass.CreatorStack(
                                new StackLayout{Spacing = 0,
                                                Margin = 0,
                                                Padding = new Thickness(20, 0, 20, 10),
                                                Children ={
                                                    CreatorClass.CreatorStack(
                                                    new StackLayout{Spacing = 0,
                                                                    Margin = 0,
                                                                    Padding = 0,
                                                                    Children ={
                                                                                statementDate1,
                                                                                CreatorClass.CreatorEntryLine(
                                                                                    new BoxView(), null,0,null,false),
                                                }}, "HS"),

                                                    CreatorClass.CreatorStack(
                                                    new StackLayout{Spacing = 0,
                                                        Margin = new Thickness(10,0,0,0),
                                                        Padding = 0,
                                                        Children ={
                                                                    statementDate2,
                                                                    CreatorClass.CreatorEntryLine(
                                                                        new BoxView(), null,0,null,false),
                                                        }
                                                    }, "HEE"),
                                                }}, "HFE,OH"),

                                new StackLayout{ HeightRequest = 20 },

#region StackFilter
                                CreatorClass.CreatorStack(
                                new StackLayout{Spacing = 0,
                                                Margin = new Thickness(20, 0, 20, 0),
                                                Padding = 20,

                                    Children ={new StandartActiveButton("PaymentLoadData", "80", OnButExecFilterDataClicked)
                                                }}, null),
#endregion StackFilter
                        }}, "List_Background", "VFE", 0, 0)},
                }
            };

            StackLayoutArchiveFilter = CreatorClass.CreatorStack(StackLayoutPayments, "HFE", "ListInto_Background");

            // Children added later are drawn on top. The statement panel therefore covers the
            // filter panel in row 2 while it is visible, and hiding it shows the filter again.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            StGrMain.Children.Add(StackLayoutArchiveFilter, 0, 2);
            StGrMain.Children.Add(StackLayoutStatement, 0, 2);
            // The shadow and popup layers are added last and span all four rows, so they cover the
            // whole page when shown.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 4);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 4);
            
            SetPopupData();

        }

        private AccountItemClass this_account;
        private CardItemClass this_card;

        // подготовка параметров на отображение
        public void PreparePage(AccountItemClass pa = null, CardItemClass pc = null)
        {
            // Either argument may be null. With both null, DoLoad_Statements only hides the list
            // and returns.
            this_card = pc;
            this_account = pa;
        }

        /// <summary>
        /// Creates the wait, info, error, request and menu views and puts them inside SlPopupPage.
        /// The root page's helpers receive SlPopupPage and SlPopupShadowPage from the handlers
        /// below.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
                       
            InfoMsgView = new MessageInfoView();
            
            ErrView = new ErrorView();

            RegView = new RequestInfoView();

            MenuView = new MainMenuView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);        
        }

        /// <summary>
        /// Back works in layers. An open popup is cleared first, then a visible statement panel is
        /// hidden to return to the filter, and only then is the page removed from the navigation
        /// stack.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;

            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage,SlPopupShadowPage);
                isActive = false;
                return;
            }
            else if (StackLayoutStatement.IsVisible)
            {
                StackLayoutStatement.IsVisible = false;                
                return;
            }
             
            isActive = true;
            // isActive is not cleared after the page is removed, so any later handler call on this
            // instance returns at once.
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Returning true stops the platform's default back handling. The custom back logic is
        /// posted to the main thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnButRetClicked(null,null);
            });
            return true;
        }

        /// <summary>
        /// Opens the root page's menu popup in this page's popup layers, guarded by isActive.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage,SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Handles a tap on a cell's grid. It finds the row index from the first gesture
        /// recognizer's CommandParameter; if that text does not parse as an int, it clears the flag
        /// and does nothing.
        /// </summary>
        public async void OnAccountDetailClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            int _currnum = -1;
            if(!int.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter.ToString(),out _currnum))
            {
                isActive = false;
                return;
            }
            // The parsed _currnum is used directly as the index into the loaded statement
            // collection.
            statementItemSelected = this_account_statements[_currnum];
            DoShowDetails();

            // When the root page asks for a pause after a push, isActive stays set for
            // ConfigClass.waitAfterPush, so repeated taps during the transition are ignored.
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }

            isActive = false;
        }

        /// <summary>
        /// Runs as the callback passed to showWaitAsync2. All view changes are posted to the main
        /// thread, while the Load call runs in between on the caller's thread. The list and footer
        /// are hidden and the list's items cleared before loading starts.
        /// </summary>
        public void DoLoad_Statements()
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                slStatementFooter.IsVisible = false;
                lstStatement.IsVisible = false;
                lstStatement.ItemsSource = null;
            }));

            if ((this_account == null) && (this_card == null))
            {
                return;
            }

            // Snapshots the picker dates; the header text and the Load call both use these copies.
            _statementDate1 = statementDate1.Date;
            _statementDate2 = statementDate2.Date;

            // A card takes precedence here: if this_card is set, its currency and id are used;
            // otherwise the account's are.
            if (this_card == null)
            {
                this_account_statements.currency =
                    this_account.curriso;
            }
            else
            {
                this_account_statements.currency =
                    this_card.curriso;
            }

            if (this_card == null)
            {
                // Load gets the account id with an empty card id, or, in the branch below, an
                // empty account id with the card id, plus the two dates.
                this_account_statements.Load(
                    true,
                    this_account.id,
                    "",
                    _statementDate1,
                    _statementDate2);
                
            }
            else
            {
                this_account_statements.Load(
                    true,
                    "",
                    this_card.id,
                    _statementDate1,
                    _statementDate2);
            }

            // A load error is copied into App.errorheader and App.errortext with this page's Title
            // as the header. The panel below is still shown with whatever the collection holds.
            if (this_account_statements.errorText != "") 
            {
                App.errorheader = Title; 
                App.errortext = this_account_statements.errorText;
            }

            Device.BeginInvokeOnMainThread(new Action(() =>
            {                
                // The header and footer properties raise no change notification. Resetting the
                // binding context to null and then back to this page forces both labels to read
                // their getters again.
                StackLayoutStatement.BindingContext = null;
                StackLayoutStatement.BindingContext = this;
                       
                // обновление списка
                lstStatement.ItemsSource = this_account_statements;

                // The list, footer and statement panel become visible only after the new items are
                // assigned.
                slStatementFooter.IsVisible = true;
                lstStatement.IsVisible = true;

                StackLayoutStatement.IsVisible = true;
            }));
        }

        /// <summary>
        /// Clears the selection after each tap, so tapping the same row again raises ItemSelected
        /// again.
        /// </summary>
        void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView listView = (ListView)sender;
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Ignores the null selection raised when a selection is cleared. It stores the chosen
        /// item, opens its details and then clears the selection, with the same guard and post-push
        /// pause as the cell tap.
        /// </summary>
        async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isActive)
            {
                return;
            }
            if (e.SelectedItem == null)
            {
                return;
            }
            isActive = true;

            statementItemSelected = (StatementItemClass)e.SelectedItem;
            DoShowDetails();

            ListView listView = (ListView)sender;
            listView.SelectedItem = null;

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }

            isActive = false;
        }

        /// <summary>
        /// Takes the pending item and clears the field before awaiting, so a second call during the
        /// push finds nothing to show. The detail page is pushed showing a loading message; its
        /// text is replaced with payinfo_formattedstr once PushAsync completes.
        /// </summary>
        private async void DoShowDetails()
        {
            if (statementItemSelected != null)
            {
                StatementItemClass tmpStatementItem = statementItemSelected;
                statementItemSelected = null;

                HelpViewerPage help_page = new HelpViewerPage();                              
                help_page.InfoHead = Cards.LocalesClass.GetMessage("StatementDetails");
                help_page.InfoText = Cards.LocalesClass.GetMessage("LoadingInProgress");
                await Navigation.PushAsync(help_page);                              
                help_page.InfoText = tmpStatementItem.payinfo_formattedstr;
            }                     
        }

        /// <summary>
        /// When another action is running, the pull gesture's spinner is stopped at once and no
        /// reload happens. Otherwise the spinner stops only after the wait helper has finished
        /// DoLoad_Statements.
        /// </summary>
        public async void OnListRefresh(object sender, EventArgs e)
        {
            if (isActive)
            {
                ((ListView)sender).IsRefreshing = false;
                return;
            }
            isActive = true;
            await App.RootPg.showWaitAsync2(new WaitCallbackFunc(DoLoad_Statements), null, null, SlPopupPage, SlPopupShadowPage);
            ((ListView)sender).IsRefreshing = false;
            isActive = false;

            // After every reload, ReturnToLoginPageIfSessionEnded on the root page is awaited, whatever the load
            // result was.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Runs the same reload as pull-to-refresh, followed by the same session check, under the
        /// isActive guard.
        /// </summary>
        public async void OnButExecFilterDataClicked(object sender, EventArgs e)
        {
            
            if (isActive)
            {
                return;
            }
            isActive = true;
            await App.RootPg.showWaitAsync2(new WaitCallbackFunc(DoLoad_Statements),null,null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }        

        // диалог печати выписки
        public async void OnBtnCardClosePrint(object sender, EventArgs e)
        {
            // Builds the print request from the current picker values, not from the dates of the
            // last load.
            if (isActive)
            {
                return;
            }
            isActive = true;
            string vDt1, vDt2;
            // The quoted dots force a literal '.' whatever date separator the current culture
            // uses.
            vDt1 = statementDate1.Date.ToString("dd'.'MM'.'yyyy");
            vDt2 = statementDate2.Date.ToString("dd'.'MM'.'yyyy");

            // формирование содержимого и вывод в боковое окошко для печати
            PrintPDF _page = new PrintPDF("photopdfmailStatementDoc");
            // With an account set, the account id goes in the last argument and the card id
            // argument is null; otherwise the card id goes first and the account id is null.
            if (this_account != null)
            {
                _page.SetReeData(null, vDt1, vDt2,this_account.id);
            }
            else
            {
                _page.SetReeData(this_card.id, vDt1, vDt2, null);
            }
            await Navigation.PushAsync(_page);
           
            isActive = false;
        }

        /// <summary>
        /// A statement row laid out on a grid with four columns (5, 25*, 25*, 50*) and five rows
        /// (5, 20*, 40*, 40*, 5). Date and card number sit on the left, currency and amount on the
        /// right, and dst across the bottom. Every label is bound to a property of the row's item
        /// by name.
        /// </summary>
        public class lstStatementCell : ViewCell
        {
            public Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "5,25*,25*,50*", "5,20*,40*,40*,5");
            StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(),"List_Background");
            public Label lbDateTime = CreatorClass.CreatorLabel(new Label(), "HSE,VCE,HTS,VTC,LBT", "CentralPanel_Text", "56", null, "opdatetime");
            public Label lbNumber = CreatorClass.CreatorLabel(new Label(), "HS,VCE,HTS,VTE,FB,LBT", "CentralPanel_Text", "56", null, "cardnumber");
            public Label lbCurrency = CreatorClass.CreatorLabel(new Label(), "HEE,VSE,HTE,VTC,FB,LBN", "CentralPanel_Text", "60", null, "stmt_currency");
            public Label lbFormatAmount = CreatorClass.CreatorLabel(new Label(), "HEE,VEE,HTE,VTE,FB,LBN", "CentralPanel_Text", "60", null, "stmt_amount");
            public Label lbDst = CreatorClass.CreatorLabel(new Label(), "HSE,VSE,HTS,VTS", "CentralPanel_Text", "52", null, "dst");

            public lstStatementCell()
            {
                // The background stack is added first so the labels added after it are drawn on
                // top of it.
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 4);
                Grid.SetColumnSpan(slView, 5);

                grView.Children.Add(lbDateTime, 1, 1);
                Grid.SetColumnSpan(lbDateTime, 2);

                grView.Children.Add(lbNumber, 1, 2);
                Grid.SetColumnSpan(lbNumber, 2);

                grView.Children.Add(lbCurrency, 3, 1);
                grView.Children.Add(lbFormatAmount, 3, 2);

                grView.Children.Add(lbDst, 1, 3);
                Grid.SetColumnSpan(lbDst, 3);

                // The 5-unit top and bottom margins leave a gap between neighbouring rows.
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }

        /// <summary>
        /// The popup views created in SetPopupData and placed inside SlPopupPage.
        /// </summary>
        WaitPageView WpView;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;
    }
}
