/*
 * Wraps the server's payment-schedule calls: loading a client's scheduled operations into a
 * caller-supplied collection, confirming a schedule with a one-time code, sending a control action
 * for a schedule, and reading back one schedule template's payment, payee, source and periodicity
 * fields. Every public method builds a form-encoded POST body whose appdata controller and method
 * pairs pick the server action, sends it through Receiver to ConfigClass.ServerAddress with the
 * session ticket appended as "id=", and reports through out parameters only. vResult carries the
 * reply's "result", vClientError its "clienterror" when result is not "OK", and vInternalError a
 * localized no-connection text when the reply does not pass the JSON check. Outputs are reset
 * before any request, so a failed call leaves empty strings (or "0" and 0 where noted) rather than
 * unassigned values. ScheduleLoad alone calls GetSprNameById, to turn a weekday code into its
 * localized name; the class holds no fields of its own.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalroNo
{

    /// <summary>
    /// Stateless holder of static methods; nothing is kept between calls, and each request rebuilds
    /// its body and its own Receiver.
    /// </summary>
    class ScheduleClass
    {

        //по коду типа периодичности возвращает тип периодичности из массива
        public static string GetSprNameById(ObservableCollection<SprItemClass> NdayWeekItemCollection, string vId)
        {
            // Linear scan from the start, so if two entries share an id, the name of the earlier
            // one is returned.
            for (int _z = 0; _z < NdayWeekItemCollection.Count; _z++)
            {
                // Compared with string ==, so ids must match exactly, e.g. "3" finds the third
                // weekday entry but " 3" or "03" does not.
                if (NdayWeekItemCollection[_z].id == vId)
                {
                    return NdayWeekItemCollection[_z].name;
                }
            }
            // No match (including a null vId from a missing shdow field) gives an empty string, so
            // the caller's text then ends in ", " with nothing after it.
            return "";
        }


        //----------------------------------------------------------
        public static void ScheduleLoad(ObservableCollection<OperationItemClass> operationItemCollection,
                  // элементы отображения
                  string vElementScheduleId, // идентификатор расписания операций
                  out string vResult, // ответ от сервера (OK/FAIL)
                  out string vClientError, // клиентская ошибка 
                  out string vInternalError,
                  out int vCountOper)
        {

            //инициализация выходных параметров
            vResult = "";
            // Reset before the request, so on a client error or a failed reply the caller reads
            // empty strings and a count of zero.
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;

            //Инициализация масива периодичности для дня недели
            ObservableCollection<SprItemClass> NdayWeekItemCollection = new ObservableCollection<SprItemClass>();
            // Lookup table of weekday codes "1" to "7" mapped to the localized texts
            // ScheduleSpr2_1 to ScheduleSpr2_7, built afresh on every call and read only for rows
            // whose shid is "4".
            NdayWeekItemCollection.Add(
                new SprItemClass
                {
                    _currnumber = 0,
                    id = "1",
                    name = LocalesClass.GetMessage("ScheduleSpr2_1"),
                    nameext = LocalesClass.GetMessage("ScheduleSpr2_1")
                }
            );
            NdayWeekItemCollection.Add(
                new SprItemClass
                {
                    _currnumber = 1,
                    id = "2",
                    name = LocalesClass.GetMessage("ScheduleSpr2_2"),
                    nameext = LocalesClass.GetMessage("ScheduleSpr2_2")
                }
            );
            NdayWeekItemCollection.Add(
                new SprItemClass
                {
                    _currnumber = 2,
                    id = "3",
                    name = LocalesClass.GetMessage("ScheduleSpr2_3"),
                    nameext = LocalesClass.GetMessage("ScheduleSpr2_3")
                }
            );
            NdayWeekItemCollection.Add(
                new SprItemClass
                {
                    _currnumber = 3,
                    id = "4",
                    name = LocalesClass.GetMessage("ScheduleSpr2_4"),
                    nameext = LocalesClass.GetMessage("ScheduleSpr2_4")
                }
            ); NdayWeekItemCollection.Add(
                new SprItemClass
                {
                    _currnumber = 4,
                    id = "5",
                    name = LocalesClass.GetMessage("ScheduleSpr2_5"),
                    nameext = LocalesClass.GetMessage("ScheduleSpr2_5")
                }
            ); NdayWeekItemCollection.Add(
                new SprItemClass
                {
                    _currnumber = 5,
                    id = "6",
                    name = LocalesClass.GetMessage("ScheduleSpr2_6"),
                    nameext = LocalesClass.GetMessage("ScheduleSpr2_6")
                }
            ); NdayWeekItemCollection.Add(
                new SprItemClass
                {
                    _currnumber = 6,
                    id = "7",
                    name = LocalesClass.GetMessage("ScheduleSpr2_7"),
                    nameext = LocalesClass.GetMessage("ScheduleSpr2_7")
                }
            );



            //параметры запроса
            var _content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "ClientOperationMB"),
                new KeyValuePair<string, string>("appdata[method]", "getSchedsData"),
                new KeyValuePair<string, string>("command", "schdops"),
                new KeyValuePair<string, string>("elementscheduleid", vElementScheduleId)
            });

            // Target address and session ticket are read from ConfigClass at call time, so a
            // ticket changed elsewhere takes effect on the next request.
            string vServer = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver ConnToBank = new Receiver();
            // The reply comes back as raw text; its shape is checked before any parsing is
            // attempted.
            string strResponse = ConnToBank.SendAndReceiveDoc("POST", vServer, "", _content);

            // Besides VerifyJSON, the first "{" must sit within the first three characters, so a
            // reply that is valid JSON but starts as an array or carries leading text is treated
            // like a lost connection.
            if ((CommUtilsClass.VerifyJSON(strResponse)) && (strResponse.IndexOf("{") < 3)) //проверка на то, что пришел валидный JSON
            {
                JObject _obj = JObject.Parse(strResponse);
                // A missing "result" key casts to null, which is not "OK", so such a reply takes
                // the client-error branch.
                vResult = (string)_obj["result"];

                if (vResult == "OK") // скорее всего ВСЕ в порядке
                {
                    // Stays zero unless "opers" is a real array, which makes the loop below run
                    // zero times for any other shape.
                    int _countOperation = 0;
                    JArray _finCalc = null;
                    try
                    {
                        // When "opers" is absent the cast yields null and Count throws; when it is
                        // an object such as {} the cast itself throws; both land in the catch.
                        _finCalc = (JArray)_obj["opers"];
                        _countOperation = _finCalc.Count;
                    }
                    catch
                    {
                        // Any failure reading the array is treated as an empty list rather than an
                        // error, and vResult stays "OK".
                        _countOperation = 0;
                        _finCalc = null;
                    }

                    // Count is set from the array length before the rows are built, so it equals
                    // the number of entries added below.
                    vCountOper = _countOperation;

                    // The caller's collection is emptied only on an "OK" reply; on any error path
                    // its previous rows are left in place.
                    operationItemCollection.Clear();
                    //Добавление расписаний
                    for (int i = 0; i < _countOperation; i++)
                    {
                        JToken _child1 = _finCalc[i];
                        // Raw status code string; it drives both the next-start text and the
                        // header flag below.
                        string _status = (string)_child1["statcode"];
                        // dstinfo is expected in every row, since IndexOf below is called on it
                        // directly.
                        string _destination = (string)_child1["dstinfo"];

                        //убираем ненужные значени из параметра получателя
                        int _pos3253 = _destination.IndexOf("|");
                        // Keeps only the text before the first "|", e.g. "Payee|12345" becomes
                        // "Payee"; a "|" at position 0 is not cut here and is removed by the
                        // Replace further down.
                        if (_pos3253 > 0) { _destination = _destination.Substring(0, _pos3253); }

                        //текст периодичности
                        string _schedulename = LocalesClass.GetMessage("SchedulePaymentHow") + ": " + (string)_child1["shname"];
                        // Periodicity code: "99" marks a one-time operation, "4" a weekday
                        // schedule and "9" a day-of-month schedule; other codes keep only the base
                        // text.
                        string _scheduletype = (string)_child1["shid"];
                        string _schedulefinish = LocalesClass.GetMessage("SchedulePaymentEnd") + ": " + (string)_child1["shuntil"];
                        // Date and time of the next run, joined with a space after the localized
                        // label.
                        string _schedulenextstart = LocalesClass.GetMessage("SchedulePaymentNextStart") + ": " + (string)_child1["shdate"] + " " + (string)_child1["shtime"];

                        // The next-start text is shown only for status "230"; for every other
                        // status it is blanked.
                        if (_status != "230")
                        {
                            _schedulenextstart = "";
                        }


                        // Header flag for the row; any status not listed below leaves it false.
                        bool _isheader = false;
                        switch (_status)
                        {
                            // Statuses 210, 213, 214 and 215 always mark the row as a header.
                            case "210":
                                _isheader = true;
                                break;
                            case "213":
                                _isheader = true;
                                break;
                            case "214":
                                _isheader = true;
                                break;
                            case "215":
                                _isheader = true;
                                break;
                            // Status 201 marks a header only for a one-time operation (shid "99");
                            // a periodic schedule with 201 stays a normal row.
                            case "201":
                                //у операций мгновенных
                                if (_scheduletype == "99") { _isheader = true; }
                                break;
                        }


                        //Одноразово и выполнен по статусу
                        if (_scheduletype == "99")
                        {
                            // A one-time operation replaces the periodicity text with the
                            // upper-case executed label and drops the next-start text, even when
                            // its status is "230".
                            _schedulename = LocalesClass.GetMessageUpper("SchedulePaymentExec");
                            // Cleared here as well because the status check above only blanks it
                            // for non-230 statuses.
                            _schedulenextstart = "";
                        }
                        else
                        {
                            //Периодичность: по дню недели
                            if (_scheduletype == "4")
                            {
                                // Appends the weekday name for the shdow code, e.g. shdow "2"
                                // gives "<label>: <shname>, " followed by the ScheduleSpr2_2 text.
                                _schedulename = _schedulename + ", " + GetSprNameById(NdayWeekItemCollection, (string)_child1["shdow"]);
                            }
                            //Периодичность: день месяца
                            if (_scheduletype == "9")
                            {
                                // The day of month is appended as sent, e.g. shdom "15" gives
                                // "<label>: <shname>, 15".
                                _schedulename = _schedulename + ", " + (string)_child1["shdom"];
                            }
                        }



                        //текст получения средств кредита
                        string _schedule_enablecredit = (string)_child1["shenablecredit"];
                        // Only the exact string "1" counts as yes; "0", null or any other value
                        // gives the no text, while the raw flag is still kept in
                        // schedule_enablecrd.
                        if (_schedule_enablecredit == "1")
                        {
                            // The field is reused: it now holds display text instead of the server
                            // flag.
                            _schedule_enablecredit = LocalesClass.GetMessageUpper("ScheduleExecCreditYes");
                        }
                        else
                        {
                            _schedule_enablecredit = LocalesClass.GetMessageUpper("ScheduleExecCreditNo");
                        }

                        //убираем символы | из параметра получателя
                        _destination = _destination.Replace("|", "");

                        // Each row keeps both display and raw values: amounts arrive in minor
                        // units and are divided by 100 and grouped, e.g. "123456" becomes
                        // "1,234.56" with the current culture's separators and "5" becomes "0.05",
                        // while the *str fields keep the server strings for later requests.
                        operationItemCollection.Add(
                            new OperationItemClass
                            {
                                _currnumber = i,
                                id = (string)_child1["id"], //Id документа
                                dateplat = (string)_child1["date"] + " " + (string)_child1["time"], // дата обработки
                                candel = (string)_child1["candel"], // возможность отказа
                                nameplat = (string)_child1["srcnumber"] + " " + (string)_child1["srcname"], // карта или счет
                                nameplatext = (string)_child1["srcnumber"], // карта или счет
                                nameshort = (string)_child1["srcname"],// карта или счет
                                destinationext = _destination, // получатель
                                destination = _destination, // получатель
                                currency = (string)_child1["currency"], // код валюты
                                currencyiso = (string)_child1["srccurr"], // код валюты ISO
                                                                          //сумма с плавающей точкой
                                amountrest = string.Format("{0:###,###,###,###,##0.00}", CommUtilsClass.StrToNumber((string)_child1["srcrest"]) / 100d), // остаток на счету списания
                                amountreststr = (string)_child1["srcrest"], // остаток на счету списания
                                amountpay = string.Format("{0:###,###,###,###,##0.00}", CommUtilsClass.StrToNumber((string)_child1["amount"]) / 100d), // сумма платежа
                                amountpaystr = (string)_child1["amount"], // сумма платежа
                                amountpayfee = string.Format("{0:###,###,###,###,##0.00}", CommUtilsClass.StrToNumber((string)_child1["fee"]) / 100d), // комиссия
                                amountpayfeestr = (string)_child1["fee"], // комиссия
                                                                          //основной статус
                                status = (string)_child1["statcode"],
                                statustext = (string)_child1["stattext"] + " " + (string)_child1["shreason"],
                                typename = (string)_child1["typepaymentname"], // Вид операции
                                identpayer = (string)_child1["identpayer"], // Номер платежа
                                                                            //платежные параметры
                                schedule_date = _schedulenextstart, // дата ближайшего исполнения 
                                schedule_dom = (string)_child1["shdom"], // день месяца
                                schedule_dow = (string)_child1["shdow"], // день недели
                                schedule_datefinish = (string)_child1["shuntil"], // дата окончания действия расписания
                                schedule_until = _schedulefinish, // условие окончания действия расписания
                                schedule_id = (string)_child1["shid"], // id расписания
                                schedule_name = _schedulename, // краткое название условия периодичности
                                schedule_nday = (string)_child1["shnday"], // день календаря отмеченный для действий по расписанию
                                schedule_time = (string)_child1["shtime"], // время запуска операции
                                schedule_action = (string)_child1["shactions"], // разрешенные действия со сторон УСВ
                                schedule_enablecredit = _schedule_enablecredit, // возможность использовать последующие поступления (кредит) Да/Нет
                                schedule_enablecrd = (string)_child1["shenablecredit"], // возможность использовать последующие поступления (кредит) 0-нет, 1-да
                                schedule_id2 = (string)_child1["shscrid2"], // идентификатор источника вторичных средств
                                schedule_acc2 = (string)_child1["shscracc2"], // номер источника вторичных средств
                                schedule_curr2 = (string)_child1["shscrcurr2"], // валюта источника вторичных средств
                                serviceid = (string)_child1["sid"], // id основной услуги
                                elementserviceid = (string)_child1["eid"], // id элемента услуги
                                isOn = false,
                                isHeader = _isheader
                            }
                        );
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
                // Covers both an empty or failed reply and one that fails the JSON shape check
                // above.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        } //ScheduleLoad





        //------------------------------------------------------------------------
        public static void PaymentScheduleApprove(// PAYMENTSCHEDULE/SCHEDULEAPPROVE
          string vPayId, // идентификатор документа
          string vTemplateId, // идентификатор расписания
          string vApproveCode, // код одноразового пароля
          out string vResult, // ответ от сервера (OK/FAIL)
          out string vClientError, // клиентская ошибка 
          out string vInternalError)
        {

            //инициализация выходных параметров
            vResult = "";
            // Reset first, so a failed call never leaves vResult holding anything but the server's
            // value or an empty string.
            vClientError = "";
            vInternalError = "";

            //параметры запроса
            var _content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"),
                new KeyValuePair<string, string>("appdata[method]", "scheduleApprove"),
                new KeyValuePair<string, string>("cmd", "basapprove"),
                new KeyValuePair<string, string>("otp", vApproveCode),
                new KeyValuePair<string, string>("templateid", vTemplateId),
                new KeyValuePair<string, string>("payid", vPayId)

            });

            // Same endpoint as the other calls; the controller and method pairs in the body select
            // the approve action.
            string vServer = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver ConnToBank = new Receiver();
            // The one-time code, template id and payment id travel together in one POST body.
            string strResponse = ConnToBank.SendAndReceiveDoc("POST",
                    vServer, "", _content);

            // Only VerifyJSON is applied here, without the brace-position check used in
            // ScheduleLoad; JObject.Parse below needs the reply to be a JSON object.
            if (CommUtilsClass.VerifyJSON(strResponse)) //проверка на то, что пришел валидный JSON
            {
                JObject _obj = JObject.Parse(strResponse);
                vResult = (string)_obj["result"];

                // A success reply carries no payload, so vResult "OK" with empty error strings is
                // the only success signal the caller gets.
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
                // The caller tells this case from a server refusal by vInternalError being set
                // while vResult stays empty.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        } //PaymentScheduleApprove



        //------------------------------------------------------------------------
        public static void PaymentScheduleAction(// PAYMENTSCHEDULE/SCHEDULECONTROL
          string vTemplateId, // идентификатор расписания
          string vAction, // код действия 
          out string vResult, // ответ от сервера (OK/FAIL)
          out string vClientError, // клиентская ошибка 
          out string vInternalError)
        {

            //инициализация выходных параметров
            vResult = "";
            // Reset first, as in the other calls, so error outputs start empty.
            vClientError = "";
            vInternalError = "";

            //параметры запроса
            var _content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"),
                new KeyValuePair<string, string>("appdata[method]", "controlScheds"),
                new KeyValuePair<string, string>("cmd", "schdcontrol"),
                new KeyValuePair<string, string>("templateid", vTemplateId),
                new KeyValuePair<string, string>("schedactions", vAction)

            });

            // Same endpoint and ticket as the other requests; the action code is sent unchanged as
            // schedactions.
            string vServer = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver ConnToBank = new Receiver();
            string strResponse = ConnToBank.SendAndReceiveDoc("POST",
                    vServer, "", _content);

            // Only VerifyJSON guards the parse here as well.
            if (CommUtilsClass.VerifyJSON(strResponse)) //проверка на то, что пришел валидный JSON
            {
                JObject _obj = JObject.Parse(strResponse);
                vResult = (string)_obj["result"];

                // No data is read on success; the caller relies on vResult alone.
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
                // Set only when the reply is missing or not valid JSON, never together with
                // vClientError.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        } //  PaymentScheduleAction




        //------------------------------------------------------------------------
        public static void TemplateScheduleLoad(// PAYMENTSCHEDULE/SHOWTEMPLATE
          string vId, // идентификатор расписания
          out string vResult, // ответ от сервера (OK/FAIL)
          out string vClientError, // клиентская ошибка 
          out string vInternalError,

          //+Суть платежа
          out string vtmpAmount,
          //получатель платежа: тип идентификатора/код валюты/номер
          out string vtmpDstType,
          out string vtmpDstCurrency,
          out string vtmpDstNumber,
          out string vtmpDstMfo,
          //реквизиты получателя (ИНН, получатель, основание, iban)
          out string vtmpDstInn,
          out string vtmpDstName,
          out string vtmpDestination,
          out string vtmpIban,
          //платежная информация
          out string vTypeTransfer,
          //информация по расписанию
          out string vtmpScheduleId,
          out string vtmpScheduleDow,
          out string vtmpScheduleDom,
          out string vtmpScheduleUntil,
          out string vtmpScheduleCredit,
          // источник платежа
          out string vtmpSrcType,
          out string vtmpSrcId,
          out string vtmpSrcNumber,
          out string vtmpSrcCurrency,
          //дополнительные параметры
          out string vtmpAltType,
          out string vtmpAltId,
          out string vtmpAltNumber,
          out string vtmpAltCurrency
          )
        {

            //инициализация выходных параметров
            vResult = "";
            // All outputs are reset before the request so every out parameter has a value on each
            // return path.
            vClientError = "";
            vInternalError = "";
            vTypeTransfer = "";
            vtmpAmount = "";
            vtmpDstType = "";
            vtmpDstCurrency = "";
            vtmpDstNumber = "";
            vtmpDstMfo = "";
            vtmpDstInn = "";
            vtmpDstName = "";
            vtmpDestination = "";
            vtmpIban = "";


            //информация по расписанию
            vtmpScheduleId = "";
            vtmpScheduleDow = "";
            vtmpScheduleDom = "";
            vtmpScheduleUntil = "";
            // The credit flag defaults to "0" rather than empty, matching the 0/1 convention of
            // shenablecredit, so a caller sees "no" when the fields are not filled.
            vtmpScheduleCredit = "0";

            vtmpAltType = "";
            vtmpAltId = "";
            vtmpAltNumber = "";
            vtmpAltCurrency = "";

            vtmpSrcType = "";
            vtmpSrcId = "";
            vtmpSrcNumber = "";
            vtmpSrcCurrency = "";


            //параметры запроса
            var _content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"),
                new KeyValuePair<string, string>("appdata[method]", "showTemplate"),
                new KeyValuePair<string, string>("command", "schdview"),
                new KeyValuePair<string, string>("templateid", vId)

            });

            string vServer = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            Receiver ConnToBank = new Receiver();
            string strResponse = ConnToBank.SendAndReceiveDoc("POST",
                    vServer, "", _content);

            // Only VerifyJSON guards the parse; no brace-position check is made here.
            if (CommUtilsClass.VerifyJSON(strResponse)) //проверка на то, что пришел валидный JSON
            {
                JObject _obj = JObject.Parse(strResponse);
                vResult = (string)_obj["result"];

                if (vResult == "OK") // скорее всего ВСЕ в порядке
                {
                    // The template block is fetched up front, but it is read only when the
                    // payment-type test below passes.
                    JToken _child1 = _obj["templatedata"];

                    //проверим какие параметры у платежа - так как возможно этот платеж был просто направлен на подпись (без обработки, и результаты о параметрах платежа не будут отданы, просто вернется запрос на подпись)
                    try { vTypeTransfer = (string)_obj["paymenttype"]; } catch { }

                    //выполняем если платеж имеет результаты обработки
                    if ((vTypeTransfer != "") && (vTypeTransfer != "payment"))
                    {

                        // Reached when paymenttype is non-empty and not "payment"; a missing
                        // paymenttype leaves vTypeTransfer null, which passes both tests, so the
                        // fields are read in that case too; for "payment" every field keeps its
                        // reset value.
                        vtmpAmount = (string)_child1["amount"];
                        // Payee part: currency, identifier type, number, bank code, tax code,
                        // name, payment purpose and IBAN, each cast straight from templatedata, so
                        // a missing key gives null.
                        vtmpDstCurrency = (string)_child1["dstcurrency"];
                        vtmpDstType = (string)_child1["type"];
                        vtmpDstNumber = (string)_child1["number"];
                        vtmpDstMfo = (string)_child1["bank"];
                        vtmpDstInn = (string)_child1["code"];
                        vtmpDstName = (string)_child1["name"];
                        vtmpDestination = (string)_child1["destination"];
                        vtmpIban = (string)_child1["iban"];

                        // Periodicity fields read from the template; schedenablecredit overwrites
                        // the "0" default, with null when the key is absent.
                        vtmpScheduleId = (string)_child1["schedid"];
                        vtmpScheduleDow = (string)_child1["scheddow"];
                        vtmpScheduleDom = (string)_child1["scheddom"];
                        vtmpScheduleUntil = (string)_child1["scheduntil"];
                        vtmpScheduleCredit = (string)_child1["schedenablecredit"];

                        // Alternate-source fields come from the alt* keys of the same template
                        // block.
                        vtmpAltType = (string)_child1["alttype"];
                        vtmpAltId = (string)_child1["altid"];
                        vtmpAltNumber = (string)_child1["altnumber"];
                        vtmpAltCurrency = (string)_child1["altcurrency"];

                        // Source of the payment, read last from the same block.
                        vtmpSrcType = (string)_child1["srctype"];
                        vtmpSrcId = (string)_child1["srcid"];
                        vtmpSrcNumber = (string)_child1["srcnumber"];
                        vtmpSrcCurrency = (string)_child1["srccurrency"];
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
                // On this path every payment and schedule output keeps the value it was reset to
                // above.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        } //  TemplateScheduleLoad




    } //ScheduleClass




} //namespace
