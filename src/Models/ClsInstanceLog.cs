/*
 * Maps InstanceLog rows, the submission records, to objects and updates their status, reporting
 * date and file-name columns. Most updates find the row by FormId and DTC together, so that pair
 * identifies a submission. The reporting date and the metadata parameters go by Id instead, so the
 * object must first be loaded, as Select does.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebiDEAL.Models
{
    /// <summary>
    /// One submission, a row of InstanceLog. Status 0 is pending. File columns hold bare names.
    /// </summary>
    public class ClsInstanceLog
    {
        public int Id { get; set; }
        public int FormId { get; set; }
        public DateTime DTC { get; set; }
        public int Status { get; set; }
        public DateTime ReportingDate { get; set; }
        public string InstanceDocPath { get; set; }
        public string EncryptedDocPath { get; set; }
        public string ErrorDocPath { get; set; }
        public string RenderedExcelDocPath { get; set; }
        /// <summary>
        /// Not a column of InstanceLog; FunPubAddMetadataParams writes it to
        /// InstanceMetadataParams.
        /// </summary>
        public ClsParameters[] PropPubMacroParams { get; set; }

        public IEnumerable<ClsInstanceLog> SelectAllInstanceStatus()
        {
            return ClsDataAccess.FunPubSelect("SELECT * FROM InstanceLog ORDER BY Id", FunPriRead);
        }

        public ClsInstanceLog Select(int FormId, DateTime DTC, string UserId)
        {
            // Returns null when no row matches all three values.
            return ClsDataAccess.FunPubSelect("SELECT * FROM InstanceLog WHERE FormId = @p0 AND DTC = @p1 AND UserId = @p2",
                                              FunPriRead, FormId, DTC, UserId).FirstOrDefault();
        }

        public void FunPubUpdateReportingDate()
        {
            ClsDataAccess.FunPubExecute("UPDATE InstanceLog SET ReportingDate = @p0 WHERE Id = @p1", ReportingDate, Id);
        }

        public void FunPubAddMetadataParams()
        {
            // Must be set before the call, since a foreach over null throws. Each pair is a
            // separate INSERT on its own connection, filed under this row's Id.
            foreach (ClsParameters objParam in PropPubMacroParams)
            {
                ClsDataAccess.FunPubExecute("INSERT INTO InstanceMetadataParams (InstanceLogId, ParamKey, ParamValue) VALUES (@p0, @p1, @p2)",
                                            Id, objParam.PropPubStrKey, objParam.PropPubStrValue);
            }
        }

        public void FunPubUpdateStatus(int Status, int FormId, DateTime DTC)
        {
            // Every row with this FormId and DTC is updated.
            ClsDataAccess.FunPubExecute("UPDATE InstanceLog SET Status = @p0 WHERE FormId = @p1 AND DTC = @p2", Status, FormId, DTC);
        }

        public void FunPubUpdateInstanceFile(string FileName, int FormId, DateTime DTC, int Status)
        {
            FunPriUpdateFile("InstanceDocPath", FileName, FormId, DTC, Status);
        }

        public void FunPubUpdateErrorFile(string FileName, int FormId, DateTime DTC, int Status)
        {
            FunPriUpdateFile("ErrorDocPath", FileName, FormId, DTC, Status);
        }

        public void FunPubUpdateErrorFile(string FileName, string ErrorDesc, int FormId, DateTime DTC, int Status)
        {
            // Unlike the other overload, it also records the error text.
            ClsDataAccess.FunPubExecute("UPDATE InstanceLog SET ErrorDocPath = @p0, ErrorDesc = @p1, Status = @p2 WHERE FormId = @p3 AND DTC = @p4",
                                        FileName, ErrorDesc, Status, FormId, DTC);
        }

        public void FunPubUpdateRenderedExcel(string FileName, int FormId, DateTime DTC, int Status)
        {
            FunPriUpdateFile("RenderedExcelDocPath", FileName, FormId, DTC, Status);
        }

        private static void FunPriUpdateFile(string strColumn, string FileName, int FormId, DateTime DTC, int Status)
        {
            // The column name is spliced into the SQL, so only the three fixed names from the
            // wrappers above reach it; the values stay bound.
            ClsDataAccess.FunPubExecute("UPDATE InstanceLog SET " + strColumn + " = @p0, Status = @p1 WHERE FormId = @p2 AND DTC = @p3",
                                        FileName, Status, FormId, DTC);
        }

        private static ClsInstanceLog FunPriRead(SqliteDataReader dr)
        {
            return new ClsInstanceLog()
            {
                Id = Convert.ToInt32(dr["Id"]),
                FormId = Convert.ToInt32(dr["FormId"]),
                DTC = dr.GetDateTime(dr.GetOrdinal("DTC")),
                Status = Convert.ToInt32(dr["Status"]),
                ReportingDate = dr.IsDBNull(dr.GetOrdinal("ReportingDate")) ? new DateTime() : dr.GetDateTime(dr.GetOrdinal("ReportingDate")),
                InstanceDocPath = dr["InstanceDocPath"] as string ?? "",
                EncryptedDocPath = dr["EncryptedDocPath"] as string ?? "",
                ErrorDocPath = dr["ErrorDocPath"] as string ?? "",
                RenderedExcelDocPath = dr["RenderedExcelDocPath"] as string ?? "",
            };
        }
    }
}
