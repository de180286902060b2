/*
 * Declares a callback signature for ribbon events that receives only the sender.
 */
namespace MinoVan.AddIns.Outlook.UI
{
    public delegate void RibbonEventHandler(object sender);
}
