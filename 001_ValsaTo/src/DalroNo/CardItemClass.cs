/*
 * Holds one card's data as raw strings, mostly codes such as "0" and "1", and exposes read-only
 * computed properties that a Xamarin.Forms view can bind to: formatted numbers and amounts,
 * colors, images and visibility flags for panels and buttons. The status checks
 * (statcode_isactive, statcode_isclosed, statcode_isblocked) and the additional flag feed most of
 * the button and panel flags, often through each other. Only the visible_return setter raises
 * PropertyChanged, so the other computed properties are not re-announced when the fields they read
 * change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.Linq;
using Cards.Utils;

namespace DalroNo
{
	public class CardItemClass : INotifyPropertyChanged
	{
		/// <summary>
		/// Plain field, not a property; when true it shows the debit option whatever debsource
		/// holds, though closed cards still hide it (see is_debetable_visible).
		/// </summary>
		public bool alwaysDebetable;
		public string id { get; set; }
		public string number { get; set; }
		public string fullnumber { get; set; }
		public string fullnumberprev { get; set; }
		public string fullnumbernext { get; set; }
		public string accountid { get; set; }
		public string accountnum { get; set; }
		public string curriso { get; set; }
		public string currnbu { get; set; }
		public string expdate { get; set; }
		public string name { get; set; }
		public string docnum { get; set; }
		public string docdate { get; set; }
		public string additional { get; set; }
		public string chargeable { get; set; }
		public string statcode { get; set; }
		public string stattext { get; set; }
		public string debt { get; set; }
		public string isvirtual { get; set; }
		public string ishavecvv { get; set; }
		public string pcdate { get; set; }
		public string pctime { get; set; }
		public string pcrest { get; set; }
		public string date { get; set; }
		public string time { get; set; }
		public string rest { get; set; }
		public string availamount { get; set; }
		public string availonline { get; set; }
		public string availdate { get; set; }
		public string availtime { get; set; }
		public string amountmin { get; set; }
		public string amounthold { get; set; }
		public string amountother { get; set; }
		public string productid { get; set; }
		public string productname { get; set; }
		public string deviceid { get; set; }
		public string overdraft { get; set; }
		public string debetable { get; set; }
		public string creditable { get; set; }
		public string isclosed { get; set; }
		public string debsource { get; set; }
		public string iban { get; set; }
		public string limitexists { get; set; }
		public string limitcashamount { get; set; }
		public string limitcashcount { get; set; }
		public string limitposamount { get; set; }
		public string limitposcount { get; set; }
		public string limitperiod { get; set; }
		public string limitfinish { get; set; }
		public string iszp { get; set; }
		public string mbwork { get; set; }
		public string overamount { get; set; }
		public string overdate { get; set; }
		public string overfindate { get; set; }
		public string procrest { get; set; }
		public string mustproc { get; set; }

		/// <summary>
		/// True for any value other than "0", including null or empty.
		/// </summary>
		public bool procrest_visible
		{
			get
			{
				return (procrest != "0"); 
			}
		}

		public bool mustproc_visible
		{
			get
			{
				return (mustproc == "1");
			}
		}

		public string procresttext
		{
			get
			{
				// The localized label is followed by the fixed text " до ", the raw procrest value
				// and " %"; procrest is not reformatted.
				return Cards.LocalesClass.GetMessage("CardProcRest") + " до " + procrest + " %";
			}
		}

		public string oinrb24 { get; set; }
		public string clinrb24 { get; set; }
		public string overexists { get; set; }
		public string overrb24 { get; set; }
		/// <summary>
		/// The rb24 flags follow one pattern: "1" turns the flag on, except isoverrb24, which is on
		/// for anything but "0".
		/// </summary>
		public bool openrb24
		{
			get
			{
				return (oinrb24 == "1");
			}
		}
		public bool closerb24
		{
			get
			{
				return (clinrb24 == "1");
			}
		}
		public bool hasover
		{
			get
			{
  			return (overexists == "1");
			}
		}
		public bool isoverrb24
		{
			get
			{
				return (overrb24 != "0");
			}
		}

		/// <summary>
		/// Public backing field for the face/back toggle; writing it directly skips the
		/// notifications raised by visible_return.
		/// </summary>
		public bool _visible_return = false;
		/// <summary>
		/// The setter announces visible_face and visible_oborot, the two derived names the view
		/// reads, and only when the value actually changes.
		/// </summary>
		public bool visible_return
		{
			get
			{
				return _visible_return;
			}
			set
			{
				if (value != _visible_return)
				{
					_visible_return = value;
					OnPropertyChanged("visible_face");
					OnPropertyChanged("visible_oborot");
				}
			}
		}
		/// <summary>
		/// Always the opposite of visible_oborot, so exactly one side of the card is shown at a
		/// time.
		/// </summary>
		public bool visible_face
		{
			get
			{
				return !visible_return;
			}
		}
		public bool visible_oborot
		{
			get
			{
				return visible_return;
			}
		}
		private string formatMoneyIntStr(string intStrValue)
		{
			return Cards.Utils.StrUtilsClass.StrToMoneyStr(intStrValue);
		}

		private string formatMoneyIntStrWithCurrency(string intStrValue)
		{
			// Appends a space and the ISO currency code to the money string built by
			// StrToMoneyStr.
			return formatMoneyIntStr(intStrValue) + " " + this.curriso;
		}

		private FormattedString formatMoneyIntStr_asFS(string intStrValue)
		{
			// Passes StrToMoneyFmtStr a size that GetRealHeightSize derives from the base value
			// 36.
			return Cards.Utils.StrUtilsClass.StrToMoneyFmtStr(intStrValue, PrgConstants.GetRealHeightSize("36"));
		}
		public string restcurriso_formattedstr
		{
			get
			{
				return formatMoneyIntStrWithCurrency(this.rest);
			}
		}
		/// <summary>
		/// Uses the plain string formatter rather than the FormattedString one; the string is
		/// converted through Xamarin.Forms' implicit string-to-FormattedString operator.
		/// </summary>
		public FormattedString availamount_FS
		{
			get
			{
				return formatMoneyIntStr(this.availamount);
			}
		}
		public FormattedString availonline_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.availonline);
			}
		}
		public FormattedString rest_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.rest);
			}
		}
		public FormattedString overdraft_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.overdraft);
			}
		}
		public FormattedString amounthold_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.amounthold);
			}
		}
		public FormattedString amountmin_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.amountmin);
			}
		}
		public FormattedString amountother_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.amountother);
			}
		}
		public FormattedString limitcashamount_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.limitcashamount);
			}
		}
		public FormattedString limitposamount_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.limitposamount);
			}
		}
		public FormattedString overamount_FS
		{
			get
			{
				return formatMoneyIntStr_asFS(this.overamount);
			}
		}
		/// <summary>
		/// Splits the number into three groups of four characters plus the remainder, joined by
		/// single spaces; a 16-digit number gives four groups of four.
		/// </summary>
		public string number_formattedstr
		{
			get
			{
				return Cards.Utils.StrUtilsClass.Substr(this.number, 0, 4) + " " +
						  Cards.Utils.StrUtilsClass.Substr(this.number, 4, 4) + " " +
						  Cards.Utils.StrUtilsClass.Substr(this.number, 8, 4) + " " +
						  Cards.Utils.StrUtilsClass.Substr(this.number, 12, 100);
			}
		}
		public string fullnumber_formattedstr
		{
			get
			{
				return Cards.Utils.StrUtilsClass.Substr(this.fullnumber, 0, 4) + " " +
						  Cards.Utils.StrUtilsClass.Substr(this.fullnumber, 4, 4) + " " +
						  Cards.Utils.StrUtilsClass.Substr(this.fullnumber, 8, 4) + " " +
						  Cards.Utils.StrUtilsClass.Substr(this.fullnumber, 12, 100);
			}
		}
		public string numbercurriso_formattedstr
		{
			get
			{
				return this.number_formattedstr + " / " + this.curriso;
			}
		}
		public string accountnumcurriso_formattedstr
		{
			get
			{
				return this.accountnum + " / " + this.curriso;
			}
		}
		/// <summary>
		/// An empty availtime yields the date alone; otherwise the first five characters of the
		/// time come first, e.g. "14:05:33" with date D gives "14:05 D".
		/// </summary>
		public string availdatetime_formattedstr
		{
			get
			{
				if (this.availtime == "")
				{ 
					return this.availdate;
				}
				else
				{
					return Cards.Utils.StrUtilsClass.Substr(this.availtime, 0, 5) + " " + this.availdate;
				}
			}
		}
		public string availondatetime_formattedstr
		{
			get
			{
				return Cards.LocalesClass.GetMessage("AvailiableOn") + " " + availdatetime_formattedstr;
			}
		}
		/// <summary>
		/// These positions start at -1 and are assigned outside this class.
		/// </summary>
		public int _count { get; set; } = -1;
		public int _currnum { get; set; } = -1;
		public int numbefore { get; set; } = -1;
		public int numafter { get; set; } = -1;
		public bool availonline_isvisible
		{
			get
			{
				// Shown only when the online amount differs from availamount and financial data is
				// visible, i.e. additional is "0".
				return (availonline != availamount && financyaldata_isvisible);
			}
		}
		public bool overdraft_isvisible
		{
			get
			{
				return (overdraft != "0");
			}
		}
		public bool amounthold_isvisible
		{
			get
			{
				return (amounthold != "0");
			}
		}
		public bool amountmin_isvisible
		{
			get
			{
				return (amountmin != "0");
			}
		}
		public bool financyaldata_isvisible
		{
			get
			{
				return (additional == "0");
			}
		}
		public bool financyallimitdata_isvisible
		{
			get
			{
				// Limit data needs both the financial-data condition and currnbu equal to "980".
				return (financyaldata_isvisible && currnbu == "980");
			}
		}
		public bool additionalcard_isvisible
		{
			get
			{
				return (additional == "1");
			}
		}
		public bool activecard_isvisible
		{
			get
			{
				return (statcode_isactive);
			}
		}
		public bool limitcard_isvisible
		{
			get
			{
				return (limitexists == "1");
			}
		}
		public bool limitcard_notvisible
		{
			get
			{
				return (!limitcard_isvisible);
			}
		}
		public bool overpaydata_isvisible
		{
			get
			{
				// Needs additional "0" plus at least one overpayment value: a non-zero overamount
				// or a non-empty overdate or overfindate.
				return (additional == "0" && (overamount != "0" || overdate != "" || overfindate != ""));
			}
		}
		public bool cardforclose_isvisible
		{
			get
			{
				// Closing is offered when the card is active or mbwork is "1", it is not
				// additional, and overexists is not "1".
				return ((activecard_isvisible || mbwork == "1") && additional == "0" && !hasover);
			}
		}
		public bool cardforperevip_isvisible
		{
			get
			{
				// Offered when setup is available or mbwork is "1", and only for non-virtual cards
				// (isvirtual "0").
				return ((availiable_setup || mbwork == "1") && isvirtual == "0");
			}
		}
		public bool cardnum_isvisible { get; set; }
		/// <summary>
		/// Checks run in a fixed order, so the first match wins: leading 4 is Visa; 34-37 AmEx; 50,
		/// 56-58 or leading 6 Maestro; 51-55 or 2221-2720 MasterCard; otherwise empty. "2300..."
		/// fails the first three tests, and 2300 lies in 2221-2720, so it gives MasterCard.
		/// int.Parse needs the leading characters of number to be digits.
		/// </summary>
		public string cardsystemname
		{
			get
			{
				int first1_n = int.Parse(Cards.Utils.StrUtilsClass.Substr(this.number, 0, 1));
				int first2_n = int.Parse(Cards.Utils.StrUtilsClass.Substr(this.number, 0, 2));
				int first4_n = int.Parse(Cards.Utils.StrUtilsClass.Substr(this.number, 0, 4));
				if (first1_n == 4)
				{
					return "Visa";
				}
				else
				{
					if (new int[] { 34, 35, 36, 37 }.Contains(first2_n))
					{
						return "AmEx";
					}
					else
					{
						if (new int[] { 50, 56, 57, 58 }.Contains(first2_n) || first1_n == 6)
						{
							return "Maestro";
						}
						else
						{
							if (new int[] { 51, 52, 53, 54, 55 }.Contains(first2_n) || (first4_n >= 2221 && first4_n <= 2720))
							{
								return "MasterCard";
							}
							else
							{
								return "";
							}
						}
					}
				}
			}
		}
		public ImageSource cardimage
		{
			get
			{
				int ind = 0;
				// CardImageExists looks up fullnumber and returns an index into RootPg.sprBinCard;
				// without a match, an embedded resource chosen from number is used.
				if (CommUtilsClass.CardImageExists(this.fullnumber, out ind))
				{
					return ValsaTo.App.RootPg.sprBinCard[ind].imagelic;
				}
				else
				{
					return ImageSource.FromResource(CommUtilsClass.GetCardImageSource(this.number));
				}
			}
		}
		public ImageSource cardimageret
		{
			get
			{
				int ind = 0;
				if (CommUtilsClass.CardImageExists(this.fullnumber, out ind))
				{
					// Same lookup as cardimage, but it returns the reverse-side image.
					return ValsaTo.App.RootPg.sprBinCard[ind].imagereturn;
				}
				else
				{
					return ImageSource.FromResource(CommUtilsClass.GetCardImageSourceReturn(this.number));
				}
			}
		}
		public string cardpageheader_formattedstr
		{
			get
			{
				// Masks the number as its first four and last four characters around "*", then "/"
				// and the currency, and inserts this into the localized HeaderCard format; number
				// must be at least four characters long or Substring throws.
				return string.Format(
						Cards.LocalesClass.GetMessage("HeaderCard"),
						this.number.Substring(0,4) + "*" + this.number.Substring(this.number.Length-4,4)
						 + "/" + this.curriso
						);
			}
		}
		public string holdername_formattedstr
		{
			get
			{
				// Returns the text before the first ", " in productname, trimmed; with no
				// separator the whole name is returned untrimmed.
				string a = this.productname;
				string[] na = a.Split(new string[] { ", " }, StringSplitOptions.None);
				if (na.Count() != 0)
				{
					a = na[0].Trim();
				}
				return a;
			}
		}
		public string productname_formattedstr
		{
			get
			{
				// Drops the first and last ", "-separated parts: "A, B, C, D" gives "B, C". With
				// two parts the first Join is empty, so the fallback gives "B" for "A, B"; a
				// single part returns productname unchanged.
				string a = this.productname;
				string[] na = a.Split(new string[] { ", " }, StringSplitOptions.None);
				int n = na.Count();
				if (n > 1)
				{
					a = string.Join(", ", na, 1, n - 2);
					if (a == "")
					{
						a = string.Join(", ", na, 1, n - 1);
					}
				}
				return a;
			}
		}
		public string cardtypename_formattedstr
		{
			get
			{
				// Takes the third ", "-separated part when there are more than two parts,
				// otherwise falls back to the scheme name derived from the card number.
				string a = this.productname;
				string[] na = a.Split(new string[] { ", " }, StringSplitOptions.None);
				if (na.Count() > 2)
				{
					a = na[2].Trim();
				}
				else
				{
					a = cardsystemname;
				}
				return a;
			}
		}
		public Color rest_colorvalue
		{
			get
			{
				// rest must be an integer string for long.Parse; a negative balance gets the
				// CentralPanel_IconInfo color, zero or positive the CentralPanel_TextAdd color.
				if (long.Parse(rest) < 0)
				{
					return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconInfo"));
				}
				return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_TextAdd"));
			}
		}
		public Color amountmin_colorvalue
		{
			get
			{
				// Any non-zero minimum amount is highlighted with the same color used for a
				// negative balance.
				if (long.Parse(amountmin) != 0)
				{
					return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconInfo"));
				}
				return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_TextAdd"));
			}
		}
		public bool statcode_isactive
		{
			get
			{
				// Status codes as this class reads them: "2" active, "0" blocked, and "1" counts
				// as closed only when isclosed is also "1".
				return (statcode == "2");
			}
		}
		public bool statcode_isblocked
		{
			get
			{
				return (statcode == "0");
			}
		}
		public bool statcode_isunavailiable
		{
			get
			{
				return statcode != "0" && statcode == "2";
			}
		}
		public bool statcode_isclosed
		{
			get
			{
				return (statcode == "1" && isclosed == "1");
			}
		}
		public bool iszp_active
		{
			get
			{
				// Requires the card not to be closed, iszp to be "1" or "2", and additional to be
				// "0".
				return !statcode_isclosed && (iszp == "1" || iszp == "2") && financyaldata_isvisible;
			}
		}
		public bool is_cvvbutton_visible
		{
			get
			{
				// The CVV button applies only to virtual cards that report a CVV.
				return !statcode_isclosed && isvirtual == "1" && ishavecvv == "1";
			}
		}
		public bool is_pinbutton_visible
		{
			get
			{
				return !statcode_isclosed && isvirtual == "0";
			}
		}
		public bool is_blockbutton_visible
		{
			get
			{
				return !statcode_isclosed && statcode_isactive;
			}
		}
		public bool is_unblockbutton_visible
		{
			get
			{
				// Unblocking from this button needs a blocked status and mbwork "1";
				// availiable_unblock applies its own separate rules.
				return statcode_isblocked && mbwork == "1";
			}
		}
		public bool is_debetable_visible
		{
			get
			{
				return (debsource == "1" || alwaysDebetable) && !statcode_isclosed;
			}
		}
		public bool is_over_visible
		{
			get
			{
				return !statcode_isclosed && iszp_active;
			}
		}
		public Color stattext_colorvalue
		{
			get
			{
				if (statcode_isactive)
				{
					return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive"));
				}
				return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
			}
		}
		public bool stattext_visible
		{
			get
			{
				// Status text is shown for every status other than active.
				if (statcode_isactive)
				{
  				return false;
				}
				return true;
			}
		}
		public Color name_white_colorvalue
		{
			get
			{
				if (statcode_isactive)
				{
					return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"));
				}
				return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
			}
		}
		public Color name_blue_colorvalue
		{
			get
			{
				if (statcode_isactive)
				{
					return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_TextAdd"));
				}
				return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
			}
		}
		public bool availiable_setup
		{
			get
			{
				// An inactive card never allows setup; an active card does unless it is additional
				// ("1") and chargeable is "1". Example: active, additional "1", chargeable "0"
				// gives true.
				if (!statcode_isactive)
				{
					return false;
				}
				else
				{
					if (additional == "0")
					{
						return true;
					}
					else
					{
						if (additional == "1" && this.chargeable == "1")
						{
							return false;
						}
						else
						{
							return true;
						}
					}
				}
			}
		}
		public bool availiable_unblock
		{
			get
			{
				// Not closed, blocked, and either not additional or not chargeable; for example
				// blocked with additional "1" and chargeable "1" gives false.
				if (statcode_isclosed)
				{
					return false;
				}
				else
				{
					if (!statcode_isblocked)
					{
						return false;
					}
					else
					{
						if (additional == "0")
						{
							return true;
						}
						else
						{
							if (chargeable == "1")
							{
								return false;
							}
							else
							{
								return true;
							}
						}
					}
				}
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Copies the handler to a local before the null check, so a subscriber removed in
			// between cannot turn it null before the call; CallerMemberName supplies the caller's
			// name when no name is passed.
			PropertyChangedEventHandler changed = PropertyChanged;

			if (changed != null)
				changed(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
