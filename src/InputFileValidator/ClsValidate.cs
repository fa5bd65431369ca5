/*
 * Checks a staging file's Data rows before an instance is built, returning the errors as a list
 * instead of throwing. Both checks run over one loaded list of rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace InputFileValidator
{
    /// <summary>
    /// The row checks of a staging file's Data rows.
    /// </summary>
    public class ClsValidate
    {
        /// <summary>
        /// FormId is not used; the checks are the same for every form.
        /// </summary>
        public static List<ClsErrorDes> FunPubValidate1007(int FormId, string strInputPath)
        {
            return FunPubValidateRows(strInputPath);
        }

        /// <summary>
        /// A row with a blank Value is a Mandatory error. A table row (the cells of one RowNo)
        /// whose Code/Value pairs equal those of an earlier table row is a Duplicate error.
        /// </summary>
        public static List<ClsErrorDes> FunPubValidateRows(string strInputPath)
        {
            List<ClsErrorDes> lstErrors = new List<ClsErrorDes>();
            List<XElement> lstRows = XDocument.Load(strInputPath).Descendants("Data").Elements("Row").ToList();
            // A missing, empty or whitespace-only Value all count as blank. A row without RowNo
            // reports an empty RowNo.
            foreach (XElement objRow in lstRows.Where(r => string.IsNullOrWhiteSpace((string)r.Attribute("Value"))))
            {
                lstErrors.Add(new ClsErrorDes()
                {
                    RowNo = (string)objRow.Attribute("RowNo") ?? "",
                    ErrorColumn = (string)objRow.Attribute("Code") ?? "",
                    ErrorValue = "",
                    ErrorDesc = "Value is mandatory",
                    ErrorType = ClsErrorDes.errortype.Mandatory
                });
            }
            Dictionary<string, string> dicTableRows = new Dictionary<string, string>();
            // Rows without RowNo take no part here. Groups come in order of first appearance, so
            // the earliest copy is kept and later ones are reported.
            foreach (IGrouping<string, XElement> objTableRow in lstRows.Where(r => r.Attribute("RowNo") != null).GroupBy(r => (string)r.Attribute("RowNo")))
            {
                // Sorting the Code=Value pairs ordinally makes the key ignore cell order. Example:
                // RowNo 1 and 2, each with Borrower=Alpha and Exposure=900, both give
                // "Borrower=Alpha|Exposure=900", so row 2 is reported as repeating row 1.
                string strKey = string.Join("|", objTableRow.Select(r => (string)r.Attribute("Code") + "=" + (string)r.Attribute("Value")).OrderBy(s => s, StringComparer.Ordinal));
                if (dicTableRows.TryGetValue(strKey, out string strEarlierRowNo))
                {
                    lstErrors.Add(new ClsErrorDes()
                    {
                        RowNo = objTableRow.Key,
                        ErrorColumn = "RowNo",
                        ErrorValue = strEarlierRowNo,
                        ErrorDesc = "Row repeats row " + strEarlierRowNo,
                        ErrorType = ClsErrorDes.errortype.Duplicate
                    });
                }
                else
                {
                    dicTableRows.Add(strKey, objTableRow.Key);
                }
            }
            // Mandatory errors come first, then Duplicate errors.
            return lstErrors;
        }
    }
}
