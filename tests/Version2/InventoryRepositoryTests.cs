/*
 * The tests share fixed UIDs for the fixture's mug, filter and gift box items, an adjustments
 * account and a tax code. Small helpers save, read and delete through Repository4 and turn a
 * ValidationException into its error codes. Every adjustment built through the Adjustment helper
 * carries the same memo and date, so those tests differ only in their lines. The mug's starting
 * stock, 38 on hand worth 171, is the baseline that the adjustment test checks against and that
 * its delete restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Items, their photos and price matrices, inventory adjustments and builds through their registered repositories
    /// (behind the licence check), and the rules of the inventory journals' lines.
    /// </summary>
    public class InventoryRepositoryTests
    {
        private const string Mug = "4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4b02";
        private static readonly ItemLink MugLink = new ItemLink { UID = Guid.Parse(Mug) };
        private static readonly ItemLink FilterLink = new ItemLink { UID = Guid.Parse("4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4b03") };
        private static readonly ItemLink GiftBoxLink = new ItemLink { UID = Guid.Parse("4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4b04") };
        private static readonly AccountLink Adjustments = new AccountLink { UID = Guid.Parse("3f0c6a52-7b1d-4e8a-9c2f-5d6e7f801b14") };
        private static readonly TaxCodeLink Gst = new TaxCodeLink { UID = Guid.Parse("fe773b96-8d09-56d7-9890-5df8bcdde110") };

        private static T Save<T>(CompanyFileFixture file, T entity) where T : class, IEntityUid
            => file.Repository4<T>().SaveByUid(file.CompanyFile, entity, true);

        private static T Get<T>(CompanyFileFixture file, Guid uid) where T : class, IEntityUid
            => file.Repository4<T>().Get(file.CompanyFile, uid.ToString());

        /// <summary>
        /// After the delete, a read of the same UID must return null, so every delete in these
        /// tests also checks that the record is gone.
        /// </summary>
        private static void Delete<T>(CompanyFileFixture file, Guid uid) where T : class, IEntityUid
        {
            file.Repository4<T>().Delete(file.CompanyFile, new OperationContext(), uid.ToString());
            Assert.Null(Get<T>(file, uid));
        }

        /// <summary>
        /// Casts each result's error code to ValidationErrorCodes in the order the exception lists
        /// them, so tests can compare whole sequences.
        /// </summary>
        private static ValidationErrorCodes[] Codes(ValidationException e) => e.ValidationResults.Select(r => (ValidationErrorCodes)r.Error.ErrorCode).ToArray();

        private static InventoryAdjustment Adjustment(params InventoryAdjustmentLine[] lines)
            => new InventoryAdjustment { Date = new DateTime(2026, 9, 1), Memo = "Stocktake", Lines = lines.ToList() };

        [Fact]
        public void ReadsCreatesUpdatesAndDeletesAnInventoriedItemInAFileWithoutCustomLists()
        {
            // The fixture data loses its CustomList table before the file is built.
            using (var file = new CompanyFileFixture(data => data.Remove("CustomList"), version: 2))
            {
                // The sequence comparison fails on any extra item or any change of order among the
                // four seeded items.
                Assert.Equal(new[] { "BEANS", "MUG", "FILTER", "GIFTBOX" }, file.Repository4<Item>().GetRange(file.CompanyFile).Select(i => i.Number));
                var mug = Get<Item>(file, Guid.Parse(Mug));
                // Average cost is current value over quantity: 171 / 38 = 4.5.
                Assert.Equal(new[] { 38m, 171m, 4.5m }, new[] { (decimal)mug.QuantityOnHand, mug.CurrentValue, mug.AverageCost });

                // The new item borrows the mug's asset, income and cost of sales accounts, and its
                // BoughtSoldInventoried extension is marked as understood.
                var created = Save(file, new Item
                {
                    Number = "JAR", Name = "Storage jar", IsActive = true, IsBought = true, IsSold = true, IsInventoried = true,
                    BoughtSoldInventoried = new ContractExtension { ExtensionIsExternallyUnderstood = true },
                    AssetAccount = mug.AssetAccount, IncomeAccount = mug.IncomeAccount, CostOfSalesAccount = mug.CostOfSalesAccount,
                    BuyingDetails = new ItemBuyingDetails { TaxCode = Gst, StandardCost = 6, RestockingInformation = new RestockingInformation { DefaultOrderQuantity = 12 } },
                    SellingDetails = new ItemSellingDetails { TaxCode = Gst, BaseSellingPrice = 15, SellingUnitOfMeasure = "Each" }
                });
                Assert.True(created.IsInventoried && created.IsBought && created.IsSold);
                Assert.Equal(15, created.SellingDetails.BaseSellingPrice);
                // Passes whether the item has no bill of materials or has one with quantity 1.
                Assert.Equal(1, created.BillOfMaterials?.Quantity ?? 1);

                created.Name = "Glass storage jar";
                // The extension flag is set again on the returned entity before the second save.
                created.BoughtSoldInventoried.ExtensionIsExternallyUnderstood = true;
                Assert.Equal("Glass storage jar", Save(file, created).Name);
                Delete<Item>(file, created.UID);
            }
        }

        [Fact]
        public void SetsReadsAndDeletesAnItemPhoto()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var photos = file.Repository4<ItemPhoto>();
                // A one-pixel PNG image.
                var image = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
                // An ItemPhoto shares its item's UID, here the mug's.
                photos.SaveByUid(file.CompanyFile, new ItemPhoto { UID = Guid.Parse(Mug), Data = image }, true);
                Assert.NotEmpty(Get<ItemPhoto>(file, Guid.Parse(Mug)).Data);
                // Setting a photo also shows on the item itself as HasPhoto.
                Assert.True(Get<Item>(file, Guid.Parse(Mug)).HasPhoto);
                // Data that is not an image is refused and leaves the photo in place.
                Assert.ThrowsAny<ArgumentException>(() => photos.SaveByUid(file.CompanyFile, new ItemPhoto { UID = Guid.Parse(Mug), Data = new byte[] { 1, 2, 3 } }, true));
                // The refused save left the earlier image in place.
                Assert.NotEmpty(Get<ItemPhoto>(file, Guid.Parse(Mug)).Data);
                Delete<ItemPhoto>(file, Guid.Parse(Mug));
            }
        }

        [Fact]
        public void UpdatesAPriceMatrixAndRefusesAStaleOne()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var matrix = Get<ItemPriceMatrix>(file, Guid.Parse(Mug));
                // The seeded matrix has a break at quantity over 10 whose LevelA price is 11.
                Assert.Equal(11, matrix.SellingPrices.Single(p => p.QuantityOver == 10).Levels["LevelA"]);

                // A second copy read before any change keeps the old row version and is used below
                // to provoke a conflict.
                var stale = Get<ItemPriceMatrix>(file, Guid.Parse(Mug));
                matrix.SellingPrices = new List<SellingPrice>
                {
                    new SellingPrice { QuantityOver = 0, Levels = new Dictionary<string, decimal> { ["LevelA"] = 13, ["LevelB"] = 11 } },
                    new SellingPrice { QuantityOver = 20, Levels = new Dictionary<string, decimal> { ["LevelA"] = 10 } }
                };
                var saved = Save(file, matrix);
                // The whole list of breaks is replaced: only 0 and 20 remain, so the seeded break
                // at 10 is gone.
                Assert.Equal(new[] { 0d, 20d }, saved.SellingPrices.Select(p => p.QuantityOver));
                // The LevelA price at quantity over 0, 13, becomes the item's base selling price.
                Assert.Equal(13, Get<Item>(file, Guid.Parse(Mug)).SellingDetails.BaseSellingPrice);
                // Saving the stale copy after the matrix has changed throws
                // DataChangedConflictException.
                Assert.Throws<DataChangedConflictException>(() => Save(file, stale));

                var unknownLevel = Get<ItemPriceMatrix>(file, Guid.Parse(Mug));
                unknownLevel.SellingPrices.First().Levels["LevelZ"] = 1;
                // A level outside the file's levels gives exactly one error, LevelNotSupported.
                Assert.Equal(new[] { ValidationErrorCodes.LevelNotSupported }, Codes(Assert.Throws<ValidationException>(() => Save(file, unknownLevel))));
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAnInventoryAdjustment()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, Adjustment(new InventoryAdjustmentLine { Item = MugLink, Quantity = -3, Account = Adjustments, Memo = "Broken" }));
                // The journal number is assigned on save and is not supplied by the caller.
                Assert.Equal("IJ000003", created.InventoryJournalNumber);
                // The line was given no unit cost, so it takes the mug's average cost, 4.5, and
                // its amount is -3 × 4.5 = -13.5.
                Assert.Equal(new[] { 4.5m, -13.5m }, new[] { created.Lines.Single().UnitCost.Value, created.Lines.Single().Amount.Value });

                created.Memo = "Stocktake, September";
                Assert.Equal("Stocktake, September", Save(file, created).Memo);
                // After the update the range holds the adjustment exactly once.
                Assert.Single(file.Repository4<InventoryAdjustment>().GetRange(file.CompanyFile), a => a.UID == created.UID);
                Delete<InventoryAdjustment>(file, created.UID);
            }
        }

        [Fact]
        public void AnAdjustmentChangesTheQuantityAndValueOnHand()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var adjustment = Save(file, Adjustment(new InventoryAdjustmentLine { Item = MugLink, Quantity = 12, UnitCost = 5, Account = Adjustments }));
                var mug = Get<Item>(file, Guid.Parse(Mug));
                // Adding 12 at 5 raises the quantity from 38 to 50 and the value from 171, by 60,
                // to 231.
                Assert.Equal(new[] { 50m, 231m }, new[] { (decimal)mug.QuantityOnHand, mug.CurrentValue });
                // The single location holds all 50.
                Assert.Equal(50, mug.LocationDetails.Single().QuantityOnHand);

                Delete<InventoryAdjustment>(file, adjustment.UID);
                // Deleting the adjustment restores the quantity to 38.
                Assert.Equal(38, Get<Item>(file, Guid.Parse(Mug)).QuantityOnHand);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAnInventoryBuild()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new InventoryBuild
                {
                    Date = new DateTime(2026, 9, 2), Memo = "Gift boxes",
                    Lines = new List<InventoryBuildLine>
                    {
                        new InventoryBuildLine { Item = GiftBoxLink, Quantity = 1, Amount = 5 },
                        new InventoryBuildLine { Item = MugLink, Quantity = -1, UnitCost = 4.5m },
                        new InventoryBuildLine { Item = FilterLink, Quantity = -10, UnitCost = 0.05m }
                    }
                });
                // Each component amount is quantity times unit cost: -1 × 4.5 = -4.5 and -10 ×
                // 0.05 = -0.5. The built gift box's given amount of 5 equals the 5 consumed.
                Assert.Equal(new[] { 5m, -4.5m, -0.5m }, created.Lines.Select(l => l.Amount.Value));
                // Building one gift box takes its quantity from 2 to 3.
                Assert.Equal(3, Get<Item>(file, GiftBoxLink.UID).QuantityOnHand);

                created.Memo = "Gift boxes for the market";
                Assert.Equal("Gift boxes for the market", Save(file, created).Memo);
                Delete<InventoryBuild>(file, created.UID);
                // Deleting the build takes the quantity back to 2.
                Assert.Equal(2, Get<Item>(file, GiftBoxLink.UID).QuantityOnHand);
            }
        }

        [Fact]
        public void RefusesABuildLineWhoseAmountDoesNotMatch()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var build = new InventoryBuild
                {
                    Date = new DateTime(2026, 9, 2),
                    Lines = new List<InventoryBuildLine>
                    {
                        new InventoryBuildLine { Item = GiftBoxLink, Quantity = 1, UnitCost = 4.5m, Amount = 5 },
                        new InventoryBuildLine { Item = MugLink, Quantity = -1, UnitCost = 4.5m }
                    }
                };
                // The gift box line has unit cost 4.5 and amount 5 for quantity 1, and 1 × 4.5 is
                // not 5. The mug line is consistent, so there is exactly one error.
                var e = Assert.Throws<ValidationException>(() => Save(file, build));
                Assert.Equal(new[] { ValidationErrorCodes.InventoryBuildLineAmountMismatch }, Codes(e));
            }
        }

        [Fact]
        public void RefusesAnAdjustmentLineWithoutAnAccountOrWithAnUnknownItem()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var e = Assert.Throws<ValidationException>(() => Save(file, Adjustment(new InventoryAdjustmentLine { Item = MugLink, Quantity = 2, UnitCost = 4.5m })));
                // A line with an item but no account gives NoInventoryAdjustmentLineAccount alone.
                Assert.Equal(new[] { ValidationErrorCodes.NoInventoryAdjustmentLineAccount }, Codes(e));

                e = Assert.Throws<ValidationException>(() => Save(file, Adjustment(new InventoryAdjustmentLine { Item = new ItemLink { UID = Guid.NewGuid() }, Quantity = 2, Account = Adjustments })));
                // An item UID that matches no item gives LinkNotFound.
                Assert.Equal(new[] { ValidationErrorCodes.LinkNotFound }, Codes(e));
                // Neither refused save stored anything: the range still holds only the one
                // existing adjustment.
                Assert.Single(file.Repository4<InventoryAdjustment>().GetRange(file.CompanyFile));
            }
        }
    }
}
