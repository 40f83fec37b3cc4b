using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// A query helper of a resource that is printed as a customer form: it also finds the record the form prints.
    /// </summary>
    public interface ICustomerFormQueryHelper<T> : IQueryHelperEx<T>
    {
        /// <summary>
        /// The record id (and printed form) of the resource with the UID; null when the company file has none.
        /// </summary>
        CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName);
    }
}
