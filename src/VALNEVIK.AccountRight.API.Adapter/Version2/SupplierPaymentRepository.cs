/*
 * Serves supplier payments by extending a base repository that combines a query helper, a command
 * helper working over pay-bill events, and an XPS pipeline for the payment form category. The
 * public constructor builds the default helpers, each with the same log writer, and gives the
 * command helper a new command context. The internal constructor accepts supplied helpers instead.
 * GetDocument renders a remittance advice through that pipeline.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

// ReSharper disable once CheckNamespace
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  public class SupplierPaymentRepository : XpsDocumentRepositoryBase4<SupplierPayment, IPayBillEventService, IPayBillEvent>, IGetDocument<IApiCompanyFile>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SupplierPaymentRepository" /> class.
    /// </summary>
    /// <param name="requestLogWriter">The request log writer.</param>
    public SupplierPaymentRepository(IApiRequestLogWriter requestLogWriter)
    : this(new SupplierPaymentQueryHelperEx(requestLogWriter), new SupplierPaymentRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
    {
    }

    internal SupplierPaymentRepository(
      IQueryHelperEx<SupplierPayment> queryHelper,
      IRepositoryCommandHelper4<IPayBillEvent, SupplierPayment, IPayBillEventService> commandHelper,
      IApiRequestLogWriter requestLogWriter)
    : base(queryHelper, commandHelper, requestLogWriter,
       new XpsCreationDispatcher(), new SupplierPaymentXpsCreator(new FormDataModelFactoryHelper(), requestLogWriter), FormCategories.Payment)

    {
    }


    public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
    {
      // The bytes come from the base GetXps with the remittance sub-category and the remote
      // remittance advice template, and the literal 1 is passed through as it stands.
      return GetXps(context, id, uri, 1, FormSubCategories.Remittance, FormTemplateType.RemittanceAdviceRemote);
    }
  }
}
