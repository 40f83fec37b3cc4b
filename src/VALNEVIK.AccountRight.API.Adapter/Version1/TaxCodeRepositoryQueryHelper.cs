/*
 * Turns stored tax code rows into the version 1 TaxCode contract and tells the shared query base
 * how to find them. The query loads only the columns and related account and card rows that the
 * mapper reads. The predicate picks one row by its code, and the mapper fills only the account
 * fields that fit the row's tax code type. The code also serves as the API Id, so the predicate
 * and the mapper must stay in step.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
	internal class TaxCodeRepositoryQueryHelper : QueryHelperBase<TaxCodeEntity, TaxCode>
	{
		public TaxCodeRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
		{
		}

		public override Func<TaxCodeEntity, ApiCompanyFile, TaxCode> MapHuxleyLLBLEntityToApiEntity
		{
			get
			{
				// Each linked account field is set only for the types that use it and is null
				// otherwise. The collected account gives TaxCollectedAccountId for every type
				// except the two PAYG withholding types and ImportDuty, and gives
				// WithholdingCreditAccountId for the two PAYG types. The paid account gives
				// TaxPaidAccountId only for Import, WithholdingPayableAccountId for the PAYG types
				// and ImportDutyPayableAccountId for ImportDuty. For example, an ImportDuty row
				// gets only ImportDutyPayableAccountId among the paid and collected fields.
				return (_huxleyEntity, _companyFile) => new TaxCode
				{
					RowVersion = _huxleyEntity.ChangeCtr.ToLong(),
					Id = _huxleyEntity.Code,
					Description = _huxleyEntity.Description,
					TaxCodeType = (TaxCodeType)_huxleyEntity.TaxCodeType,
					Rate = (decimal)_huxleyEntity.Rate,
					TaxCollectedAccountId = (_huxleyEntity.TaxCodeType != TaxCode.TaxCodeTypeFilters.PAYGWithholdingNonSummary &&
					                         _huxleyEntity.TaxCodeType !=
					                         TaxCode.TaxCodeTypeFilters.PAYGWithholdingSummary &&
					                         _huxleyEntity.TaxCodeType !=
					                         TaxCode.TaxCodeTypeFilters.ImportDuty)
						? _huxleyEntity.TaxCodeCollectedAccount.Account.Maybe(t => t.ToAccountId())
						: null,
					TaxPaidAccountId = (_huxleyEntity.TaxCodeType == TaxCode.TaxCodeTypeFilters.Import)
						? _huxleyEntity.TaxCodePaidAccount.Account.Maybe(t => t.ToAccountId())
						: null,
					WithholdingCreditAccountId = (_huxleyEntity.TaxCodeType ==
					                              TaxCode.TaxCodeTypeFilters.PAYGWithholdingSummary ||
					                              _huxleyEntity.TaxCodeType ==
					                              TaxCode.TaxCodeTypeFilters.PAYGWithholdingNonSummary)
						? _huxleyEntity.TaxCodeCollectedAccount.Account.Maybe(t => t.ToAccountId())
						: null,
					WithholdingPayableAccountId = (_huxleyEntity.TaxCodeType ==
					                               TaxCode.TaxCodeTypeFilters.PAYGWithholdingSummary ||
					                               _huxleyEntity.TaxCodeType ==
					                               TaxCode.TaxCodeTypeFilters.PAYGWithholdingNonSummary)
						? _huxleyEntity.TaxCodePaidAccount.Account.Maybe(t => t.ToAccountId())
						: null,
					ImportDutyPayableAccountId =
						_huxleyEntity.TaxCodeType == TaxCode.TaxCodeTypeFilters.ImportDuty
							? _huxleyEntity.TaxCodePaidAccount.Account.Maybe(t => t.ToAccountId())
							: null,
					LinkedCardId = _huxleyEntity.Card.Maybe(t => t.CardIdentifier),
					Threshold = _huxleyEntity.Threshold
				};
			}
		}

		public override IPredicate GetSelectedItemPredicate(string id)
		{
			// Matches on Code, not RecordId, because the mapper exposes Code as the API Id.
			return TaxCodeFields.Code == id;
		}

		public override EntityQuery<TaxCodeEntity> GetApiEntityQuery()
		{
			// Rows whose TaxCodeType equals the enum's default value are left out. Any column or
			// prefetched field the mapper reads must be listed in these Include and WithInclusions
			// calls, since only those are fetched.
			return new QueryFactory().TaxCode
				.Where(TaxCodeFields.TaxCodeType != default(TaxCodeType))
				.Include(TaxCodeFields.Code, TaxCodeFields.TaxCodeType, TaxCodeFields.Rate,
					TaxCodeFields.RecordId, TaxCodeFields.Description, TaxCodeFields.Threshold, 
					TaxCodeFields.ChangeCtr)
				.WithPath(TaxCodeEntity.PrefetchPathTaxCodePaidAccount
					.WithInclusions(TaxCodePaidAccountFields.AccountRecordId, TaxCodePaidAccountFields.TaxCodeId, 
						TaxCodePaidAccountFields.ChangeCtr)
					.WithSubPath(TaxCodePaidAccountEntity.PrefetchPathAccount).WithInclusions(AccountFields.AccountNumber
						, AccountFields.AccountName))
				.WithPath(TaxCodeEntity.PrefetchPathTaxCodeCollectedAccount
					.WithInclusions(TaxCodeCollectedAccountFields.AccountRecordId, TaxCodeCollectedAccountFields.TaxCodeId,
						TaxCodeCollectedAccountFields.ChangeCtr)
					.WithSubPath(TaxCodeCollectedAccountEntity.PrefetchPathAccount).WithInclusions(AccountFields.AccountNumber
						, AccountFields.AccountName))
				.WithPath(TaxCodeEntity.PrefetchPathCard.WithInclusions(CardFields.CardIdentifier));
		}
	}
}
