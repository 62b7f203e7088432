/*
 * Static helpers for a Xamarin.Forms app that clean up and format typed money, card, phone and
 * numeric text, lay out a page's navigation bars by orientation, pick card images and glyphs, and
 * read or write values in application properties and SecureStorage. The money helpers build on one
 * another: StrToNumber parses culture-dependent text, StrToMoneyInt scales it to an integer count
 * of hundredths, and StrToMoneyStr or MoneyIntStrToMoneyStr turn such integers back into
 * two-decimal text that StrToMoneyFmtStr splits into spans. The Sk methods mirror each
 * SecureStorage key in a field of App.RootPg, so pages read the in-memory copy, for example
 * through SkGetParamByName, after a load or save has run. The permission helpers also record their
 * outcome in both places, and the QR helpers split scanned text into lines that ParseParamQRCode
 * reads by position.
 */
using ValsaTo;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;

namespace DalroNo
{
    public static class CommUtilsClass
    {
        /// <summary>
        /// Both separators come from the current culture and are read once, when the class is first
        /// used, so later culture changes are not seen. Convert.ToChar needs a one-character
        /// string, so a culture with a longer separator makes the type initializer throw.
        /// </summary>
        public static string numdecsepr = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).ToString();
        public static string numgrpsepr = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator).ToString();
        /// <summary>
        /// Returns the input unchanged; no formatting is applied.
        /// </summary>
        public static string ToMoney(String AmountStr)
        {
            return AmountStr;
        }

        /// <summary>
        /// Treats every digit in the input as part of an integer count of hundredths. All
        /// separators, spaces and quote marks are removed, so "1 234,50" becomes 123450 and formats
        /// as 1,234.50, with separators following the current culture. Input without decimals is
        /// still divided by 100, so "12" gives 0.12.
        /// </summary>
        public static string StrToMoneyStr(String strNumber)
        {
            double dMoneyData = 0; string number = strNumber;
            number = number.Replace(numgrpsepr, "").Replace(",", "").Replace(".", "").Replace(" ", "").Replace("'", "").Replace("`", "");
            // A non-numeric value or one outside the long range makes the amount 0, which formats
            // as 0.00.
            try { dMoneyData = long.Parse(number); } catch { dMoneyData = 0; }
            // The pattern always yields at least one integer digit and exactly two decimals, and
            // StrToMoneyFmtStr depends on that.
            number = String.Format("{0:###,###,###,###,##0.00}", dMoneyData / 100);
            return number;
        }

        /// <summary>
        /// Converts text to an integer amount of hundredths: the value from StrToNumber is
        /// multiplied by 100 and the fraction is dropped, so 12.345 gives 1234 and 12.5 gives 1250.
        /// Any conversion failure yields 0.
        /// </summary>
        public static long StrToMoneyInt(String strNumber)
        {
            long dMoneyData = 0;
            try { dMoneyData = Convert.ToInt64(Math.Truncate(Convert.ToDecimal(StrToNumber(strNumber) * 100))); }
            catch { dMoneyData = 0; }
            return dMoneyData;
        }

        public static double StrToNumber(String strNumber)
        {
            double num = 0;
            string number = strNumber;

            // The culture's group separator, spaces and quote marks are stripped first.
            number = number.Replace(numgrpsepr, "").Replace(" ", "").Replace("'", "").Replace("`", "");
            // More than one comma can only be grouping, so all commas are removed: "1,234,567"
            // becomes "1234567".
            if ((number.Length - number.Replace(",", "").Length) > 1) number = number.Replace(",", "");
            // In a comma-decimal culture every dot is removed, and in a dot-decimal culture every
            // comma, so at most one kind of mark remains. Example with decimal ",": "1 234,56"
            // becomes "1234,56" and parses to 1234.56.
            if (numdecsepr == ",") number = number.Replace(".", "");
            if (numdecsepr == ".") number = number.Replace(",", "");
            number = number.Replace(",", numdecsepr).Replace(".", numdecsepr);
            try { num = Convert.ToDouble(number); } catch { num = 0; }

            return num;
        }

        /// <summary>
        /// Gives the same integer as StrToMoneyInt as plain digits; "12,5" in a comma culture gives
        /// "1250".
        /// </summary>
        public static string StrToMoneyIntStr(String strNumber)
        {
            return Convert.ToString(StrToMoneyInt(strNumber));
        }

        /// <summary>
        /// Reverses StrToMoneyIntStr: "123450" becomes 1,234.50, using the current culture's
        /// separators. Input that is not an integer gives 0.00.
        /// </summary>
        public static string MoneyIntStrToMoneyStr(String strMoneyInt)
        {
            double dMoneyData = 0;
            try { dMoneyData = long.Parse(strMoneyInt); } catch { dMoneyData = 0; }
            return String.Format("{0:###,###,###,###,##0.00}", dMoneyData / 100);
        }

        /// <summary>
        /// Keeps only the single characters that int.Parse accepts as digits and stops after 16 of
        /// them. It inserts a space after the 4th, 8th and 12th digit, so "4111-1111-1111-1111"
        /// becomes "4111 1111 1111 1111". Trim drops the trailing space left when the input has
        /// exactly 4, 8 or 12 digits.
        /// </summary>
        public static string ToCard(String AmountStr)
        {
            String res = AmountStr; String sResult = ""; int iLen = 0;

            for (int i = 0; i < res.Length; i++)
            {
                try
                {
                    // The parse serves only as a digit test; when it throws, the empty catch skips
                    // the character.
                    int.Parse(res.Substring(i, 1));
                    iLen = iLen + 1;
                    if (iLen > 16) break;
                    sResult = sResult + res.Substring(i, 1);
                    if (iLen == 4 | iLen == 8 | iLen == 12) sResult = sResult + " ";
                }
                catch { }
            }

            return sResult.Trim();
        }

        /// <summary>
        /// Uses the same digit filter as ToCard but keeps at most 10 digits, grouped 3-3-2-2, so
        /// "(050) 123-45-67" becomes "050 123 45 67".
        /// </summary>
        public static string ToPhone(String PhoneStr)
        {
            string res = PhoneStr; string sResult = ""; int iLen = 0;

            for (int i = 0; i < res.Length; i++)
            {
                try
                {
                    int.Parse(res.Substring(i, 1));
                    iLen++;
                    if (iLen > 10) break;
                    sResult = sResult + res.Substring(i, 1);
                    if (iLen == 3 | iLen == 6 | iLen == 8) sResult = sResult + " ";
                }
                catch { }
            }
            return sResult.Trim();
        }

        /// <summary>
        /// Keeps up to maxLenght digits and drops everything else: "12a34" with a limit of 3 gives
        /// "123", and a limit of 0 gives an empty string.
        /// </summary>
        public static string ToNumericField(String AmountStr, int maxLenght)
        {
            String res = AmountStr; String sResult = ""; int iLen = 0;

            for (int i = 0; i < res.Length; i++)
            {
                try { int.Parse(res.Substring(i, 1)); } catch { continue; }
                iLen++;
                if (iLen > maxLenght) break;
                sResult += res.Substring(i, 1);
            }
            return sResult.Trim();
        }

        /// <summary>
        /// Cuts text to at most maxLenght characters. A null input throws inside the try and comes
        /// back as null. A negative limit makes Substring throw, which is also swallowed, so the
        /// text comes back whole.
        /// </summary>
        public static string ToTextField(String AmountStr, int maxLenght)
        {
            String res = AmountStr;
            try
            {
                if (res.Length > maxLenght)
                {
                    res = res.Substring(0, maxLenght);
                }
            }
            catch { }
            return res;
        }

        /// <summary>
        /// Switches the page between a portrait layout with a bottom button bar and a landscape
        /// layout with a left bar, based on the page's current size. It reads CurrPage.Width and
        /// Height, so it gives meaningful results only after the page has been laid out, for
        /// example from a size-changed handler.
        /// </summary>
        public static void NavRecalc(Page CurrPage,
                                     StackLayout MainBar,
                                     StackLayout LeftBar,
                                     StackLayout ButtonBar)
        {
            int PageWidth = (int)CurrPage.Width;
            int PageHeight = (int)CurrPage.Height;
            int sizebtn = 0;
            if (ButtonBar.Children.Count > 0)
            {
                // Splits the width left after the main bar's margins and two spacings per button
                // evenly among the buttons. Example: width 400, margins 10 and 10, 4 buttons and
                // spacing 5 give (400 - 20 - 40) / 4 = 85. The count check above prevents a
                // division by zero.
                sizebtn = (int)((PageWidth - MainBar.Margin.Left - MainBar.Margin.Right - (ButtonBar.Children.Count * ButtonBar.Spacing * 2)) / ButtonBar.Children.Count);
            }
            // Width below height counts as portrait; a square page takes the landscape branch.
            if (PageWidth < PageHeight)
            {//vertical
                LeftBar.IsVisible = false;
                ButtonBar.HeightRequest = ConfigConstants.ButtonBarHeight;
                ButtonBar.IsVisible = true;
                MainBar.Orientation = StackOrientation.Vertical;
                // The cap applies only in portrait; in landscape the computed button width is not
                // used.
                if (sizebtn > ConfigConstants.MaxButtonBarWidth) { sizebtn = (int)ConfigConstants.MaxButtonBarWidth; }
                for (int i = 0; i < (ButtonBar.Children.Count); i++)
                {
                    ButtonBar.Children[i].WidthRequest = sizebtn;
                }
            }
            else
            {//horizontal
                MainBar.Orientation = StackOrientation.Horizontal;
                LeftBar.WidthRequest = ConfigConstants.LeftBarWidth;
                ButtonBar.IsVisible = false;
                LeftBar.IsVisible = true;
                for (int i = 0; i < (LeftBar.Children.Count); i++)
                {
                    // Each left-bar child is narrowed by two spacings so it fits inside the fixed
                    // bar width.
                    LeftBar.Children[i].WidthRequest = ConfigConstants.LeftBarWidth - LeftBar.Spacing * 2;
                }
            }
        }

        /// <summary>
        /// Chooses an embedded image resource for a card number by its leading digits. numbercard
        /// must start with at least four digits, otherwise Substring or int.Parse throws. For a
        /// first digit of 3, 4, 5, 6 or 9, every branch, including the fallback for unmatched
        /// prefixes, assigns GetCardImageByTheme's result; any other first digit gets the account
        /// image.
        /// </summary>
        public static string GetCardImageSource(string numbercard)
        {
            string res = "";
            int tvar = int.Parse((numbercard.Substring(0, 1)));
            int tvar2 = int.Parse((numbercard.Substring(0, 2)));
            // The four-digit prefix is only used for the 2221 to 2720 range test below.
            int tvar3 = int.Parse((numbercard.Substring(0, 4)));

            if (tvar == 4 | tvar == 5 | tvar == 6 | tvar == 3 | tvar == 9)
            {
                if (tvar == 4)
                {
                    res = GetCardImageByTheme();
                }
                if (new int[] { 34, 35, 36, 37 }.Contains(tvar2))
                {
                    res = GetCardImageByTheme();
                }
                if (new int[] { 9 }.Contains(tvar))
                {
                    res = GetCardImageByTheme();
                }
                if (new int[] { 50, 56, 57, 58 }.Contains(tvar2) || tvar == 6)
                {
                    res = GetCardImageByTheme();
                }
                if (new int[] { 51, 52, 53, 54, 55 }.Contains(tvar2) || (tvar3 >= 2221 && tvar3 <= 2720))
                {
                    res = GetCardImageByTheme();
                }
                if (res == "")
                {
                    res = GetCardImageByTheme();
                }
            }
            else
            {
                res = "ValsaTo.img.btnAccountCurrent.png";
            }
            return res;
        }
        /// <summary>
        /// Returns the same resource name for every input; numbercard is not read.
        /// </summary>
        public static string GetCardImageSourceReturn(string numbercard)
        {
            string res = "";
            res = "ValsaTo.img.btnCardStandartRet.png";
            return res;
        }
        /// <summary>
        /// Returns one fixed resource name; no theme value is read.
        /// </summary>
        public static string GetCardImageByTheme()
        {
            string res;
            res = "ValsaTo.img.btnCardStandart.png";
            return res;
        }

        /// <summary>
        /// Uses the same prefix tests and preconditions as GetCardImageSource, but the result is a
        /// one-character glyph string. First digits 3, 4, 5, 6 and 9 all map to one glyph, and
        /// every other first digit maps to a second glyph.
        /// </summary>
        public static string GetCardImageName(string numbercard)
        {
            string res = "";
            int tvar = int.Parse((numbercard.Substring(0, 1)));
            int tvar2 = int.Parse((numbercard.Substring(0, 2)));
            int tvar3 = int.Parse((numbercard.Substring(0, 4)));

            if (tvar == 4 | tvar == 5 | tvar == 6 | tvar == 3 | tvar == 9)
            {
                if (tvar == 4)
                {
                    res = "\uF09D";
                }
                if (new int[] { 34, 35, 36, 37 }.Contains(tvar2))
                {
                    res = "\uF09D";
                }
                if (new int[] { 9 }.Contains(tvar))
                {
                    res = "\uF09D";
                }
                if (new int[] { 50, 56, 57, 58 }.Contains(tvar2) || tvar == 6)
                {
                    res = "\uF09D";
                }
                if (new int[] { 51, 52, 53, 54, 55 }.Contains(tvar2) || (tvar3 >= 2221 && tvar3 <= 2720))
                {
                    res = "\uF09D";
                }
                if (res == "")
                {
                    res = "\uF09D";
                }

            }
            else
            {
                res = "\uF570";
            }
            return res;
        }

        /// <summary>
        /// Looks up the first six characters of the card number in App.RootPg.sprBinCard and
        /// reports the index of the first entry with that id whose imagelic is set. Entries with a
        /// matching id but no imagelic are passed over, and the search continues. Null or empty
        /// input returns false with currnumber 0, while a non-empty number shorter than six
        /// characters makes Substring throw.
        /// </summary>
        public static bool CardImageExists(string numbercard, out int currnumber)
        {
            currnumber = 0;
            bool res = false;
            if (numbercard == null || numbercard == "")
            {
                return false;
            }
            string searchstr = numbercard.Substring(0, 6);
            for (int i = 0; i < App.RootPg.sprBinCard.Count; i++)
            {
                if (App.RootPg.sprBinCard[i].id == searchstr)
                {
                    if (App.RootPg.sprBinCard[i].imagelic != null)
                    {
                        currnumber = i;
                        return true;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds label text in which the last three characters of the StrToMoneyStr result, the
        /// decimal separator and two decimals, use the smaller font. StrToMoneyStr's format always
        /// ends in those three characters, so both substrings stay in range.
        /// </summary>
        public static FormattedString StrToMoneyFmtStr(String strNumber, double fontSizeSmall)
        {
            string smoneystr = StrToMoneyStr(strNumber);
            FormattedString fmtstr = new FormattedString
            {
                Spans = {
                            new Span {  Text = smoneystr.Substring(0, smoneystr.Length - 3)}
                            , new Span {   Text = smoneystr.Substring(smoneystr.Length - 3, 3), FontSize = fontSizeSmall}
                        }
            };
            return fmtstr;
        }

        /// <summary>
        /// Reads a string from the application properties dictionary. A key that is not present
        /// gives "", and a stored value that is not a string gives null through the as cast.
        /// </summary>
        public static string GetAppProperty(string PropertyName)
        {
            string res = "";
            if (Application.Current.Properties.ContainsKey(PropertyName))
            {
                res = (Application.Current.Properties[PropertyName] as string);
            }
            return res;
        }

        /// <summary>
        /// Adds or overwrites the key and then starts saving the whole dictionary. The save task is
        /// not awaited, so the method returns before persistence finishes and does not see save
        /// errors.
        /// </summary>
        public static void SetAppProperty(string PropertyName, string PropertyValue)
        {
            if (Application.Current.Properties.ContainsKey(PropertyName))
            {
                Application.Current.Properties[PropertyName] = PropertyValue;
            }
            else
            {
                Application.Current.Properties.Add(PropertyName, PropertyValue);
            }
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Decodes a string of hex digit pairs into bytes and reads them as UTF-8, so "4869" gives
        /// "Hi". The length must be even and every pair must be valid hex, otherwise Substring or
        /// Convert.ToByte throws.
        /// </summary>
        public static string HextoString(string InputText)
        {
            var bb = Enumerable.Range(0, InputText.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(InputText.Substring(x, 2), 16)).ToArray();
            return System.Text.Encoding.UTF8.GetString(bb);
        }

        /// <summary>
        /// Accepts text as JSON only when it contains "}" after the first character, shows none of
        /// the HTML markers after the first character, and parses as a JSON object. An array or any
        /// parse error gives false, and a null argument throws at the first IndexOf.
        /// </summary>
        public static bool VerifyJSON(string InputText)
        {
            var res = false;
            if (InputText.IndexOf("html>") <= 0 && InputText.IndexOf("<head>") <= 0 && InputText.IndexOf("<meta") <= 0 && InputText.IndexOf("}") > 0)
            {
                try
                {
                    var json_data = JObject.Parse(InputText);
                    res = true;
                }
                catch (Exception ex)
                {
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Shows an action sheet with Viber, Telegram and the call-center number, then opens the
        /// chosen channel. The method is async void, so callers cannot await it, and an exception
        /// thrown outside the try blocks does not reach them. Choosing Cancel or dismissing the
        /// sheet matches no option and does nothing.
        /// </summary>
        public static async void ShowContactCenter(Page callerPage)
        {
            var actionCancel = LocalesClass.GetMessage("Cancel");
            string action_Viber = "Viber";
            string action_Telegram = "Telegram";
            string action_Phone = ConfigClass.CallCenterPhoneNumber;
            string[] actions = { action_Viber, action_Telegram, action_Phone };
            var action = await callerPage.DisplayActionSheet(LocalesClass.GetMessage("HowToConnect"), actionCancel, null, actions);
            if (action == action_Viber)
            {
                try
                {
                    // If the app link cannot be opened, the catch falls back to the localized
                    // ViberConnect address.
                    await Launcher.OpenAsync(new Uri("viber://pa?chatURI=examplebankchat"));
                }
                catch
                {
                    await Launcher.OpenAsync(new Uri(LocalesClass.GetMessage("ViberConnect")));
                }
            }
            else if (action == action_Telegram)
            {
                await Launcher.OpenAsync(new Uri("https://t.me/examplebank_onlinebot"));
            }
            // This is a separate if rather than else-if; it matches only when the chosen text
            // equals the configured phone number.
            if (action == action_Phone)
            {
                try
                {
                    // Dialer errors, including a feature the device does not support, are
                    // swallowed, so the sheet simply closes.
                    PhoneDialer.Open(ConfigClass.CallCenterPhoneNumber);
                }
                catch (ArgumentNullException)
                {
                }
                catch (FeatureNotSupportedException)
                {
                }
                catch (Exception)
                {
                    // Other error has occurred.
                }
            }

        }

        /// <summary>
        /// Pastes clipboard text into a Label. The exact-type check means subclasses of Label and
        /// all other views are ignored.
        /// </summary>
        public async static Task PasteClipboardToObject(object sender)
        {
            if (sender == null) return;
            System.Type tt = sender.GetType();
            if (tt == typeof(Label))
            {
                var text = await Clipboard.GetTextAsync();
                ((Label)sender).Text = text;
            }
        }

        /// <summary>
        /// Loads every stored credential and permission flag into App.RootPg. Fields first get
        /// defaults, and a default survives only when its read throws; a read that succeeds
        /// replaces it with whatever the store returns. TouchID is read before TypeAuth because a
        /// TouchID of "1" forces TypeAuth to "1", whether or not the TypeAuth read succeeds.
        /// </summary>
        public static async Task SkLoadCredentials()
        {
            App.RootPg.SkUserName = "";
            App.RootPg.SkPassword = "";
            App.RootPg.SkTouchId = "0";
            App.RootPg.SkTypeAuth = "";
            App.RootPg.SkPincode = "0";
            App.RootPg.SkTheme = "0";
            App.RootPg.SkLookPassword = "0";
            try { App.RootPg.SkUserName = await SecureStorage.GetAsync("Username"); } catch (Exception ex) { }
            try { App.RootPg.SkPassword = await SecureStorage.GetAsync("Password"); } catch (Exception ex) { }
            try { App.RootPg.SkTouchId = await SecureStorage.GetAsync("TouchID"); } catch (Exception ex) { App.RootPg.SkTouchId = "0"; }
            try
            {
                App.RootPg.SkTypeAuth = await SecureStorage.GetAsync("TypeAuth");
                if (App.RootPg.SkTouchId == "1")
                {
                    App.RootPg.SkTypeAuth = "1";
                }
            }
            catch (Exception ex)
            {
                App.RootPg.SkTypeAuth = "0";
                if (App.RootPg.SkTouchId == "1")
                {
                    App.RootPg.SkTypeAuth = "1";
                }
            }
            // On failure the pin code becomes "", not the "0" default set above.
            try { App.RootPg.SkPincode = await SecureStorage.GetAsync("PinCode"); } catch (Exception ex) { App.RootPg.SkPincode = ""; }
            try { App.RootPg.SkTheme = await SecureStorage.GetAsync("ThemeApp"); } catch (Exception ex) { App.RootPg.SkTheme = "0"; }
            try { App.RootPg.SkLookPassword = await SecureStorage.GetAsync("LookPassword"); } catch (Exception ex) { App.RootPg.SkLookPassword = "0"; }
            // The permission fields get no default above; only these reads or their "" fallbacks
            // set them.
            try { App.RootPg.SkPerCamera = await SecureStorage.GetAsync("PerCamera"); } catch (Exception ex) { App.RootPg.SkPerCamera = ""; }
            try { App.RootPg.SkPerGeo = await SecureStorage.GetAsync("PerGeo"); } catch (Exception ex) { App.RootPg.SkPerGeo = ""; }
            try { App.RootPg.SkPerContact = await SecureStorage.GetAsync("PerContact"); } catch (Exception ex) { App.RootPg.SkPerContact = ""; }
            try { App.RootPg.SkPerStorage = await SecureStorage.GetAsync("PerStorage"); } catch (Exception ex) { App.RootPg.SkPerStorage = ""; }
            try { App.RootPg.SkPerFlashLight = await SecureStorage.GetAsync("PerFlashLight"); } catch (Exception ex) { App.RootPg.SkPerFlashLight = ""; }
        }

        /// <summary>
        /// Writes each value under its own SecureStorage key, ignoring failures one by one, and
        /// then copies all values into App.RootPg. The in-memory fields are updated even when a
        /// write failed, so they can differ from the store until the next load.
        /// </summary>
        public static async Task SkSaveCredentials(string userName, string password, string touchid, string typeauth, string pincode, string ticket, string clientid, string timevalue, string theme)
        {
            try { await SecureStorage.SetAsync("Username", userName); } catch (Exception ex) { var error = ex.Message; }
            try { await SecureStorage.SetAsync("Password", password); } catch (Exception ex) { var error = ex.Message; }
            try { await SecureStorage.SetAsync("TouchID", touchid); } catch (Exception ex) { var error = ex.Message; }
            try { await SecureStorage.SetAsync("TypeAuth", typeauth); } catch (Exception ex) { var error = ex.Message; }
            try { await SecureStorage.SetAsync("PinCode", pincode); } catch (Exception ex) { var error = ex.Message; }
            try { await SecureStorage.SetAsync("Ticket", ticket); } catch (Exception ex) { var error = ex.Message; }
            try { await SecureStorage.SetAsync("ClientId", clientid); } catch (Exception ex) { var error = ex.Message; }
            try { await SecureStorage.SetAsync("TimeValue", timevalue); } catch (Exception ex) { var error = ex.Message; }
            try { await SecureStorage.SetAsync("ThemeApp", theme); } catch (Exception ex) { var error = ex.Message; }

            App.RootPg.SkUserName = userName;
            App.RootPg.SkPassword = password;
            App.RootPg.SkTouchId = touchid;
            App.RootPg.SkTypeAuth = typeauth;
            App.RootPg.SkPincode = pincode;
            App.RootPg.SkTicket = ticket;
            App.RootPg.SkClientId = clientid;
            App.RootPg.SkTimeValue = timevalue;
            App.RootPg.SkTheme = theme;
        }

        /// <summary>
        /// Resets the session and login fields in memory to the values SkLoadCredentials starts
        /// from and removes every SecureStorage key, including the permission flags, Email, Card,
        /// LookPassword and NotAskSMS. In-memory fields not reset here keep their values until they
        /// are reloaded.
        /// </summary>
        public static void SkDeleteCredentials()
        {
            App.RootPg.SkClientId = "";
            App.RootPg.SkTicket = "";

            App.RootPg.SkUserName = "";
            App.RootPg.SkPassword = "";
            App.RootPg.SkTouchId = "0";
            App.RootPg.SkTypeAuth = "";
            App.RootPg.SkPincode = "0";
            App.RootPg.SkTheme = "0";
            SecureStorage.RemoveAll();
        }

        /// <summary>
        /// Each single-key loader refreshes one App.RootPg field and falls back to a fixed value
        /// only when the read throws.
        /// </summary>
        public static async Task SkLoadCredentialTimeValue()
        {
            try { App.RootPg.SkTimeValue = await SecureStorage.GetAsync("TimeValue"); } catch (Exception ex) { App.RootPg.SkTimeValue = ""; }
        }
        public static async Task SkLoadCredentialTicket()
        {
            try { App.RootPg.SkTicket = await SecureStorage.GetAsync("Ticket"); } catch (Exception ex) { App.RootPg.SkTicket = ""; }
        }
        public static async Task SkLoadCredentialClientId()
        {
            try { App.RootPg.SkClientId = await SecureStorage.GetAsync("ClientId"); } catch (Exception ex) { App.RootPg.SkClientId = ""; }
        }
        public static async Task SkLoadCredentialThemeApp()
        {
            try { App.RootPg.SkTheme = await SecureStorage.GetAsync("ThemeApp"); } catch (Exception ex) { App.RootPg.SkTheme = "0"; }
        }
        public static async Task SkLoadNotAskSMS()
        {
            // NotAskSMS falls back to "1", unlike the other single-key loaders.
            try { App.RootPg.SkNotAskSMS = await SecureStorage.GetAsync("NotAskSMS"); } catch (Exception ex) { App.RootPg.SkNotAskSMS = "1"; }
        }
        public static async Task SkLoadCredentialLookPassword()
        {
            try { App.RootPg.SkLookPassword = await SecureStorage.GetAsync("LookPassword"); } catch (Exception ex) { App.RootPg.SkLookPassword = "0"; }
        }
        public static async Task SkLoadCredentialEmail()
        {
            try { App.RootPg.SkEmail = await SecureStorage.GetAsync("Email"); } catch (Exception ex) { App.RootPg.SkEmail = ""; }
        }
        public static async Task SkLoadCredentialCard()
        {
            try { App.RootPg.SkCard = await SecureStorage.GetAsync("Card"); } catch (Exception ex) { App.RootPg.SkCard = ""; }
        }

        /// <summary>
        /// Each single-key saver writes one key, swallows a storage failure and still updates the
        /// matching App.RootPg field.
        /// </summary>
        public static async Task SkSaveCredentialTimeValue(string vtimevalue)
        {
            try { await SecureStorage.SetAsync("TimeValue", vtimevalue); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkTimeValue = vtimevalue;
        }
        public static async Task SkSaveCredentialTicket(string vticket)
        {
            try { await SecureStorage.SetAsync("Ticket", vticket); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkTicket = vticket;
        }
        public static async Task SkSaveCredentialClientId(string vclientid)
        {
            try { await SecureStorage.SetAsync("ClientId", vclientid); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkClientId = vclientid;
        }
        public static async Task SkSaveCredentialThemeApp(string vtheme)
        {
            try { await SecureStorage.SetAsync("ThemeApp", vtheme); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkTheme = vtheme;
        }
        public static async Task SkSaveCredentialNotAskSMS(string vnotask)
        {
            try { await SecureStorage.SetAsync("NotAskSMS", vnotask); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkNotAskSMS = vnotask;
        }
        public static async Task SkSaveCredentialLookPassword(string vlookpass)
        {
            try { await SecureStorage.SetAsync("LookPassword", vlookpass); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkLookPassword = vlookpass;
        }
        public static async Task SkSaveCredentialEmail(string vemail)
        {
            try { await SecureStorage.SetAsync("Email", vemail); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkEmail = vemail;
        }
        public static async Task SkSaveCredentialCard(string vcard)
        {
            try { await SecureStorage.SetAsync("Card", vcard); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkCard = vcard;
        }

        /// <summary>
        /// Returns the in-memory copy held by App.RootPg rather than a fresh SecureStorage read, so
        /// it reflects the last load or save. Email, Card, the permission keys and any unknown name
        /// give "".
        /// </summary>
        public static string SkGetParamByName(string vname)
        {
            switch (vname)
            {
                case "Username":
                    return App.RootPg.SkUserName;
                case "Password":
                    return App.RootPg.SkPassword;
                case "TouchID":
                    return App.RootPg.SkTouchId;
                case "TypeAuth":
                    return App.RootPg.SkTypeAuth;
                case "PinCode":
                    return App.RootPg.SkPincode;
                case "Ticket":
                    return App.RootPg.SkTicket;
                case "ClientId":
                    return App.RootPg.SkClientId;
                case "TimeValue":
                    return App.RootPg.SkTimeValue;
                case "ThemeApp":
                    return App.RootPg.SkTheme;
                case "NotAskSMS":
                    return App.RootPg.SkNotAskSMS;
                case "LookPassword":
                    return App.RootPg.SkLookPassword;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns, as text, the CommandParameter of the first gesture recognizer on a Label,
        /// StackLayout, StandartListStack, Grid or Frame. If that recognizer is not a
        /// TapGestureRecognizer or has no parameter, the catch leaves "". Other exact types also
        /// return "", while a null sender, or a matching view with no recognizers, throws.
        /// </summary>
        public static string GetCommandParameter(Object sender)
        {
            string res = "";
            System.Type r = sender.GetType();
            if (r == typeof(Label))
            {
                var gestureRecognizer = ((Label)sender).GestureRecognizers[0];
                try { res = ((TapGestureRecognizer)gestureRecognizer).CommandParameter.ToString(); } catch { }
            }
            else if (r == typeof(StackLayout) || r == typeof(StandartListStack))
            {
                var gestureRecognizer = ((StackLayout)sender).GestureRecognizers[0];
                try { res = ((TapGestureRecognizer)gestureRecognizer).CommandParameter.ToString(); } catch { }
            }
            else if (r == typeof(Grid))
            {
                var gestureRecognizer = ((Grid)sender).GestureRecognizers[0];
                try { res = ((TapGestureRecognizer)gestureRecognizer).CommandParameter.ToString(); } catch { }
            }
            else if (r == typeof(Frame))
            {
                var gestureRecognizer = ((Frame)sender).GestureRecognizers[0];
                try { res = ((TapGestureRecognizer)gestureRecognizer).CommandParameter.ToString(); } catch { }
            };
            return res;
        }

        /// <summary>
        /// Copies a Label's text to the clipboard. Only the exact Label type is handled, and a null
        /// sender is ignored.
        /// </summary>
        public async static Task CopyToClipboardFromObject(object sender)
        {
            if (sender == null) return;
            System.Type tt = sender.GetType();
            if (tt == typeof(Label))
            {
                await Clipboard.SetTextAsync(((Label)sender).Text);
            }
        }

        /// <summary>
        /// Copies the label's text to the clipboard and shows a localized copied message in the
        /// clipboard colours. ClearLongPressMark then restores the saved text, colours and
        /// alignment after one second. The old values are captured before anything changes, which
        /// is what makes that restore possible.
        /// </summary>
        public static void SetLongPressData(Label lb)
        {
            string textbefore = lb.Text;
            string textstring = lb.Text;
            var formattedString = lb.FormattedText;
            var colorbefore = lb.TextColor;
            var colorbg = lb.BackgroundColor;
            var _HorizontalTextAlignment = lb.HorizontalTextAlignment;
            Clipboard.SetTextAsync(textstring);
            lb.Text = LocalesClass.GetMessage("DataCopied");
            lb.TextColor = Color.FromHex(PrgConstants.GetMessageSelect("ClipBoard_Text"));
            lb.BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ClipBoard_Background"));
            lb.HorizontalTextAlignment = TextAlignment.Center;
            if (textstring != null)
            {
                textstring = textstring.Replace(" ", "");
            }
            ClearLongPressMark(lb, colorbefore, colorbg, textbefore, _HorizontalTextAlignment);
        }
        /// <summary>
        /// Waits one second and then puts back the given text, colours and alignment. It is async
        /// void and swallows errors, so the caller continues at once, and a failure here is not
        /// reported.
        /// </summary>
        public static async void ClearLongPressMark(Label lb, Color cl, Color bg, string txt, TextAlignment txtalign)
        {
            try
            {
                await Task.Delay(1000);
                lb.TextColor = cl;
                lb.BackgroundColor = bg;
                lb.HorizontalTextAlignment = txtalign;
                lb.Text = txt;
            }
            catch { }
        }

        /// <summary>
        /// Checks the when-in-use location permission and asks for it if it is not granted. It
        /// records "1" in SecureStorage and App.RootPg when that request returns Granted, otherwise
        /// "0", and returns the final status. The four helpers below follow the same pattern for
        /// camera, contacts, flashlight and storage write.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var res = "0";
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (status == PermissionStatus.Granted)
                {
                    res = "1";
                }
            }
            // A storage failure is ignored, and the in-memory flag is still set.
            try { await SecureStorage.SetAsync("PerGeo", res); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkPerGeo = res;
            return status;
        }

        public static async Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            var res = "0";
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
                if (status == PermissionStatus.Granted)
                {
                    res = "1";
                }
            }
            try { await SecureStorage.SetAsync("PerCamera", res); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkPerCamera = res;
            return status;
        }

        public static async Task<PermissionStatus> CheckAndRequestContactPermission()
        {
            var res = "0";
            var status = await Permissions.CheckStatusAsync<Permissions.ContactsRead>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.ContactsRead>();
                if (status == PermissionStatus.Granted)
                {
                    res = "1";
                }
            }
            try { await SecureStorage.SetAsync("PerContact", res); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkPerContact = res;
            return status;
        }

        public static async Task<PermissionStatus> CheckAndRequestFlashlightPermission()
        {
            var res = "0";
            var status = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Flashlight>();
                if (status == PermissionStatus.Granted)
                {
                    res = "1";
                }
            }
            try { await SecureStorage.SetAsync("PerFlashLight", res); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkPerFlashLight = res;
            return status;
        }

        public static async Task<PermissionStatus> CheckAndRequestStoragePermission()
        {
            var res = "0";
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                if (status == PermissionStatus.Granted)
                {
                    res = "1";
                }
            }
            try { await SecureStorage.SetAsync("PerStorage", res); } catch (Exception ex) { var error = ex.Message; }
            App.RootPg.SkPerStorage = res;
            return status;
        }

        /// <summary>
        /// Removes carriage returns and splits on line feeds, keeping empty lines so each row keeps
        /// its position.
        /// </summary>
        public static void GetQRCodePlatData(string qrText, out string[] lstrow)
        {
            qrText = qrText.Replace("\r", "");
            lstrow = qrText.Split(new[] { "\n" }, StringSplitOptions.None);
        }

        public static bool ParseParamQRCode(out string slNameRec, out string slIbanRec, out string slInnRec, out string vAmount, out string VDest, out string VType)
        {
            slNameRec = ""; slIbanRec = ""; slInnRec = ""; vAmount = "0"; VDest = ""; VType = "3";
            if (App.RootPg.QRResult == null)
                return false;
            try
            {
                int rowcount = 0;
                string qrText = App.RootPg.QRResult.Replace("\r", "");
                string qrDest = "";
                string qrAmount = "";
                string[] lstrow = qrText.Split(new[] { "\n" }, StringSplitOptions.None);
                // rowcount always equals i, so the switch sees the line index.
                for (int i = 0; (i < lstrow.Length); rowcount++, i++)
                {
                    var rowstr = lstrow[i];
                    switch (rowcount)
                    {
                        case 6 /*Прізвище та ініціали*/:
                            slNameRec = rowstr;
                            break;
                        case 7 /*Рахунок отримувача*/:
                            slIbanRec = rowstr;
                            break;
                        case 8 /*Сума*/:
                            qrAmount = rowstr;
                            break;
                        case 9 /*Ідентифікаційний код отримувача*/:
                            slInnRec = rowstr;
                            break;
                        case 12:
                        case 13:
                        case 14 /*Призначення платежу*/:
                            qrDest = qrDest + rowstr;
                            break;
                        default:
                            continue;
                    }
                }
                // The first three characters of the amount line are dropped, so "ABC150.00" gives
                // "150.00". A line of three characters or fewer leaves the "0" default.
                if (qrAmount != "" && qrAmount.Length > 3)
                {
                    qrAmount = qrAmount.Substring(3, (qrAmount.Length - 3));
                    vAmount = qrAmount;
                }
                if (qrDest != "")
                {
                    VDest = qrDest;
                }
                try
                {
                    // Characters 4 to 9 of the account are compared with ConfigClass.MfoBank. A
                    // match sets type "2"; otherwise the type stays "3".
                    if ((slIbanRec.Length > 10) && (slIbanRec.Substring(4, 6) == ConfigClass.MfoBank))
                    {
                        VType = "2";
                    }
                }
                catch { }
                if (slIbanRec == "" || vAmount == "" || VDest == "")
                {
                    return false;
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Rejects null or empty passwords and any password that contains a Cyrillic letter from
        /// the listed ranges. Everything else passes; the method checks no length or
        /// character-class rules.
        /// </summary>
        public static bool IsPasswordCorrect(string pwd)
        {
            if (string.IsNullOrEmpty(pwd) || Regex.Match(pwd, @"[А-Яа-яЁёЄєЇїІі]").Success) return false;
            return true;
        }
    }
}
