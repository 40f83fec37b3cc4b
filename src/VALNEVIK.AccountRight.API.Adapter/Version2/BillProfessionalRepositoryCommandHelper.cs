/*
 * Maps a professional-layout bill from the API contract onto a purchase event aggregate, on top of
 * the shared bill command helper base. PrepareSurrogateKeyMaps resolves the account UIDs of all
 * lines in one call and stores them on the BillSurrogateKeys. MapLine then reads that map to check
 * each line's account before it writes the account, job, date and amount. CalculateTaxAmount hands
 * freight lines to the base and works out tax for professional lines through the local tax
 * service.
 */
#region Using directives

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Entities;
using System.Linq;
using PurchaseLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseLayoutType;


#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class BillProfessionalRepositoryCommandHelper :
		BillRepositoryCommandHelperBase<BillProfessional, BillProfessionalLine>
	{
		public BillProfessionalRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
			: base(requestLogWriter, commandContext)
		{
		}

		protected override PurchaseLayoutType LayoutType
		{
			get { return PurchaseLayoutType.Professional; }
		}

		public override IPurchaseEvent MapApiEntityToHuxleyAggregate(
			ApiCompanyFile apiCompanyFile, BillProfessional apiEntity, IPurchaseEvent huxleyAggregate,
			params object[] args)
		{
			// The base mapping runs first. Only the comment is added afterwards, and it is written
			// to the aggregate that was passed in, while the base's result is what gets returned.
			var result = base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
			huxleyAggregate.Comment = apiEntity.Comment;
			return result;
		}

		protected override void MapLine(ApiCompanyFile companyFile, BillProfessionalLine apiLine,
			IPurchaseEventFinancialLine huxleyLine, BillSurrogateKeys surrogateKeys)
		{
			// Every financial line gets its amount from Total, including lines that are not
			// professional lines, such as freight.
			huxleyLine.Amount.Value = apiLine.Total;

			// Professional line also has an Account and a Job
			var eventLine = huxleyLine as IPurchaseEventProfessionalLine;
			// Only professional lines take an account, job and date. Any other line kind keeps
			// just the amount set above.
			if (eventLine != null)
			{
				
				// check account lookup
				if (apiLine.Account != null)
				{
					// An account UID that is not in the map built by PrepareSurrogateKeyMaps
					// raises validation error 3001 against the UID field, before account, job or
					// date are written to the line.
					if (!surrogateKeys.AccountLookups.ContainsKey(apiLine.Account.UID))
					{
						throw new ValidationException(
							new[]
							{
								new ValidationResult(
									Error.CreateError(3001,
										string.Format("The Account with UID of '{0}' cannot be found.",
											apiLine.Account.UID), "UID"))
							});
					}
				}
				var surrogateKeyId = GetJobId(apiLine, surrogateKeys);
				// When Account is set, the check above guarantees that the indexer finds its UID
				// in AccountLookups.
				int? accountId = apiLine.Account.Maybe<AccountLink, int?>(_ => surrogateKeys.AccountLookups[apiLine.Account.UID].Id);

				eventLine.AccountId = accountId;
				eventLine.JobId = surrogateKeyId;
				eventLine.Date = apiLine.Date;
				eventLine.Amount.Value = apiLine.Total;
			}
		}

		protected override BillSurrogateKeys PrepareSurrogateKeyMaps(ApiCompanyFile companyFile,
			BillProfessional apiEntity)
		{
			// The base keys come first, and the account map is added to them. Only lines that
			// carry an Account contribute UIDs, so lines without an account never reach the
			// lookup.
			var surrogateKeys = base.PrepareSurrogateKeyMaps(companyFile, apiEntity);

			//
			// Look at accounts
			var accountLookups = CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile,
				apiEntity.Lines.Where(i => i.Account != null).Select(i => i.Account.UID).ToArray());

			surrogateKeys.AccountLookups = accountLookups;

			return surrogateKeys;
		}

		protected override void CalculateTaxAmount(
			ApiCompanyFile companyFile,
			BillProfessionalLine apiLine,
			IPurchaseEvent huxleyAggregate,
			IPurchaseEventFinancialLine eventLine,
			bool isTaxInclusive,
			TaxCodeLookup taxCodeLookup,
			IPurchaseEventServiceLocalTax taxServiceLocal)
		{
			// Freight lines use the base tax calculation and stop here.
			if (eventLine is IPurchaseEventFreightLine)
			{
				base.CalculateTaxAmount(companyFile, apiLine, huxleyAggregate, eventLine, isTaxInclusive,
					taxCodeLookup,
					taxServiceLocal);
				return;
			}

			//
			// Calculate tax amount for regular line.
			var eventProfessionalLine = eventLine as IPurchaseEventProfessionalLine;

			// A financial line that is neither freight nor professional gets no tax calculation
			// here.
			if (eventProfessionalLine != null)
			{
				// A line without a tax code passes a null tax code on to the tax service.
				// Otherwise the code is looked up by its UID.
				ITaxCode taxCode = apiLine.TaxCode == null
					? null
					: taxCodeLookup.GetTaxCode<InvoiceItemLine>(apiLine.TaxCode.UID, line => line.TaxCode.UID);


				// Both branches set the amount to Total. Only the tax-inclusive call also passes
				// Total to SetTaxLocally. The line's position comes from IndexOf on the
				// aggregate's Lines.
				if (isTaxInclusive)
				{
					eventProfessionalLine.Amount.Value = apiLine.Total;
					taxServiceLocal.SetTaxLocally(huxleyAggregate, huxleyAggregate.Lines.IndexOf(eventProfessionalLine),
						taxCode,
						apiLine.Total, taxCodeLookup.TaxCodes);
				}
				else
				{
					eventProfessionalLine.Amount.Value = apiLine.Total;
					taxServiceLocal.SetTaxLocally(huxleyAggregate, huxleyAggregate.Lines.IndexOf(eventProfessionalLine),
						taxCode,
						taxCodeLookup.TaxCodes);
				}
			}
		}
	}
}
