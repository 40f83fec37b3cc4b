using System;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Cache
{
    /// <summary>A cache of values by key, each kept for the time given when it is set.</summary>
    public interface ICache<T> where T : class
    {
        /// <summary>The value under the key; null when there is none or it has expired.</summary>
        T Get(string key);

        void Set(string key, T value, TimeSpan expiresAfter);

        void Remove(string key);
    }
}
