// Stand-in for Huxley's linked (default) account of the company file: a CompanyDefaultAccount row.
namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class CompanyDefaultAccount
    {
        /// <summary>The kind of linked account (a DefaultAccountSettingType number).</summary>
        public int AccountIndex { get; set; }

        /// <summary>The account linked; null when not set.</summary>
        public int? AccountRecordId { get; set; }
    }
}
