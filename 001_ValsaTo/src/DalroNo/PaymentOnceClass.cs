/*
 * Calls a remote server for one-off payments, payment history, fee checks and payment creation,
 * with one static method per server action. Each method sets its out strings to defaults and packs
 * its arguments, plus fixed appdata[controller] and appdata[method] keys, into a form-encoded
 * body. It then POSTs that body through a new Receiver to ConfigClass.ServerAddress with the
 * current ConfigClass.ticket, and reads the JSON reply. A result of "OK" fills the data outputs,
 * any other result copies clienterror, and a reply that CommUtilsClass.VerifyJSON rejects sets
 * vInternalError to the localized NoConnection text. The three history loaders also refill a
 * caller-owned ObservableCollection with OperationItemClass rows built from the reply's payments
 * array.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace DalroNo
{
    /// <summary>
    /// Has no fields, so no state is shared between calls and the class itself imposes no call
    /// order. Every method is static, takes its inputs as strings and reports through out
    /// parameters, not return values.
    /// </summary>
    class PaymentOnceClass
    {
        #region Текущие операции
        #region Однократные платежи
        //***************************************************************
        // Выполнение однократного платежа
        //***************************************************************
        public static void execPaymentOnce(string oId,
                            string oCardId,
                            string oAccount, string oCurrency, string oDeviceId, string oAmountPay,
                            out string vResult,
                            out string vClientError, out string vInternalError)
        {

            // Параметры по умолчанию
            vResult = "";
            // All out parameters are set before any work, so every path, including the
            // no-connection branch, leaves them assigned as C# requires. An empty string therefore
            // means the branch that would fill it was not reached.
            vClientError = "";
            // Stays empty unless the reply fails CommUtilsClass.VerifyJSON. This lets the caller
            // tell a transport or format problem apart from a refusal the server reports through
            // vClientError.
            vInternalError = "";

            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "registerPaymentOnce"),
                new System.Collections.Generic.KeyValuePair<string, string>("cmd", "registerpaymentonce"),

                new System.Collections.Generic.KeyValuePair<string, string>("operid", oId),
                new System.Collections.Generic.KeyValuePair<string, string>("cardid", oCardId),
                new System.Collections.Generic.KeyValuePair<string, string>("account", oAccount),
                new System.Collections.Generic.KeyValuePair<string, string>("currency", oCurrency),
                new System.Collections.Generic.KeyValuePair<string, string>("device", oDeviceId),
                new System.Collections.Generic.KeyValuePair<string, string>("amount", oAmountPay)
            });

            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // The URL is built by appending "id=" and the current ticket straight onto
            // ServerAddress, with no separator added here, so ServerAddress must already end where
            // a query parameter can begin. A fresh Receiver is made for each call and nothing from
            // it is kept afterwards.
            var doc = new Receiver();
            // Posts the form body built above and takes the whole reply as one string, which is
            // checked before any parsing.
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            // Only a reply that passes VerifyJSON is parsed. Otherwise the else branch runs, and
            // vResult and vClientError keep their empty defaults.
            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                // A missing result key casts to null. Null is not "OK", so the client-error branch
                // below also runs in that case.
                vResult = (string)o["result"];

                // The comparison is exact and case-sensitive, so any value other than "OK", such
                // as "ok", counts as a failure.
                if (vResult != "OK")
                {
                    // Only clienterror is read on failure. If the server leaves it out, the cast
                    // yields null rather than the empty default.
                    vClientError = (string)o["clienterror"];
                }
                o = null;
            }
            else
            {
                // The text comes from LocalesClass under the key NoConnection, whatever actually
                // made the reply fail the check.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion
        #endregion

        #region История платежей
        //***************************************************************
        // Получение списка платежей
        //***************************************************************
        public static void PaymentOldLoad(ObservableCollection<OperationItemClass> paymentOldItemCollection,
                                          out string vResult,
                                          out string vClientError, out string vInternalError,
                                          out int vCountOperRee)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // Reports how many payments the server returned, not how many rows end up in the
            // collection, because group headers add extra rows.
            vCountOperRee = 0;
            // Holds the isschedule flag of the payment being processed. It is reassigned on each
            // pass, so one payment's value never carries over to the next.
            bool vIsSchedule = false;

            // Условия для загрузки
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "ClientOperationMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "getPaymentsForPayData")
            });

            // Получение результата 
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // Unlike the two address loaders, this request sends no addressid or commonid, only
            // the controller and method keys.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);
            
            // When the reply is rejected, the caller's collection is not touched and keeps
            // whatever rows it already held.
            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                // An error result also leaves the collection as it was, because Clear is reached
                // only on an "OK" reply.
                vResult = (string)o["result"];

                if (vResult == "OK") // если нет - ошибка сервера
                {
                    int count;
                    JArray operations = null;
                    // If the payments key is missing, the index gives null and Count throws. If
                    // payments is not an array, the cast throws. Both cases are caught and treated
                    // as zero payments, so an "OK" reply without usable payments empties the
                    // collection instead of failing the call.
                    try
                    {
                        operations = (JArray)o["payments"];
                        count = operations.Count;
                    }
                    catch
                    {
                        count = 0;
                        operations = null;
                    }

                    // Equals the array length. For example, five payments spread over two
                    // worktrendid groups give 5 here, while the collection ends up holding 7 rows.
                    vCountOperRee = count;
                    // Clear runs after the count is known and before any Add. Bound views first
                    // see the collection emptied, then see it refilled row by row.
                    paymentOldItemCollection.Clear();

                    // Holds the worktrendid of the previous payment. Starting from an empty string
                    // means the first payment gets a header, unless its own worktrendid is also an
                    // empty string.
                    string vHowName = "";
                    for (int i = 0; i < count; i++) // загрузка операций
                    {
                        JToken operation = operations[i];
                        // Only the exact string "1" turns the flag on. "0", any other text or a
                        // missing key give false.
                        if ((string)operation["isschedule"] == "1")
                        {
                            vIsSchedule = true;
                        }
                        else
                        {
                            vIsSchedule = false;
                        }

                        // namerec arrives with HTML tags. <br>, </br> and <b> are removed, and
                        // </b> becomes '+', which marks where the main name ends. For example,
                        // "<b>Water</b><br>Acc 12" becomes "Water+Acc 12". If namerec is missing,
                        // the cast gives null and Replace throws, and nothing here catches that.
                        string vNameplat    = ((string)operation["namerec"]).Replace("<br>", "").Replace("</br>", "").Replace("<b>", "").Replace("</b>", "+");
                        string vNameplatext = "";

                        // The split happens only when '+' is past the first character. If '+' is
                        // absent or at index 0, the whole text stays in vNameplat and vNameplatext
                        // stays empty. The first '+' decides the split, so any later '+' stays
                        // inside the extension text.
                        if (vNameplat.IndexOf('+') > 0)
                        {
                            // Takes everything after the '+'. For "Water+Acc 12", IndexOf gives 5,
                            // the start is 6 and the length is 12 - 5 - 1 = 6, which yields "Acc
                            // 12".
                            vNameplatext = vNameplat.Substring(vNameplat.IndexOf('+') + 1, vNameplat.Length - vNameplat.IndexOf('+') - 1);
                            // Then cuts the name down to the part before the '+', giving "Water".
                            // Both parts are trimmed only when the row is built.
                            vNameplat    = vNameplat.Substring(0, vNameplat.IndexOf('+'));
                        }
                        // A header row goes in whenever worktrendid differs from the previous
                        // payment's. Grouping therefore depends on the server's ordering: a
                        // worktrendid that comes back after a different one gets a second header.
                        if (vHowName != (string)operation["worktrendid"]) // обработка заголовка
                        {
                            // The header copies the payment's fields, including pictureworktrend.
                            // Its _currnumber is -1 - i, for example -1 for i = 0 and -4 for i =
                            // 3, so header numbers are negative and never collide with the 0-based
                            // numbers of payment rows. amountpay is the StrToNumber value cast to
                            // long, divided by 100 and formatted with group separators and two
                            // decimals. For example, "123456" becomes 1234.56, and "5" becomes
                            // 0.05 because of the zero placeholder. Separators follow the current
                            // culture.
                            paymentOldItemCollection.Add(new OperationItemClass
                                                             {
                                                                 _currnumber = (-1) - i,
                                                                 image = i.ToString(),
                                                                 id = (string)operation["id"],
                                                                 nameplat = vNameplat.Trim(),
                                                                 nameplatext = vNameplatext.Trim(),
                                                                 countoper = (string)operation["countoper"],
                                                                 amountpaystr = (string)operation["amountpay"],
                                                                 amountpay = string.Format("{0:###,###,###,###,##0.00}", (long)CommUtilsClass.StrToNumber((string)operation["amountpay"]) / (double)100),
                                                                 serviceid = (string)operation["serviceid"],
                                                                 elementserviceid = (string)operation["elementserviceid"],
                                                                 variantid = (string)operation["variantpayid"],
                                                                 isschedule = (string)operation["isschedule"],
                                                                 currency = (string)operation["currency"],
                                                                 isOn = vIsSchedule,
                                                                 worktrendid = (string)operation["worktrendid"],
                                                                 nameworktrend = (string)operation["nameworktrend"],
                                                                 subworktrendid = (string)operation["subworktrendid"],
                                                                 namesubworktrend = (string)operation["namesubworktrend"],
                                                                 pictureworktrend = (string)operation["pictureworktrend"],
                                                                 emblemaimage = (string)operation["emblemasubworktrend"],
                                                                 typename = (string)operation["typepaymentname"],
                                                                 identpayer = (string)operation["identpayer"],
                                                                 isNotHeader = false,
                                                                 isHeader = true
                                                             });
                        }
                        // Each payment gets exactly one ordinary row, whose _currnumber is its
                        // index i, placed right after its header when one was added. Unlike the
                        // header, this row leaves pictureworktrend unset.
                        paymentOldItemCollection.Add(new OperationItemClass
                                                         {
                                                             _currnumber = i,
                                                             image = i.ToString(),
                                                             id = (string)operation["id"],
                                                             nameplat = vNameplat.Trim(),
                                                             nameplatext = vNameplatext.Trim(),
                                                             countoper = (string)operation["countoper"],
                                                             amountpaystr = (string)operation["amountpay"],
                                                             amountpay = string.Format("{0:###,###,###,###,##0.00}", (long)CommUtilsClass.StrToNumber((string)operation["amountpay"]) / (double)100),
                                                             serviceid = (string)operation["serviceid"],
                                                             elementserviceid = (string)operation["elementserviceid"],
                                                             variantid = (string)operation["variantpayid"],
                                                             isschedule = (string)operation["isschedule"],
                                                             currency = (string)operation["currency"],
                                                             isOn = vIsSchedule,
                                                             worktrendid = (string)operation["worktrendid"],
                                                             nameworktrend = (string)operation["nameworktrend"],
                                                             subworktrendid = (string)operation["subworktrendid"],
                                                             namesubworktrend = (string)operation["namesubworktrend"],
                                                             emblemaimage = (string)operation["emblemasubworktrend"],
                                                             typename = (string)operation["typepaymentname"],
                                                             identpayer = (string)operation["identpayer"],
                                                             isNotHeader = true,
                                                             isHeader = false
                                                         });
                        // Updated only after both adds, so the comparison above always sees the
                        // previous payment's worktrendid.
                        vHowName = (string)operation["worktrendid"];
                    }
                }
                else // сообщения для ошибки
                {
                    // On an error reply, vCountOperRee stays 0 and the collection keeps its
                    // previous rows.
                    vClientError = (string)o["clienterror"];
                }

                o = null;

            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion

        #region История платежей на счет
        //***************************************************************
        // Получение списка платежей на счет
        //***************************************************************
        public static void PaymentOldAddressLoad(ObservableCollection<OperationItemClass> paymentOldItemCollection,
                                          string vAdressId, string vCommonId,  
                                          out string vResult,
                                          out string vClientError, out string vInternalError, 
                                          out int vCountOperRee)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOperRee = 0;
            bool vIsSchedule = false;
            // Set from the address argument alone and then applied to every row of this call, not
            // to particular rows.
            bool vIsHeader = false;

            // Any value other than an empty string, null included, turns vIsHeader on. In that
            // case every row is flagged both isHeader and isNotHeader.
            if (vAdressId != "")
            {
                vIsHeader = true;
            }

            // Условия для загрузки
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "ClientOperationMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "getPaymentsForPayData"),
                new System.Collections.Generic.KeyValuePair<string, string>("addressid", vAdressId),
                new System.Collections.Generic.KeyValuePair<string, string>("commonid", vCommonId)
            });

            // Получение результата 
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            var doc = new Receiver();
            // Uses the same controller and method as PaymentOldLoad, narrowed by the addressid and
            // commonid values passed in.
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                if (vResult == "OK") // если нет - ошибка сервера
                {
                    int count;
                    JArray operations = null;
                    try
                    {
                        // Same fallback as the full history: a missing or non-array payments value
                        // gives zero rows and a zero count.
                        operations = (JArray)o["payments"];
                        count = operations.Count;
                    }
                    catch
                    {
                        count = 0;
                        operations = null;
                    }

                    vCountOperRee = count;
                    // Cleared only after an "OK" reply, so failed calls keep the rows from the
                    // last successful load.
                    paymentOldItemCollection.Clear();

                    // No header rows are inserted here, so the collection holds exactly one row
                    // per payment, in server order.
                    for (int i = 0; i < count; i++) // загрузка операций
                    {
                        JToken operation = operations[i];
                        if ((string)operation["isschedule"] == "1")
                        {
                            vIsSchedule = true;
                        }
                        else
                        {
                            vIsSchedule = false;
                        }

                        // Same tag cleanup and '+' split as in PaymentOldLoad, with the same
                        // results for each input.
                        string vNameplat = ((string)operation["namerec"]).Replace("<br>", "").Replace("</br>", "").Replace("<b>", "").Replace("</b>", "+");
                        string vNameplatext = "";

                        if (vNameplat.IndexOf('+') > 0)
                        {
                            vNameplatext = vNameplat.Substring(vNameplat.IndexOf('+') + 1, vNameplat.Length - vNameplat.IndexOf('+') - 1);
                            vNameplat = vNameplat.Substring(0, vNameplat.IndexOf('+'));
                        }

                        // _currnumber equals the payment index, so rows are numbered 0 to count -
                        // 1 without gaps. Unlike the full history, these rows also carry dateplat,
                        // taken from dateoper.
                        paymentOldItemCollection.Add(new OperationItemClass
                                                         {
                                                             _currnumber = i,
                                                             image = i.ToString(),
                                                             id = (string)operation["id"],
                                                             nameplat = vNameplat.Trim(),
                                                             nameplatext = vNameplatext.Trim(),
                                                             countoper = (string)operation["countoper"],
                                                             amountpaystr = (string)operation["amountpay"],
                                                             amountpay = string.Format("{0:###,###,###,###,##0.00}", (long)CommUtilsClass.StrToNumber((string)operation["amountpay"]) / (double)100),
                                                             serviceid = (string)operation["serviceid"],
                                                             elementserviceid = (string)operation["elementserviceid"],
                                                             variantid = (string)operation["variantpayid"],
                                                             isschedule = (string)operation["isschedule"],
                                                             currency = (string)operation["currency"],
                                                             isOn = vIsSchedule,
                                                             worktrendid = (string)operation["worktrendid"],
                                                             nameworktrend = (string)operation["nameworktrend"],
                                                             subworktrendid = (string)operation["subworktrendid"],
                                                             namesubworktrend = (string)operation["namesubworktrend"],
                                                             pictureworktrend = (string)operation["pictureworktrend"],
                                                             emblemaimage = (string)operation["emblemasubworktrend"],
                                                             dateplat = (string)operation["dateoper"],
                                                             typename = (string)operation["typepaymentname"],
                                                             identpayer = (string)operation["identpayer"],
                                                             isNotHeader = true,
                                                             isHeader = vIsHeader
                                                         });
                    }
                }
                else // сообщения для ошибки
                {
                    vClientError = (string)o["clienterror"];
                }
                o = null;
 
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion
 
        #region История платежей на счет для графика
        //***************************************************************
        // Получение списка платежей
        //***************************************************************
        public static void PaymentOldAddressLoadForSchedule(ObservableCollection<OperationItemClass> paymentOldItemCollection,
                                                  string vAdressId, string vCommonId,
                                                  out string vResult,
                                                  out string vClientError, out string vInternalError, 
                                                  out int vCountOperRee)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOperRee = 0;
            // Counts only the rows actually added, so _currnumber stays contiguous even when
            // unscheduled payments are skipped.
            int k = 0;
            // Declared without a value because each pass of the loop assigns it before it is read.
            bool vIsSchedule;

            // Условия для загрузки
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "ClientOperationMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "getPaymentsForPayData"),
                new System.Collections.Generic.KeyValuePair<string, string>("addressid", vAdressId),
                new System.Collections.Generic.KeyValuePair<string, string>("commonid", vCommonId)
            });

            // Получение результата 
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            var doc = new Receiver();
            // Sends the same request as PaymentOldAddressLoad. The two methods differ only in
            // which rows they keep and which fields they fill.
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                if (vResult == "OK") // если нет - ошибка сервера
                {
                    int count;
                    JArray operations = null;
                    try
                    {
                        operations = (JArray)o["payments"];
                        count = operations.Count;
                    }
                    catch
                    {
                        count = 0;
                        operations = null;
                    }

                    // Still counts every payment in the reply, scheduled or not, so it can be
                    // larger than the number of rows added.
                    vCountOperRee = count;
                    paymentOldItemCollection.Clear();

                    for (int i = 0; i < count; i++) // загрузка операций
                    {
                        JToken operation = operations[i];
                        // The raw isschedule text is kept because it decides both the flag and
                        // whether a row is added at all.
                        string vField = (string)operation["isschedule"];
                        if (vField == "1")
                        {
                            vIsSchedule = true;
                        }
                        else
                        {
                            vIsSchedule = false;
                        }

                        string vNameplat = ((string)operation["namerec"]).Replace("<br>", "").Replace("</br>", "").Replace("<b>", "").Replace("</b>", "+");
                        string vNameplatext = "";

                        if (vNameplat.IndexOf('+') > 0)
                        {
                            vNameplatext = vNameplat.Substring(vNameplat.IndexOf('+') + 1, vNameplat.Length - vNameplat.IndexOf('+') - 1);
                            vNameplat = vNameplat.Substring(0, vNameplat.IndexOf('+'));
                        }
                        // Only payments whose isschedule is exactly "1" get a row; the others are
                        // skipped after their name has been parsed. For example, isschedule values
                        // "0", "1", "1" give two rows, with _currnumber 0 and 1 and image "1" and
                        // "2", because image keeps the index in the server array.
                        if (vField == "1")
                        {
                            // isOn is always true here because this branch requires vField to be
                            // "1". These rows set neither emblemaimage nor dateplat.
                            paymentOldItemCollection.Add(new OperationItemClass
                                                             {
                                                                 _currnumber = k,
                                                                 image = i.ToString(),
                                                                 id = (string)operation["id"],
                                                                 nameplat = vNameplat.Trim(),
                                                                 nameplatext = vNameplatext.Trim(),
                                                                 countoper = (string)operation["countoper"],
                                                                 amountpaystr = (string)operation["amountpay"],
                                                                 amountpay = string.Format("{0:###,###,###,###,##0.00}", (long)CommUtilsClass.StrToNumber((string)operation["amountpay"]) / (double)100),
                                                                 serviceid = (string)operation["serviceid"],
                                                                 elementserviceid = (string)operation["elementserviceid"],
                                                                 variantid = (string)operation["variantpayid"],
                                                                 isschedule = (string)operation["isschedule"],
                                                                 currency = (string)operation["currency"],
                                                                 isOn = vIsSchedule,
                                                                 worktrendid = (string)operation["worktrendid"],
                                                                 nameworktrend = (string)operation["nameworktrend"],
                                                                 subworktrendid = (string)operation["subworktrendid"],
                                                                 namesubworktrend = (string)operation["namesubworktrend"],
                                                                 pictureworktrend = (string)operation["pictureworktrend"],
                                                                 typename = (string)operation["typepaymentname"],
                                                                 identpayer = (string)operation["identpayer"],
                                                                 isNotHeader = true,
                                                                 isHeader = false
                                                             });
                            // Advances only after a row is added, which keeps the numbering free
                            // of the skipped payments' indexes.
                            k++;
                        }
                    }
                }
                else // сообщения для ошибки
                {
                    vClientError = (string)o["clienterror"];
                }
                o = null;
 
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion

        #region Удаление истории платежей
        //***************************************************************
        // Удаление истории платежей
        //***************************************************************
        public static void execPaymentAddressEraseDocument(string oId,
                                        out string vResult,
                                        out string vClientError, out string vInternalError)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            // This method has no data outputs, so "OK" in vResult with both error strings empty is
            // the only sign that the erase went through.
            vInternalError = "";

            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "erasePaymentAddressDocument"),
                new System.Collections.Generic.KeyValuePair<string, string>("operid", oId)
            });

            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // Posts only the operation id, and to the ClientOperation controller rather than
            // ClientOperationMB. No collection is changed here, so rows loaded earlier still show
            // the erased entry until a loader runs again.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                // Same rule as the other calls: a missing or non-"OK" result makes the method read
                // clienterror.
                if (vResult != "OK")
                {
                    vClientError = (string)o["clienterror"];
                }
                o = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion

        #region Платеж по номеру телефона
        //***************************************************************
        // Контроль данных и возврат комиссии на номер телефона
        //***************************************************************
        public static void getMobileFee(string oLs, string oAmount,
                                out string vResult,
                                out string vClientError, out string vInternalError, out string vFee)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // Defaults to "0" rather than empty, so after a failed or unreachable call the caller
            // reads a zero fee. Check vResult before using the fee.
            vFee = "0";

            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "PaymentMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "getMobileFee"),
                new System.Collections.Generic.KeyValuePair<string, string>("ls", oLs),
                new System.Collections.Generic.KeyValuePair<string, string>("amount", oAmount)
            });

            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // The request carries only the account string and the amount, both sent exactly as the
            // caller gave them.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                if (vResult == "OK")
                {
                    // The fee is copied as the server's string, with no parsing or rounding. A
                    // missing fee key turns the "0" default into null.
                    vFee = (string)o["fee"];
                }
                else
                {
                    vClientError = (string)o["clienterror"];
                }

                o = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion

        #region Создание оплаты оператора мобильной связи
        //***************************************************************
        // Создание оплаты оператора мобильной связи по номеру телефона
        //***************************************************************
        public static void createMobilePayment(string oCardId, string oAccountId, string oAddressId,
                                string oLs, string oDeviceId, string oAmount, string oCardId2, string oAccountId2, string oDeviceId2,
                                string oIsSchedule, string oElSchedule, string oNday, string oIsScheduleNow,
                                string oDateFinishSchedule, string oScheduleLimit, string oScheduleOld,
                                out string vResult,
                                out string vClientError, out string vInternalError, out string vId)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // Stays empty unless the server answers "OK" and supplies a requestid.
            vId = "";

            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "PaymentMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "createMobilePayment"),
                new System.Collections.Generic.KeyValuePair<string, string>("cardid", oCardId),
                new System.Collections.Generic.KeyValuePair<string, string>("accountid", oAccountId),
                new System.Collections.Generic.KeyValuePair<string, string>("addressid", oAddressId),
                new System.Collections.Generic.KeyValuePair<string, string>("ls", oLs),
                new System.Collections.Generic.KeyValuePair<string, string>("deviceid", oDeviceId),
                new System.Collections.Generic.KeyValuePair<string, string>("amount", oAmount),
                new System.Collections.Generic.KeyValuePair<string, string>("cardid2", oCardId2),
                new System.Collections.Generic.KeyValuePair<string, string>("accountid2", oAccountId2),
                new System.Collections.Generic.KeyValuePair<string, string>("deviceid2", oDeviceId2),
                new System.Collections.Generic.KeyValuePair<string, string>("isschedule", oIsSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("elschedule", oElSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("nday", oNday),
                new System.Collections.Generic.KeyValuePair<string, string>("isschedulenow", oIsScheduleNow),
                new System.Collections.Generic.KeyValuePair<string, string>("datefinishschedule", oDateFinishSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("schedulelimit", oScheduleLimit),
                new System.Collections.Generic.KeyValuePair<string, string>("scheduleold", oScheduleOld)
            });
            

            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // All sixteen input strings are posted unchanged and without checks. The second card,
            // account and device fields and the schedule fields are always sent as keys, even when
            // their values are empty.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                if (vResult == "OK")
                {
                    // The server's requestid is the only data this call returns. It is copied as a
                    // string and may be null if the key is absent.
                    vId = (string)o["requestid"];
                }
                else
                {
                    vClientError = (string)o["clienterror"];
                }
                o = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion

        #region Платеж по номеру карты
        //***************************************************************
        // Контроль данных и возврат комиссии на карту
        //***************************************************************
        public static void getCardFee(string oLs, string oAmount,
                                out string vResult,
                                out string vClientError, out string vInternalError, out string vFee,
                                out string vMes1, out string vMes2)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vFee = "0";
            vMes1 = "";
            // Both messages stay empty unless the reply is "OK"; on any failure vFee also keeps
            // its "0" default.
            vMes2 = "";

            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "PaymentMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "getCardFee"),
                new System.Collections.Generic.KeyValuePair<string, string>("ls", oLs),
                new System.Collections.Generic.KeyValuePair<string, string>("amount", oAmount)
            });

            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // Same form as getMobileFee except that the method key is getCardFee; the account and
            // amount are passed through unchanged.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                if (vResult == "OK")
                {
                    // The fee and both messages come from the same "OK" reply, so they always
                    // describe one server answer. Any of them is null if its key is missing.
                    vFee = (string)o["fee"];
                    vMes1 = (string)o["message1"];
                    vMes2 = (string)o["message2"];
                }
                else
                {
                    vClientError = (string)o["clienterror"];
                }

                o = null;
 
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion

        #region Создание оплаты на карту
        //***************************************************************
        // Создание оплаты на карту по номеру карты
        //***************************************************************
        public static void createCardPayment(string oCardId, string oAccountId, string oAddressId,
                                string oLs, string oDeviceId, string oAmount, string oCardId2, string oAccountId2, string oDeviceId2,
                                string oIsSchedule, string oElSchedule, string oNday, string oIsScheduleNow,
                                string oDateFinishSchedule, string oScheduleLimit, string oScheduleOld,
                                out string vResult,
                                out string vClientError, out string vInternalError, out string vId)
        {
            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // vId is the only data output. An empty value together with a non-"OK" vResult marks a
            // request that was not created.
            vId = "";

            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "PaymentMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "createCardPayment"),
                new System.Collections.Generic.KeyValuePair<string, string>("cardid", oCardId),
                new System.Collections.Generic.KeyValuePair<string, string>("accountid", oAccountId),
                new System.Collections.Generic.KeyValuePair<string, string>("addressid", oAddressId),
                new System.Collections.Generic.KeyValuePair<string, string>("ls", oLs),
                new System.Collections.Generic.KeyValuePair<string, string>("deviceid", oDeviceId),
                new System.Collections.Generic.KeyValuePair<string, string>("amount", oAmount),
                new System.Collections.Generic.KeyValuePair<string, string>("cardid2", oCardId2),
                new System.Collections.Generic.KeyValuePair<string, string>("accountid2", oAccountId2),
                new System.Collections.Generic.KeyValuePair<string, string>("deviceid2", oDeviceId2),
                new System.Collections.Generic.KeyValuePair<string, string>("isschedule", oIsSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("elschedule", oElSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("nday", oNday),
                new System.Collections.Generic.KeyValuePair<string, string>("isschedulenow", oIsScheduleNow),
                new System.Collections.Generic.KeyValuePair<string, string>("datefinishschedule", oDateFinishSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("schedulelimit", oScheduleLimit),
                new System.Collections.Generic.KeyValuePair<string, string>("scheduleold", oScheduleOld)
            });


            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // Posts the same sixteen keys as createMobilePayment, but the method key is
            // createCardPayment.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                if (vResult == "OK")
                {
                    // Read only on "OK", so a failed call can never hand the caller a stale or
                    // partial id.
                    vId = (string)o["requestid"];
                }
                else
                {
                    vClientError = (string)o["clienterror"];
                }
                o = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion

        #region Поиск по лицевым счетам
        //***************************************************************
        // Поиск приветствия в лицевых счетах
        //***************************************************************
        public static void getWellcomePaymentLs(
                                string sid, string eid,
                                out string vResult,
                                out string vClientError, out string vInternalError,
                                out string o_wellcome, out string o_wellexample, out string o_wellname)
        {
            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            o_wellcome = "";
            o_wellexample = "";
            // The three greeting outputs start empty, so a failed call yields empty strings and
            // not values from an earlier call.
            o_wellname = "";


            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "PaymentLsMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "getDataPaymentWelcome"),
                new System.Collections.Generic.KeyValuePair<string, string>("serviceid", sid),
                new System.Collections.Generic.KeyValuePair<string, string>("elementserviceid", eid)
            });

            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // Sends only the service and element-service ids; no account number is needed for this
            // request.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];
                if (vResult == "OK")
                {
                    // The three ls_ fields are copied directly. Each becomes null if its key is
                    // absent, even though the reply as a whole is "OK".
                    o_wellcome = (string)o["ls_welcome"];
                    o_wellexample = (string)o["ls_example"];
                    o_wellname = (string)o["ls_name"];
                }
                else
                {
                    vClientError = (string)o["clienterror"];
                }
                o = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion

        #region Оплата по лицевому счету
        //***************************************************************
        // Проверка лицевого счета
        //***************************************************************
        // Поиск правил оплаты по лицевому счету
        public static void getPaymentLs(
                                string sid, string eid, string ls, string deviceid,
                                out string vResult,
                                out string vClientError, out string vInternalError,
                                out string o_ls, out string o_struct_amount, out string o_struct_period, out string o_struct_info,
                                out string o_struct_counters, out string o_struct_debt, out string o_struct_datedebt,
                                out string o_struct_receiver, out string o_struct_tagsout, out string o_struct_minmaxamount)

        {
            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            o_ls = "";
            o_struct_amount = "";
            o_struct_period = "";
            o_struct_info = "";
            o_struct_counters = "";
            o_struct_debt = "";
            o_struct_datedebt = "";
            o_struct_receiver = "";
            o_struct_tagsout = "";
            // All ten data outputs start empty, so a failed call never leaves any of them holding
            // a value from an earlier call.
            o_struct_minmaxamount = "";


            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "PaymentLsMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "getDataPaymentLs"),
                new System.Collections.Generic.KeyValuePair<string, string>("serviceid", sid),
                new System.Collections.Generic.KeyValuePair<string, string>("elementserviceid", eid),
                new System.Collections.Generic.KeyValuePair<string, string>("ls", ls),
                new System.Collections.Generic.KeyValuePair<string, string>("deviceid", deviceid)
            });

            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // The request combines the service pair, the account string and the device id; none of
            // them is checked here before sending.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];
                if (vResult == "OK")
                {
                    // o_ls is read back from the reply rather than copied from the ls argument, so
                    // it holds whatever form the server returns.
                    o_ls = (string)o["ls"];
                    // Each struct_ value is taken through the explicit string cast. The cast
                    // accepts a JSON string or another primitive and throws for a nested object or
                    // array, which is not caught here.
                    o_struct_amount = (string)o["struct_amount"];
                    o_struct_period = (string)o["struct_period"];
                    o_struct_info = (string)o["struct_info"];
                    o_struct_counters = (string)o["struct_counters"];
                    o_struct_debt = (string)o["struct_debt"];
                    o_struct_datedebt = (string)o["struct_datedebt"];
                    o_struct_receiver = (string)o["struct_receiver"];
                    o_struct_tagsout = (string)o["struct_tagsout"];
                    o_struct_minmaxamount = (string)o["struct_minmaxamount"];
                }
                else
                {
                    vClientError = (string)o["clienterror"];
                }
                o = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        //***************************************************************
        // Контроль данных и возврат комиссии по лицевому счету
        //***************************************************************
        public static void getPaymentLsFee(
                                string oSid, string oEid, string oDiv, string oLs, string oAmount,
                                out string vResult,
                                out string vClientError, out string vInternalError, 
                                out string vFee, out string vMes1, out string vMes2)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vFee = "0";
            vMes1 = "";
            // Like the card fee call, this returns a fee and two messages that are filled only
            // together, on an "OK" reply.
            vMes2 = "";

            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "PaymentLsMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "getPaymentLsFee"),
                new System.Collections.Generic.KeyValuePair<string, string>("serviceid", oSid),
                new System.Collections.Generic.KeyValuePair<string, string>("elementserviceid", oEid),
                new System.Collections.Generic.KeyValuePair<string, string>("deviceid", oDiv),
                new System.Collections.Generic.KeyValuePair<string, string>("ls", oLs),
                new System.Collections.Generic.KeyValuePair<string, string>("amount", oAmount)
            });

            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // Note that the argument oDiv is sent under the deviceid key. Service, element
            // service, account and amount are sent as they stand.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                if (vResult == "OK")
                {
                    // The fee is copied as text with no conversion. On failure it keeps "0" and
                    // only clienterror is read.
                    vFee = (string)o["fee"];
                    vMes1 = (string)o["message1"];
                    vMes2 = (string)o["message2"];
                }
                else
                {
                    vClientError = (string)o["clienterror"];
                }

                o = null;

            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        //***************************************************************
        // Создание оплаты  по лицевому счету
        //***************************************************************
        public static void createPaymentLs(
                                string oCardId, string oAccountId, string oAddressId,
                                string oLs, string oDeviceId, string oAmount,
                                string oSid, string oEid,
                                string oPeriod, string oCounters,
                                string oDebt, string oDateDebt,
                                string oStructAmount, string oReceiver, string oInfo, string oTagsOut,
                                string oCardId2, string oAccountId2, string oDeviceId2,
                                string oIsSchedule, string oElSchedule, string oNday, string oIsScheduleNow,
                                string oDateFinishSchedule, string oScheduleLimit, string oScheduleOld,
                                out string vResult,
                                out string vClientError, out string vInternalError, out string vId)
        {

            // Параметры по умолчанию
            vResult = "";
            vClientError = "";
            vInternalError = "";
            // Stays empty on failure, so callers should check vResult before using it as a request
            // id.
            vId = "";

            // Параметры запроса
            var valuesID = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[controller]", "PaymentLsMB"),
                new System.Collections.Generic.KeyValuePair<string, string>("appdata[method]", "createPaymentLs"),
                new System.Collections.Generic.KeyValuePair<string, string>("cardid", oCardId),
                new System.Collections.Generic.KeyValuePair<string, string>("accountid", oAccountId),
                new System.Collections.Generic.KeyValuePair<string, string>("addressid", oAddressId),
                new System.Collections.Generic.KeyValuePair<string, string>("serviceid", oSid),
                new System.Collections.Generic.KeyValuePair<string, string>("elementserviceid", oEid),
                new System.Collections.Generic.KeyValuePair<string, string>("ls", oLs),
                new System.Collections.Generic.KeyValuePair<string, string>("deviceid", oDeviceId),
                new System.Collections.Generic.KeyValuePair<string, string>("amount", oAmount),
                new System.Collections.Generic.KeyValuePair<string, string>("period", oPeriod),
                new System.Collections.Generic.KeyValuePair<string, string>("counters", oCounters),
                new System.Collections.Generic.KeyValuePair<string, string>("debt", oDebt),
                new System.Collections.Generic.KeyValuePair<string, string>("datedebt", oDateDebt),
                new System.Collections.Generic.KeyValuePair<string, string>("struct_amount", oStructAmount),
                new System.Collections.Generic.KeyValuePair<string, string>("receiver", oReceiver),
                new System.Collections.Generic.KeyValuePair<string, string>("info", oInfo),
                new System.Collections.Generic.KeyValuePair<string, string>("tagsout", oTagsOut),
                new System.Collections.Generic.KeyValuePair<string, string>("cardid2", oCardId2),
                new System.Collections.Generic.KeyValuePair<string, string>("accountid2", oAccountId2),
                new System.Collections.Generic.KeyValuePair<string, string>("deviceid2", oDeviceId2),
                new System.Collections.Generic.KeyValuePair<string, string>("isschedule", oIsSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("elschedule", oElSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("nday", oNday),
                new System.Collections.Generic.KeyValuePair<string, string>("isschedulenow", oIsScheduleNow),
                new System.Collections.Generic.KeyValuePair<string, string>("datefinishschedule", oDateFinishSchedule),
                new System.Collections.Generic.KeyValuePair<string, string>("schedulelimit", oScheduleLimit),
                new System.Collections.Generic.KeyValuePair<string, string>("scheduleold", oScheduleOld)
            });


            // Получение результата
            var send = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            // Twenty-six inputs are posted, including the struct_amount, receiver, info and
            // tagsout strings and the schedule fields. The keys appear in a different order from
            // the parameters, for example serviceid and elementserviceid come before ls; the name
            // in each pair, not the position, ties a value to its key.
            var doc = new Receiver();
            string result = doc.SendAndReceiveDoc("POST", send, "", valuesID);

            if (CommUtilsClass.VerifyJSON(result))
            {
                // Преобразование результата в объект
                JObject o = JObject.Parse(result);

                vResult = (string)o["result"];

                if (vResult == "OK")
                {
                    // As with the other create calls, requestid is the only value taken from an
                    // "OK" reply; every other field of the reply is ignored.
                    vId =  (string)o["requestid"];
                }
                else
                {
                    vClientError = (string)o["clienterror"];
                }
                o = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
        #endregion
    }
}
