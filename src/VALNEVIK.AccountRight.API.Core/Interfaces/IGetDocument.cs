using System;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// A repository whose resources are also printed as a document.
    /// </summary>
    public interface IGetDocument<in TCompanyFile>
    {
        /// <summary>
        /// The document of the resource with the UID, as asked by the request URI (template name and options).
        /// </summary>
        byte[] GetDocument(TCompanyFile context, Guid id, Uri uri);
    }
}
