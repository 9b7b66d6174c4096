/*
 * Makes five extra skins available by registering each one with the default skin manager, with the
 * skin data taken from this assembly.
 */
namespace DevExpress.UserSkins {
    public class BonusSkins {
        /// <summary>
        /// Call this before any of these skin names is used, because this method is what adds them
        /// to the default manager.
        /// </summary>
        public static void Register() {
            // All five creators get the same "SkinData." prefix and this class's assembly, and
            // only the skin name differs between the calls.
            DevExpress.Skins.SkinManager.Default.RegisterSkin(new DevExpress.Skins.Info.SkinBlobXmlCreator("Coffee", "SkinData.", typeof(BonusSkins).Assembly, null));
            DevExpress.Skins.SkinManager.Default.RegisterSkin(new DevExpress.Skins.Info.SkinBlobXmlCreator("Liquid Sky", "SkinData.", typeof(BonusSkins).Assembly, null));
            DevExpress.Skins.SkinManager.Default.RegisterSkin(new DevExpress.Skins.Info.SkinBlobXmlCreator("London Liquid Sky", "SkinData.", typeof(BonusSkins).Assembly, null));
            DevExpress.Skins.SkinManager.Default.RegisterSkin(new DevExpress.Skins.Info.SkinBlobXmlCreator("Glass Oceans", "SkinData.", typeof(BonusSkins).Assembly, null));
            DevExpress.Skins.SkinManager.Default.RegisterSkin(new DevExpress.Skins.Info.SkinBlobXmlCreator("Stardust", "SkinData.", typeof(BonusSkins).Assembly, null));
        }
    }
}
