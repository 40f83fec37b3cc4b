/*
 * Defines the superannuation fund row shape and a repository that supports both reads and
 * commands. The repository pairs a query helper with a command helper; both are given the same
 * request log writer. Each repository instance also gets its own new CommandContext, which is
 * passed to the command helper.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Flat row shape for a fund, holding identity and change counter fields, contact details, fund
    /// type, a pay-super flag and the super product identifiers.
    /// </summary>
    public class PayrollSuperannuationFundDto
    {
        public Guid UID { get; set; }
        public int RecordId { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string Name { get; set; }
        public string EmployerMembershipNumber { get; set; }
        public string PhoneNumber { get; set; }
        public string Website { get; set; }
        public int FundType { get; set; }
        public bool IsPaySuperFund { get; set; }
        public string SuperProductAbn { get; set; }
        public string SuperProductId { get; set; }
        public string SuperProductName { get; set; }

    }

    /// <summary>
    /// Typed over the contract, the fund service interface and the fund entity interface.
    /// </summary>
    public class PayrollSuperannuationFundRepository :
        RepositoryEx4<Contracts.PayrollSuperannuationFund, ISuperannuationFundService, ISuperannuationFund>
    {
        /// <summary>
        /// A fresh CommandContext is created for each repository and is held only by its command
        /// helper.
        /// </summary>
        public PayrollSuperannuationFundRepository(IApiRequestLogWriter requestLogWriter) :
            base(new PayrollSuperannuationFundRepositoryQueryHelperEx(requestLogWriter),
                new PayrollSuperannuationFundRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter)
        { }
    }
}
