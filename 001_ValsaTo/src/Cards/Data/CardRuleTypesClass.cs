/*
 * Fills a bindable list with three fixed rule-type entries numbered 0 to 2. Each entry's name
 * comes from LocalesClass.GetMessage, called with the same key that serves as its id.
 */
using System.Net.Http;
using System.Collections.ObjectModel;

using Newtonsoft.Json.Linq;


using DalroNo;

namespace Cards.Data
{
    public class CardRuleTypesClass : ObservableCollection<SprItemClass>
    { 
        public void Load(bool reload = false)
        {
            // Clearing first stops repeated calls from stacking duplicate copies of the three
            // entries.
            Clear();

            Add(new SprItemClass() { _currnumber = 0, id = "RuleType_Internet", name = LocalesClass.GetMessage("RuleType_Internet") });
            Add(new SprItemClass() { _currnumber = 1, id = "RuleType_Country", name = LocalesClass.GetMessage("RuleType_Country") });
            Add(new SprItemClass() { _currnumber = 2, id = "RuleType_Currency", name = LocalesClass.GetMessage("RuleType_Currency") });
        }
    }
}
