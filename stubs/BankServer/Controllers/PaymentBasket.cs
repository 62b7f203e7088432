// Stands in for the bank server's PaymentBasket controller: the basket count (also the app's
// "is my stored ticket still alive" check).
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class PaymentBasketController
    {
        [Handler("PaymentBasket", "getBasketCount")]
        static JObject GetBasketCount(Request r) => J.Ok(new { count = r.Client.basket.Count });
    }
}
