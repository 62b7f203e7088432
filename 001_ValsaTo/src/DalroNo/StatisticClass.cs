/*
 * Wraps three form-encoded POST requests to the configured server address, with the id value
 * appended to the URL. Each response is parsed as JSON and reported back through three out
 * strings. vResult holds the server "result" field. vClientError holds the server's "clienterror"
 * when the result is not OK. vInternalError holds the localized "NoConnection" text when the reply
 * fails VerifyJSON, and in that case vResult stays empty. SaveFilterStat writes and StatFilterLoad
 * reads the same profile key, whose value is a pipe-separated list of ids. PieChartLoad fills a
 * collection with the operation totals for a date range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace DalroNo
{
    class StatisticClass
    {
        /// <summary>
        /// vKeyValue is stored verbatim. StatFilterLoad reads it back as
        /// "periodId|countId|schemaId", so it must keep that order and separator for the saved
        /// choices to be restored.
        /// </summary>
        public static void SaveFilterStat( string vKeyValue, out string vResult, out string vClientError, out string vInternalError)
        {
            // All outputs are reset first, so a caller sees empty strings for every field the
            // response path does not fill.
            vResult = "";
            vClientError = "";
            vInternalError = "";

            var clientdata = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "accessClientProfileMB"),
                new KeyValuePair<string, string>("command", "profile"),
                new KeyValuePair<string, string>("op", "set"),
                new KeyValuePair<string, string>("key", "MBWidgetStatisticaOptions"),
                new KeyValuePair<string, string>("val", vKeyValue),
            });

            string sServerURL = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver sData = new Receiver();
            string sReceive = sData.SendAndReceiveDoc("POST", sServerURL, "", clientdata);

            if (CommUtilsClass.VerifyJSON(sReceive))
            {
                JObject InBuffer = JObject.Parse(sReceive);
                vResult = (string)InBuffer["result"];

                if (vResult != "OK")
                {
                    vClientError = (string)InBuffer["clienterror"];
                }

                InBuffer = null;
                return;
            }

            vInternalError = LocalesClass.GetMessage("NoConnection");

        }

        /// <summary>
        /// Looks up the saved filter ids in the three given collections and returns the matching
        /// items. Any item that cannot be found stays null, so callers must handle a partial or
        /// empty restore.
        /// </summary>
        public static void StatFilterLoad(ObservableCollection<SprItemClass> periodItemCollection, ObservableCollection<SprItemClass> typeCountItemCollection, ObservableCollection<SprItemClass> typeSchemaItemCollection, out string vResult, out string vClientError, out string vInternalError, out SprItemClass ptypeperiod, out SprItemClass ptypecount, out SprItemClass ptypeschema)
        {

            vResult = "";
            vClientError = "";
            vInternalError = "";

            ptypeperiod = null;
            ptypecount = null;
            ptypeschema = null;


            var clientdata = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "accessClientProfileMB"),
                new KeyValuePair<string, string>("command", "profile"),
                new KeyValuePair<string, string>("op", "get"),
                new KeyValuePair<string, string>("key", "MBWidgetStatisticaOptions"),
            });

            string sServerURL = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver sData = new Receiver();
            string sReceive = sData.SendAndReceiveDoc("POST", sServerURL, "", clientdata);

            if (CommUtilsClass.VerifyJSON(sReceive))
            {
                JObject InBuffer = JObject.Parse(sReceive);
                vResult = (string)InBuffer["result"];

                if (vResult == "OK")
                {
                    try
                    {
                        // Position decides the collection, and any element after index 2 is
                        // ignored. For example, "03|1|2" is parsed to 3, and then "3" is compared
                        // with the string ids, so leading zeros do not stop a match. If several
                        // items share an id, the last one in the collection wins.
                        string[] elements = ((string)InBuffer["MBWidgetStatisticaOptions"]).Split('|');

                        for (int i = 0; i < elements.Length; i++)
                        {
                            if (i == 0)
                            {
                                int id = Int32.Parse(elements[i]);
                                for (int j = 0; j < periodItemCollection.Count; j++)
                                {
                                    if (periodItemCollection[j].id == id.ToString())
                                    {
                                        ptypeperiod = periodItemCollection[j];
                                    }
                                }
                            }
                            if (i == 1)
                            {
                                int id = Int32.Parse(elements[i]);
                                for (int j = 0; j < typeCountItemCollection.Count; j++)
                                {
                                    if (typeCountItemCollection[j].id == id.ToString())
                                    {
                                        ptypecount = typeCountItemCollection[j];
                                    }
                                }
                            }
                            if (i == 2)
                            {
                                int id = Int32.Parse(elements[i]);
                                for (int j = 0; j < typeSchemaItemCollection.Count; j++)
                                {
                                    if (typeSchemaItemCollection[j].id == id.ToString())
                                    {
                                        ptypeschema = typeSchemaItemCollection[j];
                                    }
                                }
                            }

                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    vClientError = (string)InBuffer["clienterror"];
                }

                InBuffer = null;
                return;
            }

            vInternalError = LocalesClass.GetMessage("NoConnection");

        }

        /// <summary>
        /// The caller passes the end date before the start date; the request below sends vdFrom as
        /// d1 and vdTo as d2.
        /// </summary>
        public static void PieChartLoad( ObservableCollection<OperationItemClass> typeItemCollection, string vdTo, string vdFrom, out string vResult, out string vClientError, out string vInternalError)
        {

            vResult = "";
            vClientError = "";
            vInternalError = "";

            // The collection is cleared before the request, so it ends up empty on any connection
            // failure, non-OK result or missing data.
            typeItemCollection.Clear();

            var clientdata = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                new KeyValuePair<string, string>("appdata[method]", "registryArchiveData"),
                new KeyValuePair<string, string>("command", "whatipay"),
                new KeyValuePair<string, string>("d1", vdFrom),
                new KeyValuePair<string, string>("d2", vdTo),
            });

            string sServerURL = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver sData = new Receiver();
            string sReceive = sData.SendAndReceiveDoc("POST", sServerURL, "", clientdata);

            if (CommUtilsClass.VerifyJSON(sReceive))
            {
                JObject InBuffer = JObject.Parse(sReceive);
                vResult = (string)InBuffer["result"];

                if (vResult == "OK")
                {
                    int nCountOper = 0;
                    JArray MASinstr = null;

                    try
                    {
                        // If "opers" is absent or is not an array, the cast fails and the count
                        // falls back to zero, so no items are added and no error is reported.
                        MASinstr = (JArray)InBuffer["opers"];
                        nCountOper = ((Newtonsoft.Json.Linq.JContainer)MASinstr).Count;
                    }
                    catch
                    {
                        nCountOper = 0;
                        MASinstr = null;
                    }

                    for (int i = 0; i < nCountOper; i++)
                    {
                        JToken OPER = MASinstr[i];
                        // Each operation's index becomes both its running number and its image
                        // key. For example, the third entry gets _currnumber 2 and image "2". The
                        // other fields are copied as strings from the JSON, and are null when
                        // absent.
                        typeItemCollection.Add(new OperationItemClass() {  _currnumber = i, image = i.ToString(), nameplat = (string)OPER["dstinfo"], amountpay = (string)OPER["amount"], countoper = (string)OPER["opcount"], id = (string)OPER["regid"] });
                    }
                    

                }
                else
                {
                    vClientError = (string)InBuffer["clienterror"];
                }

                InBuffer = null;
                return;
            }

            vInternalError = LocalesClass.GetMessage("NoConnection");

        }

    }
}
