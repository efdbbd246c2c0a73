// Stand-in helper for the game's language files: reads one file of the form
// { "strings": { "TOKEN": "text", ... } } with the served System.Text.Json package.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace StandIn
{
    public static class TokenFile
    {
        public static IEnumerable<KeyValuePair<string, string>> Read(string path)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            if (!doc.RootElement.TryGetProperty("strings", out JsonElement strings)) yield break;
            foreach (JsonProperty p in strings.EnumerateObject()) yield return new KeyValuePair<string, string>(p.Name, p.Value.GetString());
        }
    }
}
