/*
 * Error page model that shows the request id only when one is set.
 */
namespace ObdaLin.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
