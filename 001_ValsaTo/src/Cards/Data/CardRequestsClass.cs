/*
 * Keeps a list of card service requests fetched from the server and sends new requests of several
 * kinds to that server. Load posts a list command and hands the JSON reply to Parse, which
 * rebuilds the collection from its "requests" array. A 15-second freshness window lets repeated
 * Load calls skip the network. The other methods each post one form to ReceiverResponse.serverUrl,
 * parse the JSON reply and pass any error text to App.RootPg.SetWaitPageError. They then return
 * the request id and notsms value through out parameters, or a fee string, or a success flag.
 * errorText is shared between Parse and Load: Parse sets it, and Load reads it to decide whether
 * to stamp the load time.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net.Http;

using ValsaTo;
using DalroNo;
using Cards.Utils;
using System.Collections.Generic;

namespace Cards.Data
{
	/// <summary>
	/// ObservableCollection raises change notifications on each Clear and Add, so views bound to
	/// this collection follow Parse as it empties and refills the list.
	/// </summary>
	public class CardRequestsClass : ObservableCollection<CardRequestClass>, INotifyPropertyChanged
    {
        // fee types
        public static string cFeeType_NEWVIRTUALCARD = "0";
        /// <summary>
        /// Fee codes of the kind GetServiceFee forwards unchanged as typefee; the ten values 0 to 9
        /// match the operation codes below one for one, e.g. both RENEWCARD constants are "5".
        /// </summary>
        public static string cFeeType_SENDSMSWITHCVV = "1";
        public static string cFeeType_SENDSMSWITHPIN = "2";
        public static string cFeeType_UNBLOCKCARD = "3";
        public static string cFeeType_NEWACCOUNT = "4";
        public static string cFeeType_RENEWCARD = "5";
        public static string cFeeType_CLOSECARD = "6";
        public static string cFeeType_GUARANTDEPOSIT = "7";
        public static string cFeeType_GUARANTACCOUNT = "8";
        public static string cFeeType_GUARANTSAFE = "9";

        //operation types
        public static string cOpType_NEWVIRTUALCARD = "0";
        /// <summary>
        /// The Request methods send these as typerequest: 0 for a new virtual card, 5 for
        /// re-creation, 4 for an account, 1 and 2 for the SMS requests and 3 for unblocking, while
        /// the guarantee and sprav registrations take their code from the caller.
        /// </summary>
        public static string cOpType_SENDSMSWITHCVV = "1";
        public static string cOpType_SENDSMSWITHPIN = "2";
        public static string cOpType_UNBLOCKCARD = "3";
        public static string cOpType_NEWACCOUNT = "4";
        public static string cOpType_RENEWCARD = "5";
        public static string cOpType_CLOSECARD = "6";
        public static string cOpType_GUARANTDEPOSIT = "7";
        public static string cOpType_GUARANTACCOUNT = "8";
        public static string cOpType_GUARANTSAFE = "9";

        /// <summary>
        /// Only Parse writes this property; an empty string means the last parsed reply carried no
        /// server error. The Request methods declare a local of the same name, so they leave this
        /// property as Parse last set it.
        /// </summary>
        public string errorText { get; set; } = "";
		/// <summary>
		/// Length in seconds of the window during which a non-empty list counts as current.
		/// </summary>
		private int _ageActualSeconds = 15;

		/// <summary>
		/// Starting at MinValue makes the age enormous, so isActual stays false until a Load has
		/// finished without error.
		/// </summary>
		private DateTime _lastLoaded = DateTime.MinValue;
		private long ageLoadedSeconds
		{
			// Age is truncated to whole seconds: a load 15.9 seconds ago gives 15.
			get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalSeconds; }
		}

		public bool isActual
		{
			get
			{
				// Stale when empty or older than the window. Loaded 10 seconds ago with 3 items
				// gives true, 16 seconds gives 16 > 15 and false, and exactly 15 still gives true.
				// An empty list is never current, so a Load after an empty reply always goes back
				// to the server.
				if (Count <= 0 || ageLoadedSeconds > _ageActualSeconds)
				{
					return false;
				}
				else
					return true;
			}
		}

		public CardRequestsClass() : base()
		{
		}

		//--------------------------------------
		public void Parse(string jsonstr)
		{
			// Clearing first means every early return below leaves the collection empty, not
			// holding the previous list.
			Clear();

			// JObject.Parse throws on a reply that is not a JSON object; nothing here catches it,
			// so the exception reaches the caller of Parse or Load.
			JObject jsonObject = JObject.Parse(jsonstr);
            //--Check error
            errorText = ReceiverResponse.ErrorMessage(jsonObject);
            // On a server error the list stays empty and errorText stays non-empty, which tells
            // Load not to update _lastLoaded.
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray thelist = null;
			int itemsCount = 0;

			// A missing "requests" key gives null and Count then throws NullReferenceException; a
			// non-array value throws InvalidCastException. Both are caught and treated as an empty
			// list.
			try
			{
				thelist = (JArray)jsonObject["requests"];
				itemsCount = thelist.Count;
			}
			catch (Exception)
			{
				thelist = null;
				itemsCount = 0;
			}

			// With no items nothing is added, so isActual stays false and the next Load fetches
			// again.
			if (itemsCount == 0)
			{
				return;
			}

			int i = -1;
			// Each array element becomes one item, kept in the order the server sent.
			for (i = 0; i < itemsCount; i++)
			{
				JToken currToken = thelist[i];

				// Plain string casts yield null for absent keys. Date and time go through
				// StrUtilsClass.JsonNvlStr with fallback strings instead. _currnum records the
				// element's index in the reply.
				Add(new CardRequestClass
				{
                    opId = (string)currToken["opId"],
                    optype = (string)currToken["optype"],
                    opname = (string)currToken["opname"],
                    date = StrUtilsClass.JsonNvlStr(currToken, "date", "01.01.1900"),
                    time = StrUtilsClass.JsonNvlStr(currToken, "time", "00:00:00"),
                    curriso = (string)currToken["curriso"],

                    statcode = (string)currToken["statcode"],
                    stattext = (string)currToken["stattext"],

                    _currnum = i
				});

			}

		}

		//--------------------------------------
		//--------------------------------------
		public void Load(Boolean reload = false)
		{
			// Without reload a list still inside the freshness window is kept and no request is
			// sent; reload = true always fetches.
			if (!reload && isActual) { return; }

            // The form names the list command plus an appdata controller and method pair; every
            // request in this class is built the same way and posted to the same server URL.
            FormUrlEncodedContent formcontent = null;
            //
            //-- getRequests
            //

            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "vcardreqlst"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "showVirtualCardRequests")
                });


            // The call blocks until the reply text arrives, and that text goes straight to Parse,
            // which replaces the current contents.
            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;
            Parse(resp0);

            // Only an error-free parse refreshes the timestamp. An error-free but empty reply is
            // also stamped, yet isActual stays false because Count is 0.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }


        }


		//-------------------
		public string GetServiceFee(string strFeeType, InputSourceItemClass paysource, string strCurrency, string strCardId)
		{
            // Posts the fee type, pay source, currency and card id to getFeeOther and returns the
            // reply's amountfee string.
            string feetype = strFeeType;
            string fee_typesource = "";
            string fee_idsource = "";
            //
            if (paysource != null )
			{
                fee_typesource = paysource.typesource;
                fee_idsource = paysource.idsource;
			}

            string feecurrency = strCurrency;

            //-- Request
            FormUrlEncodedContent formcontent = null;
            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "feeother"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "getFeeOther"),
                    new KeyValuePair<string, string>("typefee", feetype),
                    new KeyValuePair<string, string>("typesourcefee", fee_typesource),
                    new KeyValuePair<string, string>("idsourcefee", fee_idsource),
                    new KeyValuePair<string, string>("currency", feecurrency),
                    new KeyValuePair<string, string>("cardid", strCardId),
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;
 
            // On a server error the method reports it and returns an empty string, so a caller
            // sees "" for both an error and an empty fee.
            JObject jsonObject = JObject.Parse(resp0);
            string errorTxt = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorTxt != "")
            {
                App.RootPg.SetWaitPageError(errorTxt);
                return "";
            }

            // The cast yields null when amountfee is absent from an error-free reply.
            string str_amountfee = (string)jsonObject["amountfee"];
            return str_amountfee;
        }

        //-------------------
        public void RequestVCard(InputSourceItemClass paysource, string strCurrency, out string vId, out string vNotSms)
        {
            // These defaults, an empty id and notsms "0", are what the caller gets back when the
            // server reports an error.
            vId = "";
            vNotSms = "0";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            // Opens a new virtual card request with code "0" and an empty cardid. paysource must
            // be non-null, because each src field is read from it while the form is built.
            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "vcardreqnew"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "openVirtualCardRequest"),
                    new KeyValuePair<string, string>("typerequest", CardRequestsClass.cOpType_NEWVIRTUALCARD),
                    new KeyValuePair<string, string>("srccurrency", paysource.currency),
                    new KeyValuePair<string, string>("srctype", paysource.typesource),
                    new KeyValuePair<string, string>("srcid", paysource.idsource),
                    new KeyValuePair<string, string>("srcnumber", paysource.numbersource),
                    new KeyValuePair<string, string>("srcdevice", paysource.deviceid),
                    new KeyValuePair<string, string>("currency", strCurrency),
                    new KeyValuePair<string, string>("cardid", ""),
                    new KeyValuePair<string, string>("versionsms", "1")                    
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                vId = "";
                return;
            }

            // On success both outputs come from the reply; either is null if its key is absent.
            vId = (string)jsonObject["idrequest"];
            vNotSms = (string)jsonObject["notsms"];
        }


        //-------------------
        public void RequestRecreateVCard(InputSourceItemClass paysource, string strDivisionId, string strCardCurrency, string strCardId, out string vId, out string vNotSms)
        {
            // Unlike RequestVCard, notsms starts as "1", so an error returns an empty id with
            // notsms "1".
            vId = "";
            vNotSms = "1";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            // Code "5" re-creates an existing card: the form adds divisionid and the existing card
            // id and sends the card's currency; paysource must be non-null.
            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "vcardreqnew"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "openVirtualCardRequest"),
                    new KeyValuePair<string, string>("typerequest", CardRequestsClass.cOpType_RENEWCARD),
                    new KeyValuePair<string, string>("srccurrency", paysource.currency),
                    new KeyValuePair<string, string>("srctype", paysource.typesource),
                    new KeyValuePair<string, string>("srcid", paysource.idsource),
                    new KeyValuePair<string, string>("srcnumber", paysource.numbersource),
                    new KeyValuePair<string, string>("srcdevice", paysource.deviceid),
                    new KeyValuePair<string, string>("currency", strCardCurrency),
                    new KeyValuePair<string, string>("divisionid", strDivisionId),
                    new KeyValuePair<string, string>("cardid", strCardId),
                    new KeyValuePair<string, string>("versionsms", "1")
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                vId = "";
                return;
            }

            vId = (string)jsonObject["idrequest"];
            vNotSms = (string)jsonObject["notsms"];
        }


        //-------------------
        public void RequestAccount(InputSourceItemClass paysource, string strCurrency, out string vId, out string vNotSms)
        {
            // Same flow as RequestVCard with code "4" for a new account; errors return an empty id
            // and notsms "0".
            vId = "";
            vNotSms = "0";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "vcardreqnew"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "openVirtualCardRequest"),
                    new KeyValuePair<string, string>("typerequest", CardRequestsClass.cOpType_NEWACCOUNT),
                    new KeyValuePair<string, string>("srccurrency", paysource.currency),
                    new KeyValuePair<string, string>("srctype", paysource.typesource),
                    new KeyValuePair<string, string>("srcid", paysource.idsource),
                    new KeyValuePair<string, string>("srcnumber", paysource.numbersource),
                    new KeyValuePair<string, string>("srcdevice", paysource.deviceid),
                    new KeyValuePair<string, string>("currency", strCurrency),
                    new KeyValuePair<string, string>("cardid", ""),
                    new KeyValuePair<string, string>("versionsms", "1")
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                vId = "";
                return;
            }

            vId = (string)jsonObject["idrequest"];
            vNotSms = (string)jsonObject["notsms"];
        }


        //-------------------
        public void RequestSmscvv(string strCardId, InputSourceItemClass paysource, string strCurrency, out string vId, out string vNotSms)
        {
            // The error branch returns without touching the outputs, so the caller gets the
            // defaults set here: empty id and notsms "0".
            vId = "";
            vNotSms = "0";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            // Code "1" with the card's id; paysource must be non-null.
            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "vcardreqnew"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "openVirtualCardRequest"),
                    new KeyValuePair<string, string>("typerequest", CardRequestsClass.cOpType_SENDSMSWITHCVV),
                    new KeyValuePair<string, string>("srccurrency", paysource.currency),
                    new KeyValuePair<string, string>("srctype", paysource.typesource),
                    new KeyValuePair<string, string>("srcid", paysource.idsource),
                    new KeyValuePair<string, string>("srcnumber", paysource.numbersource),
                    new KeyValuePair<string, string>("srcdevice", paysource.deviceid),
                    new KeyValuePair<string, string>("currency", strCurrency),
                    new KeyValuePair<string, string>("cardid", strCardId),
                    new KeyValuePair<string, string>("versionsms", "1")
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            vId = (string)jsonObject["idrequest"];
            vNotSms = (string)jsonObject["notsms"];
        }


        //-------------------
        public void RequestSmspin(string strCardId, InputSourceItemClass paysource, string strCurrency, out string vId, out string vNotSms)
        {
            // Same flow as RequestSmscvv with code "2"; errors return an empty id and notsms "0".
            vId = "";
            vNotSms = "0";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "vcardreqnew"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "openVirtualCardRequest"),
                    new KeyValuePair<string, string>("typerequest", CardRequestsClass.cOpType_SENDSMSWITHPIN),
                    new KeyValuePair<string, string>("srccurrency", paysource.currency),
                    new KeyValuePair<string, string>("srctype", paysource.typesource),
                    new KeyValuePair<string, string>("srcid", paysource.idsource),
                    new KeyValuePair<string, string>("srcnumber", paysource.numbersource),
                    new KeyValuePair<string, string>("srcdevice", paysource.deviceid),
                    new KeyValuePair<string, string>("currency", strCurrency),
                    new KeyValuePair<string, string>("cardid", strCardId),
                    new KeyValuePair<string, string>("versionsms", "1")
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            vId = (string)jsonObject["idrequest"];
            vNotSms = (string)jsonObject["notsms"];
        }


        //-------------------
        public void RequestUnblock(string strCardId, InputSourceItemClass paysource, string strCurrency, out string vId, out string vNotSms)
        {
            // Same flow with code "3" for unblocking the given card; errors return an empty id and
            // notsms "0".
            vId = "";
            vNotSms = "0";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "vcardreqnew"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "openVirtualCardRequest"),
                    new KeyValuePair<string, string>("typerequest", CardRequestsClass.cOpType_UNBLOCKCARD),
                    new KeyValuePair<string, string>("srccurrency", paysource.currency),
                    new KeyValuePair<string, string>("srctype", paysource.typesource),
                    new KeyValuePair<string, string>("srcid", paysource.idsource),
                    new KeyValuePair<string, string>("srcnumber", paysource.numbersource),
                    new KeyValuePair<string, string>("srcdevice", paysource.deviceid),
                    new KeyValuePair<string, string>("currency", strCurrency),
                    new KeyValuePair<string, string>("cardid", strCardId),
                    new KeyValuePair<string, string>("versionsms", "1")
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            vId = (string)jsonObject["idrequest"];
            vNotSms = (string)jsonObject["notsms"];
        }


        //-------------------
        public void RequestRegisterGuarant(InputSourceItemClass paysource, string vType, string vSubjectId, string vLastName, string vFirstName, string vMiddleName, string vInn, string vDocSeria, string vDocNumber, out string vId, out string vNotSms)
        {
            // Goes to the ClientGuarant controller rather than ClientCard and carries the person's
            // name, inn and document fields. It sends no currency or cardid, takes the request
            // type from vType, and returns an empty id with notsms "1" on error.
            vId = "";
            vNotSms = "1";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "guarant_register"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientGuarant"),
                    new KeyValuePair<string, string>("appdata[method]", "openGuarantRequest"),
                    new KeyValuePair<string, string>("typerequest", vType),
                    new KeyValuePair<string, string>("subjectid", vSubjectId),
                    new KeyValuePair<string, string>("lastname", vLastName),
                    new KeyValuePair<string, string>("firstname", vFirstName),
                    new KeyValuePair<string, string>("middlename", vMiddleName),
                    new KeyValuePair<string, string>("inn", vInn),
                    new KeyValuePair<string, string>("docseria", vDocSeria),
                    new KeyValuePair<string, string>("docnumber", vDocNumber),
                    new KeyValuePair<string, string>("srccurrency", paysource.currency),
                    new KeyValuePair<string, string>("srctype", paysource.typesource),
                    new KeyValuePair<string, string>("srcid", paysource.idsource),
                    new KeyValuePair<string, string>("srcnumber", paysource.numbersource),
                    new KeyValuePair<string, string>("srcdevice", paysource.deviceid),
                    new KeyValuePair<string, string>("versionsms", "1")
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                vId = "";
                return;
            }

            vId = (string)jsonObject["idrequest"];
            vNotSms = (string)jsonObject["notsms"];
        }


        //---------------------------------------------------------------------
        public bool ApproveRequest(string requestId, string approveOtp)
        {
            // Posts the request id and one-time code to approveVirtualCard. The only result is
            // whether the reply had no error text; nothing else is read from it.
            FormUrlEncodedContent formcontent = null;

            formcontent = new FormUrlEncodedContent(
                new[]
                {
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "approveVirtualCard"),
                    new KeyValuePair<string, string>("otp", approveOtp),
                    new KeyValuePair<string, string>("reqid", requestId),
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);

            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            // The error text has already been shown by the time false is returned.
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return false;
            }

            return true;
        }


        //-------------------
        public void RequestRegisterSprav(InputSourceItemClass paysource, string vType, string vCardId, string vAccountId, out string vId, out string vNotSms)
        {
            // Goes to the ClientSprav controller with a card id and an account id and names its
            // command with the key "cmd"; errors return an empty id and notsms "1".
            vId = "";
            vNotSms = "1";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("cmd", "sprav_register"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientSprav"),
                    new KeyValuePair<string, string>("appdata[method]", "openSpravRequest"),
                    new KeyValuePair<string, string>("typerequest", vType),
                    new KeyValuePair<string, string>("cardid", vCardId),
                    new KeyValuePair<string, string>("accountid", vAccountId),
                    new KeyValuePair<string, string>("srccurrency", paysource.currency),
                    new KeyValuePair<string, string>("srctype", paysource.typesource),
                    new KeyValuePair<string, string>("srcid", paysource.idsource),
                    new KeyValuePair<string, string>("srcnumber", paysource.numbersource),
                    new KeyValuePair<string, string>("srcdevice", paysource.deviceid),
                    new KeyValuePair<string, string>("versionsms", "1")
                });

            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                vId = "";
                return;
            }

            vId = (string)jsonObject["idrequest"];
            vNotSms = (string)jsonObject["notsms"];
        }

    }
}
