/*
 * A two-state check box form field that keeps its state as the string "0" or "1" in ElementValue.
 * The caller sets ElementPrompt and IsRequired, then calls SetValue to fill the prompt, the
 * required star and the tick. Tapping either glyph runs OnCheckClicked, which flips ElementValue
 * and redraws the tick through SetCheck. GetValue hands back the stored string.
 */
using System;
using Xamarin.Forms;

using DalroNo;

namespace ValsaTo
{
    public class FormInputCheckView: ContentView
    {
        /// <summary>
        /// Re-entry guard for OnCheckClicked: a tap that arrives while a toggle is still running is
        /// dropped.
        /// </summary>
        public Boolean isActive;

        public string ElementName;
        public string ElementPrompt;
        public string IsRequired;
        public string ElementValue;

        Label lblReq;
        Label lblElementPrompt;

        Label imgYes;
        Label imgNo;

        public Grid StGrMain;
        public Grid StGrCheck;


        public FormInputCheckView()
        {
            this.ElementName = "";
            this.ElementPrompt = "";
            this.IsRequired = "0";
            this.ElementValue = "0";

            lblReq = CreatorClass.CreatorLabel(new Label { Margin = 0, Text = "*" }, "HS,VC,VTC,HTS,FB", "CentralPanel_IconActive", "80", null, null, null, null, null);
            lblElementPrompt = CreatorClass.CreatorLabel(new Label { Margin = 0, Text = "*" }, "HFE,VFE,VTS,HTS,FB", "CentralPanel_TextAdd", "42", null, null, null, null, null);

            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "*", "5*,85*,10*", null, null, false);
            StGrCheck = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "40", "40", null, null, false);

            imgYes = CreatorClass.CreatorLabel(new Label{Text="\uF0C8"}, "VFE,HFE,VTC,HTC", "CentralPanel_IconActive", "50", "FA.Solid.LabelStyle", null, null, null, OnCheckClicked);
            imgNo = CreatorClass.CreatorLabel(new Label{Text="\uF0C8"}, "VFE,HFE,VTC,HTC", "CentralPanel_Icon", "80", "FA.Light.LabelStyle", null, null, null, OnCheckClicked);

            StGrMain.Children.Add(CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Children = { lblReq, lblElementPrompt } }, "OH,HFE"), 1, 0);
            // Both glyphs share cell 0,0. imgYes is added last, so it sits on top of imgNo.
            // SetCheck only hides or shows imgYes, so imgNo stays visible underneath.
            StGrCheck.Children.Add(imgNo, 0, 0);
            StGrCheck.Children.Add(imgYes, 0, 0);
            StGrMain.Children.Add(CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Children = { StGrCheck }, Padding = 0, Margin = 0 }, "HFE"), 2, 0);

            Content = CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Padding = 0, HeightRequest = PrgConstants.GetRealHeightLayoutSize("250"), Children = { StGrMain } }, null, "ListInto_Background");

            SetCheck("0");
        }

        public void OnCheckClicked(object sender, System.EventArgs e)
        {
            if (isActive) { return; }
            isActive = true;
            // Only "0" turns into "1"; any other value becomes "0". So after SetValue("yes"), a
            // single tap yields "0".
            if (ElementValue == "0") { ElementValue = "1"; } else { ElementValue = "0"; }
            SetCheck(ElementValue);

            isActive = false;
        }

        public void SetCheck(string vValue)
        {
            // Any value other than "0", including "1" or an unexpected string, shows the tick.
            if (vValue == "0")
            {
                imgYes.IsVisible = false;
            }
            else
            {
                imgYes.IsVisible = true;
            }
        }



        public void SetValue(string vValue)
        {
            lblElementPrompt.Text = this.ElementPrompt;
            // The star is hidden only when IsRequired is exactly "0"; values such as "1" or ""
            // leave it shown.
            if (this.IsRequired == "0") { lblReq.IsVisible = false; }
            SetCheck(vValue);
            // The stored value is written after the tick is drawn, so the next tap toggles from
            // the value passed here.
            ElementValue = vValue;
        }


        public string GetValue()
        {
            return ElementValue;
         }

  }
}
