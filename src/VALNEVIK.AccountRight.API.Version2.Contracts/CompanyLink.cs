namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The employer named on a pay advice.
    /// </summary>
    public class CompanyLink
    {
        public string CompanyName { get; set; }

        /// <summary>
        /// Holds whichever of the employer's ABN or TFN is given.
        /// </summary>
        public string ABNOrTFN { get; set; }
    }
}
