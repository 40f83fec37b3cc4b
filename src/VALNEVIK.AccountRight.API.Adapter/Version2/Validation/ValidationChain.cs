/*
 * Collects parameterless validation delegates through a fluent AddValidation that returns the same
 * chain. Validate then runs them in insertion order.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class ValidationChain
    {
        public ValidationChain AddValidation(Func<ValidationResult> validator)
        {
            if (validator == null)
            {
                // A null delegate is refused here so that Validate never has to check for one.
                throw new ArgumentNullException();
            }

            _validators.Add(validator);

            return this;
        }

        [CanBeNull]
        public ValidationResult Validate()
        {
            // Do a fail-fast, short-circuit type 'and'
            foreach (var v in _validators)
            {
                var result = v();
                if (result != null)
                {
                    return result;
                }
            }

            // An empty chain, or one where every delegate returns null, yields null. Delegates
            // after the first non-null result are never invoked.
            return null;
        }

        private readonly List<Func<ValidationResult>> _validators = new List<Func<ValidationResult>>();
    }
}
