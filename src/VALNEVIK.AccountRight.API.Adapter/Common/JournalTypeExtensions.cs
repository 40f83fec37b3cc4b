/*
 * Converts journal types between the API contract enum and Huxley's SourceJournalType. The mapping
 * is one to one over six pairs, and the two switches are exact inverses, so a mapped value
 * survives a round trip. Any value outside those six cases throws ArgumentOutOfRangeException
 * instead of falling back to a default.
 */
using System;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public static class JournalTypeExtensions
    {
        public static SourceJournalType MapToHuxley(this AccountRight.API.Version2.Contracts.JournalType apiJournalType)
        {
            switch (apiJournalType)
            {
                // ManualJournal becomes General, CashReceipt becomes Receipt and CashDisbursement
                // becomes Payment; the API and Huxley names differ.
                case AccountRight.API.Version2.Contracts.JournalType.ManualJournal:
                    return SourceJournalType.General;
                case AccountRight.API.Version2.Contracts.JournalType.CashReceipt:
                    return SourceJournalType.Receipt;
                case AccountRight.API.Version2.Contracts.JournalType.CashDisbursement:
                    return SourceJournalType.Payment;
                case AccountRight.API.Version2.Contracts.JournalType.Sales:
                    return SourceJournalType.Sale;
                case AccountRight.API.Version2.Contracts.JournalType.Purchases:
                    return SourceJournalType.Purchase;
                case AccountRight.API.Version2.Contracts.JournalType.Write_off:
                    return SourceJournalType.WriteOff;
                default:
                    // Any other member, or a number cast to the enum, throws with the offending
                    // value attached.
                    throw new ArgumentOutOfRangeException(nameof(apiJournalType), apiJournalType, "Unsupported enum mapping");
            }
        }
        
        /// <summary>
        /// Inverse of MapToHuxley; a new pair must be added to both switches, or the round trip
        /// throws in one direction.
        /// </summary>
        public static AccountRight.API.Version2.Contracts.JournalType MapToApiContract(this SourceJournalType huxSourceJournalType)
        {
            switch (huxSourceJournalType)
            {
                case SourceJournalType.General:
                    return AccountRight.API.Version2.Contracts.JournalType.ManualJournal;
                case SourceJournalType.Receipt:
                    return AccountRight.API.Version2.Contracts.JournalType.CashReceipt;
                case SourceJournalType.Payment:
                    return AccountRight.API.Version2.Contracts.JournalType.CashDisbursement;
                case SourceJournalType.Sale:
                    return AccountRight.API.Version2.Contracts.JournalType.Sales;
                case SourceJournalType.Purchase:
                    return AccountRight.API.Version2.Contracts.JournalType.Purchases;
                case SourceJournalType.WriteOff:
                    return AccountRight.API.Version2.Contracts.JournalType.Write_off;
                default:
                    throw new ArgumentOutOfRangeException(nameof(huxSourceJournalType), huxSourceJournalType, "Unsupported enum mapping");
            }
        }
    }
}
