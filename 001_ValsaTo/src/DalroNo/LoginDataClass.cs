/*
 * Client side of a form-based login and client-info exchange: each method posts URL-encoded fields
 * to ConfigClass.ServerAddress through Receiver.SendAndReceiveDoc, with appdata[controller] and
 * appdata[method] naming the server action, and reports back through out strings. A reply that
 * passes CommUtilsClass.VerifyJSON is parsed for "result". "OK" may bring extra fields. Any other
 * result fills vClientError from "clienterror". A reply failing the check puts the localized
 * NoConnection text in vInternalError. Login stores the ticket and client id in ConfigClass.
 * DoApprove, DoApprovePassword and Logout append that ticket to the address, so they rely on an
 * earlier successful Login, and Logout clears it.
 */
using Newtonsoft.Json.Linq;
using ValsaTo;
using System.Collections.Generic;
using System.Net.Http;

namespace DalroNo
{
    internal class LoginDataClass
    {
        /// <summary>
        /// Posts the user name and password to Main/authorizationApp without a ticket. On "OK" the
        /// reply's id becomes ConfigClass.ticket and clientid becomes ConfigClass.clientid; later
        /// ticketed calls read these globals, and a failed login leaves any earlier ticket in
        /// place.
        /// </summary>
        public static void Login(string vLogin, string vPassword,
            out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            // Out parameters must be assigned on every path, so all three start empty; an accepted
            // login therefore returns vResult "OK" with both error strings still "".
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("name", vLogin),
                new KeyValuePair<string, string>("pass", vPassword),
                new KeyValuePair<string, string>("appdata[controller]", "Main"),
                new KeyValuePair<string, string>("appdata[method]", "authorizationApp"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            // The reply is used as a whole string right away, so the calling method waits here
            // until the exchange ends; the third argument is passed empty.
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            // Parsing happens only for a reply that passes this check; otherwise vResult stays ""
            // and only vInternalError is set.
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                // Casting a JToken to string yields null when the key is absent, so a reply
                // without "result" leaves vResult null and falls into the error branch, where a
                // missing "clienterror" likewise gives null.
                vResult = (string)resultObject["result"];
                if (vResult == "OK")
                {
                    ConfigClass.ticket = (string)resultObject["id"];
                    ConfigClass.clientid = (string)resultObject["clientid"];
                    // For a client that App.RootPg.isDemoClient() does not report as demo, the new
                    // ticket and client id also go to AfterLogin for saving; a demo client only
                    // updates ConfigClass.
                    if (!App.RootPg.isDemoClient())
                    {
                        // this calls an async function and doesn't wait for the result, much like SkSaveCredentials()
                        AfterLogin();
                    }
                    
                }
                else
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Sends the SMS code to Main/sms_verification with the ticket from Login in the address;
        /// success shows only as vResult "OK", and nothing is stored.
        /// </summary>
        public static void DoApprove(string vApprove,
            out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("sms_code", vApprove),
                new KeyValuePair<string, string>("appdata[controller]", "Main"),
                new KeyValuePair<string, string>("appdata[method]", "sms_verification"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Asks Main/getstartcode for a code for a phone and login pair; no ticket is sent, so this
        /// works before any Login.
        /// </summary>
        public static void DoGetStartCode(string vPhone, string vLogin,
            out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("phone", vPhone),
                new KeyValuePair<string, string>("login", vLogin),
                new KeyValuePair<string, string>("appdata[controller]", "Main"),
                new KeyValuePair<string, string>("appdata[method]", "getstartcode"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Sends a one-time code as "otp" to Client/approveClientPass, with the ticket in the
        /// address as in DoApprove; vResult "OK" is the only success signal.
        /// </summary>
        public static void DoApprovePassword(string vApprove,
            out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("otp", vApprove),
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "approveClientPass"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Posts the fields for Main/activationApp without a ticket: current login as name, new
        /// login as nick, the password and its repeat as pass1 and pass2, and the code. The two
        /// passwords are sent as given without comparison, so a mismatch can only come back through
        /// clienterror.
        /// </summary>
        public static void DoActivate(string vFirstLogin, string vNewFirstLogin, string vFirstPassword, string vApproveFirstPassword, string vApproveFirstCode,
            out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("name", vFirstLogin),
                new KeyValuePair<string, string>("nick", vNewFirstLogin),
                new KeyValuePair<string, string>("pass1", vFirstPassword),
                new KeyValuePair<string, string>("pass2", vApproveFirstPassword),
                new KeyValuePair<string, string>("code", vApproveFirstCode),
                new KeyValuePair<string, string>("appdata[controller]", "Main"),
                new KeyValuePair<string, string>("appdata[method]", "activationApp"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Sends the phone and three name parts to Client/addInfoClientRequest without a ticket. On
        /// "OK" vId receives the reply's idrequest; on any other result vId stays "" and
        /// vClientError is filled.
        /// </summary>
        public static void LoginInfo(string vPhone, string vLastName, string vFirstName, string vMiddleName, 
            out string vId, out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vId = "";
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("phone", vPhone),
                new KeyValuePair<string, string>("lastname", vLastName),
                new KeyValuePair<string, string>("firstname", vFirstName),
                new KeyValuePair<string, string>("middlename", vMiddleName),
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "addInfoClientRequest"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult == "OK")
                {
                    vId = (string)resultObject["idrequest"];
                } else
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Posts vApproveCode as "otp" and vApproveId as "reqid" to Client/approveInfoClientRequest
        /// without a ticket; the outcome comes back through vResult and vClientError.
        /// </summary>
        public static void DoApproveInfo(string vApproveCode, string vApproveId,
            out string vErrorOk, out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vErrorOk = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("reqid", vApproveId),
                new KeyValuePair<string, string>("otp", vApproveCode),
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "approveInfoClientRequest"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Works like LoginInfo for documents: only the phone goes to
        /// ClientImage/addInfoClientDocRequest, and on "OK" vId receives idrequest.
        /// </summary>
        public static void LoginInfoDoc(string vPhone, out string vId, out string vResult, out string vClientError, out string vInternalError)
        {
            vId = "";
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("phone", vPhone),
                new KeyValuePair<string, string>("appdata[controller]", "ClientImage"),
                new KeyValuePair<string, string>("appdata[method]", "addInfoClientDocRequest"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult == "OK")
                {
                    vId = (string)resultObject["idrequest"];
                }
                else
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Confirms a document request by reqid and otp at ClientImage/approveInfoClientDocRequest.
        /// On "OK" vClientId is read from the reply's infoclientid; this method does not write it
        /// to ConfigClass.clientid or store it anywhere.
        /// </summary>
        public static void DoApproveDocInfo(string vApproveCode, string vApproveId, out string vClientId, out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vClientId = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("reqid", vApproveId),
                new KeyValuePair<string, string>("otp", vApproveCode),
                new KeyValuePair<string, string>("appdata[controller]", "ClientImage"),
                new KeyValuePair<string, string>("appdata[method]", "approveInfoClientDocRequest"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult == "OK")
                {
                    vClientId = (string)resultObject["infoclientid"];
                }
                else
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Posts six caller-supplied fields to Client/addInfoClientNotify without a ticket,
        /// vIdClient going out as idclient; an "OK" reply leaves nothing beyond vResult.
        /// </summary>
        public static void LoginInfoNotify(string vIdClient, string vRespect, string vUserMail, string vPhone, string vUserName, string vContent, 
            out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("idclient", vIdClient),
                new KeyValuePair<string, string>("respect", vRespect),
                new KeyValuePair<string, string>("usermail", vUserMail),
                new KeyValuePair<string, string>("phone", vPhone),
                new KeyValuePair<string, string>("username", vUserName),
                new KeyValuePair<string, string>("content", vContent),
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "addInfoClientNotify"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Local logout does not depend on the server: once the request returns, saved credentials
        /// are blanked and the ticket emptied whether the reply is OK, an error or treated as no
        /// connection, and only then are the out values filled.
        /// </summary>
        public static void Logout(out string vResult, out string vClientError, out string vInternalError)
        {
            //values
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // values
            var values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("appdata[controller]", "Main"),
                new KeyValuePair<string, string>("appdata[method]", "logout"),
            });
            // call
            string BelreriaAddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string resultJSON = receiver.SendAndReceiveDoc("POST", BelreriaAddr, "", values);
            // AfterLogout is started without being awaited, so Logout goes on while the saved
            // credentials are still being blanked; the current SkTheme is passed in so the theme
            // survives the reset.
            AfterLogout(App.RootPg.SkTheme);
            ConfigClass.ticket = "";
            if (CommUtilsClass.VerifyJSON(resultJSON))
            {
                JObject resultObject = JObject.Parse(resultJSON);
                vResult = (string)resultObject["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)resultObject["clienterror"];
                }
                resultObject = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers, nor can they catch its exceptions.
        /// The two saves run one after the other, and ConfigClass.clientid is read only after the
        /// ticket save completes, so a change to it in between is what gets saved.
        /// </summary>
        public static async void AfterLogin()
        {
            await CommUtilsClass.SkSaveCredentialTicket(ConfigClass.ticket);
            await CommUtilsClass.SkSaveCredentialClientId(ConfigClass.clientid);
        }

        /// <summary>
        /// Overwrites the saved credentials with empty strings and "0" in two positions, keeping
        /// only the supplied theme; like AfterLogin, its caller cannot await it.
        /// </summary>
        public static async void AfterLogout(string vtheme)
        {
            await CommUtilsClass.SkSaveCredentials("", "", "0", "0", "", "", "", "", vtheme);
        }
    }
}
