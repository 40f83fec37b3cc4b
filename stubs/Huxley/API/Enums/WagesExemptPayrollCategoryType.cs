// Stand-in for Huxley's kind of payroll category a wage category can be exempt from (VALNEVIK.Huxley.API.Enums).
namespace VALNEVIK.Huxley.API.Enums
{
    /// <summary>The kind of a category a wage category is exempt from.</summary>
    public enum WagesExemptPayrollCategoryType
    {
        PreTaxDeduction = 1,
        Fringe = 2
    }
}
