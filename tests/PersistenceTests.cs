/*
 * Checks XPO persistence on the module's classes and on small nested classes declared here. Areas
 * covered are class metadata, association checks, save ordering, generated keys, optimistic
 * locking, deletion, collection loading, queries over uncommitted changes and one object per key.
 * Tests that need stored data write through one session and then read through a new UnitOfWork.
 * That session uses either the same data layer or a second TestData.Open of the same file, so the
 * assertions see committed state.
 */
using System;
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Exceptions;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;
using TorbeTec.Module;
using Xunit;

namespace TorbeTec.Tests {
    public class PersistenceTests {
        [Fact]
        public void ClassInfoListsMembersKeysSizesAssociationsAndServiceFields() {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            XPClassInfo creditors = session.GetClassInfo(typeof(Creditors));
            Assert.Equal("Oid", creditors.KeyProperty.Name);
            Assert.True(creditors.KeyProperty.IsAutoGenerate);
            Assert.Equal(100, creditors.GetMember("CreditorName").MappingFieldSize);
            Assert.Equal(4096, creditors.GetMember("Notes").MappingFieldSize);
            Assert.Same(session.GetClassInfo(typeof(Individual)), creditors.GetMember("Individual").ReferenceType);
            Assert.Equal("LastName", creditors.GetMember("Individual.LastName").Name);
            Assert.NotNull(creditors.OptimisticLockField);
            Assert.True(creditors.IsGCRecordObject);
            Assert.Equal("Tasks", session.GetClassInfo(typeof(TaskType)).GetMember("tasks").MappingField);
            System.Collections.Generic.List<string> persistent = new System.Collections.Generic.List<string>();
            foreach(XPMemberInfo member in creditors.PersistentProperties) persistent.Add(member.Name);
            Assert.Contains("CreditType", persistent);
            Assert.Contains("GCRecord", persistent);
            // CreditDispute is a member of Creditors but not one of its persistent properties,
            // because it is a many-to-many collection kept through an intermediate class.
            Assert.DoesNotContain("CreditDispute", persistent);
            XPMemberInfo disputes = creditors.GetMember("CreditDispute");
            Assert.True(disputes.IsManyToMany);
            // Both ends report the same intermediate class object, and its full name contains both
            // member names.
            Assert.Same(disputes.IntermediateClass, session.GetClassInfo(typeof(CreditDispute)).GetMember("Creditors").IntermediateClass);
            Assert.Contains("CreditDispute", disputes.IntermediateClass.FullName);
            Assert.Contains("Creditors", disputes.IntermediateClass.FullName);
            // A new Tasks object returns null for StartDate through its member info.
            Assert.Null(session.GetClassInfo(typeof(Tasks)).GetMember("StartDate").GetValue(new Tasks(session)));
        }

        /// <summary>
        /// Orphan's association name has no partner member on Notes.
        /// </summary>
        public class Orphan : BaseObject {
            public Orphan(Session session) : base(session) { }
            [Association("Orphan-Nobody")]
            public XPCollection<Notes> Items { get { return GetCollection<Notes>("Items"); } }
        }
        /// <summary>
        /// WrongPartner reuses the Individual-Notes name, but the partner member found for it does
        /// not have WrongPartner's type.
        /// </summary>
        public class WrongPartner : BaseObject {
            public WrongPartner(Session session) : base(session) { }
            [Association("Individual-Notes")]
            public XPCollection<Notes> Items { get { return GetCollection<Notes>("Items"); } }
        }

        /// <summary>
        /// Resolving the partner of Orphan.Items throws PropertyMissingException, and resolving the
        /// partner of WrongPartner.Items throws PropertyTypeMismatchException. Both are checked in
        /// a fresh ReflectionDictionary.
        /// </summary>
        [Fact]
        public void MissingOrMistypedAssociationPartnerIsRefused() {
            XPDictionary dictionary = new ReflectionDictionary();
            Assert.Throws<PropertyMissingException>(delegate { dictionary.GetClassInfo(typeof(Orphan)).GetMember("Items").GetAssociatedMember(); });
            Assert.Throws<PropertyTypeMismatchException>(delegate { dictionary.GetClassInfo(typeof(WrongPartner)).GetMember("Items").GetAssociatedMember(); });
        }

