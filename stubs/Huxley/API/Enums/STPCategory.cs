// Stand-in for Huxley's Single Touch Payroll category of a payroll category (VALNEVIK.Huxley.API.Enums.STPCategory).
namespace VALNEVIK.Huxley.API.Enums
{
    /// <summary>The Single Touch Payroll reporting category of a payroll category (PayrollCategory.StpCategory).</summary>
    public enum STPCategory
    {
        None = 0,
        EmploymentTerminationPayment = 1,
        ExemptForeignEmployment = 2,
        FringeBenefit = 3,
        GrossUpPaymentForTaxInst = 4,
        GovernmentAndSchoolEducation = 5,
        GovernmentNewEntrantsAndParentching = 6,
        Home = 7,
        LabourHireArrangement = 8,
        Lump_A_BackpayAwardOrOrderOrg = 9,
        Lump_B_UnusedLeaveFromForeignEmployer = 10,
        Lump_D_EmploymentTerminationPayment = 11,
        Lump_D_Taxable = 12,
        Lump_D_GovernmentOrModifyPayment = 13,
        NotPAYG = 14,
        Primary = 15,
        PSPreEmployment = 16,
        PSPhotoTraineeship = 17,
        ReportablePaymentsFromJobkeeper = 18,
        Secondary = 19,
        OtherUniformTaxable = 20,
        WhollyPrivateIndigenousCorp = 21,
        GovernmentAndSchoolEducationOther = 22,
        NotReportable = 23,
        DirectorsFees = 24,
        Lump_E_PriorYearBackpay = 25,
        Lump_W_ReturnToWorkPayment = 26
    }
}
