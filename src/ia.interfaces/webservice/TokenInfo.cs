/*
 * Base for token providers: SendRequest fetches a token, and Token reads a static field shared by
 * every instance and subclass.
 */
namespace ia.interfaces.webservice
{
    public abstract class TokenInfo
    {
        private static string _token = string.Empty;

        /// <summary>
        /// Запрос авторизации (токена)
        /// </summary>
        public abstract string SendRequest();

        public string Token
        {
            get { return _token; }
            protected set { _token = value; }
        }
    }
}
