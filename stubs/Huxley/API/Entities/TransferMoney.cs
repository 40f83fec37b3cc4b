// Stand-in for Huxley's transfer money event (an amount moved from one account to another), the faces of a business
// document it is seen through, its service, and its container and container service.
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Core
{
    /// <summary>An object saved with a row version (change counter).</summary>
    public interface IRowVersion
    {
        byte[] ChangeCtr { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>Money moved from an account (FromAccountId) to another (ToAccountId).</summary>
    public interface ITransferMoneyEvent : IAggregateRoot, IRowVersion, IBusinessDocument
    {
        decimal Amount { get; set; }

        int? FromAccountId { get; set; }

        int? ToAccountId { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ITransferMoneyEventService : IBusinessObjectService<ITransferMoneyEvent>
    {
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>A transfer of money to insert (record id 0) or update.</summary>
    public class TransferMoneyEventContainer
    {
        public ITransferMoneyEvent TransferMoneyEvent { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITransferMoneyEventContainerService
    {
        /// <summary>Saves the container's transfer (validation errors throw a HuxleyValidationException): its record id.</summary>
        void ProcessContainer(TransferMoneyEventContainer container, bool warningsAsErrors, out int? updatedId);
    }
}
