/*
 * JSON web service that sends the TokenInfo token as the Authorization header and, after a 401
 * response, fetches a new token and resends the same request once.
 */
using System;
using System.Net;
using ia.interfaces.logger;

namespace ia.interfaces.webservice
{
    public abstract class AuthJsonWebService : JsonWebService
    {
        private bool _needToken;
        private readonly TokenInfo _tokenInfo;

        protected AuthJsonWebService(string host, TokenInfo tokenInfo)
        {
            Host = host;
            _tokenInfo = tokenInfo;
            Authorization = _tokenInfo.Token;
            _needToken = true;
        }

        protected override void HandleWebException(WebException webException)
        {
            var response = (HttpWebResponse)webException.Response;

            if (response?.StatusCode == HttpStatusCode.Unauthorized)
            {
                // _needToken is set to false before the retry and is never reset, so any later 401
                // on this instance throws instead of retrying.
                if (_needToken)
                {
                    Logger?.Info("Запрос неавторизован, попытка переспросить токен");
                    _needToken = false;
                    // The new token replaces Authorization before the resend. The cast below picks
                    // the string overload, so the already serialized DataRequest is sent as is.
                    Authorization = _tokenInfo.SendRequest();
                    ((BaseWebService)this).SendRequest(DataRequest);
                }
                else
                {
                    throw new Exception("Авторизация не прошла! У вас нет права пользоваться сервисом.");
                }
            }
            else
            {
                base.HandleWebException(webException);
            }
        }
    }
}
