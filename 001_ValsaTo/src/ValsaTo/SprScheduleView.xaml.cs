/*
 * Builds a Xamarin.Forms panel for editing a recurring schedule. It covers a repeat kind (ids "3"
 * or "4"), a monthly variant ("7", "8" or "9") or the weekly element "4", a weekday or day of
 * month, a first-execution radio choice, an overdraft switch, a finish date and an optional
 * alternative source. State lives in the public v* fields, and drawDataSchdule turns that state
 * into row visibility and label texts, then pushes the two int fields into the radio and switch.
 * Each tappable label opens a list dialog through App.RootPg, and the dialog's callback reads
 * App.RootPg.DialogModalItemIndex, updates the fields, calls readControlData and redraws. Callers
 * load values with SetScheduleDataParams and read them back with GetScheduleDataParams, and every
 * dialog call receives the stacks given to SetStackPopUp.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalroNo;
using System.Globalization;

namespace ValsaTo
{
    public class SprScheduleView : ContentView
    {
        /// <summary>
        /// Re-entrancy guard shared by the tap handlers: while it is true, further taps return at
        /// once, so a second dialog cannot be opened while one is being pushed.
        /// </summary>
        public bool isActive = false;

        public ObservableCollection<SprItemClass> typeScheduleItemCollection;
        /// <summary>
        /// Days of month with ids "1" to "31", filled in the constructor; vNday holds one of these
        /// ids when vElementschedule is "9".
        /// </summary>
        public ObservableCollection<SprItemClass> NdayMonthItemCollection;
        /// <summary>
        /// Weekdays with ids "1" to "7"; vNday holds one of these ids when vElementschedule is "4".
        /// </summary>
        public ObservableCollection<SprItemClass> NdayWeekItemCollection;
        /// <summary>
        /// The two repeat kinds, ids "3" and "4"; vTypeRepeate holds one of them after
        /// drawDataSchdule runs.
        /// </summary>
        public ObservableCollection<SprItemClass> NTypeItemCollection;
        /// <summary>
        /// Monthly variants with ids "7", "8" and "9"; only "9" asks for a specific day of month.
        /// </summary>
        public ObservableCollection<SprItemClass> NTypeMonthItemCollection;

        /// <summary>
        /// Candidate alternative sources offered by OnButSelectAltSourceClicked;
        /// SetScheduleDataParams replaces this instance with the caller's collection.
        /// </summary>
        public ObservableCollection<InputSourceItemClass> inputSourceAltItemCollection = new ObservableCollection<InputSourceItemClass>();
        /// <summary>
        /// Chosen alternative source, or null when there is none; it is bound to
        /// StackLayoutAltCurrentSource and returned as paltsel by GetScheduleDataParams.
        /// </summary>
        public InputSourceItemClass paltitemsource = null;

        /// <summary>
        /// Popup and shadow containers handed to every dialog call; they stay null until
        /// SetStackPopUp sets them.
        /// </summary>
        public StackLayout SlPopExt, SlShadExt;

        /// <summary>
        /// Selected schedule element: "4" for weekly, "7", "8" or "9" for the monthly variants;
        /// empty means unset and is turned into "7" by drawDataSchdule.
        /// </summary>
        public string vElementschedule = "";
        /// <summary>
        /// Day id for the weekday or day-of-month choice, empty when the chosen variant needs no
        /// day.
        /// </summary>
        public string vNday = "";
        /// <summary>
        /// Index of the first-execution radio button, written into slRadioTypeFirstPay by
        /// drawDataSchdule.
        /// </summary>
        public int vExecschedulenow = 0;
        /// <summary>
        /// Overdraft switch value, written into slRadioPayForOverdraft by drawDataSchdule.
        /// </summary>
        public int vExecschedulecredit = 0;
        /// <summary>
        /// Finish date as text in dd.MM.yyyy form, the same form parsed in SetScheduleDataParams
        /// and produced in GetScheduleDataParams.
        /// </summary>
        public string vDatefinishschedule = "";
        /// <summary>
        /// Repeat kind, "3" or "4"; drawDataSchdule derives it from vElementschedule instead of
        /// keeping it independently.
        /// </summary>
        public string vTypeRepeate = "";
        public string vScheduleIdOld = "";

        public string vPayId = "";
        public string vTemplateId = "";

        private StackLayout StackMainSchedule;
        private StackLayout slTypeRepeate;
        private Label lbTypeRepeateHeader;
        private Label lbTypeRepeate;
        private StackLayout slTypeRepeateDay;
        private Label lbTypeRepeateDayHeader;
        private Label lbTypeRepeateDay;
        private StackLayout slTypeRepeateNowMonth;
        private Label lbTypeRepeateNowMonthHeader;
        private Label lbTypeRepeateNowMonth;
        private StackLayout slTypeRepeateNowWeek;
        private Label lbTypeRepeateNowWeekHeader;
        private Label lbTypeRepeateNowWeek;
        private StandartRadioButton slRadioTypeFirstPay;
        private StackLayout sldateFinish;
        /// <summary>
        /// GetScheduleDataParams reads the finish date from this picker rather than from
        /// vDatefinishschedule.
        /// </summary>
        private DatePicker dateFinish;
        private StandartSwitchButton slRadioPayForOverdraft;
        private StackLayout SlAltSourceLbl;
        private StackLayout SlAltSourceData;
        private StackLayout SlAltFirterSource;
        private StackLayout sAltHeaderSelectted;
        private Label sAltHeaderSourceType;
        private Label sAltHeaderSelectNow;
        private Label sAltHeaderIcon;
        private Label sAltHeaderIconClose;
        private StackLayout StackLayoutAltCurrentSource;
        private Label AltCurrentSourceIcon;
        private Label AltCurrentSourceNumber;
        private Label AltCurrentSourceRest;
        private Label AltCurrentSourceCurrency;
        private Label AltCurrentSourceName;

        /// <summary>
        /// Builds the layout, fills the fixed lookup lists, sets the defaults (monthly variant "7",
        /// radio index 0, switch value 0, finish date 730 days ahead) and draws them once.
        /// </summary>
        public SprScheduleView()
        {
            typeScheduleItemCollection = new ObservableCollection<SprItemClass>();
            // Header labels are created before the rows that hold them; each row pairs a header
            // with a tappable value label.
            lbTypeRepeateHeader = CreatorClass.CreatorLabel(new Label() { WidthRequest = PrgConstants.GetRealWidthSize("500") }, "HS,VFE,HTS,VTC", "CentralPanel_Text", "56", null, null, "ScheduleSprRepeate", null, null, null);

            NdayMonthItemCollection = new ObservableCollection<SprItemClass>();
            lbTypeRepeateDayHeader = CreatorClass.CreatorLabel(new Label() { WidthRequest = PrgConstants.GetRealWidthSize("500") }, "HS,VFE,HTS,VTC", "CentralPanel_Text", "56", null, null, "ScheduleSprRepeateDay", null, null, null);

            NdayWeekItemCollection = new ObservableCollection<SprItemClass>();
            lbTypeRepeateNowMonthHeader = CreatorClass.CreatorLabel(new Label() { WidthRequest = PrgConstants.GetRealWidthSize("500") }, "HS,VFE,HTS,VTC", "CentralPanel_Text", "56", null, null, "ScheduleSprRepeateDayNow", null, null, null);

            NTypeItemCollection = new ObservableCollection<SprItemClass>();
            lbTypeRepeateNowWeekHeader = CreatorClass.CreatorLabel(new Label() { WidthRequest = PrgConstants.GetRealWidthSize("500") }, "HS,VFE,HTS,VTC", "CentralPanel_Text", "56", null, null, "ScheduleSprRepeateDayNow", null, null, null);

            NTypeMonthItemCollection = new ObservableCollection<SprItemClass>();

            // The value labels are the tap targets, and each one is given its own handler, which
            // opens the matching list dialog.
            lbTypeRepeate = CreatorClass.CreatorLabel(new Label() { BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")) }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "50", null, null, null, null, OnButTypeRepeateClicked, null);
            slTypeRepeate = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Margin = new Thickness(10, 0, 10, 0), Padding = 0, HeightRequest = PrgConstants.GetRealHeightLayoutSize("120"), Children = { lbTypeRepeateHeader, lbTypeRepeate } }, "OH,HFE", null, null, null);
            lbTypeRepeateDay = CreatorClass.CreatorLabel(new Label() { BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")) }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "50", null, null, null, null, OnButTypeRepeateDayClicked, null);
            slTypeRepeateDay = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Margin = new Thickness(10, 0, 10, 0), Padding = 0, HeightRequest = PrgConstants.GetRealHeightLayoutSize("120"), Children = { lbTypeRepeateDayHeader, lbTypeRepeateDay } }, "OH,HFE", null, null, null);
            lbTypeRepeateNowMonth = CreatorClass.CreatorLabel(new Label() { BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")) }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "50", null, null, null, null, OnButTypeMonthDayClicked, null);
            slTypeRepeateNowMonth = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Margin = new Thickness(10, 0, 10, 0), Padding = 0, HeightRequest = PrgConstants.GetRealHeightLayoutSize("120"), Children = { lbTypeRepeateNowMonthHeader, lbTypeRepeateNowMonth } }, "OH,HFE", null, null, null);
            lbTypeRepeateNowWeek = CreatorClass.CreatorLabel(new Label() { BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")) }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "50", null, null, null, null, OnButTypeWeekDayClicked, null);
            slTypeRepeateNowWeek = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Margin = new Thickness(10, 0, 10, 0), Padding = 0, HeightRequest = PrgConstants.GetRealHeightLayoutSize("120"), Children = { lbTypeRepeateNowWeekHeader, lbTypeRepeateNowWeek } }, "OH,HFE", null, null, null);

            NavigationPage.SetHasNavigationBar(this, false);
            // Resets the shared dialog index so that a callback run before any choice sees -1 and
            // returns without changing the schedule.
            App.RootPg.DialogModalItemIndex = -1;

            dateFinish = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", null, null, null, 0);
            // The radio choices come from a comma-separated key list; its selected index is what
            // vExecschedulenow and shNow carry.
            slRadioTypeFirstPay = new StandartRadioButton("List_Background", "ScheduleExecNow", "ScheduleExecPaymentAfter,ScheduleExecPaymentNow", null);
            slRadioPayForOverdraft = new StandartSwitchButton("List_Background", "ScheduleExecCreditNew", "CentralPanel_IconActive", false, null, 0);

            StackLayout sl1 = new StackLayout() { Spacing = 0, Margin = new Thickness(10, 0, 10, 0), Padding = 0 };
            sl1.Children.Add(CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC", "CentralPanel_Text", "60", null, null, "ScheduleDateFinish", null, null, null));
            sl1.Children.Add(CreatorClass.CreatorStack(new StackLayout { Children = { dateFinish, CreatorClass.CreatorLabel(new Label { Text = "\xf073" }, "HEE,VFE,HTC,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", null) } }, "OH,HFE", null, null, null));
            sl1.Children.Add(CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false));
            sl1.Children.Add(CreatorClass.CreatorStack(new StackLayout { HeightRequest = 20 }, "HFE", null, null, null));
            sldateFinish = CreatorClass.CreatorStack(sl1, "HFE", null, null, null);

            // StandartItemSource hands back its inner labels and stacks through out parameters,
            // and StackLayoutAltCurrentSource among them is rebound in drawDataSchdule and
            // SetSelectedAltData. The block starts hidden and takes the place of SlAltSourceLbl
            // once a source is chosen.
            SlAltSourceData = new StandartItemSource("SourceFilterBind",
                                        out sAltHeaderSourceType,
                                        out sAltHeaderSelectNow,
                                        out sAltHeaderIcon,
                                        out sAltHeaderIconClose,
                                        out SlAltFirterSource,
                                        out sAltHeaderSelectted,
                                        out AltCurrentSourceIcon,
                                        out AltCurrentSourceNumber,
                                        out AltCurrentSourceRest,
                                        out AltCurrentSourceCurrency,
                                        out AltCurrentSourceName,
                                        out StackLayoutAltCurrentSource,
                                        OnButSelectAltSourceClicked, OnButCancelAltSourceClicked, null, null, null, null, null, "ListInto_Background") { IsVisible = false };

            StackLayout slOper0 = new StackLayout();
            slOper0.Padding = 0;
            slOper0.Spacing = 0;
            slOper0.Margin = new Thickness(10, 0, 0, 0);
            slOper0.Children.Add(CreatorClass.CreatorLabel(new Label() { Margin = 0 }, "HFE,HTS", "CentralPanel_Text", "60", null, null, "DepositAlterSource", null, null, null));
            // Tapping this label runs OnButSelectAltSourceClicked, the same handler given to
            // SlAltSourceData for selecting a source.
            slOper0.Children.Add(CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 10, 0) }, "HEE,HTS,FB", "CentralPanel_Text", "60", null, null, "ScheduleHeaderAdd", null, OnButSelectAltSourceClicked, null));
            SlAltSourceLbl = CreatorClass.CreatorStack(slOper0, "HFE,OH", null, null, null);

            // Размещение страницы
            StackLayout StkScrMn1 = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Children = {                    
                    new StandartScrollView { Content =
                        CreatorClass.CreatorMaterialStack(new StackLayout{
                        Spacing = 0, Padding =0, Margin = 0, Children = {
                        new StackLayout { HeightRequest = 10},
                        CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10,0,0,0) }, "HFE,HTS,VTC", "CentralPanel_Text", "70", null, null, "ScheduleSprParam", null, null, null),
                        new StackLayout { HeightRequest = 20},
                        slTypeRepeate,
                        new StackLayout { HeightRequest = 5},
                        slTypeRepeateDay,
                        new StackLayout { HeightRequest = 5},
                        slTypeRepeateNowMonth,
                        new StackLayout { HeightRequest = 5},
                        slTypeRepeateNowWeek,
                        new StackLayout { HeightRequest = 20},
                        slRadioTypeFirstPay,
                        new StackLayout { HeightRequest = 20},
                        sldateFinish,
                        slRadioPayForOverdraft,
                        new StackLayout { HeightRequest = 10},
                        SlAltSourceLbl,
                        SlAltSourceData,
                        new StackLayout { HeightRequest = 100}
                    }}, "List_Background",  null, 0, 0) }          
                }
            };

            StackMainSchedule = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                Children = {
                   StkScrMn1
                }
            }, "HFE", "ListInto_Background", null, null);

            StackLayout slM = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.Transparent,
                Margin = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { StackMainSchedule }
            };

            Content = slM;

            NdayWeekItemCollection.Clear();
            // Weekday ids run from "1" to "7" with _currnumber one less, so a dialog index maps
            // straight to the item at that position.
            NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 0, id = "1", name = LocalesClass.GetMessage("ScheduleSpr2_1"), nameext = LocalesClass.GetMessage("ScheduleSpr2_1") });
            NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 1, id = "2", name = LocalesClass.GetMessage("ScheduleSpr2_2"), nameext = LocalesClass.GetMessage("ScheduleSpr2_2") });
            NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 2, id = "3", name = LocalesClass.GetMessage("ScheduleSpr2_3"), nameext = LocalesClass.GetMessage("ScheduleSpr2_3") });
            NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 3, id = "4", name = LocalesClass.GetMessage("ScheduleSpr2_4"), nameext = LocalesClass.GetMessage("ScheduleSpr2_4") });
            NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 4, id = "5", name = LocalesClass.GetMessage("ScheduleSpr2_5"), nameext = LocalesClass.GetMessage("ScheduleSpr2_5") });
            NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 5, id = "6", name = LocalesClass.GetMessage("ScheduleSpr2_6"), nameext = LocalesClass.GetMessage("ScheduleSpr2_6") });
            NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 6, id = "7", name = LocalesClass.GetMessage("ScheduleSpr2_7"), nameext = LocalesClass.GetMessage("ScheduleSpr2_7") });

            NTypeItemCollection.Clear();
            // The kind ids "3" and "4" are the values drawDataSchdule and
            // SetSelectedDataTypeSchedule compare vTypeRepeate against.
            NTypeItemCollection.Add(new SprItemClass { _currnumber = 0, id = "3", name = LocalesClass.GetMessage("ScheduleSpr1"), nameext = LocalesClass.GetMessage("ScheduleSpr1") });
            NTypeItemCollection.Add(new SprItemClass { _currnumber = 1, id = "4", name = LocalesClass.GetMessage("ScheduleSpr2"), nameext = LocalesClass.GetMessage("ScheduleSpr2") });

            NTypeMonthItemCollection.Clear();
            // Only id "9" turns on the day-of-month row in drawDataSchdule; "7" and "8" clear
            // vNday.
            NTypeMonthItemCollection.Add(new SprItemClass { _currnumber = 0, id = "7", name = LocalesClass.GetMessage("ScheduleSpr1_1"), nameext = LocalesClass.GetMessage("ScheduleSpr1_1") });
            NTypeMonthItemCollection.Add(new SprItemClass { _currnumber = 1, id = "8", name = LocalesClass.GetMessage("ScheduleSpr1_2"), nameext = LocalesClass.GetMessage("ScheduleSpr1_2") });
            NTypeMonthItemCollection.Add(new SprItemClass { _currnumber = 2, id = "9", name = LocalesClass.GetMessage("ScheduleSpr1_5"), nameext = LocalesClass.GetMessage("ScheduleSpr1_5") });

            // Builds 31 entries where _currnumber is the index and id and name are index+1, so i =
            // 14 gives id "15"; no month length is checked, so "31" is offered for every month.
            for (int i = 0; i < 31; i++) { NdayMonthItemCollection.Add(new SprItemClass { _currnumber = i, id = (i+1).ToString(), name = (i+1).ToString(), nameext = (i + 1).ToString() }); }

            // The first entry of each day list is marked with isOn at start, matching the "1"
            // default that drawDataSchdule gives an empty vNday.
            NdayMonthItemCollection[0].isOn = true;
            NdayWeekItemCollection[0].isOn = true;
            vTypeRepeate = "3";
            vElementschedule = "";
            vExecschedulenow = 0;
            vExecschedulecredit = 0;

            // A new DatePicker starts on today's date, so the default finish is 730 days from now,
            // also kept as dd.MM.yyyy text.
            dateFinish.Date = dateFinish.Date.AddDays(730);
            vDatefinishschedule = dateFinish.Date.ToString("dd'.'MM'.'yyyy");

            // The empty vElementschedule becomes "7" here and vNday is cleared, so the first draw
            // shows the monthly kind with its first variant.
            drawDataSchdule();
            SetPopupData();
        }

        /// <summary>
        /// Loads stored schedule values into the view and redraws. shNow and shOver fall back to 0
        /// when not numeric. An empty or null shFinish leaves the picker on its current date, while
        /// a non-empty one must match dd.MM.yyyy exactly or ParseExact throws FormatException.
        /// </summary>
        public void SetScheduleDataParams(string shId, string shDay, string shFinish, string shNow, string shOver,
            ObservableCollection<InputSourceItemClass> inputSourceAlt, InputSourceItemClass paltsel)
        {
            vExecschedulenow = 0;
            vExecschedulecredit = 0;

            if (!int.TryParse(shNow.ToString(), out vExecschedulenow)) { vExecschedulenow = 0; }
            if (!int.TryParse(shOver.ToString(), out vExecschedulecredit)) { vExecschedulecredit = 0; }

            // Ids 5 and 6 are rewritten to 7 and 8, the ids present in NTypeMonthItemCollection,
            // so the label lookup in drawDataSchdule finds a match for them.
            if (shId == "5") { shId = "7"; }
            if (shId == "6") { shId = "8"; }

            vElementschedule = shId;
            // vNday is taken as given; drawDataSchdule later clears it for variants "7" and "8"
            // and sets an empty one to "1" for "4" and "9".
            vNday = shDay;
            vDatefinishschedule = shFinish;
            if (vDatefinishschedule != null && vDatefinishschedule != "")
            {
                dateFinish.Date = DateTime.ParseExact(vDatefinishschedule, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture);
            }

            // The collection is kept by reference, so items the caller adds later are seen by the
            // source dialog.
            inputSourceAltItemCollection = inputSourceAlt;
            paltitemsource = paltsel;
            // A preset source shows the filled source block; without one, the add label is shown
            // in its place.
            if (paltitemsource != null)
            {
                SlAltSourceLbl.IsVisible = false;
                SlAltSourceData.IsVisible = true;
            }
            else
            {
                SlAltSourceData.IsVisible = false;
                SlAltSourceLbl.IsVisible = true;
            }

            drawDataSchdule();
        }

        /// <summary>
        /// Returns the current choices. Finish date, first-execution index and overdraft value are
        /// read straight from the controls, so a change not yet copied by readControlData is still
        /// returned; vDatefinishschedule is refreshed on the way.
        /// </summary>
        public void GetScheduleDataParams(out string shId, out string shDay, out string shFinish, out string shNow, out string shOver, out InputSourceItemClass paltsel)
        {
            shId = vElementschedule;
            shDay = vNday;
            vDatefinishschedule = dateFinish.Date.ToString("dd'.'MM'.'yyyy");
            shFinish = vDatefinishschedule; 
            // shNow is the radio index as a string, the same form SetScheduleDataParams parses
            // back.
            shNow = slRadioTypeFirstPay.colIndex.ToString(); 
            shOver = slRadioPayForOverdraft.GetSwitchData().ToString(); 
            paltsel = paltitemsource; 
        }

        /// <summary>
        /// Hides the finish-date row only; GetScheduleDataParams still returns the picker's date.
        /// </summary>
        public void HideDateFinish()
        {
            sldateFinish.IsVisible = false;
        }

        /// <summary>
        /// Hides the overdraft switch only; its value is still returned as shOver.
        /// </summary>
        public void HideEnableCredit()
        {
            slRadioPayForOverdraft.IsVisible = false;
        }

        /// <summary>
        /// Copies the radio and switch state into the fields. The dialog callbacks call this before
        /// drawDataSchdule, because the redraw writes the fields back into those controls and would
        /// otherwise undo the user's latest change there.
        /// </summary>
        private void readControlData()
        {
            vExecschedulenow = slRadioTypeFirstPay.colIndex;
            vExecschedulecredit = slRadioPayForOverdraft.GetSwitchData();
        }

        /// <summary>
        /// Normalizes vElementschedule, vTypeRepeate and vNday, shows only the rows that apply,
        /// sets label texts by matching ids and syncs the radio, switch and source block. Example:
        /// element "9" with an empty vNday gives kind "3", shows the variant and day-of-month rows
        /// and sets vNday to "1". Element "8" with vNday "15" gives kind "3", hides the
        /// day-of-month row and clears vNday.
        /// </summary>
        private void drawDataSchdule()
        {
            // Only "4" makes the kind weekly; any other value, unknown ids included, is treated as
            // monthly, and an empty one falls back to "7".
            if (vElementschedule == "") { vTypeRepeate = "3"; vElementschedule = "7"; } else if (vElementschedule == "4") { vTypeRepeate = "4"; } else { vTypeRepeate = "3"; }
            // All three detail rows are hidden first, then only those for the current kind are
            // turned back on.
            slTypeRepeateDay.IsVisible = false;
            slTypeRepeateNowMonth.IsVisible = false;
            slTypeRepeateNowWeek.IsVisible = false;
            if (vTypeRepeate == "3")
            {
                slTypeRepeateDay.IsVisible = true;
                if (vElementschedule == "9")
                {
                    slTypeRepeateNowMonth.IsVisible = true;
                    if (vNday == "") { vNday = "1"; }
                }
                else
                {
                    slTypeRepeateNowMonth.IsVisible = false;
                    vNday = "";
                }
            }
            else
            {
                slTypeRepeateNowWeek.IsVisible = true;
                if (vNday == "") { vNday = "1"; }
            }

            // Each lookup stops at the first matching id; when nothing matches, the label keeps
            // its previous text.
            for (int i = 0; i < NTypeItemCollection.Count; i++) { if (vTypeRepeate == NTypeItemCollection[i].id) { lbTypeRepeate.Text = NTypeItemCollection[i].nameext; break; } }
            // The weekday label is refreshed only for the weekly element; otherwise the variant
            // label is set from NTypeMonthItemCollection.
            if (vElementschedule == "4")
            {
                for (int i = 0; i < NdayWeekItemCollection.Count; i++) { if (vNday == NdayWeekItemCollection[i].id) { lbTypeRepeateNowWeek.Text = NdayWeekItemCollection[i].nameext; break; } }
            }
            else
            {
                for (int i = 0; i < NTypeMonthItemCollection.Count; i++) { if (vElementschedule == NTypeMonthItemCollection[i].id) { lbTypeRepeateDay.Text = NTypeMonthItemCollection[i].nameext; break; } }
            }
            if (vElementschedule == "9")
            {
                for (int i = 0; i < NdayMonthItemCollection.Count; i++) { if (vNday == NdayMonthItemCollection[i].id) { lbTypeRepeateNowMonth.Text = NdayMonthItemCollection[i].nameext; break; } }
            }


            // The int fields are pushed into the controls here, which is why the dialog callbacks
            // run readControlData first.
            slRadioTypeFirstPay.SetActiveButton(vExecschedulenow);
            slRadioPayForOverdraft.SetSwitchData(vExecschedulecredit);
            if (paltitemsource == null)
            {
                paltitemsource = null;
                StackLayoutAltCurrentSource.IsVisible = false;
            }
            else
            {
                // The binding context is cleared before it is set again so that the bound labels
                // refresh even when the same object is assigned.
                StackLayoutAltCurrentSource.BindingContext = null;
                StackLayoutAltCurrentSource.BindingContext = paltitemsource;
                StackLayoutAltCurrentSource.IsVisible = true;
            }
        }

        /// <summary>
        /// Opens the repeat-kind list. When IsWaitAfterPush is set, isActive stays held for
        /// ConfigClass.waitAfterPush before it is released. Exceptions from opening the dialog are
        /// swallowed, so the flag is still reset.
        /// </summary>
        public async void OnButTypeRepeateClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                App.RootPg.showSprItemViewDialog("0", NTypeItemCollection, SetSelectedDataTypeSchedule, null, null, "nofilter", null, SlPopExt, SlShadExt);
            }
            catch { }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// Dialog callback for the repeat kind. Switching to kind "3" selects variant "7" with no
        /// day, and switching to kind "4" selects element "4" with day "1", so DialogModalItemIndex
        /// 1 yields the weekly setup. Picking the kind that is already active keeps the current
        /// values.
        /// </summary>
        public void SetSelectedDataTypeSchedule()
        {
            // A negative index means the dialog closed without a choice, so the schedule is left
            // as it was.
            if (App.RootPg.DialogModalItemIndex < 0) return;
            if (vTypeRepeate != NTypeItemCollection[App.RootPg.DialogModalItemIndex].id)
            {
                vTypeRepeate = NTypeItemCollection[App.RootPg.DialogModalItemIndex].id;
                if (vTypeRepeate == "3") { vElementschedule = "7"; vNday = ""; } else { vElementschedule = "4"; vNday = "1"; }
            }
            readControlData();
            drawDataSchdule();
        }

        /// <summary>
        /// Opens the monthly-variant list under the same isActive guard and delay as the other
        /// handlers.
        /// </summary>
        public async void OnButTypeRepeateDayClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                App.RootPg.showSprItemViewDialog("0", NTypeMonthItemCollection, SetSelectedDataTypeRepeateDay, null, null, "nofilter", null, SlPopExt, SlShadExt);
            }
            catch { }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// Choosing a different variant clears vNday unless the variant is "9", where
        /// drawDataSchdule then sets the day to "1".
        /// </summary>
        public void SetSelectedDataTypeRepeateDay()
        {
            if (App.RootPg.DialogModalItemIndex < 0) return;
            if (vElementschedule != NTypeMonthItemCollection[App.RootPg.DialogModalItemIndex].id)
            {
                vElementschedule = NTypeMonthItemCollection[App.RootPg.DialogModalItemIndex].id;
                if (vElementschedule != "9") { vNday = ""; }
            }
            readControlData();
            drawDataSchdule();
        }

        /// <summary>
        /// Opens the day-of-month list and passes the current label text to the dialog along with
        /// the "month" mode.
        /// </summary>
        public async void OnButTypeMonthDayClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            App.RootPg.showSprItemViewDialog("0", NdayMonthItemCollection, SetSelectedDataTypeMonthDay, null, null, "month", lbTypeRepeateNowMonth.Text, SlPopExt, SlShadExt);

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// Stores the chosen day id; index 14 gives "15" because the ids are index+1.
        /// </summary>
        public void SetSelectedDataTypeMonthDay()
        {
            if (App.RootPg.DialogModalItemIndex < 0) return;
            if (vNday != NdayMonthItemCollection[App.RootPg.DialogModalItemIndex].id) { vNday = NdayMonthItemCollection[App.RootPg.DialogModalItemIndex].id; }
            readControlData();
            drawDataSchdule();
        }

        /// <summary>
        /// Opens the weekday list and passes the current weekday label text along with the "week"
        /// mode.
        /// </summary>
        public async void OnButTypeWeekDayClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;

            try
            {
                App.RootPg.showSprItemViewDialog("0", NdayWeekItemCollection, SetSelectedDataTypeWeekDay, null, null, "week", lbTypeRepeateNowWeek.Text, SlPopExt, SlShadExt);
            }
            catch { }

            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        /// <summary>
        /// Stores the chosen weekday id, "1" to "7", then redraws with the current control state
        /// kept.
        /// </summary>
        public void SetSelectedDataTypeWeekDay()
        {
            if (App.RootPg.DialogModalItemIndex < 0) return;
            if (vNday != NdayWeekItemCollection[App.RootPg.DialogModalItemIndex].id) { vNday = NdayWeekItemCollection[App.RootPg.DialogModalItemIndex].id; }
            readControlData();
            drawDataSchdule();
        }

        public void SetPopupData() { }

        /// <summary>
        /// Callback of the source dialog, reading App.RootPg.DialogModalSourceItemSelected. A null
        /// there clears the choice and shows the add label; otherwise the item is stored and
        /// rebound, and the source block replaces the label.
        /// </summary>
        public void SetSelectedAltData()
        {
            if (App.RootPg.DialogModalSourceItemSelected == null)
            {
                paltitemsource = null;
                StackLayoutAltCurrentSource.IsVisible = false;
                SlAltSourceData.IsVisible = false;
                SlAltSourceLbl.IsVisible = true;
            }
            else
            {
                paltitemsource = App.RootPg.DialogModalSourceItemSelected;
                StackLayoutAltCurrentSource.BindingContext = null;
                StackLayoutAltCurrentSource.BindingContext = paltitemsource;
                StackLayoutAltCurrentSource.IsVisible = true;
                SlAltSourceLbl.IsVisible = false;
                SlAltSourceData.IsVisible = true;
            }
        }

        /// <summary>
        /// Clears the shared selection first so that SetSelectedAltData takes its null branch and
        /// removes the alternative source. isActive is released before that call.
        /// </summary>
        public void OnButCancelAltSourceClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.DialogModalSourceItemSelected = null;
            SlAltSourceData.IsVisible = false;
            isActive = false;
            SetSelectedAltData();
        }

        /// <summary>
        /// Opens the source dialog over inputSourceAltItemCollection; the chosen item comes back
        /// through SetSelectedAltData.
        /// </summary>
        public async void OnButSelectAltSourceClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.showSourcePaymentViewDialogExists(inputSourceAltItemCollection, SetSelectedAltData, SlPopExt, SlShadExt);
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }
        /// <summary>
        /// Stores the popup and shadow stacks that every dialog call receives; set them before the
        /// first tap.
        /// </summary>
        public void SetStackPopUp(StackLayout slP, StackLayout slW) { SlPopExt = slP; SlShadExt = slW; }
    }
}
