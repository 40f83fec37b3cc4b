/*
 * Serves employment classifications read-only. The query helper fetches DTOs through an
 * ApiAdapter, using a query built from the filter predicate, and maps each one's UID, Name and a
 * row version derived from ChangeCtr onto the contract. The OData UID mapping and the
 * single-entity predicate both point at the Uid field under the alias "EC", so filters and lookups
 * by id refer to the same aliased entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using EntityFields = VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.EmploymentClassificationFields;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	/// <summary>
	/// Flat row shape returned by the classification query; RecordId is fetched but not copied onto
	/// the contract.
	/// </summary>
	public class PayrollEmploymentClassificationDto
	{
		public Guid UID { get; set; }
		public int RecordId { get; set; }
		public byte[] ChangeCtr { get; set; }
		public string Name { get; set; }
	}

	public class PayrollEmploymentClassificationRepository : ReadableRepositoryEx<Contracts.PayrollEmploymentClassification>
	{
		public PayrollEmploymentClassificationRepository(IApiRequestLogWriter requestLogWriter)
			: base(new PayrollEmploymentClassificationRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
		{
		}
	}

	internal partial class PayrollEmploymentClassificationRepositoryQueryHelperEx : QueryHelperEx<Contracts.PayrollEmploymentClassification>
	{
		static PayrollEmploymentClassificationRepositoryQueryHelperEx()
		{
			// Maps the contract's UID path to the aliased Uid column, so OData filters on UID use
			// the same "EC" alias as the query.
			PropertyMapCache[GetFullODataPropertyPathName((Contracts.PayrollEmploymentClassification i) => i.UID)]
				= new PropertyMapEntry(Huxley.Domain.LLBLGen.HelperClasses.EmploymentClassificationFields.Uid.SetObjectAlias("EC"));
		}

		public PayrollEmploymentClassificationRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
		{
		}

        protected override IEnumerable<Contracts.PayrollEmploymentClassification> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
		{
			IEnumerable<PayrollEmploymentClassificationDto> payrollDtos;
			using (var apiAdapter = new ApiAdapter(apiCompanyFile))
			{
				payrollDtos = apiAdapter.FetchQuery(PayrollEmploymentClassificationQuery(filterPredicate));
			}

			// RowVersion comes from the ChangeCtr bytes; RecordId is not carried over.
			return payrollDtos.Select(ec => new Contracts.PayrollEmploymentClassification
			{
				UID = ec.UID,
				RowVersion = ec.ChangeCtr.ToLong(),
				Name = ec.Name,
			});
		}

		protected override IPredicate GetSingleEntityPredicate(Guid id)
		{
			// Uses the same "EC" alias as the property map so a lookup by id matches the aliased
			// entity in the query.
			return EntityFields.Uid.SetObjectAlias("EC") == id;
		}
	}
}
