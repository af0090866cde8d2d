/*
 * Collects request parameters as key and value pairs in the order they are added, keeping
 * duplicate keys. It writes them as one JSON object whose values are all strings.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The parameters of a request to the server, written out as one JSON object of strings.
/// </summary>
public class JSONStr {
	List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

	public void Add(string key, string value) {
		pairs.Add(new KeyValuePair<string, string>(key, value));
	}

	public override string ToString() {
		StringBuilder sb = new StringBuilder("{");
		foreach (KeyValuePair<string, string> p in pairs) {
			// A length above one means a pair is already written, so a comma goes first.
			if (sb.Length > 1) {
				sb.Append(",");
			}
			sb.Append(Quote(p.Key)).Append(":").Append(Quote(p.Value));
		}
		return sb.Append("}").ToString();
	}

	static string Quote(string s) {
		StringBuilder sb = new StringBuilder("\"");
		foreach (char c in s ?? "") {
			if (c == '"' || c == '\\') {
				sb.Append('\\').Append(c);
			} else if (c < ' ') {
				sb.Append("\\u").Append(((int)c).ToString("x4"));
			} else {
				sb.Append(c);
			}
		}
		return sb.Append("\"").ToString();
	}
}
