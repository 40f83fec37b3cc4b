namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A labelled value of a contact, such as an identifier, a custom list selection or a custom field.
    /// </summary>
    public class Identifier
    {
        public string Label { get; set; }

        public string Value { get; set; }
    }
}
