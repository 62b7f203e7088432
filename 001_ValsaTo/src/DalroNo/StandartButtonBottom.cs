/*
 * Builds a bottom navigation bar from up to five buttons, each an icon label over a text label,
 * set above a thin shadow strip. Both constructors and setStandartButtonBottom pass everything to
 * Init. Init splits the comma lists, picks the grid columns from countButton and places each label
 * pair. It wires taps through setGesturyToLabel and adds an optional overlay grid per button. The
 * first five label pairs are kept in fields, so setChangeButton and setVisibleToLabel work only
 * after Init has run.
 */
using System;
using Xamarin.Forms;

namespace DalroNo
{
	/// <summary>
	/// A StackLayout holding two children in order: the shadow strip, then the button grid, with no
	/// spacing or padding between them.
	/// </summary>
	class StandartButtonBottom : StackLayout
    {
        StackLayout slShadow;
        Grid StGrButPanel;
        /// <summary>
        /// Filled by Init for list positions 0 to 4 and null until then, or for any position the
        /// text list does not reach; setChangeButton and setVisibleToLabel dereference these
        /// without checks.
        /// </summary>
        Label LbIcon1, LbText1, LbIcon2, LbText2, LbIcon3, LbText3, LbIcon4, LbText4, LbIcon5, LbText5;

        // XAML creates the bar empty; setStandartButtonBottom lays it out later.
        public StandartButtonBottom()
        {
        }

        /// <summary>
        /// Lays the bar out at once. Parameters with the same digit belong to the same button, 1 to
        /// 5, matching positions 0 to 4 in the comma lists.
        /// </summary>
        public StandartButtonBottom(string hReq, int countButton, string lstLabelText, string lstLabelIcon,
            EventHandler tappedButton1 = null, EventHandler tappedButton2 = null, EventHandler tappedButton3 = null, EventHandler tappedButton4 = null, EventHandler tappedButton5 = null,
            Label lblIconDop1 = null, Label lblTextDop1 = null, Label lblIconDop2 = null, Label lblTextDop2 = null, Label lblIconDop3 = null, Label lblTextDop3 = null,
            Label lblIconDop4 = null, Label lblTextDop4 = null, Label lblIconDop5 = null, Label lblTextDop5 = null,
            string commonParam1 = null, string commonParam2 = null, string commonParam3 = null, string commonParam4 = null, string commonParam5 = null,
            EventHandler tappedCommon1 = null, EventHandler tappedCommon2 = null, EventHandler tappedCommon3 = null, EventHandler tappedCommon4 = null, EventHandler tappedCommon5 = null)
        {
            Init(hReq, countButton, lstLabelText, lstLabelIcon, tappedButton1, tappedButton2, tappedButton3, tappedButton4, tappedButton5,
                lblIconDop1, lblTextDop1, lblIconDop2, lblTextDop2, lblIconDop3, lblTextDop3, lblIconDop4, lblTextDop4, lblIconDop5, lblTextDop5,
                commonParam1, commonParam2, commonParam3, commonParam4, commonParam5, tappedCommon1, tappedCommon2, tappedCommon3, tappedCommon4, tappedCommon5);
        }

        /// <summary>
        /// Lays out a bar made by the parameterless constructor (XAML) with the constructor's body, as
        /// three "MyMobilePayment" columns: each (tappedCommon, tappedButton, commonParam) triple is
        /// one of buttons 1 and 2, commonParam taken literally; button 3 stays empty. countButton 0
        /// means 3; hReq is the constructor's height key.
        /// </summary>
        public void setStandartButtonBottom(EventHandler tappedCommon1, EventHandler tappedButton1, string commonParam1,
            EventHandler tappedCommon2, EventHandler tappedButton2, string commonParam2, string lstLabelIcon, int countButton, string hReq)
        {
            // The text list "MyMobilePayment,MyMobilePayment," splits into three entries, the last
            // empty, so a third pair of empty labels is placed with no tap. The "*" prefix makes
            // setGesturyToLabel strip it and use the rest as a literal parameter; a null
            // commonParam therefore becomes "*" and yields the parameter "". Init only adds
            // children, so calling this twice stacks a second shadow and grid.
            Init(hReq, countButton == 0 ? 3 : countButton, "MyMobilePayment,MyMobilePayment,", lstLabelIcon + "," + lstLabelIcon + ",",
                tappedButton1, tappedButton2, null, null, null, null, null, null, null, null, null, null, null, null, null,
                "*" + commonParam1, "*" + commonParam2, null, null, null, tappedCommon1, tappedCommon2);
        }

