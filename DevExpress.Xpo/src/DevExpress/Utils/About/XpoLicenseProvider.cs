/*
 * Reports the XPO product kind to the inherited DXLicenseProvider through an overridden Kind
 * property.
 */
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Resources;

namespace DevExpress.Utils.About {
	public class XpoLicenseProvider : DXLicenseProvider {
		protected override DevExpress.Utils.About.ProductKind Kind {
			get { return ProductKind.XPO; } 
		}
	}
}
