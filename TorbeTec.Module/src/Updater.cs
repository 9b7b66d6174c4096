/*
 * Seeds the database after a schema update with fixed lookup records and report layouts, as a
 * module updater called by the application framework. Agencies, one contact, dispute types and
 * task types follow a find-or-create pattern: each is looked up by an exact string and created
 * only when absent, so repeated runs add nothing and leave existing records untouched. Report
 * entries are also found or created, but every run reloads their layout from an embedded .repx
 * resource and saves it again, overwriting what is stored. All reads and writes go through the
 * Session held by the base class.
 */
using System;
using System.Reflection;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using DevExpress.Xpo;


using DevExpress.ExpressApp.Reports;


namespace TorbeTec.Module 
{ 
	/// <summary>
	/// Keeps no state of its own. Everything it reads and writes goes through the Session passed to
	/// the constructor and exposed by the base class.
	/// </summary>
	public class Updater : ModuleUpdater { 

		/// <summary>
		/// Both arguments go to the base class. The seeding below runs without checking the
		/// version, so every step must stay safe to repeat.
		/// </summary>
		public Updater(Session session, Version currentDBVersion) : 
			base(session, currentDBVersion) {
		}		
		/// <summary>
		/// Runs after the schema has been brought up to date, so the tables for these types exist
		/// before any FindObject query below.
		/// </summary>
		public override void UpdateDatabaseAfterUpdateSchema() {
			// The base implementation runs first, before any seeding here.
			base.UpdateDatabaseAfterUpdateSchema();
			
            // updatess agencies
            
            Agency agency_equifax = Session.FindObject<Agency>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Equifax Information Services LLC"));

            // The agency lookup matches Name exactly. A stored record whose name differs by even
            // one character is not found, and a second agency is inserted next to it.
            if (agency_equifax == null)
            {
                // Only a newly created agency gets these values. An existing one keeps its fields,
                // so editing this block does not change databases that were already seeded.
                agency_equifax = new Agency(Session);
                agency_equifax.Name = "Equifax Information Services LLC";
                // Each of the three agencies gets a different one-letter Select value: a, b and c.
                // The code here only stores it.
                agency_equifax.Select = "a";
                agency_equifax.Address = "P.O. Box 740256";
                agency_equifax.City = "Atlanta";
                agency_equifax.State = "GA";
                agency_equifax.Zip = "30374";
                agency_equifax.Phone = "1(866)-640-2273";
                agency_equifax.Website = "http://www.equifax.com";
                // Save hands the new object to the session. The same call closes every create step
                // below.
                agency_equifax.Save();
                }

            Agency agency_experian = Session.FindObject<Agency>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Experian"));

            // This is the same find-or-create step as above, keyed on the second agency's exact
            // name.
            if (agency_experian == null)
            {
                agency_experian = new Agency(Session);
                agency_experian.Name = "Experian";
                agency_experian.Select = "b";
                agency_experian.Address = "P.O. Box 9529";
                agency_experian.City = "Allen";
                agency_experian.State = "TX";
                agency_experian.Zip = "75013";
                agency_experian.Phone = "1(888)-397-3742";
                agency_experian.Website = "http://www.experian.com";
                agency_experian.Save();
                }

            Agency agency_transunion = Session.FindObject<Agency>(new DevExpress.Data.Filtering.BinaryOperator("Name", "TransUnion Consumer Solutions"));

            // This is the third agency, using the same exact-name lookup.
            if (agency_transunion == null)
            {
                agency_transunion = new Agency(Session);
                agency_transunion.Name = "TransUnion Consumer Solutions";
                agency_transunion.Select = "c";
                agency_transunion.Address = "P.O. Box 2000";
                agency_transunion.City = "Chester";
                agency_transunion.State = "PA";
                // Zip is a free string, so the hyphenated nine-digit form is stored exactly as
                // written.
                agency_transunion.Zip = "19022-2000";
                agency_transunion.Phone = "1(800)-916-8800";
                agency_transunion.Website = "http://www.transunion.com";
                agency_transunion.Save();
                }

            Contacts contact_annualreport = Session.FindObject<Contacts>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Annual Credit Report Request Service"));

            // The contact is a Contacts record, not an Agency, and has no Select value. It still
            // uses the same exact-name lookup and is created only once.
            if (contact_annualreport == null)
            {
                contact_annualreport = new Contacts(Session);
                contact_annualreport.Name = "Annual Credit Report Request Service";
                contact_annualreport.Address = "P.O. Box 105281";
                contact_annualreport.City = "Atlanta";
                contact_annualreport.State = "GA";
                contact_annualreport.Zip = "30348-5281";
                contact_annualreport.Phone = "1(866)-640-2273";
                contact_annualreport.Website = "https://www.annualcreditreport.com/cra/index.jsp";
                contact_annualreport.Save();
            }

            // updates dispute types

            CreditDisputeType cd_type = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "The Following Account Is Not My Account:"));

