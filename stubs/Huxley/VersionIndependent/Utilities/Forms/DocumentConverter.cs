// Stand-in for Huxley's document converter, which turns the XPS document of a form (made with WPF) into a PDF. It
// works on WPF's XPS documents, which do not run here.
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Forms
{
    public interface IDocumentConverter
    {
        byte[] ConvertXpsToPdf(byte[] xpsBytes);
    }

    public class DocumentConverter : IDocumentConverter
    {
        public byte[] ConvertXpsToPdf(byte[] xpsBytes)
        {
            throw new PlatformNotSupportedException("Converting an XPS document to PDF needs WPF, which does not run here.");
        }
    }
}
