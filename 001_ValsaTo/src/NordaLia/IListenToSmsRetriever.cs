namespace NordaLia
{
    /// <summary>
    /// Получение смс в системе Android 
    /// </summary>
    public interface IListenToSmsRetriever
    {
        /// <summary>
        /// Starts waiting for an incoming code SMS on the device side.
        /// </summary>
        void ListenToSmsRetriever();
    }
}
