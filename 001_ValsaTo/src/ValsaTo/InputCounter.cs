using DalroNo;
using NordaLia;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Cards.Utils;



namespace ValsaTo
{

	/// <summary>
	/// Edits a single counter with previous and current readings and shows the difference between
	/// them in a read-only label.
	/// </summary>
	public class InputCounterFamilySubView : ContentView
	{
		public string ElementName = "";
		public string ElementPrompt = "";
		public string ElementStyle = "";
		/// <summary>
		/// Set by both InputIntegerTextChanged and GetValue whenever the computed difference is
		/// below zero.
		/// </summary>
		public bool HasValidationError = false;
		private string vIdCounter = "";
		private string vTypeInput = "";

		/// <summary>
		/// Called only from InputIntegerTextChanged and only when the difference is not negative; a
		/// null value turns notification off.
		/// </summary>
		public DeltaChangedCallbackFunc DeltaChangedCallback = null;
		private Label lblCounterName = CreatorClass.CreatorLabel(new Label(), "VTC", "CentralPanel_Text", "50");
		private Entry entryCounterPrev;
		private Entry entryCounterCurr;
		private Label entryCounterDelta = CreatorClass.CreatorLabel(new Label { Text = "0" }, "VTC", "CentralPanel_Text", "60");

		public InputCounterFamilySubView()
		{
			// Both entries share one handler, so editing either reading recomputes the difference.
			entryCounterPrev = CreatorClass.CreatorEntry(new ExtendedEntry { Text = "0" }, "HTS", "Numeric", "70", null, null, new EventHandler<TextChangedEventArgs>(InputIntegerTextChanged));
			entryCounterCurr = CreatorClass.CreatorEntry(new ExtendedEntry { Text = "0" }, "HTS", "Numeric", "70", null, null, new EventHandler<TextChangedEventArgs>(InputIntegerTextChanged));
			Content =
			CreatorClass.CreatorStack(
			new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				Children = {
					CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "45", null, null, "PaymentCounterName"),
					lblCounterName,

					CreatorClass.CreatorStack(
					new StackLayout
					{
						Padding = 0,
						Spacing = 0,
						Children = {
						   CreatorClass.CreatorStack(
						       new StackLayout
						       {
						           Padding = 0,
						           Spacing = 0,
						           Children = {
									  CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "45", null, null, "PaymentCounterPrev"),
									  entryCounterPrev,
									  CreatorClass.CreatorEntryLine(new BoxView { WidthRequest = PrgConstants.GetRealWidthSize("400") })
							   }},"HS"),
						   CreatorClass.CreatorStack(new StackLayout {WidthRequest = PrgConstants.GetRealWidthSize("100") }),
							CreatorClass.CreatorStack(new StackLayout
							{
							           Padding = 0,
							           Spacing = 0,
							           Children ={
								CreatorClass.CreatorLabel(new Label(), "HTS",
								"CentralPanel_Text", "45", null, null, "PaymentCounterCurr"),
								entryCounterCurr,
								CreatorClass.CreatorEntryLine(new BoxView { WidthRequest = PrgConstants.GetRealWidthSize("400") })
							}},"HE")	}},"OH"),
					CreatorClass.CreatorStack(new StackLayout{HeightRequest = 20}),
					CreatorClass.CreatorStack(
                    new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =  {
							CreatorClass.CreatorLabel(new Label(), "HTS", "CentralPanel_Text", "50", null, null, "PaymentCounterDelta"),
							entryCounterDelta,
							new BoxView{
								VerticalOptions = LayoutOptions.End,
								HorizontalOptions = LayoutOptions.Start,
								BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")),
								WidthRequest = WidthRequest = PrgConstants.GetRealWidthSize("400"),
								HeightRequest = 1,
							}
                        }
                    }),

