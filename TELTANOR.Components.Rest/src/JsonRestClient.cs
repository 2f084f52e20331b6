/*
 * Layers JSON serialization over the base RestClient's string-based verb methods. Typed helpers
 * serialize the request object to a JSON string and call the matching base method. A non-null
 * reply is deserialized into the requested type, and a null reply gives default. StatusOnly
 * variants send the same JSON but return only the HTTP status code. One settings object, built in
 * the constructor and read through an overridable property, drives both directions. On a 500 reply
 * the overridden status check tries to rebuild and throw the server's own exception type from the
 * error body.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using TELTANOR.Components.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace TELTANOR.Components.Rest
{
    public class JsonRestClient
        : RestClient
    {
        readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();

        /// <summary>
        /// Credentials default to null and pass straight to the base. The settings configured here
        /// are reused by every later Serialize and Deserialize call.
        /// </summary>
        public JsonRestClient(string baseUri, string username = null, string password = null)
            : base(baseUri, username, password)
        {
            AcceptHeader = @"application/json";
            ContentTypeHeader = @"application/json";

            jsonSerializerSettings.Converters.Add(new StringEnumConverter()); // allow enums as strings not ints
            jsonSerializerSettings.Converters.Add(new IPAddressConverter());
            jsonSerializerSettings.Converters.Add(new VersionConverter()); // handle version numbers
            jsonSerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver(); // json with lowercased first-character
            jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore; // don't include null values in serialized json
            // Lets deserialization build types whose parameterless constructor is non-public.
            jsonSerializerSettings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
        }

        /// <summary>
        /// Serialize and Deserialize read the settings only through this property, so an override
        /// changes naming, converters and null handling for every typed call and for error parsing
        /// too.
        /// </summary>
        protected virtual JsonSerializerSettings JsonSerializerSettings
        {
            get { return jsonSerializerSettings; }
        }

        public async Task<T> Get<T>(string url)
        {
            string json = await Get(url)
                .ConfigureAwait(continueOnCapturedContext: false);

            // A null string from the base means there is nothing to parse, so default(T) is
            // returned instead: 0 for int, null for a class.
            if (json != null)
            {
                return Deserialize<T>(json);
            }

            return default(T);
        }

        public async Task<T> Get<T>(string url, object arguments)
        {
            string json = await Get(url, arguments)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (json != null)
            {
                return Deserialize<T>(json);
            }

            return default(T);
        }

        /// <summary>
        /// The response is returned without reading its content. Whether a failing code throws or
        /// simply comes back as a value depends on GetRequestOnly.
        /// </summary>
        public async Task<HttpStatusCode> GetStatusOnly(string url, object arguments)
        {
            HttpResponseMessage response = await GetRequestOnly(url, arguments)
                .ConfigureAwait(continueOnCapturedContext: false);

            return response.StatusCode;
        }

        /// <summary>
        /// Because of the shared settings, null properties of data are left out of the body and
        /// enums go out as their names.
        /// </summary>
        public async Task<TResult> Post<TData, TResult>(string url, TData data)
        {
            string json = Serialize(data);

            string responseJson = await Post(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (responseJson != null)
            {
                return Deserialize<TResult>(responseJson);
            }

            return default(TResult);
        }

        public async Task<HttpStatusCode> PostStatusOnly<TData>(string url, TData data)
        {
            string json = Serialize(data);

            HttpResponseMessage response = await PostRequestOnly(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            return response.StatusCode;
        }

        /// <summary>
        /// Takes an untyped arguments object; for example, new { Name = "x" } is sent as
        /// {"name":"x"} because the resolver camel-cases property names.
        /// </summary>
        public async Task<T> Post<T>(string url, object arguments)
        {
            string json = Serialize(arguments);

            string responseJson = await Post(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (responseJson != null)
            {
                return Deserialize<T>(responseJson);
            }

            return default(T);
        }

        /// <summary>
        /// Same flow as Post, but the request goes through the base Patch method.
        /// </summary>
        public async Task<TResult> Patch<TData, TResult>(string url, TData data)
        {
            string json = Serialize(data);

            string responseJson = await Patch(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (responseJson != null)
            {
                return Deserialize<TResult>(responseJson);
            }

            return default(TResult);
        }

        public async Task<T> Patch<T>(string url, object arguments)
        {
            string json = Serialize(arguments);

            string responseJson = await Patch(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (responseJson != null)
            {
                return Deserialize<T>(responseJson);
            }

            return default(T);
        }

        public async Task<HttpStatusCode> PatchStatusOnly<TData>(string url, TData data)
        {
            string json = Serialize(data);

            HttpResponseMessage response = await PatchRequestOnly(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            return response.StatusCode;
        }

        /// <summary>
        /// Same flow as Post, but the request goes through the base Put method.
        /// </summary>
        public async Task<TResult> Put<TData, TResult>(string url, TData data)
        {
            string json = Serialize(data);

            string responseJson = await Put(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (responseJson != null)
            {
                return Deserialize<TResult>(responseJson);
            }

            return default(TResult);
        }

        public async Task<T> Put<T>(string url, object arguments)
        {
            string json = Serialize(arguments);

            string responseJson = await Put(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (responseJson != null)
            {
                return Deserialize<T>(responseJson);
            }

            return default(T);
        }

        public async Task<HttpStatusCode> PutStatusOnly<TData>(string url, TData data)
        {
            string json = Serialize(data);

            HttpResponseMessage response = await PutRequestOnly(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            return response.StatusCode;
        }

        /// <summary>
        /// Same flow as Get, but the request goes through the base Search method.
        /// </summary>
        public async Task<T> Search<T>(string url)
        {
            string json = await Search(url)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (json != null)
            {
                return Deserialize<T>(json);
            }

            return default(T);
        }

        public async Task<T> Search<T>(string url, object arguments)
        {
            string json = await Search(url, arguments)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (json != null)
            {
                return Deserialize<T>(json);
            }

            return default(T);
        }

        /// <summary>
        /// Same flow as Post, but the request goes through the base Subscribe method.
        /// </summary>
        public async Task<TResult> Subscribe<TData, TResult>(string url, TData data)
        {
            string json = Serialize(data);

            string responseJson = await Subscribe(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (responseJson != null)
            {
                return Deserialize<TResult>(responseJson);
            }

            return default(TResult);
        }

        public async Task<T> Subscribe<T>(string url, object arguments)
        {
            string json = Serialize(arguments);

            string responseJson = await Subscribe(url, json)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (responseJson != null)
            {
                return Deserialize<T>(responseJson);
            }

            return default(T);
        }

        /// <summary>
        /// Only the status is returned and no body is read or deserialized.
        /// </summary>
        public async Task<HttpStatusCode> DeleteStatusOnly(string url, object arguments)
        {
            HttpResponseMessage response = await DeleteRequestOnly(url, arguments)
                .ConfigureAwait(continueOnCapturedContext: false);

            return response.StatusCode;
        }

        /// <summary>
        /// Creates a fresh serializer from the current settings on each call. Only
        /// JsonReaderException, raised for malformed JSON text, is caught and mapped to default(T);
        /// any other exception propagates to the caller.
        /// </summary>
        public T Deserialize<T>(string json)
        {
            JsonSerializer serializer = JsonSerializer.Create(JsonSerializerSettings);
            JsonReader reader = new JsonTextReader(new StringReader(json));

            try
            {
                return serializer.Deserialize<T>(reader);
            }
            catch (JsonReaderException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Uses the same settings as Deserialize, so values round-trip. A null value becomes the
        /// text null.
        /// </summary>
        public string Serialize(object value)
        {
            JsonSerializer serializer = JsonSerializer.Create(JsonSerializerSettings);

            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, value);

            return writer.ToString();
        }

        /// <summary>
        /// Replaces the base status check for this client. Only a 500 reply is examined in detail.
        /// Its body is parsed as RestError, and if that names an exception type the server's
        /// exception is rethrown locally. Every other status, and any 500 without a usable
        /// ExceptionType, falls back to HttpResponseMessage.EnsureSuccessStatusCode, which throws
        /// HttpRequestException for non-2xx codes.
        /// </summary>
        protected override void EnsureSuccessStatusCode(HttpResponseMessage httpResponse, string content)
        {
            if (httpResponse.StatusCode == HttpStatusCode.InternalServerError)
            {
                // A malformed body makes Deserialize return null, which leads to the generic
                // fallback below.
                RestError error = Deserialize<RestError>(content);

                if (error != null && error.ExceptionType != null)
                {
                    // Type.GetType returns null when the name cannot be resolved. Unless the name
                    // is assembly-qualified, it is looked up only in the calling assembly and the
                    // core library.
                    Type exceptionType = Type.GetType(error.ExceptionType);

                    if (exceptionType != null && typeof(Exception).IsAssignableFrom(exceptionType))
                    {
                        // Looks up the non-public serialization constructor, which lets the
                        // exception be rebuilt with the server's stack trace attached rather than
                        // only its message.
                        ConstructorInfo constructor = exceptionType
                            .GetConstructor(
                                BindingFlags.Instance | BindingFlags.NonPublic,
                                null,
                                new[] { typeof(SerializationInfo), typeof(StreamingContext) },
                                null);

                        Exception exception;
                        if (constructor != null)
                        {
                            // These keys are the values read by the serialization constructors of
                            // Exception and its subclasses. ParamName is included for
                            // ArgumentException types, whose constructor reads it, and the server
                            // trace goes into RemoteStackTraceString.
                            SerializationInfo information = new SerializationInfo(exceptionType, new FormatterConverter());
                            information.AddValue("ClassName", error.ExceptionType);
                            information.AddValue("Message", error.ExceptionMessage);
                            information.AddValue("StackTraceString", null);
                            information.AddValue("InnerException", null);
                            information.AddValue("HelpURL", null);
                            information.AddValue("RemoteStackTraceString", error.StackTrace);
                            information.AddValue("RemoteStackIndex", -1);
                            information.AddValue("ExceptionMethod", null);
                            information.AddValue("HResult", -2146233088);
                            information.AddValue("Source", null);
                            information.AddValue("ParamName", null);

                            exception = (Exception)constructor.Invoke(new object[] { information, new StreamingContext() });
                        }
                        else
                        {
                            // Without a serialization constructor, a public constructor taking a
                            // single message string is used instead; Activator throws
                            // MissingMethodException if the type has none.
                            exception = (Exception)Activator.CreateInstance(exceptionType, error.ExceptionMessage);
                        }

                        throw exception;
                    }
                    else
                    {
                        // The named type is unknown or is not an Exception, so its name and
                        // message are joined instead; for example, "Foo.BarError: boom".
                        throw new InvalidOperationException(error.ExceptionType + @": " + error.ExceptionMessage);
                    }
                }
                else
                {
                    // A 500 with no parsable body or no exception type still fails here, because
                    // 500 is not a success code.
                    httpResponse.EnsureSuccessStatusCode();
                }
            }
            else
            {
                httpResponse.EnsureSuccessStatusCode();
            }
        }
    }
}
