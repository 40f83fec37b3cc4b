/*
 * Repository for spend-money transactions that adds cheque printing to the shared XPS document
 * repository base. The public constructor builds the default query and command helpers, and the
 * command helper gets a new CommandContext. It then hands off to the internal constructor, which
 * also passes the base an XPS creation dispatcher, a SpendMoneyTxnXpsCreator and the Payment form
 * category. GetDocument renders the cheque form for a transaction id.
 */
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using ICompanyFile = VALNEVIK.AccountRight.API.Core.Interfaces.IApiCompanyFile;
using XpsFormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SpendMoneyTxnRepository : XpsDocumentRepositoryBase2<SpendMoneyTxn, ICashPaymentService, ICashPaymentEvent>,
        IGetDocument<ICompanyFile>
    {
        /// <summary>
        /// All the helpers built here share the same request log writer.
        /// </summary>
        public SpendMoneyTxnRepository(IApiRequestLogWriter requestLogWriter)
            : this(new SpendMoneyTxnRepositoryQueryHelper(requestLogWriter),
                new SpendMoneyTxnRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter)
        {
        }

        internal SpendMoneyTxnRepository(IQueryHelperEx<SpendMoneyTxn> queryHelper,
            IRepositoryCommandHelper2<ICashPaymentEvent, SpendMoneyTxn, ICashPaymentService> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper,
                requestLogWriter, new XpsCreationDispatcher(),
                new SpendMoneyTxnXpsCreator(new FormDataModelFactoryHelper(), requestLogWriter),
                FormCategories.Payment)
        {
        }

        public override byte[] GetDocument(ICompanyFile context, System.Guid id, System.Uri uri)
        {
            // Asks the base for one copy with the Cheque subcategory and the SpendMoneyCheque
            // template, so every document this repository serves is a cheque.
            return GetXps(context, id, uri, 1, FormSubCategories.Cheque, XpsFormTemplateType.SpendMoneyCheque);
        }
    }
}
