/*
 * Models one payment card for data-bound Xamarin.Forms views. Server fields are kept as raw
 * strings, and read-only properties turn them into display text, money spans, colours, images and
 * visibility flags. Only planning and visible_return raise PropertyChanged, and each one notifies
 * its paired derived properties rather than itself. The card requests and the lazy card-parameters
 * text all follow one path: build form pairs, POST them through DalroNo.Receiver to
 * ReceiverResponse.serverUrl, and parse the JSON reply. A non-empty ReceiverResponse.ErrorMessage
 * is shown via App.RootPg.SetWaitPageError and reported as failure; on success some methods update
 * local fields such as name or statcode.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Cards.Utils;
using DalroNo;
using ValsaTo;
using Cards.Data;

namespace Cards.Data
{
    /// <summary>
    /// Most members are computed on every read from string fields compared against literal codes
    /// such as "0", "1" and "2". A null field therefore makes every equality test false: with
    /// additional null, neither financyaldata_isvisible nor additionalcard_isvisible is true.
    /// </summary>
    public class CardItemClass : INotifyPropertyChanged
    {
        public CardsClass CardsCollection;
        public int _currnum { get; set; } = -1;
        public int _count { get; set; } = -1;
        public int numbefore { get; set; } = -1;
        public int numafter { get; set; } = -1;
        /// <summary>
        /// These are public fields, so assigning _planning or _visible_return directly skips the
        /// change notifications their properties raise.
        /// </summary>
        public bool _planning;
        public bool _visible_return;
        /// <summary>
        /// When true, is_debetable_visible turns on whatever debsource holds, as long as the card
        /// is not closed.
        /// </summary>
        public bool alwaysDebetable;
        /// <summary>
        /// Cache for cardparams_formattedstr, where "" means not loaded yet. A successful reply is
        /// fetched once per object; a failed one leaves it "", so the next read sends the request
        /// again.
        /// </summary>
        private string _cardparams_formattedstr = "";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName would supply the caller's name, but every call here passes the name
        /// explicitly.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool planning_card { get { return planning; } }
        public bool not_planning_card { get { return !planning; } }
        /// <summary>
        /// The setter acts only on a real change. It notifies planning_card and not_planning_card,
        /// which read this value, but never "planning" itself, so a binding to planning directly is
        /// not refreshed.
        /// </summary>
        public bool planning
        {
            get { return _planning; }
            set
            {
                if (value != _planning)
                {
                    _planning = value;
                    OnPropertyChanged("planning_card");
                    OnPropertyChanged("not_planning_card");
                }
            }
        }

        /// <summary>
        /// Server values are stored as text, and flags are compared as the strings "0", "1" and "2"
        /// rather than parsed.
        /// </summary>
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
        /// Visible for any value other than "0", including null or "".
        /// </summary>
        public bool procrest_visible { get { return procrest != "0"; } }
        public bool mustproc_visible { get { return mustproc == "1"; } }
        /// <summary>
        /// Joins the localized CardProcRest label, the fixed " до " text, the procrest value and "
        /// %".
        /// </summary>
        public string procresttext { get { return LocalesClass.GetMessage("CardProcRest") + " до " + procrest + " %"; } }

        public string oinrb24 { get; set; }
        public string clinrb24 { get; set; }
        public string overexists { get; set; }
        public string overrb24 { get; set; }
        /// <summary>
        /// The rb24 flags count as set only on exactly "1", except isoverrb24, which is true for
        /// anything but "0".
        /// </summary>
        public bool openrb24 { get { return oinrb24 == "1"; } }
        public bool closerb24 { get { return clinrb24 == "1"; } }
        public bool hasover { get { return overexists == "1"; } }
        public bool isoverrb24 { get { return overrb24 != "0"; } }

        /// <summary>
        /// Changing this flag notifies visible_face and visible_oborot, which are always opposites,
        /// so exactly one of the two sides is visible.
        /// </summary>
        public bool visible_return
        {
            get { return _visible_return; }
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

        public bool visible_face
        {
            get { return (!visible_return); }
        }

        public bool visible_oborot
        {
            get { return visible_return; }
        }

        /// <summary>
        /// The three helpers feed the _FS and formatted-string properties. The plain form returns
        /// StrUtilsClass text, the WithCurrency form appends a space and curriso, and the _asFS
        /// form builds a styled FormattedString sized by PrgConstants.GetRealHeightSize("36").
        /// </summary>
        string formatMoneyIntStr(string intStrValue)
        {
            return StrUtilsClass.StrToMoneyStr(intStrValue);
        }
        string formatMoneyIntStrWithCurrency(string intStrValue)
        {
            return formatMoneyIntStr(intStrValue) + " " + curriso;
        }
        FormattedString formatMoneyIntStr_asFS(string intStrValue)
        {
            var vSrcFmtStr = StrUtilsClass.StrToMoneyFmtStr(intStrValue, DalroNo.PrgConstants.GetRealHeightSize("36"));
            return vSrcFmtStr;
        }

        public string restcurriso_formattedstr { get { return formatMoneyIntStrWithCurrency(rest); } }
        /// <summary>
        /// Uses the plain-text formatter and relies on FormattedString's implicit conversion from
        /// string, so it yields a single span instead of the styled output of the other _FS
        /// properties.
        /// </summary>
        public FormattedString availamount_FS { get { return formatMoneyIntStr(availamount); } }
        public FormattedString availonline_FS { get { return formatMoneyIntStr_asFS(availonline); } }
        public FormattedString rest_FS { get { return formatMoneyIntStr_asFS(rest); } }
        public FormattedString overdraft_FS { get { return formatMoneyIntStr_asFS(overdraft); } }
        public FormattedString amounthold_FS { get { return formatMoneyIntStr_asFS(amounthold); } }
        public FormattedString amountmin_FS { get { return formatMoneyIntStr_asFS(amountmin); } }
        public FormattedString amountother_FS { get { return formatMoneyIntStr_asFS(amountother); } }
        public FormattedString limitcashamount_FS { get { return formatMoneyIntStr_asFS(limitcashamount); } }
        public FormattedString limitposamount_FS { get { return formatMoneyIntStr_asFS(limitposamount); } }
        public FormattedString overamount_FS { get { return formatMoneyIntStr_asFS(overamount); } }

        /// <summary>
        /// Splits the number into four-character blocks separated by spaces, with the last block
        /// taking the remainder: "1234567812345678" becomes "1234 5678 1234 5678".
        /// fullnumber_formattedstr does the same for fullnumber.
        /// </summary>
        public string number_formattedstr { get { return StrUtilsClass.Substr(number, 0, 4) + " " + StrUtilsClass.Substr(number, 4, 4) + " " + StrUtilsClass.Substr(number, 8, 4) + " " + StrUtilsClass.Substr(number, 12, 100); } }
        public string fullnumber_formattedstr { get { return StrUtilsClass.Substr(fullnumber, 0, 4) + " " + StrUtilsClass.Substr(fullnumber, 4, 4) + " " + StrUtilsClass.Substr(fullnumber, 8, 4) + " " + StrUtilsClass.Substr(fullnumber, 12, 100); } }
        /// <summary>
        /// Example: "1234 5678 1234 5678 / " followed by curriso.
        /// </summary>
        public string numbercurriso_formattedstr { get { return number_formattedstr + " / " + curriso; } }
        public string accountnumcurriso_formattedstr { get { return accountnum + " / " + curriso; } }

        /// <summary>
        /// With an empty availtime only the date is shown. Otherwise the first five characters of
        /// the time come before the date: "14:30:15" and date D give "14:30 D".
        /// </summary>
        public string availdatetime_formattedstr
        {
            get
            {
                if (availtime == "")
                {
                    return availdate;
                }
                return StrUtilsClass.Substr(availtime, 0, 5) + " " + availdate;
            }
        }
        /// <summary>
        /// Prefixes the localized AvailiableOn label to the combined time and date text.
        /// </summary>
        public string availondatetime_formattedstr { get { return LocalesClass.GetMessage("AvailiableOn") + " " + availdatetime_formattedstr; } }

        /// <summary>
        /// Compares the raw strings, so "100" and "100.00" count as different. It also requires a
        /// main card through financyaldata_isvisible.
        /// </summary>
        public bool availonline_isvisible { get { return (availonline != availamount && financyaldata_isvisible == true); } }
        /// <summary>
        /// The zero tests are textual, so only the exact string "0" hides these values.
        /// </summary>
        public bool overdraft_isvisible { get { return overdraft != "0"; } }
        public bool amounthold_isvisible { get { return amounthold != "0"; } }
        public bool amountmin_isvisible { get { return amountmin != "0"; } }

        /// <summary>
        /// True only for a main card (additional "0"). Several flags below depend on it.
        /// </summary>
        public bool financyaldata_isvisible { get { return additional == "0"; } }
        /// <summary>
        /// Also requires currnbu to equal "980" exactly.
        /// </summary>
        public bool financyallimitdata_isvisible { get { return financyaldata_isvisible == true && currnbu == "980"; } }
        public bool additionalcard_isvisible { get { return additional == "1"; } }
        public bool activecard_isvisible { get { return statcode_isactive; } }

        public bool limitcard_isvisible { get { return limitexists == "1"; } }
        public bool limitcard_notvisible { get { return !limitcard_isvisible; } }
        /// <summary>
        /// Shown for a main card when overamount is not "0", or when either overpay date is
        /// non-empty.
        /// </summary>
        public bool overpaydata_isvisible { get { return additional == "0" && (overamount != "0" || overdate != "" || overfindate != ""); } }
        /// <summary>
        /// Needs an active card or mbwork "1", and also a main card with no overdraft flag
        /// (overexists not "1").
        /// </summary>
        public bool cardforclose_isvisible { get { return (activecard_isvisible == true || mbwork == "1") && additional == "0" && hasover == false; } }
        /// <summary>
        /// Needs availiable_setup or mbwork "1", and the card must not be virtual (isvirtual "0").
        /// </summary>
        public bool cardforperevip_isvisible { get { return (availiable_setup == true || mbwork == "1") && isvirtual == "0"; } }
        public bool cardnum_isvisible { get; set; }
        /// <summary>
        /// Parses the first one, two and four digits; int.Parse throws FormatException if those
        /// characters are not digits. Checks run in order and the first match wins: a leading 4
        /// gives Visa, 34–37 AmEx, 50/56–58 or a leading 6 Maestro, and 51–55 or a four-digit
        /// prefix of 2221–2720 MasterCard. For example "2300…" is MasterCard and "3528…" is AmEx;
        /// anything else gives "".
        /// </summary>
        public string cardsystemname
        {
            get
            {
                int intBankId = int.Parse(StrUtilsClass.Substr(number, 0, 1));
                int intSystemId = int.Parse(StrUtilsClass.Substr(number, 0, 2));
                int intSystemId4 = int.Parse(StrUtilsClass.Substr(number, 0, 4));

                if (intBankId == 4)
                    return "Visa"; // bankId : 4
                if (new int[] { 34, 35, 36, 37 }.Contains(intSystemId))
                    return "AmEx"; // systemId : 34/35/36/37
                if (new int[] { 50, 56, 57, 58 }.Contains(intSystemId) ||
                    intBankId == 6)
                    return "Maestro"; // systemId : 50/56/57/58 , bankId : 6
                if (new int[] { 51, 52, 53, 54, 55 }.Contains(intSystemId) ||
                    (intSystemId4 >= 2221 && intSystemId4 <= 2720))
                    return "MasterCard"; // systemId : 51/52/53/54/55 , systemId : 2221..2720
                return "";
            }
        }

        /// <summary>
        /// Looks the card up by fullnumber. A hit indexes App.RootPg.sprBinCard and returns its
        /// imagelic; a miss loads an embedded resource named by GetCardImageSource from number, not
        /// fullnumber.
        /// </summary>
        public ImageSource cardimage
        {
            get
            {
                var imgSrcId = -1;
                if (CommUtilsClass.CardImageExists(fullnumber, out imgSrcId))
                {
                    var SrcId = imgSrcId;
                    return App.RootPg.sprBinCard[SrcId].imagelic;
                }
                return ImageSource.FromResource(CommUtilsClass.GetCardImageSource(number));
            }
        }

        /// <summary>
        /// Same lookup as cardimage, but it returns imagereturn or the GetCardImageSourceReturn
        /// resource.
        /// </summary>
        public ImageSource cardimageret
        {
            get
            {
                var imgSrcId = -1;
                if (CommUtilsClass.CardImageExists(fullnumber, out imgSrcId))
                {
                    var SrcId = imgSrcId;
                    return App.RootPg.sprBinCard[SrcId].imagereturn;
                }
                return ImageSource.FromResource(CommUtilsClass.GetCardImageSourceReturn(number));
            }
        }

        /// <summary>
        /// Uses string.Substring directly, so number needs at least four characters or
        /// ArgumentOutOfRangeException is thrown. "1234567812345678" with curriso C inserts
        /// "1234*5678/C" into the HeaderCard format.
        /// </summary>
        public string cardpageheader_formattedstr { get { return string.Format(LocalesClass.GetMessage("HeaderCard"), number.Substring(0, 4) + "*" + number.Substring(number.Length - 4, 4) + "/" + curriso); } }

        /// <summary>
        /// Returns the trimmed text before the first ", ": "A, B, C" gives "A". Without a separator
        /// the whole productname comes back, and a null productname throws on Split.
        /// </summary>
        public string holdername_formattedstr
        {
            get
            {
                var vStr = productname;
                var arr = vStr.Split(new string[] { ", " }, StringSplitOptions.None);
                if (arr.Count() != 0)
                    vStr = arr[0].Trim();
                return vStr;
            }
        }

        /// <summary>
        /// Drops the first and last comma-separated parts: "A, B, C, D" gives "B, C" and "A, B, C"
        /// gives "B". A single part returns productname unchanged.
        /// </summary>
        public string productname_formattedstr
        {
            get
            {
                var vStr = productname;
                var arr = vStr.Split(new string[] { ", " }, StringSplitOptions.None);
                int vCount = arr.Count();
                if (vCount > 1)
                {
                    vStr = string.Join(", ", arr, 1, vCount - 2);
                    // With exactly two parts the first Join takes zero elements and yields "", so
                    // this retries with all parts after the first: "A, B" gives "B". It also fires
                    // when the middle parts join to "".
                    if (vStr == "")
                        vStr = string.Join(", ", arr, 1, vCount - 1); // др вариант
                }
                return vStr;
            }
        }

        /// <summary>
        /// With three or more parts the third one is used trimmed ("A, B, C" gives "C"). Otherwise
        /// it falls back to the prefix-based cardsystemname.
        /// </summary>
        public string cardtypename_formattedstr
        {
            get
            {
                var vStr = productname;
                var arr = vStr.Split(new string[] { ", " }, StringSplitOptions.None);
                if (arr.Count() > 2)
                    vStr = arr[2].Trim();
                else
                    vStr = cardsystemname;
                return vStr;
            }
        }

        /// <summary>
        /// long.Parse needs integer text and throws on "" or decimals. For rest, "-150" uses the
        /// IconInfo colour and "0" or more uses TextAdd; amountmin uses TextAdd only for zero.
        /// </summary>
        public Color rest_colorvalue { get { return long.Parse(rest) >= 0 ? Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_TextAdd")) : Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_IconInfo")); } }
        public Color amountmin_colorvalue { get { return long.Parse(amountmin) == 0 ? Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_TextAdd")) : Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_IconInfo")); } }

        /// <summary>
        /// The status codes read here are "2" active and "0" blocked, while closed needs statcode
        /// "1" together with isclosed "1". BlockCard writes "-1", which matches none of them.
        /// </summary>
        public bool statcode_isactive { get { return statcode == "2"; } }
        public bool statcode_isblocked { get { return statcode == "0"; } } // заблокирована
        public bool statcode_isunavailiable { get { return statcode != "0" && statcode == "2"; } } // недоступна - замороена
        public bool statcode_isclosed { get { return statcode == "1" && isclosed == "1"; } }
        /// <summary>
        /// Needs a card that is not closed, iszp "1" or "2", and a main card.
        /// </summary>
        public bool iszp_active { get { return statcode_isclosed == false && (iszp == "1" || iszp == "2") && financyaldata_isvisible == true; } }

        /// <summary>
        /// All four action-button flags are false for a closed card. The CVV button also needs a
        /// virtual card that has a CVV, and the PIN button a non-virtual one.
        /// </summary>
        public bool is_cvvbutton_visible { get { return statcode_isclosed == false && isvirtual == "1" && ishavecvv == "1"; } }
        public bool is_pinbutton_visible { get { return statcode_isclosed == false && isvirtual == "0"; } }
        public bool is_blockbutton_visible { get { return statcode_isclosed == false && statcode_isactive == true; } }
        /// <summary>
        /// Needs a blocked status and mbwork "1". Unlike availiable_unblock, it ignores additional
        /// and chargeable.
        /// </summary>
        public bool is_unblockbutton_visible { get { return statcode_isblocked == true && mbwork == "1"; } }

        /// <summary>
        /// Shown when debsource is "1" or alwaysDebetable is set, and the card is not closed.
        /// </summary>
        public bool is_debetable_visible { get { return (debsource == "1" || alwaysDebetable == true) && statcode_isclosed == false; } }
        public bool is_over_visible { get { return statcode_isclosed == false && iszp_active == true; } }

        /// <summary>
        /// Active cards get IconActive with the status text hidden; every other status shows
        /// stattext in the IconError colour.
        /// </summary>
        public Color stattext_colorvalue { get { return statcode_isactive == true ? Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_IconActive")) : Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_IconError")); } }
        public bool stattext_visible { get { return (statcode_isactive == true) ? false : true; } }

        /// <summary>
        /// Both name colours switch to IconError for any non-active status.
        /// </summary>
        public Color name_white_colorvalue { get { return statcode_isactive == true ? Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_Text")) : Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_IconError")); } }
        public Color name_blue_colorvalue { get { return statcode_isactive == true ? Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_TextAdd")) : Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("CentralPanel_IconError")); } }

        /// <summary>
        /// An inactive card gives false and an active main card gives true. An additional card with
        /// chargeable "1" gives false; any other active case, such as additional "1" with
        /// chargeable "0", gives true.
        /// </summary>
        public bool availiable_setup // доступна к ПОДКЛЮЧЕНИЮ
        {
            get
            {
                if (statcode_isactive != true)
                    return false; // not active
                if (additional == "0") // основная карта
                    return true;
                if (additional == "1" && chargeable == "1") // отдельная карта, оформляется
                    return false;
                return true;
            }
        }

        /// <summary>
        /// A closed card or one not blocked gives false. A blocked main card gives true; otherwise
        /// chargeable "1" gives false and anything else true.
        /// </summary>
        public bool availiable_unblock // доступна к РАЗБЛОКИРОВКЕ
        {
            get
            {
                if (statcode_isclosed == true)
                    return false; // closed
                if (statcode_isblocked != true)
                    return false; // active or unavailiable
                if (additional == "0") // основная карта
                    return true;
                if (chargeable == "1") // отдельная карта, перевыпускается или перевыпущена
                    return false;
                return true;
            }
        }

        /// <summary>
        /// The first successful read posts the cardparams command with this card's id. It then
        /// fills MsgDetailedCardInfo with cardnumber, cardname and expdate from the reply. The
        /// request runs synchronously inside the getter, and an error shows the wait-page error and
        /// returns "" without caching.
        /// </summary>
        public string cardparams_formattedstr
        {
            get
            {
                if (_cardparams_formattedstr == "")
                {
                    var values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("command", "cardparams"),
                        new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                        new KeyValuePair<string, string>("appdata[method]", "ShowCardParam"),
                        new KeyValuePair<string, string>("cardid", id)
                    };

                    FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                    DalroNo.Receiver ReceiverX = new DalroNo.Receiver();
                    var response_string = ReceiverX.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
                    content = null;

                    // JObject.Parse throws on text that is not JSON, and nothing here catches it,
                    // so the exception reaches the code that read the property.
                    JObject response = JObject.Parse(response_string);
                    var errorStr = ReceiverResponse.ErrorMessage(response);
                    if (errorStr != "")
                    {
                        App.RootPg.SetWaitPageError(errorStr);
                        return "";
                    }
                    // A missing key casts to a null string, which string.Format renders as empty
                    // text.
                    _cardparams_formattedstr = string.Format(LocalesClass.GetMessage("MsgDetailedCardInfo"), (string)response["cardnumber"], (string)response["cardname"], (string)response["expdate"]);
                }
                return _cardparams_formattedstr;
            }
        }

        /// <summary>
        /// Sends the close request with typerequest fixed at "6" and accountid sent as an empty
        /// string, so the card is identified by vCardId. The rest amount and recipient fields are
        /// forwarded as given. On success it shows the Warning_VCardReglament message and returns
        /// true; no local field changes.
        /// </summary>
        public bool CloseCardTo(string vTypeRequestClose, string vAccountId, string vCardId, string vSrcDevice, string vRest,
            string vRecType, string vRecId, string vRecName, string vRecInn, string vRecIban, string vRfCard, string vRfIban)
        {
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("command", "vclosecardaccount"),
                new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                new KeyValuePair<string, string>("appdata[method]", "closeCardAccountRequest"),
                new KeyValuePair<string, string>("typerequest", "6"),
                new KeyValuePair<string, string>("typedoprequest", vTypeRequestClose),
                new KeyValuePair<string, string>("cardid", vCardId),
                new KeyValuePair<string, string>("accountid", ""),
                new KeyValuePair<string, string>("srcdevice", vSrcDevice),
                new KeyValuePair<string, string>("amountrest", vRest),
                new KeyValuePair<string, string>("rectype", vRecType),
                new KeyValuePair<string, string>("recid", vRecId),
                new KeyValuePair<string, string>("recname", vRecName),
                new KeyValuePair<string, string>("recinn", vRecInn),
                new KeyValuePair<string, string>("reciban", vRecIban),
                new KeyValuePair<string, string>("recfcard", vRfCard),
                new KeyValuePair<string, string>("recfiban", vRfIban)
            };

            FormUrlEncodedContent content = new FormUrlEncodedContent(values);

            DalroNo.Receiver ReceiverX = new DalroNo.Receiver();
            var response_string = ReceiverX.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            JObject response = JObject.Parse(response_string);
            var errorStr = ReceiverResponse.ErrorMessage(response);
            if (errorStr != "")
            {
                App.RootPg.SetWaitPageError(errorStr);
                return false;
            }
            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("Warning_VCardReglament"));
            return true;
        }

        /// <summary>
        /// Posts vaccprocrest for the given vCardId rather than this object's id. On success it
        /// shows the same Warning_VCardReglament message and returns true; procrest and mustproc
        /// are left as they were.
        /// </summary>
        public bool ProcCard(string vCardId)
        {
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("command", "vaccprocrest"),
                new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                new KeyValuePair<string, string>("appdata[method]", "setAccountProcRest"),
                new KeyValuePair<string, string>("cardid", vCardId),
                new KeyValuePair<string, string>("accountid", "")
            };

            FormUrlEncodedContent content = new FormUrlEncodedContent(values);

            DalroNo.Receiver ReceiverX = new DalroNo.Receiver();
            var response_string = ReceiverX.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            JObject response = JObject.Parse(response_string);
            var errorStr = ReceiverResponse.ErrorMessage(response);
            if (errorStr != "")
            {
                App.RootPg.SetWaitPageError(errorStr);
                return false;
            }
            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("Warning_VCardReglament"));
            return true;
        }

        public bool RenameTo(string newName)
        {
            // A null or empty name is replaced by productname_formattedstr. A whitespace-only name
            // passes this check, trims to "" and is sent empty.
            if (newName == null || newName == "")
                newName = productname_formattedstr;
            else
            {
                newName = newName.Trim();
                // Caps the name at 38 characters, so a 45-character name is sent as its first 38.
                if (newName.Length > 38)
                    newName = newName.Substring(0, 38);
            }
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "rename"),
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "renameClientData"),
                new KeyValuePair<string, string>("card[id]", id),
                new KeyValuePair<string, string>("card[name]", newName)
            };

            FormUrlEncodedContent content = new FormUrlEncodedContent(values);

            DalroNo.Receiver ReceiverX = new DalroNo.Receiver();
            var response_string = ReceiverX.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            JObject response = JObject.Parse(response_string);
            var errorStr = ReceiverResponse.ErrorMessage(response);
            if (errorStr != "")
            {
                App.RootPg.SetWaitPageError(errorStr);
                return false;
            }
            // Updated only after the server accepts the rename. name raises no PropertyChanged, so
            // bound views see it only when they read it again.
            name = newName;
            return true;
        }

        /// <summary>
        /// Sends this card's id and reasonId under the "reason" key. On success it sets a local
        /// pseudo-status instead of waiting for fresh data.
        /// </summary>
        public bool BlockCard(string reasonId)
        {
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "cardlock"),
                new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                new KeyValuePair<string, string>("appdata[method]", "blockClientCard"),
                new KeyValuePair<string, string>("id", id),
                new KeyValuePair<string, string>("reason", reasonId)
            };

            FormUrlEncodedContent content = new FormUrlEncodedContent(values);

            DalroNo.Receiver ReceiverX = new DalroNo.Receiver();
            var response_string = ReceiverX.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            JObject response = JObject.Parse(response_string);
            var errorStr = ReceiverResponse.ErrorMessage(response);
            if (errorStr != "")
            {
                App.RootPg.SetWaitPageError(errorStr);
                return false;
            }
            // "-1" makes statcode_isactive and statcode_isblocked false, so the block and unblock
            // buttons hide. stattext_visible turns true and shows the PseudoStatusBlocking text in
            // the error colour; no PropertyChanged is raised.
            statcode = "-1"; // vst_BlockingProcess
            stattext = LocalesClass.GetMessage("PseudoStatusBlocking");
            return true;
        }

        /// <summary>
        /// The out values are set before the request, so any server error leaves vId "" and vNotSms
        /// "0". Dates go out as day, month and four-digit year joined by literal dots, and amounts
        /// and counts as integer text, with versionsms always "1".
        /// </summary>
        public void SetLimits(string strLimitTypeId,
                                                  Int64 intWithdrawalAmount, Int64 intWithdrawalCount,
                                                  Int64 intBuyingAmount, Int64 intBuyingCount,
                                                  DateTime dtFirstDate, DateTime dtLastDate,
                                                  out string vId, out string vNotSms)
        {
            vId = "";
            vNotSms = "0";
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "cardlimitrequest"),
                new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                new KeyValuePair<string, string>("appdata[method]", "setCardLimit"),
                new KeyValuePair<string, string>("card[id]", id),
                new KeyValuePair<string, string>("date[first]", string.Format("{0:dd.MM.yyyy}", dtFirstDate)),
                new KeyValuePair<string, string>("date[last]", string.Format("{0:dd.MM.yyyy}", dtLastDate)),
                new KeyValuePair<string, string>("period", strLimitTypeId),
                new KeyValuePair<string, string>("cash[amount]", intWithdrawalAmount.ToString()),
                new KeyValuePair<string, string>("purchase[amount]", intBuyingAmount.ToString()),
                new KeyValuePair<string, string>("cash[count]", intWithdrawalCount.ToString()),
                new KeyValuePair<string, string>("purchase[count]", intBuyingCount.ToString()),
                new KeyValuePair<string, string>("versionsms", "1")
            };

            FormUrlEncodedContent content = new FormUrlEncodedContent(values);

            DalroNo.Receiver ReceiverX = new DalroNo.Receiver();
            var response_string = ReceiverX.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            JObject response = JObject.Parse(response_string);
            var errorStr = ReceiverResponse.ErrorMessage(response);
            if (errorStr != "")
            {
                App.RootPg.SetWaitPageError(errorStr);
                return;
            }
            // A reply without lid yields a null vId, while vNotSms still becomes "1".
            vId = (string)response["lid"];
            vNotSms = "1";
            return;
        }

        /// <summary>
        /// Posts a request id with a one-time code under cardlimitapprove; SetLimits is the method
        /// here that yields a request id through vId. It returns true only when the reply carries
        /// no error message and changes no local field.
        /// </summary>
        public bool ApproveLimits(string requestId, string approveOtp)
        {
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "cardlimitapprove"),
                new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                new KeyValuePair<string, string>("appdata[method]", "CardLimitApprove"),
                new KeyValuePair<string, string>("id", requestId),
                new KeyValuePair<string, string>("otp", approveOtp)
            };

            FormUrlEncodedContent content = new FormUrlEncodedContent(values);

            DalroNo.Receiver ReceiverX = new DalroNo.Receiver();
            var response_string = ReceiverX.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            JObject response = JObject.Parse(response_string);
            var errorStr = ReceiverResponse.ErrorMessage(response);
            if (errorStr != "")
            {
                App.RootPg.SetWaitPageError(errorStr);
                return false;
            }
            return true;
        }
    }
}
