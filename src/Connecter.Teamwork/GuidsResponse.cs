/*
 * Holds an array of guid strings as a plain settable property.
 */
namespace Connecter.Teamwork
{
    class GuidsResponse
    {
        public string[] Guids { get; set; }
    }
}
