/*
 * Contract for reading a company file's profile from a connection and for creating company file
 * instances. Cloud instances need a data file Guid and an optional user authentication id; local
 * ones need only the application and connection. A created file can be wrapped as an
 * ApiCompanyFile with a connection context.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
	using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
	using VALNEVIK.Huxley.API.Core;
	using VALNEVIK.Huxley.Services.API.Entities;
    using VALNEVIK.AccountRight.API.Version1.Contracts;

	public interface ICompanyFileManagerHelper
	{
		ISAPIFileProfile GetCompanyFileProfile(IConnection connection);

	    ApiCompanyFile CreateCompanyFileInstance(ICompanyFile huxleyCompanyFile,
	        CompanyFileConnectionContext context);

		ICompanyFile CreateHuxleyCloudCompanyFileInstance(IApplication huxleyApplication, IConnection connection, System.Guid dataFileGuid, System.Guid? userAuthenticationId);

		ICompanyFile CreateHuxleyLocalCompanyFileInstance(IApplication huxleyApplication, IConnection connection);
	}
}
