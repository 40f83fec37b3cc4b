/*
 * Loads every currency from the company file's currency service once, during construction, into a
 * dictionary keyed by currency Id for later lookups.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public partial class CurrencyLookup
	{
		private readonly ApiCompanyFile _accountRightCompanyFile;

		public CurrencyLookup(ApiCompanyFile accountRightCompanyFile)
		{
			_accountRightCompanyFile = accountRightCompanyFile;

			var currencyService = accountRightCompanyFile.CreateService<ICurrencyService>();

			// ToDictionary throws if two currencies share an Id.
			Currency = currencyService.GetAllItems().ToDictionary(a => a.Id, a => a);
		}

		public IDictionary<int, ICurrency> Currency { get; }
	}
}
