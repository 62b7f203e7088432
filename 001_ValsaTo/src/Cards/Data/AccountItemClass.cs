/*
 * Holds one bank account's data as strings and exposes derived properties for Xamarin.Forms
 * bindings: status flags, formatted money, masked headers, colors and localized texts. RenameTo,
 * CloseAccountTo and ProcAccount each build a form-encoded POST, send it synchronously through
 * DalroNo.Receiver to ReceiverResponse.serverUrl, and parse the reply with JObject.Parse.
 * ReceiverResponse.ErrorMessage then decides the outcome: a non-empty message is shown through
 * App.RootPg.SetWaitPageError and the method returns false. Several derived properties read the
 * raw strings directly, so those strings must be filled before a binding reads them.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices; 
using DalroNo;
using ValsaTo;
using Cards.Utils;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Cards.Data
{
    public class AccountItemClass : INotifyPropertyChanged
    {
        // Событие INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        // Оповещение о свойствах
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raises the event only when a handler is attached. Thanks to CallerMemberName, a call
            // from inside a property setter reports that property's name without passing it.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string id { get; set; }

        public string number { get; set; }

        public string curriso { get; set; }

        public string currnbu { get; set; }

        public string name { get; set; }

        public string date { get; set; }

        public string time { get; set; }

        public string rest { get; set; }

        public string pcdate { get; set; }

        public string pctime { get; set; }

        public string pcrest { get; set; }

        public string iban { get; set; }

        public string deviceid { get; set; }

        public string debetable { get; set; }

        public string creditable { get; set; }

        public string temporary { get; set; }

        public string cards { get; set; }

        public bool statcode_isactive { get; set; }

        public string oinrb24 { get; set; }

        public string clinrb24 { get; set; }

        public string overexists { get; set; }

        public bool openrb24
        {
            get
            {
                // Only the exact string "1" counts as true; "0", an empty string or null all give
                // false.
                return oinrb24 == "1";
            }
        }
        public bool closerb24
        {
            get
            {
                return clinrb24 == "1";
            }
        }

        public bool hasover
        {
            get
            {
                // The overdraft flag needs both overexists == "1" and an active status, so a
                // closed account never reports an overdraft.
                return overexists == "1" && statcode_isactive;
            }
        }

        public bool must_close
        {
            get
            {
                // True for an active account without an overdraft. For example, an active account
                // with overexists "0" gives true, and any closed account gives false.
                return !hasover && statcode_isactive;
            }
        }



        /////////////////////  конвертация-форматирование ////////////////


        private string formatMoneyIntStr(string intStrValue)
        {
            return Cards.Utils.StrUtilsClass.StrToMoneyStr(intStrValue);
        }
        private string formatMoneyIntStrWithCurrency(string intStrValue)
        {
            // Appends the currency code after a space to whatever StrToMoneyStr returns for the
            // raw rest string.
            return formatMoneyIntStr(intStrValue) + " " + curriso;
        }

        private FormattedString formatMoneyIntStr_asFS(string intStrValue)
        {
            // Builds a FormattedString rather than plain text; the size passed is scaled by
            // PrgConstants.GetRealHeightSize from the base value "36".
            return Cards.Utils.StrUtilsClass.StrToMoneyFmtStr(intStrValue, PrgConstants.GetRealHeightSize("36"));
        }

        public string restcurriso_formattedstr
        {
            get
            {
                return formatMoneyIntStrWithCurrency(rest);
            }
        }
        public FormattedString rest_FS
        {
            get
            {
                return formatMoneyIntStr_asFS(rest);
            }
        }

        public string reststr
        {
            get
            {
                // Treats rest as hundredths. For example, "123456" becomes 1234.56 and prints as
                // "1,234.56", with the group separator taken from the current culture. The pattern
                // always keeps at least one integer digit and two decimals, and the (long) cast
                // drops any fractional part of the parsed number before dividing.
                return string.Format("{0:###,###,###,###,##0.00}",
                           (long)CommUtilsClass.StrToNumber(rest)/100.00);
            }
        }
        public string numbercurriso_formattedstr
        {
            get
            {
                return number+" / "+curriso;
            }
        }

        public string datetime_formattedstr
        {
            get
            {
                // Only an exact empty string skips the time. Otherwise the first five characters
                // are kept, so "14:35:20" becomes "14:35", followed by a space and the date.
                if (time == "")
                    return date;

                return Cards.Utils.StrUtilsClass.Substr(time, 0, 5) + " " + date;
            }
        }
        public string ondatetime_formattedstr
        {
            get
            {
                // An empty date yields an empty string instead of a dangling "RestOn" prefix.
                if (date != "")
                    return LocalesClass.GetMessage("RestOn") +
                              " " + datetime_formattedstr;

                return "";
            }
        }

        public bool activeaccount_isvisible
        {
            get
            {
                // Visibility flag for views shown only for active accounts.
                return statcode_isactive;
            }
        }
        public bool statcode_isclose
        {
            get
            {
                // Inverse flag, so XAML can bind the closed state without a converter.
                return !statcode_isactive;
            }
        }

        public string accountpageheader_formattedstr
        {
            get
            {
                // Masks the number as its first four characters, "*", its last four, "/" and the
                // currency. For example, "2600123456789" with UAH gives "2600*6789/UAH", which is
                // placed into the localized HeaderAccount format. If number is shorter than four
                // characters, Substring throws ArgumentOutOfRangeException.
                return
                     string.Format(
                           LocalesClass.GetMessage("HeaderAccount"),
                           number.Substring(0,4)+"*"+
                                 number.Substring(number.Length-4,4)+"/"+curriso);
            }
        }

        public Color rest_colorvalue
        {
            get
            {
                // Unlike reststr, this uses long.Parse, so an empty or non-numeric rest throws
                // FormatException. A negative balance gets the ListIntoActive_Text color; zero or
                // positive gets ListIntoAdd_Text.
                if (long.Parse(rest) < 0)
                    return Color.FromHex(PrgConstants.GetMessageSelect("ListIntoActive_Text"));

                return Color.FromHex(PrgConstants.GetMessageSelect("ListIntoAdd_Text"));
            }
        }

        public String stattext
        {
            get
            {

                // The status text depends only on statcode_isactive.
                if (statcode_isactive)
                    return LocalesClass.GetMessage("StatusText_Active");

                return LocalesClass.GetMessage("StatusText_Closed");
            }
        }

        public Color stattext_colorvalue
        {
            get
            {
                // Active accounts use the CentralPanel_IconActive color and closed ones use
                // CentralPanel_IconError.
                if (statcode_isactive)
                    return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive"));

                return Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
            }
        }

        ///////////////////////// отправки ///////////////////////////
        //////// RenameTo
        public bool RenameTo(string newName)
        {
            // Null becomes empty and the value is trimmed before the length cap, so surrounding
            // spaces don't use up the 38-character limit. A 45-character name is cut to its first
            // 38 characters.
            if (newName == null) newName = "";
            newName = newName.Trim();

            if (newName.Length > 38) newName = newName.Substring(0, 38);

            // The appdata controller and method pair selects the server-side handler; account[id]
            // comes from this item's id.
            FormUrlEncodedContent Message = new FormUrlEncodedContent(new[]
           {
                    new KeyValuePair<string, string>("cmd", "rename"),
                    new KeyValuePair<string, string>("appdata[controller]", "Client"),
                    new KeyValuePair<string, string>("appdata[method]", "renameClientData"),
                    new KeyValuePair<string, string>("account[id]", id),
                    new KeyValuePair<string, string>("account[name]", newName)
                });



         DalroNo.Receiver receiver = new DalroNo.Receiver();

         // The call blocks until the server answers, so the caller waits for the whole round trip.
         string answerData =
               receiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", Message);
         Message = null;

         // JObject.Parse throws if the answer is not a JSON object. An empty message from
         // ErrorMessage means success.
         string errorMsg = ReceiverResponse.ErrorMessage(JObject.Parse(answerData));
         if (errorMsg != "")
         {
                // The error is shown on the root page's wait screen before returning false.
                App.RootPg.SetWaitPageError(errorMsg);
                return false;
         }

         // The local name changes only after the server reports no error, so a failed rename
         // leaves the old name in place.
         name = newName;
         return true;
    }
        // CloseAccountTo -----------------------------------------
        public bool CloseAccountTo(string vTypeRequestClose,
                                   string vAccountId, string vCardId, 
                                   string vSrcDevice, string vRest, 
                                   string vRecType, string vRecId, string vRecName, 
                                   string vRecInn, string vRecIban, 
                                   string vRfCard, string vRfIban)
        {
            // Apart from the fixed command, controller, method and typerequest fields, the
            // argument values are sent unchanged under the server's field names.
            FormUrlEncodedContent Message = new FormUrlEncodedContent(new[]
           {
                    new KeyValuePair<string, string>("command", "vclosecardaccount"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "closeCardAccountRequest"),
                    new KeyValuePair<string, string>("typerequest", "6"),
                    new KeyValuePair<string, string>("typedoprequest", vTypeRequestClose),
                    new KeyValuePair<string, string>("cardid", ""),
                    new KeyValuePair<string, string>("accountid", vAccountId),

                    new KeyValuePair<string, string>("srcdevice", vSrcDevice),
                    new KeyValuePair<string, string>("amountrest", vRest),
                    new KeyValuePair<string, string>("rectype", vRecType),
                    new KeyValuePair<string, string>("recid", vRecId),
                    new KeyValuePair<string, string>("recname", vRecName),
                    new KeyValuePair<string, string>("recinn", vRecInn),
                    new KeyValuePair<string, string>("reciban", vRecIban),
                    new KeyValuePair<string, string>("recfcard", vRfCard),
                    new KeyValuePair<string, string>("recfiban", vRfIban)
                });



            DalroNo.Receiver receiver = new DalroNo.Receiver();

            string answerData =
                  receiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", Message);
            Message = null;

            // The error check is the same as in RenameTo: any non-empty message means failure.
            string errorMsg = ReceiverResponse.ErrorMessage(JObject.Parse(answerData));

            if (errorMsg != "")
            {
                App.RootPg.SetWaitPageError(errorMsg);
                return false;
            }

            // Unlike RenameTo, success also switches the wait page to a localized success notice.
            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("Warning_VCardReglament"));
            return true;

        }


        // ProcAccount -----------------------------------------
        public bool ProcAccount(string vAccountId)
        {
            // Same request pattern as CloseAccountTo, but only the account id varies.
            FormUrlEncodedContent Message = new FormUrlEncodedContent(new[]
           {
                    new KeyValuePair<string, string>("command", "vaccprocrest"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "setAccountProcRest"),
                    new KeyValuePair<string, string>("cardid", ""),
                    new KeyValuePair<string, string>("accountid", vAccountId)
                 });


            DalroNo.Receiver receiver = new DalroNo.Receiver();

            string answerData =
                  receiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", Message);
            Message = null;

            string errorMsg = ReceiverResponse.ErrorMessage(JObject.Parse(answerData));

            if (errorMsg != "")
            {
                App.RootPg.SetWaitPageError(errorMsg);
                return false;
            }

            // Shows the same Warning_VCardReglament success notice as CloseAccountTo.
            App.RootPg.SetWaitPageSuccess(LocalesClass.GetMessage("Warning_VCardReglament"));
            return true;

        }

        /// <summary>
        /// Starts at -1 until something assigns it.
        /// </summary>
        public int _currnum { get; set; } = -1;
    }
}
