namespace NordaLia
{
    /// <summary>
    /// Names for the messages sent between the shared code and the device side.
    /// </summary>
    public enum Events
    {
        ///<summary>
        /// Смс пришло 
        /// </summary>
        SmsRecieved
    }

}
