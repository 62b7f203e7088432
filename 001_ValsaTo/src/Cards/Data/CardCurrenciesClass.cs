/*
 * Keeps a list of currency entries that is filled from one of three server responses and reused
 * for a number of hours. Each loader posts form-encoded fields to ReceiverResponse.serverUrl
 * through Receiver. It passes the reply text to its own parser and records the load time only when
 * errorText stays empty. Each parser clears the list first and sends any server error to
 * App.RootPg.SetWaitPageError. If the expected array is missing or empty, the parser leaves the
 * list empty. isActual combines list size and age, and the loaders use it to decide whether to
 * skip the request.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cards.Utils;
using Newtonsoft.Json.Linq;

using DalroNo;
using ValsaTo;

namespace Cards.Data
{
    public class CardCurrenciesClass : ObservableCollection<SprItemClass>
    {
        /// <summary>
        /// The cast to long drops the fractional part, so 20.9 hours counts as 20 and the list
        /// stays actual until 21 full hours have passed. Before any load, _lastLoaded is
        /// DateTime.MinValue, which gives a very large age.
        /// </summary>
        private long ageLoadedHours
        {
            get
            {
                return (long)DateTime.Now.Subtract(_lastLoaded).TotalHours;
            }
        }
        public bool isActual
        {
            get
            {
                // An empty list is never actual, so a reply with an empty array makes every later
                // call go to the server again.
                return (Count > 0 && ageLoadedHours <= _ageActualHours);
            }
        }
        public string errorText { get; set; } = "";
        private int _ageActualHours = 20;    // Актуальность кэша валют в часах
        private DateTime _lastLoaded = DateTime.MinValue;
        /// <summary>
        /// Set only by LoadAllCurrency, to the same instant as _lastLoaded. When the two are equal,
        /// the most recent successful load was the rates list.
        /// </summary>
        private DateTime _ratesLoadedAt = DateTime.MinValue;

        // Парсинг полученной строки
        public void Parse(string jsonstr)
        {
            // Clearing first means that after an error or a missing array the list is empty, and
            // isActual becomes false.
            Clear();
            var jsonnode = JObject.Parse(jsonstr);
            errorText = ReceiverResponse.ErrorMessage(jsonnode);
            if (errorText != "")
            {
                // Некорректный результат
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray cur;
            int count = 0;
            // If the key is missing, cur is null and the Count access throws. If the value is not
            // an array, the cast throws. Both cases end with count 0 and an empty list.
            try
            {
                cur = (JArray)jsonnode["currency"];
                count = cur.Count;
            }
            catch (Exception)
            {
                cur = null;
                count = 0;
            }
            if (count == 0)
            {
                return;
            }

            int i = -1;
            for (i = 0; i < count; i++)
            {
                var node = cur[i];
                // _currnumber is the entry's position in the server array, starting at 0.
                Add(new SprItemClass()
                {
                    id = (string)node["id"],
                    name = (string)node["text"],
                    _currnumber = i
                });
            }
        }

        public void ParseCurrencyAll(string jsonstr)
        {
            Clear();
            var jsonnode = JObject.Parse(jsonstr);
            errorText = ReceiverResponse.ErrorMessage(jsonnode);
            if (errorText != "")
            {
                // Некорректный результат
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray cur;
            int count = 0;
            try
            {
                cur = (JArray)jsonnode["rates"];
                count = cur.Count;
            }
            catch (Exception)
            {
                cur = null;
                count = 0;
            }
            if (count == 0)
            {
                return;
            }

            int i = -1;
            // A fixed hryvnia entry is inserted ahead of the rates and takes number 0, so server
            // rates are numbered from 1. For two rates the numbers are 0, 1, 2. The entry is added
            // only when the rates array is not empty.
            Add(new SprItemClass()
            {
                id = "980",
                name = "UAH гривня",
                _currnumber = 0
            });
            for (i = 0; i < count; i++)
            {
                var node = cur[i];
                Add(new SprItemClass()
                {
                    id = (string)node["id"],
                    name = (string)node["text"],
                    _currnumber = i + 1
                });
            }
        }

        public void ParseCurrencyAllData(string jsonstr)
        {
            Clear();
            var jsonnode = JObject.Parse(jsonstr);
            errorText = ReceiverResponse.ErrorMessage(jsonnode);
            if (errorText != "")
            {
                // Некорректный результат
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray cur;
            int count = 0;
            try
            {
                cur = (JArray)jsonnode["curr"];
                count = cur.Count;
            }
            catch (Exception)
            {
                cur = null;
                count = 0;
            }
            if (count == 0)
            {
                return;
            }

            int i = -1;
            for (i = 0; i < count; i++)
            {
                var node = cur[i];
                // If "iso" is absent, the cast yields null, and the concatenation treats it as an
                // empty string, so the name starts with a space.
                Add(new SprItemClass()
                {
                    id = (string)node["nbu"],
                    name = (string)node["iso"] + " " + (string)node["name"],
                    _currnumber = i
                });
            }
        }

        // Запросить классификатор
        public void Load(bool reload = false)
        {
            // The three loaders share one cache. A fresh list from any of them makes Load and
            // LoadAllCurrencyAll return early even if it holds a different format.
            if (!reload && isActual)
            {
                // Можно получить из кэша
                return;
            }

            // Освежить кэш
            var parm = new FormUrlEncodedContent(new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("command","currlist"),
                new KeyValuePair<string, string>("appdata[controller]","ClientCard"),
                new KeyValuePair<string, string>("appdata[method]","getCurrList")
            });
            // The call blocks until the reply text is returned, so this method runs synchronously
            // on the caller's thread.
            Receiver rcv = new Receiver();
            string s = rcv.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", parm);
            parm = null;

            Parse(s);

            // An empty array also leaves errorText empty, so the time is recorded even though
            // Count is 0. isActual still stays false in that case.
            if (errorText == "")
            {
                // Фиксируем время загрузки списка
                _lastLoaded = DateTime.Now;
            }
        }

        // Запросить курсы валют
        public void LoadAllCurrency(bool reload = false)
        {
            // The extra equality check rejects a cached list produced by Load or
            // LoadAllCurrencyAll, whose entries have a different shape and no leading hryvnia
            // entry.
            if (!reload && isActual && _ratesLoadedAt == _lastLoaded)
            {
                // Можно получить из кэша
                return;
            }

            // Освежить кэш
            var parm = new FormUrlEncodedContent(new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("cmd","currates"),
                new KeyValuePair<string, string>("appdata[controller]","Client"),
                new KeyValuePair<string, string>("appdata[method]","getCurrates")
            });
            Receiver rcv = new Receiver();
            string s = rcv.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", parm);
            parm = null;

            ParseCurrencyAll(s);

            if (errorText == "")
            {
                // Фиксируем время загрузки списка
                _lastLoaded = DateTime.Now;
                // Copying the same value keeps the check above true until another loader
                // overwrites _lastLoaded.
                _ratesLoadedAt = _lastLoaded;
            }
        }

        public void LoadAllCurrencyAll(bool reload = false)
        {
            if (!reload && isActual)
            {
                // Можно получить из кэша
                return;
            }

            // Освежить кэш
            var parm = new FormUrlEncodedContent(new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("command","currdata"),
                new KeyValuePair<string, string>("appdata[controller]","Client"),
                new KeyValuePair<string, string>("appdata[method]","getCurrData")
            });
            Receiver rcv = new Receiver();
            string s = rcv.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", parm);
            parm = null;

            ParseCurrencyAllData(s);

            if (errorText == "")
            {
                // Фиксируем время загрузки списка
                _lastLoaded = DateTime.Now;
            }
        }
    }
}
