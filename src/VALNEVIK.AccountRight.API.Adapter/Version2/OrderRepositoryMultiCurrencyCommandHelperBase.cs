/*
 * Extends the order command helper with foreign-currency handling for orders whose API entity can
 * carry foreign amounts. Mapping runs the base steps first, then hydrates or clears
 * foreign-currency details on the sale order. The freight line and its tax use the foreign or the
 * local freight, depending on whether the event is foreign. Validation wraps the base checks with
 * currency checks and blocks currency or rate changes on orders that already have payments. The
 * injected multi-currency helper performs the hydration, the clearing and most of the checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  public abstract class OrderRepositoryMultiCurrencyCommandHelperBase<TEntity, TEntityLine> :
    OrderRepositoryCommandHelperBase<TEntity, TEntityLine>
    where TEntity : OrderWithMultiCurrencySupport<TEntityLine>
    where TEntityLine : OrderLine, IOrderLineBase
  {
    protected readonly IMultiCurrencyHelper MultiCurrencyHelper;

    public OrderRepositoryMultiCurrencyCommandHelperBase(
      IApiRequestLogWriter requestLogWriter,
      ICommandContext commandContext,
      IMultiCurrencyHelper multiCurrencyHelper)
      : base(requestLogWriter, commandContext)
    {
      this.MultiCurrencyHelper = multiCurrencyHelper;
    }

    protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(
      bool isForeignBusinessEvent,
      ApiCompanyFile apiCompanyFile,
      TEntity apiEntity,
      ISaleOrder huxleyAggregate,
      params object[] args)
    {
      base.MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent,
        apiCompanyFile, apiEntity, huxleyAggregate, args);
      // A new order always receives the foreign details from the entity. An existing order is
      // re-hydrated only while it is still a multi-currency event; otherwise its foreign details
      // are cleared, so switching an order back to local currency removes them.
      if (huxleyAggregate.IsNew)
      {
        this.MultiCurrencyHelper.HydrateForeignCurrencyDetails(apiCompanyFile,
          huxleyAggregate,
          (IMultiCurrencyEvent) apiEntity);
      }
      else
      {
        if (!this.IsMultiCurrencyBusinessEvent(apiCompanyFile, apiEntity))
        {
          this.MultiCurrencyHelper.ClearForeignCurrencyDetails(
            huxleyAggregate);
          return;
        }

        this.MultiCurrencyHelper.HydrateForeignCurrencyDetails(apiCompanyFile,
          huxleyAggregate,
          (IMultiCurrencyEvent) apiEntity);
      }
    }

    protected override ISaleOrderFreightLine MapFreightLine(
      bool isForeignBusinessEvent,
      ApiCompanyFile apiCompanyFile,
      TEntity apiEntity,
      ISaleOrder huxleyAggregate,
      ISaleOrderService huxleyAggregateService)
    {
      ISaleOrderFreightLine eventLine =
        base.MapFreightLine(isForeignBusinessEvent, apiCompanyFile, apiEntity,
          huxleyAggregate, huxleyAggregateService);
      // For a foreign event the local amount is derived from the foreign freight. For example, 50
      // foreign at rate 0.8 gives 50 / 0.8 = 62.5, which RoundCurrency then rounds. A missing
      // foreign freight counts as 0.
      if (isForeignBusinessEvent)
      {
        eventLine.AmountForeign = apiEntity.FreightForeign;
        eventLine.Amount.Value = RoundingUtility.RoundCurrency((apiEntity.FreightForeign
          .GetValueOrDefault() /
          huxleyAggregate.CurrencyExchangeRate).GetValueOrDefault(Decimal.One));
      }
      else
        eventLine.Amount.Value = apiEntity.Freight.GetValueOrDefault();
      return eventLine;
    }

    protected override void CalculateTaxOnFreightLine(
      bool isForeignBusinessEvent,
      ApiCompanyFile companyFile,
      TEntity apiEntity,
      ISaleOrder huxleyAggregate,
      ISaleOrderFinancialLine eventLine,
      TaxCodeLookup taxCodeLookup,
      ISaleOrderServiceLocalTax taxServiceLocal)
    {
      // Uses the freight tax code when one is given, otherwise the default tax code. It taxes the
      // foreign freight for a foreign event and the local freight otherwise, with null freight
      // treated as 0.
      OrderRepositoryCommandHelperBase<TEntity, TEntityLine>.CalculateTaxAmount(
        companyFile,
        apiEntity.FreightTaxCode.Maybe<TaxCodeLink, ITaxCode>(
          (Func<TaxCodeLink, ITaxCode>) (t => TaxCodeLookup.GetTaxCode(t.UID)),
          (Func<ITaxCode>) (() =>
            TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()])),
        isForeignBusinessEvent
          ? ((decimal?) apiEntity.FreightForeign).GetValueOrDefault()
          : apiEntity.Freight.GetValueOrDefault(), huxleyAggregate, eventLine,
        apiEntity.IsTaxInclusive, TaxCodeLookup, taxServiceLocal);
    }

    protected override IEnumerable<ValidationResult> Validate(
      bool isForeignBusinessEvent,
      ApiCompanyFile apiCompanyFile,
      TEntity apiEntity,
      ISaleOrder huxleyAggregate)
    {
      IEnumerable<ValidationResult> source = (IEnumerable<ValidationResult>) new List<ValidationResult>();
      // Company-file compatibility is checked only when the entity implements IMultiCurrencyEvent
      // and the event is foreign. Any failure there is returned alone, skipping every later check.
      if (apiEntity is IMultiCurrencyEvent currentOrderData && isForeignBusinessEvent)
      {
        IEnumerable<ValidationResult> validationResults =
          this.MultiCurrencyHelper.ValidateCompanyFileForCurrencyCompatibility(
            apiCompanyFile, currentOrderData);
        if (validationResults.Any<ValidationResult>())
          return validationResults;
        // The !IsNew flag tells the rate check whether the order already exists. A null result
        // here or from the later checks counts as no errors.
        source = source.Concat<ValidationResult>(this.MultiCurrencyHelper
          .ValidateCurrencyExchangeRate(apiCompanyFile, currentOrderData,
            !huxleyAggregate.IsNew) ?? Enumerable.Empty<ValidationResult>());
      }

      source = source.Concat<ValidationResult>(
        base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity,
          huxleyAggregate) ?? Enumerable.Empty<ValidationResult>());
      if (isForeignBusinessEvent)
        source =
          source.Concat<ValidationResult>(
            this.MultiCurrencyHelper.ValidateCurrencyUid(apiCompanyFile,
              apiEntity.ForeignCurrency.UID) ?? Enumerable.Empty<ValidationResult>());
      // For an existing order with any local or foreign payment, the requested currency and rate
      // must equal the stored ones. A null ForeignCurrency resolves to a null id, which matches a
      // local order. Changing the rate from 0.8 to 0.75 on such an order adds error 70046.
      if (!huxleyAggregate.IsNew && (huxleyAggregate.PaidToDate.Value != 0M ||
                                     huxleyAggregate.PaidToDateForeign != 0M))
      {
        int? currencyId = apiEntity.ForeignCurrency == null
          ? (int?) null
          : this.CommandContext.SurrogateKeyHelper.GetCurrencyByUid(apiCompanyFile,
            apiEntity.ForeignCurrency.UID)?.RecordId;
        if (currencyId != huxleyAggregate.ForeignCurrencyId ||
            apiEntity.CurrencyExchangeRate != huxleyAggregate.CurrencyExchangeRate)
        {
          source = source.Concat<ValidationResult>(new ValidationResult[1]
          {
            new ValidationResult(Error.CreateError(70046, (string) null,
              ValidationErrorCodes.CurrencyCannotBeChanged.ToMessage((string) null),
              "The currency and/or exchange rate cannot be changed for an order with payments.",
              Severity.Error, 70046.ToString(), "400"))
          });
        }
      }

      return source;
    }

    /// <summary>
    /// True only when the entity implements IMultiCurrencyEvent and the helper judges it a
    /// multi-currency event for this company file.
    /// </summary>
    protected override bool IsMultiCurrencyBusinessEvent(
      ApiCompanyFile companyFile,
      TEntity apiEntity)
    {
      return apiEntity is IMultiCurrencyEvent currentOrderData &&
             this.MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(companyFile,
               currentOrderData);
    }
  }
}
