using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class AccountLink
    {
        public Guid UID { get; set; }

        public string Name { get; set; }

        public string DisplayID { get; set; }
    }
}
