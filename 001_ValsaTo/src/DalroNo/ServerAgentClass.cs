/*
 * Loads client data for a mobile app and exposes shared settings. Static classes hold server
 * endpoints, default settings and session values. The loader methods build a form-encoded POST or
 * a plain GET, send it through Receiver.SendAndReceiveDoc, and check the reply with
 * CommUtilsClass.VerifyJSON. They then parse it with Newtonsoft JObject and refill an
 * ObservableCollection supplied by the caller. Most loaders report through out strings: the
 * server's "clienterror" text, or a localized no-connection message when the reply is not valid
 * JSON. Session calls append ConfigClass.ticket to ServerAddress, so ticket must be set before
 * they run.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Xamarin.Forms;
using DalroNo;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace DalroNo
{
    //______________________________________________________
    public static class ConfigClass
    {
        /// <summary>
        /// Static, app-wide settings. The address properties below are built from BaseServerAddress
        /// by their initializers, which run once, in textual order, when the class is first used.
        /// Assigning BaseServerAddress later does not change any derived address, so each of those
        /// must be reassigned as well.
        /// </summary>
        public static string BaseServerAddress { get; set; }     = "https://ib.examplebank.example";

        /// <summary>
        /// Callers append "id=" and the ticket directly after the trailing slash of this value to
        /// form session request URLs.
        /// </summary>
        public static string ServerAddress { get; set; }         = BaseServerAddress + "/ib2/";
        public static string ServerImageAddress { get; set; }    = BaseServerAddress +"/ib2/image/";
        public static string CurrencyAddress { get; set; }       = BaseServerAddress +"/currency/data.json";
        public static string CurrencyOnlineAddress { get; set; } = BaseServerAddress +"/currency/dataonline.json";
        public static string DivisionAddress { get; set; }       = BaseServerAddress +"/currency/datadivision.json";
        public static string BannerAddress { get; set; }         = BaseServerAddress +"/currency/databanner.json";
        public static string CallBackAddress { get; set; }       = BaseServerAddress +"/currency/datacallback.json";
        public static string BankomatAddress { get; set; }       = BaseServerAddress +"/currency/databankomat.json";
        public static string TypePaymentAddress { get; set; }    = BaseServerAddress +"/currency/datapayment.json";
        public static string BankomatPageAddress { get; set; }   = BaseServerAddress +"/currency/bankomats.html";
        public static string DivisionPageAddress { get; set; }   = BaseServerAddress +"/currency/divisions.html";
        public static string PolicyPageAddress { get; set; }     = BaseServerAddress +"/currency/PrivacyPolicyRB24_LANG.html";
        public static string PublicPageAddress { get; set; }     = "https://www.examplebank.example/ua/publichnye-dogovory-dlya-chastnyh-lic/";
        public static string DeviceDataAddress { get; set; }     = BaseServerAddress +"/currency/datadevname.json";
        public static string CardBinImageAddress { get; set; }   = BaseServerAddress +"/currency/datacardbin.json";
        public static string CardBinImagePathAddress { get; set; } = BaseServerAddress + "/currency/images/";

        //______дефолтные параметры
        public static string MfoBank { get; set; } = "306500";
        public static string CallCenterPhoneNumber { get; set; } = "0 800 000 000";
        public static string PlayMarketUrl { get; set; } = "https://play.google.com/store/apps/details?id=com.raldavo.rb24";
        public static string AppStoreUrl { get; set; } = "https://itunes.apple.com/ua/app/rb24/id1270253548";
        public static string CurrencyNac { get; set; } = "980";

        /// <summary>
        /// Session values with no default, so they are null until assigned. ticket is appended to
        /// ServerAddress by the session requests below, and fio, inn and smsCode are sent with
        /// every document upload in ImageDocumentSave.
        /// </summary>
        public static string ticket { get; set; }
        public static string clientid { get; set; }
        public static string lastname { get; set; }
        public static string surname { get; set; }
        public static string firstname { get; set; }
        public static string fio { get; set; }
        public static string inn { get; set; }
        public static string phone { get; set; }
        public static string autolimit { get; set; }
        public static string debtamount { get; set; }
        public static string ismanydevices { get; set; }
        public static string timeValue { get; set; }
        public static string smsCode { get; set; }
        public static string dateIdent { get; set; }

        public static string locale { get; set; } = "RU";
        public static int maxSizeChangeImage = 600;
        public static int waitAfterPush = 1200;
        public static int waitAfterPushLong = 5000;
        public static int waitAfterPushWeb = 5000;
        public static string demologin { get; set; } = "demorb24";
        public static string demopassword { get; set; } = "<DEMO_PASSWORD>";
    };

    //______________________________________________________
    public static class LastPaymentSource
    {
        /// <summary>
        /// Static holder for the fields of a single payment source, shared by the whole app.
        /// _currnumber starts at -1 and every string starts as "" rather than null, so readers can
        /// test for an empty value before anything has been stored.
        /// </summary>
        public static int _currnumber { get; set; } = -1;
        public static string typesource { get; set; } = "";
        public static string idsource { get; set; } = "";
        public static string numbersource { get; set; } = "";
        public static string currency { get; set; } = "";
        public static string currencyiso { get; set; } = "";
        public static string deviceid { get; set; } = "";
        public static string rest { get; set; } = "";
        public static string namesource { get; set; } = "";
        public static string namesourcefull { get; set; } = "";
        public static string image { get; set; } = "";
    }
    //________________________________________________

    class CreditClientClass
    {
        //============================================
        public static void CreditLoad(ObservableCollection<CreditItemClass> creditItemCollection,  bool vIsArchive,
                                          out string vResult, out string vClientError, out string vInternalError, out Int32 vCountOper)

        {
            // Loads the client's current or archived credits into creditItemCollection. The
            // outputs are reset and the collection is emptied before the request, so every failure
            // path leaves an empty collection. vIsArchive chooses the server method, the command
            // and the name of the JSON array read from the reply.
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            creditItemCollection.Clear();

            // The appdata[controller] and appdata[method] pairs name the server handler; command
            // and reload are sent alongside them in the same form body.
            var clOperParam1 = new List<KeyValuePair<string, string>>();
            clOperParam1.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientCredit"));

            // The same flag later chooses between the "creds" and "credsarchive" arrays in the
            // reply, so both places must change together.
            if (vIsArchive == false)
            {
                clOperParam1.Add(new KeyValuePair<string, string>("appdata[method]", "getClientDataCredit"));
                clOperParam1.Add(new KeyValuePair<string, string>("command", "creds"));
            }
            else
            {
                clOperParam1.Add(new KeyValuePair<string, string>("appdata[method]", "getClientDataCreditArchive"));
                clOperParam1.Add(new KeyValuePair<string, string>("command", "credsarchive"));
            }

            clOperParam1.Add(new KeyValuePair<string, string>("reload", "1"));

            // FormUrlEncodedContent percent-encodes each key and value, so the bracketed key names
            // reach the server intact.
            var clParam = new System.Net.Http.FormUrlEncodedContent(clOperParam1);

            // The ticket travels in the URL, not the form. A null ticket still concatenates,
            // leaving "id=" with nothing after it.
            string cuServerAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            var receiver = new Receiver();

            string clResult = receiver.SendAndReceiveDoc("POST", cuServerAddress, "", clParam);

            // Besides passing VerifyJSON, the reply's first "{" must sit within its first three
            // characters, which tolerates only a very short prefix before the object.
            if (CommUtilsClass.VerifyJSON(clResult) & clResult.IndexOf("{") < 3)
            {
                JObject OperInfo = JObject.Parse(clResult);

                vResult = (string)OperInfo["result"];
                // On any result other than "OK", vClientError takes the reply's "clienterror"
                // text, which is null if the reply lacks that field.
                if (vResult == "OK")
                {
                    Int32 cou = 0;
                    JArray OpersJ = null;
                    // A missing or non-array field makes the cast or the Count throw. The catch
                    // turns that into zero rows, so vResult can be "OK" while vCountOper is 0 and
                    // the collection stays empty.
                    try {
                        if (vIsArchive == false)
                        { OpersJ = (JArray)OperInfo["creds"]; }
                        else
                        { OpersJ = (JArray)OperInfo["credsarchive"]; }
                        
                        cou = OpersJ.Count;
                    } catch {
                        OpersJ = null;
                        cou = 0;
                    }
                    creditItemCollection.Clear();
                    // vCountOper always equals the number of rows added below.
                    vCountOper = cou;

                    for (int i = 0; i < cou; i++)
                    {
                        JToken OpersJs = OpersJ[i];
                        // The amount arrives as a whole number of hundredths. For example,
                        // "123456" becomes 1234.56 and is shown as 1,234.56 using the current
                        // culture's separators. The Int64 cast truncates whatever StrToNumber
                        // returns before the division. Localized prefixes are glued to the
                        // server's expiry date, number and date fields.
                        creditItemCollection.Add(new CreditItemClass()
                        {
                            _currnumber = i,
                            id = (string)OpersJs["id"],
                            expdate = LocalesClass.GetMessage("DepositAgreementTo") + " " + (string)OpersJs["expdate"],
                            name = LocalesClass.GetMessage("CreditDefaultName"),
                            curriso = (string)OpersJs["curriso"],
                            docnum = LocalesClass.GetMessage("DepositAgreementNumber") + " " + (string)OpersJs["docnum"],
                            docdate = LocalesClass.GetMessage("DepositAgreementFrom") + " " + (string)OpersJs["docdate"],
                            intrstrate = (string)OpersJs["intrstrate"],
                            info = (string)OpersJs["intrstrate"] + " % " + LocalesClass.GetMessage("DepositInterestType") + " " + (string)OpersJs["info"],
                            amount = string.Format("{0:###,###,###,###,##0.00}", (((Int64)CommUtilsClass.StrToNumber((string)OpersJs["amount"])) / 100.0)),
                            infoall = " ",
                            isArchive = !vIsArchive
                        });
                    }
                }
                else { vClientError = (string)OperInfo["clienterror"]; }

                OperInfo = null;
            }
            else { vInternalError = LocalesClass.GetMessage("NoConnection"); }
        }
        //============================================
        public static void CreditStatementLoad(ObservableCollection<CreditItemClass> creditItemCollection,
                                                string vSelectedId, string vSelectedCurriso,
                                                out string vResult, out string vClientError, out string vInternalError, out Int32 vCountOper)

        {
            // Loads the operations of one credit, selected by vSelectedId, into the collection.
            // vSelectedCurriso is only copied onto each row and is not sent to the server. Unlike
            // CreditLoad, the reply here needs to pass VerifyJSON alone.
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            creditItemCollection.Clear();

            var clOperParam1 = new List<KeyValuePair<string, string>>();
            clOperParam1.Add(new KeyValuePair<string, string>("appdata[controller]", "ClientCredit"));
            clOperParam1.Add(new KeyValuePair<string, string>("appdata[method]", "getCredStatement"));
            clOperParam1.Add(new KeyValuePair<string, string>("command", "stmtcred"));
            clOperParam1.Add(new KeyValuePair<string, string>("id", vSelectedId));
            
            var clParam = new System.Net.Http.FormUrlEncodedContent(clOperParam1);

            string cuServerAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            var receiver = new Receiver();

            string clResult = receiver.SendAndReceiveDoc("POST", cuServerAddress, "", clParam);

            if (CommUtilsClass.VerifyJSON(clResult))
            {
                JObject OperInfo = JObject.Parse(clResult);

                vResult = (string)OperInfo["result"];
                if (vResult == "OK")
                {
                    Int32 cou = 0;
                    JArray OpersJ = null;
                    try {
                        OpersJ = (JArray)OperInfo["opers"];
                        cou = OpersJ.Count;
                    } catch {
                        OpersJ = null;
                        cou = 0;
                    }

                    // vCountOper is the length of "opers" as read, or 0 when the array is missing.
                    vCountOper = cou;

                    // Each element is expected to hold "op", "cred" and "pay" objects. These
                    // lookups sit outside the try, so a row lacking one of them throws to the
                    // caller.
                    for (int i = 0; i < cou; i++)
                    {
                        JToken OpersJs = OpersJ[i];
                        JToken OperJ = OpersJs["op"];
                        JToken CredJ = OpersJs["cred"];
                        JToken InterestJ = CredJ["interest"];
                        JToken PayJ = OpersJs["pay"];
                        
                        Color colorOnsreen;
                        if (((string)PayJ["amount"]).Substring(0, 1) != "-") {
                            colorOnsreen = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"));
                        } else {
                            colorOnsreen = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"));
                        }

                        creditItemCollection.Add(new CreditItemClass()
                        {
                            _currnumber = i,
                            expdate = (string)OperJ["date"],
                            curriso = vSelectedCurriso,
                            info = (string)CredJ["info"],
                            amount = string.Format("{0:###,###,###,###,##0.00}", (((Int64)CommUtilsClass.StrToNumber((string)PayJ["amount"])) / 100.0)),
                            amountstr = (string)PayJ["amount"],
                            isoncolor = colorOnsreen
                        });
                    }
                }
                else { vClientError = (string)OperInfo["clienterror"]; }

                OperInfo = null;
            }
            else { vInternalError = LocalesClass.GetMessage("NoConnection"); }
        }
    }
    //________________________________________________

    class CurrencyClass
    {
        //============================================
        public static void CurrencyOnlineStart(ObservableCollection<CurrencyItemClass> currencyItemCollection)
        {
            // Fetches the online rates with a plain GET and no ticket, then refills the
            // collection. There are no out parameters; instead, the outcome is handed to
            // ValsaTo.App.RootPg at the end, so that page must exist before the call.
            string vResult = "";
            string vClientError = "";
            string vInternalError = "";
            
            string cuServerAddress = ConfigClass.CurrencyOnlineAddress;
            var receiver = new Receiver();

            string clResult = receiver.SendAndReceiveDoc("GET", cuServerAddress, "", null);

            if (CommUtilsClass.VerifyJSON(clResult))
            {
                JObject OperInfo = JObject.Parse(clResult);

                vResult = (string)OperInfo["result"];
                if (vResult == "OK")
                {
                    Int32 cou = 0;
                    JArray RatesJ = null;
                    try {
                        RatesJ = (JArray)OperInfo["rates"];
                        cou = RatesJ.Count;
                    } catch {
                        cou = 0;
                        RatesJ = null;
                    }
                    // The collection is cleared only on an "OK" reply, so a failed refresh leaves
                    // the previously loaded rates in place.
                    currencyItemCollection.Clear();
                    for (int i = 0; i < cou; i++)
                    {
                        JToken RatesJs = RatesJ[i];
                        string vNbu = "";
                        string vBuy = "";
                        string vCell = "";
                        string currIso = (string)RatesJs["iso"];
                        // An empty or null nbu falls back to the ISO code text. Otherwise it is an
                        // integer in hundredths, so "2750" becomes " 27.50" with a leading space.
                        // Text that Int32.Parse rejects leaves vNbu empty.
                        try { vNbu = (string)RatesJs["nbu"];
                            if ((vNbu == "") | (vNbu == null)) { vNbu = (string)RatesJs["iso"]; }
                            else { vNbu = string.Format(" {0:0.00}", ((double)(Int32.Parse((string)RatesJs["nbu"])) / 100.0));}
                        }
                        catch { vNbu = "";  }
                        try { 
                            // Codes containing "/" after their first character are quoted in
                            // thousandths: buy "1085" gives " 1.085". Other codes use hundredths:
                            // "2790" gives " 27.90". Both rates share one try, so if buy parses
                            // but cell does not, vBuy keeps its value and vCell stays empty.
                            if (currIso.IndexOf("/") > 0)
                            {
                                vBuy = string.Format(" {0:0.000}", ((double)(Int32.Parse((string)RatesJs["buy"])) / 1000.0));
                                vCell = string.Format(" {0:0.000}", ((double)(Int32.Parse((string)RatesJs["cell"])) / 1000.0));
                            }
                            else
                            {
                                vBuy = string.Format(" {0:0.00}", ((double)(Int32.Parse((string)RatesJs["buy"])) / 100.0));
                                vCell = string.Format(" {0:0.00}", ((double)(Int32.Parse((string)RatesJs["cell"])) / 100.0));
                            }
                        }
                        catch
                        { }

                        // The code shown on screen is replaced by a single character: one fixed
                        // character each for USD and EUR, and one shared character for every other
                        // code. The original text is kept in currisostr.
                        if (currIso == "USD") { currIso = "\uF155"; }
                        else { if (currIso == "EUR") { currIso = "\uF153"; } else { currIso = "\uF0EC"; } }

                        // image holds the row index as text. currtext joins the buy and sell
                        // strings, each already space-prefixed, so it reads like "  27.50/ 27.90".
                        currencyItemCollection.Add(new CurrencyItemClass()
                        {
                            image = i.ToString(),
                            datecurr = (string)RatesJs["date"],
                            currisostr = (string)RatesJs["iso"],
                            curriso = currIso,
                            currnbu = vNbu,
                            currbuy = vBuy,
                            currcell = vCell,
                            currtext = " " + vBuy + "/" + vCell,
                            curricon = currIso
                        });
                    }
                }
                else { vClientError = (string)OperInfo["clienterror"]; }

                OperInfo = null;
            }
            else { vInternalError = LocalesClass.GetMessage("NoConnection"); }

            // SetWaitPageError is called only on failure and receives both error texts joined
            // together. Each failure branch fills only one of them: clienterror for a refused JSON
            // reply, the no-connection text otherwise.
            ValsaTo.App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
            {
                ValsaTo.App.RootPg.SetWaitPageError(vClientError + vInternalError);
            }
            ValsaTo.App.RootPg.SetResultOperation(vResult, vClientError, vInternalError);
        }

        //============================================
        public static void imagePackageLoad(ObservableCollection<ImagePhotoItemClass> imagePackageCollection, string vClientInfoId,
                                out string vResult, out string vClientError, out string vInternalError)

        {
            // Loads the list of document images for the client to capture. A non-empty
            // vClientInfoId switches the method to "getImageInfoDocument" and posts without the
            // ticket in the URL. An empty id uses "getImageDocument" with the ticket. infoclientid
            // is sent in both cases, even when it is empty.
            vResult = "";
            vClientError = "";
            vInternalError = "";

            string cuCommand = "getImageDocument";
            if (vClientInfoId != "") { cuCommand = "getImageInfoDocument"; }

            var clOperParam1 = new System.Net.Http.FormUrlEncodedContent(new[] {
                        new KeyValuePair<string, string>("appdata[controller]", "ClientImage"),
                        new KeyValuePair<string, string>("appdata[method]", cuCommand),
                        new KeyValuePair<string, string>("infoclientid", vClientInfoId)
                    });

            string cuServerAddress = "";
            if (vClientInfoId != "") { cuServerAddress = ConfigClass.ServerAddress; }
            else {  cuServerAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket; }
            var receiver = new Receiver();

            string clResult = receiver.SendAndReceiveDoc("POST", cuServerAddress, "", clOperParam1);

            if (CommUtilsClass.VerifyJSON(clResult))
            {
                JObject OperInfo = JObject.Parse(clResult);

                vResult = (string)OperInfo["result"];
                if (vResult == "OK")
                {
                    Int32 cou = 0;
                    JArray OperJ = null;
                    try{
                        OperJ = (JArray)OperInfo["img"];
                        cou = OperJ.Count;
                    } catch {
                        cou = 0;
                        OperJ = null;
                    }
                    imagePackageCollection.Clear();

                    for (int i = 0; i < cou; i++)
                    {
                        JToken OperJs = OperJ[i];

                        string cuFormContext_base64 = (string)OperJs["formcontent"];
                        // formcontent is base64 of Windows-1251 text. GetEncoding("Windows-1251")
                        // on .NET Core-style runtimes needs the code-pages provider registered, or
                        // it throws. A null formcontent is skipped, like an empty one.
                        if (!string.IsNullOrEmpty(cuFormContext_base64))
                        {
                            byte[] data = System.Convert.FromBase64String(cuFormContext_base64);
                            cuFormContext_base64 = System.Text.Encoding.GetEncoding("Windows-1251").GetString(data);
                        }

                        // context starts empty. ImageDocumentSave later combines context and
                        // typedoc to decide which of these rows to upload.
                        imagePackageCollection.Add(new ImagePhotoItemClass()
                        {
                            _currnumber = i,
                            imageid = (string)OperJs["imageid"],
                            nameheader = (string)OperJs["nameheader"],
                            instruction = (string)OperJs["instruction"],
                            typedoc = (string)OperJs["imagetype"],
                            nametemplate = (string)OperJs["formtemplate"],
                            formcontext = cuFormContext_base64,
                            context = ""
                        });
                    }

                    // An "OK" reply with no rows is turned into an error with a localized message,
                    // so callers handle an empty package the same way as a server refusal.
                    if (imagePackageCollection.Count <= 0)
                    {
                        vResult = "ERROR";
                        vClientError = LocalesClass.GetMessage("PhotoImageNoData");
                        vInternalError = "";
                    }
                }
                else { vClientError = (string)OperInfo["clienterror"]; }

                OperInfo = null;
            }
            else { vInternalError = LocalesClass.GetMessage("NoConnection"); }
        }

        //============================================
        public static void BannerLoad(ObservableCollection<BannerItemClass> bannerItemCollection, out string vResult, out string vClientError, out string vInternalError)
        {
            // Fetches banner entries with a plain GET and no ticket. vResult is never assigned
            // here and stays "" even on success; the reply's result is checked directly instead.
            vResult = "";
            vClientError = "";
            vInternalError = "";
            
            string cuServerAddress = ConfigClass.BannerAddress;
            var receiver = new Receiver();

            string clResult = receiver.SendAndReceiveDoc("GET", cuServerAddress, "", null);

            if (CommUtilsClass.VerifyJSON(clResult))
            {
                JObject OperInfo = JObject.Parse(clResult);

                if ((string)OperInfo["result"] == "OK")
                {
                    Int32 cou = 0;
                    JArray BannerJ = null;
                    try {
                        BannerJ = (JArray)OperInfo["banner"];
                        cou = BannerJ.Count;
                    } catch {
                        cou = 0;
                        BannerJ = null;
                    }
                    bannerItemCollection.Clear();
                    for (int i = 0; i < cou; i++)
                    {
                        JToken BannerJs = BannerJ[i];
                        string currImgurl = (string)BannerJs["imgurl"];
                        bannerItemCollection.Add(new BannerItemClass()
                        {
                            _currnumber = i,
                            imgurl = currImgurl,
                            href = (string)BannerJs["href"],
                            image = null
                        });
                    }

                    // A second pass builds each image only after all rows exist. The Uri
                    // constructor requires imgurl to be an absolute URI and throws on null or
                    // relative text.
                    for (int i = 0; i < bannerItemCollection.Count; i++)
                    {
                        System.Uri likUri = new Uri(bannerItemCollection[i].imgurl);
                        bannerItemCollection[i].image = ImageSource.FromUri(likUri);
                    }
                }
                else { vClientError = (string)OperInfo["clienterror"]; }

                OperInfo = null;
            }
            else { vInternalError = LocalesClass.GetMessage("NoConnection"); }
        }

        //============================================
        public static void CallBackLoad(ObservableCollection<BannerItemClass> bannerItemCollection, out string vResult, out string vClientError, out string vInternalError)
        {
            // Uses the same GET pattern for the callback list. It reuses BannerItemClass but fills
            // type and comment instead of an image, and like BannerLoad it leaves vResult as "".
            vResult = "";
            vClientError = "";
            vInternalError = "";
            
            string cuServerAddress = ConfigClass.CallBackAddress;
            var receiver = new Receiver();

            string clResult = receiver.SendAndReceiveDoc("GET", cuServerAddress, "", null);

            if (CommUtilsClass.VerifyJSON(clResult))
            {
                JObject OperInfo = JObject.Parse(clResult);

                if ((string)OperInfo["result"] == "OK")
                {
                    Int32 cou = 0;
                    JArray BannerJ = null;
                    try {
                        BannerJ = (JArray)OperInfo["callback"];
                        cou = BannerJ.Count;
                    } catch {
                        cou = 0;
                        BannerJ = null;
                    }
                    bannerItemCollection.Clear();
                    for (int i = 0; i < cou; i++)
                    {
                        JToken BannerJs = BannerJ[i];
                        string currImgurl = (string)BannerJs["imgurl"];
                        bannerItemCollection.Add(new BannerItemClass()
                        {
                            _currnumber = i,
                            imgurl = currImgurl,
                            href = (string)BannerJs["href"],
                            type = (string)BannerJs["type"],
                            comment = (string)BannerJs["comment"]
                        });
                    }
                }
                else { vClientError = (string)OperInfo["clienterror"]; }

                OperInfo = null;
            }
            else { vInternalError = LocalesClass.GetMessage("NoConnection"); }
        }

        //============================================
        public static void ImageDocumentSave(ObservableCollection<ImagePhotoItemClass> imagePhotoItemCollection, string vInfoClientId,
                                            out string vResult, out string vClientError, out string vInternalError)

        {
            // Uploads captured documents. The file body does not come from the item itself but
            // from an app property keyed by the item's index plus a suffix that depends on
            // typedoc. Those properties must therefore be stored under the same positions the
            // items have in the collection. If no item qualifies, no request is made and all three
            // outputs stay empty.
            vResult = "";
            vClientError = "";
            vInternalError = "";

            string cuCommand = "addImageDocument";
            if (vInfoClientId != "") { cuCommand = "addImageInfoDocument"; }

            // Each qualifying item is sent as its own POST. The outputs are reset per item, and
            // sending stops at the first item that does not return "OK", so its failure is
            // what the caller receives.
            for (int i = 0; i < imagePhotoItemCollection.Count; i++)
            {
                // An item qualifies when its context is non-empty or its typedoc is anything other
                // than "0". A typedoc "0" item with no context is skipped.
                if ((imagePhotoItemCollection[i].context != "" && imagePhotoItemCollection[i].context != null) || (imagePhotoItemCollection[i].typedoc != "0"))
                {
                    vResult = "";
                    vClientError = "";
                    vInternalError = "";

                    IList<System.Collections.Generic.KeyValuePair<string, string>> clOperParam1 = new List<KeyValuePair<string, string>>(
                                new[] {
                                    new KeyValuePair<string, string>("appdata[controller]", "ClientImage"),
                                    new KeyValuePair<string, string>("appdata[method]", cuCommand),
                                    new KeyValuePair<string, string>("infoclientid", vInfoClientId),
                                    new KeyValuePair<string, string>("clientfio",  ConfigClass.fio),
                                    new KeyValuePair<string, string>("clientinn", ConfigClass.inn),
                                    new KeyValuePair<string, string>("clientsmscode", ConfigClass.smsCode),
                                    new KeyValuePair<string, string>("imageid", imagePhotoItemCollection[i].imageid),
                                    new KeyValuePair<string, string>("typedoc", imagePhotoItemCollection[i].typedoc),
                                    new KeyValuePair<string, string>("nametemplate", imagePhotoItemCollection[i].nametemplate)
                                }
                    );
                    // typedoc "0" sends the file under imagecontext[...] keys; every other typedoc
                    // uses formcontext[...], read from a different app property.
                    string cuFile = "";
                    if (imagePhotoItemCollection[i].typedoc == "0")
                    {
                        // Slot [0] is always sent empty and the data starts at index 1, so the
                        // server receives the file as the ordered keys [1], [2] and so on.
                        clOperParam1.Add(new KeyValuePair<string, string>("imagecontext[" + "0" + "]", ""));
                        cuFile = CommUtilsClass.GetAppProperty(i.ToString() + "_raldavoimagefilecontext");
                    }
                    else
                    {
                        clOperParam1.Add(new KeyValuePair<string, string>("formcontext[" + "0" + "]", ""));
                        cuFile = CommUtilsClass.GetAppProperty(i.ToString() + "_raldavoformfilecontext");
                    }
                    if (cuFile.Length > 0)
                    {
                        // The text is split into pieces of 50000 characters. For a
                        // 120000-character file, piece 1 covers 0–49999 and piece 2 covers
                        // 50000–99999. The remainder then drops the block to 20000, piece 3 covers
                        // 100000–119999, and the loop ends at 120000. A file shorter than one
                        // block goes as a single piece.
                        Int32 cuBlockRead = 50000;
                        int cuReadStartIndex = 0;
                        int k = 1;
                        if (cuFile.Length < cuBlockRead) { cuBlockRead = cuFile.Length; }
                        while (cuReadStartIndex < cuFile.Length)
                        {
                            if (imagePhotoItemCollection[i].typedoc == "0") { clOperParam1.Add(new KeyValuePair<string, string>("imagecontext[" + k.ToString() + "]", cuFile.Substring(cuReadStartIndex, cuBlockRead))); }
                            else { clOperParam1.Add(new KeyValuePair<string, string>("formcontext[" + k.ToString() + "]", cuFile.Substring(cuReadStartIndex, cuBlockRead))); }

                            cuReadStartIndex = cuReadStartIndex + cuBlockRead;
                            // Shrinking the block once no more than one block remains keeps
                            // Substring inside the string. After the last piece the block becomes
                            // 0, which is harmless because the loop condition has already failed.
                            if (cuFile.Length - cuReadStartIndex <= cuBlockRead)
                            {
                                cuBlockRead = cuFile.Length - cuReadStartIndex;
                            }
                            k++;
                        }
                    }
                    var clParam = new System.Net.Http.FormUrlEncodedContent(clOperParam1);
                    clOperParam1 = null;

                    string cuServerAddress = "";
                    // Same URL rule as imagePackageLoad: the ticket is appended only when no
                    // vInfoClientId is given.
                    if (vInfoClientId != "") { cuServerAddress = ConfigClass.ServerAddress; }
                    else { cuServerAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket; };
                    var receiver = new Receiver();

                    string clResult = receiver.SendAndReceiveDoc("POST", cuServerAddress, "", clParam);

                    if (CommUtilsClass.VerifyJSON(clResult))
                    {
                        JObject OperInfo = JObject.Parse(clResult);

                        vResult = (string)OperInfo["result"];
                        if (vResult != "OK")
                        {
                            vClientError = (string)OperInfo["clienterror"];
                        }
                        OperInfo = null;
                    }
                    else { vInternalError = LocalesClass.GetMessage("NoConnection"); }
                    if (vResult != "OK") { break; }
                }
            }
        }
        //============================================
        public static void CardBinSprLoad(ObservableCollection<SprCardBinClass> SprBin)

        {
            // Loads the card-bin list with a plain GET and refills SprBin. Each row's images come
            // from embedded resources. The method also sets the root page's DevVersionApp from a
            // platform-specific row, so the order of the list carries meaning.
            string cuServerAddress = ConfigClass.CardBinImageAddress;
            var receiver = new Receiver();

            string clResult = receiver.SendAndReceiveDoc("GET", cuServerAddress, "", null);

            if (CommUtilsClass.VerifyJSON(clResult))
            {
                JObject OperInfo = JObject.Parse(clResult);

                if ((string)OperInfo["result"] == "OK")
                {
                    Int32 cou = 0;
                    JArray RatesJ = null;
                    try {
                        RatesJ = (JArray)OperInfo["cardbins"];
                        cou = RatesJ.Count;
                    } catch {
                        cou = 0;
                        RatesJ = null;
                    }
                    // As in the other GET loaders, SprBin is cleared only after an "OK" reply.
                    SprBin.Clear();

                    for (int i = 0; i < cou; i++)
                    {
                        JToken RatesJs = RatesJ[i];
                        SprBin.Add(new SprCardBinClass()
                        {
                            _currnumber = i,
                            id = (string)RatesJs["id"],
                            name = (string)RatesJs["name"],
                            namereturn = (string)RatesJs["namereturn"],
                            nameleft = (string)RatesJs["nameleft"],
                            nameright = (string)RatesJs["nameright"],
                            version = (string)RatesJs["version"]
                        });

                        // On Android, row 0 supplies DevVersionApp; on iOS, row 1 does. On other
                        // platforms, or with a shorter list, DevVersionApp is left unchanged.
                        if ((i == 0) & (Device.RuntimePlatform == Device.Android))
                        {
                            ValsaTo.App.RootPg.DevVersionApp = (string)RatesJs["version"];
                        }
                        if ((i == 1) & (Device.RuntimePlatform == Device.iOS))
                        {
                            ValsaTo.App.RootPg.DevVersionApp = (string)RatesJs["version"];
                        }

                        try
                        {
                            // Resource names are "ValsaTo.img." plus the row's name and
                            // namereturn. If either call throws, both images fall back to the
                            // standard card pair, even if the first one had already been set.
                            SprBin[i].imagelic = ImageSource.FromResource(
                                "ValsaTo.img." + SprBin[i].name
                                );
                            SprBin[i].imagereturn = ImageSource.FromResource(
                                "ValsaTo.img." + SprBin[i].namereturn
                                );
                        }
                        catch { 
                            SprBin[i].imagelic = ImageSource.FromResource("ValsaTo.img.btnCardStandart.png");
                            SprBin[i].imagereturn = ImageSource.FromResource("ValsaTo.img.btnCardStandartRet.png");
                        }
						}
                }
                else { 
                    string vClientError = (string)OperInfo["clienterror"]; };

                OperInfo = null;
            }
            else { 
                string vInternalError = LocalesClass.GetMessage("NoConnection"); }
        }
    }
}
