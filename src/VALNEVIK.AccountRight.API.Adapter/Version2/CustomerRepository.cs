/*
 * Handles writes of API customers into Huxley card aggregates. CustomerRepository pairs a query
 * helper with CustomerRepositoryCommandHelper. MapApiEntityToHuxleyAggregate first checks that any
 * salesperson reference resolves to an employee card. It then maps the shared contact fields and
 * overwrites the selling details, defaulting tax codes and layout when they are not given. Several
 * optional sections leave the existing values untouched when they are null. An unknown payment
 * method throws only after most fields have been written. Both insert overrides create the
 * aggregate through GetNewCustomer.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	using API.Core.Interfaces;
	using Huxley.API.Entities;
	using Huxley.API.Enums;
	using Huxley.API.Services.Entities;
	using Huxley.API.ValueObjects;
	using CardType = VALNEVIK.Huxley.API.Entities.CardType;
	using System.Linq;

	public class CustomerRepository :
		RepositoryEx4<
			API.Version2.Contracts.Customer,
			ICardService,
			ICard>
	{
		public CustomerRepository(IApiRequestLogWriter requestLogWriter)
			: base(
				new CustomerRepositoryQueryHelperEx(requestLogWriter),
				new CustomerRepositoryCommandHelper(requestLogWriter, new CommandContext()),
				requestLogWriter)
		{
		}
	}

	public class CustomerRepositoryCommandHelper :
		CommandHelperBase4<
			ICard,
			API.Version2.Contracts.Customer,
			ICardService,
			ICommandContext>
	{
		public CustomerRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) :
			base(requestLogWriter, commandContext)
		{
		}

		/// <summary>
		/// Holds lookups built from one request, here the salesperson's employee card id. Validate
		/// reads it through GetCardId.
		/// </summary>
		private class DependantData
		{
			public Func<int?> GetCardId { get; set; }

			public DependantData(ApiCompanyFile companyFile, ICommandContext commandContext, API.Version2.Contracts.Customer entity)
			{
				// Resolves the salesperson by UID and DisplayID against employee cards, with
				// default(int?) as the fallback when SalesPerson is absent.
				GetCardId =
					Extensions
						.Memoize(() => entity.SellingDetails.SalesPerson.Maybe(
							sp => commandContext.SurrogateKeyHelper.GetCardId(
								companyFile, sp.UID,
								sp.DisplayID, CardType.Employee),
							default(int?)));
			}
		}
		/// <summary>
		/// The only check is that a given salesperson exists. The lambda ignores its guid argument
		/// and uses context.GetCardId, and errors point at SellingDetails.SalesPerson.UID.
		/// </summary>
		static System.Collections.Generic.IList<ValidationResult> Validate(
			API.Version2.Contracts.Customer apiEntity, DependantData context)
		{
			return System.Linq.Enumerable.ToList(
				System.Linq.Enumerable.Concat(
					System.Linq.Enumerable.Empty<ValidationResult>(),
					ContactValidator.ValidateNonNullCardExists(apiEntity.SellingDetails.SalesPerson, guid => context.GetCardId(),
						JSonPath.PathFor<API.Version2.Contracts.Customer, Guid>(j => j.SellingDetails.SalesPerson.UID)))
				);
		}

		public override ICard MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, API.Version2.Contracts.Customer apiEntity,
			ICard huxleyAggregate, params object[] args)
		{
			var context = new DependantData(companyFile, CommandContext, apiEntity);

			// Validation runs before any mapping, so a bad salesperson throws without changing the
			// aggregate.
			var validationResults = Validate(apiEntity, context);
			if (validationResults.Any())
				throw new ValidationException(validationResults);

			var taxCodeLookup = new TaxCodeLookup(companyFile);

			// After the shared fields are mapped, the UID is set through the ISAPICard interface,
			// which GetUidFromAggregate also reads.
			var customer = (ICustomer)apiEntity.MapAggregate(companyFile, huxleyAggregate);
			((Huxley.Services.API.Entities.ISAPICard)customer).UID = apiEntity.UID;

			// A null tax code sets the file's default tax code id. Otherwise the UID is looked up,
			// and the expression names the path used in any lookup error. Freight tax code follows
			// the same rule.
			if (apiEntity.SellingDetails.TaxCode == null)
			{
				customer.SellingDetails.TaxCodeId = taxCodeLookup.GetDefaultTaxCodeId();
			}
			else
			{
				var taxCode =
					taxCodeLookup.GetTaxCode(apiEntity.SellingDetails.TaxCode.UID, (API.Version2.Contracts.Customer a) => a.SellingDetails.TaxCode.UID);
				customer.SellingDetails.TaxCodeId = taxCode.Id;
			}

			if (apiEntity.SellingDetails.FreightTaxCode == null)
			{
				customer.SellingDetails.FreightTaxCodeId = taxCodeLookup.GetDefaultTaxCodeId();
			}
			else
			{
				var freightTaxCode =
					taxCodeLookup.GetTaxCode(apiEntity.SellingDetails.FreightTaxCode.UID, (API.Version2.Contracts.Customer a) => a.SellingDetails.FreightTaxCode.UID);
				customer.SellingDetails.FreightTaxCodeId = freightTaxCode.Id;
			}

			var cf = companyFile.CompanyFile;
			var pp = cf.ProductProfile;
			// ABN number and branch are written only for Australian files. In other regions the
			// aggregate's ABN is left as it was.
			if (pp.ComplianceRegion == Huxley.API.Configuration.ComplianceRegion.Australia)
			{
				customer.SellingDetails.ABN.Number = apiEntity.SellingDetails.ABN;
				customer.SellingDetails.ABN.Branch = apiEntity.SellingDetails.ABNBranch;
			}

			// A null Credit section leaves the credit limit and on-hold flag unchanged.
			if (apiEntity.SellingDetails.Credit != null)
			{
				customer.SellingDetails.CreditLimit.Value = apiEntity.SellingDetails.Credit.Limit;
				customer.SellingDetails.IsOnHold = apiEntity.SellingDetails.Credit.OnHold;
			}

			customer.SellingDetails.UseCustomerTaxCode = apiEntity.SellingDetails.UseCustomerTaxCode;
			customer.SellingDetails.Memo = apiEntity.SellingDetails.Memo;
			// Lazy, so the company settings service is created only when no sale layout was
			// supplied.
			var cs = new Lazy<Huxley.API.Entities.IIntCompanySettings>(() => (Huxley.API.Entities.IIntCompanySettings)companyFile.CreateService<Huxley.API.Services.Core.ICompanySettingsService>().GetSettings());
			// Layout precedence: the request's layout, then the company's default sale layout,
			// then the cast of -1 when no settings are returned.
			if (apiEntity.SellingDetails.HasSaleLayout)
			{
				customer.SellingDetails.InvoiceLayout = (InvoiceLayoutType)apiEntity.SellingDetails.SaleLayout;
			}
			else if (cs.Value != null)
			{
				customer.SellingDetails.InvoiceLayout = (Huxley.API.Entities.InvoiceLayoutType)(int)cs.Value.DefaultSaleLayout;
			}
			else
			{
				customer.SellingDetails.InvoiceLayout = (Huxley.API.Entities.InvoiceLayoutType)(-1);
			}

			customer.SellingDetails.BillingRate.Value = apiEntity.SellingDetails.HourlyBillingRate;
			customer.SellingDetails.PrintedForm = (string)(apiEntity.SellingDetails.PrintedForm);
			customer.SellingDetails.TaxIdNumber = apiEntity.SellingDetails.TaxIdNumber;
			// A missing InvoiceDelivery defaults to Print. Otherwise the value is converted
			// through its int.
			customer.SellingDetails.InvoiceDelivery = apiEntity.SellingDetails.InvoiceDelivery == null ? DocumentAction.Print : (DocumentAction)(int)apiEntity.SellingDetails.InvoiceDelivery.Value;

			// Unlike the sections below, a null IncomeAccount clears the id rather than leaving
			// it.
			customer.SellingDetails.IncomeAccountId =
					apiEntity.SellingDetails.IncomeAccount == null
						? new int?()
						: CommandContext.SurrogateKeyHelper.GetAccountId(companyFile, apiEntity.SellingDetails.IncomeAccount.UID);

			// Three cases: null leaves SaleCommentId unchanged, empty or whitespace clears it, and
			// any other text is resolved to an id. ShippingMethod follows the same pattern.
			if (apiEntity.SellingDetails.SaleComment != null)
			{
				customer.SellingDetails.SaleCommentId =
					string.IsNullOrWhiteSpace(apiEntity.SellingDetails.SaleComment)
						? new int?()
						: CommandContext.SurrogateKeyHelper.GetCommentId(companyFile, apiEntity.SellingDetails.SaleComment, true);
			}
			if (apiEntity.SellingDetails.ShippingMethod != null)
			{
				customer.SellingDetails.ShippingMethodId =
			string.IsNullOrWhiteSpace(apiEntity.SellingDetails.ShippingMethod)
				? new int?()
				: CommandContext.SurrogateKeyHelper.GetShippingMethodId(companyFile, apiEntity.SellingDetails.ShippingMethod,
					true);
			}

			// The salesperson is resolved here again, directly through SurrogateKeyHelper rather
			// than the DependantData delegate.
			customer.SellingDetails.SalesPersonId = apiEntity.SellingDetails.SalesPerson.Maybe(e =>
				CommandContext.SurrogateKeyHelper
					.GetCardId(companyFile, e.UID, e.DisplayID, CardType.Employee),
				default(int?));

			// Null Terms leaves all credit terms and the volume discount unchanged. VolumeDiscount
			// is cast to decimal.
			if (apiEntity.SellingDetails.Terms != null)
			{
				customer.SellingDetails.CreditTerms.PaymentType = apiEntity.SellingDetails.Terms.PaymentIsDue;
				customer.SellingDetails.CreditTerms.ChargeForLatePayment = apiEntity.SellingDetails.Terms.MonthlyChargeForLatePayment;
				customer.SellingDetails.CreditTerms.DiscountForEarlyPayment = apiEntity.SellingDetails.Terms.DiscountForEarlyPayment;
				customer.SellingDetails.CreditTerms.NumberOfDaysForBalanceDue = apiEntity.SellingDetails.Terms.BalanceDueDate;
				customer.SellingDetails.CreditTerms.NumberOfDaysForDiscount = apiEntity.SellingDetails.Terms.DiscountDate;
				customer.SellingDetails.VolumeDiscountRate = (decimal)apiEntity.SellingDetails.Terms.VolumeDiscount;
			}

			// The method is matched by exact, case-sensitive Description equality, and the first
			// match wins. No match throws a ValidationException naming PaymentDetails.Method.
			if (apiEntity.PaymentDetails != null)
			{
				var paymentMethodService = companyFile.CreateService<IPaymentMethodService>();
				var paymentMethod = paymentMethodService.GetAllPaymentMethods().FirstOrDefault(m => m.Description == apiEntity.PaymentDetails.Method);

				if (paymentMethod != null)
				{
					customer.PaymentDetails.PaymentMethodId = paymentMethod.Id;
				}
				else
				{
					var errors = new ValidationResult(ValidationErrorCodes.PaymentMethodInvalidId, "PaymentDetails.Method");
					throw new ValidationException(new[] { errors });
				}

				// Both card and bank fields are written whatever method was chosen.
				var cardPaymentDetails = customer.PaymentDetails as ICardPaymentDetails;
				var cashPaymentDetails = customer.PaymentDetails as IBankPaymentDetails;

				cardPaymentDetails.CardName = apiEntity.PaymentDetails.NameOnCard;
				cardPaymentDetails.CardNumber = apiEntity.PaymentDetails.CardNumber;
				cashPaymentDetails.BankNumber = apiEntity.PaymentDetails.BSBNumber;
				cashPaymentDetails.AccountNumber = apiEntity.PaymentDetails.BankAccountNumber;
				cashPaymentDetails.AccountName = apiEntity.PaymentDetails.BankAccountName;
				cashPaymentDetails.Notes = apiEntity.PaymentDetails.Notes;
			}

			return customer;

		}

		/// <summary>
		/// Reads back the UID set through the same ISAPICard interface during mapping.
		/// </summary>
		protected override Guid? GetUidFromAggregate(ICard huxleyAggregate)
		{
			return ((Huxley.Services.API.Entities.ISAPICard)huxleyAggregate).UID;
		}

		protected IAccountService GetAccountService(ApiCompanyFile companyFile)
		{
			return companyFile.CreateService<IAccountService>();
		}

		/// <summary>
		/// The newItemFactory argument is ignored, and new aggregates always come from
		/// GetNewCustomer. The overload below does the same.
		/// </summary>
		protected override API.Version2.Contracts.Customer InsertInternal(
			IApiCompanyFile companyFile, ApiCompanyFile accountRightCompanyFile,
			API.Version2.Contracts.Customer apiEntity, OperationContext context,
			Func<IApiCompanyFile, string, API.Version2.Contracts.Customer> getEntityFromSurrogateKeyFunc,
			Func<ICardService, ICard> newItemFactory = null,
			params object[] args)
		{
			return base.InsertInternal(companyFile, accountRightCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, a => a.GetNewCustomer(), args);
		}

		protected override Guid InsertInternal(
			ApiCompanyFile accountRightCompanyFile,
			API.Version2.Contracts.Customer apiEntity,
			OperationContext context,
			Func<ICardService, ICard> newItemFactory = null,
			params object[] args)
		{
			return base.InsertInternal(accountRightCompanyFile, apiEntity, context, a => a.GetNewCustomer(), args);
		}

	}
}
