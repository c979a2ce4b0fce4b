namespace Ixdalin.CalnoTor.Utilities.Json
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Swagger schema: CalnoTor-Auth-Service - PageAuthorization
    /// </summary>
    public class PageAuthorization
    {
        /// <summary>
        /// Default constructor for automatic deserialization
        /// </summary>
        public PageAuthorization() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url">The relative url of the page</param>
        /// <param name="matchFullUrl">Whether <paramref name="url"/> requires an exact match</param>
        /// <param name="canAccessPage">Whether to allow access to the specific page</param>
        /// <param name="canEditPage">Whether the page may be edited</param>
        public PageAuthorization(string url, bool matchFullUrl, bool canAccessPage, bool canEditPage)
        {
            // When built through the parameterless constructor, every flag starts false and url
            // null, so an absent key never grants access or edit rights. The flags are
            // independent; nothing here ties canEditPage to canAccessPage.
            this.url = url;
            this.matchFullUrl = matchFullUrl;
            this.canAccessPage = canAccessPage;
            this.canEditPage = canEditPage;
        }

        /// <summary>
        /// Relative url of the page.
        /// </summary>
        public string? url { get; set; }

        /// <summary>
        /// Whether the url requires an exact match.
        /// </summary>
        public bool matchFullUrl { get; set; }

        /// <summary>
        /// Whether to allow access to the specific page.
        /// </summary>
        public bool canAccessPage { get; set; }

        /// <summary>
        /// Whether the page may be edited.
        /// </summary>
        public bool canEditPage { get; set; }
    }
}
