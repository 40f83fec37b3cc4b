// Stand-in for Huxley's currency service. Row per currency:
//   Currency {RecordId, Uid, ChangeCtr, LastModified, Code (3 letters), Name, ManualExchangeRate, IsLocalCurrency}
// (a row with "CurrencyCode" instead of "Code" is read as having that code). The local currency's rate is 1; a currency
// that is the local one or that accounts, transactions or orders use (their ForeignCurrencyId) cannot be deleted.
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
    internal sealed class CurrencyService : BusinessObjectService<ICurrency, CurrencyObject>, ICurrencyService
    {
        private static readonly string[] UsedBy = { "Account", "BusinessEvent", "SaleOrder", "PurchaseOrder" };

        public CurrencyService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "Currency";

        protected override string ObjectName => "currency";

        public override ICurrency GetNewItem() => new CurrencyObject();

        /// <summary>The code of a Currency row; null for no row.</summary>
        internal static string CodeOf(JObject row) => row == null ? null : row.GetString("Code") ?? row.GetString("CurrencyCode");

        protected override CurrencyObject Load(JObject row)
        {
            var currency = Identify(new CurrencyObject(), row);
            currency.Code = CodeOf(row);
            currency.Name = row.GetString("Name");
            currency.ManualExchangeRate = row["ManualExchangeRate"] == null ? 1m : row.GetDecimal("ManualExchangeRate");
            return currency;
        }

        protected override void Validate(CurrencyObject currency, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(currency.Code, "Code");
            if (!string.IsNullOrWhiteSpace(currency.Code))
            {
                if (currency.Code.Trim().Length != 3)
                    errors.Add(ValidationCodes.ValueOutOfRange, "Code", $"The currency code {currency.Code} is not three letters.");
                else if (ObjectRows.Any(r => r.GetInt("RecordId") != currency.Id && string.Equals(CodeOf(r), currency.Code.Trim(), StringComparison.OrdinalIgnoreCase)))
                    errors.Add(ValidationCodes.DuplicateValue, "Code", $"Another currency has the code {currency.Code}.");
            }

            if (currency.ManualExchangeRate <= 0m)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ICurrency.ManualExchangeRate), "The exchange rate must be more than 0.");
            else if (existingRow != null && existingRow.GetBool("IsLocalCurrency") && currency.ManualExchangeRate != 1m)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ICurrency.ManualExchangeRate), "The exchange rate of the local currency is 1.");
        }

        protected override void Write(CurrencyObject currency, JObject row, bool isNew)
        {
            row.Set("Code", currency.Code.Trim().ToUpperInvariant());
            if (row["CurrencyCode"] != null)
                row.Remove("CurrencyCode");
            row.Set("Name", currency.Name);
            row.Set("ManualExchangeRate", currency.ManualExchangeRate);
            if (isNew)
                row.Set("IsLocalCurrency", false);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            var id = row.GetInt("RecordId").Value;
            if (row.GetBool("IsLocalCurrency"))
                errors.Add(ValidationCodes.RecordInUse, "Code", "The local currency cannot be deleted.");
            else if (UsedBy.Any(entity => Rows.IsReferenced(Store, entity, "ForeignCurrencyId", id)))
                errors.Add(ValidationCodes.RecordInUse, "Code", "The currency is used by accounts, transactions or orders.");
        }
    }
}
