/*
 * A sealed object, hidden at design time and built on a given session and class metadata, holding
 * three untyped values that are marked non-persistent.
 */
namespace DevExpress.Xpo.Metadata.Helpers {
    using DevExpress.Xpo;
    
    [MemberDesignTimeVisibility(false)]
    [NonPersistent()]
    public sealed class IntermediateObject: XPBaseObject {
        [NonPersistent()]
        public object LeftIntermediateObjectField;
        [NonPersistent()]
        public object RightIntermediateObjectField;
        [NonPersistent()]
        public object IntermediateObjectOid;
        
        /// <summary>
        /// Hands both arguments to the base unchanged and sets no field, so all three values start
        /// as null.
        /// </summary>
        public IntermediateObject(Session session, XPClassInfo classInfo) 
            : base(session, classInfo) {
        }
    }
}
