// Stand-in for Huxley's category service. Row written per category:
//   Category {RecordId, Uid, ChangeCtr, CategoryNumber (the id), CategoryName, CategoryDescription, IsInactive}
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
    internal sealed class CategoryService : BusinessObjectService<ICategory, CategoryObject>, ICategoryService
    {
        private const int MaxIdentifierLength = 15;

        public CategoryService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "Category";

        protected override string ObjectName => "category";

        public override ICategory GetNewItem() => new CategoryObject();

        protected override CategoryObject Load(JObject row)
        {
            var category = Identify(new CategoryObject(), row);
            category.Identifier = row.GetString("CategoryNumber");
            category.Name = row.GetString("CategoryName");
            category.Description = row.GetString("CategoryDescription");
            category.IsActive = !row.GetBool("IsInactive");
            return category;
        }

        protected override void Validate(CategoryObject category, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(category.Identifier, nameof(ICategory.Identifier));
            errors.MaxLength(category.Identifier, MaxIdentifierLength, nameof(ICategory.Identifier));
            errors.Required(category.Name, nameof(ICategory.Name));
            if (!string.IsNullOrWhiteSpace(category.Identifier)
                && ObjectRows.Any(r => r.GetInt("RecordId") != category.Id && string.Equals(r.GetString("CategoryNumber"), category.Identifier, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ICategory.Identifier), $"Another category has the id {category.Identifier}.");
        }

        protected override void Write(CategoryObject category, JObject row, bool isNew)
        {
            row.Set("CategoryNumber", category.Identifier);
            row.Set("CategoryName", category.Name);
            row.Set("CategoryDescription", category.Description);
            row.Set("IsInactive", !category.IsActive);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (Rows.IsReferenced(Store, "BusinessEvent", "CategoryId", row.GetInt("RecordId").Value))
                errors.Add(ValidationCodes.RecordInUse, nameof(ICategory.Identifier), "The category is used by transactions.");
        }
    }
}
