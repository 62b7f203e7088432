// Stand-in for the Plugin.PayCards card-scanner package (not served): the phone's camera reading a
// bank card. The host hands in the card number that the camera would have read (ReadCardNumber);
// with none given the scan is cancelled (null), as when the user closes the scanner.
using System;
using System.Threading.Tasks;

namespace Plugin.PayCards
{
    public class PayCard
    {
        public string CardNumber { get; set; }
    }

    public class PayCardsScanner
    {
        public Func<Task<string>> ReadCardNumber { get; set; }

        public async Task<PayCard> ScanAsync()
        {
            string number = ReadCardNumber == null ? null : await ReadCardNumber();
            return number == null ? null : new PayCard { CardNumber = number };
        }
    }

    public static class CrossPayCards
    {
        public static PayCardsScanner Current { get; } = new PayCardsScanner();
    }
}
