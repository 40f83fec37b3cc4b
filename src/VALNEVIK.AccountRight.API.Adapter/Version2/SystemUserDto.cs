/*
 * Holds one fetched system-user row: identifier, change counter bytes and user name.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SystemUserDto
    {
        public Guid Uid { get; set; }

        public byte[] ChangeCtr { get; set; }

        public string UserName { get; set; }
    }
}
