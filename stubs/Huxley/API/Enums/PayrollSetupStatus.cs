// Stand-in for Huxley's payroll set-up status: what is missing before pays can be recorded (none: Setup).
using System;

namespace VALNEVIK.Huxley.API.Enums
{
    [Flags]
    public enum PayrollSetupStatus
    {
        Setup = 0,
        PayrollTaxTableNotLoaded = 1,
        StatutoryInformationNotSetup = 2,
        LinkedAccountsNotSetup = 4
    }
}
