/*
 * A code access permission class built on DBDataPermission, whose constructors forward to the base
 * class. The settings-based constructor starts from no permission and grants one connection
 * string. Copy duplicates the permission through a private copy constructor.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using ConnectionPooling;

namespace BriveNia.SuiteAnalyticsConnect{
  using MiviTra.Common;

  [System.Serializable]
  [SuppressMessage("Microsoft.Security", "CA2112")]
  public sealed class OpenAccessPermission : DBDataPermission {
    internal const string footprint = "$Revision$";

    private OpenAccessPermission (OpenAccessPermission slqPermission) : base (slqPermission) { }

    internal OpenAccessPermission (OpenAccessPermissionAttribute attribute) : base (attribute) { }

    internal OpenAccessPermission (ConnectionSettings settings) : base (PermissionState.None) {
      // A null restriction list with AllowOnly permits no keywords beyond those in this one
      // connection string.
      Add (settings.GetConnectionString (false), null, KeyRestrictionBehavior.AllowOnly);
    }

    /// <summary>
    /// Because the error flag is true, any call to this constructor fails to compile.
    /// </summary>
    [Obsolete ("OpenAccessPermission() constructor has been deprecated. Use OpenAccessPermission(PermissionState.None) constructor instead.", true)]
    public OpenAccessPermission()
      : base(PermissionState.None) {
    }

    public OpenAccessPermission (PermissionState state) : base (state) {
    }

    public override IPermission Copy() {
      // The private constructor hands this instance to the base copy constructor.
      return new OpenAccessPermission (this);
    }
  };
}
