// Stand-in for Huxley's execution tracing attribute: marks a method whose calls are traced under a category. The stand-in
// traces nothing; the attribute only records the category.
using System;

namespace VALNEVIK.Huxley.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TraceExecutionAttribute : Attribute
    {
        public TraceExecutionAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; }
    }
}
