// Stand-in for Huxley's category business object (a category that transactions are tracked by).
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICategory : IAggregateRoot
    {
        /// <summary>The category id the user enters (CategoryNumber).</summary>
        string Identifier { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        bool IsActive { get; set; }
    }
}
