/*
 * Reads, per return, the mandatory and metadata field codes kept in the MetadataWS table.
 */
using System.Collections.Generic;

namespace WebiDEAL.Models
{
    /// <summary>
    /// The metadata codes of a return, each list separated by '|'.
    /// </summary>
    public class ClsMetadataWS
    {
        public int PropPubIntReturnId { get; set; }
        public string PropPubStrMandatoryFields { get; set; }
        public string PropPubStrMetadataFields { get; set; }

        public IEnumerable<ClsMetadataWS> FunPubSelectAll()
        {
            // Reads every row at once. A code list such as "BankCode|ReportingDate" is returned
            // unsplit, and a NULL list becomes null.
            return ClsDataAccess.FunPubSelect("SELECT ReturnId, MandatoryFields, MetadataFields FROM MetadataWS",
                dr => new ClsMetadataWS()
                {
                    PropPubIntReturnId = dr.GetInt32(0),
                    PropPubStrMandatoryFields = dr[1] as string,
                    PropPubStrMetadataFields = dr[2] as string,
                });
        }
    }
}
