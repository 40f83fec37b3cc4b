using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    /// <summary>
    /// The paths the mapping of a request names its parts by.
    /// </summary>
    public static class MappingHelpers
    {
        /// <summary>The lines of a supplier payment to record.</summary>
        public static readonly Expression<Func<SupplierPaymentRecordWithDiscountsAndFees, IEnumerable<SupplierPaymentRecordWithDiscountsAndFeesLine>>> PayLinePropertyExpression = s => s.Lines;
    }
}
