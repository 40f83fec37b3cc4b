/*
 * Declares the inventory build repository on top of the generic query/command repository for build
 * item events, plus two internal DTOs describing a build header and its lines. The public
 * constructor wires default helpers that share one request log writer, while the internal one lets
 * helpers be supplied directly.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InventoryBuildRepository 
        : RepositoryEx4<InventoryBuild, IBuildItemEventService, IBuildItemEvent>
    {
        public InventoryBuildRepository(IApiRequestLogWriter requestLogWriter) 
            : this(new InventoryBuildRepositoryQueryHelperEx(requestLogWriter), 
                  new InventoryBuildRepositoryCommandHelper(requestLogWriter, new CommandContext()), 
                  requestLogWriter)
        {
            
        }

        /// <summary>
        /// Accepts any query and command helper matching the build entity and service types, so
        /// alternatives can be substituted without the default wiring.
        /// </summary>
        internal InventoryBuildRepository(IQueryHelperEx<InventoryBuild> queryHelper, 
                                             IRepositoryCommandHelper4<IBuildItemEvent, InventoryBuild, IBuildItemEventService> commandHelper, 
                                             IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }

    internal class InventoryBuildDto
    {
        public int RecordID { get; set; }

        public int? CategoryID { get; set; }

        public Guid UID { get; set; }

        public DateTime DateOccured { get; set; }

        public string Memo { get; set; }

        public byte[] ChangeCtr { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// The nullable AccountId allows a line without an account.
    /// </summary>
    internal class InventoryBuildLineDto
    {
        public int RecordID { get; set; }

        public int RowID { get; set; }

        public byte[] ChangeCtr { get; set; }

        public decimal UnitCount { get; set; }

        public decimal UnitAmount { get; set; }

        public decimal Amount { get; set; }

        public ItemLinkDto ItemLink { get; set; }

        public int? AccountId { get; set; }

        public JobLinkDto JobLink { get; set; }

        public string Memo { get; set; }

        public LocationLinkDto LocationLink { get; set; }
    }
}
