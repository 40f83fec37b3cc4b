using System;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    /// <summary>
    /// Marks code that test coverage does not need to reach, with the reason why.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ExcludeFromCoverageAttribute : Attribute
    {
        public ExcludeFromCoverageAttribute(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }
    }
}
