/*
 * Builds and runs a page for one card that lists the card's rules. From that page the user can
 * delete a rule, create an internet, country or currency rule with a date range, or set withdrawal
 * and buying limits. Every region sits in one grid and shares the same rows. DoChangeUI,
 * OnReturnClicked and the selection callbacks switch regions by turning their IsVisible on and
 * off. A caller is expected to call DoLoad(cardItem) after construction; that binds the card and,
 * while the list region is visible, fetches its rules through DoLoad_Current. Work that talks to
 * the card objects runs inside App.RootPg.showWaitAsync2, and changes to controls from that work
 * are posted with Device.BeginInvokeOnMainThread. Results pass through App.errortext,
 * App.successtext and their headers, the request id fields and vNotSms, and the shared isActive
 * flag rejects a handler while another is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;
using DalroNo;
using ValsaTo;
using Cards.Data;
using Cards.Utils;
using NordaLia;
using CardItemClass = Cards.Data.CardItemClass;

namespace Cards
{
    /// <summary>
    /// The page is built entirely in code. Every region is a child of StGrMain, so only visibility
    /// decides whether the user sees the rule list, the tools menu, the new-rule form or the limits
    /// form, and the popup layers are added last so they cover all of them.
    /// </summary>
    public class CardRulesPage : ContentPage
    {
        /// <summary>
        /// The card whose rules and limits are shown. BindToItem and DoLoad(cardItem) set it; while
        /// it is null, loading, deleting, creating rules and setting limits all return without
        /// doing anything.
        /// </summary>
        private CardItemClass this_card;
        /// <summary>
        /// Rule list that is the ItemsSource of lstCurrentDatazone. It is created once in the
        /// constructor and refilled by Load, so the list control keeps pointing at the same object
        /// between reloads.
        /// </summary>
        private CardRulesClass this_card_rules;
        /// <summary>
        /// Archive request collection; its only use here is supplying the count for
        /// archiveheader_Text.
        /// </summary>
        private CardRuleArchivedRequestsClass this_card_rulesarchive;

        /// <summary>
        /// Header text for the rule list. A missing or empty collection gives the NoRules message;
        /// otherwise the count fills the format string, so 3 rules turn "YouHaveNRules" into its
        /// text with 3 in place of {0}. DoLoad_Current and OnCreateCancelled also copy it into
        /// lblCountPayment directly.
        /// </summary>
        public string listheader_Text
        {
            get
            {
                int count = 0;
                if (this_card_rules != null) count = this_card_rules.Count;
                if (count == 0) { return LocalesClass.GetMessage("NoRules"); }
                return string.Format(LocalesClass.GetMessage("YouHaveNRules"), count);
            }
        }

        /// <summary>
        /// Same pattern as listheader_Text, using the archive request count and its own pair of
        /// message keys.
        /// </summary>
        public string archiveheader_Text
        {
            get
            {
                int count = 0;
                if (this_card_rulesarchive != null) count = this_card_rulesarchive.Count;
                if (count == 0) { return LocalesClass.GetMessage("NoArchiveRequests"); }
                return string.Format(LocalesClass.GetMessage("YouHaveNArchiveRequests"), count);
            }
        }

        /// <summary>
        /// Rule picked by a row tap or list selection. DoActivateListItem consumes it and sets it
        /// back to null, and DoLoad and successful requests clear it as well.
        /// </summary>
        private CardRuleClass ruleItemSelected = null;
        /// <summary>
        /// Rule waiting for delete confirmation. OnDeleteCurrentItem sets it, and
        /// DoDeleteCurrentRule uses it and clears it after a request id comes back.
        /// </summary>
        private CardRuleClass ruleItemToDelete = null;

        /// <summary>
        /// Out values of the last delete, create and limits requests. An empty id means no request
        /// id came back, so the page neither reports success nor changes its view.
        /// </summary>
        private string requestDeleteId = "";
        private string requestCreateId = "";
        private string requestLimitsId = "";
        /// <summary>
        /// Second out value of each request. Only the value "1" makes the page report success at
        /// once, return to the list and reload the rules; any other value leaves the current view
        /// as it is.
        /// </summary>
        private string vNotSms = "0";

        /// <summary>
        /// Popup views created by SetPopupData and hosted together inside SlPopupPage, which
        /// App.RootPg dialogs receive as their container.
        /// </summary>
        private ValsaTo.WaitPageView WpView;
        private ValsaTo.MessageInfoView InfoMsgView;
        private ValsaTo.ErrorView ErrView;
        private ValsaTo.RequestInfoView RegView;
        private ValsaTo.MainMenuView MenuView;
        private ValsaTo.SprSelectView SpView;

        public ObservableCollection<MainMenuItemClass> menuToolsItemCollection = new ObservableCollection<MainMenuItemClass>();

        public StackLayout StackLayoutStartDatazone;
        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;

        /// <summary>
        /// Main grid with seven rows "10*,1,7*,63*,3*,4*,12*". Row 0 holds the navigation panel,
        /// row 2 the count label, rows 3 to 5 the list region and row 6 the bottom buttons; the
        /// forms and the menu span rows 2 to 6, and the popup layers span all seven rows.
        /// </summary>
        public Grid StGrMain;

        /// <summary>
        /// Bottom bar with two buttons: add new rule, which opens the tools menu, and the request
        /// archive, which opens RequestPage.
        /// </summary>
        private StandartButtonBottom SlBottomButton;

        /// <summary>
        /// Region with the rule list, the limit summary and a filler stack. DoLoad only reloads
        /// rules while this region is visible.
        /// </summary>
        private StackLayout CentralCurrentDatazone;
        public Xamarin.Forms.Label lblCountPayment;
        private ListView lstCurrentDatazone;

        /// <summary>
        /// Shadow and popup layers that cover the whole grid, passed to every App.RootPg dialog
        /// call on this page.
        /// </summary>
        private StandartMainPageSlPopShadow SlPopupShadowPage;
        private StandartMainPageSlPopup SlPopupPage;

        // NEW RULE >>>

        private StackLayout CentralCreateNewForm;

        /// <summary>
        /// The hidden Id label holds the chosen rule type id that DoCreateNewRule and
        /// OnChooseNewRuleType_Callback switch on, and the visible label shows the type name.
        /// </summary>
        public Xamarin.Forms.StackLayout slPaymentEntryContainer;
        public Xamarin.Forms.Label sprNewRuleType_Id;
        public Xamarin.Forms.Label sprNewRuleType_Label;
        public Xamarin.Forms.StackLayout slTypeRule = null;
        public StackLayout slTypeRuleSelect = null;

        // RULEDATES

        private StackLayout CentralCreateNewForm_Dates;

        /// <summary>
        /// Start and end pickers for a new rule. DoCreateNewRule_Initialize resets their ranges and
        /// dates each time the form opens.
        /// </summary>
        public Xamarin.Forms.DatePicker ruleDate1;
        public Xamarin.Forms.DatePicker ruleDate2;
        private Xamarin.Forms.StackLayout slRowLine = null;
        private Xamarin.Forms.StackLayout slLabelDate = null;

        // COUNTRY

        public Xamarin.Forms.Label sprNewRuleCountry_Id;
        /// <summary>
        /// Name of the chosen country. The hidden Id label next to it holds the id that is sent
        /// only for country rules.
        /// </summary>
        public Xamarin.Forms.Label sprNewRuleCountry_Label;

        /// <summary>
        /// Country block; a tap anywhere on it opens the country dialog, and it is shown only for
        /// the country rule type.
        /// </summary>
        public StackLayout CentralCreateNewForm_Country = null;
        public StackLayout slTypeCountrySelect = null;

        // CURRENCY

        public Xamarin.Forms.Label sprNewRuleCurrency_Id;
        /// <summary>
        /// Name of the chosen currency. The hidden Id label holds the id that is sent only for
        /// currency rules.
        /// </summary>
        public Xamarin.Forms.Label sprNewRuleCurrency_Label;

        /// <summary>
        /// Currency block, tapped to open the currency dialog and shown only for the currency rule
        /// type.
        /// </summary>
        public StackLayout CentralCreateNewForm_Currency = null;
        public StackLayout slTypeCurrencySelect = null;

        private ListView lstMenuItems;

        /// <summary>
        /// Container of the tools menu. Its visibility is the first thing OnReturnClicked checks
        /// when going back.
        /// </summary>
        private StackLayout slMenuAdd;

        // <<< NEW RULE

        StandartButtonBottomNext stBottomPanel;


        // LIMITS SET >>>

        StandartButtonBottomNext stBottomPanelLimit;

        /// <summary>
        /// Read-only summary of the card's current limits, placed in the list region and bound to
        /// the card item.
        /// </summary>
        private StackLayout slLimitShow;
        public Grid GridDebtLimit;

        /// <summary>
        /// Limits form region holding the entry container and the Cancel and Next panel.
        /// </summary>
        private StackLayout CentralCardLimits;

        public Xamarin.Forms.StackLayout slPaymentEntryContainerLimit;

        // LIMITDATES

        private StackLayout CentralCreateNewForm_DatesLimit;

        /// <summary>
        /// Start and end of the limit period. DoValidateCardLimits checks their order, and
        /// OnLimitsExecute copies them into dStart and dFinish.
        /// </summary>
        public Xamarin.Forms.DatePicker limitDate1;
        public Xamarin.Forms.DatePicker limitDate2;
        private Xamarin.Forms.StackLayout slRowLineLimit = null;
        private Xamarin.Forms.StackLayout slLabelDateLimit = null;

        // LIMIT
        public Grid GridEditLimit;

        /// <summary>
        /// Amount and count entries for the buying and withdrawal limits. Their TextChanged
        /// handlers rewrite any typed text into normalized form.
        /// </summary>
        private Entry edtLimitBuyingAmount;
        private Entry edtLimitBuyingCount;
        private Entry edtLimitWithdrawalAmount;
        private Entry edtLimitWithdrawalCount;


        /// <summary>
        /// Day or month choice. Index 0 means "day" and any other index means "month", both for the
        /// placeholders and in DoSetCardLimits.
        /// </summary>
        private StandartRadioButton slRadioTypeLimit;


        /// <summary>
        /// Mode values for DoChangeUI. A value matching neither constant only hides the three
        /// central regions.
        /// </summary>
        const byte c_ChangeUI_CurrentInform = 0;
        const byte c_ChangeUI_CreateNewForm = 100;
        // <<< LIMITS SET

        private bool isActive;
        private double initialX;
        private double finalX;


        /// <summary>
        /// Callback given to slRadioTypeLimit. It switches the placeholders of both amount entries
        /// between the per-day and per-month messages; the count entries keep their own
        /// placeholder.
        /// </summary>
        public void SetPlaceholderAmount()
        {
            if (slRadioTypeLimit.GetActiveIndex() == 0)
            {
                edtLimitBuyingAmount.Placeholder = LocalesClass.GetMessage("AmountDay");
                edtLimitWithdrawalAmount.Placeholder = LocalesClass.GetMessage("AmountDay");
            }
            else
            {
                edtLimitBuyingAmount.Placeholder = LocalesClass.GetMessage("AmountMonth");
                edtLimitWithdrawalAmount.Placeholder = LocalesClass.GetMessage("AmountMonth");
            }
        }


        // CONSTRUCTOR ====================================================================

        public CardRulesPage()
        {
            // Builds every region first and places them in StGrMain afterwards. It then creates
            // the rule collections, loads reference lists and the tools menu, and adds the popup
            // views. Several members are created twice, and only the later object ends up in the
            // layout.
            StSlEmptyHaeder = new StandartMainEmptyHeader();


            // The row string defines seven grid rows, indexes 0 to 6, which the Children.Add calls
            // at the end of the constructor refer to.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,1,7*,63*,3*,4*,12*", "*", null, null, false);

            CentralCurrentDatazone = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10, 0, 10, 0) }, "HFE,VFE", "ListInto_Background", null, null);

            // The label binds by name to listheader_Text, and its text is also set directly after
            // each load.
            lblCountPayment = CreatorClass.CreatorLabel(new Label(),
                  "HFE,VFE,HTC,VTC,FB", "CentralPanel_Text", "42", null,
                  "listheader_Text", null, null, null, null);


            // RecycleElement reuses cells for different rows. For that reason the template binds
            // each tap gesture's CommandParameter to the row data instead of capturing an item
            // when the cell is created.
            lstCurrentDatazone = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "300", "ListInto_Background", true);


            // Both popup layers are created here so the later forms can reference them; their
            // children are added in SetPopupData.
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();


            // NEW RULE ==============================================================================

            CentralCreateNewForm = CreatorClass.CreatorStack(new StackLayout() { IsVisible = false }, "HFE,VFE", "ListInto_Background", null, null);

            slPaymentEntryContainer = CreatorClass.CreatorStack(new StackLayout(), "HFE,VFE", "ListInto_Background", null, null);

            // Hidden label that keeps the selected type id next to the visible name.
            sprNewRuleType_Id = CreatorClass.CreatorLabel(new Xamarin.Forms.Label() { IsVisible = false },
                  "HS,FB", "CentralPanel_Text", "60", null,
                  null, null, null, null, null);

            sprNewRuleType_Label = CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                  "HFE,HTS,VTC,LBT,FB", "CentralPanel_Text", "50", null,
                  null, "*ChooseOneFromList", null, null, null);


            // Whatever range and date these calls set, DoCreateNewRule_Initialize replaces them
            // whenever the new-rule form is opened.
            ruleDate1 = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", "450", "dd.MM.yyyy", null, -1);
            ruleDate2 = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", "450", "dd.MM.yyyy", null, 365);

            // Underlines for the two date pickers. The middle spacer uses the same width "60" as
            // the spacer between the pickers in slRuleDates, and the lines use the picker width
            // "450", so each line sits under its picker.
            slRowLine = CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Margin = new Thickness(10, 0, 0, 0),
                Children =
                {
                    CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "450", false),
                    new StackLayout()
                    {
                        WidthRequest = PrgConstants.GetRealWidthSize("60"),
                    },
                    CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "450", false),
                }
            }, "OH", null, null, null);

            // Start and end captions above the pickers, using the same "450" widths and "60"
            // spacer so the captions line up over the pickers and underlines.
            slLabelDate = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Margin = new Thickness(10, 0, 0, 0),
                Children =
                {
                    CreatorClass.CreatorLabel(
                        new Xamarin.Forms.Label()
                        {
                            Margin = new Thickness(10, 0, 0, 0),
                            WidthRequest = PrgConstants.GetRealWidthSize("450")
                        },
                        "HTS", "CentralPanel_Text", "50", null,
                        null, "*StartDate", null, null, null),

                    new StackLayout()
                    {
                        WidthRequest = PrgConstants.GetRealWidthSize("60")
                    },

                    CreatorClass.CreatorLabel(
                        new Xamarin.Forms.Label() {
                            Margin = new Thickness(10, 0, 0, 0),
                            WidthRequest = PrgConstants.GetRealWidthSize("450")
                        },
                        "HTS", "CentralPanel_Text", "50", null,
                        null, "*EndDate", null, null, null),
                }
            }, "OH", null, null, null);


            sprNewRuleCountry_Id = CreatorClass.CreatorLabel(new Xamarin.Forms.Label() { IsVisible = false },
                  "HS", "CentralPanel_Text", "42", null,
                  null, null, null, null, null);

            sprNewRuleCountry_Label = CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                  "HFE,HTS,VTC,LBT", "CentralPanel_Text", "45", null,
                  null, "*ChooseOneFromList", null, null, null);

            sprNewRuleCurrency_Id = CreatorClass.CreatorLabel(new Xamarin.Forms.Label() { IsVisible = false },
                  "HS", "CentralPanel_Text", "42", null,
                  null, null, null, null, null);

            sprNewRuleCurrency_Label = CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                  "HFE,HTS,VTC,LBT", "CentralPanel_Text", "45", null,
                  null, "*ChooseOneFromList", null, null, null);

            // Tools menu list with its own template, set further down.
            lstMenuItems = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "150", null, false);

            // The menu starts hidden and is shown by DoChangeUI in new-form mode.
            slMenuAdd = CreatorClass.CreatorStack(new StackLayout() { IsVisible = false }, "HFE,VFE", null, null, null);


            // LIMITS SET >>>

            GridDebtLimit = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "24*,7*,1,14*,10*,7*,1,14*,1,10*,1,14*", "3,50*,3,50*,3", null, null, false);

            CentralCardLimits = CreatorClass.CreatorStack(new StackLayout() { IsVisible = false }, "HFE,VFE", "ListInto_Background", null, null);

            slPaymentEntryContainerLimit = CreatorClass.CreatorStack(new StackLayout(), "HFE,VFE", "ListInto_Background", null, null);

            // SELECT DATES
            limitDate1 = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", "450", "dd.MM.yyyy", null, -1);
            limitDate2 = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", "450", "dd.MM.yyyy", null, 365);

            // Underlines for the limit date pickers. The middle stack expands instead of using a
            // fixed spacer, which matches the expanding stack between the pickers in slLimitDates.
            slRowLineLimit = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Margin = new Thickness(10, 0, 10, 0),
                Children =
                {
                    CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "450", false),
                    CreatorClass.CreatorStack(new StackLayout(), "HFE", null, null, null),
                    CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "450", false),
                }
            }, "OH", null, null, null);

            // DATE LABELS
            slLabelDateLimit = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Margin = new Thickness(10, 0, 0, 0),
                Children =
                {
                    CreatorClass.CreatorLabel(
                        new Xamarin.Forms.Label()
                        {
                            Margin = new Thickness(10, 0, 0, 0),
                            Padding = 0,
                        },
                        "HFE,HTC", "CentralPanel_Text", "56", null,
                        null, "*LimitActualInterval", null, null, null),
                }
            }, "OH", null, null, null);

            // The limit edit grid has five columns, "30,50*,10,30,50*", and six rows. Column 1
            // holds the amounts, column 2 the currency marker and column 4 the counts; rows 0 and
            // 3 hold captions, and rows 1 and 4 hold inputs.
            GridEditLimit = CreatorClass.CreatorGrid(new Grid(),
                  "ListInto_Background", "30,50*,10,30,50*", "10,50*,40,10*,40*,10", null, "VS", true);

            // PAGE

            NavigationPage.SetHasNavigationBar(this, false);

            // Page root: the empty header above the main grid. Internal_DoRefreshControls rebinds
            // it to the card item.
            StackLayoutStartDatazone = CreatorClass.CreatorStack(new StackLayout()
            {
                Children =
                {
                    StSlEmptyHaeder,
                    StGrMain
                }
            }, "HFE,VFE", "ListInto_Background", null, null);

            Content = StackLayoutStartDatazone;

            // Top panel wiring: back goes to OnReturnClicked and the menu button to
            // OnMainMenuClicked.
            StSlNavigatePanel = new StandartNavigateTopPanel(null, OnReturnClicked, null, OnMainMenuClicked, null, null, null);

            // RULE TYPE

            slTypeRuleSelect = CreatorClass.CreatorStack(new StackLayout()
            {
                IsVisible = false,
                Children =
                {
                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                          "HSE,HTS,VTC,FB", "CentralPanel_Text", "48",
                          null, null, "*ChooseRuleType", null, null, null),

                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label() {Text = "\uF103"},
                          "HE,VTC,HTC", "CentralPanel_Text", "85",
                          "FA.Light.LabelStyle", null, null, null, null, null),
                }
            }, "OH,HFE", null, null, null);

            // Rule type block: a caption with a glyph, the chosen type name, the hidden id and an
            // underline. The caption row starts hidden.
            slTypeRule = CreatorClass.CreatorStack(new StackLayout()
            {
                Children =
                {
                    slTypeRuleSelect,
                    sprNewRuleType_Label,
                    sprNewRuleType_Id,
                    new BoxView() {HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))}
                }
            }, "HFE", null, null, null);

            // RULE DATES

            StackLayout slRuleDates = CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Margin = new Thickness(10, 0, 0, 0),
                Children =
                {
                    ruleDate1,
                    new StackLayout()
                    {
                        WidthRequest = PrgConstants.GetRealWidthSize("60")
                    },
                    ruleDate2,
                }
            }, "OH", null, null, null);

            // Date block that stays hidden until OnChooseNewRuleType_Callback sees a known type
            // id.
            CentralCreateNewForm_Dates = CreatorClass.CreatorStack(new StackLayout
            {
                IsVisible = false,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    slLabelDate,
                    slRuleDates,
                    slRowLine
                }
            }, "HFE", null, null, null);

            // RULE COUNTRY

            slTypeCountrySelect = CreatorClass.CreatorStack(new StackLayout()
            {
                Children =
                {
                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                          "HSE,HTS,VTC,FB", "CentralPanel_Text", "48",
                          null, null, "*ChooseCountry", null, null, null),

                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label() {Text = "\uF103"},
                          "HE,VTC,HTC", "CentralPanel_Text", "85",
                          "FA.Light.LabelStyle", null, null, null, null, null),
                }
            }, "OH,HFE", null, null, null);

            // Country block, shown only for the country type by OnChooseNewRuleType_Callback.
            CentralCreateNewForm_Country = CreatorClass.CreatorStack(new StackLayout()
            {
                IsVisible = false,
                Children =
                {
                    slTypeCountrySelect,
                    sprNewRuleCountry_Label,
                    sprNewRuleCountry_Id,
                    new BoxView() {HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))}
                }
            }, "HFE", null, null, null);

            // RULE CURRENCY

            slTypeCurrencySelect = CreatorClass.CreatorStack(new StackLayout()
            {
                Children =
                {
                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                          "HSE,HTS,VTC,FB", "CentralPanel_Text", "48",
                          null, null, "*ChooseCurrency", null, null, null),

                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label() {Text = "\uF103"},
                          "HE,VTC,HTC", "CentralPanel_Text", "85",
                          "FA.Light.LabelStyle", null, null, null, null, null),
                }
            }, "OH,HFE", null, null, null);

            // Currency block, shown only for the currency type.
            CentralCreateNewForm_Currency = CreatorClass.CreatorStack(new StackLayout()
            {
                IsVisible = false,
                Children =
                {
                    slTypeCurrencySelect,
                    sprNewRuleCurrency_Label,
                    sprNewRuleCurrency_Id,
                    new BoxView() {HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))}
                }
            }, "HFE", null, null, null);


            // Cancel returns to the rule list through OnCreateCancelled, and Next submits through
            // OnCreateNext.
            stBottomPanel = new StandartButtonBottomNext(
                  "cancel", "*Cancel", OnCreateCancelled, "exec", "*Next", OnCreateNext, null, null, null,
                  null, null, null, null, null, null);
            stBottomPanel.setStylePanel("finish");


            // Two bottom buttons, in the same order as their captions and handlers: add new rule
            // and the request archive.
            SlBottomButton = new StandartButtonBottom(
                  "300", 2, "*AddNewRule,*ArchiveOfRequests", "\uF0FE,\uF187",
                  OnShevronButton_TopMiddle, OnShevronButton_TopRight,
                  null, null, null, null, null, null, null, null, null, null,
                  null, null, null, null, null, null, null, null, null, null,
                  null, null, null);

            // The entry container actually used in the form. It holds the header, the rule type, a
            // spacer, the dates, a spacer, the country and the currency blocks, in that order.
            slPaymentEntryContainer = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = new Thickness(10, 0, 10, 0),
                Padding = 0,
                Children =
                {
                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                          "HFE,HTC,VTC,LBT", "CentralPanel_Text", "50", null,
                          null, "*HdrCardRuleCreate", null, null, null),
                    #region Rule_Type
                    slTypeRule,
                    #endregion Rule_Type

                    #region margin_creator

                    new StackLayout(){HeightRequest=10, HorizontalOptions=LayoutOptions.FillAndExpand},

                    #endregion margin_creator

                    #region Rule_Dates

                    CentralCreateNewForm_Dates,

                    #endregion Rule_Dates

                    #region margin_creator

                    new StackLayout(){HeightRequest=10, HorizontalOptions=LayoutOptions.FillAndExpand},

                    #endregion margin_creator


                    #region Rule_Country
                    CentralCreateNewForm_Country,
                    #endregion Rule_Country

                    #region Rule_Currency

                    CentralCreateNewForm_Currency,

                    #endregion Rule_Currency
                }
            }, "HFE,VFE", "ListInto_Background", null, null);

            // New-rule form region placed in the grid. It is hidden until a rule type is chosen.
            CentralCreateNewForm = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = 0,
                Padding = 0,
                IsVisible = false,
                Children = {
                    slPaymentEntryContainer,
                    stBottomPanel
                }
            }, "HFE,VFE", "ListInto_Background", null, null);

            // Each row cell gets two tap gestures. The card gesture passes the row's _currnum to
            // OnCardRuleClicked, and the delete gesture passes the whole rule ("." binds the row
            // object) to OnDeleteCurrentItem. Both handlers read GestureRecognizers[0], so each
            // gesture must stay the first recognizer on its view.
            this.lstCurrentDatazone.ItemTemplate = new DataTemplate(() =>
            {
                var read_item = new lstCurrentDatazoneCell();

                var card_tap_Gesture = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                card_tap_Gesture.Tapped += OnCardRuleClicked;
                // OnCardRuleClicked uses this value as an index into this_card_rules, so _currnum
                // has to equal the row's position in that collection.
                card_tap_Gesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnum");
                read_item.grView.GestureRecognizers.Add(card_tap_Gesture);


                var del_tap_Gesture = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                del_tap_Gesture.Tapped += OnDeleteCurrentItem;
                del_tap_Gesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                read_item.lbDelRule.GestureRecognizers.Add(del_tap_Gesture);

                return read_item;
            });

            // Tapping and selecting a row both lead to DoActivateListItem, and pull-to-refresh
            // runs OnListRefresh.
            lstCurrentDatazone.ItemTapped += OnListItemTapped;
            lstCurrentDatazone.ItemSelected += OnListItemSelected;
            lstCurrentDatazone.Refreshing += OnListRefresh;


            CentralCurrentDatazone.Children.Add(lstCurrentDatazone);


            #region Addi_TapGesture_Rules

            // COUNTRY

            var _countrySel = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            // The gesture sits on the whole country block, so a tap on the caption, the name or
            // the underline opens the country dialog.
            _countrySel.Tapped += OnChooseNewRuleCountry;
            CentralCreateNewForm_Country.GestureRecognizers.Add(_countrySel);

            // CURRENCY

            var _currSel = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            // Same for the currency block and its dialog.
            _currSel.Tapped += OnChooseNewRuleCurrency;
            CentralCreateNewForm_Currency.GestureRecognizers.Add(_currSel);

            this.lstMenuItems.ItemTemplate = new DataTemplate(() =>
            {
                var read_item = new lstMenuCell();

                var slTap_Gesture = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                slTap_Gesture.Tapped += OnButMainMenuClicked;
                slTap_Gesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "todo");
                read_item.lbMenuIcon.GestureRecognizers.Add(slTap_Gesture);
                read_item.lbMenuText.GestureRecognizers.Add(slTap_Gesture);
                read_item.lbMenuArrow.GestureRecognizers.Add(slTap_Gesture);

                return read_item;
            });

            // Row selection in the menu also calls SetTypeRule, through OnMenuItemSelected.
            lstMenuItems.ItemTapped += OnMenuItemTapped;
            lstMenuItems.ItemSelected += OnMenuItemSelected;

            slMenuAdd.Children.Add(lstMenuItems);
            #endregion Addi_TapGesture_Rules


            // LIMITS SHOW

            StackLayout slLimitHeader = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                Children =
                {
                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                        "HFE,HTC,VTSFB,LBT", "CentralPanel_Text", "42", null,
                        null, "*LimitType", null, null, null),
                    CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                        "HFE,HTC,VTS,LBT", "CentralPanel_Text", "42", null,
                        null, "*Withdrawal", null, null, null),
                }
            }, "HFE", null, null, null);
            // The limit summary grid has five columns, "3,50*,3,50*,3", and twelve rows. Headers
            // span the five columns, values use columns 1 and 3, and the one-unit rows 2, 6, 8 and
            // 10 stay empty as thin gaps.
            GridDebtLimit.Children.Add(slLimitHeader, 0, 0);
            Grid.SetColumnSpan(slLimitHeader, 5);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTE,LBT", "CentralPanel_Text", "42", null,
                              null, "*AmountUSD", null, null, null), 1, 1);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTE,LBN", "CentralPanel_Text", "42", null,
                              null, "*Quantity", null, null, null), 3, 1);

            // Summary values bind by name (limitcashamount_FS, limitcashcount, limitposamount_FS,
            // limitposcount, limitperiod, limitfinish). They resolve against the card item that
            // Internal_DoRefreshControls assigns to slLimitShow.
            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTS,BFT,FB,LBN", "CentralPanel_Text", "56", null,
                              "limitcashamount_FS", null, null, null, null), 1, 3);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTS,FB,LBN", "CentralPanel_Text", "56", null,
                              "limitcashcount", null, null, null, null), 3, 3);

            // Buying section header spanning all five columns, like the withdrawal header in row
            // 0.
            Label lb_buying = CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTS,LBT", "CentralPanel_Text", "42", null,
                              null, "*Buying", null, null, null);
            GridDebtLimit.Children.Add(lb_buying, 0, 4);
            Grid.SetColumnSpan(lb_buying, 5);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTE,LBT", "CentralPanel_Text", "42", null,
                              null, "*AmountUSD", null, null, null), 1, 5);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTE,LBN", "CentralPanel_Text", "42", null,
                              null, "*Quantity", null, null, null), 3, 5);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTS,BFT,FB,LBN", "CentralPanel_Text", "56", null,
                              "limitposamount_FS", null, null, null, null), 1, 7);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTS,FB,LBN", "CentralPanel_Text", "56", null,
                              "limitposcount", null, null, null, null), 3, 7);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTE,LBT", "CentralPanel_Text", "42", null,
                              null, "*LimitActualInterval", null, null, null), 1, 9);
            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTE,LBN", "CentralPanel_Text", "42", null,
                              null, "*EndDate", null, null, null), 3, 9);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTS,FB,LBN", "CentralPanel_Text", "56", null,
                              "limitperiod", null, null, null, null), 1, 11);

            GridDebtLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                              "HFE,HTC,VTS,FB,LBN", "CentralPanel_Text", "56", null,
                              "limitfinish", null, null, null, null), 3, 11);

            // Fixed-height summary with a one-unit divider on top. Its visibility comes from the
            // card item's limitcard_isvisible.
            slLimitShow = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                HeightRequest = PrgConstants.GetRealHeightLayoutSize("700"),
                Children =
                {
                    // divider
                    new BoxView(){HeightRequest=1, HorizontalOptions=LayoutOptions.FillAndExpand, Color=Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))},
                    GridDebtLimit,
                }
            }, "HFE", null, null, null);

            slLimitShow.SetBinding(VisualElement.IsVisibleProperty, "limitcard_isvisible");
            CentralCurrentDatazone.Children.Add(slLimitShow);

            // Expanding filler that takes the remaining height, keeping the list and summary at
            // the top of the region.
            CentralCurrentDatazone.Children.Add(new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            });

            ///// DATES ///// ///// ///// ///// ///// ///// ///// ///// ///// /////

            StackLayout slLimitDates = CreatorClass.CreatorStack(new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Margin = new Thickness(10, 0, 0, 0),
                Children =
                {
                    limitDate1,
                    CreatorClass.CreatorStack(new StackLayout(), "HFE", null, null, null),
                    limitDate2
                }
            }, "OH", null, null, null);

            // CENTRAL DATE AREA
            CentralCreateNewForm_DatesLimit = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Margin = 0,
                Children =
                {
                    slLabelDateLimit,
                    slLimitDates,
                    slRowLineLimit
                }
            }, "HFE", null, null, null);


            ///// LIMIT SET ///// ///// ///// ///// ///// ///// ///// ///// ///// /////

            edtLimitBuyingAmount = CreatorClass.CreatorEntry(
                    new ExtendedEntry { Text = "" },
                    "HFE,HTE", "Numeric", "65", "",
                    null, OnTextChanged_Money, null);

            // The "*from1to100" placeholder matches DoValidateCardLimits, which rejects a count
            // above 100 when its amount is positive.
            edtLimitBuyingCount = CreatorClass.CreatorEntry(
                    new ExtendedEntry { Text = "" },
                    "HFE,HTE", "Numeric", "65", "*from1to100",
                    null, OnTextChanged_Count, null);

            edtLimitWithdrawalAmount = CreatorClass.CreatorEntry(
                    new ExtendedEntry { Text = "" },
                    "HFE,HTE", "Numeric", "65", "",
                    null, OnTextChanged_Money, null);

            edtLimitWithdrawalCount = CreatorClass.CreatorEntry(
                    new ExtendedEntry { Text = "" },
                    "HFE,HTE", "Numeric", "65", "*from1to100",
                    null, OnTextChanged_Count, null);

            // Fixed height for the edit grid; its rows share these 200 units in proportion to the
            // row string.
            GridEditLimit.HeightRequest = 200;

            // CURRENCY MARKER 1
            GridEditLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label() { Text = "USD" },
              "HFE,VC,HTE,VTC,LBN,FB", "CentralPanel_Text", "60",
              null, null, null, null, null, null), 2, 1);

            // CURRENCY MARKER 2
            GridEditLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label() { Text = "USD" },
              "HFE,VC,HTE,VTC,LBN,FB", "CentralPanel_Text", "60",
              null, null, null, null, null, null), 2, 4);

            // LABELS COUNT

            GridEditLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
              "HFE,VC,HTE,VTC,LBT", "CentralPanel_Text", "56", null,
             null, "*Quantity", null, null, null), 4, 0);
            GridEditLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
              "HFE,VC,HTE,VTC,LBT", "CentralPanel_Text", "56", null,
             null, "*Quantity", null, null, null), 4, 3);

            // LABELS LIMIT

            GridEditLimit.Children.Add(CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
              "HFE,VC,HTS,VTC,LBT", "CentralPanel_Text", "56", null,
              null, "*Buying", null, null, null), 1, 0);
            // The withdrawal caption spans columns 1 and 2 so it runs over the amount and the
            // currency marker.
            Label lb_withdrawal = CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
              "VC,HTS,VTC,LBT", "CentralPanel_Text", "56", null,
              null, "*Withdrawal", null, null, null);
            GridEditLimit.Children.Add(lb_withdrawal, 1, 3);
            Grid.SetColumnSpan(lb_withdrawal, 2);

            // NUMERIC INPUTS

            GridEditLimit.Children.Add(edtLimitBuyingAmount, 1, 1);
            // Inputs go in the same cells as the underlines added below, and the underlines use
            // VerticalOptions End to sit at the bottom of those cells.
            GridEditLimit.Children.Add(edtLimitBuyingCount, 4, 1);
            GridEditLimit.Children.Add(edtLimitWithdrawalAmount, 1, 4);
            GridEditLimit.Children.Add(edtLimitWithdrawalCount, 4, 4);

            // LINE TABS
            BoxView lineBuyingAmount = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Color = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")),
            };
            // Each amount underline spans columns 1 and 2, so it runs under both the amount and
            // its "USD" marker; the count underlines cover column 4 only.
            GridEditLimit.Children.Add(lineBuyingAmount, 1, 1);
            Grid.SetColumnSpan(lineBuyingAmount, 2);

            BoxView lineBuyingCount = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Color = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")),
            };
            GridEditLimit.Children.Add(lineBuyingCount, 4, 1);

            BoxView lineWithdrawalAmount = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Color = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")),
            };
            BoxView lineWithdrawalCount = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Color = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")),
            };
            GridEditLimit.Children.Add(lineWithdrawalAmount, 1, 4);
            Grid.SetColumnSpan(lineWithdrawalAmount, 2);
            GridEditLimit.Children.Add(lineWithdrawalCount, 4, 4);


            // Cancel in the limits form uses the same handler as the rule form, so either form
            // returns to the rule list. Next goes to OnLimitsExecute.
            stBottomPanelLimit = new StandartButtonBottomNext(
                  "cancel", "*Cancel", OnCreateCancelled,
                  "exec", "*Next", OnLimitsExecute,
                  null, null, null,
                  null, null, null, null, null, null);
            stBottomPanelLimit.setStylePanel("finish");

            // PERIOD TYPE
            slRadioTypeLimit = new StandartRadioButton("ListInto_Background", "*LimitType", "*Type_day,*Type_month", SetPlaceholderAmount);
            // Month is selected by default, which DoSetCardLimits sends as "month".
            slRadioTypeLimit.SetActiveButton(1);

            // Limits form body: spacer, day or month choice, edit grid, spacer, date range, spacer
            // and a help row. Both the icon and the stack around it call OnHelpButton_Limits.
            slPaymentEntryContainerLimit = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = new Thickness(10, 0, 10, 0),
                Padding = 0,
                Children =
                {
                    #region margin_creator

                    CreatorClass.CreatorStack(new StackLayout(){HeightRequest=10}, "HFE", null, null, null),

                    #endregion margin_creator

                    // select limit type
                    slRadioTypeLimit,

                    // LIMIT INPUTS

                    GridEditLimit,

                    new StackLayout()
                    {
                        HeightRequest=10,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                    },

                    // dates select
                    CentralCreateNewForm_DatesLimit,

                    CreatorClass.CreatorStack(new StackLayout(){HeightRequest=20}, "HFE", null, null, null),

                    // help button
                    CreatorClass.CreatorStack(new StackLayout()
                    {
                        Children =
                        {
                            CreatorClass.CreatorMaterialStack(new StackLayout()
                            {
                                Children =
                                {
                                    CreatorClass.CreatorStack(new StackLayout()
                                    {
                                        Margin = new Thickness(0, 10, 0, 0),
                                        Padding = 0,
                                        Spacing = 0,
                                        Children =
                                        {
                                            CreatorClass.CreatorLabel(new Xamarin.Forms.Label()
                                            {
                                                Text = "\uF05A",
                                                Margin = new Thickness(0, 0, 10, 0)
                                            },
                                                "HS,HTS,VTC", "ButtonActiveAction_Background", "60", "FA.Light.LabelStyle",
                                                null, null, null, OnHelpButton_Limits, null),
                                            CreatorClass.CreatorLabel(new Xamarin.Forms.Label(),
                                                "HFE,HTC", "CentralPanel_Text", "56", null,
                                                null, "*LimitActualLong", null, null, null),
                                        },
                                    }, "OH", null, OnHelpButton_Limits, null),
                                }
                            }, "List_Background", "HS", 0, 0),
                        }
                    }, "HFE", null, null, null),
                }
            }, "HFE,VFE", "ListInto_Background", null, null);

            // Limits region placed in the grid. It is shown by OnChooseNewLimitType and hidden by
            // DoChangeUI and OnReturnClicked.
            CentralCardLimits = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                IsVisible = false,
                Children = {
                    slPaymentEntryContainerLimit,
                    stBottomPanelLimit
                }
            }, "HFE,VFE", "ListInto_Background", null, null);


            // <<< LIMITS SET


            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            // The count label and the list region fill rows 2 to 5, and the bottom buttons take
            // row 6.
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(CentralCurrentDatazone, 0, 3);

            Grid.SetRowSpan(CentralCurrentDatazone, 3);


            StGrMain.Children.Add(SlBottomButton, 0, 6);


            // The new-rule form, the limits form and the tools menu all take rows 2 to 6 and cover
            // the list region and bottom bar when visible.
            StGrMain.Children.Add(CentralCreateNewForm, 0, 2);
            Grid.SetRowSpan(CentralCreateNewForm, 5);


            StGrMain.Children.Add(CentralCardLimits, 0, 2);
            Grid.SetRowSpan(CentralCardLimits, 5);


            StGrMain.Children.Add(slMenuAdd, 0, 2);
            Grid.SetRowSpan(slMenuAdd, 5);


            // The shadow is added before the popup and both span all seven rows. Added last, they
            // draw above every other region.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);

            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);


            // The collections must exist before any load. listheader_Text and archiveheader_Text
            // also depend on them.
            this_card_rules = new CardRulesClass();
            this_card_rulesarchive = new CardRuleArchivedRequestsClass();

            // DoInitialize fills lstMenuItems, which was created above.
            DoInitialize();

            // Popup views are added only after SlPopupPage has been placed in the grid.
            SetPopupData();
        }

        /// <summary>
        /// Creates the six popup views and adds them to SlPopupPage. Each call adds a new set of
        /// six, so a second call would leave two sets in the layer.
        /// </summary>
        public void SetPopupData()
        {

            WpView = new ValsaTo.WaitPageView();
            InfoMsgView = new ValsaTo.MessageInfoView();
            ErrView = new ValsaTo.ErrorView();
            RegView = new ValsaTo.RequestInfoView();
            MenuView = new ValsaTo.MainMenuView();

            SpView = new ValsaTo.SprSelectView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupPage.Children.Add(SpView);

        }


        // PUBLIC METHODS =================================================================

        public void DoInitialize()
        {
            // Loads the three reference lists that the type, country and currency dialogs show.
            // The dialog callbacks index into these same lists, then the tools menu is filled.
            Cards.Data.All.CardRuleTypes.Load(false);
            Cards.Data.All.WorldCountries.Load(false);
            Cards.Data.All.WorldCurrencies.Load(false);

            DoLoadToolsMenu();
        }

        /// <summary>
        /// Setting each BindingContext to null and back forces bindings to be evaluated again even
        /// when the object is unchanged. The list region binds to the page itself, so
        /// listheader_Text can resolve there. slLimitShow, the page root and the count label get
        /// the card item, and the explicit assignment on slLimitShow replaces the context it would
        /// otherwise inherit from the list region.
        /// </summary>
        private void Internal_DoRefreshControls()
        {
            this.CentralCurrentDatazone.BindingContext = null;
            this.CentralCurrentDatazone.BindingContext = this;

            this.slLimitShow.BindingContext = null;
            this.slLimitShow.BindingContext = this.BindingContext;

            this.StackLayoutStartDatazone.BindingContext = null;
            this.StackLayoutStartDatazone.BindingContext = this.BindingContext;

            this.lblCountPayment.BindingContext = null;
            this.lblCountPayment.BindingContext = this.BindingContext;

        }

        /// <summary>
        /// Takes the card as both the page's binding context and the source of the header text.
        /// DoLoad(cardItem) posts this method to the main thread because it changes controls.
        /// </summary>
        public void BindToItem(CardItemClass cardItem)
        {
            this_card = cardItem;

            this.BindingContext = cardItem;
            StSlNavigatePanel.SetHeaderText(this_card.cardpageheader_formattedstr);


            Internal_DoRefreshControls();

        }

        /// <summary>
        /// Reloads the rules for the current card. The first posted block hides and empties the
        /// list. Load(true, id) then runs in the calling context, and any errorText is copied to
        /// App.errortext under the page title. The second block rebinds, sets the source, scrolls
        /// to the first rule if there is one, shows the list and updates the count text.
        /// </summary>
        public void DoLoad_Current()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.lstCurrentDatazone.IsVisible = false;
                this.lstCurrentDatazone.ItemsSource = null;
            });


            // With no card, the method stops after the hide block is posted, so the list stays
            // hidden and empty.
            if (this_card == null) return;
            this_card_rules.Load(true, this_card.id);

            if (this_card_rules.errorText != "")
            {
                App.errorheader = base.Title;
                App.errortext = this_card_rules.errorText;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Internal_DoRefreshControls();

                this.lstCurrentDatazone.ItemsSource = this_card_rules;
                // ScrollTo needs an existing item, so an empty list skips the scroll.
                if (this_card_rules.Count > 0)
                {
                    lstCurrentDatazone.ScrollTo(this_card_rules[0], position: ScrollToPosition.Start, animated: false);
                }

                this.lstCurrentDatazone.IsVisible = true;

                this.lblCountPayment.Text = listheader_Text;
            });

        }

        /// <summary>
        /// Resets selection and the delete and create request ids, then reloads only when the list
        /// region is visible. Calls made while a form is open leave the rules untouched.
        /// </summary>
        public void DoLoad()
        {
            ruleItemSelected = null;
            ruleItemToDelete = null;

            requestDeleteId = "";
            requestCreateId = "";

            if (this_card == null)
            {
                return;
            }

            if (this.CentralCurrentDatazone.IsVisible)
            {
                DoLoad_Current();
            }
        }

        /// <summary>
        /// Clears App.errortext first, so a message from an earlier action does not carry over. A
        /// null argument keeps the current card.
        /// </summary>
        public void DoLoad(CardItemClass cardItem)
        {
            App.errortext = "";

            if (cardItem != null)
            {
                // this_card is set at once because DoLoad checks it right away, while BindToItem
                // waits for the main thread.
                this_card = cardItem;
                Device.BeginInvokeOnMainThread(() =>
                {
                    BindToItem(cardItem);
                });
            }

            DoLoad();
        }

        // CURENT

        public void DoDeleteCurrentRule()
        {

            // Runs inside the wait popup after the user confirms. It needs both a card and a
            // pending rule; otherwise it does nothing.
            if (this_card == null) return;
            if (ruleItemToDelete == null) return;

            App.successheader = LocalesClass.GetMessage("HdrCardRuleDelete");
            App.errorheader = LocalesClass.GetMessage("HdrCardRuleDelete");
            requestCreateId = "";

            // Returns the request id and the flag through out parameters. The rule leaves the
            // local list only when an id comes back.
            ruleItemToDelete.RequestDeletion(out requestDeleteId, out vNotSms);

            // DONE
            if (requestDeleteId != "")
            {
                // The rule is removed from the bound collection at once, before any reload.
                this_card_rules.Remove(ruleItemToDelete);
                ruleItemToDelete = null;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only with flag "1" does the page report success, clear the request id and
                    // return to the list. The matching check below then reloads the rules from the
                    // card.
                    if (vNotSms == "1")
                    {
                        requestDeleteId = "";
                        ruleItemSelected = null;

                        App.successtext = LocalesClass.GetMessage("MsgOperationSuccessful");

                        Internal_DoRefreshControls();

                        DoChangeUI(c_ChangeUI_CurrentInform);
                    }
                });
                if (vNotSms == "1")
                    DoLoad_Current();
            }
        }

        // NEW RULE

        public void DoCreateNewRule_Initialize()
        {
            // Prepares the new-rule form each time DoChangeUI opens it. All three optional blocks
            // are hidden and every choice is cleared, so a new rule never starts with values left
            // from the last one.
            CentralCreateNewForm_Dates.IsVisible = false;
            CentralCreateNewForm_Country.IsVisible = false;
            CentralCreateNewForm_Currency.IsVisible = false;

            int maxyear = DateTime.Now.Year;
            // Reads four characters from index 3 of expdate as the year; for a value such as
            // "12/2027" that gives 2027. A failure for any reason, including a missing card or a
            // short string, falls back to the current year.
            try {maxyear = Int32.Parse(this_card.expdate.Substring(3, 4));}
            catch(Exception) {maxyear = DateTime.Now.Year;}

            // Both pickers range from today to 31 December of that year, and the start date
            // defaults to today.
            ruleDate1.MinimumDate = DateTime.Now.Date;
            ruleDate1.MaximumDate = new DateTime(maxyear, 12, 31);
            ruleDate1.Date = DateTime.Now.Date;


            ruleDate2.MinimumDate = DateTime.Now.Date;
            ruleDate2.MaximumDate = new DateTime(maxyear, 12, 31);
            // Default end is the last day of the current month: first of this month, plus one
            // month, minus one day. On 14 March that gives 1 March, then 1 April, then 31 March.
            ruleDate2.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);

            sprNewRuleType_Id.Text = "";
            sprNewRuleType_Label.Text = LocalesClass.GetMessage("ChooseOneFromList");

            sprNewRuleCountry_Id.Text = "";
            sprNewRuleCountry_Label.Text = LocalesClass.GetMessage("ChooseOneFromList");

            sprNewRuleCurrency_Id.Text = "";
            sprNewRuleCurrency_Label.Text = LocalesClass.GetMessage("ChooseOneFromList");
        }

        /// <summary>
        /// Validates the form by rule type, then sends the creation request. A failed check leaves
        /// its message in App.errortext and returns before any request is made.
        /// </summary>
        public void DoCreateNewRule()
        {
            // PRECHECK IF >>>

            if (this_card == null) return;

            // Both headers are set up front, so whichever message follows, success or error, shows
            // under the rule-creation title.
            App.successheader = LocalesClass.GetMessage("HdrCardRuleCreate");
            App.errorheader = LocalesClass.GetMessage("HdrCardRuleCreate");
            requestDeleteId = "";
            ruleItemToDelete = null;

            // Every known type needs the start date on or before the end date. The country and
            // currency types also need a chosen id, and any other value, including an empty type,
            // fails with MsgBadFilledParams.
            switch (sprNewRuleType_Id.Text)
            {
                case "RuleType_Internet":
                    // Dates are compared by value, so a start equal to the end passes: a one-day
                    // rule is allowed.
                    if (ruleDate1.Date > ruleDate2.Date)
                    {
                        App.errortext = LocalesClass.GetMessage("MsgErr_BadDates");
                        return;
                    }

                    break;
                case "RuleType_Country":
                    if (ruleDate1.Date > ruleDate2.Date)
                    {
                        App.errortext = LocalesClass.GetMessage("MsgErr_BadDates");
                        return;
                    }
                    if (sprNewRuleCountry_Id.Text == null || sprNewRuleCountry_Id.Text == "")
                    {
                        App.errortext = LocalesClass.GetMessage("MsgErr_NoCountry");
                        return;
                    }

                    break;
                case "RuleType_Currency":
                    if (ruleDate1.Date > ruleDate2.Date)
                    {
                        App.errortext = LocalesClass.GetMessage("MsgErr_BadDates");
                        return;
                    }
                    if (sprNewRuleCurrency_Id.Text == null || sprNewRuleCurrency_Id.Text == "")
                    {
                        App.errortext = LocalesClass.GetMessage("MsgErr_NoCurrency");
                        return;
                    }

                    break;
                default:

                    // Reached when no type was chosen or the id is not one of the three known
                    // types.
                    App.errortext = LocalesClass.GetMessage("MsgBadFilledParams");
                    return;
            }

            // <<< PRECHECK

            this_card_rules.RequestCreation(
                  ruleDate1.Date,
                  ruleDate2.Date,
                  out requestCreateId, out vNotSms,
                  sprNewRuleType_Id.Text == "RuleType_Country" ? sprNewRuleCountry_Id.Text : "",
                  sprNewRuleType_Id.Text == "RuleType_Currency" ? sprNewRuleCurrency_Id.Text : ""
                  );
            // DONE
            if (requestCreateId != "")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // As with deletion, only flag "1" gives the success text with its extra
                    // warning, a return to the list and a reload. Any other flag keeps the form on
                    // screen.
                    if (vNotSms == "1")
                    {
                        requestCreateId = "";
                        ruleItemSelected = null;

                        App.successtext =
                            LocalesClass.GetMessage("MsgOperationSuccessful") + "\n\n" +
                            LocalesClass.GetMessage("Warning_CardRuleCreate");

                        Internal_DoRefreshControls();

                        DoChangeUI(c_ChangeUI_CurrentInform);
                    }
                });
                if (vNotSms == "1")
                    DoLoad_Current();
            }
        }

        /// <summary>
        /// Hides the three central regions but leaves slMenuAdd alone. Callers that need the menu
        /// hidden or shown set it themselves.
        /// </summary>
        private void Internal_HideCentralZones()
        {
            CentralCurrentDatazone.IsVisible = false;
            CentralCreateNewForm.IsVisible = false;
            CentralCardLimits.IsVisible = false;
        }

        /// <summary>
        /// List mode hides the menu and shows only the rule list. New-form mode resets the form and
        /// shows the tools menu; the form itself appears only after a type is chosen from that
        /// menu.
        /// </summary>
        private void DoChangeUI(byte changeUI)
        {
            Internal_HideCentralZones();

            switch (changeUI)
            {
                case c_ChangeUI_CurrentInform:
                    slMenuAdd.IsVisible = false;
                    CentralCreateNewForm.IsVisible = false;
                    CentralCardLimits.IsVisible = false;

                    CentralCurrentDatazone.IsVisible = true;

                    break;

                case c_ChangeUI_CreateNewForm:
                    DoCreateNewRule_Initialize();

                    slMenuAdd.IsVisible = true;

                    break;
            }
        }

        /// <summary>
        /// Marks the selected rule and clears every other mark. The items source is removed before
        /// marking and assigned again afterwards, so the recycled cells bind again and show the new
        /// marks.
        /// </summary>
        public void DoActivateListItem()
        {
            if (ruleItemSelected != null)
            {
                CardRuleClass my_selected = ruleItemSelected;

                ruleItemSelected = null;
                ruleItemToDelete = null;

                lstCurrentDatazone.ItemsSource = null;
                this_card_rules.ResetAllMarked();
                my_selected.Mark();

                lstCurrentDatazone.ItemsSource = this_card_rules;
            }
        }

        // Handle Tapped event
        async void OnDeleteCurrentItem(object sender, EventArgs e)
        {
            // Every user handler returns at once while isActive is set. After the work it waits
            // ConfigClass.waitAfterPush when IsWaitAfterPush is on and clears the flag, which
            // absorbs repeat taps.
            if (isActive) { return; }
            isActive = true;

            // The sender is the delete label. Its first recognizer carries the row's rule through
            // the "." binding set in the cell template.
            ruleItemToDelete =
                  (CardRuleClass)((TapGestureRecognizer)((Label)sender).GestureRecognizers[0]).CommandParameter;

            // Shows a confirmation with Delete and Cancel. Only the confirm path reaches
            // OnDeleteCurrentItem_Callback, which performs the deletion.
            App.RootPg.showAppMessage2(2, ruleItemToDelete.name, LocalesClass.GetMessage("HdrCardRuleDelete") + "?", LocalesClass.GetMessage("Delete"), LocalesClass.GetMessage("Cancel"), OnDeleteCurrentItem_Callback, SlPopupPage, SlPopupShadowPage);

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;

        }

        /// <summary>
        /// Runs the deletion inside the wait popup, then lets App.RootPg go back to login if the
        /// session ended during the request.
        /// </summary>
        public async void OnDeleteCurrentItem_Callback()
        {
            await App.RootPg.showWaitAsync2(DoDeleteCurrentRule, null, null, SlPopupPage, SlPopupShadowPage);
            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        // Handle BUTTONS below

        private async void OnCreateCancelled(object sender, EventArgs e)
        {
            // Shared Cancel for both forms. It returns to the rule list and puts the list header
            // text back, since the forms cover that label's rows.
            if (isActive) { return; }
            isActive = true;

            DoChangeUI(c_ChangeUI_CurrentInform);

            lblCountPayment.Text = listheader_Text;

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /// <summary>
        /// Submits the new rule inside the wait popup. The session check comes after the flag is
        /// cleared, so a return to login does not leave the page locked.
        /// </summary>
        private async void OnCreateNext(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            // DO SUBMIT
            await App.RootPg.showWaitAsync2(DoCreateNewRule, null, null, SlPopupPage, SlPopupShadowPage);

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }



        // CREATION FORM ELEMENTS >>>

        // RULE TYPE

        private async void OnChooseNewRuleType(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;
            App.RootPg.showSprItemViewDialog("0", Cards.Data.All.CardRuleTypes, OnChooseNewRuleType_Callback, HeaderText: LocalesClass.GetMessage("ChooseRuleType"), slPopup: SlPopupPage, slShadow: SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// Handles a rule type choice, whether it comes from a dialog or from SetTypeRule. A
        /// negative index clears the choice. Otherwise the menu gives way to the form and the type
        /// is read from CardRuleTypes at that index. The switch then shows the blocks that the
        /// resulting id needs.
        /// </summary>
        public void OnChooseNewRuleType_Callback()
        {
            if (App.RootPg.DialogModalItemIndex < 0)
            {
                sprNewRuleType_Id.Text = "";
                sprNewRuleType_Label.Text = LocalesClass.GetMessage("ChooseOneFromList");
            }
            else
            {
                slMenuAdd.IsVisible = false;
                CentralCreateNewForm.IsVisible = true;

                // SetTypeRule sets index 0, 1 or 2 for internet, country and currency.
                // CardRuleTypes must list the types in that order for the menu choice to produce
                // the matching id.
                DalroNo.SprItemClass obj = Cards.Data.All.CardRuleTypes[App.RootPg.DialogModalItemIndex];
                sprNewRuleType_Id.Text = obj.id;
                sprNewRuleType_Label.Text = obj.name;
            }

            switch (sprNewRuleType_Id.Text)
            {
                // Internet rules need only dates. The country and currency types each add their
                // own block, and an unknown id hides all three.
                case "RuleType_Internet":
                    CentralCreateNewForm_Country.IsVisible = false;
                    CentralCreateNewForm_Currency.IsVisible = false;
                    CentralCreateNewForm_Dates.IsVisible = true;
                    break;

                case "RuleType_Country":
                    CentralCreateNewForm_Currency.IsVisible = false;
                    CentralCreateNewForm_Dates.IsVisible = true;
                    CentralCreateNewForm_Country.IsVisible = true;
                    break;
                case "RuleType_Currency":
                    CentralCreateNewForm_Country.IsVisible = false;
                    CentralCreateNewForm_Dates.IsVisible = true;
                    CentralCreateNewForm_Currency.IsVisible = true;
                    break;
                default:
                    CentralCreateNewForm_Dates.IsVisible = false;
                    CentralCreateNewForm_Country.IsVisible = false;
                    CentralCreateNewForm_Currency.IsVisible = false;
                    break;
            }
        }

        // RULE COUNTRY

        private async void OnChooseNewRuleCountry(object sender, EventArgs e)
        {
            // Opens the country list dialog. The result comes back through DialogModalItemIndex,
            // read by the callback.
            if (isActive) { return; }
            isActive = true;
            App.RootPg.showSprItemViewDialog("0", Cards.Data.All.WorldCountries, OnChooseNewRuleCountry_Callback, HeaderText: LocalesClass.GetMessage("ChooseCountry"), slPopup: SlPopupPage, slShadow: SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// A negative index clears the country. Otherwise the id and name come from WorldCountries
        /// at that index, the same list the dialog showed.
        /// </summary>
        public void OnChooseNewRuleCountry_Callback()
        {
            if (App.RootPg.DialogModalItemIndex < 0)
            {
                sprNewRuleCountry_Id.Text = "";
                sprNewRuleCountry_Label.Text = LocalesClass.GetMessage("ChooseOneFromList");
                return;
            }

            DalroNo.SprItemClass obj = Cards.Data.All.WorldCountries[App.RootPg.DialogModalItemIndex];
            sprNewRuleCountry_Id.Text = obj.id;
            sprNewRuleCountry_Label.Text = obj.name;
        }

        // RULE CURRENCY

        private async void OnChooseNewRuleCurrency(object sender, EventArgs e)
        {
            // Opens the currency list dialog in the same way as the country dialog.
            if (isActive) { return; }
            isActive = true;
            App.RootPg.showSprItemViewDialog("0", Cards.Data.All.WorldCurrencies, OnChooseNewRuleCurrency_Callback, HeaderText: LocalesClass.GetMessage("ChooseCurrency"), slPopup: SlPopupPage, slShadow: SlPopupShadowPage);
            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// Like the country callback, but against WorldCurrencies.
        /// </summary>
        public void OnChooseNewRuleCurrency_Callback()
        {
            if (App.RootPg.DialogModalItemIndex < 0)
            {
                sprNewRuleCurrency_Id.Text = "";
                sprNewRuleCurrency_Label.Text = LocalesClass.GetMessage("ChooseOneFromList");
                return;
            }

            DalroNo.SprItemClass obj = Cards.Data.All.WorldCurrencies[App.RootPg.DialogModalItemIndex];
            sprNewRuleCurrency_Id.Text = obj.id;
            sprNewRuleCurrency_Label.Text = obj.name;
        }


        // <<< CREATION FORM ELEMENTS

        // TOP BUTTONS

        private async void OnShevronButton_TopLeft(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            DoChangeUI(c_ChangeUI_CurrentInform);
            await App.RootPg.showWaitAsync2(DoLoad, null, null, SlPopupPage, SlPopupShadowPage);

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();

        }

        /// <summary>
        /// Add new rule button: opens the tools menu, and the form is reset on the way.
        /// </summary>
        private async void OnShevronButton_TopMiddle(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            DoChangeUI(c_ChangeUI_CreateNewForm);

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        /// <summary>
        /// Archive button. It loads the requests of type "rule" into a new RequestPage inside the
        /// wait popup, and pushes the page only when App.errortext stayed empty. On error it only
        /// runs the session check.
        /// </summary>
        private async void OnShevronButton_TopRight(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            RequestPage pageWRequest = new RequestPage();
            pageWRequest.SetTypeRequest("rule");

            await App.RootPg.showWaitAsync2(pageWRequest.DoRequestLoad, null, null, SlPopupPage, SlPopupShadowPage);
            isActive = false;

            if (App.errortext != "")
            {
                await App.RootPg.ReturnToLoginPageIfSessionEnded();
            }
            else
            {
                await Navigation.PushAsync(pageWRequest);
            }
        }


        private async void OnPendingDevelopment(object sender, EventArgs e)
        {

            await DisplayAlert("DEBUG", "Development pending action", "Dismiss");
        }


        // MAIN LIST ITEMS EVENTS ================================================================

        private void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }


        /// <summary>
        /// A null selection, which also comes from the reset at the end of this handler, is
        /// ignored. A rule is taken only while the list region is visible.
        /// </summary>
        private async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isActive) { return; }

            if (e.SelectedItem == null) { return; }
            isActive = true;

            if (this.CentralCurrentDatazone.IsVisible)
            {
                ruleItemSelected = (CardRuleClass)e.SelectedItem;
            }
            DoActivateListItem();

            ((ListView)sender).SelectedItem = null;

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        // CARD

        public async void OnCardRuleClicked(object sender, EventArgs e)
        {
            // Reads the row index from the grid's first gesture. A value that does not parse
            // releases the flag and returns without selecting anything.
            if (isActive) { return; }
            isActive = true;

            int selCurrNum=-1;
            if (!Int32.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter.ToString(), out selCurrNum))
            {
                isActive = false;
                return;
            }

            if (this.CentralCurrentDatazone.IsVisible)
            {
                ruleItemSelected = this_card_rules[selCurrNum];
            }
            DoActivateListItem();

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }


        // REFRESH

        public async void OnListRefresh(object sender, EventArgs e)
        {
            // When busy, the handler must still reset IsRefreshing, or the list's refresh
            // indicator would keep spinning.
            if (isActive) { ((ListView)sender).IsRefreshing = false; return; }
            isActive = true;

            // The list is emptied before the wait popup runs DoLoad, so stale rows are not shown
            // while loading.
            lstCurrentDatazone.ItemsSource = null;
            await App.RootPg.showWaitAsync2(DoLoad, null, null, SlPopupPage, SlPopupShadowPage);

            ((ListView)sender).IsRefreshing = false;
            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }


        // BUTTONS
        public void OnReturnClicked(object sender, EventArgs e)
        {
            // Back works in three levels. From the tools menu it goes to the list. From either
            // form it goes to the menu. From the list it removes this page from navigation.
            if (isActive) { return; }
            isActive = true;

            if (slMenuAdd.IsVisible)
            {
                slMenuAdd.IsVisible = false;
                CentralCreateNewForm.IsVisible = false;
                CentralCardLimits.IsVisible = false;

                CentralCurrentDatazone.IsVisible = true;

            }
            else if (CentralCreateNewForm.IsVisible || CentralCardLimits.IsVisible)
            {
                CentralCreateNewForm.IsVisible = false;
                CentralCardLimits.IsVisible = false;
                slMenuAdd.IsVisible = true;
            }
            else
            {
                Navigation.RemovePage(this);
            }

            isActive = false;
        }

        /// <summary>
        /// Returning true consumes the hardware back press. The posted call then applies the same
        /// three-level back as the top panel button.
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
        /// Opens the app menu inside this page's popup layers.
        /// </summary>
        public void OnMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);

            isActive = false;
        }

        private void OnSwipeRightToLeft(object sender, Xamarin.Forms.PanUpdatedEventArgs e)
        {

            if (isActive)
                return;
            isActive = true;
            // touch gesture course:
            // 1) Started (when user first pressed)
            // 2) Running (when user move finger on screen)
            // 3) Completed (when user release finger from screen)
            if (e.StatusType == GestureStatus.Started)
            {
                // set initial position on touch            
                initialX = finalX = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                // get first value move while initial is not configured
                if (initialX == 0) { initialX = e.TotalX; }
                else
                {
                    // get last value move
                    finalX = e.TotalX;
                }
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                // check if was move from right to left
                // it means that initial position is more then final position
                if (initialX > finalX)
                {
                    App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                }
                initialX = finalX = 0;
            }
            isActive = false;
        }

        // TOOLS MENU

        public void OnButMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            SetTypeRule(CommUtilsClass.GetCommandParameter(sender));

            isActive = false;
        }

        /// <summary>
        /// Clearing the selection after a tap means that tapping the same menu row again raises
        /// ItemSelected again.
        /// </summary>
        private void OnMenuItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Handles selection of a menu row in the same way as a tap. The selection is cleared
        /// before SetTypeRule runs.
        /// </summary>
        private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isActive) { return; }

            MainMenuItemClass menuItem = e.SelectedItem as MainMenuItemClass;
            isActive = true;

            if (menuItem != null)
            {
                GC.Collect();
                lstMenuItems.SelectedItem = null;
                SetTypeRule(menuItem.todo);
            }

            isActive = false;
        }

        public void SetTypeRule(string tr)
        {
            switch (tr)
            {
                case "internet":
                    App.RootPg.DialogModalItemIndex = 0;
                    OnChooseNewRuleType_Callback();
                    break;
                case "country":
                    App.RootPg.DialogModalItemIndex = 1;
                    OnChooseNewRuleType_Callback();
                    break;
                case "currency":
                    App.RootPg.DialogModalItemIndex = 2;
                    OnChooseNewRuleType_Callback();
                    break;
                case "limit":
                    OnChooseNewLimitType();
                    App.RootPg.DialogModalItemIndex = -1;
                    break;
                default:
                    App.RootPg.DialogModalItemIndex = -1;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the four menu entries: internet, country, currency and limits. Each uses the
        /// same message for title and subtitle, and each has _currnumber 0. The items source is
        /// reset so the list shows the new entries.
        /// </summary>
        public void DoLoadToolsMenu()
        {
            menuToolsItemCollection.Clear();

            menuToolsItemCollection.Add(new MainMenuItemClass() { _currnumber = 0, todo = "internet", icon = "\uF0AC", title = LocalesClass.GetMessage("RuleType_Internet"), subtitle = LocalesClass.GetMessage("RuleType_Internet") });
            menuToolsItemCollection.Add(new MainMenuItemClass() { _currnumber = 0, todo = "country", icon = "\uF5A0", title = LocalesClass.GetMessage("RuleType_Country"), subtitle = LocalesClass.GetMessage("RuleType_Country") });
            menuToolsItemCollection.Add(new MainMenuItemClass() { _currnumber = 0, todo = "currency", icon = "\uF53D", title = LocalesClass.GetMessage("RuleType_Currency"), subtitle = LocalesClass.GetMessage("RuleType_Currency") });
            menuToolsItemCollection.Add(new MainMenuItemClass() { _currnumber = 0, todo = "limit", icon = "\uF659", title = LocalesClass.GetMessage("SetCardLimits"), subtitle = LocalesClass.GetMessage("SetCardLimits") });

            lstMenuItems.ItemsSource = null;
            lstMenuItems.ItemsSource = menuToolsItemCollection;
        }

        /// <summary>
        /// Swaps the menu for the limits form. The entries, dates and day or month choice keep
        /// whatever values they held before.
        /// </summary>
        public void OnChooseNewLimitType()
        {
            slMenuAdd.IsVisible = false;
            CentralCardLimits.IsVisible = true;
        }


        // MENU LIST ELEMENTS =============================================================



        public class lstCurrentDatazoneCell : ViewCell
        {
            /// <summary>
            /// Row layout: columns "30*,70*,5" and rows "15*,85*,5". The grid is public because the
            /// page template attaches the row tap gesture to it.
            /// </summary>
            public Grid grView = DalroNo.CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
                "30*,70*,5", "15*,85*,5", null, null, false);

            Xamarin.Forms.StackLayout slView = DalroNo.CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);

            // LABELS

            public Label lbDelRule = DalroNo.CreatorClass.CreatorLabel(new Label() { Text = "\uF00D" }, "VFE,HFE,VTC,HTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle", null, null, null, null, null);

            /// <summary>
            /// The id goes in the top row and the name in the lower row of column 1. Both bind to
            /// formatted properties of the rule.
            /// </summary>
            public Label lbIdRule = DalroNo.CreatorClass.CreatorLabel(
                new Label(), 
                "HSE,VCE,HTS,VTC,FB,LBT", "CentralPanel_Text", "42", null,"id_formattedstr",null, null, null, null);

            public Label lbNameRule = DalroNo.CreatorClass.CreatorLabel(
                new Label(), 
                    "HSE,VCE,HTS,VTC,LBW", "CentralPanel_Text", "46", null,"name_formattedstr", null, null, null, null);

            public lstCurrentDatazoneCell()
            {
                // The background stack spans two rows and all three columns. The delete glyph is
                // added last in column 0 across both rows, so it draws above the background.
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 2);
                Grid.SetColumnSpan(slView, 3);

                grView.Children.Add(lbIdRule, 1, 0);
                grView.Children.Add(lbNameRule, 1, 1);

                grView.Children.Add(lbDelRule, 0, 0);

                Grid.SetRowSpan(lbDelRule, 2);

                this.View = grView;
            }
        }

        /// <summary>
        /// Menu row laid out across seven columns, "20,15*,20,70*,20,15*,20". The background spans
        /// all seven, with the icon in column 1, the title in column 3 and the arrow in column 5.
        /// </summary>
        public class lstMenuCell : ViewCell
        {
            Grid grView = DalroNo.CreatorClass.CreatorGrid(new Grid(), null,
                    "*", "20,15*,20,70*,20,15*,20", null, null, false);

            public StandartListStack slView = new StandartListStack(null)
            {
                BackgroundColor = Color.Transparent
            };

            // LABELS

            public Label lbMenuIcon = DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "icon", null, null, null, null);
            public Label lbMenuText = DalroNo.CreatorClass.CreatorLabel(new Label(), "HFE,VFE,VTC,HTS", "CentralPanel_Text", "60", null, "title", null, null, null, null);

            public Label lbMenuArrow = DalroNo.CreatorClass.CreatorLabel(new Label() { Text = "\uF054" }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "48", "FA.Light.LabelStyle", null, null, null, null, null);

            public lstMenuCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetColumnSpan(slView, 7);

                grView.Children.Add(lbMenuIcon, 1, 0);
                grView.Children.Add(lbMenuText, 3, 0);

                grView.Children.Add(lbMenuArrow, 5, 0);

                this.View = grView;
            }
        }
        // LIMITS

        private void OnTextChanged_Money(object sender, TextChangedEventArgs e)
        {
            // Rewrites the entry text into the form that StrToMoneyStr returns. It writes back
            // only when the text differs, so the TextChanged event raised by its own write finds
            // nothing to change and the handler does not loop.
            var entry = (Entry)sender;
            string sb =StrUtilsClass.StrToMoneyStr(e.NewTextValue);

            if (entry.Text != sb)
            {
                entry.Text = sb;
            }
        }

        /// <summary>
        /// Same normalize-and-compare pattern for the count entries, using StrToCountStr.
        /// </summary>
        private void OnTextChanged_Count(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            string sc = StrUtilsClass.StrToCountStr(e.NewTextValue);

            if (entry.Text != sc)
            {
                entry.Text = sc;
            }
        }

        /// <summary>
        /// Opens the help page named "limitscard". The same handler is attached to the help icon
        /// and to the stack around it, and isActive keeps an overlapping second call from pushing
        /// another page.
        /// </summary>
        private async void OnHelpButton_Limits(object sender, EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;

            HelpViewerPage infoPage = new HelpViewerPage();
            infoPage.InfoName = "limitscard";

            await Navigation.PushAsync(infoPage);


            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }

        // LIMITS EVENTS

        private async void OnLimitsExecute(object sender, EventArgs e)
        {
            // Validation runs before the busy check. A failure shows an OK message with the
            // specific text, or MsgBadFilledParams when none was given, and no request is made.
            if (this_card == null) return;

            // PRECHECK IF >>>

            string vErrString = "";
            if (!DoValidateCardLimits(out vErrString))
            {
                if (vErrString == "") vErrString = LocalesClass.GetMessage("MsgBadFilledParams");
                App.RootPg.showAppMessage2(1, vErrString, "", DalroNo.LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);

                return;
            }
            // <<< PRECHECK
            if (isActive) { return; }
            isActive = true;

            // Values and dates are copied into fields here. DoSetCardLimits, which the wait popup
            // runs, reads these fields rather than the entries and pickers.
            vAmountWithdrawal = StrUtilsClass.StrToMoneyInt(edtLimitWithdrawalAmount.Text);
            vCountWithdrawal = StrUtilsClass.StrToInt(edtLimitWithdrawalCount.Text);
            vAmountBuy = StrUtilsClass.StrToMoneyInt(edtLimitBuyingAmount.Text);
            vCountBuy = StrUtilsClass.StrToInt(edtLimitBuyingCount.Text);


            dStart = limitDate1.Date;
            dFinish = limitDate2.Date;

            await App.RootPg.showWaitAsync2(DoSetCardLimits, null, null, SlPopupPage, SlPopupShadowPage);

            if (App.RootPg.IsWaitAfterPush)
                await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
        }

        /// <summary>
        /// Snapshot of the limit request taken by OnLimitsExecute just before DoSetCardLimits runs.
        /// </summary>
        private long vAmountWithdrawal = 0;
        private long vCountWithdrawal = 0;
        private long vAmountBuy = 0;
        private long vCountBuy = 0;

        private DateTime dStart = DateTime.Now;
        private DateTime dFinish = DateTime.Now;

        /// <summary>
        /// Sends the limit request for the card with the method, both amount and count pairs, and
        /// the period. A posted block handles a returned request id, and flag "1" triggers a
        /// reload.
        /// </summary>
        private void DoSetCardLimits()
        {
            App.successheader = LocalesClass.GetMessage("HdrCardLimits");
            App.errorheader = LocalesClass.GetMessage("HdrCardLimits");

            string lmtmethod="month";
            // Radio index 0 sends "day"; every other index keeps "month".
            if (slRadioTypeLimit.GetActiveIndex() == 0) lmtmethod = "day";

            // An amount of zero or less forces its count to zero, so amount 0 with count 5 is sent
            // as 0 and 0. Each pair is checked on its own.
            if (vAmountWithdrawal <= 0) vCountWithdrawal = 0; if (vAmountBuy <= 0) vCountBuy = 0;

            this_card.SetLimits(lmtmethod, 
                 vAmountWithdrawal, vCountWithdrawal,
                 vAmountBuy, vCountBuy,
                 dStart, dFinish, out requestLimitsId, out vNotSms);
            // DONE
           
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A returned id gives the success text with the extra warning, refreshes the
                    // bindings and returns to the list. This happens even when the flag is not
                    // "1".
                    if (requestLimitsId != "")
                    {
                        requestLimitsId = "";
                        ruleItemSelected = null;

                        App.successtext =
                            LocalesClass.GetMessage("MsgOperationSuccessful") + "\n\n" +
                            LocalesClass.GetMessage("Warning_CardRuleCreate");

                        Internal_DoRefreshControls();

                        DoChangeUI(c_ChangeUI_CurrentInform);
                    }
                });
                if (vNotSms == "1")
                    DoLoad_Current();
            
        }

        /// <summary>
        /// Checks the limits form in order: dates first, then buying, then withdrawal, and returns
        /// the first failure's message. An amount of zero or less zeroes its count, so only a count
        /// above 100 with a positive amount fails. Buying amount 500 with count 150 fails, while
        /// amount 0 with count 150 passes.
        /// </summary>
        private bool DoValidateCardLimits(out string vErrString)
        {
            // PRECHECK
            long v_money = 0; long v_count = 0; vErrString = "";

            if (limitDate1.Date > limitDate2.Date)
            {
                vErrString = LocalesClass.GetMessage("MsgErr_BadDates");
                return false;
            }

            v_money = StrUtilsClass.StrToMoneyInt(edtLimitBuyingAmount.Text);
            v_count = StrUtilsClass.StrToInt(edtLimitBuyingCount.Text);

            if (v_money <= 0) v_count = 0;
            // error: 'count' without limit
            if ((v_count > 0 && v_money <= 0) || v_count > 100)
            {
                vErrString = LocalesClass.GetMessage("MsgErr_NoByuLimit");
                return false;
            }
            v_money = StrUtilsClass.StrToMoneyInt(edtLimitWithdrawalAmount.Text);
            v_count = StrUtilsClass.StrToInt(edtLimitWithdrawalCount.Text);

            if (v_money <= 0) v_count = 0;
            // error: 'count' without limit
            if ((v_count > 0 && v_money <= 0) || v_count > 100)
            {
                vErrString = LocalesClass.GetMessage("MsgErr_NoCashLimit");
                return false;
            }
            return true;
        }



    }
}
