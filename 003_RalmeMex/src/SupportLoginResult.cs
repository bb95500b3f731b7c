namespace RalmeMex
{
    /// <summary>
    /// Answer of the support service's LoginRalmeMex: 0 is success, any other code a refusal
    /// (6000000 + N: the seat limit N is reached).
    /// </summary>
    public class SupportLoginResult
    {
        public int ResultCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
