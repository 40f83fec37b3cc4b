namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of document a form template prints.
    /// </summary>
    public enum FormTemplateType
    {
        Statement,
        Remit,
        Report
    }
}
