/*
 * Event data carrying one class metadata object, stored as passed with no null check and read-only
 * afterward, plus its handler delegate.
 */
namespace DevExpress.Xpo.Metadata {
	using System;
	public class ClassInfoEventArgs : EventArgs {
		XPClassInfo classInfo;
		public ClassInfoEventArgs(XPClassInfo classInfo) {
			this.classInfo = classInfo;
		}
		public XPClassInfo ClassInfo { get { return classInfo; } }
	}
	public delegate void ClassInfoEventHandler(Object sender, ClassInfoEventArgs e);
}
