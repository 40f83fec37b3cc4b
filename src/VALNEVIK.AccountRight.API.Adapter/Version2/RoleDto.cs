/*
 * Flat row shape for a role query: the role's identifier, record number, change-counter bytes and
 * name.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class RoleDto
    {
        public Guid UID { get; set; }
        public int RecordID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string Name { get; set; }
    }
}
