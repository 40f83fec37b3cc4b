namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using System.Linq;
    using System.Web.Http.OData.Query;

    /// <summary>
    /// The personal repository query helper.
    /// </summary>
    internal class PersonalRepositoryQueryHelper : ContactRepositoryQueryHelper<PersonalCard>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="PersonalRepositoryQueryHelper"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public PersonalRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Returns a predicate clause to specify the type of card.
        /// </summary>
        /// <returns>
        /// A <see cref="IPredicate"/> filter which limits the query to Personal card types.
        /// </returns>
        public override IPredicate IsExpectedCardType() => CardFields.CardType == CardType.Personal;

        /// <summary>
        /// The get api entities.
        /// </summary>
        /// <param name="accountRightCompanyFile">The company file options to query.</param>
        /// <param name="options">The options.</param>
        /// <param name="businessEventFilter">The business Event Filter.</param>
        /// <returns>
        /// The <see cref="IQueryable{T}"/> of personal cards.
        /// </returns>
        public override IQueryable<PersonalCard> GetApiEntities(ApiCompanyFile accountRightCompanyFile, ODataQueryOptions options, IPredicate businessEventFilter = null)
        {
            // ToList runs the base query once so that the Id values set below stay on the objects
            // that are returned. If the query were left deferred, enumerating it again would build
            // new objects without them. Any OData operators applied after this point run in memory
            // on the list.
            var values = base.GetApiEntities(accountRightCompanyFile, options, businessEventFilter).ToList();

            // we set the Id property so it appears on the wrapper
            foreach (var value in values)
            {
                value.Id = value.EnteredId;
            }

            // The result is an in-memory queryable over the list that was already fetched, not a
            // database query.
            return values.AsQueryable();
        }
    }
}
