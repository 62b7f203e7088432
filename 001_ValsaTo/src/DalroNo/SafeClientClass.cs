using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalroNo
{

    /// <summary>
    /// Static wrappers over the safe deposit box calls. Each method sends one form-encoded POST to
    /// the server address with the session ticket. It returns the outcome through out parameters
    /// instead of exceptions. vInternalError is set only when the reply is not valid JSON.
    /// vClientError is set only when the reply is JSON whose "result" is not "OK".
    /// </summary>
    class SafeClientClass
    {

        //------------------------------------------------------------------------
        public static void SafeLoad(ObservableCollection<DepositItemClass> SafeItemCollection, //параметры для входа
                out string vResult, // ответ от сервера (OK/FAIL)
                out string vClientError, // клиентская ошибка 
                out string vInternalError,
                out int vCountOper)
        {

            //инициализация выходных параметров
            vResult = "";
            // Every out value starts as an empty string. A caller can then test any of them
            // without knowing which branch ran.
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;

            //инициализация локальных переменных
            SafeItemCollection.Clear();

            //параметры запроса
            var _content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "ClientSafe"),
                new KeyValuePair<string, string>("appdata[method]", "getClientDataSafe"),
                new KeyValuePair<string, string>("command", "safes")
            });

            // The session ticket goes in the query string and not in the form body, so every call
            // in this class builds the same URL.
            string vServer = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver ConnToBank = new Receiver();
            string strResponse = ConnToBank.SendAndReceiveDoc("POST", vServer, "", _content);

            // Besides being valid JSON, the first "{" must sit within the first three characters.
            // A reply with a longer prefix before the object is treated as no connection. A reply
            // with no "{" at all gives IndexOf -1, which is below 3, so only VerifyJSON guards
            // that case.
            if ((CommUtilsClass.VerifyJSON(strResponse)) && (strResponse.IndexOf("{") < 3)) //проверка на то, что пришел валидный JSON
            {
                JObject _obj = JObject.Parse(strResponse);
                vResult = (string)_obj["result"];

                // Any result other than the exact, case-sensitive string "OK" goes to the client
                // error branch. This includes a missing "result" field, which casts to null.
                if (vResult == "OK") // скорее всего ВСЕ в порядке
                {
                    //присваивание значений после распарсивания JSON
                    int _countOperation = 0;
                    // If "safes" is missing, is not an array, or is null, the cast or the Count
                    // call throws. The catch turns every such case into zero boxes. An empty list
                    // is therefore also what a caller sees for a malformed payload with result
                    // "OK".
                    JArray _finCalc = null;
                    try
                    {
                        // от сервера может прийти массив нулевой длины - сервер в ответ на запрос
                        // 20.06.2018г по требованию Заказчика вернул массив нулевой длины (может быть нет операций за период),
                        // а не {} это приводит к аварийному завершению JArray, поэтому мы номер делаем через try
                        _finCalc = (JArray)_obj["safes"];
                        _countOperation = _finCalc.Count;
                    }
                    catch
                    {
                        _finCalc = null;
                        _countOperation = 0;
                    }

                    // The collection was already cleared on entry. Clearing again here keeps the
                    // list empty if anything was added between the two points.
                    vCountOper = 0;
                    SafeItemCollection.Clear();
                    // vCountOper always ends equal to the number of items added. It is counted in
                    // the loop, not taken from the array length.
                    for (int i = 0; i < _countOperation; i++)
                    {
                        JToken _child1 = _finCalc[i];
                        vCountOper = vCountOper + 1;
                        // The display fields join localized labels with raw server strings. A
                        // missing field is cast to null, and string concatenation turns null into
                        // an empty piece, so the label still appears with nothing after it.
                        // enddate keeps the raw finish date apart from the labelled expdate so
                        // that it can be sent back unchanged.
                        SafeItemCollection.Add(new DepositItemClass
                        {
                            _currnumber = i,
                            id = (string)_child1["id"], //уникальный Id договора
                            expdate = LocalesClass.GetMessage("DepositAgreementTo") + " " + (string)_child1["datefinish"],
                            enddate = (string)_child1["datefinish"],
                            docnum = LocalesClass.GetMessage("DepositAgreementNumber") + " " + (string)_child1["ndoc"] + " " + LocalesClass.GetMessage("DepositAgreementFrom") + " " + (string)_child1["datestart"],
                            info = LocalesClass.GetMessage("SafeSizeBox") + " " + (string)_child1["info"],
                            name = LocalesClass.GetMessage("SafeNumberBox") + " " + (string)_child1["num"],
                            docdate = (string)_child1["expdateguarant"],
                            divname = (string)_child1["divisionname"],
                            divaddress = (string)_child1["divisionaddress"],
                            amount = "0.00",
                            isOn = false
                        });
                    }
                }
                else // ОШИБКА НЕ ПО НАШЕЙ ВИНЕ
                {
                    //загрузка и отображение клиентской ошибки
                    vClientError = (string)_obj["clienterror"];
                }
                //Очистка
                _obj = null;

            }
            else //нет связи с сервером
            {
                // This is reached both when the server is unreachable and when it answers with
                // something that is not JSON. The two cases cannot be told apart from the outputs.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        } // SafeLoad



        //------------------------------------------------------------------------
        public static void SafeGetFee(string vTypeFee, // тип комиссии
            string vTypeSource, // тип источника
            string vIdSource, // идентификатор источника
                                                    string vIdDog, // идентификатор договора сейфа
                                                    string vDateFinish, // дата окончания
            out string vIdRequest,
            out string vAccountFee, // счет комиссии
            out string vRequestFee, // комиссия по счету
                                    out string vRequestFeeStr, // комиссия по счету
            out string vResult, // ответ от сервера (OK/FAIL)
            out string vClientError, // клиентская ошибка 
            out string vInternalError)
        {

            //инициализация выходных параметров
            vResult = "";
            // Unlike SafeLoad, this check does not test where the "{" sits. Any reply that passes
            // VerifyJSON is parsed.
            vClientError = "";
            vInternalError = "";
            vIdRequest = "";
            vAccountFee = "";
            vRequestFee = "";
            vRequestFeeStr = "";

            //параметры запроса
            var _content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "ClientSafe"),
                new KeyValuePair<string, string>("appdata[method]", "getFeeSafe"),
                new KeyValuePair<string, string>("typefee", vTypeFee),
                new KeyValuePair<string, string>("typesourcefee", vTypeSource),
                new KeyValuePair<string, string>("idsourcefee", vIdSource),
                new KeyValuePair<string, string>("iddog", vIdDog),
                new KeyValuePair<string, string>("datefinish", vDateFinish),
                new KeyValuePair<string, string>("versionsms", "1")
            });

            string vServer = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver ConnToBank = new Receiver();
            string strResponse = ConnToBank.SendAndReceiveDoc("POST", vServer, "", _content);

            if (CommUtilsClass.VerifyJSON(strResponse)) //проверка на то, что пришел валидный JSON
            {
                JObject _obj = JObject.Parse(strResponse);
                vResult = (string)_obj["result"];

                // The reply carries a request id (reqid). A caller is expected to pass that id,
                // together with the fee account and amount, into execSafeRequest.
                if (vResult == "OK") // скорее всего ВСЕ в порядке
                {
                    //присваивание значений после распарсивания JSON
                    vIdRequest = (string)_obj["reqid"];
                    vAccountFee = (string)_obj["accountfee"];
                    vRequestFee = (string)_obj["reqfee"];
                    try
                    {
                        // reqfee arrives in minor units and is divided by 100 for display, with
                        // group separators. For example, "123456" becomes "1,234.56" under a
                        // culture that uses "," and ".". The separators follow the current
                        // culture.
                        vRequestFeeStr = string.Format("{0:###,###,###,###,##0.00}", CommUtilsClass.StrToNumber(vRequestFee) / 100d);
                    }
                    catch
                    {
                        // If the fee cannot be converted, the raw server string is shown instead
                        // of leaving the text empty.
                        vRequestFeeStr = vRequestFee;
                    }
                }
                else // ОШИБКА НЕ ПО НАШЕЙ ВИНЕ
                {
                    //загрузка и отображение клиентской ошибки
                    vClientError = (string)_obj["clienterror"];
                }
                //Очистка
                _obj = null;

            }
            else //нет связи с сервером
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        } // SafeGetFee





        //------------------------------------------------------------------------
        public static void execSafeRequest(string vTypeRequest, // тип операции (корректировка вклада)
            string vTypeSource, // тип источника
            string vIdSource, // идентификатор источника
            string vNumberSource, // номер источника
            string vCurrencySource, // валюта источника
            string vDateFinish, // дата окончания
            string vReqId, // идентификатор запроса
            string vIdDog, // идентификатор вклада который корректируем 
            string vAccountFee, // счет комиссии
            string vAmountFee, // комиссия по счету
            out string vResult, // ответ от сервера (OK/FAIL)
            out string vClientError, // клиентская ошибка 
            out string vInternalError)
        {

            //инициализация выходных параметров
            vResult = "";
            // Only the outcome is returned. On "OK" the reply body is not read for any further
            // data.
            vClientError = "";
            vInternalError = "";

            //параметры запроса
            var _content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "ClientSafe"),
                new KeyValuePair<string, string>("appdata[method]", "openSafeRequest"),
                new KeyValuePair<string, string>("command", "safereqnew"),
                new KeyValuePair<string, string>("typerequest", vTypeRequest),
                new KeyValuePair<string, string>("srctype", vTypeSource),
                new KeyValuePair<string, string>("srcid", vIdSource),
                new KeyValuePair<string, string>("srcnumber", vNumberSource),
                new KeyValuePair<string, string>("srccurrency", vCurrencySource),
                new KeyValuePair<string, string>("datefinish", vDateFinish),
                new KeyValuePair<string, string>("iddog", vIdDog),
                new KeyValuePair<string, string>("reqid", vReqId),
                new KeyValuePair<string, string>("reqaccfee", vAccountFee),
                new KeyValuePair<string, string>("reqfee", vAmountFee)
            });

            // reqfee here is the raw value taken from SafeGetFee, not the formatted display
            // string. Sending the display text would put separators into the amount.
            string vServer = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver ConnToBank = new Receiver();
            string strResponse = ConnToBank.SendAndReceiveDoc("POST", vServer, "", _content);

            if (CommUtilsClass.VerifyJSON(strResponse)) //проверка на то, что пришел валидный JSON
            {
                JObject _obj = JObject.Parse(strResponse);
                vResult = (string)_obj["result"];

                if (vResult == "OK") // скорее всего ВСЕ в порядке
                {
                }
                else // ОШИБКА НЕ ПО НАШЕЙ ВИНЕ
                {
                    //загрузка и отображение клиентской ошибки
                    vClientError = (string)_obj["clienterror"];
                }
                //Очистка
                _obj = null;

            }
            else //нет связи с сервером
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        } //execSafeRequest


    } //класс

} //namespace
