/*
 * Runs document-creation delegates on one dedicated STA background thread that owns a WPF
 * Dispatcher, apart from the request threads. The static constructor starts that thread and blocks
 * until its Dispatcher exists, so CreateXps can find it with Dispatcher.FromThread. CreateXps runs
 * the supplied delegate synchronously on that thread through Dispatcher.Invoke. It carries the
 * delegate's result or exception back to the caller through a TaskCompletionSource.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Governs the independent ThreadDispatcher (separate to the web-threadpool) for Xps Document Creation.
    /// </summary>
    public class XpsCreationDispatcher : IXpsCreationDispatcher
    {
        public static Thread DispatcherThread { get; set; }

        /// <summary>
        /// BackGroundThread and Dispatcher setup for PDF.
        /// </summary>
        static XpsCreationDispatcher()
        {
            // Lets the constructor wait until the new thread has created its Dispatcher; without
            // the wait, an early FromThread call could return null.
            using (var dispatcherStarted = new ManualResetEvent(false))
            {
                DispatcherThread = new Thread(() =>
                {
                    // implicitly instantiate the Dispatcher.
                    var dummy = Dispatcher.CurrentDispatcher;

                    // set the helper event, to wait for the caller thread to resume.
                    dispatcherStarted.Set();

                    // run the dispatcher message pump.
                    Dispatcher.Run();
                });

                // WPF windows and documents require a single-threaded apartment, and this must be
                // set before Start.
                DispatcherThread.SetApartmentState(ApartmentState.STA);

                // Marked as background, so the endless message pump does not keep the process
                // alive.
                DispatcherThread.IsBackground = true;

                DispatcherThread.Start();

                // main thread, wait for the message pump to start before resuming main thread flow.
                dispatcherStarted.WaitOne();
            }
        }

        public byte[] CreateXps(CreateXpsInvoiceDelegate creatorDelegate, string suppliedTemplateName, string contactTemplateName, Huxley.RF.API.FormTemplates.FormCategories formCategory,
            Huxley.RF.API.FormTemplates.FormSubCategories formSubcategory, Huxley.RF.API.FormTemplates.FormTemplateType defaultTemplate,
            ICompanyFile cf, int invoiceRecordId, Guid uid, IApiRequestLogWriter requestLogWriter)
        {
            var tcs = new TaskCompletionSource<byte[]>();

            Action pdfDelegate = () =>
            {
                try
                {
                    requestLogWriter?.LogInformation($" In CreateXps before SetResult : cf_id: {cf?.Id}" +
                                 $" suppliedTemplateName: {suppliedTemplateName} formCategory: {formCategory} formSubcategory {formSubcategory}" +
                                 $"  used by service {uid} ");

                    // An exception from the creator is stored in the task rather than thrown out
                    // of Invoke.
                    tcs.SetResult(creatorDelegate(suppliedTemplateName,
                        contactTemplateName,
                        formCategory,
                        formSubcategory,
                        defaultTemplate,
                        cf,
                        invoiceRecordId,
                        uid));

                    requestLogWriter?.LogInformation(
                        $" In CreateXps after SetResult : cf_id: {cf?.Id}" +
                        $" suppliedTemplateName: {suppliedTemplateName} formCategory: {formCategory} formSubcategory {formSubcategory}" +
                        $"  used by service {uid} ");
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            };

            Dispatcher dispatcher = null;

            try
            {
                dispatcher = Dispatcher.FromThread(DispatcherThread);

                // Invoke blocks until pdfDelegate has finished, so the task is already complete
                // and Result does not wait.
                dispatcher.Invoke(pdfDelegate);

                return tcs.Task.Result;
            }
            catch (AggregateException ex)  // capture the 'inner exception' of a Task
            {
                // Result wraps a stored exception in an AggregateException; rethrowing the inner
                // one through ExceptionDispatchInfo keeps the creator's original exception type
                // and stack trace.
                if (ex.InnerException == null)
                {
                    throw;
                }

                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();

                throw;
            }
            finally
            {
                // Runs even after a failure: it queues a no-op at SystemIdle priority and waits
                // for it, so the caller returns only once operations queued at higher priority
                // have been processed.
                dispatcher?.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(o => null), null);
            }
        }
    }
}
