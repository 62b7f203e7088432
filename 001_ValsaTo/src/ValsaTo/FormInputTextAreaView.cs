/*
 * A text field that looks multi-line but in practice holds a single line. It is an Editor framed
 * by two 2-unit-wide bars in a three-column grid, under a prompt with a required star. SetValue
 * fills the prompt, star, placeholder and text from the public fields and the given value, and
 * GetValue returns the editor's text. Every edit passes through EntryTextChanged, which strips
 * line breaks and drops focus when one was typed; the editor's Completed event also drops focus.
 */
using System;
using Xamarin.Forms;

using DalroNo;

namespace ValsaTo
{
    public class FormInputTextAreaView: ContentView
    {
        public string ElementName;
        public string ElementPrompt;
        public string ElementPlaceholder;
        public string IsRequired;

        Label lblReq;
        Label lblElementPrompt;

        public Grid StGrMain;
        BoxView bV;
        Editor entryArea;
        BoxView bVe;



        public FormInputTextAreaView()
        {
            this.ElementName = "";
            this.ElementPrompt = "";
            this.ElementPlaceholder = "";
            this.IsRequired = "0";

            lblReq = CreatorClass.CreatorLabel(new Label { Margin = 0, Text = "*" }, "HS,VC,VTC,HTS,FB", "CentralPanel_IconActive", "80", null, null, null, null, null);
            lblElementPrompt = CreatorClass.CreatorLabel(new Label { Margin = 0 }, "HFE,VC,VTC,HTS,FB", "CentralPanel_TextAdd", "42", null, null, null, null, null);
            
            // The columns 2, 100* and 2 hold the left bar, the editor and the right bar added
            // below.
            StGrMain = CreatorClass.CreatorGrid(new Grid { HorizontalOptions = LayoutOptions.FillAndExpand }, "AllSpace_Background", "100*", "2,100*,2", null, null, false);
           
            bV = new BoxView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.Start, WidthRequest = 2, Color = Color.FromHex(PrgConstants.GetMessageSelect("InputPlaceholder_Color")) };
            entryArea = new Editor { BackgroundColor = Color.Transparent, TextColor = Color.FromHex(PrgConstants.GetMessageSelect("InputText_Color")), FontSize = PrgConstants.GetRealHeightSize("50"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Keyboard = Keyboard.Text };
            bVe = new BoxView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.End, WidthRequest = 2, Color = Color.FromHex(PrgConstants.GetMessageSelect("InputPlaceholder_Color")) };

            entryArea.TextChanged += EntryTextChanged;
            entryArea.Completed += OnEntryExit;

            StGrMain.Children.Add(bV, 0, 0);
            StGrMain.Children.Add(entryArea, 1, 0);
            StGrMain.Children.Add(bVe, 2, 0);

            Content = CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Padding = 0, Children = { CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Padding = 0, Children = { lblReq, lblElementPrompt }}, "OH,HFE"), 
                                                                CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Margin = 0, Padding = 0, HeightRequest = PrgConstants.GetRealHeightLayoutSize("300"), Children = { StGrMain } }, "OH"), CreatorClass.CreatorEntryLine(new BoxView(), null, 0 )}}, null, "CentralPanel_Background");
        }

        public void SetValue(string vValue)
        {
            lblElementPrompt.Text = this.ElementPrompt;
            if (this.IsRequired == "0") { lblReq.IsVisible = false; }
            entryArea.Placeholder = this.ElementPlaceholder;
            entryArea.Text = vValue;
        }


        public string GetValue()
        {
            return entryArea.Text;
        }

  
        private void EntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var newtext = e.NewTextValue;
            // cha records whether the incoming text held a newline. The check has to happen before
            // the breaks are stripped, or the newline would no longer be there to find.
            var cha = 0;

            if (newtext == null) { return; }

            if (newtext.IndexOf("\n") >= 0) 
            {
                cha = 1;
            }

            // Example: pressing Enter after "ab" gives "ab\n", which becomes "ab" with cha set to
            // 1. The editor keeps "ab" and loses focus, and a pasted "x\r\ny" becomes "xy".
            // Writing Text back can raise TextChanged again, but that pass sees no newline, so it
            // neither unfocuses nor alters the text.
            newtext = newtext.Replace("\n", "").Replace("\r", "");
            entryArea.Text = newtext;

            if (cha == 1)
            {
                // Errors from Unfocus are swallowed, so a failure there cannot undo the text
                // update already made.
                try { entryArea.Unfocus(); }
                catch { }
            }
        }


        public async void OnEntryExit(object sender, System.EventArgs e)
        {
            // Completed ends editing the same way a typed newline does: focus is dropped and the
            // text is kept.
            try { entryArea.Unfocus(); }
            catch { }
            await System.Threading.Tasks.Task.Delay(800);
        }
    }
}
