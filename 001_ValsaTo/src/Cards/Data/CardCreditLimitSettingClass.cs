/*
 * Holds one credit-limit rule for a card, with a marked flag for selection and localized display
 * strings built from its fields.
 */
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cards.Data
{
	public class CardCreditLimitSettingClass	
    {
        /// <summary>
        /// Set by Mark and Unmark, which CardCreditLimitSettingsClass calls from ResetAllMarked and
        /// SetMarked.
        /// </summary>
        public bool _ismarked { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string datefirst { get; set; }
        public string datelast { get; set; }
        public string cardid { get; set; }
        public int _currnum { get; set; } = -1;

        public string id_formattedstr
        {
            get
            {
                return
                    string.Format(LocalesClass.GetMessage("RuleNum") , id );
            }
        }
        public string name_formattedstr
        {
            get
            {
                // Fills the SmsInfoOnAt template with name, datefirst and datelast as its first,
                // second and third arguments.
                return
                    string.Format(LocalesClass.GetMessage("SmsInfoOnAt") , name , datefirst , datelast);
            }
        }

        public void Unmark()
        {
            this._ismarked = false;
        }
        public void Mark()
        {
            this._ismarked = true;
        }

	}
}
