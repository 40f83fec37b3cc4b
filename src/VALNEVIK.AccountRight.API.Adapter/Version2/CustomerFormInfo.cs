/*
 * Plain data holder: record id, printed form and optional layout type.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerFormInfo
    {
        public int RecordId;
        public string PrintedForm;
        public int? LayoutType;
    }
}
