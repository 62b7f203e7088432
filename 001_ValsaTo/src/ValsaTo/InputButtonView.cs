/*
 * A button view for a payment entry page. A tap on the button, or on the label laid over it, asks
 * EntryPage to go to a step number. The step comes from ElementStyle and is parsed by
 * SetParamValue, which SetValue calls after storing the value and showing ElementPrompt, so
 * SetValue must run before a tap uses the parsed step. GetValue returns the stored value
 * unchanged.
 */
using DalroNo;
using System;
using Xamarin.Forms;

namespace ValsaTo
{
    public class InputButtonView : ContentView
    {
        /// <summary>
        /// Page that receives the step on a tap; while it is null, taps do nothing.
        /// </summary>
        public Cards.Payments.PaymentEntryPage EntryPage = null;

        //----- внешние параметры ----
        public string ElementName = "";
        /// <summary>
        /// Text shown on the label once SetValue runs.
        /// </summary>
        public string ElementPrompt = "";
        /// <summary>
        /// Space-separated name=value tokens. Only "step" is read; other names are ignored.
        /// </summary>
        public string ElementStyle = "";
        // Parameters from Element
        public string[] vOutRow = null;// данные КАЖДОГО варианта

        //-------- внутренние параметры -----
        private string vInputValue = "";
        //
        public bool isActive = false;
        //
        private Label lblElementPrompt;
        private Button butElementPrompt;

        private Grid grMain;

        //
        // Constructor
        //
        public InputButtonView()
        {
            //
            // **** построим форму
            //
            grMain = CreatorClass.CreatorGrid(
                                            new Grid
                                            {
                                                RowSpacing = 0, ColumnSpacing = 0,
                                                Margin = new Thickness(0, 0, 0, 10)
                                            },
                                            "ListInto_Background", "Auto,Auto",
                                            "15*,70*,15*",
                                            null, null, false);
            //
            lblElementPrompt = CreatorClass.CreatorLabel(
                                                    new Label { Margin = 5 },
                                                    "VFE,HFE,HTC,VTC,FI,LN",
                                                    "CentralPanel_Text",
                                                    "48", null, null, null,
                                                    null, new EventHandler(OnButtonClicked),
                                                    null);
            //
            butElementPrompt = new Button { HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            HeightRequest = PrgConstants.GetRealHeightLayoutSize("134"),
                                            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ButtonActiveAction_Background"))
            };
            // The button and the label (passed OnButtonClicked when created) share one handler,
            // and the label sits over the button in the same cell, so a tap on either one runs it.
            butElementPrompt.Clicked += OnButtonClicked;
            //
            grMain.Children.Add(butElementPrompt, 1, 1);
            grMain.Children.Add(lblElementPrompt, 1, 1);
            //
            //---------
            var mainStack = CreatorClass.CreatorStack(
                                new StackLayout { Padding = 0, Spacing = 0, Children = { grMain } },
                                "HF,VF",
                                "ListInto_Background",
                                null,null);
            Content = mainStack;
        }
        //
        //   ПОДГОТОВИТЬ данные при ОТРИСОВКЕ
        //
        int vParamStep = 0; // шаг для смещения страницы
        //
        // Установка внутренних параметров на основании значения стиля
        public void SetParamValue()
        {
            // Reset first, so a style without a step token gives step 0.
            vParamStep = 0;
            //
            // ** помещаем данные в вид
            string[] outputrows = ElementStyle.Split(' ');
            // For "step=3", s2 is "step" and s3 is "3", so vParamStep becomes 3. Tokens with no
            // '=' or with nothing after it, such as "step=", are skipped.
            foreach (string r in outputrows)
            {
                if (r != null && r != "" && r.IndexOf("=") >= 0 && r.IndexOf("=") < r.Length - 1)
                {
                    string s2 = r.Substring(0, r.IndexOf("="));
                    string s3 = r.Substring(r.IndexOf("=") + 1, r.Length - r.IndexOf("=") - 1);
                    //
                    // шаг для смещения страницы
                    if (s2 == "step")
                    {
                        // int.Parse throws on a non-numeric value such as "step=x". Negative
                        // values are raised to 0, so "step=-2" gives 0.
                        vParamStep = int.Parse(s3);
                        if (vParamStep < 0) { vParamStep = 0; }
                    }
                }
            }//
             //
        }
        //
        // внешний модуль для предварительной установки параметров
        public void SetValue(string vValue)
        {
            // Stores the value that GetValue returns. It is not shown anywhere; the label shows
            // ElementPrompt.
            vInputValue = vValue;
            //--- Установка всех параметров
            lblElementPrompt.Text = ElementPrompt;
            SetParamValue();
        }//---------------
        //
        // Обработка внешних событий ввода
        public void OnButtonClicked(object sender, EventArgs e)
        {
            // Guard against a second tap while the step change is still running.
            if (isActive == true) { return; }
            isActive = true;
            //------ обработка внешнего контрола смены данных ----
            if (EntryPage != null) { EntryPage.DoOnPaymentGoto(vParamStep); } //--- выполняем переход
            //
            isActive = false;
        }
        //
        // вернуть текстовое значение
        public string GetValue()
        {
            // Returns exactly what the last SetValue call stored, or "" before any call.
            return vInputValue;
        }
    }
}
