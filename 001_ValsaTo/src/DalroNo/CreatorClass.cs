/*
 * Builds Xamarin.Forms views in code from short string codes. Each helper takes or creates a view,
 * sets its colors, sizes, effects, handlers and bindings, and returns it so calls can be chained
 * or nested. Colors are looked up by key through PrgConstants.GetMessageSelect and parsed as hex.
 * Sizes pass through the PrgConstants size helpers, and display texts go through the locale
 * tables. Layout flags arrive as comma-separated codes such as "HFE,VTC" and are applied last by
 * the matching Set...LayoutOption method. The card-like stacks and the settings row rest on
 * CreatorGrid, which turns row and column specs into grid definitions so layers can share one
 * cell.
 */
using System;
using DalroNo;
using Xamarin.Forms;
using NordaLia;
using effects;
using Cards;
using ValsaTo;

namespace DalroNo
{
    /// <summary>
    /// Holds no fields, so every helper depends only on its arguments, on PrgConstants, on the
    /// locale tables and on Application.Current.Resources.
    /// </summary>
    public static class CreatorClass
    {
        /// <summary>
        /// Turns sl into a rounded card: a one-cell grid holds a translucent shadow layer and a
        /// colored foreground layer, and the grid is appended to sl. slColor is the color key of
        /// the foreground. When slHorisontal is null, sl fills both directions and sl itself is
        /// returned. When it has any value, sl's vertical options are left as they are, the grid
        /// and the foreground start at the top, and the foreground stack is returned so the caller
        /// can add content into it.
        /// </summary>
        public static StackLayout CreatorListStack(StackLayout sl, string slColor, string slHorisontal = null)
        {
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;
            if (slHorisontal == null)
            {
                sl.VerticalOptions = LayoutOptions.FillAndExpand;
            }

            // Strip inside the shadow layer: 15 high, inset 3 on each side and pushed to the
            // bottom by EndAndExpand, so its gradient color sits along the lower edge of the
            // shadow.
            StackLayout sd = new StackLayout
            {
                Margin = new Thickness(3, 0, 3, 1),
                Padding = 0,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 15,
                BackgroundColor = PrgConstants.GetColorGradientHexRange(2, 0)
            };
            sd.Effects.Add(Effect.Resolve("Raldavo.RoundCornersEffect"));
            RoundCornersEffect.SetCornerRadius(sd, 10);

            // The 2-unit top margin here and the foreground's 3-unit bottom margin leave the
            // shadow showing below the foreground. Opacity 0.7 also dims the strip inside it.
            StackLayout slShadow = new StackLayout
            {
                Margin = new Thickness(0, 2, 0, 0),
                Padding = 0,
                Opacity = 0.7,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_Fin"))
            };
            slShadow.Children.Add(sd);
            slShadow.Effects.Add(Effect.Resolve("Raldavo.RoundCornersEffect"));
            RoundCornersEffect.SetCornerRadius(slShadow, 10);

            StackLayout sdForeGround = new StackLayout
            {
                Margin = new Thickness(1, 0, 1, 3),
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(slColor))
            };

            // Any non-null slHorisontal switches to the top-aligned variant; the string's content
            // is never read.
            if (slHorisontal != null)
            {
                sdForeGround.VerticalOptions = LayoutOptions.Start;
            }

            sdForeGround.Effects.Add(Effect.Resolve("Raldavo.RoundCornersEffect"));
            RoundCornersEffect.SetCornerRadius(sdForeGround, 9);

            // A row spec of "*" and a column spec of "*" give a single cell. A null color gives a
            // transparent background with no fixed height, and a null ltParams makes the grid fill
            // vertically.
            Grid gr = CreatorGrid(new Grid(), null, "*", "*", null, null, false);
            if (slHorisontal != null)
            {
                gr.VerticalOptions = LayoutOptions.Start;
            }
            // Both layers go into cell (0,0). The foreground is added second, so it is drawn over
            // the shadow.
            gr.Children.Add(slShadow, 0, 0);
            gr.Children.Add(sdForeGround, 0, 0);

            sl.Children.Add(gr);

            if (slHorisontal != null) return sdForeGround;

            return sl;
        }

