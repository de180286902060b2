using MinoVan.AddIns.Outlook.Properties;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MinoVan.AddIns.Outlook.Helpers
{
    public static class Helper
    {
        private const string MeetingIdProperty = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/MeetingId";

        public static void ShowError(string message)
        {
            MessageBox.Show(message, Resources.DIALOG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// The web application's meeting id stored on the appointment, or null when it has none.
        /// </summary>
        public static string GetMeetingIdPropertyValue(this AppointmentItem appointment)
        {
            try
            {
                return appointment.PropertyAccessor.GetProperty(MeetingIdProperty) as string;
            }
            catch (COMException)
            {
                // Outlook throws for a property the item does not have.
                return null;
            }
        }
    }
}
