/*
 * Cloud variant of the application base that adds no behaviour; each constructor passes straight
 * through, and the internal one accepts an existing IApplication.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Context;
using VALNEVIK.Huxley.Service.Factory;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class ApiCloudApplication : ApiApplicationBase
    {
        public ApiCloudApplication()
        {
        }

        public ApiCloudApplication(IHuxleyConfigurationSettings config) : base(config)
        {
        }

        internal ApiCloudApplication(IApplication huxleyApplication) : base(huxleyApplication)
        {
        }
    }
}
