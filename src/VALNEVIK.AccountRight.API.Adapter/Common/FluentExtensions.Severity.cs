using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
	public static partial class FluentExtensions
	{
		/// <summary>The error as one that fails the request (Severity.Error).</summary>
		public static Error WithSeverity(this Error error)
		{
			// Returns the same instance, mutated in place.
			return error.WithSeverity(Severity.Error);
		}
	}
}
