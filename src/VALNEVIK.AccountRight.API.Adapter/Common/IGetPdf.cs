/*
 * Produces bytes for an id and URI; contravariant in its context type.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IGetPdf<in TContext>
    {
        byte[] GetPdf(TContext context, Guid id, Uri uri);
    }
}
