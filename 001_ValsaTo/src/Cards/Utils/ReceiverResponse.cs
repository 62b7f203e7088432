using Newtonsoft.Json.Linq;
using DalroNo;

namespace Cards.Utils
{
    /// <summary>
    /// What the Cards loaders share about a server request: the session address and the reading
    /// of a reply, the same way the DalroNo loaders do them inline.
    /// </summary>
    public static class ReceiverResponse
    {
        /// <summary>
        /// The session address, built on each read so that a new ticket is used at once.
        /// </summary>
        public static string serverUrl
        {
            get { return ConfigClass.ServerAddress + "id=" + ConfigClass.ticket; }
        }

        /// <summary>
        /// "" when the reply's result is "OK". Otherwise the server's clienterror text; a reply
        /// with no such text gives the unknown-error message, and no reply (null) the
        /// no-connection message, as the DalroNo loaders show when no JSON came back.
        /// </summary>
        public static string ErrorMessage(JObject response)
        {
            if (response == null)
            {
                return DalroNo.LocalesClass.GetMessage("NoConnection");
            }
            if ((string)response["result"] == "OK")
            {
                return "";
            }
            string clientError = (string)response["clienterror"];
            if (string.IsNullOrEmpty(clientError))
            {
                return Cards.LocalesClass.GetMessage("UnknownError");
            }
            return clientError;
        }

        /// <summary>
        /// The help text named infoName in the current locale. It is a static plain-text document
        /// beside the other static files of ConfigClass:
        /// BaseServerAddress + "/currency/info/" + infoName + "_" + locale + ".txt", for example
        /// "/currency/info/dovidkagvfo_UA.txt". A failed request gives its error text instead.
        /// </summary>
        public static string GetInfoText(string infoName)
        {
            string address = ConfigClass.BaseServerAddress + "/currency/info/" + infoName + "_" + ConfigClass.locale + ".txt";
            Receiver receiver = new Receiver();
            string text = receiver.SendAndReceiveDoc("GET", address, "", null);
            // The Receiver answers every failure with a JSON object whose result is "ERROR".
            if (CommUtilsClass.VerifyJSON(text))
            {
                JObject reply = JObject.Parse(text);
                if ((string)reply["result"] == "ERROR")
                {
                    return ErrorMessage(reply);
                }
            }
            return text;
        }
    }
}
