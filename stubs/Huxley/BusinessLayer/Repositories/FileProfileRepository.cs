// Stand-in for Huxley's file profile repository: the company file's profile from its FileProfile row.
using System;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Repositories
{
    public sealed class FileProfileRepository
    {
        public ISAPIFileProfile GetCompanyFileProfile(IUnitOfWork unitOfWork)
        {
            if (unitOfWork?.Store == null)
                throw new ArgumentNullException(nameof(unitOfWork));
            return GetCompanyFileProfile(unitOfWork.Store);
        }

        /// <summary>The FileProfile row's ComplianceRegion ("AU" or "NZ"; none: AU) and FeatureSetMask (none: 0).</summary>
        internal ISAPIFileProfile GetCompanyFileProfile(CompanyFileStore store)
        {
            lock (store.SyncRoot)
            {
                var row = store.Rows("FileProfile").FirstOrDefault();
                var regionText = row?.GetString("ComplianceRegion");
                var region = string.IsNullOrWhiteSpace(regionText)
                    ? ComplianceRegion.AU
                    : (ComplianceRegion)Enum.Parse(typeof(ComplianceRegion), regionText.Trim(), true);
                return new FileProfile(region, row?.GetInt("FeatureSetMask") ?? 0);
            }
        }

        private sealed class FileProfile : ISAPIFileProfile
        {
            public FileProfile(ComplianceRegion complianceRegion, int featureSetMask)
            {
                ComplianceRegion = complianceRegion;
                FeatureSetMask = featureSetMask;
            }

            public ComplianceRegion ComplianceRegion { get; }

            public int FeatureSetMask { get; }
        }
    }
}
