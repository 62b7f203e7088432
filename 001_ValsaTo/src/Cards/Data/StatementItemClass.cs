/*
 * Models one account-statement row for Xamarin.Forms binding. Every field is kept as a raw string,
 * and the getters turn those strings into money text, pick a currency and an amount, or pick an
 * icon glyph. The detail getter payinfo_formattedstr builds a multi-line description. When the row
 * has an id and any of three cached text blocks is empty, it first runs Internal_LoadDocumentInfo.
 * That method posts a docview request to the server and fills the caches from the JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

using Cards.Utils;
using DalroNo;

using System.ComponentModel;

using ValsaTo;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Cards.Data
{
    public class StatementItemClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When the caller omits the argument, CallerMemberName supplies the name of the calling
        /// member as the property name.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public string id { get; set; } //id
        public string opdatetime { get; set; } //опер.дата/время в формате dd.MM.yyyy hh:mm:ss	берется из документа
        public string dst { get; set; } //назначение/код операции	берется из документа
        public string payamount { get; set; } //сумма операции-расхода	
        public string paycurrency { get; set; } //валюта операции-расхода	
        public string cardnumber { get; set; } //номер карты - не обязательное поле, при оплате картой будет
        public string productname { get; set; } //название карты	при отображении берется оно
        public string currency { get; set; } //валюта счета	
        public string date { get; set; } //дата/время в формате dd.MM.yyyy hh:mm:ss
        public string amount { get; set; } //сумма
        public string rest { get; set; } //остаток

        /// <summary>
        /// These getters recompute on every read and cache nothing, so a binding re-read always
        /// reflects the current string fields.
        /// </summary>
        public FormattedString payamount_FS => StrUtilsClass.StrToMoneyFmtStr(payamount, PrgConstants.GetRealHeightSize("36"));
        public FormattedString amount_FS => StrUtilsClass.StrToMoneyFmtStr(amount, PrgConstants.GetRealHeightSize("36"));
        public FormattedString rest_FS => StrUtilsClass.StrToMoneyFmtStr(rest, PrgConstants.GetRealHeightSize("36"));

        /// <summary>
        /// The operation currency takes priority over the account currency whenever it is not an
        /// empty string.
        /// </summary>
        public String stmt_currency
        {
            get
            {
                if (paycurrency != "")
                    return paycurrency;
                else
                    return currency;
            }
        }

        /// <summary>
        /// The amount is picked in the order payamount, amount, rest. For example, with paycurrency
        /// "" and amount "", a rest of "150.00" is the value formatted.
        /// </summary>
        public FormattedString stmt_amount_FS
        {
            get
            {
                string s = "";
                if (paycurrency != "") s = payamount;
                else if (amount != "") s = amount;
                else s = rest;

                return StrUtilsClass.StrToMoneyFmtStr(s, PrgConstants.GetRealHeightSize("36"));
            }
        }

        /// <summary>
        /// This uses the same selection order as stmt_amount_FS but returns plain text, so both
        /// getters must change together to stay consistent.
        /// </summary>
        public string stmt_amount
        {
            get
            {

                string s = "";
                if (paycurrency != "") s = payamount;
                else if (amount != "") s = amount;
                else s = rest;

                return StrUtilsClass.StrToMoneyStr(s);
            }
        }

        public ImageSource statementimage { get { return null; } }
        /// <summary>
        /// An empty cardnumber selects the first icon-font code point, and any other value selects
        /// the second.
        /// </summary>
        public string statementtype { get { return (cardnumber == "") ? "\uF570" : "\uF09D"; } }

        public int _currnum { get; set; } = -1;


        /// <summary>
        /// These caches are filled by Internal_LoadDocumentInfo. An empty value means the block was
        /// not loaded, failed, or had missing fields.
        /// </summary>
        string _docinfo_formattedstr = "";
        string _senderinfo_formattedstr = "";
        string _receiverinfo_formattedstr = "";

        /// <summary>
        /// Runs a synchronous request for one document id and formats the doc, sender and receiver
        /// sections from the reply's opers node.
        /// </summary>
        void Internal_LoadDocumentInfo(string statementId)
        {
            // Clearing the caches first means an empty id or an error reply leaves no text from an
            // earlier call behind.
            _docinfo_formattedstr = "";
            _senderinfo_formattedstr = "";
            _receiverinfo_formattedstr = "";

            if (statementId == "") return;

            // The form fields name the docview command, the ClientOperation controller and the
            // getDocData method, with docid carrying the statement id.
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("command", "docview"),
                        new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                        new KeyValuePair<string, string>("appdata[method]", "getDocData"),
                        new KeyValuePair<string, string>("docid", statementId)
                    });

            Receiver httpReceiver = new Receiver();

            string requestBody = httpReceiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formContent);
            formContent = null;

            //разбираем ответ сервера
            JObject resJSONresp = JObject.Parse(requestBody);
            // A non-empty error message is shown through the root page's wait-page error and the
            // method stops. All three caches stay empty, so the next detail read asks the server
            // again.
            string errMes = ReceiverResponse.ErrorMessage(resJSONresp);
            if (errMes != "")
            {
                ValsaTo.App.RootPg.SetWaitPageError(errMes);
                return;
            }

            // Each section is wrapped separately, so a missing key or format failure empties only
            // its own block while the others still show.
            try
            {
                _docinfo_formattedstr = string.Format(
                    LocalesClass.GetMessage("MsgDetailedDocInfo"),
                    (string)resJSONresp["opers"]["op"]["docnum"], (string)resJSONresp["opers"]["op"]["date"]
                    );
            }
            catch (Exception)
            {
                _docinfo_formattedstr = "";
            }

            try
            {
                _senderinfo_formattedstr = string.Format(
                        LocalesClass.GetMessage("MsgDetailedSndInfo"),
                        (string)resJSONresp["opers"]["src"]["name"],
                        (string)resJSONresp["opers"]["src"]["code"],
                        (string)resJSONresp["opers"]["src"]["bank"],
                        (string)resJSONresp["opers"]["src"]["bankname"],
                        (string)resJSONresp["opers"]["src"]["number"],
                        (string)resJSONresp["opers"]["src"]["currency"]
                        );
            }
            catch (Exception)
            {
                _senderinfo_formattedstr = "";
            }

            try
            {
                //получатель
                _receiverinfo_formattedstr = string.Format(
                    LocalesClass.GetMessage("MsgDetailedRcvInfo"),
                    (string)resJSONresp["opers"]["dst"]["name"],
                    (string)resJSONresp["opers"]["dst"]["code"],
                    (string)resJSONresp["opers"]["dst"]["bank"],
                    (string)resJSONresp["opers"]["dst"]["bankname"],
                    (string)resJSONresp["opers"]["dst"]["number"],
                    (string)resJSONresp["opers"]["dst"]["currency"]
                    );
            }
            catch (Exception)
            {
                _receiverinfo_formattedstr = "";
            }

        }


        /// <summary>
        /// Lines are added only for non-empty fields. Reading this property can therefore start a
        /// server request.
        /// </summary>
        public string payinfo_formattedstr
        {
            get
            {
                string s = "";

                if (opdatetime != "") s += LocalesClass.GetMessage("DateTime") + ": " + opdatetime;
                if (cardnumber != "") s += "\n" + LocalesClass.GetMessage("Card") + ": " + cardnumber + " (" + productname + ")";
                if (payamount != "") s += "\n" + LocalesClass.GetMessage("TransactionAmount") + ": " + StrUtilsClass.StrToMoneyStr(payamount) + " " + paycurrency;

                if (id != "")
                {
                    // A fetch happens if any one block is empty, not only when all are. A row
                    // whose reply lacks a section is requested again on every read.
                    if (_senderinfo_formattedstr == "" || _receiverinfo_formattedstr == "" || _docinfo_formattedstr == "")
                    {
                        Internal_LoadDocumentInfo(id);
                    }
                }

                if (_docinfo_formattedstr != "") s += "\n\n" + _docinfo_formattedstr;
                if (_senderinfo_formattedstr != "") s += "\n\n" + _senderinfo_formattedstr;
                if (_receiverinfo_formattedstr != "") s += "\n\n" + _receiverinfo_formattedstr;

                // The destination or operation code is always appended, even when it is empty.
                s += "\n\n" + dst;

                // With an account-side amount, the getter shows that amount and, if the balance
                // converts to a non-zero money value, the balance after the operation. With no
                // amount and no operation date, only the balance and currency are shown.
                if (amount != "")
                {
                    s += "\n\n" + LocalesClass.GetMessage("InAccountCurrency") + ": " + StrUtilsClass.StrToMoneyStr(amount) + " " + currency;
                    if (StrUtilsClass.StrToMoneyInt(rest) != 0)
                    {
                        s += "\n" + LocalesClass.GetMessage("RestAfter") + ": " + StrUtilsClass.StrToMoneyStr(rest) + " " + currency;
                    }
                }
                else if (opdatetime == "")
                {
                    s += "\n" + StrUtilsClass.StrToMoneyStr(rest) + " " + currency;
                }
                // Trim strips the leading newlines left when earlier parts are missing. For
                // example, an empty opdatetime makes the text start with "\nCard: ...".
                return s.Trim();
            }
        }


    }
}
