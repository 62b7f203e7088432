namespace NordaLia
{

    /// <summary>
    /// Очистка кэша в системе Android 
    /// </summary>
    public interface IClearCache
    {
        /// <summary>
        /// The device side decides what counts as cache.
        /// </summary>
        void Clear();
    }
}
