/*
 * Request wrapper that creates one WebRequest in its constructor and writes each property straight
 * onto it, so all settings must be made before SendRequest runs. SendRequest writes the body,
 * fetches the response and hands it to the subclass's HandleResponse. A WebException is logged and
 * passed to HandleWebException; anything else is logged and rethrown.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using ia.interfaces.logger;

namespace ia.interfaces.webservice
{
    public abstract class WebServiceRequest
    {
        protected WebServiceRequest(string host)
        {
            Host = host;
            // Create throws for a malformed host. The Accept setter also needs an http or https
            // host, because it casts the request to HttpWebRequest.
            WebRequest = System.Net.WebRequest.Create(host);
        }

        protected WebRequest WebRequest;
        protected ILogger Logger;
        protected readonly string Host;

        /// <summary>
        /// These backing fields hold what was last written to WebRequest, so the getters can return
        /// it.
        /// </summary>
        private string _method;
        private string _contentType;
        private string _cashControl;
        private string _authorization;
        private string _accept;

        protected abstract void HandleResponse(HttpWebResponse response);
        protected abstract void HandleWebException(WebException webException);

        /// <summary>
        /// Метод запроса
        /// </summary>
        protected string Method
        {
            get { return _method; }
            set
            {
                _method = value;
                WebRequest.Method = _method;
            }
        }

        /// <summary>
        /// Тип контента
        /// </summary>
        protected string ContentType
        {
            get { return _contentType; }
            set
            {
                _contentType = value;
                WebRequest.ContentType = _contentType;
            }
        }

        /// <summary>
        /// Способ проверки
        /// </summary>
        protected string CashControl
        {
            get { return _cashControl; }
            set
            {
                _cashControl = value;

                // An empty value removes the header rather than adding an empty one.
                if (!string.IsNullOrEmpty(_cashControl)) WebRequest.Headers.Add("Cache-Control", _cashControl);
                else WebRequest.Headers.Remove("Cache-Control");
            }
        }

        /// <summary>
        /// Авторизация
        /// </summary>
        protected string Authorization
        {
            get { return _authorization; }
            set
            {
                _authorization = value;

                // Same rule as for Cache-Control: a null or empty token removes the Authorization
                // header.
                if (!string.IsNullOrEmpty(_authorization)) WebRequest.Headers.Add("Authorization", _authorization);
                else WebRequest.Headers.Remove("Authorization");
            }
        }

        /// <summary>
        /// Аттрибут Accept
        /// </summary>
        protected string Accept
        {
            get { return _accept; }
            set
            {
                _accept = value;
                ((HttpWebRequest)WebRequest).Accept = _accept;
            }
        }

        /// <summary>
        /// Добавить параметр в заголовок запроса
        /// </summary>
        protected void AddParamToHead(string param, string value)
        {
            WebRequest.Headers.Add(param, value);
        }

        /// <summary>
        /// Добавить параметр в заголовок запроса
        /// </summary>
        protected void AddParamToHead(string param)
        {
            // This overload takes a single "Name: value" string and splits it into the header name
            // and value.
            WebRequest.Headers.Add(param);
        }

        /// <summary>
        /// Загрузка данных запроса в поток
        /// </summary>
        protected void LoadRequestDataToStream(string data)
        {
            if (string.IsNullOrEmpty(data)) return;

            // Disposing the UTF-8 writer, which writes no byte-order mark, closes the request
            // stream; that must happen before GetResponse.
            var reqStream = WebRequest.GetRequestStream();
            Encoding encoding = new UTF8Encoding(false);

            using (var writer = new StreamWriter(reqStream, encoding))
            {
                writer.Write(data);
            }
        }

        /// <summary>
        /// Выполнить запрос к сервису
        /// </summary>
        public virtual void SendRequest(string data)
        {
            try
            {
                LoadRequestDataToStream(data);

                // The response is closed only after HandleResponse, so the handler can still read
                // its stream.
                var response = (HttpWebResponse)WebRequest.GetResponse();

                HandleResponse(response);

                response.Close();
            }
            catch (WebException webException)
            {
                // The error response body is not read here, so HandleWebException must read
                // webException.Response itself if it needs the body.
                Logger?.Error(webException.Message);
                HandleWebException(webException);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex.Message);
                throw;
            }
        }
    }
}
