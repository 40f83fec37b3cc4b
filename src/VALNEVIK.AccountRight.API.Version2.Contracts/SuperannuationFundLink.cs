using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a superannuation fund.
    /// </summary>
    public class SuperannuationFundLink
    {
        public Guid UID { get; set; }

        public string Name { get; set; }
    }
}
