/*
 * Plain data holders for Xamarin.Forms bindings: funding sources, currency rates, bank branches,
 * client addresses, menu entries, lookup entries, card-BIN images, deposits, credits, banners,
 * device names and photo templates. Most string properties start as "" so a fresh item gives
 * bindings text rather than null, and each class with _currnumber starts it at -1. Several classes
 * add getter-only properties that work out display values on every read: amounts split so their
 * last two characters are bold and larger, visibility flags, and a status colour with a matching
 * glyph. InputSourceItemClass.pictureimage is the one place that reads shared app state: it asks
 * CommUtilsClass.CardImageExists for an index into ValsaTo.App.RootPg.sprBinCard and returns that
 * entry's image.
 */
using System;
using Xamarin.Forms;

using System.Runtime.CompilerServices;

namespace DalroNo
{
    /// <summary>
    /// A funding source shown in lists; its formatted-balance getters assume reststr and
    /// sendreststr hold at least two characters whenever isadditional is "0".
    /// </summary>
    public class InputSourceItemClass
    {
        /// <summary>
        /// Starts at -1 until the code that fills a list assigns a value; the same default is used
        /// by every class here that has this property.
        /// </summary>
        public int _currnumber { get; set; } = -1;
        public string typesource { get; set; } = "";
        public string idsource { get; set; } = "";
        public string fullnumbersource { get; set; } = "";
        public string numbersource { get; set; } = "";
        public string numbersourcemask { get; set; } = "";
        public string currency { get; set; } = "";
        public string currencyiso { get; set; } = "";
        public string deviceid { get; set; } = "";

        /// <summary>
        /// formatrest reads only reststr, never rest, so the displayed split balance follows
        /// reststr alone.
        /// </summary>
        public string rest { get; set; } = "";
        public string reststr { get; set; } = "";

        public string restsend { get; set; } = "";
        public string restsendstr { get; set; } = "";

        public string restrec { get; set; } = "";
        public string restrecstr { get; set; } = "";

        public string restrate { get; set; } = "";

        public string restfee { get; set; } = "";
        public string restfeestr { get; set; } = "";

        public string numbersourcesend { get; set; } = "";
        public string currencysend { get; set; } = "";
        public string currencyisosend { get; set; } = "";
        /// <summary>
        /// formatrestsend reads sendreststr, not sendrest.
        /// </summary>
        public string sendrest { get; set; } = "";
        public string sendreststr { get; set; } = "";

        public string iban { get; set; } = "";

        public string namesource { get; set; } = "";
        public string namesendsource { get; set; } = "";
        public string namesourcefull { get; set; } = "";
        public string image { get; set; } = "";
        public string isadditional { get; set; } = "";

        public string namecard { get; set; } = "";
        public string dateexp { get; set; } = "";
        public string imagelabel { get; set; } = "";


