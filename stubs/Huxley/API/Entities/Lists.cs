// Stand-in for Huxley's list business objects: currencies, custom fields, custom lists and their values, comments,
// referral sources and shipping methods; and the foreign currency details of a business event.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICurrency : IAggregateRoot
    {
        /// <summary>The exchange rate the user set (units of the currency for one unit of the local currency).</summary>
        decimal ManualExchangeRate { get; set; }
    }

    /// <summary>The name of a custom field of a kind of card (a CustomField row).</summary>
    public interface ICustomField
    {
        /// <summary>The field's index, from 0.</summary>
        int FieldIndex { get; }

        CustomFieldType Type { get; }

        string Name { get; }
    }

    /// <summary>A custom list of a kind of card (a CustomList row).</summary>
    public interface ICustomList : IBusinessObject
    {
    }

    /// <summary>A value of a custom list (a CustomListValue row).</summary>
    public interface ICustomListValue : IAggregateRoot
    {
        string Value { get; set; }
    }

    public interface IComment : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface IReferralSource : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface IShippingMethod : IAggregateRoot
    {
        string Description { get; set; }
    }

    /// <summary>The foreign currency of a business event of a multi-currency company file.</summary>
    public interface IForeignCurrencyDetails
    {
        string ForeignCurrencyCode { get; set; }

        int? ForeignCurrencyId { get; set; }

        decimal? CurrencyExchangeRate { get; set; }
    }
}
