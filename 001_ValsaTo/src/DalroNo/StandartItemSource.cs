/*
 * Builds one framed list card that shows a payment source, such as a number, balance, currency and
 * name, with a header above it. The sType string chooses which labels are bound, which header
 * controls show, and whether the body is a picture-backed grid or plain stacks. Every created view
 * is handed back through out parameters, so the caller can wire or restyle it later. The
 * constructor keeps the two header layouts, and SetStyleSource later switches between them: the
 * normal "select" header or the "selected" header.
 */
using System;
using Xamarin.Forms;

namespace DalroNo
{
    public class StandartItemSource : StackLayout
    {
        /// <summary>
        /// Both fields are set at the end of the constructor and are read only by SetStyleSource,
        /// which toggles their visibility.
        /// </summary>
        StackLayout inHeader;
        StackLayout inHeaderSelected;

        /// <summary>
        /// Each out parameter is assigned on every sType path, so callers always receive a view,
        /// though some may be hidden placeholders. evSelect is attached to most header labels and
        /// to the body, so tapping almost anywhere on the card raises the same handler. evClose
        /// goes only to the close icon. sColor, when given, replaces the default background style
        /// key of the outer frame.
        /// </summary>
        public StandartItemSource(string sType, out Label sHeaderSourceType, out Label sHeaderSelectNow, out Label sHeaderIcon, out Label  sHeaderIconClose, out StackLayout sHeader, out StackLayout sHeaderSelectted, out Label sIcon, out Label sNumber, out Label sRest, out Label sCurrency, out Label sName, out StackLayout sBody, EventHandler evSelect = null, EventHandler evClose = null, string cbPropIcon = null, string cbPropNumber = null, string cbPropRest = null, string cbPropCurrency = null, string cbPropName = null, string sColor = null)
        {
            string sbackground = "List_Background";

            Label lblNumberH = new Label() { Margin = new Thickness(5,0,0,0) };
            // Only the "SourceNoName" branch below keeps this label. It carries no text key and no
            // tap handler. Every other branch replaces it with a label that is tied to evSelect.
            Label lblNumberSelectedH = CreatorClass.CreatorLabel(lblNumberH, "HS,VTC", "CentralPanel_Text", "60", null, null, null, null, null, null);

            if (sColor != null)
            {
                sbackground = sColor;
            }

            Padding = new Thickness(5, 0, 5, 0);
            Margin = new Thickness(0);
            Spacing = 0;

            string sIconName = null;
            string sNumberName = null;
            string sRestName = null;
            string sCurrencyName = null;
            string sNameName = null;
            string sPicName = null;
            string styleforecolor = "CentralPanel_Text";

            // The binding path names are set only for these seven types. For any other type they
            // stay null, so the number, rest, currency and name labels are created without a path.
            // "SourceBindImage" below gets the icon path only.
            if (sType == "SourceBind" || sType == "SourceFilterBind" || sType == "SourceFilterSend"|| sType == "SourceFilterSendNoHeader" || sType == "SourceFilterRec" || sType == "SourceFilterRecImage" || sType == "SourceFilterSendImage")
            {
                sIconName = "imagelabel";
                sNumberName = "numbersource";
                sRestName = "reststr";
                sCurrencyName = "currencyiso";
                sNameName = "namesource";    
                // The two picture-backed variants draw text over an image, so they use the card
                // text style and also bind the picture source.
                if (sType == "SourceFilterRecImage" || sType == "SourceFilterSendImage")
                {
                    styleforecolor = "CardPanel_Text";
                    sPicName = "pictureimage";
                }
            }

            if (sType == "SourceBindImage")
            {
                sIconName = "imagelabel";
            }

            // The close icon exists only for the two filter types. Other types get an invisible
            // empty label instead, so the out parameter is still assigned and the header keeps the
            // same four children.
            if (sType == "SourceFilter" || sType == "SourceFilterBind")
            {
                Label lblHeaderIconClose = new Label() { Text= "\uF057", Margin= new Thickness(2,0,0,0), Padding = 0 };
                sHeaderIconClose = CreatorClass.CreatorLabel(lblHeaderIconClose, "HE,HTE,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", null, null, null, evClose, null);
            }
            else
            {
                Label lblHeaderIconClose = new Label() { IsVisible = false };
                sHeaderIconClose = lblHeaderIconClose;
            }

            // The header caption differs by type. "SourceNoName" uses list styling with no tap
            // handler. The receiver types pass "TransferCurrencyReceiver" and all remaining types
            // pass "TransferCurrencySender"; these are also given to the selected-header number
            // label.
            if (sType == "SourceNoName")
            {
                Label lblTypeNameBank = new Label() { Margin = 0, Padding = 0 };
                sHeaderSourceType = CreatorClass.CreatorLabel(lblTypeNameBank, "HS,VTC,FB", "ListInto_Text", "60", null, null, null, null, null, null);
            }
            else if (sType == "SourceFilterRec" || sType == "SourceFilterRecImage")
            {
                Label lblTypeNameBank2 = new Label() { Margin = new Thickness(5, 0, 0, 0) };
                sHeaderSourceType = CreatorClass.CreatorLabel(lblTypeNameBank2, "HS,VTC", "CentralPanel_Text", "60", null, null, "TransferCurrencyReceiver", null, evSelect, null);
                Label lblNumberH2 = new Label() { Margin = new Thickness(5, 0, 0, 0) };
                lblNumberSelectedH = CreatorClass.CreatorLabel(lblNumberH2, "HS,VTC", "CentralPanel_Text", "60", null, null, "TransferCurrencyReceiver", null, evSelect, null);
            }
            else
            {
                Label lblTypeNameBank = new Label() { Margin = new Thickness(2,0,0,0) , Padding = 0 };
                sHeaderSourceType = CreatorClass.CreatorLabel(lblTypeNameBank, "HS,VTC", "CentralPanel_Text", "60", null, null, "TransferCurrencySender", null, evSelect, null);
                Label lblNumberH2 = new Label() { Margin = new Thickness(5, 0, 0, 0) };
                lblNumberSelectedH = CreatorClass.CreatorLabel(lblNumberH2, "HS,VTC", "CentralPanel_Text", "60", null, null, "TransferCurrencySender", null, evSelect, null);
            }

            // The image is created for every type but is bound, and placed in the layout, only in
            // the two picture-backed branches.
            Image sHeaderPictureImage = new Image() { Aspect = Aspect.AspectFit, IsOpaque = true, HorizontalOptions = LayoutOptions.FillAndExpand  };

            if (sType == "SourceFilterRecImage" || sType == "SourceFilterSendImage")
            {
                sHeaderPictureImage.SetBinding(Image.SourceProperty, sPicName);
            }

            Label lblHeaderSelectNow = new Label(){ Margin = new Thickness(10, 0, 0, 0), Padding = 0, Text="  "};
            sHeaderSelectNow = CreatorClass.CreatorLabel(lblHeaderSelectNow, "VTC,FB", "CentralPanel_Text", "60", null, null, null, null, evSelect, null);
            Label lblHeaderIcon = new Label() {Text = "\uF054",Margin = new Thickness(15,0,0,0)};
            sHeaderIcon = CreatorClass.CreatorLabel(lblHeaderIcon, "VC,HTS,VTC", "CentralPanel_Text", "70", "FA.Light.LabelStyle", null, null, null, evSelect, null);
            StackLayout sHeaderStack = new StackLayout() { Margin = new Thickness(0, 5, 0, 5), Padding = 0, Spacing = 2 };

            // Header children go left to right in this order: close icon, type caption, select-now
            // label, chevron icon.
            sHeaderStack.Children.Add(sHeaderIconClose);
            sHeaderStack.Children.Add(sHeaderSourceType);
            sHeaderStack.Children.Add(sHeaderSelectNow);
            sHeaderStack.Children.Add(sHeaderIcon);
            sHeader = CreatorClass.CreatorStack(sHeaderStack, "HS,OH");

            // The selected header starts hidden; SetStyleSource("selected") is what reveals it and
            // hides the normal header.
            StackLayout sHeaderStackS = new StackLayout() { Margin = 0, Spacing = 0,  Padding = 0 , IsVisible = false};
            sHeaderStackS.Children.Add(lblNumberSelectedH);
            sHeaderStackS.Children.Add(CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HFE,HTC,VTC,FB", "CentralPanel_Text", "60", null, null, "SelectItemSourceSelected", null, null, null));
            sHeaderSelectted = CreatorClass.CreatorStack(sHeaderStackS, "HS,OH");

            Label lblIcon = new Label();  
            sIcon = CreatorClass.CreatorLabel(lblIcon, "HTS,VTC", styleforecolor, "80", "FA.Light.LabelStyle", sIconName, null, null, null, null);

            // Picture-backed variants centre the header, hide the select-now label and use tighter
            // zero margins, because their labels sit inside grid cells rather than stacks.
            if (sType == "SourceFilterRecImage" || sType == "SourceFilterSendImage")
            {
                sHeader.HorizontalOptions = LayoutOptions.Center;
                sHeaderSelectNow.IsVisible = false;

                Label lblNumberB = new Label() { Margin =0 };
                sNumber = CreatorClass.CreatorLabel(lblNumberB, "HS,VTC,LBW", styleforecolor, "60", null, sNumberName, null, null, null, null);

                Label lblRestB = new Label() { Margin = 0 };
                sRest = CreatorClass.CreatorLabel(lblRestB, "HS,HTS,VTC,FB,LBN", styleforecolor, "60", null, sRestName, null, null, null, null);

                // In both layout branches, the balance label's visibility follows the bound
                // "financyaldata_isvisible" value, independently of the text binding.
                sRest.SetBinding(IsVisibleProperty, "financyaldata_isvisible");

                Label lblCurrencyB = new Label() { Margin = 0 };
                sCurrency = CreatorClass.CreatorLabel(lblCurrencyB, "HE,HTE,VTC,FB", styleforecolor, "60", null, sCurrencyName, null, null, null, null);

                Label lblNameB = new Label() { Margin = 0 };
                sName = CreatorClass.CreatorLabel(lblNameB, "HFE,HTS,VTC,LBT", styleforecolor, "50", null, sNameName, null, null, null, null);

            }
            else
            {
                Label lblNumberA = new Label() { Margin = new Thickness(5, 0, 0, 0) };
                sNumber = CreatorClass.CreatorLabel(lblNumberA, "HC,VTC,LBW", styleforecolor, "60", null, sNumberName, null, null, null, null);

                Label lblRestA = new Label() { Margin = new Thickness(5, 0, 0, 0) };
                sRest = CreatorClass.CreatorLabel(lblRestA, "HEE,HTE,VTC,FB,LBN", styleforecolor, "60", null, sRestName, null, null, null, null);

                sRest.SetBinding(IsVisibleProperty, "financyaldata_isvisible");

                Label lblCurrencyA = new Label() { Margin = new Thickness(5, 0, 5, 0) };                
                sCurrency = CreatorClass.CreatorLabel(lblCurrencyA, "HE,HTE,VC,VTC,FB", styleforecolor, "60", null, sCurrencyName, null, null, null, null);

                Label lblNameA = new Label() { Margin = new Thickness(5, 0, 20, 0) };               
                sName = CreatorClass.CreatorLabel(lblNameA, "HFE,HTS,VTC,LBT", styleforecolor, "60", null, sNameName, null, null, null, null);
            }

            if (sType == "SourceFilterRecImage" || sType == "SourceFilterSendImage")
            {
                // The five-entry and three-entry weight lists match the 5-row and 3-column span
                // given to the picture. The image therefore fills the whole grid as a backdrop,
                // and the labels are layered on top of it in column 1. Width and height are scaled
                // through PrgConstants from the design values 700 and 500.
                Grid sBodyGrid = CreatorClass.CreatorGrid(new Grid() { Margin = 0, Padding = 0 },null, "20*,20*,20*,25*,15*", "10*,70*,20*", evSelect, "HS", false);
                sBodyGrid.WidthRequest = PrgConstants.GetRealWidthSize("700");
                sBodyGrid.HeightRequest = PrgConstants.GetRealHeightLayoutSize("500");
                sBodyGrid.HorizontalOptions = LayoutOptions.Center;

                sBodyGrid.Children.Add(sHeaderPictureImage, 0, 0);
                Grid.SetRowSpan(sHeaderPictureImage, 5);
                Grid.SetColumnSpan(sHeaderPictureImage, 3);

                sBodyGrid.Children.Add(sNumber, 1, 1);
                sBodyGrid.Children.Add(sRest, 1, 2);
                // Rest and currency are placed in the same cell (1,2).
                sBodyGrid.Children.Add(sCurrency, 1, 2);
                sBodyGrid.Children.Add(sName, 1, 3);
                // The name starts in column 1 and spans two columns, so it can use the right-hand
                // 20* column as well.
                Grid.SetColumnSpan(sName, 2);

                StackLayout sGridImageStack = new StackLayout() { Margin = 0, Padding = 0,Spacing = 0,};

                sGridImageStack.Children.Add(sBodyGrid);
                sGridImageStack.Children.Add(CreatorClass.CreatorStack(new StackLayout() { HeightRequest = 5}, "HS"));

                sBody = CreatorClass.CreatorStack(sGridImageStack, "HFE", null, evSelect);
            }
            else
            {
                // In the non-picture layout, number, rest and currency share one row stack, the
                // name sits on a second row, and a 10-unit spacer ends the body.
                StackLayout sBodyStausStack = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };
                StackLayout sBodyStausStack2 = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };
                sBodyStausStack2.Children.Add(sNumber);
                sBodyStausStack2.Children.Add(sRest);
                sBodyStausStack2.Children.Add(sCurrency);
                sBodyStausStack.Children.Add(CreatorClass.CreatorStack(sBodyStausStack2,"OH"));

                StackLayout sBodyStausStack3 = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };
                sBodyStausStack3.Children.Add(sName);
                sBodyStausStack.Children.Add(CreatorClass.CreatorStack(sBodyStausStack3));

