/*
 * Abstract RepositoryEx2 base that adds document output to a repository by handing the work to one
 * XpsDocumentRepositoryCommon built in its constructor from the same query helper and log writer.
 * Subclasses implement GetDocument, and GetXps is the protected route into the shared helper: it
 * writes a request log line and then lets the helper validate the layout, find the form data,
 * build the document and return PDF bytes. Because this class only has the five-argument helper
 * constructor, the payment details appendix setting is always on. Internal callers can swap the
 * converter that the helper uses.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.RF.API.FormTemplates;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Modern Repository with LL models for PDF functionality.
    /// </summary>
    /// <typeparam name="TApiEntity"></typeparam>
    /// <typeparam name="TIAccountRightAggregateService"></typeparam>
    /// <typeparam name="TIAccountRightAggregateRoot"></typeparam>
    public abstract class XpsDocumentRepositoryBase<TApiEntity, TIAccountRightAggregateService, TIAccountRightAggregateRoot> : RepositoryEx2<TApiEntity, TIAccountRightAggregateService, TIAccountRightAggregateRoot>
        where TApiEntity : class, IEntityUid
        where TIAccountRightAggregateService : IBusinessObjectService<TIAccountRightAggregateRoot>
        where TIAccountRightAggregateRoot : class, IAggregateRoot
    {
        /// <summary>
        /// Holds all of the document logic. It is created once per repository and shared by GetXps,
        /// GetLayoutType, SetDocumentConverter and the XpsCreator property.
        /// </summary>
        private readonly XpsDocumentRepositoryCommon<TApiEntity> _xpsDocumentRepoCommon;

        /// <summary>
        /// Passes the helper's creator through. The false flag means using it gives a compiler
        /// warning, not an error.
        /// </summary>
        [Obsolete("Use XpsCreator in VALNEVIK.Huxley.VersionIndependent.Utilities.Xps", false)]
        protected IXpsCreator XpsCreator => _xpsDocumentRepoCommon.XpsCreator;

        /// <summary>
        /// This is un-implemented so this class will throw a compilation error until klass overrides this.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        public abstract byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri);

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="queryHelper"></param>
        /// <param name="commandHelper"></param>
        /// <param name="requestLogWriter"></param>
        /// <param name="xpsCreationDispatcher"></param>
        /// <param name="xpsCreator"></param>
        /// <param name="formCategories"></param>
        protected XpsDocumentRepositoryBase(IQueryHelperEx<TApiEntity> queryHelper, IRepositoryCommandHelper2<TIAccountRightAggregateRoot, TApiEntity, TIAccountRightAggregateService> commandHelper, IApiRequestLogWriter requestLogWriter, IXpsCreationDispatcher xpsCreationDispatcher, IXpsCreator xpsCreator, FormCategories formCategories) : base(queryHelper, commandHelper, requestLogWriter)
        {
            // Calls the helper constructor without an appendix flag, so the helper chains with
            // includePaymentDetailsAppendix set to true.
            _xpsDocumentRepoCommon = new XpsDocumentRepositoryCommon<TApiEntity>(queryHelper, requestLogWriter, xpsCreationDispatcher, xpsCreator, formCategories);
        }

        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri, int layoutType, FormSubCategories formSubcategory, FormTemplateType defaultTemplate)
        {
            // The log call sits in its own try so that any exception thrown while building or
            // writing the message is dropped and the document request still goes ahead.
            try
            {
                RequestLogWriter.LogInformation(
                    $"XpsDocumentRepositoryBase::Request for XPS document - SessionId:{context.SessionId}, Id:{id}, Uri:{uri} - for FormTemplateType:{defaultTemplate.ToString()} ");
            }
            catch (Exception)
            {

                // for logging only
            }
            // Everything after logging, including layout validation and exception mapping, happens
            // in the shared helper.
            return _xpsDocumentRepoCommon.GetXps(context, id, uri, layoutType, formSubcategory, defaultTemplate);
        }

        /// <summary>
        /// Overriding this changes only what callers of this method see, because the helper's
        /// GetXps calls the helper's own GetLayoutType, not this one.
        /// </summary>
        protected virtual Huxley.API.Enums.LayoutType GetLayoutType(IApiCompanyFile context, Guid id)
        {
            return _xpsDocumentRepoCommon.GetLayoutType(context, id);
        }

        /// <summary>
        /// Replaces the converter the helper would otherwise create on first use. It affects every
        /// later GetXps call on this repository, including the appendix step.
        /// </summary>
        internal void SetDocumentConverter(Huxley.VersionIndependent.Utilities.Forms.IDocumentConverter converter)
        {
            _xpsDocumentRepoCommon.DocumentConverter = converter;
        }
    }
}