        /// <summary>
        /// Fallback image: pictureimage returns this whenever CardImageExists reports no match for
        /// fullnumbersource.
        /// </summary>
        public ImageSource imagesource { get; set; }
        public ImageSource pictureimage
        {
            get
            {
                int count = 0;
                // Evaluated on every read, so the lookup runs again each time a binding refreshes;
                // when it succeeds, count is used directly as an index into sprBinCard, so it must
                // fall inside that list's range.
                if (CommUtilsClass.CardImageExists(fullnumbersource, out count))
                {
                    return ValsaTo.App.RootPg.sprBinCard[count].imagelic;
                }
                return imagesource;
            }
        }
        /// <summary>
        /// True only for the exact string "0"; the default "" and any other value give false, so a
        /// freshly created item hides its financial data.
        /// </summary>
        public bool financyaldata_isvisible
        {
            get
            {
                // Example: isadditional "0" gives true and the balance spans are built; "1" or ""
                // gives false and both formatted getters return null.
                if (isadditional == "0")
                {
                    return true;
                }
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Splits reststr into everything but its last two characters and those last two, which get
        /// a bold, screen-scaled size from GetRealHeightSize("36"). Example: "1 234,56" becomes "1
        /// 234," plus a bold "56". A reststr shorter than two characters makes Substring throw
        /// ArgumentOutOfRangeException while the data is visible.
        /// </summary>
        public FormattedString formatrest
        {
            get
            {
                if (financyaldata_isvisible)
                {
                    return new FormattedString()
                    {
                        Spans =
                        {
                            new Span { Text = reststr.Substring(0,reststr.Length - 2)},
                            new Span { Text = reststr.Substring(reststr.Length - 2, 2), FontSize = PrgConstants.GetRealHeightSize("36"), FontAttributes = FontAttributes.Bold }
                        }
                    };
                }
                // Hidden data yields null instead of an empty FormattedString, so a bound label
                // gets no spans at all.
                return null;
            }
        }
        /// <summary>
        /// Same two-span split as formatrest, applied to sendreststr under the same visibility flag
        /// and the same two-character minimum.
        /// </summary>
        public FormattedString formatrestsend
        {
            get
            {
                if (financyaldata_isvisible)
                {
                    return new FormattedString()
                    {
                        Spans =
                        {
                            new Span { Text = sendreststr.Substring(0,sendreststr.Length - 2)},
                            new Span { Text = sendreststr.Substring(sendreststr.Length - 2, 2), FontSize = PrgConstants.GetRealHeightSize("36"), FontAttributes = FontAttributes.Bold }
                        }
                    };
                }
                return null;
            }
        }
    }

    /// <summary>
    /// One currency-rate row; curriso decides which of the two complementary flags is true.
    /// </summary>
    public class CurrencyItemClass
    {
        public string datecurr { get; set; } = "";
        public string curriso { get; set; } = "";
        public string currisostr { get; set; } = "";
        public string currnbu { get; set; } = "";
        public string currbuy { get; set; } = "";
        public string currcell { get; set; } = "";
        public string image { get; set; } = "";
        public string currtext { get; set; } = "";
        public string curricon { get; set; } = "";
        /// <summary>
        /// True when curriso contains "/". Example: "USD/EUR" gives true, "USD" gives false.
        /// Reading it with a null curriso would throw, and the "" default avoids that.
        /// </summary>
        public bool _convert
        {
            get
            {
                if (curriso.IndexOf("/") < 0)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Always the exact opposite of _convert, so for any non-null curriso exactly one of the
        /// pair is true.
        /// </summary>
        public bool _notconvert
        {
            get
            {
                if (curriso.IndexOf("/") < 0)
                {
                    return true;
                }
                return false;
            }
        }
    }
    public class BankDivisionItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string id { get; set; } = "";
        public string codnum { get; set; } = "";
        public string namedivision { get; set; } = "";
        public string schedule { get; set; } = "";
        public string city { get; set; } = "";
        public string address { get; set; } = "";
        public string phone { get; set; } = "";

        public string service { get; set; } = "";
        public string location { get; set; } = "";
        public string namebank { get; set; } = "";


        public ImageSource image { get; set; }
    }
    public class ClientAddressItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string id { get; set; } = "";

        public string regionid { get; set; } = "";
        public string cityid { get; set; } = "";
        public string regionname { get; set; } = "";
        public string city { get; set; } = "";
        public string address { get; set; } = "";
        public string house { get; set; } = "";
        public string flat { get; set; } = "";
        public string block { get; set; } = "";

        public string lastname { get; set; } = "";
        public string firstname { get; set; } = "";
        public string middlename { get; set; } = "";
        public string fio { get; set; } = "";
    }
    public class MainMenuItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string todo { get; set; } = "";
        public string title { get; set; } = "";
        public string subtitle { get; set; } = "";
        public ImageSource image { get; set; }
        public string icon { get; set; } = "";
        public bool startrowvisible { get; set; } = true;
        public bool finishrowvisible { get; set; } = true;
    }
    /// <summary>
    /// Unlike the other classes, Text and Detail have no "" default and stay null until assigned.
    /// </summary>
    public class Menu2Item
    {
        public int _currnumber { get; set; } = -1;

        public string Text { get; set; }
        public string Detail { get; set; }

        /// <summary>
        /// Controls that show an item through ToString display Text, and they show null while Text
        /// is unset.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
    public class SprFindItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string id { get; set; } = "";
        public string name { get; set; } = "";
        public string nameext { get; set; } = "";
    }
    /// <summary>
    /// Entry type of ValsaTo.App.RootPg.sprBinCard, whose imagelic is what
    /// InputSourceItemClass.pictureimage returns on a match.
    /// </summary>
    public class SprCardBinClass
    {
        public int _currnumber { get; set; } = -1;

        public string id { get; set; } = "";
        public string name { get; set; } = "";
        public string namereturn { get; set; } = "";
        public string nameleft { get; set; } = "";
        public string nameright { get; set; } = "";

        public string version { get; set; } = "";