        /// <summary>
        /// слой тени и подложки для сложного слоя с материалом
        /// </summary>
        public static StackLayout CreatorMaterialStack(StackLayout slMaterial, string slColor, string slHorisontal = null, int slRadius = 0, int slRadiusCorner = 0)
        {
            // Chooses the radius and the shadow key. The default is 10 with the plain shadow key.
            // A nonzero slRadius switches to the menu shadow key and uses its own value. A nonzero
            // slRadiusCorner then overrides only the radius. Example: slRadius 20 and
            // slRadiusCorner 8 give iRadius 8 with the menu shadow, and the shadow layer gets
            // radius 7.
            int iRadius = 10;
            string sShadow = "Shadow_Navigate_Fin";
            if (slRadius != 0)
            {
                iRadius = slRadius;
                sShadow = "Shadow_Navigate_FinMenu";
            }
            if (slRadiusCorner != 0)
            {
                iRadius = slRadiusCorner;
            }

            // Unlike CreatorListStack, the outer stack is newly created and filled horizontally
            // through the HFE code. slMaterial itself becomes the foreground and is changed in
            // place, so the caller keeps its own reference for adding content while it places the
            // returned stack.
            StackLayout sl = CreatorClass.CreatorStack(new StackLayout(), "HFE");

            StackLayout sd = new StackLayout
            {
                Margin = new Thickness(4, 0, 4, 1),
                Padding = 0,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 40,
                BackgroundColor = PrgConstants.GetColorGradientHexRange(2, 0)
            };

            // Overwrites the gradient index set in the initializer: index 1 when slRadius is
            // given, index 0 otherwise.
            if (slRadius != 0)
            {
                sd.BackgroundColor = PrgConstants.GetColorGradientHexRange(2, 1);
            }
            else
            {
                sd.BackgroundColor = PrgConstants.GetColorGradientHexRange(2, 0);
            }

            sd.Effects.Add(Effect.Resolve("Raldavo.RoundCornersEffect"));
            RoundCornersEffect.SetCornerRadius(sd, iRadius);

            StackLayout slShadow = new StackLayout
            {
                Margin = new Thickness(0, 2, 0, 0),
                Padding = 0,
                Opacity = 0.7,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(sShadow))
            };

            slShadow.Children.Add(sd);
            slShadow.Effects.Add(Effect.Resolve("Raldavo.RoundCornersEffect"));
            // The shadow corners get one less than the other layers; with the default 10 they are
            // 9.
            RoundCornersEffect.SetCornerRadius(slShadow, iRadius - 1);



