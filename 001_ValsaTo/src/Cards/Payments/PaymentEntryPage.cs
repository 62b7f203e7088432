/*
 * Drives a multi-step payment or payment-schedule flow on one page. The user picks a pay source
 * from a list, fills server-described fields step by step, then saves the payment to the basket,
 * pays it at once with a six-digit OTP, or sets up a schedule and confirms that with an OTP. The
 * constructor stacks four zones in one grid cell (source list, field entry, ready/approve summary,
 * schedule settings); DoChangeUI calls Internal_HideZones and then shows one zone and its matching
 * button bar. One of BindToPayService, CloneOldPayment, StartNewSchedule or ReplaceOldSchedule
 * must be called first to set the mode and identifiers, and DoStartPay then starts this_payment.
 * Most handlers hold the shared isActive flag while their Do* worker runs under
 * App.RootPg.showWaitAsync2, and errors found here are recorded in App.errorheader and
 * App.errortext.
 */
using Cards.Data;
using Cards.Utils;
using ValsaTo;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Cards.Data.All;

namespace Cards.Payments
{
    public partial class PaymentEntryPage : ContentPage
    {
        /// <summary>
        /// True when the page was opened through StartNewSchedule or ReplaceOldSchedule. It adds
        /// the schedule prefix to the page header, makes the ready state show grScheduleButtons
        /// instead of grSaveButtons, and picks which OTP approve bar is shown for a schedule.
        /// </summary>
        private bool _isScheduleService = false;
        /// <summary>
        /// Identifier of the schedule being replaced, non-empty only after ReplaceOldSchedule. It
        /// makes DoStartPay call CloneOldSchedule, lets DoScheduleSettings_Initialize read the
        /// stored settings, and is passed on to SubmitSchedule.
        /// </summary>
        private string _idOldSchedule = "";
        /// <summary>
        /// Pay source of the current payment, taken from App.RootPg.GetCurrentItemSource or from
        /// the list. While it is null the currency shows "???", the info text shows a no-source
        /// message, and DoAddToScheduleAndPrepareToApprove returns without doing anything.
        /// </summary>
        private DalroNo.InputSourceItemClass this_paysource = null;
        /// <summary>
        /// Optional second source for a schedule. It is refilled from the replaced schedule or read
        /// back from the schedule view, and it must not be the same list item as this_paysource
        /// before SubmitSchedule is called.
        /// </summary>
        private DalroNo.InputSourceItemClass this_altsource = null;
        /// <summary>
        /// Process state for the payment: current step, command, fields and ids. It is created once
        /// in the constructor and reused for every flow, although most methods still return early
        /// when it is null.
        /// </summary>
        private PaymentClass this_payment = null;
        /// <summary>
        /// _idService, _idElement and _idVariant identify what is being paid. StartNew receives
        /// them for a new payment; in the clone and replace flows they are copied back from
        /// this_payment after it has been preloaded.
        /// </summary>
        private string _idService = "";
        private string _idElement = "";
        private string _idVariant = "";
        private string _nameOfPay = "";
        private string _extParamName = "";
        private string _extParamValue = "";
        /// <summary>
        /// Identifier of an earlier payment to repeat, non-empty only after CloneOldPayment.
        /// DoStartPay tests _idOldSchedule before it, so the schedule path wins if both are set;
        /// each entry call clears the other one.
        /// </summary>
        private string _idOldPay = "";
        /// <summary>
        /// _addressid and _addresstext come from App.GetClientAddress in DoInitialize. The id goes
        /// to SetAddressId before every start; the text is shown above the source info only when it
        /// is non-empty.
        /// </summary>
        private string _addressid = "";
        private string _addresstext = "";

        /// <summary>
        /// Re-entrancy guard shared by the handlers. A handler returns at once while it is set, so
        /// a second tap during a wait popup or a navigation is ignored. Every handler that sets it
        /// must also clear it, or the page stops reacting to input.
        /// </summary>
        private bool isActive = false;
        /// <summary>
        /// initialX and finalX hold the first and the latest horizontal pan offset of the current
        /// swipe. OnSwipeRightToLeft compares them when the gesture completes and resets both to
        /// zero afterwards.
        /// </summary>
        private double initialX = 0;
        private double finalX = 0;

        public string pageheader_formattedstr
        {
            // Page title: the payment's own header, or a localized generic title before a payment
            // exists, prefixed by the schedule title and " - " in schedule mode.
            get
            {
                string strRes = "";
                if (_isScheduleService)
                { 
                    strRes = LocalesClass.GetMessage("HdrSchedule") + " - "; 
                }

                if (this_payment == null) 
                { 
                    return strRes + LocalesClass.GetMessage("HdrPayment"); 
                }
                else
                { 
                    return strRes + this_payment.pageheader_formattedstr; 
                }
            }
        }

        public string stepheader_formattedstr
        {
            // Step title bound in the header strip of each zone. While the schedule settings zone
            // is visible it is replaced by the schedule-setup title, so after DoChangeUI switches
            // to or from that zone the bindings must be refreshed to show the right text.
            get
            {
                if (this_payment == null)
                {
                    return LocalesClass.GetMessage("HdrPayment");
                }

                if (CentralPaymentSchedule.IsVisible)
                { return LocalesClass.GetMessage("ScheduleSetup");  }

                return this_payment.stepheader_formattedstr; 
            }
        }

        public string paysource_currencyiso
        {
            // Returns the "???" placeholder until a source has been chosen.
            get
            {
                if (this_paysource == null)
                { 
                    return "???"; 
                }
                else
                { 
                    return this_paysource.currencyiso; 
                }
            }
        }

        public string paysource_infostr
        {
            get
            {
                if (this_paysource == null)
                { 
                    return LocalesClass.GetMessage("MsgErr_NoPaySource"); 
                }
                else 
                { 
                    return PaySourcesClass.GetPaySourceInfoStr(this_paysource); 
                }
            }
        }

        public string pay_currencyiso
        {
            // Always the localized text for the UAH key; the currency of the chosen source is not
            // consulted here.
            get { return LocalesClass.GetMessage("UAH"); }
        }

        public FormattedString pay_amount_FS
        {
            // Splits the amount text through StrToMoneyFmtStr with a font size of 0.65 times the
            // scaled size for "130", the same size key the amount label is created with. Returns
            // null before a payment exists.
            get
            {
                if (this_payment == null) { return null; }
                return Cards.Utils.StrUtilsClass.StrToMoneyFmtStr(this_payment.amount_formattedstr, 0.65 * DalroNo.PrgConstants.GetRealHeightSize("130"));
            }
        }

        public FormattedString pay_fee_FS
        {
            // Same as pay_amount_FS, scaled from the "100" size key used for the fee label.
            get
            {
                if (this_payment == null) { return null; }
                return Cards.Utils.StrUtilsClass.StrToMoneyFmtStr(this_payment.fee_formattedstr, 0.65 * DalroNo.PrgConstants.GetRealHeightSize("100"));
            }
        }

        public string pay_name
        {
            get { return _nameOfPay; }
        }

        public bool addr_isVisible 
        { 
            // Hides the address label when the client address text is null or empty.
            get { return _addresstext != null && _addresstext != ""; }
        }

        public string addr_text
        {
            get { return _addresstext; }
        }

        public ImageSource pay_statusimage
        {
            get { return null; }
        }

        public Color pay_statuscolor
        {
            // Transparent before a payment exists, otherwise the payment's status colour.
            get 
            { 
                if (this_payment == null) { return Color.Transparent; }
                return this_payment.pseudostatuscolor;
            }
        }

        public string pay_statuscolortext
        {
            // Text for the icon-font label in the status indicator; an empty string before a
            // payment exists.
            get
            {
                if (this_payment == null) { return ""; }
                return this_payment.pseudostatuscolortext;
            }
        }

