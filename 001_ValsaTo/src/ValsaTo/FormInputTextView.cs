/*
 * A single-line text form field: a prompt with a required star above an entry and an underline.
 * The caller sets ElementPrompt, IsRequired and ElementPlaceholder, then SetValue copies them into
 * the controls along with the value. GetValue returns the entry's current text, including any
 * edits made since.
 */
using Xamarin.Forms;

using DalroNo;

namespace ValsaTo
{
    public class FormInputTextView: ContentView
    {
        public string ElementName;
        public string ElementPrompt;
        public string ElementPlaceholder;
        public string IsRequired;

        Label lblReq;
        Label lblElementPrompt;
        Entry entryText;
        

        public FormInputTextView()
        {
            this.ElementName = "";
            this.ElementPrompt = "";
            this.ElementPlaceholder = "";
            this.IsRequired = "0";

            lblReq = CreatorClass.CreatorLabel(new Label { Margin = 0, Text = "*" }, "HS,VC,VTC,HTS,FB", "CentralPanel_IconActive", "80", null, null, null, null, null);
            lblElementPrompt = CreatorClass.CreatorLabel(new Label { Margin = 0 }, "HFE,VFE,VTS,HTS,FB", "CentralPanel_TextAdd", "42", null, null, null, null, null);
            entryText = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry {Text =""}, "HFE,HTS", "Default", "60", "");

            Content = CreatorClass.CreatorStack(new StackLayout {Spacing =0, Padding = 0, Children = {CreatorClass.CreatorStack(new StackLayout {Spacing =0, Padding = 0, Children = {lblReq, lblElementPrompt}},
                                                                    "OH,HFE"), CreatorClass.CreatorStack(new StackLayout {Spacing =0, Margin = 0, Children = {entryText}}, "OH"), CreatorClass.CreatorEntryLine(new BoxView())}}, null, "CentralPanel_Background");
        }


        public void SetValue(string vValue)
        {
            lblElementPrompt.Text = this.ElementPrompt;
            // Only an IsRequired of exactly "0" hides the star; any other string, empty included,
            // keeps it shown.
            if (this.IsRequired == "0") { lblReq.IsVisible = false; }
            entryText.Placeholder = this.ElementPlaceholder;
            // The placeholder shows only while the entry's text is empty, for example when vValue
            // is "" or null.
            entryText.Text = vValue;
           }


        public string GetValue()
        {
            return entryText.Text;
        }


   }
}
