// Stand-in for MiniJSON's extensions: JSON text to and from Hashtables, handed on to System.Text.Json; numbers come back as double.
using System.Collections;
using System.Text.Json;

public static class MiniJsonExtensions
{
	public static string toJson(this Hashtable _table)
	{
		return JsonSerializer.Serialize(_table);
	}

	/// <summary>
	/// The object the text holds, or null when it holds none.
	/// </summary>
	public static Hashtable hashtableFromJson(this string _json)
	{
		try
		{
			using (JsonDocument document = JsonDocument.Parse(_json))
			{
				return FromElement(document.RootElement) as Hashtable;
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	private static object FromElement(JsonElement _element)
	{
		switch (_element.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty property in _element.EnumerateObject())
				{
					table[property.Name] = FromElement(property.Value);
				}
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in _element.EnumerateArray())
				{
					list.Add(FromElement(item));
				}
				return list;
			case JsonValueKind.String:
				return _element.GetString();
			case JsonValueKind.Number:
				return _element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}
}
