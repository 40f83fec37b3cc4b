/*
 * Exercises the version-2 timesheet, activity and activity-slip repositories against a
 * company-file fixture that each test builds in its own using block, reading the seeded sample
 * rows and then writing and checking what the store holds. Shared static links and the small
 * builders Week, Line and Entry assemble a one-week timesheet for the same employee. Codes turns a
 * thrown ValidationException into its error codes so that tests can assert on the rules. One test
 * calls the timesheet validator directly, with no fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Timesheets, activities and activity slips through their registered repositories (writes behind the licence check),
    /// then the timesheet's rules.
    /// </summary>
    public class TimesheetActivityRepositoryTests
    {
        /// <summary>
        /// Passed as the query URI to Get and GetRange; the week it names is the same week that
        /// Week builds.
        /// </summary>
        private const string SampleWeek = "http://localhost/Payroll/Timesheet?StartDate=2026-08-17&EndDate=2026-08-23";
        /// <summary>
        /// UID string of the seeded activity whose display ID is INSTALL, used both in Get calls
        /// and parsed into activity links.
        /// </summary>
        private const string Installation = "4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4a50";
        /// <summary>
        /// UID string of the one activity slip seeded in the sample file.
        /// </summary>
        private const string SampleSlip = "6b1d3f20-7a4c-4e52-8d93-1e2f3a4b5c01";
        /// <summary>
        /// These links name seeded records by UID alone, so every test that uses them depends on
        /// those UIDs existing in the fixture's sample data.
        /// </summary>
        private static readonly EmployeeLink Anna = new EmployeeLink { UID = Guid.Parse("fb369a70-4805-5800-bc62-2cf943da40e2") };
        private static readonly CustomerLink Cafe = new CustomerLink { UID = Guid.Parse("cd9dcdc2-4e07-5384-a2cb-dbaac171209f") };
        private static readonly PayrollCategoryLink BaseHourly = new PayrollCategoryLink { UID = Guid.Parse("c0a8e1f2-3b4c-4d5e-8f60-7182930a4b01") };
        private static readonly AccountLink Sales = new AccountLink { UID = Guid.Parse("bab1b36d-34d6-5301-bd7f-8ba7794da382") };
        private static readonly TaxCodeLink Gst = new TaxCodeLink { UID = Guid.Parse("fe773b96-8d09-56d7-9890-5df8bcdde110") };

        /// <summary>
        /// The resolved interface is cast to the Ex variant to reach Update and Execute; if the
        /// registration doesn't implement it, the cast throws InvalidCastException.
        /// </summary>
        private static IOperationRepositoryEx<IApiCompanyFile, Timesheet, Timesheet> Timesheets(CompanyFileFixture file)
            => (IOperationRepositoryEx<IApiCompanyFile, Timesheet, Timesheet>)file.Resolve<IOperationRepository<IApiCompanyFile, Timesheet, Timesheet>>();

        /// <summary>
        /// With no lines, Lines is an empty array rather than null, which is what the Execute call
        /// in the update test passes.
        /// </summary>
        private static Timesheet Week(params TimesheetLine[] lines)
            => new Timesheet { Employee = Anna, StartDate = new DateTime(2026, 8, 17), EndDate = new DateTime(2026, 8, 23), Lines = lines };

        /// <summary>
        /// Customer is set only when an activity is given, so a line with a null activity carries
        /// neither one; lines with an activity are the ones the update test expects to produce an
        /// activity slip.
        /// </summary>
        private static TimesheetLine Line(ActivityLink activity, params TimesheetEntry[] entries)
            => new TimesheetLine { PayrollCategory = BaseHourly, Activity = activity, Customer = activity == null ? null : Cafe, Entries = entries };

        /// <summary>
        /// day is a day of the month that Week spans, and the default Guid leaves the entry without
        /// its own UID; Entry(24, 8) therefore falls one day after the week ends.
        /// </summary>
        private static TimesheetEntry Entry(int day, decimal hours, Guid uid = default(Guid))
            => new TimesheetEntry { UID = uid, Date = new DateTime(2026, 8, day), Hours = hours };

        /// <summary>
        /// Assert.Throws fails the test if write returns normally or throws any other exception
        /// type; each result's integer code is cast back to the enum.
        /// </summary>
        private static ValidationErrorCodes[] Codes(Action write)
            => Assert.Throws<ValidationException>(write).ValidationResults.Select(r => (ValidationErrorCodes)r.Error.ErrorCode).ToArray();

        [Fact]
        public void ReadsTheSampleTimesheetWithItsEntriesAndPaidActivitySlip()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var timesheet = Timesheets(file).Get(file.CompanyFile, Anna.UID.ToString(), SampleWeek);
                var lines = timesheet.Lines.ToList();
                // Hours are summed per line in the order the lines are returned, so a reordering
                // of the lines fails this check as well.
                Assert.Equal(new[] { 16m, 2m, 3m }, lines.Select(l => l.Entries.Sum(e => e.Hours)).ToArray());
                Assert.Equal("J100", lines[1].Job.Number);
                Assert.Equal(new[] { "Installation", "Harbour Cafe" }, new[] { lines[2].Activity.Name, lines[2].Customer.Name });
                // Single fails unless GetRange returns exactly one timesheet for the week.
                Assert.Equal("Anna Nguyen", Timesheets(file).GetRange(file.CompanyFile, SampleWeek).Single().Employee.Name);
            }
        }

        [Fact]
        public void UpdatesATimesheetReplacingItsUnpaidEntriesAndSlips()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var updated = Timesheets(file).Update(file.CompanyFile,
                    Week(Line(null, Entry(17, 7.5m), Entry(19, 8)), Line(new ActivityLink { UID = Guid.Parse(Installation) }, Entry(20, 4))), new OperationContext());

                Assert.Equal(new[] { 15.5m, 4m }, updated.Lines.Select(l => l.Entries.Sum(e => e.Hours)).ToArray());
                Assert.Equal(2, file.Rows("TimesheetEntry").Count);
                var slip = file.Rows("ActivitySlip").Single();
                // UnitCount 4 comes from the activity line's hours, and the rate of 85 equals the
                // seeded activity's rate checked in ReadsTheSampleActivities.
                Assert.Equal(new[] { 4m, 85m }, new[] { (decimal)slip["UnitCount"], (decimal)slip["Rate"] });

                var byDisplayId = Line(new ActivityLink { UID = Guid.Parse(Installation) }, Entry(21, 2));
                byDisplayId.Customer = new CustomerLink { DisplayID = "CUS001" };
                Timesheets(file).Update(file.CompanyFile, Week(byDisplayId), new OperationContext());
                Assert.Equal(1, (int)file.Rows("ActivitySlip").Single()["CustomerId"]);
                // Timesheets don't support Execute, even for an empty week.
                Assert.Throws<NotSupportedException>(() => Timesheets(file).Execute(file.CompanyFile, Week()));
            }
        }

        [Fact]
        public void ReadsTheSampleActivities()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var activities = file.Repository3<Activity>().GetRange(file.CompanyFile).ToList();
                // Asserts both the count and the order of the display IDs that GetRange returns.
                Assert.Equal(new[] { "CONSULT", "INSTALL" }, activities.Select(a => a.DisplayID).ToArray());
                var installation = file.Repository3<Activity>().Get(file.CompanyFile, Installation);
                Assert.Equal(new object[] { ActivityType.Time, "Hour", ActivityStatus.Chargeable, 85m, "4-4100" },
                    new object[] { installation.Type, installation.UnitOfMeasurement, installation.Status, installation.ChargeableDetails.ActivityRateExcludingTax, installation.ChargeableDetails.IncomeAccount.DisplayID });
            }
        }

        [Fact]
        public void CreatesAndUpdatesAnActivityAndKeepsTheTypeOfOneInUse()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var activities = file.Repository3<Activity>();
                var created = activities.Save(file.CompanyFile, new OperationContext(), new Activity
                {
                    DisplayID = "PARTS", Name = "Parts", IsActive = true, Type = ActivityType.Item, UnitOfMeasurement = "Box", Status = ActivityStatus.Chargeable,
                    ChargeableDetails = new ChargeableDetails { IncomeAccount = Sales, TaxCode = Gst, Rate = ChargeableDetailsRate.PerActivity, ActivityRateExcludingTax = 12.5m }
                });
                Assert.Equal(new object[] { ActivityType.Item, "Box", 12.5m }, new object[] { created.Type, created.UnitOfMeasurement, created.ChargeableDetails.ActivityRateExcludingTax });

                // Once the activity is non-chargeable, the returned activity is expected to have
                // null ChargeableDetails even though the object passed in still has them.
                created.Status = ActivityStatus.NonChargeable;
                created.Name = "Spare parts";
                var updated = activities.Save(file.CompanyFile, new OperationContext(), created);
                Assert.Equal("Spare parts", updated.Name);
                Assert.Null(updated.ChargeableDetails);

                // The seeded activity is referenced by the seeded timesheet and slip, so changing
                // its type is expected to be refused with ConflictingStateToComplete.
                var installation = activities.Get(file.CompanyFile, Installation);
                installation.Type = ActivityType.Item;
                Assert.Contains(ValidationErrorCodes.ConflictingStateToComplete, Codes(() => activities.Save(file.CompanyFile, new OperationContext(), installation)));
            }
        }

        [Fact]
        public void ReadsTheSampleActivitySlip()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var slip = file.Repository4<ActivitySlip>().Get(file.CompanyFile, SampleSlip);
                Assert.Equal(new[] { "00000001", "Installation", "Anna Nguyen", "Harbour Cafe", "Base Hourly" },
                    new[] { slip.DisplayID, slip.Activity.Name, slip.Provider.Name, slip.Customer.Name, slip.HourlySalaryPayrollCategory.Name });
                Assert.Equal(ContactType.Employee, slip.Provider.Type);
                Assert.Single(file.Repository4<ActivitySlip>().GetRange(file.CompanyFile));
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAnActivitySlip()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var slips = file.Repository4<ActivitySlip>();
                // The new slip gets the next display number after the seeded 00000001, padded to
                // eight digits; no payroll category is given, so HourlySalaryPayrollCategory stays
                // null.
                var created = slips.SaveByUid(file.CompanyFile, new ActivitySlip
                {
                    Date = new DateTime(2026, 9, 2), Activity = new ActivityLink { UID = Guid.Parse(Installation) }, Customer = Cafe,
                    Provider = new ContactLink { UID = Anna.UID }, UnitCount = 2, Rate = 85
                }, true);
                Assert.Equal(new object[] { "00000002", 2m, null }, new object[] { created.DisplayID, created.UnitCount, created.HourlySalaryPayrollCategory });

                created.UnitCount = 5;
                Assert.Equal(5, slips.SaveByUid(file.CompanyFile, created, true).UnitCount);

                // After Delete, Get is expected to return null for the UID rather than throw.
                slips.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                Assert.Null(slips.Get(file.CompanyFile, created.UID.ToString()));
            }
        }

        [Fact]
        public void RefusesATimesheetEndingBeforeItStartsOrWithEntriesOfTheSameUid()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The end date is moved one day before the start date.
                var backwards = Week(Line(null, Entry(17, 8)));
                backwards.EndDate = new DateTime(2026, 8, 16);
                Assert.Contains(ValidationErrorCodes.Timesheet_StartDate_EndDate_Invalid, Codes(() => Timesheets(file).Update(file.CompanyFile, backwards, new OperationContext())));

                var uid = Guid.NewGuid();
                // Two entries share one UID, which the update must refuse.
                var twice = Week(Line(null, Entry(17, 8, uid), Entry(18, 8, uid)));
                Assert.Contains(ValidationErrorCodes.Timesheet_Entry_Uids_Not_Unique, Codes(() => Timesheets(file).Update(file.CompanyFile, twice, new OperationContext())));
                // After both refusals the table still holds 3 entry rows, showing that a failed
                // validation left the stored data unchanged.
                Assert.Equal(3, file.Rows("TimesheetEntry").Count);
            }
        }

        [Fact]
        public void FindsAnEntryOutsideTheTimesheetsDates()
        {
            // TimesheetValidator is called statically, so no company file is needed.
            var timesheet = Week();
            // The week's last day passes, so the end date counts as inside the range; the next day
            // yields Timesheet_Entry_Date_Invalid.
            Assert.Empty(TimesheetValidator.ValidateEntryDateIsInDateRange(timesheet, Entry(23, 8), "Lines[0].Entries[0]"));
            Assert.Equal(ValidationErrorCodes.Timesheet_Entry_Date_Invalid,
                (ValidationErrorCodes)TimesheetValidator.ValidateEntryDateIsInDateRange(timesheet, Entry(24, 8), "Lines[0].Entries[0]").Single().Error.ErrorCode);
        }

        [Fact]
        public void RefusesActivitySlipsNamingAnUnknownActivity()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // A fresh random UID is assumed to match no activity in the file.
                var unknown = new ActivityLink { UID = Guid.NewGuid() };
                // Equal, not Contains: the timesheet update must report this single code and no
                // other.
                Assert.Equal(new[] { ValidationErrorCodes.AssociatedEntityNotFound },
                    Codes(() => Timesheets(file).Update(file.CompanyFile, Week(Line(unknown, Entry(20, 4))), new OperationContext())));

                // The slip repository reports ActivitySlipActivityShouldNotBeNull for the same
                // unknown activity, possibly alongside other codes.
                Assert.Contains(ValidationErrorCodes.ActivitySlipActivityShouldNotBeNull, Codes(() => file.Repository4<ActivitySlip>().SaveByUid(file.CompanyFile,
                    new ActivitySlip { Date = new DateTime(2026, 9, 2), Activity = unknown, Customer = Cafe, Provider = new ContactLink { UID = Anna.UID }, UnitCount = 1 }, true)));
                // Only the seeded slip remains, so neither refused write added a row.
                Assert.Single(file.Rows("ActivitySlip"));
            }
        }
    }
}
