/*
 * Decides whether a document's layout matches the layout being checked; a document layout whose
 * integer value is -1 is accepted against any layout.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public static class PdfLayoutValidator
    {
        public static bool Validate(LayoutType documentLayout, LayoutType validatingLayout)
        {
            if ((int)documentLayout == -1) { return true; }

            return documentLayout == validatingLayout;
        }
    }
}
