/*
 * Builds a bottom action bar: a row of dots showing step progress, with up to five optional text
 * buttons around it in a single-row grid. The constructor creates only the labels whose text is
 * given. It puts pairs of them in shared cells so that one of each pair shows at a time, and wraps
 * the right button in a stack when its style is "next". setStylePanel is then called with a style
 * name to switch which dots and which button of each pair are visible. Label visibility is never
 * reset there, so each call builds on the state left by the previous one.
 */
using System;
using Xamarin.Forms;

namespace DalroNo
{
    internal class StandartButtonBottomNext : StackLayout
    {
        /// <summary>
        /// Single-row grid holding the left button cell, the middle cell with the dot row and
        /// centre button, and the right button cell.
        /// </summary>
        private Grid StGrButPanel;

        /// <summary>
        /// LbLeft1 and LbLeft2 share one grid cell; LbLeft2 starts hidden and setStylePanel swaps
        /// them. Either stays null when its text parameter is null.
        /// </summary>
        private Label LbLeft1;
        private Label LbLeft2;

        /// <summary>
        /// Same pairing on the right: LbRight2 starts hidden in LbRight1's cell.
        /// </summary>
        private Label LbRight1;
        private Label LbRight2;

        /// <summary>
        /// Centre button drawn over the dot row in the middle cell; null when CText is null.
        /// </summary>
        private Label LbCenter;

        /// <summary>
        /// The five dot labels share one glyph. The NotActive ones use size 30 and the TextActive
        /// key, and the Active ones use size 50 and the Text key. Their order in the dot row is L,
        /// ActiveC, NotActiveC, NotActiveR, ActiveR, so the three shown at any time mark which step
        /// is current.
        /// </summary>
        private Label BallNotActiveL;
        private Label BallNotActiveR;
        private Label BallNotActiveC;
        private Label BallActiveC;
        private Label BallActiveR;

        /// <summary>
        /// Created only when R1Text is given, and put in the grid only when R1Style is "next".
        /// </summary>
        private StackLayout slNext;

        public StandartButtonBottomNext(string L1Style = null, string L1Text = null,  EventHandler evL1 = null
        ,                               string R1Style = null, string R1Text = null,  EventHandler evR1 = null
        ,                               string L2Style = null, string L2Text = null,  EventHandler evL2 = null
        ,                               string R2Style = null, string R2Text = null,  EventHandler evR2 = null
        ,                               string CStyle  = null, string CText  = null,  EventHandler evC  = null)
        {
            // Children go only to columns 1, 2 and 3 of row 0. With star widths summing to
            // 2+33+30+33+2 = 100, the middle dot column gets 30 % of the width and each edge
            // column leaves 2 % empty.
            StGrButPanel = CreatorClass.CreatorGrid(new Grid(), "BottomActivePanel_Background", "*", "2*,33*,30*,33*,2*");

            BallNotActiveL = CreatorClass.CreatorLabel(new Label { Text = "\uF111"}, "HS,VFE,HTS,VTC", "BottomActivePanel_TextActive", "30", "FA.Solid.LabelStyle");
            BallNotActiveR = CreatorClass.CreatorLabel(new Label { Text = "\uF111"}, "HS,VFE,HTS,VTC", "BottomActivePanel_TextActive", "30", "FA.Solid.LabelStyle");
            // Starting pattern: NotActiveL, ActiveC and NotActiveR are visible, giving small,
            // large, small with the middle step current until setStylePanel changes it.
            BallNotActiveC = CreatorClass.CreatorLabel(new Label { Text = "\uF111", IsVisible = false }, "HS,VFE,HTS,VTC", "BottomActivePanel_TextActive", "30", "FA.Solid.LabelStyle");
            BallActiveC    = CreatorClass.CreatorLabel(new Label { Text = "\uF111"}, "HS,VFE,HTS,VTC", "BottomActivePanel_Text", "50" , "FA.Solid.LabelStyle");
            BallActiveR    = CreatorClass.CreatorLabel(new Label { Text = "\uF111", IsVisible = false }, "HS,VFE,HTS,VTC", "BottomActivePanel_Text", "50" , "FA.Solid.LabelStyle");

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.EndAndExpand;
            HeightRequest = PrgConstants.GetRealHeightLayoutSize("180");

            // The bar, the grid and LbCenter all use the same background key, so they blend into
            // one surface.
            this.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("BottomActivePanel_Background"));

            if (L1Text != null)
            {
                // The colour key comes from setColorByStyle; a null style falls to its default
                // key.
                LbLeft1 = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC", setColorByStyle(L1Style), "50", null, null, L1Text, null, evL1);
            }

            if (L2Text != null)
            {
                // Starts hidden so only LbLeft1 shows in the shared cell until setStylePanel swaps
                // them.
                LbLeft2 = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HFE,VFE,HTS,VTC", setColorByStyle(L2Style), "50", null, null, L2Text, null,evL2);
            }

            if (R1Text != null)
            {
                LbRight1 = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTE,VTC", setColorByStyle(R1Style), "50", null, null, R1Text, null,evR1);
                // The stack is also given evR1, so the R1 handler goes to both the label and its
                // wrapper.
                slNext   = CreatorClass.CreatorStack(new StackLayout(), "HFE,VFE", null, evR1);
            }

