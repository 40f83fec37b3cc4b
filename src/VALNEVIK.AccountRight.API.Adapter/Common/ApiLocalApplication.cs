using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class ApiLocalApplication : ApiApplicationBase
    {
        public ApiLocalApplication() { }

        /// <summary>
        /// Lets subclasses hand an existing IApplication to the base class.
        /// </summary>
        protected ApiLocalApplication(IApplication huxleyApplication) : base(huxleyApplication) { }
    }
}
