using log4net;
using log4net.Config;
using System;
using System.IO;
using Microsoft.Office.Interop.Outlook;

namespace MinoVan.AddIns.Outlook
{
    public class ThisAddIn
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(ThisAddIn));

        /// <summary>
        /// Outlook creates the add-in with its Application, and the add-in is then reached through
        /// Globals.ThisAddIn.
        /// </summary>
        public ThisAddIn(Application application)
        {
            this.Application = application;
            Globals.ThisAddIn = this;
        }

        public Application Application { get; }

        /// <summary>
        /// The current user's address, or an empty string when Outlook has none.
        /// </summary>
        public string EmailAddress { get; private set; } = "";

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            XmlConfigurator.Configure(new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(ThisAddIn).Assembly.Location), "log4net.config")));

            this.EmailAddress = this.Application.Session.CurrentUser?.Address ?? "";
            Log.Info("ThisAddIn.ThisAddIn_Startup:EmailAddress:" + this.EmailAddress);
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Log.Info("ThisAddIn.ThisAddIn_Shutdown");
            LogManager.Shutdown();
        }
    }

    internal static class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }
}
