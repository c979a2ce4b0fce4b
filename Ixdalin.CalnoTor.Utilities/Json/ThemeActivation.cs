namespace Ixdalin.CalnoTor.Utilities.Json
{
    /// <summary>
    /// ThemeActivation class structure
    /// </summary>
    public class ThemeActivation
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="app">App name</param>
        /// <param name="theme">Theme name</param>
        public ThemeActivation(string app, string theme)
        {
            // There is no parameterless constructor, so instances come only from here, with both
            // values supplied by the caller.
            this.app = app;
            this.theme = theme;
        }

        /// <summary>
        /// Gets or sets application name.
        /// </summary>
        public string app { get; set; } = default!;

        /// <summary>
        /// Gets or sets theme name.
        /// </summary>
        public string theme { get; set; } = default!;
    }
}
