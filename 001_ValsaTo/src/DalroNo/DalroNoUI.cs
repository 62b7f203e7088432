/*
 * Builds reusable Xamarin.Forms controls: a navigation header, a two- or three-tab strip, a radio
 * group of up to three options, a toggle switch row and a single tick box. Each control is a
 * StackLayout that wraps a Grid made by CreatorClass, and takes its colours from
 * PrgConstants.GetMessageSelect keys passed to Color.FromHex. The tap-driven controls put two icon
 * labels in the same grid cell: an outline icon underneath and a solid icon on top. Selection is
 * shown by switching the top icon between an active colour and Transparent. Current state is kept
 * in int fields, which the owner reads through getter methods, and optional callbacks report
 * changes.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Fingerprint.Abstractions;
using ValsaTo;
using Cards;

namespace DalroNo
{
    /// <summary>
    /// Header bar with a return icon, a centred title, an optional call icon and a menu icon. A
    /// thin three-line shadow strip sits underneath.
    /// </summary>
    public class StandartNavigateTopPanel : StackLayout //Верхняя панель иконки + текст + иконка
    {
        /// <summary>
        /// Public, so pages can reach the layout directly. Row 0 holds the icons and title; row 1,
        /// which is 4 units high, holds the shadow.
        /// </summary>
        public Grid StGrTopPanel;
        Label StLbReturn;
        Label StLbHeader;
        Label StLbMenu;
        Label StLbCall;

        /// <summary>
        /// Three 1-unit BoxViews stacked vertically, filling row 1 across all six columns.
        /// </summary>
        StackLayout StShadow;

        /// <summary>
        /// The grid has six columns, with narrow outer columns 0 and 5 as margins. Each handler
        /// that is not null is wired to its label with a single-tap recognizer. Labels whose
        /// handler is null render but do nothing when tapped.
        /// </summary>
        public StandartNavigateTopPanel(string HeaderText, EventHandler returnClick = null, EventHandler middleClick = null, EventHandler menuClick = null, string menuVisible = null, string returnVisible = null, EventHandler callcenterClick = null)
        {
            //Надпись + иконки
            StGrTopPanel = CreatorClass.CreatorGrid(new Grid { ColumnSpacing = 0, RowSpacing = 0 }, "NavigatePanel_Background", "*,4", "3*,10*,64*,10*,10*,3*", null, null, false);

            StLbReturn = CreatorClass.CreatorLabel(new Label { Text = "\uF060" }, "HFE,VFE,HTC,VTC", "NavigatePanel_Text", "100", "FA.Light.LabelStyle", null, null, null, null, null);
            StLbHeader = CreatorClass.CreatorLabel(new Label(), "LBT,HFE,VFE,HTC,VTC", "NavigatePanel_Text", "65", null, null, null, null, null, null);
            StLbMenu = CreatorClass.CreatorLabel(new Label { Text = "\uF0C9" }, "HFE,VFE,HTC,VTC", "NavigatePanel_Text", "100", "FA.Light.LabelStyle", null, null, null, null, null);
            StLbCall = CreatorClass.CreatorLabel(new Label { Text = "\uF4AD" }, "HFE,VFE,HTC,VTC", "NavigatePanel_Text", "100", "FA.Light.LabelStyle", null, null, null, null, null);

            //Тень
            StShadow = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children =
                {
                    new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_2"))},
                    new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_3"))},
                    new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_4"))}
                }
            }, "HFE,VSE", null, null, null);

            // The panel fills its parent and has no spacing of its own. Its background uses the
            // same colour key as the grid, so no seam shows around it.
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.Margin = 0;
            this.Padding = 0;
            this.Spacing = 0;
            this.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("NavigatePanel_Background"));

            // NumberOfTapsRequired = 1 makes a single tap fire returnClick. The same pattern is
            // used for the menu, title and call labels below.
            if (returnClick != null)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += returnClick;
                StLbReturn.GestureRecognizers.Add(tapGestureRecognizer);
            }

            if (menuClick != null)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += menuClick;
                StLbMenu.GestureRecognizers.Add(tapGestureRecognizer);
            }
            // Any non-null string hides the menu icon, including a value such as "true". The icon
            // is still added to column 4, so its space remains in the layout.
            if (menuVisible != null)
            {
                StLbMenu.IsVisible = false;
            }

            // A null HeaderText leaves the title empty. Otherwise the text shown is a localized
            // message, not the raw argument.
            if (HeaderText != null)
            {
                // A leading or embedded asterisk selects the Cards.LocalesClass lookup, with every
                // '*' removed first. For example, "*Profile" looks up "Profile", and "a*b*" looks
                // up "ab".
                if (HeaderText.IndexOf("*") >= 0)
                {
                    StLbHeader.Text = Cards.LocalesClass.GetMessage(HeaderText.Replace("*", ""));
                }
                else
                {
                    // Without an asterisk, the key is resolved through the unqualified
                    // LocalesClass name.
                    StLbHeader.Text = LocalesClass.GetMessage(HeaderText);
                }
            }

            if (middleClick != null)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += middleClick;
                StLbHeader.GestureRecognizers.Add(tapGestureRecognizer);
            }

            if (callcenterClick != null)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += callcenterClick;
                StLbCall.GestureRecognizers.Add(tapGestureRecognizer);
            }

            // Return goes in column 1 and the title in column 2. Columns 3 and 4 are decided next.
            StGrTopPanel.Children.Add(StLbReturn, 1, 0);
            StGrTopPanel.Children.Add(StLbHeader, 2, 0);
            // With no call handler, the title spans columns 2 and 3, and the call icon is never
            // added to the grid. Its tap wiring above then has no effect.
            if (callcenterClick == null)
            {
                Grid.SetColumnSpan(StLbHeader, 2);
            }
            else
            {
                StGrTopPanel.Children.Add(StLbCall, 3, 0);
            }
            StGrTopPanel.Children.Add(StLbMenu, 4, 0);

            // The shadow spans all six columns, so it runs under the margins too.
            StGrTopPanel.Children.Add(StShadow, 0, 1);
            Grid.SetColumnSpan(StShadow, 6);
            Children.Add(StGrTopPanel);
        }
        /// <summary>
        /// Returns the title text currently shown. This may be the localized text set in the
        /// constructor or a later SetHeaderText value.
        /// </summary>
        public string GetHeaderText()
        {
            return StLbHeader.Text;
        }

        /// <summary>
        /// Sets the text directly, without any localization lookup or asterisk handling.
        /// </summary>
        public void SetHeaderText(string txt)
        {
            StLbHeader.Text = txt;
        }

        /// <summary>
        /// Hides the menu icon after construction. This has the same effect as passing a non-null
        /// menuVisible.
        /// </summary>
        public void HideMenu()
        {
            StLbMenu.IsVisible = false;
        }
        /// <summary>
        /// Returns false after HideMenu or after a non-null menuVisible; otherwise true.
        /// </summary>
        public bool IsMenuVisible()
        {
            return StLbMenu.IsVisible;
        }
    }

    /// <summary>
    /// Horizontal tab strip of two or three labels, separated by thin vertical lines. The active
    /// tab is bolded and underlined, and a four-line shadow runs along the bottom.
    /// </summary>
    public class StandartTabTopPanel : StackLayout //Вывод верхnей панели с навигацией по страницам, подчеркивание под текущей страницей Grid(3 варианта)
    {
        private int tabCount; //2,3 - заполняется значением 2,3 при инициализации класса
        public Grid StGrTabPanel;
        Label lbl1;
        Label lbl2;
        Label lbl3;
        BoxView box1;
        BoxView box2;
        BoxView box3;

        /// <summary>
        /// Label texts, command parameters and tap handlers are passed straight into
        /// CreatorClass.CreatorLabel, so tap wiring happens there. The third set of arguments is
        /// only used when grcolcount is 3.
        /// </summary>
        public StandartTabTopPanel(int grcolcount, string grLabelText1 = null, string grLabelText2 = null, string grLabelText3 = null, EventHandler grEv1 = null, EventHandler grEv2 = null, EventHandler grEv3 = null, string grElComm1 = null, string grElComm2 = null, string grElComm3 = null)
        {
            tabCount = grcolcount;

            // Four 1-unit bands, coloured Shadow_Navigate_1 to _4, form the 4-unit shadow placed
            // in grid row 3.
            var SliderPanel = CreatorClass.CreatorStack(new StackLayout
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                HeightRequest = 4,
                Children =
                {
                    CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 1}, "HFE,VEE", "Shadow_Navigate_1", null, null),
                    CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 1}, "HFE,VEE", "Shadow_Navigate_2", null, null),
                    CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 1}, "HFE,VEE", "Shadow_Navigate_3", null, null),
                    CreatorClass.CreatorStack(new StackLayout{ HeightRequest = 1}, "HFE,VEE", "Shadow_Navigate_4", null, null)
                }
            }, "HFE,VEE", null, null, null);

            lbl1 = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "NavigatePanel_Text", "65", null, null, grLabelText1, grElComm1, grEv1, null);
            lbl2 = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "NavigatePanel_Text", "65", null, null, grLabelText2, grElComm2, grEv2, null);

            // Underline bars for tabs 1 and 2. They start hidden, and only SetActiveTab makes one
            // visible.
            box1 = new BoxView { IsVisible = false, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 2, BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("NavigatePanel_Line")) };
            box2 = new BoxView { IsVisible = false, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 2, BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("NavigatePanel_Line")) };

            // Both layouts use rows "99*,1*,2,4": tab labels in row 0, the 2-unit underline in row
            // 2 and the shadow in row 3. Two tabs give columns "50*,1,50*"; three tabs give five
            // columns with 1-unit separators at columns 1 and 3.
            switch (grcolcount)
            {
                case 2:
                    StGrTabPanel = CreatorClass.CreatorGrid(new Grid { ColumnSpacing = 0, RowSpacing = 0 }, "NavigatePanel_Background", "99*,1*,2,4", "50*,1,50*", null, null, false);
                    break;
                case 3:
                    StGrTabPanel = CreatorClass.CreatorGrid(new Grid { ColumnSpacing = 0, RowSpacing = 0 }, "NavigatePanel_Background", "99*,1*,2,4", "34*,1,33*,1,33*", null, null, false);

                    // lbl3 and box3 are created only in the three-tab case. They stay null
                    // otherwise, and later code checks lbl3 != null to tell the layouts apart.
                    lbl3 = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "NavigatePanel_Text", "65", null, null, grLabelText3, grElComm3, grEv3, null);

                    box3 = new BoxView { IsVisible = false, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 2, BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("NavigatePanel_Line")) };
                    break;
                default:
                    StGrTabPanel = null;
                    break;
            }
            // The shadow first spans the three columns of the two-tab layout. It is widened to
            // five columns below when a third tab exists.
            StGrTabPanel.Children.Add(SliderPanel, 0, 3);
            Grid.SetColumnSpan(SliderPanel, 3);

            StGrTabPanel.Children.Add(lbl1, 0, 0);
            StGrTabPanel.Children.Add(box1, 0, 2);

            // A 1-unit-wide filled stack in column 1 acts as the vertical divider between tabs 1
            // and 2.
            StGrTabPanel.Children.Add(CreatorClass.CreatorStack(new StackLayout(), "HFE,VFE", "Shadow_Navigate_3", null, null), 1, 0);
            StGrTabPanel.Children.Add(lbl2, 2, 0);
            StGrTabPanel.Children.Add(box2, 2, 2);

            // Third-tab layout: a second divider in column 3, then the label and underline in
            // column 4.
            if (lbl3 != null)
            {
                StGrTabPanel.Children.Add(CreatorClass.CreatorStack(new StackLayout(), "HFE,VFE", "Shadow_Navigate_3", null, null), 3, 0);
                StGrTabPanel.Children.Add(lbl3, 4, 0);
                StGrTabPanel.Children.Add(box3, 4, 2);

                Grid.SetColumnSpan(SliderPanel, 5);
            }

            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.Margin = 0;
            this.Padding = 0;
            this.Spacing = 0;
            this.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("NavigatePanel_Background"));
            Children.Add(StGrTabPanel);
        }
        /// <summary>
        /// currTab is 1-based. Every tab is reset to normal weight with its underline hidden, and
        /// then only the requested one is bolded and underlined. A value outside 1..3, or 3 on a
        /// two-tab strip, leaves no tab marked. For example, SetActiveTab(2) bolds lbl2 and shows
        /// box2.
        /// </summary>
        public void SetActiveTab(int currTab)
        {
            lbl1.FontAttributes = FontAttributes.None;
            lbl2.FontAttributes = FontAttributes.None;
            if (lbl3 != null)
            {
                lbl3.FontAttributes = FontAttributes.None;
            }
            box1.IsVisible = false;
            box2.IsVisible = false;
            if (box3 != null)
            {
                box3.IsVisible = false;
            }

            switch (currTab)
            {
                case 1:
                    lbl1.FontAttributes = FontAttributes.Bold;
                    box1.IsVisible = true;
                    break;
                case 2:
                    lbl2.FontAttributes = FontAttributes.Bold;
                    box2.IsVisible = true;
                    break;
                case 3:
                    if (lbl3 != null)
                    {
                        lbl3.FontAttributes = FontAttributes.Bold;
                        box3.IsVisible = true;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Single-choice row: a header label above a grid of up to three circular options, each
    /// followed by its text.
    /// </summary>
    public class StandartRadioButton : StackLayout //Вывод списка кнопок (наборов опций, одной группы (до 3 галочек))
    {
        public delegate void WaitCallbackFunc();

        Label Label0;
        Label Label1;
        Label Label2;
        Label LabelText0;
        Label LabelText1;
        Label LabelText2;

        /// <summary>
        /// Invoked after every SetActiveButton call, including the one made by the constructor.
        /// Exceptions it throws are swallowed.
        /// </summary>
        public WaitCallbackFunc callBackChangeFun;
        /// <summary>
        /// Index of the selected option. It stays -1 only until the constructor selects option 0.
        /// </summary>
        public int colIndex = -1;

        /// <summary>
        /// slData is a comma-separated list of option texts. Exactly two items give a seven-column
        /// grid 45 units high. Any other count gives a ten-column grid 90 units high with room for
        /// three options.
        /// </summary>
        public StandartRadioButton(string slColor, string slHeader, string slData, WaitCallbackFunc extFun = null)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.Start;
            this.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(slColor));

            var LabelHeaderRB = new Label { Padding = new Thickness(10, 0, 0, 0), Margin = 0 };
            var StListHeaderLabel = CreatorClass.CreatorLabel(LabelHeaderRB, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, slHeader, null, null, null);
            callBackChangeFun = extFun;

            // Only the first three items get a case below. Any further items are read but not
            // placed.
            var strData = slData.Split(',');
            Grid StGridListButtons;
            if (strData.Length == 2)
            {
                StGridListButtons = CreatorClass.CreatorGrid(new Grid { },
                                                                null,
                                                                "*",
                                                                "10,10*,40*,10,10*,40*,10", null, null, false);
                StGridListButtons.HeightRequest = 45;
            }
            else
            {
                StGridListButtons = CreatorClass.CreatorGrid(new Grid { },
                                                                null,
                                                                "*",
                                                                "10,10*,20*,10,10*,20*,10,10*,20*,10", null, null, false);
                StGridListButtons.HeightRequest = 90;

            }
            // Each option takes an icon column followed by a text column. Item 0 uses columns 1
            // and 2, item 1 uses 4 and 5, item 2 uses 7 and 8; the 10-unit columns in between are
            // gaps. For i = 1, the case 1 formulas give i*2+2 = 4 and i*2+3 = 5.
            int i = 0;
            foreach (var LabelN in strData)
            {
                switch (i)
                {
                    case 0:
                        // The solid icon created here is the toggled one; it is added after the
                        // outline icon so it draws on top in the same cell. Its command parameter
                        // is "*" plus the index, and its tap handler is OnItemSelected.
                        Label0 = CreatorClass.CreatorLabel(new Label { Text = "\uF111" }, "VFE,HFE,VTC,HTC", null, "50", "FA.Solid.LabelStyle", null, null, "*" + i.ToString(), new EventHandler(OnItemSelected), null);
                        // The outline icon is always visible in CentralPanel_Icon colour. It has
                        // no handler of its own.
                        StGridListButtons.Children.Add(CreatorClass.CreatorLabel(new Label { Text = "\uF111" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "80", "FA.Light.LabelStyle", null, null, "*" + i.ToString(), null, null), i * 2 + 1, 0);
                        StGridListButtons.Children.Add(Label0, i * 2 + 1, 0);
                        StGridListButtons.Children.Add(LabelText0 = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "VFE,HFE,VTC,HTS,FB", "CentralPanel_Text", "50", null, null, LabelN, null, null, null), i * 2 + 2, 0);
                        break;
                    case 1:
                        Label1 = CreatorClass.CreatorLabel(new Label { Text = "\uF111" }, "VFE,HFE,VTC,HTC", null, "50", "FA.Solid.LabelStyle", null, null, "*" + i.ToString(), new EventHandler(OnItemSelected), null);
                        StGridListButtons.Children.Add(CreatorClass.CreatorLabel(new Label { Text = "\uF111" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "80", "FA.Light.LabelStyle", null, null, "*" + i.ToString(), null, null), i * 2 + 2, 0);
                        StGridListButtons.Children.Add(Label1, i * 2 + 2, 0);
                        StGridListButtons.Children.Add(LabelText1 = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "VFE,HFE,VTC,HTS,FB", "CentralPanel_Text", "50", null, null, LabelN, null, null, null), i * 2 + 3, 0);
                        break;
                    case 2:
                        Label2 = CreatorClass.CreatorLabel(new Label { Text = "\uF111" }, "VFE,HFE,VTC,HTC", null, "50", "FA.Solid.LabelStyle", null, null, "*" + i.ToString(), new EventHandler(OnItemSelected), null);
                        StGridListButtons.Children.Add(CreatorClass.CreatorLabel(new Label { Text = "\uF111" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "80", "FA.Light.LabelStyle", null, null, "*" + i.ToString(), null, null), i * 2 + 3, 0);
                        StGridListButtons.Children.Add(Label2, i * 2 + 3, 0);
                        StGridListButtons.Children.Add(LabelText2 = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "VFE,HFE,VTC,HTS,FB", "CentralPanel_Text", "50", null, null, LabelN, null, null, null), i * 2 + 4, 0);
                        break;
                }
                i = i + 1;
            }
            // Option 0 is selected before the controls are added to the layout. Because
            // callBackChangeFun is already assigned at this point, the callback runs once during
            // construction.
            SetActiveButton(0);

            this.Children.Add(StListHeaderLabel);
            this.Children.Add(StGridListButtons);
        }

        /// <summary>
        /// Reads the CommandParameter of the first gesture recognizer on the tapped label and
        /// parses it as an integer. If the text does not parse, the tap is ignored and the
        /// selection is unchanged.
        /// </summary>
        public void OnItemSelected(object sender, EventArgs e)
        {
            if (!int.TryParse(((TapGestureRecognizer)((Label)sender).GestureRecognizers[0]).CommandParameter.ToString(), out int slCol))
            {
                return;
            }
            SetActiveButton(slCol);
        }
        /// <summary>
        /// butText is the selected option's label text with every newline, carriage return and
        /// space removed. For example, "Option A" gives "OptionA". It is empty when colIndex is not
        /// 0..2, or when reading the label throws, such as when the label or its text is null.
        /// </summary>
        public void GetActiveButton(out int butIndex, out string butText)
        {
            butIndex = colIndex;
            butText = "";
            switch (colIndex)
            {
                case 0:
                    try
                    {
                        butText = LabelText0.Text.Replace("\n", "").Replace("\r", "").Replace(" ", "").Trim();
                    }
                    catch
                    {
                        butText = "";
                    }
                    break;
                case 1:
                    try
                    {
                        butText = LabelText1.Text.Replace("\n", "").Replace("\r", "").Replace(" ", "").Trim();
                    }
                    catch
                    {
                        butText = "";
                    }
                    break;
                case 2:
                    try
                    {
                        butText = LabelText2.Text.Replace("\n", "").Replace("\r", "").Replace(" ", "").Trim();
                    }
                    catch
                    {
                        butText = "";
                    }
                    break;
            }
        }
        public int GetActiveIndex()
        {
            return colIndex;
        }
        /// <summary>
        /// Every option is first made transparent, and then only the requested one takes the
        /// CentralPanel_IconActive colour. colIndex takes slCol even when it is outside 0..2; for
        /// example, 5 leaves nothing highlighted but GetActiveIndex returns 5.
        /// </summary>
        public void SetActiveButton(int slCol)
        {
            Label0.TextColor = Color.Transparent;
            Label1.TextColor = Color.Transparent;
            if (Label2 != null)
            {
                Label2.TextColor = Color.Transparent;
            }
            colIndex = slCol;
            switch (slCol)
            {
                case 0:
                    Label0.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive"));
                    break;
                case 1:
                    Label1.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive"));
                    break;
                case 2:
                    Label2.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive"));
                    break;
            }
            // The callback runs on every call, whether or not the selection changed. Any exception
            // it raises is discarded, so the selection still stands.
            if (callBackChangeFun != null)
            {
                try
                {
                    callBackChangeFun();
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Row with a header text in column 1 and a platform Switch in column 3. The on/off state is
    /// mirrored as 1/0 in swActive.
    /// </summary>
    public class StandartSwitchButton : StackLayout //Вывод 1 кнопки типа "подстановка" (с галочкой)
    {
        public delegate void WaitCallbackFunc();

        /// <summary>
        /// Mirror of the switch state: 1 for on, 0 for off. It is kept in sync by OnToggled and
        /// SetSwitchData.
        /// </summary>
        private int swActive;
        Xamarin.Forms.Switch swButton;

        public WaitCallbackFunc callBackToggleFun;


        /// <summary>
        /// vTumbColor overrides the thumb colour key and defaults to CentralPanel_IconInfo.
        /// widthGrid is applied as the grid's HeightRequest only when it is positive; with 0 the
        /// height is left to the layout.
        /// </summary>
        public StandartSwitchButton(string slColor, string slHeader, string vTumbColor = null, bool swDefault = false, WaitCallbackFunc extFun = null, int widthGrid = 0)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.Start;
            if (slColor != null)
            {
                this.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(slColor));
            }

            var LabelHeaderRB = new Label { Padding = new Thickness(0, 0, 0, 0), Margin = 0 };
            var StListHeaderLabel = CreatorClass.CreatorLabel(LabelHeaderRB, "HFE,HTS,VTC", "CentralPanel_Text", "56", null, null, slHeader, null, null, null);
            callBackToggleFun = extFun;

            swButton = new Xamarin.Forms.Switch();
            if (vTumbColor != null)
            {
                swButton.ThumbColor = Color.FromHex(PrgConstants.GetMessageSelect(vTumbColor));
            }
            else
            {
                swButton.ThumbColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconInfo"));
            }
            swButton.OnColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconInfo"));
            // IsToggled is set before the Toggled handler is attached, so the initial state never
            // invokes callBackToggleFun.
            swButton.IsToggled = swDefault;
            swButton.Toggled += OnToggled;

            Grid StGridListButtons = CreatorClass.CreatorGrid(new Grid { },
                                                            null,
                                                            "Auto*",
                                                            "10,80*,10,20*,10",
                                                            null, null, false);
            if (widthGrid > 0)
            {
                StGridListButtons.HeightRequest = widthGrid;
            }

            StGridListButtons.Children.Add(StListHeaderLabel, 1, 0);
            StGridListButtons.Children.Add(swButton, 3, 0);
            this.Children.Add(StGridListButtons);

            // Records the default in swActive, which otherwise starts at 0. The switch is already
            // on at this point, so setting IsToggled again does not change its value.
            if (swDefault) { swActive = 1; swButton.IsToggled = true; }
        }
        /// <summary>
        /// Runs on every change of IsToggled, whether from the user or from SetSwitchData. It
        /// recomputes swActive from the switch and then invokes the callback. Unlike the radio
        /// group, exceptions from the callback are not caught here.
        /// </summary>
        private void OnToggled(object sender, ToggledEventArgs e)
        {
            if (swButton.IsToggled) { swActive = 1; } else { swActive = 0; }
            if (callBackToggleFun != null)
            {
                callBackToggleFun();
            }
        }
        public int GetSwitchData()
        {
            return swActive;
        }
        /// <summary>
        /// Only 1 turns the switch on; any other value turns it off. A change in the switch state
        /// raises Toggled, which resets swActive to 0 or 1 and calls callBackToggleFun.
        /// </summary>
        public void SetSwitchData(int swA)
        {
            swActive = swA;
            if (swActive == 1)
            {
                swButton.IsToggled = true;
            }
            else
            {
                swButton.IsToggled = false;
            }
        }
    }

    /// <summary>
    /// Single tick box: a square icon in column 1 that flips between checked and unchecked on tap,
    /// with a header text in column 3.
    /// </summary>
    public class StandartSelectorButton : StackLayout //Вывод 1 кнопки с галочкой (выбор или нет)
    {
        private int swActive;
        Label LabelSelector;

        /// <summary>
        /// Optional action run after each user tap, once the new state has been applied. It is not
        /// run for the initial state set in the constructor.
        /// </summary>
        ValsaTo.DialogCallbackFunc internalFunc;

        public StandartSelectorButton(string slColor, string slHeader, bool swDefault = false, ValsaTo.DialogCallbackFunc InternalExecFunc = null)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.Start;
            if (slColor != null)
            {
                this.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(slColor));
            }
            internalFunc = InternalExecFunc;

            var LabelHeaderRB = new Label { Padding = new Thickness(20, 0, 0, 0), Margin = 0 };
            var StListHeaderLabel = CreatorClass.CreatorLabel(LabelHeaderRB, "HFE,HTS,VTC", "CentralPanel_Text", "60", null, null, slHeader, null, null, null);

            // The solid square drawn on top of the outline square in the same cell. Its colour
            // alone shows the checked state.
            LabelSelector = CreatorClass.CreatorLabel(new Label { Text = "\uF0C8" }, "VFE,HFE,VTC,HTC", null, "50", "FA.Solid.LabelStyle", null, null, null, new EventHandler(OnItemSelected), null);

            Grid StGridListButtons = CreatorClass.CreatorGrid(new Grid { }, null, "*", "10,20*,10,80*,10", null, null, false);
            StGridListButtons.HeightRequest = 30;

            StGridListButtons.Children.Add(CreatorClass.CreatorLabel(new Label { Text = "\uF0C8" }, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "80", "FA.Light.LabelStyle", null, null, null, null, null), 1, 0);
            StGridListButtons.Children.Add(LabelSelector, 1, 0);
            StGridListButtons.Children.Add(StListHeaderLabel, 3, 0);
            this.Children.Add(StGridListButtons);
            // Applies swDefault through the private setter, so no callback fires during
            // construction.
            SetActiveButton(swDefault);
        }
        /// <summary>
        /// Flips the state: 0 becomes checked and 1 becomes unchecked. Then internalFunc runs, so
        /// the callback always sees the new value.
        /// </summary>
        public void OnItemSelected(object sender, EventArgs e)
        {
            if (swActive == 0)
            {
                SetActiveButton(true);
            }
            else
            {
                SetActiveButton(false);
            }
            if (internalFunc != null)
            {
                internalFunc();
            }
        }
        /// <summary>
        /// Checked uses the CentralPanel_IconActive colour with swActive = 1; unchecked makes the
        /// top icon transparent with swActive = 0.
        /// </summary>
        private void SetActiveButton(Boolean slActive)
        {
            if (slActive)
            {
                LabelSelector.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive"));
                swActive = 1;
            }
            else
            {
                LabelSelector.TextColor = Color.Transparent;
                swActive = 0;
            }
        }
        private int GetActiveData()
        {
            return swActive;
        }
        /// <summary>
        /// Returns true only when swActive is 1.
        /// </summary>
        public bool GetActiveDataBool()
        {
            if (swActive == 1) { return true; } else { return false; }
        }
    }

}
