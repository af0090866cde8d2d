// Stand-in for the SimpleJSON plug-in (no NuGet package serves it): JSON.Parse and the JSONNode members that src/ calls, parsed by System.Text.Json.
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			return new JSONNode(JsonNode.Parse(text));
		}
	}

	/// <summary>A missing key or index gives an empty node: Value "", AsInt 0, Count 0.</summary>
	public class JSONNode
	{
		readonly JsonNode node;
		public JSONNode(JsonNode node) { this.node = node; }

		public JSONNode this[string key] { get { return new JSONNode(node is JsonObject o && o.TryGetPropertyValue(key, out JsonNode v) ? v : null); } }
		public JSONNode this[int index] { get { return new JSONNode(node is JsonArray a && index < a.Count ? a[index] : null); } }
		public int Count { get { return node is JsonArray a ? a.Count : node is JsonObject o ? o.Count : 0; } }
		public string Value { get { return node is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : ""; } }
		public int AsInt { get { int.TryParse(Value, out int i); return i; } }
	}
}
