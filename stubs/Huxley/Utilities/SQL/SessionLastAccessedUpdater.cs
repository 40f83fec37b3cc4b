// Stand-in for Huxley's login session heartbeat: marks a live login session as used now.
using System;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.DataAccessLayer.Utilities;

namespace VALNEVIK.Huxley.Utilities.SQL
{
    public sealed class SessionLastAccessedUpdater
    {
        /// <summary>Marks the session as used now; false when it is unknown or was idle longer than the expiry interval.</summary>
        public bool Update(CompanyFileConnection connection, Guid loginSessionId, TimeSpan sessionExpiry)
        {
            if (connection?.Store == null)
                throw new ArgumentNullException(nameof(connection));

            return LoginSessions.Touch(connection.Store.FilePath, loginSessionId, sessionExpiry);
        }
    }
}
