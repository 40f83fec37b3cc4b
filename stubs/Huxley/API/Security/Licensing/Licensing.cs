// Stand-in for Huxley's licensing: the licence of a company file. The stand-in's licence is never valid, so a
// company file always reports read-only (see BusinessLayer/CompanyFile.cs); nothing changes that.
using System;

namespace VALNEVIK.Huxley.API.Security.Licensing
{
    public enum ReadOnlyStatus
    {
        NotReadOnly = 0,
        ReadOnlyNotActivated = 1,
        ReadOnlyExpired = 2
    }

    public interface ILicence
    {
        ReadOnlyStatus ReadOnlyStatus { get; }

        DateTime NextCheckDate { get; }

        string SerialNumber { get; }

        /// <summary>The id of the company file the licence is for.</summary>
        Guid? DataFileGuid { get; }
    }

    public static class Extensions
    {
        public static bool IsReadOnly(this ReadOnlyStatus status) => status != ReadOnlyStatus.NotReadOnly;
    }
}
