/*
 * Plain row for one card blocking reason: server id, display text and its position in the reply.
 */
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cards.Data
{
    public class CardBlockingReasonClass
    {
        public string id { get; set; }
        public string text { get; set; }
        public int _currnum { get; set; } = -1;

    }
}
