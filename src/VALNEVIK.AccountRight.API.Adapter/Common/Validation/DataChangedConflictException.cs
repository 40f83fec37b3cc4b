/*
 * Serializable exception exposed through IDataChangedConflictException; it adds no state and only
 * forwards the standard exception constructors to the base class.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common.Validation
{
    #region

    using System;
    using System.Runtime.Serialization;
    using VALNEVIK.AccountRight.API.Core.Interfaces;

    #endregion

    [Serializable]
    public class DataChangedConflictException : Exception, IDataChangedConflictException
    {
        /// <summary>
        /// Serialization constructor, protected, that lets a serialized exception be rebuilt by the
        /// runtime.
        /// </summary>
        protected DataChangedConflictException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public DataChangedConflictException()
        {
        }

        public DataChangedConflictException(string message) : base(message)
        {
        }

        public DataChangedConflictException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
