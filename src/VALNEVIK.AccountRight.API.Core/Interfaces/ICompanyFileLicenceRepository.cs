/*
 * Reads a company file's licence: whether the file is read-only, and its serial number.
 */
namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public interface ICompanyFileLicenceRepository<TCompanyFile>
    {
        bool IsReadOnly(TCompanyFile companyFile);

        string GetSerialNumber(TCompanyFile companyFile);
    }
}
