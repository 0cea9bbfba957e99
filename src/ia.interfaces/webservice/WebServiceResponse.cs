/*
 * Reads a whole HTTP response body as a string; a null response or stream gives an empty string.
 */
using System.IO;
using System.Net;

namespace ia.interfaces.webservice
{
    public class WebServiceResponse
    {
        public static string RetrieveResponseBody(HttpWebResponse response)
        {
            var responseData = string.Empty;
            var dataStream = response?.GetResponseStream();

            if (dataStream != null)
            {
                // StreamReader decodes as UTF-8 unless a byte-order mark says otherwise.
                var reader = new StreamReader(dataStream);
                responseData = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
            }

            return responseData;
        }
    }
}
