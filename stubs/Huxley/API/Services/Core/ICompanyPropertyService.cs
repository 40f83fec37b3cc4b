// Stand-in for Huxley's company property service interface and the properties it returns.
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Services.Core
{
    public interface ICompanyPropertyService
    {
        /// <summary>The company file's value of a known property, or null when the file does not hold it.</summary>
        VALNEVIK.Huxley.API.Entities.ICompanyProperty GetProperty(KnownCompanyProperty property);
    }
}

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICompanyProperty
    {
        VALNEVIK.Huxley.API.Enums.KnownCompanyProperty Property { get; }
    }

    public interface ICompanyPropertyBool : ICompanyProperty
    {
        bool Value { get; }
    }
}

namespace VALNEVIK.Huxley.API.Enums
{
    /// <summary>The company properties callers ask for by name (CompanyProperty.Name).</summary>
    public enum KnownCompanyProperty
    {
        STPPhase2 = 1
    }
}
