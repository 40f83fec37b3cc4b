/*
 * Wires the linked-accounts repository to its query helper for reads and a command helper for
 * writes. The command helper validates a LinkedAccount: its Description must name a
 * DefaultAccountSettingType, and its account must exist and not be a header. The account UID is
 * then resolved and the result written onto the Huxley aggregate. The aggregate's UID is kept on
 * ISAPILinkedAccount, both when written and when read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class LinkedAccountsRepository : RepositoryEx4<LinkedAccount, ILinkedAccountService, ILinkedAccount>
    {
        /// <summary>
        /// Each repository creates its own helpers, sharing the log writer, with a new
        /// CommandContext for the command side.
        /// </summary>
        public LinkedAccountsRepository(IApiRequestLogWriter requestLogWriter)
            : base(new LinkedAccountsRepositoryQueryHelperEx(requestLogWriter), new LinkedAccountsRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }
    }

    internal class LinkedAccountsRepositoryCommandHelper : CommandHelperBase4<ILinkedAccount, LinkedAccount, ILinkedAccountService, ICommandContext>
    {
        public LinkedAccountsRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        public override ILinkedAccount MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, LinkedAccount apiEntity, ILinkedAccount huxleyAggregate,
            params object[] args)
        {
            // The account map is fetched only when something reads it. With no account the UID
            // array is empty.
            var accountsMap = new Lazy<IDictionary<Guid, ILookup>>(() =>
                CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile, apiEntity.Account.Maybe(a => new[] { a.UID }) ?? new Guid[0]));

            DefaultAccountSettingType accountType;
            // The match is case-sensitive. IsDefined rejects strings such as "999" that TryParse
            // accepts as a number but that name no value.
            var knownType = Enum.TryParse(apiEntity.Description, false, out accountType)
                            && Enum.IsDefined(typeof(DefaultAccountSettingType), accountType);

            // An account missing from the map counts as not a header, so a bad UID yields only the
            // existence error.
            var validationErrors = (knownType
                    ? Enumerable.Empty<ValidationResult>()
                    : new[] { new ValidationResult(ValidationErrorCodes.ValueIsInvalid, JSonPath.PathFor<LinkedAccount>(r => r.Description)) })
                .Concat(AccountValidator.ValidateNonNullAccountExists(apiEntity.Account, accountsMap,
                    JSonPath.PathFor<LinkedAccount>(r => r.Account.UID)))
                .Concat(AccountValidator.ValidateAccountIsNonHeader(apiEntity.Account,
                    g => accountsMap.Value.ContainsKey(g) && ((IAccountLookup)accountsMap.Value[g]).IsHeader,
                    JSonPath.PathFor<LinkedAccount>(r => r.Account.UID)))
                .ToList();

            if (validationErrors.Any())
            {
                // The description, existence and header errors are thrown together.
                throw new ValidationException(validationErrors);
            }

            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            // accountType is meaningful here because an unknown type has already thrown.
            huxleyAggregate.AccountType = accountType;
            // A null account gives a null AccountId; otherwise the UID is mapped to its record id.
            huxleyAggregate.AccountId = apiEntity.Account.Maybe(a => accountsMap.Value.Map(a.UID));
            ((ISAPILinkedAccount)huxleyAggregate).UID = apiEntity.UID;
            return huxleyAggregate;
        }

        protected override Guid? GetUidFromAggregate(ILinkedAccount huxleyAggregate)
        {
            // The UID is read through the same interface that MapApiEntityToHuxleyAggregate writes
            // it through.
            return ((ISAPILinkedAccount)huxleyAggregate).UID;
        }
    }
}
