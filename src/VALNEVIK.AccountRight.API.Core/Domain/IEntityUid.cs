using System;

namespace VALNEVIK.AccountRight.API.Core.Domain
{
    /// <summary>
    /// An API resource identified by its UID.
    /// </summary>
    public interface IEntityUid
    {
        Guid UID { get; set; }
    }
}
