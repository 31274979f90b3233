namespace QuadaRo.Update.Error
{
    /// <summary>
    /// Error details a download job reports.
    /// </summary>
    public class ErrorObject
    {
        public int ErrorCode { get; set; }
    }
}
