/*
 * Describes one request row for display. Its read-only properties build the date caption, choose a
 * status colour from configured hex values, and add the currency to the name of limit changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ValsaTo;
using DalroNo;
using Cards.Utils;

namespace Cards.Data
{
    // Класс описания заявок
    public class CardRequestClass
    {

        public int _currnum { get; set; } = -1;
        public string opId { get; set; }
        public string optype { get; set; }
        public string opname { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string curriso { get; set; }
        public string statcode { get; set; }
        public string stattext { get; set; }

        public string datetime_formattedstr
        {
            get
            {
                // Only the first five characters of time are kept, so 14:05:33 becomes 14:05. The
                // result is inserted into the localized RequestAt template after the date.
                return string.Format(LocalesClass.GetMessage("RequestAt"), date + " " + StrUtilsClass.Substr(time,0,5));
            }
        }

        public Color stattext_colorvalue
        {
            get
            {
                // "-300" is tested before the general minus check, because it also starts with "-"
                // and would otherwise get the executing colour.
                if (statcode == "-300")
                {
                    // Ждет подтверждения
                    return Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
                }
                // Any other code that starts with "-" gets the executing colour. Every remaining
                // code falls through to the completed colour.
                if (StrUtilsClass.Substr(statcode, 0, 1) == "-")
                {
                    // Выполняется
                    return Color.FromHex(PrgConstants.GetMessageSelect("StatusExec_Text"));
                }
                return Color.FromHex(PrgConstants.GetMessageSelect("StatusOk_Text"));

            }
        }

        public string opname_formattedstr
        {
            get
            {
                // Only operation type "0" gets the currency ISO code appended after a space.
                if (optype == "0")
                {
                    // Смена лимита, добавим валюту
                    return opname + " " + curriso;
                }
                return opname;

            }
        }

    }
}
