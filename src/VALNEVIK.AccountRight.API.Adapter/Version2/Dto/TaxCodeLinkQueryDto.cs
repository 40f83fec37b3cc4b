/*
 * Holds the incoming tax code row and the pair GetTaxCodeLinks builds from it: a TaxCodeLink plus
 * its TaxCodeType.
 */
using System;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    internal class TaxCodeLinkAndType
    {
        /// <summary>
        /// CZZZNone is the type left on the key-0 entry that GetTaxCodeLinks adds with this
        /// constructor.
        /// </summary>
        public TaxCodeLinkAndType()
        {
            TaxCodeType = TaxCodeType.CZZZNone;
        }

        public TaxCodeLink TaxCodeLink { get; set; }
        public TaxCodeType TaxCodeType { get; set; }
    }

    public class TaxCodeLinkQueryDto
    {
        public int RecordId { get; set; }

        public Guid Uid { get; set; }

        public string Code { get; set; }
        /// <summary>
        /// Stored as an int and cast to the TaxCodeType enum by GetTaxCodeLinks.
        /// </summary>
        public int TaxCodeType { get; set; }
    }
}
