/*
 * Wraps a result of type T with success and error details in one shape. The first two constructors
 * mark success. The exception constructor marks failure, copies the message and stack trace, and
 * sets FriendlyError and ErrorCode only for a FriendlyException; otherwise ErrorCode stays zero.
 */
using System;
using System.Runtime.Serialization.Json;

namespace MinoVan.AddIns.Outlook.Models
{
    public class JsonWrapper<T>
    {
        public JsonWrapper()
        {
            this.Content = default(T);
            this.Success = true;
        }

        public JsonWrapper(T content)
        {
            this.Content = content;
            this.Success = true;
        }

        /// <summary>
        /// The display flags come from these arguments, not from a FriendlyException's own
        /// ShowStackTrace and HideCloseButton.
        /// </summary>
        public JsonWrapper(Exception ex, bool showStackTrace = true, bool hideCloseButton = false)
        {
            this.ErrorMessage = ex.Message;
            this.StackTrace = ex.StackTrace;
            this.Success = false;
            this.FriendlyError = false;
            this.ShowStackTrace = showStackTrace;
            this.HideCloseButton = hideCloseButton;

            if (ex is FriendlyException)
            {
                var fEx = ex as FriendlyException;
                this.FriendlyError = true;
                this.ErrorCode = fEx.ErrorCode;
            }
        }

        public T Content { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
        public bool FriendlyError { get; set; }
        public bool ShowStackTrace { get; set; }
        public bool HideCloseButton { get; set; }
        public Int32 ErrorCode { get; set; }
    }
}
