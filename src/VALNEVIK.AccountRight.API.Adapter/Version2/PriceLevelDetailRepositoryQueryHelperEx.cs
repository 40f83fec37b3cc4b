/*
 * Reads the price level rows with a raw query and turns each into a PriceLevelDetail. Its Name is
 * "PriceLevel" plus a letter picked by LevelIndex, its Value is the stored name, and its
 * RowVersion comes from the change counter.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PriceLevelDetailRepositoryQueryHelperEx : QueryHelperEx<PriceLevelDetail>
    {
        /// <summary>
        /// LevelIndex is 1-based: 1 maps to A and gives "PriceLevelA", 3 gives "PriceLevelC"; an
        /// index below 1 or above 26 throws IndexOutOfRangeException.
        /// </summary>
        private static char[] Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

        public PriceLevelDetailRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IEnumerable<PriceLevelDetail> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            List<PriceLevelDetailDto> dtos;
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // The rows are fetched into a list before the adapter is disposed, so the lazy
                // projection below runs only over in-memory data.
                dtos = adapter.FetchQuery<PriceLevelDetailDto>(PriceLevelDetailsQuery());
            }

            return dtos.Select(pld => new PriceLevelDetail()
            {
                Name = $"PriceLevel{Alphabet[pld.LevelIndex - 1]}",
                Value = pld.Name,
                RowVersion = pld.ChangeCtr.ToLong()
            });
        }
    }
}
