/*
 * Reads the reporting bank's code, type, name and CRR from the BankDetail table.
 */
using System.Linq;

namespace WebiDEAL.Models
{
    /// <summary>
    /// The reporting bank, the one row of BankDetail.
    /// </summary>
    public class ClsBankDetailModel
    {
        public string PropPubStrBankCode { get; set; }
        public string PropPubStrBankType { get; set; }
        public string PropPubStrBankName { get; set; }
        public string PropPubStrCRR { get; set; }

        public ClsBankDetailModel FunPubSelectBankDetail()
        {
            // Only the first row is used, and an empty table gives null. A column that is NULL or
            // not text becomes null.
            return ClsDataAccess.FunPubSelect("SELECT BankCode, BankType, BankName, CRR FROM BankDetail",
                dr => new ClsBankDetailModel()
                {
                    PropPubStrBankCode = dr[0] as string,
                    PropPubStrBankType = dr[1] as string,
                    PropPubStrBankName = dr[2] as string,
                    PropPubStrCRR = dr[3] as string,
                }).FirstOrDefault();
        }
    }
}
