/*
 * Holds the values of one activity slip as a flat object with settable properties: identity and
 * change counter, links to the activity, provider, customer and job, unit, rate, adjustment and
 * billed figures, start/stop times, and payroll category details.
 */
using System;
using JetBrains.Annotations;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Entities.PayrollAU;


namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class ActivitySlipDto
	{
		public int							RecordId						{ get; set; }
		public Guid?						UID								{ get; set; }
		/// <summary>
		/// ChangeCtr is kept as raw bytes here.
		/// </summary>
		public byte[]						ChangeCtr						{ get; set; }
		public string						DisplayID						{ get; set; }
		public ActivityLinkDto				Activity						{ get; set; }
		public DateTime						Date							{ get; set; }
		public CardLinkDto					Provider						{ get; set; }
		/// <summary>
		/// Customer, Job and PayrollCategoryName are annotated as allowed to be null, while
		/// Provider and Activity carry no such annotation.
		/// </summary>
		[CanBeNull]
		public CardLinkDto					Customer						{ get; set; }
		public decimal						UnitCount						{ get; set; }
		public decimal						Rate							{ get; set; }
		public string						Notes							{ get; set; }
		public decimal						AdjustmentCount					{ get; set; }
		public decimal						AdjustmentAmount				{ get; set; }
		public decimal						AlreadyBilledAmount				{ get; set; }
		public decimal						AlreadyBilledCount				{ get; set; }
		public string						StartStopDescription			{ get; set; }
		/// <summary>
		/// StartTime, EndTime and ElapsedTime are nullable, so a slip can have no timing data.
		/// </summary>
		public DateTime?					StartTime						{ get; set; }
		public DateTime?					EndTime							{ get; set; }
		public int?							ElapsedTime						{ get; set; }
		[CanBeNull]
		public JobLinkDto					Job								{ get; set; }
		[CanBeNull]
		public string						PayrollCategoryName				{ get; set; }
		public PayrollCategoryType?			PayrollCategoryType				{ get; set; }
		public Guid?						PayrollCategoryUID				{ get; set; }
		public decimal						HoursPaidAmount					{ get; set; }
		public decimal						PaidToEmployeeAmount			{ get; set; }
		public DateTime						LastModified					{ get; set; }
	}
}
