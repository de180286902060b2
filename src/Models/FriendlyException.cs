/*
 * Exception carrying an error code and display flags. Every constructor sets the code to 1000 and
 * keeps the close button visible, and the stack trace is shown unless the caller passes false.
 */
using System;

namespace MinoVan.AddIns.Outlook.Models
{
    public class FriendlyException : Exception
    {
        public int ErrorCode { get; set; }   
        
        public bool ShowStackTrace { get; set; }

        public bool HideCloseButton { get; set; }

        public FriendlyException() { this.ErrorCode = 1000; this.ShowStackTrace = true; this.HideCloseButton = false; }

        public FriendlyException(string message, bool showStackTrace = true) : base(message) { this.ErrorCode = 1000; this.ShowStackTrace = showStackTrace; this.HideCloseButton = false; }

        public FriendlyException(string message, Exception inner, bool showStackTrace = true) : base(message, inner) { this.ErrorCode = 1000; this.ShowStackTrace = showStackTrace; this.HideCloseButton = false; }
    }
}