        [Fact]
        public void CommitInsertsReferencedObjectsFirstMakesKeysAndLocksVersions() {
            string file = TestData.NewFile();
            IDataLayer dataLayer = TestData.Open(file);
            UnitOfWork session = new UnitOfWork(dataLayer);
            Creditors creditor = new Creditors(session);
            Individual client = new Individual(session);
            client.LastName = "Smith";
            creditor.Individual = client;
            // The save order puts the referenced client before the creditor that points to it, so
            // the client's row exists when the creditor's reference is written.
            IList order = SaveOrderer.PrepareSaveOrder(session);
            Assert.True(order.IndexOf(client) < order.IndexOf(creditor));
            session.CommitChanges();
            // After the commit, the generated Guid key is filled in and the optimistic lock field
            // starts at 0.
            Assert.NotEqual(Guid.Empty, client.Oid);
            XPMemberInfo version = client.ClassInfo.OptimisticLockField;
            Assert.Equal(0, version.GetValue(client));

            // stale loads the client at version 0. The first session's update raises the version
            // to 1, so stale's later commit of its own change fails with LockingException.
            UnitOfWork stale = new UnitOfWork(dataLayer);
            Individual staleClient = stale.GetObjectByKey<Individual>(client.Oid);
            client.FirstName = "Ann";
            session.CommitChanges();
            Assert.Equal(1, version.GetValue(client));
            staleClient.FirstName = "Bob";
            Assert.Throws<LockingException>(delegate { stale.CommitChanges(); });

            // After the delete, FindObject no longer finds the creditor, but GetObjects with its
            // final flag set to true still returns exactly one Creditors object.
            session.Delete(creditor);
            session.CommitChanges();
            UnitOfWork fresh = new UnitOfWork(TestData.Open(file));
            Assert.Null(fresh.FindObject<Creditors>(null));
            Assert.Single(fresh.GetObjects(fresh.GetClassInfo(typeof(Creditors)), null, null, 0, true));
            // The stored first name is Ann, so stale's Bob never reached the file.
            Assert.Equal("Ann", fresh.FindObject<Individual>(new BinaryOperator("LastName", "Smith")).FirstName);
        }

        /// <summary>
        /// Invoice, InvoiceLine and Course use int keys marked Key(true), so the inserts generate
        /// their values. InvoiceLine refers to Invoice through a plain field, and Invoice-Courses
        /// joins Invoice and Course many-to-many.
        /// </summary>
        public class Invoice : XPBaseObject {
            [Key(true)]
            public int Id;
            public Invoice(Session session) : base(session) { }
            [Association("Invoice-Courses")]
            public XPCollection<Course> Courses { get { return GetCollection<Course>("Courses"); } }
        }
        public class InvoiceLine : XPBaseObject {
            [Key(true)]
            public int Id;
            public Invoice Invoice;
            public InvoiceLine(Session session) : base(session) { }
        }
        public class Course : XPBaseObject {
            [Key(true)]
            public int Id;
            public Course(Session session) : base(session) { }
            [Association("Invoice-Courses")]
            public XPCollection<Invoice> Invoices { get { return GetCollection<Invoice>("Invoices"); } }
        }

        [Fact]
        public void IdentityKeysMadeByInsertsAreStoredByTheReferencesOfTheSameCommit() {
            string file = TestData.NewFile();
            UnitOfWork session = new UnitOfWork(TestData.Open(file));
            // This unreferenced Invoice is inserted first, so the referenced invoice is not the
            // first one inserted.
            new Invoice(session);
            Invoice invoice = new Invoice(session);
            InvoiceLine line = new InvoiceLine(session);
            line.Invoice = invoice;
            Course course = new Course(session);
            invoice.Courses.Add(course);
            session.CommitChanges();
            UnitOfWork fresh = new UnitOfWork(TestData.Open(file));
            Invoice loaded = fresh.FindObject<InvoiceLine>(null).Invoice;
            // The keys read back, through the line's reference and through the many-to-many rows,
            // equal those assigned in the first session. Both directions of the association yield
            // the same loaded Invoice.
            Assert.Equal(invoice.Id, loaded.Id);
            Assert.Equal(course.Id, loaded.Courses[0].Id);
            Assert.Same(loaded, loaded.Courses[0].Invoices[0]);
        }

        /// <summary>
        /// Tag defines Equals and GetHashCode by Name, so two tags with equal names compare equal;
        /// the test checks that the session still treats this one as new and stores it.
        /// </summary>
        public class Tag : XPBaseObject {
            [Key(true)]
            public Guid Oid;
            public string Name;
            public Tag(Session session) : base(session) { }
            public override bool Equals(object obj) {
                Tag other = obj as Tag;
                return other != null && other.Name == Name;
            }
            public override int GetHashCode() {
                return Name == null ? 0 : Name.GetHashCode();
            }
        }

