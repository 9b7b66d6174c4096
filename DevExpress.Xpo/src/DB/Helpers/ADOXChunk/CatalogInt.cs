/*
 * Binds a COM interface through IDispatch with a fixed GUID; Create invokes dispatch member 6 with
 * a connection string and returns its result marshaled as a VARIANT.
 */
namespace DevExpress.Xpo.DB.Helpers.ADOXChunk {
	using System;
	using System.Data.OleDb;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FLicensed)]
	[Guid("00000603-0000-0010-8000-00AA006D2EA4")]
	public interface CatalogInt {
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object Create([In] string connectString);
	}
}
