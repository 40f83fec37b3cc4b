/*
 * Tests that write sales orders and quotes of each layout through `Repository4`, then read them
 * back and delete them. Each check compares the totals the repository computes against figures
 * worked out from a 10% tax code. The static links point at records in the sample company file, so
 * they resolve only against a `CompanyFileFixture` built with `version: 2`. An update clears a
 * line's `Total` or `Rate` so that the saved line is priced again from its quantity, price or
 * activity. Shared helpers carry out both the save and the deletion, and the deletion also checks
 * that the record is gone.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Sale orders and quotes of each layout written and read through their registered repositories (behind the licence
    /// check), and the rules of their lines.
    /// </summary>
    public class SaleOrderQuoteRepositoryTests
    {
        /// <summary>
        /// Each link carries only a UID, which must match a record in the sample file for
        /// validation to accept it.
        /// </summary>
        private static readonly CustomerLink Customer = new CustomerLink { UID = Guid.Parse("cd9dcdc2-4e07-5384-a2cb-dbaac171209f") };
        private static readonly AccountLink Sales = new AccountLink { UID = Guid.Parse("bab1b36d-34d6-5301-bd7f-8ba7794da382") };
        private static readonly TaxCodeLink Gst = new TaxCodeLink { UID = Guid.Parse("fe773b96-8d09-56d7-9890-5df8bcdde110") };
        private static readonly ItemLink Beans = new ItemLink { UID = Guid.Parse("4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4b01") };
        private static readonly ActivityLink Consulting = new ActivityLink { UID = Guid.Parse("4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4a01") };
        private static readonly DateTime Date = new DateTime(2026, 9, 1);

        /// <summary>
        /// Returns the entity as the repository saved it, so the tests read computed totals from
        /// the result. The `true` argument is passed unchanged to `SaveByUid`.
        /// </summary>
        private static T Save<T>(CompanyFileFixture file, T entity) where T : class, IEntityUid
            => file.Repository4<T>().SaveByUid(file.CompanyFile, entity, true);

        private static void Delete<T>(CompanyFileFixture file, T entity) where T : class, IEntityUid
        {
            file.Repository4<T>().Delete(file.CompanyFile, new OperationContext(), entity.UID.ToString());
            // A later `Get` returning null shows that the delete removed the record instead of
            // hiding it.
            Assert.Null(file.Repository4<T>().Get(file.CompanyFile, entity.UID.ToString()));
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAServiceOrderWithFreight()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new OrderService
                {
                    Date = Date, Customer = Customer, Freight = 10, FreightTaxCode = Gst,
                    Lines = new[] { new OrderServiceLine { Type = OrderLineType.Transaction, Description = "Catering", Total = 100, Account = Sales, TaxCode = Gst } }
                });
                // Tax is 10% of both the line and the freight, 10 + 1 = 11. The total is 100 + 10
                // + 11 = 121.
                Assert.Equal(new[] { 100m, 10m, 11m, 121m }, new[] { created.Subtotal, created.Freight.Value, created.TotalTax, created.TotalAmount });
                Assert.Equal(OrderLayoutType.Service, created.OrderType);

                created.Lines.Single().Total = 200;
                // With a 200 line, tax becomes 20 + 1 on the freight = 21.
                Assert.Equal(21, Save(file, created).TotalTax);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAnItemOrder()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new OrderItem
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new OrderItemLine { Type = OrderLineType.Item, ShipQuantity = 3, UnitPrice = 20, DiscountPercent = 10, Item = Beans, TaxCode = Gst } }
                });
                // The line total is 3 × 20 = 60, less the 10% discount, giving 54. Tax is 5.4, and
                // 54 + 5.4 = 59.4.
                Assert.Equal(new[] { 54m, 5.4m, 59.4m }, new[] { created.Lines.Single().Total, created.TotalTax, created.TotalAmount });

                created.Lines.Single().ShipQuantity = 4;
                // Clearing `Total` makes the save price the line again: 4 × 20 less 10% is 72.
                created.Lines.Single().Total = 0;
                Assert.Equal(72, Save(file, created).Lines.Single().Total);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAProfessionalOrder()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new OrderProfessional
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new OrderProfessionalLine { Type = OrderLineType.ProfessionalLine, Date = Date, Description = "Advice", Total = 300, Account = Sales, TaxCode = Gst } }
                });
                // The line total of 300 is the subtotal, and tax is 10% of it.
                Assert.Equal(new[] { 300m, 30m }, new[] { created.Subtotal, created.TotalTax });
                created.Lines.Single().Total = 100;
                // A 100 line gives 100 + 10 tax = 110.
                Assert.Equal(110, Save(file, created).TotalAmount);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAMiscellaneousOrder()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new OrderMiscellaneous
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new OrderMiscellaneousLine { Type = OrderLineType.Miscellaneous, Description = "Hire", Total = 50, Account = Sales, TaxCode = Gst } }
                });
                // 50 plus 10% tax = 55, and after the update 70 + 7 = 77.
                Assert.Equal(55, created.TotalAmount);
                created.Lines.Single().Total = 70;
                Assert.Equal(77, Save(file, created).TotalAmount);
                created.Lines.Single().Account = new AccountLink { UID = Guid.NewGuid() };
                // An account UID that is not in the file is refused with
                // `XBRLValueNotFoundInSourceSystem`, even on an update.
                Assert.Contains(Assert.Throws<ValidationException>(() => Save(file, created)).ValidationResults, r => r.Error.ErrorCode == (int)ValidationErrorCodes.XBRLValueNotFoundInSourceSystem);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesATimeBillingOrderWithTheActivityRate()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new OrderTimeBilling
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new OrderTimeBillingLine { Type = OrderLineType.Transaction, Date = Date, Activity = Consulting, Hours = 2, TaxCode = Gst } }
                });
                // No rate is given, so it comes from the activity. 2 hours gives 240, so the rate
                // is 120 an hour, and tax is 24.
                Assert.Equal(new[] { 240m, 24m }, new[] { created.Lines.Single().Total, created.TotalTax });
                created.Lines.Single().Hours = 3;
                // Clearing `Rate` makes the activity's rate apply again, so 3 hours × 120 = 360.
                created.Lines.Single().Rate = null;
                Assert.Equal(360, Save(file, created).Lines.Single().Total);
                Delete(file, created);
            }
        }

        [Fact]
        public void ReadsTheOrdersOfEveryLayout()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var order = Save(file, new OrderMiscellaneous
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new OrderMiscellaneousLine { Type = OrderLineType.Miscellaneous, Total = 50, Account = Sales, TaxCode = Gst } }
                });
                var all = file.Readable<Order>().GetRange(file.CompanyFile).ToList();
                // The layout-neutral `Order` list includes the saved order, with its layout and
                // its 55 total.
                Assert.Contains(all, o => o.UID == order.UID && o.OrderType == OrderLayoutType.Miscellaneous && o.TotalAmount == 55);
                Assert.Equal(order.Number, file.Readable<Order>().Get(file.CompanyFile, order.UID.ToString()).Number);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAServiceQuoteWithFreight()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new QuoteService
                {
                    Date = Date, Customer = Customer, Freight = 10, FreightTaxCode = Gst,
                    Lines = new[] { new QuoteServiceLine { Type = QuoteLineType.Service, Description = "Catering", UnitCount = 2, UnitPrice = 50, Account = Sales, TaxCode = Gst } }
                });
                // The line total comes from 2 units × 50 = 100, and freight and tax work as for
                // the service order.
                Assert.Equal(new[] { 100m, 10m, 11m, 121m }, new[] { created.Subtotal, created.Freight.Value, created.TotalTax, created.TotalAmount });

                created.Lines.Single().Total = 0;
                // With `Total` cleared, the line is priced from 3 units × 50, giving a subtotal of
                // 150.
                created.Lines.Single().UnitCount = 3;
                Assert.Equal(150, Save(file, created).Subtotal);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAnItemQuote()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new QuoteItem
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new QuoteItemLine { Type = QuoteLineType.Item, ShipQuantity = 2, UnitPrice = 25, Item = Beans, TaxCode = Gst } }
                });
                // 2 × 25 = 50 with no discount, and tax is 5.
                Assert.Equal(new[] { 50m, 5m }, new[] { created.Lines.Single().Total, created.TotalTax });
                created.Lines.Single().ShipQuantity = 4;
                created.Lines.Single().Total = 0;
                // With `Total` cleared, 4 × 25 = 100.
                Assert.Equal(100, Save(file, created).Lines.Single().Total);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAProfessionalQuote()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new QuoteProfessional
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new QuoteProfessionalLine { Type = QuoteLineType.Professional, Date = Date, Description = "Advice", Total = 300, Account = Sales, TaxCode = Gst } }
                });
                // 300 + 30 tax = 330.
                Assert.Equal(330, created.TotalAmount);
                // A layout repository does not return a quote of another layout: the service
                // repository gives null for this UID.
                Assert.Null(file.Repository4<QuoteService>().Get(file.CompanyFile, created.UID.ToString()));
                created.Lines.Single().Total = 100;
                Assert.Equal(110, Save(file, created).TotalAmount);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAMiscellaneousQuote()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new QuoteMiscellaneous
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new QuoteMiscellaneousLine { Type = QuoteLineType.Miscellaneous, Description = "Hire", Total = 40, Account = Sales, TaxCode = Gst } }
                });
                // 40 + 4 tax = 44, and after the update 60 + 6 = 66.
                Assert.Equal(44, created.TotalAmount);
                created.Lines.Single().Total = 60;
                Assert.Equal(66, Save(file, created).TotalAmount);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesATimeBillingQuote()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new QuoteTimeBilling
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new QuoteTimeBillingLine { Type = QuoteLineType.TimeBilling, Date = Date, Activity = Consulting, Hours = 1, TaxCode = Gst } }
                });
                // One hour at the activity's 120 rate.
                Assert.Equal(120, created.Lines.Single().Total);
                created.Lines.Single().Hours = 2;
                created.Lines.Single().Rate = null;
                // With `Rate` cleared, 2 hours × 120 = 240.
                Assert.Equal(240, Save(file, created).Lines.Single().Total);
                Delete(file, created);
            }
        }

        [Fact]
        public void ReadsTheQuotesOfEveryLayoutAndAQuotesEmailContent()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The sample file holds exactly one quote: a professional quote of 330 numbered
                // 00000001.
                var quote = file.Readable<Quote>().GetRange(file.CompanyFile).Single();
                Assert.Equal(new object[] { QuoteLayoutType.Professional, 330m, "00000001" }, new object[] { quote.QuoteType, quote.TotalAmount, quote.Number });
                // Read through the professional repository, the quote's single line carries the
                // 300 before tax.
                Assert.Equal(300, file.Repository4<QuoteProfessional>().Get(file.CompanyFile, quote.UID.ToString()).Lines.Single().Total);
                // The email content is read by the quote's own UID.
                Assert.Equal(quote.UID, file.Readable<SaleQuoteEmailContent>().Get(file.CompanyFile, quote.UID.ToString()).UID);
            }
        }

        [Fact]
        public void ALineOfNoKindOrAnUnknownAccountIsRefused()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var noKind = Assert.Throws<ValidationException>(() => Save(file, new OrderService
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new OrderServiceLine { Description = "Catering", Total = 100, Account = Sales } }
                }));
                // A line whose `Type` is not set is refused with `LineTypeInvalid`.
                Assert.Contains(noKind.ValidationResults, r => r.Error.ErrorCode == (int)ValidationErrorCodes.LineTypeInvalid);

                var unknown = Assert.Throws<ValidationException>(() => Save(file, new QuoteMiscellaneous
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new QuoteMiscellaneousLine { Type = QuoteLineType.Miscellaneous, Total = 100, Account = new AccountLink { UID = Guid.NewGuid() } } }
                }));
                // The same unknown-account error as for orders applies to quote lines.
                Assert.Contains(unknown.ValidationResults, r => r.Error.ErrorCode == (int)ValidationErrorCodes.XBRLValueNotFoundInSourceSystem);
            }
        }

        [Fact]
        public void AHeaderLineCarriesNoAmount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var error = Assert.Throws<ValidationException>(() => Save(file, new QuoteService
                {
                    Date = Date, Customer = Customer,
                    Lines = new[] { new QuoteServiceLine { Type = QuoteLineType.Header, Description = "Catering", Total = 100 } }
                }));
                // A header line that carries a `Total` is refused with `LineAmountNotAllowed`.
                Assert.Contains(error.ValidationResults, r => r.Error.ErrorCode == (int)ValidationErrorCodes.LineAmountNotAllowed);
            }
        }

        [Fact]
        public void AQuoteCannotBeInAForeignCurrency()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var error = Assert.Throws<ValidationException>(() => Save(file, new QuoteMiscellaneous
                {
                    Date = Date, Customer = Customer, ForeignCurrency = new CurrencyLink { UID = Guid.NewGuid() },
                    Lines = new[] { new QuoteMiscellaneousLine { Type = QuoteLineType.Miscellaneous, Total = 100, Account = Sales } }
                }));
                // Any foreign currency on a quote is refused, whether or not the currency exists.
                Assert.Contains(error.ValidationResults, r => r.Error.ErrorCode == (int)ValidationErrorCodes.QuoteForeignCurrencyNotApplicable);
            }
        }

        [Fact]
        public void AForeignCurrencyServiceOrderLineGivesItsForeignTotal()
        {
            using (var file = new CompanyFileFixture(data =>
            {
                // Multi-currency is switched on and an NZD currency at 0.9 is added, so the
                // order's currency link below can resolve.
                data["CompanyPreference"][0]["UseMultiCurrency"] = true;
                ((Newtonsoft.Json.Linq.JArray)data["Currency"]).Add(Newtonsoft.Json.Linq.JObject.FromObject(new { RecordId = 2, Uid = "51c1d2e3-f4a5-4b6c-8d7e-9f0a1b2c3d4e", Code = "NZD", Name = "New Zealand Dollar", ManualExchangeRate = 0.9, IsLocalCurrency = false }));
            }, version: 2))
            {
                var error = Assert.Throws<ValidationException>(() => Save(file, new OrderService
                {
                    Date = Date, Customer = Customer, ForeignCurrency = new CurrencyLink { UID = Guid.Parse("51c1d2e3-f4a5-4b6c-8d7e-9f0a1b2c3d4e") }, CurrencyExchangeRate = 0.9m,
                    Lines = new[] { new OrderServiceLine { Type = OrderLineType.Transaction, Total = 100, Account = Sales, TaxCode = Gst } }
                }));
                // A foreign-currency order whose line gives only the local `Total` is refused with
                // `RequiredForeignCurrencyForField`.
                Assert.Contains(error.ValidationResults, r => r.Error.ErrorCode == (int)ValidationErrorCodes.RequiredForeignCurrencyForField);
            }
        }
    }
}
