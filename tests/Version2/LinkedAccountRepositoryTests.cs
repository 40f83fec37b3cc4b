/*
 * Tests that a linked account of a version 2 company file can be pointed at another account by
 * UID, and that the change reaches the stored rows.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    public class LinkedAccountRepositoryTests
    {
        [Fact]
        public void PointsALinkedAccountAtAnotherAccount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<LinkedAccount>();
                Assert.Equal(9, repository.GetRange(file.CompanyFile).Count());
                var linked = repository.Get(file.CompanyFile, "3f0d6a52-1c7e-4b8a-9d21-6e4f0b7c8a02");
                Assert.Equal("UndepositedFunds", linked.Description);
                Assert.Equal(new Guid("86703fd0-a593-546a-a668-2fc20f04ec33"), linked.Account.UID);

                linked.Account = new AccountLink { UID = new Guid("bab1b36d-34d6-5301-bd7f-8ba7794da382") };
                var saved = repository.SaveByUid(file.CompanyFile, linked, true);
                Assert.Equal(linked.Account.UID, saved.Account.UID);
                // The row with RecordId 2 in CompanyDefaultAccount now holds account record 8, so
                // the save writes through to the table and not only to the returned object.
                Assert.Equal(8, (int)file.Rows("CompanyDefaultAccount").Single(r => (int)r["RecordId"] == 2)["AccountRecordId"]);

                saved.Account = new AccountLink { UID = new Guid("709b94e2-584a-5728-b045-a99acc8056ab") };
                // Pointing the saved link at a third account is refused with a
                // ValidationException.
                Assert.Throws<ValidationException>(() => repository.SaveByUid(file.CompanyFile, saved, true));
            }
        }
    }
}
