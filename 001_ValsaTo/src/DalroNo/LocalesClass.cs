/*
 * Looks up UI text in the UA or RU message table chosen by ConfigClass.locale, with variants that
 * change the casing of the text found.
 */
using Xamarin.Forms.Xaml;

namespace DalroNo
{
    internal static class LocalesClass
    {
        public static string GetMessage(string msgKey)
        {
            // Only the exact value "UA" selects the UA table; any other locale, including null,
            // falls back to RU.
            if(ConfigClass.locale == "UA")
                return LocaleMessages_UA.GetMessage(msgKey);
            return LocaleMessages_RU.GetMessage(msgKey);
        }

        /// <summary>
        /// Upper-cases the first character and lower-cases the rest, e.g. "nO coNNection" becomes
        /// "No connection"; a one-character message comes back upper-cased, and an empty message
        /// makes Substring(0, 1) throw.
        /// </summary>
        public static string GetMessageUpperStart(string msgKey)
        {
            if (ConfigClass.locale == "UA")
                return LocaleMessages_UA.GetMessage(msgKey).Substring(0, 1).ToUpper() + LocaleMessages_UA.GetMessage(msgKey).Substring(1, LocaleMessages_UA.GetMessage(msgKey).Length - 1).ToLower();
            return LocaleMessages_RU.GetMessage(msgKey).Substring(0, 1).ToUpper() + LocaleMessages_RU.GetMessage(msgKey).Substring(1, LocaleMessages_RU.GetMessage(msgKey).Length - 1).ToLower();
        }

        public static string GetMessageUpper(string msgKey)
        {
            if (ConfigClass.locale == "UA")
                return LocaleMessages_UA.GetMessage(msgKey).ToUpper();
            return LocaleMessages_RU.GetMessage(msgKey).ToUpper();
        }

        public static string GetMessageLower(string msgKey)
        {
            if (ConfigClass.locale == "UA")
                return LocaleMessages_UA.GetMessage(msgKey).ToLower();
            return LocaleMessages_RU.GetMessage(msgKey).ToLower();
        }
    }
}
