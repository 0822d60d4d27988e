/*
 * Lets code state OpenAccessPermission requirements declaratively; when the runtime processes the
 * attribute it calls CreatePermission, which passes this attribute to the OpenAccessPermission
 * constructor.
 */
namespace BriveNia.SuiteAnalyticsConnect
{
    using System;
    using System.Data.Common;
    using System.Security;
    using System.Security.Permissions;

    /// <summary>
    /// The attribute may appear several times on one target, and derived classes do not inherit it.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public sealed class OpenAccessPermissionAttribute : DBDataPermissionAttribute
    {
        internal const string footprint = "$Revision$";

        /// constructor
        public OpenAccessPermissionAttribute(SecurityAction action) : base(action)
        {
        }

        /// CreatePermission
        public override System.Security.IPermission CreatePermission()
        {
            return new OpenAccessPermission(this);
        }
    }
}
