// Stand-in for Huxley's business object line: a line of an aggregate (a journal line, a sale line, ...), by its record id.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    /// <summary>A line of an aggregate; Id is the line row's RecordId (0 for a new line).</summary>
    public interface IBusinessObjectLine : IBusinessObject
    {
    }

    public static class BusinessObjectLineExtensions
    {
        /// <summary>True for the lines of an aggregate not saved yet: none of them has a record id.</summary>
        public static bool IsNew(this IEnumerable<IBusinessObjectLine> lines) => lines == null || lines.All(l => l.Id == 0);
    }
}
