using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cards.Utils;
using DalroNo;
using ValsaTo;

namespace Cards.Data
{
    /// <summary>
    /// Item model for one payment operation. The raw string fields are filled from outside, and the
    /// read-only properties below derive display text, colours and receipt or ticket links from
    /// them.
    /// </summary>
    public class OperationItemClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public int _currnum { get; set; } = -1;

        public string id { get; set; }
        public string candel { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string sid { get; set; }
        public string srcnumber { get; set; }
        public string srcname { get; set; }
        public string srctype { get; set; }
        public string dstinfo { get; set; }
        public string dstextinfo { get; set; }
        public string currency { get; set; }
        public string amount { get; set; }
        public string fee { get; set; }
        public string statcode { get; set; }
        public string stattext { get; set; }

        public string datetime_formattedstr { get => (date + " " + time); }
        public FormattedString amount_FS { get => StrUtilsClass.StrToMoneyFmtStr(amount, PrgConstants.GetRealHeightSize("36")); }
        public FormattedString fee_FS { get => StrUtilsClass.StrToMoneyFmtStr(fee, PrgConstants.GetRealHeightSize("32")); }

        public string dstshort_formattedstr {
            get {
                // Keeps only the text before the first "||". For example, "Shop||details" gives
                // "Shop"; with no "||", the whole dstinfo is returned.
                int ind = this.dstinfo.IndexOf(@"||");
                if (ind >= 0) { return (this.dstinfo.Substring(0, ind)); }
                return (this.dstinfo);
            }
        }

        public string rcvr_formattedstr {
            get {
                string rcvr = "";
                // Collects every receiver segment that follows the marker, one per line. Each
                // segment ends at its next "|". A segment already contained in the result is
                // skipped. The result is "" when the marker is absent.
                int ind = this.dstinfo.IndexOf(@"|Отримувач: ");
                if (ind >= 0)
                {
                    // The substring starts exactly at the marker, so the split's first element is
                    // always "" and the empty check below discards it. Example: "Pay|M: A|x|M: B"
                    // becomes the substring "M: A|x|M: B", which splits into ["", "A|x", "B"],
                    // giving "A" and then "B", and so the result "A\nB".
                    rcvr = this.dstinfo.Substring(ind);
                    string[] arrstr = rcvr.Split(new string[] { @"|Отримувач: " }, StringSplitOptions.None);
                    rcvr = "";
                    string buf;
                    foreach (string str in arrstr) {
                        if (str != "") {
                            buf = str;
                            ind = buf.IndexOf(@"|");
                            if (ind >= 0) {
                                buf = buf.Remove(ind);
                            }
                            // This is a substring test, not an exact match, so a segment that
                            // appears inside an earlier one is also treated as a duplicate.
                            if (rcvr.IndexOf(buf) < 0) {
                                if (rcvr != "") { rcvr += "\n"; }
                                rcvr += buf;
                            }
                        }
                    }
                }
                return (rcvr);
            }
        }

        public ImageSource statusimage
        {
            get
            {
                return null;
            }
        }
        public Color statuscolor
        {
            get
            {
                // Sorts status codes into four colour keys looked up through GetMessageSelect.
                // -100, -101, 201, -300 and 0 map to the wait colour. -200, -201, -70, -50, -550,
                // -555, -30, 210, 213, 214 and 215 map to the error colour. 230, 100 and 101 map
                // to the ok colour. Any other code, including a null statcode, falls to the exec
                // colour.
                switch (this.statcode)
                {
                    case "-100":
                    case "-101":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text")));
                    case "-200":
                    case "-201":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text")));
                    case "201":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text")));
                    case "-70":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text")));
                    case "-50":
                    case "-550":
                    case "-555":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text")));
                    case "-30":
                    case "210":
                    case "213":
                    case "214":
                    case "215":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text")));
                    case "-300":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text")));
                    case "0":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text")));
                    case "230":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusOk_Text")));
                    case "100":
                    case "101":
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusOk_Text")));
                    default:
                        return (Color.FromHex(PrgConstants.GetMessageSelect("StatusExec_Text")));
                }
            }
        }

        public string payinfo_formattedstr
        {
            get
            {
                // Builds the multi-line detail text: date and time, then amount, then fee, then
                // the destination info, then the source card, then the status text, with blank
                // lines between groups.
                string fs_res = LocalesClass.GetMessage("DateTime") + ": " + datetime_formattedstr + "\n";
                // The amount is shown with the item's own currency field. The fee below is always
                // labelled with the localized "UAH" message instead.
                fs_res += LocalesClass.GetMessage("Amount") + ": " + StrUtilsClass.MoneyIntStrToMoneyStr(amount) + " " + currency + "\n";
                fs_res += LocalesClass.GetMessage("Fee") + ": " + StrUtilsClass.MoneyIntStrToMoneyStr(fee) + " " + LocalesClass.GetMessage("UAH") + "\n";
                fs_res += "\n";
                // Each "|" in dstinfo becomes a line break, so a "||" separator produces an empty
                // line. Trim removes the leading and trailing breaks this can create.
                fs_res += this.dstinfo.Replace("|", "\n").Trim() + "\n";
                fs_res += "\n";
                fs_res += String.Format(LocalesClass.GetMessage("PayedFrom"), (this.srcnumber + " (" + this.srcname + ")")) + "\n";
                fs_res += "\n";
                fs_res += this.stattext;
                return (fs_res);
            }
        }

        public string payhead_formattedstr
        {
            get
            {
                // One-line summary: amount and currency, the short destination, and the date and
                // time in brackets, separated by two spaces.
                string fs_res = StrUtilsClass.MoneyIntStrToMoneyStr(amount) + " " + currency + "  ";
                fs_res += this.dstshort_formattedstr + "  ";
                fs_res += "[" + this.datetime_formattedstr + "]";
                return (fs_res);
            }
        }

        public ImageSource payinfo_imagesource
        {
            get
            {
                ImageSource imagesrc = null;
                // Every read of this property asks the server to prepare the receipt again. It is
                // then served from the server's printjpg/ path as an image.
                string filename = RequestPrepareReceiptPdf();
                if (filename != "")
                {
                    try
                    {
                        // Any exception while building the Uri is caught, leaving the image source
                        // null.
                        imagesrc = ImageSource.FromUri(new System.Uri(DalroNo.ConfigClass.ServerAddress + "printjpg/" + filename));
                    } catch (Exception ex)
                    {
                        imagesrc = null;
                    }
                }
                return (imagesrc);
            }
        }

        public System.Uri payinfo_pdfUri
        {
            get
            {
                System.Uri uri = null;
                // This makes a separate server request from payinfo_imagesource, and returns the
                // printable file under the print/ path.
                string filename = RequestPrepareReceiptPdf();
                if (filename != "")
                {
                    try
                    {
                        uri = new System.Uri(DalroNo.ConfigClass.ServerAddress + "print/" + filename);
                    }
                    catch (Exception ex)
                    {
                        uri = null;
                    }
                }
                return (uri);
            }
        }

        /// <summary>
        /// Sends a print request for this single operation id and returns the file name the server
        /// reports. It returns "" when the id is empty, when the response carries an error message,
        /// or when reading "name" throws.
        /// </summary>
        private string RequestPrepareReceiptPdf()
        {
            if (this.id == "")
            {
                return ("");
            }
            // The request is form-encoded and names the PaymentBasket controller's
            // printBasketPayment method. The count of 1 matches the single id[] entry.
            FormUrlEncodedContent content = new FormUrlEncodedContent(new[] {
                        new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
                        new KeyValuePair<string, string>("appdata[method]", "printBasketPayment"),
                        new KeyValuePair<string, string>("cmd", "print"),
                        new KeyValuePair<string, string>("count", "1"),
                        new KeyValuePair<string, string>("id[]", this.id),
                    });
            Receiver receiver = new Receiver();
            string response = receiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;
            // The response is parsed as a JSON object with no guard, so a response that is not a
            // JSON object throws out of the property getter.
            JObject jo = JObject.Parse(response);
            string buf = ReceiverResponse.ErrorMessage(jo);
            if (buf != "")
            {
                // The server's error text is shown on the root wait page before returning "".
                // Callers then treat this the same as "no file".
                App.RootPg.SetWaitPageError(buf);
                return "";
            }
            string filename = "";
            try
            {
                filename = (string)jo["name"];
            }
            catch (Exception ex)
            {
                filename = "";
            }
            return (filename);
        }


        public System.Uri ticket_pdfUri
        {
            get
            {
                System.Uri uri = null;
                // Requests an electronic ticket file for this operation, and links it under the
                // same print/ path as the receipt.
                string filename = RequestPrepareTicketPdf();
                if (filename != "")
                {
                    try
                    {
                        uri = new System.Uri(DalroNo.ConfigClass.ServerAddress + "print/" + filename);
                    }
                    catch (Exception ex)
                    {
                        uri = null;
                    }
                }
                return (uri);
            }
        }

        /// <summary>
        /// Follows the same flow as RequestPrepareReceiptPdf, but calls the printTicket method with
        /// the elticketpdf command. It sends the operation id as a plain "id" field rather than the
        /// id[] array used for receipts, and has no count.
        /// </summary>
        private string RequestPrepareTicketPdf()
        {
            if (this.id == "")
            {
                return ("");
            }

            FormUrlEncodedContent content = new FormUrlEncodedContent(new[] {
                        new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
                        new KeyValuePair<string, string>("appdata[method]", "printTicket"),
                        new KeyValuePair<string, string>("cmd", "elticketpdf"),
                        new KeyValuePair<string, string>("id", this.id),
                    });
            Receiver receiver = new Receiver();
            string response = receiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            JObject jo = JObject.Parse(response);
            string buf = ReceiverResponse.ErrorMessage(jo);
            if (buf != "")
            {
                // The error message is surfaced the same way as for receipts, and an empty file
                // name is returned so ticket_pdfUri stays null.
                App.RootPg.SetWaitPageError(buf);
                return "";
            }

            string filename = "";
            try
            {
                filename = (string)jo["name"];
            }
            catch (Exception ex)
            {
                filename = "";
            }
            return (filename);
        }
    }
}
