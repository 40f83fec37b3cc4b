/*
 * Refers to a tax code by its UID, with its code text alongside.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class TaxCodeLink
    {
        public Guid UID { get; set; }

        public string Code { get; set; }
    }
}
