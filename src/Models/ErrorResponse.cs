/*
 * Plain data holder for an error reply, with error code, operation id, message and category, all
 * as strings.
 */
namespace TelteRex.Models
{
    public class ErrorResponse
    {
        public string ErrorCode { get; set; }
        public string OperationId { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorCategory { get; set; }
    }
}
