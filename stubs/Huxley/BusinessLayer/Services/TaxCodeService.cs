// Stand-in for Huxley's tax code service. Rows written per tax code:
//   TaxCode                 {RecordId, Uid, ChangeCtr, LastModified, Code, Description, TaxCodeType, Rate, Threshold, LinkedCardId}
//   TaxCodeCollectedAccount {RecordId, ChangeCtr, TaxCodeId, AccountRecordId}   (always; AccountRecordId null for none)
//   TaxCodePaidAccount      {RecordId, ChangeCtr, TaxCodeId, AccountRecordId}   (always; AccountRecordId null for none)
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class TaxCodeService : BusinessObjectService<ITaxCode, TaxCodeObject>, ITaxCodeService
    {
        private const int MaxCodeLength = 3;

        public TaxCodeService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "TaxCode";

        protected override string ObjectName => "tax code";

        public override ITaxCode GetNewItem() => new TaxCodeObject();

        protected override TaxCodeObject Load(JObject row)
        {
            var taxCode = Identify(new TaxCodeObject(), row);
            var id = taxCode.Id;
            taxCode.Code = row.GetString("Code");
            taxCode.Description = row.GetString("Description");
            taxCode.CodeType = row.GetInt("TaxCodeType") ?? 0;
            taxCode.Rate = row.GetDouble("Rate");
            taxCode.Threshold = row.GetDecimal("Threshold");
            taxCode.LinkedCardId = row.GetInt("LinkedCardId");
            taxCode.CollectedAccountId = Rows.Where(Store, "TaxCodeCollectedAccount", "TaxCodeId", id).FirstOrDefault()?.GetInt("AccountRecordId");
            taxCode.PaidAccountId = Rows.Where(Store, "TaxCodePaidAccount", "TaxCodeId", id).FirstOrDefault()?.GetInt("AccountRecordId");
            return taxCode;
        }

        protected override void Validate(TaxCodeObject taxCode, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(taxCode.Code, nameof(ITaxCode.Code));
            errors.MaxLength(taxCode.Code, MaxCodeLength, nameof(ITaxCode.Code));
            if (!string.IsNullOrWhiteSpace(taxCode.Code)
                && ObjectRows.Any(r => r.GetInt("RecordId") != taxCode.Id && string.Equals(r.GetString("Code"), taxCode.Code, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ITaxCode.Code), $"Another tax code has the code {taxCode.Code}.");
            if (taxCode.CodeType.Value == 0)
                errors.Add(ValidationCodes.ValueRequired, nameof(ITaxCode.CodeType), "The tax code type is required.");
            if (taxCode.Rate < 0 || taxCode.Rate > 100)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ITaxCode.Rate), "The rate must be between 0 and 100 percent.");
            CheckAccount(taxCode.CollectedAccountId, nameof(ITaxCode.CollectedAccountId), errors);
            CheckAccount(taxCode.PaidAccountId, nameof(ITaxCode.PaidAccountId), errors);
            if (taxCode.LinkedCardId != null && Rows.ById(Store, "Card", taxCode.LinkedCardId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ITaxCode.LinkedCardId), $"There is no card {taxCode.LinkedCardId}.");
        }

        protected override void Write(TaxCodeObject taxCode, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            row.Set("Code", taxCode.Code);
            row.Set("Description", taxCode.Description);
            row.Set("TaxCodeType", taxCode.CodeType.Value);
            row.Set("Rate", taxCode.Rate);
            row.Set("Threshold", taxCode.Threshold);
            row.Set("LinkedCardId", taxCode.LinkedCardId);
            WriteLinkedAccount("TaxCodeCollectedAccount", id, taxCode.CollectedAccountId);
            WriteLinkedAccount("TaxCodePaidAccount", id, taxCode.PaidAccountId);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            var id = row.GetInt("RecordId").Value;
            var inUse = Rows.IsReferenced(Store, "Account", "TaxCodeRecordId", id)
                        || Rows.IsReferenced(Store, "CustomerSellingDetail", "TaxCodeId", id)
                        || Rows.IsReferenced(Store, "CustomerSellingDetail", "FreightTaxCodeId", id)
                        || Rows.IsReferenced(Store, "SupplierBuyingDetail", "TaxCodeId", id)
                        || Rows.IsReferenced(Store, "SupplierBuyingDetail", "FreightTaxCodeId", id)
                        || Rows.IsReferenced(Store, "TaxTransaction", "TaxCodeId", id)
                        || Rows.IsReferenced(Store, "TaxTransactionComponent", "TaxCodeId", id);
            if (inUse)
                errors.Add(ValidationCodes.RecordInUse, nameof(ITaxCode.Code), "The tax code is used by accounts, cards or transactions.");
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            Rows.DeleteWhere(Store, "TaxCodeCollectedAccount", "TaxCodeId", id);
            Rows.DeleteWhere(Store, "TaxCodePaidAccount", "TaxCodeId", id);
        }

        private void CheckAccount(int? accountId, string propertyName, ValidationErrors errors)
        {
            if (accountId != null && Rows.ById(Store, "Account", accountId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no account {accountId}.");
        }

        /// <summary>Every tax code has its collected and paid account rows (the tax code queries read both); no account: null.</summary>
        private void WriteLinkedAccount(string entity, int taxCodeId, int? accountId)
        {
            var link = Rows.Where(Store, entity, "TaxCodeId", taxCodeId).FirstOrDefault();
            if (link == null)
            {
                link = Rows.New(Store, entity);
                link.Set("TaxCodeId", taxCodeId);
            }
            else
            {
                link.Set("ChangeCtr", ChangeCounters.Next());
            }
            link.Set("AccountRecordId", accountId);
        }
    }
}
