/*
 * Runs a hosted background loop that takes instance-log entries with Status 0 every 30 seconds,
 * turns each one's staging XML into an XBRL instance document, and records the result of each
 * stage back in the log. GenerateInstanceDoc drives the pipeline. It checks the staging file,
 * collects bank details and metadata parameters, runs form-specific staging checks, and calls
 * GenerateInstance to write the instance file. It then post-processes, validates and renders that
 * file. A failure at any stage is written to the log through FunPubUpdateErrorFile with a
 * stage-specific status value, and the pass ends. Log updates made inside lock blocks are
 * serialized through one static lock object.
 */
using CommonClass;
using InputFileValidator;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using WebiDEAL.Models;

namespace iDEALXBRLGenerationService
{
    /// <summary>
    /// The host calls StartAsync, then ExecuteAsync on its own task, and StopAsync at shutdown.
    /// </summary>
    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        /// <summary>
        /// Static, so one object is shared by every Worker instance in the process. Only the calls
        /// wrapped in lock blocks, such as log updates and instance file-name selection, are
        /// serialized; the calls outside those blocks are not.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Inside FunPriGetStatus, the parameter of the same name hides this field.
        /// </summary>
        private string UserId = "WebService";
        public Worker(ILogger<Worker> logger)
        {
            _logger = logger;
        }

