/*
 * Shows one billing row with an amount field, works out the amount to pay, and splits a payment
 * across the row's charges. SetValue reads a ten-field record into the id, the pay mode and long
 * amounts, builds the info line, computes the suggested payment and writes it to both the editable
 * entry and a read-only label. It then shows only one of the two, depending on the pay mode. The
 * entry remains the source for reads: GetValueTotal returns its parsed amount, and GetValuePFD
 * splits that amount over billed, debt and advance.
 */
using System;
using Xamarin.Forms;

using NordaLia;

namespace ValsaTo
{
    public class InputMoneyFamilyAFESubView : ContentView
    {
        private string vCurrencyISO;
        private string vItemId;
        private string vPayMode;

        /// <summary>
        /// Starts false for a new row, but SetValue sets it true first and clears it only once the
        /// record has exactly ten fields.
        /// </summary>
        public bool HasValidationError = false;
        /// <summary>
        /// Amounts are held as longs in hundredths; the code divides by 100 only when formatting
        /// them for display.
        /// </summary>
        private long vBilledInt;
        private long vDebtInt;
        private long vSubsidyInt;
        private long vLgotaInt;
        private long vChargedInt;

        Label lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HTS", "CentralPanel_Text", "40");
        Label lblInfo = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HTS", "CentralPanel_Text", "36");

        Xamarin.Forms.Entry entryMoneyText;
        Xamarin.Forms.BoxView bxLine = DalroNo.CreatorClass.CreatorEntryLine(new Xamarin.Forms.BoxView(), null, 0, null, false);
        Label lblCurrency = DalroNo.CreatorClass.CreatorLabel(new Label(), "HE,VTC", "CentralPanel_Text", "55");
        Xamarin.Forms.StackLayout slMoneyText;

        Xamarin.Forms.BoxView pxLine = new Xamarin.Forms.BoxView()
        {
            IsVisible = false,
            VerticalOptions = Xamarin.Forms.LayoutOptions.End,
            HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
            HeightRequest = 1,
            BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color"))
        };

