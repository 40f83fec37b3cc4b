/*
 * Loads the tax codes of one company file once, keyed by Id, and answers every lookup from that
 * in-memory set: a region-based default Id, a search by UID, or searches by code or UID that raise
 * validation errors for the caller. No method goes back to the service after construction, so
 * codes changed later are not seen by an existing instance.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Utilities.Reflection;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class TaxCodeLookup
    {
        private readonly ApiCompanyFile _accountRightCompanyFile;
        private readonly IDictionary<int, ITaxCode> _taxCodes;

        public TaxCodeLookup(ApiCompanyFile accountRightCompanyFile)
        {
            _accountRightCompanyFile = accountRightCompanyFile;
            var taxCodeService = accountRightCompanyFile.CreateService<ITaxCodeService>();
            // ToDictionary throws ArgumentException if the service returns two codes with the same
            // Id.
            _taxCodes = taxCodeService.GetAllItems().ToDictionary(a => a.Id, a => a);
        }

        public int GetDefaultTaxCodeId()
        {
            var code = string.Empty;
            var rate = 0.0;

            // Only Australia and New Zealand set a preferred code and rate; every other region
            // keeps the initial values.
            switch (_accountRightCompanyFile.CompanyFile.ProductProfile.ComplianceRegion)
            {
                case Huxley.API.Configuration.ComplianceRegion.Australia:
                    {
                        code = "GST";
                        rate = 10;
                        break;
                    }
                case Huxley.API.Configuration.ComplianceRegion.NewZealand:
                    {
                        code = "S15";
                        rate = 15;
                        break;
                    }
            }

            // Three lookups chained through Maybe: a code named exactly as the region's preferred
            // one (case-sensitive, unlike the string overload of GetTaxCode), then a sale code
            // with the preferred rate, then the first code in the dictionary. Example: a New
            // Zealand file with no S15 but a sale code at 15 yields that code's Id. First throws
            // if the file has no tax codes.
            return _taxCodes.Select(t => t.Value).FirstOrDefault(t => t.Code == code).Maybe(t => t.Id,
                () => _taxCodes.Select(t => t.Value).FirstOrDefault(t => t.CodeType == TaxCodeType.Sale && t.Rate.CompareTo(rate) == 0).Maybe(t => t.Id,
                    () => _taxCodes.Select(t => t.Value).First().Id));
        }

        public IDictionary<int, ITaxCode> TaxCodes
        {
            get { return _taxCodes; }
        }

        public ITaxCode GetTaxCode(Guid taxCodeUID)
        {
            // Casts every code to ISAPITaxCode, so a code of another type throws
            // InvalidCastException; returns null when no UID matches, and SingleOrDefault throws
            // if two match.
            return _taxCodes.Values.Cast<ISAPITaxCode>().SingleOrDefault(t => Equals(t.UID.GetValueOrDefault(), taxCodeUID));
        }

        /// <summary>
        /// Unlike the UID overload above, a missing or ambiguous code becomes a validation error
        /// against the field named by fieldName, so callers get either a tax code or an exception,
        /// never null.
        /// </summary>
        public ITaxCode GetTaxCode<T>(string taxCodeId, Expression<Func<T, string>> fieldName)
        {
            var taxCode = default(ITaxCode);

            try
            {
                // Matching ignores case under the invariant culture, so "gst" finds "GST"; two
                // codes equal under that rule make SingleOrDefault throw.
                taxCode = _taxCodes.Values.SingleOrDefault(t => string.Equals(t.Code, taxCodeId, StringComparison.InvariantCultureIgnoreCase));
            }
            catch (InvalidOperationException)
            {
                //MULTIPLE taxcodes mateched
                var result = new ValidationResult(ValidationErrorCodes.InvalidValue, ObjectDescriber.GetName(fieldName));
                throw new ValidationException(new[] { result });
            }

            if (taxCode == null)
            {
                var result = new ValidationResult(ValidationErrorCodes.TaxCodeNotFound, ObjectDescriber.GetName(fieldName));
                throw new ValidationException(new[] { result });
            }

            return taxCode;
        }

        /// <summary>
        /// Same validation behaviour as the code overload, but matching on UID as GetTaxCode(Guid)
        /// does, including its cast to ISAPITaxCode.
        /// </summary>
        public ITaxCode GetTaxCode<T>(Guid taxCodeUID, Expression<Func<T, Guid>> fieldName)
        {
            var taxCode = default(ITaxCode);

            try
            {
                taxCode = _taxCodes.Values.Cast<ISAPITaxCode>().SingleOrDefault(t => Equals(t.UID.GetValueOrDefault(), taxCodeUID));
            }
            catch (InvalidOperationException)
            {
                //MULTIPLE taxcodes mateched
                var result = new ValidationResult(ValidationErrorCodes.InvalidValue, ObjectDescriber.GetName(fieldName));
                throw new ValidationException(new[] { result });
            }

            if (taxCode == null)
            {
                var result = new ValidationResult(ValidationErrorCodes.TaxCodeNotFound, ObjectDescriber.GetName(fieldName));
                throw new ValidationException(new[] { result });
            }

            return taxCode;
        }
    }
}
