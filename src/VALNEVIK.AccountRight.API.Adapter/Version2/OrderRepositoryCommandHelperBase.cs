/*
 * Validates an API sale order with lines, then writes it onto a Huxley ISaleOrder aggregate:
 * header fields first, then lines, then taxes. MapApiEntityToHuxleyAggregate builds a
 * TaxCodeLookup and a DependentData of lazily resolved references, and both validation and mapping
 * read them, so they must be in place before Validate runs. All validation errors are gathered and
 * thrown together as one ValidationException before any aggregate field is written. Line mapping
 * rebuilds the aggregate's line list with non-freight lines first and any freight line last, and
 * tax calculation then walks those mapped pairs. Delete is refused for manually closed orders, and
 * update is refused for orders that cannot be loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JSonPath = VALNEVIK.AccountRight.API.Core.Domain.Validation.JSonPath;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2;

using CardType = VALNEVIK.Huxley.API.Entities.CardType;
using TermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;

/// <summary>
/// <see cref="CommandHelperBase{THuxleyAggregate,TAPIEntity,TService}"/>
/// </summary>
public abstract partial class OrderRepositoryCommandHelperBase<TEntity, TEntityLine>
	: CommandHelperBase4<ISaleOrder, TEntity, ISaleOrderService, ICommandContext>
	where TEntity : OrderWithLines<TEntityLine>
	where TEntityLine : OrderLine, IOrderLineBase
{

	/// <summary>
	/// Carries the output of line mapping into CalculateTaxes, so tax can be worked out from each
	/// API line alongside the Huxley line it became.
	/// </summary>
	private sealed class LineMapResult
	{
		/// <summary>
		/// May be <c>null</c>
		/// </summary>
		public ISaleOrderFreightLine FreightLine { get; set; }

		/// <summary>
		/// Kept in the order of apiEntity.Lines. Item2 is null when no existing aggregate line has
		/// the given RowID, or when GetNewLine returns null for the line's type.
		/// </summary>
		public IList<Tuple<TEntityLine, ISaleOrderLineBase>> NonFreightLines { get; set; }
	}

	/// <summary>
	/// Holds lookups against SurrogateKeyHelper that are evaluated on first use, so Validate and
	/// the mapping methods share one result instead of each querying again.
	/// </summary>
	private class DependentData
	{
		public DependentData(ICommandContext commandContext,
			ApiCompanyFile apiCompanyFile,
			TEntity order)
		{
			// When the order has no Customer, Maybe yields default(CardEntity), so Customer.Value
			// is null.
			Customer = new Lazy<CardEntity>(
				() => order.Customer.Maybe(
					c => commandContext.SurrogateKeyHelper.GetCustomer(apiCompanyFile, c.UID, c.DisplayID), default(CardEntity)));

			// Null when the order has no Category or the lookup finds no id.
			CategoryId = new Lazy<int?>(
				() => order.Category.Maybe(
					c => commandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, c.UID)));

			FreightTaxCodeId = new Lazy<int?>(
				() => order.FreightTaxCode.Maybe(
					c => commandContext.SurrogateKeyHelper.GetTaxCodeId(apiCompanyFile, c.UID)));

			// Uses Extensions.Memoize and is exposed as a Func rather than a Lazy; it is called
			// from Validate and again when SalesPersonId is set. The salesperson is looked up as
			// an Employee card.
			GetSalespersonCardId = Extensions.Memoize(
				() => order.Salesperson.Maybe(
					p => commandContext.SurrogateKeyHelper.GetCardId(apiCompanyFile, p.UID,
					p.DisplayID, CardType.Employee)));
		}

		public Lazy<CardEntity> Customer { get; private set; }

		public Lazy<int?> CategoryId { get; private set; }

		public Lazy<int?> FreightTaxCodeId { get; private set; }

		public Func<int?> GetSalespersonCardId { get; private set; }
	}

	#region Overrides of CommandHelperBase<ISaleOrder, TEntity, ISaleOrderService>

	public OrderRepositoryCommandHelperBase(
		IApiRequestLogWriter requestLogWriter,
		ICommandContext commandContext)
		: base(requestLogWriter, commandContext)
	{ }

	protected override Guid? GetUidFromAggregate(ISaleOrder huxleyAggregate)
	{
		return huxleyAggregate.UID;
	}

	/// <summary>
	/// Rebuilt from the company file on every mapping call and handed to the freight-line tax
	/// calculation.
	/// </summary>
	protected TaxCodeLookup TaxCodeLookup { get; private set; }

	/// <summary>
	/// Replaced at the start of each MapApiEntityToHuxleyAggregate call; Validate and the mapping
	/// steps read it, so they depend on it being set first.
	/// </summary>
	private DependentData Data { get; set; }

	/// <summary>
	/// The result is passed to every later step as isForeignBusinessEvent.
	/// </summary>
	protected abstract bool IsMultiCurrencyBusinessEvent(ApiCompanyFile companyFile, TEntity apiEntity);

	public override ISaleOrder MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, TEntity apiEntity,
	                                                         ISaleOrder huxleyAggregate, params object[] args)
	{
		TaxCodeLookup = new TaxCodeLookup(apiCompanyFile);
		// Set before Validate, because the validators' lambdas read Data.Customer, Data.CategoryId
		// and the other lookups.
		Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
		var isMultiCurrencyBusinessEvent = IsMultiCurrencyBusinessEvent(apiCompanyFile, apiEntity);
		var validationResults = Validate(isMultiCurrencyBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate);

		// Only existing orders have CardId set. An unresolved customer compares as 0; for example,
		// a stored CardId of 12 against a resolved customer of 15 adds CardChangeNotAllowed.
		if (huxleyAggregate.CardId.HasValue && huxleyAggregate.CardId != Data.Customer.Value.Maybe(c => c.RecordId, 0))
		{
			validationResults = validationResults.Concat(new[]
			{
				ValidationErrorCodes.CardChangeNotAllowed.AsError().WithSeverity(Severity.Error).WithMessage("Customer cannot be changed on existing Order.")
				.AndDetails(JSonPath.PathFor<TEntity, Guid>(r => r.Customer.UID)).AsResult()
			});
		}

		// An order closed manually cannot be edited.
		if (huxleyAggregate.Status == SaleOrderStatus.ClosedManually)
		{
			validationResults = validationResults.Concat(new[]
			{ ValidationErrorCodes.TransactionInactive.AsError().WithSeverity(Severity.Error).AsResult() });
		}

		// Materialising the lazy concatenation runs every validator exactly once; Any then checks
		// the list instead of enumerating the chain again.
		var validationResultList = validationResults.ToList();

		if (validationResultList.Any())
		{
			throw new ValidationException(validationResultList);
		}

		// Null Lines become an empty array, so the line loops have nothing to do. Validation has
		// already coped with null through Maybe.
		apiEntity.Lines = apiEntity.Lines ?? new TEntityLine[0];
		MapApiEntityTransactionDetailsToHuxleyAggregate(isMultiCurrencyBusinessEvent, apiCompanyFile, apiEntity,
		                                                huxleyAggregate);
		var lineMapResult = MapApiEntityLineDetailsToHuxleyAggregate(isMultiCurrencyBusinessEvent, apiCompanyFile,
		                                                             apiEntity, huxleyAggregate);
		CalculateTaxes(isMultiCurrencyBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, lineMapResult);
		// The base mapping is called last, on an aggregate whose fields, lines and taxes are
		// already filled in.
		return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
	}

	/// <summary>
	/// Maps transaction from <paramref name="apiEntity"/> to <paramref name="huxleyAggregate"/> without changing lines.
	/// </summary>
	/// <param name="apiCompanyFile"></param>
	/// <param name="apiEntity"></param>
	/// <param name="huxleyAggregate"></param>
	/// <param name="args"></param>
	protected virtual void MapApiEntityTransactionDetailsToHuxleyAggregate(bool isForeignBusinessEvent,
		ApiCompanyFile apiCompanyFile,
		TEntity apiEntity,
		ISaleOrder huxleyAggregate, params object[] args)
	{
		//Map ID + concurrency and transaction properties.
		huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
		// ChangeCtr, taken from RowVersion just above, carries the concurrency token alongside the
		// UID.
		huxleyAggregate.UID = apiEntity.UID;
		// Number is trimmed and passed through NullIfWhiteSpace; for example, "  SO12 " becomes
		// "SO12". A missing Number gives null.
		huxleyAggregate.EventId = apiEntity.Number.Maybe(a => a.Trim().NullIfWhiteSpace());

		Action dateOccurredAssignment = () => { huxleyAggregate.DateOccurred = apiEntity.Date; };

		// A failure while assigning the date is reported through HandleAssignmentError with
		// DateOutsideFinancialYear, against the Date path.
		HandleAssignmentError(dateOccurredAssignment,
			ValidationErrorCodes.DateOutsideFinancialYear,
			JSonPath.PathFor<TEntity, DateTime>(s => s.Date));

		huxleyAggregate.ReferenceForCard = apiEntity.CustomerPurchaseOrderNumber;

		// Reuses the customer card already resolved during validation, so no second lookup
		// happens.
		huxleyAggregate.CardId = Data.Customer.Value.RecordId;

		// Terms supplied in the request are copied field by field. Otherwise the customer's
		// default terms from DefaultTermsHelper are used, and if there are none the existing
		// CreditTerms are left as they are.
		if (apiEntity.Terms != null)
		{
			huxleyAggregate.CreditTerms.PaymentType = apiEntity.Terms.PaymentIsDue;
			huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = apiEntity.Terms.DiscountDate;
			huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = apiEntity.Terms.BalanceDueDate;
			huxleyAggregate.CreditTerms.DiscountForEarlyPayment = apiEntity.Terms.DiscountForEarlyPayment;
			huxleyAggregate.CreditTerms.ChargeForLatePayment = apiEntity.Terms.MonthlyChargeForLatePayment;
		}
		else
		{
			var standardTerms = CommandContext.DefaultTermsHelper.GetCustomerTerms(apiCompanyFile, Data.Customer.Value.RecordId);
			if (standardTerms != null)
			{
				huxleyAggregate.CreditTerms.PaymentType = (TermsPaymentType)standardTerms.PaymentType;
				huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = standardTerms.NumberOfDaysForDiscount;
				huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = standardTerms.NumberOfDaysForBalanceDue;
				huxleyAggregate.CreditTerms.DiscountForEarlyPayment = standardTerms.DiscountForEarlyPayment;
				huxleyAggregate.CreditTerms.ChargeForLatePayment = standardTerms.ChargeForLatePayment;
			}
		}

		// Records whether amounts were entered tax-inclusive; CalculateTaxes passes the same flag
		// to each line.
		huxleyAggregate.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(apiEntity.IsTaxInclusive);
		huxleyAggregate.CategoryId = Data.CategoryId.Value;

		// An empty or null JournalMemo is replaced by "Sale; " followed by the customer's full
		// name.
		huxleyAggregate.Memo = string.IsNullOrEmpty(apiEntity.JournalMemo)
			? $"Sale; {Data.Customer.Value.GetCardFullname()}"
			: apiEntity.JournalMemo;

		// createNonExistingItem is true, so a referral source name that does not yet exist is
		// created rather than rejected.
		huxleyAggregate.ReferralSourceId = CommandContext.SurrogateKeyHelper.GetReferralSourceId(apiCompanyFile,
			apiEntity.ReferralSource, createNonExistingItem: true);
		huxleyAggregate.SalesPersonId = Data.GetSalespersonCardId();
	}

	/// <summary>
	/// Maps the lines from the <paramref name="apiEntity"/> to the <paramref name="huxleyAggregate"/>.
	/// </summary>
	/// <param name="isForeignBusinessEvent"></param>
	/// <param name="apiCompanyFile"></param>
	/// <param name="apiEntity"></param>
	/// <param name="huxleyAggregate"></param>
	/// <param name="args"></param>
	private LineMapResult MapApiEntityLineDetailsToHuxleyAggregate(bool isForeignBusinessEvent,
	                                                               ApiCompanyFile apiCompanyFile,
	                                                               TEntity apiEntity,
	                                                               ISaleOrder huxleyAggregate, params object[] args)
	{
		// The service supplies the blank lines used for new freight, header and subtotal lines.
		var huxleyAggregateService = apiCompanyFile.CreateService<ISaleOrderService>();

		ISaleOrderFreightLine freightLine = null;
		// Only the three separate-freight layouts get a freight line. For any other layout
		// freightLine stays null, so after Clear no freight line is added back to the aggregate.
		if (apiEntity.OrderType == OrderLayoutType.ItemWithSeparateFreight
			|| apiEntity.OrderType == OrderLayoutType.ServiceWithSeparateFreight
			|| apiEntity.OrderType == OrderLayoutType.ProfessionalWithSeparateFreight)
		{
			freightLine = MapFreightLine(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregateService);
		}

		var mappedNonFreightLines = MapNonFreightLines(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregateService);

		//Add the non-freight lines first.  Entirely possible our freight account
		//has been mapped flow through, so the flow-through account line number
		//must be calculated using all other accounts, and freight added at the end.
		huxleyAggregate.Lines.Clear();
		// Clear has removed every previous line, so existing lines not named in the request are
		// dropped, and the remaining lines take the request's order.
		foreach (var line in mappedNonFreightLines)
		{
			huxleyAggregate.Lines.Add(line.Item2);
		}

		if (freightLine != null)
		{
			huxleyAggregate.Lines.Add(freightLine);
		}

		return new LineMapResult() { FreightLine = freightLine, NonFreightLines = mappedNonFreightLines };
	}

	/// <summary>
	/// Calculates taxes for the given <paramref name="huxleyAggregate"/>.
	/// </summary>
	private void CalculateTaxes(bool isForeignBusinessEvent,
		ApiCompanyFile apiCompanyFile,
		TEntity apiEntity,
		ISaleOrder huxleyAggregate,
		LineMapResult lineMapResult)
	{
		var taxServiceLocal = apiCompanyFile.CreateService<ISaleOrderServiceLocalTax>();
		// Only financial lines are taxed. Header lines, subtotal lines and null entries fail the
		// type test and are skipped.
		var financialLinesWithPairedLines = lineMapResult.NonFreightLines.Where(l => l.Item2 is ISaleOrderFinancialLine);
		foreach (var mappedLine in financialLinesWithPairedLines)
		{
			var financialLine = (ISaleOrderFinancialLine)mappedLine.Item2;
			var apiLine = mappedLine.Item1;

			CalculateTaxOnLine(isForeignBusinessEvent, apiCompanyFile, apiLine, huxleyAggregate, financialLine,
				apiEntity.IsTaxInclusive, taxServiceLocal);
		}

		// Freight is taxed after the other lines, matching its position at the end of the line
		// list.
		if (lineMapResult.FreightLine != null)
		{
			CalculateTaxOnFreightLine(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, lineMapResult.FreightLine, TaxCodeLookup, taxServiceLocal);
		}
	}

	/// <summary>
	/// Maps the freight <see cref="ISaleOrderLineBase"/>.
	/// </summary>
	/// <param name="isForeignBusinessEvent"></param>
	/// <param name="apiCompanyFile"></param>
	/// <param name="apiEntity"></param>
	/// <param name="huxleyAggregate"></param>
	protected virtual ISaleOrderFreightLine MapFreightLine(bool isForeignBusinessEvent,
		ApiCompanyFile apiCompanyFile,
		TEntity apiEntity,
		ISaleOrder huxleyAggregate,
		ISaleOrderService huxleyAggregateService)
	{
		// An existing freight line is reused; SingleOrDefault throws if the aggregate holds more
		// than one.
		var freightLine = huxleyAggregate.Lines.OfType<ISaleOrderFreightLine>().SingleOrDefault() ??
			huxleyAggregateService.GetNewFreightLine();

		// The default sale freight account is applied only when the line has no account yet, so an
		// account already set is kept.
		if (!freightLine.AccountId.HasValue)
		{
			var defaultSaleAccountId = CommandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile,
				DefaultAccountSettingType.SaleFreightAccount);

			freightLine.AccountId = defaultSaleAccountId;
		}

		return freightLine;
	}

	/// <summary>
	/// Maps all non-freight lines that are in <paramref name="apiEntity"/>.<see cref="OrderWithLines{TLine}.Lines"/>.
	/// </summary>
	/// <param name="isForeignBusinessEvent"></param>
	/// <param name="companyFile"></param>
	/// <param name="apiEntity"></param>
	/// <param name="huxleyAggregate"></param>
	private IList<Tuple<TEntityLine, ISaleOrderLineBase>> MapNonFreightLines(bool isForeignBusinessEvent,
		ApiCompanyFile companyFile,
		TEntity apiEntity,
		ISaleOrder huxleyAggregate,
		ISaleOrderService huxleyAggregateService)
	{
		var nonFreightLines = new List<Tuple<TEntityLine, ISaleOrderLineBase>>();

		foreach (var line in apiEntity.Lines)
		{
			// A RowID of 0 marks a new line; any other value must match the Id of an existing
			// aggregate line.
			var isNewLine = line.RowID == 0;
			var huxleyLine = isNewLine
			? GetNewLine(huxleyAggregateService, line)
			: huxleyAggregate.Lines.SingleOrDefault(l => l.Id == line.RowID);

			// Header and subtotal lines only take a description and a concurrency token here;
			// every other line type is filled by MapSaleOrderLine.
			if (huxleyLine is ISaleOrderHeaderLine headerLine)
			{
				headerLine.Description = line.Description;
				headerLine.ChangeCtr = line.RowVersion.ToBytes();
			}

			if (huxleyLine is ISaleOrderSubTotalLine subTotalLine)
			{
				subTotalLine.Description = line.Description;
				subTotalLine.ChangeCtr = line.RowVersion.ToBytes();
			}

			// Called for every line, including header and subtotal lines and null results, so
			// overrides must handle each of these.
			MapSaleOrderLine(isForeignBusinessEvent, companyFile, line, huxleyLine, apiEntity);

			nonFreightLines.Add(new Tuple<TEntityLine, ISaleOrderLineBase>(line, huxleyLine));
		}

		return nonFreightLines;
	}

	/// <summary>
	/// A no-op hook; subclasses override it to copy line-specific fields.
	/// </summary>
	protected virtual void MapSaleOrderLine(bool isForeignBusinessEvent,
		ApiCompanyFile companyFile,
		TEntityLine apiLine,
		ISaleOrderLineBase huxLine, TEntity apiEntity)
	{ }
	/// <summary>
	/// The base version creates only header and subtotal lines and returns null for every other
	/// type, so subclasses override it to create their own line kinds.
	/// </summary>
	protected virtual ISaleOrderLineBase GetNewLine(ISaleOrderService huxleyAggregateService, TEntityLine line
	)
	{
		switch (line.Type)
		{
			case OrderLineType.Header:
				return huxleyAggregateService.GetNewHeaderLine();
			case OrderLineType.SubTotal:
				return huxleyAggregateService.GetNewSubTotalLine();
			default:
				return null;
		}
	}

	/// <summary>
	/// Calculates the tax amount for the given <see cref="ISaleOrderFinancialLine"/>.
	/// </summary>
	protected static void CalculateTaxAmount(ApiCompanyFile companyFile, ITaxCode taxCode, decimal total, ISaleOrder huxleyAggregate, ISaleOrderFinancialLine eventLine, bool isTaxInclusive, TaxCodeLookup taxCodeLookup, ISaleOrderServiceLocalTax taxServiceLocal)
	{
		// The tax service addresses lines by position, which is why lines are added to the
		// aggregate before taxes are calculated. A line missing from the list gives -1.
		var lineNumber = huxleyAggregate.Lines.IndexOf(eventLine);
		// For tax-inclusive orders the entered total is passed so tax is taken out of it;
		// otherwise the overload without a total is used.
		if (isTaxInclusive)
		{
			taxServiceLocal.SetTaxLocally(huxleyAggregate, lineNumber, taxCode, total, taxCodeLookup.TaxCodes);
		}
		else
		{
			taxServiceLocal.SetTaxLocally(huxleyAggregate, lineNumber, taxCode, taxCodeLookup.TaxCodes);
		}
	}

	/// <summary>
	/// Calculates tax using freight codes and so forth for the given <paramref name="eventLine"/>.
	/// </summary>
	protected abstract void CalculateTaxOnFreightLine(bool isForeignBusinessEvent,
		ApiCompanyFile companyFile,
		TEntity apiEntity,
		ISaleOrder huxleyAggregate,
		ISaleOrderFinancialLine eventLine,
		TaxCodeLookup taxCodeLookup,
		ISaleOrderServiceLocalTax taxServiceLocal);

	protected abstract void CalculateTaxOnLine(bool isForeignBusinessEvent,
	                                           ApiCompanyFile apiCompanyFile,
	                                           TEntityLine orderLine,
	                                           ISaleOrder huxleyAggregate,
	                                           ISaleOrderFinancialLine financialLine,
	                                           bool isTaxInclusive,
	                                           ISaleOrderServiceLocalTax taxServiceLocal);

	#region Validators

	/// <summary>
	/// The validators are chained lazily and nothing runs until the caller enumerates the result.
	/// The index passed to ValidateLine and ValidateHeaderAndSubLines lets each error point at its
	/// line.
	/// </summary>
	protected virtual IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity, ISaleOrder huxleyAggregate)
	{
		return
			Enumerable.Empty<ValidationResult>()
			.Concat(ContactValidator
				.ValidateNonNullCardExists(apiEntity.Customer, uid => Data.Customer.Value.Maybe(c => (int?)c.RecordId), JSonPath.PathFor<TEntity, Guid>(r => r.Customer.UID)))
			.Concat(ContactValidator
				.ValidateNonNullCardExists(apiEntity.Salesperson, uid => Data.GetSalespersonCardId(), JSonPath.PathFor<TEntity, Guid>(r => r.Salesperson.UID)))
			.Concat(CategoryValidator
				.ValidateNonNullCategoryExists(apiEntity.Category, uid => Data.CategoryId.Value, JSonPath.PathFor<TEntity, Guid>(r => r.Category.UID)))
			.Concat(TaxCodeValidator
				.ValidateNonNullTaxCodeExists(apiEntity.FreightTaxCode, uid => Data.FreightTaxCodeId.Value, JSonPath.PathFor<TEntity, Guid>(r => r.FreightTaxCode.UID)))
			.Concat(HuxleyMappingValidator.ValidateNonDuplicateRowIds(apiEntity.Lines, JSonPath.PathFor<TEntity, TEntityLine[]>(r => r.Lines)))
			.Concat(apiEntity.Lines.Maybe(t => t.SelectMany((l, index) => ValidateLine(huxleyAggregate, l, index)), Enumerable.Empty<ValidationResult>()))
			.Concat(apiEntity.Lines.Maybe(t => t.SelectMany((l, index) => ValidateHeaderAndSubLines(l, index)), Enumerable.Empty<ValidationResult>()));
	}

	#endregion

	#endregion
	#region Overrides of CommandHelperBase<ISaleOrder,TEntity,ISaleOrderService>

	/// <summary>
	/// When the surrogate key resolves to no primary key, the closed-order check is skipped and the
	/// base delete handles it.
	/// </summary>
	protected override void DeleteInternal(ApiCompanyFile apiCompanyFile, OperationContext operationContext,
	                                       string surrogateKey, IRepositoryQueryHelper queryHelper)
	{
		var key = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
		if (key.HasValue)
		{
			var huxleyAggregateService = apiCompanyFile.CreateService<ISaleOrderService>();
			var aggregate = huxleyAggregateService.GetItemById(key.Value);
			// As with edits, a manually closed order cannot be deleted.
			if (aggregate.Status == SaleOrderStatus.ClosedManually)
			{
				throw new ValidationException(new[] { ValidationErrorCodes.TransactionInactive.AsError().WithSeverity(Severity.Error).AsResult() });
			}
		}

		base.DeleteInternal(apiCompanyFile, operationContext, surrogateKey, queryHelper);
	}

	protected override TEntity UpdateInternal(IApiCompanyFile companyFile,
		ApiCompanyFile apiCompanyFile,
		TEntity apiEntity, OperationContext context,
		int primaryKey,
		Func<IApiCompanyFile, string, TEntity> getEntityFromSurrogateKeyFunc, params object[] args)
	{
		var huxleyAggregateService = apiCompanyFile.CreateService<ISaleOrderService>();
		ISaleOrder aggregate = ProfileOperation(() => huxleyAggregateService.GetItemById(primaryKey),
			"UpdateInternal=>GetItemById");
		// A missing order is reported as not found before the base update runs.
		if (aggregate == null)
		{
			throw new ResourceNotFoundException(ResourceNotFoundErrorCode.BusinessEventNotFound);
		}
		return base.UpdateInternal(companyFile, apiCompanyFile, apiEntity, context, primaryKey, getEntityFromSurrogateKeyFunc, args);
	}
	#endregion
}
