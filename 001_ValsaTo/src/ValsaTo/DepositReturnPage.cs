/*
 * Shows one deposit's details and runs a two-step request to return it early. The first panel
 * lists the deposit, and its Next button sends the return request; the second panel, when needed,
 * collects an approval code and sends it. SetDepositIdData must run with the chosen deposit before
 * Next is pressed, because the request reads the vdDepositId it stores. The reply sets vIdApprove
 * and vNotSms, and execReturnDepositToOk then either closes the page through a success message or
 * swaps to the code panel. All handlers share the isActive flag, and every dialog and wait screen
 * is drawn in SlPopupPage over SlPopupShadowPage through App.RootPg.
 */
using System;
using Xamarin.Forms;
using DalroNo;
using NordaLia;

namespace ValsaTo
{
    /// <summary>
    /// Page pushed onto a navigation stack; it removes itself with Navigation.RemovePage when the
    /// user backs out or when the return finishes.
    /// </summary>
    public class DepositReturnPage : ContentPage
    {
        /// <summary>
        /// Placed above StGrMain in the page's outer stack, outside the grid, so it is not covered
        /// by the popup layers that span the grid.
        /// </summary>
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        /// <summary>
        /// Created in the constructor rather than here, because its handlers are instance methods,
        /// which a field initializer cannot reference.
        /// </summary>
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Four rows sized 10:2:73:15 in one column: row 0 holds the navigation panel, row 1 stays
        /// empty as a gap, row 2 holds the content panels and row 3 the bottom buttons.
        /// </summary>
        public Grid StGrMain = DalroNo.CreatorClass.CreatorGrid(
            new Grid(), // Base Control
            "ListInto_Background",   // Name
            "10*,2*,73*,15*", "*",          // Rows, Columns
            null, null, false          // padding, margin, vis
        );
        /// <summary>
        /// First-step panel with the deposit details; hidden once the return request succeeds and a
        /// code is required.
        /// </summary>
        private StackLayout slTypeDepositNext;
        /// <summary>
        /// Filled by SetDepositIdData with the deposit name; lblCurrentDepositNameS repeats the
        /// same text on the confirmation panel.
        /// </summary>
        private Label lblCurrentDepositName = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS,FB,LBT",                   // Name
            "CentralPanel_Text", "68",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositAmount = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS,LBN,FB",                   // Name
            "CentralPanel_Text", "70",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositCurrencyiso = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS,FB",                   // Name
            "CentralPanel_Text", "70",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositExpDate = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS",                   // Name
            "CentralPanel_Text", "60",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositInfo = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS",                   // Name
            "CentralPanel_Text", "50",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositDocNum = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS",                   // Name
            "CentralPanel_Text", "52",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositDocDate = DalroNo.CreatorClass.CreatorLabel(
            new Label()    // Control
            {
                Margin = new Thickness(10, 0, 0, 0)
            },
            "HS",                   // Name
            "CentralPanel_Text", "52",
            null, null, null, null, null, null
        );
        /// <summary>
        /// Second-step panel with the S-suffixed copies of the details and the code entry; it
        /// starts hidden and shares grid row 2 with slTypeDepositNext.
        /// </summary>
        private StackLayout slConfirmDeposit;
        private Label lblCurrentDepositNameS = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS,FB,LBT",                   // Name
            "CentralPanel_Text", "68",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositDocNumS = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS",                   // Name
            "CentralPanel_Text", "52",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositDocDateS = DalroNo.CreatorClass.CreatorLabel(
            new Label()    // Control
            {
                Margin = new Thickness(10, 0, 0, 0)
            },
            "HS",                   // Name
            "CentralPanel_Text", "52",
            null, null, null, null, null, null
        );
        private Label lblCurrentDepositAmountS = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS,LBN,FB",                   // Name
            "CentralPanel_Text", "100",
            null, null, null, null, null, null
        );
        private Label lbCurrAmountS = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS,FB",                   // Name
            "CentralPanel_Text", "100",
            null, null, null, null, null, null
        );
        /// <summary>
        /// Caption placed directly above entApprove in the code block of the confirmation panel.
        /// </summary>
        private Label labApprove = DalroNo.CreatorClass.CreatorLabel(
            new Label(),    // Control
            "HS,FB",                   // Name
            "CentralPanel_Text", "50",
            null, null, "DepositApproveCode", null, null, null
        );
        /// <summary>
        /// Numeric entry for the approval code; its text is checked for empty by
        /// OnButApproveClicked and sent to the server by approveDeposit.
        /// </summary>
        private Entry entApprove;
        /// <summary>
        /// Back and Next buttons of the first step; hidden together with slTypeDepositNext when the
        /// code panel is shown.
        /// </summary>
        private StandartButtonBottomNext slTypeDepositNextBtn;
        /// <summary>
        /// Approve button of the second step; it shares grid row 3 with slTypeDepositNextBtn and
        /// becomes visible only together with slConfirmDeposit.
        /// </summary>
        private StandartButtonBottomNext slConfirmDepositBtn;
        public int vIdRowSource = -1;
        public string vTypeSource = "";
        public string vIdSource = "";
        public string vNumberSource = "";
        public string vNameSource = "";
        public string vNameSourceFull = "";
        public string vCurrency = "";
        public string vCurrencyISO = "";
        public string vDeviceId = "";
        public string vSession = "";
        public string vFee = "";
        public string vdAmount = "";
        public string errcreate = "";
        /// <summary>
        /// Approval request id returned by DepositReturn and sent back by approveDeposit; cleared
        /// before each return request so that an id from an earlier attempt is not sent with a new
        /// code.
        /// </summary>
        public string vIdApprove = "";
        /// <summary>
        /// Set by SetDepositIdData and sent as the deposit id of the return request; it stays empty
        /// until that method runs.
        /// </summary>
        public string vdDepositId = "";
        public string vdCurrencyISO = "";
        public string vdAmountAddmin = "";
        public string vdAmountAddmax = "";
        public string vdAccount = "";
        public string vdDest = "";
        public string vdEndDate = "";
        /// <summary>
        /// Set by DepositReturn: "1" means no code is needed and the page closes at once, while any
        /// other value, including this default "0", leads to the code panel.
        /// </summary>
        public string vNotSms = "0";
        public int countReloadSms = 0;
        /// <summary>
        /// Guard shared by every handler: each one returns at once while it is true, sets it for
        /// its own run and clears it when done, so a double tap or an overlapping gesture cannot
        /// start a second request. OnButRetClicked leaves it set after removing the page.
        /// </summary>
        public bool isActive = false;
        /// <summary>
        /// Decimal separator of the current culture, read once when the page is created.
        /// </summary>
        public string sp = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

        // All popup views
        private WaitPageView WpView;
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        /// <summary>
        /// Dimming layer and popup container; both span all four grid rows and are passed to
        /// App.RootPg on every popup call.
        /// </summary>
        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();
        // All popup actions
        double initialX = 0;
        /// <summary>
        /// Pan positions shared by the three pan handlers; 0 means that no position has been
        /// recorded yet for the current gesture.
        /// </summary>
        double finalX = 0;
        double initialY = 0;
        double finalY = 0;

        /// <summary>
        /// Builds the whole layout once; the deposit data arrives later through SetDepositIdData.
        /// </summary>
        public DepositReturnPage()
        {                                                                       // Создаём страницу

            // Hides the system navigation bar; StSlNavigatePanel supplies the back and menu
            // buttons instead.
            NavigationPage.SetHasNavigationBar(this, false);
            Content = CreatorClass.CreatorStack(
                new StackLayout()
                {
                    Children =
                    {
                        StSlEmptyHaeder,
                        StGrMain
                    }
                }, // Direction
                "HFE,VFE", // Name
                "ListInto_Background", // Background Style
                null, // Padding
                null  // Margin
            );

            // The back button leads to OnButRetClicked and the menu button to
            // OnButRetMainMenuClicked; the remaining slots are left null.
            StSlNavigatePanel = new StandartNavigateTopPanel(
                LocalesClass.GetMessage("DepositMustReturnNowHeader"),                          // Title
                OnButRetClicked,
                null, // OnButWarnClicked
                OnButRetMainMenuClicked,
                null, // button1Ret
                null, // but toolbar
                null  // задний фон
            );                                   // Начальная шапка


            // The order of children sets the screen order: name, then amount with currency, then
            // expiry date, the agreement caption and info, and finally document number and date
            // side by side, with 10-unit spacers between groups.
            slTypeDepositNext = CreatorClass.CreatorStack(
                new StackLayout()                                                           // Вертикальная панель
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        new StandartScrollView()
                        {
                            Content = CreatorClass.CreatorMaterialStack(
                                new StackLayout()                                                               // Вертикальная панель
                                {
                                    Spacing = 0,
                                    Padding = 0,
                                    Margin = new Thickness(10, 0, 10, 0),
                                    Children =
                                    {
                                        new StackLayout()
                                        {
                                            HeightRequest = 10
                                        },
                                        lblCurrentDepositName,
                                        new StackLayout()
                                        {
                                            HeightRequest = 10
                                        },
                                        CreatorClass.CreatorStack(
                                            new StackLayout() // Direction
                                            {
                                                Spacing = 20,
                                                Margin = 0,
                                                Padding = 0,
                                                Children =
                                                {
                                                    lblCurrentDepositAmount,
                                                    lblCurrentDepositCurrencyiso
                                                }
                                            }, // Direction
                                            "HFE,OH", // Name
                                            null, // Background Style
                                            null, // Padding
                                            null  // Margin
                                        ),
                                        new StackLayout()
                                        {
                                            HeightRequest = 10
                                        },
                                        lblCurrentDepositExpDate,
                                        new StackLayout()
                                        {
                                            HeightRequest = 10
                                        },
                                        CreatorClass.CreatorLabel(
                                            new Label(),    // Control
                                            "HS,FB",                   // Name
                                            "CentralPanel_Text", "50",
                                            null, null, "DepositAgreementCondition", null, null, null
                                        ),
                                        lblCurrentDepositInfo,
                                        CreatorClass.CreatorStack(
                                            new StackLayout() // Direction
                                            {
                                                Spacing = 10,
                                                Margin = 0,
                                                Padding = 0,
                                                Children =
                                                {
                                                    lblCurrentDepositDocNum,
                                                    lblCurrentDepositDocDate
                                                }
                                            }, // Direction
                                            "HFE,OH", // Name
                                            null, // Background Style
                                            null, // Padding
                                            null  // Margin
                                        ),
                                        new StackLayout()
                                        {
                                            HeightRequest = 10
                                        }
                                    }
                                },
                                "List_Background", // Background Style
                                null, // Padding
                                0, 0  // Margin
                            ) // Current stack
                        } // Scroll
                    } // Current stack
                }, // Direction
                "HFE", // Name
                "ListInto_Background", // Background Style
                null, // Padding
                null  // Margin
            );

            // Its handler is OnButApproveClicked, the same one the approve button uses, so both
            // paths go through the same empty check and isActive guard.
            entApprove = CreatorClass.CreatorEntry(
                new ExtendedEntry(),              // Base Control 
                "HFE,HTS",                          // Name
                "Numeric",                          // Keyboard
                "70",                               // FontSize
                "EnterApproveCode",                        // placeholder
                null,                               // htab
                null,                               // padding
                OnButApproveClicked                     // Clicked handler?
            );

            // Built with IsVisible false; execReturnDepositToOk is the only code here that makes
            // it visible.
            slConfirmDeposit = CreatorClass.CreatorStack(
                new StackLayout()
                {
                    Margin = new Thickness(10, 20, 10, 20),
                    Padding = 0,
                    IsVisible = false,
                    Children =
                    {
                        new StandartScrollView()
                        {
                            Content = CreatorClass.CreatorMaterialStack(
                                new StackLayout()                                                               // Вертикальная панель
                                {
                                    Spacing = 0,
                                    Padding = 0,
                                    Margin = new Thickness(10, 0, 10, 0),
                                    Children =
                                    {
                                        new StackLayout()
                                        {
                                            HeightRequest = 10
                                        },
                                        lblCurrentDepositNameS,
                                        new StackLayout()
                                        {
                                            HeightRequest = 10
                                        },
                                        CreatorClass.CreatorStack(
                                            new StackLayout() // Direction
                                            {
                                                Spacing = 0,
                                                Margin = 0,
                                                Padding = 0,
                                                Children =
                                                {
                                                    lblCurrentDepositDocNumS,
                                                    lblCurrentDepositDocDateS
                                                }
                                            }, // Direction
                                            "HFE,OH", // Name
                                            null, // Background Style
                                            null, // Padding
                                            null  // Margin
                                        ),
                                        new StackLayout()
                                        {
                                            HeightRequest = 10
                                        },
                                        CreatorClass.CreatorLabel(
                                            new Label(),    // Control
                                            "HS,FB",                   // Name
                                            "CentralPanel_Text", "50",
                                            null, null, "PaymentAmount", null, null, null
                                        ),
                                        CreatorClass.CreatorStack(
                                            new StackLayout() // Direction
                                            {
                                                Spacing = 20,
                                                Margin = 0,
                                                Padding = 0,
                                                Children =
                                                {
                                                    lblCurrentDepositAmountS,
                                                    lbCurrAmountS
                                                }
                                            }, // Direction
                                            "HFE,OH", // Name
                                            null, // Background Style
                                            null, // Padding
                                            null  // Margin
                                        ),
                                        new StackLayout
                                        {
                                            HeightRequest = 30
                                        },
                                        CreatorClass.CreatorStack(
                                            new StackLayout() // Direction
                                            {
                                                Spacing = 0,
                                                Margin = 0,
                                                Padding = 0,
                                                Children =
                                                {
                                                    labApprove,
                                                    entApprove,
                                                    CreatorClass.CreatorEntryLine(
                                                        new BoxView(),                                  // Base Control
                                                        null,                                                   // Htab
                                                        0,                                                      // Spacing
                                                        null,                                                   // padding
                                                        false                                                       // Tab Visible
                                                    )
                                                }
                                            }, // Direction
                                            "HFE",
                                            null, // Background Style
                                            null, // Padding
                                            null  // Margin
                                        ),
                                        new StackLayout
                                        {
                                            HeightRequest = 30
                                        }
                                    }
                                },
                                "List_Background", // Background Style
                                null, // Padding
                                0, 0  // Margin
                            ) // Current stack
                        } // Scroll
                    } // Current stack
                }, // Direction
                "HFE",
                "ListInto_Background", // Background Style
                null, // Padding
                null  // Margin
            );

            // Back leads to OnButRetClicked, and Next leads to OnButStartConfirmClicked, which
            // sends the return request.
            slTypeDepositNextBtn = new StandartButtonBottomNext(
                "cancel",     // Button style for back
                "ReturnStep",        // Text
                OnButRetClicked,     // Back handler?
                "next",     // Button style for next
                "NextStep",         // Text
                OnButStartConfirmClicked      // Next handler?
            );

            // The back style, text and handler are all null, so this bar offers only the approve
            // action.
            slConfirmDepositBtn = new StandartButtonBottomNext( // "Подтверждение операции вывода средств"
                null,     // Button style for back
                null,        // Text
                null,     // Back handler?
                "exec",     // Button style for next
                "ApproveAction",         // Text
                OnButApproveClicked      // Next handler?
            )
            {
                IsVisible = false
            };

            slConfirmDepositBtn.setStylePanel("finish");

            // In a Grid, children added later are drawn on top, so the content panels go in first
            // and the shadow and popup layers last, letting them cover everything when shown.
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);                  // Главная панель навигации
            // slTypeDepositNext and slConfirmDeposit share row 2, and the two button bars share
            // row 3; only their IsVisible flags decide which pair is seen.
            StGrMain.Children.Add(slTypeDepositNext, 0, 2);
            StGrMain.Children.Add(slTypeDepositNextBtn, 0, 3);            // Кнопка внизу
            StGrMain.Children.Add(slConfirmDeposit, 0, 2);
            StGrMain.Children.Add(slConfirmDepositBtn, 0, 3);            // Кнопка внизу

            // Spanning all four rows lets the shadow and the popups cover the navigation panel and
            // the buttons as well as the content.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);                      // Затемняющая страница
            Grid.SetRowSpan(SlPopupShadowPage, 4);
            StGrMain.Children.Add(SlPopupPage, 0, 0);                         // Всплывающие страницы
            Grid.SetRowSpan(SlPopupPage, 4);


            // Runs last, after SlPopupPage is in the grid, so the popup views exist before any
            // handler can pass SlPopupPage to App.RootPg.
            SetPopupData();
        }

        /// <summary>
        /// Creates the five popup views and adds them as children of SlPopupPage; the constructor
        /// calls it once.
        /// </summary>
        public void SetPopupData() // Установить содержание всплывающих страниц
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
        /// Copies the chosen deposit into the fields the requests use and fills both panels at
        /// once. The confirmation panel therefore already shows the same name, document and amount
        /// when it becomes visible. Amount, dates and document fields are shown as the item's
        /// strings, unformatted.
        /// </summary>
        public void SetDepositIdData(DepositItemClass pcurritem)
        {
            vdDepositId = pcurritem.id;
            vdCurrencyISO = pcurritem.curriso;
            vdAccount = pcurritem.accountnum;
            vdDest = pcurritem.dest;

            // Currency shown beside the amount on the confirmation panel;
            // lblCurrentDepositCurrencyiso below shows the same value on the first panel.
            lbCurrAmountS.Text = vdCurrencyISO;
            lblCurrentDepositName.Text = pcurritem.name;
            lblCurrentDepositAmount.Text = pcurritem.amount;
            lblCurrentDepositCurrencyiso.Text = pcurritem.curriso;
            lblCurrentDepositExpDate.Text = pcurritem.expdate;
            lblCurrentDepositInfo.Text = pcurritem.info;
            lblCurrentDepositDocNum.Text = pcurritem.docnum;
            lblCurrentDepositDocDate.Text = pcurritem.docdate;
            lblCurrentDepositNameS.Text = pcurritem.name;
            lblCurrentDepositDocNumS.Text = pcurritem.docnum;
            lblCurrentDepositDocDateS.Text = pcurritem.docdate;
            lblCurrentDepositAmountS.Text = pcurritem.amount;
        }

        /// <summary>
        /// If a popup is visible, a press only closes the popups; a press with no popup visible
        /// removes the page.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)                    // Обработка нажатия - Возврат назад
        {
            if (isActive)
                return;

            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                // isActive is held during the synchronous close so no other handler starts
                // meanwhile, and is cleared afterwards so the page stays usable.
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;

                return;
            }
            else
            {
                // isActive is not cleared here, so any tap that reaches the page while it is being
                // removed is ignored.
                isActive = true;
                Navigation.RemovePage(this);
            }
        }

        /// <summary>
        /// Shows the main menu in the popup layer; the guard blocks it while a request or another
        /// handler is running.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)               // Обработка нажатия - Открыть главное меню
        {
            if (isActive)
                return;
            isActive = true;

            // Set Popup data
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }


        /// <summary>
        /// Opens the main menu when a pan ends with the finger having moved back to the left of its
        /// first recorded point.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)                 // Обработчик панели
        {
            // Example: Running events with TotalX 5 and then -20 record initialX 5 and finalX -20,
            // and on Completed 5 > -20 opens the menu. A first Running value of exactly 0 is not
            // recorded, because 0 is the empty marker, so the next value becomes initialX instead.
            if (isActive)
                return;
            isActive = true;

            if (e.StatusType == GestureStatus.Started)
            {
                // Each new gesture starts from cleared values so that the previous pan does not
                // carry over into this one.
                initialX = finalX = initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0)
                    initialX = e.TotalX;
                else
                    finalX = e.TotalX;
                if (initialY == 0)
                    initialY = e.TotalY;
                else
                    finalY = e.TotalY;

            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                // With no Running event both values stay 0 and nothing opens. With a single
                // Running event at TotalX 8, initialX is 8 and finalX stays 0, so 8 > 0 opens the
                // menu.
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                initialX = finalX = initialY = finalY = 0;
            }

            isActive = false;
        }

        /// <summary>
        /// Records the same positions as OnPanUpdated in the shared fields and clears them when the
        /// gesture completes, without acting on them.
        /// </summary>
        private void OnPanUpdatedChevronDown(object sender, PanUpdatedEventArgs e)                 // Обработчик панели
        {
            if (isActive)
                return;
            isActive = true;

            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0)
                    initialX = e.TotalX;
                else
                    finalX = e.TotalX;
                if (initialY == 0)
                    initialY = e.TotalY;
                else
                    finalY = e.TotalY;
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            isActive = false;
        }

        /// <summary>
        /// Same tracking as OnPanUpdatedChevronDown, using the same coordinate fields and the same
        /// isActive guard.
        /// </summary>
        private void OnPanUpdatedChevronUp(object sender, PanUpdatedEventArgs e)                 // Обработчик панели
        {
            if (isActive)
                return;
            isActive = true;

            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0)
                    initialX = e.TotalX;
                else
                    finalX = e.TotalX;
                if (initialY == 0)
                    initialY = e.TotalY;
                else
                    finalY = e.TotalY;
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                initialX = finalX = initialY = finalY = 0;
            }
            isActive = false;
        }

        /// <summary>
        /// First step of the return. The wait screen gets execReturnDepositTo as the work and
        /// execReturnDepositToOk as the follow-up; the third callback slot is null.
        /// </summary>
        public async void OnButStartConfirmClicked(object sender, EventArgs e)      // Запрос возврата депозита
        {
            if (isActive)
                return;
            isActive = true;
            // Cleared so that, if the request fails, no approval id from an earlier attempt
            // remains for approveDeposit to send.
            vIdApprove = "";

            try
            {
                // Awaited so that isActive stays set for the whole request and any button pressed
                // meanwhile is ignored.
                await App.RootPg.showWaitAsync2(new WaitCallbackFunc(execReturnDepositTo), new WaitCallbackFunc(execReturnDepositToOk), null, SlPopupPage, SlPopupShadowPage);
            }
            catch
            {
                ;
            }
            // Reached whether the wait ends normally or throws, since the catch is empty, so the
            // page does not stay locked after an exception.
            isActive = false;
        }

        /// <summary>
        /// Second step, reached from both the approve button and the code entry. It checks the
        /// code, then runs approveDeposit through the wait screen, with StartClosePage and
        /// FinishBadConfirm as the two follow-ups.
        /// </summary>
        public async void OnButApproveClicked(object sender, EventArgs e)      // Подтверждение возврата
        {
            if (isActive)
                return;
            isActive = true;

            // Проверим заполнение полей
            if (entApprove.Text == "" || entApprove.Text == null)
            {
                // Type 1 message built from localized texts; isActive is cleared right after so
                // the user can type a code and try again.
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("AlertNotApproveCode"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }


            try
            {
                await App.RootPg.showWaitSuccess(new WaitCallbackFunc(approveDeposit), new WaitCallbackFunc(StartClosePage), new WaitCallbackFunc(FinishBadConfirm), SlPopupPage, SlPopupShadowPage);

            }
            catch
            {
                ;
            }
            // Cleared before the session check below, so the page accepts input again even while
            // that check is still awaited.
            isActive = false;
            try
            {
                // Runs after every approval attempt that passed the empty check, whatever its
                // outcome; any exception it throws is caught and ignored.
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            catch
            {
                ;
            }

        }


        /// <summary>
        /// Work step of the return request, run inside the wait screen. Its out arguments write
        /// straight into vIdApprove and vNotSms, which execReturnDepositToOk and approveDeposit
        /// read later.
        /// </summary>
        public void execReturnDepositTo()
        {
            string errdata = "";
            string errcode = "";
            string errmess = "";
            DepositClientClass.DepositReturn(vdDepositId, out vIdApprove, out vNotSms, out errdata, out errcode, out errmess);
            // The result string is handed to App.RootPg whether it is "OK" or not.
            App.RootPg.SetRequestResult(errdata);
            if (errdata != "OK")
            {
                // Error code and message are joined with no separator: code "C" and message "M"
                // give "CM".
                App.RootPg.SetWaitPageError(errcode + errmess);
            }
        }


        /// <summary>
        /// Follow-up to the return request; it chooses between closing the page and asking for the
        /// code.
        /// </summary>
        public void execReturnDepositToOk()
        {
            // With "1" no code is needed, so the success message is shown at once with
            // FinishClosePage as its callback, and the panels are left unchanged.
            if (vNotSms == "1")
            {
                StartClosePage();
                return;
            }

            // Both panels and both button bars are swapped together, so the visible button always
            // belongs to the visible panel.
            slTypeDepositNext.IsVisible = false;
            slTypeDepositNextBtn.IsVisible = false;
            slConfirmDeposit.IsVisible = true;
            slConfirmDepositBtn.IsVisible = true;
            return;
        }



        /// <summary>
        /// Sends vIdApprove from the return step together with the typed code. On "OK" the wait
        /// screen gets the localized success text; on any other result it gets the error code and
        /// message joined without a separator.
        /// </summary>
        public void approveDeposit()
        {
            string errdata = "";
            string errcode = "";
            string errmess = "";
            DepositClientClass.DepositApprove(vIdApprove, entApprove.Text, out errdata, out errcode, out errmess);
            if (errdata == "OK")
            {
                App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("DepositCreateError8"));
                return;
            }

            App.RootPg.SetWaitPageError(errcode + errmess);
        }
 

        /// <summary>
        /// Shows App.successtext under App.successheader, with FinishClosePage passed as the dialog
        /// callback; the page is removed only through that callback, not here.
        /// </summary>
        private void StartClosePage()
        {
            App.RootPg.showAppMessage2(0, App.successtext, App.successheader, LocalesClass.GetMessage("OK"), "", new DialogCallbackFunc(FinishClosePage), SlPopupPage, SlPopupShadowPage);
        }

        /// <summary>
        /// Removes this page from the navigation stack; reached as the callback of the dialog that
        /// StartClosePage or execReturnDepositToOk opens.
        /// </summary>
        public void FinishClosePage()
        {
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Shows App.errortext under App.errorheader with no callback; the page and the
        /// confirmation panel stay as they were, so the user can enter another code.
        /// </summary>
        public void FinishBadConfirm()
        {
            App.RootPg.showAppMessage2(1, App.errortext, App.errorheader, LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
        }


    }
}
