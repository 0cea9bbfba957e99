/*
 * The program takes a service address, a login, a password and one or more notes from the command
 * line, posts each note to the service's notes endpoint and then reads the note list back and
 * prints each text. One ConsoleLogger is given to every web-service object. One ServiceTokenInfo
 * object is handed to every post and get call; when asked, it fetches a token by posting the login
 * and password to the token endpoint. Any exception ends the run with only its message printed and
 * exit code 1, and success returns 0.
 */
using System;
using System.Collections.Generic;
using ia.interfaces.logger;
using ia.interfaces.webservice;

namespace example
{
    // Пример вызывающей программы: пишет заметки в сервис и читает их обратно.
    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Init has nothing to prepare, and every method below ignores owner; INFO and WARN carry
        /// an extra space so their messages start in the same column as those after DEBUG, ERROR
        /// and FATAL.
        /// </summary>
        public void Init() { }
        public void Debug(object message, object owner = null) { Console.WriteLine("DEBUG " + message); }
        public void Info(object message, object owner = null) { Console.WriteLine("INFO  " + message); }
        public void Error(object message, object owner = null) { Console.WriteLine("ERROR " + message); }
        public void Warn(object message, object owner = null) { Console.WriteLine("WARN  " + message); }
        public void Fatal(object message, object owner = null) { Console.WriteLine("FATAL " + message); }
    }

    public class ServiceTokenInfo : TokenInfo
    {
        private readonly string _host;
        private readonly string _login;
        private readonly string _password;
        private readonly ILogger _logger;

        public ServiceTokenInfo(string host, string login, string password, ILogger logger)
        {
            _host = host;
            _login = login;
            _password = password;
            _logger = logger;
        }

        public override string SendRequest()
        {
            // A new TokenJsonWebService is built on each call, and an anonymous object carries the
            // credentials as Login and Password. The reply's Token is stored in the inherited
            // Token property before it is returned.
            var service = new TokenJsonWebService(_host) { Logger = _logger };
            Token = service.SendRequest<TokenReply>(new { Login = _login, Password = _password }).Token;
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

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Besides the address, login and password, at least one note is required, so fewer
            // than four arguments prints usage and exits with 1.
            if (args.Length < 4)
            {
                Console.WriteLine("Запуск: example <адрес сервиса> <логин> <пароль> <заметка> [<заметка> ...]");
                return 1;
            }

            var address = args[0].TrimEnd('/') + "/";
            var logger = new ConsoleLogger();
            var tokenInfo = new ServiceTokenInfo(address + "token", args[1], args[2], logger);

            try
            {
                // Arguments from index 3 on are notes, each sent in its own request in
                // command-line order; "url u p a b" posts "a" and then "b".
                for (var i = 3; i < args.Length; i++)
                {
                    new PostJsonWebService(address + "notes", tokenInfo) { Logger = logger }.SendRequest(new Note { Text = args[i] });
                }

                var notes = new GetJsonWebService(address + "notes", tokenInfo) { Logger = logger }.SendRequest<List<Note>>();

                foreach (var note in notes)
                {
                    Console.WriteLine(note.Text);
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
