using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.Domain.LLBLGen.CommandImplementations.Vresources.Quote;
using VALNEVIK.Huxley.Domain.LLBLGen.DaoClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.InterfaceImplementations.Documents.Invoice;
using VALNEVIK.Huxley.Domain.LLBLGen.InterfaceImplementations.Vresources.Quote;
using VALNEVIK.Huxley.Domain.LLBLGen.InterfaceImplementations.Vresources.SalesFidelity;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class StatementRepositoryCommandHelper<TEntity> : CommandHelperBase4<ISaleEvent, TEntity, ISaleEventService,ICommandContext>
        where TEntity : class, IEntityUid
    {
        public StatementRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) :
            base(requestLogWriter, commandContext)
        {
        }
    }
}