        /// <summary>
        /// Colours the background of button numButton (1-5) with a theme key; a name that is not a
        /// key, such as "ThisBackActive", leaves Color.Default.
        /// </summary>
        public void setChangeButton(int numButton, string style)
        {
            // Both arrays are indexed by numButton - 1, so 0 or 6 throws, and a button Init never
            // created leaves a null entry that throws when its colour is set.
            Label[] icons = { LbIcon1, LbIcon2, LbIcon3, LbIcon4, LbIcon5 }, texts = { LbText1, LbText2, LbText3, LbText4, LbText5 };
            icons[numButton - 1].BackgroundColor = texts[numButton - 1].BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(style));
        }

        /// <summary>
        /// Builds the whole bar and adds it to Children without clearing them first. Labels beyond
        /// the fifth list entry are still placed, but they are not stored in fields and get no tap.
        /// </summary>
        private void Init(string hReq, int countButton, string lstLabelText, string lstLabelIcon, 
            EventHandler tappedButton1 = null, EventHandler tappedButton2 = null, EventHandler tappedButton3 = null, EventHandler tappedButton4 = null, EventHandler tappedButton5 = null,
            Label lblIconDop1 = null, Label lblTextDop1 = null, Label lblIconDop2 = null, Label lblTextDop2 = null, Label lblIconDop3 = null, Label lblTextDop3 = null, 
            Label lblIconDop4 = null, Label lblTextDop4 = null, Label lblIconDop5 = null, Label lblTextDop5 = null,
            string commonParam1 = null, string commonParam2 = null, string commonParam3 = null, string commonParam4 = null, string commonParam5 = null,
            EventHandler tappedCommon1 = null, EventHandler tappedCommon2 = null, EventHandler tappedCommon3 = null, EventHandler tappedCommon4 = null, EventHandler tappedCommon5 = null)
        {
            // Maps a list position to a layout column before the +1 skip of the left margin. Only
            // a three-button bar spreads out: positions 0, 1 and 2 go to 0, 2 and 4, and so land
            // in grid columns 1, 3 and 5 around the two 10-star gaps. Every other count keeps the
            // position, so with four buttons position 2 lands in column 3.
            int calculateNumberColumn(int currcol, int countcol)
            {
                if (countcol == 3)
                {
                    switch (currcol)
                    {
                        case 0: return currcol;
                        case 1: return 2;
                        case 2: return 4;
                    }
                }
                return currcol;
            }

            //строим список тени
            slShadow = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                HeightRequest = 2,
                Children =
                {
                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 1 }, "HFE", "Shadow_Navigate_2", null, null),
                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 1 }, "HFE", "Shadow_Navigate_3", null, null),
                    CreatorClass.CreatorStack(new StackLayout { HeightRequest = 1 }, "HFE", "Shadow_Navigate_4", null, null)
                }
            }, "HFE", null, null, null);

            //строим панель кнопок
            StGrButPanel = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            //создаем строки
            StGrButPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2) });
            // Row 1 holds the icons and row 2 the texts, sharing the height 45:54, with a 1-star
            // row and a fixed 2-unit row below. The texts are placed in row 2, so their row index
            // depends on this order.
            StGrButPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45, GridUnitType.Star) });
            StGrButPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(54, GridUnitType.Star) });
            StGrButPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            StGrButPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2) });


            //привязываем тень к панели
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            // With a height key, the bar asks for a fixed height looked up from it. Without one,
            // it fills the vertical space its parent gives.
            if (hReq != null)
                this.HeightRequest = PrgConstants.GetRealHeightLayoutSize(hReq);
            else
                this.VerticalOptions = LayoutOptions.FillAndExpand;
            // Both lists are comma-separated and paired by position. The loop runs over
            // textLabels; a missing icon entry gives an empty icon. A null string throws here.
            string[] textLabels = lstLabelText.Split(',');
            string[] iconLabels = lstLabelIcon.Split(',');
            // Added before the grid, so the shadow strip sits on top of the buttons.
            this.Children.Add(slShadow);

            //привязываем сетку к панели
            this.Children.Add(StGrButPanel);
            this.Spacing = 0;
            this.Padding = 0;
            // The background comes from the theme key NavigatePanel_Background, read through the
            // same lookup that setChangeButton uses.
            this.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("NavigatePanel_Background"));

            //в зависимости от строк создаем колонки
            switch (countButton)
            {
                // One, two and four buttons share a layout of four equal 25-star columns between
                // 5-unit margins. With one or two buttons the rest stay empty, so each button
                // keeps a quarter of the width.
                case 1:
                case 2:
                case 4:
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    break;
                // Three buttons take the 23-, 23- and 24-star columns at 1, 3 and 5, reached
                // through calculateNumberColumn. The 10-star columns at 2 and 4 stay empty as
                // gaps.
                case 3:
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(23, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(23, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    break;
                // Five equal 20-star columns, one per button, with the same 5-unit margins.
                case 5:
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                    StGrButPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    break;
                // For any other count no column definitions are added at all, while the labels are
                // still placed at column index position + 1.
                default:
                    break;
            }

            //добавляем кнопки
            for (int i = 0; i < textLabels.Length; i++)
            {
                var lblIcon = CreatorClass.CreatorLabel(new Label(), "HFE,VC,HTC,VTS", "NavigatePanel_Text", "80", "FA.Light.LabelStyle", null, i < iconLabels.Length ? iconLabels[i] : "", null);
                var lblText = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTS", "NavigatePanel_Text", "46", null, null, textLabels[i], null);

                // Only the first five pairs are kept, so later calls can recolour or hide them by
                // button number.
                switch (i)
                {
                    case 0: LbIcon1 = lblIcon; LbText1 = lblText; break;
                    case 1: LbIcon2 = lblIcon; LbText2 = lblText; break;
                    case 2: LbIcon3 = lblIcon; LbText3 = lblText; break;
                    case 3: LbIcon4 = lblIcon; LbText4 = lblText; break;
                    case 4: LbIcon5 = lblIcon; LbText5 = lblText; break;
                    default: break;
                }

                // The same handler and parameter go on both the text and the icon, so tapping
                // either one fires it. tappedCommon is not passed here, so label taps always use
                // the tappedButton handler.
                if (tappedButton1 != null && i == 0)
                {
                    setGesturyToLabel(tappedButton1, lblText, commonParam1);
                    setGesturyToLabel(tappedButton1, lblIcon, commonParam1);
                }
                if (tappedButton2 != null && i == 1)
                {
                    setGesturyToLabel(tappedButton2, lblText, commonParam2);
                    setGesturyToLabel(tappedButton2, lblIcon, commonParam2);
                }
                if (tappedButton3 != null && i == 2)
                {
                    setGesturyToLabel(tappedButton3, lblText, commonParam3);
                    setGesturyToLabel(tappedButton3, lblIcon, commonParam3);
                }
                if (tappedButton4 != null && i == 3)
                {
                    setGesturyToLabel(tappedButton4, lblText, commonParam4);
                    setGesturyToLabel(tappedButton4, lblIcon, commonParam4);
                }
                if (tappedButton5 != null && i == 4)
                {
                    setGesturyToLabel(tappedButton5, lblText, commonParam5);
                    setGesturyToLabel(tappedButton5, lblIcon, commonParam5);
                }

                // Icon and text share one column: the icon goes in row 1 and the text in row 2,
                // offset by 1 past the left margin column.
                int currcol = calculateNumberColumn(i, countButton);
                StGrButPanel.Children.Add(lblIcon, currcol + 1, 1);
                StGrButPanel.Children.Add(lblText, currcol + 1, 2);
                // The optional overlay grid goes into the icon's own cell, on top of the icon.
                // Both extra labels go to column 1, row 0 of it, so they overlap. Its tap uses
                // tappedCommon when one is given and tappedButton otherwise, with the same
                // parameter as the button.
                if(i == 0 && lblIconDop1 != null)
                {
                    var grDop = CreatorClass.CreatorGrid(new Grid(), null, "99*,1*", "35*,65*", null, null, false);
                    grDop.Children.Add(lblIconDop1, 1, 0);
                    grDop.Children.Add(lblTextDop1, 1, 0);
                    StGrButPanel.Children.Add(grDop, currcol + 1, 1);
                    setGesturyToGrid(tappedButton1, grDop, commonParam1, tappedCommon1);
                }
                // Same overlay for button 2, using the second set of extra labels and handlers.
                if (i == 1 && lblIconDop2 != null)
                {
                    var grDop = CreatorClass.CreatorGrid(new Grid(), null, "99*,1*", "35*,65*", null, null, false);
                    grDop.Children.Add(lblIconDop2, 1, 0);
                    grDop.Children.Add(lblTextDop2, 1, 0);
                    StGrButPanel.Children.Add(grDop, currcol + 1, 1);
                    setGesturyToGrid(tappedButton2, grDop, commonParam2, tappedCommon2);
                }
                // Same overlay for button 3.
                if (i == 2 && lblIconDop3 != null)
                {
                    var grDop = CreatorClass.CreatorGrid(new Grid(), null, "99*,1*", "35*,65*", null, null, false);
                    grDop.Children.Add(lblIconDop3, 1, 0);
                    grDop.Children.Add(lblTextDop3, 1, 0);
                    StGrButPanel.Children.Add(grDop, currcol + 1, 1);
                    setGesturyToGrid(tappedButton3, grDop, commonParam3, tappedCommon3);
                }
                // Same overlay for button 4.
                if (i == 3 && lblIconDop4 != null)
                {
                    var grDop = CreatorClass.CreatorGrid(new Grid(), null, "99*,1*", "35*,65*", null, null, false);
                    grDop.Children.Add(lblIconDop4, 1, 0);
                    grDop.Children.Add(lblTextDop4, 1, 0);
                    StGrButPanel.Children.Add(grDop, currcol + 1, 1);
                    setGesturyToGrid(tappedButton4, grDop, commonParam4, tappedCommon4);
                }
                // Same overlay for button 5.
                if (i == 4 && lblIconDop5 != null)
                {
                    var grDop = CreatorClass.CreatorGrid(new Grid(), null, "99*,1*", "35*,65*", null, null, false);
                    grDop.Children.Add(lblIconDop5, 1, 0);
                    grDop.Children.Add(lblTextDop5, 1, 0);
                    StGrButPanel.Children.Add(grDop, currcol + 1, 1);
                    setGesturyToGrid(tappedButton5, grDop, commonParam5, tappedCommon5);
                }
            }
        }

        /// <summary>
        /// Adds one single-tap recognizer to the label. tappedCommon, when not null, replaces ev
        /// rather than adding to it, so only one handler fires.
        /// </summary>
        public void setGesturyToLabel(EventHandler ev, Label lbl, string commonParam = null, EventHandler tappedCommon = null)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            if (tappedCommon != null)
                tapGestureRecognizer.Tapped += tappedCommon;
            else
                tapGestureRecognizer.Tapped += ev;
            // A null commonParam leaves the parameter unset. A value with a "*" anywhere is
            // literal once every asterisk is removed, so "*42" gives "42" and "4*2" also gives
            // "42". A value without one is a binding path, so "Id" binds the parameter to the Id
            // property of the recognizer's binding context.
            if (commonParam != null)
            {
                if(commonParam.IndexOf("*") >= 0)
                    tapGestureRecognizer.CommandParameter = commonParam.Replace("*","");
                else
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, commonParam);    
            }
            lbl.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Grid version of setGesturyToLabel, used for the overlay grids. It uses the same
        /// single-tap recognizer and the same handling of parameters.
        /// </summary>
        public void setGesturyToGrid(EventHandler ev, Grid gr, string commonParam = null, EventHandler tappedCommon = null)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            // As in setGesturyToLabel, a non-null tappedCommon replaces ev as the Tapped handler.
            if (tappedCommon != null)
                tapGestureRecognizer.Tapped += tappedCommon;
            else
                tapGestureRecognizer.Tapped += ev;
            // Same rules as for labels: an asterisk makes the value literal once it is stripped,
            // otherwise the value is used as a binding path.
            if (commonParam != null)
            {
                if (commonParam.IndexOf("*") >= 0)
                    tapGestureRecognizer.CommandParameter = commonParam.Replace("*", "");
                else
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, commonParam);
            }
            gr.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Parameters come in pairs, one per button. A nonzero lbN only means "apply"; its value is
        /// not a button number. So setVisibleToLabel(2, false) hides button 1, not button 2. A zero
        /// leaves that button unchanged, and with no arguments nothing changes.
        /// </summary>
        public void setVisibleToLabel(int lb1 = 0, bool lbvisible1 = false, int lb2 = 0, bool lbvisible2 = false, int lb3 = 0, bool lbvisible3 = false,
            int lb4 = 0, bool lbvisible4 = false, int lb5 = 0, bool lbvisible5 = false)
        {
            // Icon and text are shown or hidden together. Naming a button that Init did not create
            // throws, because its labels are still null.
            if (lb1 != 0)
            {
                LbIcon1.IsVisible = lbvisible1;
                LbText1.IsVisible = lbvisible1;
            }
            if (lb2 != 0)
            {
                LbIcon2.IsVisible = lbvisible2;
                LbText2.IsVisible = lbvisible2;
            }
            if (lb3 != 0)
            {
                LbIcon3.IsVisible = lbvisible3;
                LbText3.IsVisible = lbvisible3;
            }
            if (lb4 != 0)
            {
                LbIcon4.IsVisible = lbvisible4;
                LbText4.IsVisible = lbvisible4;
            }
            if (lb5 != 0)
            {
                LbIcon5.IsVisible = lbvisible5;
                LbText5.IsVisible = lbvisible5;
            }
        }
    }
}
