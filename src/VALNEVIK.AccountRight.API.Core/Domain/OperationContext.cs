namespace VALNEVIK.AccountRight.API.Core.Domain
{
    /// <summary>
    /// How a write is carried out: with <see cref="WarningsAsErrors"/>, business warnings fail the write as errors do.
    /// </summary>
    public class OperationContext
    {
        public bool WarningsAsErrors { get; set; }
    }
}
