/*
 * Describes one archived credit-limit request and derives its display texts and status colour from
 * the raw server strings.
 */
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ConstLib = DalroNo.PrgConstants;

namespace Cards.Data
{
    public class CardCreditLimitArchivedRequestClass
    {
        public string opdate { get; set; }
        public string optime { get; set; }
        public string rulename { get; set; }
        public string statcode { get; set; }
        public string stattext { get; set; }
        /// <summary>
        /// Holds the row's index in the server reply, and stays -1 until Parse assigns it.
        /// </summary>
        public int _currnum { get; set; } = -1;

        public string opdatetime_formattedstr
        {
            get
            {
                // Joins opdate with optime cut by Substr from position 0 for 5 characters, and
                // fills the localized RequestAt template with that single value.
                return
                    string.Format(LocalesClass.GetMessage("RequestAt") , opdate +" "+Cards.Utils.StrUtilsClass.Substr(optime,0,5) );
            }
        }
        public string rulename_formattedstr
        {
            get
            {
                return
                    rulename;
            }
        }
        public Color stattext_colorvalue
        {
            get
            {
                if (statcode == "101") // success statcode for accepted requests
                {
                    return Color.FromHex(ConstLib.GetMessageSelect("StatusOk_Text"));
                }
                if (statcode == "-650") // error statcode for rejected requests
                {
                    return Color.FromHex(ConstLib.GetMessageSelect("StatusError_Text"));
                }
                // Any other status, including a null statcode, gets the StatusExec_Text colour.
                return Color.FromHex(ConstLib.GetMessageSelect("StatusExec_Text"));
            }
        }

    }
}