        public ImageSource imagelic { get; set; }
        public ImageSource imagereturn { get; set; }
        public byte[] imagebyte { get; set; }
        public byte[] imagebyteret { get; set; }
    }
    /// <summary>
    /// A deposit row with display-only getters for the split amount and for status colour and
    /// glyph.
    /// </summary>
    public class DepositItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string type { get; set; } = "";
        public string id { get; set; } = "";
        public string expdate { get; set; } = "";
        public string enddate { get; set; } = "";
        public string date { get; set; } = "";
        public string time { get; set; } = "";
        public string name { get; set; } = "";
        public string nameext { get; set; } = "";
        /// <summary>
        /// formatamount splits this value; amountstr is not read by any getter in this class.
        /// </summary>
        public string amount { get; set; } = "";
        public string amountstr { get; set; } = "";
        public string curriso { get; set; } = "";
        public string currnbu { get; set; } = "";

        public string docseria { get; set; } = "";
        public string docnum { get; set; } = "";
        public string docdate { get; set; } = "";

        public string intrstrate { get; set; } = "";
        public string intrstday { get; set; } = "";
        public string intrstratestr { get; set; } = "";

        public string info { get; set; } = "";
        public string infoall { get; set; } = "";
        public string daystr { get; set; } = "";
        public string accountnum { get; set; } = "";
        public string dest { get; set; } = "";
        public string cname { get; set; } = "";
        public string tname { get; set; } = "";
        public string f1 { get; set; } = "";
        public string f2 { get; set; } = "";
        public string f3 { get; set; } = "";
        public string f4 { get; set; } = "";
        public string amountaddmin { get; set; } = "";
        public string amountaddmax { get; set; } = "";
        public string amountnewmin { get; set; } = "";
        public string amountnewmax { get; set; } = "";
        public string daysadd { get; set; } = "";
        public string daysmin { get; set; } = "";
        public string daysmax { get; set; } = "";
        public string branchnumber { get; set; } = "";
        public string branchaddress { get; set; } = "";
        public string status { get; set; } = "";
        public string statustext { get; set; } = "";
        public string canextend { get; set; } = "";

        public ImageSource image { get; set; }
        public ImageSource typeimage { get; set; }
        public ImageSource moreinfo { get; set; }
        /// <summary>
        /// A public field rather than a property, unlike every other member around it.
        /// </summary>
        public bool isOn;

        public string lastname { get; set; } = "";
        public string firstname { get; set; } = "";
        public string middlename { get; set; } = "";
        public string idsubject { get; set; } = "";
        public string datesubject { get; set; } = "";
        public string numsubject { get; set; } = "";

        public string divname { get; set; } = "";
        public string divaddress { get; set; } = "";

        public bool isExtendOn { get; set; }
        public bool isExtendOff { get; set; }

        public bool isAdd { get; set; }
        public bool isClose { get; set; }
        public bool isArchive { get; set; }

        /// <summary>
        /// vip and oinrb24 have no default and may stay null.
        /// </summary>
        public string vip { get; set; }
        public string oinrb24 { get; set; }
        /// <summary>
        /// Compares with "1" using ==, so a null oinrb24 simply gives false without throwing.
        /// </summary>
        public bool openrb24
        {
            get
            {
                if (oinrb24 == "1") { return true; }
                return false;
            }
        }
        /// <summary>
        /// Unlike formatrest, there is no visibility guard: every read splits amount, so amount
        /// must hold at least two characters before a binding reads this, and the "" default would
        /// throw.
        /// </summary>
        public FormattedString formatamount
        {
            get
            {
                return new FormattedString()
                {
                    Spans =
                        {
                            new Span { Text = amount.Substring(0,amount.Length - 2)},
                            new Span { Text = amount.Substring(amount.Length - 2, 2), FontSize = PrgConstants.GetRealHeightSize("36"), FontAttributes = FontAttributes.Bold }
                        }
                };
            }
        }

        /// <summary>
        /// Set from outside with no initializer, so it holds the default Color until assigned.
        /// </summary>
        public Xamarin.Forms.Color isoncolor { get; set; }

