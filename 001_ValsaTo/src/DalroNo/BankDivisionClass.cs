/*
 * Fetches lists of bank divisions and of bankomat entries and fills observable collections that
 * the caller passes in. Each method sends one request through Receiver and checks the raw reply
 * with CommUtilsClass.VerifyJSON. It parses the reply with Newtonsoft.Json and clears and refills
 * the collection only when "result" is "OK". Otherwise it passes back the server's "clienterror"
 * text, or the "NoConnection" message when the check fails. Outcomes come back through out strings
 * rather than exceptions, so callers must inspect vClientError and vInternalError after each call.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Net.Http;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NordaLia;

namespace DalroNo
{
    /// <summary>
    /// Holds only static loaders, so no instance is needed to call them.
    /// </summary>
    class BankDivisionClass
    {
        public BankDivisionClass()
        {
        }

        /// <summary>
        /// Replaces the contents of divisionItemCollection with the entries of the reply's
        /// "division" array, fetched by a plain GET from ConfigClass.DivisionAddress.
        /// </summary>
        public static void DivisionLoad(ObservableCollection<BankDivisionItemClass> divisionItemCollection, out string vResult, out string vClientError, out string vInternalError)
        {
            // All out values start empty, so after a successful load both error strings are still
            // empty.
            vResult = "";
            vClientError = "";
            vInternalError = "";

            string vAddress = ConfigClass.DivisionAddress;

            //let's send it
            Receiver iclReceiver = new Receiver();
            // The empty body and null content make this a GET with nothing posted.
            string vRawMessage = iclReceiver.SendAndReceiveDoc("GET", vAddress, "", null);

            // A reply that fails the JSON check counts as a connection failure, not as a server
            // error.
            if (CommUtilsClass.VerifyJSON(vRawMessage))
            {
                JObject vInMs = JObject.Parse(vRawMessage);
                // A missing "result" casts to null, which is not "OK", so it takes the error
                // branch.
                if ((string)vInMs["result"] == "OK")
                {
                    int count = 0;
                    JArray jsonDivisionsArray = null;

                    // A missing "division" key gives null and Count throws, and a non-array value
                    // fails the cast; the catch turns either case into an empty list instead of an
                    // error.
                    try
                    {
                        jsonDivisionsArray = (JArray)vInMs["division"];
                        count = jsonDivisionsArray.Count;
                    }
                    catch
                    {
                        jsonDivisionsArray = null;
                        count = 0;
                    }

                    // The collection is cleared only after an OK reply, so a failed request leaves
                    // the previous items in place.
                    divisionItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken jsonDivision = jsonDivisionsArray[i];
                        // _currnumber is the zero-based position in the reply; for example, the
                        // third division gets 2. Fields absent from an entry cast to null.
                        divisionItemCollection.Add(new BankDivisionItemClass
                        {
                            _currnumber = i,

                            namedivision = (string)jsonDivision["name"],
                            schedule = (string)jsonDivision["schedule"],
                            city = (string)jsonDivision["city"],
                            address = (string)jsonDivision["address"],
                            phone = (string)jsonDivision["phone"],
                            service = (string)jsonDivision["service"]
                        });
                    }
                }
                else
                {
                    // The server's text is null when the reply has no "clienterror".
                    vClientError = (string)vInMs["clienterror"];
                }

                vInMs = null;
            }
            else
            {
                // This is the message text for the "NoConnection" key.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }

        /// <summary>
        /// Follows the same flow as DivisionLoad, but against ConfigClass.BankomatAddress and the
        /// "bankomat" array. Each item carries a name and a location instead of a schedule, phone
        /// and service, and its name goes to namebank rather than namedivision.
        /// </summary>
        public static void BankomatLoad(ObservableCollection<BankDivisionItemClass> bankomatItemCollection, out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            string vAddress = ConfigClass.BankomatAddress;

            //let's send it
            Receiver iclReceiver = new Receiver();
            string vRawMessage = iclReceiver.SendAndReceiveDoc("GET", vAddress, "", null);

            if (CommUtilsClass.VerifyJSON(vRawMessage))
            {
                JObject vInMs = JObject.Parse(vRawMessage);
                if ((string)vInMs["result"] == "OK")
                {
                    int count = 0;
                    JArray jsonBankomatArray = null;

                    try
                    {
                        jsonBankomatArray = (JArray)vInMs["bankomat"];
                        count = jsonBankomatArray.Count;
                    }
                    catch
                    {
                        count = 0;
                        jsonBankomatArray = null;
                    }

                    bankomatItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken jsonBank = jsonBankomatArray[i];
                        bankomatItemCollection.Add(new BankDivisionItemClass
                        {
                            _currnumber = i,
                            
                            city = (string)jsonBank["city"],
                            address = (string)jsonBank["address"],
                            namebank = (string)jsonBank["name"],
                            location = (string)jsonBank["location"]
                        });
                    }
                }
                else
                {
                    vClientError = (string)vInMs["clienterror"];
                }

                vInMs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }

        /// <summary>
        /// Fills SprItemClass entries, each an id plus display text, from the plural "divisions"
        /// key. It POSTs a form to the main server address instead of using a GET address.
        /// </summary>
        public static void CardDivisionLoad(ObservableCollection<SprItemClass> divisionItemCollection, out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            // The controller and method pair is the whole request body; the address carries only
            // the ticket.
            var kv = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("appdata[controller]", "Main"),
                    new KeyValuePair<string, string>("appdata[method]", "getDivisions"),
                };

            var c = new FormUrlEncodedContent(kv);
            // The ticket is appended as the id value, and no separator is added here, so
            // ServerAddress has to supply one.
            string vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            //let's send it
            Receiver iclReceiver = new Receiver();
            string vRawMessage = iclReceiver.SendAndReceiveDoc("POST", vAddress, "", c);

            if (CommUtilsClass.VerifyJSON(vRawMessage))
            {
                JObject vInMs = JObject.Parse(vRawMessage);
                if ((string)vInMs["result"] == "OK")
                {
                    int count = 0;

                    JArray jsonDivisionsArray = null;

                    try
                    {
                        jsonDivisionsArray = (JArray)vInMs["divisions"];
                        count = jsonDivisionsArray.Count;
                    }
                    catch
                    {
                        jsonDivisionsArray = null;
                        count = 0;
                    }

                    divisionItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken jsonDivision = jsonDivisionsArray[i];
                        divisionItemCollection.Add(new SprItemClass
                        {
                            _currnumber = i,

                            id = (string)jsonDivision["id"],
                            name = (string)jsonDivision["address"] + " (" + (string)jsonDivision["name"] + ")"
                        });
                    }
                }
                else
                {
                    vClientError = (string)vInMs["clienterror"];
                }

                vInMs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
    }
}
