using System;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class CurrencyLookup
    {
        /// <summary>
        /// The record id and code of the currency the UID names (no row when there is none).
        /// </summary>
        public static DynamicQuery<CurrencyFieldsQueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException for a non-GUID key. There is no From clause, so
            // the source comes from the CurrencyFields used in the projection and filter.
            return new QueryFactory().Create()
                .Select(() => new CurrencyFieldsQueryEntity
                {
                    RecordId = CurrencyFields.RecordId.ToValue<int?>(),
                    Code = CurrencyFields.Code.ToValue<string>()
                })
                .Where(CurrencyFields.Uid == Guid.Parse(surrogateKey));
        }
    }
}