                sBodyStausStack.Children.Add(new StackLayout() { HeightRequest = 10 });

                sBody = CreatorClass.CreatorStack(sBodyStausStack, "HFE", null, evSelect);

            }

            // The filter types start collapsed, showing only the header with its close icon. The
            // caller is left to reveal the body.
            if (sType == "SourceFilter" || sType == "SourceFilterBind")
            {
                sBody.IsVisible = false;
            }
            // For "SourceFilterSendNoHeader", only the body and the hidden selected header remain
            // in the card.
            if (sType == "SourceFilterSendNoHeader")
            {
                sHeader.IsVisible = false;
            }

            // Vertical order is header, selected header, then body, all wrapped in one styled
            // frame that uses the chosen background key.
            StackLayout sMainStack = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };
            sMainStack.Children.Add(sHeader);
            sMainStack.Children.Add(sHeaderSelectted);
            sMainStack.Children.Add(sBody);

            StackLayout sBankStack = CreatorClass.CreatorMaterialStack(sMainStack, sbackground);

            Children.Add(sBankStack);

            inHeader = sHeader;
            inHeaderSelected = sHeaderSelectted;

        }

        /// <summary>
        /// Only the two header layouts change; the body's visibility is never touched here. Any
        /// value other than "select" or "selected" leaves the current state as it is.
        /// </summary>
        public void SetStyleSource(string slStyle)
        {
            switch (slStyle)
            {
                case "select":
                    inHeaderSelected.IsVisible = false;
                    inHeader.IsVisible = true;
                    break;
                case "selected":
                    inHeader.IsVisible = false;
                    inHeaderSelected.IsVisible = true;
                    break;
                default:
                    break;
            }
        }

    }

}
