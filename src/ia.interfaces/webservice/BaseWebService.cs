/*
 * Base HTTP client that creates a new request on each SendRequest call, applies headers, writes
 * the body as UTF-8 and stores the response body in DataResponse. A WebException first has its
 * error body read into DataResponse and then goes to the subclass's HandleWebException; other
 * exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using ia.interfaces.logger;

namespace ia.interfaces.webservice
{
    /// <summary>
    /// Базовый класс для запросов к веб-сервису
    /// </summary>
    public abstract class BaseWebService
    {
        public ILogger Logger;
        public string Host { get; set; }
        protected WebRequest WebRequest { get; set; }
        public string ContentType { get; set; }
        public string CashControl { get; set; }
        public string Authorization { get; set; }
        public string Accept { get; set; }
        public string Method { get; set; }
        public string DataResponse { get; private set; }
        /// <summary>
        /// When true, the response body is masked in the log, but DataResponse still holds it.
        /// </summary>
        protected bool PrivateDataResponse { get; set; }

        /// <summary>
        /// Headers added through AddParamToHead. The dictionary is never cleared, so they are
        /// applied to every later request, and adding the same name twice throws ArgumentException.
        /// </summary>
        private readonly Dictionary<string, string> _headerParam = new Dictionary<string, string>();

        protected BaseWebService()
        {
        }

        protected BaseWebService(string host) : this()
        {
            Host = host;
        }

        protected void AddParamToHead(string param, string value)
        {
            _headerParam.Add(param, value);
        }

        protected virtual void LoadHeaderParams()
        {
            WebRequest.Method = Method;
            WebRequest.ContentType = ContentType;

            // Cache-Control and Authorization are added only when non-empty, so an empty token
            // sends no Authorization header.
            if (!string.IsNullOrEmpty(CashControl)) WebRequest.Headers.Add("Cache-Control", CashControl);
            if (!string.IsNullOrEmpty(Authorization)) WebRequest.Headers.Add("Authorization", Authorization);

            ((HttpWebRequest) WebRequest).Accept = Accept;

            foreach (var key in _headerParam.Keys)
            {
                WebRequest.Headers.Add(key, _headerParam[key]);
            }
        }

        protected void LoadRequestDataToStream(string data)
        {
            if (string.IsNullOrEmpty(data)) return;

            // UTF8Encoding(false) writes no byte-order mark. Disposing the writer closes the
            // request stream, which must happen before GetResponse.
            var reqStream = WebRequest.GetRequestStream();
            Encoding encoding = new UTF8Encoding(false);

            using (var writer = new StreamWriter(reqStream, encoding))
            {
                writer.Write(data);
            }
        }

        protected virtual void HandleResponse(HttpWebResponse response)
        {
            try
            {
                // If reading the body throws, DataResponse keeps the empty value set in
                // SendRequest and the error is only logged.
                DataResponse = WebServiceResponse.RetrieveResponseBody(response);
                Logger?.Info($"Ответ: StatusCode={response.StatusCode} [{(PrivateDataResponse ? "***** Private data *****" : DataResponse)}]");
            }
            catch (Exception ex)
            {
                Logger?.Error("Не удалось преобразовать ответ запроса (" + ex.Message + ")");
            }
        }

        protected virtual void LogginDataRequest(string data)
        {
            Logger?.Info("Входные данные: [" + data + "]");
        }

        protected abstract void HandleWebException(WebException webException);

        public virtual void SendRequest(string data)
        {
            try
            {
                Logger?.Info($"Host: [{Host}]");
                LogginDataRequest(data);
                // Reset first so a failed request never leaves the previous response in
                // DataResponse.
                DataResponse = string.Empty;
                WebRequest = System.Net.WebRequest.Create(Host);
                // Headers are loaded before the body is written, because the request no longer
                // accepts header changes once its stream is obtained.
                LoadHeaderParams();
                LoadRequestDataToStream(data);

                var response = (HttpWebResponse) WebRequest.GetResponse();

                HandleResponse(response);

                response.Close();
            }
            catch (WebException webException)
            {
                // Response is null when no HTTP reply arrived, and RetrieveResponseBody then
                // returns an empty string.
                DataResponse = WebServiceResponse.RetrieveResponseBody((HttpWebResponse)webException.Response);
                Logger?.Error($"Error: {webException.Message} ({DataResponse})");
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
