/*
 * Read-only repository for contacts that binds ICard, CardEntity and Contact to
 * ReadableAccountRightRepository. It supplies a query helper only, with no command helper.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class ContactRepository : ReadableAccountRightRepository<ICard, CardEntity, Contact>
    {

        /// <summary>
        /// The default query helper is ContactRepositoryQueryHelper with its type parameter set to
        /// Contact.
        /// </summary>
        public ContactRepository(IApiRequestLogWriter requestLogWriter)
            : this(new ContactRepositoryQueryHelper<Contact>(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Accepts any query helper that maps CardEntity to Contact, in place of the default.
        /// </summary>
        internal ContactRepository(IRepositoryQueryHelper<CardEntity, Contact> queryHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, requestLogWriter)
        {
        }

    }
}
