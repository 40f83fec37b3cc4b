// Stand-in for Huxley's business object line: a line of an aggregate (a journal line, a sale line, ...), by its record id.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    /// <summary>A line of an aggregate; Id is the line row's RecordId (0 for a new line).</summary>
    public interface IBusinessObjectLine : IBusinessObject
    {
    }
}
