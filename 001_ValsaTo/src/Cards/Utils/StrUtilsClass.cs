using System;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using DalroNo;

namespace Cards.Utils
{
    /// <summary>
    /// String helpers of the Cards part. The money conversions are the ones of
    /// DalroNo.CommUtilsClass and are passed through to it.
    /// </summary>
    public static class StrUtilsClass
    {
        // Character classes of the text "pragma" style (PaymentClass.ValidateNewValue). "Text"
        // allows Space, Num, Punkt, Extxt, AlfaL and AlfaC; the others must be named.
        public static readonly string CharsSpace = " ";
        public static readonly string CharsNum = "0123456789";
        public static readonly string CharsPunkt = ".,:;!?-";
        public static readonly string CharsExtxt = "/\\№#%&+=*_@";
        public static readonly string CharsQuot = "\"«»“”„";
        public static readonly string CharsParen = "()[]{}";
        public static readonly string CharsSpec = "<>|^~$";
        public static readonly string CharsAcct = "'`’ʼ";
        public static readonly string CharsAlfaL = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        public static readonly string CharsAlfaC = "АБВГҐДЕЁЄЖЗИІЇЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгґдеёєжзиіїйклмнопрстуфхцчшщъыьэюя";

        public static string StrToMoneyStr(string strNumber)
        {
            return CommUtilsClass.StrToMoneyStr(strNumber);
        }

        public static long StrToMoneyInt(string strNumber)
        {
            return CommUtilsClass.StrToMoneyInt(strNumber);
        }

        public static string MoneyIntStrToMoneyStr(string strMoneyInt)
        {
            return CommUtilsClass.MoneyIntStrToMoneyStr(strMoneyInt);
        }

        public static FormattedString StrToMoneyFmtStr(string strNumber, double fontSizeSmall)
        {
            return CommUtilsClass.StrToMoneyFmtStr(strNumber, fontSizeSmall);
        }

        /// <summary>
        /// Minor units to "1,234.56".
        /// </summary>
        public static string MoneyIntToMoneyStr(long moneyInt)
        {
            return CommUtilsClass.MoneyIntStrToMoneyStr(moneyInt.ToString());
        }

        /// <summary>
        /// A number written with a "." decimal point (a tariff such as "1.68"), whatever the
        /// culture. The dot is turned into the culture's separator before CommUtilsClass reads it.
        /// </summary>
        public static double StrDotToNumber(string strNumber)
        {
            return CommUtilsClass.StrToNumber(strNumber.Replace(".", CommUtilsClass.numdecsepr));
        }

        /// <summary>
        /// Substring that never throws: a start or length past the end gives a shorter or empty
        /// piece, and null gives "".
        /// </summary>
        public static string Substr(string s, int start, int len)
        {
            if (s == null || start < 0 || start >= s.Length || len <= 0)
            {
                return "";
            }
            if (start + len > s.Length)
            {
                len = s.Length - start;
            }
            return s.Substring(start, len);
        }

        /// <summary>
        /// A whole number, signed. Spaces and group separators are ignored; null, "" or text that
        /// is not a whole number gives 0.
        /// </summary>
        public static long StrToInt(string s)
        {
            if (s == null)
            {
                return 0;
            }
            string number = s.Replace(CommUtilsClass.numgrpsepr, "").Replace(",", "").Replace(" ", "").Replace("'", "").Replace("`", "");
            long res;
            if (!long.TryParse(number, out res))
            {
                res = 0;
            }
            return res;
        }

        /// <summary>
        /// (string)tok[key], or dflt when the key is missing or null.
        /// </summary>
        public static string JsonNvlStr(JToken tok, string key, string dflt)
        {
            JToken val = tok == null ? null : tok[key];
            if (val == null || val.Type == JTokenType.Null)
            {
                return dflt;
            }
            return (string)val;
        }

        /// <summary>
        /// True when every character is 0-9 (also for ""); false for null.
        /// </summary>
        public static bool StrIsDigitsOnly(string s)
        {
            if (s == null)
            {
                return false;
            }
            foreach (char c in s)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }

        public static string StrToDigitsOnly(string s)
        {
            if (s == null)
            {
                return "";
            }
            return Regex.Replace(s, "[^0-9]", "");
        }

        /// <summary>
        /// A meter reading or count as shown: digits grouped like money, without decimals, e.g.
        /// "1,234" or "-15". Reading it again gives the same text.
        /// </summary>
        public static string StrToCountStr(string s)
        {
            return String.Format("{0:###,###,###,###,##0}", StrToInt(s));
        }

        /// <summary>
        /// A shown count back to a plain whole number string: "1,234" gives "1234"; empty gives
        /// "0".
        /// </summary>
        public static string StrToCountIntStr(string s)
        {
            return StrToInt(s).ToString();
        }

        /// <summary>
        /// Plain text from HTML: line breaks, paragraph and row ends become new lines, other tags
        /// are dropped and entities such as &amp;nbsp; are decoded. Null gives "".
        /// </summary>
        public static string ClearHtmlTags(string s)
        {
            if (s == null)
            {
                return "";
            }
            string res = Regex.Replace(s, @"<\s*br\s*/?\s*>|<\s*/\s*(p|tr|div)\s*>", "\n", RegexOptions.IgnoreCase);
            res = Regex.Replace(res, "<[^>]*>", "");
            return WebUtility.HtmlDecode(res);
        }

        public static string ReplaceIgnoreCase(string s, string oldValue, string newValue)
        {
            if (s == null || string.IsNullOrEmpty(oldValue))
            {
                return s;
            }
            return Regex.Replace(s, Regex.Escape(oldValue), (newValue ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
        }
    }
}
