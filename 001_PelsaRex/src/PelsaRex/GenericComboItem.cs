namespace PelsaRex
{
    /// <summary>
    /// An entry of a combo box: the value it stands for (Code), the localised text it shows (Name)
    /// and, where the list needs to find an entry again, a fixed identifier (Id).
    /// </summary>
    public class GenericComboItem
    {
        public GenericComboItem()
        {
        }

        public GenericComboItem(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
