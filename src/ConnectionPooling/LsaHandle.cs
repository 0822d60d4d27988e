/*
 * Holds one session object from SecurityHelper.CreateLsaSession and forwards four queries to
 * SecurityHelper with it: ticket bytes by kind, session key, domain name and account name.
 * Exceptions from these calls propagate unchanged, and Dispose closes the session when it is
 * non-null.
 */
namespace ConnectionPooling {
    using System;
    using System.Security;

    using BriveNia.Common;

    internal sealed class LsaHandle : IDisposable {
        private object m_lsaInstance;

        internal LsaHandle(string name) {
            this.m_lsaInstance = SecurityHelper.CreateLsaSession(name);
        }

        /// <summary>
        /// kind goes to SecurityHelper.GetKerberosTicket without any check here.
        /// </summary>
        internal byte[] GetSecret(int kind) {
            return SecurityHelper.GetKerberosTicket(this.m_lsaInstance, kind);
        }

        internal byte[] GetSessionKey() {
            return SecurityHelper.GetSessionKey(this.m_lsaInstance);
        }

        internal String GetDomainName() {
            return SecurityHelper.GetDomainName(this.m_lsaInstance);
        }

        internal String GetAccountName() {
            return SecurityHelper.GetClientName(this.m_lsaInstance);
        }

        #region IDisposable Pattern Implementation

        public void Dispose() {
            if (this.m_lsaInstance != null) {
                SecurityHelper.CloseLsaSession(this.m_lsaInstance);
            }
        }

        #endregion IDisposable Pattern Implementation
    }
}
