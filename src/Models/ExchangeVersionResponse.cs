/*
 * Response body with a single flag saying whether Exchange Online is in use.
 */
namespace MinoVan.AddIns.Outlook.Models
{
    public class ExchangeVersionResponse
    {
        public bool IsExchangeOnline { get; set; }
    }
}
