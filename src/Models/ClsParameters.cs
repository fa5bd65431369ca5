namespace WebiDEAL.Models
{
    /// <summary>
    /// One metadata parameter of a submission, kept in InstanceMetadataParams.
    /// </summary>
    public class ClsParameters
    {
        public string PropPubStrKey { get; set; }
        public string PropPubStrValue { get; set; }
    }
}
