/*
 * Base for operations whose subclasses supply ExecuteInternal, which Execute calls unless
 * overridden. DoHuxleyCall runs a function through HuxleyCallHelper with a validation callback.
 * That callback first asks the subclass's TranslateHuxleyValidation and falls back to
 * GeneralHuxleyValidationTranslator when it returns null. RuntimeProperties is a dictionary owned
 * by each instance.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core.Validation;
using Newtonsoft.Json;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{

    public abstract class OperationHelper<TRequest, TResponse> : IOperationHelper<TRequest, TResponse>
    {
        public abstract TResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile,
            TRequest request);

        /// <summary>
        /// To allow for the provider callabck to be setup.
        /// </summary>
        public virtual TResponse Execute(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TRequest request)
        {
            return this.ExecuteInternal(companyFile, apiCompanyFile, request);
        }

        private readonly Dictionary<string, object> _runtimeProperties = new Dictionary<string, object>();

        public IDictionary<string, object> RuntimeProperties
        {
            get
            {
                return this._runtimeProperties;
            }
        }

        protected T DoHuxleyCall<T>(Func<T> func)
        {
            // The validation callback ignores its second argument and translates only the
            // validation result.
            return HuxleyCallHelper.Call<T, T>(func, (v, e) => this.AggregateTranslateHuxleyValidation(v), default(T), null);
        }

        private ValidationResult AggregateTranslateHuxleyValidation(IValidationResult result)
        {
            return this.TranslateHuxleyValidation(result) ?? GeneralHuxleyValidationTranslator.Translate(result);
        }

        /// <summary>
        /// Returning null sends every result to the general translator; override to map specific
        /// results and return null for the rest.
        /// </summary>
        protected internal virtual ValidationResult TranslateHuxleyValidation(IValidationResult result)
        {
            return null;
        }
    }
}
