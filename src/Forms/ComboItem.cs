using LocalState = MinoVan.AddIns.Outlook.Configuration.LocalState;

namespace MinoVan.AddIns.Outlook.Forms
{
    /// <summary>
    /// An environment in the dropdown, shown by its name.
    /// </summary>
    public class ComboItem
    {
        public ComboItem(LocalState.EnvironmentType environmentType)
        {
            this.Value = environmentType.ToString();
        }

        public string Value { get; }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
