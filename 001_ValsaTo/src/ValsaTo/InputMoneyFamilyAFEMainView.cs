/*
 * Builds a vertical block that turns one semicolon-delimited string into a stack of
 * InputMoneyFamilyAFESubView rows and later collects their amounts. SetValue must run first: it
 * clears the rows, skips the leading count field, cuts the remaining fields into groups of ten and
 * hands each group to a new sub view. The read methods then walk itemCollection in display order.
 * HasValidationError reports any row whose parse failed, GetValueTotal sums the row amounts, and
 * GetValuePFD joins each row's allocation record behind a count.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValsaTo
{
    public class InputMoneyFamilyAFEMainView : ContentView
    {
        public string ElementName = "";
        public string ElementPrompt = "";
        public string ElementStyle = "";

        private string vInputValue = "";
        public string[] vOutData;

        /// <summary>
        /// Kept in step with slMainContainer's children, because SetValue clears and refills both
        /// together.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<InputMoneyFamilyAFESubView> itemCollection = new System.Collections.ObjectModel.ObservableCollection<InputMoneyFamilyAFESubView>();

        Label lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HTS", "CentralPanel_Text", "40");
        Xamarin.Forms.BoxView bvLine1 = new Xamarin.Forms.BoxView()
        {
            IsVisible = false,
            VerticalOptions = Xamarin.Forms.LayoutOptions.End,
            HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
            HeightRequest = 1,
            BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color"))
        };


        Xamarin.Forms.StackLayout slMainContainer = DalroNo.CreatorClass.CreatorStack(new StackLayout { Padding = new Thickness(10, 0, 10, 0), Spacing = 10 }, null, "ListInto_Background");

        Xamarin.Forms.BoxView bvLine2 = new Xamarin.Forms.BoxView()
        {
            IsVisible = false,
            VerticalOptions = Xamarin.Forms.LayoutOptions.End,
            HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
            HeightRequest = 1,
            BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color"))
        };

        public InputMoneyFamilyAFEMainView()
        {
            //** lay out the main content view **//

            // MainLayout
            var mainLayout = new StackLayout { Spacing = 0, Padding = 0 };
            mainLayout.Children.Add(lblElementPrompt);
            mainLayout.Children.Add(bvLine1);
            mainLayout.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("20") }, "HTS", "CentralPanel_Text", "15"));
            mainLayout.Children.Add(slMainContainer);
            mainLayout.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label() { HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("20") }, "HTS", "CentralPanel_Text", "15"));
            mainLayout.Children.Add(bvLine2);

            // wrap in a styled stack
            this.Content = DalroNo.CreatorClass.CreatorStack(mainLayout, null, "ListInto_Background");
        }

        /// <summary>
        /// True as soon as one row rejected its group; with no rows the result is false.
        /// </summary>
        public bool HasValidationError()
        {
            for (int i = 0; i < itemCollection.Count; i++)
            {
                if (itemCollection[i].HasValidationError)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetValue(string vValue)
        {
            // The untouched string is kept so GetValue can return it, since vValue is rewritten
            // below.
            this.vInputValue = vValue;

            int vItemI;
            slMainContainer.Children.Clear();
            itemCollection.Clear();
            lblElementPrompt.Text = ElementPrompt;
            // There must be at least one character before the first ';'. Otherwise no rows are
            // built and the separators keep their previous visibility.
            if (vValue != null && vValue != null && (vValue.IndexOf(";") > 0))
            {
                try
                {
                    // A non-numeric leading count falls back to 0; the rows built below come from
                    // the field count, not from this number.
                    vItemI = int.Parse(vValue.Substring(0, vValue.IndexOf(";")));
                }
                catch
                {
                    vItemI = 0;
                }

                vValue = vValue.Substring(vValue.IndexOf(";") + 1);
                var vArr = vValue.Split(';');
                string vData = "";
                int i = 0;
                // Fields are rejoined ten at a time, with ';' between them and none after the
                // tenth, which is exactly the ten-field shape InputMoneyFamilyAFESubView.SetValue
                // accepts. With "2;" followed by 20 fields, two rows are built. A final group
                // shorter than ten, such as the empty field after a trailing ';', gets no row.
                foreach (string vName in vArr)
                {
                    vData += vName;
                    i++;
                    if (i < 10)
                    {
                        vData += ";"; continue;
                    }
                    InputMoneyFamilyAFESubView inputItem = new InputMoneyFamilyAFESubView();
                    // The row is added before SetValue, so it is counted by HasValidationError
                    // even when its group fails to parse.
                    itemCollection.Add(inputItem);
                    inputItem.SetValue(vData);
                    slMainContainer.Children.Add(inputItem);
                    vData = ""; i = 0;
                }
                bvLine1.IsVisible = (itemCollection.Count > 1); bvLine2.IsVisible = bvLine1.IsVisible;
            }

        }

        public string GetValue()
        {
            // vOutData is rebuilt on every call, with slot 0 holding the total and slot 1 the
            // allocation records. The return value is the last string given to SetValue, not the
            // edited amounts.
            vOutData = null;
            vOutData = new string[2];
            vOutData[0] = GetValueTotal();
            vOutData[1] = GetValuePFD();
            return vInputValue;
        }
        public string GetValueTotal()
        {
            long vTotal = 0;
            for (int i = 0; i < itemCollection.Count; i++)
            {
                vTotal += itemCollection[i].GetValueTotal();
            }
            return vTotal.ToString();
        }
        /// <summary>
        /// Rows returning "" are skipped and not counted. For rows returning "7;100;0;0", "" and
        /// "9;50;0;0" the result is "2;7;100;0;0;9;50;0;0"; if every row is empty the result is ""
        /// with no count prefix.
        /// </summary>
        public string GetValuePFD()
        {
            string vResult = "";
            string vPFD = "";
            int vCountPFD = 0;
            for (int i = 0; i < itemCollection.Count; i++)
            {
                vPFD = itemCollection[i].GetValuePFD();
                if (vPFD == "") continue;
                vCountPFD++;
                if (vResult != "")
                {
                    vResult += ";";
                }
                vResult += vPFD;
            }
            if (vCountPFD > 0)
            {
                vResult = vCountPFD.ToString() + ";" + vResult;
            }
            return vResult;
        }

    }
}
