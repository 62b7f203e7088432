/*
 * Shows a read-only prompt and value as two stacked labels, with an underline that starts hidden.
 * SetValue fills both labels after applying the space-separated key=value options in ElementStyle
 * through SetParamValue, then hides any label left empty. ShowUnderline reads those visibility
 * flags, so it is meant to be called after SetValue.
 */
using Cards.Utils;
using System;
using Xamarin.Forms;

namespace ValsaTo
{
	public class InputLabelView : ContentView
	{
		public string ElementName;
		public string ElementPrompt;
		public string ElementStyle;
		/// <summary>
		/// Text in the value that SetValue replaces with a line break. A breaker= option sets it,
		/// and it is kept across later SetValue calls until another breaker option replaces it.
		/// </summary>
		public string StyleBreaker;

		private Label lblElementPrompt;
		private Label labelText;
		private BoxView imgUnderline;

		public InputLabelView()
		{
			ElementName = "";
			ElementPrompt = "";
			ElementStyle = "";
			StyleBreaker = "";

			Label lb = new Label() { Margin = new Thickness(10, 10, 0, 0) };
			lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(lb, "HTS,FB", "CentralPanel_Text", "42");
			Label l = new Label() { Margin = new Thickness(10, 0, 0, 0) };
			labelText = DalroNo.CreatorClass.CreatorLabel(l, "HTS", "CentralPanel_Text", "50");

			imgUnderline = new BoxView()
			{
				IsVisible = false,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 1
			};

			StackLayout mainStackLayout = new StackLayout() { Padding = 0, Spacing = 0,
				Children = {
					lblElementPrompt,
					labelText,
					imgUnderline,
					new StackLayout() {
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = 15
					}
				}
			};
			Content = new ContentView()
			{
				Content = DalroNo.CreatorClass.CreatorStack(mainStackLayout, "", "ListInto_Background")
			};
		}

		public void ShowUnderline()
		{
			imgUnderline.IsVisible = lblElementPrompt.IsVisible || labelText.IsVisible;
		}

		public void ShowUnderlineForced()
		{
			imgUnderline.IsVisible = true;
		}

		public void SetValue(string vValue)
		{
			lblElementPrompt.Text = StrUtilsClass.ClearHtmlTags(ElementPrompt);
			// Alignment and visibility are reset before the style is parsed, so only options in
			// the current ElementStyle take effect.
			labelText.HorizontalTextAlignment = TextAlignment.Start;
			labelText.IsVisible = true;
			SetParamValue();
			String vAdvValue = vValue;
			// SetParamValue has already run, so a breaker option in ElementStyle applies here. For
			// example, style "breaker=|" turns "a|b" into two lines.
			if (StyleBreaker != "")
			{
				vAdvValue = vAdvValue.Replace(StyleBreaker, "\n");
			}
			labelText.Text = vAdvValue;
			lblElementPrompt.IsVisible = lblElementPrompt.Text != null && lblElementPrompt.Text != "";
			labelText.IsVisible = labelText.IsVisible && labelText.Text != null && labelText.Text != "";
		}

		public void SetParamValue()
		{
			String[] vListParams = ElementStyle.Split(' ');

			foreach (String vParam in vListParams)
			{
				if (vParam != null && vParam != "" && vParam.IndexOf("=") >= 0 && vParam.IndexOf("=") < (vParam.Length - 1))
				{
					string vParamCode = vParam.Substring(0, vParam.IndexOf("="));
					string vParamValue = vParam.Substring(vParam.IndexOf("=") + 1, vParam.Length - vParam.IndexOf("=") - 1);
					switch (vParamCode)
					{
						case "align":
							switch (vParamValue)
							{
								case "center": labelText.HorizontalTextAlignment = TextAlignment.Center; break;
								case "right": labelText.HorizontalTextAlignment = TextAlignment.End; break;
								default: labelText.HorizontalTextAlignment = TextAlignment.Start; break;
							}
							break;
						case "breaker": StyleBreaker = vParamValue; break;
						case "pragma":
							switch (vParamValue)
							{
								case "NoWrap":
									labelText.LineBreakMode = LineBreakMode.NoWrap;
									break;
								case "WordWrap":
									labelText.LineBreakMode = LineBreakMode.WordWrap;
									break;
								case "Separator":
									labelText.IsVisible = false;
									break;
								default:
									labelText.LineBreakMode = LineBreakMode.WordWrap;
									break;
							}
							break;
					}
				}
			}
		}

		public string GetValue()
		{
			return labelText.Text;
		}
	}
}
