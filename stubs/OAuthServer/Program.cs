// Stand-in for the OAuth2 sign-in service that OAuth2Lib.Manager logs in to: a small HttpListener
// server on 127.0.0.1, for trying and testing the login here. It makes the checks that Manager's
// requests must pass (client, CSRF cookie, user, session, single-use code, secret) and issues random
// codes (mixed case, given before state in the redirect) and tokens. Its client, users and token
// lifetime come from App.config or Key=value arguments.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace OAuthServer
{
    internal static class Program
    {
        private class Session
        {
            public string User;
            public string ClientId;
            public string State;
        }

        private static NameValueCollection s_settings;
        private static readonly Dictionary<string, Session> s_sessions = new Dictionary<string, Session>();
        private static readonly Dictionary<string, Session> s_codes = new Dictionary<string, Session>();

        private const string LoginPath = "/tameike/accounts/login/";

        private static void Main(string[] args)
        {
            s_settings = new NameValueCollection(ConfigurationManager.AppSettings);
            foreach (var arg in args.Where(a => a.Contains("=")))
            {
                var i = arg.IndexOf('=');
                s_settings[arg.Substring(0, i)] = arg.Substring(i + 1);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{s_settings["Port"]}/");
            listener.Start();
            Console.WriteLine($"OAuth2 stand-in listening on 127.0.0.1:{s_settings["Port"]}");
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    Handle(ctx.Request, ctx.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    ctx.Response.StatusCode = 500;
                }
                Console.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.RawUrl} -> {ctx.Response.StatusCode}");
                ctx.Response.Close();
            }
        }

        private static void Handle(HttpListenerRequest req, HttpListenerResponse resp)
        {
            var path = req.Url.AbsolutePath;
            var form = req.HttpMethod == "POST" ? ParseForm(req) : new NameValueCollection();
            s_sessions.TryGetValue(req.Cookies["sessionid"]?.Value ?? "", out var session);
            var csrfOk = !string.IsNullOrEmpty(form["csrfmiddlewaretoken"]) && form["csrfmiddlewaretoken"] == req.Cookies["csrftoken"]?.Value;

            if (req.HttpMethod == "GET" && path == "/oauth2/authorize/")
            {
                if (req.QueryString["client_id"] != s_settings["ClientId"])
                {
                    resp.StatusCode = 400;
                }
                else if (session == null)
                {
                    Redirect(resp, req, LoginPath + "?next=" + Uri.EscapeDataString(req.RawUrl));
                }
                else
                {
                    session.ClientId = req.QueryString["client_id"];
                    session.State = req.QueryString["state"];
                    Write(resp, "<form method=\"post\" action=\"/oauth2/authorize/confirm\"><input type=\"submit\" name=\"authorize\" value=\"許可する\"></form>");
                }
            }
            else if (req.HttpMethod == "GET" && path == LoginPath)
            {
                if (req.Cookies["csrftoken"] == null)
                {
                    SetCookie(resp, "csrftoken", RandomHex());
                }
                Write(resp, LoginPage(""));
            }
            else if (req.HttpMethod == "POST" && path == LoginPath)
            {
                var users = s_settings["Users"].Split(';').Select(u => u.Split(new[] { ':' }, 2));
                if (!csrfOk)
                {
                    resp.StatusCode = 403;
                }
                else if (string.IsNullOrEmpty(form["username"]) || !users.Any(u => u[0] == form["username"] && u[1] == form["password"]))
                {
                    Write(resp, LoginPage("Your username and password didn't match. Please try again."));
                }
                else
                {
                    var id = RandomHex();
                    s_sessions[id] = new Session { User = form["username"] };
                    SetCookie(resp, "sessionid", id);
                    SetCookie(resp, "csrftoken", RandomHex());
                    Redirect(resp, req, form["next"] ?? "/");
                }
            }
            else if (req.HttpMethod == "POST" && path == "/oauth2/authorize/confirm")
            {
                if (session?.ClientId == null || !csrfOk || string.IsNullOrEmpty(form["authorize"]))
                {
                    resp.StatusCode = 403;
                }
                else
                {
                    var code = RandomCode();
                    s_codes[code] = new Session { User = session.User, ClientId = session.ClientId };
                    Redirect(resp, req, $"{s_settings["RedirectUri"]}?code={code}&state={session.State}");
                }
            }
            else if (req.HttpMethod == "POST" && path == "/oauth2/access_token")
            {
                var code = form["code"] ?? "";
                if (form["grant_type"] != "authorization_code" || form["client_id"] != s_settings["ClientId"] || form["client_secret"] != s_settings["ClientSecret"])
                {
                    WriteError(resp, "invalid_client");
                }
                else if (!s_codes.TryGetValue(code, out var granted) || granted.ClientId != form["client_id"])
                {
                    WriteError(resp, "invalid_grant");
                }
                else
                {
                    s_codes.Remove(code);
                    resp.ContentType = "application/json";
                    Write(resp, $"{{\"access_token\": \"{RandomHex()}\", \"token_type\": \"Bearer\", \"expires_in\": {s_settings["ExpiresIn"]}, \"scope\": \"read write\"}}");
                }
            }
            else
            {
                resp.StatusCode = 404;
            }
        }

        private static NameValueCollection ParseForm(HttpListenerRequest req)
        {
            var form = new NameValueCollection();
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
            {
                foreach (var pair in reader.ReadToEnd().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    form.Add(WebUtility.UrlDecode(kv[0]), kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "");
                }
            }
            return form;
        }

        private static string LoginPage(string message)
        {
            return "<form method=\"post\"><p>" + message + "</p><input name=\"username\"><input name=\"password\" type=\"password\"></form>";
        }

        private static void Write(HttpListenerResponse resp, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            resp.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteError(HttpListenerResponse resp, string error)
        {
            resp.StatusCode = 400;
            resp.ContentType = "application/json";
            Write(resp, $"{{\"error\": \"{error}\"}}");
        }

        private static void Redirect(HttpListenerResponse resp, HttpListenerRequest req, string location)
        {
            resp.StatusCode = 302;
            resp.RedirectLocation = new Uri(req.Url, location).AbsoluteUri;
        }

        private static void SetCookie(HttpListenerResponse resp, string name, string value)
        {
            resp.Headers.Add("Set-Cookie", $"{name}={value}; Path=/");
        }

        private static string RandomHex()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        // Codes use the URL-safe Base64 alphabet, upper and lower case.
        private static string RandomCode()
        {
            var bytes = new byte[18];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');
        }
    }
}
