/*
 * Wraps a Huxley IApplication so API code can create services bound to a company file. The
 * parameterless and config constructors build a Huxley.Context.Application on the server service
 * factory, and every path ends in the constructor that rejects null.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class ApiApplicationBase : IApiApplication
    {
        public readonly IApplication HuxleyApplication;

        protected ApiApplicationBase()
            : this(new Huxley.Context.Application(Huxley.Service.Factory.ServerServiceFactoryManager.Instance))
        {
        }

        protected ApiApplicationBase(IHuxleyConfigurationSettings config)
            : this(new Huxley.Context.Application(Huxley.Service.Factory.ServerServiceFactoryManager.Instance, config))
        {
        }

        protected ApiApplicationBase(IApplication huxleyApplication)
        {
            if (huxleyApplication == null)
                throw new ArgumentNullException();

            HuxleyApplication = huxleyApplication;
        }
	    public T CreateService<T>(ICompanyFile companyFile)
	    {
	        // A null company file yields default(T), which is null for reference types, and never
	        // reaches the wrapped application.
	        return companyFile == null ? default(T) : HuxleyApplication.CreateService<T>(companyFile);
	    }
    }
}
