// Stand-in for the result and token types of the Facebook SDK for Unity (Facebook.Unity):
// IResult (Error, ResultDictionary, RawResult, Cancelled) and the login, graph and app request
// results, the delegates callers pass, HttpMethod, and AccessToken.CurrentAccessToken.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        /// <summary>Null unless the call failed.</summary>
        string Error { get; }
        /// <summary>The answer's JSON as dictionaries (Dictionary&lt;string,object&gt;, List&lt;object&gt;,
        /// long, double, string, bool); never null, a cancel holds "cancelled", an error "error".</summary>
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { IList<object> ResultList { get; } }
    public interface IAppRequestResult : IResult { }

    /// <summary>One answer of the local service, readable as each kind of result.</summary>
    internal class LocalResult : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get; private set; }
        public IList<object> ResultList
        {
            get { object data; return ResultDictionary.TryGetValue("data", out data) ? data as IList<object> : null; }
        }

        LocalResult(Dictionary<string, object> answer)
        {
            RawResult = FirebaseMiniJSON.Json.Serialize(answer);
            ResultDictionary = (Dictionary<string, object>)FirebaseMiniJSON.Json.Deserialize(RawResult);
        }

        internal static LocalResult Success(Dictionary<string, object> answer, AccessToken token = null)
        {
            return new LocalResult(answer) { AccessToken = token };
        }

        internal static LocalResult Cancel()
        {
            return new LocalResult(new Dictionary<string, object> { { "cancelled", true } }) { Cancelled = true };
        }

        internal static LocalResult Fail(string message, int code)
        {
            Dictionary<string, object> error = new Dictionary<string, object> { { "message", message }, { "code", code } };
            return new LocalResult(new Dictionary<string, object> { { "error", error } }) { Error = message };
        }
    }

    public class AccessToken
    {
        /// <summary>The signed-in user's token; null while logged out.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId, DateTime expirationTime)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
        }
    }
}
