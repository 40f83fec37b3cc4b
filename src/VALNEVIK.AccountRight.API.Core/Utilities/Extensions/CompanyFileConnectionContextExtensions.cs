using System;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    public static class CompanyFileConnectionContextExtensions
    {
        /// <summary>
        /// The id under which the company file is published, or null for a file that is not published (a local file).
        /// </summary>
        public static Guid? GetPublishedCompanyFileId(this CompanyFileConnectionContext context)
        {
            return context.CompanyFileId == Guid.Empty ? (Guid?)null : context.CompanyFileId;
        }

        public static Guid? GetMyDotUserId(this CompanyFileConnectionContext context)
        {
            return context.MyDotUserId == Guid.Empty ? null : context.MyDotUserId;
        }
    }
}
