using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class BillAttachmentRepository
    {
        /// <summary>
        /// Keeps the request the API service hands the repository: the attachment checks read the bill layout its URI names.
        /// </summary>
        public override void SetApiRequestContext(IApiRequestContext apiRequestContext)
        {
            // The context is kept here for SaveByUid and also handed to the query helper for
            // reads, because both paths validate against the request URI.
            base.SetApiRequestContext(apiRequestContext);
            _apiRequestContext = apiRequestContext;
            if (QueryHelper is BillAttachmentRepositoryQueryHelper queryHelper)
            {
                queryHelper.RequestContext = apiRequestContext;
            }
        }
    }
}
