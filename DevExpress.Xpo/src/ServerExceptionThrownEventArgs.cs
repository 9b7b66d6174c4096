/*
 * Carries an exception together with an action that event handlers may change through the Action
 * setter, while the exception itself stays read-only after construction.
 */
using System;

namespace DevExpress.Xpo {
	public class ServerExceptionThrownEventArgs : EventArgs {
		System.Exception _Exception;
		ServerExceptionThrownAction _Action;
		public ServerExceptionThrownEventArgs(System.Exception exception, ServerExceptionThrownAction action) {
			_Exception = exception;
			_Action = action;
		}
		/// <summary>
		/// Defaults the action to Skip when the caller gives none.
		/// </summary>
		public ServerExceptionThrownEventArgs(System.Exception exception) : this(exception, ServerExceptionThrownAction.Skip) { }
		public ServerExceptionThrownAction Action {
			get { return _Action; }
			set { _Action = value; }
		}
		public System.Exception Exception {
			get { return _Exception; }
		}
	}
}
