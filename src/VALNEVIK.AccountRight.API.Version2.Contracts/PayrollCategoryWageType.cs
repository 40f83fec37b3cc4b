namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of a wage payroll category: hourly (WorkHourWage, also named Hourly) or salary.
    /// </summary>
    public enum PayrollCategoryWageType
    {
        Undefined,
        WorkHourWage,
        FixedSalaryWage,
        Hourly = WorkHourWage
    }
}
