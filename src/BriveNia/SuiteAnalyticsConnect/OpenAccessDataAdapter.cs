/*
 * Adapts DbDataAdapter to OpenAccess commands: the four command properties are typed wrappers over
 * the base properties. The constructors build a SelectCommand from command text plus either a
 * connection or a connection string. RowUpdating and RowUpdated handlers are stored in the
 * Component Events list under two private key objects. During Update the base class calls
 * CreateRowUpdatingEvent and CreateRowUpdatedEvent, which return OpenAccess argument types.
 * OnRowUpdating and OnRowUpdated then pass those arguments to the stored handlers, which is where
 * OpenAccessCommandBuilder hooks in.
 */
using System;
using System.Data;
using System.Data.Common;

namespace BriveNia.SuiteAnalyticsConnect {
	public sealed class OpenAccessDataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter {

		internal const string footprint = "$Revision$";
		/// <summary>
		/// The Events list compares these keys by reference, and each event gets its own instance.
		/// </summary>
		private static readonly object EventRowUpdated = new object();
		private static readonly object EventRowUpdating = new object();

		public OpenAccessDataAdapter() {
			// This suppresses the finalizer that Component declares, so the garbage collector does
			// not call Dispose(false) on adapters.
			System.GC.SuppressFinalize(this);
		}

		public OpenAccessDataAdapter(OpenAccessCommand selectCommand)
			: this() {
			SelectCommand = selectCommand;
		}

		public OpenAccessDataAdapter(string selectCommandText, string selectConnectionString)
			: this() {
			// Each adapter built this way gets a new connection, and the connection is not opened
			// here.
			OpenAccessConnection conn = new OpenAccessConnection(selectConnectionString);
			SelectCommand = new OpenAccessCommand(selectCommandText, conn);
		}

		public OpenAccessDataAdapter(string selectCommandText, OpenAccessConnection selectConnection)
			: this() {
			SelectCommand = new OpenAccessCommand(selectCommandText, selectConnection);
		}

		public event OpenAccessRowUpdatingEventHandler RowUpdating {
			add {
				// When a handler targeting an OpenAccessCommandBuilder is added while a handler is
				// already registered, the delegate that DelegateUtility.FindBuilder returns for the
				// registered handler is removed first. The new handler is then added.
				OpenAccessRowUpdatingEventHandler handler = (OpenAccessRowUpdatingEventHandler)this.Events[EventRowUpdating];
				// A builder's delegate has the builder as its Target, because
				// OpenAccessCommandBuilder.SetRowUpdatingHandler creates it that way. Handlers
				// with other targets are added without any removal.
				if ((handler != null) && (value != null) && (value.Target is OpenAccessCommandBuilder)) {

					OpenAccessRowUpdatingEventHandler eDelegate = (OpenAccessRowUpdatingEventHandler)global::ConnectionPooling.DelegateUtility.FindBuilder(handler); 
					if (eDelegate != null) {
						Events.RemoveHandler(EventRowUpdating, eDelegate);
					}
				}
				Events.AddHandler(EventRowUpdating, value);
			}
			remove {
				Events.RemoveHandler(EventRowUpdating, value);
			}
		}

		public event OpenAccessRowUpdatedEventHandler RowUpdated {
			add {
				Events.AddHandler(EventRowUpdated, value);
			}
			remove {
				Events.RemoveHandler(EventRowUpdated, value);
			}
		}

		public OpenAccessCommand SelectCommand {
			get {
				return base.SelectCommand as OpenAccessCommand;
			}
			set {
				base.SelectCommand = value;
			}
		}

		public OpenAccessCommand InsertCommand {
			get {
				return base.InsertCommand as OpenAccessCommand;
			}
			set {
				base.InsertCommand = value;
			}
		}

		public OpenAccessCommand UpdateCommand {
			get {
				return base.UpdateCommand as OpenAccessCommand;
			}
			set {
				base.UpdateCommand = value;
			}
		}

		public OpenAccessCommand DeleteCommand {
			get {
				return base.DeleteCommand as OpenAccessCommand;
			}
			set {
				base.DeleteCommand = value;
			}
		}

		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) {

			// These typed arguments are what let OnRowUpdated reach the handlers. The builder's
			// HandleRowUpdated reads Status, Command and Row from them.
			return new OpenAccessRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);

		}

		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) {

			return new OpenAccessRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override void OnRowUpdating(RowUpdatingEventArgs value) {

			OpenAccessRowUpdatingEventArgs iargs = value as OpenAccessRowUpdatingEventArgs;
			OpenAccessRowUpdatingEventHandler handler = (OpenAccessRowUpdatingEventHandler)this.Events[EventRowUpdating]; 
			// No handler runs if the arguments are not of the OpenAccess type or if no handler is
			// registered.
			if ((null != handler) && (null != iargs)) {
				handler(this, iargs);
			}
		}

		protected override void OnRowUpdated(RowUpdatedEventArgs value) {
			OpenAccessRowUpdatedEventArgs iargs = value as OpenAccessRowUpdatedEventArgs;
			OpenAccessRowUpdatedEventHandler handler = (OpenAccessRowUpdatedEventHandler)this.Events[EventRowUpdated]; 
			// This uses the same dispatch rule as OnRowUpdating.
			if ((null != handler) && (null != iargs)) {
				handler(this, iargs);

			}
		}
	}
}
