// Stand-in for Huxley's tax code business object, its type (stored as the company file's tax code type number) and
// how a tax component's tax is paid.
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>
    /// A tax code type number (TaxCode.TaxCodeType); any enumeration value of a tax code type converts to it.
    /// 1 is a sales tax such as GST, 2 a consolidated code (its tax is the sum of other codes' taxes), 4 a tax on sales
    /// only (sales tax), 7 is a withholding (PAYG) tax, whose amounts are stored negative.
    /// </summary>
    public struct TaxCodeType : IEquatable<TaxCodeType>
    {
        public static readonly TaxCodeType Sale = new TaxCodeType(1);

        public static readonly TaxCodeType GST = new TaxCodeType(1);

        /// <summary>A tax on purchases and sales: the GST kind of code.</summary>
        public static readonly TaxCodeType TaxableOnPurchasesAndSales = new TaxCodeType(1);

        public static readonly TaxCodeType ConsolidatedTax = new TaxCodeType(2);

        public static readonly TaxCodeType TaxOnSales = new TaxCodeType(4);

        public static readonly TaxCodeType PaygTax = new TaxCodeType(7);

        /// <summary>A combined sales tax code (GST, HST, QST or PST).</summary>
        public static readonly TaxCodeType GST_HST_QST_PST = new TaxCodeType(5);

        public TaxCodeType(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static implicit operator TaxCodeType(Enum codeType) => new TaxCodeType(codeType == null ? 0 : Convert.ToInt32(codeType));

        public static implicit operator TaxCodeType(int value) => new TaxCodeType(value);

        public static explicit operator int(TaxCodeType codeType) => codeType.Value;

        public static bool operator ==(TaxCodeType a, TaxCodeType b) => a.Value == b.Value;

        public static bool operator !=(TaxCodeType a, TaxCodeType b) => a.Value != b.Value;

        public bool Equals(TaxCodeType other) => Value == other.Value;

        public override bool Equals(object obj) => obj is TaxCodeType other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();
    }

    public interface ITaxCode : IAggregateRoot
    {
        string Code { get; set; }

        string Description { get; set; }

        TaxCodeType CodeType { get; set; }

        /// <summary>The rate in percent.</summary>
        double Rate { get; set; }

        /// <summary>Record id of the account the tax collected goes to; null for none.</summary>
        int? CollectedAccountId { get; set; }

        /// <summary>Record id of the account the tax paid goes to; null for none.</summary>
        int? PaidAccountId { get; set; }

        decimal Threshold { get; set; }

        /// <summary>Record id of the card (a supplier) the tax is paid to; null for none.</summary>
        int? LinkedCardId { get; set; }
    }

    /// <summary>How a tax transaction component's tax is paid (TaxTransactionComponent.PayedBehaviour).</summary>
    public enum TaxCodePayBehaviour
    {
        Tax = 1
    }
}
