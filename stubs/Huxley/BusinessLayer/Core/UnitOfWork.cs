// Stand-in for Huxley's unit of work: an open connection to a company file's rows for a piece of work (a data session).
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Core
{
    public interface IUnitOfWork : IDataSession, IDisposable
    {
        CompanyFileStore Store { get; }

        bool IsReadOnly { get; }

        /// <summary>Writes the company file's rows to the file; a read-only unit of work refuses.</summary>
        void SubmitChanges();
    }

    public sealed class UnitOfWorkProvider
    {
        public IUnitOfWork GetUnitOfWork(IConnection connection, bool isReadOnly)
        {
            if (!(connection is ISAPIConnection local))
                throw new NotSupportedException("Only local company file connections can be opened here.");
            return new UnitOfWork(local.GetNewConnection().Store, isReadOnly);
        }

        /// <summary>A unit of work on the rows of the store.</summary>
        internal static IUnitOfWork For(CompanyFileStore store, bool isReadOnly) => new UnitOfWork(store, isReadOnly);

        private sealed class UnitOfWork : IUnitOfWork
        {
            public UnitOfWork(CompanyFileStore store, bool isReadOnly)
            {
                Store = store;
                IsReadOnly = isReadOnly;
            }

            public CompanyFileStore Store { get; private set; }

            public bool IsReadOnly { get; }

            public void SubmitChanges()
            {
                if (Store == null)
                    throw new ObjectDisposedException(nameof(IUnitOfWork));
                if (IsReadOnly)
                    throw new InvalidOperationException("A read-only unit of work cannot submit changes.");
                lock (Store.SyncRoot)
                    Store.Save();
            }

            public void Dispose()
            {
                Store = null;
            }
        }
    }
}
