// Stand-in for Huxley's profit split contract: an equity account whose balance a profit split may move.
namespace VALNEVIK.Huxley.API.Entities.ProfitSplit
{
    public interface IHaveProfitSplit
    {
        int AccountRecordId { get; }

        int? ParentAccountRecordId { get; }

        decimal CurrentBalance { get; set; }
    }
}
