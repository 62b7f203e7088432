/*
 * Wraps a set of server calls for a client account: loading profile data, toggling multi-device
 * use, changing password and login, and listing, counting and marking messages. Each method builds
 * a form-urlencoded body whose appdata[controller] and appdata[method] fields pick the server
 * action. It posts that body through a new Receiver to ConfigClass.ServerAddress, usually with
 * "id=" and ConfigClass.ticket appended, and parses the reply with Newtonsoft.Json once
 * CommUtilsClass.VerifyJSON accepts it. Results come back through out strings: vResult carries the
 * server's "result" value, vClientError its "clienterror" text, and vInternalError a localized
 * NoConnection message when the reply fails the JSON check. Some calls also write shared static
 * fields of ConfigClass or fill a caller's ObservableCollection, and ConfigClass.ticket is read
 * afresh at every ticketed call.
 */
using Cards.Utils;
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalroNo
{
    /// <summary>
    /// Holds only static methods and no instance state; everything shared between calls lives in
    /// ConfigClass.
    /// </summary>
    class ClientInfoClass
    {
        /// <summary>
        /// Requests getClientData and, on an OK result, copies positional entries of the reply's
        /// "client" array into ConfigClass fields. Apart from the three status strings nothing is
        /// returned, so callers read the profile from ConfigClass afterwards.
        /// </summary>
        static public void ClientIfnoStart(out string vResult, 
                                           out string vClientError,
                                           out string vInternalError)
        {
            // Out parameters must be assigned on every path. Starting them empty lets a caller
            // tell the outcome: a reply that passes the JSON check sets vResult, one that fails
            // sets vInternalError, and vClientError is filled only on a non-OK server result.
            vResult = "";
            vClientError = "";
            vInternalError = "";

            // The two appdata keys select the server controller and method; every call in this
            // class uses the same pair, with extra keys added for its arguments.
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "Client"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getClientData"
                ),
            };
            var req = new FormUrlEncodedContent(nvc);

            // No separator is added here, so whatever ServerAddress ends with comes directly
            // before "id="; for example a ticket "abc" adds the text "id=abc" to the end of
            // ServerAddress.
            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            // A fresh Receiver is created for each call; the third argument is an empty string and
            // the encoded form is the request body.
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            // When the reply fails this check, control skips the parsing block and reaches the
            // NoConnection assignment at the end, leaving vResult empty.
            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                // Casting a missing key to string yields null, so a reply without "result" takes
                // the else branch as a non-OK answer.
                string cvalue = (string)result["result"];
                vResult = cvalue;
                if (vResult == "OK")
                {
                    JArray lstjs = null;
                    // Any failure here is swallowed: a missing "client" key, a non-array value, or
                    // fewer entries than an index being read. Fields assigned before the failing
                    // index keep their new values and the rest keep their old ones. For example, a
                    // 5-entry array updates lastname through autolimit, then throws on index 5,
                    // leaving debtamount onward unchanged while vResult still reads "OK".
                    try
                    {
                        // Entries map to fields by position only: indexes 0 to 6 fill lastname
                        // through inn in order, and indexes 8, 9 and 10 fill ismanydevices,
                        // smsCode and dateIdent.
                        lstjs = (JArray)result["client"];
                        ConfigClass.lastname = (String)lstjs[0];
                        ConfigClass.firstname = (String)lstjs[1];
                        ConfigClass.surname = (String)lstjs[2];
                        ConfigClass.phone = (String)lstjs[3];
                        ConfigClass.autolimit = (String)lstjs[4];
                        ConfigClass.debtamount = (String)lstjs[5];
                        ConfigClass.inn = (String)lstjs[6];
                        // fio is built from the three name parts just stored, each passed through
                        // PrgConstants.GetStringUpperStart and joined with single spaces, so it
                        // has to follow the assignments from indexes 0 to 2.
                        ConfigClass.fio = PrgConstants.GetStringUpperStart(ConfigClass.lastname) + " " + PrgConstants.GetStringUpperStart(ConfigClass.firstname) + " " + PrgConstants.GetStringUpperStart(ConfigClass.surname);
                        ConfigClass.ismanydevices = (String)lstjs[8];
                        ConfigClass.smsCode = (String)lstjs[9];
                        ConfigClass.dateIdent = (String)lstjs[10];
                    }
                    catch
                    {
                        lstjs = null;
                    }
                }
                else
                {
                    // clienterror is read only on a non-OK result and is null if the server omits
                    // it.
                    vClientError = (string)result["clienterror"];
                }
                // Returning here keeps the NoConnection message below from being set when a server
                // reply was parsed.
                return;
            }
            // Reached only when the response did not pass VerifyJSON.
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }
        /// <summary>
        /// Sends the caller's value as "ismanydevices" to setManyDevices and mirrors it into
        /// ConfigClass when the server accepts it.
        /// </summary>
        static public void ClientManyDevices(string visManyDevices,  
                                         out string vResult,
                                         out string vClientError,
                                         out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "ClientManyDevices"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "setManyDevices"
                ),
                new KeyValuePair<string, string>
                (
                    "ismanydevices",
                    visManyDevices
                )
            };
            var req = new FormUrlEncodedContent(nvc);

            // Ticketed address built the same way as in ClientIfnoStart.
            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                if(vResult == "OK" )
                {
                    // The local flag changes only after an OK answer, so ConfigClass.ismanydevices
                    // keeps its previous value on rejection or when the reply fails the JSON
                    // check.
                    ConfigClass.ismanydevices = visManyDevices;
                }
                else
                {
                    vClientError = (string)result["clienterror"];
                }
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Posts the old password and the two new entries as oldpass, pass1 and pass2. No
        /// comparison of the new entries is made here, and only the three status strings come back.
        /// </summary>
        static public void ClientChangePassword( string vOldPassword, 
                                                 string vNewPassword, 
                                                 string vConfirmPassword, 
                                                 out string vResult, 
                                                 out string vClientError, 
                                                 out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "Client"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "changeClientPass"
                ),
                new KeyValuePair<string, string>
                (
                    "oldpass",
                    vOldPassword
                ),
                new KeyValuePair<string, string>
                (
                    "pass1",
                    vNewPassword
                ),
                new KeyValuePair<string, string>
                (
                    "pass2",
                    vConfirmPassword
                )
            };
            var req = new FormUrlEncodedContent(nvc);


            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                // Success carries no extra data, so only non-OK replies, including a null result,
                // are inspected further for clienterror.
                if (vResult != "OK")
                {
                    vClientError = (string)result["clienterror"];
                }
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }
        /// <summary>
        /// Sends vApproveCod as the "otp" field to approveClientPass; reply handling matches
        /// ClientChangePassword.
        /// </summary>
        static public void ApproveClientChangePassword(String vApproveCod,
                                          out string vResult,
                                          out string vClientError,
                                          out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "Client"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "approveClientPass"
                ),
                new KeyValuePair<string, string>
                (
                    "otp",
                    vApproveCod
                )
            };
            var req = new FormUrlEncodedContent(nvc);

            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                if (vResult != "OK")
                {
                    vClientError = (string)result["clienterror"];
                }
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Replaces the contents of messageItemCollection with the server's message list and
        /// reports how many entries the list held through vCountOper.
        /// </summary>
        static public void MessagesLoad(ObservableCollection<OperationItemClass> messageItemCollection,
                                        out string vResult,
                                        out string vClientError,
                                        out string vInternalError, 
                                        out int vCountOper)
        {

            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "ClientMessage"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getMessages"
                ),
            };
            var req = new FormUrlEncodedContent(nvc);

            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                if (vResult == "OK")
                {
                    // The collection is cleared only after an OK reply, so on errors or a failed
                    // JSON check the caller's existing items stay in place.
                    messageItemCollection.Clear();
                    JArray lstjs = null;
                    int counth = 0;
                    // A missing or non-array "msg" value counts as zero messages rather than an
                    // error, so vResult stays "OK" with an empty collection and vCountOper 0.
                    try
                    {
                        lstjs = (JArray)result["msg"];
                        counth = lstjs.Count;
                    }
                    catch
                    {
                        lstjs = null;
                        counth = 0;
                    }
                    // Set from the array length before the loop, so it counts every message, read
                    // or unread.
                    vCountOper = counth;
                    for (int i = 0; i < counth; i++)
                    {
                        JToken OHistoryItem = lstjs[i];
                        // status encodes read state as text: "100" when the message's "read" field
                        // has any non-empty value, "-100" when it is empty or absent. For example,
                        // read = "1" gives "100", and no read key gives "-100".
                        string xisRead = "-100";
                        String cvf = (String)OHistoryItem["read"];
                        if ((cvf != "") && (cvf != null))
                        {
                            xisRead = "100";
                        }
                        // Message fields are stored in OperationItemClass members: date goes into
                        // dateplat, subj into nameplat and type into destination, while
                        // _currnumber holds the position in the server array.
                        messageItemCollection.Add(new OperationItemClass
                        {
                            _currnumber = i,
                            id = (String)OHistoryItem["id"],
                            dateplat = (String)OHistoryItem["date"],
                            nameplat = (String)OHistoryItem["subj"],
                            destination = (String)OHistoryItem["type"],
                            status = xisRead,
                            isOn = false
                        });
                    }
                }
                else
                {
                    vClientError = (string)result["clienterror"];
                }
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Polls getMessages and, unlike MessagesLoad, never clears the collection and has no out
        /// parameters. It appends only unread messages with importance "1" whose id is not already
        /// present, and can notify the root page about unread messages.
        /// </summary>
        static public void MessagesLoadCurrentTime(ObservableCollection<OperationItemClass> messageItemCollection, bool FixedNewMessage)
        {

            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "ClientMessage"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getMessages"
                ),
            };
            var req = new FormUrlEncodedContent(nvc);

            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                if (cvalue == "OK")
                {
                    JArray lstjs = null;
                    int counth = 0;
                    try
                    {
                        // As in MessagesLoad, a missing or malformed "msg" array just means zero
                        // loop iterations.
                        lstjs = (JArray)result["msg"];
                        counth = lstjs.Count;
                    }
                    catch
                    {
                        lstjs = null;
                        counth = 0;
                    }
                    string cmessage;
                    string cimportance;
                    string cdateimp;
                    string cxtext;
                    string cisread;
                    for (int i = 0; i < counth; i++)
                    {
                        JToken OHistoryItem = lstjs[i];
                        cimportance = (String)OHistoryItem["importance"];
                        cisread = (String)OHistoryItem["read"];
                        // Date and time are joined with a space and cut to 16 characters below.
                        // For example, a 10-character date and an 8-character time give 19
                        // characters, of which the last three are dropped. The joined text must be
                        // at least 16 characters long, or Substring throws
                        // ArgumentOutOfRangeException.
                        cdateimp = (String)OHistoryItem["date"] + " " + (String)OHistoryItem["time"];
                        cxtext = (string)OHistoryItem["subtext"];
                        cmessage = cdateimp.Substring(0, 16) + " " + (string)OHistoryItem["subj"];
                        // Tags are stripped after the date prefix is added, so the text holds the
                        // shortened date and time followed by the plain subject.
                        cmessage = StrUtilsClass.ClearHtmlTags(cmessage);
                        // subtext is decoded through CommUtilsClass.HextoString only when present,
                        // and tags are stripped after decoding so they are found in the decoded
                        // text.
                        if ((cxtext != "") && (cxtext != null))
                        {
                            cxtext = CommUtilsClass.HextoString(cxtext);
                            cxtext = StrUtilsClass.ClearHtmlTags(cxtext);
                        }
                        // Every unread message, whatever its importance, triggers setFoundMessages
                        // when FixedNewMessage is true, so with three unread messages the call
                        // runs three times in one poll.
                        if ((cisread == "") || (cisread == null))
                        {
                            if (FixedNewMessage)
                            {
                                ValsaTo.App.RootPg.setFoundMessages();
                            }
                        }
                        // Only important unread messages are candidates for the collection; read
                        // ones are never added, and this method never removes items.
                        if (cimportance == "1")
                        {
                            if ((cisread == "") || (cisread == null))
                            {
                                // Linear scan for an item with the same id; the loop keeps going
                                // after a match, and the add below is skipped if any match was
                                // found, so repeated polls do not duplicate entries.
                                bool isInsert = false;
                                int cLenh = messageItemCollection.Count;
                                for (int j = 0; j < cLenh; j++)
                                {
                                    if (messageItemCollection[j].id == (string)OHistoryItem["id"])
                                    {
                                        isInsert = true;
                                    }
                                }
                                if (!isInsert)
                                {
                                    // New items carry the formatted subject line in nameplat and
                                    // the decoded subtext in destination. _currnumber is the
                                    // position in this poll's server array, which can differ from
                                    // the item's index in the collection.
                                    messageItemCollection.Add(new OperationItemClass
                                    {
                                        _currnumber = i,
                                        id = (String)OHistoryItem["id"],
                                        nameplat = cmessage,
                                        destination = cxtext,
                                        isOn = false
                                        });
                                }
                            }
                        }
                    }
                }
                else
                {
                    string tvxClientError = (string)result["clienterror"];
                }
                // Neither branch passes anything back, since the method has no out parameters or
                // return value.
                return;
            }
            LocalesClass.GetMessage("NoConnection");
        }
        /// <summary>
        /// Sends vMessageId as "newsid" to readMessage. Only vResult is taken from the reply,
        /// vClientError is never filled, and no local collection or ConfigClass field changes.
        /// </summary>
        static public void MessageReadSet(String vMessageId,
                                          out string vResult, 
                                          out string vClientError,
                                          out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "ClientMessage"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "readMessage"
                ),
                new KeyValuePair<string, string>
                (
                    "newsid",
                    vMessageId
                )
            };
            var req = new FormUrlEncodedContent(nvc);

            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }
        /// <summary>
        /// Requests getMessageFileContent with vMessageId as the "name" field and returns the raw
        /// response text in vMessageText without any JSON check; vResult, vClientError and
        /// vInternalError always stay empty.
        /// </summary>
        static public void MessageIdLoad(string vMessageId,
                                        out string vResult,
                                        out string vClientError,
                                        out string vInternalError,
                                        out string vMessageText)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vMessageText = "";
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "ClientMessage"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getMessageFileContent"
                ),
                new KeyValuePair<string, string>
                (
                    "name",
                    vMessageId
                )
            };
            var req = new FormUrlEncodedContent(nvc);

            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            vMessageText = sret;
        }
        /// <summary>
        /// Asks getMsgCount for the unread total.
        /// </summary>
        static public void MessageCount(out string vResult, 
                                        out string vClientError, 
                                        out string vInternalError,
                                        out string vCountMessage)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // Defaults to "0", so callers still get "0" when the reply fails the check or the
            // result is not OK.
            vCountMessage = "0";
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "ClientMessage"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getMsgCount"
                )
            };
            var req = new FormUrlEncodedContent(nvc);

            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                if (vResult == "OK")
                {
                    // On OK the count is taken as a string from "unreadcount" and becomes null if
                    // that key is absent.
                    vCountMessage = (string)result["unreadcount"];
                }
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Looks up client data by phone, info id and login through getClientPhoneData. On OK it
        /// returns six reply fields through out strings: countuser, clid, statuscode, username,
        /// isactivate and fio.
        /// </summary>
        static public void ClientDataByPhone(string vPhone, 
                                             string vIdInfo, 
                                             string vLogin, 
                                             out string vCountClient,
                                             out string vClientId, 
                                             out string vClientStatus,
                                             out string vClientLogin, 
                                             out string vIsActivate, 
                                             out string vClientFio, 
                                             out string vResult, 
                                             out string vClientError, 
                                             out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountClient = "";
            vClientId = "";
            vClientStatus = "";
            vClientLogin = "";
            vIsActivate = "";
            vClientFio = "";
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "Client"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getClientPhoneData"
                ),
                new KeyValuePair<string, string>
                (
                    "phone",
                    vPhone
                ),
                new KeyValuePair<string, string>
                (
                    "infoid",
                    vIdInfo
                ),
                new KeyValuePair<string, string>
                (
                    "login",
                    vLogin
                )
            };
            var req = new FormUrlEncodedContent(nvc);
            // Posts to ServerAddress without appending the id ticket, unlike the ticketed calls in
            // this class.
            string serverAdd = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);
            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                if (vResult == "OK")
                {
                    // Each field is a plain string cast, so any key the server leaves out comes
                    // back as null instead of the empty default set above.
                    vCountClient = (string)result["countuser"];
                    vClientId = (string)result["clid"];
                    vClientStatus = (string)result["statuscode"];
                    vClientLogin = (string)result["username"];
                    vIsActivate = (string)result["isactivate"];
                    vClientFio = (string)result["fio"];
                }
                else
                {
                    vClientError = (string)result["clienterror"];
                }
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }
        /// <summary>
        /// Posts getClientDataCard on the ClientCard controller without a ticket; the method has no
        /// return value or out parameters, so no result reaches the caller.
        /// </summary>
        static public void ClientCardReload()
        {
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "ClientCard"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getClientDataCard"
                ),
            };
            var req = new FormUrlEncodedContent(nvc);
            string serverAdd = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);
        }
        /// <summary>
        /// Same shape as ClientCardReload, for ClientAccount and getClientDataAccount.
        /// </summary>
        static public void ClientAccountReload()
        {
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "ClientAccount"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getClientDataAccount"
                ),
            };
            var req = new FormUrlEncodedContent(nvc);
            string serverAdd = ConfigClass.ServerAddress;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);
        }
        /// <summary>
        /// Reads the phone, username and newusername fields for the ticketed client from
        /// getClientIdData into three out strings.
        /// </summary>
        static public void ClientDataById(out string vClientPhone,
                                          out string vClientLogin,
                                          out string vClientNewLogin, 
                                          out string vResult,
                                          out string vClientError,
                                          out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vClientPhone = "";
            vClientLogin = "";
            vClientNewLogin = "";
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "Client"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "getClientIdData"
                )
            };
            var req = new FormUrlEncodedContent(nvc);
            string serverAdd = ConfigClass.ServerAddress+ "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                if (vResult == "OK")
                {
                    // As in ClientDataByPhone, absent keys become null rather than empty strings.
                    vClientPhone = (string)result["phone"];
                    vClientLogin = (string)result["username"];
                    vClientNewLogin = (string)result["newusername"];
                }
                else
                {
                    vClientError = (string)result["clienterror"];
                }
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }
        /// <summary>
        /// Sends the current and desired login as username and newusername to
        /// changeClientLoginIdData. Only status strings come back, and no ConfigClass field is
        /// changed here, even on success.
        /// </summary>
        static public void ClientLoginChangeById(string vLogin, string vNewLogin, 
                                                out string vResult,
                                                out string vClientError,
                                                out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            var nvc = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>
                (
                    "appdata[controller]",
                    "Client"
                ),
                new KeyValuePair<string, string>
                (
                    "appdata[method]",
                     "changeClientLoginIdData"
                ),
                 new KeyValuePair<string, string>
                (
                    "username",
                     vLogin
                ),
                  new KeyValuePair<string, string>
                (
                    "newusername",
                     vNewLogin
                )
            };
            var req = new FormUrlEncodedContent(nvc);

            string serverAdd = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver receiver = new Receiver();
            string sret = receiver.SendAndReceiveDoc("POST", serverAdd, "", req);

            if (CommUtilsClass.VerifyJSON(sret))
            {
                JObject result = JObject.Parse(sret);
                string cvalue = (string)result["result"];
                vResult = cvalue;
                // Any result other than OK, including a missing one, picks up the server's
                // clienterror text for the caller to show.
                if (vResult != "OK")
                {
                    vClientError = (string)result["clienterror"];
                }
                return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }
    }
}
