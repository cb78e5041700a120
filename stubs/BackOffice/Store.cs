// Stand-in for the app's back-office server: its data store. Collections of JSON objects keyed by
// entity name (the app's model class names), filled from the seed file and kept in memory; what the
// app posts is added here and shown by later replies. Field names are matched case-insensitively,
// as Newtonsoft.Json does when the app reads a reply.
using System.Globalization;
using System.Text.Json.Nodes;

namespace BackOffice
{
	public static class Store
	{
		static readonly Dictionary<string, List<JsonObject>> sets = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The seed is one JSON object: each array property names an entity and holds its rows.</summary>
		public static void Load(string path)
		{
			var root = JsonNode.Parse(File.ReadAllText(path)).AsObject();
			foreach (var p in root)
				if (p.Value is JsonArray rows)
					sets[p.Key] = rows.Select(n => n.DeepClone().AsObject()).ToList();
		}

		public static List<JsonObject> All(string entity)
		{
			if (!sets.TryGetValue(entity, out var list))
				sets[entity] = list = new List<JsonObject>();
			return list;
		}

		public static JsonNode Get(JsonNode o, string field)
		{
			if (o is not JsonObject obj) return null;
			foreach (var p in obj)
				if (string.Equals(p.Key, field, StringComparison.OrdinalIgnoreCase)) return p.Value;
			return null;
		}

		/// <summary>A field as text: Guids lower-case, an empty Guid and a missing field as "".</summary>
		public static string S(JsonNode o, string field) => Text(Get(o, field));

		public static string Text(JsonNode v) => v == null ? "" : Norm(v is JsonValue ? v.ToString() : v.ToJsonString());

		public static string Norm(string s) => s == null ? "" : Guid.TryParse(s, out var g) ? (g == Guid.Empty ? "" : g.ToString()) : s;

		public static double D(JsonNode o, string field) => double.TryParse(S(o, field), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
		public static int I(JsonNode o, string field) => (int)D(o, field);
		public static bool B(JsonNode o, string field) => string.Equals(S(o, field), "true", StringComparison.OrdinalIgnoreCase);

		public static bool Is(JsonNode o, string field, string value) => string.Equals(S(o, field), Norm(value), StringComparison.OrdinalIgnoreCase);

		public static void Set(JsonObject o, string field, JsonNode value)
		{
			var key = o.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, field, StringComparison.OrdinalIgnoreCase)) ?? field;
			o[key] = value;
		}

		public static IEnumerable<JsonObject> Where(string entity, string field, string value) => All(entity).Where(o => Is(o, field, value));
		public static JsonObject Find(string entity, string field, string value) => string.IsNullOrEmpty(Norm(value)) ? null : Where(entity, field, value).FirstOrDefault();

		/// <summary>Adds the row, or replaces the stored row with the same key.</summary>
		public static JsonObject Put(string entity, string key, JsonNode row)
		{
			var o = row.DeepClone().AsObject();
			var list = All(entity);
			var i = list.FindIndex(r => Is(r, key, S(o, key)));
			if (i >= 0) list[i] = o; else list.Add(o);
			return o;
		}

		static readonly string[] stationFields = { "StationGUID", "POSGuid" };

		/// <summary>
		/// Rows of an entity that belong to a station: a row names it in its own station field
		/// (StationGUID, POSGuid) or in a seed-only "Stations" array; a row with neither belongs to
		/// every station.
		/// </summary>
		public static IEnumerable<JsonObject> ForStation(string entity, string station) => All(entity).Where(o => InStation(o, station));

		public static bool InStation(JsonObject o, string station)
		{
			if (Get(o, "Stations") is JsonArray a)
				return a.Any(n => string.Equals(Text(n), Norm(station), StringComparison.OrdinalIgnoreCase));
			var f = stationFields.FirstOrDefault(n => S(o, n) != "");
			return f == null || Is(o, f, station);
		}

		/// <summary>A value from the seed's "Settings" object, e.g. AllowManyCustForAcc.</summary>
		public static JsonNode Setting(string name) => Get(All("Settings").FirstOrDefault(), name);
	}
}
