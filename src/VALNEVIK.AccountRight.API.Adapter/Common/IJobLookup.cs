/*
 * Lookup entry for a job, marking whether it is a header.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IJobLookup : ILookup
    {
        bool IsHeader { get; set; }
    }
}
