using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to an employment classification.
    /// </summary>
    public class EmploymentClassificationLink
    {
        public Guid UID { get; set; }

        public string Name { get; set; }
    }
}
