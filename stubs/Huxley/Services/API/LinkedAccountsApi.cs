// Stand-in for Huxley's server API (SAPI) face of a linked (default) account, with its UID.
using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.Services.API.Entities
{
    public interface ISAPILinkedAccount : ILinkedAccount
    {
        Guid? UID { get; set; }
    }
}
