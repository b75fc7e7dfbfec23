// Stand-in for the DynamicJson package (namespace Codeplex.Data), which no registry here serves.
// Only Parse, which Manager calls; the text is handed on to Newtonsoft.Json, whose JObject
// answers members such as access_token and expires_in dynamically.
using Newtonsoft.Json.Linq;

namespace Codeplex.Data
{
    public static class DynamicJson
    {
        public static dynamic Parse(string json)
        {
            return JToken.Parse(json);
        }
    }
}
