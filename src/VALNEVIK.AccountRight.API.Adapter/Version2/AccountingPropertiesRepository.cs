using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	/// <summary>
	/// Reads the single accounting properties record and maps it to the API's AccountingProperties,
	/// returning only the UID, row version, last month of the financial year, current financial
	/// year and conversion date. Items are selected by their UID parsed from a string, and the
	/// query fetches only the listed columns. The repository below uses this helper for read-only
	/// access.
	/// </summary>
	internal class AccountingPropertiesRepositoryQueryHelper : QueryHelperBase2<AccountingPropertyEntity, AccountingProperties>
	{
		public AccountingPropertiesRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
			: base(requestLogWriter)
		{
		}

		/// <summary>
		/// A null Uid becomes Guid.Empty.
		/// </summary>
		protected override Guid GetEntityIdentifier(AccountingPropertyEntity huxleyEntity)
		{
			return huxleyEntity.Uid.GetValueOrDefault();
		}
		/// <summary>
		/// The mapping is returned as a delegate, so the base applies it to each fetched entity;
		/// the company file argument is not used.
		/// </summary>
		public override Func<AccountingPropertyEntity, ApiCompanyFile, AccountingProperties> MapHuxleyLLBLEntityToApiEntity
		{
			get
			{
				return (_huxleyEntity, _companyFile) =>
				{
					var cappm = new AccountingProperties();

					cappm.UID = GetEntityIdentifier(_huxleyEntity);
					// ChangeCtr is converted to a long so it can be exposed as RowVersion.
					cappm.RowVersion = _huxleyEntity.ChangeCtr.ToLong();
					cappm.LastMonthFinancialYear = _huxleyEntity.LastFiscalMonth;
					cappm.CurrentFinancialYear = _huxleyEntity.CurrentFiscalYear;
					cappm.ConversionDate = _huxleyEntity.ConvertDate;

					return cappm;
				};
			}
		}


		/// <summary>
		/// new Guid throws FormatException for a malformed id and ArgumentNullException for null.
		/// </summary>
		public override IPredicate GetSelectedItemPredicate(string id)
		{
			return AccountingPropertyFields.Uid == new Guid(id);
		}

		/// <summary>
		/// Include limits the fetch to these fields, so any other entity field read during mapping
		/// would not be loaded.
		/// </summary>
		public override SD.LLBLGen.Pro.QuerySpec.EntityQuery<AccountingPropertyEntity> GetApiEntityQuery()
		{
			return new QueryFactory().AccountingProperty
				.Include(AccountingPropertyFields.Uid,
					AccountingPropertyFields.ConvertDate,
					AccountingPropertyFields.CurrentFiscalYear,
					AccountingPropertyFields.LastFiscalMonth,
					AccountingPropertyFields.LastRolloverDate,
					AccountingPropertyFields.NumberPeriods,
					AccountingPropertyFields.ChangeCtr);
		}
	}


	/// <summary>
	/// Public read-only repository over accounting properties, built with the default query helper.
	/// </summary>
	public class AccountingPropertiesRepository : ReadableAccountRightRepository2<IAggregateRoot, AccountingPropertyEntity, AccountingProperties>
	{
		public AccountingPropertiesRepository(IApiRequestLogWriter requestLogWriter)
			: this(new AccountingPropertiesRepositoryQueryHelper(requestLogWriter), requestLogWriter)

		{

		}

		/// <summary>
		/// Internal constructor that accepts any query helper, used by the public constructor.
		/// </summary>
		internal AccountingPropertiesRepository(IRepositoryQueryHelper2<AccountingPropertyEntity, AccountingProperties> queryHelper, IApiRequestLogWriter requestLogWriter)
			: base(queryHelper, requestLogWriter)
		{
		}
	}
}
