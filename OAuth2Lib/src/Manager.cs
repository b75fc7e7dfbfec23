/*
 * Signs a user in to an OAuth2 authorization server by driving its HTML login pages with
 * HttpClient, then gets an access token through the authorization-code grant, optionally keeping
 * tokens in an in-memory cache. GetAccessToken is the entry point: it checks the cache, creates a
 * fresh state value, then calls OAuthRequest, GetCsrfToken, PostLogin and GetGrantCode in that
 * order on one HttpClient whose cookie container is CookieObj. The steps share instance fields:
 * _state is put into every authorize URL and later compared with the redirect, the CSRF cookie is
 * posted back in both forms, and failures write ErrorMessage and sometimes RecvStatusCode.
 * GetGrantCode listens on loopback port 8080 for the redirect that carries the code, exchanges a
 * matching code for a token with a second client, and stores the token in _accessToken and, when
 * caching is on, in the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Codeplex.Data;

namespace OAuth2Lib
{
    /// <summary>
    /// Holds connection settings, credentials and per-call state in fields, so one instance runs
    /// one login flow at a time; the fields below are overwritten by each GetAccessToken call.
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// Sent as the Host request header on every request of the login flow.
        /// </summary>
        private string _oAuthHost = "";
        /// <summary>
        /// Base URL that every request path is appended to; the appended paths all begin with "/",
        /// so a trailing slash here would give a double slash.
        /// </summary>
        private string _oAuthSvrUrl = "";
        /// <summary>
        /// Set by the continuation in GetGrantCode after a successful token exchange and returned
        /// by GetAccessToken.
        /// </summary>
        private string _accessToken;
        private bool _useCache;
        /// <summary>
        /// Maps a cache key (see GetAccessToken) to the token and its local-time expiry.
        /// </summary>
        private Dictionary<string,(string,DateTime)> _tokenReserveDict = new Dictionary<string, (string,DateTime)>();

        private string _grantCode = "";
        /// <summary>
        /// Computed at the start of each GetAccessToken call and read later by the GetGrantCode
        /// continuation when it adds the cache entry.
        /// </summary>
        private string _cacheKey = "";
        /// <summary>
        /// Regenerated for each login that misses the cache; the redirect's state must equal it
        /// exactly before the code is exchanged.
        /// </summary>
        private string _state = "";

        /// <summary>
        /// 16 random bytes become 32 lowercase hex characters.
        /// </summary>
        private static string CreateState()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            // BitConverter gives dash-separated uppercase pairs, so bytes 0A FF become "0A-FF",
            // then "0AFF", then "0aff".
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public string OAuthHost
        {
            set=>_oAuthHost = value;
            get => _oAuthHost;
        }

        public string OAuthSvrUrl
        {
            set => _oAuthSvrUrl = value;
            get => _oAuthSvrUrl;
        }

        public string AccessToken
        {
            set => _accessToken = value;
            get => _accessToken;
        }

        public bool UseCache
        {
            set => _useCache = value;
            get => _useCache;
        }

        public string ClientId { get; set; }
        public string SecretId { get; set; }

        /// <summary>
        /// Written by GetCsrfToken and then overwritten in GetAccessToken with the csrftoken cookie
        /// seen for the authorize URL.
        /// </summary>
        public string CsrfToken = "";
        public string CsrfSessionId = "";

        private CookieContainer _cookie = new CookieContainer();

        /// <summary>
        /// The same container is handed to the HttpClientHandler of every GetAccessToken call, so
        /// cookies from one login are still present in the next; assigning a new container starts
        /// the next login without them.
        /// </summary>
        public CookieContainer CookieObj
        {
            set => _cookie = value;
            get => _cookie;
        }

        
        /// <summary>
        /// Cleared at the start of GetAccessToken; failing steps set it to "Code:" plus the HTTP
        /// status, or to a fixed message.
        /// </summary>
        public string ErrorMessage { set; get; }

        /// <summary>
        /// Holds the body of the last authorize GET or confirm POST; OAuthRequest reads it before
        /// checking the status, so a failure leaves the error body here.
        /// </summary>
        public string RecvText { set; get; }
        public HttpStatusCode RecvStatusCode { set; get; }

        /// <summary>
        /// Returns the value of the first cookie that applies to cookieUrl and whose lowercased
        /// name equals targetName, or an empty string when none matches; targetName must already be
        /// lowercase, as every caller passes it.
        /// </summary>
        private string GetCookie(HttpClientHandler handler, string cookieUrl,string targetName)
        {
            var targetUri = new Uri(cookieUrl);
            IEnumerable<Cookie> responseCookies = handler.CookieContainer.GetCookies(targetUri).Cast<Cookie>();
            var value = string.Empty;
            foreach (var cookie in responseCookies)
            {
                if (cookie.Name.ToLower() == targetName)
                {
                    value = cookie.Value;
                    break;
                }
            }

            return value;
        }
        
        public enum AuthResultStat{
            Ok=0,
            Fail=1,
            /// <summary>
            /// The value equals the HTTP 401 status code; it is returned for a rejected login.
            /// </summary>
            UnAuthorized=401
        }
        
        /// <summary>
        /// Returns Ok with the token, Fail with an empty string after any failed step, or
        /// UnAuthorized when PostLogin left RecvStatusCode at 401; ErrorMessage holds the detail on
        /// failure.
        /// </summary>
        public async Task<(AuthResultStat, string)> GetAccessToken(string loginId,string loginPw)
        {
            ErrorMessage = "";
            using (var sha = SHA256.Create())
            {
                // The key joins ClientId, the login ID and the Base64 SHA-256 of the UTF-8
                // password with newlines, so the password itself is never stored; a null password
                // is hashed as the empty string.
                _cacheKey = ClientId + "\n" + loginId + "\n" + Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(loginPw ?? "")));
            }
            if (_useCache)
            {
                if (_tokenReserveDict.Any())
                {
                     // The cache is keyed by ClientId, login ID and a hash of the password, so a token
                     // is reused only for the same credentials.
                     if (_tokenReserveDict.TryGetValue(_cacheKey, out var tokenValue))
                     {
                         // Expiry is compared in local time; an expired entry falls through to
                         // removal and a full login.
                         if (DateTime.Now < tokenValue.Item2)
                         {
                             return (AuthResultStat.Ok, tokenValue.Item1);
                         }
                         
                         _tokenReserveDict.Remove(_cacheKey);
                     }
                }
            }
            
            // A new state is made only when the cache misses, so every login flow carries its own
            // value.
            _state = CreateState();
            var result= await Task.Run(async () =>
            {
                // The handler uses the shared _cookie container, so the session and CSRF cookies
                // set by each response are sent on the later requests of the flow.
                using (var handler = new HttpClientHandler()
                {
                    CookieContainer = _cookie,
                    AutomaticDecompression = DecompressionMethods.GZip 
                                             | DecompressionMethods.Deflate,
                    UseCookies=true
                })
                using (var client = new HttpClient(handler))
                {
                    client.DefaultRequestHeaders.ConnectionClose = false;
                    client.DefaultRequestHeaders.Add("Accept", "*/*");
                    client.DefaultRequestHeaders.Add("Accept-Language", "ja");
                    client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko");
                    client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
                    // The Host header comes from OAuthHost, not from the URL, so OAuthHost should
                    // name the same server as OAuthSvrUrl.
                    client.DefaultRequestHeaders.Add("Host", _oAuthHost);
                    client.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
                    client.DefaultRequestHeaders.ExpectContinue=false;
                    
                    var reqResult = await OAuthRequest(client, ClientId);
                    if (!reqResult)
                    {
                        //処理終了
                        return (AuthResultStat.Fail,"");
                    }
                    reqResult = await GetCsrfToken(client, handler, ClientId);
                    if (!reqResult)
                    {
                        //処理終了
                        return (AuthResultStat.Fail,"");
                    }
                    // The pause separates the login-page requests from the credential POST.
                    await Task.Delay(500);

                    var users = (loginId, loginPw);
                    reqResult = await PostLogin(client, ClientId, users);
                    if (!reqResult)
                    {
                        //処理終了
                        if (RecvStatusCode == HttpStatusCode.Unauthorized)
                        {
                            return (AuthResultStat.UnAuthorized,"");
                        }
                        return (AuthResultStat.Fail,"");
                    }

                    var targetUrl = _oAuthSvrUrl + "/oauth2/authorize";
                    // The cookies are read for the authorize URL because that is where
                    // GetGrantCode posts; the token read here replaces the one GetCsrfToken found
                    // for the base URL.
                    var csrfToken = GetCookie(handler, targetUrl, "csrftoken");

                    CsrfToken = csrfToken;

                    CsrfSessionId = GetCookie(handler, targetUrl, "sessionid");

                    var clinfo = (ClientId, SecretId, csrfToken);
                    reqResult = await GetGrantCode(client,clinfo);
                    if (!reqResult)
                    {
                        //処理終了
                        return (AuthResultStat.Fail,"");
                    }
                }

                // The result is whatever _accessToken holds once GetGrantCode has returned true.
                return (AuthResultStat.Ok,_accessToken);
                
            });
            
            return result;
        }

        /// <summary>
        /// Opens the authorize endpoint with the client ID, code response type, read and write
        /// scope and the current state; RecvStatusCode is updated only on success.
        /// </summary>
        private async Task<bool> OAuthRequest(HttpClient client, string clientId)
        {
            var oAuthRequest = new StringBuilder();
            oAuthRequest.Append(_oAuthSvrUrl);
            oAuthRequest.Append("/oauth2/authorize/");
            oAuthRequest.Append("?client_id=");
            oAuthRequest.Append(clientId);
            oAuthRequest.Append("&response_type=code&scope=read+write&state=");
            oAuthRequest.Append(_state);

            var postResult = await client.GetAsync(oAuthRequest.ToString());

            RecvText = await postResult.Content.ReadAsStringAsync();
           if (!postResult.IsSuccessStatusCode)
            {
                //処理終了
                ErrorMessage = $"Code:{postResult.StatusCode}";
                return false;
            }
            RecvStatusCode = postResult.StatusCode;

            return true;
        }
        
        /// <summary>
        /// Loads the login page twice, first plainly and then with a next parameter pointing at the
        /// authorize request, and then requires a csrftoken cookie for the server base URL.
        /// </summary>
        private async Task<bool> GetCsrfToken(HttpClient client,HttpClientHandler handler,string clientId)
        {
            var targetUrl = new StringBuilder();
            targetUrl.Append(_oAuthSvrUrl);
            targetUrl.Append("/tameike/accounts/login/");

            var postResult = await client.GetAsync(targetUrl.ToString());

            if (!postResult.IsSuccessStatusCode)
            {
                //処理終了
                ErrorMessage = $"Code:{postResult.StatusCode}";
                return false;
            }
            await Task.Delay(1000);

            targetUrl.Clear();
            targetUrl.Append(_oAuthSvrUrl);
            targetUrl.Append("/tameike/accounts/login/");
            // The next value is the authorize query percent-encoded: %3F is "?", %3D is "=", %26
            // is "&" and %2B is "+".
            targetUrl.Append("?next=/oauth2/authorize/%3Fclient_id%3D");
            targetUrl.Append(clientId);
            targetUrl.Append("%26response_type%3Dcode%26scope%3Dread%2Bwrite%26state%3D");
            targetUrl.Append(_state);
            postResult = await client.GetAsync(targetUrl.ToString());
            if (!postResult.IsSuccessStatusCode)
            {
                //処理終了
                ErrorMessage = $"Code:{postResult.StatusCode}";
                return false;
            }

            var csrfToken = GetCookie(handler, _oAuthSvrUrl, "csrftoken");
            // A missing or blank cookie fails the step and clears CsrfToken, so a stale token from
            // an earlier call is not posted.
            if (string.IsNullOrWhiteSpace(csrfToken))
            {
                ErrorMessage = "Not Found CSRF Cookie!";
                CsrfToken = "";
                return false;
            }

            CsrfToken = csrfToken;
            
            return true;
        }

        /// <summary>
        /// Posts the login form; users holds the login ID and then the password.
        /// </summary>
        private async Task<bool> PostLogin(HttpClient client, string clientId,(string,string) users)
        {
            var authorizeStr = new StringBuilder();
            authorizeStr.Append(_oAuthSvrUrl);
            authorizeStr.Append("/tameike/accounts/login/?next=/oauth2/authorize/%3Fclient_id%3D");
            authorizeStr.Append(clientId);
            authorizeStr.Append("%26response_type%3Dcode%26scope%3Dread%2Bwrite%26state%3D");
            authorizeStr.Append(_state);
            // These header changes go into DefaultRequestHeaders, so they stay on the client for
            // GetGrantCode's requests as well.
            client.DefaultRequestHeaders.Add("Referer", authorizeStr.ToString());
            client.DefaultRequestHeaders.Add("Pragma", "no-cache");		
            // Accept is removed before being added again, because Add would otherwise give the
            // header a second value.
            client.DefaultRequestHeaders.Remove("Accept");
            client.DefaultRequestHeaders.Add("Accept", "image/gif, image/jpeg, image/pjpeg, application/x-ms-application, application/xaml+xml, application/x-ms-xbap, */*");
            var nextTarget = new StringBuilder();
            nextTarget.Append("/oauth2/authorize/?client_id=");
            nextTarget.Append(clientId);
            nextTarget.Append("&response_type=code&scope=read+write&state=");
            nextTarget.Append(_state);
            
            // The next field is given unencoded here, since FormUrlEncodedContent encodes every
            // value when building the body.
            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("csrfmiddlewaretoken", CsrfToken),
                new KeyValuePair<string, string>("username", users.Item1),
                new KeyValuePair<string, string>("password", users.Item2),
                new KeyValuePair<string, string>("next", nextTarget.ToString())
            });

            var targetUrl = new StringBuilder();
            targetUrl.Append(_oAuthSvrUrl);
            targetUrl.Append("/tameike/accounts/login/");
            var postResult = await client.PostAsync(targetUrl.ToString(), content);
            if (!postResult.IsSuccessStatusCode)
            {
                RecvStatusCode = postResult.StatusCode;
                //処理終了
                ErrorMessage = $"Code:{postResult.StatusCode}";
                
                return false;
            }

            var bodyText = await postResult.Content.ReadAsStringAsync();
            var loginFailMsg = "your username and password didn't match";
            // A 2xx response can still be a failed login page, so the lowercased body is searched
            // for the mismatch message; a match is reported as 401 so GetAccessToken returns
            // UnAuthorized.
            if (bodyText.ToLower().IndexOf(loginFailMsg, StringComparison.CurrentCulture) != -1)
            {
                ErrorMessage = "Your username and password didn't match. Please try again.";
                RecvStatusCode = HttpStatusCode.Unauthorized;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the confirm POST succeeds or when the HTTP error path finds a token,
        /// and false otherwise; the token itself reaches _accessToken through the listener task's
        /// continuation.
        /// </summary>
        private async Task<bool> GetGrantCode(HttpClient client,(string clientId,string secretId,string csrf) clInfo)
        {
            //返すパラメーター
            var param = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("csrfmiddlewaretoken", clInfo.csrf),
                new KeyValuePair<string, string>("scope", "read"),
                new KeyValuePair<string, string>("scope", "write"),
                new KeyValuePair<string, string>("scope", "read+write"),
                new KeyValuePair<string, string>("authorize", "許可する")
            };

            // The confirm form sends the CSRF token, three scope entries and the authorize field.
            var content = new FormUrlEncodedContent(param);

            // PostLogin's Referer is removed first so that the header carries only the confirm
            // URL.
            client.DefaultRequestHeaders.Remove("Referer");
            
            var backUrl = $"{_oAuthSvrUrl}/oauth2/authorize/confirm";
            client.DefaultRequestHeaders.Add("Referer", backUrl);
            var targetUrl = new StringBuilder();
            targetUrl.Append(_oAuthSvrUrl);
            targetUrl.Append("/oauth2/authorize/confirm");

            var redText = "";
            var acsTokenJson = "";
            var server = new TcpListener(IPAddress.Loopback, 8080);
            // ReSharper disable once CatchAllClause
            try
            {
                _accessToken = "";
                // The listener on loopback port 8080 receives the redirect that follows the
                // confirm POST below. It must be listening before that POST is sent, and it serves
                // exactly one connection. It is stopped when this method returns, whether or not
                // the redirect arrived.
                var tcpTask = Task.Run(() =>
                {
                    server.Start();

                    // The listener accepts one connection, reads its header block and never writes
                    // a response; the connection closes when this using block ends.
                    using (var comChannel = server.AcceptTcpClient())
                    {
                        var reader = new StreamReader(comChannel.GetStream());
                        var recvVal = new StringBuilder();
                        while (true)
                        {
                            // Lines are read until the blank line that ends HTTP headers or until
                            // the stream ends; they are joined with no separator, so only the
                            // first line's spaces are relied on below.
                            var recvStr = reader.ReadLine();
                            if (recvStr == null)
                            {
                                break;
                            }
                            recvVal.Append(recvStr);
                            if (recvStr.Length == 0)
                            {
                                break;
                            }
                        }

                        redText = recvVal.ToString();

                        // Splitting the request line "GET /path?query HTTP/1.1" on spaces makes
                        // element 1 the request target. An empty request makes this index throw,
                        // which closes the connection, and the catch below returns false.
                        var requestParts = redText.Split(new []{" "},StringSplitOptions.RemoveEmptyEntries);
                        var requestTarget = requestParts[1];
                        var qPos = requestTarget.IndexOf('?');
                        var query = qPos >= 0 ? requestTarget.Substring(qPos + 1) : "";
                        var stateVal = query.Split('&')
                            .Where(p => p.StartsWith("state=", StringComparison.Ordinal))
                            .Select(p => p.Substring("state=".Length))
                            .FirstOrDefault();
                        // The code and the state are read by name, in any order and with their
                        // case kept. For "/cb?code=Xy-z&state=ab12", the code is "Xy-z".
                        var codeVal = query.Split('&')
                            .Where(p => p.StartsWith("code=", StringComparison.Ordinal))
                            .Select(p => Uri.UnescapeDataString(p.Substring("code=".Length)))
                            .FirstOrDefault();
                        // The code is exchanged only when it is non-empty, a state was created,
                        // and the returned state equals it ordinally; otherwise acsTokenJson stays
                        // empty and no token is set.
                        if (!string.IsNullOrEmpty(codeVal) && !string.IsNullOrEmpty(_state)
                                    && string.Equals(stateVal, _state, StringComparison.Ordinal))
                        {
                            _grantCode = codeVal;
                            targetUrl.Clear();
                            targetUrl.Append(_oAuthSvrUrl);
                            targetUrl.Append("/oauth2/access_token");
                            var content2 = new List<KeyValuePair<string, string>>()
                            {
                                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                                new KeyValuePair<string, string>("client_id", clInfo.clientId),
                                new KeyValuePair<string, string>("client_secret", clInfo.secretId),
                                new KeyValuePair<string, string>("code", _grantCode)
                            };


                            content = new FormUrlEncodedContent(content2);

                            // The token request uses its own client and handler without the shared
                            // cookie container, and it blocks with Result inside the listener
                            // task.
                            using (var handler2 = new HttpClientHandler()
                            {
                                AutomaticDecompression = DecompressionMethods.GZip 
                                                         | DecompressionMethods.Deflate,
                                UseCookies=true
                            })
                            using (var client2 = new HttpClient(handler2))
                            {
                                var acsResult = client2.PostAsync(targetUrl.ToString(), content).Result;
                                var tokenText = acsResult.Content.ReadAsStringAsync().Result;
                                // On failure acsTokenJson stays empty, so the continuation leaves
                                // _accessToken empty and adds no cache entry.
                                if (!acsResult.IsSuccessStatusCode)
                                {
                                    ErrorMessage = $"Code:{acsResult.StatusCode}";
                                    RecvStatusCode = acsResult.StatusCode;
                                    acsTokenJson = "";
                                }
                                else
                                {
                                    acsTokenJson = tokenText;
                                }
                            }
                        }
                        server.Stop();
                    }
                }).ContinueWith(r =>
                {
                    _accessToken = "";
                    if (!string.IsNullOrWhiteSpace(acsTokenJson))
                    {
                        // The continuation runs when the listener task ends, whether it finished
                        // or threw; it parses access_token and expires_in from the JSON.
                        var accessToken = DynamicJson.Parse(acsTokenJson);
                        _accessToken = accessToken.access_token;
                        if (_useCache)
                        {
                            // The expiry is the local time now plus expires_in seconds. For
                            // example, expires_in 3600 gives an entry valid for one hour.
                            // Dictionary.Add throws if the key is already present; an expired
                            // entry is removed in GetAccessToken before a new login.
                            var expiresIn = accessToken.expires_in;
                            double dSec=Convert.ToDouble(expiresIn);

                            var expTs = DateTime.Now.AddSeconds(dSec);
                            _tokenReserveDict.Add(_cacheKey, (_accessToken, expTs));
                        }
                    }
                });
                
                // tcpTask is not awaited, so this wait is what gives server.Start time to run
                // before the POST whose redirect targets the listener.
                await Task.Delay(1500);
                // The confirm POST's redirect is followed by this client, which delivers the code
                // to the listener; because the listener closes without answering, this request can
                // end in HttpRequestException.
                var postResult = await client.PostAsync(targetUrl.ToString(), content);
                // The pause gives the listener task and its token exchange time to finish before
                // the response is read.
                await Task.Delay(1000);
                RecvText = await postResult.Content.ReadAsStringAsync();
                if (!postResult.IsSuccessStatusCode)
                {
                    //処理終了
                    ErrorMessage = $"Code:{postResult.StatusCode}";
                    RecvStatusCode = postResult.StatusCode;
                    return false;
                }

            }
            catch (HttpRequestException )
            {
                //IgnoreErrorになることがあるので無視する。
                if (string.IsNullOrWhiteSpace(acsTokenJson))
                {
                    return false;
                }
                
                // The wait lets the continuation set _accessToken; only if it is still empty is
                // the JSON parsed again here, and a non-empty token already set falls through to
                // return true.
                await Task.Delay(500);
                if (string.IsNullOrWhiteSpace(_accessToken))
                {
                    try
                    {
                        var accessToken = DynamicJson.Parse(acsTokenJson);
                        _accessToken = accessToken.access_token;
                        
                    }
                    catch (Exception)
                    {
                        _accessToken = "";
                    }
                    return !string.IsNullOrWhiteSpace(_accessToken);
                }
            }
            // ReSharper disable once CatchAllClause
            catch (Exception )
            {
                return false;
            }
            finally
            {
                // Stopping here ends the listener on every return, including when no connection
                // ever arrived, which unblocks AcceptTcpClient.
                server.Stop();
            }
            return true;
        }
    }
}
