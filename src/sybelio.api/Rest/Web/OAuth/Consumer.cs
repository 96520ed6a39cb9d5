/*
 * Holds an OAuth consumer key and secret, set once in the constructor and read-only from outside.
 */
namespace sybelio.api.Rest.Web.OAuth
{
    public class Consumer
    {
        public Consumer(string consumerKey, string consumerSecret)
        {
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
        }

        public string ConsumerKey { get; private set; }
        public string ConsumerSecret { get; private set; }
    }
}
