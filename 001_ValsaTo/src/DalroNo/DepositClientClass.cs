/*
 * Client-side request layer for bank deposits. Each static method builds a form-encoded POST from
 * a controller name, a method name and its own fields, sends it to ConfigClass.ServerAddress with
 * ConfigClass.ticket appended, and parses the JSON reply. Every method reports through the same
 * out parameters: vResult holds the server's result, vClientError holds the server's clienterror
 * text when result is not "OK", and vInternalError holds the localized NoConnection message when
 * the reply fails CommUtilsClass.VerifyJSON. The loaders clear the ObservableCollections passed in
 * and refill them. The create, add and return requests hand back an idrequest in vIdApprove, and
 * DepositApprove posts that value as reqid together with an otp value.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using Xamarin.Forms;

namespace DalroNo
{
    /// <summary>
    /// Holds only static methods and no fields. Calls share nothing except the server address and
    /// ticket, which are read from ConfigClass on every request.
    /// </summary>
    class DepositClientClass
    {
 /// <summary>
 /// Fills depositItemCollection with active deposits when vIsArchive is false, or with archived
 /// ones when it is true. isSchedule filters the items: 0 keeps every deposit, 1 keeps only those
 /// whose canadd is "T", and any other value keeps none while vResult can still be "OK". vCountOper
 /// counts the items actually added, not the items the server sent.
 /// </summary>
 public static void DepositLoad(ObservableCollection<DepositItemClass> depositItemCollection, Boolean vIsArchive, int isSchedule,  out String vResult, out String vClientError, out String vInternalError, out int vCountOper)
        {
            // Out parameters must be assigned before any return. Starting them all empty lets a
            // caller tell which outcome happened by which one is non-empty.
            vResult = ""; vClientError = ""; vInternalError = ""; vCountOper = 0;
            // Cleared before the request, so a failed or rejected call leaves the list empty
            // instead of showing the previous load.
            depositItemCollection.Clear();
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            // The active request sends command "depos" and an extra reload "1". The archive
            // request sends no reload field. The reply array is read under the matching name
            // further down: depos for active deposits, deposarchive for archived ones.
            if (!vIsArchive) { keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "getClientDataDeposit"));
                keyValues.Add(new KeyValuePair<string, string>("command", "depos"));
                keyValues.Add(new KeyValuePair<string, string>("reload", "1"));
            }
            else { keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "getClientDataDepositArchive")); keyValues.Add(new KeyValuePair<string, string>("command", "deposarchive"));
            }
            // FormUrlEncodedContent URL-encodes every key and value into the request body,
            // including the bracketed appdata keys.
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            // The ticket travels in the query string; everything else goes in the form body.
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            // The reply text comes back as the return value, so the method waits for it before
            // parsing.
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            // Both checks must pass, and the single & evaluates both sides. IndexOf returns -1
            // when the text has no brace, which is below 3. The second check therefore rejects
            // only text whose first brace sits at index 3 or later. For example, a reply of "
            // {...}" passes it, but "abc{...}" fails it.
            if (CommUtilsClass.VerifyJSON(vRes) & vRes.IndexOf("{") < 3)
            {
            JObject jsonObject = JObject.Parse(vRes);
            // A missing result key yields null, which is not "OK", so the else branch copies
            // clienterror.
            vResult = (string)jsonObject["result"];
            if (vResult == "OK")
            {
            int vCount = 0; JArray jsonArray = null;
            // If the expected array key is absent, the cast gives null and reading Count throws a
            // NullReferenceException. A non-array value makes the cast itself throw. In both cases
            // the catch leaves vCount at 0, so the list stays empty while vResult remains "OK".
            try
            {
                    if (!vIsArchive)
                            {
                            jsonArray = (JArray)jsonObject["depos"];
                            }
                     else
                        {
                            jsonArray = (JArray)jsonObject["deposarchive"];
                        }
                 vCount = jsonArray.Count;
            }
            catch { jsonArray = null; vCount = 0; }
                vCountOper = 0;
                depositItemCollection.Clear();
                    for (int iCount = 0; iCount < vCount; iCount++)
                    {
                        // Elements are read by position. The JSON index becomes the item's
                        // _currnumber below.
                        JToken jo2 = jsonArray[iCount];
                        // canadd
                        String isCenadd = "F";
                        // A missing key casts to null rather than throwing, so isCenadd can end up
                        // null and then fails the "T" test. The catch restores "F" only when the
                        // value cannot be converted to a string.
                        try { isCenadd = (String)jo2["canadd"]; } catch { isCenadd = "F"; }
                        // Top-up is offered only for active deposits whose canadd is exactly "T".
                        // Archived items never get visAdd.
                        Boolean visAdd = false; if (isCenadd == "T" & !vIsArchive) { visAdd = true; }
                        // canclose
                        String isCanClose = "0";
                        try { isCanClose = (String)jo2["canclose"]; } catch { isCanClose = "0"; }
                        // Closing is offered only when canclose is exactly "2" and the list is not
                        // the archive.
                        Boolean visClose = false; if (isCanClose == "2" & !vIsArchive) { visClose = true; }
                        // canextend
                        String isExtendOn = "2";
                        // The default "2" (or null when the key is missing) selects neither extend
                        // state below. It also leaves the Off message in the info text.
                        try { isExtendOn = (String)jo2["canextend"]; } catch { isExtendOn = "2"; }
                        String vMessID = LocalesClass.GetMessageUpper("DepositExtendLongOffOk");
                        // Only canextend "1" switches the info prefix to the On message. Every
                        // other value, including "0", keeps the Off message.
                        if (isExtendOn == "1") { vMessID = LocalesClass.GetMessageUpper("DepositExtendLongOnOk"); }
                        // For example, with isSchedule 1, a deposit with canadd "F" is skipped and
                        // does not count in vCountOper. With isSchedule 0 it is added.
                        if ((isSchedule == 0) || ((isSchedule == 1) && (isCenadd == "T")))
                        {
                            vCountOper = vCountOper + 1;
                            // _currnumber keeps the JSON index, so with isSchedule 1 the numbers
                            // can have gaps (for example 0 and 2). expdate is the localized prefix
                            // plus the date, while enddate is the raw date. The amount is the
                            // StrToNumber result truncated to Int64 and divided by 100. A result
                            // of 150000 becomes 1500.00, shown as "1,500.00" under an English
                            // culture, and 0 shows as "0.00". isExtendOn is true only for
                            // canextend "0", and isExtendOff only for "1".
                            DepositItemClass dd = new DepositItemClass
                            {
                            _currnumber = iCount,
                            id = (String)jo2["id"],
                            expdate = LocalesClass.GetMessage("DepositAgreementTo") + " " + (String)jo2["expdate"],
                            enddate = (String)jo2["expdate"],
                            name = (String)jo2["name"],
                            curriso = (String)jo2["curriso"],
                            currnbu = (String)jo2["altcurrnbu"],
                            docnum = LocalesClass.GetMessage("DepositAgreementNumber") + " " + (String)jo2["docnum"],
                            docdate = LocalesClass.GetMessage("DepositAgreementFrom") + " " + (String)jo2["docdate"],
                            intrstrate = (String)jo2["intrstrate"],
                            info = vMessID + " " + (String)jo2["intrstrate"] + " % " + LocalesClass.GetMessage("DepositInterestType") + " " + (String)jo2["info"],
                            amount = String.Format("{0:###,###,###,###,##0.00}", (Double)((Int64)CommUtilsClass.StrToNumber((String)jo2["amount"]) / 100d)),
                            infoall = " ",
                            amountaddmin = (String)jo2["amountaddmin"],
                            amountaddmax = (String)jo2["amountaddmax"],
                            branchaddress = (String)jo2["branchaddress"],
                            branchnumber = (String)jo2["branchnumber"],
                            accountnum = (String)jo2["accnum"],
                            dest = (String)jo2["destination"],
                            isOn = false,
                            isAdd = visAdd,
                            isClose = visClose,
                            isArchive = !vIsArchive,
                            isExtendOn = (isExtendOn == "0"),
                            isExtendOff = (isExtendOn == "1"),
                            cname = (String)jo2["cname"],
                            tname = (String)jo2["tname"],
                            oinrb24 = (String)jo2["openrb24"],
                            vip = (String)jo2["vip"]
                            };
                                           // vCountOper was incremented just above, so it always
                                           // equals the number of items added here.
                                           depositItemCollection.Add(dd);
                        }
                    }
            }
            else
                       {
                 // On a non-OK result the collection stays empty and vCountOper stays 0.
                 vClientError = (String)jsonObject["clienterror"];
            }
            // Returning here skips the NoConnection line below, which runs only when the reply
            // fails the checks above.
            jsonObject = null; return;
            }
else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

 /// <summary>
 /// Loads the operations of deposit vSelectedId into depositItemCollection, one item per element of
 /// the opers array. vSelectedCurriso is not sent to the server; it is only stamped on each item.
 /// vCountOper equals the element count, because every operation is added.
 /// </summary>
 public static void DepositStatementLoad(ObservableCollection<DepositItemClass> depositItemCollection, String vSelectedId, String vSelectedCurriso,
            out String vResult, out String vClientError, out String vInternalError, out int vCountOper)
        {
            vResult = ""; vClientError = ""; vInternalError = ""; vCountOper = 0;
            depositItemCollection.Clear();
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "getDepoStatement"));
            keyValues.Add(new KeyValuePair<string, string>("command", "stmtdepo"));
            // Only the deposit id is sent. The server selects the operations, and no date range is
            // passed from here.
            keyValues.Add(new KeyValuePair<string, string>("id", vSelectedId));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            // Unlike DepositLoad, the reply is checked only with VerifyJSON, with no test of where
            // the first brace sits.
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (string)jsonObject["result"];
                if (vResult == "OK")
                {
                    int vCount = 0; JArray jsonArray = null;
                    // A missing or non-array opers value leaves vCount at 0, so the call reports
                    // OK with an empty list.
                    try { jsonArray = (JArray)jsonObject["opers"]; vCount = jsonArray.Count; } catch { vCount = 0; jsonArray = null; }
                    vCountOper = vCount;
                    for (int iCount = 0; iCount < vCount; iCount++)
                        {
                        JToken jo2 = jsonArray[iCount];
                        // These lookups sit outside any try block. If an element lacks op, depo,
                        // interest or pay, the later reads of date, info or amount hit a null and
                        // the call ends with an exception.
                        JToken jotemp = jo2["op"];
                        JToken joi = jo2["depo"]["interest"];
                        JToken jopay = jo2["pay"];
                        // The sign test reads the first character of the raw amount string. An
                        // empty amount throws ArgumentOutOfRangeException at Substring.
                        Color vColor;  if (((String)jopay["amount"]).Substring(0, 1) != "-") { vColor = Color.FromHex(ElvirenConstants.GetMessageSelect("CentralPanel_Text")); }
                        else { vColor = Color.FromHex(ElvirenConstants.GetMessageSelect("CentralPanel_Text")); }
                        // expdate here holds the operation's date, not an expiry date. amountstr
                        // keeps the raw signed server string next to the formatted amount, and
                        // status is always "100" for statement rows.
                        DepositItemClass dd = new DepositItemClass
                            {
                            _currnumber = iCount,
                            expdate = (String)jotemp["date"],
                            curriso = vSelectedCurriso,
                            info = (String)joi["info"],
                            amount = String.Format("{0:###,###,###,###,##0.00}", (Double)((Int64)CommUtilsClass.StrToNumber((String)jopay["amount"]) / 100d)),
                            amountstr = (String)jopay["amount"],
                            status = "100",
                            isoncolor = vColor
                        };
                        depositItemCollection.Add(dd);
                        }
                }
                else
                {
                    vClientError = (String)jsonObject["clienterror"];
                }
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Fetches a single date string and fills no collection. The NoConnection line at the end
        /// has no else, but the return inside the if means it runs only when VerifyJSON rejects the
        /// reply.
        /// </summary>
        public static void DepositStartDateLoad(
            out String vDate, out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = ""; vDate = "";
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "depoStDate"));
            keyValues.Add(new KeyValuePair<string, string>("command", "depostdate"));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult == "OK")
                {
                    // The date is passed through unparsed; a missing key yields null in vDate.
                    vDate = (String)jsonObject["date"];
                } else
                {
                    vClientError = (String)jsonObject["clienterror"];
                }
                jsonObject = null; return;
            }
            vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Loads the deposit types the server offers for vCurrency, which is sent as currnbu. The
        /// nine switches filter the list locally, after the request. For each kept type, the method
        /// builds a one-line summary (infoall) of amount limits, the top-up option and info text,
        /// and a term text (daystr) from daysmin and daysmax.
        /// </summary>
        public static void DepositTypeLoad(ObservableCollection<DepositItemClass> typeItemCollection, String vCurrency,
            Boolean vswF1_1, Boolean vswF1_2, Boolean vswF2_1, Boolean vswF2_2, Boolean vswF3_1, 
            Boolean vswF3_2, Boolean vswF3_3, Boolean vswF4_1, Boolean vswF4_2,
            out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";
            typeItemCollection.Clear();
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "getDepoTypes"));
            keyValues.Add(new KeyValuePair<string, string>("command", "depotypes"));
            keyValues.Add(new KeyValuePair<string, string>("currnbu", vCurrency));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                // vUmov and vsC are scratch strings, overwritten for each field read in the loop.
                String vUmov = ""; String vsC = "";
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult == "OK")
                {
                    // vCountTypes counts only the types kept by the filter. It becomes
                    // _currnumber, so kept items are numbered 0, 1, 2 and so on without gaps, even
                    // when the server's list had entries removed between them.
                    int vCount = 0; int vSel = 0; int vCountTypes = 0;
                    JArray jsonArray = null;
                    try { jsonArray = (JArray)jsonObject["depotypes"]; vCount = jsonArray.Count; }
                    catch { jsonArray = null; vCount = 0; }
                        for (int iCount = 0; iCount < vCount; iCount++)
                          {
                        JToken jo2 = jsonArray[iCount];
                        String vName = "";
                        // These reads call ToString on the token directly. A type missing
                        // amountnewmax or amountnewmin throws a NullReferenceException outside any
                        // try block and ends the call.
                        Int64 vAmountNewMax = (Int64)CommUtilsClass.StrToNumber(jo2["amountnewmax"].ToString());
                        Int64 vAmountNewMin = (Int64)CommUtilsClass.StrToNumber(jo2["amountnewmin"].ToString());
                        vUmov = (String)jo2["amountnewmin"];
                        // The test compares the raw string with "0", not the parsed number. The
                        // format string's leading space plus the literal space give two spaces
                        // before the number. For example, amountnewmin "50000" appends the From
                        // text and "  500.00".
                        if (vUmov != "0") { vName = vName + LocalesClass.GetMessage("DepositAgreementFrom") + " " + String.Format(" {0:###,###,###,###,##0.00}", ((Double)vAmountNewMin / 100)); }
                        vUmov = (String)jo2["amountnewmax"];
                        // The upper limit is shown only when its raw string is not "0" and its
                        // parsed value is below 99999999999. A value of 99999999999 or more leaves
                        // the upper limit out of the summary entirely.
                        if (vUmov != "0" & (vAmountNewMax<99999999999)) { vName = vName + "  " + LocalesClass.GetMessage("DepositAgreementTo") + " " + String.Format(" {0:###,###,###,###,##0.00}", ((Double)vAmountNewMax / 100)); }
                        vUmov = (String)jo2["canadd"];
                        // canadd "T" appends the with-top-up text. Any other value, including a
                        // missing key, appends the without-top-up text.
                        if (vUmov == "T")
                        {
                            vName = vName + "  " + LocalesClass.GetMessage("DepositClientOpenWithAdd");
                        } else
                            {
                            vName = vName + "  " + LocalesClass.GetMessage("DepositClientOpenWithoutAdd");
                            }
                        // The info text follows a slash. All newlines are then replaced by
                        // slashes, so infoall holds no line breaks.
                        vName = vName + "/" + (String)jo2["info"];
                        vName = vName.Replace("\n", "/");
                        String vDay = "";
                        vUmov = (String)jo2["daysmin"];
                        vsC = (String)jo2["daysmax"];
                        // daysmin and daysmax are compared as strings. Equal values give the
                        // single-term form, for example "30" and "30". Different values give the
                        // range form, for example "30" and "90". Two missing keys are both null
                        // and so also take the single form.
                        if (vUmov == vsC)
                        {
                            vDay = vDay + LocalesClass.GetMessage("DepositClientAgreementOn") + " " + (String)jo2["daysmax"] + " " + LocalesClass.GetMessage("DepositClientOpenDay");
                        }
                        else
                        {
                            vDay = vDay + LocalesClass.GetMessage("DepositAgreementFrom") + " " + (String)jo2["daysmin"] + "  " + LocalesClass.GetMessage("DepositAgreementTo") + (String)jo2["daysmax"] + " " + LocalesClass.GetMessage("DepositClientOpenDay");
                        }
                        //--Filter--//
                        vSel = 0;
                        vUmov = (String)jo2["canadd"];
                        // For canadd, when only vswF1_1 is on, types with "F" are dropped. When
                        // only vswF1_2 is on, types with "T" are dropped. When both or neither are
                        // on, canadd drops nothing. cancloseearly (F2) and canaddinterest (F4)
                        // follow the same pattern.
                        if (vswF1_1 & vUmov == "F" & (!vswF1_2)) { vSel = 1; }
                        if (vswF1_2 & vUmov == "T" & (!vswF1_1)) { vSel = 1; }
                        vUmov = (String)jo2["cancloseearly"];
                        if (vswF2_1 & vUmov == "F" & (!vswF2_2)) { vSel = 1; }
                        if (vswF2_2 & vUmov == "T" & (!vswF2_1)) { vSel = 1; }
                        vUmov = (String)jo2["typeinterest"];
                        // A typeinterest of "0", "1" or "2" is dropped when its own switch (F3_1,
                        // F3_2 or F3_3) is off and at least one of the other two is on. For
                        // example, with only vswF3_2 on, "0" and "2" are dropped and "1" is kept.
                        // With all three off or all on, nothing is dropped. Any other value is
                        // never dropped by this rule.
                        if (vUmov == "0" & (!vswF3_1) & (vswF3_2 | vswF3_3)) { vSel = 1; }
                        if (vUmov == "1" & (!vswF3_2) & (vswF3_1 | vswF3_3)) { vSel = 1; }
                        if (vUmov == "2" & (!vswF3_3) & (vswF3_1 | vswF3_2)) { vSel = 1; }
                        vUmov = (String)jo2["canaddinterest"];
                        if (vswF4_1 & vUmov == "F" & (!vswF4_2)) { vSel = 1; }
                        if (vswF4_2 & vUmov == "T" & (!vswF4_1)) { vSel = 1; }
                        if (vSel == 0)
                        {
                        // f1 to f4 keep the raw flag strings the filter used. intrstratestr is the
                        // rate with "%" appended for display, while intrstrate stays unformatted.
                        typeItemCollection.Add(new DepositItemClass
                        {
                            _currnumber = vCountTypes,
                            type = (String)jo2["type"],
                            name = (String)jo2["name"],
                            daysmin = (String)jo2["daysmin"],
                            daysmax = (String)jo2["daysmax"],
                            intrstrate = (String)jo2["interestrate"],
                            intrstratestr = (String)jo2["interestrate"] + "%",
                            info = (String)jo2["info"],
                            infoall = vName,
                            daystr = vDay,
                            amountaddmin = (String)jo2["amountaddmin"],
                            amountaddmax = (String)jo2["amountaddmax"],
                            amountnewmin = (String)jo2["amountnewmin"],
                            amountnewmax = (String)jo2["amountnewmax"],
                            daysadd = (String)jo2["daysadd"],
                            f1 = (String)jo2["canadd"],
                            f2 = (String)jo2["cancloseearly"],
                            f3 = (String)jo2["typeinterest"],
                            f4 = (String)jo2["canaddinterest"],
                            isOn = false
                        });
                        vCountTypes = vCountTypes + 1; }
                    }
                } else vClientError = (String)jsonObject["clienterror"];
                // On a non-OK result, typeItemCollection stays empty because it was cleared at the
                // start.
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Fills three lists: schedule types from the server's scheds array, seven fixed weekday
        /// entries, and 31 day-of-month entries. All three are cleared first. The fixed lists are
        /// filled only when result is "OK", so on an error or a failed connection every list stays
        /// empty.
        /// </summary>
        public static void ScheduleTypeLoad(ObservableCollection<SprItemClass> typeScheduleItemCollection, ObservableCollection<SprItemClass> NdayMonthItemCollection, ObservableCollection<SprItemClass> NdayWeekItemCollection,
            out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";
            typeScheduleItemCollection.Clear();NdayMonthItemCollection.Clear(); NdayWeekItemCollection.Clear();
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            // This request goes to the PaymentSchedule controller, not ClientDeposit like the rest
            // of the class.
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "scheduleTypes"));
            keyValues.Add(new KeyValuePair<string, string>("command", "schdtypes"));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult == "OK")
                {
                    int vCount = 0; JArray jsonArray = null;
                    try { jsonArray = (JArray)jsonObject["scheds"]; vCount = jsonArray.Count; }
                    catch { jsonArray = null;vCount = 0; }
                    for (int iCount = 0; iCount < vCount; iCount++)
                    {
                        JToken jo2 = jsonArray[iCount];
                        // image holds the index as text, the same number as _currnumber.
                        typeScheduleItemCollection.Add(new SprItemClass
                        {
                            _currnumber = iCount,
                            image = iCount.ToString(),
                            id = (String)jo2["id"],
                            name =  (String)jo2["name"]
                        });
                    }
                    // Weekday ids run from "1" to "7", while _currnumber runs from 0 to 6, so each
                    // id is its _currnumber plus one.
                    NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 0, id = "1", name = "понедельник" });
                    NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 1, id = "2", name = "вторник" });
                    NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 2, id = "3", name = "среда" });
                    NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 3, id = "4", name = "четверг" });
                    NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 4, id = "5", name = "пятница" });
                    NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 5, id = "6", name = "суббота" });
                    NdayWeekItemCollection.Add(new SprItemClass { _currnumber = 6, id = "7", name = "воскресенье" });
                    // Always 31 entries, whatever the month's length. id and name are the same day
                    // number as text: iCount 0 gives "1", and iCount 30 gives "31".
                    for (int iCount = 0; iCount < 31; iCount++)
                    {
                        NdayMonthItemCollection.Add(new SprItemClass
                        {
                            _currnumber = iCount,
                            id = (iCount + 1).ToString(),
                            name = (iCount + 1).ToString()
                        });
                    }

                } else
                    {
                    vClientError = (String)jsonObject["clienterror"];
                    }
                jsonObject = null; return;
                }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

 /// <summary>
 /// Posts a request to open a deposit, with source, return account, expiry, auto-extend, schedule
 /// and second-party fields all passed through as given. On OK, the server's idrequest is returned
 /// in vIdApprove and notsms in vNotSms, for a later DepositApprove call.
 /// </summary>
 public static void DepositCreate(
     String vdType,
     String vdName,
     String vdAmount,
     String vCurrency,
     String vdInterestDay,
     String vdInterestRate,
     String vTypeSource,
     String cid,
     String vNumberSource,
     String vdAccountReturn,
     String vdExpDate,
	//SCHEDULE
    String vElementschedule,
    String vNday,
    String vAmountadd,
    String vExecschedulenow,
    String vDatefinishschedule,
	//TARGET
String cid2,
String acc2,
String v2Currency,
String v2DeviceId,
        String vAutoExtend,
	    out String vIdApprove, out String vNotSms, out String vResult, out String vClientError, out String vInternalError)
        {
            // vNotSms starts as "0" here and in DepositReturn but as "" in DepositAdd. Callers
            // that compare it after a failure see different defaults depending on the method.
            vNotSms = "0";
            vResult = ""; vClientError = ""; vInternalError = "";vIdApprove = "";
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "openDepoRequest"));
            keyValues.Add(new KeyValuePair<string, string>("depotype", vdType));
            keyValues.Add(new KeyValuePair<string, string>("deponame", vdName));
            keyValues.Add(new KeyValuePair<string, string>("depoamount", vdAmount));
            keyValues.Add(new KeyValuePair<string, string>("currnbu", vCurrency));
            keyValues.Add(new KeyValuePair<string, string>("interestdays", vdInterestDay));
            keyValues.Add(new KeyValuePair<string, string>("interestrate", vdInterestRate));
            keyValues.Add(new KeyValuePair<string, string>("srctype", vTypeSource));
            // cid is sent as srcid unchanged, whatever the source type. DepositAdd and the reload
            // variants instead blank it for an "account" source.
            keyValues.Add(new KeyValuePair<string, string>("srcid", cid));
            keyValues.Add(new KeyValuePair<string, string>("srcnumber", vNumberSource));
            // vCurrency is sent twice, as both currnbu and srccurrency.
            keyValues.Add(new KeyValuePair<string, string>("srccurrency", vCurrency));
            keyValues.Add(new KeyValuePair<string, string>("dstnumber", vdAccountReturn));
            keyValues.Add(new KeyValuePair<string, string>("expdate", vdExpDate));
            keyValues.Add(new KeyValuePair<string, string>("autoextend", vAutoExtend));
            keyValues.Add(new KeyValuePair<string, string>("elementschedule", vElementschedule));
            keyValues.Add(new KeyValuePair<string, string>("nday", vNday));
            keyValues.Add(new KeyValuePair<string, string>("amountadd", vAmountadd));
            keyValues.Add(new KeyValuePair<string, string>("execthedulenow", vExecschedulenow));
            keyValues.Add(new KeyValuePair<string, string>("datefinishschedule", vDatefinishschedule));
            keyValues.Add(new KeyValuePair<string, string>("cardid2", cid2));
            keyValues.Add(new KeyValuePair<string, string>("account2", acc2));
            keyValues.Add(new KeyValuePair<string, string>("currency2", v2Currency));
            keyValues.Add(new KeyValuePair<string, string>("device2", v2DeviceId));
            // versionsms "1" is sent by the create, add and return requests. The two reload
            // variants below omit it.
            keyValues.Add(new KeyValuePair<string, string>("versionsms", "1"));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult == "OK")
                {
                    // Both values are read only on OK. A missing key leaves null rather than the
                    // starting default.
                    vIdApprove = (String)jsonObject["idrequest"];
                    vNotSms = (String)jsonObject["notsms"];
                } else
                    {
                    vClientError = (String)jsonObject["clienterror"];
                    }
                jsonObject = null; return;
                }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Posts a top-up request for existing deposit vdDepositId and returns the server's
        /// idrequest and notsms, like DepositCreate.
        /// </summary>
        public static void DepositAdd(
            String vdDepositId,
            String vdAmount,
            String vCurrency,
            String vTypeSource,
            String vIdSource,
            String vNumberSource,
            out String vIdApprove, out String vNotSms, out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = ""; vIdApprove = "";vNotSms = "";
            // For an "account" source, srcid is sent empty and only srcnumber carries the source.
            // For any other source type, vIdSource is sent as srcid.
            String vmID = vIdSource; if (vTypeSource == "account") { vmID = ""; }
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "addMoneyDepoRequest"));
            keyValues.Add(new KeyValuePair<string, string>("depoid", vdDepositId));
            keyValues.Add(new KeyValuePair<string, string>("depoamount", vdAmount));
            keyValues.Add(new KeyValuePair<string, string>("currnbu", vCurrency));
            keyValues.Add(new KeyValuePair<string, string>("srctype", vTypeSource));
            keyValues.Add(new KeyValuePair<string, string>("srcid", vmID));
            keyValues.Add(new KeyValuePair<string, string>("srcnumber", vNumberSource));
            keyValues.Add(new KeyValuePair<string, string>("srccurrency", vCurrency));
            keyValues.Add(new KeyValuePair<string, string>("versionsms", "1"));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult == "OK")
                {
                    vIdApprove = (String)jsonObject["idrequest"];
                    vNotSms = (String)jsonObject["notsms"];
                }
                else
                {
                    vClientError = (String)jsonObject["clienterror"];
                }
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Posts a request to close deposit vdDepositId. Only the id and versionsms are sent, and
        /// the same idrequest and notsms are read back on OK.
        /// </summary>
        public static void DepositReturn(
           String vdDepositId,
           out String vIdApprove, out String vNotSms, out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = ""; vIdApprove = "";
            vNotSms = "0";
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "cancelDepoRequest"));
            keyValues.Add(new KeyValuePair<string, string>("depoid", vdDepositId));
            keyValues.Add(new KeyValuePair<string, string>("versionsms", "1"));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult == "OK")
                {
                    vIdApprove = (String)jsonObject["idrequest"];
                    vNotSms = (String)jsonObject["notsms"];
                }
                else
                {
                    vClientError = (String)jsonObject["clienterror"];
                }
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Sends request id vIdApprove as reqid and ventApprove as otp. This request uses the key
        /// "cmd" where the loaders use "command". It returns only the result, with no data fields.
        /// </summary>
        public static void DepositApprove(String vIdApprove, String ventApprove, out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "approveDepo"));
            keyValues.Add(new KeyValuePair<string, string>("cmd", "depoapprove"));
            keyValues.Add(new KeyValuePair<string, string>("reqid", vIdApprove));
            keyValues.Add(new KeyValuePair<string, string>("otp", ventApprove));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                // On OK, vClientError stays empty; otherwise it takes the server's clienterror.
                if (vResult != "OK")   vClientError = (String)jsonObject["clienterror"];
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Re-posts openDepoRequest with the create fields, but with currnbu fixed to "-1" and no
        /// versionsms. It reads only result and clienterror, so no new idrequest or notsms comes
        /// back from this call.
        /// </summary>
        public static void DepositReloadSms(String vIdApprove,
            String vdName,
            String vdAmount,
            String vdInterestDay,
            String vdInterestRate,
            String vTypeSource,
            String vNumberSource,
            String vIdSource,
            String v2IdSource,
            String v2TypeSource,
            String v2NumberSource,
            String vCurrency,
            String vdAccountReturn,
            String vdExpDate,
            //SCHEDULE
            String vElementschedule,
            String vNday,
            String vAmountadd,
            String vExecschedulenow,
            String vDatefinishschedule,
            //TARGET
String v2Currency,
String v2DeviceId,
            String vAutoExtend,
            out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";
            String vmID = vIdSource;
            String vv2ID = v2IdSource; String v2Number = "";
            // An "account" source sends an empty srcid, the same rule as in DepositAdd.
            if (vTypeSource == "account") { vmID = ""; }
            // For the second party, an "account" type sends an empty cardid2 and the number in
            // account2. Any other type sends v2IdSource as cardid2 and an empty account2, so
            // v2NumberSource is then not sent at all.
            if (v2TypeSource == "account") { vv2ID = ""; v2Number = v2NumberSource; }
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "openDepoRequest"));
            keyValues.Add(new KeyValuePair<string, string>("depotype", vIdApprove));
            keyValues.Add(new KeyValuePair<string, string>("deponame", vdName));
            keyValues.Add(new KeyValuePair<string, string>("depoamount", vdAmount));
            keyValues.Add(new KeyValuePair<string, string>("currnbu", "-1"));
            keyValues.Add(new KeyValuePair<string, string>("interestdays", vdInterestDay));
            keyValues.Add(new KeyValuePair<string, string>("interestrate", vdInterestRate));
            keyValues.Add(new KeyValuePair<string, string>("srctype", vTypeSource));
            keyValues.Add(new KeyValuePair<string, string>("srcid", vmID));
            keyValues.Add(new KeyValuePair<string, string>("srcnumber", vNumberSource));
            keyValues.Add(new KeyValuePair<string, string>("srccurrency", vCurrency));
            keyValues.Add(new KeyValuePair<string, string>("dstnumber", vdAccountReturn));
            keyValues.Add(new KeyValuePair<string, string>("expdate", vdExpDate));
            keyValues.Add(new KeyValuePair<string, string>("autoextend", vAutoExtend));
            keyValues.Add(new KeyValuePair<string, string>("elementschedule", vElementschedule));
            keyValues.Add(new KeyValuePair<string, string>("nday", vNday));
            keyValues.Add(new KeyValuePair<string, string>("amountadd", vAmountadd));
            keyValues.Add(new KeyValuePair<string, string>("execthedulenow", vExecschedulenow));
            keyValues.Add(new KeyValuePair<string, string>("datefinishschedule", vDatefinishschedule));
            keyValues.Add(new KeyValuePair<string, string>("cardid2", vv2ID));
            keyValues.Add(new KeyValuePair<string, string>("account2", v2Number));
            keyValues.Add(new KeyValuePair<string, string>("currency2", v2Currency));
            keyValues.Add(new KeyValuePair<string, string>("device2", v2DeviceId));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult != "OK")   vClientError = (String)jsonObject["clienterror"];
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Re-posts addMoneyDepoRequest with currnbu fixed to "-1" and no versionsms. It reports
        /// only result and clienterror.
        /// </summary>
        public static void DepositAddReloadSms(String vIdApprove, String vdDepositId,
            String vTypeSource, String vIdSource, String vNumberSource,
            String vCurrency,
            out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";
            String vmID = vIdSource;
            // An "account" source sends an empty srcid, the same rule as in DepositAdd.
            if (vTypeSource == "account") { vmID = ""; }
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "addMoneyDepoRequest"));
            keyValues.Add(new KeyValuePair<string, string>("depoid", vdDepositId));
            keyValues.Add(new KeyValuePair<string, string>("depoamount", vIdApprove));
            keyValues.Add(new KeyValuePair<string, string>("currnbu", "-1"));
            keyValues.Add(new KeyValuePair<string, string>("srctype", vTypeSource));
            keyValues.Add(new KeyValuePair<string, string>("srcid", vmID));
            keyValues.Add(new KeyValuePair<string, string>("srcnumber", vNumberSource));
            keyValues.Add(new KeyValuePair<string, string>("srccurrency", vCurrency));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult != "OK")   vClientError = (String)jsonObject["clienterror"];
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Sends vAction as autoaction for deposit vIdDeposit. The value is passed through without
        /// checks, and only the result is reported.
        /// </summary>
        public static void DepositAutoExtend(String vIdDeposit, String vAction, out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "addDepoExtend"));
            keyValues.Add(new KeyValuePair<string, string>("cmd", "depoextend"));
            keyValues.Add(new KeyValuePair<string, string>("depoid", vIdDeposit));
            keyValues.Add(new KeyValuePair<string, string>("autoaction", vAction));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult != "OK")   vClientError = (String)jsonObject["clienterror"];
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Posts to the Client controller rather than ClientDeposit, with the field names depositid
        /// and depositname instead of the depoid used elsewhere. Only the result is reported.
        /// </summary>
        public static void DepositRename(String vIdDeposit, String vNameDeposit, out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "Client"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "renameDepositData"));
            keyValues.Add(new KeyValuePair<string, string>("cmd", "renamedepo"));
            keyValues.Add(new KeyValuePair<string, string>("depositid", vIdDeposit));
            keyValues.Add(new KeyValuePair<string, string>("depositname", vNameDeposit));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                if (vResult != "OK") vClientError = (String)jsonObject["clienterror"];
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Asks the server for the fee of a prospective deposit operation. Every parameter is
        /// passed through unchanged, including empty ones. vFee is the depofee text on OK, and
        /// stays empty on any failure.
        /// </summary>
        public static void DepositFeeLoad(String vType, String vTypeReq, String vAmount, String vSrcType, String vSrcId, String vExpDate, String vDepoId,
            out String vFee, out String vResult, out String vClientError, out String vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = ""; vFee = "";
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientDeposit"));
            keyValues.Add(new KeyValuePair<string, string>("appdata[method]", "feeDepoRequest"));
            keyValues.Add(new KeyValuePair<string, string>("command", "feedeporeq"));
            keyValues.Add(new KeyValuePair<string, string>("depotype", vType));
            keyValues.Add(new KeyValuePair<string, string>("requesttype", vTypeReq));
            keyValues.Add(new KeyValuePair<string, string>("depoamount", vAmount));
            keyValues.Add(new KeyValuePair<string, string>("srctype", vSrcType));
            keyValues.Add(new KeyValuePair<string, string>("srcid", vSrcId));
            keyValues.Add(new KeyValuePair<string, string>("expdate", vExpDate));
            keyValues.Add(new KeyValuePair<string, string>("depoid", vDepoId));
            FormUrlEncodedContent httpValues = new FormUrlEncodedContent(keyValues);
            string vaddr = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vR = new Receiver();
            string vRes = vR.SendAndReceiveDoc("POST", vaddr, "", httpValues);
            if (CommUtilsClass.VerifyJSON(vRes))
            {
                JObject jsonObject = JObject.Parse(vRes);
                vResult = (String)jsonObject["result"];
                // The fee is kept as the server's text, not parsed or divided by 100 like the
                // amounts in the loaders.
                if (vResult == "OK") { vFee = (String)jsonObject["depofee"]; }
                else vClientError = (String)jsonObject["clienterror"];
                jsonObject = null; return;
            }
            else vInternalError = LocalesClass.GetMessage("NoConnection");
        }
    }
}
