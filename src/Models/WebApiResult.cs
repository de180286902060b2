/*
 * Generic result that pairs a success flag with content of any type.
 */
namespace MinoVan.AddIns.Outlook.Models
{
    public class WebApiResult<T>
    {
        public bool Success { get; set; }
        public T Content { get; set; }
    }
}
