using System.Net;

namespace ia.interfaces.webservice
{
    /// <summary>
    /// Defaults to a JSON POST with no-cache; subclasses change Method.
    /// </summary>
    public class JsonWebService : BaseWebService
    {
        /// <summary>
        /// Override to compute the URL per call; SendRequest(object) writes the result into Host
        /// before sending.
        /// </summary>
        protected virtual string GetHost()
        {
            return Host;
        }

        /// <summary>
        /// Last serialized body, kept so a subclass can resend it after refreshing authorization.
        /// </summary>
        protected string DataRequest = string.Empty;

        public JsonWebService()
        {
            ContentType = "application/json";
            Method = HttpMethodEnum.Post;
            CashControl = "no-cache";
        }

        /// <summary>
        /// Сериализация объекта в данные для отправки
        /// </summary>
        /// <param name="obj">Данные для отправки</param>
        /// <returns>Строка для отправки в формате json</returns>
        public string ObjectToJson(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Выполнение запроса к сервису
        /// </summary>
        /// <param name="request">Запроса к сервису</param>
        public void SendRequest(object request)
        {
            Host = GetHost();
            // A null request becomes an empty string, so no body is written.
            DataRequest = request != null ? ObjectToJson(request) : string.Empty;
            base.SendRequest(DataRequest);
        }

        /// <summary>
        /// Выполнение запроса к сервису с вложенным объектом в ответе
        /// </summary>
        /// <param name="request">Запроса к сервису</param>
        public T SendRequest<T>(object request) where T : class
        {
            this.SendRequest(request);

            // An empty body, including after a failed read, gives null instead of deserializing.
            if (string.IsNullOrEmpty(DataResponse)) return null;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(DataResponse);
        }

        /// <summary>
        /// Выполнение запроса к сервису с вложенным объектом в ответе
        /// </summary>
        public T SendRequest<T>() where T : class
        {
            return this.SendRequest<T>(null);
        }

        protected override void HandleWebException(WebException webException)
        {
            // Any HTTP error becomes a plain Exception carrying the error body read earlier.
            throw new System.Exception(webException.Message + " (" + DataResponse + ")");
        }
    }
}
