/*
 * A drop-down form field that shows display names but stores and returns ids. FillData rebuilds
 * two lists in step: the picker's item texts, and inputCheckCollection holding each id. A picker
 * index therefore points at the same entry in both lists. SetValue selects by id and GetValue maps
 * the selected index back to an id. FillData has to run before SetValue; otherwise the search
 * finds nothing and the picker is left unselected.
 */
using Xamarin.Forms;
using Newtonsoft.Json.Linq;

using DalroNo;

namespace ValsaTo
{
    public class FormInputSelectView: ContentView
    {
        public string ElementName;
        public string ElementPrompt;
        public string IsRequired;

        /// <summary>
        /// Parallel to entryPicker.Items: entry i carries the id for the i-th display text.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ImagePhotoItemClass> inputCheckCollection;

        Label lblReq;
        Label lblElementPrompt;
        Picker entryPicker;


        public FormInputSelectView()
        {
            this.ElementName = "";
            this.ElementPrompt = "";
            this.IsRequired = "0";
            inputCheckCollection = new System.Collections.ObjectModel.ObservableCollection<ImagePhotoItemClass>();

            lblReq = CreatorClass.CreatorLabel(new Label { Margin = 0, Text = "*" }, "HS,VC,VTC,HTS,FB", "CentralPanel_IconActive", "80", null, null, null, null, null);
            lblElementPrompt = CreatorClass.CreatorLabel(new Label { Margin = 0 }, "HFE,VC,VTC,HTS,FB", "CentralPanel_TextAdd", "42", null, null, null, null, null);

            entryPicker = new Picker {HorizontalOptions = LayoutOptions.FillAndExpand };

            Content = CreatorClass.CreatorStack(new StackLayout {Spacing =0, Padding = 0, Children = {CreatorClass.CreatorStack(new StackLayout {Spacing =0, Padding = 0, Children = {lblReq, lblElementPrompt}}, "OH,HFE"),
                                                                CreatorClass.CreatorStack(new StackLayout {Spacing =0, Padding = 0, Margin = new Thickness(0, 10, 0, 0), Children = {entryPicker}}, "OH") }}, null, "CentralPanel_Background");

        }


        public void LoadPickerValue(string vValue)
        {
            
        }


        public void SetValue(string vValue)
        {
            lblElementPrompt.Text = this.ElementPrompt;
            
            var selectedIdx = false;
            if (this.IsRequired == "0") { lblReq.IsVisible = false; }
            // The loop does not stop at a match, so if two entries share an id, the later index is
            // the one selected.
            for(var i = 0; i < inputCheckCollection.Count; i++)
            {
                if (inputCheckCollection[i].imageid == vValue) 
                {
                    entryPicker.SelectedIndex =  i;
                    selectedIdx = true;
                }
            }
            if (!selectedIdx)
            {
                entryPicker.SelectedIndex = -1;
            }
           
        }


        /// <summary>
        /// Each variant is read for its "id" and "display" properties. Clearing both lists first
        /// keeps them the same length and in the same order.
        /// </summary>
        public void FillData(JArray variants)
        {
             inputCheckCollection.Clear();
            entryPicker.Items.Clear();
            int curptr = 0;
            foreach (JToken vitem in variants)
            {
                var ccimage = new ImagePhotoItemClass();
                ccimage._currnumber = curptr;
                ccimage.imageid = (string)vitem["id"];
                ccimage.nameheader = (string)vitem["display"];

                entryPicker.Items.Add((string)vitem["display"]);
                
                inputCheckCollection.Add(ccimage);

                curptr = curptr + 1;
            }                                       
            // A fresh fill starts with nothing selected, so GetValue returns "" until SetValue or
            // the user picks an entry.
            entryPicker.SelectedIndex = -1;
        }



        public string GetValue()
        {
            if (entryPicker.SelectedIndex >= 0)
            {
                // Example: for variants with ids "a" and "b", picking the second row gives index
                // 1, so "b" is returned.
                return inputCheckCollection[entryPicker.SelectedIndex].imageid;
            }
            else
            {
                return "";
            }
        }


    }
}