        public override Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Worker Started at: {time}", DateTimeOffset.Now);
            // base.StartAsync is what starts ExecuteAsync, so the override must keep delegating to
            // it.
            return base.StartAsync(cancellationToken);
        }
        /// <summary>
        /// Passes run strictly one after another. The next pass starts only after the previous
        /// GenerateInstanceDoc call and the 30-second delay have both finished, so passes of one
        /// Worker never overlap.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogInformation("Worker running at: {time}", DateTimeOffset.Now);


                // The synchronous pass runs on a thread-pool thread. An exception escaping it, for
                // example from the status query or path building outside the try blocks, is logged
                // and the next cycle tries again.
                try
                {
                    await Task.Run(GenerateInstanceDoc);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Worker GenarateInstnceDoc failed at: {time}", DateTimeOffset.Now);
                }
                // Logged after a caught failure as well as after success, so it marks the end of a
                // pass, not a successful one.
                _logger.LogInformation("Worker GenarateInstnceDoc done at: {time}", DateTimeOffset.Now);

                // Cancelling stoppingToken during this wait throws OperationCanceledException,
                // which ends ExecuteAsync without re-checking the while condition. A stop
                // requested during a pass waits for the pass to finish, because
                // GenerateInstanceDoc is not given the token.
                await Task.Delay(30000, stoppingToken);
                _logger.LogInformation("Worker After Timer: {time}", DateTimeOffset.Now);

            }

        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Worker Stoped at: {time}", DateTimeOffset.Now);
            // base.StopAsync signals the stopping token and waits for ExecuteAsync to end or for
            // the shutdown token to fire.
            return base.StopAsync(cancellationToken);
        }

        /// <summary>
        /// Walks the pending entries in order, but every path through the loop body ends in a
        /// return, whether after a stage failure or after a successful render. So one call
        /// completes at most one entry, and the rest wait for later passes. Exceptions thrown
        /// outside the try blocks leave the method and are logged by ExecuteAsync.
        /// </summary>
        public void GenerateInstanceDoc()
        {
            XDocument objStagingDoc = null;
            // Assigned only by the TryParseExact call inside the first try block. Every later use
            // comes after that block has finished without returning.
            DateTime DTTempRptDate;
            // Entries are filtered in memory after SelectAllInstanceStatus returns; only Status 0
            // entries are handled.
            IEnumerable<ClsInstanceLog> objPendingLogs = new ClsInstanceLog()
                .SelectAllInstanceStatus()
            .Where(x => x.Status == 0);
            foreach (ClsInstanceLog Ins in objPendingLogs)
            {

                // Example: with FormId 1007 and Id 42 on a '/' system, this gives RepositoryPath +
                // InputFolderPath + "1007/Staging_42.xml". The two config values are joined
                // directly, so they must already end with a separator.
                string strInputFilePath = Config.Get("RepositoryPath") + Config.Get("InputFolderPath") + Ins.FormId.ToString() + Path.DirectorySeparatorChar.ToString()
                    + "Staging_" + Ins.Id.ToString() + ".xml";

                // Loaded outside the try, so a failure here escapes to ExecuteAsync's catch and no
                // error is recorded for the entry.
                ClsReturn objReturn = new ClsReturn().FunPubSelect(Ins.FormId);
                ClsBankDetailModel objBankDetailModel = null;
                IEnumerable<ClsStaging> StagingList = null;

                try
                {


                    if (File.Exists(strInputFilePath))
                    {
                        if (new FileInfo(strInputFilePath).Extension.ToUpper() != ".XML")
                        {
                            throw new Exception("Inproper Input File Format. Only xml File Format Allowed!");
                        }
                    }
                    else
                    {
                        throw new Exception("Input File Path does not exist!");
                    }
                    // The whole staging file is parsed up front. Malformed XML throws, and the
                    // catch below records it with status 3.
                    objStagingDoc = XDocument.Load(strInputFilePath);


                    // PDR2 returns take the bank code from the Value attribute of the first
                    // staging Row whose Code attribute is "BankCode", and throw if there is none.
                    // Other returns start from the bank details FunPubSelectBankDetail returns. In
                    // both cases, the mandatory and metadata fields below can overwrite these
                    // values.
                    if (objReturn.PropPubStrName.Contains("PDR2"))
                    {
                        objBankDetailModel = new ClsBankDetailModel();
                        if (objStagingDoc.Descendants("Row").Where(co => co.Attribute("Code").Value == "BankCode").Count() > 0)
                        {
                            objBankDetailModel.PropPubStrBankCode = objStagingDoc.Descendants("Row").Where(co => co.Attribute("Code").Value == "BankCode").
                                                                      First().Attribute("Value").Value;
                        }
                        else
                        {
                            throw new Exception("BankCode does not exists in Input file! ");
                        }
                    }
                    else
                    {

                        objBankDetailModel = new ClsBankDetailModel().FunPubSelectBankDetail();
                    }

                    // StagingList is built from the already loaded document and serves every code
                    // lookup below.
                    StagingList = new ClsStaging().FunPubSelectAllMetadata(objStagingDoc);
                    // Only the first metadata entry for this form is used. When there is none,
                    // objWs stays null, both field lists are skipped, and LstParams stays empty.
                    IEnumerable<ClsMetadataWS> ret = new ClsMetadataWS().FunPubSelectAll().Where(a => a.PropPubIntReturnId == Ins.FormId);
                    ClsMetadataWS objWs = null;
                    if (ret.Count() > 0)
                    {
                        objWs = ret.First();
                    }
                    //Now read all the parameters and its values
                    List<ClsParameters> LstParams = new List<ClsParameters>();
                    if (objWs != null && objWs.PropPubStrMandatoryFields != null && objWs.PropPubStrMandatoryFields != string.Empty)
                    {
                        // Mandatory fields are pipe-separated codes. For example, "BankCode|CRR"
                        // requires both codes in the staging data with non-blank trimmed values,
                        // and the first code that fails aborts the entry. The first matching
                        // staging row is used for each code, and mandatory codes are not added to
                        // LstParams.
                        string[] strMandatory = objWs.PropPubStrMandatoryFields.Split('|');
                        foreach (string s in strMandatory)
                        {
                            IEnumerable<ClsStaging> objIE = StagingList.Where(a => a.PropPubStrCode == s);
                            if (objIE.Count() == 0)
                            {
                                throw new Exception("'" + s + "' Code does not exists in Input file!");
                            }
                            if (objIE.First().PropPubStrValue.Trim() == string.Empty)
                            {
                                throw new Exception("Value should be present for Code: '" + s + "' in Input file!");
                            }

                            // Only these four codes are copied into the bank details; any other
                            // mandatory code is checked but not stored here.
                            switch (s)
                            {
                                case "BankCode":
                                    objBankDetailModel.PropPubStrBankCode = objIE.First().PropPubStrValue;
                                    break;
                                case "BankType":
                                    objBankDetailModel.PropPubStrBankType = objIE.First().PropPubStrValue;
                                    break;
                                case "BankName":
                                    objBankDetailModel.PropPubStrBankName = objIE.First().PropPubStrValue;
                                    break;
                                case "CRR":
                                    objBankDetailModel.PropPubStrCRR = objIE.First().PropPubStrValue;
                                    break;

                            }
                        }
                    }
                    if (objWs != null && objWs.PropPubStrMetadataFields != null && objWs.PropPubStrMetadataFields != string.Empty)
                    {
                        string[] strMetaDataParams = objWs.PropPubStrMetadataFields.Split('|');
                        // Every metadata code is added to LstParams in listed order. A code
                        // present in the staging data takes its staging value, and the four bank
                        // codes also overwrite the bank details. An absent code falls back to the
                        // current bank-detail value, or to an empty string for any other code. For
                        // example, "BankName|Period" with neither code present gives BankName =
                        // the bank model's name and Period = "".
                        foreach (string s in strMetaDataParams)
                        {
                            IEnumerable<ClsStaging> objIE = StagingList.Where(a => a.PropPubStrCode == s);
                            // Unlike the mandatory check, a present but blank value is accepted
                            // here as is.
                            if (objIE.Count() >= 1)
                            {
                                switch (s)
                                {
                                    case "BankCode":
                                        objBankDetailModel.PropPubStrBankCode = objIE.First().PropPubStrValue;
                                        break;
                                    case "BankType":
                                        objBankDetailModel.PropPubStrBankType = objIE.First().PropPubStrValue;
                                        break;
                                    case "BankName":
                                        objBankDetailModel.PropPubStrBankName = objIE.First().PropPubStrValue;
                                        break;
                                    case "CRR":
                                        objBankDetailModel.PropPubStrCRR = objIE.First().PropPubStrValue;
                                        break;

                                }
                                ClsParameters objParam = new ClsParameters();
                                objParam.PropPubStrKey = s;
                                objParam.PropPubStrValue = objIE.First().PropPubStrValue;
                                LstParams.Add(objParam);
                            }
                            else
                            {
                                string strValue = string.Empty;
                                switch (s)
                                {
                                    case "BankCode":
                                        strValue = objBankDetailModel.PropPubStrBankCode;
                                        break;
                                    case "BankType":
                                        strValue = objBankDetailModel.PropPubStrBankType;
                                        break;
                                    case "BankName":
                                        strValue = objBankDetailModel.PropPubStrBankName;
                                        break;
                                    case "CRR":
                                        strValue = objBankDetailModel.PropPubStrCRR;
                                        break;

                                }
                                ClsParameters objParam = new ClsParameters();
                                objParam.PropPubStrKey = s;
                                objParam.PropPubStrValue = strValue;
                                LstParams.Add(objParam);
                            }
                        }
                    }
                    // Every form needs a ReportingDate code, even when it is not listed in the
                    // metadata fields.
                    if (StagingList == null || StagingList.Count(a => a.PropPubStrCode == "ReportingDate") == 0)
                    {
                        throw new Exception("'Reporting Date' Code is not present in Input Xml.");
                    }
                    // The value is trimmed and must match yyyy-MM-dd exactly. The null provider
                    // means it is parsed with the current culture.
                    if (!DateTime.TryParseExact(StagingList.First(a => a.PropPubStrCode.Trim() == "ReportingDate").PropPubStrValue.Trim(),
                                                "yyyy-MM-dd",
                                                null,
                                                DateTimeStyles.None,
                                                out DTTempRptDate))
                    {
                        throw new Exception("Reporting Date is not in a Correct Format,Please enter Reporting Date in yyyy-MM-dd");
                    }

                    //Update Date value, into Metadata Params list for metadata value replacing, since only date part for reporting date will change and Time part will remain unchanged
                    foreach (ClsParameters Param in LstParams)
                    {
                        // Only a ReportingDate parameter is rewritten, and only when that code was
                        // listed in the metadata fields. The new text uses dd-MMM-yyyy with the
                        // current culture's month abbreviation.
                        if (Param.PropPubStrKey.Trim() == "ReportingDate")
                        {
                            Param.PropPubStrValue = DTTempRptDate.ToString("dd-MMM-yyyy");
                        }
                    }

                    //Set MetadataParam and ReportingDate to InstanceLog object for updating into instanceLog table 
                    Ins.PropPubMacroParams = LstParams.ToArray();

                    Ins.ReportingDate = DTTempRptDate;

                    // Both writes happen under the lock, so no other locked log update can run
                    // between storing the reporting date and storing the parameters.
                    lock (_lock)
                    {
                        Ins.FunPubUpdateReportingDate();
                        Ins.FunPubAddMetadataParams();
                    }

                    // Forms 1009, 1039 and 1021 get an extra staging validation. The error-file
                    // name uses the bank code from FunPubSelectBankDetail, not the value collected
                    // from staging, and a 12-hour timestamp. Result 1 records the file with status
                    // 3 and stops. Result 2 records it with status 3 but continues to instance
                    // generation. Any other result continues with no record.
                    if (Ins.FormId == 1009 || Ins.FormId == 1039 || Ins.FormId == 1021)
                    {
                        objReturn = new ClsReturn().FunPubSelect(Ins.FormId);
                        string strInpErrorFile = objReturn.PropPubStrName + "_" + new ClsBankDetailModel().FunPubSelectBankDetail().PropPubStrBankCode + "_"
                                                   + Ins.ReportingDate.ToString("dd-MMM-yyyy") + "_" + DateTime.Now.ToString("dd-MM-yy_hh-mm-ss_") + "XBRLError.xml";
                        string strInstanceFolder = Config.Get("RepositoryPath") + Config.Get("InstancePath") + Ins.FormId.ToString() + Path.DirectorySeparatorChar.ToString();
                        int intstageResult = new ClsValidateStaging().FunPubValidateStaging(Ins.FormId, strInpErrorFile, strInstanceFolder, Ins.ReportingDate.ToString("dd-MMM-yyyy"), strInputFilePath);
                        if (intstageResult == 1)
                        {
                            Ins.FunPubUpdateErrorFile(strInpErrorFile, Ins.FormId, Ins.DTC, 3);
                            return;
                        }
                        else if (intstageResult == 2) { Ins.FunPubUpdateErrorFile(strInpErrorFile, Ins.FormId, Ins.DTC, 3); }



                    }

                    // Only form 1007 has item-level checks here. For every other form, ItemError
                    // stays empty and the error-file block is skipped.
                    List<ClsErrorDes> ItemError = new List<ClsErrorDes>();
                    switch (Ins.FormId)
                    {
                        case 1007:
                            ItemError = ClsValidate.FunPubValidate1007(Ins.FormId, strInputFilePath); break;
                    }
                    if (ItemError.Count > 0)
                    {
                        // Each error becomes one Row element under an Error root, carrying the
                        // error's five fields as attributes.
                        XDocument objErrorDoc = new XDocument(new XDeclaration("1.0", "UTF-8", "Standalone"));
                        objErrorDoc.Add(new XElement("Error"));
                        foreach (ClsErrorDes objDes in ItemError)
                        {
                            objErrorDoc.Root.Add(new XElement("Row", new XAttribute("RowNo", objDes.RowNo),
                                                            new XAttribute("ErrorColumn", objDes.ErrorColumn),
                                                            new XAttribute("ErrorValue", objDes.ErrorValue),
                                                            new XAttribute("ErrorDesc", objDes.ErrorDesc),
                                                            new XAttribute("ErrorType", objDes.ErrorType)
                                                 ));
                        }
                        string strInpErrorFile = string.Empty;
                        // Creates the form's instance folder if needed, then rebuilds the name
                        // until no file with it exists. The name changes only once per second, so
                        // a clash makes this loop spin until the clock moves on.
                        do
                        {
                            if (!Directory.Exists(Config.Get("RepositoryPath") + Config.Get("InstancePath") + Ins.FormId.ToString()))
                            {
                                Directory.CreateDirectory(Config.Get("RepositoryPath") + Config.Get("InstancePath") + Ins.FormId.ToString());
                            }
                            strInpErrorFile = "XBRLError_" + DateTime.Now.ToString("dd-MMM-yyyy_HH_mm_ss") + ".xml";
                        } while (File.Exists(Config.Get("RepositoryPath") + Config.Get("InstancePath") + Ins.FormId.ToString() + Path.DirectorySeparatorChar.ToString() + strInpErrorFile));
                        objErrorDoc.Save(Config.Get("RepositoryPath") + Config.Get("InstancePath") + Ins.FormId.ToString() + Path.DirectorySeparatorChar.ToString() + strInpErrorFile);
                        if (strInpErrorFile != null && strInpErrorFile != "")
                        {
                            // Mandatory errors take priority: the file is recorded with status 3
                            // and the entry stops. Duplicate errors alone record it with status 3
                            // but let generation continue. Other error types continue with no
                            // record, leaving only the saved file.
                            if (ItemError.Where(dr => dr.ErrorType == ClsErrorDes.errortype.Mandatory).Count() > 0)
                            {
                                Ins.FunPubUpdateErrorFile(strInpErrorFile, Ins.FormId, Ins.DTC, 3);
                                return;
                            }
                            else if (ItemError.Where(dr => dr.ErrorType == ClsErrorDes.errortype.Duplicate).Count() > 0)
                            {

                                Ins.FunPubUpdateErrorFile(strInpErrorFile, Ins.FormId, Ins.DTC, 3);

                            }
                        }
                    }

                }
                catch (Exception Ex)
                {
                    // Any failure in the staging stage, including the messages thrown above, is
                    // recorded with a fresh error-file name, the full exception text and status 3.
                    lock (_lock)
                    {
                        Ins.FunPubUpdateErrorFile("XBRLError_" + DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss") + ".xml", Ex.ToString(), Ins.FormId, Ins.DTC, 3);
                    }
                    return;
                }

                // The catch below and the GenerateInstance catch both use this provisional name,
                // prefixed with XBRLError_. On success it is replaced by the name GenerateInstance
                // actually wrote.
                string strFileName = null;
                try
                {
                    strFileName = objReturn.PropPubStrName + "_" + objBankDetailModel.PropPubStrBankCode + "_" + DTTempRptDate.ToString("dd-MMM-yyyy")
                                       + "_" + DateTime.Now.ToString("dd-MM-yy_hh-mm-ss_") + "Instance.xml";
                }
                catch (Exception Ex)
                {
                    lock (_lock)
                    {
                        // A failure while building the name is recorded with status 5.
                        Ins.FunPubUpdateErrorFile("XBRLError_" + DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss") + ".xml", Ex.ToString(), Ins.FormId, Ins.DTC, 5);
                    }
                    return;
                }

                try
                {
                    // Returns the bare file name of the written instance, not a path.
                    strFileName = GenerateInstance(objReturn, Ins.DTC, objBankDetailModel, strInputFilePath, DTTempRptDate);

                }
                catch (Exception Ex)
                {
                    lock (_lock)
                    {
                        // A failure inside GenerateInstance is recorded with status 5, under the
                        // provisional name.
                        Ins.FunPubUpdateErrorFile("XBRLError_" + strFileName, Ex.ToString(), Ins.FormId, Ins.DTC, 5);
                    }
                    return;
                }

                try
                {
                    // If the RBIInstancePath folder for this form holds any XML file, the first
                    // file returned is passed to FunReadInstance together with the new instance.
                    // If that folder does not exist, GetFiles throws and the catch records status
                    // 8.
                    string strPath = Config.Get("RepositoryPath") + Config.Get("InstancePath") + Ins.FormId.ToString() + Path.DirectorySeparatorChar.ToString() + strFileName;
                    DirectoryInfo objDI = new DirectoryInfo(Config.Get("RepositoryPath") + Config.Get("RBIInstancePath") + Ins.FormId.ToString());
                    FileInfo[] Files = objDI.GetFiles("*.xml");
                    string strFile = string.Empty;
                    if (Files.Count() > 0)
                    {
                        strFile = objDI + Path.DirectorySeparatorChar.ToString() + Files[0].Name;
                        new ClsContextIdGenerator().FunReadInstance(strPath, strFile);

                        DirectoryInfo objInstanceDir = new DirectoryInfo(Config.Get("RepositoryPath") + Config.Get("InstancePath") + Ins.FormId.ToString());
                        // Example: X_Instance.xml becomes X_Instance_iDEAL.xml. If
                        // X_Instance_modified.xml exists, the next step renames it to
                        // X_Instance.xml, so strPath and strFileName from here on refer to the
                        // modified content.
                        if (File.Exists(strPath)) { File.Move(strPath, objInstanceDir + Path.DirectorySeparatorChar.ToString() + Path.GetFileNameWithoutExtension(strPath) + "_iDEAL.xml"); }

                        // The wildcard allows extra text between the base name and "_modified";
                        // only the first match is renamed.
                        FileInfo[] objModifiedFiles = objInstanceDir.GetFiles(Path.GetFileNameWithoutExtension(strPath) + "*_modified.xml");
                        string strModifiedFile = string.Empty;
                        if (objModifiedFiles.Count() > 0)
                        {

                            strModifiedFile = objInstanceDir + Path.DirectorySeparatorChar.ToString() + objModifiedFiles[0].Name;

                            if (File.Exists(strModifiedFile))
                            {
                                File.Move(strModifiedFile, objInstanceDir + Path.DirectorySeparatorChar.ToString() + Path.GetFileNameWithoutExtension(strPath) + ".xml");
                            }

                        }
                    }
                    // A false result records status 8 and stops before validation.
                    bool FlagStatus = ClsInstanceValidate.FunPubValidInstanceForDuplicate(strPath);

                    if (!FlagStatus)
                    {
                        Ins.FunPubUpdateErrorFile("XBRLError_" + strFileName, Ins.FormId, Ins.DTC, 8);
                        return;

                    }
                    ClsValidationReturnStatus objValidationStatus;
                    // The return's PropPubBoolIsLargeValidator flag selects the validator. Both
                    // validators get the full instance path, built here from
                    // objReturn.PropPubIntId.
                    if (objReturn.PropPubBoolIsLargeValidator)
                    {
                        objValidationStatus = new ClsValidateInstanceWithLGV().FunPubValidateInstance(Config.Get("RepositoryPath") + Config.Get("InstancePath") + objReturn.PropPubIntId.ToString()
                                                                             + Path.DirectorySeparatorChar.ToString() + strFileName, objReturn);
                    }
                    else
                    {
                        objValidationStatus = new ClsValidateInstance().FunPubValidateInstance(Config.Get("RepositoryPath") + Config.Get("InstancePath") + objReturn.PropPubIntId.ToString()
                    + Path.DirectorySeparatorChar.ToString() + strFileName, objReturn);
                    }
                    // On validation errors, the validator's own error-file name is recorded with
                    // status 8 and rendering is skipped.
                    if (objValidationStatus.IsHasError)
                    {
                        new ClsInstanceLog().FunPubUpdateErrorFile(objValidationStatus.StrErrorFileName, Ins.FormId, Ins.DTC, 8);

                        lock (_lock)
                        {
                            new ClsInstanceLog().FunPubUpdateErrorFile(objValidationStatus.StrErrorFileName, Ins.FormId, Ins.DTC, 8);
                        }

                        return;
                    }
                }
                catch (Exception Ex)
                {
                    // Any exception during post-processing or validation is recorded with status 8
                    // and the exception text.
                    lock (_lock)
                    {
                        Ins.FunPubUpdateErrorFile("XBRLError_" + strFileName, Ex.ToString(), Ins.FormId, Ins.DTC, 8);
                    }
                    return;
                }

                try
                {
                    string strRenderer;

                    // Forms 1009, 1007, 1039 and 1021 use the large renderer, and all others use
                    // the standard one. The renderer result is recorded with status 11, and the
                    // return ends the pass even on success.
                    if (Ins.FormId == 1009 || Ins.FormId == 1007 || Ins.FormId == 1039 || Ins.FormId == 1021)
                    {
                        strRenderer = new ClsRendererLarge().FunPubGetRender(Ins.FormId, Config.Get("RepositoryPath") + Config.Get("InstancePath")
                                                                    + Ins.FormId.ToString() + Path.DirectorySeparatorChar.ToString() + strFileName);
                    }
                    else
                    {
                        strRenderer = new ClsRenderer().FunPubGetRender(Ins.FormId, Config.Get("RepositoryPath") + Config.Get("InstancePath")
                                                                   + Ins.FormId.ToString() + Path.DirectorySeparatorChar.ToString() + strFileName);
                    }

                    lock (_lock)
                    {
                        new ClsInstanceLog().FunPubUpdateRenderedExcel(strRenderer, Ins.FormId, Ins.DTC, 11);
                    }
                    return;


                }
                catch (Exception Ex)
                {
                    lock (_lock)
                    {
                        // A rendering failure is recorded with status 10 and the exception text.
                        Ins.FunPubUpdateErrorFile("XBRLError_" + strFileName, Ex.ToString(), Ins.FormId, Ins.DTC, 10);
                    }
                    return;
                }
            }
           
        }

        /// <summary>
        /// Reads one log entry by form, DTC and user under the lock and turns each stored file name
        /// into a full path; an empty stored name stays empty. Instance, encrypted and error
        /// documents resolve under InstancePath plus the form id, and the rendered Excel under
        /// RenderPath. For example, ErrorDocPath "E.xml" for FormId 1007 gives RepositoryPath +
        /// InstancePath + "1007" + separator + "E.xml".
        /// </summary>
        private ClsReturnStatus FunPriGetStatus(int FormId, DateTime DTC, string UserId)
        {
            ClsInstanceLog a;

            lock (_lock)
            {
                a = new ClsInstanceLog().Select(FormId, DTC, UserId);
            }

            return new ClsReturnStatus()
            {
                PropPubIntStatus = a.Status,
                PropPubStrInstancePath = a.InstanceDocPath != string.Empty ?
                                         Config.Get("RepositoryPath") + Config.Get("InstancePath") + a.FormId.ToString() + Path.DirectorySeparatorChar.ToString()
                                            + a.InstanceDocPath : "",
                PropPubStrEncryptPath = a.EncryptedDocPath != string.Empty ?
                                         Config.Get("RepositoryPath") + Config.Get("InstancePath") + a.FormId.ToString() + Path.DirectorySeparatorChar.ToString()
                                            + a.EncryptedDocPath : "",
                PropPubStrErrorPath = a.ErrorDocPath != string.Empty ?
                                         Config.Get("RepositoryPath") + Config.Get("InstancePath") + a.FormId.ToString() + Path.DirectorySeparatorChar.ToString()
                                            + a.ErrorDocPath : "",
                PropPubStrRenderPath = a.RenderedExcelDocPath != string.Empty ?
                                         Config.Get("RepositoryPath") + Config.Get("RenderPath") + a.FormId.ToString() + Path.DirectorySeparatorChar.ToString()
                                            + a.RenderedExcelDocPath : "",
            };
        }

        /// <summary>
        /// Generate Instance Document
        /// </summary>
        private string GenerateInstance(ClsReturn objReturn, DateTime DTC, ClsBankDetailModel ObjClsBankDetailModel, string inputPath, DateTime DTTempRptDate)
        {
            // Marks the entry with status 4, then builds the document with one of two builders.
            // Forms 1007, 1039 and 1021 use ClsCreateInstanceCRILC, which returns the document as
            // a list of string pieces. All others, including 1009, use ClsCreateInstance, which
            // leaves it in PropPubStrXBRLtags. In both cases the file is written under
            // InstancePath plus the return id with a unique name, recorded with status 6, and its
            // bare name is returned.
            string InstancePath = "";
            string outInstanceName = "";

            ClsCreateInstance Instance = new ClsCreateInstance();
            lock (_lock)
            {
                new ClsInstanceLog().FunPubUpdateStatus(4, objReturn.PropPubIntId, DTC);
            }
            ClsCreateInstanceCRILC objCreateInstanceCRILC = new ClsCreateInstanceCRILC();
            if (objReturn.PropPubIntId == 1007 || objReturn.PropPubIntId == 1039 || objReturn.PropPubIntId == 1021)
            {
                objCreateInstanceCRILC.PropPubDTAsOfDate = DTTempRptDate;
                // Calling ToString on the bank code needs a non-null value; a null code throws
                // here, and the caller records status 5.
                objCreateInstanceCRILC.PropPubStrBankCode = ObjClsBankDetailModel.PropPubStrBankCode.ToString();
                objCreateInstanceCRILC.PropPubStrBankName = ObjClsBankDetailModel.PropPubStrBankName;
                objCreateInstanceCRILC.PropPubStrInstanceNameSpace = objReturn.PropPubStrInstanceNameSpace;
                objCreateInstanceCRILC.PropPubIntReturnId = objReturn.PropPubIntId;
                objCreateInstanceCRILC.PropPubStrSchemaRef = objReturn.PropPubStrHref;
                objCreateInstanceCRILC.PropPubStrTaxonomyNameSpace = objReturn.PropPubStrTaxonomyNameSpace;
                objCreateInstanceCRILC.PropPubStrVersion = objReturn.PropPubStrVersion;
                // The CRILC builder reads the staging file itself from inputPath, using the return
                // id.
                List<string> strList = objCreateInstanceCRILC.FunPubCreateInstanceDoc(inputPath, objReturn.PropPubIntId);
                InstancePath = Config.Get("RepositoryPath") + Config.Get("InstancePath") + objReturn.PropPubIntId.ToString() + Path.DirectorySeparatorChar.ToString();
                // The folder is created outside the lock; creating an existing directory is
                // harmless, so a race here does no damage.
                if (!Directory.Exists(InstancePath))
                {
                    Directory.CreateDirectory(InstancePath);
                }
                // Name selection, the write and the log update happen under the lock, so two
                // writers cannot settle on the same name. The hh format has no AM/PM marker, so a
                // run at 1:05:07 AM and one at 1:05:07 PM on the same day produce the same
                // candidate name. The existence loop then waits for the next second.
                lock (_lock)
                {
                    do
                    {
                        outInstanceName = objReturn.PropPubStrName + "_" + objCreateInstanceCRILC.PropPubStrBankCode + "_" + objCreateInstanceCRILC.PropPubDTAsOfDate.ToString("dd-MMM-yyyy")
                                      + "_" + DateTime.Now.ToString("dd-MM-yy_hh-mm-ss_") + "Instance.xml";

                    } while (System.IO.File.Exists(InstancePath + outInstanceName));
                    StreamWriter outFile = new StreamWriter(InstancePath + outInstanceName);
                    // Write to the file.
                    foreach (string item in strList)
                    {
                        // Pieces are written back to back in list order, with no separator added.
                        outFile.Write(item);
                    }
                    // Close the stream.
                    outFile.Close();
                    new ClsInstanceLog().FunPubUpdateInstanceFile(outInstanceName, objReturn.PropPubIntId, DTC, 6);
                }
            }
            else
            {
                Instance.PropPubDTAsOfDate = DTTempRptDate;
                Instance.PropPubStrBankCode = ObjClsBankDetailModel.PropPubStrBankCode.ToString();
                Instance.PropPubStrBankName = ObjClsBankDetailModel.PropPubStrBankName;
                Instance.PropPubStrInstanceNameSpace = objReturn.PropPubStrInstanceNameSpace;
                Instance.PropPubIntReturnId = objReturn.PropPubIntId;
                Instance.PropPubStrSchemaRef = objReturn.PropPubStrHref;
                Instance.PropPubStrTaxonomyNameSpace = objReturn.PropPubStrTaxonomyNameSpace;
                Instance.PropPubStrVersion = objReturn.PropPubStrVersion;
                Instance.FunPubCreateInstanceDoc(inputPath);
                InstancePath = Config.Get("RepositoryPath") + Config.Get("InstancePath") + objReturn.PropPubIntId.ToString() + Path.DirectorySeparatorChar.ToString();
                if (!Directory.Exists(InstancePath))
                {
                    Directory.CreateDirectory(InstancePath);
                }
                lock (_lock)
                {
                    do
                    {
                        outInstanceName = objReturn.PropPubStrName + "_" + Instance.PropPubStrBankCode + "_" + Instance.PropPubDTAsOfDate.ToString("dd-MMM-yyyy")
                                            + "_" + DateTime.Now.ToString("dd-MM-yy_hh-mm-ss_") + "Instance.xml";

                    } while (System.IO.File.Exists(InstancePath + outInstanceName));
                    using (StreamWriter stream = new StreamWriter(InstancePath + outInstanceName))
                    {
                        // WriteLine adds a line terminator after the XBRL text.
                        stream.WriteLine(Instance.PropPubStrXBRLtags);
                    }
                    new ClsInstanceLog().FunPubUpdateInstanceFile(outInstanceName, objReturn.PropPubIntId, DTC, 6);
                    // Pruning edits the file after its name has been recorded, but still inside
                    // the lock.
                    if (objReturn.PropPubStrName.Contains("PDR2"))
                    {
                        //Function which removes the second half element from Instance doc if first half element is present. 
                        //According to guidelines of PDR2,only one half year element can be choosen between H1 and H2.
                        Instance.Remove2ndHalfYrlyElements(InstancePath + outInstanceName);
                    }

                }

            }

            // Only the file name is returned; callers rebuild the folder from configuration and
            // the form id.
            return outInstanceName;
        }

    }
}
