/*
 * Builds a vertical block that turns one semicolon-delimited string into a stack of
 * InputMoneyFamilyAFSubView rows and gathers three results from them. SetValue must run before any
 * read: it clears the rows, drops the leading count field, cuts the remaining fields into groups
 * of four and passes each group to a new sub view. HasValidationError, GetValueTotal, GetValuePF
 * and GetValuePFS then walk itemCollection in display order. GetValue puts the last three into
 * vOutData and returns the raw input string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValsaTo
{
    public class InputMoneyFamilyAFMainView : ContentView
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
        public System.Collections.ObjectModel.ObservableCollection<InputMoneyFamilyAFSubView> itemCollection = new System.Collections.ObjectModel.ObservableCollection<InputMoneyFamilyAFSubView>();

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

        public InputMoneyFamilyAFMainView()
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
        /// True when any row's HasValidationError flag is set; an empty collection yields false.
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
            // The untouched string is kept for GetValue to return, since vValue is rewritten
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
                    // A non-numeric leading count falls back to 0; the number of rows comes from
                    // the field count, not from this value.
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
                // Fields are rejoined four at a time, with ';' between them and none after the
                // fourth. With "2;" plus eight fields, two rows are built. A final group under
                // four fields, such as the empty field after a trailing ';', gets no row.
                foreach (string vName in vArr)
                {
                    vData += vName;
                    i++;
                    if (i < 4)
                    {
                        vData += ";"; continue;
                    }
                    InputMoneyFamilyAFSubView inputItem = new InputMoneyFamilyAFSubView();
                    itemCollection.Add(inputItem);
                    inputItem.SetValue(vData);
                    slMainContainer.Children.Add(inputItem);
                    vData = ""; i = 0;
                }
                // Both separators show only when more than one row exists.
                bvLine1.IsVisible = (itemCollection.Count > 1); bvLine2.IsVisible = bvLine1.IsVisible;
            }

        }

        public string GetValue()
        {
            vOutData = null;
            // vOutData is rebuilt on each call, with slot 0 holding the summed total, slot 1 the
            // counted PF records and slot 2 the summed PFS values.
            vOutData = new string[3];
            vOutData[0] = GetValueTotal();
            vOutData[1] = GetValuePF();
            vOutData[2] = GetValuePFS();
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
        /// Rows returning "" are skipped, and the rest are joined with ';' and prefixed with their
        /// count. For example, "A", "" and "B" become "2;A;B"; if no row is left, the result is "".
        /// </summary>
        public string GetValuePF()
        {
            string vResult = "";
            string vPF = "";
            int vCountPF = 0;
            for (int i = 0; i < itemCollection.Count; i++)
            {
                vPF = itemCollection[i].GetValuePF();
                if (vPF == "") continue;
                vCountPF++;
                if (vResult != "")
                {
                    vResult += ";";
                }
                vResult += vPF;
            }
            if (vCountPF > 0)
            {
                vResult = vCountPF.ToString() + ";" + vResult;
            }
            return vResult;
        }
        /// <summary>
        /// Adds each row's long PFS value; with no rows the result is "0".
        /// </summary>
        public string GetValuePFS()
        {
            long vSum = 0;
            for (int i = 0; i < itemCollection.Count; i++)
            {
                vSum += itemCollection[i].GetValuePFS();
            }
            return vSum.ToString();
        }

    }
}
