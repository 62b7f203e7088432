/*
 * Holds one operation record as a set of string fields, plus computed properties that turn those
 * strings into colors, glyph strings and formatted text for Xamarin.Forms bindings. Plain data
 * properties are filled by callers and are read back unchanged. The computed properties work them
 * out again on every read: status codes are mapped to color keys that
 * PrgConstants.GetMessageSelect resolves to hex, hex code strings are turned into single glyphs
 * with a fallback, and amounts are split so their last two characters are bold. Only isOn raises
 * PropertyChanged; it also signals the properties that are shown from its state.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace DalroNo
{
    /// <summary>
    /// Implements INotifyPropertyChanged, but only the isOn setter raises the event. A bound view
    /// sees later changes to any other property only when it reads the item again.
    /// </summary>
    public class OperationItemClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Every string backing field starts as "" rather than null. formatamount, formatfee and
        /// the hex parsers depend on this unless a caller assigns null.
        /// </summary>
        private string _id = "";
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _dateplat = "";
        public string dateplat
        {
            get { return _dateplat; }
            set { _dateplat = value; }
        }

        private string _timeplat = "";
        public string timeplat
        {
            get { return _timeplat; }
            set { _timeplat = value; }
        }

        private string _nameshort = "";
        public string nameshort
        {
            get { return _nameshort; }
            set { _nameshort = value; }
        }

        private string _nameplat = "";
        public string nameplat
        {
            get { return _nameplat; }
            set { _nameplat = value; }
        }

        private string _nameplatext = "";
        public string nameplatext
        {
            get { return _nameplatext; }
            set { _nameplatext = value; }
        }

        private string _destination = "";
        public string destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        /// <summary>
        /// destinationext is read in two different ways: isprint compares it with "0", and
        /// transfertext parses it as a hexadecimal code point.
        /// </summary>
        private string _destinationext = "";
        public string destinationext
        {
            get { return _destinationext; }
            set { _destinationext = value; }
        }

        /// <summary>
        /// Read by formatamount, which measures and slices this string. A null value makes that
        /// getter throw.
        /// </summary>
        private string _amountpay = "";
        public string amountpay
        {
            get { return _amountpay; }
            set { _amountpay = value; }
        }

        private string _amountpaystr = "";
        public string amountpaystr
        {
            get { return _amountpaystr; }
            set { _amountpaystr = value; }
        }

        private string _amountrest = "";
        public string amountrest
        {
            get { return _amountrest; }
            set { _amountrest = value; }
        }

        private string _amountreststr = "";
        public string amountreststr
        {
            get { return _amountreststr; }
            set { _amountreststr = value; }
        }

        /// <summary>
        /// Read by formatfee under the same rules as amountpay in formatamount.
        /// </summary>
        private string _amountpayfee = "";
        public string amountpayfee
        {
            get { return _amountpayfee; }
            set { _amountpayfee = value; }
        }

        private string _amountpayfeestr = "";
        public string amountpayfeestr
        {
            get { return _amountpayfeestr; }
            set { _amountpayfeestr = value; }
        }

        private string _currency = "";
        public string currency
        {
            get { return _currency; }
            set { _currency = value; }
        }

        private string _currencyiso = "";
        public string currencyiso
        {
            get { return _currencyiso; }
            set { _currencyiso = value; }
        }

        private string _currencyrec = "";
        public string currencyrec
        {
            get { return _currencyrec; }
            set { _currencyrec = value; }
        }

        private string _currencyreciso = "";
        public string currencyreciso
        {
            get { return _currencyreciso; }
            set { _currencyreciso = value; }
        }

        private string _candel = "";
        public string candel
        {
            get { return _candel; }
            set { _candel = value; }
        }

        /// <summary>
        /// Compared as an exact string in statuscolor and statuscolortext. A value with padding or
        /// a sign, such as " 100" or "+100", does not match its case and falls to the default
        /// branch.
        /// </summary>
        private string _status = "";
        public string status
        {
            get { return _status; }
            set { _status = value; }
        }

        private string _statustext = "";
        public string statustext
        {
            get { return _statustext; }
            set { _statustext = value; }
        }

        private string _countoper = "";
        public string countoper
        {
            get { return _countoper; }
            set { _countoper = value; }
        }

        private string _serviceid = "";
        public string serviceid
        {
            get { return _serviceid; }
            set { _serviceid = value; }
        }

        private string _elementserviceid = "";
        public string elementserviceid
        {
            get { return _elementserviceid; }
            set { _elementserviceid = value; }
        }

        private string _variantid = "";
        public string variantid
        {
            get { return _variantid; }
            set { _variantid = value; }
        }

        private string _isschedule = "";
        public string isschedule
        {
            get { return _isschedule; }
            set { _isschedule = value; }
        }

        private string _srctype = "";
        public string srctype
        {
            get { return _srctype; }
            set { _srctype = value; }
        }

        private string _srcname = "";
        public string srcname
        {
            get { return _srcname; }
            set { _srcname = value; }
        }

        private string _srcnumber = "";
        public string srcnumber
        {
            get { return _srcnumber; }
            set { _srcnumber = value; }
        }

        private string _datefinish = "";
        public string datefinish
        {
            get { return _datefinish; }
            set { _datefinish = value; }
        }

        private string _datenextstart = "";
        public string datenextstart
        {
            get { return _datenextstart; }
            set { _datenextstart = value; }
        }

        private string _image = "";
        public string image
        {
            get { return _image; }
            set { _image = value; }
        }

        private string _schedule_date = "";
        public string schedule_date
        {
            get { return _schedule_date; }
            set { _schedule_date = value; }
        }

        private string _schedule_dom = "";
        public string schedule_dom
        {
            get { return _schedule_dom; }
            set { _schedule_dom = value; }
        }

        private string _schedule_dow = "";
        public string schedule_dow
        {
            get { return _schedule_dow; }
            set { _schedule_dow = value; }
        }

        private string _schedule_datefinish = "";
        public string schedule_datefinish
        {
            get { return _schedule_datefinish; }
            set { _schedule_datefinish = value; }
        }

        private string _schedule_until = "";
        public string schedule_until
        {
            get { return _schedule_until; }
            set { _schedule_until = value; }
        }

        private string _schedule_enablecredit = "";
        public string schedule_enablecredit
        {
            get { return _schedule_enablecredit; }
            set { _schedule_enablecredit = value; }
        }

        private string _schedule_enablecrd = "";
        public string schedule_enablecrd
        {
            get { return _schedule_enablecrd; }
            set { _schedule_enablecrd = value; }
        }

        private string _schedule_id = "";
        public string schedule_id
        {
            get { return _schedule_id; }
            set { _schedule_id = value; }
        }

        private string _schedule_name = "";
        public string schedule_name
        {
            get { return _schedule_name; }
            set { _schedule_name = value; }
        }

        private string _schedule_time = "";
        public string schedule_time
        {
            get { return _schedule_time; }
            set { _schedule_time = value; }
        }

        private string _schedule_action = "";
        public string schedule_action
        {
            get { return _schedule_action; }
            set { _schedule_action = value; }
        }

        private string _schedule_nday = "";
        public string schedule_nday
        {
            get { return _schedule_nday; }
            set { _schedule_nday = value; }
        }

        private string _schedule_id2 = "";
        public string schedule_id2
        {
            get { return _schedule_id2; }
            set { _schedule_id2 = value; }
        }

        private string _schedule_acc2 = "";
        public string schedule_acc2
        {
            get { return _schedule_acc2; }
            set { _schedule_acc2 = value; }
        }

        private string _schedule_curr2 = "";
        public string schedule_curr2
        {
            get { return _schedule_curr2; }
            set { _schedule_curr2 = value; }
        }
        #region Работа с меню
        /// <summary>
        /// Starts as true, while isHeader below starts as false. The two are independent, and
        /// nothing here keeps them opposite, so any caller that changes one must also set the
        /// other.
        /// </summary>
        private Boolean _isNotHeader = true;
        public Boolean isNotHeader
        {
            get { return _isNotHeader; }
            set { _isNotHeader = value; }
        }

        public Boolean isHeader { get; set; }

        /// <summary>
        /// Changed only through isOn, which raises the notifications.
        /// </summary>
        private Boolean _isOn;
        /// <summary>
        /// The setter does nothing when the value is unchanged, so assigning the same value twice
        /// raises no events. On a real change it signals isOn and three computed properties. In the
        /// code shown, only selectcolor of those three actually reads isOn.
        /// </summary>
        public Boolean isOn
        {
            get { return _isOn; }
            set
            {
                if (value != _isOn)
                {
                    _isOn = value;
                    OnPropertyChanged("isOn");
                    OnPropertyChanged("isonimage");
                    OnPropertyChanged("isoncolor");
                    OnPropertyChanged("selectcolor");
                }
            }
        }

        /// <summary>
        /// True for any destinationext other than exactly "0", including the initial value. A value
        /// of "00" also counts as true, because this is a string comparison and not a numeric one.
        /// </summary>
        public Boolean isprint { get { if (destinationext != "0") return true; return false; } }

        public int selected { get; set; }
        /// <summary>
        /// Returns "X" only when selected is exactly 1. Zero, 2 and negative values all give "O".
        /// </summary>
        public string selectedtext
        {
            get
            {
                if (selected == 1) return "X";
                return "O";
            }
        }


        /// <summary>
        /// Starts at -1 rather than the int default of 0.
        /// </summary>
        public int _currnumber { get; set; } = -1;

        public ImageSource moreinfo { get; set; }

        /// <summary>
        /// Always returns null, so a bound Image shows nothing, even though isOn raises a
        /// notification for this property.
        /// </summary>
        public ImageSource isonimage
        {
            get { return null; }
        }

        /// <summary>
        /// Looks up the "StatusError_Text" key on every read and does not depend on isOn, so it
        /// returns the same color whatever the item's state.
        /// </summary>
        public Color isoncolor
        {
            get { return Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text")); }
        }

        /// <summary>
        /// Parses emblemaimage as hexadecimal without any "0x" prefix and returns the character at
        /// that code point. For example, "F058" parses to 0xF058 and becomes the one-character
        /// string U+F058. Any exception leads to the fallback glyph. That covers an empty or
        /// non-hex string (FormatException), more than eight digits (OverflowException), and a
        /// surrogate, a value above 0x10FFFF or a negative result such as "FFFFFFFF" giving -1
        /// (ArgumentOutOfRangeException).
        /// </summary>
        public string emblemaworktrend
        {
            get
            {
                try
                {
                    return Char.ConvertFromUtf32(int.Parse(emblemaimage, System.Globalization.NumberStyles.HexNumber));
                }
                catch
                {
                    return "\uF017";
                }
            }
        }

        /// <summary>
        /// Always null, like isonimage.
        /// </summary>
        public ImageSource statusimage
        {
            get { return null; }
        }

        /// <summary>
        /// Sorts status codes into four color keys. The wait key covers -100, -101, 201, -300 and
        /// 0. The error key covers -200, -201, -70, -50, -550, -555, -30, 210, 213, 214 and 215.
        /// The ok key covers 230, 100 and 101. Any other value, including the initial "", uses
        /// StatusExec_Text. For example, "213" gives StatusError_Text.
        /// </summary>
        public Color statuscolor
        {
            get
            {
                switch (status)
                {
                    case "-100":
                    case "-101":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                    case "-200":
                    case "-201":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text"));
                    case "201":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                    case "-70":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text"));
                    case "-50":
                    case "-550":
                    case "-555":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text"));
                    case "-30":
                    case "210":
                    case "213":
                    case "214":
                    case "215":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text"));
                    case "-300":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                    case "0":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                    case "230":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusOk_Text"));
                    case "100":
                    case "101":
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusOk_Text"));
                    default:
                        return Color.FromHex(PrgConstants.GetMessageSelect("StatusExec_Text"));
                }
            }
        }

        public string statuscolortext
        {
            get
            {
                switch (status)
                {
                    case "-100":
                    case "-101":
                        return "\uF055";
                    case "-200":
                    case "-201":
                        return "\uF057";
                    case "201":
                        return "\uF055";
                    case "-70":
                        return "\uF057";
                    case "-50":
                    case "-550":
                    case "-555":
                        return "\uF057";
                    case "-30":
                    case "210":
                    case "213":
                    case "214":
                    case "215":
                        return "\uF057";
                    case "-300":
                        return "\uF055";
                    case "0":
                        return "\uF055";
                    case "230":
                        return "\uF058";
                    case "100":
                    case "101":
                        return "\uF058";
                    default:
                        return "\uF017";
                }
            }
        }

        /// <summary>
        /// Applies the same hex-to-character conversion as emblemaworktrend, but to destinationext.
        /// A destinationext of "0" parses without error to code point 0, so it returns "\0" and not
        /// the fallback. The initial "" throws and returns the fallback.
        /// </summary>
        public string transfertext
        {
            get
            {
                try
                {
                    return Char.ConvertFromUtf32(int.Parse(destinationext, System.Globalization.NumberStyles.HexNumber));
                }
                catch
                {
                    return "\uF017";
                }
            }
        }

        /// <summary>
        /// Recomputed on every read. The isOn setter raises a notification for it, so a bound
        /// highlight switches between the CentralPanel_IconActive color and Transparent whenever
        /// isOn changes.
        /// </summary>
        public Color selectcolor
        {
            get
            {

                if (isOn) return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive"));
                return Color.Transparent;

            }
        }

        /// <summary>
        /// Always null, like the other image properties.
        /// </summary>
        public ImageSource stopimage
        {
            get { return null; }
        }

        public FormattedString formatamount
        {
            get
            {
                // A string shorter than two characters goes whole into the bold span, and null
                // throws NullReferenceException. The
                // last two characters go in a bold span at the scaled "36" size. For example, "1
                // 234,56" becomes "1 234," followed by a bold "56". With two characters or fewer
                // the first span is empty.
                int n = Math.Min(2, amountpay.Length);
                // The first span sets no font size or attributes of its own, so it takes them from
                // the label it sits in. Only the final two characters get the scaled size and
                // bold.
                FormattedString fs = new FormattedString { Spans = {
                new Span { Text = amountpay.Substring(0, amountpay.Length-n) },
                new Span { Text = amountpay.Substring(amountpay.Length-n, n), FontSize = PrgConstants.GetRealHeightSize("36"), FontAttributes=FontAttributes.Bold } } };
                return fs;
            }
        }
        public FormattedString formatfee
        {
            get
            {
                // Follows the same rules as formatamount, applied to amountpayfee: the last two
                // characters, or the whole shorter string, are bold.
                int n = Math.Min(2, amountpayfee.Length);
                // Slices amountpayfee in the same way; a null fee throws here.
                FormattedString fs = new FormattedString { Spans = {
                new Span { Text = amountpayfee.Substring(0, amountpayfee.Length-n) },
                new Span { Text = amountpayfee.Substring(amountpayfee.Length-n, n), FontSize = PrgConstants.GetRealHeightSize("36"), FontAttributes=FontAttributes.Bold } } };
                return fs;
            }
        }
        #endregion

        /// <summary>
        /// Raised only from the isOn setter in this class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When no name is passed, CallerMemberName supplies the caller's member name. isOn passes
        /// every name explicitly, because it also signals properties other than itself. Nothing is
        /// raised when no handler is subscribed.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _worktrendid = "";
        public string worktrendid
        {
            get { return _worktrendid; }
            set { _worktrendid = value; }
        }

        private string _nameworktrend = "";
        public string nameworktrend
        {
            get { return _nameworktrend; }
            set { _nameworktrend = value; }
        }

        private string _pictureworktrend = "";
        public string pictureworktrend
        {
            get { return _pictureworktrend; }
            set { _pictureworktrend = value; }
        }

        /// <summary>
        /// The field initializer runs the lookup once, when the item is constructed. Items that
        /// already exist keep that color until amountcolor is assigned, even if the value behind
        /// the key changes later.
        /// </summary>
        private Color _amountcolor = Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text"));
        public Color amountcolor {
            get { return _amountcolor; }
            set { _amountcolor = value; }
        }

        private string _subworktrendid = "";
        public string subworktrendid
        {
            get { return _subworktrendid; }
            set { _subworktrendid = value; }
        }

        private string _namesubworktrend = "";
        public string namesubworktrend
        {
            get { return _namesubworktrend; }
            set { _namesubworktrend = value; }
        }

        private string _typename = "";
        public string typename {
            get { return _typename; }
            set { _typename = value; }
        }

        /// <summary>
        /// Read by emblemaworktrend as a hexadecimal code point. Non-hex or empty content produces
        /// the fallback glyph instead of an error.
        /// </summary>
        private string _emblemaimage = "";
        public string emblemaimage {
            get { return _emblemaimage; }
            set { _emblemaimage = value; }
        }

        private string _identpayer = "";
        public string identpayer
        {
            get { return _identpayer; }
            set { _identpayer = value; }
        }
    }
}
