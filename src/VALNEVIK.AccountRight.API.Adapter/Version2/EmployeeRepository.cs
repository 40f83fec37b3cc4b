/*
 * Exposes AccountRight employee cards through the API. EmployeeRepository wires together a query
 * helper for reads and a command helper for writes. On insert, the command helper creates the
 * employee card first. For AU files at the Level30LCPS product level or higher, with tax tables
 * loaded and a wages expense account set, it then adds an empty payroll details record for that
 * card. On reads, the query helper keeps only employee cards and left-joins their payroll details
 * row. It stores the file's product level and region in fields, which MapEntity then copies onto
 * each employee.
 */
using System.Linq;
using System.Linq.Expressions;
using LLBLGen = VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Services.API.Entities;
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using ComplianceRegion = VALNEVIK.AccountRight.API.Version2.Contracts.ComplianceRegion;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Query projection for an employee, extending the contact projection with the payroll details
    /// UID and time billing rates; any of these can be null.
    /// </summary>
    public class EmployeeDto : ContactDto
    {
        public System.Guid? EmployeePayrollDetailsUid { get; set; }

        // Required for Time Billing Info
        public decimal? BillingRate { get; set; }
        public decimal? CostPerHour { get; set; }

    }

    /// <summary>
    /// Employee Facade Repository
    /// </summary>
    public class EmployeeRepository : RepositoryEx4<Employee, ICardService, ICard>
    {
        /// <summary>
        /// Builds its own query helper, and a command helper with a new CommandContext, so each
        /// repository instance has its own helpers.
        /// </summary>
        public EmployeeRepository(IApiRequestLogWriter requestLogWriter)
            : base(new EmployeeRepositoryQueryHelperEx(requestLogWriter), new EmployeeRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter)
        { }
    }

    /// <summary>
    /// Write side for employees: maps API entities onto Huxley cards and extends insert with
    /// payroll setup.
    /// </summary>
    public class EmployeeRepositoryCommandHelper : CommandHelperBase4<ICard, Employee, ICardService, ICommandContext>
    {
        public EmployeeRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Maps the shared card fields through MapAggregate, then copies the API UID onto the card,
        /// so the Huxley record keeps the UID the client sent.
        /// </summary>
        public override ICard MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, Employee apiEntity, ICard huxleyAggregate, params object[] args)
        {
            var huxleyEmployee = (IEmployee)apiEntity.MapAggregate(companyFile, huxleyAggregate);
            ((ISAPICard)huxleyEmployee).UID = apiEntity.UID;

            return huxleyEmployee;
        }

        /// <summary>
        /// Reads the UID back through ISAPICard, the same interface used to set it during mapping.
        /// </summary>
        protected override System.Guid? GetUidFromAggregate(ICard huxleyAggregate)
        {
            return ((ISAPICard)huxleyAggregate).UID;
        }

        /// <summary>
        /// Inserts by way of the Guid-returning overload below, then reloads the employee through
        /// the surrogate key lookup using the new UID as a string. The returned entity therefore
        /// reflects what was actually stored.
        /// </summary>
        protected override Employee InsertInternal(IApiCompanyFile companyFile,ApiCompanyFile accountRightCompanyFile, Employee apiEntity, OperationContext context, Func<IApiCompanyFile, string, Employee> getEntityFromSurrogateKeyFunc, Func<ICardService, ICard> newItemFactory = null, params object[] args)
        {
            var id = InsertInternal(accountRightCompanyFile, apiEntity, context, newItemFactory, args);
            return getEntityFromSurrogateKeyFunc(accountRightCompanyFile, id.ToString());
        }

        protected override System.Guid InsertInternal(ApiCompanyFile accountRightCompanyFile, Employee apiEntity, OperationContext context, Func<ICardService, ICard> newItemFactory = null, params object[] args)
        {
            // The base insert gets a fresh OperationContext and a factory that asks the card
            // service for a new employee, so the created card is always an employee.
            var id = base.InsertInternal(accountRightCompanyFile, apiEntity, new OperationContext(),
                                    newItemFactory: service => service.GetNewEmployee(), args: args);

            // AU2P-1042: Create a new StandardPayRun as the only payrun now.
            var productLevel = CompanyFileHelper.GetProductLevel(accountRightCompanyFile);
            var region = CompanyFileHelper.GetComplianceRegion(accountRightCompanyFile);

            // The payroll record is only created when all three conditions hold: product level at
            // or above Level30LCPS, the AU region, and tax tables loaded for the file. Otherwise
            // the employee is saved without payroll details.
            if (productLevel >= ProductLevelType.Level30LCPS && region == ComplianceRegion.AU && this.CommandContext.SurrogateKeyHelper.TaxTablesLoaded(accountRightCompanyFile))
            {
                int? wagesExpenseAccountID = this.CommandContext.DefaultAccountHelper.GetWagesExpenseAccountId(accountRightCompanyFile);

                // With no default wages expense account configured, the payroll details record is
                // skipped and the employee still exists.
                if (wagesExpenseAccountID.HasValue)
                {
                    IEmployeePayrollDetailsService employeePayrollService = accountRightCompanyFile.CreateService<IEmployeePayrollDetailsService>();
                    var employeePayrollDetails = employeePayrollService.GetNewItem();
                    // The card id is looked up from the UID just inserted; if the lookup finds
                    // nothing, GetValueOrDefault gives 0.
                    employeePayrollDetails.EmployeeId = this.CommandContext.SurrogateKeyHelper.GetCardId(accountRightCompanyFile, id).GetValueOrDefault();

                    employeePayrollService.InsertItem(employeePayrollDetails);
                }
            }

            return id;
        }
    }

    internal partial class EmployeeRepositoryQueryHelperEx : ContactRepositoryQueryHelperBaseEx<Employee, EmployeeDto>
    {
        /// <summary>
        /// Set per fetch in GetEntities and read by MapEntity for each row, so they hold the values
        /// of the most recent fetch.
        /// </summary>
        private ProductLevelType _productLevel;
        private ComplianceRegion _productRegion;

        public EmployeeRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {}

        protected override IPredicate FilterAllowedCardTypes()
        {
            return CardFields.CardType == CardType.Employee;
        }

        /// <summary>
        /// Reads product level and region before calling the base fetch, so that MapEntity, which
        /// runs during that fetch, has them available.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<Employee> GetEntities(
            ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            _productLevel = CompanyFileHelper.GetProductLevel(apiCompanyFile);
            _productRegion = CompanyFileHelper.GetComplianceRegion(apiCompanyFile);
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override void MapEntity(Employee entity, EmployeeDto x, VALNEVIK.Huxley.API.Configuration.ComplianceRegion region)
        {
            base.MapEntity(entity, x, region);
            // Payroll details and standard pay links both use the payroll details UID and are null
            // when the left join found no payroll row. The payment details link instead reuses the
            // card's own UID.
            entity.EmployeePayrollDetails = x.EmployeePayrollDetailsUid.HasValue ? new EmployeePayrollDetailsLink() { UID = x.EmployeePayrollDetailsUid.Value } : null;
            entity.EmployeePaymentDetails = new EmployeePaymentDetailsLink() { UID = x.UID };
            entity.EmployeeStandardPay = x.EmployeePayrollDetailsUid.HasValue ? new EmployeeStandardPayLink() { UID = x.EmployeePayrollDetailsUid.Value } : null;
            // Missing billing rate or cost per hour becomes zero, so time billing details are
            // never null.
            entity.TimeBillingDetails = new EmployeeTimeBillingInfo()
                                        {CostPerHour = x.CostPerHour.GetValueOrDefault(decimal.Zero),EmployeeBillingRateExcludingTax =
                                        x.BillingRate.GetValueOrDefault(decimal.Zero)};
            entity.ProductLevel = _productLevel;
            entity.ProductRegion = _productRegion;
        }

        /// <summary>
        /// Creates a projection for the mapping of a raw entity to a custom type
        /// </summary>
        /// <returns>A function that and a expression that will be able to project raw data in to an Employee</returns>
        protected override Expression<Func<EmployeeDto>> CombinedExpression()
        {
            // Merges the contact projection from the base with the employee-specific one into a
            // single projection expression.
            var returnExpression = new Combiner<EmployeeDto>(base.CombinedExpression(),EmployeeExpression());
            return returnExpression.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(LLBLGen.FactoryClasses.QueryFactory factory,
                                                                       IJoinOperand currentJoinOperand)
        {		
            // A left join keeps employees that have no payroll details row; their payroll columns
            // come back null, which gives a null EmployeePayrollDetailsUid.
            return currentJoinOperand.LeftJoin(factory.EmployeePayrollDetail)
                                              .On(EmployeePayrollDetailFields.EmployeeId == CardFields.RecordId);
        }
    }
}
