/*
 * Merges several parameterless object-initializer lambdas for the same type into one lambda whose
 * initializer carries the member assignments of all of them. The merged lambda is built once, in
 * the constructor, and is exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public class Combiner<T>
    {
        private readonly Expression<Func<T>> _combined;

        private static Expression<Func<T>> Combine(params Expression<Func<T>>[] args)
        {
            // Null lambdas and lambdas whose body is not an object initializer are skipped. Only
            // plain member assignments are kept, so nested list or member bindings are dropped.
            IEnumerable<MemberAssignment> memberBindings = from expr in args
                                                           where expr != null
                                                           select new { expr, initExpression = expr.Body as MemberInitExpression } into a
                                                           where a.initExpression != null
                                                           from binding in a.initExpression.Bindings.OfType<MemberAssignment>()
                                                           select binding;

            // Constructor arguments in the inputs are discarded, so T needs a parameterless
            // constructor; e.g. () => new P { A = 1 } and () => new P { B = 2 } give () => new P {
            // A = 1, B = 2 }.
            return Expression.Lambda<Func<T>>(Expression.MemberInit(Expression.New(typeof(T)), memberBindings));
        }

        public Expression<Func<T>> CombinedExpression => _combined;

        public Combiner(params Expression<Func<T>>[] args)
        {
            _combined = Combine(args);
        }


    }
}
