/*
 * Names the kinds of Exchange deployment; zero means not yet determined.
 */
namespace MinoVan.AddIns.Outlook.Enums
{
    public enum ExchangeVersion
    {
        Undefined = 0, ExchangeOnline = 1, ExchangeOnPremises = 2
    }
}
