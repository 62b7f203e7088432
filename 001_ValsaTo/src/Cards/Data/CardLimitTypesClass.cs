/*
 * Fills the list with two fixed limit periods, day and month, under localized names. The reload
 * argument is ignored, and every call rebuilds the list.
 */
using System.Collections.ObjectModel;

using DalroNo;

namespace Cards.Data
{
    public class CardLimitTypesClass : ObservableCollection<SprItemClass>
    {
        public void Load(bool reload=false)
        {
            Clear();
            Add(new SprItemClass() { _currnumber = 0, id = "day", name = LocalesClass.GetMessage("Type_day") });
            Add(new SprItemClass() { _currnumber = 1, id = "month", name = LocalesClass.GetMessage("Type_month") });
        }
    }
}
