/*
 * Drives the worker end to end against a throwaway SQLite database and repository folder. It then
 * inspects the InstanceLog row, the files written and the rendered workbooks. Submit stages one
 * pending submission. Run makes one direct generation pass, while two tests start the worker as a
 * hosted service instead. The expected outcomes cover statuses 3, 8 and 11, context ids, blank and
 * duplicate rows, PDR2 thinning and the validators' error file.
 */
using ClosedXML.Excel;
using CommonClass;
using iDEALXBRLGenerationService;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using WebiDEAL.Models;
using Xunit;

namespace XbrlGenerationService.Tests
{
    /// <summary>
    /// Each test has its own database and repository folder, set through the environment; the
    /// tests of this one class run one after another.
    /// </summary>
    public class WorkerTests
    {
        private static readonly XNamespace Xbrli = ClsCreateInstance.XNsPubXbrli;
        /// <summary>
        /// Ends in '/', so folder and file names below can be appended directly.
        /// </summary>
        private readonly string strRoot = Path.Combine(Path.GetTempPath(), "xbrl-" + Guid.NewGuid().ToString("N")) + "/";

        public WorkerTests()
        {
            Directory.CreateDirectory(strRoot);
            // Pooling is off so that no connection stays open between calls.
            Environment.SetEnvironmentVariable("ConnectionString", "Data Source=" + strRoot + "test.db;Pooling=False");
            Environment.SetEnvironmentVariable("RepositoryPath", strRoot);
            // Creates the tables from the schema.sql copied beside the test binaries.
            ClsDataAccess.FunPubExecute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            // BankCode B001 differs from the staging file's B777, so the tests can tell which
            // source the instance identifier comes from.
            ClsDataAccess.FunPubExecute("INSERT INTO BankDetail VALUES (@p0, @p1, @p2, @p3)", "B001", "Commercial", "First Bank", "4.5");
        }

