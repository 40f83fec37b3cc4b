/*
 * Maps an API purchase order onto a Huxley purchase order aggregate, and guards the update and
 * delete operations. The mapping entry point rebuilds per-call lookup state, validates the
 * request, then writes the header fields, rebuilds the line list and finally calculates taxes
 * through abstract hooks. Validation errors are collected and thrown together before the aggregate
 * is changed. Supplier, category and freight tax code lookups live in DependentData and are shared
 * by validation and mapping. Tax calculation must follow line mapping, because tax is applied by
 * each line's position in the aggregate's line list.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using TermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;
using PurchaseOrderStatus = VALNEVIK.Huxley.API.Entities.PurchaseOrderStatus;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	/// <summary>
	/// Generic base for purchase order layouts; derived classes supply line mapping, new-line
	/// creation for other line types, tax calculation and the multi-currency decision.
	/// </summary>
	public abstract class PurchaseOrderRepositoryCommandHelperBase<TEntity, TEntityLine> : CommandHelperBase4<IPurchaseOrder, TEntity, IPurchaseOrderService, ICommandContext>
		where TEntity : PurchaseOrderWithLines<TEntityLine>
		where TEntityLine : OrderLine, IOrderLineBase
	{
		/// <summary>
		/// Rebuilt at the start of every mapping call and read by the derived tax hooks, so it is
		/// only valid after MapApiEntityToHuxleyAggregate has begun.
		/// </summary>
		protected TaxCodeLookup TaxCodeLookup { get; private set; }
		
		/// <summary>
		/// Per-call lookup state; Validate and the mapping methods read it, so it must be assigned
		/// before either runs.
		/// </summary>
		private DependentData Data { get; set; }

		#region Constructor
		public PurchaseOrderRepositoryCommandHelperBase(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) 
			: base(requestLogWriter, commandContext)
		{ }
		#endregion

		#region MapApiEntityToHuxleyAggregate

		protected override Guid? GetUidFromAggregate(IPurchaseOrder huxleyAggregate)
        {
			return huxleyAggregate.UID;
        }

		public override IPurchaseOrder MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate, params object[] args)
		{
			// Both fields are set before validation, because the validators resolve the supplier,
			// category and freight tax code through Data.
			TaxCodeLookup = new TaxCodeLookup(apiCompanyFile);
			Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);

			var isForeignBusinessEvent = IsMultiCurrencyBusinessEvent(apiCompanyFile, apiEntity);
			// Runs against the unmodified aggregate, so a rejected request leaves the aggregate
			// untouched.
			var validationResults = Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate).ToList();
			if (validationResults.Any())
			{
				throw new ValidationException(validationResults);
			}
			
			// Validation tolerates a null Lines array; from here on the mapping loops assume a
			// non-null array, and an empty one yields an order with no lines other than freight.
			apiEntity.Lines = apiEntity.Lines ?? new TEntityLine[] { };

			MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate);
			var lineMapResult = MapApiEntityLineDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate);
			
			#region Calculate taxes.
			// Must come after line mapping, since the tax helpers locate each line by its index in
			// huxleyAggregate.Lines.
			CalculateTaxes(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, lineMapResult);
			#endregion

			return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
		}

		/// <summary>
		/// Copies header-level fields; the supplier and category come from the Data lookups, not
		/// from the API entity directly.
		/// </summary>
		protected virtual void MapApiEntityTransactionDetailsToHuxleyAggregate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate, params object[] args)
		{
			huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
			huxleyAggregate.UID = apiEntity.UID;
			// The order number is trimmed and whitespace-only values become null, e.g. "  PO001 "
			// gives "PO001" and "   " gives null; a null Number also gives null.
			huxleyAggregate.EventId = apiEntity.Number.Maybe(orderNumber => Extensions.NullIfWhiteSpace(orderNumber.Trim()), null);
			
			// The DateFormat code and the JSON path of Date are passed alongside the assignment,
			// so an assignment error is tied to that field.
			HandleAssignmentError(() => huxleyAggregate.DateOccurred = apiEntity.Date, ValidationErrorCodes.DateFormat, JSonPath.PathFor<TEntity, DateTime>(s => s.Date));

			huxleyAggregate.Address = apiEntity.ShipToAddress;
			huxleyAggregate.ReferenceForCard = apiEntity.SupplierInvoiceNumber;
			#region Supplier
			huxleyAggregate.CardId = Data.GetSupplier().RecordId;
			#endregion

			huxleyAggregate.TaxablePaymentsReporting = apiEntity.IsReportable;

			#region Terms
			// Explicit terms on the request win; otherwise the supplier's default terms are
			// copied, and if the supplier has none the existing credit terms stay as they are.
			if (apiEntity.Terms != null)
			{
				huxleyAggregate.CreditTerms.PaymentType = apiEntity.Terms.PaymentIsDue;
				huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = apiEntity.Terms.DiscountDate;
				huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = apiEntity.Terms.BalanceDueDate;
				huxleyAggregate.CreditTerms.DiscountForEarlyPayment = apiEntity.Terms.DiscountForEarlyPayment;
			}
			else
			{
				var defaultSupplierTerms = CommandContext.DefaultTermsHelper.GetSupplierTerms(apiCompanyFile, Data.GetSupplier().RecordId);
				if (defaultSupplierTerms != null)
				{
					// The default terms carry their own payment type enum, so it is cast to the
					// Huxley TermsPaymentType.
					huxleyAggregate.CreditTerms.PaymentType = (TermsPaymentType)defaultSupplierTerms.PaymentType;
					huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = defaultSupplierTerms.NumberOfDaysForDiscount;
					huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = defaultSupplierTerms.NumberOfDaysForBalanceDue;
					huxleyAggregate.CreditTerms.DiscountForEarlyPayment = defaultSupplierTerms.DiscountForEarlyPayment;
				}
			}
			#endregion

			huxleyAggregate.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(apiEntity.IsTaxInclusive);

			huxleyAggregate.CategoryId = Data.GetCategoryId();

			// A null or empty memo is replaced by "Purchase; " plus the supplier's full card name,
			// e.g. "Purchase; Smith Hardware".
			huxleyAggregate.Memo = string.IsNullOrEmpty(apiEntity.JournalMemo) ? string.Format("Purchase; {0}", Data.GetSupplier().GetCardFullname()) : apiEntity.JournalMemo;
		}

		/// <summary>
		/// Returns the mapped lines paired with their API source so tax calculation can read each
		/// line's API values.
		/// </summary>
		private LineMapResult MapApiEntityLineDetailsToHuxleyAggregate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate)
		{
			// Get the huxley service
			var huxleyAggregateService = apiCompanyFile.CreateService<IPurchaseOrderService>();

			// Map the freight line (if we need to, so it does not create a freight line if it is not required).
			IPurchaseOrderFreightLine freightLine = null;
			// Only Service and Item layouts get a freight line; for any other layout no freight
			// line is mapped, and the Clear below drops any freight line the aggregate already
			// had.
			if (apiEntity.OrderType == OrderLayoutType.Service || apiEntity.OrderType == OrderLayoutType.Item)
			{
				freightLine = MapFreightLine(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregateService);
			}

			// Map all the other lines.
			var nonFreightLines = MapNonFreightLines(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregateService);
			
			// Setup the lines in the order to do this we must remove the lines and add them back.
			huxleyAggregate.Lines.Clear();
			// Lines are re-added in the order the API sent them, with the freight line always
			// placed last.
			foreach (var nonFreightLine in nonFreightLines)
			{
				huxleyAggregate.Lines.Add(nonFreightLine.Item2);
			}

			if (freightLine != null)
			{
				// We need Non Freight Lines and Freight Lines separate because we need to calc Tax codes later above.
				huxleyAggregate.Lines.Add(freightLine);
			}

			return new LineMapResult{ FreightLine = freightLine, NonFreightLines = nonFreightLines};
		}

		private void CalculateTaxes(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate, LineMapResult lineMapResult)
		{
			// Get the local tax service.
			var taxServiceLocal = apiCompanyFile.CreateService<IPurchaseOrderServiceLocalTax>();
			
			// Only financial lines are taxed; header and subtotal lines, and null entries for
			// unhandled line types, fail the type test and are skipped.
			foreach (var line in lineMapResult.NonFreightLines.Where(l => l.Item2 is IPurchaseOrderFinancialLine))
			{
				var financialLine = (IPurchaseOrderFinancialLine)line.Item2;
				var orderLine = line.Item1;

				CalculateTaxOnLine(isForeignBusinessEvent, apiCompanyFile, orderLine, huxleyAggregate, financialLine, apiEntity.IsTaxInclusive, taxServiceLocal);
			}

			if (lineMapResult.FreightLine != null)
			{
				CalculateTaxOnFreightLine(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, lineMapResult.FreightLine, TaxCodeLookup, taxServiceLocal);
			}
		}

		protected virtual IPurchaseOrderFreightLine MapFreightLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate, IPurchaseOrderService huxleyAggregateService)
		{
			// Reuses the aggregate's existing freight line, or asks the service for a new one when
			// there is none; SingleOrDefault throws if more than one freight line exists.
			var freightLine = huxleyAggregate.Lines.OfType<IPurchaseOrderFreightLine>().SingleOrDefault() ?? huxleyAggregateService.GetNewFreightLine();

			// Set the account.
			if (freightLine.AccountId == null)
			{
				// A freight account is defaulted only when none is set, so an account on an
				// existing freight line is kept.
				var accountId = CommandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.PurchaseFreight);
				freightLine.AccountId = accountId;
			}

			return freightLine;
		}

		private List<Tuple<TEntityLine, IPurchaseOrderLineBase>> MapNonFreightLines(bool isForeignBusinessEvent, ApiCompanyFile companyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate, IPurchaseOrderService huxleyAggregateService)
		{
			var nonFreightLines = new List<Tuple<TEntityLine, IPurchaseOrderLineBase>>();
			foreach (var line in apiEntity.Lines)
			{
				// A RowID of 0 marks a new line created by type; any other RowID is matched to an
				// existing line by Id.
				var huxLine = line.RowID == 0 ? GetNewLine(huxleyAggregateService, line.Type) : huxleyAggregate.Lines.SingleOrDefault(l => l.Id == line.RowID);
				var headerLine = huxLine as IPurchaseOrderHeaderLine;
				if (headerLine != null)
				{
					headerLine.Description = line.Description;
					headerLine.ChangeCtr = line.RowVersion.ToBytes();
				}

				var subTotalLine = huxLine as IPurchaseOrderSubTotalLine;
				if (subTotalLine != null)
				{
					subTotalLine.Description = line.Description;
					subTotalLine.ChangeCtr = line.RowVersion.ToBytes();
				}
				
				MapPurchaseOrderLine(isForeignBusinessEvent, companyFile, line, huxLine, apiEntity);

				// The API line is kept with its Huxley counterpart so the tax step receives both.
				nonFreightLines.Add(new Tuple<TEntityLine, IPurchaseOrderLineBase>(line, huxLine));
			}

			return nonFreightLines;
		}

		/// <summary>
		/// Empty hook; derived classes map the layout-specific line fields here.
		/// </summary>
		protected virtual void MapPurchaseOrderLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, TEntityLine line, IPurchaseOrderLineBase huxLine, TEntity apiEntity)
		{
		}

		/// <summary>
		/// Creates only header and subtotal lines; any other line type returns null unless a
		/// derived class overrides this.
		/// </summary>
		protected virtual IPurchaseOrderLineBase GetNewLine(IPurchaseOrderService huxleyAggregateService, OrderLineType lineType)
		{
			switch (lineType)
			{
				case OrderLineType.Header:
					return huxleyAggregateService.GetNewHeaderLine();
				case OrderLineType.Subtotal:
					return huxleyAggregateService.GetNewSubTotalLine();
			}

			return null;
		}

		protected abstract void CalculateTaxOnLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntityLine orderLine, IPurchaseOrder huxleyAggregate, IPurchaseOrderFinancialLine financialLine, bool isTaxInclusive, IPurchaseOrderServiceLocalTax taxServiceLocal);
		protected abstract void CalculateTaxOnFreightLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate, IPurchaseOrderFinancialLine eventLine, TaxCodeLookup taxCodeLookup, IPurchaseOrderServiceLocalTax taxServiceLocal);

		/// <summary>
		/// Finds the line's position in the aggregate and has the local tax service set the tax at
		/// that index; a line missing from the list gives index -1.
		/// </summary>
		protected static void CalculateTaxAmount(ApiCompanyFile companyFile, ITaxCode taxCode, decimal total, IPurchaseOrder huxleyAggregate, IPurchaseOrderFinancialLine eventLine, bool isTaxInclusive, TaxCodeLookup taxCodeLookup, IPurchaseOrderServiceLocalTax taxServiceLocal)
		{
			var index = huxleyAggregate.Lines.IndexOf(eventLine);
			// In tax-inclusive mode the entered total is passed as well, while the exclusive
			// overload is given only the tax code and the company's tax codes.
			if (isTaxInclusive)
			{
				taxServiceLocal.SetTaxLocally(huxleyAggregate, index, taxCode, total, taxCodeLookup.TaxCodes);
			}
			else
			{
				taxServiceLocal.SetTaxLocally(huxleyAggregate, index, taxCode, taxCodeLookup.TaxCodes);
			}
		}

		protected abstract bool IsMultiCurrencyBusinessEvent(ApiCompanyFile companyFile, TEntity apiEntity);

		#endregion

		#region Validation and exception handling 
		/// <summary>
		/// Builds every error lazily through Concat and returns them all; the caller materialises
		/// the sequence and throws if it is non-empty.
		/// </summary>
		protected virtual IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate)
		{
			var validationResults = Enumerable.Empty<ValidationResult>();

			// Each existence check receives a lookup delegate that goes through Data, so
			// validation and mapping share the same resolution of each reference.
			validationResults = validationResults.Concat(ContactValidator.ValidateNonNullCardExists(apiEntity.Supplier, uid => Data.GetSupplier().Maybe(c => (int?)c.RecordId, null), JSonPath.PathFor<TEntity, Guid>(r => r.Supplier.UID)));
			validationResults = validationResults.Concat(CategoryValidator.ValidateNonNullCategoryExists(apiEntity.Category, uid => Data.GetCategoryId(), JSonPath.PathFor<TEntity, Guid>(r => r.Category.UID)));
			validationResults = validationResults.Concat(TaxCodeValidator.ValidateNonNullTaxCodeExists(apiEntity.FreightTaxCode, uid => Data.GetFreightTaxCodeId(), JSonPath.PathFor<TEntity, Guid>(r => r.FreightTaxCode.UID)));
			
			validationResults = validationResults.Concat(HuxleyMappingValidator.ValidateNonDuplicateRowIds(apiEntity.Lines, JSonPath.PathFor<TEntity, TEntityLine[]>(r => r.Lines)));
			// A non-zero RowID that matches no line on the stored order is reported at that line's
			// RowID path, e.g. Lines[2].RowID.
			validationResults = validationResults.Concat(apiEntity.Lines.Maybe(t => t.SelectMany((line, index) =>
			{
				if (line.RowID != 0 && huxleyAggregate.Lines.SingleOrDefault(l => l.Id == line.RowID) == null)
				{
					return new[] { ValidationErrorCodes.EntityDoesNotExist.AsError().WithMessage("The row with row id {0} does not exist in Order with id {1}.", line.RowID, huxleyAggregate.UID).WithAdditionalData(JSonPath.PathFor((TEntity r) => r.Lines[index].RowID)).AsResult() };
				}
				return new ValidationResult[] { };
			}), Enumerable.Empty<ValidationResult>()));
			// Any submitted line whose RowID matches a stored line is reported as read-only, so
			// existing rows can only be removed by leaving them out of the list.
			validationResults = validationResults.Concat(apiEntity.Lines.Maybe(t => t.SelectMany((line, index) =>
			{
				if (huxleyAggregate.Lines.SingleOrDefault(l => l.Id == line.RowID) != null)
				{
					return new[] { ValidationErrorCodes.ReadOnly.AsError().WithMessage("The row with row id {0} cannot be updated. The only change allowed is the removal of the row from the list of lines.", line.RowID).WithAdditionalData(JSonPath.PathFor((TEntity r) => r.Lines[index].RowID)).AsResult() };
				}
				return new ValidationResult[] { };
			}), Enumerable.Empty<ValidationResult>()));

			// Applies only when the stored order already has a card: if the resolved supplier
			// differs, or does not resolve (compared as 0), a non-recoverable error is added, e.g.
			// stored CardId 12 against a supplier resolving to 15.
			validationResults = validationResults.Concat(huxleyAggregate.CardId.HasValue && huxleyAggregate.CardId.Value != Data.GetSupplier().Maybe(c => c.RecordId, 0)
				? new[] { ValidationErrorCodes.CannotChangeSupplierOnExistingOrder.AsError().WithSeverity(VALNEVIK.AccountRight.API.Core.Base.Severity.NonRecoverable).WithMessage("Cannot change supplier on existing Order.").AndDetails(JSonPath.PathFor<TEntity, Guid>(r => r.Supplier.UID)).AsResult() }
				: new ValidationResult[] {});

			// Orders with Deleted status can never be updated through this mapping.
			if (huxleyAggregate.Status == PurchaseOrderStatus.Deleted)
			{
				validationResults = validationResults.Concat(new[] { ValidationErrorCodes.CannotUpdateOrdersWithDeletedStatus.AsError().WithSeverity(VALNEVIK.AccountRight.API.Core.Base.Severity.NonRecoverable).AsResult() });
			}

			return validationResults;
		}

		/// <summary>
		/// Converts a length error on ReferenceForCard, which is filled from SupplierInvoiceNumber,
		/// into an error at the SupplierInvoiceNumber path; errors on any other property give null.
		/// </summary>
		private static ValidationResult GetValidationForStringMaxLength(IValidationResult result)
		{
			if (result.PropertyName == "ReferenceForCard")
			{
				return GeneralHuxleyValidationTranslator.CreateStringLengthExceededValidationResult(JSonPath.PathFor<PurchaseOrderItem, string>(r => r.SupplierInvoiceNumber), (object[])result.Parameters);
			}
			
			return null;
		}
		#endregion
		
		/// <summary>
		/// Deleting an already deleted order is rejected; a key that resolves to no id goes
		/// straight to the base delete.
		/// </summary>
		protected override void DeleteInternal(ApiCompanyFile apiCompanyFile, OperationContext operationContext, string surrogateKey, IRepositoryQueryHelper queryHelper)
		{
			var poId = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
			if (poId != null)
			{
				var huxPO = apiCompanyFile.CreateService<IPurchaseOrderService>().GetItemById(poId.Value);
				if (huxPO.Status == PurchaseOrderStatus.Deleted)
				{
					throw new ValidationException(new[] { ValidationErrorCodes.CannotUpdateOrdersWithDeletedStatus.AsError().WithSeverity(VALNEVIK.AccountRight.API.Core.Base.Severity.NonRecoverable).AsResult() });
				}
			}
			
			base.DeleteInternal(apiCompanyFile, operationContext, surrogateKey, queryHelper);
		}

		/// <summary>
		/// Loads the order first so a missing id produces a resource-not-found error before the
		/// base update runs.
		/// </summary>
		protected override TEntity UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TEntity apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, TEntity> getEntityFromSurrogateKeyFunc, params object[] args)
		{
			var huxleyAggregateService = apiCompanyFile.CreateService<IPurchaseOrderService>();
			var purchaseOrder = ProfileOperation(() => huxleyAggregateService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");
			if (purchaseOrder == null)
			{
				throw new ResourceNotFoundException(ResourceNotFoundErrorCode.PurchaseOrder);
			}

			return base.UpdateInternal(companyFile, apiCompanyFile, apiEntity, context, primaryKey, getEntityFromSurrogateKeyFunc, args);
		}

		#region Data back to client.
		/// <summary>
		/// Holds three lookups built through Extensions.Memoize; each returns null when the
		/// corresponding reference on the order is null, and a new instance is created for every
		/// mapping call.
		/// </summary>
		private class DependentData
		{
			public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, TEntity order)
			{
				// The supplier is resolved from its UID together with its DisplayID.
				GetSupplier = Extensions.Memoize(() => order.Supplier.Maybe(c => commandContext.SurrogateKeyHelper.GetSupplier(apiCompanyFile, c.UID, c.DisplayID), null));
				GetCategoryId = Extensions.Memoize(() => order.Category.Maybe(c => commandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, c.UID), null));
				GetFreightTaxCodeId = Extensions.Memoize(() => order.FreightTaxCode.Maybe(c => commandContext.SurrogateKeyHelper.GetTaxCodeId(apiCompanyFile, c.UID), null));
			}

			public Func<CardEntity> GetSupplier { get; private set; }
			public Func<int?> GetCategoryId { get; private set; }
			public Func<int?> GetFreightTaxCodeId { get; private set; }
		}
		#endregion

		/// <summary>
		/// Carries the freight line separately from the other lines because the two are taxed by
		/// different hooks.
		/// </summary>
		private sealed class LineMapResult
		{
			public IPurchaseOrderFreightLine FreightLine { get; set; }

			public IList<Tuple<TEntityLine, IPurchaseOrderLineBase>> NonFreightLines { get; set; }
		}
	}
}
