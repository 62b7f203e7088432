/*
 * A full-screen error overlay with a subtitle, a scrollable message and a tappable button label. A
 * caller either sets custom texts and a callback through SetLocaleParam or resets the texts to
 * localized defaults through SetLocaleMessage. Tapping the button clears the modal message through
 * RootPg and then runs the stored callback, if there is one.
 */
using System;

using Xamarin.Forms;
 using DalroNo;

namespace ValsaTo
{
	public class ErrorView : ContentView
	{
		public bool isActive;

		/// <summary>
		/// Callback run after the button is tapped. It may be null, and SetLocaleMessage leaves it
		/// unchanged.
		/// </summary>
		DialogCallbackFunc internalFunc;

		Grid StGrMain;

		StackLayout slMain;

		public Label lblT;
		Label lblText, lblUpperText;
		public Label lblButText;

		public ErrorView ()
		{
			// Five rows and four columns. The dialog sits in column 1, row 1 and spans rows 1 to 3
			// and columns 1 to 2, leaving the outer cells as shadow.
			this.StGrMain = CreatorClass.CreatorGrid(new Grid { Padding = 0, Margin = 0 }, "Shadow_Background", "10*,7*,10*,63*,10*", "5*,45*,45*,5*");

			this.lblT = CreatorClass.CreatorLabel(new Label { Margin = new Thickness(0,10,20,0) }, "HFE,HTE,VTC", "CentralPanel_IconError", "80", "FA.Light.LabelStyle", null, "\uF05A");
			this.lblText     = CreatorClass.CreatorLabel(new Label() { Padding = 0, Margin = 0 }, "HTS", "CentralPanel_Text", "60", null, null,"Error Text");
			this.lblUpperText= CreatorClass.CreatorLabel(new Label() {Padding = 0, Margin = 0 },"HTS,FB","CentralPanel_Text","60",null,null,"Error Subtitle");
			// The button is a Label wired to OnPageClicked rather than a Button.
			this.lblButText = CreatorClass.CreatorLabel(new Label{ Margin = new Thickness(0,0,20,20), Text = "OK"}, "HEE,HTE,VTC,FB", "CentralPanel_Text", "68", null, null, "Error Subtitle", null, new EventHandler(OnPageClicked));

			var slButtons =  CreatorClass.CreatorStack(new StackLayout{ Children = { lblButText }}, "OH,HFE,VEE");


			var slMiddle =  CreatorClass.CreatorStack(new StackLayout{Padding = 0, Margin = 0, Spacing = 0,
						Children = { new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, IsClippedToBounds = true,
										  Content = CreatorClass.CreatorStack(new StackLayout { Margin = new Thickness(20,0,20,0), Spacing = 0, Padding = 0,
											Children = { lblUpperText,
													 CreatorClass.CreatorStack(new StackLayout{HeightRequest = 20},"HFE"),
														 lblText}}, "HFE") } }},"HFE");

			this.slMain = CreatorClass.CreatorStack(new StackLayout{Padding = 0, Margin = 0, Spacing = 0,
						Children = { lblT, slMiddle, CreatorClass.CreatorStack(new StackLayout{HeightRequest = 30},"HFE"),slButtons }},"HFE,VC","List_Background");

		    this.StGrMain.Children.Add(this.slMain, 1, 1);
			    Grid.SetRowSpan(this.slMain, 3);
			    Grid.SetColumnSpan(this.slMain, 2);

		    this.Content = this.StGrMain;

		}

		/// <summary>
		/// Replaces all three texts and the callback together. Passing null for the callback makes
		/// the tap only close the message.
		/// </summary>
		public void SetLocaleParam(string vText, string vUpperText, string vButtonText, DialogCallbackFunc InternalExecFunc)
		{
			this.lblText.Text = vText;
			this.lblUpperText.Text = vUpperText;
			this.lblButText.Text = vButtonText;
			this.internalFunc = InternalExecFunc;
		}
		
		public void SetLocaleMessage()
		{
			this.lblText.Text = LocalesClass.GetMessage("Error Text");
			this.lblUpperText.Text = LocalesClass.GetMessage("Error Subtitle");
			this.lblButText.Text = LocalesClass.GetMessage("OK");
		}

		/// <summary>
		/// isActive blocks a second tap until both the clearing step and the callback have
		/// returned.
		/// </summary>
		public void OnPageClicked(object sender, EventArgs e)
		{
            if (isActive) return;
            isActive = true;
			App.RootPg.clearModalMessage();
			
			if (internalFunc != null)
			{
					internalFunc();
			}

            isActive = false;
		}
	}
}
