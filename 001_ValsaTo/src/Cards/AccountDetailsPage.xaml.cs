/*
 * Builds an account details screen in code and drives the actions for one account. The constructor
 * assembles the whole layout: a top navigation panel, a grid with the account fields, status and
 * cards labels, a five-button bottom bar, and three popup layers stacked over everything. Callers
 * hand over the account through DoLoad(accountItem) or BindToItem. Those methods set the binding
 * context, work out a statement period, and refresh the header and bottom-button visibility. The
 * button and list handlers mostly push other pages or popups for this_account, and they share the
 * isActive flag so a second tap is ignored while earlier work is still running.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalroNo;

using ValsaTo;


using Cards.Data;



namespace Cards
{
    public class AccountDetailsPage : ContentPage
    {

        /// <summary>
        /// The account on screen, set by DoLoad(accountItem) and BindToItem.
        /// Internal_DoRefreshControls and every action handler dereference it, so it must be
        /// assigned before any of them runs.
        /// </summary>
        AccountItemClass this_account;
        OperationsClass this_account_operations;

        StatementsClass this_account_statements;
        /// <summary>
        /// DoShowDetails reads this statement row and resets it to null before awaiting navigation.
        /// </summary>
        StatementItemClass statementItemSelected = null;
        /// <summary>
        /// These are the statement period bounds. The constructor sets both to today's date with no
        /// time, and BindToItem replaces them with the first of a month up to an end date.
        /// </summary>
        DateTime _statementDate1;
        DateTime _statementDate2;

        WaitPageView WpView;
        WaitPageView WpViewAfter;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;

        public StackLayout StackLayoutStartDatazone;
        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;

        public Grid StGrMain;
        StackLayout StackLayoutAccountinfo;
        StackLayout StackLayoutInfo_MoreInfo;
        public Grid StGrMoreInfo;
        StackLayout slView { get; set; }

        public Image imgEmblemMenu;

        public Label lbName;
        public Label lbCurrency;
        public Label lbAmountRest;
        public Label lbIban;
        public Label lbStatus;
        public Label lbNameCards;
        public Label lbCards;


        StandartButtonBottom SlBottomButton { get; set; }
        StandartMainPageSlPopWait SlPopupWaitPage { get; set; }
        StandartMainPageSlPopShadow SlPopupShadowPage { get; set; }
        StandartMainPageSlPopup SlPopupPage { get; set; }

        /// <summary>
        /// This is static, so every instance of the page shares it. Each constructor call refills
        /// it through DoInputSourceWithoutPicker with the argument "0".
        /// </summary>
        public static ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();


        /// <summary>
        /// These are the codes for DoChangeUI. Values below c_ChangeUI_OperationsForm (100) first
        /// hide both account zones, and 100 and above take the Internal_HideCentralZones branch
        /// instead.
        /// </summary>
        const Byte c_ChangeUI_OneAccountInform = 0;
        const Byte c_ChangeUI_FindOperation = 1;
        const Byte c_ChangeUI_ActionButtons = 2;

        const Byte c_ChangeUI_OperationsForm = 100;

        const Byte c_ChangeUI_StmtParamsForm = 110;
        const Byte c_ChangeUI_StatementsForm = 111;

        const Byte c_ChangeUI_AccountRenameForm = 120;
        const Byte c_ChangeUI_AccountCloseForm = 130;

        /// <summary>
        /// This is the re-entry guard shared by all handlers. A handler returns at once while it is
        /// true, sets it before its work and clears it afterwards, so repeated taps during
        /// navigation do nothing.
        /// </summary>
        Boolean isActive = false;

        /// <summary>
        /// These track horizontal pan positions for OnSwipeRightToLeft. Both go back to 0 when a
        /// gesture starts and when it completes.
        /// </summary>
        Double initialX = 0;
        Double finalX = 0;

        public AccountDetailsPage()
        {
            var dtnow = DateTime.Now;
            _statementDate1 = dtnow.Date;
            dtnow = DateTime.Now;
            _statementDate2 = dtnow.Date;



            StSlEmptyHaeder = new StandartMainEmptyHeader();



            // This is the main grid. The navigation panel goes at row 0, the account info at row 2
            // spanning three rows, and the bottom buttons at row 6. Rows 1 and 5 receive no
            // content, and the popup layers span all seven rows.
            StGrMain = CreatorClass.CreatorGrid(new Grid(),
                                                                           "ListInto_Background",
                                                                           "10*,2*,40*,2*,30*,1*,15*",
                                                                           "*",
                                                                           null,
                                                                           null);

            StackLayoutAccountinfo = CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = new Thickness(10, 0),
            },
                                             "HFE,VFE",
                                             "ListInto_Background",
                                            null,
                                            null);

            // This grid holds the name, currency, emblem, balance and IBAN. Its HeightRequest is
            // set again to the same value further down.
            StGrMoreInfo = CreatorClass.CreatorGrid(new Grid()
            {
                HeightRequest = PrgConstants.GetRealHeightLayoutSize("500")
            },
                 "ListInto_Background",
                 "20*,35*,25*,20*,5",
                 "10*,20*,20*,20*,20*,10*",
                 null,
                 "HFE,VS");

            // slView is placed at column 1, row 0 and spans four rows and four columns, so it lies
            // under the labels added to the same cells afterwards.
            slView = CreatorClass.CreatorListStack(new StackLayout(),
                                                         "List_Background",
                                                         null);


            imgEmblemMenu = new Image
            {
                Margin = 10,
                Aspect = Aspect.AspectFit,
                IsOpaque = true,
                HorizontalOptions = LayoutOptions.Start,
                Source = ImageSource.FromResource("ValsaTo.img.emblemLoginPage.png")
            };


            lbName = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HFE,HTS,VTC,FB,LBT",
              "CentralPanel_Text", "56", null, "name");
            lbCurrency = CreatorClass.CreatorLabel(new Label
            {
                Padding = new Thickness(0, 0, 10, 0),
                Margin = 10,
            }, "HFE,HTE,VTC,FB,LBN",
            "CentralPanel_Text", "60", null, "curriso");
            lbAmountRest = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(0, 0, 10, 0), }, "HFE,HTE,VTS,LBN,BFT,FB",
              "CentralPanel_Text", "68", null, "reststr");
            lbIban = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(0, 0, 10, 0), }, "HFE,HTE,VTC,FB,LBT",
              "CentralPanel_Text", "56", null, "iban");
            lbStatus = CreatorClass.CreatorLabel(new Label(), "HCE,VS,HTC,VTS,FB,LBT",
              "CentralPanel_Text", "50", null, "stattext");
            lbNameCards = CreatorClass.CreatorLabel(new Label(), "HCE,VS,HTC,VTS,LBT",
              "CentralPanel_Text", "48", null, null, "*CardsForAccount");
            lbCards = CreatorClass.CreatorLabel(new Label(), "HCE,VS,HTC,VTS,FB,LBW",
              "CentralPanel_Text", "60", null, "cards");



            // These are the three overlay layers. They are added to StGrMain after the content, so
            // the grid draws them on top of it.
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // The platform navigation bar is hidden, and StSlNavigatePanel acts as the top bar
            // instead.
            NavigationPage.SetHasNavigationBar(this, false);



            StackLayoutStartDatazone = CreatorClass.CreatorStack(new StackLayout
            {
                Children = {
                    StSlEmptyHaeder,
                    StGrMain
                }
            }, "HFE,VFE", "ListInto_Background");
            Content = StackLayoutStartDatazone;



            // The top panel routes return to OnReturnClicked and the menu to OnMainMenuClicked.
            // Internal_DoRefreshControls replaces its header text with the account's formatted
            // header.
            StSlNavigatePanel = new StandartNavigateTopPanel("*NoCardsGoToAccount",
                                                                                            OnReturnClicked,
                                                                                            null,
                                                                                            OnMainMenuClicked,
                                                                                            null,
                                                                                            null,
                                                                                            null);

            StackLayoutInfo_MoreInfo = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0,
                Children =
                {
                    lbStatus,
                    lbNameCards,
                    lbCards
                }
            }, "VFE",
               "ListInto_Background");

            StGrMoreInfo.HeightRequest = PrgConstants.GetRealHeightLayoutSize("500");

            // Children.Add(view, left, top) takes the column first and then the row. So lbCurrency
            // sits at column 4, row 1, and the emblem covers columns 1–2 and rows 1–2.
            StGrMoreInfo.Children.Add(slView, 1, 0);
            Grid.SetRowSpan(slView, 4);
            Grid.SetColumnSpan(slView, 4);

            StGrMoreInfo.Children.Add(lbName, 1, 0);
            Grid.SetColumnSpan(lbName, 4);

            StGrMoreInfo.Children.Add(lbCurrency, 4, 1);




            StGrMoreInfo.Children.Add(imgEmblemMenu, 1, 1);
            Grid.SetColumnSpan(imgEmblemMenu, 2);
            Grid.SetRowSpan(imgEmblemMenu, 2);

            StGrMoreInfo.Children.Add(lbAmountRest, 1, 2);
            Grid.SetColumnSpan(lbAmountRest, 4);

            StGrMoreInfo.Children.Add(lbIban, 1, 3);
            Grid.SetColumnSpan(lbIban, 4);

            StackLayoutAccountinfo = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                Children =
                {
                   StGrMoreInfo,
                   StackLayoutInfo_MoreInfo
                }
            }, "HFE,VFE");

            // The label keys and the handlers line up by position: statement goes to TopMiddle,
            // rename to TopLeft, print-all to TopAcc, close to AccountClose, and the closure
            // certificate to PrintAccClose. Internal_DoRefreshControls later passes indices 4 and
            // 5 with must_close and closerb24.
            SlBottomButton = new StandartButtonBottom("300", 5,
                "*ViewCardStatement,*RenameAccount,*ViewAccountPrintAll,*CloseAccountRest,*SprAccountClose",
                ""
                , OnShevronButton_TopMiddle, OnShevronButton_TopLeft, OnShevronButton_TopAcc, OnShevronButton_AccountClose, OnShevronButton_PrintAccClose
            );

            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StackLayoutAccountinfo, 0, 2); Grid.SetRowSpan(StackLayoutAccountinfo, 3);
            StGrMain.Children.Add(SlBottomButton, 0, 6);

            // Each overlay spans all seven rows, so when it is visible it covers the navigation
            // panel, the account info and the buttons.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 7);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);


            // This replaces the resource image assigned when imgEmblemMenu was created.
            imgEmblemMenu.Source = PrgConstants.GetMenuEmblem();

            this_account_operations = new OperationsClass();
            this_account_statements = new StatementsClass();
            String errortxt, rettxt, retvalue;
            // The three out results are received but never read afterwards.
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection,
                "0",
                out errortxt,
                out rettxt,
                out retvalue
            );

            DoInitialize();

            // The popup views must exist before any handler passes SlPopupPage to showWaitAsync2
            // or setMenuPopupPage.
            SetPopupData();
        }

        /// <summary>
        /// Creates the popup views and adds them to the two overlay layers. A second call adds
        /// another set, because nothing removes the earlier children.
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

            // Only WpViewAfter goes into the wait layer, and ShowStaticWaitPage and
            // ClearStaticWaitPage show and hide that layer.
            SlPopupWaitPage.Children.Add(WpViewAfter);
        }

        public void DoInitialize()
        {

        }

        /// <summary>
        /// Setting BindingContext to null and then back forces the bindings under the data zone to
        /// re-evaluate, even when the same account object is assigned again.
        /// </summary>
        void Internal_DoRefreshControls()
        {
            StackLayoutStartDatazone.BindingContext = null;
            StackLayoutStartDatazone.BindingContext = BindingContext;

            // The first three pairs pass index 0 with false. Indices 4 and 5 follow the account's
            // must_close and closerb24 flags.
            SlBottomButton.setVisibleToLabel(
                                                                0, false,
                                                                0, false,
                                                                0, false,
                                                                4, this_account.must_close,
                                                                5, this_account.closerb24
                                                               );

            StSlNavigatePanel.SetHeaderText(this_account.accountpageheader_formattedstr);
        }

        /// <summary>
        /// For an active account the period runs from the first day of the current month up to now.
        /// Otherwise it ends on the account's date string. For example, a date of the 23rd gives a
        /// period from the 1st of that month to the 23rd.
        /// </summary>
        public void BindToItem(AccountItemClass accountItem)
        {
            this_account = accountItem;
            this.BindingContext = accountItem;
            if (this_account.statcode_isactive == true)
            {
                _statementDate2 = DateTime.Now;
                _statementDate1 = new DateTime(_statementDate2.Year, _statementDate2.Month, 1);
            }
            else
            {
                try
                {
                    // The pattern needs exactly two-digit day and month separated by literal dots.
                    // Any other form throws and falls back to the current time, with the start
                    // still set to the first of that month.
                    _statementDate2 = DateTime.ParseExact(this_account.date,
                                                          "dd'.'MM'.'yyyy",
                                                           CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    _statementDate2 = DateTime.Now;
                };
                _statementDate1 = new DateTime(_statementDate2.Year, _statementDate2.Month, 1);
            }
            Internal_DoRefreshControls();
        }

        /// <summary>
        /// OnListRefresh passes this parameterless overload to showWaitAsync2.
        /// </summary>
        public void DoLoad()
        {
            var item = this_account;
        }


        /// <summary>
        /// The field is assigned at once, so handlers see the new account immediately, while
        /// binding and control refresh are posted to the main thread. A null argument keeps the
        /// current account.
        /// </summary>
        public void DoLoad(AccountItemClass accountItem)
        {
            if (accountItem != null)
            {
                this_account = accountItem;
                Device.BeginInvokeOnMainThread(() =>
                 BindToItem(accountItem)
                );
            }

            DoLoad();
        }

        /// <summary>
        /// The selection is copied and cleared before the await, so a second call during the push
        /// finds null and does nothing. The help page opens with a loading text that is replaced by
        /// the payment info once PushAsync completes.
        /// </summary>
        async void DoShowDetails()
        {
            if (statementItemSelected != null)
            {
                var tmpStatementItem = statementItemSelected;
                statementItemSelected = null;

                var help_page = new HelpViewerPage();
                help_page.InfoHead = LocalesClass.GetMessage("StatementDetails");
                help_page.InfoText = LocalesClass.GetMessage("LoadingInProgress");
                await Navigation.PushAsync(help_page);

                help_page.InfoText =
                  tmpStatementItem.payinfo_formattedstr;
            }
        }

        void Internal_HideShevrons()
        {
            StackLayoutAccountinfo.IsVisible = false;
            StackLayoutInfo_MoreInfo.IsVisible = false;
        }

        void Internal_HideCentralZones()
        {

        }

        /// <summary>
        /// For example, OnShevronButton_AccountClose first calls this with 0, which hides and then
        /// shows both account zones again. It then calls with 130, which is at least 100, so it
        /// takes the other branch and starts the close flow.
        /// </summary>
        void DoChangeUI(Byte changeUI)
        {
            if (changeUI < c_ChangeUI_OperationsForm)
            {
                Internal_HideShevrons();
            }
            else
            {
                Internal_HideCentralZones();
            }

            switch (changeUI)
            {
                case c_ChangeUI_OneAccountInform:

                    StackLayoutAccountinfo.IsVisible = true;
                    StackLayoutInfo_MoreInfo.IsVisible = true;

                   // Any exception thrown by Focus is ignored.
                   try { StackLayoutAccountinfo.Focus(); } catch { }
                    break;

                case c_ChangeUI_AccountRenameForm:
                     break;

                case c_ChangeUI_AccountCloseForm:
                    StartCloseCard();
                    break;

                case c_ChangeUI_FindOperation:
                    break;

                case c_ChangeUI_ActionButtons:
                    break;
            }
        }


        /// <summary>
        /// Shows the wait overlay, yields for 100 ms, then prepares and pushes the close page with
        /// the current account. The overlay is hidden only after the push returns. DoChangeUI does
        /// not await this method, so the caller's isActive reset does not wait for it.
        /// </summary>
        private async void StartCloseCard()
        {
            ShowStaticWaitPage();
            await Task.Delay(100);

            var act = new CloseAccountPage();
            act.accountItemSelected = this_account;
            act.PrepareDataToClose();
            await Navigation.PushAsync(act);

            ClearStaticWaitPage();

            await Task.Delay(100);

        }

        /// <summary>
        /// Sets isActive and removes this page from the navigation stack. Nothing here clears the
        /// flag again, so later handlers on this page return at once.
        /// </summary>
        protected bool DoBackpedal()
        {
            isActive = true;

            Navigation.RemovePage(this);
            return true;
        }



        /// <summary>
        /// Returns true at once, which consumes the back press. The removal and the base call then
        /// run later on the main thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DoBackpedal())
                    base.OnBackButtonPressed();
            });
            return true;
        }

        /// <summary>
        /// Opens the rename page with the account and its current name. The optional waitAfterPush
        /// delay keeps isActive set a little longer after the push.
        /// </summary>
        async void OnShevronButton_TopLeft(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            var act = new RenameCardAccountPage();

            act.SetAccountData(this_account);
            act.SetAccountName(this_account.name);
            await Navigation.PushAsync(act);

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };
            isActive = false;
        }

        async void OnShevronButton_TopMiddle(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            var act = new AccountStatementPage();

            act.PreparePage(this_account, null);
            await Navigation.PushAsync(act);

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };
            isActive = false;
        }

        /// <summary>
        /// Runs OperationPage.DoOperation synchronously before any navigation. A non-empty
        /// App.errortext counts as failure: the page is dropped and the session check runs.
        /// Otherwise DoOperationOk runs and the page is pushed. The wait overlay is cleared in both
        /// cases.
        /// </summary>
        async void OnShevronButton_TopRight(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            ShowStaticWaitPage();
            await Task.Delay(300);

            GC.Collect();

            var act = new OperationPage();
            act.SetStaticFilter("", this_account.number);
            act.DoOperation();


            if (App.errortext != "")
            {
                act = null;
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else
            {
                act.DoOperationOk();
                await Navigation.PushAsync(act);
            };
            ClearStaticWaitPage();

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };
            isActive = false;
            // The session check runs again after the flag is released, on both paths.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// DoShowSpravAndRekvisit is not awaited, so it returns at its first await, the action
        /// sheet. isActive is therefore released while the sheet may still be open.
        /// </summary>
        async void OnShevronButton_TopAcc(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            DoShowSpravAndRekvisit();

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();

        }

        async void DoShowRekvAccount()
        {
            var act = new PrintPDF("photopdfmailAccountRekvizit");
            act.SetAccountItem(this_account);
            await Navigation.PushAsync(act);
        }

        /// <summary>
        /// Shows a two-option sheet. Cancel or dismissal returns a value that matches neither
        /// option, so nothing follows.
        /// </summary>
        async void DoShowSpravAndRekvisit()
        {
            string cancel = LocalesClass.GetMessage("Cancel");

            string action_Rekv = LocalesClass.GetMessage("ViewAccountPrintData");
            string action_Sprav = LocalesClass.GetMessage("MySpravAccount");

            string[] buttons = null;
            buttons = new string[] { action_Rekv, action_Sprav };

            string action = await DisplayActionSheet(LocalesClass.GetMessage("ViewAccountPrintAll"), cancel, null, buttons);

            if (action == action_Sprav)
            {
                Do_Sprav_Start();
            }
            else if (action == action_Rekv)
            {
                DoShowRekvAccount();
            }

        }

        /// <summary>
        /// showWaitAsync2 runs DoSprav and then DoSpravOk with the popup layers. The page is pushed
        /// only when GetRequestResult returns "OK". Exceptions from the request or the push are
        /// swallowed, and the wait overlay is hidden at the end either way.
        /// </summary>
        async void Do_Sprav_Start()
        {
            ShowStaticWaitPage();
            await Task.Delay(300);

            GC.Collect();

            var act = new SpravPage();
            act.SetAccountData(this_account);

            try
            {
                await App.RootPg.showWaitAsync2(act.DoSprav, act.DoSpravOk, null, SlPopupPage, SlPopupShadowPage);

                if (App.RootPg.GetRequestResult() == "OK")
                {
                    await Navigation.PushAsync(act);
                }
            }
            catch { }


            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };
            // This also clears isActive, even though the TopAcc handler may already have done so.
            isActive = false;

            try
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch { }


            ClearStaticWaitPage();
        }



        /// <summary>
        /// Pushes a PDF page built for the account with the "photopdfmailAccountSpravkaClose" key,
        /// then checks for an ended session.
        /// </summary>
        async void OnShevronButton_PrintAccClose(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            var act = new PrintPDF("photopdfmailAccountSpravkaClose");
            act.SetAccountItem(this_account);

            await Navigation.PushAsync(act);

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };

            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();

        }

        /// <summary>
        /// Restores the account zones and then starts the close flow through DoChangeUI.
        /// </summary>
        async void OnShevronButton_AccountClose(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            DoChangeUI(c_ChangeUI_OneAccountInform);
            DoChangeUI(c_ChangeUI_AccountCloseForm);

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };
            isActive = false;
        }



        async void OnPendingDevelopment(object sender, EventArgs e)
        {
            await DisplayAlert("DEBUG", "Development pending action", "Dismiss");
        }

        /// <summary>
        /// Clearing the selection lets the same row be tapped again. The resulting selection change
        /// with null is ignored by OnListItemSelected.
        /// </summary>
        void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isActive) return;

            // A null SelectedItem also arrives when the code clears the selection, and it returns
            // before the flag is set.
            if (e.SelectedItem == null) return;
            isActive = true;

            DoShowDetails();
            ((ListView)sender).SelectedItem = null;

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };
            isActive = false;
        }

        /// <summary>
        /// The sender must be a Grid whose first gesture recognizer is a TapGestureRecognizer, or
        /// the casts throw. A CommandParameter that does not parse as an int releases the flag and
        /// returns.
        /// </summary>
        public async void OnAccountDetailClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            int aditionalInfo_index;
            if (!int.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter.ToString(), out aditionalInfo_index))
            { isActive = false; return; };

            DoShowDetails();
         
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            };
            isActive = false;
        }

        /// <summary>
        /// If the page is busy, the spinner is stopped and nothing is reloaded. Otherwise DoLoad
        /// runs through showWaitAsync2 with the popup layers, and then the session check follows.
        /// </summary>
        public async void OnListRefresh(object sender, EventArgs e)
        {

            if (isActive) { ((ListView)sender).IsRefreshing = false; return; }
            isActive = true;

            await App.RootPg.showWaitAsync2(DoLoad, null, null, SlPopupPage, SlPopupShadowPage);

            ((ListView)sender).IsRefreshing = false;
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void OnReturnClicked(object sender, EventArgs e)
        {
            if (isActive)
            {
                return;
            };

            DoBackpedal();
        }

        /// <summary>
        /// Opens the main menu in the popup layers. isActive is set and cleared within this
        /// synchronous call.
        /// </summary>
        public void OnMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        /// <summary>
        /// isActive is set and cleared within each call, so every pan update is processed. For
        /// example, if the first Running update has TotalX −5 and the last has −120, then initialX
        /// −5 is greater than finalX −120 and the menu opens. With only one Running update, finalX
        /// stays 0, −5 &gt; 0 is false, and no menu opens.
        /// </summary>
        private void OnSwipeRightToLeft(object sender, PanUpdatedEventArgs e)
        {
            if (isActive)
                return;
            isActive = true;

            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                // A TotalX of exactly 0 is not captured, so the next nonzero reading becomes
                // initialX.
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
                initialX = finalX = 0;
            }
            isActive = false;
        }



        /// <summary>
        /// Makes the wait layer visible; it holds WpViewAfter and covers the whole grid.
        /// ClearStaticWaitPage hides it again.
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
