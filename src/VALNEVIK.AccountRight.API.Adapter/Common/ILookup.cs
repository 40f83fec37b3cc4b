/*
 * Base lookup shape that pairs an integer Id with a Guid UID.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface ILookup
    {
        int Id { get; set; }

        Guid UID { get; set; }
    }
}