					CreatorClass.CreatorStack(new StackLayout{HeightRequest = 20}),
				}});
		}

		/// <summary>
		/// Assigning the filtered text back raises TextChanged again only when the filtering
		/// changed the text, so the handler settles after at most one extra pass.
		/// </summary>
		void InputIntegerTextChanged(object sender, TextChangedEventArgs e)
		{
			((Entry)sender).Text = CommUtilsClass.ToNumericField(e.NewTextValue, 40);
			Int64 tmpCountPrevInt = StrUtilsClass.StrToInt(entryCounterPrev.Text);
			Int64 tmpCountCurrInt = StrUtilsClass.StrToInt(entryCounterCurr.Text);
			Int64 tmpCountDeltaInt = 0;
			// A current reading of zero means "not entered yet", so the difference stays 0 and is
			// not flagged; for example prev 120 with curr 0 gives 0, not -120.
			if (tmpCountCurrInt != 0)
			{
				// For example, prev 120 with curr 135 gives 15, while curr 110 gives -10, which
				// the next lines flag as an error.
				tmpCountDeltaInt = tmpCountCurrInt - tmpCountPrevInt;
			}
			entryCounterDelta.Text = StrUtilsClass.StrToCountStr(tmpCountDeltaInt.ToString());
			HasValidationError = tmpCountDeltaInt < 0;
			if (HasValidationError)
			{
				entryCounterDelta.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
			}
			else
			{
				// The error colour is undone by copying the current entry's colour rather than
				// using a fixed one.
				entryCounterDelta.TextColor = entryCounterCurr.TextColor;
				if (DeltaChangedCallback != null)
				{
					DeltaChangedCallback();
				}
			}

		}
		/// <summary>
		/// Expects id;type;prev;curr;delta;name. A null value, a value with no ';' or one whose
		/// first ';' is at index 0 is ignored entirely. Missing trailing fields keep their old
		/// values and extra fields are skipped. Writing prev and curr fires
		/// InputIntegerTextChanged, which recomputes the delta, but field 4 then overwrites the
		/// label with the stored delta text while the colour and the error flag stay as computed.
		/// </summary>
		public void SetValue(string vValue)
		{
			if ((vValue != null) && (vValue != null) && (vValue.IndexOf(";") > 0))
			{
				string[] words = vValue.Split(';');
				int tmpIndex = 0;
				foreach (string tmpWord in words)
				{
					switch (tmpIndex)
					{
						case 0:
							{
								vIdCounter = tmpWord;
								break;
							}
						case 1:
							{
								vTypeInput = tmpWord;
								break;
							}
						case 2:
							{
								entryCounterPrev.Text = tmpWord;
								break;
							}
						case 3:
							{
								entryCounterCurr.Text = tmpWord;
								break;
							}
						case 4:
							{
								entryCounterDelta.Text = tmpWord;
								break;
							}
						case 5:
							{
								// The name is uppercased and then hidden when it is empty, "*" or
								// equal to ElementPrompt ignoring case, so ElementPrompt must
								// already be set.
								lblCounterName.Text = tmpWord.ToUpperInvariant();
								lblCounterName.IsVisible = true;
								if ((lblCounterName.Text == null) || (lblCounterName.Text == "") || (lblCounterName.Text == "*"))
								{
									lblCounterName.IsVisible = false;
								}
								if ((ElementPrompt != "") && (lblCounterName.Text == ElementPrompt.ToUpperInvariant()))
								{
									lblCounterName.IsVisible = false;
								}
								break;
							}
					}
					tmpIndex++;
				}
			}
		}

		/// <summary>
		/// Returns id;type;prev;curr;delta;name with both readings normalized. When the current
		/// reading is zero, prev is written as "0" and delta as 0, so prev 50 with curr 0 is stored
		/// as a zero difference rather than -50.
		/// </summary>
		public string GetValue()
		{
			string tmpCountPrev = entryCounterPrev.Text;
			string tmpCountCurr = entryCounterCurr.Text;
			tmpCountPrev = StrUtilsClass.StrToCountIntStr(tmpCountPrev);
			tmpCountCurr = StrUtilsClass.StrToCountIntStr(tmpCountCurr);
			Int64 tmpCountPrevInt = StrUtilsClass.StrToInt(tmpCountPrev);
			Int64 tmpCountCurrInt = StrUtilsClass.StrToInt(tmpCountCurr);
			Int64 tmpCountDeltaInt = tmpCountCurrInt - tmpCountPrevInt;
			if (tmpCountCurrInt == 0)
			{
				tmpCountPrevInt = 0;
				tmpCountPrev = "0";
				tmpCountDeltaInt = 0;
			}
			// Label changes are queued to the main thread, so they are applied after this method
			// has returned its string.
			Device.BeginInvokeOnMainThread(() =>
			{
				entryCounterDelta.Text = StrUtilsClass.StrToCountStr(tmpCountDeltaInt.ToString());
			});
			string tmpCountDelta = StrUtilsClass.StrToCountIntStr(tmpCountDeltaInt.ToString());
			HasValidationError = tmpCountDeltaInt < 0;
			Color tmpColor = entryCounterCurr.TextColor;
			if (HasValidationError)
			{
				tmpColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
			}
			// Compares before posting so that no colour update is queued when nothing changed.
			if (entryCounterDelta.TextColor != tmpColor)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					entryCounterDelta.TextColor = tmpColor;
				});
			}
			// The name comes from the label, so it is the uppercased form that SetValue produced.
			return vIdCounter + ";" + vTypeInput + ";" + tmpCountPrev + ";" + tmpCountCurr + ";" + tmpCountDelta + ";" + lblCounterName.Text;
		}
		public string GetCounterId()
		{
			return vIdCounter;
		}
		/// <summary>
		/// Unlike GetValue, this does not zero the result when curr is zero; it clamps any
		/// non-positive difference to 0 instead. For example, prev 50 with curr 80 gives 30 and
		/// curr 0 gives 0. It leaves HasValidationError and the UI unchanged.
		/// </summary>
		public Int64 GetDeltaInt()
		{
			string tmpCountPrev = entryCounterPrev.Text;
			string tmpCountCurr = entryCounterCurr.Text;
			tmpCountPrev = StrUtilsClass.StrToCountIntStr(tmpCountPrev);
			tmpCountCurr = StrUtilsClass.StrToCountIntStr(tmpCountCurr);
			Int64 tmpCountPrevInt = StrUtilsClass.StrToInt(tmpCountPrev);
			Int64 tmpCountCurrInt = StrUtilsClass.StrToInt(tmpCountCurr);
			Int64 tmpCountDeltaInt = tmpCountCurrInt - tmpCountPrevInt;
			if(tmpCountDeltaInt <= 0)
			{
				tmpCountDeltaInt = 0;
			}
			return tmpCountDeltaInt;
		}
	}

	/// <summary>
	/// Shows a prompt above a list of name/value counter rows built from one serialized string.
	/// </summary>
	public class InputCounterVodoMainView : ContentView
	{
		public string ElementName = "";
		public string ElementPrompt = "";
		public string ElementStyle = "";
		private string vCheck = "";
		private string vSchowInf = "";
		private string vPragma = "";
		/// <summary>
		/// Kept in step with the children of slMainCounter; SetValue clears and refills both
		/// together.
		/// </summary>
		public ObservableCollection<InputCounterVodoSubView> counterItemCollection = new ObservableCollection<InputCounterVodoSubView>();
		private Label lblElementPrompt = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HTS,FB", "CentralPanel_Text", "42");
		/// <summary>
		/// Hidden label that holds the last string returned by GetValue.
		/// </summary>
		private Label lblGet = new Label { IsVisible = false };
		private StackLayout slMainCounter = CreatorClass.CreatorStack(new StackLayout { Padding = 0, Spacing = 10 }, null, "ListInto_Background");
		public InputCounterVodoMainView()
		{

			Content = CreatorClass.CreatorStack(new StackLayout { Padding = 0, Spacing = 0,
				Children = {
					lblElementPrompt,
					slMainCounter,
					lblGet
				}}, null, "ListInto_Background");
		}


		/// <summary>
		/// Returns true if any row is flagged; an empty list gives false.
		/// </summary>
		public bool HasValidationError()
		{
			for (int i = 0; i < counterItemCollection.Count; i++)
			{
				if (counterItemCollection[i].HasValidationError)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Rebuilds every row from scratch and reads ElementStyle again first, because row
		/// visibility depends on it. Words are taken in pairs, so "Cold;12;Hot;7" gives two rows.
		/// An unpaired last word is dropped, and that includes the empty word after the trailing
		/// ';' that GetValue writes.
		/// </summary>
		public void SetValue(string vValue)
		{
			this.slMainCounter.Children.Clear();
			this.counterItemCollection.Clear();
			lblElementPrompt.Text = this.ElementPrompt;
			SetParamValue();
			if ((vValue != null) && (vValue != null) && (vValue.IndexOf(";") > 0))
			{
				string[] words = vValue.Split(';');
				string tmpCounterName = "";
				string tmpCounterValue = "";
				int tmpIndex = 0;
				foreach (string tmpWord in words)
				{
					if (tmpIndex == 0)
					{
						tmpCounterName = tmpWord;
					}
					else
					{
						tmpCounterValue = tmpWord;
					}
					tmpIndex++;
					if (tmpIndex > 1)
					{
						InputCounterVodoSubView tmpCounterItem = new InputCounterVodoSubView();
						counterItemCollection.Add(tmpCounterItem);
						// The row's own ElementPrompt is left at its default, so its prompt label
						// stays empty.
						tmpCounterItem.SetValue(tmpCounterName + ";" + tmpCounterValue);
						if ((vPragma == "OBCNTWATER") && (vSchowInf == "1"))
						{
							tmpCounterItem.IsVisible = true;
						}
						else
						{
							tmpCounterItem.IsVisible = false;
						}
						this.slMainCounter.Children.Add(tmpCounterItem);
						// Resetting the index starts the next name/value pair.
						tmpIndex = 0;
					}
				}
			}
		}
		public void SetParamValue()
		{
			string[] words = ElementStyle.Split(' ');
			foreach (string item in words)
			{
				if ((item != null) && (item != "") && (item.IndexOf("=") >= 0) && 
					(item.IndexOf("=") < item.Length - 1))
				{
					string tmpKey = item.Substring(0, item.IndexOf("="));
					string tmpValue = item.Substring(item.IndexOf("=") + 1, item.Length - item.IndexOf("=") - 1);
					switch(tmpKey)
					{
						case "showif":
							{
								vSchowInf = tmpValue;
								break;
							}
						case "check":
							{
								vCheck = tmpValue;
								break;
							}
						case "pragma":
							{
								vPragma = tmpValue;
								break;
							}
					}
				}
			}
		}
		/// <summary>
		/// Each row ends its text with ';', so concatenating them yields "name;value;name;value;",
		/// which SetValue can read back.
		/// </summary>
		public string GetValue()
		{
			string tmpResult = "";
			for (int i = 0; i < counterItemCollection.Count; i++)
			{
				tmpResult += counterItemCollection[i].GetValue();
			}
			lblGet.Text = tmpResult;
			return tmpResult;
		}
	}
	/// <summary>
	/// A single counter row: a name label and one numeric entry.
	/// </summary>
	public class InputCounterVodoSubView : ContentView
	{
		public string ElementName = "";
		public string ElementPrompt = "";
		public string ElementStyle = "";
		public bool HasValidationError = false;
		private Label lblElementPrompt = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HTS,FB", "CentralPanel_Text", "42");
		private Label lblCounterName = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0),  WidthRequest = PrgConstants.GetRealWidthSize("400") }, "VTC,LT", "CentralPanel_Text", "50");

		private Entry entryCounterValue;
		StackLayout slCounter;

		public InputCounterVodoSubView()
		{
			// Runs InputIntegerTextChanged on every edit of the value.
			entryCounterValue = CreatorClass.CreatorEntry(new ExtendedEntry { Text = "0", WidthRequest = PrgConstants.GetRealWidthSize("400") }, "HFE,HTS", "Numeric", "70", "",null, new EventHandler<TextChangedEventArgs>(InputIntegerTextChanged));
			slCounter = CreatorClass.CreatorStack(new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				Margin = new Thickness(0, 0, 0, 10),
				Children =
			{
				lblCounterName,
                    CreatorClass.CreatorStack(new StackLayout{WidthRequest = PrgConstants.GetRealWidthSize("100") }),
				entryCounterValue
			}
			}
			, "OH");
			Content =
			CreatorClass.CreatorStack(
			new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				Children = {
					lblElementPrompt,
					slCounter,
					CreatorClass.CreatorStack(
						new StackLayout
						{
							Padding = 0,
							Spacing = 0,
							Children = {
								new BoxView{
									BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")),
									WidthRequest = PrgConstants.GetRealWidthSize("400"),
									VerticalOptions = LayoutOptions.End,
									HeightRequest = 1
								},
							    CreatorClass.CreatorStack(new StackLayout{WidthRequest = PrgConstants.GetRealWidthSize("100")}),
								new BoxView{
									BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")),
									WidthRequest = PrgConstants.GetRealWidthSize("400"),
									VerticalOptions = LayoutOptions.End,
									HeightRequest = 2
								}
							}
						},
						"OH")
				}}, null, "ListInto_Background"
					);
			
		}

		/// <summary>
		/// Filters the text to a numeric field and marks a negative value in the error colour.
		/// Otherwise it resets to the fixed text colour rather than copying another entry's colour.
		/// </summary>
		void InputIntegerTextChanged(object sender, TextChangedEventArgs e)
		{
			((Entry)sender).Text = CommUtilsClass.ToNumericField(e.NewTextValue, 40);
			 Int64 tmpCountCurrInt = StrUtilsClass.StrToInt(entryCounterValue.Text);
			 HasValidationError = tmpCountCurrInt < 0;
			 if (HasValidationError)
			 {
				 entryCounterValue.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
			 }
			 else
			 {
				 entryCounterValue.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"));
			 }
		}
		/// <summary>
		/// Takes only the first two words, name then value, and stops there; the null and
		/// leading-';' checks match InputCounterFamilySubView.SetValue.
		/// </summary>
		public void SetValue(string vValue)
		{
			lblElementPrompt.Text = this.ElementPrompt;
			if ((vValue != null) && (vValue != null) && (vValue.IndexOf(";") > 0))
			{
				string[] words = vValue.Split(';');

				int tmpIndex = 0;
				foreach (string tmpWord in words)
				{
					if(tmpIndex == 0)
					{
						lblCounterName.Text = tmpWord;
					}
					else
					{
						entryCounterValue.Text = tmpWord;
					}
					tmpIndex++;
					if (tmpIndex > 1)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Normalizes the value and refreshes the error flag and colour, and the trailing ';' in
		/// the result lets the parent join rows directly.
		/// </summary>
		public string GetValue()
		{

			string tmpCountCurr = entryCounterValue.Text;
			tmpCountCurr = StrUtilsClass.StrToCountIntStr(tmpCountCurr);
			Int64 tmpCountCurrInt = StrUtilsClass.StrToInt(tmpCountCurr);
 		    HasValidationError = tmpCountCurrInt < 0;

			Color tmpColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"));

			if (HasValidationError)
			{
				tmpColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
			}
			if (entryCounterValue.TextColor != tmpColor)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					entryCounterValue.TextColor = tmpColor;
				});
			}
			return lblCounterName.Text + ";" + tmpCountCurr + ";";
		}
	}
}
