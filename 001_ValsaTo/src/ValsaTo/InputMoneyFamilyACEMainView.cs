/*
 * Builds a list of sub-views from a delimited record string and combines their totals and outputs.
 * LoadCounters stores a counters string and clears the list. LoadSubservices then splits the
 * record data and creates one InputMoneyFamilyACESubView per record, passing it the stored
 * counters and its record. Each sub-view is added to both itemCollection and the layout, so
 * LoadCounters must run before LoadSubservices. GetValue and the other GetValue methods sum or
 * join the sub-views' results in list order.
 */
using System;
using System.Collections.ObjectModel;
using Cards.Utils;
using DalroNo;
using Xamarin.Forms;

namespace ValsaTo
{
	public class InputMoneyFamilyACEMainView : ContentView
	{
		public string ElementName;
		public string ElementPrompt;
		public string ElementStyle;

		private string vCountersValue;
		private string vSubservicesValue;
		public string[] vOutData;

		public ObservableCollection<InputMoneyFamilyACESubView> itemCollection;
		private Label lblElementPrompt;
		private StackLayout slMainContainer;

		public InputMoneyFamilyACEMainView()
		{
			ElementName = "";
			ElementPrompt = "";
			ElementStyle = "";
			vCountersValue = "";
			vSubservicesValue = "";
			itemCollection = new ObservableCollection<InputMoneyFamilyACESubView>();

			Label lb = new Label() { Margin = new Thickness(10, 0, 0, 0) };
			lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(lb, "HTS,FB", "CentralPanel_Text", "42");

			StackLayout vsStackLayout = new StackLayout() { Margin = 0, Spacing = 10 };
			slMainContainer = CreatorClass.CreatorStack(vsStackLayout, null, "ListInto_Background");

			Content = new ContentView(){
				Content = CreatorClass.CreatorStack(new StackLayout() {
						Margin = 0,
						Padding = 0,
						Children = {
							lblElementPrompt,
							new BoxView() { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")) },
							new Label() { Margin = new Thickness(10, 0, 0, 0) , HeightRequest = PrgConstants.GetRealHeightLayoutSize("20")} .SetStyleResourceDefault("CentralPanel_Text", "15" ),
							slMainContainer,
							new Label() { HeightRequest = PrgConstants.GetRealHeightLayoutSize("20")} .SetStyleResourceDefault("CentralPanel_Text", "15" )
					}
				}, "", "ListInto_Background")
			};
		}

		public Boolean HasValidationError()
		{
			// Stops at the first sub-view that reports an error. An empty list reports none.
			for (int vNumberService = 0; vNumberService < itemCollection.Count; vNumberService += 1)
			{
				if (itemCollection[vNumberService].HasValidationError())
				{
					return true;
				}
			}

			return false;
		}

		public void LoadCounters(string vValue)
		{
			vCountersValue = vValue;
			slMainContainer.Children.Clear();
			itemCollection.Clear();
			lblElementPrompt.Text = ElementPrompt;
		}

		public void LoadSubservices(string vValue)
		{
			vSubservicesValue = vValue;
			slMainContainer.Children.Clear();
			itemCollection.Clear();
			lblElementPrompt.Text = ElementPrompt;
			// Data is read only when a nonempty field comes before the first ';'. That leading
			// field is then dropped from the records.
			if (vSubservicesValue != null && vSubservicesValue != null && vSubservicesValue.IndexOf(";") > 0)
			{
				try
				{
					int vCounters = Int32.Parse(vSubservicesValue.Substring(0, vSubservicesValue.IndexOf(";")));
				}
				catch { }
				vSubservicesValue = vSubservicesValue.Substring(vSubservicesValue.IndexOf(";") + 1);
				String[] vListData = vSubservicesValue.Split(';');
				String vQuery = "";
				int vSubserviceIndex = 0;
				int vAdditionalSubservice = 0;
				// Each record has nine fixed fields, and the ninth, if it is an integer, adds that
				// many extra fields. For example, a ninth field "2" keeps appending ';' through
				// field 10 and closes the record at field 11, while "0" or a non-integer closes it
				// at field 9. Fields after the last complete record create no sub-view.
				foreach (String vData in vListData)
				{
					vQuery += vData;
					vSubserviceIndex += 1;
					if(vSubserviceIndex==9) {
						if(!Int32.TryParse(vData, out vAdditionalSubservice)) {
							vAdditionalSubservice = 0;
						}
					}
					if (vSubserviceIndex < (9 + vAdditionalSubservice))
					{
						vQuery += ";";
					}
					else
					{
						InputMoneyFamilyACESubView vSubservice = new InputMoneyFamilyACESubView();
						itemCollection.Add(vSubservice);
						vSubservice.LoadCounters(vCountersValue);
						vSubservice.SetSubservices(vQuery);
						slMainContainer.Children.Add(vSubservice);
						vQuery = "";
						vSubserviceIndex = 0;
						vAdditionalSubservice = 0;
					}
				}	
			}
		}

		public string GetValue()
		{
			// The total and PC strings are left in vOutData[0] and vOutData[1], while the CN
			// string is returned, so callers read vOutData after this call.
			vOutData = null;
			vOutData = new string[2];
			vOutData[0] = GetValueTotal();
			vOutData[1] = GetValuePC();
			return GetValueCN();
		}

		public string GetValueTotal()
		{
			// Sums as long. With no sub-views the result is "0".
			long al = 0L;
			for (int vSubserviceIndex = 0; vSubserviceIndex < itemCollection.Count; vSubserviceIndex += 1)
			{
				al += itemCollection[vSubserviceIndex].GetValueTotal();
			}
			return al.ToString();
		}

		public string GetValuePC()
		{
			String alOut = "";
			String alAux;
			int alCount = 0;
			for (int vSubserviceIndex = 0; vSubserviceIndex < itemCollection.Count; vSubserviceIndex += 1)
			{
				alAux = itemCollection[vSubserviceIndex].GetValuePC();
				// Empty results are skipped, and the prefix counts the sub-views that contributed.
				// For example, results "a", "" and "b" give "2;a;b", and no results give an empty
				// string.
				if (alAux != "") {
					alCount += 1;
					if (alOut != "")
					{
						alOut += ";" ;
					}
					alOut += alAux;
				}
			}
			if (alCount > 0)
			{
				alOut = alCount.ToString() + ";" + alOut;
			}
			return alOut;
		}

		public string GetValueCN()
		{
			String alOut = "";
			String alAux;
			long alCount = 0;
			for (int vSubserviceIndex = 0; vSubserviceIndex < itemCollection.Count; vSubserviceIndex += 1)
			{
				alAux = itemCollection[vSubserviceIndex].GetValueSubCN();
				if (alAux != "")
				{
					// Unlike GetValuePC, the prefix adds up each contributing sub-view's
					// GetCountSubCN instead of counting sub-views. For example, results "x;y" and
					// "z" with counts 2 and 1 give "3;x;y;z".
					alCount += itemCollection[vSubserviceIndex].GetCountSubCN();
					if (alOut != "")
					{
						alOut += ";";
					}
					alOut += alAux;
				}
			}
			if (alCount > 0)
			{
				alOut = alCount.ToString() + ";" + alOut;
			}
			return alOut;
		}
	}
}
