/*
 * Shows one subservice as an editable payment amount with optional meter counters, and turns that
 * amount back into output strings. LoadCounters has to run before SetSubservices, because it
 * stores the shared counters string that SetSubservices reads through ShowCounterById for each
 * counter id in the record. SetSubservices fills the labels, works out a default amount in minor
 * units and adds one InputCounterFamilySubView per matching counter record. Each counter view
 * calls CounterDeltaChangedCallback back when its delta changes, and the Get methods read the
 * amount entry and the counter views to build the totals and the payment and counter strings.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ValsaTo
{
	public class InputMoneyFamilyACESubView : ContentView
	{
		#region public RU: Конструктор InputMoneyFamilyACESubView
		public InputMoneyFamilyACESubView()
        {
			// Both labels start empty; SetSubservices later fills lblElementPrompt with the
			// upper-cased service name and lblInfo with the bracketed tariff and balance hint.
			lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label {Margin = 0 },
				"HTS", "CentralPanel_Text", "40", null, null, null, null, null, null);
			lblInfo = DalroNo.CreatorClass.CreatorLabel(new Label { Margin = 0 },
				"HTS", "CentralPanel_Text", "36", null, null, null, null, null, null);

			// Holds the counter views; it starts hidden and SetSubservices shows it only when the
			// record lists at least one counter.
			slSubserviceCounters = DalroNo.CreatorClass.CreatorStack(new StackLayout
            {
                Margin = new Thickness(10, 00, 10, 00),
                IsVisible = false,
                Padding = new Thickness(00, 00, 00, 00),
                Spacing = 5
            },
                null, "ListInto_Background");

			bxLine = DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, false);

			lblCurrency = DalroNo.CreatorClass.CreatorLabel(new Label(),
				"HE,VTC", "CentralPanel_Text", "55", null, null, null, null, null, null);

			// Every text change goes through InputSummaTextChanged, so amounts written from code
			// are normalized the same way as typed ones.
			entryMoneyText = DalroNo.CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry{Text = "0" },
				"HFE,HTS", "Numeric", "70", "", null, InputSummaTextChanged, null
			);

			var slMoneyTextVar = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };
			slMoneyTextVar.Children.Add(entryMoneyText);
			slMoneyTextVar.Children.Add(lblCurrency);

			slMoneyText = DalroNo.CreatorClass.CreatorStack(slMoneyTextVar, "OH", null, null);

			var slMain = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                Margin = new Thickness(10, 0, 00, 0)
            };

			slMain.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(),
					"HTS", "CentralPanel_Text", "45", null, null, "*Service", null, null, null
				)
			);
			slMain.Children.Add(lblElementPrompt);
			slMain.Children.Add(lblInfo);
			slMain.Children.Add(slSubserviceCounters);
			slMain.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label(),
					"HTS", "CentralPanel_Text", "45", null, null, "*Amount", null, null, null
				)
			);
			slMain.Children.Add(slMoneyText);
			slMain.Children.Add(bxLine);
			slMain.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("20") },
					"HTS", "ListIntoAdd_Text", "15", null, null, null, null, null, null
				)
			);

			slMain.Children.Add(new BoxView
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 1,
				BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color"))
			});

			Content = DalroNo.CreatorClass.CreatorStack(slMain, null, "ListInto_Background");
			
			entryMoneyText.Text = "0";
			lblCurrency.Text = "UAH";
        }
		#endregion

		#region Строковые переменные
		string vCurrencyISO = "UAH";
        string vItemId = "";
        string vCountersValue = "";
		#endregion

		#region Числовые переменные
		/// <summary>
		/// Price per unit taken from the record; 0 means there is no tariff, and then counter
		/// changes leave the amount alone.
		/// </summary>
		double vTariffUah_PriceForUnit = 0;
		/// <summary>
		/// Balances in minor units (hundredths) as read from the record; display divides them by
		/// 100, so 12345 is shown as 123.45.
		/// </summary>
		long vBilledInt, vDebtInt, vSubsidyInt, vLgotaInt;
		#endregion

		#region Логические переменные
		/// <summary>
		/// Set to true at the start of SetSubservices and cleared only once the record has at least
		/// nine fields, so a rejected record reports an error.
		/// </summary>
		public bool vHasValidationError;
		#endregion


		#region Компоненты страницы
		/// <summary>
		/// One entry per counter view shown; it is cleared together with
		/// slSubserviceCounters.Children, which keeps the two lists in step.
		/// </summary>
		public ObservableCollection<InputCounterFamilySubView> counterItemCollection = new ObservableCollection<InputCounterFamilySubView>();
		Label lblElementPrompt, lblInfo;
		StackLayout slSubserviceCounters, slMoneyText;
		Entry entryMoneyText;
		BoxView bxLine;
		Label lblCurrency;
		#endregion

		#region public RU: Обработчик InputSummaTextChanged
		/// <summary>
		/// Writing Text raises TextChanged again, so the comparison lets the handler stop once the
		/// text already matches its StrToMoneyStr form.
		/// </summary>
		void InputSummaTextChanged(object sender, TextChangedEventArgs e)
		{
			var entrystep = (Entry)sender;
			string newtext = DalroNo.CommUtilsClass.StrToMoneyStr(e.NewTextValue);
			if (entrystep.Text != newtext)
			{
				entrystep.Text = newtext;
			}
		}
		#endregion

		#region public RU: Функция HasValidationError
		/// <summary>
		/// Reports an error if any counter view has one; otherwise it returns the flag left by
		/// SetSubservices.
		/// </summary>
		public bool HasValidationError()
        {
            for (int i = 0; i < counterItemCollection.Count; i++)
            {
                if(counterItemCollection[i].HasValidationError)
                {
                    return true;
                }
            }

			return vHasValidationError;
        }
		#endregion

		#region public RU: Функция LoadCounters
		/// <summary>
		/// Stores the raw counters string and drops any counters already shown. ShowCounterById
		/// later reads this stored string.
		/// </summary>
		public void LoadCounters(string vValue)
        {
            vCountersValue = vValue;

            slSubserviceCounters.Children.Clear();
            counterItemCollection.Clear();
        }
		#endregion

		#region public RU: Функция ShowCounterById
		/// <summary>
		/// Adds a counter view for each record in the stored counters string whose first field
		/// equals vCounterId. Nothing is removed here, so callers clear the views first. An empty
		/// id, or a string with no ';' after a non-empty first field, does nothing.
		/// </summary>
		public void ShowCounterById(string vCounterId)
        {
            if (vCounterId == null || vCounterId == "")
            {
                return;
            }

            if (vCountersValue == null || vCountersValue == "" || vCountersValue.IndexOf(";") <= 0)
            {
                return;
            }

            try
            {
                int.Parse(vCountersValue.Substring(0, vCountersValue.IndexOf(";")));
            }
            catch
            {
            }
            // Removes the leading count field. The stored string is left whole for the next call.
            string sCountersData = vCountersValue.Substring(vCountersValue.IndexOf(";") + 1,
                vCountersValue.Length - vCountersValue.IndexOf(";") - 1);

            string[] arrayOfString;
            arrayOfString = sCountersData.Split(new char[] { ';' });

            string vItemData = "";
            int vItemDataCnt = 0;
			string vRefResource = "";
			// Records are six fields long: each field is appended with a ';', and at the sixth
			// field the record is checked and then reset. For '1;R1;a;b;c;d;e' and id 'R1',
			// 'R1;a;b;c;d;e;' goes to SetValue. A last record with fewer than six fields is
			// ignored, and repeated ids each get their own view.
			foreach (string vItem in arrayOfString)
            {
                vItemData = vItemData + vItem + ";";
                vItemDataCnt++;
				if(vItemDataCnt == 1)
				{
					vRefResource = vItem;
                }

                if (vItemDataCnt > 5)
                {
					if(vRefResource == vCounterId)
                    {
						InputCounterFamilySubView counterItem = new InputCounterFamilySubView();
						// Copies the service name, which SetSubservices sets before it calls this
						// method, and wires the counter's delta changes back to
						// CounterDeltaChangedCallback.
						counterItem.ElementPrompt = lblElementPrompt.Text;
						counterItem.DeltaChangedCallback = CounterDeltaChangedCallback;
						counterItemCollection.Add(counterItem);
						counterItem.SetValue(vItemData);

						slSubserviceCounters.Children.Add(counterItem);
                    }

                    vItemData = "";
					vRefResource = "";
                    vItemDataCnt = 0;
                }
            }
        }
        #endregion

        #region public RU: Процедура CounterDeltaChangedCallback
        /// <summary>
        /// Recomputes the amount as the sum of the counter deltas times the tariff, in minor units,
        /// cutting off any fraction. With a tariff of 1.5 and deltas 5 and 7: 100 × 1.5 × 12 =
        /// 1800. Without a tariff, or when the result is zero or less, the entry keeps its current
        /// text.
        /// </summary>
        public void CounterDeltaChangedCallback()
        {
            if(vTariffUah_PriceForUnit == 0)
            {
                return;
            }

            long vDeltaInt = 0;
            for (int i = 0; i < counterItemCollection.Count; i++)
            {
                vDeltaInt = vDeltaInt + counterItemCollection[i].GetDeltaInt();
            }

            long vAmountInt = 0;

               // An overflow in the decimal conversion or in the cast to long becomes 0, which
               // leaves the entry untouched.
               try
               {
                   vAmountInt = Convert.ToInt64(Math.Truncate(100m * (decimal)vTariffUah_PriceForUnit * vDeltaInt));
               }
               catch
               {
                   vAmountInt = 0;
               }

            if (vAmountInt > 0)
            {
				entryMoneyText.Text = Cards.Utils.StrUtilsClass.MoneyIntToMoneyStr(vAmountInt);
            }           
        }
        #endregion

        #region public RU: Процедура SetSubservices
        /// <summary>
        /// Resets the view from one ';'-separated subservice record of at least nine fields:
        /// labels, hint, default amount and counters. With fewer fields the view is left as it was
        /// and the error flag stays set.
        /// </summary>
        public void SetSubservices(string vValue)
		{
			vHasValidationError = true;

			if (vValue == null || vValue == "" || vValue.IndexOf(";") <= 0)
			{
				return;
			}

			string[] arrayOfString;
			arrayOfString = vValue.Split(new char[] { ';' });

			if (arrayOfString.Length < 9)
			{
				return;
			}

			vHasValidationError = false;

			//ID; Name; Tariff; OldSaldo; Billed; Subsidy; Lgota; ACBSAL; CntCounters; Counters
			vItemId = arrayOfString[0];
			string vElementPrompt = arrayOfString[1];
			string vPriceForUnit = arrayOfString[2];
			string vBilledStr = arrayOfString[4];
			string vSubsidyStr = arrayOfString[5];
			string vLgotaStr = arrayOfString[6];
			string vDebtStr = arrayOfString[7];
			string vCounters = arrayOfString[8];

			lblElementPrompt.Text = vElementPrompt.ToUpperInvariant();
			vCurrencyISO = "UAH";
			lblCurrency.Text = vCurrencyISO;

			if (vBilledStr == null && vBilledStr == "")
			{
				vBilledStr = "0";
			}
			// Negative billed, subsidy and benefit values are clamped to 0; the debt keeps its
			// sign, and a negative debt appears in the hint as an overpayment.
			vBilledInt = Cards.Utils.StrUtilsClass.StrToInt(vBilledStr);
			if (vBilledInt < 0)
			{
				vBilledInt = 0;
			}

			if (vSubsidyStr == null && vSubsidyStr == "")
			{
				vSubsidyStr = "0";
			}
			vSubsidyInt = Cards.Utils.StrUtilsClass.StrToInt(vSubsidyStr);
			if (vSubsidyInt < 0)
			{
				vSubsidyInt = 0;
			}

			if (vLgotaStr == null && vLgotaStr == "")
			{
				vLgotaStr = "0";
			}
			vLgotaInt = Cards.Utils.StrUtilsClass.StrToInt(vLgotaStr);
			if (vLgotaInt < 0)
			{
				vLgotaInt = 0;
			}


			if (vDebtStr == null && vDebtStr == "")
			{
				vDebtStr = "0";
			}
			vDebtInt = Cards.Utils.StrUtilsClass.StrToInt(vDebtStr);

			// The hint starts with debt, overpayment or no-debt text, then adds the billed,
			// subsidy and benefit parts only when they are non-zero, each formatted from minor
			// units with the current culture's separators.
			string vPayHint = "";
			if (vDebtInt < 0)
			{
				vPayHint = Cards.LocalesClass.GetMessage("overpayed") + " " + string.Format("{0:###,###,###,###,##0.00}", vDebtInt / 100.00) + " " + vCurrencyISO;
			}
			else if (vDebtInt > 0)
			{
				vPayHint = Cards.LocalesClass.GetMessage("debt") + " " + string.Format("{0:###,###,###,###,##0.00}", vDebtInt / 100.00) + " " + vCurrencyISO;
			}
			else
			{
				vPayHint = Cards.LocalesClass.GetMessage("nodebt");
			}


			if(vBilledInt != 0)
			{
				vPayHint = vPayHint + "; " + Cards.LocalesClass.GetMessage("billed") + " " + 
                    string.Format("{0:###,###,###,###,##0.00}", vBilledInt / 100.00) + " " + vCurrencyISO;
			}

			if (vSubsidyInt != 0)
			{
				vPayHint = vPayHint + "; " + Cards.LocalesClass.GetMessage("sybsidy") + " " + 
					string.Format("{0:###,###,###,###,##0.00}", vSubsidyInt / 100.00) + " " + vCurrencyISO;
			}

			if(vLgotaInt != 0)
			{
				vPayHint = vPayHint + "; " + Cards.LocalesClass.GetMessage("lgota") + " " +
                    string.Format("{0:###,###,###,###,##0.00}", vLgotaInt / 100.00) + " " + vCurrencyISO;
            }
			
			vTariffUah_PriceForUnit = 0;

			// '*', empty and '0.00' all mean no tariff, so the tariff stays 0; any other value is
			// parsed and its text is placed at the front of the hint.
			if(vPriceForUnit != null && vPriceForUnit != "" && vPriceForUnit != "*" && vPriceForUnit != "0.00")
			{
				string vUahTitle = Cards.LocalesClass.GetMessage("tariff") + " " + vPriceForUnit;
				vTariffUah_PriceForUnit = Cards.Utils.StrUtilsClass.StrDotToNumber(vPriceForUnit);
				vPayHint = vUahTitle + "; " + vPayHint;
            }

			lblInfo.Text = "(" + vPayHint + ")";

			// The default amount is billed minus subsidy and benefit, plus debt, floored at 0. For
			// billed 12000, subsidy 2000, benefit 0 and debt 500 this is 10500, shown as 105.00;
			// an overpayment larger than the charges gives 0.00.
			long vAmountInt = vBilledInt - vSubsidyInt - vLgotaInt + vDebtInt;

			if(vAmountInt < 0)
			{
				vAmountInt = 0;
			}

			string vAmountStr = string.Format("{0:###,###,###,###,##0.00}", vAmountInt / 100.00);

			entryMoneyText.Text = vAmountStr;

            // ShowCounterById only appends, so the old counter views are cleared before the new
            // ones are added.
            slSubserviceCounters.Children.Clear();
            counterItemCollection.Clear();

			// Field 8 holds the counter count and the ids start at field 9, so the record needs 9
			// + count fields; each id pulls its six-field records from the string stored by
			// LoadCounters.
			long vCountCounters = Cards.Utils.StrUtilsClass.StrToInt(vCounters);
			for (int i = 0; i < vCountCounters; i++)
            {
                string vItemData = arrayOfString[(9 + i)];
                ShowCounterById(vItemData);
            }
			slSubserviceCounters.IsVisible = (vCountCounters > 0);
        }
		#endregion

		#region public RU: Функция GetValueSubCN
		/// <summary>
		/// Returns the counters' own values joined by ';', or '' when the amount is zero or less,
		/// so an unpaid service contributes no counter data.
		/// </summary>
		public string GetValueSubCN()
		{
			if (DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text) <= 0)
			{
				return "";
			}

			string lvRES = "";
			for (int i=0; i< counterItemCollection.Count; i++)
			{
				if(lvRES != "")
				{
					lvRES = lvRES + ";";
				}
				lvRES = lvRES + counterItemCollection[i].GetValue();
			}

			return lvRES;
		}
		#endregion

		#region public RU: Функция GetCountSubCN
		public long GetCountSubCN()
		{
			return counterItemCollection.Count;
		}
		#endregion

		#region public RU: Функция GetValuePC
		/// <summary>
		/// Builds 'itemId;amount;counterCount;ids' with the amount in minor units. For item 7,
		/// amount 105.00 and counters C1 and C2 this gives '7;10500;2;C1;C2'; a zero or negative
		/// amount gives ''.
		/// </summary>
		public string GetValuePC()
		{
			long vAmountInt = DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);

			if (vAmountInt <= 0)
            {
                return "";
            }

			string vCntCounters = "";
			for (int i = 0; i < counterItemCollection.Count; i++)
            {
				vCntCounters = vCntCounters + ";" + counterItemCollection[i].GetCounterId();
            }

			return vItemId + ";" + vAmountInt.ToString() + ";" + counterItemCollection.Count.ToString() + vCntCounters;
		}
		#endregion

		#region public RU: Функция GetValueTotal
		/// <summary>
		/// Amount in minor units parsed from the entry, so 105.00 becomes 10500.
		/// </summary>
		public long GetValueTotal()
		{
			return DalroNo.CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
		}
		#endregion
	}
}
