// Stand-in for Huxley's unit of work: an open connection to a company file's rows for a piece of work.
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Core
{
    public interface IUnitOfWork : IDisposable
    {
        CompanyFileStore Store { get; }

        bool IsReadOnly { get; }
    }

    public sealed class UnitOfWorkProvider
    {
        public IUnitOfWork GetUnitOfWork(IConnection connection, bool isReadOnly)
        {
            if (!(connection is ISAPIConnection local))
                throw new NotSupportedException("Only local company file connections can be opened here.");
            return new UnitOfWork(local.GetNewConnection().Store, isReadOnly);
        }

        private sealed class UnitOfWork : IUnitOfWork
        {
            public UnitOfWork(CompanyFileStore store, bool isReadOnly)
            {
                Store = store;
                IsReadOnly = isReadOnly;
            }

            public CompanyFileStore Store { get; private set; }

            public bool IsReadOnly { get; }

            public void Dispose()
            {
                Store = null;
            }
        }
    }
}
