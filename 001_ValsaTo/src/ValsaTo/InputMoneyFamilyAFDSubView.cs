/*
 * Shows one subscriber's charges and either takes or displays the amount to pay for them. SetValue
 * parses a six-field record (id, name, billed, debt, subsidy and pay mode), writes a summary into
 * lblInfo and computes a default amount. Depending on the pay mode, it then lets the user edit
 * that amount or shows it read-only. The amount always lives in entryMoneyText, even when that
 * entry is hidden, so GetValueTotal and GetValuePFD read it in both modes. GetValuePFD then splits
 * the amount over debt, billed and a remainder.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaTo
{
    //мультовалютний рядок з paysum, debt, pointpaymode
    public class InputMoneyFamilyAFDSubView : ContentView
    {
        private string vCurrencyISO = "UAH";
        private string vItemId = "";
        private string vPayMode = ""; //1 "прапор" - 1, якщо ввід тільки на борг на всю суму, 0, якщо вводимо задану суму та один платіж fullpay
        /// <summary>
        /// Set to true on entry to SetValue and cleared only when the record has exactly six
        /// fields.
        /// </summary>
        public bool HasValidationError = false;

        /// <summary>
        /// These charge fields hold integer hundredths and are divided by 100.0 for display. Billed
        /// and subsidy are clamped at zero, while debt may be negative, which means overpayment.
        /// </summary>
        private long vBilledInt = 0;  //начислено к платежу
        private long vDebtInt = 0;    //задолженность 
        private long vSubsidyInt = 0; //субсидия

        private Label lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HTS", "CentralPanel_Text", "40");
        private Label lblInfo = DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HTS", "CentralPanel_Text", "36");
        private StackLayout slMoneyText;
        private Entry entryMoneyText;
        private BoxView bxLine = DalroNo.CreatorClass.CreatorEntryLine(new BoxView());
        private Label lblCurrency = DalroNo.CreatorClass.CreatorLabel(new Label(), "HE,VTC", "CentralPanel_Text", "55");
        /// <summary>
        /// Underline for the read-only amount, shown together with slLabelMoney when the pay mode
        /// is not "1".
        /// </summary>
        private BoxView pxLine = new BoxView() { 
            VerticalOptions = LayoutOptions.End, IsVisible = false,
            HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1,
            BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color"))
        };
        /// <summary>
        /// Read-only amount display, used instead of the entry when the pay mode is not "1".
        /// </summary>
        private StackLayout slLabelMoney;
        private Label lblMoneyText = DalroNo.CreatorClass.CreatorLabel(
                    new Label { Margin = new Thickness(10, 0, 0, 0) }, 
                "HS,VE,VTC", "CentralPanel_Text", "70");
        private Label lblCurrencyText = DalroNo.CreatorClass.CreatorLabel(
                    new Label { Margin = new Thickness(10, 0, 0, 0) }, 
                "HFE,VE,VTC", "CentralPanel_Text", "55");

        public InputMoneyFamilyAFDSubView()
        {
            slLabelMoney = DalroNo.CreatorClass.CreatorStack(
                new StackLayout { Spacing = 0, Padding = 0, IsVisible = false,
                    Children = { lblMoneyText, lblCurrencyText } }, "OH");
            //заготовка
            entryMoneyText = DalroNo.CreatorClass.CreatorEntry(
                new NordaLia.ExtendedEntry { Text = "0" },
                "HFE,HTS", "Numeric", "70", "", null, this.InputSummaTextChanged);
            slMoneyText = DalroNo.CreatorClass.CreatorStack(
                new StackLayout { Spacing = 0, Padding = 0,
                    Children = { entryMoneyText, lblCurrency } }, "OH");

            Content = DalroNo.CreatorClass.CreatorStack(new StackLayout { Spacing=0, Padding=0,
                Children = {
                    lblElementPrompt,
                    lblInfo,
                    slMoneyText,
                    bxLine,
                    slLabelMoney,
                    pxLine
                } }, null, "ListInto_Background");
            entryMoneyText.Text = "0";
            lblCurrency.Text = "UAH";
            lblCurrencyText.Text = "UAH";
        }

        private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Every edit is normalised through StrToMoneyStr and written back only when the result
            // differs, which stops the TextChanged event from re-raising itself endlessly.
            string newValStr = DalroNo.CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (entry.Text != newValStr)
            {
                entry.Text = newValStr;
            }
        }

      
        //ідентифікатор абонента;назва;начислено_к_платежу;задолженность;субсидия;paymode (1 - сума вводиться, інакше лише показується)
        public void SetValue(string vValue)
        {
            HasValidationError = true;
            if (vValue == null || vValue == "" || vValue.IndexOf(";") <= 0)
            {
                return;
            }
            string[] arr = vValue.Split(';');

            // Any field count other than six, more or fewer, leaves the row marked invalid and its
            // values unchanged.
            if (arr.Length != 6)
            {
                return;
            }

            HasValidationError = false;
            vItemId = arr[0];
            string vElementName = arr[1];
            string sBilled = arr[2];
            string sDebt = arr[3];
            string sSubsidy = arr[4];
            vPayMode = arr[5];

            lblElementPrompt.Text = vElementName.ToUpperInvariant();


            vCurrencyISO = "UAH";
            lblCurrency.Text = vCurrencyISO;
            lblCurrencyText.Text = vCurrencyISO;

            if (sBilled == null && sBilled == "")
            {
                sBilled = "0";
            }
            if(sDebt == null && sDebt == "")
            {
                sDebt = "0";
            }
            if (sSubsidy == null && sSubsidy == "")
            {
                sSubsidy = "0";
            }

            // StrToInt turns the fields into integer hundredths; a negative billed amount is
            // treated as zero.
            vBilledInt = Cards.Utils.StrUtilsClass.StrToInt(sBilled);
            if (vBilledInt < 0)
            {
                vBilledInt = 0;
            }
            // Debt keeps its sign, and a negative value is reported as overpayment below.
            vDebtInt = Cards.Utils.StrUtilsClass.StrToInt(sDebt);

            vSubsidyInt = Cards.Utils.StrUtilsClass.StrToInt(sSubsidy);
            if (vSubsidyInt < 0)
            {
                vSubsidyInt = 0;
            }

            string s1 = "";
            // The summary gives the debt state first, then billed and subsidy only when they are
            // non-zero. For example, debt 1500 and billed 10000 give "(debt 15.00 UAH; billed
            // 100.00 UAH)", with the words taken from the locale messages.
            if (vDebtInt < 0)
            {
                s1 = Cards.LocalesClass.GetMessage("overpayed") + " " + string.Format("{0:###,###,###,###,##0.00}", vDebtInt / 100.0) + " " + vCurrencyISO;
            }
            else if (vDebtInt > 0)
            {
                s1 = Cards.LocalesClass.GetMessage("debt") + " " + string.Format("{0:###,###,###,###,##0.00}", vDebtInt / 100.0) + " " + vCurrencyISO;
            }
            else
            {
                s1 = Cards.LocalesClass.GetMessage("nodebt");
            }
            if (vBilledInt != 0)
            {
                s1 = s1 + "; " + Cards.LocalesClass.GetMessage("billed") + " " + string.Format("{0:###,###,###,###,##0.00}", vBilledInt / 100.0) + " " + vCurrencyISO;
            }
            if (vSubsidyInt != 0)
            {
                s1 = s1 + "; " + Cards.LocalesClass.GetMessage("sybsidy") + " " + string.Format("{0:###,###,###,###,##0.00}", vSubsidyInt / 100.0) + " " + vCurrencyISO;
            }
            lblInfo.Text = "(" + s1 + ")";


            //подсчитаем сумму по умолчанию для оплаты
            long onValue = 0;
            // Pay mode "1" nets everything: billed 10000, subsidy 2000 and debt -1500 give 6500.
            // Other modes take billed plus only a positive debt, so the same values give 10000,
            // ignoring subsidy and overpayment.
            if (vPayMode == "1")
            {
                onValue = vBilledInt - vSubsidyInt + vDebtInt;
            }
            else
            {
                onValue = vBilledInt;
                if(vDebtInt > 0)
                {
                    onValue += vDebtInt;
                }
            }
            // A negative default is clamped to zero.
            if(onValue < 0)
            {
                onValue = 0;
            }

            string fmtValue = string.Format("{0:###,###,###,###,##0.00}", (onValue / 100.0));
            // Setting Text also passes through the InputSummaTextChanged normalisation. The same
            // formatted string feeds the read-only label, with 0.65 of that label's font size
            // passed along.
            entryMoneyText.Text = fmtValue;
            lblMoneyText.FormattedText = Cards.Utils.StrUtilsClass.StrToMoneyFmtStr(fmtValue, 0.65 * lblMoneyText.FontSize);

            // Only pay mode "1" shows the editable entry; any other value shows the read-only
            // label instead.
            if (vPayMode == "1")
            {
                slLabelMoney.IsVisible = false;
                pxLine.IsVisible = false;

                slMoneyText.IsVisible = true;
                bxLine.IsVisible = true;
            }
            else
            {
                slMoneyText.IsVisible = false;
                bxLine.IsVisible = false;

                slLabelMoney.IsVisible = true;
                pxLine.IsVisible = true;
            }
        }

        //витягнутмй після закінчення вводу стан об єкту
        public string GetValuePFD()
        {
            //формуємо фінальні дані
            long valInt = DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
            // A zero or negative amount yields an empty string, which the container then skips.
            if (valInt <= 0)
            {
                return "";
            }

            long amountTotalInt = valInt;
            long amountBilledInt = 0;
            long amountDebtInt = 0;
            long amountSubsidyInt = 0;

            //списываем в хронологическом порядке - по возрастанию
            //задолженность, начисленно, недополучено, авансом
            if (vDebtInt > 0 && valInt > 0)
            {
                // Payment covers positive debt first, then billed, and any remainder goes to the
                // last field. For debt 3000, billed 10000 and amount 15000, the result is
                // "id;10000;3000;2000"; for amount 2000, it is "id;0;2000;0".
                if (valInt >= vDebtInt)
                {
                    amountDebtInt = vDebtInt;
                }
                else
                {
                    amountDebtInt = valInt;
                }

                valInt = valInt - amountDebtInt;
            }

            if (vBilledInt > 0 && valInt > 0)
            {
                if(valInt >= vBilledInt)
                {
                    amountBilledInt = vBilledInt;
                }
                else
                {
                    amountBilledInt = valInt;
                }

                valInt = valInt - amountBilledInt;
            }

            if (valInt > 0)
            {
                // The remainder is the total minus what was assigned to debt and billed, so the
                // three parts always add up to the amount.
                amountSubsidyInt = amountTotalInt - amountBilledInt - amountDebtInt;
            }

            // Output order is id, billed, debt, remainder, which differs from the order in which
            // the charges were applied.
            return vItemId + ";" + amountBilledInt.ToString() + ";" + amountDebtInt.ToString() + ";" + amountSubsidyInt.ToString();
        }
        public long GetValueTotal()
        {
            // Integer hundredths, with no check for a positive amount.
            return DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text); 
        }

    }
}
