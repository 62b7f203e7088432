/*
 * Checks the static helpers directly: phone masking, the password rule and reading a payment QR
 * text. The QR parser reads App.RootPg.QRResult, so the text is set there before each call.
 */
using DalroNo;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>Rules of the first commit's code that the jobs rest on.</summary>
    public class RulesTests
    {
        [Theory]
        [InlineData("0501234567", "050 123 45 67")]
        [InlineData("+38 (050) 123-45-67-89", "380 501 23 45")]
        [InlineData("abc", "")]
        public void PhoneMaskKeepsTenDigitsInGroups(string typed, string masked)
        {
            // Keeps the first ten digits. "+38 (050) 123-45-67-89" gives 3805012345, grouped
            // 3-3-2-2; no digits gives an empty string.
            Assert.Equal(masked, CommUtilsClass.ToPhone(typed));
        }

        [Theory]
        [InlineData("Passw0rd1", true)]
        [InlineData("Пароль1", false)]
        [InlineData("passЇ", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void PasswordRuleRejectsCyrillicAndEmpty(string password, bool accepted)
        {
            Assert.Equal(accepted, CommUtilsClass.IsPasswordCorrect(password));
        }

        [Fact]
        public void InvoiceQrIsReadByRowPosition()
        {
            using (var run = new AppRun())
            {
                string[] rows = { "BCD", "002", "1", "UCT", "", "", "ТОВ Отримувач", "UA213065000000026001234567890", "UAH1250.50", "12345678", "", "", "Оплата ", "за рахунком ", "№ 15" };
                // The parser takes rows by position: name 6, IBAN 7, amount 8 without its "UAH"
                // prefix, tax id 9, and rows 12-14 joined as the purpose.
                App.RootPg.QRResult = string.Join("\r\n", rows);
                Assert.True(CommUtilsClass.ParseParamQRCode(out string name, out string iban, out string inn, out string amount, out string dest, out string type));
                Assert.Equal(("ТОВ Отримувач", "UA213065000000026001234567890", "12345678", "1250.50", "Оплата за рахунком № 15"), (name, iban, inn, amount, dest));
                Assert.Equal("2", type);  // the account is in this bank (MFO 306500 at characters 4-9)

                rows[7] = "UA210000000000026001234567890";
                // Plain "\n" separators are read the same as "\r\n".
                App.RootPg.QRResult = string.Join("\n", rows);
                Assert.True(CommUtilsClass.ParseParamQRCode(out name, out iban, out inn, out amount, out dest, out type));
                Assert.Equal("3", type);  // another bank

                rows[7] = "";
                App.RootPg.QRResult = string.Join("\n", rows);
                // An empty IBAN row makes the parse fail.
                Assert.False(CommUtilsClass.ParseParamQRCode(out name, out iban, out inn, out amount, out dest, out type));
            }
        }
    }
}
