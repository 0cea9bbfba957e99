/*
 * HTTP verb strings that the services assign to Method; each property returns a fixed uppercase
 * verb.
 */
namespace ia.interfaces.webservice
{
    public static class HttpMethodEnum
    {
        public static string Get
        {
            get { return "GET"; }
        }

        public static string Post
        {
            get { return "POST"; }
        }

        public static string Put
        {
            get { return "PUT"; }
        }

        public static string Delete
        {
            get { return "DELETE"; }
        }
    }
}
