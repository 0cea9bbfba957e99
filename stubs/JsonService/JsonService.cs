// Заглушка (stand-in) веб-сервиса JSON, к которому обращается ia.interfaces: настоящий сервис здесь недоступен.
// POST /token выдаёт токен по логину и паролю, /notes хранит (POST) и отдаёт (GET) заметки по выданному токену.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace JsonService
{
    public class JsonServiceListener
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _login;
        private readonly string _password;
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly JsonArray _notes = new JsonArray();

        public JsonServiceListener(string prefix, string login, string password)
        {
            _listener.Prefixes.Add(prefix);
            _login = login;
            _password = password;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context.Request, context.Response);
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var path = request.Url.AbsolutePath;
            var status = 200;
            JsonNode reply;

            if (path == "/token" && request.HttpMethod == "POST")
            {
                if (IsValid(body))
                {
                    var token = Guid.NewGuid().ToString("N");
                    _tokens.Add(token);
                    reply = new JsonObject { ["Token"] = token };
                }
                else
                {
                    status = 401;
                    reply = Error("Неверный логин или пароль");
                }
            }
            else if (path == "/notes")
            {
                if (!_tokens.Contains(request.Headers["Authorization"] ?? string.Empty))
                {
                    status = 401;
                    reply = Error("Нужен выданный сервисом токен");
                }
                else if (request.HttpMethod == "GET")
                {
                    reply = _notes;
                }
                else if (request.HttpMethod == "POST" && Parse(body) is JsonObject note)
                {
                    _notes.Add(note.DeepClone());
                    reply = note;
                }
                else
                {
                    status = 400;
                    reply = Error("Ожидается GET или POST с объектом JSON");
                }
            }
            else
            {
                status = 404;
                reply = Error("Не найдено: " + request.HttpMethod + " " + path);
            }

            var data = Encoding.UTF8.GetBytes(reply.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        private bool IsValid(string body)
        {
            try
            {
                var credentials = JsonNode.Parse(body);
                return (string)credentials["Login"] == _login && (string)credentials["Password"] == _password;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static JsonNode Parse(string body)
        {
            try
            {
                return JsonNode.Parse(body);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static JsonObject Error(string message)
        {
            return new JsonObject { ["Error"] = message };
        }

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Запуск: JsonService <префикс, например http://127.0.0.1:5080/> <логин> <пароль>");
                return 1;
            }

            var listener = new JsonServiceListener(args[0], args[1], args[2]);
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            listener.Start();
            Console.WriteLine("Служба слушает " + args[0] + " (Ctrl+C — остановить)");
            stopped.WaitOne();
            listener.Stop();
            return 0;
        }
    }
}
