/*
 * Runs the parts of export and import that need no database. The export XML is turned into an HTML
 * page plus a folder of attachments, and a file is zipped to base64 and extracted back. Stored SQL
 * is screened, and its {CURRENTMASTERID} placeholder is filled by the handler for each module.
 * HISO form URLs are put together from their parts. A settings file is sent module by module to
 * its importers, which log the result of each one. Tests that need the host's properties set
 * Statics.Property.Instance and clear it again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using quariria.ext;
using quariria.viewinterfaces;
using Xunit;

namespace quariria.Tests
{
    // Patient and settings export/import and the HISO form URLs, as far as they run without the
    // database.
    public class ExtTests
    {
        /// <summary>
        /// Each call returns a new, empty temporary folder, so the tests do not see each other's
        /// files.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "quariria-ext-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Stands in for the host's properties: only {CURRENTMASTERID} has a value, 42; every other
        /// name gives null.
        /// </summary>
        private class HostProperties : IProperty
        {
            public string Get(string name) => name == "{CURRENTMASTERID}" ? "42" : null;
        }

        [Fact]
        public void ExportIsShownAsHtmlWithItsAttachmentsBeside()
        {
            // patientexport.xsl is read from the working directory: the program's folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string folder = NewFolder();
            byte[] scan = { 0xff, 0xd8, 0xff, 0xe0, 1, 2, 3 };
            // The export has three visits, the second without notes, plus one image page, one
            // outgoing letter and one investigation report.
            var export = XDocument.Parse(@"<BPSEHRV2>
                <ELLERAVersion>1.0</ELLERAVersion><ELLERAProduct>Vip.net</ELLERAProduct><ExportDate>01/03/2020 9:00:00 AM</ExportDate>
                <Practice><PracticeID>7</PracticeID><NAME>Hill Street Clinic</NAME></Practice>
                <Demographics><Patient><INTERNALID>42</INTERNALID><SURNAME>Smith </SURNAME><FIRSTNAME>Jan</FIRSTNAME></Patient></Demographics>
                <Reactions/>
                <Visits>
                  <Visit><VISITDATE>01/03/2020</VISITDATE><VISITNOTES>{\rtf1 Seen today}</VISITNOTES></Visit>
                  <Visit><VISITDATE>02/03/2020</VISITDATE></Visit>
                  <Visit><VISITDATE>03/03/2020</VISITDATE><VISITNOTES>{\rtf1 Review}</VISITNOTES></Visit>
                </Visits>
                <ClinicalImages><Image><DOCUMENTID>5</DOCUMENTID><DocumentPage><PageNo>1</PageNo><DocType>JPG</DocType><FileName>knee.jpg</FileName><Content>" + Convert.ToBase64String(scan) + @"</Content></DocumentPage></Image></ClinicalImages>
                <CorrespondenceOut><Correspondence><DOCTYPE>RTF</DOCTYPE><CONTENT>{\rtf1 Dear Dr Brown}</CONTENT><CONTENTTYPE>RTF</CONTENTTYPE></Correspondence></CorrespondenceOut>
                <Investigations><Investigation><TESTNAME>FBC</TESTNAME><REPORTBODY>{\rtf1\ansi Hb 140}</REPORTBODY></Investigation></Investigations>
              </BPSEHRV2>");

            // ToHtml writes the page into the folder and returns its path.
            string html = PatientXMLTransformer.ToHtml(export, folder);

            // The page is named "surname, first names (internal id)", with the surname's trailing
            // space trimmed: "Smith " becomes "Smith".
            Assert.Equal(Path.Combine(folder, "Smith, Jan (42).html"), html);
            string page = File.ReadAllText(html);
            Assert.Contains("<h1>Smith, Jan (42)</h1>", page);
            Assert.Contains("<td>Hill Street Clinic</td>", page);
            Assert.Contains("<h2>Reactions</h2>", page);
            Assert.Contains("<td>FBC</td>", page);
            // Visit notes are not inlined in the page; they go to files in the attachments folder.
            Assert.DoesNotContain("Seen today", page);

            string attachments = Path.Combine(folder, "Smith, Jan (42)");
            // Visit 2 has no notes, so it has no file. The visit files keep their position in the
            // export (1 and 3). The other files take their extension from the DocType or DOCTYPE
            // field, as given. Ordinal order puts the uppercase initials C, D, R and V in
            // sequence.
            Assert.Equal(new[] { "CorrespondenceOut 1.RTF", "Document 1 Page 1.JPG", "Report 1.RTF", "Visit 1.rtf", "Visit 3.rtf" },
                Directory.GetFiles(attachments).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal(@"{\rtf1 Review}", File.ReadAllText(Path.Combine(attachments, "Visit 3.rtf")));
            // The image's base64 Content is decoded back to the exact bytes written.
            Assert.Equal(scan, File.ReadAllBytes(Path.Combine(attachments, "Document 1 Page 1.JPG")));
            Assert.Equal(@"{\rtf1 Dear Dr Brown}", File.ReadAllText(Path.Combine(attachments, "CorrespondenceOut 1.RTF")));

            // A character that no file name may hold is replaced, so the files stay in the folder chosen.
            export.Descendants("SURNAME").Single().Value = "Smith/Jones";
            // "/" becomes "_", so "Smith/Jones" names a file and does not add a sub-folder.
            Assert.Equal(Path.Combine(folder, "Smith_Jones, Jan (42).html"), PatientXMLTransformer.ToHtml(export, folder));
        }

        [Fact]
        public void AttachmentZipComesBackOut()
        {
            string folder = NewFolder();
            string letter = Path.Combine(folder, "letter.pdf");
            File.WriteAllText(letter, "%PDF-1.4 referral");

            string zipped = Path.Combine(folder, "letter.zip");
            // ZipFileAsBase64 returns the zip as base64; it is decoded to a real .zip file so the
            // zipper can read it.
            File.WriteAllBytes(zipped, Convert.FromBase64String(PatientExportHelper.ZipFileAsBase64(letter)));
            string outFolder = Path.Combine(folder, "out");
            var extracted = new List<string>();
            // ExtractEachFile calls the callback with the path of each file it writes under
            // outFolder.
            ZipperFactory.GetZipper().ExtractEachFile(zipped, outFolder, extracted.Add);

            // The one entry carries only the file's name, without the source folder.
            Assert.Equal(new[] { Path.Combine(outFolder, "letter.pdf") }, extracted);
            Assert.Equal("%PDF-1.4 referral", File.ReadAllText(extracted[0]));
        }

        [Fact]
        public void StoredSqlIsScreenedAndItsPlaceholdersFilled()
        {
            // IsSqlValid is checked on a store built with the HISO condition handler.
            var store = new DataStore(new ConditionHandlerFactory(ConditionModule.HISO));
            // "dropped" is inside a quoted literal, and the statement is still accepted.
            Assert.True(store.IsSqlValid("select [name] from dbo.u_master where [comment] like '%dropped%'"));
            Assert.False(store.IsSqlValid(""));
            // A second statement, a delete (in any case) and a truncate are each rejected, and so
            // is empty text.
            Assert.False(store.IsSqlValid("select 1; drop table dbo.u_master"));
            Assert.False(store.IsSqlValid("Delete From dbo.u_master"));
            Assert.False(store.IsSqlValid("truncate table dbo.u_master"));

            const string sql = "select * from dbo.u_master where [masterid] = {CURRENTMASTERID} or [parentid] = {CURRENTMASTERID}";
            // The HISO and settings-export handlers read the placeholder through Statics.Property.
            // Setting it here makes every {CURRENTMASTERID} become 42.
            Statics.Property.Instance = new HostProperties();
            try
            {
                const string filled = "select * from dbo.u_master where [masterid] = 42 or [parentid] = 42";
                Assert.Equal(filled, new ConditionHandlerFactory(ConditionModule.HISO).GetConditionObject().ReplaceConditions(sql));
                Assert.Equal(filled, new ConditionHandlerFactory(ConditionModule.SettingsExport).GetConditionObject().ReplaceConditions(sql));
            }
            finally
            {
                // The static is cleared even if an assert fails, so later tests do not get 42.
                Statics.Property.Instance = null;
            }
            // The patient export takes the patient from its export run; outside one it is 0.
            Assert.Equal("select * from dbo.u_master where [masterid] = 0 or [parentid] = 0",
                new ConditionHandlerFactory(ConditionModule.PatientExport).GetConditionObject().ReplaceConditions(sql));
            // A module without a handler runs nothing.
            Assert.Equal("", new ConditionHandlerFactory(ConditionModule.BP).GetConditionObject().ReplaceConditions(sql));
        }

        [Fact]
        public void FormUrlIsAssembled()
        {
            // The factory's object is cast to reach MakeUrl. Built this way, it keeps the session,
            // host and port placeholders unfilled.
            var maker = (HisoUrlMaker)new HISOUrlMakerFactory().GetUrlMakerObject();
            // Mode "N" must not ask for a resume path; the delegate throws if it is called.
            Func<string> noResume = () => throw new InvalidOperationException("a new form has no resume path");

            // CLAIM picks form acc45 version 1.0, and mode N adds hiso_method=new after the mode.
            Assert.Equal("https://forms.test/acc45form/PrepopulateForm.action?hiso_formDefinitionId=acc45&hiso_formDefinitionVersion=1.0"
                + "&hiso_sessionKey=<MYSESSIONKEY>&hiso_callbackURL=http://<MYHISOSERVICE>:<MYPORT>/LorviTors&hiso_hisoVersion=1.0&hiso_dictionaryVersion=1.0.0"
                + "&hiso_mode=N&hiso_method=new",
                maker.MakeUrl(HISOConstants.HisoModules.CLAIM, "N", "https://forms.test", noResume));

            // The four arguments are the session key, callback, HISO version and dictionary
            // version fragments, put into the URL in that order.
            var session = new HisoUrlMaker("hiso_sessionKey=abc", "&hiso_callbackURL=http://10.0.0.5:8103/LorviTors", "&hiso_hisoVersion=1.0", "&hiso_dictionaryVersion=1.0.0");
            // CareSelect picks the forms directory, version 1.7. Mode "P" calls the resume
            // delegate and appends its path.
            Assert.Equal("https://forms.test/hisoformsdirectory?hiso_formDefinitionId=hisoformsdirectory&hiso_formDefinitionVersion=1.7"
                + "&hiso_sessionKey=abc&hiso_callbackURL=http://10.0.0.5:8103/LorviTors&hiso_hisoVersion=1.0&hiso_dictionaryVersion=1.0.0"
                + "&hiso_mode=P&hiso_resumePath=/careselect/77",
                session.MakeUrl(HISOConstants.HisoModules.CareSelect, "P", "https://forms.test", () => "/careselect/77"));

            // No stub for the forms host: the built-in one; a module without a form: no form parts.
            Assert.StartsWith("http://forms-server.example:5088?&hiso_sessionKey=",
                maker.MakeUrl(HISOConstants.HisoModules.Unknown, "X", "", noResume));
            Assert.EndsWith("&hiso_mode=X", maker.MakeUrl(HISOConstants.HisoModules.Unknown, "X", "", noResume));
        }

        [Fact]
        public void SettingsImportSendsEachModuleOfTheFileToItsImporter()
        {
            string folder = NewFolder();
            string file = Path.Combine(folder, "SettingsExport.xml");
            string[] inFile = { "Organisations", "SecurityGroups", "UserPreferences", "PayTypes", "AbpageownersAutotext", "AbpageownerGroups" };
            // Writes a BPSEHRV2 file holding six module elements, each with one row.
            File.WriteAllText(file, new XElement("BPSEHRV2", inFile.Select(m => new XElement(m, new XElement("Row", new XElement("NAME", "x"))))).ToString());

            // ALL asks for every module; only the ones present in the file have anything to
            // import.
            var import = new SettingsImportDocument(SettingsExportModules.ALL, file);
            import.ImportSettings();

            // Every module in the file reaches its importer, which fails here without a database;
            // every other module, Self, ALL and HealthPlus among them, has nothing to import.
            string[] log = File.ReadAllLines(Path.Combine(folder, "ELLERASettingsImport.log"));
            // Each log line starts with the module name, so the failed names must be exactly the
            // six in the file.
            Assert.Equal(inFile.OrderBy(m => m), log.Where(l => l.EndsWith(" Module Import Failed.")).Select(l => l.Split(' ')[0]).OrderBy(m => m));
            // With N names in the enum, N - 6 modules log success for having nothing to import.
            Assert.Equal(Enum.GetNames(typeof(SettingsExportModules)).Length - inFile.Length, log.Count(l => l.EndsWith(" Module Imported Successfully.")));
            // One failed module is enough to make the whole import unsuccessful.
            Assert.False(import.IsImportSuccessFul);

            // An empty root holds no modules, so a second import on the same object succeeds.
            File.WriteAllText(file, "<BPSEHRV2/>");
            import.ImportSettings();
            Assert.True(import.IsImportSuccessFul);
        }
    }
}
