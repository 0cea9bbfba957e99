/*
 * These are the caller-side pieces the tests plug into the library. RecordingLogger keeps each
 * logged message's text in Lines so tests can search the log. CountingTokenInfo gets its token
 * from a supplied delegate and counts how often it is asked. CredentialsRequest subclasses
 * WebServiceRequest directly and records the status and raw body of whatever reply arrives.
 * TokenReply and Note give the JSON shapes of the token and notes replies.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ia.interfaces.logger;
using ia.interfaces.webservice;

namespace ia.interfaces.Tests
{
    // Части вызывающей программы: журнал, источник токена и свой запрос к сервису.
    public class RecordingLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();

        public void Init() { }
        /// <summary>
        /// Only the message text is kept, in call order; owner and the level are both dropped.
        /// </summary>
        public void Debug(object message, object owner = null) { Lines.Add(message.ToString()); }
        public void Info(object message, object owner = null) { Lines.Add(message.ToString()); }
        public void Error(object message, object owner = null) { Lines.Add(message.ToString()); }
        public void Warn(object message, object owner = null) { Lines.Add(message.ToString()); }
        public void Fatal(object message, object owner = null) { Lines.Add(message.ToString()); }
    }

    public class CountingTokenInfo : TokenInfo
    {
        private readonly Func<string> _askToken;
        public int Requests;

        public CountingTokenInfo(Func<string> askToken)
        {
            _askToken = askToken;
            // Token starts empty, so the first authorized call goes out without an issued token.
            // The tests expect that call to be refused and the token to be asked for once.
            Token = string.Empty;
        }

        public override string SendRequest()
        {
            // The count rises before the delegate runs, so a delegate that throws is still
            // counted.
            Requests++;
            Token = _askToken();
            return Token;
        }
    }

    public class TokenReply
    {
        public string Token { get; set; }
    }

    public class Note
    {
        public string Text { get; set; }
    }

    public class CredentialsRequest : WebServiceRequest
    {
        public HttpStatusCode Status;
        public string Body;

        public CredentialsRequest(string host, string method) : base(host)
        {
            Method = method;
            ContentType = "application/json";
            Accept = "application/json";
        }

        protected override void HandleResponse(HttpWebResponse response)
        {
            // RetrieveResponseBody gives the body as a string, which tests search for text such as
            // "\"Token\"".
            Status = response.StatusCode;
            Body = WebServiceResponse.RetrieveResponseBody(response);
        }

        protected override void HandleWebException(WebException webException)
        {
            // HttpWebRequest raises WebException for error statuses such as 401. Passing its
            // response to HandleResponse records those the same way as a 200 instead of letting
            // them propagate.
            HandleResponse((HttpWebResponse)webException.Response);
        }
    }
}
