using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
	using System;
	using System.Linq;

	/// <summary>
	/// CustomerPaymentHelper interface provides access to a set of NON Entity specific helper methods.
	/// </summary>
	public interface ICustomerPaymentHelper
	{
		/// <summary>
		/// Gets the invoices to print with credit settlements.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="eventIds">The ids of the Cash Receipt event.</param>
		/// <returns></returns>
		IEnumerable<InvoicesAndCreditSettlementsDto> GetInvoicesToPrintWithCreditSettlements(ApiCompanyFile companyFile, int[] eventIds);

		/// <summary>
		/// Gets the invoice balances for specified event ids.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="eventIds">The array of event ids.</param>
		/// <param name="foreign">if set to <c>true</c> uses the foreign amounts; otherwise uses the functional amounts.</param>
		/// <returns></returns>
		IEnumerable<Tuple<Guid, decimal>> GetInvoiceBalances(ApiCompanyFile companyFile, int[] eventIds, bool foreign = false);

		/// <summary>
		/// Gets the invoice balances for specified Sale Uids.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="uids">The array of Sale Uids.</param>
		/// <returns></returns>
		IEnumerable<Tuple<KeyValuePair<Guid, int>, decimal>> GetInvoiceBalancesByGuid(ApiCompanyFile companyFile, Guid[] uids);

		/// <summary>
		/// Gets the balances for specified order event ids.
		/// </summary>
		/// <param name="apiCompanyFile">The company file.</param>
		/// <param name="toArray">The array of event ids.</param>
		/// <param name="foreign">if set to <c>true</c> uses the foreign amounts; otherwise uses the functional amounts.</param>
		/// <returns>A dictionary of the balances, indexed by event id.</returns>
		Dictionary<Guid, decimal> GetOrderBalances(ApiCompanyFile apiCompanyFile, int[] toArray, bool foreign = false);

		/// <summary>
		/// Checks if the event is a foreign event.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="businessEventUId">The business event identifier.</param>
		/// <returns>
		/// True if the event is a foreign event; otherwise false.
		/// </returns>
		bool IsForeignBusinessEvent(ApiCompanyFile companyFile, Guid businessEventUId);

		/// <summary>
		/// Checks if a sales is a foreigns from the specific type
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="saleUid">The sale uid.</param>
		/// <param name="type">Credit Settlement Line Type</param>
		/// <returns>
		/// True if the sale is foreign; otherwise false.
		/// </returns>
		bool IsForeignSale(ApiCompanyFile companyFile, Guid saleUid, CreditSettlementLineType type);

		/// <summary>
		/// Gets the receive money details to print.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="eventId">The Id of the Cash Receipt event.</param>
		/// <returns></returns>
		IEnumerable<ReceiveMoneyDto> GetReceiveMoneyToPrint(ApiCompanyFile companyFile, int eventId);

		/// <summary>
		/// Gets the related surcharge and merchant fee for each specified Payment transactions.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="accountId">The account id.</param>
		/// <param name="paymentIds">The payment ids.</param>
		/// <returns></returns>
		Tuple<IEnumerable<CashReceiptEvent>, IEnumerable<CashPaymentEvent>> GetSurchargesAndMerchantFeesByPayments(ApiCompanyFile companyFile, int accountId, int[] paymentIds);

		/// <summary>
		/// Gets the merchant expense transaction and its items.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="eventId">The event identifier.</param>
		/// <returns></returns>
		MerchantExpenseDto GetMerchantExpenseTransaction(ApiCompanyFile companyFile, int eventId);

		/// <summary>
		/// Finds the online payment transactions for specified sales transactions.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="saleEventIds">The sale identifiers.</param>
		/// <returns></returns>
		Dictionary<Guid, int> GetOnlinePaymentIdsBySales(ApiCompanyFile companyFile, int[] saleEventIds);

		/// <summary>
		/// Gets the original sale ids by credit sales.
		/// </summary>
		/// <param name="companyFile">The company file.</param>
		/// <param name="saleEventIds">The sale event ids.</param>
		/// <returns></returns>
		Dictionary<Guid, int> GetOriginalSaleIdsByCreditSales(ApiCompanyFile companyFile, int[] saleEventIds);

		/// <summary>
		/// Gets all related payment ids based on the specified receive payment set up transactions.
		/// </summary>
		/// <param name="contextApiCompanyFile">The API company file.</param>
		/// <param name="paymentIds">The payment ids.</param>
		/// <returns>CR ids and CP ids</returns>
		Tuple<IEnumerable<int>, IEnumerable<int>> GetCashReceiptIdsAndCashPaymentIdsByPaymentIds(ApiCompanyFile contextApiCompanyFile, int[] paymentIds);

		/// <summary>
		/// Gets all related payment transactions on the specified transaction UIDs.
		/// </summary>
		/// <param name="companyFile">The API company file.</param>
		/// <param name="accountId">The account id.</param>
		/// <param name="transactionUids">The UIDs of Purchases and Sales Invoices/CR/CP transactions.</param>
		/// <returns>Related payment UIDs</returns>
		(IEnumerable<ReceivePaymentEvent> ReceivePaymentEvents, IEnumerable<PayRefundEvent> PayRefundEvents,
			IList<CashReceiptEvent> CashReceiptEvents, IList<CashPaymentEvent> CashPaymentEvents)
			GetAllPaymentRelatedEventsByTransactionUids(ApiCompanyFile companyFile, int accountId, Guid[] transactionUids);

		/// <summary>
		/// Gets all related payment events on the specified sales transaction Ids.
		/// </summary>
		/// <param name="companyFile">The API company file.</param>
		/// <param name="accountId">The account id.</param>
		/// <param name="saleEventIds">The Ids of the sales invoice events.</param>
		/// <returns></returns>
		(IEnumerable<ReceivePaymentEvent> ReceivePaymentEvents, IEnumerable<PayRefundEvent> PayRefundEvents,
			IList<CashReceiptEvent> CashReceiptEvents, IList<CashPaymentEvent> CashPaymentEvents)
			GetAllPaymentRelatedEventsBySales(ApiCompanyFile companyFile, int accountId, int[] saleEventIds);
	}
}
