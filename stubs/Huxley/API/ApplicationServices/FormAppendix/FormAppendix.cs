// Stand-in for Huxley's form appendix services: the payment details page appended to the PDF of a sales form. Composing
// PDF pages is part of making the document, which is not done here.
using System;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Forms;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Forms;

namespace VALNEVIK.Huxley.API.ApplicationServices.FormAppendix
{
    /// <summary>Reads the data of the appended page.</summary>
    public interface IFormAppendixDataService : IServiceBase
    {
    }

    public interface IFormAppendixPdfComposer
    {
        byte[] Compose(byte[] pdfBytes, int recordId, string templateName, FormTemplateType appendixTemplate,
            IFormAppendixDataService appendixDataService, IFormService formService, IDocumentConverter documentConverter, Guid uid);
    }

    public class FormAppendixPdfComposer : IFormAppendixPdfComposer
    {
        public byte[] Compose(byte[] pdfBytes, int recordId, string templateName, FormTemplateType appendixTemplate,
            IFormAppendixDataService appendixDataService, IFormService formService, IDocumentConverter documentConverter, Guid uid)
        {
            throw new PlatformNotSupportedException("Appending the payment details page makes it with WPF and converts it to PDF, which does not run here.");
        }
    }
}
