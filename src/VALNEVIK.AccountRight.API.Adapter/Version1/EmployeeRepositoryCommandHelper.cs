/*
 * Command helper for writing employees as card aggregates. It maps an incoming Employee onto the
 * card aggregate and reads the aggregate's identifier. On insert it always supplies a factory that
 * makes a new employee card.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class EmployeeRepositoryCommandHelper : CommandHelperBase<ICard, Employee, ICardService>
    {
        public EmployeeRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        public override ICard MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, Employee apiEntity, ICard huxleyAggregate, params object[] args)
        {
            // Mapping goes through the MapAggregate extension. The result is cast to IEmployee and
            // then returned as an ICard.
            return ((IEmployee)apiEntity.MapAggregate<ICard>(companyFile, huxleyAggregate));
        }

        protected override string GetIdFromAggregate(ICard huxleyAggregate)
        {
            // The card's Identifier is the Id string reported back for the aggregate.
            return huxleyAggregate.Identifier;
        }

        public override Employee InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile accountRightCompanyFile, Employee apiEntity, Func<IApiCompanyFile, string, Employee> getEntityFromSurrogateKeyFunc,
            Func<ICardService, ICard> newItemFactory = null, params object[] args)
        {
            // The caller's newItemFactory is ignored and always replaced with one that asks the
            // card service for a new employee. This makes inserts create employee cards.
            return base.InsertInternal(companyFile, accountRightCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc, (a => a.GetNewEmployee()), args);
        }
    }
}
