using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Entities;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;
    /// <summary>
    /// Containts the Adapter Layer command functions for the Repository.
    /// </summary>
    public class PersonalRepositoryCommandHelper : CommandHelperBase4<ICard,
        Contracts.PersonalCard,
        ICardService,
        ICommandContext>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersonalRepositoryCommandHelper" /> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer. Cannot be null.</param>
        /// <param name="commandContext">An instance of <see cref="ICommandContext"/> to host the command execution context.</param>
        /// <exception cref="ArgumentNullException">Thrown if the requestLogWriter is null.</exception>
        public PersonalRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Map the API entity into the Huxley Aggregate.
        /// </summary>
        /// <param name="companyFile">The API company file.</param>
        /// <param name="apiEntity">The API Entity.</param>
        /// <param name="huxleyAggregate">The Huxley Aggregate to be mapped to.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>The fully hydrated Huxley Aggregate.</returns>
        public override ICard MapApiEntityToHuxleyAggregate(
            ApiCompanyFile companyFile,
            Contracts.PersonalCard apiEntity,
            ICard huxleyAggregate,
            params object[] args)
        {
            // The mapped aggregate is cast to IPersonal, then to ISAPICard so the API entity's UID
            // can be written on after the shared contact mapping has run. Either cast throws
            // InvalidCastException if the aggregate does not implement that interface, so
            // huxleyAggregate must be a personal card.
            VALNEVIK.Huxley.API.Entities.IPersonal huxEntity = (VALNEVIK.Huxley.API.Entities.IPersonal)ContactRepositoryCommandHelperExtensions.MapAggregate(apiEntity, companyFile, huxleyAggregate);
            ((ISAPICard)huxEntity).UID = apiEntity.UID;
            // The caller gets the object returned by MapAggregate with the UID applied. This is
            // not necessarily the instance passed in as huxleyAggregate.
            return huxEntity;
        }

        /// <inheritdoc/>
        protected override Guid? GetUidFromAggregate(ICard huxleyAggregate)
        {
            // This throws InvalidCastException for a card that does not implement ISAPICard. The
            // UID is nullable, so a card without one yields null rather than an empty Guid.
            return ((ISAPICard)huxleyAggregate).UID;
        }

        /// <summary>
        /// Inserts V2 Personal Card.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="accountRightCompanyFile">The account right company file.</param>
        /// <param name="apiEntity">The API entity.</param>
        /// <param name="context">The context.</param>
        /// <param name="getEntityFromSurrogateKeyFunc">The get entity from surrogate key function.</param>
        /// <param name="newItemFactory">The new item factory.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>A Personal Card object based on the key returned by the Huxley Service.</returns>
        protected override Contracts.PersonalCard InsertInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile accountRightCompanyFile,
            Contracts.PersonalCard apiEntity,
            OperationContext context,
            Func<IApiCompanyFile, string, Contracts.PersonalCard> getEntityFromSurrogateKeyFunc,
            Func<ICardService, ICard> newItemFactory = null,
            params object[] args)
        {
            // The base method and the existing signatures require OperationContext.
            // We will ignore the existing context value and create one particular for this request
            return base.InsertInternal(
                companyFile,
                accountRightCompanyFile,
                apiEntity,
                new OperationContext(),
                getEntityFromSurrogateKeyFunc,
                (cardService) => cardService.GetNewPersonal(),
                args);
        }

        /// <summary>
        /// Inserts V2.1 Personal Card.
        /// </summary>
        /// <param name="accountRightCompanyFile">The account right company file.</param>
        /// <param name="apiEntity">The API entity.</param>
        /// <param name="context">The context.</param>
        /// <param name="newItemFactory">The new item factory.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>A Personal Card object based on the entity with UID.</returns>
        protected override Guid InsertInternal(
            ApiCompanyFile accountRightCompanyFile,
            Contracts.PersonalCard apiEntity,
            OperationContext context,
            Func<ICardService, ICard> newItemFactory = null,
            params object[] args)
        {
            // The base method and the existing signatures require OperationContext.
            // We will ignore the existing context value and create one particular for this request
            return base.InsertInternal(
                accountRightCompanyFile,
                apiEntity,
                new OperationContext(),
                (cardService) => cardService.GetNewPersonal(),
                args);
        }
    }
}
