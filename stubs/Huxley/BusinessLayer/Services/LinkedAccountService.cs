// Stand-in for Huxley's linked (default) account service. Row written per linked account:
//   CompanyDefaultAccount {RecordId, Uid, ChangeCtr, AccountIndex (the kind), AccountRecordId, IsNeeded}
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
    internal sealed class LinkedAccountService : BusinessObjectService<ILinkedAccount, LinkedAccountObject>, ILinkedAccountService
    {
        public LinkedAccountService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "CompanyDefaultAccount";

        protected override string ObjectName => "linked account";

        public override ILinkedAccount GetNewItem() => new LinkedAccountObject();

        protected override LinkedAccountObject Load(JObject row)
        {
            var linkedAccount = Identify(new LinkedAccountObject(), row);
            linkedAccount.AccountType = (DefaultAccountSettingType)(row.GetInt("AccountIndex") ?? 0);
            linkedAccount.AccountId = row.GetInt("AccountRecordId");
            linkedAccount.IsNeeded = row.GetBool("IsNeeded");
            return linkedAccount;
        }

        protected override void Validate(LinkedAccountObject linkedAccount, JObject existingRow, ValidationErrors errors)
        {
            if (!Enum.IsDefined(typeof(DefaultAccountSettingType), linkedAccount.AccountType))
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ILinkedAccount.AccountType), "The kind of linked account is not known.");
            else if (existingRow != null && existingRow.GetInt("AccountIndex") != (int)linkedAccount.AccountType)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ILinkedAccount.AccountType), "The kind of a linked account cannot change.");
            else if (ObjectRows.Any(r => r.GetInt("RecordId") != linkedAccount.Id && r.GetInt("AccountIndex") == (int)linkedAccount.AccountType))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ILinkedAccount.AccountType), $"The company file already has the linked account {linkedAccount.AccountType}.");

            if (linkedAccount.AccountId != null)
            {
                var account = Rows.ById(Store, "Account", linkedAccount.AccountId);
                if (account == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(ILinkedAccount.AccountId), $"There is no account {linkedAccount.AccountId}.");
                else if (account.GetBool("IsHeader"))
                    errors.Add(ValidationCodes.HeaderAccountNotAllowed, nameof(ILinkedAccount.AccountId), "A linked account cannot be a header account.");
            }
        }

        protected override void Write(LinkedAccountObject linkedAccount, JObject row, bool isNew)
        {
            row.Set("AccountIndex", (int)linkedAccount.AccountType);
            row.Set("AccountRecordId", linkedAccount.AccountId);
            row.Set("IsNeeded", linkedAccount.IsNeeded);
        }
    }
}
