/*
 * Holds one shared instance of each data collection for the whole app. Every page therefore reads
 * the same lists, and each list's load timestamp, and so its caching, lasts across pages.
 */
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cards.Data
{
    public static class All
    { // глобальный пакет дочерних классов, связанных с данным классом
        public static CardRuleTypesClass CardRuleTypes { get; set; } = new CardRuleTypesClass();
        public static CardLimitTypesClass CardLimitTypes { get; set; } = new CardLimitTypesClass();
        public static ScheduleFirstClass ScheduleFirst { get; set; } = new ScheduleFirstClass();
        public static ScheduleDOWClass ScheduleDOW { get; set; } = new ScheduleDOWClass();
        public static ScheduleDOMClass ScheduleDOM { get; set; } = new ScheduleDOMClass();
        public static CardBlockingReasonsClass CardBlockingReasons { get; set; } = new CardBlockingReasonsClass();
        public static WorldCurrenciesClass WorldCurrencies { get; set; } = new WorldCurrenciesClass();
        public static WorldCountriesClass WorldCountries { get; set; } = new WorldCountriesClass();
        public static CardCurrenciesClass CardCurrencies { get; set; } = new CardCurrenciesClass();
        /// <summary>
        /// A second CardCurrenciesClass instance, separate from CardCurrencies, so card and account
        /// currencies are cached independently.
        /// </summary>
        public static CardCurrenciesClass AccountCurrencies { get; set; } = new CardCurrenciesClass();
        public static ScheduleTypesClass ScheduleTypes { get; set; } = new ScheduleTypesClass();
public static ScheduleUseOverdraftClass ScheduleUseOverdraft { get; set; } = new ScheduleUseOverdraftClass();
public static CardsClass Cards { get; set; } = new CardsClass();
        /// <summary>
        /// Cards and CardsLst are distinct CardsClass instances, and loading one does not fill the
        /// other.
        /// </summary>
        public static CardsClass CardsLst { get; set; } = new CardsClass();
        public static AccountsClass Accounts { get; set; } = new AccountsClass();
        /// <summary>
        /// A plain field, unlike its neighbours. Assigning any of these members replaces the
        /// instance and drops whatever it had loaded.
        /// </summary>
        public static PaySourcesClass PaySources = new PaySourcesClass();
        public static DalroNo.InputSourceItemClass Sources { get; set; } = new DalroNo.InputSourceItemClass();
    }
}
