/*
 * Defines the reply type for integration messages: a Status string, which Success() fills with
 * "Success".
 */
namespace Connecter.Components.Integration
{
    using Connecter.Integration;

    public class GenericResponse : IMessageResponse
    {
        /// <summary>
        /// Creates a response with Status set to "Success", the same result as passing that text to
        /// the string constructor.
        /// </summary>
        public static GenericResponse Success()
        {
            return new GenericResponse()
            {
                Status = "Success"
            };
        }

        public string Status { get; set; }

        public GenericResponse() { }

        public GenericResponse(string status)
        {
            Status = status;
        }
    }
}
