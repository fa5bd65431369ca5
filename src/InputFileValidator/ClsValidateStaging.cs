using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace InputFileValidator
{
    /// <summary>
    /// Staging validation of forms 1009, 1039 and 1021.
    /// </summary>
    public class ClsValidateStaging
    {
        /// <summary>
        /// Returns 0 when the Data rows have no error. Else writes the errors to
        /// strFolder + strErrorFileName and returns 1 when any is Mandatory, else 2.
        /// </summary>
        public int FunPubValidateStaging(int FormId, string strErrorFileName, string strFolder, string strReportingDate, string strInputPath)
        {
            List<ClsErrorDes> lstErrors = ClsValidate.FunPubValidateRows(strInputPath);
            if (lstErrors.Count == 0)
            {
                return 0;
            }
            Directory.CreateDirectory(strFolder);
            new XDocument(new XElement("Error", new XAttribute("ReportingDate", strReportingDate),
                lstErrors.Select(e => new XElement("Row", new XAttribute("RowNo", e.RowNo),
                                                   new XAttribute("ErrorColumn", e.ErrorColumn),
                                                   new XAttribute("ErrorValue", e.ErrorValue),
                                                   new XAttribute("ErrorDesc", e.ErrorDesc),
                                                   new XAttribute("ErrorType", e.ErrorType)))))
                .Save(strFolder + strErrorFileName);
            return lstErrors.Any(e => e.ErrorType == ClsErrorDes.errortype.Mandatory) ? 1 : 2;
        }
    }
}
