namespace ValsaTo
{
    /// <summary>
    /// FCM интерфейс в системе Android и IOS
    /// </summary>
    public interface IFCM
    {
        /// <summary>
        /// Device token that the push service uses to address this app.
        /// </summary>
        string Token { get; }        
          
        void Subscribe(string[] topics);

        void Subscribe(string topic);

        /// <summary>
        /// Removes every topic subscription, for example on logout.
        /// </summary>
        void UnsubscribeAll();

        void Unsubscribe(string topic);
    }
}
