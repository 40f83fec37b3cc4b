// Stand-in for Huxley's error raised when a company file needs features the application lacks.
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.ErrorManagement
{
    public class FeatureMismatchException : Exception
    {
        public FeatureMismatchException(string message)
            : base(message)
        {
        }
    }
}
