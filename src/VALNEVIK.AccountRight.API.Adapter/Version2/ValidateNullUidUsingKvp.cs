using System;
using System.Collections;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Checks the link at an index of a resource: its UID must be one of the looked up keys (the company file's) and resolve
    /// to a value; otherwise the link's path ("path[index].UID") gets the error.
    /// </summary>
    public class ValidateNullUidUsingKvp<TLookup, TValue> : IEnumerable<ValidationResult>
    {
        private readonly Guid _uid;
        private readonly string _path;
        private readonly ValidationErrorCodes _errorCode;
        private readonly Severity _severity;
        private readonly IDictionary<Guid, TLookup> _lookups;
        private readonly Func<Guid, TValue> _resolve;

        public ValidateNullUidUsingKvp(RoleLink link, int index, string path, ValidationErrorCodes errorCode, Severity severity,
            IDictionary<Guid, TLookup> lookups, Func<Guid, TValue> resolve)
        {
            _uid = link?.UID ?? Guid.Empty;
            _path = $"{path}[{index}].UID";
            _errorCode = errorCode;
            _severity = severity;
            _lookups = lookups;
            _resolve = resolve;
        }

        public IEnumerator<ValidationResult> GetEnumerator()
        {
            if (!_lookups.ContainsKey(_uid) || _resolve(_uid) == null)
            {
                yield return new ValidationResult(_errorCode, _path, _severity);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
