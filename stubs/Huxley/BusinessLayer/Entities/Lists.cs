// Stand-in for Huxley's list business objects: a currency, a custom list value, and the described list entries
// (comments, referral sources, shipping methods: ShippingMethod).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class CurrencyObject : BusinessObjectBase, ISAPICurrency
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public decimal ManualExchangeRate { get; set; } = 1m;
    }

    internal sealed class CustomListValueObject : BusinessObjectBase, ICustomListValue
    {
        public CustomListValueObject(int customListId)
        {
            CustomListId = customListId;
        }

        /// <summary>The record id of the custom list the value belongs to.</summary>
        public int CustomListId { get; }

        public string Value { get; set; }
    }

    /// <summary>A list entry that is a description.</summary>
    public abstract class DescribedObject : BusinessObjectBase
    {
        internal DescribedObject()
        {
        }

        public string Description { get; set; }
    }

    internal sealed class CommentObject : DescribedObject, IComment
    {
    }

    internal sealed class ReferralSourceObject : DescribedObject, IReferralSource
    {
    }

    /// <summary>A shipping method (the type the adapter recognises in validation results).</summary>
    public sealed class ShippingMethod : DescribedObject, IShippingMethod
    {
    }
}
