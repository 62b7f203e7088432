/*
 * Sends one HTTP request and returns either the response body or a JSON-like error string, in a
 * blocking form and an awaitable form. Both forms check connectivity first and build a fresh
 * HttpClient with no-cache and JSON Accept headers. They then add a Cookie header carrying the
 * stored timevalue and the lowercased locale, and send a POST with the content or a GET otherwise.
 * On success they copy any timevalue cookie into the shared ConfigClass.timeValue and pass it to
 * ReplaceTimeValue, which saves it only when it differs from the stored one.
 */
using System;
using System.Net.Http;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Xamarin.Forms;
using System.Linq;

namespace DalroNo
{
    internal class Receiver
    {
        /// <summary>
        /// This form waits on each task with .Result, so the calling thread is held until the body
        /// is read; failures come back as strings rather than exceptions.
        /// </summary>
        public string SendAndReceiveDoc(
            string WebMethod, 
            string serverUrl, 
            string jsonData, 
            HttpContent formData)
        {
            string resultStr = "";
            
            if (!CrossConnectivity.Current.IsConnected)
            {
                // When offline it returns at once without creating a client, putting the localized
                // NoConnection message in both clienterror and error.
                resultStr = "{result:'ERROR',clienterror:'" + LocalesClass.GetMessage("NoConnection") + "', error:'" + LocalesClass.GetMessage("NoConnection") + "'}";
                return resultStr;
            }
            CookieContainer cookieContainer = new CookieContainer();
            // Redirects are not followed, so a 3xx answer fails IsSuccessStatusCode (200–299) and
            // yields the access-error string; the container collects cookies the server sets so
            // the timevalue can be read below.
            var clientHandler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true, CookieContainer = cookieContainer};

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the handler accepts a server certificate only when the platform
                // reports no SSL policy errors.
                clientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };
            }
            var httpClient = new HttpClient(clientHandler);
            httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            {
                NoCache = true
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "RB24MobileAndroid");
            }
            else
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "RB24MobileIOS");
            }
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                
            HttpContent content = null;
            Uri httpUri = new Uri(serverUrl);

            httpClient.BaseAddress = httpUri;
            // A null or empty jsonData sends formData as the body, which may itself be null;
            // otherwise the JSON text goes as UTF-8 application/json. GET ignores the content.
            if (jsonData == null || jsonData == "")
            {
                content = formData;
            }
            else
            {             
                content = new StringContent(jsonData, Encoding.UTF8, "application/json");                
            }
            try
            {
                // Send request
                if (ConfigClass.timeValue != null)
                {
                    // The Cookie header is built by hand: timeValue "t1" and locale "EN" give
                    // "timevalue=t1; IBLang=en". ConfigClass.locale must be non-null, or the throw
                    // lands in the catch.
                    httpClient.DefaultRequestHeaders.Add("Cookie", String.Format("{0}={1}; {2}={3}", 
                                                                                        "timevalue", ConfigClass.timeValue,
                                                                                        "IBLang", ConfigClass.locale.ToLowerInvariant()));
                }
                else
                {
                    httpClient.DefaultRequestHeaders.Add("Cookie", String.Format("{0}={1}",
                                                                                    "IBLang", ConfigClass.locale.ToLowerInvariant()));                    
                }
                HttpResponseMessage response = null;
                // Only the exact string "POST" posts; any other value, "post" included, sends a
                // GET.
                if (WebMethod == "POST")
                {
                    response = httpClient.PostAsync(httpUri, content).Result;
                }
                else
                {
                    response = httpClient.GetAsync(httpUri).Result;
                }
                // receive data
                if (response.IsSuccessStatusCode)
                {
                    // Only the first cookie named timevalue is taken; it updates
                    // ConfigClass.timeValue at once, so the next request sends it.
                    var cookies = cookieContainer.GetCookies(httpUri).Cast<Cookie>();
                    foreach (Cookie cookie in cookies)
                    {
                        if (cookie.Name == "timevalue")
                        {
                            string tmpValue = cookie.Value;
                            ConfigClass.timeValue = tmpValue;
                            // ReplaceTimeValue is async void, so the body is read without waiting
                            // for storage to be updated.
                            ReplaceTimeValue(tmpValue);
                            break;
                        }
                    }                    
                    resultStr = response.Content.ReadAsStringAsync().Result;                
                }
                else
                {
                    resultStr = "{result:'ERROR',clienterror:'Access error request'}";
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred because .Result wraps failures in an
                // AggregateException whose own message is generic.
                resultStr = "{result:'ERROR',clienterror:'" + LocalesClass.GetMessage("NoConnection") + "', error:'" + (ex.InnerException ?? ex).Message + "'}";
            }
            return resultStr;
        }

        /// <summary>
        /// Same flow with a 10-second timeout, the certificate check on every platform, no
        /// User-Agent and the client disposed in finally. A failed status here returns the
        /// NoConnection error string instead of the access-error text.
        /// </summary>
        public async Task<string> SendAndReceiveDocAsync(
            string WebMethod,
            string serverUrl,
            string jsonData,
            HttpContent formData)
        {
            string resultStr = "";

            if (!CrossConnectivity.Current.IsConnected)
            {
                resultStr = "{result:'ERROR',clienterror:'" + LocalesClass.GetMessage("NoConnection") + "', error:'" + LocalesClass.GetMessage("NoConnection") + "'}";
                return resultStr;
            }
            CookieContainer cookieContainer = new CookieContainer();
            var clientHandler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false, CookieContainer = cookieContainer };
                       
            clientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };
            
            var httpClient = new HttpClient(clientHandler);
            httpClient.Timeout = TimeSpan.FromSeconds(10d);

            httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            {
                NoCache = true
            };
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            HttpContent content = null;
            Uri httpUri = new Uri(serverUrl);

            try
            {
                // Only an empty string selects formData here; any other jsonData, null included,
                // goes to StringContent inside the try, so a throw from it becomes an error
                // string.
                if (jsonData == "")
                {
                    content = formData;
                }
                else
                {
                    content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                }
                // Send request
                if (ConfigClass.timeValue != null)
                {
                    httpClient.DefaultRequestHeaders.Add("Cookie", String.Format("{0}={1}; {2}={3}",
                                                                                        "timevalue", ConfigClass.timeValue,
                                                                                        "IBLang", ConfigClass.locale.ToLowerInvariant()));
                }
                else
                {
                    httpClient.DefaultRequestHeaders.Add("Cookie", String.Format("{0}={1}",
                                                                                    "IBLang", ConfigClass.locale.ToLowerInvariant()));
                }
                HttpResponseMessage response = null;
                if (WebMethod == "POST")
                {
                    response = await httpClient.PostAsync(httpUri, content);
                }
                else
                {
                    response = await httpClient.GetAsync(httpUri);
                }
                // receive data
                if (response != null && response.IsSuccessStatusCode)
                {
                    var cookies = cookieContainer.GetCookies(httpUri).Cast<Cookie>();
                    foreach (Cookie cookie in cookies)
                    {
                        if (cookie.Name == "timevalue")
                        {
                            string tmpValue = cookie.Value;
                            ConfigClass.timeValue = tmpValue;
                            ReplaceTimeValue(tmpValue);
                            break;
                        }
                    }
                    resultStr = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    resultStr = "{result:'ERROR',clienterror:'" + LocalesClass.GetMessage("NoConnection") + "', error:'" + LocalesClass.GetMessage("NoConnection") + "'}";
                }
            }
            catch (Exception ex)
            {
                resultStr = "{result:'ERROR',clienterror:'" + LocalesClass.GetMessage("NoConnection") + "', error:'" + (ex.InnerException ?? ex).Message + "'}";
            }
            finally
            {
                httpClient.Dispose();
            }
            return resultStr;
        }

        /// <summary>
        /// Being async void, it cannot be awaited, and exceptions from VerifyTimeValue do not reach
        /// the caller.
        /// </summary>
        public async void ReplaceTimeValue(string tmpValue)
        {
            await VerifyTimeValue(tmpValue);                            
        }

        /// <summary>
        /// Loads the stored credential before reading TimeValue so the comparison uses the current
        /// stored value; an empty or equal tmpValue leaves storage untouched.
        /// </summary>
        public async Task VerifyTimeValue(string tmpValue)
        {
            string curValue = "";

            await CommUtilsClass.SkLoadCredentialTimeValue();
            curValue = CommUtilsClass.SkGetParamByName("TimeValue");

            if (tmpValue != curValue && tmpValue != "")
            {
                await CommUtilsClass.SkSaveCredentialTimeValue(tmpValue);
            }
        }
    }
}