        [Fact]
        public void ObjectsWithTheirOwnEqualsAreTrackedByReference() {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            Tag tag = new Tag(session);
            tag.Name = "red";
            Assert.True(session.IsNewObject(tag));
            session.CommitChanges();
            Assert.Equal("red", new UnitOfWork(session.DataLayer).FindObject<Tag>(new BinaryOperator("Name", "red")).Name);
        }

        /// <summary>
        /// The task refers to its type through TaskTypes, and the type's tasks field points back at
        /// the task, forming a cycle. The save order still holds 2 entries, and the commit stores
        /// both links.
        /// </summary>
        [Fact]
        public void SaveOrderBreaksReferenceCycles() {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            TaskType type = new TaskType(session);
            Tasks task = new Tasks(session);
            task.TaskTypes = type;
            XPMemberInfo tasksField = session.GetClassInfo(typeof(TaskType)).GetMember("tasks");
            tasksField.SetValue(type, task);
            Assert.Equal(2, SaveOrderer.PrepareSaveOrder(session).Count);
            session.CommitChanges();
            UnitOfWork fresh = new UnitOfWork(session.DataLayer);
            // After reloading, the type's tasks field holds the very Tasks object the fresh
            // session finds.
            Assert.Same(fresh.FindObject<Tasks>(null), tasksField.GetValue(fresh.FindObject<TaskType>(null)));
        }

        /// <summary>
        /// The three creditors beta, Alpha and gamma get balances 4, 5 and 5 from their name
        /// lengths and belong to the client. The creditor named other has a balance of 9 and no
        /// client.
        /// </summary>
        [Fact]
        public void CollectionsLoadByCriteriaAndAssociationAndSort() {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            Individual client = new Individual(session);
            string[] names = { "beta", "Alpha", "gamma" };
            foreach(string name in names) {
                Creditors creditor = new Creditors(session);
                creditor.CreditorName = name;
                creditor.Balance = name.Length;
                client.Creditors.Add(creditor);
            }
            Creditors other = new Creditors(session);
            other.CreditorName = "other";
            other.Balance = 9;
            session.CommitChanges();
            UnitOfWork fresh = new UnitOfWork(session.DataLayer);
            Individual loaded = fresh.GetObjectByKey<Individual>(client.Oid);
            Assert.Equal(3, loaded.Creditors.Count);
            // Balance > 4 keeps other, Alpha and gamma. Descending balance puts other (9) first,
            // and the ascending name order breaks the 5–5 tie as Alpha, then gamma.
            XPCollection<Creditors> sorted = new XPCollection<Creditors>(fresh, new BinaryOperator(new OperandProperty("Balance"), new OperandValue(4.0), BinaryOperatorType.Greater));
            sorted.Sorting = new SortingCollection(new SortProperty("Balance", SortingDirection.Descending), new SortProperty("CreditorName", SortingDirection.Ascending));
            Assert.Equal(new string[] { "other", "Alpha", "gamma" }, new string[] { sorted[0].CreditorName, sorted[1].CreditorName, sorted[2].CreditorName });
            // The path criterion embeds the client's Guid in braces. With Balance < 5, only beta
            // (4) remains.
            Assert.Single(new XPCollection<Creditors>(fresh, CriteriaOperator.Parse("[Individual.Oid] = {" + client.Oid + "} And [Balance] < 5.0")));
        }

        /// <summary>
        /// Queries run against a session with uncommitted changes. The stored object is found under
        /// its new name, and the new object named Added is found with the lower-case value added.
        /// Once deleted, it is no longer found.
        /// </summary>
        [Fact]
        public void QueriesCountNewAndChangedObjectsAndLeaveOutDeletedOnes() {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            Agency stored = new Agency(session);
            stored.Name = "Stored";
            session.CommitChanges();
            Agency added = new Agency(session);
            added.Name = "Added";
            stored.Name = "Renamed";
            Assert.NotNull(session.FindObject<Agency>(new BinaryOperator("Name", "Renamed")));
            Assert.Same(added, session.FindObject<Agency>(new BinaryOperator("Name", "added")));
            session.Delete(added);
            Assert.Null(session.FindObject<Agency>(new BinaryOperator("Name", "Added")));
        }

