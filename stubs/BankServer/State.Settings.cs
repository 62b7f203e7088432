// Stands in for the bank's back-office records behind the app's settings page and document photos:
// a password change waiting for its SMS code, the clients' feedback notes, the document package
// the bank asks for (photos and forms), the documents it has received, and the prospects who
// confirmed their phone to send documents (registration by documents).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    public partial class BankState
    {
        /// <summary>The documents the bank asks for (ClientImage/getImageDocument), the same for every client.</summary>
        public List<ImageTemplate> ImagePackage = new List<ImageTemplate>();
        /// <summary>Registration-by-documents requests (ClientImage/addInfoClientDocRequest).</summary>
        public List<DocRequest> DocRequests = new List<DocRequest>();
        /// <summary>Feedback notes (Client/addInfoClientNotify).</summary>
        public List<Notify> Notifies = new List<Notify>();
    }

    public partial class Client
    {
        /// <summary>The new password of Client/changeClientPass until approveClientPass confirms it.</summary>
        public string newpassword = "";
        /// <summary>Documents received from the client, one per imageid (the latest).</summary>
        public List<ImageDoc> images = new List<ImageDoc>();
    }

    /// <summary>One item of the package: imagetype "0" a photo to take, "1" a form (form = {form, title, fields[]}).</summary>
    public partial class ImageTemplate
    {
        public string imageid, nameheader, instruction, imagetype = "0", formtemplate = "";
        public JObject form;
    }

    /// <summary>A received photo (content = base64 JPEG) or form (content = its "data name=value" lines).</summary>
    public partial class ImageDoc
    {
        public string imageid, typedoc, nametemplate, content, date, time, clientfio, clientinn, clientsmscode;
    }

    /// <summary>A prospect's phone confirmation; infoclientid is set once the SMS code is approved.</summary>
    public partial class DocRequest
    {
        public string id, phone, infoclientid = "";
        public List<ImageDoc> images = new List<ImageDoc>();
    }

    public partial class Notify
    {
        public string idclient, respect, usermail, phone, username, content, date, time;
    }
}
