// Stand-in for Huxley's business object base: the record id, UID and change counter of an object read from a row.
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public abstract class BusinessObjectBase : IBusinessObject
    {
        /// <summary>The RecordId of the object's row; 0 until saved.</summary>
        public int Id { get; internal set; }

        /// <summary>The Uid of the object's row; null until saved. A UID set on a new object is the one it is saved with.</summary>
        public Guid? UID { get; set; }

        public byte[] ChangeCtr { get; set; }

        public bool IsNew => Id == 0;
    }
}
