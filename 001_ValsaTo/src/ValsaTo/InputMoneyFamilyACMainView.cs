/*
 * Groups several subservice sub views under one heading and combines their results. The call order
 * is: set ElementPrompt, call LoadCounters to store the counters string, then call LoadSubservices
 * to split the subservices string into records. Each record gets a new InputMoneyFamilyACSubView,
 * which receives the stored counters string before its record. GetValue then collects every sub
 * view's amount, payment string and counter string, leaving the first two in vOutData.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ValsaTo
{
    public class InputMoneyFamilyACMainView : ContentView
    {
		#region public RU: Конструктор InputMoneyFamilyACMainView
		public InputMoneyFamilyACMainView()
        {
			lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label {Margin = new Thickness(10, 0, 0, 0) },
				"HTS,FB", "CentralPanel_Text", "42", null, null, null, null, null, null);

			slMainContainer = DalroNo.CreatorClass.CreatorStack(new StackLayout {Margin = 0, Spacing = 10 },
				null, "ListInto_Background");

			var slBodyVar = new StackLayout {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };
			slBodyVar.Children.Add((lblElementPrompt));
			slBodyVar.Children.Add(new BoxView
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 1,
				BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color"))
			});

			slBodyVar.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0),
                    HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("20")
                },
					"HTS", "CentralPanel_Text", "15", null, null, null, null, null, null
				)
			);
			slBodyVar.Children.Add(slMainContainer);
			slBodyVar.Children.Add(DalroNo.CreatorClass.CreatorLabel(new Label
                {
                    HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("20")
                },
                    "HTS", "CentralPanel_Text", "15", null, null, null, null, null, null
                )
            );

			Content = DalroNo.CreatorClass.CreatorStack(slBodyVar, null, "ListInto_Background");
        }
		#endregion

		#region Строковые переменные
		public string ElementName = "";
		public string ElementPrompt = "";
        string vCountersValue = "", vSubservicesValue = "";
        public string ElementStyle = "";
        /// <summary>
        /// Filled by GetValue: [0] holds the total in minor units and [1] the payment string; it
        /// stays null until the first call.
        /// </summary>
        public string[] vOutData = null;
        #endregion

        #region Компоненты страницы
        public ObservableCollection<InputMoneyFamilyACSubView> itemCollection = new ObservableCollection<InputMoneyFamilyACSubView>();
		Label lblElementPrompt;
		StackLayout slMainContainer;
		#endregion

		#region public RU: Функция HasValidationError
		/// <summary>
		/// True as soon as any sub view reports an error; false when there are no sub views.
		/// </summary>
		public bool HasValidationError()
        {
            for (int i = 0; i < itemCollection.Count; i++)
            {
                if(itemCollection[i].HasValidationError())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

		#region public RU: Функция LoadCounters
		/// <summary>
		/// Only stores the counters string and clears the sub views; the stored string is used at
		/// the next LoadSubservices.
		/// </summary>
		public void LoadCounters(string vValue)
        {
            vCountersValue = vValue;

            slMainContainer.Children.Clear();
            itemCollection.Clear();

			lblElementPrompt.Text = ElementPrompt;
        }
		#endregion

		#region public RU: Функция LoadSubservices
		/// <summary>
		/// Rebuilds all sub views from the subservices string after dropping its leading count
		/// field. An empty string, or one with no ';' after a non-empty first field, leaves no sub
		/// views.
		/// </summary>
		public void LoadSubservices(string vValue)
        {
            vSubservicesValue = vValue;

            slMainContainer.Children.Clear();
            itemCollection.Clear();

			lblElementPrompt.Text = ElementPrompt;

			if (vSubservicesValue == null || vSubservicesValue == "" || vSubservicesValue == null || vSubservicesValue.IndexOf(";") <= 0)
			{
				return;
			}

			try
			{
				int.Parse(vSubservicesValue.Substring(0, vSubservicesValue.IndexOf(";")));
			}
			catch
			{
			}
			vSubservicesValue = vSubservicesValue.Substring(vSubservicesValue.IndexOf(";") + 1);

			string[] arrayOfString;
			arrayOfString = vSubservicesValue.Split(new char[] { ';' });

			string vItemData = "";
			int vItemDataCnt = 0;
			int vCountersCountInt = 0;

			// Records vary in length: the fourth field gives n, the number of counter fields that
			// follow, so a record ends after 4 + n fields, with ';' only between fields. For
			// '2;S1;Gas;1.50;1;C7;S2;Water;*;0' the records are 'S1;Gas;1.50;1;C7' and
			// 'S2;Water;*;0'. A non-numeric n counts as 0, and an unfinished last record is
			// dropped.
			foreach (string vItem in arrayOfString)
			{
				vItemData = vItemData + vItem;
				vItemDataCnt++;

				if (vItemDataCnt == 4)
				{
					if (!int.TryParse(vItem, out vCountersCountInt))
					{
						vCountersCountInt = 0;
					}
				}

				if(vItemDataCnt < (4 + vCountersCountInt))
				{
					vItemData = vItemData + ";";
				}

				if (vItemDataCnt >= (4 + vCountersCountInt))
                {
					InputMoneyFamilyACSubView inputMoneyFamilyACESubView = new InputMoneyFamilyACSubView();
					itemCollection.Add(inputMoneyFamilyACESubView);

					inputMoneyFamilyACESubView.LoadCounters(vCountersValue);
					inputMoneyFamilyACESubView.SetSubservices(vItemData);

					slMainContainer.Children.Add(inputMoneyFamilyACESubView);

					vItemData = "";
					vItemDataCnt = 0;
					vCountersCountInt = 0;
				}
			}
        }
        #endregion

		#region public RU: Функция GetValue
		/// <summary>
		/// Call this before reading vOutData; it refreshes both slots and returns the counter
		/// string from GetValueCN.
		/// </summary>
		public string GetValue()
        {
            vOutData = null;

            vOutData = new string[2];
			vOutData[0] = GetValueTotal();
			vOutData[1] = GetValuePC();

			return GetValueCN();
        }
        #endregion

        #region public RU: Функция GetValueTotal
		/// <summary>
		/// Sums the sub views' amounts in minor units and returns the number as text, so 10500 and
		/// 2500 give '13000'.
		/// </summary>
		public string GetValueTotal()
		{
			long vSumInt = 0;

			for (int itm = 0; itm < itemCollection.Count; itm++)
			{
				vSumInt = vSumInt + itemCollection[itm].GetValueTotal();
			}

			return vSumInt.ToString();
		}
		#endregion

		#region public RU: Функция GetValuePC
		/// <summary>
		/// Joins the non-empty payment strings of the sub views and puts their number in front:
		/// '7;10500;0' and '' give '1;7;10500;0'. Returns '' when every sub view returns ''.
		/// </summary>
		public string GetValuePC()
		{
			string vRES = "";
			string vTempRES = "";
			int vCountInt = 0;
			for (int itm = 0; itm < itemCollection.Count; itm++)
			{
				vTempRES = itemCollection[itm].GetValuePC();

				if (vTempRES != "")
				{
					vCountInt++;
					if (vRES != "")
					{
						vRES = vRES + ";";
					}
					vRES = vRES + vTempRES;
				}
			}

			if(vCountInt > 0)
			{
				vRES = vCountInt.ToString() + ";" + vRES;
			}

			return vRES;
		}
		#endregion

		#region public RU: Функция GetValueCN
		/// <summary>
		/// Like GetValuePC, except the leading number is the total of the counter counts of the
		/// contributing sub views rather than the number of sub views, and it is left off when that
		/// total is 0.
		/// </summary>
		public string GetValueCN()
		{
			string vRES = "";
			string vTempRES = "";
			long vCountInt = 0;

			for (int itm = 0; itm < itemCollection.Count; itm++)
			{
				vTempRES = itemCollection[itm].GetValueSubCN();

				if (vTempRES != "")
				{
					vCountInt = vCountInt + itemCollection[itm].GetCountSubCN();

					if (vRES != "")
					{
						vRES = vRES + ";";
					}
					vRES = vRES + vTempRES;
				}
			}

			if(vCountInt > 0)
			{
                vRES = vCountInt.ToString() + ";" + vRES;
			}
			
			return vRES;
		}
		#endregion
	}
}
