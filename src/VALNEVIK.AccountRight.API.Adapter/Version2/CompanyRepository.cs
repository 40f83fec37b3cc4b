/*
 * Reads a company file's company-info record and maps it to the API Company contract. The public
 * repository constructor builds a CompanyRepositoryQueryHelper and passes it, with the log writer,
 * to the readable base class. The helper supplies the column query, the mapping delegate and the
 * identifier and predicate hooks. Mapping first looks up the file's compliance region and copies
 * the record's fields. For NZ it moves the tax number into GST registration and the ABN into
 * company registration, then blanks the other tax and registration fields. Read-only status and
 * serial number come from a licence repository created for each call.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using ICompany = VALNEVIK.Huxley.API.Entities.ICompany;
using Company = VALNEVIK.AccountRight.API.Version2.Contracts.Company;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CompanyRepository : ReadableAccountRightRepository2<ICompany, CompanyInfoEntity, Company>
    {
        /// <summary>
        /// The public constructor chains to the internal one with a helper built on the same log
        /// writer; the internal one lets any IRepositoryQueryHelper2 be supplied instead.
        /// </summary>
        public CompanyRepository(IApiRequestLogWriter requestLogWriter) : this(new CompanyRepositoryQueryHelper(requestLogWriter), requestLogWriter) { }
        internal CompanyRepository(IRepositoryQueryHelper2<CompanyInfoEntity, Company> queryHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)  { }
    }

    internal class CompanyRepositoryQueryHelper : QueryHelperBase2<CompanyInfoEntity, Company>
    {
        public CompanyRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        /// <summary>
        /// Returns Guid.Empty for every entity, whatever its field values.
        /// </summary>
        protected override Guid GetEntityIdentifier(CompanyInfoEntity huxleyEntity)
        {
            return default(Guid);
        }

        public override Func<CompanyInfoEntity, ApiCompanyFile, Company> MapHuxleyLLBLEntityToApiEntity
        {
            get
            {
                return (_huxleyEntity, _companyFile) =>
                {
                    // The region is read once, before the object is built; it drives the NZ branch
                    // below and is stored on the result.
                    var region = CompanyFileHelper.GetComplianceRegion(_companyFile);

                    // GSTRegistrationNumber and CompanyRegistrationNumber start empty and ReadOnly
                    // starts false; later steps may replace them.
                    var c = new Company
                    {
                        RowVersion = _huxleyEntity.ChangeCtr.ToLong(),
                        CompanyName = _huxleyEntity.CompanyName,
                        Address = _huxleyEntity.Address,
                        PhoneNumber = _huxleyEntity.Phone,
                        FaxNumber = _huxleyEntity.Fax,
                        EmailAddress = _huxleyEntity.Email,
                        ABNOrTFN = _huxleyEntity.Abn,
                        ABNBranch = _huxleyEntity.Abnbranch,
                        ACN = _huxleyEntity.CompanyNumber,
                        SalesTaxNumber = _huxleyEntity.TaxNumber,
                        PayeeNumber = _huxleyEntity.MpspayeeNumber,
                        GSTRegistrationNumber = string.Empty,
                        CompanyRegistrationNumber = string.Empty,
                        ReadOnly = false
                    };

                    // NZ example: TaxNumber "A" and Abn "B" give GSTRegistrationNumber "A" and
                    // CompanyRegistrationNumber "B", with SalesTaxNumber, ABNOrTFN, ABNBranch, ACN
                    // and PayeeNumber emptied; the copies must run before the clearing or they
                    // would copy empty strings.
                    if (region == ComplianceRegion.NZ)
                    {
                        c.GSTRegistrationNumber = c.SalesTaxNumber;
                        c.CompanyRegistrationNumber = c.ABNOrTFN;
                        c.SalesTaxNumber = string.Empty;
                        c.ABNOrTFN = string.Empty;
                        c.ABNBranch = string.Empty;
                        c.ACN = string.Empty;
                        c.PayeeNumber = string.Empty;
                    }

                    // This replaces the false set in the initializer, for every region.
                    c.ReadOnly = GetCompanyFileLicenseReadOnlyStatus(_companyFile);
                    c.Region = region;
                    c.SerialNumber = GetCompanyFileLicenseSerialNumber(_companyFile);

                    return c;
                };
            }
        }

        /// <summary>
        /// A new licence repository is created on each call, so each mapped company constructs two
        /// of them, one here and one for the serial number.
        /// </summary>
        public bool GetCompanyFileLicenseReadOnlyStatus(ApiCompanyFile accountRightCompanyFile)
        {
            var licenceRepository = new CompanyFileLicenceRepository();
            return licenceRepository.IsReadOnly(accountRightCompanyFile);
        }

        public string GetCompanyFileLicenseSerialNumber(ApiCompanyFile accountRightCompanyFile)
        {
            var licenceRepository = new CompanyFileLicenceRepository();
            return licenceRepository.GetSerialNumber(accountRightCompanyFile);
        }
        
        /// <summary>
        /// Returns null for any id; the id is not read.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id)
        {
            return null;
        }

        /// <summary>
        /// Include limits the fetched columns to those listed, so a field the mapping reads must
        /// also be added here or it will not be loaded.
        /// </summary>
        public override EntityQuery<CompanyInfoEntity> GetApiEntityQuery()
        {
            return new QueryFactory().CompanyInfo
                .Include(
                CompanyInfoFields.ChangeCtr,
                CompanyInfoFields.Abn,
                CompanyInfoFields.Abnbranch,
                CompanyInfoFields.Address,
                CompanyInfoFields.CompanyName,
                CompanyInfoFields.CompanyNumber,
                CompanyInfoFields.Email,
                CompanyInfoFields.MpspayeeNumber,
                CompanyInfoFields.Phone,
                CompanyInfoFields.Fax,
                CompanyInfoFields.RecordId,
                CompanyInfoFields.TaxNumber);
        }
    }
}
