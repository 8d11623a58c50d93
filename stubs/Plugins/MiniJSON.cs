// Stand-in for MiniJSON: JSON text to and from Hashtable (objects), ArrayList (arrays), string,
// double (every number), bool and null, handed on to Newtonsoft.Json.
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
	public static string jsonEncode(object json)
	{
		return JsonConvert.SerializeObject(json);
	}

	// The decoded value, or null when the text is not JSON.
	public static object jsonDecode(string json)
	{
		try
		{
			JsonTextReader reader = new JsonTextReader(new StringReader(json));
			reader.DateParseHandling = DateParseHandling.None;
			JToken token = JToken.ReadFrom(reader);
			return reader.Read() ? null : ToObject(token);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	private static object ToObject(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				Hashtable table = new Hashtable();
				foreach (JProperty p in ((JObject)token).Properties())
					table[p.Name] = ToObject(p.Value);
				return table;
			case JTokenType.Array:
				ArrayList list = new ArrayList();
				foreach (JToken item in token)
					list.Add(ToObject(item));
				return list;
			case JTokenType.Integer:
			case JTokenType.Float:
				return (double)token;
			case JTokenType.Boolean:
				return (bool)token;
			case JTokenType.Null:
				return null;
		}
		return (string)token;
	}
}
