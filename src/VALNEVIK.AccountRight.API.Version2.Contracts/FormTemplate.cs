using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A form template for printed or emailed documents, of the company file or of the system.
    /// </summary>
    public class FormTemplate : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public string Name { get; set; }

        public FormTemplateType Type { get; set; }

        public FormTemplateTypeLayout? Layout { get; set; }

        public bool IsSystem { get; set; }
    }
}