            if (R2Text != null)
            {
                LbRight2 = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HFE,VFE,HTE,VTC", setColorByStyle(R2Style) , "50", null, null, R2Text, null,evR2);
            }

            if (CText != null)
            {
                LbCenter = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", setColorByStyle(CStyle), "50", null, null, CText, null,evC);
                // The opaque background lets this label cover the dot row beneath it in the same
                // cell while it is visible.
                LbCenter.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("BottomActivePanel_Background"));
            }


            var StBnFooter = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = 0,
                Padding = 0,
                Children =
                {
                    new StackLayout{HorizontalOptions = LayoutOptions.Start},
                    new StackLayout
                    {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                      BallNotActiveL,
                      BallActiveC,
                      BallNotActiveC,
                      BallNotActiveR,
                      BallActiveR
                    }
                    }
                }
            };

            var StBwFooter = StBnFooter;

            if (LbLeft1 != null)
            {
                StGrButPanel.Children.Add(LbLeft1, 1, 0);
            }

            if (LbLeft2 != null)
            {
                // Added after LbLeft1 into the same cell, so if both were visible LbLeft2 would be
                // drawn on top.
                StGrButPanel.Children.Add(LbLeft2, 1, 0);
            }

            // The dot row is added before LbCenter so the centre label sits above it.
            StGrButPanel.Children.Add(StBwFooter, 2, 0);

            if (LbCenter != null)
            {
                StGrButPanel.Children.Add(LbCenter, 2, 0);
            }

            if (LbRight1 != null)
            {

                // Only the "next" style routes LbRight1 through slNext; otherwise slNext exists
                // but is never put in the visual tree.
                if (R1Style == "next")
                {
                    slNext.Children.Add(LbRight1);
                    StGrButPanel.Children.Add(slNext, 3, 0);
                }
                else
                {
                    StGrButPanel.Children.Add(LbRight1, 3, 0);
                }
            }

            if (LbRight2 != null)
            {
                StGrButPanel.Children.Add(LbRight2, 3, 0);
            }

            Children.Add(StGrButPanel);
        }

        public StackLayout GetNextContainer()
        {
            // Returns null when the constructor got no R1Text, and a detached stack when R1Style
            // was not "next".
            return slNext;
        }

        /// <summary>
        /// Maps a button style to the resource key handed to CreatorLabel for that label. Null or
        /// any unlisted value gives the default key, so callers may omit the style.
        /// </summary>
        public string setColorByStyle(string Style)
        {
            switch (Style)
            {
                case "cancel":
                    return "CardPanel_Text";
                case "next":
                    return "ButtonActiveAction_Text";
                case "exec":
                    return "BottomActivePanel_TextExec";
                default:
                    return "BottomActivePanel_Text";
            }
        }

        public void setStylePanel(string Style)
        {
            // All dots are hidden first. An unmatched style, "finishbutton2" and "centervisible"
            // therefore all leave the dot row empty.
            BallNotActiveL.IsVisible = false;
            BallActiveC.IsVisible = false;
            BallNotActiveC.IsVisible = false;
            BallNotActiveR.IsVisible = false;
            BallActiveR.IsVisible = false;


            // Example: "finish" shows NotActiveL, NotActiveC and ActiveR, giving small, small,
            // large, so the last step reads as current.
            if (Style == "finish" || Style == "finishbutton" || Style == "startpanel")
            {
                BallNotActiveL.IsVisible = true;
                BallNotActiveC.IsVisible = true;
                BallActiveR.IsVisible = true;
            }

            // "finishbutton" also matched the block above, so it gets both the finish dots and the
            // right-side swap.
            if (Style == "finishbutton")
            {
                // These branches use the paired labels directly, so a style is only usable when
                // the constructor got the texts for the labels it touches.
                LbRight1.IsVisible = false;
                LbRight2.IsVisible = true;
            }

            if (Style == "finishbutton2")
            {
                LbLeft1.IsVisible = false;
                LbRight2.IsVisible = false;
                LbRight1.IsVisible = true;
            }

            if (Style == "startbutton")
            {
                LbLeft2.IsVisible = false;
                LbLeft1.IsVisible = true;
                BallNotActiveL.IsVisible = true;
                BallActiveC.IsVisible = true;
                BallNotActiveR.IsVisible = true;
            }

            if (Style == "startbutton2")
            {
                LbLeft1.IsVisible = true;
                BallNotActiveL.IsVisible = true;
                BallActiveC.IsVisible = true;
                BallNotActiveR.IsVisible = true;
                LbRight2.IsVisible = true;
                LbRight1.IsVisible = false;
            }

            if (Style == "nextbutton")
            {
                LbLeft1.IsVisible = false;
                LbLeft2.IsVisible = true;
                BallNotActiveL.IsVisible = true;
                BallActiveC.IsVisible = true;
                BallNotActiveR.IsVisible = true;
            }

            // Dots stay hidden here; the visible LbCenter fills the middle cell on its own.
            if (Style == "centervisible")
            {
                LbCenter.IsVisible = true;
            }

            if (Style == "centernotvisible")
            {
                LbCenter.IsVisible = false;
                BallNotActiveL.IsVisible = true;
                BallActiveC.IsVisible = true;
                BallNotActiveR.IsVisible = true;
            }
        }

    }


}
