/*
 * Reference to an account that adds the account's name and DisplayID to BaseLink.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class AccountLink : BaseLink
    {
        public string Name { get; set; }

        public string DisplayID { get; set; }
    }
}
