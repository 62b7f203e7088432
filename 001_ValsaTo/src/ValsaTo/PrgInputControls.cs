using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using System.Net.Http;
using System.Windows.Input;
using System.Globalization;
using System.ComponentModel;
using System.Net.Http.Headers;
using DalroNo;
using Cards.Utils;
using NordaLia;

namespace ValsaTo {
    public class InputDateIntervalView :ContentView {
        public string ElementName="";
        public string ElementPrompt="";
        public string ElementStyle="";
        private string vPragma;
        private string vPragmaFormat;
        private string vPragmaDots;
        private Label   lblElementPrompt,lblDateStart,lblDateFinish;
		private DatePicker dateStartText,dateFinishText;
        private StackLayout slDate,slRowLine,slRowPoint,slLabelDate;
        public InputDateIntervalView() :base(){
            vPragma = "";
            vPragmaFormat = "";
            vPragmaDots = "";
            this.lblElementPrompt 
                = CreatorClass.CreatorLabel(
                    new Label() {Margin = new Thickness(10, 10, 0, 0) }
                    ,"HTS,FB","CentralPanel_Text","42"
                );
            dateStartText = CreatorClass.CreatorDatePicker(new DatePicker(),"VC", "70", "450", "dd.MM.yyyy"); ;
            dateFinishText = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", "450", "dd.MM.yyyy"); ;
            // The editable row holds the start picker, a 60-unit spacer and the finish picker,
            // laid out horizontally.
            slDate 
                = CreatorClass.CreatorStack(
                   new StackLayout{Padding=0,Spacing=0,Margin = new Thickness(10,0,0,0)
                        ,Children={
                            dateStartText
                            ,new StackLayout{WidthRequest= PrgConstants.GetRealWidthSize("60")}
                            ,dateFinishText 
                        }
                    }
                    ,"OH"
                   );
            // Underlines the editable row. slRowPoint below is an identical hidden copy, shown
            // only under the read-only labels.
            slRowLine 
                = CreatorClass.CreatorStack(
                    new StackLayout{Padding=0,Spacing=0,Margin=new Thickness(10,0,0,0)
                        ,Children={
                           CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "450")
                           ,new StackLayout{WidthRequest=PrgConstants.GetRealWidthSize("60") }
                           ,CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "450")
                        } 
                    }
                    , "OH");
            slRowPoint 
                = CreatorClass.CreatorStack(
                    new StackLayout{Padding=0,Spacing=0,IsVisible=false,Margin=new Thickness(10,0,0,0)
                        ,Children={
                           CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "450")
                           ,new StackLayout{WidthRequest=PrgConstants.GetRealWidthSize("60") }
                           ,CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "450")
                        } 
                    }
                    , "OH");
            this.lblDateStart 
                = CreatorClass.CreatorLabel(
                    new Label() { Margin = new Thickness(10,0,0,0)
                        ,WidthRequest = PrgConstants.GetRealWidthSize("450") }
                    ,"HTS", "CentralPanel_Text", "50");
            this.lblDateFinish 
                = CreatorClass.CreatorLabel(
                    new Label() { Margin = new Thickness(10, 0, 0, 0)
                        ,WidthRequest = PrgConstants.GetRealWidthSize("450")}
                    , "HTS", "CentralPanel_Text", "50");
            slLabelDate 
                = CreatorClass.CreatorStack(
                      new StackLayout{Padding = 0,Spacing = 0,Margin = new Thickness(10,0,0,0),IsVisible=false
                          ,Children={
                              lblDateStart,new StackLayout{WidthRequest=PrgConstants.GetRealWidthSize("60")},lblDateFinish
                           }
                        }
                        , "OH");
            // Children are stacked vertically in this order: prompt, pickers, picker underline,
            // read-only labels, label underline.
            var lbl
                = new StackLayout{Padding=0,Spacing=0,
                        Children={
                        this.lblElementPrompt
                    ,slDate
                    ,slRowLine
                    ,slLabelDate
                    ,slRowPoint 
                        }
                    };
            this.Content = CreatorClass.CreatorStack(lbl,null,null);
        }
        /// <summary>
        /// Expects "start;finish". Each part is yyyyMMdd, or yyyy.MM.dd when the whole value has a
        /// dot after its first character.
        /// </summary>
        public void SetValue(string vValue){
            lblElementPrompt.Text = ElementPrompt;
            try{
              string[] arrayDates = vValue.Split(';');
			  string  tmpFormat="yyyyMMdd";
                // The dot test covers the whole string, so both halves must use the same format or
                // the parse fails.
                if(vValue.IndexOf(".")>0){  tmpFormat="yyyy'.'MM'.'dd";   }
			    dateStartText.Date = DateTime.ParseExact(arrayDates[0], tmpFormat, CultureInfo.InvariantCulture);
			    dateFinishText.Date = DateTime.ParseExact(arrayDates[1], tmpFormat, CultureInfo.InvariantCulture);
           }catch(Exception ){
                 dateStartText.Date = DateTime.Now;
                 dateFinishText.Date = DateTime.Now;
            }
            lblDateStart.Text = dateStartText.Date.ToString("dd'.'MM'.'yyyy");
			lblDateFinish.Text = dateFinishText.Date.ToString("dd'.'MM'.'yyyy");
            // Styles are applied after the dates are set, so the MY branch formats the labels from
            // the new dates. A min/max value that cannot be parsed throws from here and is not
            // caught inside SetValue.
            SetParamValue();
        }
        public void SetParamValue(){
            string[] arrayPragmas = ElementStyle.Split(' ');
            // Only the Dots flag is cleared on each call. vPragmaFormat keeps "MY" once it has
            // been set.
            vPragmaDots = "";
            foreach(string tmpSingleStyle in arrayPragmas){
             if((tmpSingleStyle!=null)&&(tmpSingleStyle!="")&&(tmpSingleStyle.IndexOf("=")>=0)
                &&(tmpSingleStyle.IndexOf("=")<tmpSingleStyle.Length-1)){
                   var tmpStyleName = tmpSingleStyle.Substring(0,tmpSingleStyle.IndexOf("="));
                   var arrayPlus = tmpSingleStyle.Substring(tmpSingleStyle.IndexOf("=")+1
                          , tmpSingleStyle.Length-tmpSingleStyle.IndexOf("=")-1);
                   switch(tmpStyleName){
						// The min and max bounds go to both pickers at once, so start and finish
						// share one allowed range.
						case "min": SetupIntervalDates(arrayPlus,true); break;
						case "max": SetupIntervalDates(arrayPlus, false); break;
						case "pragma":{
							    vPragma = arrayPlus;
								var arrayPragma = arrayPlus.Split('+');
								for(var j = 0;j<arrayPragma.Length;j++){
									string tmpPragmaName = arrayPragma[j];
									switch(tmpPragmaName){
										// Month/year mode: the pickers and labels show only
										// MM/yyyy, and GetValue widens the result to whole months.
										case "MY":{
											  vPragmaFormat = tmpPragmaName;
                                              dateStartText.Format = "MM'/'yyyy";
                                              dateFinishText.Format = "MM'/'yyyy";
											  lblDateStart.Text = dateStartText.Date.ToString("MM'/'yyyy");
											  lblDateFinish.Text = dateFinishText.Date.ToString("MM'/'yyyy");
										 }break;
										case "Dots":{
											 vPragmaDots = tmpPragmaName;
										 }break;
										// Read-only mode hides the pickers and their underline and
										// shows the labels and their underline instead.
										case "ReadOnly":{
											 slDate.IsVisible = false;
											 slRowLine.IsVisible = false;
											 slLabelDate.IsVisible = true;
											 slRowPoint.IsVisible=true;
										 }break;
									} // switch(tmpPragmaName)
								} // for
						}break;
                    } // swutch(tmpStyleName)
                } // if ...	
            }   // foreach(pragmaStyle)
        }
        /// <summary>
        /// Accepts an absolute "dd.MM.yyyy" (a dot at index 2) or an offset from now. For an
        /// offset, the last character picks the unit (D, M or Y) and any other last character means
        /// days. The count is what remains after D, M, Y and '+' are removed. Example: "-10D" gives
        /// AddDays(-10), "+3M" gives AddMonths(3), and "5" falls to the default with count "5", so
        /// AddDays(5). A count that is not a number throws FormatException.
        /// </summary>
        public void SetupIntervalDates(string vStrDate,bool isMin){
			if((vStrDate!=null)&&(vStrDate!="")){
				// Offsets start from DateTime.Now, so the bound keeps the current time of day.
				DateTime tmpDate = DateTime.Now;
				if(vStrDate.IndexOf(".")==2){ tmpDate = DateTime.ParseExact(vStrDate, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture); }
				else{
				   var tmpPlus = vStrDate.Substring(vStrDate.Length-1,1);
				   var tmpCount = vStrDate.Replace("D","").Replace("M","").Replace("Y","").Replace("+","");
				   switch(tmpPlus){
						case "D": tmpDate = tmpDate.AddDays(int.Parse(tmpCount)); break;
						case "M": tmpDate = tmpDate.AddMonths(int.Parse(tmpCount)); break;
						case "Y": tmpDate = tmpDate.AddYears(int.Parse(tmpCount)); break;
				        default: tmpDate = tmpDate.AddDays(int.Parse(tmpCount)); break;
                   }
                }
				// isMin picks which bound is set; both pickers receive it.
				if(isMin){
					dateStartText.MinimumDate = tmpDate;
					dateFinishText.MinimumDate = tmpDate;
				}else{
					dateStartText.MaximumDate = tmpDate;
					dateFinishText.MaximumDate = tmpDate;
				}
            }
        }
        /// <summary>
        /// If start is later than finish, the two are swapped locally, so the returned string is
        /// already in order. The pickers are then updated on the main thread so the screen matches.
        /// </summary>
        public string GetValue(){
			var tmpDateStart = dateStartText.Date;
			var tmpDateFinish = dateFinishText.Date;
			if(tmpDateStart>tmpDateFinish){
				var tmp = tmpDateStart; tmpDateStart = tmpDateFinish;  tmpDateFinish = tmp;
				Device.BeginInvokeOnMainThread(() => { 
                    this.dateStartText.Date = tmpDateStart;
                    this.dateFinishText.Date = tmpDateFinish;
                });
            }
            // dt0 is the first day of the start month. dt2 is the last day of the finish month:
            // the first of that month plus one month minus one day, e.g. the 30th in a 30-day
            // month.
            var dt0 = new DateTime(tmpDateStart.Year,tmpDateStart.Month,1);
            var dt1 = new DateTime(tmpDateFinish.Year,tmpDateFinish.Month,1);
            var dt2 = dt1.AddMonths(1).AddDays(-1);
			var tmpValue = "";  var tmpFormat = "yyyyMMdd";
			// Dots gives yyyy.MM.dd. Either form joined by ';' is a shape SetValue can read back.
			if(vPragmaDots!=""){ tmpFormat = "yyyy'.'MM'.'dd"; }
			if(vPragmaFormat=="MY"){
				tmpValue = dt0.ToString(tmpFormat)+";"+dt2.ToString(tmpFormat);
			}else{
				tmpValue = tmpDateStart.ToString(tmpFormat)+";"+tmpDateFinish.ToString(tmpFormat);
            }
			return tmpValue;
        }
    }
	/*---------------------------------------------------------------------*/
	public class InputDateView:ContentView {
		/// <summary>
		/// These fields are set by the caller before SetValue; SetParamValue reads ElementStyle.
		/// </summary>
		public string ElementName="";
		public string ElementPrompt="";
		public string ElementStyle="";
		private string vPragma;
		private Label lblElementPrompt;
		private DatePicker dateText;
		public InputDateView(){
			this.lblElementPrompt 
                = CreatorClass.CreatorLabel(
                    new Label() {Margin = new Thickness(10, 10, 0, 0) }
                ,"HTS,FB","CentralPanel_Text","42");
            // The picker starts in day.month.year display.
            dateText = CreatorClass.CreatorDatePicker(new DatePicker(), "VC", "70", "400", "dd.MM.yyyy"); ;
			var lbl 
				= new StackLayout{Padding=0,Spacing=0,
						Children={
							this.lblElementPrompt
							,this.dateText
							,CreatorClass.CreatorEntryLine(new BoxView(), null, 0, "400")
						}
					};
            this.Content = CreatorClass.CreatorStack(lbl,null,"ListInto_Background");
        }

		/// <summary>
		/// Unlike the interval control, this only accepts dd.MM.yyyy. Null, empty or unparseable
		/// input becomes the current moment.
		/// </summary>
		public void SetValue(string vValue){
            lblElementPrompt.Text = ElementPrompt;
			if((vValue!=null)&&(vValue!="")){
                 try{
			       this.dateText.Date = DateTime.ParseExact(vValue, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture);
                 }catch(Exception ){
                       this.dateText.Date = DateTime.Now;
                 }
                }else{
			        this.dateText.Date = DateTime.Now;
			}
            SetParamValue();
        }
        public void SetParamValue(){
            string[] arrayPragmas = ElementStyle.Split(' ');
            foreach(string tmpSingleStyle in arrayPragmas){
               if((tmpSingleStyle!=null)&&(tmpSingleStyle!="")&&(tmpSingleStyle.IndexOf("=")>=0)
                  &&(tmpSingleStyle.IndexOf("=")<tmpSingleStyle.Length-1)){
                   var tmpStyleName = tmpSingleStyle.Substring(0,tmpSingleStyle.IndexOf("="));
                   var tmpPragmaStyle = tmpSingleStyle.Substring(tmpSingleStyle.IndexOf("=")+1
                          , tmpSingleStyle.Length-tmpSingleStyle.IndexOf("=")-1);
                   switch(tmpStyleName){
						case "min": SetupDate(tmpPragmaStyle,true); break;
						case "max": SetupDate(tmpPragmaStyle, false); break;
						case "pragma":{
                             this.vPragma = tmpPragmaStyle;
						     switch(vPragma){
							    case "MY":
							    case "FMY":
							    case "LMY":	this.dateText.Format = "MM'/'yyyy";  break;
							 }
						  }break;
					} // swutch(tmpStyleName)
                } // if ...	
            }   // foreach(pragmaStyle)
        }
        /// <summary>
        /// Uses the same absolute-or-offset rules as SetupIntervalDates, but applies the bound to
        /// the one picker. An empty value is skipped.
        /// </summary>
        public void SetupDate(string vStrDate,bool isMin){
            if((vStrDate!="")&&(vStrDate!="")){
                DateTime tmpDate = DateTime.Now;
                if(vStrDate.IndexOf(".")==2){
                   tmpDate = DateTime.ParseExact(vStrDate, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture);
                }else{
                   var tmpPlus = vStrDate.Substring(vStrDate.Length-1,1);
                   var tmpCount = vStrDate.Replace("D","").Replace("M","").Replace("Y","").Replace("+","");
                   switch(tmpPlus){
                       case "D": tmpDate = tmpDate.AddDays(int.Parse(tmpCount)); break;
                       case "M": tmpDate = tmpDate.AddMonths(int.Parse(tmpCount)); break;
                       case "Y": tmpDate = tmpDate.AddYears(int.Parse(tmpCount)); break;
                       default: tmpDate = tmpDate.AddDays(int.Parse(tmpCount)); break;
                   }
                }
                if(isMin){
                    dateText.MinimumDate = tmpDate;
                }else{
                    dateText.MaximumDate = tmpDate;
                }
            }
        }
        public string GetValue(){
            var dt1 = new DateTime(dateText.Date.Year, dateText.Date.Month, 1);
            var dt2 = dt1.AddMonths(1).AddDays(-1);
            var tmpValue = "";
            switch(vPragma){
                case "MY":
                case "FMY": tmpValue = dt1.ToString("dd'.'MM'.'yyyy");     break;
                case "LMY": tmpValue = dt2.ToString("dd'.'MM'.'yyyy");     break;
                default: tmpValue = dateText.Date.ToString("dd'.'MM'.'yyyy"); break;
            }
            return tmpValue;
        }
    }
	/*------------------------------------------------------------------------------------------------
				   InputIntegerView
	-------------------------------------------------------------------------------------------------*/
	public class InputIntegerView:ContentView {
        /// <summary>
        /// EntryPage is used only when ElementNext is a Button, to advance the payment flow.
        /// </summary>
        public Cards.Payments.PaymentEntryPage EntryPage;
        /// <summary>
        /// ElementNext receives focus after this entry completes; null ends the chain.
        /// </summary>
        public View ElementNext;
	    public string ElementName="";
	    public string ElementPrompt="";
	    public string ElementStyle="";
        private string ElementPragma="";
        private Label  lblElementPrompt;
        private Entry  entryText;
        public InputIntegerView() : base(){
            this.lblElementPrompt 
                = CreatorClass.CreatorLabel(
                    new Label() {Margin = new Thickness(10, 10, 0, 0) }
                    , "HTS,FB", "CentralPanel_Text", "42"
                );
            // The entry starts with "0". Text changes are handled by OnIntegerTextChanged and
            // completion by OnEntryCompleted.
            entryText = CreatorClass.CreatorEntry(
                new ExtendedEntry() { Text="0" }
                , "HFE,HTS", "Numeric", "70", ""
                , evChange: OnIntegerTextChanged, ev: OnEntryCompleted
            );
            var lblLine = CreatorClass.CreatorStack(
                new StackLayout{Padding=0,Spacing=0,Margin=new Thickness(0,0,20,0),Children={
                        this.lblElementPrompt
                        ,this.entryText
                        ,CreatorClass.CreatorEntryLine(new BoxView())  
                    }
                },null,"ListInto_Background"
            );
            this.Content = lblLine;
        }
        public void SetValue(string vValue){
            lblElementPrompt.Text = ElementPrompt;
            entryText.HorizontalTextAlignment = TextAlignment.End;
            SetParamValue();
            this.entryText.Text = ReformatValue(vValue);
        }
        private string ReformatValue(string tmpNewText){
            tmpNewText = tmpNewText.Trim().Replace(" ", "");
            switch(ElementPragma){
                case "Card":{
                        if(StrUtilsClass.StrIsDigitsOnly(tmpNewText)){
                            tmpNewText = StrUtilsClass.Substr(tmpNewText, 0, 4) + " " + StrUtilsClass.Substr(tmpNewText, 4, 4) + " " +
                               StrUtilsClass.Substr(tmpNewText, 8, 4) + " " + StrUtilsClass.Substr(tmpNewText, 12, 4);
                        }
                   }break;
                case "BankAccount":{
                        if(StrUtilsClass.StrIsDigitsOnly(tmpNewText)){
                            tmpNewText = StrUtilsClass.Substr(tmpNewText, 0, 4) + " " + StrUtilsClass.Substr(tmpNewText, 4, 1) + " " +
                              StrUtilsClass.Substr(tmpNewText, 5, 9);
                        }
                   }break;
                case "PhoneNumber":{
                        if(StrUtilsClass.StrIsDigitsOnly(tmpNewText)){
                            tmpNewText = StrUtilsClass.Substr(tmpNewText, 0, 5) + " " + StrUtilsClass.Substr(tmpNewText, 5, 9);
                        }
                   }break;
                case "LastLetter":{
                   }break;
            }
            return tmpNewText.Trim();
        }
        /// <summary>
        /// Rewrites the entry on each change using the same grouping as ReformatValue. Writing Text
        /// fires this handler again, but that pass builds the same string, so the text settles. In
        /// the digit-only branches, text containing other characters is left as typed. LastLetter
        /// writes back any text without spaces.
        /// </summary>
        private void OnIntegerTextChanged(object sender, TextChangedEventArgs e){
            Entry entryElement = (Entry)sender;
            var tmpNewText = e.NewTextValue.Trim().Replace(" ", "");
            switch(ElementPragma){
                case "LastLetter":{
                        entryElement.Text = tmpNewText;
                   }break;
                case "Card":{
                        if(StrUtilsClass.StrIsDigitsOnly(tmpNewText)){
                            tmpNewText = StrUtilsClass.Substr(tmpNewText, 0, 4) + " " + StrUtilsClass.Substr(tmpNewText, 4, 4) + " " +
                               StrUtilsClass.Substr(tmpNewText, 8, 4) + " " + StrUtilsClass.Substr(tmpNewText, 12, 4);
                            entryElement.Text = tmpNewText.Trim();
                        }
                   }break;
                case "BankAccount":{
                        if(StrUtilsClass.StrIsDigitsOnly(tmpNewText)){
                            tmpNewText = StrUtilsClass.Substr(tmpNewText, 0, 4) + " " + StrUtilsClass.Substr(tmpNewText, 4, 1) + " " +
                              StrUtilsClass.Substr(tmpNewText, 5, 9);
                            entryElement.Text = tmpNewText.Trim();
                        }
                   }break;
                // TaxCode and the default branch only strip spaces from digit-only text and never
                // group it.
                case "TaxCode":{
                        if(StrUtilsClass.StrIsDigitsOnly(tmpNewText)){
                            entryElement.Text = tmpNewText;
                        }
                   }break;
                case "PhoneNumber":{
                        if(StrUtilsClass.StrIsDigitsOnly(tmpNewText)){
                            tmpNewText = StrUtilsClass.Substr(tmpNewText, 0, 5) + " " + StrUtilsClass.Substr(tmpNewText, 5, 9);
                            entryElement.Text = tmpNewText.Trim();
                        }
                   }break;
                default:{
                        if(StrUtilsClass.StrIsDigitsOnly(tmpNewText)){
                            entryElement.Text = tmpNewText;
                        }
                   }break;
            }
        }
        /// <summary>
        /// Drops focus from this entry and passes it to ElementNext by matching its exact runtime
        /// type name. A subclass name matches no case and does nothing. A Button target instead
        /// calls EntryPage.DoOnPaymentNext when EntryPage is set.
        /// </summary>
        private void OnEntryCompleted(object sender,EventArgs e){
            if(this.entryText.IsFocused){
                try{ this.entryText.Unfocus();  }catch{}
            }
            if(ElementNext==null)return;
            var tmpTypeName = "";
            try{
                tmpTypeName = ElementNext.GetType().Name;
            }catch(Exception ){ tmpTypeName=""; }
            switch(tmpTypeName){
                case "InputTextView":{ ((InputTextView)ElementNext).DoActivateField();   } break;
                case "InputIntegerView":{ ((InputIntegerView)ElementNext).DoActivateField();   } break;
                case "InputMoneyView":{ ((InputMoneyView)ElementNext).DoActivateField();   } break;
                case "Button":{ if(EntryPage!=null)EntryPage.DoOnPaymentNext();   } break;
            }
        }
        /// <summary>
        /// Waits one second before focusing. Being async void, it is not awaited by
        /// OnEntryCompleted, and any exception from Focus is swallowed.
        /// </summary>
        public async void DoActivateField(){
            await Task.Delay(1000);
            try{
              this.entryText.Focus();
            }catch{}
        }
        public void SetParamValue(){
           foreach(string tmpStyleValue in this.ElementStyle.Split(' ')){
              if((tmpStyleValue!=null)&&(tmpStyleValue!="")&&(tmpStyleValue.IndexOf("=")>=0)
                      &&(tmpStyleValue.IndexOf("=")<tmpStyleValue.Length-1)){
                  var tmpStyleName = tmpStyleValue.Substring(0,tmpStyleValue.IndexOf("="));
                  var tmpPragmaStyle = tmpStyleValue.Substring(tmpStyleValue.IndexOf("=")+1
                        , tmpStyleValue.Length-tmpStyleValue.IndexOf("=")-1);
                  if(tmpStyleName=="pragma"){
                      this.ElementPragma = tmpPragmaStyle;
                      switch(tmpPragmaStyle){
                         case "LastLetter":
                              entryText.Keyboard = Keyboard.Text;
                              entryText.HorizontalTextAlignment = TextAlignment.Center;
                              break;
                          case "Card":
                              entryText.Keyboard = Keyboard.Numeric;
                              entryText.HorizontalTextAlignment = TextAlignment.Center;
                              break;
                         case "BankAccount":
                              entryText.Keyboard = Keyboard.Numeric;
                              entryText.HorizontalTextAlignment = TextAlignment.Start;
                              break;
                         case "TaxCode":
                              entryText.Keyboard = Keyboard.Numeric;
                              entryText.HorizontalTextAlignment = TextAlignment.Start;
                              break;
                         case "PhoneNumber":
                              entryText.Keyboard = Keyboard.Telephone;
                              entryText.HorizontalTextAlignment = TextAlignment.Start;
                              break;
                         default:
                              entryText.Keyboard = Keyboard.Numeric;
                              entryText.HorizontalTextAlignment = TextAlignment.End;
                              break;
                      }
                   } // if tmpStyleName = pragma
               } // if tmpStyle not nothing
            } // foreach styles
            
        }
        /// <summary>
        /// Returns the text exactly as displayed, including grouping spaces, e.g. "1111 2222 3333
        /// 4444" for a Card.
        /// </summary>
        public string GetValue(){
            return this.entryText.Text;
        }
    }

    
}
