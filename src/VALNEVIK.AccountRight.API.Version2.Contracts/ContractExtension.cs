namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// Fields of a contract that belong to one region: whether this side supports them and whether the caller understands them.
    /// </summary>
    public class ContractExtension
    {
        public bool ExtensionIsInternallySupported { get; set; }

        public bool ExtensionIsExternallyUnderstood { get; set; }
    }
}
