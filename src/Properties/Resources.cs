/*
 * Gives typed access to the string and bitmap resources embedded under the base name
 * MinoVan.AddIns.Outlook.Properties.Resources. A single ResourceManager is created on first use
 * and reused afterwards. Each property looks up its key again on every read, using Culture.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace MinoVan.AddIns.Outlook.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    // The base name must match the embedded resources' name. Otherwise every
                    // lookup throws MissingManifestResourceException.
                    resourceManager = new ResourceManager("MinoVan.AddIns.Outlook.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceManager;
            }
        }

        /// <summary>
        /// Null unless it is set, and a null culture makes lookups use the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string ABOUTADDIN => ResourceManager.GetString("ABOUTADDIN", Culture);
        internal static string ABOUT_INFO => ResourceManager.GetString("ABOUT_INFO", Culture);
        internal static string ABOUT_MORE => ResourceManager.GetString("ABOUT_MORE", Culture);
        internal static string DIALOG_TITLE => ResourceManager.GetString("DIALOG_TITLE", Culture);
        internal static string ERROR_CANCELEDAUTH => ResourceManager.GetString("ERROR_CANCELEDAUTH", Culture);
        internal static string ERROR_UNEXPECTED => ResourceManager.GetString("ERROR_UNEXPECTED", Culture);
        internal static string LOGOUT_BUTTON => ResourceManager.GetString("LOGOUT_BUTTON", Culture);
        internal static string LOGOUT_COMPLETED => ResourceManager.GetString("LOGOUT_COMPLETED", Culture);
        /// <summary>
        /// GetObject gives null for a missing key, and casting null gives null. A resource that is
        /// not a Bitmap throws InvalidCastException.
        /// </summary>
        internal static Bitmap minovan => (Bitmap)ResourceManager.GetObject("minovan", Culture);
        internal static string SUPPORT_BUTTON => ResourceManager.GetString("SUPPORT_BUTTON", Culture);
        internal static string SUPPORT_CONFIRM => ResourceManager.GetString("SUPPORT_CONFIRM", Culture);
        internal static string SUPPORT_QUESTION => ResourceManager.GetString("SUPPORT_QUESTION", Culture);
    }
}
