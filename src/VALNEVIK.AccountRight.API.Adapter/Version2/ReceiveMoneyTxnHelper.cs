/*
 * Extension methods that turn a ReceiveMoneyTxn contract into the ids and UIDs the business layer
 * needs. The id resolvers take lookup delegates from the caller, so this class holds no state. The
 * UID collectors walk the header and lines through Maybe, with a chain of private overloads that
 * goes from line to link to UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public static class ReceiveMoneyTxnHelper
    {
        /// <summary>
        /// Returns null when there is no payment method text or when the lookup finds no id.
        /// Otherwise it returns a value object that carries only the resolved PaymentMethodId.
        /// </summary>
        public static PaymentDetailsVO GetPaymentBankingDetails(this ReceiveMoneyTxn entity, Func<string, int?> GetPaymentMethodID)
        {
            if (entity.PaymentMethod == null)
            {
                return null;
            }
            var paymentMethodId = GetPaymentMethodID(entity.PaymentMethod);
            if (paymentMethodId == null)
            {
                return null;
            }
            return new PaymentDetailsVO()
            {
                PaymentMethodId = paymentMethodId.Value
            };
        }
        /// <summary>
        /// Returns null when no account link is present. Otherwise it returns the delegate's
        /// result, which can itself be null.
        /// </summary>
        public static int? GetAccountId(this ReceiveMoneyTxn entity,
            Func<Guid, int?> GetAccountId)
        {
            if (entity.Account != null)
            {
                return GetAccountId(entity.Account.UID);
            }
            return null;
        }
        public static int? GetCategoryId(this ReceiveMoneyTxn entity,
            Func<Guid, int?> GetCategoryId)
        {
            if (entity.Category != null)
            {
                return GetCategoryId(entity.Category.UID);
            }
            return null;
        }
        /// <summary>
        /// First resolves the contact by UID. If that returns null, it tries the contact's
        /// DisplayID, and a null DisplayID is passed as an empty string. For example, an unknown
        /// UID with DisplayID "CUS001" falls back to looking up "CUS001". With no contact at all,
        /// the result is null and neither lookup runs.
        /// </summary>
        public static int? GetCardId(this ReceiveMoneyTxn entity, Func<Guid, int?> getCardIdByUid, Func<string, int?> getCardIdByDisplayId)
        {
            var cardId = entity.Contact != null
                ? getCardIdByUid(entity.Contact.UID) : default(int?);

            return cardId ?? (entity.Contact != null
                       ? getCardIdByDisplayId(entity.Contact.DisplayID ?? string.Empty) : default(int?));
        }

        /// <summary>
        /// Distinct merges jobs that are shared by several lines into one entry.
        /// </summary>
        public static Guid[] GetJobUIDs(this ReceiveMoneyTxn entity)
        {
            return entity
                .Maybe(a => GetJobUIDs(a.Lines), null)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Combines the UIDs of the line accounts with the header account's UID into one array.
        /// </summary>
        public static Guid[] GetAccountUIDs(this ReceiveMoneyTxn entity)
        {
            var lineAccountUIDs = entity.Maybe(a => GetAccountUIDs(a.Lines), null);
            var accountUID = entity.Maybe(a => GetAccountUID(a.Account), default(Guid));
            return lineAccountUIDs.Union(accountUID).ToArray();
        }

        /// <summary>
        /// Projects each line to its account UID using the overload below.
        /// </summary>
        private static IEnumerable<Guid> GetAccountUIDs(IEnumerable<ReceiveMoneyTxnLine> lines)
        {
            return lines.Maybe(a => a.Select<ReceiveMoneyTxnLine, Guid>(GetAccountUID), null);
        }
        private static Guid GetAccountUID(ReceiveMoneyTxnLine line)
        {
            return line.Maybe(a => GetAccountUID(a.Account), default(Guid));
        }
        private static Guid GetAccountUID(AccountLink account)
        {
            return account.Maybe(a => a.UID, default(Guid));
        }

        /// <summary>
        /// Same projection as for accounts, but it reads each line's job link.
        /// </summary>
        private static IEnumerable<Guid> GetJobUIDs(IEnumerable<ReceiveMoneyTxnLine> lines)
        {
            return lines.Maybe(a => a.Select<ReceiveMoneyTxnLine, Guid>(GetJobUIDs), null);
        }
        private static Guid GetJobUIDs(ReceiveMoneyTxnLine line)
        {
            return line.Maybe(a => GetJobUID(a.Job), default(Guid));
        }
        private static Guid GetJobUID(JobLink job)
        {
            return job.Maybe(a => a.UID, default(Guid));
        }
    }
}
