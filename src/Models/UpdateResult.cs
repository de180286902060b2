/*
 * A type with no members, used as a result that carries no content.
 */
namespace MinoVan.AddIns.Outlook.Models
{
    public class UpdateResult
    {
    }
}
