/*
 * Restricts contact queries to the card types that the caller's API scopes permit, returned as an
 * IN predicate on CardFields.CardType for the base query helper to apply. The scopes come from the
 * current ApiRequestContext.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    internal class ContactRepositoryQueryHelperEx : ContactRepositoryQueryHelperBaseEx<Contact, ContactDto>
    {
        public ContactRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        { }

        protected override IPredicate FilterAllowedCardTypes()
        {
            var scopes = ApiRequestContext.ScopesList;

            // When no scope-based filtering is needed, individual and company customers and
            // suppliers are all allowed. Otherwise ContactCommonUtils maps the scopes to the card
            // types they cover.
            if (!ContactCommonUtils.ShouldFilterByContactType(scopes))
            {
                return InPredicateProducers.In(CardFields.CardType, CardType.IndividualCustomer, CardType.IndividualSupplier,
                   CardType.CompanyCustomer, CardType.CompanySupplier);
            }

            return InPredicateProducers.In(CardFields.CardType, ContactCommonUtils.MapScopesToCardTypes(scopes));
        }
    }
}
