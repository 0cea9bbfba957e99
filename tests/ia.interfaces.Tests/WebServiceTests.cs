/*
 * Each test runs against its own in-process JSON service on a free loopback port with the
 * credentials user and secret. The service is started in the constructor and closed in Dispose,
 * and xUnit builds a new class instance for every test. The tests call the library's
 * JsonWebService, TokenJsonWebService, PostJsonWebService, GetJsonWebService and a
 * WebServiceRequest subclass. They check typed replies, exceptions carrying the server's error
 * text, masked credentials in the log, and a single token re-request after a 401.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ia.interfaces.webservice;
using JsonService;
using Xunit;

// TokenInfo хранит токен в статическом поле: тесты идут по одному.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ia.interfaces.Tests
{
    public class WebServiceTests : IDisposable
    {
        private readonly string _address;
        private readonly JsonServiceListener _service;
        private readonly RecordingLogger _logger = new RecordingLogger();

        public WebServiceTests()
        {
            // Port 0 makes the system pick a free port. The probe is stopped right after reading
            // the port so that HttpListener can bind to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // HttpListener prefixes must end in "/", and the token and notes paths are appended
            // after that slash.
            _address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _service = new JsonServiceListener(_address, "user", "secret");
            _service.Start();
        }

        public void Dispose()
        {
            _service.Stop();
        }

        /// <summary>
        /// This is the delegate given to CountingTokenInfo; each call obtains a fresh, genuinely
        /// issued token from the service.
        /// </summary>
        private string AskToken()
        {
            var service = new TokenJsonWebService(_address + "token") { Logger = _logger };
            return service.SendRequest<TokenReply>(new { Login = "user", Password = "secret" }).Token;
        }

        [Fact]
        public void JsonWebService_PostsJsonAndReturnsTypedReply()
        {
            var service = new JsonWebService { Host = _address + "token", Logger = _logger };

            var reply = service.SendRequest<TokenReply>(new { Login = "user", Password = "secret" });

            Assert.False(string.IsNullOrEmpty(reply.Token));
        }

        [Fact]
        public void JsonWebService_ErrorReplyThrowsWithServerBody()
        {
            // The service answers /missing with 404 and {"Error":"Не найдено: POST /missing"}. The
            // assertion expects that server text in the exception message, and it also shows that
            // this call is sent as POST.
            var service = new JsonWebService { Host = _address + "missing" };

            var error = Assert.Throws<Exception>(() => service.SendRequest(new { }));

            Assert.Contains("Не найдено: POST /missing", error.Message);
        }

        [Fact]
        public void TokenJsonWebService_WrongCredentialsThrowAndPrivateDataStaysOutOfLog()
        {
            var service = new TokenJsonWebService(_address + "token") { Logger = _logger };

            // A valid token is obtained first so the test can check that it never appears in the
            // log either.
            var token = service.SendRequest<TokenReply>(new { Login = "user", Password = "secret" }).Token;
            var error = Assert.Throws<Exception>(() => service.SendRequest(new { Login = "user", Password = "wrong-password" }));

            Assert.StartsWith("Авторизация не прошла!", error.Message);
            // The log must hold this exact masked line for the input, and no line may contain the
            // wrong password or the issued token.
            Assert.Contains("Входные данные: [***** Private data *****]", _logger.Lines);
            Assert.DoesNotContain(_logger.Lines, line => line.Contains("wrong-password"));
            Assert.DoesNotContain(_logger.Lines, line => line.Contains(token));
        }

        [Fact]
        public void AuthorizedCalls_AskTokenOnceOnUnauthorizedAndRepeatTheCall()
        {
            // Token starts empty, so the first post gets 401, AskToken runs once and the post is
            // repeated. The second post and the get reuse that token, which keeps Requests at 1.
            var tokenInfo = new CountingTokenInfo(AskToken);

            var first = new PostJsonWebService(_address + "notes", tokenInfo) { Logger = _logger }.SendRequest<Note>(new Note { Text = "first" });
            new PostJsonWebService(_address + "notes", tokenInfo) { Logger = _logger }.SendRequest(new Note { Text = "second" });
            var notes = new GetJsonWebService(_address + "notes", tokenInfo) { Logger = _logger }.SendRequest<List<Note>>();

            Assert.Equal("first", first.Text);
            Assert.Equal(1, tokenInfo.Requests);
            Assert.Contains("Запрос неавторизован, попытка переспросить токен", _logger.Lines);
            // The service appends notes to one array and every test has a fresh service, so
            // exactly these two notes come back, in posting order.
            Assert.Equal(new[] { "first", "second" }, notes.Select(note => note.Text));
        }

        [Fact]
        public void AuthorizedCalls_ErrorsThrowAndRefusedNewTokenFailsAuthorization()
        {
            var tokenInfo = new CountingTokenInfo(() => "never-issued");

            // The service checks the path before the token, so /missing gives 404 without asking
            // for a token. The /notes call gets 401, asks once, retries with "never-issued" and
            // gets 401 again. The count of 1 shows the token is not asked for a second time.
            var missing = Assert.Throws<Exception>(() => new GetJsonWebService(_address + "missing", tokenInfo).SendRequest<List<Note>>());
            var refused = Assert.Throws<Exception>(() => new GetJsonWebService(_address + "notes", tokenInfo).SendRequest<List<Note>>());

            Assert.Contains("Не найдено: GET /missing", missing.Message);
            Assert.StartsWith("Авторизация не прошла!", refused.Message);
            Assert.Equal(1, tokenInfo.Requests);
        }

        [Fact]
        public void WebServiceRequest_SubclassSendsRawDataAndHandlesReply()
        {
            var accepted = new CredentialsRequest(_address + "token", HttpMethodEnum.Post);
            var refused = new CredentialsRequest(_address + "token", HttpMethodEnum.Post);
            var listed = new CredentialsRequest(_address + "notes", HttpMethodEnum.Get);

            accepted.SendRequest("{\"Login\":\"user\",\"Password\":\"secret\"}");
            refused.SendRequest("{\"Login\":\"user\",\"Password\":\"wrong\"}");
            // This GET carries no issued token, so the notes endpoint refuses it with 401.
            listed.SendRequest(string.Empty);

            Assert.Equal(HttpStatusCode.OK, accepted.Status);
            Assert.Contains("\"Token\"", accepted.Body);
            // Both 401 replies arrive through HandleWebException and are recorded rather than
            // thrown, so the test checks status codes instead of catching exceptions.
            Assert.Equal(HttpStatusCode.Unauthorized, refused.Status);
            Assert.Equal(HttpStatusCode.Unauthorized, listed.Status);
        }
    }
}
