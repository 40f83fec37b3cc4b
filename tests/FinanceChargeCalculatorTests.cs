using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests
{
    public class FinanceChargeCalculatorTests
    {
        [Fact]
        public void ChargesOnlyOverdueDaysOfAPositiveBalance()
        {
            var due = new DateTime(2026, 1, 1);
            Assert.Equal(0m, FinanceChargeCalculator.Calculate(due, due, 1.5m, 1000m));
            Assert.Equal(0m, FinanceChargeCalculator.Calculate(due.AddDays(-3), due, 1.5m, 1000m));
            Assert.Equal(0m, FinanceChargeCalculator.Calculate(due.AddDays(45), due, 1.5m, 0m));
            // 45 days at 1.5 % a month on 1000: 22.5
            Assert.Equal(22.5m, FinanceChargeCalculator.Calculate(due.AddDays(45), due, 1.5m, 1000m));
            // 10 days at 2 % a month on 100.05: 0.667 rounds to 0.67
            Assert.Equal(0.67m, FinanceChargeCalculator.Calculate(due.AddDays(10).AddHours(20), due, 2m, 100.05m));
        }
    }
}
