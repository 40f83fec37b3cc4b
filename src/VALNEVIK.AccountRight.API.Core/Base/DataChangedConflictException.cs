using System;
using VALNEVIK.AccountRight.API.Core.Interfaces;

namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// Raised when a write is based on a row version that another user has since changed.
    /// </summary>
    public class DataChangedConflictException : Exception, IDataChangedConflictException
    {
        public DataChangedConflictException()
            : this("The data was changed since it was read.")
        {
        }

        public DataChangedConflictException(string message)
            : base(message)
        {
        }
    }
}
