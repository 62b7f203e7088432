/*
 * Builds a horizontally scrolling bar of up to ten icon-over-text buttons beneath a one-unit top
 * line. The constructor splits comma-separated text and icon lists and creates one fixed-width
 * stack per text entry. It stores the first ten in the numbered fields with the matching tap
 * handler, then places them in a horizontal ScrollView. setVisibleToButton later shows or hides
 * buttons by position, ignoring positions for which no button was created.
 */
using System;
using Xamarin.Forms;

namespace DalroNo
{
    internal class StandartButtonBottomScroll : StackLayout
    {
        /// <summary>
        /// Separator line added as the bar's first child, so it sits above the scrolling row.
        /// </summary>
        private BoxView StBwTopLine;
        /// <summary>
        /// Holds the button stacks in creation order. It is the ScrollView's content, so buttons
        /// beyond the visible width are reached by scrolling.
        /// </summary>
        private StackLayout StackButton;
        /// <summary>
        /// The Nth field holds the button built from the Nth text entry. Fields past the number of
        /// entries stay null, which setVisibleToButton checks for.
        /// </summary>
        private StackLayout slButton1;
        private StackLayout slButton2;
        private StackLayout slButton3;
        private StackLayout slButton4;
        private StackLayout slButton5;
        private StackLayout slButton6;
        private StackLayout slButton7;
        private StackLayout slButton8;
        private StackLayout slButton9;
        private StackLayout slButton10;

        /// <summary>
        /// The button count comes from the number of comma-separated entries in lstLabelText. For
        /// example, "Home,Cart,Profile" gives three buttons wired to tappedButton1 to
        /// tappedButton3, and the remaining handlers are not attached to anything.
        /// </summary>
        public StandartButtonBottomScroll(string lstStyle, int countButton, string lstLabelText, string lstLabelIcon, EventHandler tappedButton1 = null, EventHandler tappedButton2 = null, EventHandler tappedButton3 = null, EventHandler tappedButton4 = null, EventHandler tappedButton5 = null, EventHandler tappedButton6 = null, EventHandler tappedButton7 = null, EventHandler tappedButton8 = null, EventHandler tappedButton9 = null, EventHandler tappedButton10 = null)
        {
            // A height request of 1 with fill width draws a thin full-width rule, coloured from
            // the Shadow_Navigate_1 key.
            StBwTopLine = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 1,
                Color = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_1"))
            };

            // Padding applies only on the left and top (5 each), so the first button is inset from
            // the bar's leading edge but the last one is not.
            StackButton = CreatorClass.CreatorStack(new StackLayout
            {
                Spacing = 6,
                Padding = new Thickness(5, 5, 0, 0)
            }, "HFE,OH");

            HorizontalOptions = LayoutOptions.FillAndExpand;

            // Splitting on commas means a label text cannot contain a comma; it would turn into
            // two buttons.
            var arrText = lstLabelText.Split(',');
            // Icons are indexed by the text position, so lstLabelIcon needs at least as many
            // entries as lstLabelText.
            var arrIcon = lstLabelIcon.Split(',');

            Children.Add(StBwTopLine);
            Spacing = 0;
            Padding = 0;
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("NavigatePanel_Background"));

            // Every button requests the same width. With Margin 2 on each side and Spacing 6,
            // neighbouring buttons are separated by 2 + 6 + 2 = 10 units beyond their requested
            // widths.
            var strSLWidth = "270";

            for (int i = 0; i < arrText.Length; i++)
            {
                // Both labels are built before the switch. For an index above 9 they are created
                // but then dropped by the default case.
                var btnLabIcon = CreatorClass.CreatorLabel(new Label(), "HFE,VS,HTC,VTS", "NavigatePanel_Icon", "100", "FA.Light.LabelStyle", null, arrIcon[i]);
                var btnLabText = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTS", "NavigatePanel_Text", "42", null, null, arrText[i]);

                // The index selects which field and which handler the new button is tied to; the
                // ten cases differ only in those two.
                switch (i)
                {
                    // Index 0 goes to slButton1 with tappedButton1, and each later case shifts
                    // both by one.
                    case 0:
                        slButton1 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton1);

                        // Buttons are appended in index order, so their order on screen follows
                        // the text list.
                        StackButton.Children.Add(slButton1);
                        break;
                    case 1:
                        slButton2 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton2);

                        StackButton.Children.Add(slButton2);
                        break;
                    case 2:
                        slButton3 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton3);

                        StackButton.Children.Add(slButton3);
                        break;
                    case 3:
                        slButton4 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton4);

                        StackButton.Children.Add(slButton4);
                        break;
                    case 4:
                        slButton5 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton5);

                        StackButton.Children.Add(slButton5);
                        break;
                    case 5:
                        slButton6 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton6);

                        StackButton.Children.Add(slButton6);
                        break;
                    case 6:
                        slButton7 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton7);

                        StackButton.Children.Add(slButton7);
                        break;
                    case 7:
                        slButton8 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton8);

                        StackButton.Children.Add(slButton8);
                        break;
                    case 8:
                        slButton9 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton9);

                        StackButton.Children.Add(slButton9);
                        break;
                    case 9:
                        slButton10 = CreatorClass.CreatorStack(new StackLayout
                        {
                            Padding = 0,
                            Margin = new Thickness(2, 0, 2, 0),
                            Spacing = 0,
                            WidthRequest = PrgConstants.GetRealWidthSize(strSLWidth),
                            Children =
                            {
                                btnLabIcon,
                                btnLabText
                            }
                        }, "VFE", null, tappedButton10);

                        StackButton.Children.Add(slButton10);
                        break;
                    // An eleventh or later entry lands here and produces no button, so at most ten
                    // buttons exist.
                    default:
                       break;
                }
            }

            // Horizontal scrolling with clipping keeps the row inside the bar's bounds when the
            // buttons' total width exceeds it.
            ScrollView s = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                IsClippedToBounds = true,
                Content = StackButton
            };

            Children.Add(s);
        }

        /// <summary>
        /// Arguments map by position to slButton1 through slButton10. For example, with three text
        /// entries only vsBut1 to vsBut3 have any effect. Hidden buttons take no room in the
        /// StackLayout, so the visible ones close up.
        /// </summary>
        public void setVisibleToButton(Boolean vsBut1, Boolean vsBut2, Boolean vsBut3, Boolean vsBut4, Boolean vsBut5, Boolean vsBut6, Boolean vsBut7, Boolean vsBut8, Boolean vsBut9, Boolean vsBut10)
        {
            // The null check skips positions beyond the text count, which the constructor never
            // assigned.
            if (slButton1 != null)
            {
                slButton1.IsVisible = vsBut1;
            }

            if (slButton2 != null)
            {
                slButton2.IsVisible = vsBut2;
            }

            if (slButton3 != null)
            {
                slButton3.IsVisible = vsBut3;
            }

            if (slButton4 != null)
            {
                slButton4.IsVisible = vsBut4;
            }

            if (slButton5 != null)
            {
                slButton5.IsVisible = vsBut5;
            }

            if (slButton6 != null)
            {
                slButton6.IsVisible = vsBut6;
            }

            if (slButton7 != null)
            {
                slButton7.IsVisible = vsBut7;
            }

            if (slButton8 != null)
            {
                slButton8.IsVisible = vsBut8;
            }

            if (slButton9 != null)
            {
                slButton9.IsVisible = vsBut9;
            }

            if (slButton10 != null)
            {
                slButton10.IsVisible = vsBut10;
            }
        }


    }
}
