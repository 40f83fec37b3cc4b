// Stand-in for namespaces of Huxley that the adapter's sales invoice files name in using lines but take nothing from.
// A namespace exists only with a type in it, so each holds one internal, empty type that says so; nothing uses them.
// When a caller comes to use something of one of these namespaces, the type it uses goes there instead.

namespace VALNEVIK.Huxley.API.Core.Utilitites.UnitsOfMeasure
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.API.DataAccessLayer
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.API.Entities.CashPayment
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.API.Entities.Lines.Helpers
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.API.Entities.Setup
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.API.Remote.V2.Queries
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.API.Services.Accounting.Facade
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.API.Services.Events
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.DataAccessLayer.EntityClasses
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.In.Aggregate
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.Report.API
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Reports
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Sales
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Setup
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.XpsInvoices
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.RF.API.FormTemplates.Types
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.RF.API.Printing
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}

namespace VALNEVIK.Huxley.RF.Framework.Data.Interfaces
{
    /// <summary>Holds the namespace the adapter's using lines name.</summary>
    internal static class NamespaceNamedByTheAdapter
    {
    }
}
