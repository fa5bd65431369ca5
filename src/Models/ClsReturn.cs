/*
 * Loads one return's settings from the Returns table: its instance and taxonomy namespaces, schema
 * href, version and whether the large validator is used.
 */
using System.Linq;

namespace WebiDEAL.Models
{
    /// <summary>
    /// A return (form) of the Returns table: its taxonomy, schema and validator choice.
    /// </summary>
    public class ClsReturn
    {
        public int PropPubIntId { get; set; }
        public string PropPubStrName { get; set; }
        public bool PropPubBoolIsLargeValidator { get; set; }
        public string PropPubStrInstanceNameSpace { get; set; }
        public string PropPubStrHref { get; set; }
        public string PropPubStrTaxonomyNameSpace { get; set; }
        public string PropPubStrVersion { get; set; }

        public ClsReturn FunPubSelect(int Id)
        {
            // Returns null for an unknown Id. The instance validator compares generated instances
            // with InstanceNameSpace, Href and TaxonomyNameSpace.
            return ClsDataAccess.FunPubSelect("SELECT Id, Name, IsLargeValidator, InstanceNameSpace, Href, TaxonomyNameSpace, Version FROM Returns WHERE Id = @p0",
                dr => new ClsReturn()
                {
                    PropPubIntId = dr.GetInt32(0),
                    PropPubStrName = dr.GetString(1),
                    PropPubBoolIsLargeValidator = dr.GetBoolean(2),
                    PropPubStrInstanceNameSpace = dr[3] as string,
                    PropPubStrHref = dr[4] as string,
                    PropPubStrTaxonomyNameSpace = dr[5] as string,
                    PropPubStrVersion = dr[6] as string,
                }, Id).FirstOrDefault();
        }
    }
}
