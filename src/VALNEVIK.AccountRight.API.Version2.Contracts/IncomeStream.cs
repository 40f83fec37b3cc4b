namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The income stream an employee's pay is reported under (single touch payroll).
    /// </summary>
    public enum IncomeStream
    {
        Salary_and_Wages,
        Alienated_Personal_Services_Income,
        Closely_Held_Payees_Business,
        Normal_Business,
        Australian_Business_Number
    }
}
