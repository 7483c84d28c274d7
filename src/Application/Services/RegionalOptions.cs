namespace Application.Services
{
    /// <summary>
    /// Regional settings for a deployment (country, currency, time zone), bound from configuration.
    /// </summary>
    public class RegionalOptions
    {
        /// <summary>
        /// Configuration section these settings bind from. The defaults below apply when a key is
        /// absent.
        /// </summary>
        public const string SectionName = "Regional";

        public string Country { get; set; } = "IN";

        public string CurrencyCode { get; set; } = "INR";

        public string CurrencySymbol { get; set; } = "₹";

        /// <summary>
        /// IANA time zone id.
        /// </summary>
        public string TimeZoneId { get; set; } = "Asia/Kolkata";
    }
}
