// Stand-in for Huxley's freight line of a sale; the stand-in keeps no sales, so none is ever made.
namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public sealed class SaleEventFreightLine : BusinessObjectBase
    {
        private SaleEventFreightLine()
        {
        }
    }
}
