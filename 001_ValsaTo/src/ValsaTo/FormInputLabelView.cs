/*
 * A read-only form field that shows ElementPrompt above a plain text label. SetValue copies the
 * prompt and the value into the two labels. GetValue returns whatever text the value label holds,
 * which is the last value passed to SetValue.
 */
using Xamarin.Forms;

using DalroNo;

namespace ValsaTo
{
    public class FormInputLabelView: ContentView
    {
        public string ElementName;
        public string ElementPrompt;
        public string IsRequired;

        Label lblElementPrompt;
        Label labelText;



        public FormInputLabelView()
        {
            this.ElementName = "";
            this.ElementPrompt = "";
            this.IsRequired = "0";
           
            lblElementPrompt = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 10, 0, 0) }, "HTS,FB", "CentralPanel_TextAdd", "42", null, null, null, null, null);
            labelText = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HTS", "CentralPanel_Text", "50", null, null, null, null, null);

            Content = CreatorClass.CreatorStack(new StackLayout {Spacing =0, Padding = 0, Children = {lblElementPrompt, labelText }}, null, "CentralPanel_Background");

        }


        public void SetValue(string vValue)
        {
            // The prompt is read from ElementPrompt at this moment, so that field must be set
            // before SetValue is called.
            lblElementPrompt.Text = this.ElementPrompt;
            labelText.Text = vValue;
        }


        public string GetValue()
        {
            return labelText.Text;
        }

   }
}
