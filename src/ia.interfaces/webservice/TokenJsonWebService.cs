/*
 * JSON service for the token request itself. It masks both the logged input and the logged
 * response, and it turns a 401 into an exception instead of retrying.
 */
using System;
using System.Net;

namespace ia.interfaces.webservice
{
    public class TokenJsonWebService : JsonWebService
    {
        public TokenJsonWebService(string host)
        {
            Host = host;
            Method = HttpMethodEnum.Post;
            PrivateDataResponse = true;
        }

        protected override void LogginDataRequest(string data)
        {
            Logger?.Info("Входные данные: [***** Private data *****]");
        }

        protected override void HandleWebException(WebException webException)
        {
            var response = (HttpWebResponse)webException.Response;

            // Other errors, including those with a null Response, fall through to JsonWebService,
            // which throws with the message and DataResponse.
            if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new Exception("Авторизация не прошла! У вас нет права пользоваться сервисом. (" + webException.Message + ")");
            }

            base.HandleWebException(webException);
        }
    }
}
