/*
 * Keeps the list of payment schedule types from the server and reuses it for about an hour. Load
 * posts the PaymentSchedule/scheduleTypes request and passes the JSON reply to Parse. Parse clears
 * the list and rebuilds it from the "scheds" array. Load records the load time only when no error
 * came back. AssignTo and AsSprCollection call Load first, then copy each entry's id, name and row
 * number into a reference-item collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Cards.Data;
using Cards.Utils;
using FastReceiver = DalroNo.Receiver;
using SprCollType = System.Collections.ObjectModel.ObservableCollection<DalroNo.SprItemClass>;
using System.ComponentModel;

namespace Cards.Data
{
    public class ScheduleTypesClass : ObservableCollection<ScheduleTypeClass>, INotifyPropertyChanged
    {
        // =========================================
        private int _ageActualHours = 1;
        /// <summary>
        /// Whole hours since the last successful load, truncated by the cast, so 1.9 hours gives 1.
        /// While _lastLoaded is still MinValue the span is huge, but isActual checks Count first.
        /// </summary>
        private long ageLoadedHours { get { return (long)(DateTime.Now.Subtract(_lastLoaded).TotalHours); } }
        private DateTime _lastLoaded = DateTime.MinValue;

        // =========================================
        public bool isActual
        {
            get
            {
                // The list is fresh only when it is non-empty and its truncated age is at most 1.
                // Data loaded 110 minutes ago still counts as actual; at 120 minutes it does not.
                // An empty reply never counts as actual, so the next Load asks the server again.
                return ((this.Count > 0) && (ageLoadedHours <= _ageActualHours));
            }
        }

        public string errorText { get; set; } = "";

        // =========================================
        public void Parse(string jsonstr)
        {
            // The list is cleared before parsing, so after a server error or a reply without
            // schedules it stays empty.
            this.Clear();

            JObject parsresult = JObject.Parse(jsonstr);

            errorText = ReceiverResponse.ErrorMessage(parsresult);
            if (errorText != "")
            {
                ValsaTo.App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray arr = null;
            int cnt = 0;
            try
            {
                // A missing "scheds" key makes arr null, and then Count throws. A value that is
                // not an array makes the cast throw. Both exceptions are caught and leave the list
                // empty.
                arr = (JArray)parsresult["scheds"];
                cnt = arr.Count;
            }
            catch (Exception ex) { arr = null; cnt = 0; }
            if (cnt == 0) return;

            int row = -1;
            for (row = 0; row < cnt; ++row)
            {
                JToken vt = arr[row];

                this.Add(new ScheduleTypeClass
                {
                    id = (string)vt["id"],
                    name = (string)vt["name"],
                    dow = (string)vt["dow"],
                    dom = (string)vt["dom"],
                    _currnum = row,
                });
            }
        }

        // =========================================
        public void Load(bool reload = false)
        {
            if (!reload && isActual)
            {
                return;
            }

            var content = new FormUrlEncodedContent(new[]
            {
                    new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"),
                    new KeyValuePair<string, string>("appdata[method]"  , "scheduleTypes"),
                });

            FastReceiver _fpReceiver = new FastReceiver();
            string jsonstr = _fpReceiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            this.Parse(jsonstr);

            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
        }

        // =========================================
        public void AssignTo(SprCollType sprCollection)
        {
            // в качестве справочника
            Load(false);

            // Load(false) above may go to the server. Items are appended, so entries already in
            // sprCollection remain.
            foreach (var vt in this)
            {
                sprCollection.Add(new DalroNo.SprItemClass
                {
                    _currnumber = vt._currnum,
                    id = vt.id,
                    name = vt.name,
                });
            }
        }

        // =========================================
        public SprCollType AsSprCollection()
        {
            SprCollType sprCollection = new SprCollType();
            AssignTo(sprCollection);
            return sprCollection;
        }

    } //class

}
