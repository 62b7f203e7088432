using System.Collections.Generic;
using Cards.Utils;

namespace Cards.Payments
{
    /// <summary>
    /// One input field of a server-driven payment form, as PaymentClass.ParseFields fills it.
    /// </summary>
    public class PaymentFieldClass
    {
        public int _currnum = -1;
        public string tag = "";
        public string type = "";
        public string prompt = "";
        public string prompt_readystr = "";
        public string prompt_clearstr = "";
        public bool ispayment = false;
        public bool istransact = false;
        // style is the "type key=value ..." line, style_type and style_pragma two of its values.
        public string style = "";
        public string style_type = "";
        public string style_pragma = "";
        // The style values by key, with spaces stored as "&nbsp;".
        public Dictionary<string, string> style_dict = new Dictionary<string, string>();
        public string value = "";
        public string validationValue = "";
        public string validationError = "";

        /// <summary>
        /// The style value of key with its spaces back, or "" when the style has no such key.
        /// </summary>
        public string GetStyleParam_String(string key)
        {
            string res;
            if (!style_dict.TryGetValue(key, out res) || res == null)
            {
                return "";
            }
            return res.Replace("&nbsp;", " ");
        }

        /// <summary>
        /// The style value of key as a whole number; 0 when missing or not a number.
        /// </summary>
        public long GetStyleParam_Long(string key)
        {
            return StrUtilsClass.StrToInt(GetStyleParam_String(key));
        }
    }
}
