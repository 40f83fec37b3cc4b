/*
 * Holds a company's timesheet preferences in three plain properties: whether timesheets are used,
 * the day a timesheet week starts on, and how timesheets are used. The class has no behaviour of
 * its own, so whatever reads or writes preferences sets each property directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CompanyPreferencesDto
    {
        /// <summary>
        /// A System.DayOfWeek value, so it ranges over Sunday through Saturday.
        /// </summary>
        public DayOfWeek UseTimesheetsWeekStarts { get; set; }
        public bool UseTimesheets { get; set; }
        public PreferencesHowUseTimesheets UseTimesheetsAction { get; set; }
    }
}
