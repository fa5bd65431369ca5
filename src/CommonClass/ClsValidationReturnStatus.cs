namespace CommonClass
{
    /// <summary>
    /// What an instance validation found, and the name of the error file it wrote.
    /// </summary>
    public class ClsValidationReturnStatus
    {
        public bool IsHasError { get; set; }
        public string StrErrorFileName { get; set; }
    }
}
