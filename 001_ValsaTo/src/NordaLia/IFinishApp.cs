namespace NordaLia
{
    /// <summary>
    /// Выход из приложения и закрытия приложения в системе Android и IOS
    /// </summary>
    public interface IFinishApp
    {
        /// <summary>
        /// ExitApp and FinishApp are separate so each platform can close in its own way.
        /// </summary>
        void ExitApp();

        void FinishApp();

    }

}
