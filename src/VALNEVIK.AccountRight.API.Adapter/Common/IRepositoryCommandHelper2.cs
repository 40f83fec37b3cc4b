/*
 * Generic insert, update and delete of an API entity against a company file, backed by an
 * aggregate root and its service type. Insert and Update take a function that loads an API entity
 * by surrogate key string. Insert may also take a factory that builds the new aggregate from the
 * service, and Update targets an integer primary key. Delete takes a surrogate key and a query
 * helper.
 */
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.API.Core;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
	public interface IRepositoryCommandHelper2<TIHuxleyAggregate, TApiEntity, out TIHuxleyAggregateService>
		where TIHuxleyAggregate : IAggregateRoot
		where TApiEntity : class, IEntityUid
	{
		TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context,
			Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, Func<TIHuxleyAggregateService, TIHuxleyAggregate> newItemFactory = null, params object[] args);

		TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context,
			int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args);

        void Delete(IApiCompanyFile companyFile, OperationContext context, string surrogateKey,
            IRepositoryQueryHelper queryHelper);
    }
}