            // Dispute types are keyed on their full Type text, trailing colon included. If you
            // reword one of these strings, the next run finds nothing, inserts the new wording and
            // keeps the old record as well.
            if (cd_type == null)
            {
                // A new CreditDisputeType starts with an empty CreditDispute collection; only Type
                // is set here.
                cd_type = new CreditDisputeType(Session);
                cd_type.Type = "The Following Account Is Not My Account:";
                cd_type.Save();
            }

            CreditDisputeType cd_type1 = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "The Following Personal Information Is Incorrect:"));

            if (cd_type1 == null)
            {
                cd_type1 = new CreditDisputeType(Session);
                cd_type1.Type = "The Following Personal Information Is Incorrect:";
                cd_type1.Save();
            }

            CreditDisputeType cd_type2 = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "The Account Status For This Account Is Incorrect:"));

            if (cd_type2 == null)
            {
                cd_type2 = new CreditDisputeType(Session);
                cd_type2.Type = "The Account Status For This Account Is Incorrect:";
                cd_type2.Save();
            }

            CreditDisputeType cd_type3 = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "The Following Is Out Dated And It Is Requested That It Be Remove From My Credit History:"));

            // Long texts must still match character for character, exactly as spelled here, for
            // the lookup to find the existing row.
            if (cd_type3 == null)
            {
                cd_type3 = new CreditDisputeType(Session);
                cd_type3.Type = "The Following Is Out Dated And It Is Requested That It Be Remove From My Credit History:";
                cd_type3.Save();
            }

            CreditDisputeType cd_type4 = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "The Following Inquiry Is Over Two Years Old And It Is Requested That It Be Removed:"));

            if (cd_type4 == null)
            {
                cd_type4 = new CreditDisputeType(Session);
                cd_type4.Type = "The Following Inquiry Is Over Two Years Old And It Is Requested That It Be Removed:";
                cd_type4.Save();
            }

            CreditDisputeType cd_type5 = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "The Following Inquiry Was Never Authorized:"));

            if (cd_type5 == null)
            {
                cd_type5 = new CreditDisputeType(Session);
                cd_type5.Type = "The Following Inquiry Was Never Authorized:";
                cd_type5.Save();
            }

            CreditDisputeType cd_type6 = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "The Following Account Was Closed By Me And It Should State As Such:"));

            if (cd_type6 == null)
            {
                cd_type6 = new CreditDisputeType(Session);
                cd_type6.Type = "The Following Account Was Closed By Me And It Should State As Such:";
                cd_type6.Save();
            }

            CreditDisputeType cd_type7 = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "The Following Account Was A Bankruptcy Charge Off And The Balance Should Be $0:"));

            // The dollar sign is plain text. BinaryOperator passes the string as an operand value,
            // not as criteria syntax, so it needs no escaping.
            if (cd_type7 == null)
            {
                cd_type7 = new CreditDisputeType(Session);
                cd_type7.Type = "The Following Account Was A Bankruptcy Charge Off And The Balance Should Be $0:";
                cd_type7.Save();
            }

            CreditDisputeType cd_type8 = Session.FindObject<CreditDisputeType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "Please Note Information Below:"));

            // This is the last of the nine dispute types. No ordering field is written, so the
            // sequence of these blocks is not stored anywhere.
            if (cd_type8 == null)
            {
                cd_type8 = new CreditDisputeType(Session);
                cd_type8.Type = "Please Note Information Below:";
                cd_type8.Save();
            }

            // update reports

            ReportData fico_info_Consumer = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Consumer FICO Information"));

            // Reports work differently from the seeds above. The if only decides whether a
            // ReportData row has to be created; the layout load and save below run on every call,
            // for new and existing rows alike.
            if (fico_info_Consumer == null)
            {
                // ReportName is set at creation, so a new row has a name before its layout is
                // written.
                fico_info_Consumer = new ReportData(Session);
                fico_info_Consumer.ReportName = "Consumer FICO Information";
            }

            // A new XafReport is built for each entry. It gets its layout only from the embedded
            // resource, never from the stored row.
            XafReport FICOInformation = new XafReport();
            // The report gets its own object space over the session's data layer, which is the
            // same store the updater writes to.
            FICOInformation.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            // The manifest name is the assembly's default namespace followed by the .repx file
            // name. GetManifestResourceStream returns null when no resource has that exact name,
            // for example if the file is not embedded or has been renamed.
            FICOInformation.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.FicoInfo.repx"));
            // SaveXtraReport writes the loaded layout into the ReportData row, replacing any
            // layout stored by an earlier run or changed since.
            fico_info_Consumer.SaveXtraReport(FICOInformation);
            // The name is written again after the layout is saved. Because this is the last
            // assignment, this literal is what the row holds when saved.
            fico_info_Consumer.ReportName = "Consumer FICO Information";
            // Save comes last in each report block, so the row is written with both layout and
            // name in place.
            fico_info_Consumer.Save();

            ReportData annual_credit_report = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Annual Complimentary Credit Report - All 3 Agencies"));

            // On a rerun the row already exists, so creation is skipped, but the lines below still
            // reload the layout and overwrite the stored one. Layout changes shipped in the
            // resource therefore reach existing databases.
            if (annual_credit_report == null)
            {
                annual_credit_report = new ReportData(Session);
                annual_credit_report.ReportName = "Annual Complimentary Credit Report - All 3 Agencies";
            }

            XafReport AnnualCreditReport = new XafReport();
            AnnualCreditReport.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            AnnualCreditReport.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.AnnualCreditReport.repx"));
            annual_credit_report.SaveXtraReport(AnnualCreditReport);
            annual_credit_report.ReportName = "Annual Complimentary Credit Report - All 3 Agencies";
            annual_credit_report.Save();

            // The search string ends with a space, and the same trailing space is written to
            // ReportName twice below. Keep all three literals identical.
            ReportData credit_cards_bal = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Credit Cards Chart plus Action Table By Individual "));

            if (credit_cards_bal == null)
            {
                credit_cards_bal = new ReportData(Session);
                credit_cards_bal.ReportName = "Credit Cards Chart plus Action Table By Individual ";
            }

            XafReport CreditCardsBalnLimit = new XafReport();
            CreditCardsBalnLimit.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            // The resource file name and the report name are unrelated strings. They are tied
            // together only by sitting in the same block.
            CreditCardsBalnLimit.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.CreditBalVLimitTable.repx"));
            credit_cards_bal.SaveXtraReport(CreditCardsBalnLimit);
            credit_cards_bal.ReportName = "Credit Cards Chart plus Action Table By Individual ";
            credit_cards_bal.Save();

            ReportData Scores = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "FICO Credit Scores Chart"));

            if (Scores == null)
            {
                Scores = new ReportData(Session);
                Scores.ReportName = "FICO Credit Scores Chart";
            }

            XafReport CreditScores = new XafReport();
            CreditScores.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            // Manifest resource lookup is case-sensitive, so CreditScores1.repx must match the
            // embedded file's name exactly.
            CreditScores.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.CreditScores1.repx"));
            Scores.SaveXtraReport(CreditScores);
            Scores.ReportName = "FICO Credit Scores Chart";
            Scores.Save();

            ReportData InitEqx = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Initial Equifax Dispute Letter"));

            // Initial letters, follow-up letters, creditor verification letters, consumer
            // statements and envelopes each come as three blocks, one per agency, with their own
            // name and resource.
            if (InitEqx == null)
            {
                InitEqx = new ReportData(Session);
                InitEqx.ReportName = "Initial Equifax Dispute Letter";
            }

            // Each XafReport variable is local to its block and never reused. To add a report,
            // copy a whole block and change both its name and resource strings.
            XafReport InitialEqifax = new XafReport();
            InitialEqifax.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            InitialEqifax.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.InitialEqx.repx"));
            InitEqx.SaveXtraReport(InitialEqifax);
            InitEqx.ReportName = "Initial Equifax Dispute Letter";
            InitEqx.Save();

            ReportData InitExp = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Initial Experian Dispute Letter"));

            if (InitExp == null)
            {
                InitExp = new ReportData(Session);
                InitExp.ReportName = "Initial Experian Dispute Letter";
            }

            XafReport InitialExperian = new XafReport();
            InitialExperian.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            InitialExperian.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.InitialExp.repx"));
            InitExp.SaveXtraReport(InitialExperian);
            InitExp.ReportName = "Initial Experian Dispute Letter";
            InitExp.Save();

            ReportData InitTU = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Initial TransUnion Dispute Letter"));

            // The same create-if-missing step applies here, followed by an unconditional layout
            // reload for the third initial letter.
            if (InitTU == null)
            {
                InitTU = new ReportData(Session);
                InitTU.ReportName = "Initial TransUnion Dispute Letter";
            }

            XafReport InitialTransUnion = new XafReport();
            InitialTransUnion.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            InitialTransUnion.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.InitialTU.repx"));
            InitTU.SaveXtraReport(InitialTransUnion);
            InitTU.ReportName = "Initial TransUnion Dispute Letter";
            InitTU.Save();

            ReportData FollowEqx = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "30 Day Follow Up Dispute Letter - Equifax"));

            // The digits at the start of the name are part of the text key; no code here reads
            // them as a number.
            if (FollowEqx == null)
            {
                FollowEqx = new ReportData(Session);
                FollowEqx.ReportName = "30 Day Follow Up Dispute Letter - Equifax";
            }

            XafReport Follow_Equifax = new XafReport();
            Follow_Equifax.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            Follow_Equifax.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.FollowEqx.repx"));
            FollowEqx.SaveXtraReport(Follow_Equifax);
            FollowEqx.ReportName = "30 Day Follow Up Dispute Letter - Equifax";
            FollowEqx.Save();

            ReportData FollowExp = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "30 Day Follow Up Dispute Letter - Experian"));

            if (FollowExp == null)
            {
                FollowExp = new ReportData(Session);
                FollowExp.ReportName = "30 Day Follow Up Dispute Letter - Experian";
            }

            XafReport Follow_Experian = new XafReport();
            Follow_Experian.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            Follow_Experian.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.FollowExp.repx"));
            FollowExp.SaveXtraReport(Follow_Experian);
            FollowExp.ReportName = "30 Day Follow Up Dispute Letter - Experian";
            FollowExp.Save();

            ReportData FollowTU = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "30 Day Follow Up Dispute Letter - TransUnion"));

            if (FollowTU == null)
            {
                FollowTU = new ReportData(Session);
                FollowTU.ReportName = "30 Day Follow Up Dispute Letter - TransUnion";
            }

            XafReport Follow_TransUnion = new XafReport();
            Follow_TransUnion.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            Follow_TransUnion.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.FollowTU.repx"));
            FollowTU.SaveXtraReport(Follow_TransUnion);
            FollowTU.ReportName = "30 Day Follow Up Dispute Letter - TransUnion";
            FollowTU.Save();

            ReportData CreditorEqx = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Creditor Verification Letter - Equifax"));

            // The creditor verification set follows the same order: find or create, reload layout,
            // rename, save.
            if (CreditorEqx == null)
            {
                CreditorEqx = new ReportData(Session);
                CreditorEqx.ReportName = "Creditor Verification Letter - Equifax";
            }

            XafReport CreditorVerification_Equifax = new XafReport();
            CreditorVerification_Equifax.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            CreditorVerification_Equifax.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.CreditorVerEqx.repx"));
            CreditorEqx.SaveXtraReport(CreditorVerification_Equifax);
            CreditorEqx.ReportName = "Creditor Verification Letter - Equifax";
            CreditorEqx.Save();

            ReportData CreditorExp = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Creditor Verification Letter - Experian"));

            if (CreditorExp == null)
            {
                CreditorExp = new ReportData(Session);
                CreditorExp.ReportName = "Creditor Verification Letter - Experian";
            }

            XafReport CreditorVerification_Experian = new XafReport();
            CreditorVerification_Experian.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            CreditorVerification_Experian.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.CreditorVerExp.repx"));
            CreditorExp.SaveXtraReport(CreditorVerification_Experian);
            CreditorExp.ReportName = "Creditor Verification Letter - Experian";
            CreditorExp.Save();

            ReportData CreditorTU = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "Creditor Verification Letter - TransUnion"));

            if (CreditorTU == null)
            {
                CreditorTU = new ReportData(Session);
                CreditorTU.ReportName = "Creditor Verification Letter - TransUnion";
            }

            XafReport CreditorVerification_TransUnion = new XafReport();
            CreditorVerification_TransUnion.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            CreditorVerification_TransUnion.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.CreditorVerTU.repx"));
            CreditorTU.SaveXtraReport(CreditorVerification_TransUnion);
            CreditorTU.ReportName = "Creditor Verification Letter - TransUnion";
            CreditorTU.Save();

            ReportData ConsumerStatementEqx = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "100 Word Consumer Statement - Equifax"));

            // The number in the name is only text. Nothing here checks or limits the length of a
            // statement.
            if (ConsumerStatementEqx == null)
            {
                ConsumerStatementEqx = new ReportData(Session);
                ConsumerStatementEqx.ReportName = "100 Word Consumer Statement - Equifax";
            }

            XafReport ConsumerStatement_Equifax = new XafReport();
            ConsumerStatement_Equifax.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            ConsumerStatement_Equifax.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.ConsumerEqx.repx"));
            ConsumerStatementEqx.SaveXtraReport(ConsumerStatement_Equifax);
            ConsumerStatementEqx.ReportName = "100 Word Consumer Statement - Equifax";
            ConsumerStatementEqx.Save();

            ReportData ConsumerStatementExp = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "100 Word Consumer Statement - Experian"));

            if (ConsumerStatementExp == null)
            {
                ConsumerStatementExp = new ReportData(Session);
                ConsumerStatementExp.ReportName = "100 Word Consumer Statement - Experian";
            }

            XafReport ConsumerStatement_Experian = new XafReport();
            ConsumerStatement_Experian.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            ConsumerStatement_Experian.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.ConsumerExp.repx"));
            ConsumerStatementExp.SaveXtraReport(ConsumerStatement_Experian);
            ConsumerStatementExp.ReportName = "100 Word Consumer Statement - Experian";
            ConsumerStatementExp.Save();

            ReportData ConsumerStatementTU = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "100 Word Consumer Statement - TransUnion"));

            if (ConsumerStatementTU == null)
            {
                ConsumerStatementTU = new ReportData(Session);
                ConsumerStatementTU.ReportName = "100 Word Consumer Statement - TransUnion";
            }

            XafReport ConsumerStatement_TransUnion = new XafReport();
            ConsumerStatement_TransUnion.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            ConsumerStatement_TransUnion.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.ConsumerTU.repx"));
            ConsumerStatementTU.SaveXtraReport(ConsumerStatement_TransUnion);
            ConsumerStatementTU.ReportName = "100 Word Consumer Statement - TransUnion";
            ConsumerStatementTU.Save();

            // No block catches exceptions. A failure in any report stops the method before the
            // later reports and the task types are reached.
            ReportData EnvelopeEqx = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "# 10 Envelopes - Equifax"));

            if (EnvelopeEqx == null)
            {
                EnvelopeEqx = new ReportData(Session);
                EnvelopeEqx.ReportName = "# 10 Envelopes - Equifax";
            }

            XafReport Envelope_Equifax = new XafReport();
            Envelope_Equifax.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            Envelope_Equifax.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.EnvelopeEqx.repx"));
            EnvelopeEqx.SaveXtraReport(Envelope_Equifax);
            EnvelopeEqx.ReportName = "# 10 Envelopes - Equifax";
            EnvelopeEqx.Save();

            ReportData EnvelopeExp = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "# 10 Envelopes - Experian"));

            if (EnvelopeExp == null)
            {
                EnvelopeExp = new ReportData(Session);
                EnvelopeExp.ReportName = "# 10 Envelopes - Experian";
            }

            XafReport Envelope_Experian = new XafReport();
            Envelope_Experian.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            Envelope_Experian.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.EnvelopeExp.repx"));
            EnvelopeExp.SaveXtraReport(Envelope_Experian);
            EnvelopeExp.ReportName = "# 10 Envelopes - Experian";
            EnvelopeExp.Save();

            ReportData EnvelopeTU = Session.FindObject<ReportData>(new DevExpress.Data.Filtering.BinaryOperator("Name", "# 10 Envelopes - TransUnion"));

            if (EnvelopeTU == null)
            {
                EnvelopeTU = new ReportData(Session);
                EnvelopeTU.ReportName = "# 10 Envelopes - TransUnion";
            }

            XafReport Envelope_TransUnion = new XafReport();
            Envelope_TransUnion.ObjectSpace = new DevExpress.ExpressApp.ObjectSpace(Session.DataLayer);
            Envelope_TransUnion.LoadLayout(GetType().Assembly.GetManifestResourceStream("TorbeTec.Module.EnvelopeTU.repx"));
            EnvelopeTU.SaveXtraReport(Envelope_TransUnion);
            EnvelopeTU.ReportName = "# 10 Envelopes - TransUnion";
            EnvelopeTU.Save();

            // update tasks

            TaskType TType = Session.FindObject<TaskType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "An Initial Dispute"));

            // Task types use the same exact-text find-or-create on Type as the dispute types, and
            // three are seeded.
            if (TType == null)
            {
                // Only Type is set; any other TaskType fields keep their defaults.
                TType = new TaskType(Session);
                TType.Type = "An Initial Dispute";
                TType.Save();
            }
            TaskType TType1 = Session.FindObject<TaskType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "Dispute Follow Up"));

            if (TType1 == null)
            {
                TType1 = new TaskType(Session);
                TType1.Type = "Dispute Follow Up";
                TType1.Save();
            }
            // This is the last seed step. Nothing after it runs in this method, so new seeds can
            // be appended below without changing the steps above.
            TaskType TType2 = Session.FindObject<TaskType>(new DevExpress.Data.Filtering.BinaryOperator("Type", "Creditor Letter"));

            if (TType2 == null)
            {
                TType2 = new TaskType(Session);
                TType2.Type = "Creditor Letter";
                TType2.Save();
            }
        }
    }
}
