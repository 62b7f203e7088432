/*
 * Builds a fixed two-entry no/yes reference list. Entry "0" takes its text from the
 * ScheduleExecCreditNo message and entry "1" from ScheduleExecCreditYes, and each row number
 * equals its id. Load clears the list first, so calling it again does not duplicate entries.
 */
using System.Collections.ObjectModel;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Cards.Data;
using Cards.Utils;
using FastReceiver = DalroNo.Receiver;
using SprCollType = System.Collections.ObjectModel.ObservableCollection<DalroNo.SprItemClass>;

namespace Cards.Data
{
    public class ScheduleUseOverdraftClass : ObservableCollection<DalroNo.SprItemClass>
    {
        // =========================================
        public void Load(bool reload = false)
        {
            this.Clear();

            this.Add(new DalroNo.SprItemClass
            {
                _currnumber = 0,
                id = "0",
                name = DalroNo.LocalesClass.GetMessage("ScheduleExecCreditNo"),
            });

            this.Add(new DalroNo.SprItemClass
            {
                _currnumber = 1,
                id = "1",
                name = DalroNo.LocalesClass.GetMessage("ScheduleExecCreditYes"),
            });
        }

    } //class

}