            // A bottom margin of 3 against the shadow's top margin of 2 leaves the shadow visible
            // under the lower edge. The 10-unit side padding insets any content.
            slMaterial.Margin = new Thickness(1, 0, 1, 3);
            slMaterial.Padding = new Thickness(10, 0, 10, 0);
            slMaterial.HorizontalOptions = LayoutOptions.FillAndExpand;
            slMaterial.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(slColor));

            slMaterial.Effects.Add(Effect.Resolve("Raldavo.RoundCornersEffect"));
            RoundCornersEffect.SetCornerRadius(slMaterial, iRadius);

            // Only the slRadius variant gets a fixed height of 56; otherwise the height follows
            // the content.
            if (slRadius != 0)
            {
                slMaterial.HeightRequest = 56;
            }

            Grid gr = CreatorGrid(new Grid(), null, "*", "*", null, null, false);
            // Start keeps the card at its natural height at the top of the outer stack rather than
            // stretching it.
            gr.VerticalOptions = LayoutOptions.Start;
            gr.Children.Add(slShadow, 0, 0);
            gr.Children.Add(slMaterial, 0, 0);

            sl.Children.Add(gr);

            return sl;
        }


        /// <summary>
        /// Resets spacing, margin and padding to 0. It then appends one row definition per
        /// comma-separated entry of lstrowset and one column definition per entry of lstcolset.
        /// Definitions are added, not replaced, so calling this twice on the same grid doubles
        /// them. lstrowset must be non-null, because it is split directly.
        /// </summary>
        public static Grid CreatorGrid(this Grid gr, string grColor, string lstrowset, string lstcolset = "*", EventHandler grEv = null, string ltParams = null, bool isInisialHeight = false)
        {
            gr.ColumnSpacing = 0;
            gr.RowSpacing = 0;
            gr.Margin = 0;
            gr.Padding = 0;

            // isInisialHeight or a non-null grColor sets a 1-unit HeightRequest. A colored grid
            // gets it regardless of isInisialHeight.
            if (isInisialHeight)
            {
                gr.HeightRequest = 1;
            }

            if (grColor != null)
            {
                gr.HeightRequest = 1;
                gr.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(grColor));
            }
            else
            {
                gr.BackgroundColor = Color.Transparent;
            }

            // Any non-null ltParams, whatever its content, switches the grid to full width with
            // top alignment. A null ltParams leaves HorizontalOptions untouched and fills
            // vertically.
            if (ltParams == null)
            {
                gr.VerticalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                gr.HorizontalOptions = LayoutOptions.FillAndExpand;
                gr.VerticalOptions = LayoutOptions.Start;
            }

            // Row entries, traced. "100*" strips to 100 and becomes a star row of weight 100. "*"
            // strips to an empty string, fails to parse and becomes weight 1. "2.5*" also fails to
            // parse as an int and becomes weight 1. "40" becomes an absolute 40, and "Auto"
            // becomes auto. Any other entry without a '*', such as "abc" or an empty entry from
            // ",,", adds nothing, so the following rows shift up one index. "Auto" is matched
            // untrimmed, so " Auto" is dropped, while " 40" still parses.
            string[] saRows = lstrowset.Split(',');
            string[] saColumns = lstcolset.Split(',');
            foreach (string sRow in saRows)
            {
                int testset = 1;
                if (sRow.IndexOf('*') >= 0)
                {
                    if (int.TryParse(sRow.Replace("*", ""), out testset))
                        gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(testset, GridUnitType.Star) });
                    else if (sRow == "Auto")
                        gr.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    else
                        gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                }
                else if (int.TryParse(sRow, out testset))
                    gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(testset) });
                else if (sRow == "Auto")
                    gr.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            // Columns follow the same rules. The default "*" gives a single full-width star
            // column.
            foreach (string sColumn in saColumns)
            {
                int testset = 1;
                if (sColumn.IndexOf('*') >= 0)
                {
                    if (int.TryParse(sColumn.Replace("*", ""), out testset))
                        gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(testset, GridUnitType.Star) });
                    else if (sColumn == "Auto")
                        gr.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    else
                        gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }
                else if (int.TryParse(sColumn, out testset))
                    gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(testset) });
                else if (sColumn == "Auto")
                    gr.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            return gr;
        }

        /// <summary>
        /// Applies list defaults. The list fills vertically and separators are hidden, though their
        /// color is still set. Pull-to-refresh is enabled only when isRefresh is true. The
        /// background uses vColor if given, otherwise the List_Background key.
        /// </summary>
        public static ListView CreatorListView(this ListView lv, string vHeight, string vColor = null, bool isRefresh = false)
        {
            lv.VerticalOptions = LayoutOptions.FillAndExpand;
            lv.SeparatorVisibility = SeparatorVisibility.None;
            lv.IsPullToRefreshEnabled = isRefresh;
            lv.SeparatorColor = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_1"));
            if (vColor != null)
            {
                lv.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(vColor));
            }
            else
            {
                lv.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("List_Background"));
            }
            // The explicit int cast drops any fractional part of the computed size; 47.9 becomes
            // 47.
            lv.RowHeight = (int)PrgConstants.GetRealHeightLayoutSize(vHeight);
            return lv;
        }

        /// <summary>
        /// Applies an optional color key, an optional single-tap handler and the layout codes, in
        /// that order. With every optional argument null, sl is returned unchanged.
        /// </summary>
        public static StackLayout CreatorStack(this StackLayout sl, string lbLayout = null, string lbColor = null, EventHandler ev = null, string tbBCommParam = null)
        {
            if (lbColor != null)
            {
                sl.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(lbColor));
            }
            if (ev != null)
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += ev;
                // A '*' anywhere in tbBCommParam marks a literal: all stars are removed and the
                // rest becomes the CommandParameter, so "*edit" yields "edit". Without a star, the
                // string is a binding path, so "Id" takes the Id of the bound context. Either way,
                // the value reaches the handler as TappedEventArgs.Parameter. tbBCommParam is
                // ignored when ev is null.
                if (tbBCommParam != null)
                {
                    if (tbBCommParam.IndexOf("*") >= 0)
                    {
                        tapGestureRecognizer.CommandParameter = tbBCommParam.Replace("*", "");
                    }
                    else
                    {
                        tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, tbBCommParam);
                    }
                }
                sl.GestureRecognizers.Add(tapGestureRecognizer);
            }
            SetStackLayoutOption(lbLayout, sl);
            return sl;
        }
        /// <summary>
        /// Reads the codes from left to right. V codes set VerticalOptions and H codes set
        /// HorizontalOptions, with S, C, E and F for Start, Center, End and Fill and a trailing E
        /// for AndExpand. OH makes the stack horizontal. A later code for the same axis wins, so
        /// "VS,VFE" ends as FillAndExpand. Matching is exact and case-sensitive with no trimming,
        /// so "HFE, VFE" applies only HFE. Unknown codes are skipped, and a null string does
        /// nothing.
        /// </summary>
        public static void SetStackLayoutOption(string lOptions, StackLayout sender)
        {
            if (lOptions == null)
            {
                return;
            }
            string[] ss = lOptions.Split(',');
            foreach (string s in ss)
            {
                switch (s)
                {
                    case "VS": sender.VerticalOptions = LayoutOptions.Start; break;
                    case "VC": sender.VerticalOptions = LayoutOptions.Center; break;
                    case "VE": sender.VerticalOptions = LayoutOptions.End; break;
                    case "VF": sender.VerticalOptions = LayoutOptions.Fill; break;
                    case "VSE": sender.VerticalOptions = LayoutOptions.StartAndExpand; break;
                    case "VCE": sender.VerticalOptions = LayoutOptions.CenterAndExpand; break;
                    case "VEE": sender.VerticalOptions = LayoutOptions.EndAndExpand; break;
                    case "VFE": sender.VerticalOptions = LayoutOptions.FillAndExpand; break;
                    case "HS": sender.HorizontalOptions = LayoutOptions.Start; break;
                    case "HC": sender.HorizontalOptions = LayoutOptions.Center; break;
                    case "HE": sender.HorizontalOptions = LayoutOptions.End; break;
                    case "HF": sender.HorizontalOptions = LayoutOptions.Fill; break;
                    case "HSE": sender.HorizontalOptions = LayoutOptions.StartAndExpand; break;
                    case "HCE": sender.HorizontalOptions = LayoutOptions.CenterAndExpand; break;
                    case "HEE": sender.HorizontalOptions = LayoutOptions.EndAndExpand; break;
                    case "HFE": sender.HorizontalOptions = LayoutOptions.FillAndExpand; break;
                    case "OH": sender.Orientation = StackOrientation.Horizontal; break;
                }
            }
        }

        /// <summary>
        /// Configures a label in a fixed order: font size, color, localized text, tap handler,
        /// application style, text binding, visibility binding, then layout codes. lbFont is always
        /// passed to PrgConstants.GetRealHeightSize. The other arguments are skipped when null,
        /// except that lbLayout must be non-null whenever tbBProp is given, because it is searched
        /// for BFT.
        /// </summary>
        public static Label CreatorLabel(this Label lb, string lbLayout, string lbColor, string lbFont, string tbStyle = null, string tbBProp = null,
            string tbText = null, string tbBCommParam = null, EventHandler ev = null, string tbBPropVisible = null)
        {
            lb.FontSize = PrgConstants.GetRealHeightSize(lbFont);
            if (lbColor != null)
            {
                lb.TextColor = Color.FromHex(PrgConstants.GetMessageSelect(lbColor));
            }
            if (tbText != null)
            {
                // Example: "*Title" looks up "Title" in Cards.LocalesClass, while "Title" goes to
                // the unqualified LocalesClass, which is the DalroNo one inside this namespace.
                if (tbText.IndexOf('*') >= 0)
                {
                    lb.Text = Cards.LocalesClass.GetMessage(tbText.Replace("*", ""));
                }
                else
                {
                    lb.Text = LocalesClass.GetMessage(tbText);
                }
            }
            // Same tap and command-parameter rule as CreatorStack, attached to the label itself.
            if (ev != null)
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += ev;
                if (tbBCommParam != null)
                {
                    if (tbBCommParam.IndexOf("*") >= 0)
                    {
                        tapGestureRecognizer.CommandParameter = tbBCommParam.Replace("*", "");
                    }
                    else
                    {
                        tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, tbBCommParam);
                    }
                }
                lb.GestureRecognizers.Add(tapGestureRecognizer);
            }
            if (tbStyle != null)
            {
                // tbStyle must be a key in Application.Current.Resources whose value is a Style;
                // otherwise the lookup or the cast throws.
                lb.Style = (Style)Application.Current.Resources[tbStyle];
            }
            if (tbBProp != null)
            {
                // BFT serves only as a flag for this check, and SetLabelLayoutOption skips it as
                // an unknown code. IndexOf is a substring search, so any code containing BFT
                // selects the FormattedText binding.
                if (lbLayout.IndexOf("BFT") >= 0)
                {
                    lb.SetBinding(Label.FormattedTextProperty, new Binding(tbBProp));
                }
                else
                {
                    lb.SetBinding(Label.TextProperty, new Binding(tbBProp));
                }
            }
            if (tbBPropVisible != null)
            {
                lb.SetBinding(Label.IsVisibleProperty, new Binding(tbBPropVisible));
            }

            SetLabelLayoutOption(lbLayout, lb);
            return lb;
        }
        /// <summary>
        /// Accepts the stack codes except OH. It adds VTS, VTC and VTE or HTS, HTC and HTE for text
        /// alignment, FB for bold, and LBW, LBT, LBM and LBN for word wrap, tail truncation, middle
        /// truncation and no wrap. The same left-to-right, last-wins and exact-match rules apply,
        /// and a null string does nothing.
        /// </summary>
        public static void SetLabelLayoutOption(string lOptions, Label sender)
        {
            if (lOptions == null)
            {
                return;
            }
            string[] ss = lOptions.Split(',');
            foreach (string s in ss)
            {
                switch (s)
                {
                    case "VS": sender.VerticalOptions = LayoutOptions.Start; break;
                    case "VC": sender.VerticalOptions = LayoutOptions.Center; break;
                    case "VE": sender.VerticalOptions = LayoutOptions.End; break;
                    case "VF": sender.VerticalOptions = LayoutOptions.Fill; break;
                    case "VSE": sender.VerticalOptions = LayoutOptions.StartAndExpand; break;
                    case "VCE": sender.VerticalOptions = LayoutOptions.CenterAndExpand; break;
                    case "VEE": sender.VerticalOptions = LayoutOptions.EndAndExpand; break;
                    case "VFE": sender.VerticalOptions = LayoutOptions.FillAndExpand; break;
                    case "HS": sender.HorizontalOptions = LayoutOptions.Start; break;
                    case "HC": sender.HorizontalOptions = LayoutOptions.Center; break;
                    case "HE": sender.HorizontalOptions = LayoutOptions.End; break;
                    case "HF": sender.HorizontalOptions = LayoutOptions.Fill; break;
                    case "HSE": sender.HorizontalOptions = LayoutOptions.StartAndExpand; break;
                    case "HCE": sender.HorizontalOptions = LayoutOptions.CenterAndExpand; break;
                    case "HEE": sender.HorizontalOptions = LayoutOptions.EndAndExpand; break;
                    case "HFE": sender.HorizontalOptions = LayoutOptions.FillAndExpand; break;
                    case "VTS": sender.VerticalTextAlignment = TextAlignment.Start; break;
                    case "VTC": sender.VerticalTextAlignment = TextAlignment.Center; break;
                    case "VTE": sender.VerticalTextAlignment = TextAlignment.End; break;
                    case "HTS": sender.HorizontalTextAlignment = TextAlignment.Start; break;
                    case "HTC": sender.HorizontalTextAlignment = TextAlignment.Center; break;
                    case "HTE": sender.HorizontalTextAlignment = TextAlignment.End; break;
                    case "FB": sender.FontAttributes = FontAttributes.Bold; break;
                    case "LBW": sender.LineBreakMode = LineBreakMode.WordWrap; break;
                    case "LBT": sender.LineBreakMode = LineBreakMode.TailTruncation; break;
                    case "LBM": sender.LineBreakMode = LineBreakMode.MiddleTruncation; break;
                    case "LBN": sender.LineBreakMode = LineBreakMode.NoWrap; break;
                }
            }
        }

        /// <summary>
        /// Font size and the optional width go through PrgConstants.GetRealWidthSize, not the
        /// height helper that labels use. Placeholder and text colors come from fixed keys, and the
        /// background is transparent. Handlers are subscribed rather than replaced, so calling this
        /// twice on one entry runs them twice. enLayout must be non-null.
        /// </summary>
        public static ExtendedEntry CreatorEntry(ExtendedEntry en, string enLayout,
            string entKeyboard, string entFont, string entPh = null, string entWidth = null, EventHandler<TextChangedEventArgs> evChange = null, EventHandler ev = null)
        {
            en.FontSize = PrgConstants.GetRealWidthSize(entFont);
            // The same '*' rule as labels applies: starred keys come from the Cards locale table,
            // the others from DalroNo's table.
            if (entPh != null)
            {
                if (entPh.IndexOf("*") >= 0)
                {
                    en.Placeholder = Cards.LocalesClass.GetMessage(entPh.Replace("*", ""));
                }
                else
                {
                    en.Placeholder = DalroNo.LocalesClass.GetMessage(entPh);
                }
            }
            en.PlaceholderColor = Color.FromHex(PrgConstants.GetMessageSelect("InputPlaceholder_Color"));
            en.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("InputText_Color"));
            en.BackgroundColor = Color.Transparent;
            // Only three keyboard values act. Numeric sets the numeric keyboard. PasswordNumeric
            // adds masking to it. Password masks the input on the default keyboard. Null or any
            // other value keeps the entry's defaults.
            switch (entKeyboard)
            {
                case "Numeric": en.Keyboard = Keyboard.Numeric; break;
                case "PasswordNumeric": en.Keyboard = Keyboard.Numeric; en.IsPassword = true; break;
                case "Password": en.IsPassword = true; break; ;
            }
            if (entWidth != null)
            {
                en.WidthRequest = PrgConstants.GetRealWidthSize(entWidth);
            }
            if (ev != null)
            {
                en.Completed += ev;
            }
            if (evChange != null)
            {
                en.TextChanged += evChange;
            }
            en.Effects.Add(Effect.Resolve("Raldavo.PlaceholderEffect"));
            SetEntryLayoutOption(enLayout, en);
            return en;
        }

        /// <summary>
        /// Uses the same codes and rules as the label version, without the line-break codes.
        /// lOptions must be non-null, because it is split without a check. An empty string passes
        /// and changes nothing.
        /// </summary>
        public static void SetEntryLayoutOption(string lOptions, Entry sender)
        {
            string[] ss = lOptions.Split(',');
            foreach (string s in ss)
            {
                switch (s)
                {
                    case "VS": sender.VerticalOptions = LayoutOptions.Start; break;
                    case "VC": sender.VerticalOptions = LayoutOptions.Center; break;
                    case "VE": sender.VerticalOptions = LayoutOptions.End; break;
                    case "VF": sender.VerticalOptions = LayoutOptions.Fill; break;
                    case "VSE": sender.VerticalOptions = LayoutOptions.StartAndExpand; break;
                    case "VCE": sender.VerticalOptions = LayoutOptions.CenterAndExpand; break;
                    case "VEE": sender.VerticalOptions = LayoutOptions.EndAndExpand; break;
                    case "VFE": sender.VerticalOptions = LayoutOptions.FillAndExpand; break;
                    case "HS": sender.HorizontalOptions = LayoutOptions.Start; break;
                    case "HC": sender.HorizontalOptions = LayoutOptions.Center; break;
                    case "HE": sender.HorizontalOptions = LayoutOptions.End; break;
                    case "HF": sender.HorizontalOptions = LayoutOptions.Fill; break;
                    case "HSE": sender.HorizontalOptions = LayoutOptions.StartAndExpand; break;
                    case "HCE": sender.HorizontalOptions = LayoutOptions.CenterAndExpand; break;
                    case "HEE": sender.HorizontalOptions = LayoutOptions.EndAndExpand; break;
                    case "HFE": sender.HorizontalOptions = LayoutOptions.FillAndExpand; break;
                    case "VTS": sender.VerticalTextAlignment = TextAlignment.Start; break;
                    case "VTC": sender.VerticalTextAlignment = TextAlignment.Center; break;
                    case "VTE": sender.VerticalTextAlignment = TextAlignment.End; break;
                    case "HTS": sender.HorizontalTextAlignment = TextAlignment.Start; break;
                    case "HTC": sender.HorizontalTextAlignment = TextAlignment.Center; break;
                    case "HTE": sender.HorizontalTextAlignment = TextAlignment.End; break;
                    case "FB": sender.FontAttributes = FontAttributes.Bold; break;
                }
            }
        }

        /// <summary>
        /// Sets the line color from encolor or the InputLine_Color key, and its height from
        /// enheight, or 1 when enheight is 0. A given enwidth fixes the width and aligns the line
        /// to the start. Otherwise the line fills and expands, unless notEnd is true, in which case
        /// HorizontalOptions stays as the caller set it.
        /// </summary>
        public static BoxView CreatorEntryLine(this BoxView enb, string encolor = null, int enheight = 0, string enwidth = null, bool notEnd = false)
        {

            if (encolor != null)
            {
                enb.Color = Color.FromHex(PrgConstants.GetMessageSelect(encolor));
            }
            else
            {
                enb.Color = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color"));
            }

            if (enheight != 0)
            {
                enb.HeightRequest = enheight;
            }
            else
            {
                enb.HeightRequest = 1;
            }

            if (enwidth != null)
            {
                enb.HorizontalOptions = LayoutOptions.Start;
                enb.WidthRequest = PrgConstants.GetRealWidthSize(enwidth);
            }
            else if (!notEnd)
            {
                enb.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            return enb;
        }
        /// <summary>
        /// Uses the same width-based font sizing as entries, a transparent background, the fixed
        /// input text color key and the NoborderEffect. Format defaults to two-digit day and month
        /// and a four-digit year, separated by dots.
        /// </summary>
        public static DatePicker CreatorDatePicker(DatePicker dp, string enLayout,
            string entFont, string entWidth = null, string entFormat = null, EventHandler ev = null, int MaxDayAdd = 0)
        {
            dp.FontSize = PrgConstants.GetRealWidthSize(entFont);
            
            dp.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("InputText_Color"));
            dp.BackgroundColor = Color.Transparent;
            if (entFormat == null)
            {
                dp.Format = "dd.MM.yyyy";
            }
            else
            {
                dp.Format = entFormat;
            }

            // A MaxDayAdd of 0 leaves the picker's own range. A positive N allows now through N
            // days ahead; 30 gives now to now+30. A negative N allows a window starting N+1 days
            // from now: -100 gives now-99 to now-90. Both limits come from DateTime.Now, so they
            // carry the current time of day.
            if (MaxDayAdd != 0)
            {
                if (MaxDayAdd < 0) // для даты рождения
                {
                    dp.MinimumDate = DateTime.Now.AddDays(MaxDayAdd+1);
                    dp.MaximumDate = DateTime.Now.AddDays(MaxDayAdd + 10);
                }
                else
                {
                    dp.MinimumDate = DateTime.Now;
                    dp.MaximumDate = DateTime.Now.AddDays(MaxDayAdd);
                }
            }

            if (entWidth != null)
            {
                dp.WidthRequest = PrgConstants.GetRealWidthSize(entWidth);
            }
            dp.Effects.Add(Effect.Resolve("Raldavo.NoborderEffect"));
            SetDatePickerLayoutOption(enLayout, dp);
            return dp;
        }

        /// <summary>
        /// Same codes as SetStackLayoutOption minus OH, plus FB for bold. lOptions must be
        /// non-null.
        /// </summary>
        public static void SetDatePickerLayoutOption(string lOptions, DatePicker sender)
        {
            string[] ss = lOptions.Split(',');
            foreach (string s in ss)
            {
                switch (s)
                {
                    case "VS": sender.VerticalOptions = LayoutOptions.Start; break;
                    case "VC": sender.VerticalOptions = LayoutOptions.Center; break;
                    case "VE": sender.VerticalOptions = LayoutOptions.End; break;
                    case "VF": sender.VerticalOptions = LayoutOptions.Fill; break;
                    case "VSE": sender.VerticalOptions = LayoutOptions.StartAndExpand; break;
                    case "VCE": sender.VerticalOptions = LayoutOptions.CenterAndExpand; break;
                    case "VEE": sender.VerticalOptions = LayoutOptions.EndAndExpand; break;
                    case "VFE": sender.VerticalOptions = LayoutOptions.FillAndExpand; break;
                    case "HS": sender.HorizontalOptions = LayoutOptions.Start; break;
                    case "HC": sender.HorizontalOptions = LayoutOptions.Center; break;
                    case "HE": sender.HorizontalOptions = LayoutOptions.End; break;
                    case "HF": sender.HorizontalOptions = LayoutOptions.Fill; break;
                    case "HSE": sender.HorizontalOptions = LayoutOptions.StartAndExpand; break;
                    case "HCE": sender.HorizontalOptions = LayoutOptions.CenterAndExpand; break;
                    case "HEE": sender.HorizontalOptions = LayoutOptions.EndAndExpand; break;
                    case "HFE": sender.HorizontalOptions = LayoutOptions.FillAndExpand; break;
                    case "FB": sender.FontAttributes = FontAttributes.Bold; break;
                }
            }
        }
        /// <summary>
        /// Builds one tappable row: a fixed-height stack holding a grid whose middle row carries an
        /// icon label, a localized text label, an optional switch or value label, and a trailing
        /// glyph label. At most one out value is filled: lbswitch for slstyle "switch", lbContainer
        /// for "label". Any other slstyle leaves both null, so callers must check them before use.
        /// </summary>
        public static StackLayout GreatorContainer(string slheight, string slstyle, string lbicontext, string lbtext,
            EventHandler ev, EventHandler<ToggledEventArgs> swev, out Label lbContainer, out Switch lbswitch)
        {
            // The height comes from GetRealHeightLayoutSize(slheight). Margin, padding and spacing
            // are 0, so the grid alone decides the inner layout.
            StackLayout sl = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = 0, Padding = 0, Spacing = 0 };
            sl.HeightRequest = PrgConstants.GetRealHeightLayoutSize(slheight);

            // Rows "1,100*,1" put two 1-unit absolute rows around a star row that takes the rest,
            // and every child goes into that row 1. Columns split the width 12:63:20:5; on a
            // 360-unit width that is 43.2, 226.8, 72 and 18. The last argument gives the grid a
            // 1-unit HeightRequest.
            Grid gr = CreatorGrid(new Grid(), null, "1,100*,1", "12*,63*,20*,5*", null, null, true);
            // lb1 keeps the icon text from its initializer, because no tbText is passed. lb2 gets
            // its text from the locale lookup of lbtext. lb3 shows a fixed glyph in the same icon
            // style, centered in the narrow last column.
            var lb1 = CreatorClass.CreatorLabel(new Label { Text = lbicontext }, "HFE,VFE,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle");
            var lb2 = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,VTC,HTS", "CentralPanel_Text", "60", null, null, lbtext);
            var lb3 = CreatorClass.CreatorLabel(new Label { Text = "\uf054" }, "HFE,VFE,HTC,VTC", "CentralPanel_Text", "48", "FA.Light.LabelStyle");

            // Out parameters must be assigned on every path, so both start null and at most one is
            // replaced below.
            lbContainer = null;
            lbswitch = null;
            // The tap handler goes on the outer stack, so a tap anywhere in the row fires it. No
            // CommandParameter is set here.
            if (ev != null)
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += ev;
                sl.GestureRecognizers.Add(tapGestureRecognizer);
            }

            gr.Children.Add(lb1, 0, 1);
            gr.Children.Add(lb2, 1, 1);
            gr.Children.Add(lb3, 3, 1);

            // The switch starts off and sits in column 2. swev is subscribed to Toggled, and a
            // null swev simply adds no handler.
            if (slstyle == "switch")
            {
                lbswitch = new Switch
                {
                    IsToggled = false,
                    VerticalOptions = LayoutOptions.Center,
                    ThumbColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive")),
                    OnColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconInfo")),
                };
                lbswitch.Toggled += swev;
                gr.Children.Add(lbswitch, 2, 1);
            }

            // The value label is bold, tail-truncated and vertically centered in column 2. It
            // stays empty until the caller sets its text through lbContainer.
            if (slstyle == "label")
            {
                Label lbSum = new Label { Margin = 0 };
                lbContainer = CreatorClass.CreatorLabel(lbSum, "VFE,VTC,FB,LBT", "CentralPanel_Text", "46");

                gr.Children.Add(lbContainer, 2, 1);
            }

            sl.Children.Add(gr);

            return sl;
        }
    }
}
