/*
 * Builds the lookup lists that the card screens bind to, each one an ObservableCollection refilled
 * by its own Load method. Phone contacts come from the device (a dependency service on Android,
 * Xamarin.Essentials elsewhere), are normalised to ten-digit keys and filtered into SprItemClass
 * rows. Card and account operations are fetched from the server with a form POST and parsed from
 * JSON, with running totals kept beside the rows. The pay-source list is filled through
 * SourceItemClass and can be copied into SprItemClass rows. The contacts, operations and
 * pay-source lists each keep a last-load timestamp and skip refetching while their data is younger
 * than a fixed number of minutes, unless a reload is forced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NordaLia;
using Cards.Data;
using Cards.Utils;
using DalroNo;
using ValsaTo;
using static ValsaTo.App;

using Card = DalroNo.InputSourceItemClass;

namespace Cards.Data
{
    // -----------------------------------------------------------------
    // Список контактов телефона -> LocalContactsClass : ObservableCollection<SprItemClass>
    //
    public class LocalContactsClass : ObservableCollection<SprItemClass>
    {
        /// <summary>
        /// Load stamps the load time only while this is empty, so a non-empty value keeps the
        /// cached contacts counted as stale.
        /// </summary>
        public string errorText { get; set; } = "";


        // время между загрузками контактов из телефона в минутах
        private const int _ageActualMinutes = 5;
        /// <summary>
        /// MinValue means never loaded: the age is then millions of minutes, so isActual stays
        /// false until the first successful Load.
        /// </summary>
        private DateTime _lastLoaded = DateTime.MinValue;
        /// <summary>
        /// The cast truncates whole minutes: a load 5 min 59 s ago gives 5 and is still actual
        /// against the limit of 5, while 6 min 0 s gives 6 and is stale.
        /// </summary>
        private long ageLoadedMinutes => (long)DateTime.Now.Subtract(_lastLoaded).TotalMinutes;
        /// <summary>
        /// Freshness is judged on the cached raw contact lists, not on this collection's rows,
        /// because Load empties the rows on every call while the raw lists survive.
        /// </summary>
        public bool isActual
        {
            get
            {
                // An empty raw list counts as not loaded, so a device with no contacts asks the
                // platform again on each Load.
                if (contactsCollect != null || contactsCollectAndroid != null)
                {
                    if ((contactsCollect != null && contactsCollect.Count > 0) || (contactsCollectAndroid != null && contactsCollectAndroid.Count > 0))
                    {
                        return ageLoadedMinutes <= _ageActualMinutes;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Raw contacts for non-Android platforms, filled from Xamarin.Essentials in Load and read
        /// by the query methods.
        /// </summary>
        private ObservableCollection<Contact> contactsCollect = new ObservableCollection<Contact>();
        /// <summary>
        /// Raw Android contacts, one entry per name and number pair, replaced as a whole by each
        /// Android load.
        /// </summary>
        private List<PhoneContactInfo> contactsCollectAndroid = new List<PhoneContactInfo>();

        // ----------------------------------------------------------------
        async public Task Load(bool reload = false)
        {
            // The visible rows are cleared before the freshness check, so every query rebuilds
            // them from the raw lists even when no new fetch happens.
            Clear();
            // With fresh raw data and no forced reload the platform is not asked again.
            if (!reload && isActual) return;

            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // The Android list is taken from whatever IContactService implementation is
                    // registered with the DependencyService.
                    contactsCollectAndroid = await DependencyService.Get<IContactService>().GetAllPhoneContactsAsync();
                }
                else
                {
                    // On other platforms the Essentials contacts are added one by one to the
                    // cached collection.
                    IEnumerable<Contact> contacts = await Contacts.GetAllAsync();
                    if (contacts != null)
                    {
                        foreach (Contact c in contacts)
                        {
                            contactsCollect.Add(c);
                        }
                    }
                }
            }
            catch { }
            // Any exception from the platform call is swallowed, and the timestamp is then set
            // whenever errorText is still empty.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
        }

        // Запрос по совпадению подстроки vSearchName с именем контакта (без учета регистра)
        async public void QueryName1(string vSearchName, bool reload = false)
        {
            // Loads or reuses the raw contacts, then fills this collection with the contacts whose
            // name or normalised number contains the search text.
            await Load(reload);
            // Searches shorter than two characters add nothing, so the collection is left empty
            // after Load cleared it.
            if (vSearchName == null || vSearchName == "" || vSearchName.Length < 2) return;
            try
            {
                // Both the search text and the searched string are upper-cased with the invariant
                // culture, which makes the match case-insensitive.
                vSearchName = vSearchName.ToUpperInvariant();
                // idx counts only the rows actually added, so _currnumber runs 0, 1, 2… with no
                // gaps even when contacts are skipped.
                int idx = 0;
                if (Device.RuntimePlatform == Device.Android)
                {
                    #region Android
                    if (contactsCollectAndroid != null && contactsCollectAndroid.Count > 0)
                    {
                        for (int ipc = 0; ipc < contactsCollectAndroid.Count; ipc++)
                        {
                            string strPhoneAsID = contactsCollectAndroid[ipc].ContactNumber;

                            if (strPhoneAsID != null && strPhoneAsID != "")
                            {
                                // Strips dashes, spaces, brackets and the character with code 160
                                // (a non-breaking space): "+38 (050) 123-45-67" becomes
                                // "+380501234567".
                                strPhoneAsID = strPhoneAsID.Replace("-", "").Replace(" ", "").Replace("(", "").Replace(")", "").Replace(Convert.ToChar(160).ToString(), ""); //убираем все лишнее
                                // Numbers with fewer than ten characters after stripping are
                                // skipped entirely.
                                if (strPhoneAsID != null && strPhoneAsID != "" && strPhoneAsID.Length >= 10)
                                {
                                    // Keeps the last ten characters as the row id, so
                                    // "+380501234567" gives "0501234567" and the same number
                                    // written with or without a country prefix maps to one id.
                                    strPhoneAsID = strPhoneAsID.Substring(strPhoneAsID.Length - 10, 10); //берем последние 10 цифр
                                    // The search runs over the name plus a space plus the
                                    // ten-digit key, so typing part of a number finds a contact as
                                    // well as typing part of a name.
                                    if ((contactsCollectAndroid[ipc].ContactName + " " + strPhoneAsID).ToUpperInvariant().Contains(vSearchName)) // без учета регистра
                                    {
                                        // обрабатываем найденное
                                        // если записи с таким номером телефона нет
                                        if (!this.Any(p => p.id == strPhoneAsID))
                                        {
                                            // The first contact found with a given ten-digit id
                                            // wins; later contacts sharing that number are dropped
                                            // by the Any check. The display name holds the contact
                                            // name and the raw number on two lines.
                                            Add(new SprItemClass { _currnumber = idx, id = strPhoneAsID, name = contactsCollectAndroid[ipc].ContactName + "\n" + contactsCollectAndroid[ipc].ContactNumber, nameext = contactsCollectAndroid[ipc].ContactNumber });
                                            // Advanced only after an Add, keeping _currnumber
                                            // equal to the row's position.
                                            idx++;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    #endregion
                }
                else
                {
                    #region iOS

                    // Each contact can have several phones, so every phone is tried and may become
                    // its own row.
                    if (contactsCollect != null && contactsCollect.Count > 0)
                    { // контактов для такого номера может быть много
                        for (int ic = 0; ic < contactsCollect.Count; ic++)
                        {
                            for (int ipc = 0; ipc < contactsCollect[ic].Phones.Count; ipc++)
                            {
                                string strPhoneAsID = contactsCollect[ic].Phones[ipc].PhoneNumber;

                                if (strPhoneAsID != null && strPhoneAsID != "")
                                {
                                    strPhoneAsID = strPhoneAsID.Replace("-", "").Replace(" ", "").Replace("(", "").Replace(")", "").Replace(Convert.ToChar(160).ToString(), ""); //убираем все лишнее
                                    if (strPhoneAsID != null && strPhoneAsID != "" && strPhoneAsID.Length >= 10)
                                    {
                                        strPhoneAsID = strPhoneAsID.Substring(strPhoneAsID.Length - 10, 10); //берем последние 10 цифр
                                        // Same match rule as on Android, using DisplayName in
                                        // place of ContactName.
                                        if ((contactsCollect[ic].DisplayName + " " + strPhoneAsID).ToUpperInvariant().Contains(vSearchName)) // без учета регистра
                                        {
                                            // обрабатываем найденное
                                            // если записи с таким номером телефона нет
                                            if (!this.Any(p => p.id == strPhoneAsID))
                                            {
                                                // Rows keep the unnormalised phone text in name and
                                                // nameext, while id holds the ten-digit key.
                                                Add(new SprItemClass { _currnumber = idx, id = strPhoneAsID, name = contactsCollect[ic].DisplayName + "\n" + contactsCollect[ic].Phones[ipc].PhoneNumber, nameext = contactsCollect[ic].Phones[ipc].PhoneNumber });
                                                idx++;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    #endregion

                }

            }
            catch (Exception) { }
        }

        // Запрос без условий
        async public Task LoadAll(bool reload = false)
        {
            // Fills the collection the same way as QueryName1 but without a search filter or
            // minimum length, so every contact number of at least ten characters is listed once.
            await Load(reload);
            try
            {
                // Row numbering restarts at zero for each call because Load has already cleared
                // the collection.
                int idx = 0;
                if (Device.RuntimePlatform == Device.Android)
                {
                    #region Android

                    if (contactsCollectAndroid != null && contactsCollectAndroid.Count > 0)
                    { // контактов для такого номера может быть много
                        for (int ipc = 0; ipc < contactsCollectAndroid.Count; ipc++)
                        {
                            string strPhoneAsID = contactsCollectAndroid[ipc].ContactNumber;

                            if (strPhoneAsID != null && strPhoneAsID != "")
                            {
                                strPhoneAsID = strPhoneAsID.Replace("-", "").Replace(" ", "").Replace("(", "").Replace(")", "").Replace(Convert.ToChar(160).ToString(), ""); //убираем все лишнее
                                if (strPhoneAsID != null && strPhoneAsID != "" && strPhoneAsID.Length >= 10)
                                {
                                    // Same normalisation and ten-digit key as in QueryName1, so
                                    // ids from both methods agree.
                                    strPhoneAsID = strPhoneAsID.Substring(strPhoneAsID.Length - 10, 10); //берем последние 10 цифр

                                    // обрабатываем найденное
                                    // если записи с таким номером телефона нет
                                    if (!this.Any(p => p.id == strPhoneAsID))
                                    {
                                        // Duplicate numbers across contacts collapse into one row
                                        // carrying the first contact's name.
                                        Add(new SprItemClass { _currnumber = idx, id = strPhoneAsID, name = contactsCollectAndroid[ipc].ContactName + "\n" + contactsCollectAndroid[ipc].ContactNumber, nameext = contactsCollectAndroid[ipc].ContactNumber });
                                        idx++;
                                    }
                                }
                            }

                        }
                    }
                    #endregion
                }
                else
                {
                    #region iOS
                    if (contactsCollect != null && contactsCollect.Count > 0)
                    { // контактов для такого номера может быть много
                        for (int ic = 0; ic < contactsCollect.Count; ic++)
                        {
                            for (int ipc = 0; ipc < contactsCollect[ic].Phones.Count; ipc++)
                            {
                                string strPhoneAsID = contactsCollect[ic].Phones[ipc].PhoneNumber;

                                if (strPhoneAsID != null && strPhoneAsID != "")
                                {
                                    strPhoneAsID = strPhoneAsID.Replace("-", "").Replace(" ", "").Replace("(", "").Replace(")", "").Replace(Convert.ToChar(160).ToString(), ""); //убираем все лишнее
                                    if (strPhoneAsID != null && strPhoneAsID != "" && strPhoneAsID.Length >= 10)
                                    {
                                        strPhoneAsID = strPhoneAsID.Substring(strPhoneAsID.Length - 10, 10); //берем последние 10 цифр

                                        // обрабатываем найденное
                                        // если записи с таким номером телефона нет
                                        if (!this.Any(p => p.id == strPhoneAsID))
                                        {
                                            // Non-Android rows are built from each contact's
                                            // DisplayName and every one of its phones.
                                            Add(new SprItemClass { _currnumber = idx, id = strPhoneAsID, name = contactsCollect[ic].DisplayName + "\n" + contactsCollect[ic].Phones[ipc].PhoneNumber, nameext = contactsCollect[ic].Phones[ipc].PhoneNumber });
                                            idx++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }

            }
            catch (Exception) { }
        }

    }


    // -----------------------------------------------------------------
    // Операции по картам и счетам -> OperationsClass : ObservableCollection<OperationItemClass>, INotifyPropertyChanged
    //
    public class OperationsClass : ObservableCollection<OperationItemClass>, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the server's error message from the last Parse, empty on success; Load stamps the
        /// load time only when it is empty.
        /// </summary>
        public string errorText { get; set; } = "";


        // время между загрузками сообщений в минутах
        private const int _ageActualMinutes = 2;
        private DateTime _lastLoaded = DateTime.MinValue;
        private long ageLoadedMinutes => (long)DateTime.Now.Subtract(_lastLoaded).TotalMinutes;
        /// <summary>
        /// An empty result is never actual, so a query that returned no operations is fetched again
        /// on the next Load.
        /// </summary>
        public bool isActual => (this.Count > 0 && ageLoadedMinutes <= _ageActualMinutes);


        // -----
        public string totalcount { get; set; }
        /// <summary>
        /// Totals are read from the top level of the server reply after the rows, and stay null if
        /// the reply has an error or no operations.
        /// </summary>
        public string totalamount { get; set; }
        public string totalcurrency { get; set; }
        public string totalinfo { get; set; }


        // -----
        private OperationItemClass GetItem(int itemIndex)
        {
            // Out-of-range indexes return null instead of throwing.
            if (itemIndex < 0 || itemIndex >= Count) return null;
            return this[itemIndex];
        }

        // -----
        public void Parse(string jsonstr)
        {
            // Rows and totals are reset first, so a failed or empty reply leaves the list empty
            // rather than showing old data.
            Clear();

            totalcount = null; totalamount = null; totalcurrency = null; totalinfo = null;

            // Malformed JSON makes JObject.Parse throw out of this method and out of Load.
            JObject o2 = JObject.Parse(jsonstr);
            // A non-empty error message is shown on the wait page and parsing stops, leaving the
            // list empty.
            errorText = ReceiverResponse.ErrorMessage(o2);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray ja = null;
            int cnt = 0;

            try
            {
                // A missing or non-array "opers" field lands in the catch and counts as zero
                // operations.
                ja = (JArray)o2["opers"]; cnt = ja.Count;
            }
            catch (Exception) { ja = null; cnt = 0; }
            if (cnt == 0) return;


            int i = -1;

            // Each operation is an array whose first five elements are objects holding, in order,
            // identity and date, source, destination, money and status fields.
            for (i = 0; i < cnt; i++)
            {
                JToken it = ja[i];
                JToken it0 = it[0];
                JToken it1 = it[1];
                JToken it2 = it[2];
                JToken it3 = it[3];
                JToken it4 = it[4];
                // Keys absent from their object convert to null strings; _currnum records the
                // row's index in the reply.
                Add(new OperationItemClass
                { // формируем элемент операций по платежам
                    // [0]
                    id = (string)it0["id"],
                    candel = (string)it0["candel"],
                    date = (string)it0["date"],
                    time = (string)it0["time"],
                    sid = (string)it0["sid"],
                    // [1]
                    srcnumber = (string)it1["srcnumber"],
                    srcname = (string)it1["srcname"],
                    srctype = (string)it1["srctype"],
                    // [2]
                    dstinfo = (string)it2["dstinfo"],
                    dstextinfo = (string)it2["dstextinfo"],
                    // [3]
                    currency = (string)it3["currency"],
                    amount = (string)it3["amount"],
                    fee = (string)it3["fee"],
                    // [4]
                    statcode = (string)it4["statcode"],
                    stattext = (string)it4["stattext"],

                    _currnum = i
                });

            }

            // Totals are stored as the server sends them, as strings, without any summing on this
            // side.
            totalcount = (string)o2["totalcount"];
            totalamount = (string)o2["totalamount"];
            totalcurrency = (string)o2["totalcurrency"];
            totalinfo = (string)o2["totalinfo"];

        }

        // -----
        bool _archivedOperations = false;
        /// <summary>
        /// Parameters of the last request; Load compares against them to decide whether the cached
        /// rows still answer the current query.
        /// </summary>
        string _numberOfAccount = "";
        string _numberOfCard = "";
        string _searchText = "";
        DateTime _archivedDate1 = DateTime.MinValue;
        DateTime _archivedDate2 = DateTime.MaxValue;

        /// <summary>
        /// Short form for callers with no date range; it passes MinValue and MaxValue as the
        /// archive bounds.
        /// </summary>
        public void Load(bool reload = false, bool archived = false, string account = "", string card = "", string search = "")
        {
            Load(reload, archived, account, card, search, DateTime.MinValue, DateTime.MaxValue);
        }
        /// <summary>
        /// Fetches current or archived operations for an account, card and search text, reusing the
        /// cached rows while they are under two minutes old and the parameters have not changed.
        /// </summary>
        public void Load(bool reload, bool archived, string account, string card, string search, DateTime d1, DateTime d2)
        {
            // Any change of a parameter forces a reload and stores the new values, so the next
            // call with the same values can use the cache.
            if (_archivedOperations != archived ||
                _numberOfAccount != account ||
                _numberOfCard != card ||
                _searchText != search ||
                _archivedDate1 != d1 ||
                _archivedDate2 != d2)
            {
                // Параметры изменились
                reload = true;
                _archivedOperations = archived;
                _numberOfAccount = account;
                _numberOfCard = card;
                _searchText = search;
                _archivedDate1 = d1;
                _archivedDate2 = d2;
            }

            // Cache hit: rows, totals and errorText are left as they are.
            if (!reload && isActual) return;

            //Запрос платежи
            FormUrlEncodedContent formContent = null;
            // Archived requests send command "arcops" with a date range; current requests send
            // "curops" and no dates.
            if (_archivedOperations)
            {
                // Dates go as day.month.year with the time cut off, so the default bounds are sent
                // as "01.01.0001" and "31.12.9999".
                formContent = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("command", "arcops"), new KeyValuePair<string, string>("acc", _numberOfAccount), new KeyValuePair<string, string>("crd", _numberOfCard), new KeyValuePair<string, string>("searchtext", _searchText), new KeyValuePair<string, string>("d1", string.Format("{0:dd.MM.yyyy}", _archivedDate1.Date)), new KeyValuePair<string, string>("d2", string.Format("{0:dd.MM.yyyy}", _archivedDate2.Date)), new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"), new KeyValuePair<string, string>("appdata[method]", "getArchiveData") });
            }
            else
            {
                formContent = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("command", "curops"), new KeyValuePair<string, string>("acc", _numberOfAccount), new KeyValuePair<string, string>("crd", _numberOfCard), new KeyValuePair<string, string>("searchtext", _searchText), new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"), new KeyValuePair<string, string>("appdata[method]", "getArchiveData") });
            }

            Receiver rcv = new Receiver();
            // The request is posted to ReceiverResponse.serverUrl and the reply text is handed
            // straight to Parse.
            string rslt = rcv.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formContent);
            formContent = null;
            Parse(rslt);
            // The cache timestamp moves only when Parse found no server error.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
        }

    }


    // -----------------------------------------------------------------
    // Для записей перевода между счетами -> PaySourcesClass : ObservableCollection<InputSourceItemClass>
    //
    public class PaySourcesClass : ObservableCollection<InputSourceItemClass>
    {
        /// <summary>
        /// Filled only when the source lookup fails, with its two error texts joined by a newline.
        /// </summary>
        public string errorText { get; set; } = "";


        // время между загрузками сообщений в минутах
        private const int _ageActualMinutes = 1;
        private DateTime _lastLoaded = DateTime.MinValue;
        private long ageLoadedMinutes => (long)DateTime.Now.Subtract(_lastLoaded).TotalMinutes;
        /// <summary>
        /// Like the operations list, an empty source list never counts as actual, and the cache
        /// lasts one minute.
        /// </summary>
        public bool isActual => (this.Count > 0 && ageLoadedMinutes <= _ageActualMinutes);


        // -----------------------------------------------------------------
        // Для перевода между своими счетами в разрезе банка
        // Запрос структуры платежа дял записей перевода
        public void Load(bool reload = false)
        {
            // Within the minute and without reload, the existing sources are kept and no lookup is
            // done.
            if (!reload && isActual) return;

            // ----- Загрузка карт и счетов
            errorText = "";
            Clear();

            // The lookup is made with currency argument "0" and the further argument "980",
            // passing this collection as the target.
            string ccy = "0";
            string data_id, dummy, data_err;
            SourceItemClass.DoInputSourceCurrency(this, ccy, "980", out data_id, out dummy, out data_err);

            // Either output text being non-empty counts as failure: the list is emptied, and the
            // joined message is stored and shown on the wait page.
            if (dummy != "" || data_err != "")
            {
                // нет данных о карте
                this.Clear();
                errorText = dummy + "\n" + data_err;
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            // Only a lookup that got past the error check reaches here, and then the load time is
            // stamped.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
        }

        public static string GetPaySourceInfoStr(InputSourceItemClass paysource)
        {
            // A null source gives an empty string, so callers can format without checking.
            if (paysource == null) return "";

            // With financial data visible the text has a third line, e.g. "1234 / UAH", the name,
            // then "( <localised RestAvailiable>: 100.00 UAH )"; otherwise only the first two
            // lines.
            if (paysource.financyaldata_isvisible)
            {
                return paysource.numbersource + " / " + paysource.currencyiso + "\n" + paysource.namesource +
                    "\n( " + LocalesClass.GetMessage("RestAvailiable") + ": " + paysource.reststr + " " + paysource.currencyiso + " )";
            }
            else
            {
                return paysource.numbersource + " / " + paysource.currencyiso + "\n" + paysource.namesource;
            }
        }

        /// <summary>
        /// Copies each source into a new SprItemClass with its number, idsource as id and the
        /// formatted text as name; rows are appended, so the target is not cleared first.
        /// </summary>
        public void AssignTo(ObservableCollection<SprItemClass> sprCollection)
        {
            // Load without reload, so a list under a minute old is reused rather than fetched
            // again.
            Load();
            SprItemClass tmpSpr;
            foreach (InputSourceItemClass it in this)
            {
                tmpSpr = new SprItemClass();

                // _currnumber is copied from the source, so row numbers follow the source list and
                // not the target collection.
                tmpSpr._currnumber = it._currnumber;
                tmpSpr.id = it.idsource;
                tmpSpr.name = GetPaySourceInfoStr(it);

                sprCollection.Add(tmpSpr);
            }

        }

        /// <summary>
        /// Returns a new collection filled through AssignTo, so it holds only the current sources.
        /// </summary>
        public ObservableCollection<SprItemClass> AsSprCollection()
        {
            ObservableCollection<SprItemClass> tmpSpr = new ObservableCollection<SprItemClass>();
            AssignTo(tmpSpr);
            return tmpSpr;
        }

    }


    // -----------------------------------------------------------------
    // Для расписания - Числа месяца -> ScheduleDOMClass : ObservableCollection<SprItemClass>
    //
    public class ScheduleDOMClass : ObservableCollection<SprItemClass>
    {
        /// <summary>
        /// Builds the 31 day-of-month choices: _currnumber 0 to 30 and id and name "1" to "31"; the
        /// reload flag is not used and the list is rebuilt on each call.
        /// </summary>
        public void Load(bool reload = false)
        {
            Clear();

            // ----- День
            SprItemClass tmpSpr;
            // Always 31 days regardless of month, so 29, 30 and 31 are offered for every month.
            for (int i = 0; i < 31; i++)
            {
                tmpSpr = new SprItemClass();
                tmpSpr._currnumber = i;
                tmpSpr.id = string.Format("{0}", i + 1);
                tmpSpr.name = tmpSpr.id;

                Add(tmpSpr);
            }
        }
    }


    // -----------------------------------------------------------------
    // Для расписания - Дни недели -> ScheduleDOWClass : ObservableCollection<SprItemClass>
    //
    public class ScheduleDOWClass : ObservableCollection<SprItemClass>
    {
        /// <summary>
        /// Seven weekday rows with Monday as id "1" through Sunday as id "7", _currnumber one less
        /// than the id, and names taken from the locale messages.
        /// </summary>
        public void Load(bool reload = false)
        {
            Clear();

            // ----- День недели
            Add(new SprItemClass { _currnumber = 0, id = "1", name = LocalesClass.GetMessage("DOW_Monday") });
            Add(new SprItemClass { _currnumber = 1, id = "2", name = LocalesClass.GetMessage("DOW_Tuesday") });
            Add(new SprItemClass { _currnumber = 2, id = "3", name = LocalesClass.GetMessage("DOW_Wednesday") });
            Add(new SprItemClass { _currnumber = 3, id = "4", name = LocalesClass.GetMessage("DOW_Thursday") });
            Add(new SprItemClass { _currnumber = 4, id = "5", name = LocalesClass.GetMessage("DOW_Friday") });
            Add(new SprItemClass { _currnumber = 5, id = "6", name = LocalesClass.GetMessage("DOW_Saturday") });
            Add(new SprItemClass { _currnumber = 6, id = "7", name = LocalesClass.GetMessage("DOW_Sunday") });
        }
    }


    // -----------------------------------------------------------------
    // Для расписания -> ScheduleFirstClass : ObservableCollection<SprItemClass>
    //
    public class ScheduleFirstClass : ObservableCollection<SprItemClass>
    {
        /// <summary>
        /// Two choices for the first run: id "0" waits for the schedule, id "1" runs at once;
        /// _currnumber matches the id.
        /// </summary>
        public void Load(bool reload = false)
        {
            Clear();
            Add(new SprItemClass { _currnumber = 0, id = "0", name = LocalesClass.GetMessage("RunFirst_OnSchedule") });
            Add(new SprItemClass { _currnumber = 1, id = "1", name = LocalesClass.GetMessage("RunFirst_RightNow") });
        }

    }


    // -----------------------------------------------------------------
    // Для расписания -> ScheduleTypeClass
    //
    public class ScheduleTypeClass
    {
        /// <summary>
        /// Plain data holder with no logic; every field is a string except _currnum.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        public string dow { get; set; }
        public string dom { get; set; }
        /// <summary>
        /// Defaults to -1 instead of 0, so an object that was never given a position does not look
        /// like the first item.
        /// </summary>
        public int _currnum { get; set; } = -1;

    }

}
