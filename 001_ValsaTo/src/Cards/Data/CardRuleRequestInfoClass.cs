/*
 * Holds one archived rule request row and derives its display text and status color.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net.Http;

using ValsaTo;
using DalroNo;
using Cards.Utils;

namespace Cards.Data
{
    public class CardRuleRequestInfoClass
    {
        public string opdate { get; set; }
        public string optime { get; set; }

        public string rulename { get; set; }
        public string datefirst { get; set; }
        public string datelast { get; set; }

        public string statcode { get; set; }
        public string stattext { get; set; }

        // ---
        public int _currnum { get; set; } = -1;
        /// <summary>
        /// Joins opdate and StrUtilsClass.Substr(optime, 0, 5) with a space and inserts the result
        /// into the localized RequestAt template.
        /// </summary>
        public string opdatetime_formattedstr { get { return String.Format(LocalesClass.GetMessage("RequestAt"), opdate + " " + StrUtilsClass.Substr(optime, 0, 5)); } }
        public Xamarin.Forms.Color stattext_colorvalue
        {
            get
            {
                //поле statcode - значение '1' - исполнено, остальные значения - в процессе исполнения
                if ( statcode == "1")
                {
                    return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusOk_Text"));
                }
                // A null statcode also falls through to the in-progress color.
                return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusExec_Text"));
            }
        }

    }

}
