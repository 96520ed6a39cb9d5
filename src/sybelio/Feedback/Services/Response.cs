/*
 * Reply from a feedback API: an error code and message; Success sets error to -1.
 */
namespace sybelio.Feedback.Services
{
    internal class Response
    {
        public int error { get; set; }
        public string message { get; set; }

        public static Response Success()
        {
            return new Response() { error = -1 };
        }
    }
}
