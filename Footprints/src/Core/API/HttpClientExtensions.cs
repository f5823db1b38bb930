/*
 * Creates HttpClient instances preset with a base address and a JSON Accept header, and adds
 * extension methods that send payloads as JSON and read reply bodies back into a requested type.
 * The Settings property builds a fresh serializer configuration with three custom converters on
 * every access. That same configuration is used both to serialize outgoing payloads and to
 * deserialize replies. Each verb turns an HTTP 401 into an UnauthorizedAccessException before the
 * body is read. PostJsonAsync delegates sending and the 401 check to PostJsonForResponseAsync.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;
using System.Text;
using System.Collections.Generic;
using Footprints.Payload.JsonConverters;

namespace Footprints.Core.API
{
	public static class HttpClientExtensions
	{
		/// <summary>
		/// Gets the settings.
		/// </summary>
		/// <value>The settings.</value>
		public static JsonSerializerSettings Settings
		{
			// A new settings object is built on every access, so changes made to one returned
			// instance never carry over to later calls.
			get
			{
				return new JsonSerializerSettings
				{
					Converters = new List<JsonConverter>
					{
						new QuestionConverter(),
						new ConditionConverter(),
						new QuestionAnswerConverter()
					}
				};
			}
		}

		/// <summary>
		/// Posts the json async.
		/// </summary>
		/// <returns>The json async.</returns>
		/// <param name="self">Self.</param>
		/// <param name="url">URL.</param>
		/// <param name="payload">Payload.</param>
		/// <typeparam name="V">The 1st type parameter.</typeparam>
		public static async Task<V> PostJsonAsync<V>( this HttpClient self, string url, object payload)
		{
			var response = await self.PostJsonForResponseAsync(url, payload);

			// Only 401 is rejected upstream, so an error body with any other status is still
			// handed to the deserializer as if it were a V.
			return JsonConvert.DeserializeObject<V>(await response.Content.ReadAsStringAsync(), Settings);
		}

		/// <summary>
		/// Posts the payload as JSON and hands back the response itself, for callers that only
		/// check its status.
		/// </summary>
		public static async Task<HttpResponseMessage> PostJsonForResponseAsync( this HttpClient self, string url, object payload)
		{
			// The payload goes through the same converters used to read replies, so converted
			// types are written in the shape they are read back in.
			var content = new StringContent(JsonConvert.SerializeObject(payload, Settings), Encoding.UTF8, "application/json");
			var response = await self.PostAsync(url, content);
			// Every status other than 401, including other 4xx and 5xx codes, is returned
			// unchanged, and the caller must inspect it.
			if((int)response.StatusCode == 401)
			{
				throw new UnauthorizedAccessException();
			}

			return response;
		}

		public static async Task<V> GetJsonAsync<V>( this HttpClient self, string url )
		{
			var response = await self.GetAsync(url);
			if((int)response.StatusCode == 401)
			{
				throw new UnauthorizedAccessException();
			}

			return JsonConvert.DeserializeObject<V>(await response.Content.ReadAsStringAsync(), Settings);

		}


		public static async Task<V>PutJsonAsync<V>(this HttpClient self, string url, object payload)
		{
			var content = new StringContent(JsonConvert.SerializeObject(payload, Settings), Encoding.UTF8, "application/json");
			var response = await self.PutAsync(url, content);
			if((int)response.StatusCode == 401)
			{
				throw new UnauthorizedAccessException();
			}

			return JsonConvert.DeserializeObject<V>(await response.Content.ReadAsStringAsync(), Settings);
		}

		public static async Task<V> DeleteJsonAsync<V>(this HttpClient self, string url)
		{
			var response = await self.DeleteAsync(url);
			if((int)response.StatusCode == 401)
			{
				throw new UnauthorizedAccessException();
			}

			return JsonConvert.DeserializeObject<V>(await response.Content.ReadAsStringAsync(), Settings);
		}

		/// <summary>
		/// Instance the specified baseUrl.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="baseUrl">Base URL.</param>
		public static HttpClient Instance( string baseUrl = null)
		{
			// Requests go through ModernHttpClient's NativeMessageHandler, with client
			// certificates chosen automatically.
			var handler = new NativeMessageHandler { ClientCertificateOptions = ClientCertificateOption.Automatic };

			var client = new HttpClient(handler);
			// A null baseUrl falls back to ApiConfig.BaseUrl, and relative paths such as
			// "v2/lookup/" passed to the extension methods resolve against this address.
			if( baseUrl != null ) client.BaseAddress = new Uri(baseUrl);
			else client.BaseAddress = new Uri( ApiConfig.BaseUrl );
			// Clearing the Accept list first leaves application/json as the only accepted media
			// type.
			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add( new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

			return client;
		}
	}
}
