/*
 * IoC container whose Resolve returns null for every requested type.
 */
using VALNEVIK.Huxley.BusinessLayer;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
	public class AlwaysResolveNullContainer : IIocContainer
	{
		public T Resolve<T>() where T : class
		{
			return null;
		}
	}
}
