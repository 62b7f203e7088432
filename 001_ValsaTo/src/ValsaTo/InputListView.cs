/*
 * Lets the user pick one row from a list carried in a single delimited string. SetValue splits the
 * string on the break delimiter and groups the pieces into rows of a fixed cell count. It turns
 * each row into a list item by filling #n# placeholders in a format template. Tapping the prompt
 * area opens a dialog through App.RootPg, and its callback passes the chosen index to
 * SetSelectedItem, which copies that row's raw cells into vOutRow. SetSelectedItem reuses the
 * delimiter and cell count from the last SetValue, so SetValue must run first.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using DalroNo;
using Cards.Utils;

namespace ValsaTo
{
	public class InputListView : ContentView
	{
		public string ElementName;
		public string ElementPrompt;
		public string ElementStyle;
		/// <summary>
		/// Raw cells of the selected row, one entry per cell. It stays null until an item is
		/// selected.
		/// </summary>
		public string[] vOutRow;
		private String vSelectId;
		private String vSelectName;
		private String vInputValue;
		private String vParamShow;
		private int vParamCells;
		private String vParamFormat;
		private String vParamPragma;
		private String vParamBreak;
		public bool isActive;
		public StackLayout SlPopExt;
		public StackLayout SlShadExt;


		public ObservableCollection<SprItemClass> listItemCollection;

		private Label lblElementPrompt;
		private Label lblSelectedName;
		private BoxView bxLine;

		public InputListView()
		{
			ElementName = "";
			ElementPrompt = "";
			ElementStyle = "";
			vSelectId = "";
			vSelectName = "";
			vInputValue = "";
			vParamShow = "";
			vParamFormat = "";
			vParamPragma = "";
			vParamBreak = ";";
			listItemCollection = new ObservableCollection<SprItemClass>();

			Label lb = new Label() { Margin = new Thickness(10, 10, 0, 0) };
			lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(lb, "HFE,VTE,FB", "CentralPanel_Text", "42");
			Label l = new Label() { Margin = new Thickness(10, 0, 0, 0) };
			lblSelectedName = DalroNo.CreatorClass.CreatorLabel(l, "HTS", "CentralPanel_Text", "50");
			bxLine = DalroNo.CreatorClass.CreatorEntryLine(new BoxView());
			Label lblArrow = new Label() { Text = "\uF103", WidthRequest = PrgConstants.GetRealWidthSize("100") };
			Content = new ContentView()
			{
				Content = DalroNo.CreatorClass.CreatorStack(new StackLayout()
				{
					Padding = 0,
					Spacing = 0,
					Children =
					{
						DalroNo.CreatorClass.CreatorStack(new StackLayout()
						{
							Children =
							{
								lblElementPrompt,
								DalroNo.CreatorClass.CreatorStack(new StackLayout()
								{
									Children =
									{
										DalroNo.CreatorClass.CreatorLabel(lblArrow, "HE,VFE,HTS,VTE", "CentralPanel_Text", "80", "FA.Light.LabelStyle")
									}
								}, "OH")
							}
						}, "", null, new EventHandler(OnButSelectDataClicked)),
						new StackLayout()
						{
							HeightRequest = PrgConstants.GetRealHeightLayoutSize("30")
						},
						lblSelectedName,
						new StackLayout()
						{
							HeightRequest = PrgConstants.GetRealHeightLayoutSize("30")
						},
						bxLine
					}
				}, "", "ListInto_Background")
			};
		}

		public void SetParamValue()
		{
			// Defaults are restored on each call so that options from an earlier ElementStyle do
			// not linger: one cell per row, with ';' as the delimiter.
			vParamShow = "";
			vParamCells = 1;
			vParamFormat = "";
			vParamPragma = "";
			vParamBreak = ";";
			String[] vParams = ElementStyle.Split(' ');
			string vParamNameText;
			string vParamValue;

			foreach (String vParam in vParams)
			{
				if (vParam != null && vParam != "" && vParam.IndexOf("=") >= 0 && vParam.IndexOf("=") < (vParam.Length - 1))
				{
					vParamNameText = vParam.Substring(0, vParam.IndexOf("="));
					vParamValue = vParam.Substring(vParam.IndexOf("=") + 1, vParam.Length - vParam.IndexOf("=") - 1);
					switch (vParamNameText)
					{
						case "pragma": vParamPragma = vParamValue; break;
						case "cells": vParamCells = Int32.Parse(vParamValue); break;
						case "show": vParamShow = vParamValue; break;
						// A format option clears any earlier show option. A show token placed
						// after it still wins, because SetValue turns show into the format.
						case "format": vParamFormat = vParamValue; vParamShow = ""; break;
						case "break": vParamBreak = vParamValue; break;
					}
				}
			}
		}

		public void SetValue(String vValue)
		{
			vInputValue = vValue;
			lblElementPrompt.Text = ElementPrompt;
			SetParamValue();
			if (vParamPragma != "")
			{
				switch (vParamPragma)
				{
					case "OBSVC":
						vParamCells = 2;
						vParamFormat = "#2#";
						break;
					case "OBACC":
					case "OBAGR":
						vParamCells = 4;
						vParamFormat = "#2# / #3# / #4#";
						break;
				}
			}
			if (vParamShow != "")
			{
				// Turns the short show form into a template: "f1+f3" becomes "#1+#3", then "#1# /
				// #3", then "#1# / #3#".
				vParamFormat = vParamShow.Replace("f", "#").Replace("+", "# / ") + "#";
			}
			if (vParamFormat == "")
			{
				vParamFormat = "#1# / #2#";
			}
			if (vParamBreak == "")
			{
				vParamBreak = ";";
			}
			listItemCollection.Clear();
			if (vValue != null && vValue != "")
			{
				String[] vVals = vValue.Split(new String[] { vParamBreak }, System.StringSplitOptions.None);
				int vCell = 0;
				int vNumber = 0;
				// vParamCells must be at least 1, because the first cell is written before the
				// row-complete check.
				String[] vValCell = new String[vParamCells];
				String vxId = "";
				String vxAdvFormat = vParamFormat;
				String vxName = "";
				foreach (String vData in vVals)
				{
					vValCell[vCell] = vData;
					vxAdvFormat = vxAdvFormat.Replace("#" + (vCell + 1).ToString() + "#", vValCell[vCell]);
					vCell += 1;
					// A row ends after every vParamCells pieces, and leftover pieces that do not
					// fill a row are dropped. For example, "1;Alice;2;Bob" with cells=2 and format
					// "#2#" gives items (id 1, Alice) and (id 2, Bob).
					if (vCell >= vParamCells)
					{
						// The list name swaps </td> for a space before stripping tags and shrinks
						// repeated line breaks. nameext, the text shown once selected, only has
						// its tags stripped. The first cell becomes the id.
						vxName = StrUtilsClass.ClearHtmlTags(StrUtilsClass.ReplaceIgnoreCase(vxAdvFormat, "</td>", " "))
							.Replace("\n\n", "\n").Replace("\n\n", "\n").Replace("\n\n", "\n");
						vxAdvFormat = StrUtilsClass.ClearHtmlTags(vxAdvFormat);
						vxId = vValCell[0];
						listItemCollection.Add(new SprItemClass() { _currnumber = vNumber, name = vxName, nameext = vxAdvFormat, id = vxId });
						vNumber += 1;
						vxId = "";
						vxAdvFormat = vParamFormat;
						vxName = "";
						vCell = 0;
					}
				}
				// A single row is selected automatically. An empty value leaves the list empty
				// without changing the label already shown.
				if (listItemCollection.Count == 1)
				{
					SetSelectedItem(0);
				}
				vValCell = null;
			}
		}

		public void OnButSelectDataClicked(object sender, System.EventArgs e)
		{
			if (isActive)
			{
				return;
			}
			// The flag only guards re-entry while showSprItemViewDialog is running, and it is
			// cleared as soon as that call returns.
			isActive = true;
			App.RootPg.showSprItemViewDialog("0", listItemCollection, new DialogCallbackFunc(SetSelectedData), ElementPrompt, null, null, null, SlPopExt, SlShadExt);
			isActive = false;
		}

		public void SetSelectedData()
		{
			SetSelectedItem(App.RootPg.DialogModalItemIndex);
		}

		public void SetSelectedItem(int numItem)
		{
			// A negative index, such as a DialogModalItemIndex below zero, leaves the current
			// selection unchanged.
			if (numItem < 0)
			{
				return;
			}
			vSelectId = listItemCollection[numItem].id;
			vSelectName = listItemCollection[numItem].nameext;
			vOutRow = null;
			String[] vVals = vInputValue.Split(new String[] { vParamBreak }, System.StringSplitOptions.None);

			int vCell = 0;
			int vNumber = 0;
			vOutRow = new string[vParamCells];
			// Walks the pieces again in rows of vParamCells, copies only row numItem, and stops
			// once that row is passed. For example, index 1 of "1;Alice;2;Bob" with cells=2 gives
			// ["2","Bob"].
			foreach (String vData in vVals)
			{
				if (vNumber == numItem)
				{
					vOutRow[vCell] = vData;
				}
				vCell += 1;
				if (vCell >= vParamCells)
				{
					vNumber += 1;
					vCell = 0;
					if (vNumber > numItem)
					{
						break;
					}
				}
			}

			GC.Collect();

			lblSelectedName.Text = vSelectName;
		}

		public void SetItemValue(String vItemValue)
		{
			foreach (SprItemClass vItem in listItemCollection)
			{
				// _currnumber equals the item's position, because SetValue numbers items in the
				// order it adds them. If no id matches, nothing changes.
				if (vItem.id == vItemValue)
				{
					SetSelectedItem(vItem._currnumber);
					break;
				}
			}
		}

		public String GetValue()
		{
			return vInputValue;
		}

		public void SetStackPopUp(StackLayout slP, StackLayout slW)
		{
			SlPopExt = slP;
			SlShadExt = slW;
		}
	}
}
