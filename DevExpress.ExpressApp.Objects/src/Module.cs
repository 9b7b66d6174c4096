/*
 * Supplies a module whose persistent object assemblies depend on a constructor flag: the assembly
 * holding Person when true, otherwise the base module's list.
 */
using System.Collections.Generic;
using System.Reflection;
using DevExpress.Persistent.BaseImpl;

namespace DevExpress.ExpressApp.Objects {
	public sealed class Module : ModuleBase {
		bool loadAllObjects;

		public Module()
			: this(false) {
		}

		public Module(bool loadAllObjects) {
			this.loadAllObjects = loadAllObjects;
		}

		public override IList<Assembly> GetPersistentObjectAssemblies() {
			// When the flag is true, the base list is replaced, not added to.
			if(loadAllObjects) {
				return new Assembly[] { typeof(Person).Assembly };
			}
			else {
				return base.GetPersistentObjectAssemblies();
			}
		}
		public override string Name {
			get {
				return "BaseObjectsModule";
			}
		}
	}
}
