// Stand-in for Huxley's list services. Rows read and written:
//   CustomField     {RecordId, Type (the card type's number), FieldIndex (from 0), Name}          (read only)
//   CustomList      {RecordId, ListType (CustomListType), ListIndex (1 to 3; an item list's 0 to 2), ListName, IsSystem} (read only)
//   CustomListValue {RecordId, Uid, ChangeCtr, LastModified, CustomListRecordId, Value}
//   Comment, ReferralSource, ShippingMethod {RecordId, Uid, ChangeCtr, LastModified, Description}
//   Location        {RecordId, Uid, ..., IsVisible, CanSell (what the lines naming it are checked against), IsDefault}: the default location is the one marked IsDefault, else the first
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class CustomFieldService : ICustomFieldService
    {
        private readonly CompanyFile _companyFile;

        public CustomFieldService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public IEnumerable<ICustomField> GetAllItems()
        {
            lock (_companyFile.Store.SyncRoot)
            {
                return _companyFile.Store.Rows("CustomField")
                    .Select(r => (ICustomField)new CustomField(r.GetInt("FieldIndex") ?? 0, (CustomFieldType)(r.GetInt("Type") ?? 0), r.GetString("Name")))
                    .ToList();
            }
        }

        public IEnumerable<ICustomField> GetCustomFieldByType(CustomFieldType type) => GetAllItems().Where(f => f.Type == type).ToList();

        private sealed class CustomField : ICustomField
        {
            public CustomField(int fieldIndex, CustomFieldType type, string name)
            {
                FieldIndex = fieldIndex;
                Type = type;
                Name = name;
            }

            public int FieldIndex { get; }

            public CustomFieldType Type { get; }

            public string Name { get; }
        }
    }

    internal sealed class CustomListService : ICustomListService
    {
        private readonly CompanyFile _companyFile;

        public CustomListService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public ICustomList GetCustomListByTypeIndex(CustomListType type, int index)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                // A file without the list has no values in it (Id 0): a value chosen for it is refused when saved.
                var row = _companyFile.Store.Rows("CustomList").FirstOrDefault(r => r.GetInt("ListType") == (int)type && r.GetInt("ListIndex") == index);
                return new CustomList { Id = row?.GetInt("RecordId") ?? 0, ChangeCtr = row?.GetBytes("ChangeCtr") };
            }
        }

        private sealed class CustomList : ICustomList
        {
            public int Id { get; set; }

            public byte[] ChangeCtr { get; set; }
        }
    }

    internal sealed class CustomListValueService : BusinessObjectService<ICustomListValue, CustomListValueObject>, ICustomListValueService
    {
        private const int MaxValueLength = 30;

        public CustomListValueService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "CustomListValue";

        protected override string ObjectName => "custom list value";

        /// <summary>A value needs its list: use GetNewCustomListValue.</summary>
        public override ICustomListValue GetNewItem()
            => throw new NotSupportedException("A new custom list value needs its custom list: use GetNewCustomListValue.");

        public ICustomListValue GetNewCustomListValue(int customListId) => new CustomListValueObject(customListId);

        public IEnumerable<ICustomListValue> GetValuesByList(int customListId)
        {
            lock (Store.SyncRoot)
                return Rows.Where(Store, EntityName, "CustomListRecordId", customListId).Select(Load).ToList<ICustomListValue>();
        }

        protected override CustomListValueObject Load(JObject row)
        {
            var value = Identify(new CustomListValueObject(row.GetInt("CustomListRecordId") ?? 0), row);
            value.Value = row.GetString("Value");
            return value;
        }

        protected override void Validate(CustomListValueObject value, JObject existingRow, ValidationErrors errors)
        {
            if (Rows.ById(Store, "CustomList", value.CustomListId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, "CustomListId", $"There is no custom list {value.CustomListId}.");
            errors.Required(value.Value, nameof(ICustomListValue.Value));
            errors.MaxLength(value.Value, MaxValueLength, nameof(ICustomListValue.Value));
            if (!string.IsNullOrWhiteSpace(value.Value)
                && Rows.Where(Store, EntityName, "CustomListRecordId", value.CustomListId)
                    .Any(r => r.GetInt("RecordId") != value.Id && string.Equals(r.GetString("Value"), value.Value, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ICustomListValue.Value), $"The custom list already has the value {value.Value}.");
        }

        protected override void Write(CustomListValueObject value, JObject row, bool isNew)
        {
            row.Set("CustomListRecordId", value.CustomListId);
            row.Set("Value", value.Value);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (Rows.IsReferenced(Store, "CardCustomListValue", "CustomListValueId", row.GetInt("RecordId").Value))
                errors.Add(ValidationCodes.RecordInUse, nameof(ICustomListValue.Value), "Cards use the custom list value.");
        }
    }

    /// <summary>A list of entries that are a unique description each.</summary>
    internal abstract class DescribedListService<T, TObject> : BusinessObjectService<T, TObject>
        where T : class
        where TObject : DescribedObject, T, new()
    {
        protected DescribedListService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected abstract int MaxDescriptionLength { get; }

        /// <summary>The entity and field of the rows that refer to an entry.</summary>
        protected abstract (string Entity, string Field)[] UsedBy { get; }

        public override T GetNewItem() => new TObject();

        protected override TObject Load(JObject row)
        {
            var entry = Identify(new TObject(), row);
            entry.Description = row.GetString("Description");
            return entry;
        }

        protected override void Validate(TObject entry, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(entry.Description, nameof(DescribedObject.Description));
            errors.MaxLength(entry.Description, MaxDescriptionLength, nameof(DescribedObject.Description));
            if (!string.IsNullOrWhiteSpace(entry.Description)
                && ObjectRows.Any(r => r.GetInt("RecordId") != entry.Id && string.Equals(r.GetString("Description"), entry.Description, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(DescribedObject.Description), $"There is already a {ObjectName} {entry.Description}.");
        }

        protected override void Write(TObject entry, JObject row, bool isNew) => row.Set("Description", entry.Description);

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            var id = row.GetInt("RecordId").Value;
            if (UsedBy.Any(u => Rows.IsReferenced(Store, u.Entity, u.Field, id)))
                errors.Add(ValidationCodes.RecordInUse, nameof(DescribedObject.Description), $"The {ObjectName} is in use.");
        }
    }

    internal sealed class CommentService : DescribedListService<IComment, CommentObject>, ICommentService
    {
        public CommentService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "Comment";

        protected override string ObjectName => "comment";

        protected override int MaxDescriptionLength => 255;

        protected override (string Entity, string Field)[] UsedBy => new[] { ("CustomerSellingDetail", "CommentId"), ("SupplierBuyingDetail", "CommentId") };
    }

    internal sealed class ReferralSourceService : DescribedListService<IReferralSource, ReferralSourceObject>, IReferralSourceService
    {
        public ReferralSourceService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "ReferralSource";

        protected override string ObjectName => "referral source";

        protected override int MaxDescriptionLength => 30;

        protected override (string Entity, string Field)[] UsedBy => new[] { ("BusinessEvent", "ReferralSourceId"), ("Card", "ReferralSourceId") };
    }

    internal sealed class ShippingMethodService : DescribedListService<IShippingMethod, ShippingMethod>, IShippingMethodService
    {
        public ShippingMethodService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "ShippingMethod";

        protected override string ObjectName => "shipping method";

        protected override int MaxDescriptionLength => 30;

        protected override (string Entity, string Field)[] UsedBy
            => new[] { ("CustomerSellingDetail", "ShippingMethodId"), ("SupplierBuyingDetail", "ShippingMethodId"), ("BusinessEvent", "ShippingMethodId") };
    }

    internal sealed class LocationService : ILocationService
    {
        private readonly CompanyFile _companyFile;

        public LocationService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public int GetDefaultLocationId()
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var locations = _companyFile.Store.Rows("Location");
                var location = locations.FirstOrDefault(r => r.GetBool("IsDefault")) ?? locations.OrderBy(r => r.GetInt("RecordId") ?? int.MaxValue).FirstOrDefault();
                return location?.GetInt("RecordId") ?? throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, "The company file has no locations.");
            }
        }
    }
}
