namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using System;

    /// <summary>
    /// The personal repository command helper.
    /// </summary>
    public class PersonalRepositoryCommandHelper : CommandHelperBase<ICard, PersonalCard, ICardService>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="PersonalRepositoryCommandHelper"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public PersonalRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Maps an Api entity onto a Huxley aggregate root.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="apiEntity">The api entity.</param>
        /// <param name="huxleyAggregate">The huxley aggregate.</param>
        /// <param name="args">Any other arguments.</param>
        /// <returns>
        /// A <see cref="ICard"/>.
        /// </returns>
        public override ICard MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, PersonalCard apiEntity, ICard huxleyAggregate, params object[] args)
        {
            // The cast makes a mapped aggregate that is not an IPersonal throw
            // InvalidCastException here, so a personal card is never returned as another kind of
            // card. A null result passes through the cast unchanged.
            return (IPersonal)apiEntity.MapAggregate(companyFile, huxleyAggregate);
        }

        /// <summary>
        /// The get id from aggregate.
        /// </summary>
        /// <param name="huxleyAggregate">
        /// The huxley aggregate.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        protected override string GetIdFromAggregate(ICard huxleyAggregate) => huxleyAggregate.Identifier;

        /// <summary>
        /// The insert.
        /// </summary>
        /// <param name="companyFile">
        /// The company.
        /// </param>
        /// <param name="accountRightCompanyFile">The Company file.</param>
        /// <param name="apiEntity">
        /// The card.
        /// </param>
        /// <param name="getEntityFromSurrogateKeyFunc">
        /// The get entity from surrogate key function.
        /// </param>
        /// <param name="newItemFactory">
        /// A factory method to create a new instance of a card.
        /// </param>
        /// <param name="args">
        /// The dependant arguments.
        /// </param>
        /// <returns>
        /// The inserted <see cref="PersonalCard"/>.
        /// </returns>
        public override PersonalCard InsertInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile accountRightCompanyFile,
            PersonalCard apiEntity,
            Func<IApiCompanyFile, string, PersonalCard> getEntityFromSurrogateKeyFunc,
            Func<ICardService, ICard> newItemFactory = null,
            params object[] args) =>
            base.InsertInternal(companyFile, accountRightCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc, a => a.GetNewPersonal(), args);
    }
}
