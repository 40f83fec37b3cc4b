// Stand-in for Huxley's licence service of a cloud company file (making the file writable again when its
// subscription is active). It has no implementation here: cloud files cannot be opened, and the stand-in licence
// always reports a file read-only. Reads and writes no rows.
namespace VALNEVIK.Huxley.API.Services.CompanyFile
{
    public interface ILicenceService
    {
        void MakeFileReadWritable();
    }
}