        /// <summary>
        /// In other, key lookup, FindObject and the session cache all return one object for the
        /// key, and it is a different instance from the one in session. The test also checks that a
        /// DefaultSession built with null maps Agency with the key Oid, and that the license
        /// provider's GetLicense throws LicenseException.
        /// </summary>
        [Fact]
        public void SessionKeepsOneObjectPerKeyDefaultSessionWorksAndLicenceIsRefused() {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            Agency agency = new Agency(session);
            session.CommitChanges();
            UnitOfWork other = new UnitOfWork(session.DataLayer);
            Agency first = other.GetObjectByKey<Agency>(agency.Oid);
            Assert.Same(first, other.FindObject<Agency>(null));
            Assert.Same(first, SessionCache.ExtractCache(other).GetLoadedObjectByKey(other.GetClassInfo(typeof(Agency)), agency.Oid));
            Assert.NotSame(agency, first);
            DefaultSession defaultSession = new DefaultSession(null);
            Assert.Equal("Oid", defaultSession.Dictionary.GetClassInfo(typeof(Agency)).KeyProperty.Name);
            Assert.Throws<System.ComponentModel.LicenseException>(delegate {
                new DevExpress.Utils.About.XpoLicenseProvider().GetLicense(System.ComponentModel.LicenseManager.CurrentContext, typeof(Session), null, true);
            });
        }

        /// <summary>
        /// Builds one client with a record of each related class and commits. It then reloads from
        /// the file and follows each association from both ends. A second commit checks a statement
        /// flag and the event subject after the client's first name changes.
        /// </summary>
        [Fact]
        public void ClientRecordsComeBackThroughBothSidesOfEachAssociation() {
            string file = TestData.NewFile();
            UnitOfWork session = new UnitOfWork(TestData.Open(file));
            Individual client = new Individual(session);
            client.LastName = "Doe";
            client.FullName = null;
            Agency agency = new Agency(session);
            agency.Name = "Experian";
            CreditScores score = new CreditScores(session);
            score.Individual = client;
            score.Agency = agency;
            Creditors first = new Creditors(session);
            first.Individual = client;
            first.CreditType = CreditType.Mortgages;
            Creditors second = new Creditors(session);
            second.Individual = client;
            CreditDispute dispute = new CreditDispute(session);
            dispute.Individual = client;
            dispute.Agency = agency;
            dispute.Creditors.Add(first);
            dispute.Creditors.Add(second);
            ConsumerStatement statement = new ConsumerStatement(session);
            statement.Individual = client;
            Documents document = new Documents(session);
            document.Individual = client;
            // The FileData is a separate object created in the same session; its bytes come back
            // through the client's Docs.
            document.File = new FileData(session);
            document.File.Content = new byte[] { 1, 2, 3 };
            Notes note = new Notes(session);
            note.Individual = client;
            TaskType type = new TaskType(session);
            Tasks task = new Tasks(session);
            task.Individual = client;
            task.TaskTypes = type;
            Events evt = new Events(session);
            evt.Individual = client;
            session.CommitChanges();

            UnitOfWork fresh = new UnitOfWork(TestData.Open(file));
            Individual loaded = fresh.GetObjectByKey<Individual>(client.Oid);
            Assert.Same(loaded, loaded.CreditScores[0].Individual);
            Assert.Single(loaded.CreditScores[0].Agency.CreditScores);
            Assert.Equal(2, loaded.Creditors.Count);
            Assert.Equal(2, loaded.CreditDispute[0].Creditors.Count);
            Assert.Same(loaded.CreditDispute[0], loaded.Creditors[0].CreditDispute[0]);
            Assert.Single(loaded.CreditDispute[0].Agency.CreditDispute);
            Assert.Single(loaded.ConsumerStatement);
            Assert.Equal(new byte[] { 1, 2, 3 }, loaded.Docs[0].File.Content);
            Assert.Single(loaded.Notes);
            Assert.Same(loaded.Tasks[0].TaskTypes.Task[0], loaded.Tasks[0]);
            // With FullName null and no first name, the subject reads "Doe , ,". After FirstName
            // is set to Jane, Save is called and the session is committed, the reloaded subject
            // reads "Doe , Jane,".
            Assert.Equal("Doe , ,", loaded.Events[0].Subject);
            loaded.ConsumerStatement[0].ActiveExperian = true;
            loaded.FirstName = "Jane";
            loaded.Events[0].Save();
            fresh.CommitChanges();
            Individual reloaded = new UnitOfWork(TestData.Open(file)).GetObjectByKey<Individual>(client.Oid);
            Assert.True(reloaded.ConsumerStatement[0].ActiveExperian);
            Assert.Equal("Doe , Jane,", reloaded.Events[0].Subject);
        }
    }
}
