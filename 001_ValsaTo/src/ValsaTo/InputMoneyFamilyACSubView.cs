/*
 * Builds one payment row for a single subservice: a prompt, a tariff note, optional meter rows and
 * an amount entry labelled UAH. LoadCounters stores the raw meter data first. SetSubservices then
 * parses the subservice record, sets the prompt and tariff, and calls ShowCounterById for each
 * listed meter id to build InputCounterFamilySubView rows from that stored data. When a meter
 * reports a changed delta, CounterDeltaChangedCallback recomputes the amount from the tariff.
 * After input, GetValuePC, GetValueSubCN and GetValueTotal read the amount entry and the meter
 * rows back out, either as strings or as integer hundredths.
 */
using Plugin.Fingerprint;
using NordaLia;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaTo
{
    //мультовалютний рядок з параметрами лічильників
    public class InputMoneyFamilyACSubView : ContentView
    {
        /// <summary>
        /// SetSubservices resets this to UAH every time, and it only feeds lblCurrency.
        /// </summary>
        private string vCurrencyISO = "UAH";
        /// <summary>
        /// Subscriber id taken from the first field of the SetSubservices record and placed at the
        /// head of GetValuePC's output.
        /// </summary>
        private string vItemId = "";
        /// <summary>
        /// Raw meter data kept by LoadCounters: a container code, then ';', then six-field groups.
        /// ShowCounterById searches it, so it must be loaded before SetSubservices runs.
        /// </summary>
        private string vCountersValue = "";
        /// <summary>
        /// Unit price parsed from the tariff field. Zero means there is no tariff, which turns off
        /// automatic amount calculation in CounterDeltaChangedCallback.
        /// </summary>
        private double vTariffUah_PriceForUnit = 0;  //для сум у шкалі лічильника

        //стан об'єкту
        public bool vHasValidationError = false;
        /// <summary>
        /// Meter rows in display order. The collection is kept in step with
        /// slSubserviceCounters.Children and is read by validation, by the delta callback and by
        /// both output methods.
        /// </summary>
        public ObservableCollection<InputCounterFamilySubView> counterItemCollection = new ObservableCollection<InputCounterFamilySubView>();

        private Label lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label { Margin = 0 }, "HTS", 
              "CentralPanel_Text", "40");
        private Label lblInfo = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = 0 }, "HTS", 
              "CentralPanel_Text", "36");
        /// <summary>
        /// Holds the meter rows. It stays hidden until SetSubservices finds a meter count above
        /// zero.
        /// </summary>
        private StackLayout slSubserviceCounters = DalroNo.CreatorClass.CreatorStack(new StackLayout
            { Margin = new Thickness(10, 0, 10, 0), IsVisible = false, Padding = 0, Spacing = 5 },  null, "ListInto_Background");
        private StackLayout slMoneyText;
        private Entry entryMoneyText;
        private BoxView bxLine = DalroNo.CreatorClass.CreatorEntryLine(new BoxView());
        private Label lblCurrency = DalroNo.CreatorClass.CreatorLabel(new Label(), "HE,VTC", 
              "CentralPanel_Text", "55");

        public InputMoneyFamilyACSubView()
        {
            //заготовка
            entryMoneyText = DalroNo.CreatorClass.CreatorEntry(
                new ExtendedEntry { Text = "0" },
                "HFE,HTS", "Numeric", "70", "", null, this.InputSummaTextChanged);
            slMoneyText = DalroNo.CreatorClass.CreatorStack(
                new StackLayout { Spacing = 0, Padding = 0,
                    Children = { entryMoneyText, lblCurrency } }, "OH");

            Content = DalroNo.CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Padding = 0, Margin = new Thickness(10, 0, 0, 0),
                Children = {
                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "45", null, null, "*Service"),
                    lblElementPrompt,
                    lblInfo,
                    slSubserviceCounters,
                    DalroNo.CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "45",null,null,"*Amount"),
                    slMoneyText,
                    bxLine,
                    DalroNo.CreatorClass.CreatorLabel(new Label() { HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("20") }, "HTS",
                        "CentralPanel_Text", "15"),
                    new BoxView() { VerticalOptions=LayoutOptions.End, HorizontalOptions=LayoutOptions.FillAndExpand, HeightRequest=1, BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color")) }
                } },
                null, "ListInto_Background");      
            entryMoneyText.Text = "0";
            lblCurrency.Text = "UAH";
        }

        private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Every edit is normalised through StrToMoneyStr and written back only when the result
            // differs. Setting Text raises TextChanged again, so this comparison is what ends the
            // loop once the text is stable.
            string newValStr = DalroNo.CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (entry.Text != newValStr)
            {
                entry.Text = newValStr;
            }
        }


        //методи
        public bool HasValidationError()
        {
            // Any failing meter row makes the whole row invalid. With no meters, the row's own
            // flag from SetSubservices decides.
            for (int iI = 0; iI < counterItemCollection.Count; iI++)
            {
                if (counterItemCollection[iI].HasValidationError)
                {
                    return true;
                }
            }
            return vHasValidationError;
        }

        public void LoadCounters(string vValue)
        {
            // Only stores the data and clears the existing meter rows. Rows are built later by
            // ShowCounterById, so calling this after SetSubservices leaves the row without meters.
            vCountersValue = vValue;
            slSubserviceCounters.Children.Clear();
            counterItemCollection.Clear();

        }

        //показ рядка лічильника з конкретним ідентифікатором (якщо він є у отриманих даних)
        public void ShowCounterById(string vCounterId)
        {
            // An empty id, or data without a ';' after a non-empty prefix, adds nothing.
            if (vCounterId == null || vCounterId == "")
            {
                return;
            }
            if (vCountersValue == null || vCountersValue == "" || vCountersValue.IndexOf(";") <= 0)
            {
                return;
            }

            //вилучаємо код контейнера
            try
            {
                int i1 = int.Parse(vCountersValue.Substring(0, vCountersValue.IndexOf(";")));
            }
            catch { };
            // Everything after the first ';' is the meter data; the leading container code is
            // dropped.
            string sCountersData = vCountersValue.Substring(vCountersValue.IndexOf(";") + 1, vCountersValue.Length - vCountersValue.IndexOf(";") - 1);


            //ищем нужную группу и строим в нужном порядке

            string[] arr = sCountersData.Split(';');

            string sValue = "";
            int iM = 0;
            string sId = "";

            // Fields are collected six at a time, each followed by ';', and the first field of a
            // group is its id. For data "7;c1;a;b;c;d;e;c2;f;g;h;i;j" and id "c2", the second
            // group yields "c2;f;g;h;i;j;" for SetValue. Leftover fields short of six are ignored,
            // and every group whose id matches adds its own row.
            foreach (string iS in arr)
            {
                sValue += iS + ";";
                iM++;

                if (iM == 1)
                {
                    sId = iS;  //первый параметр - это !идентификатор.
                }
                if (iM > 5)
                {
                    if (sId == vCounterId)
                    {
                        var newCounter = new InputCounterFamilySubView();
                        // Copies the current prompt text, which is why SetSubservices sets the
                        // label before calling this method.
                        newCounter.ElementPrompt = lblElementPrompt.Text;
                        // Meter edits call back into this row so the amount can be recomputed.
                        newCounter.DeltaChangedCallback = new DeltaChangedCallbackFunc(CounterDeltaChangedCallback); //сповіщення про зміну дельти
                        counterItemCollection.Add(newCounter);

                        newCounter.SetValue(sValue);
                        slSubserviceCounters.Children.Add(newCounter);
                    }
                    sValue = "";
                    sId = "";
                    iM = 0;
                }
            }

        }

        //зворотний виклик зміни дельти, у якого можна дізнатися реальний стан без передачі параметрів
        public void CounterDeltaChangedCallback()
        {
            // Without a tariff, the amount is left as typed.
            if (vTariffUah_PriceForUnit == 0)
            {
                return;
            }
            long sumDelta = 0;
            foreach (InputCounterFamilySubView item in counterItemCollection)
            {
                sumDelta += item.GetDeltaInt();
            }
            long sumVal = 0;
            try
            {
                // The sum of meter deltas times the unit price, scaled by 100 and truncated to
                // integer hundredths. For example, tariff 1.50 with deltas 2 and 1 gives 100 × 1.5
                // × 3 = 450, shown as 4.50. A conversion overflow is caught and treated as zero.
                sumVal = System.Convert.ToInt64(System.Math.Truncate(100m * (decimal)vTariffUah_PriceForUnit * sumDelta));
            }
            catch { sumVal = 0; };

            // A zero or negative result leaves the amount entry unchanged.
            if(sumVal > 0)
            {
                entryMoneyText.Text = Cards.Utils.StrUtilsClass.MoneyIntToMoneyStr(sumVal);
            }
        }


        //ідентифікатор;назва;тариф;к-сть лічильників[;ідентифікатор лічильника1[;..]]
        public void SetSubservices(string vValue)
        {
            // Starts out invalid until the record proves to have the four fixed fields.
            vHasValidationError = true;
            if (vValue == null || vValue == "" || vValue.IndexOf(";") <= 0)
            {
                return;
            }
            string[] arr = vValue.Split(';');

            if (arr.Length < 4)
            {
                return;
            }


            vHasValidationError = false;
            vItemId = arr[0];
            string vElementName = arr[1];
            string vDeliveryTariff = arr[2];
            string vSubserviceCount = arr[3];

            lblElementPrompt.Text = vElementName.ToUpperInvariant();


            vCurrencyISO = "UAH";
            lblCurrency.Text = vCurrencyISO;

            string sSubserviceInfo = "";
            vTariffUah_PriceForUnit = 0;
            // An empty, "*" or "0.00" tariff leaves the price at zero, so only the amount is shown
            // and lblInfo reads "()".
            if (vDeliveryTariff != null && vDeliveryTariff != "" && vDeliveryTariff != "*" && vDeliveryTariff != "0.00") //если тариф не определен, то выводим только сумму
            {
                sSubserviceInfo = Cards.LocalesClass.GetMessage("tariff") + " " + vDeliveryTariff;
                vTariffUah_PriceForUnit = Cards.Utils.StrUtilsClass.StrDotToNumber(vDeliveryTariff);
            }

            lblInfo.Text = "(" + sSubserviceInfo + ")";


            // Resets the amount to zero with two decimals before the meters are rebuilt.
            string s1 = string.Format("{0:###,###,###,###,##0.00}", 0);
            entryMoneyText.Text = s1;


            //приаттачим введеные лічильники
            slSubserviceCounters.Children.Clear();
            // The view list and the collection are cleared together so they stay in step.
            counterItemCollection.Clear();

            //параметры лічильників
            long iCount = Cards.Utils.StrUtilsClass.StrToInt(vSubserviceCount);
            // Meter ids follow the four fixed fields. For "12;Water;25.50;2;c1;c2", the loop looks
            // up "c1" and "c2" in the data stored by LoadCounters.
            for (int iP = 0; iP < iCount; iP++)
            {
                string vId = arr[4 + iP];
                ShowCounterById(vId);
            }

            // The meter area is shown whenever the count field is positive, even if no matching
            // group was found.
            slSubserviceCounters.IsVisible = (iCount > 0);
        }

        //витягнутий після закінчення вводу стан об єкту абсолютно для даних, лічильники у вигляді окремих об'єктів viewItem
        //повертає порожній рядок, якщо сума порожня
        public string GetValueSubCN()
        {
            // Meter data is returned only when a positive amount was entered. Otherwise the result
            // is empty, and it is also empty when there are no meters.
            if (DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text) <= 0) //сумма не заполнена - возвращаем пустые данные
            {
                return "";
            }
            string sValue = ""; 
            for (int iI = 0; iI < counterItemCollection.Count; iI++)
            {
                if (sValue != "")
                {
                    sValue += ";";
                }
                // Each meter row's own GetValue string, joined with ';'.
                sValue += counterItemCollection[iI].GetValue();
            }

            return sValue;
        }
        public long GetCountSubCN()
        {
            return counterItemCollection.Count;
        }

        //повертає "ідентифікатор абонента;сума(в копiйках);к-сть лічильників[;ідентифікатор лічильника1[;..]]" або порожній рядок
        public string GetValuePC()
        {
            // The amount is read as integer hundredths; zero or less yields an empty result.
            long amountTotalInt = DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
            if (amountTotalInt <= 0)
            {
                return "";
            }

            // Each id is prefixed with ';', so the list attaches directly after the count. For id
            // "12", amount 150.00 and meters c1 and c2, the result is "12;15000;2;c1;c2".
            string sCounters = "";
            for (int iI = 0; iI < counterItemCollection.Count; iI++)
            {
                sCounters = sCounters + ";" + counterItemCollection[iI].GetCounterId();
            }

            //формуємо фінальні дані
            return vItemId + ";" + amountTotalInt.ToString() + ";" + counterItemCollection.Count.ToString() + sCounters;
        }
        public long GetValueTotal()
        {
            // Same integer hundredths as GetValuePC, but with no check for a positive amount.
            return DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
        }

    }
}
