using System.Collections.Generic;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class ApiAdapter : DataAccessAdapter, IApiAdapter
    {
        /// <summary>
        /// Connects with the company file's connection string. A failed dispose throws, since
        /// preventThrowOnFailedDispose is false.
        /// </summary>
        public ApiAdapter(ApiCompanyFile companyFile)
            : base(companyFile.ConnectionString, preventThrowOnFailedDispose: false)
        {
            // Set the parameterized prefetch path threshold to 200.
            // This means that related entities which are desribes using nested prefetch paths will, if their total result
            // size is above or at the threshold, be fetched per relation, using a parameterized query, instead of using an IN () clause.
            ParameterisedPrefetchPathThreshold = 200;

            // Set the compatibility level depending on where the company file is hosted
            CompatibilityLevel = companyFile.IsCloudCompanyFile ? SqlServerCompatibilityLevel.SqlServer2005 : SqlServerCompatibilityLevel.SqlServer2012;
        }

        public List<TElement> FetchQuery<TElement>(DynamicQuery<TElement> query)
        {
            // Called statically through the interface cast, so this call does not bind to this
            // same-named method and recurse.
            return AdapterExtensionMethods.FetchQuery<TElement>((IDataAccessAdapter)this, query);
        }
    }
}
