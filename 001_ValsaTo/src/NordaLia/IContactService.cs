using ValsaTo;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NordaLia
{

    /// <summary>
    /// Получение контактного лица в системе Android 
    /// </summary>
    public interface IContactService
    {
        /// <summary>
        /// Returns only contacts that match the given ids, as filtered by the device side.
        /// </summary>
        Task<List<PhoneContactInfo>> GetAllPhoneContactsAsync(IEnumerable<int> filterIds = null);
        
    }
}
