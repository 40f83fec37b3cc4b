/*
 * Converts security-audit journal operation types between the Huxley enum and the API contract
 * enum. Neither direction has a catch-all result: a value without a case throws
 * ArgumentOutOfRangeException carrying the parameter name and the value. The mapping is not fully
 * reversible, because Huxley's Imported is reported to API callers as Inserted and maps back as
 * Inserted.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    using System;
    using VALNEVIK.AccountRight.API.Version2.Contracts;

    using Huxley = VALNEVIK.Huxley.API.Enums;
    using Contract = VALNEVIK.AccountRight.API.Version2.Contracts;

    public static class JournalTransactionOperationTypeExtensions
    {
        public static Contract.JournalTransactionOperationType MapToApiContract(this Huxley.SecurityAuditJournalTransactionOperationType huxleyOperationType)
        {
            switch (huxleyOperationType)
            {
                // Imported has no contract counterpart, so imported journal transactions are
                // exposed to API callers as ordinary inserts.
                case Huxley.SecurityAuditJournalTransactionOperationType.Inserted:
                case Huxley.SecurityAuditJournalTransactionOperationType.Imported:
                    return Contract.JournalTransactionOperationType.Inserted;

                case Huxley.SecurityAuditJournalTransactionOperationType.Deleted:
                    return Contract.JournalTransactionOperationType.Deleted;

                case Huxley.SecurityAuditJournalTransactionOperationType.Updated:
                    return Contract.JournalTransactionOperationType.Updated;

                case Huxley.SecurityAuditJournalTransactionOperationType.NoDataTransferred:
                    return Contract.JournalTransactionOperationType.NoDataTransferred;

                case Huxley.SecurityAuditJournalTransactionOperationType.AttachmentInserted:
                    return Contract.JournalTransactionOperationType.AttachmentInserted;

                // Any other Huxley value, including one added to the enum without a case here,
                // throws rather than being given a guessed contract value.
                default:
                    throw new ArgumentOutOfRangeException("huxleyOperationType", huxleyOperationType, "Unsupported enum mapping");
            }
        }

        /// <summary>
        /// Only the five contract members below are accepted; none of them maps back to Imported,
        /// so that distinction is lost on the way through the API.
        /// </summary>
        public static Huxley.SecurityAuditJournalTransactionOperationType MapToHuxley(this Contract.JournalTransactionOperationType contractOperationType)
        {
            switch (contractOperationType)
            {
                case Contract.JournalTransactionOperationType.Inserted:
                    return Huxley.SecurityAuditJournalTransactionOperationType.Inserted;

                case Contract.JournalTransactionOperationType.Deleted:
                    return Huxley.SecurityAuditJournalTransactionOperationType.Deleted;

                case Contract.JournalTransactionOperationType.Updated:
                    return Huxley.SecurityAuditJournalTransactionOperationType.Updated;

                case Contract.JournalTransactionOperationType.NoDataTransferred:
                    return Huxley.SecurityAuditJournalTransactionOperationType.NoDataTransferred;

                case Contract.JournalTransactionOperationType.AttachmentInserted:
                    return Huxley.SecurityAuditJournalTransactionOperationType.AttachmentInserted;

                // An unlisted contract value throws, just as the forward mapping does, instead of
                // defaulting.
                default:
                    throw new ArgumentOutOfRangeException("contractOperationType", contractOperationType, "Unsupported enum mapping");
            }
        }
    }
}
