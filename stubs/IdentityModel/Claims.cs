// Stand-in for Windows Identity Foundation's claims (Microsoft.IdentityModel.Claims, not served for net48): an identity
// made of claims, and a principal of such identities, as the adapter puts on the thread for a my.VALNEVIK user.
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Microsoft.IdentityModel.Claims
{
    public class Claim
    {
        public Claim(string claimType, string value)
        {
            ClaimType = claimType;
            Value = value;
        }

        public string ClaimType { get; }

        public string Value { get; }
    }

    public interface IClaimsIdentity : IIdentity
    {
        ICollection<Claim> Claims { get; }
    }

    public class ClaimsIdentity : IClaimsIdentity
    {
        public const string NameClaimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";

        public ICollection<Claim> Claims { get; } = new List<Claim>();

        public string AuthenticationType => null;

        /// <summary>An identity with claims is authenticated.</summary>
        public bool IsAuthenticated => Claims.Count > 0;

        public string Name => Claims.FirstOrDefault(c => c.ClaimType == NameClaimType)?.Value;
    }

    public class ClaimsPrincipal : IPrincipal
    {
        public ClaimsPrincipal(IEnumerable<IClaimsIdentity> identities)
        {
            Identities = identities.ToList();
        }

        public IList<IClaimsIdentity> Identities { get; }

        public IIdentity Identity => Identities.FirstOrDefault();

        public bool IsInRole(string role) => false;
    }
}
