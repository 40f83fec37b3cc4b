/*
 * No member has an explicit value, so each name's number is its position: None is 0 and
 * Lump_W_ReturnToWorkPayment is 26. Inserting or reordering members shifts the number of every
 * later name, so new members belong at the end.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The Single Touch Payroll reporting category of a payroll category.
    /// </summary>
    public enum STPCategory
    {
        /// <summary>
        /// Because None is 0, an unset field of this type reads as None.
        /// </summary>
        None,
        EmploymentTerminationPayment,
        ExemptForeignEmployment,
        FringeBenefit,
        GrossUpPaymentForTaxInst,
        GovernmentAndSchoolEducation,
        GovernmentNewEntrantsAndParentching,
        Home,
        LabourHireArrangement,
        Lump_A_BackpayAwardOrOrderOrg,
        Lump_B_UnusedLeaveFromForeignEmployer,
        Lump_D_EmploymentTerminationPayment,
        Lump_D_Taxable,
        Lump_D_GovernmentOrModifyPayment,
        NotPAYG,
        Primary,
        PSPreEmployment,
        PSPhotoTraineeship,
        ReportablePaymentsFromJobkeeper,
        Secondary,
        OtherUniformTaxable,
        WhollyPrivateIndigenousCorp,
        GovernmentAndSchoolEducationOther,
        NotReportable,
        DirectorsFees,
        Lump_E_PriorYearBackpay,
        Lump_W_ReturnToWorkPayment
    }
}