        /// <summary>
        /// Builds the whole view tree in code. Controls that later code refers to (lstPaySources,
        /// btnPaymentNext, the button bars, contentTypeSchedule) are created before they are wired
        /// up. The popup layers are added to the main grid last, and this_payment is created before
        /// DoInitialize refreshes the bindings that read it.
        /// </summary>
        public PaymentEntryPage()
        {
            StSlEmptyHaeder = new DalroNo.StandartMainEmptyHeader();
            // Seven-row main grid. Row 0 holds the top panel; the info block and the data zone
            // both start in row 2, and the data zone spans rows 2 to 6.
            StGrMain = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,1*,14*,60*,2*,2*,10*", "*", null, null, false);

            // Two popup layers. SlPopupPage with SlPopupShadowPage serves messages, menus and most
            // waits. The V pair is used only by DoBuildEntryContent when it submits a step on its
            // own.
            SlPopupShadowPageV = new DalroNo.StandartMainPageSlPopWait();
            SlPopupPageV = new DalroNo.StandartMainPageSlPopWait();
            SlPopupShadowPage = new DalroNo.StandartMainPageSlPopShadow();
            SlPopupPage = new DalroNo.StandartMainPageSlPopup();

            // The panel's header text is set to the payment name in Internal_DoRefreshControls and
            // read back as the error header by several workers.
            this.StSlNavigatePanel = new DalroNo.StandartNavigateTopPanel(DalroNo.LocalesClass.GetMessage("SelectItemSourceHeader"), OnReturnClicked, null, OnMainMenuClicked, null, null, null);

            //блок реквизитов - верхний (вне области скролинга)
            StackLayoutInfo_MoreInfo = DalroNo.CreatorClass.CreatorStack(new StackLayout() 
            {
                Spacing = 0,
                Margin = 0,
                Padding = 2,
                Children = 
                {
                    DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 0, 10) }, "HCE,VS,HTC,VTS,LBW", "CentralPanel_Text", "48", null, "addr_text", null, null, null, "addr_isVisible"),
                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HCE,VS,HTC,VTS,LBW", "CentralPanel_Text", "50", null, null, "*PaySource", null, null, null),
                    DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 0, 10) }, "HCE,VS,HTC,VTS,LBW", "CentralPanel_Text", "52", null, "paysource_infostr", null, null, null, null),
                }
            }, "VFE,HF", null, null, null);

            //заполнение списка источников платежа
            StackLayoutStartDatazone = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(0, 0, 15, 0) }, "HFE,VFE", "ListInto_Background", null, null);
            // Three-row grid whose middle row holds all four zones on top of one another; only
            // visibility decides which one the user sees.
            GrStartDatazone = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "2*,96*,2*", "*", null, null, false);
            // RecycleElement caching reuses cells between items, so each cell must get all of its
            // data from bindings.
            lstPaySources = DalroNo.CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "350", "ListInto_Background", false);
            //лабудова на верхней полоске для всех случаев
            CentralCurrentDatazone = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = new Thickness(15, 0, 0, 0), Spacing = 0 }, "HFE,VFE", "ListInto_Background", null, null);
            // Header strip bound to stepheader_formattedstr. The entry, ready and schedule grids
            // repeat the same strip so each zone shows its own title.
            CentralCurrentDatazone.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest=DalroNo.PrgConstants.GetRealHeightLayoutSize("85"), Spacing=0, Margin=new Thickness(0, 0, 0, 2), Children={
                DalroNo.CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,LBT", "CentralPanel_Text", "50", null, "stepheader_formattedstr", null, null, null, null)
            } }, "OH,VFE", null, null, null ));
            CentralCurrentDatazone.Children.Add(lstPaySources);
            CentralCurrentDatazone.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,LBT", "CentralPanel_Text", "40", null, "listfooter_Text", null, null, null, null));
            //разные жесты
            //свайп
            PanGestureRecognizer swipeRightToLeftRecognizer = new PanGestureRecognizer();
            // A pan on the data zone opens the main menu when the finger moves right to left; see
            // OnSwipeRightToLeft.
            swipeRightToLeftRecognizer.PanUpdated += OnSwipeRightToLeft;
            StackLayoutStartDatazone.GestureRecognizers.Add(swipeRightToLeftRecognizer);

            //область ввода для процесса платежа
            slPaymentEntryContainer = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = 0, Margin = 0, Spacing = 1 }, "HFE,VFE", "ListInto_Background", null, null);
            // Generated field views go into slPaymentEntryContainer inside this scroller. The
            // height of slPaymentEntryParent is used later to size the filler and waiter labels.
            svPaymentEntryScroller = new DalroNo.StandartScrollView { Content = slPaymentEntryContainer };
            slPaymentEntryParent = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = 0, Margin = 0, Spacing = 0, 
                Children = { svPaymentEntryScroller }
            }, "HFE,VFE", "ListInto_Background", null, null);

            //сборка вводимых данных
            CentralPaymentEntry = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = new Thickness(15, 0, 0, 0), Spacing = 0, IsVisible = false }, "HFE,VFE", "ListInto_Background", null, null);
            // Entry zone grid: header row, scrolling field area, bottom buttons and a small spacer
            // row.
            GrPaymentEntry = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,76*,12*,2*", "*", null, null, false);
            GrPaymentEntry.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("85"), Spacing = 0, Margin = new Thickness(0, 0, 0, 2), Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,LBT", "CentralPanel_Text", "50", null, "stepheader_formattedstr", null, null, null, null)
            } }, "OH,VFE", null, null, null), 0, 0);
            GrPaymentEntry.Children.Add(slPaymentEntryParent, 0, 1);
            //нижняя секция - кнопка "далее"
            stBottomPanelPaymentEntry = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnPaymentBack, "next", "NextStep", OnPaymentNext);
            // The Next container is kept so DoBuildEntryContent can make it the ElementNext of the
            // last chained text, integer or money field.
            btnPaymentNext = stBottomPanelPaymentEntry.GetNextContainer();
            GrPaymentEntry.Children.Add(stBottomPanelPaymentEntry, 0, 2);
            CentralPaymentEntry.Children.Add(GrPaymentEntry);

            //блок с реквизитами для готового платежа
            slPaySourceInfo = DalroNo.CreatorClass.CreatorStack(new StackLayout() 
            {
                Margin = 0, Padding = 0, Spacing = 0, Children = {
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest=10}, null, null, null, null),
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(5,0,0,0)}, "HS,HTS,FB", "CentralPanel_Text", "50", null, null, "*PaySource", null, null, null),
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest=10}, null, null, null, null),
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(5,0,0,0)}, "HC,VTC,LBW", "CentralPanel_Text", "60", null, "numbersource", null, null, null, null) ,
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(5,0,5,0)}, "HEE,HTE,VC,VTC,FB", "CentralPanel_Text", "60", null, "currencyiso", null, null, null, null) 
                }}, "OH", null, null, null ),
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(5,0,20,0)}, "HFE,HTS,VTC,LBT", "CentralPanel_Text", "60", null, "namesource", null, null, null, null) 
                }}, null, null, null, null ),
                new StackLayout() { HeightRequest=10}
                }
            }, "HFE", null, null, null);

            // Amount and fee block bound to pay_amount_FS and pay_fee_FS. The fee row also holds
            // an icon-font label that opens the help page through OnHelpButton_Reglament.
            StackPaymentAndFee = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, Children = {
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(10,0,0,0)}, "HS,HTS", "CentralPanel_Text", "50", null, null, "*Amount", null, null, null),
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(10,0,0,0)}, "HS,VE,BFT", "CentralPanel_Text", "130", null, "pay_amount_FS", null, null, null, null) ,
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(10,0,0,0)}, "HFE,VE", "CentralPanel_Text", "95", null, "pay_currencyiso", null, null, null, null) 
                }}, "OH,HFE", null, null, null ),
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest=20}, "HFE", null, null, null ),
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(10,0,0,0)}, "HS,HTS", "CentralPanel_Text", "50", null, null, "*Fee", null, null, null),
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(10,0,0,0)}, "HS,VE,BFT", "CentralPanel_Text", "100", null, "pay_fee_FS", null, null, null, null) ,
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(10,0,0,0)}, "HFE,VE", "CentralPanel_Text", "75", null, null, "*UAH", null, null, null),
                DalroNo.CreatorClass.CreatorLabel(new Label(), "HE,VE,HTC,VTC", "CentralPanel_Text", "100", "FA.Solid.LabelStyle", null, "\uF05A", null, OnHelpButton_Reglament, null),
                }}, "OH,HFE", null, null, null ),
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest=20}, "HFE", null, null, null ),
                }}, "HFE", null, null, null)
            }}, "HFE,VFE", null, null, null);

            // OTP entry created with the "Numeric" setting. DoApprovePayment and DoApproveSchedule
            // read it, clear it, and accept only a code that is exactly six digits after trimming.
            edtOtpCode = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry(), "VC, HTS,HS", "Numeric", "70", "*OtpCodePlaceholder", null, null, null);
            slOtpCode = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, IsVisible = false, Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(){Margin=new Thickness(10,0,0,0)}, "HS,HTS", "CentralPanel_Text", "50", null, null, "*EnterOtpCodeFin", null, null, null),
                edtOtpCode,
                DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false),
                DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest=10}, "HFE", null, null, null ),
            }}, "HFE", null, null, null);

            // Status block shown in the saved, executed and scheduled states: a large icon-font
            // label bound to pay_statuscolortext, with the step header below it.
            slPayStatusIndicator = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, IsVisible = false, Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "150", "FA.Light.LabelStyle", "pay_statuscolortext", null, null, null, null),
                DalroNo.CreatorClass.CreatorLabel(new Label(), "HCE,VE,HTC,VTS,LBT", "CentralPanel_Text", "50", null, "stepheader_formattedstr", null, null, null, null) ,
            }}, "HFE", null, null, null);

            // Scrollable summary holding source info, amount and fee, the OTP block and the status
            // block; DoChangeUI toggles each part separately.
            StackContainerPaymentAndFee = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = 0, Padding = 0, Spacing = 0, Children = {
                new DalroNo.StandartScrollView() { Content = DalroNo.CreatorClass.CreatorMaterialStack(new StackLayout() { Children = {
                    slPaySourceInfo,
                    StackPaymentAndFee,
                    slOtpCode,
                    slPayStatusIndicator
                }}, "List_Background", "HFE", 0, 0)}
            }}, "HFE,VFE", null, null, null);
            GrPaymentReady = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,76*,12*,2*", "*", null, null, false);
            GrPaymentReady.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("85"), Spacing = 0, Margin = new Thickness(0, 0, 0, 2), Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,LBT", "CentralPanel_Text", "50", null, "stepheader_formattedstr", null, null, null, null)
            } }, "OH,VFE", null, null, null), 0, 0);
            GrPaymentReady.Children.Add(StackContainerPaymentAndFee, 0, 1);
            // Ready-state bar for a normal payment with three actions: move to schedule setup, add
            // to basket, or add and pay now.
            grSaveButtons = new DalroNo.StandartButtonBottomNext("cancel", "PaymentToShedule", OnPaymentAddToSchedule, "next", "PaymentToBasket", OnPaymentAddToBasket,
                null, null, null, null, null, null, "exec", "PaymentNow", OnPaymentAddAndApprove);
            // The other bars start hidden. DoChangeUI makes at most one bar in GrPaymentReady
            // visible for any state, choosing by state and by _isScheduleService.
            grScheduleButtons = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnPaymentBack, "next", "PaymentToShedule", OnPaymentAddToSchedule);
            grScheduleButtons.IsVisible = false;
            grFinalButtons = new DalroNo.StandartButtonBottomNext("cancel", "PaymentToStartPg", OnPaymentGoToMain, "next", "GoToBasket", OnPaymentGoToBasket);
            grFinalButtons.IsVisible = false;
            grFinalScheduleButtons = new DalroNo.StandartButtonBottomNext("cancel", "PaymentToStartPg", OnPaymentGoToMain, "next", "AlertNotifyOk", OnScheduleReady);
            grFinalScheduleButtons.IsVisible = false;
            grApproveButtons = new DalroNo.StandartButtonBottomNext("cancel", "GoToBasket", OnPaymentGoToBasket, "next", "ApproveAction", OnApproveExecute);
            grApproveButtons.IsVisible = false;
            grApproveScheduleButtons = new DalroNo.StandartButtonBottomNext("cancel", "SchedulePaymentShow", OnPaymentGoToSchedule, "next", "SchedulePaymentApprove", OnApproveScheduleExecute);
            grApproveScheduleButtons.IsVisible = false;
            grApproveForScheduleButtons = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnPaymentBack, "next", "SchedulePaymentApprove", OnApproveScheduleExecute);
            grApproveForScheduleButtons.IsVisible = false;
            // All seven bars share row 2 of GrPaymentReady; they do not collide on screen because
            // at most one of them is visible.
            GrPaymentReady.Children.Add(grSaveButtons, 0, 2);
            GrPaymentReady.Children.Add(grScheduleButtons, 0, 2);
            GrPaymentReady.Children.Add(grFinalButtons, 0, 2);
            GrPaymentReady.Children.Add(grFinalScheduleButtons, 0, 2);
            GrPaymentReady.Children.Add(grApproveButtons, 0, 2);
            GrPaymentReady.Children.Add(grApproveScheduleButtons, 0, 2);
            GrPaymentReady.Children.Add(grApproveForScheduleButtons, 0, 2);
            CentralPaymentReady = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = new Thickness(15, 0, 0, 0), Spacing = 0, IsVisible = false }, "HFE,VFE", "ListInto_Background", null, null);
            CentralPaymentReady.Children.Add(GrPaymentReady);

            // Schedule settings view. DoScheduleSettings_Initialize fills it with values, and
            // DoAddToScheduleAndPrepareToApprove reads the user's choices back from it.
            contentTypeSchedule = new SprScheduleView();

            //контейнер
            ContainerPaymentSchedule = DalroNo.CreatorClass.CreatorStack(new StackLayout() 
            {
                Children =
                {
                    contentTypeSchedule
                }
            }, "HFE,VFE", null, null, null);

            //кнопки внизу - сохранить
            grSaveSchedule = new DalroNo.StandartButtonBottomNext("cancel", "ReturnStep", OnScheduleBack, "next", "NextStep", OnScheduleNext);
            GrPaymentSchedule = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,76*,12*,2*", "*", null, null, false);
            GrPaymentSchedule.Children.Add(DalroNo.CreatorClass.CreatorStack(new StackLayout() { HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("85"), Spacing = 0, Margin = new Thickness(0, 0, 0, 2), Children = {
                DalroNo.CreatorClass.CreatorLabel(new Label(), "HCE,VCE,HTC,VTC,LBT", "CentralPanel_Text", "60", null, "stepheader_formattedstr", null, null, null, null)
            } }, "OH,VFE", null, null, null), 0, 0);
            GrPaymentSchedule.Children.Add(ContainerPaymentSchedule, 0, 1);
            GrPaymentSchedule.Children.Add(grSaveSchedule, 0, 2);
            CentralPaymentSchedule = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Margin = new Thickness(15, 0, 0, 0), Spacing = 0, IsVisible = false }, "HFE,VFE", "ListInto_Background", null, null);
            CentralPaymentSchedule.Children.Add(GrPaymentSchedule);
            
            // All four zones share column 0, row 1, so visibility alone picks the zone on screen.
            GrStartDatazone.Children.Add(CentralCurrentDatazone, 0, 1);
            GrStartDatazone.Children.Add(CentralPaymentEntry, 0, 1);
            GrStartDatazone.Children.Add(CentralPaymentReady, 0, 1);
            GrStartDatazone.Children.Add(CentralPaymentSchedule, 0, 1);
            StackLayoutStartDatazone.Children.Add(GrStartDatazone);

            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StackLayoutInfo_MoreInfo, 0, 2);
            // Added after the info block in the same row and spanning rows 2 to 6, so it is drawn
            // over the info block.
            StGrMain.Children.Add(StackLayoutStartDatazone, 0, 2);
            Grid.SetRowSpan(StackLayoutStartDatazone,5);

            // The popup layers span all seven rows and are added last so they cover the page. The
            // V pair is added after the ordinary pair and therefore lies above it.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);
            StGrMain.Children.Add(SlPopupShadowPageV, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPageV, 7);
            StGrMain.Children.Add(SlPopupPageV, 0, 0);
            Grid.SetRowSpan(SlPopupPageV, 7);
            NavigationPage.SetHasNavigationBar(this, false);
            // The schedule view shows its own popups on the ordinary popup layer.
            contentTypeSchedule.SetStackPopUp(SlPopupPage, SlPopupShadowPage);

            this.Content = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Children = { StSlEmptyHaeder, StGrMain, } }, "HFE,VFE", "ListInto_Background", null, null);

            //настройка формата строки списка
            lstPaySources.ItemTemplate = new DataTemplate(() =>
            {
                // Each cell gets a single-tap recognizer whose CommandParameter is bound to the
                // item's _currnumber. OnEntryPaymentSelected parses that number and uses it as an
                // index into PaySources.
                lstPaySourcesCell vCell = new lstPaySourcesCell();
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += OnEntryPaymentSelected;
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                vCell.grView.GestureRecognizers.Add(tapGestureRecognizer);
                return vCell;
            });
            // ItemTapped only clears the selection, ItemSelected starts the payment, and
            // pull-to-refresh reloads the sources through DoLoad.
            lstPaySources.ItemTapped += OnListItemTapped;
            lstPaySources.ItemSelected += OnListItemSelected;
            lstPaySources.Refreshing += OnListRefresh;

            // this_payment must exist before DoInitialize, because the refresh there reads bound
            // properties that use it.
            this_payment = new PaymentClass();
            DoInitialize();
            SetPopupData();
        }

        public void SetPopupData()
        {
            // Two separate sets of popup views, one per layer. The V layer gets only the wait,
            // info, error, request and menu views; it has no SprSelectView or SourcePaymentView.
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            SpView = new SprSelectView();
            SrView = new SourcePaymentView();

            WpViewV = new WaitPageView();
            InfoMsgViewV = new MessageInfoView();
            ErrViewV = new ErrorView();
            RegViewV = new RequestInfoView();
            MenuViewV = new MainMenuView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupPage.Children.Add(SpView);
            SlPopupPage.Children.Add(SrView);

            SlPopupPageV.Children.Add(WpViewV);
            SlPopupPageV.Children.Add(InfoMsgViewV);
            SlPopupPageV.Children.Add(ErrViewV);
            SlPopupPageV.Children.Add(RegViewV);
            SlPopupPageV.Children.Add(MenuViewV);
        }

        public void DoInitialize()
        {
            // Clears both sources, loads PaySources and the schedule reference lists with
            // Load(false) (DoLoad_PaySources uses Load(true)), binds the list, reads the client
            // address and refreshes the bindings. No payment mode is set here; one of the four
            // entry calls must follow.
            this_paysource = null;
            this_altsource = null;
            PaySources.Load(false);
            ScheduleTypes.Load(false);
            ScheduleFirst.Load(false);
            ScheduleDOW.Load(false);
            ScheduleDOM.Load(false);
            ScheduleUseOverdraft.Load(false);
            lstPaySources.ItemsSource = PaySources;
            App.GetClientAddress(out _addressid, out _addresstext);

            Internal_DoRefreshControls();
        }

        private void Internal_DoRefreshControls()
        {
            // Bindings are re-read only when a context changes, and these computed properties
            // raise no change notification, so every context is set to null and back to force the
            // bound labels to update. slPaySourceInfo binds to the source item itself, not to the
            // page.
            this.StSlNavigatePanel.SetHeaderText(this.pay_name);

            CentralCurrentDatazone.BindingContext = null;
            CentralCurrentDatazone.BindingContext = this;
            CentralPaymentEntry.BindingContext = null;
            CentralPaymentEntry.BindingContext = this;
            CentralPaymentReady.BindingContext = null;
            CentralPaymentReady.BindingContext = this;
            CentralPaymentSchedule.BindingContext = null;
            CentralPaymentSchedule.BindingContext = this;

            slPaySourceInfo.BindingContext = null;
            slPaySourceInfo.BindingContext = this_paysource;
            slPayStatusIndicator.BindingContext = null;
            slPayStatusIndicator.BindingContext = this;
        }

        public void BindToPayService(string idService, string idElement, string idVariant, string nameOfPay, string extParamName = "", string extParamValue = "")
        {
            // Starts a new single payment. Both old-id fields are cleared so DoStartPay takes the
            // StartNew path. When the app already has a current source, the list is skipped and
            // DoStartPay is queued on the main thread; otherwise the source list is shown.
            _isScheduleService = false;
            _idOldSchedule = "";
            _idOldPay = "";
            _idService = idService;
            _idElement = idElement;
            _idVariant = idVariant;
            _nameOfPay = nameOfPay;
            _extParamName = extParamName;
            _extParamValue = extParamValue;

            if (App.RootPg.GetCurrentItemSource() != null)
            { 
                this_paysource = App.RootPg.GetCurrentItemSource();
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoStartPay();
                });
            }
            else
            { DoShowPaySources(); }
        }

        public void CloneOldPayment(string idOldPay)
        {
            // Repeats an earlier payment. PreloadOld fills this_payment first, and the service ids
            // and name are then copied back from it, so the header and the fallback paths have
            // them. A non-empty _idOldPay makes DoStartPay use CloneOld.
            _isScheduleService = false;
            _idOldSchedule = "";
            _idService = "";
            _idElement = "";
            _idVariant = "";
            _nameOfPay = "";
            _extParamName = "";
            _extParamValue = "";
            _idOldPay = idOldPay;
            this_payment.PreloadOld(idOldPay);
            _idService = this_payment.sid;
            _idElement = this_payment.eid;
            _idVariant = this_payment.vid;
            _nameOfPay = this_payment.name;

            if (App.RootPg.GetCurrentItemSource() != null)
            {
                this_paysource = App.RootPg.GetCurrentItemSource();
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoStartPay();
                });
            }
            else
            { DoShowPaySources(); }
        }

        public void StartNewSchedule(string idService, string idElement, string idVariant, string nameOfPay, string extParamName, string extParamValue)
        {
            // Same as BindToPayService but in schedule mode, so the ready state offers only the
            // schedule bar and the page header gets the schedule prefix.
            _isScheduleService = true;
            _idOldSchedule = "";
            _idOldPay = "";
            _idService = idService;
            _idElement = idElement;
            _idVariant = idVariant;
            _nameOfPay = nameOfPay;
            _extParamName = extParamName;
            _extParamValue = extParamValue;

            if (App.RootPg.GetCurrentItemSource() != null)
            {
                this_paysource = App.RootPg.GetCurrentItemSource();
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoStartPay();
                });
            }
            else
            { DoShowPaySources(); }
        }

        public void ReplaceOldSchedule(string idOldSchedule)
        {
            // Edits an existing schedule. PreloadOldSchedule loads it, including the schedule_info
            // that DoScheduleSettings_Initialize reads later; the ids and name are taken from it,
            // and DoStartPay then uses CloneOldSchedule.
            _isScheduleService = true;
            _idOldSchedule = idOldSchedule;
            _idService = "";
            _idElement = "";
            _idVariant = "";
            _nameOfPay = "";
            _extParamName = "";
            _extParamValue = "";
            _idOldPay = "";
            this_payment.PreloadOldSchedule(idOldSchedule);
            _idService = this_payment.sid;
            _idElement = this_payment.eid;
            _idVariant = this_payment.vid;
            _nameOfPay = this_payment.name;

            if (App.RootPg.GetCurrentItemSource() != null)
            {
                this_paysource = App.RootPg.GetCurrentItemSource();
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoStartPay();
                });
            }
            else
            { DoShowPaySources(); }
        }

        public void DoShowPaySources()
        {
            // Back to the source list: the payment is cleared, the list zone is shown and the
            // bindings are refreshed. The mode and identifiers stay as they were, so picking a
            // source restarts the same flow through DoStartPay.
            this_payment.Clear();
            GC.Collect();
            DoChangeUI(c_ChangeUI_GetPaySource);
            Internal_DoRefreshControls();
        }

        private void DoScheduleSettings_Initialize()
        {
            // Sets up the schedule view's starting values. Defaults are no type, no day, both
            // flags "0", and an end date one year after today in dd.MM.yyyy; AddYears turns 29
            // February into 28 February. Outside schedule mode both flags become "1" and the
            // defaults are sent right away.
            DateTime vToday = DateTime.Now; vToday = vToday.Date;
            DateTime vDateEnd = vToday.AddYears(1);
            string x_schedid = "";
            string x_scheddow = "";
            string x_schedenableach = "0";
            string x_schedenablecredit = "0";
            // The quoted dots are literal separators; the end date stored with an old schedule is
            // parsed with the same pattern below.
            string x_scheduntil = vDateEnd.Date.ToString("dd'.'MM'.'yyyy");
            // Cleared so an alternative source from an earlier pass does not carry over; only a
            // replaced schedule refills it.
            this_altsource = null; 
            if (!_isScheduleService)
            {
                x_schedenableach = "1";
                x_schedenablecredit = "1";
                contentTypeSchedule.SetScheduleDataParams(x_schedid, x_scheddow, x_scheduntil, x_schedenableach, x_schedenablecredit, PaySources, this_altsource);
                return;
            }

            // Stored settings exist only when an old schedule is being replaced; each stored value
            // is accepted only if it matches an id in the loaded reference list, so an unknown
            // value keeps its default.
            if (_isScheduleService && _idOldSchedule != "")
            {
                if (this_payment.schedule_info != null)
                {
                    // The alternative source must match on both type and id. If several items
                    // match, the last one wins; if none match, this_altsource stays null.
                    if (this_payment.schedule_info.altid != "")
                    {
                        foreach (DalroNo.InputSourceItemClass vx in PaySources)
                        {
                            if (vx.typesource == this_payment.schedule_info.alttype && vx.idsource == this_payment.schedule_info.altid)
                            { 
                                this_altsource = vx; 
                            }
                        }
                    }

                    if (this_payment.schedule_info.schedid != "")
                    {
                        foreach (ScheduleTypeClass vx in ScheduleTypes)
                        {
                            if (vx.id == this_payment.schedule_info.schedid)
                            { x_schedid = vx.id; }
                        }
                    }
                    if (this_payment.schedule_info.scheddow != "")
                    {
                        foreach (DalroNo.SprItemClass vx in ScheduleDOW)
                        {
                            if (vx.id == this_payment.schedule_info.scheddow)
                            { x_scheddow = vx.id; }
                        }
                    }
                    // The day of month is placed in the same single day parameter as the weekday;
                    // DoAddToScheduleAndPrepareToApprove later reads it as weekday or day of month
                    // depending on the schedule type.
                    if (this_payment.schedule_info.scheddom != "")
                    {
                        foreach (DalroNo.SprItemClass vx in ScheduleDOM)
                        {
                            if (vx.id == this_payment.schedule_info.scheddom)
                            { x_scheddow = vx.id; }
                        }
                    }
                    if (this_payment.schedule_info.scheduntil != "")
                    {

                        // An end date that does not parse as dd.MM.yyyy is ignored and the
                        // one-year default is kept; a date that parses is re-formatted with the
                        // same pattern.
                        try
                        { x_scheduntil = DateTime.ParseExact(this_payment.schedule_info.scheduntil, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture).ToString("dd'.'MM'.'yyyy"); }
                        catch (Exception) { }
                    }
                    // Only the credit flag is taken from the old schedule; x_schedenableach stays
                    // "0" in schedule mode.
                    if (this_payment.schedule_info.schedenablecredit != "")
                    {
                        foreach (DalroNo.SprItemClass vx in ScheduleUseOverdraft)
                        {
                            if (vx.id == this_payment.schedule_info.schedenablecredit)
                            { x_schedenablecredit = vx.id; }
                        }
                    }
                }
            }

            contentTypeSchedule.SetScheduleDataParams(x_schedid, x_scheddow, x_scheduntil, x_schedenableach, x_schedenablecredit, PaySources, this_altsource);
        }

        private void Internal_HideZones()
        {
            // Hides every zone, block and button bar, so each DoChangeUI state starts from an
            // empty screen and turns on only what it needs.
            CentralCurrentDatazone.IsVisible = false;
            CentralPaymentEntry.IsVisible = false;
            CentralPaymentReady.IsVisible = false;
            CentralPaymentSchedule.IsVisible = false;

            slPaySourceInfo.IsVisible = false;
            slOtpCode.IsVisible = false;
            slPayStatusIndicator.IsVisible = false;
            grSaveButtons.IsVisible = false;
            grScheduleButtons.IsVisible = false;
            grApproveButtons.IsVisible = false;
            grApproveScheduleButtons.IsVisible = false;
            grApproveForScheduleButtons.IsVisible = false;
            grFinalButtons.IsVisible = false;
            grFinalScheduleButtons.IsVisible = false;
        }

        /// <summary>
        /// State codes for DoChangeUI: 0 to 5 are working steps, 101 to 103 are result states. A
        /// code not handled in the switch leaves the screen empty.
        /// </summary>
        private const byte c_ChangeUI_GetPaySource = 0;
        private const byte c_ChangeUI_PaymentEntry = 1;
        private const byte c_ChangeUI_PaymentReady = 2;
        private const byte c_ChangeUI_PaymentApprove = 3;
        private const byte c_ChangeUI_ScheduleSetting = 4;
        private const byte c_ChangeUI_ScheduleApprove = 5;
        private const byte c_ChangeUI_PaymentSaved = 101;
        private const byte c_ChangeUI_PaymentExecuted = 102;
        private const byte c_ChangeUI_PaymentScheduled = 103;

        private void DoChangeUI(byte changeUI)
        {
            Internal_HideZones();
            switch (changeUI)
            {
                case c_ChangeUI_GetPaySource: 
                    CentralCurrentDatazone.IsVisible = true;
                    return;

                case c_ChangeUI_PaymentEntry:
                    CentralPaymentEntry.IsVisible = true;
                    return;

                // Registered payment: source info plus the save bar, or the schedule bar in
                // schedule mode.
                case c_ChangeUI_PaymentReady:
                    slPaySourceInfo.IsVisible = true;
                    grSaveButtons.IsVisible = !_isScheduleService;
                    grScheduleButtons.IsVisible = _isScheduleService;
                    CentralPaymentReady.IsVisible = true;
                    return;

                case c_ChangeUI_PaymentApprove:
                    // The OTP block and approve bar are shown only when basket_count is the string
                    // "1". Any other count shows the status block with the final buttons instead.
                    if (this_payment.basket_count == "1")
                    {
                        slOtpCode.IsVisible = true;
                        grApproveButtons.IsVisible = true;
                        CentralPaymentReady.IsVisible = true;
                    }
                    else
                    {
                        slPayStatusIndicator.IsVisible = true;
                        grFinalButtons.IsVisible = true;
                        CentralPaymentReady.IsVisible = true;
                    }
                    return;

                case c_ChangeUI_ScheduleSetting:
                    // The schedule view is filled from the current payment every time this zone is
                    // entered, so earlier edits in it are reset.
                    DoScheduleSettings_Initialize();
                    CentralPaymentSchedule.IsVisible = true;
                    return;

                case c_ChangeUI_ScheduleApprove:
                    // OTP confirmation of a schedule. For a normal payment the cancel button opens
                    // the schedule page; in schedule mode it goes back a step through
                    // OnPaymentBack.
                    slOtpCode.IsVisible = true;
                    grApproveScheduleButtons.IsVisible = !_isScheduleService;
                    grApproveForScheduleButtons.IsVisible = _isScheduleService;
                    CentralPaymentReady.IsVisible = true;
                    return;

                // The saved and executed states look the same: the status block with go-to-main
                // and go-to-basket buttons.
                case c_ChangeUI_PaymentSaved:
                    slPayStatusIndicator.IsVisible = true;
                    grFinalButtons.IsVisible = true;
                    CentralPaymentReady.IsVisible = true;
                    return;

                case c_ChangeUI_PaymentExecuted:
                    slPayStatusIndicator.IsVisible = true;
                    grFinalButtons.IsVisible = true;
                    CentralPaymentReady.IsVisible = true;
                    return;
                
                case c_ChangeUI_PaymentScheduled:
                    // After a schedule is created the bar offers the main page or OnScheduleReady,
                    // which goes back to the schedule page.
                    slPayStatusIndicator.IsVisible = true;
                    grFinalScheduleButtons.IsVisible = true;
                    CentralPaymentReady.IsVisible = true;
                    return;
            }
        }

        public void DoLoad_PaySources()
        {
            // The list is hidden and unbound on the main thread before loading, and the chosen
            // source is dropped.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.lstPaySources.IsVisible = false;
                this.lstPaySources.ItemsSource = null;
            });
            this_paysource = null;

            if (this_payment == null) { return; }

            // Load(true) reloads the sources. A non-empty errorText is only recorded in
            // App.errorheader and App.errortext; the list is still rebound and shown.
            PaySources.Load(true);
            if (PaySources.errorText!="")
            {
                App.errorheader = this.StSlNavigatePanel.GetHeaderText();
                App.errortext = PaySources.errorText;
            }

            // After a refresh the list is rebound, scrolled to the first item when there is one,
            // and made visible again.
            Device.BeginInvokeOnMainThread(() =>
            {
                Internal_DoRefreshControls();

                this.lstPaySources.ItemsSource = PaySources;
                if (PaySources.Count > 0)
                { 
                    this.lstPaySources.ScrollTo(PaySources[0], ScrollToPosition.Start, false); 
                }
                this.lstPaySources.IsVisible = true;
            });
        }

        public void DoLoad()
        {
            if (this_payment == null) { return; }

            // Reloads only while the source list zone is visible; in any other state a refresh
            // does nothing.
            if (CentralCurrentDatazone.IsVisible)
            {
                DoLoad_PaySources();
            }
        }

        // выбор источника => запуск процесса => проверка => формирование страницы с формой
        private void DoStartPay()
        {
            // Starts the process for this_paysource in the mode set earlier: a replaced schedule
            // first, then a cloned payment, otherwise a new payment. On success the entry zone is
            // shown and filled on the main thread; App.errorheader is set whether or not the start
            // succeeded.
            if (this_payment == null) { return; }

            bool vStartAvaliable = false;
            // The client address id is passed to the payment before the process starts.
            this_payment.SetAddressId(_addressid);
            if (_idOldSchedule != "")
            { vStartAvaliable = this_payment.CloneOldSchedule(this_paysource, _idOldSchedule); }
            else if (_idOldPay != "")
            { vStartAvaliable = this_payment.CloneOld(this_paysource, _idOldPay); }
            else
            { vStartAvaliable = this_payment.StartNew(this_paysource, _idService, _idElement, _idVariant, _nameOfPay, _extParamName, _extParamValue); }

            if (vStartAvaliable)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoChangeUI(c_ChangeUI_PaymentEntry);
                    DoBuildEntryContent();
                });
            }
            App.errorheader = this.StSlNavigatePanel.GetHeaderText();
        }

        // контроль корректности и готовности => выполнение шага платежа => формирование страницы с формой

        //проверка готовности
        private bool DoValidateBeforeProceedToNextStep()
        {
            // Validates the current fields. On the first error it records the message, shows a
            // one-button message on the ordinary popup layer and returns false.
            if (this_payment == null) { return false; }

            string vValidErrStr = DoValidateEntryContent();
            if (vValidErrStr != "")
            {
                App.errorheader = this.StSlNavigatePanel.GetHeaderText();
                App.errortext = vValidErrStr;
                App.RootPg.showAppMessage2(1, vValidErrStr, this.StSlNavigatePanel.GetHeaderText(), DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                return false;
            }
            return true;
        }

        //переход
        private void DoProceedToNextStep()
        {
            // Submits the current step with two empty arguments. The command "register" means
            // entry is finished and the ready summary is shown; any other command means another
            // step follows, so only the fields are rebuilt in the entry zone. A failed submit
            // leaves the screen as it is.
            if (this_payment == null) { return; }

            if (this_payment.SubmitCurrentStep("", ""))
            {
                if (this_payment.command == "register")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DoChangeUI(c_ChangeUI_PaymentReady);
                        DoBuildEntryContent();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DoBuildEntryContent();
                    });
                }
            }
            App.errorheader = this.StSlNavigatePanel.GetHeaderText();
        }


        //Добавить в корзину
        private void DoAddToBasket()
        {
            if (this_payment == null) { return; }
            // Only the "register" command is accepted, which is the state in which
            // DoProceedToNextStep showed the ready summary; otherwise a not-entered error is
            // recorded.
            if (this_payment.command != "register")
            {
                App.errorheader = LocalesClass.GetMessage("BtnPayment_ToBasket");
                App.errortext = LocalesClass.GetMessage("MsgErr_PayNotEntered");
                return;
            }

            if (this_payment.SubmitCurrentStep("", ""))
            {
                // An empty command together with a payid means the payment was saved, so the saved
                // state is shown; otherwise the returned fields are rebuilt in place.
                if (this_payment.command == "" && this_payment.payid != "")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DoBuildEntryContent();
                        DoChangeUI(c_ChangeUI_PaymentSaved);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DoBuildEntryContent();
                    });
                }
            }
            App.errorheader = LocalesClass.GetMessage("BtnPayment_ToBasket");
        }

        //Добавить в корзину и перейти к подтверждению
        private void DoAddToBasketAndPrepareToApprove()
        {
            // Saves the payment as DoAddToBasket does and then calls ApprovePrepare. On success
            // the approve state is queued after the saved state, so the approve state is the one
            // applied last.
            if (this_payment == null) { return; }
            if (this_payment.command != "register")
            {
                App.errorheader = LocalesClass.GetMessage("HdrPayment_Approving");
                App.errortext = LocalesClass.GetMessage("MsgErr_PayNotEntered");
                return;
            }

            if (this_payment.SubmitCurrentStep("", ""))
            {
                if (this_payment.command == "" && this_payment.payid != "")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DoBuildEntryContent();
                        DoChangeUI(c_ChangeUI_PaymentSaved);
                    });

                    if (this_payment.ApprovePrepare())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Internal_DoRefreshControls();
                            DoChangeUI(c_ChangeUI_PaymentApprove);
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DoBuildEntryContent();
                    });
                }
            }
            App.errorheader = LocalesClass.GetMessage("HdrPayment_Approving");
        }

        //Подтверждение оплаты: шаг 2. Запрос OTP, вызов подтверждения, анализ результата.
        private void DoApprovePayment()
        {
            if (this_payment == null) { return; }

            // The code is read and then the entry is cleared on the main thread whether or not the
            // code is valid.
            string vOtp = edtOtpCode.Text ?? "";
            Device.BeginInvokeOnMainThread(() =>
            {
                edtOtpCode.Text = "";
            });

            vOtp = vOtp.Trim();
            // Only a trimmed six-digit code passes; for example " 123456 " is accepted, while
            // "12345" or "12345a" record an incorrect-OTP error.
            if (vOtp.Length!=6 || !StrUtilsClass.StrIsDigitsOnly(vOtp))
            {
                App.errorheader = LocalesClass.GetMessage("BtnPayment_PayNow");
                App.errortext = LocalesClass.GetMessage("MsgErr_IncorrectOtp");
                return;
            }

            // When ApproveExecute succeeds, the executed state is shown; the headers below are set
            // in every case where validation passed.
            if (this_payment.ApproveExecute(vOtp))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Internal_DoRefreshControls();
                    DoChangeUI(c_ChangeUI_PaymentExecuted);
                });
            }

            App.errorheader = LocalesClass.GetMessage("HdrPayment_Approving");
            App.successheader = LocalesClass.GetMessage("BtnPayment_PayNow");
        }

        //Поставить в очередь по графику
        private void DoAddToScheduleAndPrepareToApprove()
        {
            if (this_payment == null) { return; }
            // Both the payment and the pay source are needed; without them the method returns
            // before setting any header.
            if (this_paysource == null) { return; }

            string vSchedidstr = "";
            string vScheduntilstr = "";
            string vScheddowstr = "0";
            string vSchedenableach = "0";
            string vSchedenablecredit = "";
            App.successheader = LocalesClass.GetMessage("ScheduleSetup");
            App.errorheader = LocalesClass.GetMessage("ScheduleSetup");
            // As with the basket, a schedule can only be made from the "register" state.
            if (this_payment.command != "register")
            {
                App.errortext = LocalesClass.GetMessage("MsgErr_PayNotEntered");
                return;
            }

            // The view returns all values through out parameters, including a new alternative
            // source that replaces this_altsource.
            contentTypeSchedule.GetScheduleDataParams(out vSchedidstr, out vScheddowstr, out vScheduntilstr, out vSchedenableach, out vSchedenablecredit, out this_altsource);

            // A null ACH flag from the view stops the method without setting any error text.
            if (vSchedenableach == null) { return; }

            string vScheddow = "";
            // For type "4" the single day parameter is used as the weekday and must not be empty;
            // for other types vScheddow stays empty.
            if (vSchedidstr == "4")
            {
                vScheddow = vScheddowstr;
                if (vScheddow == "")
                {
                    App.errortext = LocalesClass.GetMessage("MsgBadFilledParams");
                    return;
                }
            }
            string vScheddom = "";
            // For type "9" the same day parameter is used as the day of month and must not be
            // empty.
            if (vSchedidstr == "9")
            {
                vScheddom = vScheddowstr;
                if (vScheddom == "")
                {
                    App.errortext = LocalesClass.GetMessage("MsgBadFilledParams");
                    return;
                }
            }
            // Sources are compared by _currnumber, so choosing the pay source again as the
            // alternative one is rejected.
            if (this_altsource != null && this_altsource._currnumber == this_paysource._currnumber)
            {
                App.errortext = LocalesClass.GetMessage("MsgErr_AltSrcIsPaySrc");
                return;
            }

            if (this_payment.SubmitSchedule(_idOldSchedule, this_altsource, vSchedidstr, vScheddow, vScheddom, vSchedenableach, vScheduntilstr, vSchedenablecredit))
            {
                // An empty command together with a templateid means the schedule was created:
                // fields and bindings are refreshed and the scheduled state is shown. Otherwise
                // only the returned fields are rebuilt.
                if (this_payment.command == "" && this_payment.templateid != "")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DoBuildEntryContent();
                        Internal_DoRefreshControls();
                        DoChangeUI(c_ChangeUI_PaymentScheduled);
                    });
                    return;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DoBuildEntryContent();
                    });
                }
            }
        }

        //Подтверждение графика платежей: шаг 2. Запрос OTP, вызов подтверждения, анализ результата.
        private void DoApproveSchedule()
        {
            if (this_payment == null) { return; }

            // Same OTP handling as DoApprovePayment, but the code is sent to ApproveSchedule and
            // success shows the scheduled state.
            string vOtp = edtOtpCode.Text ?? "";
            Device.BeginInvokeOnMainThread(() =>
            {
                edtOtpCode.Text = "";
            });

            vOtp = vOtp.Trim();
            if (vOtp.Length != 6 || !StrUtilsClass.StrIsDigitsOnly(vOtp))
            {
                App.errorheader = LocalesClass.GetMessage("HdrPayment_ApprSchedule");
                App.errortext = LocalesClass.GetMessage("MsgErr_IncorrectOtp");
                return;
            }

            if (this_payment.ApproveSchedule(vOtp))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Internal_DoRefreshControls();
                    DoChangeUI(c_ChangeUI_PaymentScheduled);
                });
            }

            App.errorheader = LocalesClass.GetMessage("HdrPayment_ApprSchedule");
            App.successheader = LocalesClass.GetMessage("HdrPayment_ApprSchedule");
        }


        //для этапа ввода данных
        private string DoValidateEntryContent()
        {
            // Walks the generated views in screen order and asks this_payment to validate each
            // named value, stopping at the first non-empty message. Views are matched by their
            // runtime class name, so views of other classes, such as the filler and waiter labels,
            // have no name and are skipped.
            string vValidErrStr = "";
            bool vHasValidationError = false;

            foreach (View m_View in slPaymentEntryContainer.Children)
            {
                string strViewName = m_View.GetType().Name;
                string elementname = "";
                string elementvalue = "";
                string[] tempdata = null;
                // Reset for each view so an error flag does not carry over to the next one.
                vHasValidationError = false;

                switch (strViewName)
                {
                    case "InputLabelView": 
                        elementname = ((InputLabelView)m_View).ElementName;
                        elementvalue = ((InputLabelView)m_View).GetValue();
                        break;
                    case "InputTextView":
                        elementname = ((InputTextView)m_View).ElementName;
                        elementvalue = ((InputTextView)m_View).GetValue();
                        break;
                    case "InputIntegerView":
                        elementname = ((InputIntegerView)m_View).ElementName;
                        elementvalue = ((InputIntegerView)m_View).GetValue();
                        break;
                    case "InputDateView":
                        elementname = ((InputDateView)m_View).ElementName;
                        elementvalue = ((InputDateView)m_View).GetValue();
                        break;
                    case "InputDateIntervalView":
                        elementname = ((InputDateIntervalView)m_View).ElementName;
                        elementvalue = ((InputDateIntervalView)m_View).GetValue();
                        break;
                    case "InputMoneyView":
                        elementname = ((InputMoneyView)m_View).ElementName;
                        elementvalue = ((InputMoneyView)m_View).GetValue();
                        break;
                    case "InputMoneyFamilyAFMainView":
                        elementname = ((InputMoneyFamilyAFMainView)m_View).ElementName;
                        elementvalue = ((InputMoneyFamilyAFMainView)m_View).GetValue();
                        // The family, list and car views also pass extra data, and the family and
                        // counter views pass their own validation state to ValidateNewValue.
                        tempdata = ((InputMoneyFamilyAFMainView)m_View).vOutData;
                        vHasValidationError = ((InputMoneyFamilyAFMainView)m_View).HasValidationError();
                        break;
                    case "InputMoneyFamilyAFDMainView":
                        elementname = ((InputMoneyFamilyAFDMainView)m_View).ElementName;
                        elementvalue = ((InputMoneyFamilyAFDMainView)m_View).GetValue();
                        tempdata = ((InputMoneyFamilyAFDMainView)m_View).vOutData;
                        vHasValidationError = ((InputMoneyFamilyAFDMainView)m_View).HasValidationError();
                        break;
                    case "InputMoneyFamilyAFEMainView":
                        elementname = ((InputMoneyFamilyAFEMainView)m_View).ElementName;
                        elementvalue = ((InputMoneyFamilyAFEMainView)m_View).GetValue();
                        tempdata = ((InputMoneyFamilyAFEMainView)m_View).vOutData;
                        vHasValidationError = ((InputMoneyFamilyAFEMainView)m_View).HasValidationError();
                        break;
                    case "InputMoneyFamilyACMainView": 
                        elementname = ((InputMoneyFamilyACMainView)m_View).ElementName;
                        elementvalue = ((InputMoneyFamilyACMainView)m_View).GetValue();
                        tempdata = ((InputMoneyFamilyACMainView)m_View).vOutData;
                        vHasValidationError = ((InputMoneyFamilyACMainView)m_View).HasValidationError();
                        break;
                    case "InputMoneyFamilyACEMainView": 
                        elementname = ((InputMoneyFamilyACEMainView)m_View).ElementName;
                        elementvalue = ((InputMoneyFamilyACEMainView)m_View).GetValue();
                        tempdata = ((InputMoneyFamilyACEMainView)m_View).vOutData;
                        vHasValidationError = ((InputMoneyFamilyACEMainView)m_View).HasValidationError();
                        break;
                    case "InputCounterVodoMainView":
                        elementname = ((InputCounterVodoMainView)m_View).ElementName;
                        elementvalue = ((InputCounterVodoMainView)m_View).GetValue();
                        vHasValidationError = ((InputCounterVodoMainView)m_View).HasValidationError();
                        break;
                    case "InputCounterFamilyMainView":
                        elementname = ((InputCounterFamilyMainView)m_View).ElementName;
                        elementvalue = ((InputCounterFamilyMainView)m_View).GetValue();
                        vHasValidationError = ((InputCounterFamilyMainView)m_View).HasValidationError();
                        break;
                    case "InputListView": 
                        elementname = ((InputListView)m_View).ElementName;
                        elementvalue = ((InputListView)m_View).GetValue();
                        tempdata = ((InputListView)m_View).vOutRow;
                        break;
                    case "InputCarView": 
                        elementname = ((InputCarView)m_View).ElementName;
                        elementvalue = ((InputCarView)m_View).GetValue();
                        tempdata = ((InputCarView)m_View).vOutRow;
                        break;
                    case "InputButtonView":
                        elementname = ((InputButtonView)m_View).ElementName;
                        elementvalue = ((InputButtonView)m_View).GetValue();
                        break;
                }

                // Views with an empty name are skipped; the first error message ends the loop and
                // is returned.
                if (elementname!="")
                {
                    if (vValidErrStr != "") { break; }
                    vValidErrStr = this_payment.ValidateNewValue(elementname, elementvalue, tempdata, vHasValidationError);
                    if (vValidErrStr != "") { break; }
                }
            }
            return vValidErrStr;
        }

        private void Internal_BuildDebugField(PaymentFieldClass field)
        {
            InputLabelView vTempInput = new InputLabelView();
            vTempInput.ElementName = field.tag;
            vTempInput.ElementPrompt = "DEBUG:  " + field.style_type + "  [ " + field.style_pragma + " ]\n" + field.style + "\n" + field.prompt;
            vTempInput.ElementStyle = "label align=left";
            vTempInput.SetValue(field.value);
            slPaymentEntryContainer.Children.Add(vTempInput);
        }

        private void Internal_BuildFinalizationBlock()
        {
            // Adds a transparent filler below the fields, sized to the parent height minus the
            // last view's height. For example, a parent of 600 and a last view of 80 give 520; a
            // result of zero or less falls back to 10 percent of the parent. Nothing is added to
            // an empty container.
            if (slPaymentEntryContainer.Children.Count == 0) { return; }
            var vLastHeight = slPaymentEntryContainer.Children[slPaymentEntryContainer.Children.Count - 1].Height;
            var vRemHeight = slPaymentEntryParent.Height - vLastHeight;
            if (vRemHeight <= 0) { vRemHeight = 0.1 * slPaymentEntryParent.Height; }
            Label vLbl = new Label()
            { 
                BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.Start, HeightRequest = vRemHeight, MinimumHeightRequest = vRemHeight
            };
            slPaymentEntryContainer.Children.Add(vLbl);
        }

        private void Internal_BuildWaiterBlock()
        {
            // A centred grey loading label half as tall as the parent, shown while a step without
            // visible fields is submitted automatically.
            var vRemHeight = 0.5 * slPaymentEntryParent.Height;
            Label vLbl = new Label() { 
                 BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = vRemHeight, MinimumHeightRequest = vRemHeight,
                 HorizontalTextAlignment = TextAlignment.Center,
                 VerticalTextAlignment = TextAlignment.Center,
                 FontSize = (int)DalroNo.PrgConstants.GetRealHeightSize("80"),
                 TextColor = Color.Gray,
                 Text = DalroNo.LocalesClass.GetMessage("LoadingData")
            };
            slPaymentEntryContainer.Children.Add(vLbl);
        }

        private bool Internal_CheckShowIf(PaymentFieldClass field)
        {
            // With no "check" style parameter the field is always shown. Otherwise it is shown
            // only while the tag named by "check" holds exactly the "showif" value; for example
            // check=kind, showif=2 shows it only when the kind tag is "2".
            string vcheckvalue = field.GetStyleParam_String("check");
            if (vcheckvalue == "") { return true; }
            string vcurrvalue = this_payment.GetTagValueByTagName(vcheckvalue);
            string vshowifvalue = field.GetStyleParam_String("showif");
            return vcurrvalue == vshowifvalue;
        }

        private void Internal_SetLastField(View lastField)
        {
            // Builds the Next chain: the previous text, integer or money view gets the new view as
            // ElementNext and this page as EntryPage. Only text, digits, account, plain money and
            // plain counter fields are passed in, so other views stay out of the chain.
            if (_lastField != null)
            {
                switch(_lastField.GetType().Name)
                {
                    case "InputTextView":
                        ((InputTextView)_lastField).ElementNext = lastField;
                        ((InputTextView)_lastField).EntryPage = this;
                        break;
                    case "InputIntegerView":
                        ((InputIntegerView)_lastField).ElementNext = lastField;
                        ((InputIntegerView)_lastField).EntryPage = this;
                        break;
                    case "InputMoneyView":
                        ((InputMoneyView)_lastField).ElementNext = lastField;
                        ((InputMoneyView)_lastField).EntryPage = this;
                        break;
                }
            }

            _lastField = lastField;
        }

        /// <summary>
        /// Last view in the Next chain; cleared at the start of every rebuild.
        /// </summary>
        private View _lastField = null;
        /// <summary>
        /// Rebuilds the entry area from this_payment.fieldsCollection. It clears the old views,
        /// creates one input view per field type, counts every field that takes part in the form,
        /// and underlines a label once a different kind of field follows it. Counted fields get a
        /// trailing filler and refreshed bindings.
        /// </summary>
        private async void DoBuildEntryContent()
        {
            _lastField = null;
            slPaymentEntryContainer.Children.Clear();
            GC.Collect();

            InputLabelView vLabelView = null;
            string vstr;
            string vtagvalue;
            int MustEnterFields = 0;

            foreach (PaymentFieldClass vField in this_payment.fieldsCollection)
            {
                // A pending label is underlined when the next field is a real input; hidden
                // fields, other labels and fields with an empty type keep it pending.
                if (vLabelView != null && vField.style_type != "" && vField.style_type != "hidden" && vField.style_type != "label") { vLabelView.ShowUnderline(); vLabelView = null; }

                switch (vField.style_type)
                {
                    case "text":
                        MustEnterFields++;
                        InputTextView vTextInput = new InputTextView();
                        vTextInput.SetStackPopUp(SlPopupPage, SlPopupShadowPage);
                        vTextInput.ElementName = vField.tag;
                        vTextInput.ElementPrompt = vField.prompt_readystr;
                        vTextInput.ElementStyle = vField.style;
                        vTextInput.SetValue(vField.value);
                        slPaymentEntryContainer.Children.Add(vTextInput);
                        Internal_SetLastField(vTextInput);
                        break;

                    case "digits":
                        MustEnterFields++;
                        InputIntegerView vDigitsInput = new InputIntegerView()
                        {
                            ElementName = vField.tag,
                            ElementPrompt = vField.prompt_readystr,
                            ElementStyle = vField.style,
                        };
                        vDigitsInput.SetValue(vField.value);
                        slPaymentEntryContainer.Children.Add(vDigitsInput);
                        Internal_SetLastField(vDigitsInput);
                        break;

                    case "account":
                        MustEnterFields++;
                        InputTextView vAccountText = new InputTextView()
                        {
                            ElementName = vField.tag,
                            ElementPrompt = vField.prompt_readystr,
                            ElementStyle = vField.style,
                        };
                        vAccountText.SetValue(vField.value);
                        slPaymentEntryContainer.Children.Add(vAccountText);
                        Internal_SetLastField(vAccountText);
                        break;

                    case "money":
                        if (vField.style_pragma != "" && vField.value == "" ) { break; }
                        switch (vField.style_pragma)
                        {
                            case "FMAF":
                                MustEnterFields++;
                                InputMoneyFamilyAFMainView vMoneyFamilyAFInput = new InputMoneyFamilyAFMainView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vMoneyFamilyAFInput.SetValue(vField.value);
                                slPaymentEntryContainer.Children.Add(vMoneyFamilyAFInput);
                                break;
                            case "FMAFD":
                                MustEnterFields++;
                                InputMoneyFamilyAFDMainView vMoneyFamilyAFDInput = new InputMoneyFamilyAFDMainView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vMoneyFamilyAFDInput.SetValue(vField.value);
                                slPaymentEntryContainer.Children.Add(vMoneyFamilyAFDInput);
                                break;
                            case "FMAFE":
                                MustEnterFields++;
                                InputMoneyFamilyAFEMainView vMoneyFamilyAFEInput = new InputMoneyFamilyAFEMainView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vMoneyFamilyAFEInput.SetValue(vField.value);
                                slPaymentEntryContainer.Children.Add(vMoneyFamilyAFEInput);
                                break;
                            default:
                                MustEnterFields++;
                                InputMoneyView vMoneyInput = new InputMoneyView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vMoneyInput.SetValue(vField.value);
                                slPaymentEntryContainer.Children.Add(vMoneyInput);
                                Internal_SetLastField(vMoneyInput);
                                break;
                        }
                        break;

                    case "date":
                        MustEnterFields++;
                        InputDateView vDateInput = new InputDateView()
                        {
                            ElementName = vField.tag,
                            ElementPrompt = vField.prompt_readystr,
                            ElementStyle = vField.style,
                        };
                        vDateInput.SetValue(vField.value);
                        slPaymentEntryContainer.Children.Add(vDateInput);
                        break;

                    case "interval":
                        MustEnterFields++;
                        InputDateIntervalView vIntervalInput = new InputDateIntervalView()
                        {
                            ElementName = vField.tag,
                            ElementPrompt = vField.prompt_readystr,
                            ElementStyle = vField.style,
                        };
                        vIntervalInput.SetValue(vField.value);
                        slPaymentEntryContainer.Children.Add(vIntervalInput);
                        break;

                    case "label":
                        MustEnterFields++;
                        InputLabelView vLabelInput = new InputLabelView()
                        {
                            ElementName = vField.tag,
                            ElementPrompt = vField.prompt_readystr,
                            ElementStyle = vField.style,
                        };
                        vLabelInput.SetValue(vField.value);
                        slPaymentEntryContainer.Children.Add(vLabelInput);
                        // Between two labels, the earlier one is underlined only when the new
                        // label has both a prompt and a value.
                        if (vLabelView != null && vField.prompt_readystr != "" && vField.value != "") { vLabelView.ShowUnderline(); }
                        vLabelView = vLabelInput;
                        break;

                    case "list":
                    case "table":
                        MustEnterFields++;
                        InputListView vListInput = new InputListView();
                        vListInput.SetStackPopUp(SlPopupPage, SlPopupShadowPage);
                        vListInput.ElementName = vField.tag;
                        vListInput.ElementPrompt = vField.prompt_readystr;
                        vListInput.ElementStyle = vField.style;
                        vListInput.SetValue(vField.value);
                        //ниже - если есть параметр f1 - подставляем его для стиля
                        vstr = vField.GetStyleParam_String("f1");
                        // The f1 parameter names another tag, and that tag's current value is
                        // passed to SetItemValue.
                        if (vstr != "") { 
                            string vStylef1val = this_payment.GetTagValueByTagName(vstr);
                            vListInput.SetItemValue(vStylef1val); 
                        }
                        slPaymentEntryContainer.Children.Add(vListInput);
                        break;

                    case "counter":
                        if (vField.style_pragma != "" && vField.value == "" || !Internal_CheckShowIf(vField)) { break; }
                        switch (vField.style_pragma)
                        {
                            case "FMCNTCOMPLEX":
                                //loadSubservices
                                vstr = vField.GetStyleParam_String("subservices");
                                vtagvalue = "";
                                if (vstr != "") { vtagvalue = this_payment.GetTagValueByTagName(vstr); }
                                // Without the value of the tag named by "subservices" no view is
                                // created and the field is not counted.
                                if (vtagvalue == "") { break; }
                                MustEnterFields++;
                                InputMoneyFamilyACMainView vCounterComplexInput = new InputMoneyFamilyACMainView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vCounterComplexInput.LoadCounters(vField.value);
                                vCounterComplexInput.LoadSubservices(vtagvalue);
                                slPaymentEntryContainer.Children.Add(vCounterComplexInput);
                                break;
                            case "FMACE":
                                //loadSubservices
                                vstr = vField.GetStyleParam_String("subservices");
                                vtagvalue = "";
                                if (vstr != "") { vtagvalue = this_payment.GetTagValueByTagName(vstr); }
                                if (vtagvalue == "") { break; }
                                MustEnterFields++;
                                InputMoneyFamilyACEMainView vCounterCommunalInput = new InputMoneyFamilyACEMainView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vCounterCommunalInput.LoadCounters(vField.value);
                                vCounterCommunalInput.LoadSubservices(vtagvalue);
                                slPaymentEntryContainer.Children.Add(vCounterCommunalInput);
                                break;
                            case "FMCNT":
                                MustEnterFields++;
                                InputCounterFamilyMainView vCounterMainInput = new InputCounterFamilyMainView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vCounterMainInput.SetValue(vField.value);
                                slPaymentEntryContainer.Children.Add(vCounterMainInput);
                                break;
                            case "OBCNTWATER":
                                MustEnterFields++;
                                InputCounterVodoMainView vCounterVodoInput = new InputCounterVodoMainView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vCounterVodoInput.SetValue(vField.value);
                                slPaymentEntryContainer.Children.Add(vCounterVodoInput);
                                break;
                            default:
                                MustEnterFields++;
                                InputIntegerView vCounterInput = new InputIntegerView()
                                {
                                    ElementName = vField.tag,
                                    ElementPrompt = vField.prompt_readystr,
                                    ElementStyle = vField.style,
                                };
                                vCounterInput.SetValue(vField.value);
                                slPaymentEntryContainer.Children.Add(vCounterInput);
                                Internal_SetLastField(vCounterInput);
                                break;
                        }
                        break;

                    case "car":
                        MustEnterFields++;
                        InputCarView vCarInput = new InputCarView()
                        {
                            ElementName = vField.tag,
                            ElementPrompt = vField.prompt_readystr,
                            ElementStyle = vField.style,
                        };
                        //смотрим на тегЗначения для transport, schema, free, busy, seats
                        vstr = vField.GetStyleParam_String("transport");
                        vtagvalue = "";
                        if (vstr != "") { vtagvalue = this_payment.GetTagValueByTagName(vstr); }
                        // The transport value falls back to "rw" when the parameter or its tag
                        // value is empty; schema, free, busy and seats fall back to empty.
                        if (vtagvalue == "")
                        { vtagvalue = "rw"; }
                        vCarInput.vParamTransport = vtagvalue;
                        vstr = vField.GetStyleParam_String("schema");
                        vtagvalue = "";
                        if (vstr != "") { vtagvalue = this_payment.GetTagValueByTagName(vstr); }
                        vCarInput.vParamSchema = vtagvalue;
                        vstr = vField.GetStyleParam_String("free");
                        vtagvalue = "";
                        if (vstr != "") { vtagvalue = this_payment.GetTagValueByTagName(vstr); }
                        vCarInput.vParamFree = vtagvalue;
                        vstr = vField.GetStyleParam_String("busy");
                        vtagvalue = "";
                        if (vstr != "") { vtagvalue = this_payment.GetTagValueByTagName(vstr); }
                        vCarInput.vParamBusy = vtagvalue;
                        vstr = vField.GetStyleParam_String("seats");
                        vtagvalue = "";
                        if (vstr != "") { vtagvalue = this_payment.GetTagValueByTagName(vstr); }
                        vCarInput.vParamSeats = vtagvalue;
                        vCarInput.SetValue(vField.value);
                        vCarInput.EntryPage = this;
                        slPaymentEntryContainer.Children.Add(vCarInput);
                        break;

                    case "button": 
                        MustEnterFields++;
                        InputButtonView vButtonInput = new InputButtonView()
                        {
                            ElementName = vField.tag,
                            ElementPrompt = vField.prompt_readystr,
                            ElementStyle = vField.style,
                        };
                        vButtonInput.SetValue(vField.value);
                        vButtonInput.EntryPage = this;
                        slPaymentEntryContainer.Children.Add(vButtonInput);
                        break;

                    // Hidden fields create no view and are not counted.
                    case "hidden": break;

                    default:
                        // Any other type is counted and shown as a debug field.
                        MustEnterFields++;
                        Internal_BuildDebugField(vField);
                        break;
                }
            }

            // The Next button closes the chain, so the last chained field moves on to it.
            Internal_SetLastField(btnPaymentNext);
            //последний если "label"
            if (vLabelView != null) { vLabelView.ShowUnderline(); vLabelView = null; }

            //если все скрыто, но идет процесс
            if (MustEnterFields == 0 && this_payment.command != "" && this_payment.command != "register" && this_payment.command != "schedule")
            {
                // If nothing was counted but the process is still running, the step is validated
                // and submitted on its own under the V popup layer. DoProceedToNextStep rebuilds
                // the content again, so several hidden steps in a row are passed one after
                // another; the method returns without adding a filler.
                Internal_BuildWaiterBlock();
                if (DoValidateBeforeProceedToNextStep())
                {
                    await App.RootPg.showWaitAsync2(DoProceedToNextStep, null, null, SlPopupPageV, SlPopupShadowPageV);
                }
                return;
            }

            // The filler is added only when at least one field was counted.
            if (MustEnterFields > 0) { Internal_BuildFinalizationBlock(); }
            Internal_DoRefreshControls();
        }

        private async void OnHelpButton_Reglament(object sender, EventArgs e)
        {
            // Pushes the help page with InfoName "reglament" under the guard. When the root page
            // asks for it, every handler waits the configured delay after its action before
            // clearing the guard.
            if (isActive) { return; }
            isActive = true;
            HelpViewerPage vHelpPage = new HelpViewerPage();
            vHelpPage.InfoName = "reglament";
            await Navigation.PushAsync(vHelpPage);
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
        }

        private async void OnPaymentBack(object sender, EventArgs e)
        {
            // Back from the entry or approve state. When the source came from the app there is no
            // list to return to, so the page is removed; otherwise a yes/no question is shown with
            // OnPaymentBack_Callback as its callback.
            if (isActive) { return; }
            isActive = true;
            if (App.RootPg.GetCurrentItemSource() != null)
            {
                Navigation.RemovePage(this);
                isActive = false;
            }
            else
            {
                App.RootPg.showAppMessage2(2, _nameOfPay, LocalesClass.GetMessage("HdrPayment_GoBack") + "?", LocalesClass.GetMessage("Yes"), LocalesClass.GetMessage("No"), OnPaymentBack_Callback, SlPopupPage, SlPopupShadowPage);
            }
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
        }

        public async void OnPaymentBack_Callback()
        {
            // Shows the source list again and then checks whether the session has ended.
            DoShowPaySources();
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void OnPaymentCancelled(object sender, EventArgs e)
        {
            // Leaves at once when no source was chosen, when the source came from the app, or when
            // the payment is already saved (empty command with a payid). Otherwise it asks for
            // confirmation, with schedule wording in schedule mode.
            if (isActive) { return; }
            isActive = true;
            if (this_paysource == null || App.RootPg.GetCurrentItemSource() != null || this_payment.command == "" && this_payment.payid != "")
            {
                OnPaymentCancelled_Callback();
            }
            else
            {
                string vQuestion = "";
                if (_isScheduleService)
                { vQuestion = LocalesClass.GetMessage("HdrPayment_CancelSched"); }
                else
                { vQuestion = LocalesClass.GetMessage("HdrPayment_Cancel"); }
                App.RootPg.showAppMessage2(2, _nameOfPay, vQuestion + "?", LocalesClass.GetMessage("Yes_Cancel"), LocalesClass.GetMessage("No_Continue"), OnPaymentCancelled_Callback, SlPopupPage, SlPopupShadowPage);
            }
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
        }

        public void OnPaymentCancelled_Callback()
        {
            // Removes this page from the navigation stack and then requests a garbage collection.
            Navigation.RemovePage(this);
            GC.Collect();
        }

        public async void OnPaymentNext(object sender, EventArgs e)
        {
            // Validation runs before the wait popup opens, and only a valid form is submitted
            // through DoProceedToNextStep.
            if (isActive) { return; }
            isActive = true;
            if (DoValidateBeforeProceedToNextStep())
            {
                await App.RootPg.showWaitAsync2(DoProceedToNextStep, null, null, SlPopupPage, SlPopupShadowPage);
            }
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            // Every main action ends with ReturnToLoginPageIfSessionEnded once the guard is released.
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public async void DoOnPaymentNext()
        {
            // Waits one second and then acts as if Next were pressed; if another action holds
            // isActive at that moment, the call is ignored.
            await Task.Delay(1000);
            OnPaymentNext(null, null);
        }

        public async void DoOnPaymentGoto(int intNewStep)
        {
            // Moves the process to the given step, passed as its decimal string, and submits it
            // without validating the current fields.
            if (isActive) { return; }
            isActive = true;
            this_payment.ChangeCurrentStep(intNewStep.ToString());
            await App.RootPg.showWaitAsync2(DoProceedToNextStep, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void OnPaymentAddToBasket(object sender, EventArgs e)
        {
            // Saves the payment to the basket under the wait popup.
            if (isActive) { return; }
            isActive = true;
            await App.RootPg.showWaitAsync2(DoAddToBasket, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void OnPaymentAddToSchedule(object sender, EventArgs e)
        {
            // Opens the schedule settings without a server call. DoChangeUI fills the schedule
            // view, and the refresh makes the header show the schedule title.
            if (isActive) { return; }
            isActive = true;
            DoChangeUI(c_ChangeUI_ScheduleSetting);
            Internal_DoRefreshControls();
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
        }

        private async void OnPaymentAddAndApprove(object sender, EventArgs e)
        {
            // Saves the payment and prepares OTP approval under the wait popup.
            if (isActive) { return; }
            isActive = true;
            await App.RootPg.showWaitAsync2(DoAddToBasketAndPrepareToApprove, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void OnApproveExecute(object sender, EventArgs e)
        {
            // Runs payment approval with the entered OTP under the wait popup.
            if (isActive) { return; }
            isActive = true;
            await App.RootPg.showWaitAsync2(DoApprovePayment, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void OnApproveScheduleExecute(object sender, EventArgs e)
        {
            // Runs schedule approval with the entered OTP under the wait popup.
            if (isActive) { return; }
            isActive = true;
            await App.RootPg.showWaitAsync2(DoApproveSchedule, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private void OnOtpCompleted(object sender, EventArgs e)
        {
            // Starts approval once the trimmed code has six characters, choosing payment or
            // schedule approval by which approve bar is visible; the digits-only check happens in
            // the worker.
            if (edtOtpCode.Text.Trim().Length != 6) { return; }
            if (grApproveButtons.IsVisible)
            {
                OnApproveExecute(sender, e);
                return;
            }
            if (grApproveScheduleButtons.IsVisible || grApproveForScheduleButtons.IsVisible)
            {
                OnApproveScheduleExecute(sender, e);
            }
        }

        private async void OnScheduleBack(object sender, EventArgs e)
        {
            // From the schedule settings: removes the page when the source came from the app,
            // otherwise goes back to the ready summary.
            if (isActive) { return; }
            isActive = true;
            if (App.RootPg.GetCurrentItemSource() != null)
            {
                isActive = false;
                Navigation.RemovePage(this);
            }
            else
            {
                DoChangeUI(c_ChangeUI_PaymentReady);
                Internal_DoRefreshControls();
            }
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
        }

        private async void OnScheduleNext(object sender, EventArgs e)
        {
            // Validates and submits the schedule settings under the wait popup.
            if (isActive) { return; }
            isActive = true;
            await App.RootPg.showWaitAsync2(DoAddToScheduleAndPrepareToApprove, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void OnPaymentGoToMain(object sender, EventArgs e)
        {
            // Pops back to the root page and then requests a garbage collection.
            if (isActive) { return; }
            isActive = true;
            await Navigation.PopToRootAsync();
            GC.Collect();
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
        }

        private async void OnPaymentGoToBasket(object sender, EventArgs e)
        {
            // Loads a new basket page under the wait popup. If App.errortext is then non-empty,
            // this page is just popped; otherwise the basket page is inserted below this page and
            // this page is popped, so the basket takes its place in the stack.
            if (isActive) { return; }
            isActive = true;
            BasketPage pageWBasket = new BasketPage();
            await App.RootPg.showWaitAsync2(pageWBasket.DoBasketTo, pageWBasket.DoBasketToOk, null, SlPopupPage, SlPopupShadowPage);
            if (App.errortext != "")
            {
                await Navigation.PopAsync();
            }
            else
            {
                Navigation.InsertPageBefore(pageWBasket, this);
                // With ConfigureAwait(false) the code after this await may continue off the main
                // thread.
                await Navigation.PopAsync().ConfigureAwait(false);
            }
            GC.Collect();
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void OnPaymentGoToSchedule(object sender, EventArgs e)
        {
            // Same pattern as OnPaymentGoToBasket, but it loads and shows a new schedule page.
            if (isActive) { return; }
            isActive = true;
            SchedulePage pageWSchedule = new SchedulePage();
            await App.RootPg.showWaitAsync2(pageWSchedule.DoScheduleTo, pageWSchedule.DoScheduleToOk, null, SlPopupPage, SlPopupShadowPage);
            if (App.errortext != "")
            {
                await Navigation.PopAsync();
            }
            else
            {
                Navigation.InsertPageBefore(pageWSchedule, this);
                await Navigation.PopAsync().ConfigureAwait(false);
            }
            GC.Collect();
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        private async void DoReturnToSchedulePage()
        {
            // Finds the first SchedulePage in the navigation stack. If there is one, it calls
            // OnButClosePaymentOnceClicked on it and reloads it under the wait popup; this page is
            // removed in either case.
            SchedulePage vSchedulePage = null;
            foreach (Page vPage in Navigation.NavigationStack)
            {
                if (vPage.GetType().Name == "SchedulePage")
                {
                    vSchedulePage = (SchedulePage)vPage;
                    break;
                }
            }
            if (vSchedulePage != null)
            {
                vSchedulePage.OnButClosePaymentOnceClicked(null, null);
                await App.RootPg.showWaitAsync2(vSchedulePage.DoScheduleTo, vSchedulePage.DoScheduleToOk, null, SlPopupPage, SlPopupShadowPage);
            }
            Navigation.RemovePage(this);
        }

        private async void OnScheduleReady(object sender, EventArgs e)
        {
            // Called from the scheduled state. DoReturnToSchedulePage is async void and is not
            // awaited, so the guard is cleared without waiting for it to finish.
            if (isActive) { return; }
            isActive = true;
            DoReturnToSchedulePage();
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        protected bool DoBackpedal()
        {
            // Maps back to the current state: entry zone to OnPaymentBack, schedule zone to
            // OnScheduleBack, ready state with the save bar to OnPaymentCancelled, each returning
            // false. Any other state removes the page at once, keeps isActive set so no further
            // handler runs, and returns true.
            if (CentralPaymentEntry.IsVisible)
            {
                OnPaymentBack(null, null);
            }
            else if (CentralPaymentSchedule.IsVisible)
            {
                OnScheduleBack(null, null);
            }
            else if (grSaveButtons.IsVisible)
            {
                OnPaymentCancelled(null, null);
            }
            else
            {
                isActive = true;
                Navigation.RemovePage(this);
                return true;
            }
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Always returns true to block the default back action. The real work is queued on the
            // main thread, and base.OnBackButtonPressed runs only when DoBackpedal has already
            // removed the page.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DoBackpedal())
                {
                    base.OnBackButtonPressed();
                }
            });
            return true;
        }

        public void ShowMessage(string vMessageText, string vHeadText)
        {
            // Records the message in App.errorheader and App.errortext and shows it with one OK
            // button on the ordinary popup layer.
            App.errorheader = vHeadText;
            App.errortext = vMessageText;
            App.RootPg.showAppMessage2(1, vMessageText, vHeadText, DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
        }

        private async void OnPendingDevelopment(object sender, EventArgs e)
        {
            await DisplayAlert("DEBUG", "Development pending action", "Dismiss");
        }

        private void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Starts the payment with the selected source under the wait popup and then clears the
            // selection.
            if (e.SelectedItem == null) { return; }
            if (isActive) { return; }
            isActive = true;
            this_paysource = (DalroNo.InputSourceItemClass)e.SelectedItem;
            await App.RootPg.showWaitAsync2(DoStartPay, null, null, SlPopupPage, SlPopupShadowPage);
            ((ListView)sender).SelectedItem = null;
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public async void OnEntryPaymentSelected(object sender, EventArgs e)
        {
            // The sender is the cell's grid; the CommandParameter of its first recognizer (the
            // bound _currnumber) is parsed and used as an index into PaySources. A value that does
            // not parse clears the guard and does nothing. If the cell tap and the list selection
            // both fire, the guard lets only the first one start DoStartPay.
            if (isActive) { return; }
            isActive = true;
            int vNumber;
            if (!int.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter.ToString(), out vNumber))
            {
                isActive = false;
                return;
            }
            this_paysource = PaySources[vNumber];
            await App.RootPg.showWaitAsync2(DoStartPay, null, null, SlPopupPage, SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public async void OnListRefresh(object sender, EventArgs e)
        {
            // The refresh indicator is always ended. The sources are reloaded only when no other
            // action is running, and DoLoad reloads them only while the list zone is visible.
            if (isActive)
            {
                ((ListView)sender).IsRefreshing = false;
                return;
            }
            isActive = true;
            await App.RootPg.showWaitAsync2(DoLoad, null, null, SlPopupPage, SlPopupShadowPage);
            ((ListView)sender).IsRefreshing = false;
            if (App.RootPg.IsWaitAfterPush)
            { await Task.Delay(DalroNo.ConfigClass.waitAfterPush); }
            isActive = false;
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        public void OnReturnClicked(object sender, EventArgs e)
        {
            // The guard is checked but not set here, because the handlers that DoBackpedal calls
            // set it themselves.
            if (isActive) { return; }
            DoBackpedal();
        }

        public void OnMainMenuClicked(object sender, EventArgs e)
        {
            // Opens the main menu on the ordinary popup layer.
            if (isActive) { return; }
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        private void OnSwipeRightToLeft(object sender, PanUpdatedEventArgs e)
        {
            // The first Running update stores TotalX as the start and later updates store the
            // latest value. On Completed, an end value below the start opens the menu; for example
            // start -5 and end -120 is a right-to-left swipe. A Running update with TotalX exactly
            // 0 still counts as not started. The guard is held only within each event.
            if (isActive)
                return;
            isActive = true;
            if (e.StatusType == GestureStatus.Started)
            {
                initialX = finalX = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (initialX == 0)
                { initialX = e.TotalX; }
                else
                { finalX = e.TotalX; }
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
    }
}