        /// <summary>
        /// Always returns null, so a bound image shows nothing.
        /// </summary>
        public Xamarin.Forms.ImageSource statusimage
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Groups status codes: "-101", "0", "-3" and "-4" map to StatusWait_Text; "-201", "-350"
        /// and "-650" to StatusError_Text; "101" to StatusOk_Text; anything else, including the ""
        /// default, to StatusExec_Text. Each key's value is fetched with GetMessageSelect and
        /// parsed by Color.FromHex, so it must be a valid hex colour string.
        /// </summary>
        public Xamarin.Forms.Color statuscolor
        {
            get
            {
                switch (status)
                {
                    case "-101": return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                    case "-201": return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text"));
                    case "-350": return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text"));
                    case "-650": return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text"));
                    case "0": return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                    case "-3": return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                    case "-4": return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                    case "101": return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusOk_Text"));
                    default:
                        return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusExec_Text"));
                }
            }
        }
        /// <summary>
        /// Uses the same grouping as statuscolor and returns one character per group for the label,
        /// so a new status code has to be added to both switches to keep the glyph and colour
        /// matched.
        /// </summary>
        public string statuscolortext
        {
            get
            {
                switch (status)
                {
                    case "-101": return "\uf055";
                    case "-201": return "\uf057";
                    case "-350": return "\uf057";
                    case "-650": return "\uf057";
                    case "0": return "\uf055";
                    case "-3": return "\uf055";
                    case "-4": return "\uf055";
                    case "101": return "\uf058";
                    default:
                        return "\uf017";
                }
            }
        }
    }
    /// <summary>
    /// A credit row holding a subset of the deposit fields plus debt values, with the same
    /// unguarded amount split.
    /// </summary>
    public class CreditItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string type { get; set; } = "";
        public string id { get; set; } = "";
        public string expdate { get; set; } = "";
        public string name { get; set; } = "";
        public string nameext { get; set; } = "";
        public string amount { get; set; } = "";
        public string amountstr { get; set; } = "";
        public string curriso { get; set; } = "";
        public string currnbu { get; set; } = "";

        public string docnum { get; set; } = "";
        public string docdate { get; set; } = "";

        public string intrstrate { get; set; } = "";
        public string intrstratestr { get; set; } = "";

        public string info { get; set; } = "";
        public string infoall { get; set; } = "";

        public string daystr { get; set; } = "";
        public string daysmin { get; set; } = "";
        public string daysmax { get; set; } = "";

        public string branchnumber { get; set; } = "";
        public string branchaddress { get; set; } = "";
        public string status { get; set; } = "";
        public string statustext { get; set; } = "";

        public string debtamount { get; set; } = "";
        public string debtpercent { get; set; } = "";


        public ImageSource image { get; set; }
        public ImageSource moreinfo { get; set; }

        public bool isArchive { get; set; }
        /// <summary>
        /// Same split as DepositItemClass.formatamount: amount needs at least two characters on
        /// every read, otherwise Substring throws.
        /// </summary>
        public FormattedString formatamount
        {
            get
            {
                return new FormattedString()
                {
                    Spans =
                        {
                            new Span { Text = amount.Substring(0,amount.Length - 2)},
                            new Span { Text = amount.Substring(amount.Length - 2, 2), FontSize = PrgConstants.GetRealHeightSize("36"), FontAttributes = FontAttributes.Bold }
                        }
                };
            }
        }

        /// <summary>
        /// Assigned from outside and holds the default Color until then.
        /// </summary>
        public Xamarin.Forms.Color isoncolor { get; set; }
    }
    /// <summary>
    /// A banner entry; image is set separately from imgurl and is not derived from it in this
    /// class.
    /// </summary>
    public class BannerItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string imgurl { get; set; } = "";
        public string href { get; set; } = "";
        public string type { get; set; } = "";
        public string comment { get; set; } = "";

        public ImageSource image { get; set; }
    }
    public class DeviceNameItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string id { get; set; } = "";
        public string name { get; set; } = "";
        public string searchkey { get; set; } = "";
        public string minsdk { get; set; } = "";
        public string action { get; set; } = "";
    }
    /// <summary>
    /// Describes one document photo step; image has no default and stays null until assigned.
    /// </summary>
    public class ImagePhotoItemClass
    {
        public int _currnumber { get; set; } = -1;
        public string imageid { get; set; } = "";
        public string nameheader { get; set; } = "";
        public string instruction { get; set; } = "";
        public string context { get; set; } = "";
        public string formcontext { get; set; } = "";
        public string formcontextnew { get; set; } = "";
        public string formdatanew { get; set; } = "";
        public string typedoc { get; set; } = "";
        public string nametemplate { get; set; } = "";

        public ImageSource image { get; set; }
    }
}
