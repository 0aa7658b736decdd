/*
 * Response carrying one read-only message, set only through the constructor.
 */
namespace ObdaLin.Responses
{
    public class ErrorMessageResponse : Response
    {
        public string Message { get; }

        public ErrorMessageResponse(string message)
        {
            Message = message;
        }
    }
}
