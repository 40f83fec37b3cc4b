/*
 * Turns an API bill request into a purchase-event aggregate, wraps it in a purchase bill
 * container, saves it through the container service and reads the saved bill back by its surrogate
 * key. Insert and update both check the request's currency first and then go through
 * ProcessContainer. For a new bill that names an order, the container is first seeded by
 * converting that order. MapApiEntityToHuxleyAggregate validates the whole request, copies header
 * fields, settles currency and exchange rate, then maps lines and sets tax per line, with
 * subclasses supplying the layout and line hooks. Two instance flags set during order conversion
 * are read later by validation and mapping, and errors raised on save are translated into API
 * validation results that point at request paths.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Huxley.API.Core;
    using Huxley.API.Entities;
    using Huxley.API.Entities.Lines;
    using Huxley.API.Enums;
    using Huxley.API.Services.Accounting;
    using Huxley.API.Services.Entities;
    using Huxley.API.ValueObjects;
    using Huxley.ApplicationServices.Container;
    using Huxley.ApplicationServices.Container.API;
    using Huxley.Domain.LLBLGen.EntityClasses;
    using Huxley.Utilities;
    using Huxley.VersionIndependent.Utilities;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
    using VALNEVIK.AccountRight.API.Adapter.Version2.MultiCurrency;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain;
    using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
    using VALNEVIK.AccountRight.API.Core.Domain.Validation;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
    using PurchaseLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseLayoutType;
    using TermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;
    using PurchaseOrderStatus = VALNEVIK.Huxley.API.Entities.PurchaseOrderStatus;

    /// <summary>
    /// Generic base for one bill layout. A subclass fixes the line type and LayoutType and can
    /// override the line hooks (ValidateLineLocation, MapLine, BuildNewLine, PrepareMapLines,
    /// PrepareSurrogateKeyMaps, MapHuxleyLines) while keeping the shared save, validation and tax
    /// flow.
    /// </summary>
    public abstract class BillRepositoryCommandHelperBase<TBill, TBillLine> : 
        CommandHelperBase2<IPurchaseEvent, TBill, IPurchaseEventServiceLocalTax, ICommandContext>
        where TBill : BillWithLines<TBillLine>
        where TBillLine : BillLine, new()
    {
        protected BillRepositoryCommandHelperBase(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

		/// <summary>
		/// Set to true in GetContainerFromConvertOrder when the converted bill has no currency or
		/// uses the local code. It is read later in the same method and in Validate to pick which
		/// order-conversion currency checks apply. Nothing here sets it back to false, so once true
		/// it stays true for later calls on this instance.
		/// </summary>
		private bool isLocalTransaction;
		/// <summary>
		/// Set to true when the container is built from a purchase order.
		/// MapApiEntityToHuxleyAggregate reads it so that, when a foreign amount was already paid
		/// on the order, the currency chosen during conversion is kept instead of being overwritten
		/// from the request.
		/// </summary>
		private bool isOrdertoBillConversion;

		/// <summary>
		/// Decides whether foreign currency is allowed (Professional and TimeBilling reject it) and
		/// which foreign line check runs. It is also stored in the aggregate's Layout property and
		/// compared with a linked order's layout.
		/// </summary>
		protected abstract PurchaseLayoutType LayoutType { get; }

		/// <summary>
		/// Gets a new aggregate from newItemFactory when one is passed, or else from GetNewItem on
		/// the local-tax purchase service. It then checks the request's currency as a create and
		/// hands everything to ProcessContainer. args is not read.
		/// </summary>
		protected override TBill InsertInternal(
			IApiCompanyFile companyFile,
			ApiCompanyFile apiCompanyFile,
			TBill apiEntity,
			OperationContext context,
			Func<IApiCompanyFile, string, TBill> getEntityFromSurrogateKeyFunc,
			Func<IPurchaseEventServiceLocalTax, IPurchaseEvent> newItemFactory = null,
			params object[] args)
		{
			var aggr = apiCompanyFile.CreateService<IPurchaseEventServiceLocalTax>();

			var huxleyBill = (newItemFactory ?? (a => a.GetNewItem()))(aggr);

			// Runs before any mapping, so a foreign currency on a Professional or TimeBilling
			// layout, or an unknown currency UID, fails before anything is built. On success it
			// also fills the request's currency Code, and for a foreign currency its RecordId,
			// from the stored currency record.
			MultiCurrencyValidationCheck(apiCompanyFile, apiEntity, true);
            
			return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, huxleyBill);
		}

		/// <summary>
		/// Loads the stored aggregate by primaryKey, checks currency as an update, freezes currency
		/// and rate once payments exist, then maps and saves the same aggregate through
		/// ProcessContainer.
		/// </summary>
		protected override TBill UpdateInternal(
			IApiCompanyFile companyFile,
			ApiCompanyFile apiCompanyFile,
			TBill apiEntity,
			OperationContext context,
			int primaryKey,
			Func<IApiCompanyFile, string, TBill> getEntityFromSurrogateKeyFunc,
			params object[] args)
		{
			var huxleyAggregateService = apiCompanyFile.CreateService<IPurchaseEventServiceLocalTax>();

			var huxleyAggregate = ProfileOperation(() => huxleyAggregateService.GetItemById(primaryKey),
                                               "UpdateInternal=>GetItemById");

			// A missing record is reported as BillPurchaseNotFound through
			// ResourceNotFoundException, not as a validation error.
			if (huxleyAggregate == null)
			{
				throw new ResourceNotFoundException(ResourceNotFoundErrorCode.BillPurchaseNotFound);
			}

			// Isnew is false here, so a foreign currency on a Professional or TimeBilling layout
			// fails with PurchaseChangingCurrencyToForeignNotSupported instead of the create-time
			// code.
			MultiCurrencyValidationCheck(apiCompanyFile, apiEntity, false);

			// Once anything has been paid, in local or foreign terms, the request must repeat the
			// stored currency and exchange rate exactly. Example: stored PaidToDate 50 with rate
			// 0.75, and the request sends rate 0.8, so a not-editable error on "Current Exchange
			// rate" is thrown.
			if (huxleyAggregate.PaidToDateForeign != 0 || huxleyAggregate.PaidToDate.Value != 0)
			{
				this.CheckForCurrencyAndExchangeRateUpdate(huxleyAggregate.ForeignCurrencyCode, huxleyAggregate.CurrencyExchangeRate, apiEntity);
			}

			return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, huxleyAggregate);
		}

		/// <summary>
		/// Gathers up to two not-editable errors, one for currency and one for rate, and throws
		/// them together, so a caller that changed both sees both.
		/// </summary>
		private void CheckForCurrencyAndExchangeRateUpdate(string foreignCurrencyCode, decimal? exchangeRate, TBill apiEntity)
		{
			var validationResults = Enumerable.Empty<ValidationResult>();
			// A stored null code means a local bill. Then only the exchange-rate comparison below
			// applies.
			if (foreignCurrencyCode != null)
			{
				if (apiEntity.ForeignCurrency == null || apiEntity.ForeignCurrency.Code != foreignCurrencyCode)
				{
					validationResults = validationResults.Concat(new ValidationResult[] { new ValidationResult(ValidationErrorCodes.PurchaseErrorNotEditableId, "Foreign Currency", Severity.Error) });
				}
			}

			// This is a nullable comparison, so a stored null rate matches only a null rate in the
			// request. Sending any rate for a paid local bill therefore fails.
			if (apiEntity.CurrencyExchangeRate != exchangeRate)
			{
				validationResults = validationResults.Concat(new ValidationResult[] { new ValidationResult(ValidationErrorCodes.PurchaseErrorNotEditableId, "Current Exchange rate", Severity.Error) });
			}

			// Materializes the lazy Concat chain once, so Any and the exception work on the same
			// array.
			var results = validationResults as ValidationResult[] ?? validationResults.ToArray();
			if (results.Any())
			{
				throw new ValidationException(results);
			}
		}

		/// <summary>
		/// Does nothing when the request has no ForeignCurrency. Any ForeignCurrency, even one that
		/// is the local currency, is rejected on Professional and TimeBilling layouts, with a
		/// create or update code chosen by Isnew. Otherwise the currency is looked up by UID and
		/// the request's link is rewritten from the stored record.
		/// </summary>
		private void MultiCurrencyValidationCheck(ApiCompanyFile apiCompanyFile, TBill apiEntity, bool Isnew)
		{
			if (apiEntity.ForeignCurrency != null)
			{
				if (this.LayoutType == PurchaseLayoutType.Professional || this.LayoutType == PurchaseLayoutType.TimeBilling)
				{
					if (Isnew)
					{
						var validationCode = ValidationErrorCodes.PurchaseForeignCurrencyIsSupportedForItemFreightAndServiceLayout;
						throw new ValidationException(new ValidationResult[] { new ValidationResult(Error.CreateError((int)validationCode, null,validationCode.ToMessage(),"ForeignCurrency",Severity.Error,((int)validationCode).ToString(),"400")) });
					}
					else
					{
						var validationCode = ValidationErrorCodes.PurchaseChangingCurrencyToForeignNotSupported;
						throw new ValidationException(new ValidationResult[] { new ValidationResult(Error.CreateError((int)validationCode, null, validationCode.ToMessage(), "ForeignCurrency", Severity.Error, ((int)validationCode).ToString(), "400")) });
					}
				}
				MultiCurrencyValidation.ValidateNonMultiCurrencyFile(apiCompanyFile);

				using (var adapter = new ApiAdapter(apiCompanyFile))
				{
					
					// The UID alone identifies the currency. A Code in the request is optional and
					// only cross-checked against the record.
					var query = CurrencyLookup.GetPrimaryKeyQuery(apiEntity.ForeignCurrency.UID.ToString());
					var currencyQueryEntity = adapter.FetchQuery(query).FirstOrDefault();
					if (currencyQueryEntity != null)
					{
						// A supplied code that disagrees with the record found by UID is reported
						// as CurrencyFromCodeNotFoundId on "Code". A null code passes and is
						// filled in below.
						if (apiEntity.ForeignCurrency.Code != null && apiEntity.ForeignCurrency.Code != currencyQueryEntity.Code)
						{
							throw new ValidationException(
								new ValidationResult[]
								{
									new ValidationResult(Error.CreateError(
											(int)ValidationErrorCodes.CurrencyFromCodeNotFoundId,
											string.Format("{0} with Code of '{1}' cannot be found.", "Currency", apiEntity.ForeignCurrency.Code), "Code"))
								});
						}
						// For a real foreign currency both Code and RecordId come from the record.
						// When the UID points at the local currency only Code is copied, and
						// RecordId stays as sent.
						if (currencyQueryEntity.Code != apiCompanyFile.LocalCurrencyCode)
						{
							apiEntity.ForeignCurrency.Code = currencyQueryEntity.Code;
							apiEntity.ForeignCurrency.RecordId = (int)currencyQueryEntity.RecordId;

						}
						else
						{
							apiEntity.ForeignCurrency.Code = currencyQueryEntity.Code;
						}
					}
					else
					{
						throw new ValidationException(
							new ValidationResult[]
                            {
                                new ValidationResult(Error.CreateError(
                                        (int)ValidationErrorCodes.CurrencyFromUIDNotFoundId,
                                        string.Format("{0} with UID of '{1}' cannot be found.", "Currency", apiEntity.ForeignCurrency.UID), "UID"))
                            });
					}
				}
			}
		}

		/// <summary>
		/// Maps the request, saves with context.WarningsAsErrors, turns the saved record id into
		/// the business event UID and reloads the bill through getEntityFromSurrogateKeyFunc. The
		/// response therefore shows what was stored, not the request as sent.
		/// </summary>
		private TBill ProcessContainer(
			IApiCompanyFile companyFile,
			ApiCompanyFile apiCompanyFile,
			TBill apiEntity,
			OperationContext context,
			Func<IApiCompanyFile, string, TBill> getEntityFromSurrogateKeyFunc,
			IPurchaseEvent aggregate)
		{
			var container = ProfileOperation(() => MapApiEntityToHuxleyAggregateContainer(apiCompanyFile, apiEntity, aggregate),
                                             "ProcessContainer=>MapApiEntityToHuxleyAggregateContainer");

			// Map Huxley aggregate back to container and save!
			var containerService = apiCompanyFile.CreateService<IPurchaseContainerService>();
			// Set by the out parameter of the save. The other four outputs are discarded.
			int savedId = 0;
			ProfileOperation(() => containerService.ProcessContainer(
				container,
				context.WarningsAsErrors,
				out savedId,
				out _,
				out _,
				out _,
				out _),"ProcessContainer=>ProcessContainer");

			// The save returns an internal record id, but entities are fetched by UID, so it is
			// converted here.
			var surrogateKey = CommandContext.SurrogateKeyHelper.GetBusinessEventUid(apiCompanyFile, savedId);

			return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()),
                                    "ProcessContainer=>getEntityFromSurrogateKeyFunc");
		}

		/// <summary>
		/// A new aggregate whose request names an Order goes through order conversion. Every other
		/// case, including existing bills that carry an Order, gets a direct container around the
		/// mapped aggregate, and Validate checks the order link for those. The bank account comes
		/// from the SlipDefaultAccount setting, or the type's default value when none is set.
		/// </summary>
		private IPurchaseBillContainer MapApiEntityToHuxleyAggregateContainer(ApiCompanyFile apiCompanyFile, TBill apiEntity, IPurchaseEvent huxleyAggregate)
		{
			var container = ((huxleyAggregate.IsNew && apiEntity.Order != null)
                   ? GetContainerFromConvertOrder(apiCompanyFile, apiEntity)
                   : new PurchaseBillContainer
				   {
					   IsCalledFromApi = true,
					   PurchaseEvent = MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate),
					   PaidToday = apiEntity.AppliedToDate,
					   PaidTodayForeign = apiEntity.AppliedToDateForeign,
					   IsBankAccount = true,
					   BankAccountId = CommandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.SlipDefaultAccount).GetValueOrDefault()
				   });

			// The supplier is resolved from the CardId set during mapping. The 'as' cast leaves
			// SelectedSupplier null when the card is not an ISupplier.
			if (container.PurchaseEvent.CardId != null)
			{
				var cardService = apiCompanyFile.CreateService<ICardService>();
				container.SelectedSupplier = cardService.GetItemById(container.PurchaseEvent.CardId.Value) as ISupplier;
			}

			return container;
		}

		/// <summary>
		/// Builds a bill container that the container service seeds from the referenced purchase
		/// order. It drops the order's lines, fixes the currency link and applied amounts, then
		/// maps the request onto the seeded event.
		/// </summary>
		private PurchaseBillContainer GetContainerFromConvertOrder(ApiCompanyFile apiCompanyFile, TBill apiEntity)
		{
			var purchaseOrderDto = CommandContext.SurrogateKeyHelper.GetPurchaseOrderDto(apiCompanyFile, apiEntity.Order.Maybe(a => a.UID, Guid.Empty));

			// Checked here because the conversion below needs the order's RecordId. Validate
			// applies its own order checks later, during mapping.
			if (purchaseOrderDto == null)
			{
				throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.GeneralEntityNotFoundId, JSonPath.PathFor((TBill r) => r.Order.UID), Severity.Error) });
			}

			// - Convert PO to bill
			isOrdertoBillConversion = true;
			var containerService = apiCompanyFile.CreateService<IPurchaseContainerService>();
			// Asks for a new bill loaded as ConvertedFromOrder from the order's record. The
			// resulting container exposes the order's paid amounts through ConvertedFromOrder.
			var purchaseEventResetsParameters = new Huxley.ApplicationServices.ResetParameters.PurchaseEventResetParameters
			{
				ReferenceId = purchaseOrderDto.RecordId,
				PurchaseBillLoadAction = PurchaseBillLoadAction.ConvertedFromOrder
			};
			
			var container = containerService.GetCompositeObjectNewPurchaseBillContainer(null,purchaseEventResetsParameters).ObjectContainer;

			// - The lines taken over from the order are cleared; they are mapped again from the request.
			container.PurchaseEvent.Lines.Clear();
            
			// A missing currency and the local code are both treated as local. The request gets a
			// local link with RecordId 0, so the later reads of ForeignCurrency.RecordId and Code
			// in this method and in Validate have values.
			if (apiEntity.ForeignCurrency == null || apiEntity.ForeignCurrency.Code == apiCompanyFile.LocalCurrencyCode)
			{
				isLocalTransaction = true;
				apiEntity.ForeignCurrency = new CurrencyLink { RecordId = 0, Code = apiCompanyFile.LocalCurrencyCode };
			}

			// Amounts already paid on the order replace any applied amounts in the request.
			// Example: order PaidToDate 120 and PaidToDateForeign 0 give AppliedToDate 120 and
			// AppliedToDateForeign 0.
			apiEntity.AppliedToDateForeign = container.ConvertedFromOrder.PaidToDateForeign != decimal.Zero
													? container.ConvertedFromOrder.PaidToDateForeign : decimal.Zero;
            apiEntity.AppliedToDate = container.ConvertedFromOrder.PaidToDate.Value != decimal.Zero ? container.ConvertedFromOrder.PaidToDate.Value : decimal.Zero;

			// Because && binds tighter than ||, the request's currency is copied when the event
			// has no currency and either (a currency link exists and nothing local was paid on the
			// order) or the bill is local. Example: order paid 0 and request links EUR, so the
			// event takes EUR's RecordId and Code.
			if (!container.PurchaseEvent.ForeignCurrencyId.HasValue
				&& apiEntity.ForeignCurrency != null
				//To set LocalCurrency if OrdertoBill conversion is an foreign transaction and no foreign amount was applied
				&& container.ConvertedFromOrder.PaidToDate.Value == decimal.Zero || (!container.PurchaseEvent.ForeignCurrencyId.HasValue && this.isLocalTransaction))
			{
				container.PurchaseEvent.ForeignCurrencyId = apiEntity.ForeignCurrency.RecordId;
				container.PurchaseEvent.ForeignCurrencyCode = apiEntity.ForeignCurrency.Code;
			}

			// The returned container carries ConvertedFromOrder forward with the event mapped from
			// the request and the paid-today amounts set above.
			return new PurchaseBillContainer
			{
				IsCalledFromApi = true,
				PurchaseEvent = MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, container.PurchaseEvent),
				ConvertedFromOrder = container.ConvertedFromOrder,
				PaidToday = apiEntity.AppliedToDate,
				PaidTodayForeign = apiEntity.AppliedToDateForeign,
				IsBankAccount = true,
				BankAccountId = CommandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.SlipDefaultAccount).GetValueOrDefault()
			};
		}


		#region Local tax calculation

		public Func<IDictionary<int, ICurrency>> GetTaxCodes { get; set; }

		/// <summary>
		/// Runs Validate first and throws every result at once, so the aggregate is left unchanged
		/// when the request is invalid. It then copies header fields, resolves supplier, terms,
		/// category and currency, sets memo and layout properties, and maps lines with tax last.
		/// Both container builders call it.
		/// </summary>
		public override IPurchaseEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, TBill apiEntity, IPurchaseEvent huxleyAggregate, params object[] args)
		{
			// The supplier, order and currency lookups are wrapped by Extensions.Memoize and
			// shared by Validate and the mapping below.
			var dependantData = new DependantData(apiCompanyFile, CommandContext, apiEntity);

			var validationResults = this.Validate(dependantData, apiEntity, huxleyAggregate, apiCompanyFile).ToList();
			if (validationResults.Any())
			{
				throw new ValidationException(validationResults);
			}
			// Validate reports a missing supplier, and that throws above, so cardEntity is not
			// null from here on.
			var cardEntity = dependantData.GetSupplier();

			// - Set Huxley defaults
			huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
			// Number is trimmed, and a blank or whitespace value becomes null. Example: " 00012 "
			// gives "00012", and "   " gives null.
			huxleyAggregate.EventId = apiEntity.Number.Maybe(a => a.Trim().NullIfWhiteSpace());

			huxleyAggregate.DateOccurred = apiEntity.Date;
			huxleyAggregate.ReferenceForCard = apiEntity.SupplierInvoiceNumber;

			var supplierBuyingDetail = cardEntity.SupplierBuyingDetails.FirstOrDefault();

			// TaxablePaymentsReporting comes from the request when given. Otherwise an existing
			// stored value is kept. Otherwise the supplier's first buying detail is used, with
			// null read as false. Without a buying detail it becomes false.
			if (apiEntity.IsReportable.HasValue)
			{
				huxleyAggregate.TaxablePaymentsReporting = apiEntity.IsReportable;
			}
			else if (huxleyAggregate.TaxablePaymentsReporting == null && supplierBuyingDetail != null)
			{
				huxleyAggregate.TaxablePaymentsReporting = supplierBuyingDetail.TaxablePaymentsReporting.GetValueOrDefault();
			}
			else if (huxleyAggregate.TaxablePaymentsReporting == null)
			{
				huxleyAggregate.TaxablePaymentsReporting = false;
			}

			huxleyAggregate.CardId = cardEntity.RecordId;

			// Request terms replace the stored ones. Without them the supplier's default terms
			// apply, and if the supplier has none the aggregate's existing terms stay untouched.
			if (apiEntity.Terms != null)
			{
				// The enum is converted by its underlying value.
				huxleyAggregate.CreditTerms.PaymentType = (TermsPaymentType)apiEntity.Terms.PaymentIsDue;
				huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = apiEntity.Terms.DiscountDate;
				huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = apiEntity.Terms.BalanceDueDate;
				huxleyAggregate.CreditTerms.DiscountForEarlyPayment = apiEntity.Terms.DiscountForEarlyPayment;
			}
			else
			{
				var supplierDefaultTerms = this.CommandContext.DefaultTermsHelper.GetSupplierTerms(apiCompanyFile, cardEntity.RecordId);
				if (supplierDefaultTerms != null)
				{
					huxleyAggregate.CreditTerms.PaymentType = (TermsPaymentType)supplierDefaultTerms.PaymentType;
					huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = supplierDefaultTerms.NumberOfDaysForDiscount;
					huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = supplierDefaultTerms.NumberOfDaysForBalanceDue;
					huxleyAggregate.CreditTerms.DiscountForEarlyPayment = supplierDefaultTerms.DiscountForEarlyPayment;
				}
			}

			// A category UID must resolve, or the request fails. Leaving Category out clears the
			// category, on updates as well.
			if (apiEntity.Category != null)
			{
				var categoryId = this.CommandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, apiEntity.Category.UID);
				if (categoryId == null)
				{
					throw new ValidationException(new[]
          {
            new ValidationResult(Error.CreateError(
              (int)ValidationErrorCodes.CategoryFromUIDNotFoundId,
              $"The Category with UID of '{apiEntity.Category.UID}' cannot be found.", "UID"))
          });
				}

				huxleyAggregate.CategoryId = categoryId;
			}
			else
			{
				huxleyAggregate.CategoryId = null;
			}

            
			// Validate sets IsForeignBill for a non-local currency before this runs. The request's
			// currency is copied unless this is an order conversion that already applied a foreign
			// amount, in which case the conversion's currency stays. A missing rate falls back to
			// the currency's GlobalExchangeRate, but only for a new bill.
			if (apiEntity.IsForeignBill)
			{
				if (!isOrdertoBillConversion || apiEntity.AppliedToDateForeign == decimal.Zero || apiEntity.AppliedToDateForeign == null)
				{
					huxleyAggregate.ForeignCurrencyCode = apiEntity.ForeignCurrency.Code;
					huxleyAggregate.ForeignCurrencyId = apiEntity.ForeignCurrency.RecordId;
				}

				if (apiEntity.CurrencyExchangeRate == null)
				{
					apiEntity.CurrencyExchangeRate = huxleyAggregate.IsNew ? dependantData.GetCurrency()?.GlobalExchangeRate : null;
				}

				huxleyAggregate.CurrencyExchangeRate = apiEntity.CurrencyExchangeRate;
				// Both amounts are rounded to six places, midpoint away from zero, and the local
				// amount is the foreign amount divided by the rate. Example: foreign 100 at rate
				// 0.8 gives AppliedToDate 125.000000.
				apiEntity.AppliedToDateForeign = Math.Round(apiEntity.AppliedToDateForeign ?? 0, 6, MidpointRounding.AwayFromZero);
				
				apiEntity.AppliedToDate = Math.Round((apiEntity.AppliedToDateForeign ?? 0) / (apiEntity.CurrencyExchangeRate ?? 0), 6, MidpointRounding.AwayFromZero);
			}
			else if (huxleyAggregate.ForeignCurrencyCode != null)
			{
				huxleyAggregate.ForeignCurrencyCode = null;
				huxleyAggregate.ForeignCurrencyId = null;
				huxleyAggregate.CurrencyExchangeRate = null;
			}

			var commentId = this.CommandContext.SurrogateKeyHelper.GetCommentId(apiCompanyFile, apiEntity.Comment, true);
			huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
			// The trimmed JournalMemo is used. When it is blank or missing, the memo becomes
			// "Purchase; " plus the supplier's full name.
			huxleyAggregate.Memo = apiEntity.JournalMemo.Maybe(a => a.Trim().NullIfWhiteSpace()) ?? $"Purchase; {cardEntity.GetCardFullname()}";

			// - This determines what Image the UI shows for print and email...
			huxleyAggregate.DocumentActionIntended = apiEntity.BillDeliveryStatus;

			// -- On Screen Balances? Pass this along rather than recalculating this type of 'state'
			huxleyAggregate.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(apiEntity.IsTaxInclusive);
			// The layout is stored as its integer value.
			huxleyAggregate.Properties[EventPropertyKeys.Layout] = new PropertyObject((int)this.LayoutType);

			// The bill's account is always the liability account from the default account helper,
			// whatever the request holds.
			huxleyAggregate.AccountId = this.CommandContext.DefaultAccountHelper.LiabilityAccountTrackingId(apiCompanyFile);

			// Lines are mapped last because they read CurrencyExchangeRate and IsForeignBill,
			// which are set above.
			this.MapHuxleyLines(apiCompanyFile, apiEntity, huxleyAggregate);

			return huxleyAggregate;
		}

		/// <summary>
		/// Returns a lazy sequence of results and does not throw itself. It has one side effect the
		/// mapping relies on: for layouts other than Professional and TimeBilling with a non-local
		/// currency, it sets IsForeignBill on the request.
		/// </summary>
		private IEnumerable<ValidationResult> Validate(DependantData context, TBill apiEntity, IPurchaseEvent huxleyAggregate, ApiCompanyFile apiCompanyFile)
		{
			IEnumerable<ValidationResult> validationResults = Enumerable.Empty<ValidationResult>();

			if (apiEntity.Supplier == null)
			{
				validationResults = validationResults.Concat(new[] { new ValidationResult(ValidationErrorCodes.GeneralSupplierRequiredId, "Supplier", Severity.Error, $"A Supplier is required for a Purchase.") });
			}

			var supplierCardEntity = context.GetSupplier();
			if (supplierCardEntity == null)
			{
				validationResults = validationResults.Concat(new[] { new ValidationResult(ValidationErrorCodes.GeneralEntityNotFoundId, "Supplier.UID/DisplayID", Severity.Error) });
			}

			// This only applies once the aggregate has a card. A supplier that was not found is
			// compared as record id 0, so it also counts as a change.
			if (huxleyAggregate.CardId != null && huxleyAggregate.CardId != supplierCardEntity.Maybe(a => a.RecordId, 0))
			{
				validationResults = validationResults.Concat(new[] { new ValidationResult(ValidationErrorCodes.PurchaseSupplierCanNotBeChangedId, "Supplier.UID", Severity.Error, $"The Supplier cannot be changed for an existing Purchase.") });
			}

			// - For new records, if an order is referenced, make sure it exists
			var purchaseOrderDto = context.GetPurchaseOrderDto();
			if (huxleyAggregate.IsNew && apiEntity.Order != null)
			{
				if (purchaseOrderDto == null)
				{
					validationResults = validationResults.Concat(new[] { new ValidationResult(ValidationErrorCodes.GeneralEntityNotFoundId, JSonPath.PathFor((TBill r) => r.Order.UID), Severity.Error) });
				}
				else if (purchaseOrderDto.Status == PurchaseOrderStatus.Closed)
				{
					validationResults = validationResults.Concat(new[] { new ValidationResult(ValidationErrorCodes.PurchaseErrorCannotReGenerateClosedOrderId, JSonPath.PathFor((TBill r) => r.Order.UID), Severity.Error, "Order should be in open status to convert to a Bill") });
				}

				// The layout check yields nothing when the order was not found. The missing order
				// is already reported above.
				validationResults = validationResults
										.Concat(ValidateOrderAndBillLayoutMatches(purchaseOrderDto, LayoutType))
										.Concat(ValidateOrderAndBillSupplierMatches(context, purchaseOrderDto));
			}

			// - For existing records make sure the yet supplied order link still matches the one related to the bill
			if (!huxleyAggregate.IsNew)
			{
				// When either the stored bill or the request has an order link, the order fetched
				// from the request must be the stored SourcePurchaseOrderId. Example: stored order
				// 7 and no Order in the request means the order is null, giving an error at path
				// Order. When Order is sent, the error points at Order.UID.
				if (huxleyAggregate.SourcePurchaseOrderId != null || apiEntity.Order != null)
				{
					if (purchaseOrderDto == null || purchaseOrderDto.RecordId != huxleyAggregate.SourcePurchaseOrderId)
					{
						var cursor = apiEntity.Order != null ? JSonPath.PathFor((TBill c) => c.Order.UID) : JSonPath.PathFor((TBill c) => c.Order);
						validationResults = validationResults.Concat(
							new[]
                            {
                                new ValidationResult(
									ValidationErrorCodes.PurchaseOrderCannotBeChangedForExistingBillId,
									cursor,
									Severity.Error)
                            });
					}
				}
			}

			// Adds duplicate RowID checks and the subclass's per-line location results. A null
			// Lines collection contributes no line results.
			var result = validationResults
							.Concat(HuxleyMappingValidator.ValidateNonDuplicateRowIds(apiEntity.Lines, JSonPath.PathFor((TBill r) => r.Lines)))
							.Concat(apiEntity.Lines.Maybe(t => t.SelectMany((line, index) => this.ValidateLineLocation(line, index, huxleyAggregate.IsNew)), Enumerable.Empty<ValidationResult>()))
							.Concat(apiEntity.Lines.Maybe(t => t.SelectMany((line, index) => this.ValidateLineLocation(line, index, huxleyAggregate.IsNew)), Enumerable.Empty<ValidationResult>()));

			// Professional and TimeBilling layouts are skipped because
			// MultiCurrencyValidationCheck already rejects any currency on them.
			if (this.LayoutType != PurchaseLayoutType.Professional && this.LayoutType != PurchaseLayoutType.TimeBilling)
			{
				if (huxleyAggregate.IsNew && apiEntity.Order != null)
				{
					// Validate runs after GetContainerFromConvertOrder, so here the aggregate is
					// the converted event and the applied amounts come from the order. With a
					// foreign amount paid, the event's rate and currency id must equal the
					// request's. With only a local amount paid, the request must send no rate, and
					// its currency RecordId (0 for the local link) must equal the event's.
					if (!isLocalTransaction && apiEntity.AppliedToDateForeign.GetValueOrDefault() != decimal.Zero)
					{
						if (huxleyAggregate.CurrencyExchangeRate != apiEntity.CurrencyExchangeRate)
						{
							result = result.Concat(
								new[]
								{
									new ValidationResult(
										ValidationErrorCodes.PurchaseErrorInvalidOrdertoBillConversionCurrencyExchangeRate,
										"Foreign Order to Bill Conversion Currency Exchange rate")
								});
						}
						if (huxleyAggregate.ForeignCurrencyId != apiEntity.ForeignCurrency.RecordId)
						{
							result = result.Concat(
								new[]
								{
									new ValidationResult(
										ValidationErrorCodes.PurchaseErrorInvalidOrdertoBillConversionCurrencyExchangeRate,
										"Foreign Order to Bill Conversion Currency ID")
								});
						}
					}
					else if (apiEntity.AppliedToDate != decimal.Zero)
					{
						if (apiEntity.CurrencyExchangeRate != null)
						{
							result = result.Concat(
								new[]
								{
									new ValidationResult(
										ValidationErrorCodes.PurchaseErrorInvalidOrdertoBillConversionCurrencyExchangeRate,
										"Order to Bill Conversion Currency Exchange rate")
								});
						}
						if (huxleyAggregate.ForeignCurrencyId != apiEntity.ForeignCurrency.RecordId)
						{
							result = result.Concat(
								new[]
								{
									new ValidationResult(
										ValidationErrorCodes.PurchaseErrorInvalidOrdertoBillConversionCurrencyExchangeRate,
										"Order to Bill Conversion Currency ID")
								});
						}
					}
				}

				// Foreign bills need a foreign amount on each item line: UnitPriceForeign for the
				// ItemsForStockAndFreight layout, TotalForeign otherwise. The exchange-rate rule
				// is then checked on top. Aggregate appends each result to the lazy chain.
				if (apiEntity.ForeignCurrency != null && apiEntity.ForeignCurrency.Code != apiCompanyFile.LocalCurrencyCode)
				{
					apiEntity.IsForeignBill = true;
					if (this.LayoutType == PurchaseLayoutType.ItemsForStockAndFreight)
					{
						result = ValidateForeignBillItemLayout(apiEntity, !huxleyAggregate.IsNew)
                                     .Aggregate(result, (current, validationResult) => current.Concat(new[] { validationResult }));
					}
					else
					{
						result = this.ValidateServiceForeignBill(apiEntity, !huxleyAggregate.IsNew)
                                     .Aggregate(result, (current, validationResult) => current.Concat(new[] { validationResult }));
					}

					result = this.ValidateForeignBill(apiEntity, !huxleyAggregate.IsNew)
						.Aggregate(result, (current, validationResult) => current.Concat(new[] { validationResult }));
				}
			}
          
				return result;
		}

		/// <summary>
		/// Hook for subclasses that check each line's location. By default no line produces a
		/// result.
		/// </summary>
		public virtual IEnumerable<ValidationResult> ValidateLineLocation(TBillLine line, int index, bool IsNew)
		{
			return Enumerable.Empty<ValidationResult>();
		}
		/// <summary>
		/// Each line whose type is ItemLine and has no UnitPriceForeign gives one result. The code
		/// differs between update and create, and the message uses the zero-based index, as in
		/// "Line[2].UnitPriceForeign…". It is called only for the ItemsForStockAndFreight layout.
		/// </summary>
		public IEnumerable<ValidationResult> ValidateForeignBillItemLayout(TBill apiEntity, bool updateBill)
		{
			IEnumerable<ValidationResult> results = Enumerable.Empty<ValidationResult>();
			if (apiEntity.Lines != null)
			{
				var lineIndex = 0;
				foreach (var line in apiEntity.Lines)
				{
					var itemLine = line as BillItemLine;
					if (itemLine.Type == InvoiceLineType.ItemLine && !itemLine.UnitPriceForeign.HasValue)
					{
						if (updateBill)
						{
							results = results.Concat(new[] { new ValidationResult(ValidationErrorCodes.InvoiceCallItemLineUnitPriceForeignIsRequiredFieldId, "Line[" + lineIndex.ToString() + "].UnitPriceForeign is Required field for Foreign transaction") });
						}
						else
						{
							results = results.Concat(new[] { new ValidationResult(ValidationErrorCodes.InvoiceCreateItemLineUnitPriceForeignIsRequiredFieldId, "Line[" + lineIndex.ToString() + "].UnitPriceForeign is Required field for Foreign transaction") });
						}

					}

					lineIndex++;

				}

			}

			return results;
		}
		/// <summary>
		/// Same rule as the item-layout check, but it tests TotalForeign. The update or create
		/// codes and the "Line[i]" message form are the same.
		/// </summary>
		public IEnumerable<ValidationResult> ValidateServiceForeignBill(TBill apiEntity, bool updateBill)
		{
			IEnumerable<ValidationResult> results = Enumerable.Empty<ValidationResult>();
			var lineIndex = 0;
			foreach (var line in apiEntity.Lines)
			{
				if (line.Type == InvoiceLineType.ItemLine && !line.TotalForeign.HasValue)
				{
					if (updateBill)
					{
						results = results.Concat(new[] { new ValidationResult(ValidationErrorCodes.InvoiceCallItemLineUnitPriceForeignIsRequiredFieldId, "Line[" + lineIndex.ToString() + "].TotalForeign is Required field for Foreign transaction") });
					}
					else
					{
						results = results.Concat(new[] { new ValidationResult(ValidationErrorCodes.InvoiceCreateItemLineUnitPriceForeignIsRequiredFieldId, "Line[" + lineIndex.ToString() + "].TotalForeign is Required field for Foreign transaction") });
					}

				}

				lineIndex++;
			}

			return results;
		}
		/// <summary>
		/// An update needs a rate greater than zero. A create may leave the rate out, since mapping
		/// fills it from GlobalExchangeRate, but may not send zero or a negative rate. Example:
		/// create with 0 fails, and update with null fails.
		/// </summary>
		public IEnumerable<ValidationResult> ValidateForeignBill(TBill apiEntity, bool updateBill)
		{
			IEnumerable<ValidationResult> results = Enumerable.Empty<ValidationResult>();

			if (updateBill)
			{
				if (apiEntity.CurrencyExchangeRate == null ||
					apiEntity.CurrencyExchangeRate.Value <= 0)
				{
					results = results.Concat(new[]
                                     {
                                        new ValidationResult(
                                            ValidationErrorCodes.PurchaseInvoiceCrencyIsNotSpecifiedFromGetId,
                                            "Current exchange rate")
                                     });
				}
			}
			else
			{
				if (apiEntity.CurrencyExchangeRate != null)
				{
					if (apiEntity.CurrencyExchangeRate.Value <= 0)
					{
						results = results.Concat(new[]
										 {
											new ValidationResult(
												ValidationErrorCodes.PurchaseInvoiceCrencyIsNotSpecifiedFromPostId,
												"Current exchange rate")
										 });
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Compares supplier record ids between the bill and the order, reading a bill supplier
		/// that was not found as 0.
		/// </summary>
		private static IEnumerable<ValidationResult> ValidateOrderAndBillSupplierMatches(DependantData context, PurchaseOrderQueryDto purchaseOrderDto)
		{
			if (context.GetSupplier().Maybe(a => a.RecordId, 0) != purchaseOrderDto.Supplier.Maybe(a => a.RecordId))
			{
				yield return new ValidationResult(ValidationErrorCodes.PurchaseOrderBillSupplierMismatchId, JSonPath.PathFor((TBill c) => c.Supplier), Severity.Error, "Supplier on bill must match supplier on purchase order");
			}
		}

		/// <summary>
		/// The order's layout is mapped from LayoutValue, with InvoicedServicesOrItems assumed when
		/// it is null. A null order gives no result.
		/// </summary>
		private static IEnumerable<ValidationResult> ValidateOrderAndBillLayoutMatches(PurchaseOrderQueryDto purchaseOrder, PurchaseLayoutType layoutType)
		{
			if (purchaseOrder.Maybe(a => Extensions.MapToPurchaseLayoutType(a.LayoutValue.GetValueOrDefault(Huxley.API.Enums.LayoutType.InvoicedServicesOrItems)) != layoutType, false))
			{
				yield return
					new ValidationResult(
						ValidationErrorCodes.PurchaseOrderBillLayoutMismatchId,
						JSonPath.PathFor((TBill r) => r.Order.UID),
						Severity.Error,
						"Order and Bill should be of the same layout type");
			}
		}

		/// <summary>
		/// PrepareMapLines empties the aggregate's lines, so the Add calls here rebuild them in
		/// request order. Stored lines missing from the request are dropped. Tax is computed only
		/// after every line is in place.
		/// </summary>
		protected virtual void MapHuxleyLines(ApiCompanyFile companyFile, TBill apiEntity, IPurchaseEvent huxleyEntity)
		{
			var huxleyAggregateService = companyFile.CreateService<IPurchaseEventService>();
			var linesMap = this.PrepareMapLines(companyFile, apiEntity, huxleyAggregateService, huxleyEntity).ToList();
			// Job keys are resolved only when the request has lines.
			var surrogateKeys = apiEntity.Lines == null ? new BillSurrogateKeys() : this.PrepareSurrogateKeyMaps(companyFile, apiEntity);

			foreach (var lineMap in linesMap)
			{
				var apiLine = lineMap.Item1;
				var huxleyLine = lineMap.Item2;
				huxleyLine.Description = apiLine.Description;

				// Freight lines do not take the row version.
				if(!(huxleyLine is IPurchaseEventFreightLine))
					huxleyLine.ChangeCtr = apiLine.RowVersion.ToBytes();

				if (lineMap.Item2 is IPurchaseEventFinancialLine eventLine)
				{
					// The bill-level rate and foreign flag are copied onto each financial line
					// before MapLine and tax calculation read them from the line.
					apiLine.CurrencyExchangeRate = apiEntity.CurrencyExchangeRate;
					apiLine.IsForeignBill = apiEntity.IsForeignBill;
					this.MapLine(companyFile, apiLine, eventLine, surrogateKeys);
				}

				huxleyEntity.Lines.Add(huxleyLine);
			}

			// Runs after all lines are added, because each line's tax call uses its index in the
			// aggregate.
			this.CalculateTaxAmount(companyFile, huxleyEntity, linesMap, apiEntity.IsTaxInclusive);
		}

		/// <summary>
		/// One tax-code lookup and one local-tax service are created and shared by every financial
		/// line. Header, subtotal and other non-financial lines are skipped.
		/// </summary>
		protected void CalculateTaxAmount(
			ApiCompanyFile companyFile,
			IPurchaseEvent huxleyAggregate,
			IEnumerable<Tuple<TBillLine, IPurchaseEventLineBase>> linesMap,
			bool isTaxInclusive)
		{
			var taxCodeLookup = new TaxCodeLookup(companyFile);
			var taxServiceLocal = companyFile.CreateService<IPurchaseEventServiceLocalTax>();

			foreach (var lineMap in linesMap)
			{
				var huxleyLine = lineMap.Item2;
				var apiLine = lineMap.Item1;

				if (huxleyLine is IPurchaseEventFinancialLine eventLine)
				{
					this.CalculateTaxAmount(companyFile, apiLine, huxleyAggregate, eventLine, isTaxInclusive, taxCodeLookup, taxServiceLocal);
				}
			}
		}

		/// <summary>
		/// Finds the line's position in the aggregate and resolves its tax code by UID, or null
		/// when it has none. A tax-inclusive foreign bill passes TotalForeign, a tax-inclusive
		/// local bill passes Total, and a tax-exclusive bill uses the overload without an amount.
		/// </summary>
		protected virtual void CalculateTaxAmount(
			ApiCompanyFile companyFile,
			TBillLine apiLine,
			IPurchaseEvent huxleyAggregate,
			IPurchaseEventFinancialLine eventLine,
			bool isTaxInclusive,
			TaxCodeLookup taxCodeLookup,
			IPurchaseEventServiceLocalTax taxServiceLocal)
		{
			var eventLineIndex = huxleyAggregate.Lines.IndexOf(eventLine);

			var taxCodeEntity = apiLine.TaxCode == null
									? null
									: taxCodeLookup.GetTaxCode<BillLine>(apiLine.TaxCode.UID, b => b.TaxCode.UID);
			if (apiLine.IsForeignBill && isTaxInclusive)
				taxServiceLocal.SetTaxLocally(huxleyAggregate, eventLineIndex, taxCodeEntity, apiLine.TotalForeign.Value, taxCodeLookup.TaxCodes);
			else if (isTaxInclusive)
				taxServiceLocal.SetTaxLocally(huxleyAggregate, eventLineIndex, taxCodeEntity, apiLine.Total, taxCodeLookup.TaxCodes);
			else
				taxServiceLocal.SetTaxLocally(huxleyAggregate, eventLineIndex, taxCodeEntity, taxCodeLookup.TaxCodes);
		}

		/// <summary>
		/// Collects the job UIDs of all lines that have a job and resolves them in one call.
		/// GetJobId reads the resulting map.
		/// </summary>
		protected virtual BillSurrogateKeys PrepareSurrogateKeyMaps(ApiCompanyFile companyFile, TBill apiEntity)
		{
			var jobLookups = this.CommandContext.SurrogateKeyHelper.GetJobsKeysMap(companyFile, apiEntity.Lines.Where(t => t.Job != null).Select(t => t.Job.UID).ToArray());
			return new BillSurrogateKeys() { JobLookups = jobLookups };
		}

		/// <summary>
		/// Hook where subclasses copy line-specific fields. It does nothing by default.
		/// </summary>
		protected virtual void MapLine(ApiCompanyFile companyFile, TBillLine apiLine, IPurchaseEventFinancialLine huxleyLine, BillSurrogateKeys surrogateKeys)
		{
		}

		/// <summary>
		/// Pairs each request line with the stored line whose Id equals its RowID, or with a newly
		/// built line. ToList runs the pairing before the Clear, because the lambda reads
		/// huxleyAggregate.Lines. A null Lines collection pairs nothing and still clears every
		/// stored line.
		/// </summary>
		protected virtual IEnumerable<Tuple<TBillLine, IPurchaseEventLineBase>> PrepareMapLines(ApiCompanyFile companyFile, TBill apiEntity, IPurchaseEventService huxleyAggregateService, IPurchaseEvent huxleyAggregate)
		{
			var mappedLines = apiEntity.Lines.Maybe(a => a, new TBillLine[0]).Select<TBillLine, Tuple<TBillLine, IPurchaseEventLineBase>>((billLine) =>
			{
				var huxleyLine = huxleyAggregate.Lines.FirstOrDefault(l => l.Id == billLine.RowID);
				return PrepareLine(billLine, huxleyLine, huxleyAggregateService);
			}).ToList();

			huxleyAggregate.Lines.Clear();

			return mappedLines.ToArray();
		}

		private Tuple<TBillLine, IPurchaseEventLineBase> PrepareLine(
			TBillLine apiLine,
			IPurchaseEventLineBase huxleyLine,
			IPurchaseEventService huxleyAggregateService)
		{
			// A reused stored line keeps its own line class even if the request line's type
			// differs.
			var outputLine = huxleyLine ?? this.BuildNewLine(apiLine, huxleyAggregateService);
			return new Tuple<TBillLine, IPurchaseEventLineBase>(apiLine, outputLine);
		}

		/// <summary>
		/// Header and subtotal lines are chosen by Type. Other lines are chosen by the request
		/// line's class: item, professional or miscellaneous. Any other class gets a plain new
		/// line.
		/// </summary>
		protected virtual IPurchaseEventLineBase BuildNewLine(TBillLine apiLine, IPurchaseEventService huxleyAggregateService)
		{
			switch (apiLine.Type)
			{
				case InvoiceLineType.HeaderLine:
					return huxleyAggregateService.GetNewHeaderLine();
				case InvoiceLineType.SubtotalLine:
					return huxleyAggregateService.GetNewSubTotalLine();
				default:
					if (apiLine is BillItemLine)
					{
						return huxleyAggregateService.GetNewItemLine();
					}
					else if (apiLine is BillProfessionalLine)
					{
						return huxleyAggregateService.GetNewProfessionalLine();
					}
					else if (apiLine is BillMiscellaneousLine)
					{
						return huxleyAggregateService.GetNewMiscellaneousLine();
					}
					else
					{
						return huxleyAggregateService.GetNewLine();
					}
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Returns null when the line has no job. A job UID missing from the map fails with
		/// JobFromUIDNotFoundId. Otherwise the mapped Id is returned.
		/// </summary>
		protected static int? GetJobId(BillLine apiLine, BillSurrogateKeys surrogateKeys)
		{
			if (apiLine.Job != null && !surrogateKeys.JobLookups.ContainsKey(apiLine.Job.UID))
			{
				throw new ValidationException(new[] { new ValidationResult(Error.CreateError((int)ValidationErrorCodes.JobFromUIDNotFoundId, $"The Job with UID of '{apiLine.Job.UID}' cannot be found.", "UID")) });
			}

			return apiLine.Job.Maybe(
				a => (int?)surrogateKeys.JobLookups[apiLine.Job.UID].Id);
		}

		/// <summary>
		/// Holds the request-dependent lookups. Nothing is fetched until a getter is first called.
		/// </summary>
		private class DependantData
		{
			public DependantData(
				ApiCompanyFile companyFile,
				ICommandContext commandContext,
				TBill entity)
			{
				this.GetPurchaseOrderDto = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetPurchaseOrderDto(companyFile, entity.Order.Maybe(c => c.UID)));
				// The supplier is looked up by UID or DisplayID. A request without a Supplier
				// yields null.
				this.GetSupplier = Extensions.Memoize(() => entity.Supplier.Maybe(s => commandContext.SurrogateKeyHelper.GetSupplier(companyFile, s.UID, s.DisplayID)));
				this.GetCurrency = Extensions.Memoize(() => entity.ForeignCurrency.Maybe(s => commandContext.SurrogateKeyHelper.GetCurrencyByUid(companyFile, s.UID)));
			}

			public Func<PurchaseOrderQueryDto> GetPurchaseOrderDto { get; private set; }

			public Func<CardEntity> GetSupplier { get; private set; }

			public Func<CurrencyDto> GetCurrency { get; private set; }
		}

		#endregion

		#region Validation Messages

		/// <summary>
		/// Maps save-time codes to API codes and request JSON paths, keeping the original severity.
		/// EventIdMustMatchPattern is translated only for EventId. A length error is translated
		/// only for ReferenceForCard. Everything else falls through to the base translation.
		/// </summary>
		public override ValidationResult TranslateHuxleyValidation(IValidationResult result, TBill entity)
		{
			switch (result.Code)
			{
				case Huxley.API.ValidationCodes.DuplicateRecordSolelyBecauseOfUniqueNumber:
					return GetValidationResultForDuplicate(
						result,
						JSonPath.PathFor((TBill billItem) => billItem.Number),
						"Duplicate purchase number");

				case Huxley.API.ValidationCodes.DuplicateRecordSolelyBecauseOfUniqueSupplierInvoiceNo:
					return GetValidationResultForDuplicate(
						result,
						JSonPath.PathFor((TBill billItem) => billItem.SupplierInvoiceNumber),
						"Duplicate supplier invoice number");

				case Huxley.API.ValidationCodes.SupplierHasNotSuppliedABNWarning:
					return this.GetValidationResultForSupplierHasNoABNWarning(result);

				case Huxley.API.ValidationCodes.ExceedsCreditLimitFormattedTemplateInvalid:
					return this.GetValidationResultForExceedsCreditLimit(result);

				case Huxley.API.ValidationCodes.CannotAlterDetailsOfAReconciledRecord:
					return this.GetValidationForHasBeenReconciledWarning(result);

				case Huxley.API.ValidationCodes.UsuallyJournalEntryWhereAccountTypeIsNotExpenseOrCostOfSales:
					return this.GetValidationForUsuallyExpenseOrCostofSaleAccountType(result);

				case Huxley.API.ValidationCodes.EventIdMustMatchPattern:
					return (result.PropertyName == "EventId") ? this.GetValidationForEventIdMatch(result) : base.TranslateHuxleyValidation(result, entity);
                
				case Huxley.API.ValidationCodes.TooLittleInformationToBeAUsefulTransaction:
					return this.GetValidationForTooLittleInformationWarning(result);
				// Points at AppliedToDate, the request field behind the paid amount.
				case Huxley.API.ValidationCodes.TotalPaidMustBeBetweenZeroAndTotal:
					return new ValidationResult(ValidationErrorCodes.BillTransactionTotalPaidMustBeBetweenzeroAndTotal,
						JSonPath.PathFor<TBill, decimal>(billItem => billItem.AppliedToDate),
						GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity));
				case Huxley.API.ValidationCodes.TextMustBeEqualToOrLessThanNCharacters:
					return GetValidationForStringMaxLength(result) ?? base.TranslateHuxleyValidation(result, entity);
				default: 			
					return base.TranslateHuxleyValidation(result, entity);
			}


		}

		/// <summary>
		/// Only ReferenceForCard is translated, mapped to SupplierInvoiceNumber with the original
		/// parameters. A null result tells the caller to use the base translation.
		/// </summary>
		private static ValidationResult GetValidationForStringMaxLength(IValidationResult result)
		{
			if (result.PropertyName == "ReferenceForCard")
			{
				return GeneralHuxleyValidationTranslator.CreateStringLengthExceededValidationResult(
					JSonPath.PathFor((TBill r) => r.SupplierInvoiceNumber), result.Parameters);
			}
			return null;
		}

		/// <summary>
		/// The message is fixed text and the path is Number. Only the severity comes from the
		/// original result.
		/// </summary>
		private ValidationResult GetValidationForEventIdMatch(IValidationResult result)
		{
			const string RegexRules = "Since the characters \'*\' and\' are used as wildcards when reporting, you shouldn\'t use them in your purchase number";
			var detailsPropertyPath = JSonPath.PathFor((TBill billItem) => billItem.Number);

			return new ValidationResult(
				ValidationErrorCodes.BillInvoiceNumberHasInvalidCharactersId,
				detailsPropertyPath,
				GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity), RegexRules);
		}

		private ValidationResult GetValidationForTooLittleInformationWarning(IValidationResult result)
		{
			const string Purpose = "Purchase transaction contains too little information";
			var detailsPropertyPath = JSonPath.PathFor((TBill billItem) => billItem.Lines);

			return new ValidationResult(
				ValidationErrorCodes.BillPurchaseContainsTooLittleInfoId,
				detailsPropertyPath,
				GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity), Purpose);
		}

		private ValidationResult GetValidationForUsuallyExpenseOrCostofSaleAccountType(IValidationResult result)
		{
			const string Purpose = "Account on purchase should be \"Expense\" or \"Cost of Sales\" account";
			var detailsPropertyPath = JSonPath.PathFor((TBill billItem) => billItem.Lines);

			return new ValidationResult(
				ValidationErrorCodes.BillPurchaseAccountShouldBeExpenseOrCostOfSaleId,
				detailsPropertyPath,
				GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity), Purpose);
		}

		/// <summary>
		/// Points at UID because a reconciled record concerns the whole bill rather than one field.
		/// </summary>
		private ValidationResult GetValidationForHasBeenReconciledWarning(IValidationResult result)
		{
			const string Purpose = "Purchase transaction has been reconciled";
			var detailsPropertyPath = JSonPath.PathFor((TBill billItem) => billItem.UID);

			return new ValidationResult(
				ValidationErrorCodes.BillPurchaseTransactionReconciledId,
				detailsPropertyPath,
				GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity), Purpose);
		}

		private ValidationResult GetValidationResultForExceedsCreditLimit(IValidationResult result)
		{
			const string Purpose = "Purchase transaction will exceed supplier credit limit";
			var detailsPropertyPath = JSonPath.PathFor((TBill billItem) => billItem.Supplier);

			return new ValidationResult(
				ValidationErrorCodes.BillExceedsCreditLimitId,
				detailsPropertyPath,
				GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity), Purpose);
		}

		private ValidationResult GetValidationResultForSupplierHasNoABNWarning(IValidationResult result)
		{
			const string Purpose = "Supplier has not supplied ABN number";
			var detailsPropertyPath = JSonPath.PathFor((TBill billItem) => billItem.Supplier);

			return new ValidationResult(
				ValidationErrorCodes.BillSupplierHasNotSuppliedAbnWarningId,
				detailsPropertyPath,
				GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity), Purpose);
		}

		/// <summary>
		/// Both duplicate cases share BillTransactionNotUniqueId and differ only in path and
		/// message.
		/// </summary>
		private ValidationResult GetValidationResultForDuplicate(
			IValidationResult result,
			string additionalDetails,
			string customMessage)
		{
			return new ValidationResult(
				ValidationErrorCodes.BillTransactionNotUniqueId,
				additionalDetails,
				GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity),
				customMessage);
		}

		#endregion
	}
}
