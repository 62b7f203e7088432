namespace ValsaTo
{
    /// <summary>
    /// Модель Контактов FCM пакета
    /// </summary>
    public class PhoneContactInfo
    {
        /// <summary>
        /// Identifier of the contact as the device side reports it, kept as text.
        /// </summary>
        public string PhoneContactID { get; set;  }

        public string ContactName { get; set; }

        public string ContactNumber  { get; set; }
    }
}
