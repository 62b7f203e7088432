/*
 * A date form field. SetValue turns a "dd.MM.yyyy" string into the picker's date, and GetValue
 * writes the picker's date back in the same pattern. ElementPrompt and IsRequired must be set
 * before SetValue, because it reads them to fill the prompt and to hide the required star.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using DalroNo;

namespace ValsaTo
{
    public class FormInputDateView: ContentView
    {
        public string ElementName;
        public string ElementPrompt;
        public string IsRequired;

        Label lblReq;
        Label lblElementPrompt;
        DatePicker dateText;


        public FormInputDateView()
        {
            this.ElementName = "";
            this.ElementPrompt = "";
            this.IsRequired = "0";

            lblReq = CreatorClass.CreatorLabel(new Label { Margin = 0, Text = "*" }, "HS,VC,VTC,HTS,FB", "CentralPanel_IconActive", "80", null, null, null, null, null);
            lblElementPrompt = CreatorClass.CreatorLabel(new Label { Margin = 0, Text = "*" }, "HFE,VFE,VTS,HTS,FB", "CentralPanel_TextAdd", "42", null, null, null, null, null);
          
            dateText = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", "400", "dd.MM.yyyy", null, 0);

            Content = CreatorClass.CreatorStack(new StackLayout {Spacing =0, Padding = 0, Children = {CreatorClass.CreatorStack(new StackLayout {Padding = 0, Spacing = 0,Children = {lblReq, lblElementPrompt}},
                                                                       "OH,HFE"),
                                                                dateText, CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "400") }}, null, "CentralPanel_Background");

        }


        public void SetValue(string vValue)
        {
            lblElementPrompt.Text = this.ElementPrompt;
            if (this.IsRequired == "0") { lblReq.IsVisible = false; }

            // A null, empty or unparsable value falls back to the current date. GetValue then
            // returns today's date rather than the original text.
            if (vValue != null && vValue != "")
            { 
                try
                { 
                    // ParseExact with the invariant culture demands a two-digit day and month, a
                    // four-digit year and literal dots. A value with a one-digit day or a slash
                    // separator throws and lands in the catch below.
                    dateText.Date = System.DateTime.ParseExact(vValue, @"dd'.'MM'.'yyyy", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    dateText.Date = System.DateTime.Now;
                }
            }
            else
            {
                dateText.Date = System.DateTime.Now;
            }

        }


        public string GetValue()
        {
            // The dots are quoted so they are written literally, whatever date separator the
            // current culture uses.
            return dateText.Date.ToString(@"dd'.'MM'.'yyyy");
        }

  }
}