        Label lblMoneyText = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HS,VE,VTC", "CentralPanel_Text", "70");
        Label lblCurrencyText = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0) }, "HFE,VE,VTC", "CentralPanel_Text", "55");
        Xamarin.Forms.StackLayout slLabelMoney;

        public InputMoneyFamilyAFESubView()
        {
            // The read-only amount label starts hidden; SetValue chooses between it and the
            // editable entry.
            slLabelMoney = DalroNo.CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Padding = 0, IsVisible = false, Children = { lblMoneyText, lblCurrencyText } }, "OH");
            vCurrencyISO = "UAH";
            vItemId = "";
            vPayMode = "";

            NordaLia.ExtendedEntry sumEntryText = new NordaLia.ExtendedEntry() { Text = "0" };
            // InputSummaTextChanged is passed to CreatorEntry as the text-changed handler of the
            // numeric entry.
            entryMoneyText = DalroNo.CreatorClass.CreatorEntry(sumEntryText, "HFE,HTS", "Numeric", "70", "", null, InputSummaTextChanged, null);

            // Numeric Input
            var numLayout = new StackLayout { Spacing = 0, Padding = 0 };
            numLayout.Children.Add(entryMoneyText);
            numLayout.Children.Add(lblCurrency);

            slMoneyText = DalroNo.CreatorClass.CreatorStack(numLayout, "OH");

            // Full layout
            var mainLayout = new StackLayout { Spacing = 0, Padding = 0 };
            mainLayout.Children.Add(lblElementPrompt);
            mainLayout.Children.Add(lblInfo);
            mainLayout.Children.Add(slMoneyText);
            mainLayout.Children.Add(bxLine);
            mainLayout.Children.Add(slLabelMoney);
            mainLayout.Children.Add(pxLine);

            // wrap in a styled stack
            this.Content = DalroNo.CreatorClass.CreatorStack(mainLayout, null, "ListInto_Background");

            entryMoneyText.Text = "0";
            lblCurrency.Text = "UAH";
            lblCurrencyText.Text = "UAH";
        }

        void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            // The new text is normalised through StrToMoneyStr and written back only when it
            // differs. Writing Text raises TextChanged again, so this check stops the handler once
            // the text is already normalised.
            var entry = (Entry)sender;
            var vOut = DalroNo.CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (entry.Text != vOut)
            {
                entry.Text = vOut;
            }
        }


        public void SetValue(string vValue)
        {
            // The flag is raised before the checks, so every early return leaves the row marked
            // invalid. An early return also leaves the earlier labels, amounts and entry text as
            // they were.
            this.HasValidationError = true;
            if (vValue == null || vValue == "" || (vValue.IndexOf(";") <= 0)) { return; }
            var vData = vValue.Split(';');
            if (vData.Length != 10) { return; }
            this.HasValidationError = false;
            // Field order is 0 id, 1 title, 2 packet name, 3 speed, 4 billed, 5 debt, 6 subsidy, 7
            // lgota, 8 charged, 9 pay mode.
            this.vItemId = vData[0];
            var vTitle = vData[1];
            var vPacketName = vData[2];
            var vSpeed = vData[3];
            var vBilledStr = vData[4];
            var vDebtStr = vData[5];
            var vSubsidyStr = vData[6];
            var vLgotaStr = vData[7];
            var vChargedStr = vData[8];
            this.vPayMode = vData[9];

            lblElementPrompt.Text = vTitle.ToUpperInvariant();
            this.vCurrencyISO = "UAH";
            lblCurrency.Text = this.vCurrencyISO;
            lblCurrencyText.Text = this.vCurrencyISO;

            if (vBilledStr == null && vBilledStr == "") { vBilledStr = "0"; }
            this.vBilledInt = Cards.Utils.StrUtilsClass.StrToInt(vBilledStr);
            if (this.vBilledInt < 0) { this.vBilledInt = 0; }

            if (vDebtStr == null && vDebtStr == "") { vDebtStr = "0"; }
            // Debt is the only amount not clamped at zero. A negative value is shown as an
            // overpayment and also lowers the suggested payment below.
            this.vDebtInt = Cards.Utils.StrUtilsClass.StrToInt(vDebtStr);

            if (vSubsidyStr == null && vSubsidyStr == "") { vSubsidyStr = "0"; }
            this.vSubsidyInt = Cards.Utils.StrUtilsClass.StrToInt(vSubsidyStr);
            if (this.vSubsidyInt < 0) { this.vSubsidyInt = 0; }

            if (vLgotaStr == null && vLgotaStr == "") { vLgotaStr = "0"; }
            this.vLgotaInt = Cards.Utils.StrUtilsClass.StrToInt(vLgotaStr);
            if (this.vLgotaInt < 0) { this.vLgotaInt = 0; }

            if (vChargedStr == null && vChargedStr == "") { vChargedStr = "0"; }
            this.vChargedInt = Cards.Utils.StrUtilsClass.StrToInt(vChargedStr);
            if (this.vChargedInt < 0) { this.vChargedInt = 0; }

            string vInfoStr = "";
            // The info text starts with the debt state, then appends each non-zero amount after ";
            // " as value/100 with two decimals, followed by the currency code.
            if (this.vDebtInt < 0)
            {
                vInfoStr = Cards.LocalesClass.GetMessage("overpayed") + " " + string.Format("{0:###,###,###,###,##0.00}", (double)((double)this.vDebtInt / 100)) + " " + this.vCurrencyISO;
            }
            else
            {
                if (this.vDebtInt > 0)
                {
                    vInfoStr = Cards.LocalesClass.GetMessage("debt") + " " + string.Format("{0:###,###,###,###,##0.00}", (double)((double)this.vDebtInt / 100)) + " " + this.vCurrencyISO;
                }
                else
                {
                    vInfoStr = Cards.LocalesClass.GetMessage("nodebt");
                }
            }
            if (this.vBilledInt != 0)
            {
                vInfoStr = vInfoStr + "; " + Cards.LocalesClass.GetMessage("billed") + " " + string.Format("{0:###,###,###,###,##0.00}", (double)((double)this.vBilledInt / 100)) + " " + this.vCurrencyISO;
            }
            if (this.vSubsidyInt != 0)
            {
                vInfoStr = vInfoStr + "; " + Cards.LocalesClass.GetMessage("sybsidy") + " " + string.Format("{0:###,###,###,###,##0.00}", (double)((double)this.vSubsidyInt / 100)) + " " + this.vCurrencyISO;
            }
            if (this.vLgotaInt != 0)
            {
                vInfoStr = vInfoStr + "; " + Cards.LocalesClass.GetMessage("lgota") + " " + string.Format("{0:###,###,###,###,##0.00}", (double)((double)this.vLgotaInt / 100)) + " " + this.vCurrencyISO;
            }
            if (this.vChargedInt != 0)
            {
                vInfoStr = vInfoStr + "; " + Cards.LocalesClass.GetMessage("charged") + " " + string.Format("{0:###,###,###,###,##0.00}", (double)((double)this.vChargedInt / 100)) + " " + this.vCurrencyISO;
            }
            var vTariffFull = "";
            // The tariff part is put in front only when the packet name is set and isn't "*" or
            // "0.00". With a usable speed, the localized tariffOn template receives the name and
            // the speed as its two arguments.
            if (vPacketName != null && vPacketName != "" && vPacketName != "*" && vPacketName != "0.00")
            {
                if (vSpeed != null && vSpeed != "" && vSpeed != "*")
                {
                    vTariffFull = string.Format(Cards.LocalesClass.GetMessage("tariffOn"), vPacketName, vSpeed);
                }
                else
                {
                    vTariffFull = Cards.LocalesClass.GetMessage("tariff") + " " + vPacketName;
                }
                vInfoStr = vTariffFull + "; " + vInfoStr;
            }
            lblInfo.Text = "(" + vInfoStr + ")";


            // In pay mode "1" with no charged amount, the payment is billed minus subsidy minus
            // lgota plus the signed debt; in every other case it is the charged amount. Example:
            // billed 50000, subsidy 10000, lgota 5000 and debt -2000 give 33000, shown as 330.00
            // in the current culture's format. A negative result becomes 0.
            long vSumPay = 0;
            if (this.vPayMode == "1")
            {
                if (this.vChargedInt == 0)
                {
                    vSumPay = (this.vBilledInt - this.vSubsidyInt - this.vLgotaInt);
                    vSumPay += this.vDebtInt;
                }
                else
                {
                    vSumPay = this.vChargedInt;
                }
            }
            else
            {
                vSumPay = this.vChargedInt;
            }
            if (vSumPay < 0) vSumPay = 0;

            var vSum = string.Format("{0:###,###,###,###,##0.00}", (double)((double)vSumPay / 100));
            // The entry gets the formatted amount in both modes, so GetValueTotal and GetValuePFD
            // read it even while the entry is hidden.
            entryMoneyText.Text = vSum;

            lblMoneyText.FormattedText = Cards.Utils.StrUtilsClass.StrToMoneyFmtStr(vSum, lblMoneyText.FontSize * 0.65);

            // Mode "1" shows the editable entry with its underline; any other mode shows the
            // read-only label with its own line instead.
            if (this.vPayMode == "1")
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

        /// <summary>
        /// The entered amount covers the billed amount first, then a positive debt, and whatever
        /// remains is the advance. Example: amount 60000 with billed 40000 and debt 15000 gives
        /// "id;40000;15000;5000", while amount 30000 gives "id;30000;0;0". A zero or negative
        /// amount returns "", so the main view skips the row.
        /// </summary>
        public string GetValuePFD()
        {
            long vSum = DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
            if (vSum <= 0) return "";
            long vSumAll = vSum;
            long vSumBilled = 0;
            long vSumDebt = 0;
            long vSumAdvance = 0;
            if (this.vBilledInt > 0 && vSum > 0)
            {
                if (vSum >= this.vBilledInt)
                {
                    vSumBilled = this.vBilledInt;
                }
                else
                {
                    vSumBilled = vSum;
                }
                vSum -= vSumBilled;
            }
            // A zero or negative debt takes nothing, so with an overpayment everything past the
            // billed amount goes to the advance.
            if (this.vDebtInt > 0 && vSum > 0)
            {
                if (vSum >= this.vDebtInt)
                {
                    vSumDebt = this.vDebtInt;
                }
                else
                {
                    vSumDebt = vSum;
                }
                vSum -= vSumDebt;
            }
            if (vSum > 0)
            {
                vSumAdvance = vSumAll - vSumBilled - vSumDebt;
            }
            return this.vItemId + ";" + vSumBilled.ToString() + ";" + vSumDebt.ToString() + ";" + vSumAdvance.ToString();
        }

        /// <summary>
        /// Returns the same parsed entry amount that GetValuePFD splits, with no allocation
        /// applied.
        /// </summary>
        public long GetValueTotal()
        {
            return DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
        }


    }
}
