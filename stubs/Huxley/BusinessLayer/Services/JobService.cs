// Stand-in for Huxley's job service. Rows written per job (field names as the adapter's job queries read them):
//   Job {RecordId, Uid, ChangeCtr, LastModified, Identifier, Name, Description, PercentCompleted, StartDate, EndDate,
//        Contact, Manager, IsHeader, IsActive, IsTrackReimbursements, CustomerCardId (Card.RecordId of a customer),
//        ParentPtr (Job.RecordId of a header job)}
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;
using CardType = VALNEVIK.Huxley.API.Enums.CardType;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class JobService : BusinessObjectService<IJob, JobObject>, IJobService
    {
        private const int MaxIdentifierLength = 15;
        private const int MaxNameLength = 30;

        public JobService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "Job";

        protected override string ObjectName => "job";

        public override IJob GetNewItem() => new JobObject();

        protected override JobObject Load(JObject row)
        {
            var job = Identify(new JobObject(), row);
            job.Identifier = row.GetString("Identifier");
            job.Name = row.GetString("Name");
            job.Description = row.GetString("Description");
            job.PercentCompleted = row.GetDouble("PercentCompleted");
            job.StartDate = row.GetDate("StartDate");
            job.EndDate = row.GetDate("EndDate");
            job.Contact = row.GetString("Contact");
            job.Manager = row.GetString("Manager");
            job.IsHeader = row.GetBool("IsHeader");
            job.IsVisible = row.GetBool("IsActive", true);
            job.IsTrackingReimbursements = row.GetBool("IsTrackReimbursements");
            job.CustomerCardId = row.GetInt("CustomerCardId");
            job.ParentJobId = row.GetInt("ParentPtr");
            return job;
        }

        protected override void Validate(JobObject job, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(job.Identifier, nameof(IJob.Identifier));
            errors.MaxLength(job.Identifier, MaxIdentifierLength, nameof(IJob.Identifier));
            errors.MaxLength(job.Name, MaxNameLength, nameof(IJob.Name));
            if (!string.IsNullOrWhiteSpace(job.Identifier)
                && ObjectRows.Any(r => r.GetInt("RecordId") != job.Id && string.Equals(r.GetString("Identifier"), job.Identifier, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(IJob.Identifier), $"Another job has the number {job.Identifier}.");
            if (job.PercentCompleted < 0 || job.PercentCompleted > 100)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(IJob.PercentCompleted), "The percent complete must be between 0 and 100.");
            if (job.StartDate != null && job.EndDate != null && job.EndDate < job.StartDate)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(IJob.EndDate), "The finish date is before the start date.");

            if (job.CustomerCardId != null)
            {
                var card = Rows.ById(Store, "Card", job.CustomerCardId);
                if (card == null || card.GetInt("CardType") != (int)CardType.Customer)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(IJob.CustomerCardId), $"There is no customer {job.CustomerCardId}.");
            }

            if (job.ParentJobId != null)
            {
                var parent = FindRow(job.ParentJobId.Value);
                if (parent == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(IJob.ParentJobId), $"There is no job {job.ParentJobId}.");
                else if (!parent.GetBool("IsHeader"))
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(IJob.ParentJobId), "The parent job must be a header job.");
                else if (job.Id != 0 && IsWithin(job.ParentJobId.Value, job.Id))
                    errors.Add(ValidationCodes.ValueOutOfRange, nameof(IJob.ParentJobId), "A job cannot be its own parent or the parent of a job above it.");
            }

            if (existingRow != null && !job.IsHeader && Rows.IsReferenced(Store, EntityName, "ParentPtr", job.Id))
                errors.Add(ValidationCodes.RecordInUse, nameof(IJob.IsHeader), "A job with sub-jobs must stay a header job.");
            if (existingRow != null && job.IsHeader && !existingRow.GetBool("IsHeader") && IsPostedTo(job.Id))
                errors.Add(ValidationCodes.RecordInUse, nameof(IJob.IsHeader), "A job used by transactions cannot become a header job.");
        }

        protected override void Write(JobObject job, JObject row, bool isNew)
        {
            row.Set("Identifier", job.Identifier.Trim());
            row.Set("Name", job.Name);
            row.Set("Description", job.Description);
            row.Set("PercentCompleted", job.PercentCompleted);
            row.Set("StartDate", job.StartDate);
            row.Set("EndDate", job.EndDate);
            row.Set("Contact", job.Contact);
            row.Set("Manager", job.Manager);
            row.Set("IsHeader", job.IsHeader);
            row.Set("IsActive", job.IsVisible);
            row.Set("IsTrackReimbursements", job.IsTrackingReimbursements);
            row.Set("CustomerCardId", job.CustomerCardId);
            row.Set("ParentPtr", job.ParentJobId);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            var id = row.GetInt("RecordId").Value;
            if (Rows.IsReferenced(Store, EntityName, "ParentPtr", id))
                errors.Add(ValidationCodes.RecordInUse, nameof(IJob.Identifier), "The job has sub-jobs.");
            if (IsPostedTo(id))
                errors.Add(ValidationCodes.RecordInUse, nameof(IJob.Identifier), "The job is used by transactions.");
        }

        private bool IsPostedTo(int jobId)
            => Rows.IsReferenced(Store, "BusinessEventLine", "JobId", jobId) || Rows.IsReferenced(Store, "JournalLine", "JobId", jobId);

        /// <summary>True when job jobId is the job ancestorId or lies below it.</summary>
        private bool IsWithin(int jobId, int ancestorId)
        {
            for (int? id = jobId, steps = 0; id != null && steps < 1000; id = FindRow(id.Value)?.GetInt("ParentPtr"), steps++)
                if (id == ancestorId)
                    return true;
            return false;
        }
    }
}
