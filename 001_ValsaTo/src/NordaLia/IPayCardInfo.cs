namespace NordaLia
{
    /// <summary>
    /// Вызов карты 
    /// </summary>
    public interface IPayCardInfo
    {
        /// <summary>
        /// Returns the scanned card data as text.
        /// </summary>
        string GetInfo();
    }
}
