/*
 * Refers to a job by its UID and also carries the job's number and name.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class JobLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }
    }
}
