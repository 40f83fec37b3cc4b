using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Services.API.Entities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Version2 = VALNEVIK.AccountRight.API.Version2;
    /// <summary>
    /// Containts the Adapter Layer query functions for the Repository.
    /// </summary>
    internal class PersonalRepositoryQueryHelperEx : ContactRepositoryQueryHelperBaseEx<Version2.Contracts.PersonalCard, ContactDto>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersonalRepositoryQueryHelperEx" /> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer. Cannot be null.</param>
        /// <exception cref="ArgumentNullException">Thrown if the requestLogWriter is null.</exception>
        public PersonalRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <inheritdoc/>
        protected override IPredicate FilterAllowedCardTypes()
        {
            // This restricts the shared contact query to personal cards, so cards of any other
            // type are never returned or filtered through this helper.
            return CardFields.CardType == CardType.Personal;
        }
    }
}