        private void Submit(int FormId, string strName, bool blnLarge, string strData)
        {
            ClsDataAccess.FunPubExecute("INSERT INTO Returns VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                                        FormId, strName, blnLarge, "http://bank/id", "ret.xsd", "http://tax/ns", "1.0");
            ClsDataAccess.FunPubExecute("INSERT INTO InstanceLog (FormId, DTC, UserId) VALUES (@p0, @p1, @p2)", FormId, new DateTime(2026, 12, 1, 10, 0, 0), "WebService");
            Directory.CreateDirectory(strRoot + "RBIInstance/" + FormId);
            Directory.CreateDirectory(strRoot + "Input/" + FormId);
            File.WriteAllText(strRoot + "Input/" + FormId + "/Staging_1.xml", "<Staging><Metadata><Row Code=\"BankCode\" Value=\"B777\"/>"
                              + "<Row Code=\"ReportingDate\" Value=\"2026-03-31\"/></Metadata><Data>" + strData + "</Data></Staging>");
        }

        /// <summary>
        /// Every test makes a single submission, so Single finds its row.
        /// </summary>
        private static ClsInstanceLog Run()
        {
            new Worker(NullLogger<Worker>.Instance).GenerateInstanceDoc();
            return new ClsInstanceLog().SelectAllInstanceStatus().Single();
        }

        private XElement Load(string strFolder, string strFileName)
        {
            return XDocument.Load(strRoot + strFolder + strFileName).Root;
        }

        [Fact]
        public async Task HostedWorkerTakesPendingSubmissionToRenderedWithReferenceContextIds()
        {
            Submit(1001, "Deposit", false, "<Row Code=\"Deposits\" Value=\"1500\" Unit=\"INR\"/><Row RowNo=\"1\" Code=\"Borrower\" Value=\"Alpha\"/>");
            ClsDataAccess.FunPubExecute("INSERT INTO MetadataWS VALUES (@p0, @p1, @p2)", 1001, "BankCode|ReportingDate", "BankName|ReportingDate|Region");
            // The reference file's context Row1 carries RowNo 1, the same RowNo as the Borrower
            // row.
            File.WriteAllText(strRoot + "RBIInstance/1001/ref.xml", "<x:xbrl xmlns:x=\"" + Xbrli + "\" xmlns:r=\"http://tax/ns\"><x:context id=\"Row1\"><x:entity>"
                              + "<x:identifier scheme=\"s\">X</x:identifier></x:entity><x:scenario><r:RowNo>1</r:RowNo></x:scenario></x:context></x:xbrl>");
            Worker objWorker = new Worker(NullLogger<Worker>.Instance);
            await objWorker.StartAsync(CancellationToken.None);
            ClsInstanceLog objLog = null;
            // Polls up to 300 times at 100 ms, about 30 seconds, until status 11 appears.
            for (int i = 0; i < 300 && objLog?.Status != 11; i++)
            {
                await Task.Delay(100);
                objLog = new ClsInstanceLog().SelectAllInstanceStatus().Single();
            }
            await objWorker.StopAsync(CancellationToken.None);

            Assert.Equal(11, objLog.Status);
            Assert.Equal(new DateTime(2026, 3, 31), objLog.ReportingDate);
            // Values follow the MetadataFields order. BankName comes from BankDetail, the date is
            // written dd-MMM-yyyy, and Region, which has no source, is empty.
            Assert.Equal(new[] { "BankName=First Bank", "ReportingDate=31-Mar-2026", "Region=" },
                         ClsDataAccess.FunPubSelect("SELECT ParamKey || '=' || ParamValue FROM InstanceMetadataParams WHERE InstanceLogId = 1", dr => dr.GetString(0)));
            XElement objInstance = Load("Instance/1001/", objLog.InstanceDocPath);
            Assert.Equal("B777", objInstance.Descendants(Xbrli + "identifier").First().Value);
            // The stored instance names the RowNo 1 context after the reference id Row1 and keeps
            // C0 for the row without RowNo. The _iDEAL copy keeps the generated C0 and C1.
            Assert.Equal(new[] { "C0", "Row1" }, objInstance.Elements(Xbrli + "context").Select(c => (string)c.Attribute("id")));
            Assert.Equal(new[] { "C0", "Row1" }, objInstance.Elements().Attributes("contextRef").Select(a => a.Value));
            Assert.Equal(new[] { "C0", "C1" }, Load("Instance/1001/", objLog.InstanceDocPath.Replace(".xml", "_iDEAL.xml")).Elements().Attributes("contextRef").Select(a => a.Value));
            using XLWorkbook objBook = new XLWorkbook(strRoot + "Render/1001/" + objLog.RenderedExcelDocPath);
            Assert.Equal("Deposits|C0|2026-03-31|INR|1500", string.Join("|", objBook.Worksheet(1).Row(2).Cells(1, 5).Select(c => c.GetString())));
        }

        [Fact]
        public async Task HostedWorkerKeepsRunningWhenDatabaseCannotBeOpened()
        {
            // The folder does not exist, so the database cannot be opened.
            Environment.SetEnvironmentVariable("ConnectionString", "Data Source=" + strRoot + "missing/test.db");
            Worker objWorker = new Worker(NullLogger<Worker>.Instance);
            await objWorker.StartAsync(CancellationToken.None);
            await Task.WhenAny(objWorker.ExecuteTask, Task.Delay(3000));

            // The background task must still be running after up to three seconds of failures.
            Assert.False(objWorker.ExecuteTask.IsCompleted);
            await objWorker.StopAsync(CancellationToken.None);
        }

        [Fact]
        public void StagingCheckStopsForm1009OnBlankValue()
        {
            // Row 2's Value is a single space, which counts as blank.
            Submit(1009, "Stage", false, "<Row RowNo=\"1\" Code=\"Borrower\" Value=\"Alpha\"/><Row RowNo=\"2\" Code=\"Borrower\" Value=\" \"/>");

            ClsInstanceLog objLog = Run();

            // Status 3 and no instance file. The error file carries the reporting date, plus the
            // row's RowNo, Code and error type.
            Assert.Equal(3, objLog.Status);
            Assert.Equal("", objLog.InstanceDocPath);
            XElement objError = Load("Instance/1009/", objLog.ErrorDocPath);
            Assert.Equal("31-Mar-2026", (string)objError.Attribute("ReportingDate"));
            Assert.Equal("2|Borrower|Mandatory", string.Join("|", objError.Elements("Row").Attributes().Where(a => a.Name != "ErrorValue" && a.Name != "ErrorDesc").Select(a => a.Value)));
        }

        [Fact]
        public void Form1007RecordsDuplicateRowAndGoesOnToGrid()
        {
            string strRow = "<Row RowNo=\"{0}\" Code=\"Borrower\" Value=\"Alpha\"/><Row RowNo=\"{0}\" Code=\"Exposure\" Value=\"900\" Unit=\"INR\"/>";
            // Table rows 1 and 2 hold the same cells; row 3 differs.
            Submit(1007, "Crilc", false, string.Format(strRow, 1) + string.Format(strRow, 2) + "<Row RowNo=\"3\" Code=\"Borrower\" Value=\"Beta\"/>");

            ClsInstanceLog objLog = Run();

            // The duplicate is recorded in the error file, yet the submission still reaches status
            // 11 and renders as a grid. Row 3 shows a blank Exposure.
            Assert.Equal(11, objLog.Status);
            Assert.Equal("2|Duplicate", string.Join("|", Load("Instance/1007/", objLog.ErrorDocPath).Elements("Row").Select(r => r.Attribute("RowNo").Value + "|" + r.Attribute("ErrorType").Value)));
            using XLWorkbook objBook = new XLWorkbook(strRoot + "Render/1007/" + objLog.RenderedExcelDocPath);
            Assert.Equal(new[] { "RowNo|Borrower|Exposure", "1|Alpha|900", "2|Alpha|900", "3|Beta|" },
                         objBook.Worksheet(1).Rows(1, 4).Select(r => string.Join("|", r.Cells(1, 3).Select(c => c.GetString()))));
        }

        [Fact]
        public void Pdr2TakesInputBankCodeAndDropsSecondHalfWithFirstHalfInSameContext()
        {
            // Facts become XH1, XH2 and YH2 in C0, plus XH2 in the RowNo 1 context. Only the C0
            // XH2 has an H1 twin beside it, so three facts remain.
            Submit(1050, "PDR2", false, "<Row Code=\"XH1\" Value=\"1\" Unit=\"INR\"/><Row Code=\"XH2\" Value=\"2\" Unit=\"INR\"/>"
                   + "<Row RowNo=\"1\" Code=\"XH2\" Value=\"3\" Unit=\"INR\"/><Row Code=\"YH2\" Value=\"4\" Unit=\"INR\"/>");

            ClsInstanceLog objLog = Run();

            Assert.Equal(11, objLog.Status);
            XElement objInstance = Load("Instance/1050/", objLog.InstanceDocPath);
            Assert.Equal("B777", objInstance.Descendants(Xbrli + "identifier").First().Value);
            Assert.Equal(new[] { "XH1", "XH2", "YH2" }, objInstance.Elements().Where(e => e.Attribute("contextRef") != null).Select(e => e.Name.LocalName));
        }

        [Fact]
        public void DuplicateFactStopsWithStatus8()
        {
            // Two Deposits facts fall in the same context, which stops the run at status 8 before
            // any rendering.
            Submit(1001, "Deposit", false, "<Row Code=\"Deposits\" Value=\"1\" Unit=\"INR\"/><Row Code=\"Deposits\" Value=\"2\" Unit=\"INR\"/>");

            ClsInstanceLog objLog = Run();

            Assert.Equal(8, objLog.Status);
            Assert.Equal("", objLog.RenderedExcelDocPath);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ValidatorsStopOnEachBrokenRule(bool blnLarge)
        {
            // '12a' carries a unit, so the numeric check fails.
            Submit(1001, "Deposit", blnLarge, "<Row Code=\"Deposits\" Value=\"12a\" Unit=\"INR\"/>");

            ClsInstanceLog objLog = Run();

            Assert.Equal(8, objLog.Status);
            Assert.Equal("XBRLError_" + objLog.InstanceDocPath, objLog.ErrorDocPath);
            Assert.Contains("'12a'", (string)Load("Instance/1001/", objLog.ErrorDocPath).Element("Row").Attribute("ErrorDesc"));

            File.WriteAllText(strRoot + "bad.xml", "<x:xbrl xmlns:x=\"" + Xbrli + "\" xmlns:l=\"" + ClsCreateInstance.XNsPubLink + "\" xmlns:k=\"" + ClsCreateInstance.XNsPubXlink
                              + "\" xmlns:o=\"http://other\"><l:schemaRef k:href=\"other.xsd\"/><x:context id=\"C0\"><x:entity><x:identifier scheme=\"http://other\">B</x:identifier>"
                              + "</x:entity></x:context><x:unit id=\"INR\"/><o:A contextRef=\"C0\">1</o:A><o:B contextRef=\"C9\" unitRef=\"U9\">2</o:B></x:xbrl>");
            ClsValidateInstance objValidator = blnLarge ? new ClsValidateInstanceWithLGV() : new ClsValidateInstance();
            ClsValidationReturnStatus objStatus = objValidator.FunPubValidateInstance(strRoot + "bad.xml", new ClsReturn().FunPubSelect(1001));
            Assert.True(objStatus.IsHasError);
            // The error file is written beside bad.xml in the root folder, so an empty subfolder
            // finds it.
            Assert.Equal(6, Load("", objStatus.StrErrorFileName).Elements("Row").Count());
        }
    }
}
