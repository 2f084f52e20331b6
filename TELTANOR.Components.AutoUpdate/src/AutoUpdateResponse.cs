/*
 * Describes the update server's answer about the newest release and converts it to and from
 * camel-case JSON. The two computed flags compare LatestVersion with the running application's
 * version and are left out of the JSON.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TELTANOR.Components.Json;
using System;

namespace TELTANOR.Components.AutoUpdate
{
    public class AutoUpdateResponse
    {
        [JsonConverter(typeof(BooleanConverter))]
        public bool ForceDowngrade { get; set; }
        [JsonConverter(typeof(Newtonsoft.Json.Converters.VersionConverter))]
        public Version LatestVersion { get; set; }
        [JsonIgnore]
        public bool IsUpdateAvailable
        {
            get
            {
                // Version compares component by component, so 2.10.0 counts as newer than 2.9.5
                // and reports an update.
                return LatestVersion > AppInformation.Version;
            }
        }
        [JsonIgnore]
        public bool IsDowngradeRequired
        {
            get
            {
                // Needs both the server flag and a newer local build: with ForceDowngrade true,
                // running 3.0 against latest 2.5 gives true, while running 2.5 gives false.
                return ForceDowngrade && AppInformation.Version > LatestVersion;
            }
        }
        [JsonProperty]
        public string DownloadUrl { get; set; }
        [JsonProperty]
        public long FileSizeBytes { get; set; }
        [JsonProperty]
        public string Sha1Hash { get; set; }

        public static AutoUpdateResponse FromJsonString(string json)
        {
            // Uses the same settings as ToJsonString, so names map as latestVersion, downloadUrl,
            // fileSizeBytes and sha1Hash in both directions, and null values are not written.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Ignore });
            JsonReader reader = new JsonTextReader(new StringReader(json));
            return serializer.Deserialize<AutoUpdateResponse>(reader);
        }

        public string ToJsonString()
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Ignore });
            var writer = new StringWriter();
            serializer.Serialize(writer, this);
            return writer.ToString();
        }
    }
}
