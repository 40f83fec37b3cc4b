/*
 * Query helper for employee payment summary ETP documents. Its only override picks a single record
 * by matching the card Uid against the requested id. All other querying is left to the base class.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using System;
  using VALNEVIK.AccountRight.API.Adapter.Common;
  using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
  using VALNEVIK.AccountRight.API.Version2.Contracts;
  using VALNEVIK.Huxley.API.Entities;
  using VALNEVIK.Huxley.API.Services.Entities;
  using VALNEVIK.Huxley.Domain.LLBLGen;
  using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
  using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
  using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
  using SD.LLBLGen.Pro.ORMSupportClasses;

  public class EmployeePaymentDetailsSummaryETPQueryHelper : QueryHelperEx<EmployeePaymentSummaryETP>
  {
    public EmployeePaymentDetailsSummaryETPQueryHelper(IApiRequestLogWriter requestLogWriter)
      : base(requestLogWriter)
    {
    }

    protected override IPredicate GetSingleEntityPredicate(Guid id)
    {
      return CardFields.Uid == id;
    }
  }
}
