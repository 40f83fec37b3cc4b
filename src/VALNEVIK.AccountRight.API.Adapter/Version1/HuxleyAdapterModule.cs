/*
 * Autofac module that wires up the adapter's services. It registers the local application, the
 * company file instantiator and the company file, then maps each repository to the contract
 * interface it serves. Full IRepository registrations are separate from read-only
 * IReadableRepository ones. Neither registration gives a lifetime, so Autofac's default of a new
 * instance per dependency applies.
 */
using Autofac;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version1.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class HuxleyAdapterModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // AsSelf lets callers resolve either the interface or the concrete type.
            builder.RegisterType<ApiLocalApplication>()
                .As<IApiApplication>()
                .AsSelf();
            builder.RegisterType<CompanyFileInstantiatorLocal>()
                .As<ICompanyFileInstantiator>()
                .AsSelf();

            builder.RegisterType<ApiCompanyFile>().As<IApiCompanyFile>();

            // Resolving ApiCompanyFile goes through the IApiCompanyFile registration and casts the
            // result. If that interface is ever registered to another type, this resolve throws an
            // invalid cast.
            builder.Register(c => (ApiCompanyFile)c.Resolve<IApiCompanyFile>());

            RegisterRepositories(builder);

            // Runs last, after all registrations have been added.
            base.Load(builder);
        }

        /// <summary>
        /// Each repository is keyed by contract type with string ids. Consumers must ask for the
        /// exact interface listed here, readable or full, or resolution fails.
        /// </summary>
        protected void RegisterRepositories(ContainerBuilder builder)
        {
            builder.RegisterType<CustomerRepository>().As<IRepository<IApiCompanyFile, Customer, string>>();

            builder.RegisterType<SupplierRepository>().As<IRepository<IApiCompanyFile, Supplier, string>>();

            builder.RegisterType<EmployeeRepository>().As<IRepository<IApiCompanyFile, Employee, string>>();

            builder.RegisterType<PersonalCardRepository>().As<IRepository<IApiCompanyFile, PersonalCard, string>>();

            builder.RegisterType<AccountRepository>().As<IRepository<IApiCompanyFile, Account, string>>();

            builder.RegisterType<AccountingPropertiesRepository>().As<IReadableRepository<IApiCompanyFile, AccountingProperties, string>>();

            builder.RegisterType<LinkedAccountsRepository>().As<IReadableRepository<IApiCompanyFile, LinkedAccount, string>>();

            builder.RegisterType<GeneralJournalRepository>()
                .As<IRepository<IApiCompanyFile, GeneralJournal, string>>();

            builder.RegisterType<JournalTransactionRepository>()
                .As<IReadableRepository<IApiCompanyFile, JournalTransaction, string>>();

            builder.RegisterType<AccountRegisterRepository>().As<IReadableRepository<IApiCompanyFile, AccountRegister, string>>();

            builder.RegisterType<TaxCodeRepository>().As<IRepository<IApiCompanyFile, TaxCode, string>>();

            builder.RegisterType<CategoryRepository>().As<IRepository<IApiCompanyFile, Category, string>>();

            builder.RegisterType<ContactRepository>().As<IReadableRepository<IApiCompanyFile, Contact, string>>();

            // The licence repository uses its own interface rather than the generic repository
            // shape.
            builder.RegisterType<CompanyFileLicenceRepository>()
                .As<ICompanyFileLicenceRepository<IApiCompanyFile>>();
        }
    }
}
