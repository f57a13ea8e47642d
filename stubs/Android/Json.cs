// Stand-in for System.Json (not served for net10.0): loads and writes JSON through System.Text.Json.
using System.IO;
using System.Text.Json.Nodes;

namespace System.Json
{
    public class JsonValue
    {
        readonly JsonNode node;

        JsonValue(JsonNode node) => this.node = node;

        public static JsonValue Load(Stream stream) => new JsonValue(JsonNode.Parse(stream));

        public override string ToString() => node?.ToJsonString();
    }
}
