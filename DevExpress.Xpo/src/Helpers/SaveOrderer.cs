/*
 * Orders pending saves so that each new object is inserted after the new objects it references.
 * PrepareSaveOrder splits the session's objects into inserts and updates and skips those marked
 * for deletion. Inserts are sorted through a graph built from their object-typed properties, and
 * updates are appended after them unordered. The graph lives in two mirrored maps, References and
 * ReferredBy, which MarkObjectAsSaved updates together as it moves an object into Result. When
 * only cycles remain, one object on a cycle is emitted anyway to break it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.Helpers {
    public class SaveOrderer {
        public readonly XPDictionary Dictionary;
        public readonly IDictionary NonSavedObjects;
        /// <summary>
        /// ReferredBy maps each new object to the new objects pointing at it, and References is the
        /// reverse; the inner dictionaries store each object as both key and value, acting as sets.
        /// </summary>
        public readonly Dictionary<object,IDictionary> ReferredBy;
        public readonly Dictionary<object,IDictionary> References;
        public readonly IList Result;
        private SaveOrderer(XPDictionary dictionary, ICollection newObjectsToSave) {
            this.Dictionary = dictionary;
            this.Result = new ArrayList(newObjectsToSave.Count);
            this.ReferredBy = new Dictionary<object, IDictionary>(newObjectsToSave.Count);
            this.References = new Dictionary<object, IDictionary>(newObjectsToSave.Count);
            // All ReferredBy entries exist before the second pass so it can test whether a
            // referenced value is one of the new objects; references to any other object are
            // ignored.
            foreach(object newObject in newObjectsToSave) {
                ReferredBy.Add(newObject, new SillyObjectDictionary());
            }
            foreach(object newObject in newObjectsToSave) {
                IDictionary references = new SillyObjectDictionary();
                References.Add(newObject, references);
                XPClassInfo ci = Dictionary.GetClassInfo(newObject);
                foreach(XPMemberInfo mi in ci.ObjectProperties) {
                    object refValue = mi.GetValue(newObject);
                    if(refValue != null && ReferredBy.ContainsKey(refValue)) {
                        references[refValue] = refValue;
                        ReferredBy[refValue][newObject] = newObject;
                    }
                }
            }
        }
        /// <summary>
        /// Removes obj from both sides of every edge it is part of, then appends it to Result; obj
        /// must still be in both maps or the indexers throw KeyNotFoundException.
        /// </summary>
        public void MarkObjectAsSaved(object obj) {
            foreach(object referrer in ReferredBy[obj].Keys) {
                References[referrer].Remove(obj);
            }
            foreach(object referred in References[obj].Keys) {
                ReferredBy[referred].Remove(obj);
            }
            ReferredBy.Remove(obj);
            References.Remove(obj);
            Result.Add(obj);
        }
        public void Do() {
            ProcessGoodObjects();
            while(References.Count > 0) {
                EleminateLoop();
                ProcessGoodObjects();
            }
        }
        void ProcessGoodObjects() {
            int objs;
            // Passes repeat until one adds nothing, since saving an object can free its referrers;
            // iterating a key snapshot allows removal during the loop.
            do {
                objs = Result.Count;
                foreach(object obj in new ArrayList(References.Keys)) {
                    if(References[obj].Count == 0) MarkObjectAsSaved(obj);
                }
            } while(objs != Result.Count);
        }
        /// <summary>
        /// Follows the first outgoing reference until an object repeats, which lies on a cycle:
        /// A-&gt;B-&gt;C-&gt;B returns B. Once ProcessGoodObjects has run, every remaining object
        /// has a remaining reference, so the throw is not reached.
        /// </summary>
        object FindLoopObject(IDictionary passedObjects, object nextObject) {
            if(passedObjects.Contains(nextObject)) return nextObject;
            passedObjects.Add(nextObject, nextObject);
            foreach(object referred in References[nextObject].Keys) {
                return FindLoopObject(passedObjects, referred);
            }
            throw new InvalidOperationException("internal XPO error");
        }
        void EleminateLoop() {
            // Only the first remaining key is used; emitting one loop object breaks a cycle, and
            // Do then resumes normal ordering.
            foreach(object obj in References.Keys) {
                object loopObj = FindLoopObject(new SillyObjectDictionary(), obj);
                MarkObjectAsSaved(loopObj);
                return;
            }
            throw new InvalidOperationException("internal XPO error");
        }

        static ICollection DoOrder(XPDictionary dictionary,ICollection newObjectsToSave) {
            SaveOrderer orderer = new SaveOrderer(dictionary, newObjectsToSave);
            orderer.Do();
            return orderer.Result;
        }

        public static IList PrepareSaveOrder(Session session) {
            IList objectsToInsert = new ArrayList();
            IList objectsToUpdate = new ArrayList();
            foreach(object obj in session.GetObjectsToSave()) {
                if(!session.IsObjectToDelete(obj)) {
                    if(session.IsNewObject(obj))
                        objectsToInsert.Add(obj);
                    else
                        objectsToUpdate.Add(obj);
                }
            }
            ArrayList result = new ArrayList();
            result.AddRange(DoOrder(session.Dictionary, objectsToInsert));
            // Non-new objects follow all inserts with no ordering among them.
            result.AddRange(objectsToUpdate);
            return result;
        }
    }
}
