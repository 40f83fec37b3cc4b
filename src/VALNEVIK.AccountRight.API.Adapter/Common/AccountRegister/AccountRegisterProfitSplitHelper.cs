/*
 * Redistributes each month's current earnings register amounts across partner earnings accounts,
 * following profit split allocations, and changes the passed register list in place.
 * AdjustRegistersForProfitSplit first snapshots the current earnings registers. It then adds
 * zeroed registers for partner accounts, and their parent chains, that have none for that month.
 * Only after that does it move amounts, because the move finds partner registers with First and
 * would throw without them. Amounts travel through the immutable register and adjustment types
 * below. A change to a register is repeated up its parent chain, as far as parents are found among
 * that month's registers.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;

namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    public class AccountRegisterProfitSplitHelper
    {
	    /// <summary>
	    /// Immutable pair of an original amount and what is still left to hand out. AdjustRemaining
	    /// returns a new entry and never alters FullAmount, so shares can always be taken from the
	    /// original figure.
	    /// </summary>
	    private class ProfitSplitRegisterEntry
	    {
		    public decimal FullAmount { get; private set; }
		    public decimal RemainingAmount { get; private set; }

		    public ProfitSplitRegisterEntry(decimal amount) : this(amount, amount)
		    {
		    }

		    private ProfitSplitRegisterEntry(decimal fullAmount, decimal remainingAmount)
		    {
			    this.FullAmount = fullAmount;
			    this.RemainingAmount = remainingAmount;
		    }

		    public ProfitSplitRegisterEntry AdjustRemaining(decimal adjustment) =>
			    new ProfitSplitRegisterEntry(this.FullAmount, this.RemainingAmount + adjustment);
	    }

	    /// <summary>
	    /// Tracks allocation progress for the four amount columns of one current earnings register.
	    /// Each AdjustRemaining call yields a new instance, so the caller must keep the returned
	    /// value.
	    /// </summary>
	    private class ProfitSplitRegister
	    {
		    public ProfitSplitRegisterEntry Activity { get; private set; }
		    public ProfitSplitRegisterEntry Activity13Period { get; private set; }
		    public ProfitSplitRegisterEntry Adjustment { get; private set; }
		    public ProfitSplitRegisterEntry Adjustment13Period { get; private set; }

		    public ProfitSplitRegister(decimal activity, decimal activity13Period, decimal adjustment,
			    decimal adjustment13Period)
		    {
			    this.Activity = new ProfitSplitRegisterEntry(activity);
			    this.Activity13Period = new ProfitSplitRegisterEntry(activity13Period);
			    this.Adjustment = new ProfitSplitRegisterEntry(adjustment);
			    this.Adjustment13Period = new ProfitSplitRegisterEntry(adjustment13Period);
		    }

		    /// <summary>
		    /// Used only by the object initializer in AdjustRemaining, which sets all four entries.
		    /// </summary>
		    private ProfitSplitRegister()
		    {
		    }

		    /// <summary>
		    /// Subtracts the adjustment from each remaining amount. For example, Activity remaining
		    /// at 1000 minus an Activity adjustment of 333.33 leaves 666.67.
		    /// </summary>
		    public ProfitSplitRegister AdjustRemaining(ProfitSplitRegisterAdjustment adjustment) =>
			    new ProfitSplitRegister
			    {
				    Activity = this.Activity.AdjustRemaining(-adjustment.Activity),
				    Activity13Period = this.Activity13Period.AdjustRemaining(-adjustment.Activity13Period),
				    Adjustment = this.Adjustment.AdjustRemaining(-adjustment.Adjustment),
				    Adjustment13Period = this.Adjustment13Period.AdjustRemaining(-adjustment.Adjustment13Period)
			    };

		    /// <summary>
		    /// What has not yet been handed out. It becomes the last allocation's share, so the
		    /// shares add up to the full amounts despite rounding.
		    /// </summary>
		    public ProfitSplitRegisterAdjustment RemainingAdjustment() =>
			    new ProfitSplitRegisterAdjustment(this.Activity.RemainingAmount,
				    this.Activity13Period.RemainingAmount, this.Adjustment.RemainingAmount,
				    this.Adjustment13Period.RemainingAmount);

		    /// <summary>
		    /// The untouched original amounts, inverted later to take the whole distributed total
		    /// off the current earnings register.
		    /// </summary>
		    public ProfitSplitRegisterAdjustment FullAdjustment() =>
			    new ProfitSplitRegisterAdjustment(this.Activity.FullAmount, this.Activity13Period.FullAmount,
				    this.Adjustment.FullAmount, this.Adjustment13Period.FullAmount);
	    }

	    /// <summary>
	    /// Four deltas, one per amount column, which AdjustAccountRegisterAmounts adds to a
	    /// register and its parents.
	    /// </summary>
	    private class ProfitSplitRegisterAdjustment
	    {
		    public decimal Activity { get; private set; }
		    public decimal Activity13Period { get; private set; }
		    public decimal Adjustment { get; private set; }
		    public decimal Adjustment13Period { get; private set; }

		    public ProfitSplitRegisterAdjustment(decimal activity, decimal activity13Period, decimal adjustment,
			    decimal adjustment13Period)
		    {
			    this.Activity = activity;
			    this.Activity13Period = activity13Period;
			    this.Adjustment = adjustment;
			    this.Adjustment13Period = adjustment13Period;
		    }

		    public ProfitSplitRegisterAdjustment Invert() =>
			    new ProfitSplitRegisterAdjustment(-this.Activity, -this.Activity13Period, -this.Adjustment,
				    -this.Adjustment13Period);
	    }

	    /// <summary>
	    /// Account metadata keyed by account RecordId. Every lookup uses the indexer, so a register
	    /// or allocation whose account is absent throws KeyNotFoundException.
	    /// </summary>
	    private readonly IDictionary<int, AccountLightDto> _accounts;
        /// <summary>
        /// Supplies the current earnings account id, the profit splits and their allocations.
        /// </summary>
        private readonly IAccountRegisterProfitSplitContext _databaseHelper;

        public AccountRegisterProfitSplitHelper(IDictionary<int, AccountLightDto> accounts,
            IAccountRegisterProfitSplitContext databaseHelper)
        {
            this._accounts = accounts;
            this._databaseHelper = databaseHelper;
        }

        public void AdjustRegistersForProfitSplit(IList<AccountRegisterDto> collection)
        {
            // If any guard returns early, the list is left unchanged. The ProfitSplits guard
            // returns unless Maybe reports Any as true; GetRelatedProfitSplitAllocations relies on
            // this before calling First.
            if (this._databaseHelper.CurrentEarningsAcountId == null) return;

            if (!this._databaseHelper.ProfitSplits.Maybe(a => a.Any(), false)) return;

            if (!this._databaseHelper.ProfitSplitAllocations.Maybe(a => a.Any(), false)) return;

            // ToArray takes a snapshot, because BuildVirtualAccountRegisters adds to collection
            // and a lazy Where would otherwise be enumerated while it changes.
            var currentEarningsRegisters = collection
                .Where(r => r.AccountId == this._databaseHelper.CurrentEarningsAcountId).ToArray();

            // Must run first, since AdjustPartnerAccounts throws if a partner has no register for
            // the month.
            this.BuildVirtualAccountRegisters(collection, currentEarningsRegisters);

            this.AdjustRegistersByProfitSplit(collection, currentEarningsRegisters);
        }

        private void AdjustRegistersByProfitSplit(IList<AccountRegisterDto> collection,
            IEnumerable<AccountRegisterDto> currentEarningsRegisters)
        {
            foreach (var currentEarningsRegister in currentEarningsRegisters)
            {
                var splitRelatedProfitSplitAllocations =
                    this.GetRelatedProfitSplitAllocations(currentEarningsRegister).ToList();

                if (splitRelatedProfitSplitAllocations.Count == 0) continue;

                var earningsRegister = currentEarningsRegister;
                // Registers whose account has AcctType 3 in the same year and month. Partner
                // lookups and all parent propagation search only this list, so an adjustment stops
                // at the first parent outside it.
                var earningsRegisters = collection
                    .Where(a => this._accounts[a.AccountId].AcctType == 3 && a.Year == earningsRegister.Year &&
                                a.Month == earningsRegister.Month).ToList();

                if (earningsRegisters.Count == 0) continue;

                var originalAmounts = new ProfitSplitRegister(currentEarningsRegister.Activity,
                    currentEarningsRegister.Activity13Period, currentEarningsRegister.Adjustment,
                    currentEarningsRegister.Adjustment13Period);

                // Hands out shares to the partners. The returned register still holds the original
                // full amounts, since only remaining amounts change.
                var adjustedAmounts = this.AdjustPartnerAccounts(splitRelatedProfitSplitAllocations, earningsRegisters,
                    originalAmounts);

                // Partners received exactly the full amounts in total, with the last taking the
                // remainder. Subtracting the full amounts therefore moves that total off the
                // current earnings register and its parents. Example: Activity 1000 split 40% and
                // then the remainder gives partners 400 and 600, and 1000 is taken from the
                // current earnings register.
                this.AdjustAccountRegisterAmounts(currentEarningsRegister, earningsRegisters,
                    adjustedAmounts.FullAdjustment().Invert());
            }
        }

        private IEnumerable<ProfitSplitAllocationDto> GetRelatedProfitSplitAllocations(
            AccountRegisterDto currentEarningsRegister)
        {
            // Each register is matched by the first day of its month; Year and Month must form a
            // valid date or DateTime throws.
            var date = new System.DateTime(currentEarningsRegister.Year, currentEarningsRegister.Month, 1);

			// Picks the split whose fiscal range holds the date, with the start inclusive and the
			// end exclusive. Failing that, it falls back to the first split in the list when the
			// date is at or after that split's end; otherwise there is no split. Example:
			// FiscalYear Y with LastFiscalMonth 6 covers month 7 of Y−1 through month 6 of Y, so
			// month 7 of Y matches only through the fallback.
			var split = this._databaseHelper.ProfitSplits.FirstOrDefault(ps => ps.StartOfFiscalYear <= date && date < ps.EndOfFiscalYear) ??
                        (this._databaseHelper.ProfitSplits.First().EndOfFiscalYear <= date
                            ? this._databaseHelper.ProfitSplits.First()
                            : null);

            // With no split there are no allocations, so the register gets no virtual registers
            // and no adjustment.
            if (split == null)
            {
                return Enumerable.Empty<ProfitSplitAllocationDto>();
            }

            // Ordered by LineNumber because AdjustPartnerAccounts gives the remainder to whichever
            // allocation comes last. The query is lazy and is re-read on each enumeration.
            var splitAllocations = this._databaseHelper.ProfitSplitAllocations
                .Where(dto => dto.ProfitSplitRecordId == split.RecordId).OrderBy(dto => dto.LineNumber);

            return splitAllocations;
        }

        private ProfitSplitRegister AdjustPartnerAccounts(IList<ProfitSplitAllocationDto> splitAllocations,
            IList<AccountRegisterDto> equityAccounts, ProfitSplitRegister register)
        {
            // Each partner except the last gets its calculated share of the full amounts, not of
            // what remains. The last gets everything still remaining, and its own AllocationType
            // and AllocationValue are ignored. Example: Activity 1000 with a first line of 33.333%
            // gives 333.33 after rounding, leaving 666.67 for the last partner.
            for (var i = 0; i < splitAllocations.Count; i++)
            {
                var allocation = splitAllocations[i];
                // First throws unless a register for the allocation's account is in
                // equityAccounts; the virtual registers built earlier supply one when the month
                // had none.
                var partnerEarningsRegister =
                    equityAccounts.First(a => a.AccountId == allocation.CurrentEarningsAccountRecordId);

                if (i < splitAllocations.Count - 1)
                {
                    var adjustment = CalculatePartnerAdjustment(allocation, register);

                    this.AdjustAccountRegisterAmounts(partnerEarningsRegister, equityAccounts, adjustment);
                    // Reassigned because ProfitSplitRegister is immutable; without this the
                    // remainder would never shrink.
                    register = register.AdjustRemaining(adjustment);
                }
                else
                {
                    // The last allocation adds whatever is left over to the remaining account
                    this.AdjustAccountRegisterAmounts(partnerEarningsRegister, equityAccounts, register.RemainingAdjustment());
                }
            }

            return register;
        }

        private void AdjustAccountRegisterAmounts(AccountRegisterDto account, IEnumerable<AccountRegisterDto> accounts,
            ProfitSplitRegisterAdjustment adjustment)
        {
            // Adds the deltas to this register, then recurses to the parent account's register
            // within accounts, stopping when none is found.
            account.Activity += adjustment.Activity;
            account.Activity13Period += adjustment.Activity13Period;
            account.Adjustment += adjustment.Adjustment;
            account.Adjustment13Period += adjustment.Adjustment13Period;

            var list = accounts.ToList();

            // A null ParentAccountId becomes 0, so the chain ends unless some register has
            // AccountId 0.
            var parentRegister = list.FirstOrDefault(
				(x) => x.AccountId == this._accounts[account.AccountId].ParentAccountId.GetValueOrDefault());

            if (parentRegister != null)
            {
                this.AdjustAccountRegisterAmounts(parentRegister, list, adjustment);
            }
        }

        private void BuildVirtualAccountRegisters(IList<AccountRegisterDto> collection,
            IEnumerable<AccountRegisterDto> currentEarningsRegisters)
        {
            // For each month's current earnings register, gives every allocated partner account a
            // zeroed register for that month if it lacks one.
            foreach (var cer in currentEarningsRegisters)
            {
                var splitRelatedProfitSplitAllocations = this.GetRelatedProfitSplitAllocations(cer);

                foreach (var splitAllocation in splitRelatedProfitSplitAllocations)
                {
                    var account = this._accounts[splitAllocation.CurrentEarningsAccountRecordId];

                    // Skips partners that already have a register for that month, so repeated
                    // allocations to the same account add only one register.
                    if (collection.Any(r => r.AccountId == account.RecordId && r.Month == cer.Month && r.Year == cer.Year))
                    {
                        continue;
                    }

                    // The new register reuses the current earnings register's ChangeCtr and gets
                    // negative pseudo ids.
                    var virtualCurrentEarningsRegister = BuildAccountRegisterEntity(cer, account, cer.ChangeCtr);

                    collection.Add(virtualCurrentEarningsRegister);
                    BuildParentAccountRegisters(collection, virtualCurrentEarningsRegister, cer);
                }
            }
        }

        private void BuildParentAccountRegisters(IList<AccountRegisterDto> collection,
            AccountRegisterDto virtualRegister, AccountRegisterDto currentEarningsRegister)
        {
            // Walks up the account hierarchy, adding a zeroed register for each ancestor that
            // lacks one in that month. It stops at a root or at the first ancestor that already
            // has a register.
            var parentAccountId = this._accounts[virtualRegister.AccountId].ParentAccountId;

            if (parentAccountId == null)
            {
                return;
            }

            var parentRegister = collection.FirstOrDefault(e => e.AccountId == parentAccountId
                                                                && e.Year == virtualRegister.Year &&
                                                                e.Month == virtualRegister.Month);

            if (parentRegister == null)
            {
                // Takes year and month from the current earnings register and ChangeCtr from the
                // child, which is the same value along the whole chain.
                parentRegister = BuildAccountRegisterEntity(currentEarningsRegister,
                    this._accounts[parentAccountId.Value], virtualRegister.ChangeCtr);

                collection.Add(parentRegister);
                BuildParentAccountRegisters(collection, parentRegister, currentEarningsRegister);
            }
        }

        private static AccountRegisterDto BuildAccountRegisterEntity(AccountRegisterDto currentEarningsRegister,
            AccountLightDto accountLight, byte[] changeCtr)
        {
            // All four amounts start at zero, so the register carries only what the split adds to
            // it.
            return new AccountRegisterDto
            {
                UID = BuildPseudoAccountRegisterUid(accountLight.RecordId, currentEarningsRegister.Year,
                    currentEarningsRegister.Month),
                RecordId = BuildPseudoAccountRegisterRecordId(accountLight.RecordId, currentEarningsRegister.Year,
                    currentEarningsRegister.Month),
                Month = currentEarningsRegister.Month,
                Year = currentEarningsRegister.Year,
                Activity = decimal.Zero,
                Activity13Period = decimal.Zero,
                Adjustment = decimal.Zero,
                Adjustment13Period = decimal.Zero,
                AccountId = accountLight.RecordId,
                ChangeCtr = changeCtr
            };
        }

        /// <summary>
        /// Yay for hacks, allows us to use the RecordID (aka Surrogate key) of an account that isn't in the database
        /// Binary Layout is:
        ///		Bits 20 and up: Year (YY), bits 16-19: Month, bits 0-15: Account ID
        ///	By ensuring this is a negative number we can indentify it as fake and generate the correct GUID from it
        /// </summary>
        private static int BuildPseudoAccountRegisterRecordId(int accountId, int year, int month)
        {
            // Example: accountId 5, month 7 and a year ending in 23 give 23<<20 = 24117248, OR
            // 7<<16 = 458752, OR 5, which is 24576005, returned as -24576005. The layout holds for
            // account ids below 65536, since larger ones reach into the month bits.
            year = year % 100; // only take the YY part of the YYYY value
            return -((year << 20) | (month << 16) | accountId);
        }

        private static System.Guid BuildPseudoAccountRegisterUid(int accountId, int year, int month)
        {
            // The first group is fixed; year (written in full, not YY), month and account id
            // follow as fixed-width hex. For example, month 7 gives 0007 and account 5 gives
            // 000000000005.
            var sb = $"{0xC0DECAFE:X08}-{year:X04}-{month:X04}-0000-{accountId:X012}";

            var uid = new System.Guid(sb);

            return uid;
        }

        private static ProfitSplitRegisterAdjustment CalculatePartnerAdjustment(ProfitSplitAllocationDto allocation, ProfitSplitRegister register)
        {
            // Each column's share is taken from its FullAmount, so earlier allocations never
            // change later percentages.
            return new ProfitSplitRegisterAdjustment(
                CalculatePartnerAllocation(allocation, register.Activity.FullAmount),
                CalculatePartnerAllocation(allocation, register.Activity13Period.FullAmount),
                CalculatePartnerAllocation(allocation, register.Adjustment.FullAmount),
                CalculatePartnerAllocation(allocation, register.Adjustment13Period.FullAmount));
        }

        private static decimal CalculatePartnerAllocation(ProfitSplitAllocationDto allocation, decimal amount) =>
            Huxley.Utilities.RoundingUtility.Round(allocation.AllocationType == ProfitSplitAllocationType.Percentage
                ? amount* allocation.AllocationValue / 100M
                : allocation.AllocationValue, 2);
    }

    public static class AccountRegisterProfitSplitHelperExtensions
    {
        public static IList<ProfitSplitDto> CalculateRangeAndApplyOrdering(this IList<ProfitSplitDto> profitSplits)
        {
            // Sorts splits newest first by FiscalYear, then by LastFiscalMonth, and writes each
            // split's twelve-month range onto the DTO itself, so the input objects change too.
            // After this ordering, the first element that GetRelatedProfitSplitAllocations falls
            // back to is the latest fiscal year.
            var splits = profitSplits.OrderByDescending(dto => dto.FiscalYear)
                .ThenByDescending(dto => dto.LastFiscalMonth)
                .Select(dto =>
                {
                    // The end is exclusive, one month past LastFiscalMonth, and the start is
                    // eleven months before LastFiscalMonth. LastFiscalMonth must be 1 to 12 or
                    // DateTime throws.
                    dto.EndOfFiscalYear = new System.DateTime(dto.FiscalYear, dto.LastFiscalMonth, 1).AddMonths(1);
                    dto.StartOfFiscalYear = new System.DateTime(dto.FiscalYear, dto.LastFiscalMonth, 1).AddYears(-1)
                        .AddMonths(1);

                    return dto;
                })
                .ToList();

            return splits;
        }
    }
}
