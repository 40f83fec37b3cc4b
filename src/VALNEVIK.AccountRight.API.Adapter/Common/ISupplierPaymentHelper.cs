/*
 * Adds the foreign currency checks for debit notes and purchases; IsForeignPurchase also takes the
 * debit settlement line type.
 */
using System;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial interface ISupplierPaymentHelper
    {
        bool IsForeignDebitNote(ApiCompanyFile apiCompanyFile, Guid guid);

        bool IsForeignPurchase(ApiCompanyFile companyFile, Guid purchaseUid, DebitSettlementLineType type);
    }
}
