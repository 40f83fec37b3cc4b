/*
 * Declares the activity slip repository, whose behaviour comes entirely from its base class
 * RepositoryEx4. This type only chooses the query helper and command helper and passes them, with
 * the log writer, to that base.
 */
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Context;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Services.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class ActivitySlipRepository : RepositoryEx4<ActivitySlip, IActivitySlipService, IActivitySlip>
	{
		#region Constructors

		/// <summary>
		/// Builds the default helpers. Both receive the same request log writer, and the command
		/// helper gets a new CommandContext for each repository instance.
		/// </summary>
		public ActivitySlipRepository(IApiRequestLogWriter requestLogWriter)
			: this(new ActivitySlipRepositoryQueryHelperEx(requestLogWriter),
				   new ActivitySlipRepositoryCommandHelper(requestLogWriter, new CommandContext()),
				   requestLogWriter)
		{
		}

		/// <summary>
		/// Lets a caller supply its own query and command helpers in place of the defaults. This
		/// constructor is internal, so code outside this assembly must use the public one.
		/// </summary>
		internal ActivitySlipRepository(IQueryHelperEx<ActivitySlip> queryHelper,
										IRepositoryCommandHelper4<IActivitySlip,
																  ActivitySlip,
																  IActivitySlipService> commandHelper,
										IApiRequestLogWriter requestLogWriter)
			: base(queryHelper, commandHelper, requestLogWriter)
		{
		}

		#endregion
	}
}
