/*
 * Writes an instance's facts to a one-sheet Excel workbook with ClosedXML. FunPubGetRender loads
 * the instance, builds the output path and leaves the sheet content to the virtual FunProFill, so
 * a subclass changes only the layout. FunProWriteRow is the cell writer both layouts share.
 */
using ClosedXML.Excel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CommonClass
{
    /// <summary>
    /// Renders an instance to RenderPath/FormId/name.xlsx, one row per fact.
    /// </summary>
    public class ClsRenderer
    {
        /// <summary>
        /// Writes the workbook, creating the folder, and returns its file name.
        /// </summary>
        public string FunPubGetRender(int FormId, string strInstancePath)
        {
            XElement objRoot = XDocument.Load(strInstancePath).Root;
            // Plain concatenation, so the RepositoryPath and RenderPath settings must end in a
            // separator themselves.
            string strFolder = Config.Get("RepositoryPath") + Config.Get("RenderPath") + FormId.ToString() + Path.DirectorySeparatorChar.ToString();
            string strFileName = Path.GetFileNameWithoutExtension(strInstancePath) + ".xlsx";
            Directory.CreateDirectory(strFolder);
            using (XLWorkbook objBook = new XLWorkbook())
            {
                FunProFill(objBook.Worksheets.Add("Instance"), objRoot);
                objBook.SaveAs(strFolder + strFileName);
            }
            // Only the bare file name is returned; the folder follows from FormId and the
            // settings.
            return strFileName;
        }

        protected virtual void FunProFill(IXLWorksheet objSheet, XElement objRoot)
        {
            // Two contexts with the same id make ToDictionary throw.
            Dictionary<string, XElement> dicContexts = objRoot.Elements(ClsCreateInstance.XNsPubXbrli + "context").ToDictionary(c => (string)c.Attribute("id"));
            FunProWriteRow(objSheet, 1, new[] { "Element", "Context", "Period", "Unit", "Value" });
            int intRow = 2;
            // Facts are the root's children that carry contextRef, written in document order from
            // row 2.
            foreach (XElement objFact in objRoot.Elements().Where(e => e.Attribute("contextRef") != null))
            {
                string strContext = (string)objFact.Attribute("contextRef");
                // Joins the period's children, so an instant gives one date and a start and end
                // give "start - end". A fact naming an unknown context gets a blank period.
                // Example row: Deposits|C0|2026-03-31|INR|1500.
                string strPeriod = dicContexts.TryGetValue(strContext, out XElement objContext)
                                   ? string.Join(" - ", objContext.Elements(ClsCreateInstance.XNsPubXbrli + "period").Elements().Select(p => p.Value)) : "";
                FunProWriteRow(objSheet, intRow++, new[] { objFact.Name.LocalName, strContext, strPeriod, (string)objFact.Attribute("unitRef") ?? "", objFact.Value });
            }
        }

        /// <summary>
        /// Fills columns 1, 2, ... of the given row from left to right, one value per cell.
        /// </summary>
        protected static void FunProWriteRow(IXLWorksheet objSheet, int intRow, IEnumerable<string> values)
        {
            int intColumn = 1;
            foreach (string strValue in values)
            {
                objSheet.Cell(intRow, intColumn++).Value = strValue;
            }
        }
    }
}
