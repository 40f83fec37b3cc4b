/*
 * Try-pattern lookup of a property map entry by property name.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IPropertyMapCache
    {
        Boolean TryGetEntry(String propertyName, out PropertyMapEntry value);
    }
}
