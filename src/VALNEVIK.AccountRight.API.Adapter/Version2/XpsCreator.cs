/*
 * Builds an XPS document, as a byte array, for a form record of a company file. Subclasses supply
 * the printing parameters for a record. The base class resolves which template to use, loads the
 * form data and checks that the retrieved entity's Uid matches the requested one. Under a lock
 * shared by all instances, it then renders each data model to a FixedDocument, merges them when
 * there are several, and writes the result into an in-memory XPS package. While the XPS is
 * written, the document is shown in a zero-sized, transparent window that is closed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using VALNEVIK.AccountRight.API.Core;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.Utilities;
using VALNEVIK.Huxley.RF.API.Core.Services.FormDataModelFactory;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using VALNEVIK.Huxley.RF.API.Core.Views;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.WorkspaceViewModel;
using VALNEVIK.Huxley.RF.Core.Presentation.Documents;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Base;
using FormCategories = VALNEVIK.Huxley.RF.API.FormTemplates.FormCategories;
using FormSubCategories = VALNEVIK.Huxley.RF.API.FormTemplates.FormSubCategories;
using ValidationResult = VALNEVIK.AccountRight.API.Core.Base.ValidationResult;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The XpsCreator is responsible for creation of Xps documents, utilising Huxley.RF.API.Forms.* and Huxley.RF.API.FormTemplates.
    /// </summary>
    public abstract class XpsCreator : IXpsCreator
    {
        /// <summary>
        /// Static, so one lock covers every subclass and instance: only one thread at a time
        /// renders and writes an XPS document, while template resolution and data loading run
        /// outside it.
        /// </summary>
        private static readonly object XpsCreationLock = new object();

        /// <summary>
        /// The copy count handed both to the subclass's metadata query and, through
        /// CreateFixedDocument, to the print view.
        /// </summary>
        private const int PrintedCopies = 1;

        /// <summary>
        /// Subclasses map a record id and copy count to the parameters that QueryHelper.GetFormData
        /// uses to load the form data models.
        /// </summary>
        protected abstract IEnumerable<FormPrintingParams> GetFormPrintingMetadata(int recordId, int copies);

        protected IFormDataModelFactoryHelper QueryHelper { get; private set; }
        protected IApiRequestLogWriter RequestLogWriter { get; private set; }

        protected XpsCreator(IFormDataModelFactoryHelper queryHelper, IApiRequestLogWriter requestLogWriter)
        {
            QueryHelper = queryHelper;
            RequestLogWriter = requestLogWriter;
        }

        /// <summary>
        /// Entry point for callers: it fixes the copy count at PrintedCopies and delegates to the
        /// protected overload.
        /// </summary>
        public byte[] CreateXps(string suppliedTemplateName, string contactTemplateName,
            FormCategories formCategory, FormSubCategories formSubcategory, FormTemplateType defaultTemplate,
            ICompanyFile cf, int recordId, Guid uid)
        {
            var formModelParams = GetFormPrintingMetadata(recordId, PrintedCopies);

            return CreateXps(suppliedTemplateName, contactTemplateName, formCategory, formSubcategory, formModelParams, defaultTemplate, cf, uid);
        }

       

        /// <summary>
        /// used to generate the XPS for all AcountRight forms (Invoice, Bill, Estimate etc.).
        /// </summary>
        protected byte[] CreateXps(string suppliedTemplateName, string contactTemplateName,
            FormCategories formCategory, FormSubCategories formSubcategory, IEnumerable<FormPrintingParams> printingParams, FormTemplateType defaultTemplate,
            ICompanyFile cf, Guid uid)
        {
            RequestLogWriter?.LogInformation($" Start Processing XPS Creation :\n" +
                        $"cf_id: {cf?.Id} suppliedTemplateName: {suppliedTemplateName} formCategory: {formCategory} formSubcategory {formSubcategory}" +
                        $" used by service {uid}");

            FormTemplateDefinition formDefinition = null;
            ICustomForm customForm = null;

            // Called first with the company file; the helper queries that follow do not receive cf
            // themselves.
            QueryHelper.FormDataModelFactoryInitialise(cf);

            var baseFormDefinitions = QueryHelper.GetBaseFormTemplateDefinitions(formCategory, formSubcategory).ToList();

            // An empty list of base definitions leaves no fallback template, so the request fails
            // with TemplateNotFound.
            if (!baseFormDefinitions.Any())
            {
                throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.TemplateNotFound, "templateName") });
            }

            //Parse supplied template name for Declared Template Type, if Known (default), or Custom Form, if Unknown
            //or, if Unknown, parse supplied contact template name for Declared Template, if Known (default), or Custom Form, if Unknown
            if (!string.IsNullOrWhiteSpace(suppliedTemplateName))
            {
                // Compare against supplied template names from known base definition
                var trimmedTemplateName = suppliedTemplateName.Maybe((string tpl)=> tpl.Trim());

                // Names are compared after trimming both sides and ignoring case, so a supplied "
                // Service " matches a template named "SERVICE".
                formDefinition = baseFormDefinitions.FirstOrDefault(t =>
                    string.Equals(trimmedTemplateName, t.FormTemplateName.Trim(), StringComparison.OrdinalIgnoreCase));

                // Not found? Compare against custom forms
                if (formDefinition == null)
                {
                    // An explicitly supplied name must resolve to a base or custom template;
                    // unlike the contact name, a miss here is an error.
                    formDefinition = QueryHelper.GetFormTemplateInfo(formCategory, formSubcategory, suppliedTemplateName, out customForm);
                    if (formDefinition == null)
                    {
                        throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.CustomTemplateNotFound, "templateName") });
                    }
                }
            }
            else
            {
                // The contact's template name is only a preference: when it matches nothing,
                // resolution falls back instead of failing.
                if (!string.IsNullOrWhiteSpace(contactTemplateName))
                {
                    // Compare against supplied template names from known base definition
                    var trimmedTemplateName = contactTemplateName.Maybe((string tpl) => tpl.Trim());

                    formDefinition = baseFormDefinitions.FirstOrDefault(t =>
                        string.Equals(trimmedTemplateName, t.FormTemplateName.Trim(), StringComparison.OrdinalIgnoreCase));

                    // Not found? Compare against custom forms
                    if (formDefinition == null)
                    {
                        formDefinition = QueryHelper.GetFormTemplateInfo(formCategory, formSubcategory, trimmedTemplateName, out customForm);
                    }
                }

                // Fallback order is the contact template, then the first base definition of
                // defaultTemplate's type, then the first base definition; First cannot throw
                // because the list was checked to be non-empty.
                formDefinition = formDefinition ?? baseFormDefinitions.FirstOrDefault(t => t.TemplateType == defaultTemplate) ?? baseFormDefinitions.First();
            }

            RequestLogWriter?.LogInformation(
                $" Total Number of forms :\n" +
                $"NumberOfForms: {baseFormDefinitions.Count} cf_id: {cf?.Id} suppliedTemplateName: {suppliedTemplateName} formCategory: {formCategory} formSubcategory {formSubcategory} " +
                $" used by service {uid}");

            RequestLogWriter?.LogInformation(
                $" Template name for the PDF Generation :\n" +
                $"formDefinition: {formDefinition} cf_id: {cf?.Id}");

            // Each entry pairs a data-parameter key with a loaded model, and each entry later
            // becomes one rendered document.
            var dataModels = QueryHelper.GetFormData(formDefinition, printingParams);

            // The definition and every FormBaseModel are tagged with the company file id, which
            // the later log lines report.
            formDefinition.CorrelationKey = cf?.Id;

            foreach (var dataModel in dataModels.Values)
            {
                if (dataModel is FormBaseModel formBaseModel)
                {
                    formBaseModel.CorrelationKey = cf?.Id;
                }
            }

            if (customForm != null)
            {
                RequestLogWriter?.LogInformation(
                 "Custom form for the PDF Generation :\n" +
                 $"FormCategory: {customForm.FormCategory} FormName: {customForm.FormName} FormSubCategory: {customForm.FormSubCategory} Description: {customForm.Description}" +
                 $" cf_id: {cf?.Id} used by service {uid}");
            }

            // Only the first data model is inspected; a null result, when that model is not
            // IUidable or there are no models, skips the check.
            var uidNullable = GetUidFromDataModels(dataModels);

            if (uidNullable != null)
            {
                RequestLogWriter?.LogInformation($"FormDataModel dataUid {uidNullable} uid {uid}");
            }

            // A Uid mismatch means the loaded entity is not the one requested, so no document is
            // produced.
            if (uidNullable != null && uid != uidNullable)
            {
                var exSb = new StringBuilder();
                exSb.AppendFormat("Expected entity requested Uid: {0} does not match retrieved entity Uid: {1}",
                    uid, uidNullable);

                // The extra diagnostics are best-effort: any exception while collecting them is
                // swallowed, and the throw in finally runs with or without the extra line.
                try
                {
                    var categoryName = Enum.GetName(typeof(FormCategories), formCategory);
                    var companyFileId = cf.Id;
                    var cfDb = cf.Connection?.Database;
                    // Database names pass through NameFilter.StripSerialNumber before they go into
                    // the message, and a missing connection is shown as [null].
                    var cfDbName = cfDb != null ? NameFilter.StripSerialNumber(cfDb) : "[null]";
                    // The thread-cached connection's database is reported next to the company
                    // file's, so the message shows whether the two differ.
                    var tlsCachedConnection = TlsDbConnectionCache.GetConnection()?.Database;
                    var tlsCachedDatabaseName = tlsCachedConnection != null
                        ? NameFilter.StripSerialNumber(tlsCachedConnection)
                        : "[null]";

                    exSb.AppendLine();
                    exSb.AppendFormat(
                        "FormCategory: {0}, CF.CDFGuid: {1}, RequestedEntityUID: {2}, RetrievedEntityUID: {3}, CF.DatabaseName: {4}, TlsCachedDatabaseName: {5}",
                        categoryName, companyFileId, uid, uidNullable, cfDbName,
                        tlsCachedDatabaseName);
                }
                catch (Exception)
                {
                    // Do nothing while in the middle of throwing another exception
                }
                finally
                {
                    throw new ExpectedEntityNotRetrievedException(exSb.ToString());
                }
            }

            // Although Template and Form generation have already taken place above, in case of a long conversion Job,
            // moving the lock here would open the way for WinServer requests to make progress regardeless of a long conversion job.

            lock(XpsCreationLock)
            {     
                // Returns either the single rendered document or a merge of several; it is null
                // when there is one data model and no view model, in which case GetXps throws
                // InvalidOperationException.
                var fixedDocument =
                    CreateFixedDocument(dataModels, formDefinition, customForm, PrintedCopies, cf);

                RequestLogWriter?.LogInformation(
                    $"after CreateFixedDocument :\n" +
                    $"FormCategory: {customForm?.FormCategory} FormName: {customForm?.FormName} FormSubCategory: {customForm?.FormSubCategory} Description: {customForm?.Description}" +
                    $" cf_id: {cf?.Id} used by service {uid} formDefinition_cfId {formDefinition?.CorrelationKey}");

                var xpsBytes = GetXps(fixedDocument);

                return xpsBytes;
            }
        }

        /// <summary>
        /// Inspect the first item in the dictionary and return
        /// the Uid (when available)
        /// </summary>
        private Guid? GetUidFromDataModels(IDictionary<FormDataParams, object> dataModels)
        {
            // On an empty dictionary, FirstOrDefault yields a default pair with a null Value,
            // which falls through to null; which entry counts as first follows the dictionary's
            // enumeration order.
            var first = dataModels.FirstOrDefault().Value;

            if (first is IUidable uidable)
            {
                return uidable.Uid;
            }

            return null;
        }

        /// <summary>
        /// Generate the fixed document to be printed, generated in code.
        /// </summary>
        /// <returns>The fixed document created by this method for printing.</returns>
        private FixedDocument CreateFixedDocument(IDictionary<FormDataParams, object> formModels, FormTemplateDefinition formDefinition, ICustomForm customForm, int copies, ICompanyFile cf)
        {
            var mergedDocument = new FixedDocument();

            RequestLogWriter?.LogInformation(
                $"GetFormPrintingMetadata :\n" +
                $"IsBaseTemplate: {formDefinition?.IsBaseTemplate} FormTemplateName: {formDefinition?.FormTemplateName} TemplateType: {formDefinition?.TemplateType} TemplateInfo: {formDefinition?.TemplateInfo} " +
                $"cf_id: {cf?.Id} formDefinition.CorrelationKey: {formDefinition?.CorrelationKey}");

                    foreach (var formModel in formModels.Values)
                    {
                        if (formModel is FormBaseModel formBaseModel)
                        {
                            RequestLogWriter?.LogInformation(
                                $"formModel CorrelationKey: {formBaseModel.CorrelationKey}");
                        }
                    }

            foreach (var data in formModels)
            {

                if (customForm != null)
                {
                    RequestLogWriter?.LogInformation(
                    "Custom form for the PDF Generation inside GetFormPrintingMetadata method :\n" +
                    $"FormCategory: {customForm.FormCategory} FormName: {customForm.FormName} FormSubCategory: {customForm.FormSubCategory} Description: {customForm.Description}" +
                    $" cf_id: {cf?.Id}");
                }
                var printedPage = GetPrintViewDocument(formDefinition, customForm, copies, data, cf);

                // With one data model, its own document is returned as is, even when null; with
                // zero, the loop never runs and the empty mergedDocument is returned.
                if (formModels.Count <= 1)
                {
                    RequestLogWriter?.LogInformation(
                        $"ThreadID for printDocument when page count is 1 :\n" +
                        $"ManagedThreadId: {printedPage?.Dispatcher?.Thread?.ManagedThreadId} cf_id: {cf?.Id}");
                    return printedPage;
                }


                // With several models, a model that produced no document is skipped and the rest
                // are merged in order.
                if (printedPage == null)
                {
                           continue;
                }

                MergePrintDocuments(mergedDocument, printedPage);
            }

            RequestLogWriter?.LogInformation(
               $"ThreadID for printDocument when page count is greater than 1 :\n" +
               $"ManagedThreadId: {mergedDocument?.Dispatcher?.Thread?.ManagedThreadId} cf_id: {cf?.Id} formDefinition_cfid {formDefinition?.CorrelationKey}");

            return mergedDocument;
        }

        private FixedDocument GetPrintViewDocument(FormTemplateDefinition formDefinition, ICustomForm customForm, int copies, KeyValuePair<FormDataParams, object> formModel, ICompanyFile cf) 
        {
            RequestLogWriter?.LogInformation($"In GetPrintViewDocument: formDefinition_cfid {formDefinition?.CorrelationKey}");

            // The view model is disposed when this block ends, after GetPrintViewDocument has
            // produced the document it returns.
            using (var viewModel = QueryHelper.GetFormWorkspaceViewModel(formDefinition, customForm, formModel, cf))
            {
                if ((formModel.Value as FormBaseModel) is FormBaseModel formBaseModel)
                {
                    RequestLogWriter?.LogInformation(
                        $"formModel CorrelationKey: {formBaseModel.CorrelationKey}");
                }

                if (viewModel != null)
                {
                    viewModel.SetViewMode(ViewMode.Print);

                    return viewModel.GetPrintViewDocument(copies, cf?.Id);
                }
            }

            // Reached when the helper returns no view model; CreateFixedDocument treats null as no
            // document.
            return null;
        }

        /// <summary>
        /// Get a byte array of the contents of the given Fixed Document.
        /// </summary>
        /// <param name="mergedDocument">The FixedDocument to get the bytes from.</param>
        /// <returns>The bytes of the FixedDocument</returns>
        private byte[] GetXps(FixedDocument mergedDocument)
        {
            RequestLogWriter?.LogInformation(
                $"ThreadID in GetXps  :\n" +
                $"ManagedThreadId: {mergedDocument?.Dispatcher?.Thread.ManagedThreadId}");

            byte[] resultBytes;

            // The nested usings close the XPS document and the package before ToArray, so the
            // package contents are fully written to the stream when the bytes are taken.
            using (var outputStream = new MemoryStream())
            {
                using (var outputPackage = Package.Open(outputStream, FileMode.Create))
                {
                    using (var outputXpsDocument = new XpsDocument(outputPackage))
                    {
                        var xpsInputWriter = XpsDocument.CreateXpsDocumentWriter(outputXpsDocument);
                       
                        // The document is shown in the invisible window only for the duration of
                        // Write, and the window is closed right after.
                        using (new PrintPreviewHelper(mergedDocument))
                        {
                            // A null document throws InvalidOperationException instead of writing
                            // an empty package.
                            xpsInputWriter.Write(mergedDocument?.DocumentPaginator ?? throw new InvalidOperationException());
                        }
                    }
                }

                resultBytes = outputStream.ToArray();
            }

            return resultBytes;
        }

        /// <summary>
        /// Add all pages contained in the sourceDoc panel to the master panel.
        /// </summary>
        /// <param name="masterDocument">The panel to add the given document too.</param>
        /// <param name="sourceDoc">The panel with the pages to be added.</param>
        private static void MergePrintDocuments(FixedDocument masterDocument, FixedDocument sourceDoc)
        {
            if (masterDocument == null || sourceDoc == null)
                return;

            // Only the first child of each non-empty FixedPage is considered, and it is kept only
            // if it is an RFPrintPage; any other page content is dropped.
            var sourcePages = sourceDoc.Pages
                .Select(pageContent => pageContent.Child)
                .Where(fixedpage => fixedpage.Children.Count > 0)
                .Select(fixedpage => fixedpage.Children[0]);

            // The lazy query is copied into a list before the loop, because the loop removes
            // children from the very pages the query reads.
            var printPages = new List<RFPrintPage>();

            printPages.AddRange(sourcePages.OfType<RFPrintPage>());

            foreach (var printPage in printPages)
            {
                if (printPage != null)
                {
                    // A WPF element can have only one parent, so each RFPrintPage is detached from
                    // its source FixedPage before it is added to a new one.
                    if (printPage.Parent is FixedPage containerFixedPage)
                    {
                        containerFixedPage.Children.Remove(printPage);
                    }

                    var masterFixedPage = new FixedPage();
                    masterFixedPage.Children.Add(printPage);

                    // The page is wrapped as a FixedPage inside a PageContent, the form
                    // FixedDocument.Pages accepts; AddChild sets the PageContent's page.
                    var masterPageContent = new PageContent();
                    ((IAddChild)masterPageContent).AddChild(masterFixedPage);

                    masterDocument.Pages.Add(masterPageContent);
                }
            }
        }

        /// <summary>
        /// Helper class that shows the document in an invisible window while it is written,
        /// and closes that window again when disposed.
        /// </summary>
        private sealed class PrintPreviewHelper : IDisposable
        {
            private bool _disposed;

            public PrintPreviewHelper(FixedDocument fixedDocument)
            {
                // A zero-sized, fully transparent window with no chrome, so showing it puts
                // nothing visible on screen; as a WPF Window it must be created on an STA thread.
                DocumentWindow = new Window
                {
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Width = 0, Height = 0, Opacity = 0
                };

                Document = fixedDocument;

                // Rendering starts in the constructor, so the window is already shown when the
                // body of the using block runs.
                RenderDocumentTemp();
            }

            private FixedDocument Document { get; set; }

            private Window DocumentWindow { get; set; }

            private void RenderDocumentTemp()
            {
                // The document is hosted in a DocumentViewer, which becomes the content of the
                // shown window.
                var documentViewer = new DocumentViewer { Document = Document };

                DocumentWindow.Content = documentViewer;

                DocumentWindow.Show();
            }

            private void Close()
            {
                DocumentWindow.Close();
            }

            private void Dispose(bool disposing)
            {
                // Guards against a second Dispose closing the window again.
                if (_disposed)
                {
                    return;
                }

                if (disposing)
                {
                    this.Close();
                }

                _disposed = true;
            }

            /// <summary>
            /// There is no finalizer, so disposing is always true here and the first Dispose always
            /// closes the window.
            /// </summary>
            public void Dispose()
            {
                this.Dispose(true);
            }
        }
    }
}
