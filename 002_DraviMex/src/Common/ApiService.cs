/*
 * Wraps HTTP calls to one fixed REST base address using RestSharp, with Newtonsoft.Json for bodies
 * and results. Every method builds a fresh client for the joined address, asks for JSON and adds a
 * bearer Authorization header from the token. It then branches on the status code: 200 yields the
 * deserialized body, 401 swaps Application.Current.MainPage for a new MainPage and returns
 * default, and other codes throw an Exception whose message is the raw response body. No state is
 * kept between calls, so each request stands alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using Xamarin.Forms;

namespace DraviMex.Common
{
	public class ApiService
	{
		/// <summary>
		/// Sends body as JSON in a POST and maps the reply to T. A 200 with empty content gives
		/// default(T). A 400 is read as a JSON array of T whose first element is returned, or
		/// default(T) when the array is empty.
		/// </summary>
		public async Task<T> PostAPI<T>(string url, object body, string token = "")
        {
            try
            {
                string baseUrl = "https://api.example/mobilenew/";
                // The base address already ends in a slash, so one leading slash is stripped from
                // url to avoid a double slash: "/items/5" and "items/5" both give the base
                // followed by "items/5".
                var client = new RestClient(baseUrl + (url.StartsWith("/") ? url.Remove(0, 1) : url));
                var request = new RestRequest(Method.POST);
                request.AddHeader("Accept", "application/json");
                // A null or empty token sends no Authorization header, so the call goes out
                // without credentials.
                if (!string.IsNullOrEmpty(token))
                {
                    request.AddHeader("Authorization", string.Format("bearer {0}", token));
                }
                request.RequestFormat = DataFormat.Json;
                var json = JsonConvert.SerializeObject(body);
                request.AddJsonBody(json);

                var result = await client.ExecuteTaskAsync(request);
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    if (!string.IsNullOrEmpty(result.Content))
                        return JsonConvert.DeserializeObject<T>(result.Content);
                    else
                        return default(T);
                }
                else if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // On 401 the app root is replaced by a fresh MainPage, and callers get
                    // default(T) instead of an exception, so they must cope with a null or zero
                    // result.
                    Application.Current.MainPage = new MainPage();
                    return default(T);
                }
                else if (result.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Error replies are expected as a JSON array whose elements have the same
                    // shape as T, and only the first element is kept.
                    var errorContent = JsonConvert.DeserializeObject<List<T>>(result.Content);
                    return errorContent.FirstOrDefault();
                }
                else
                {
                    throw new Exception(result.Content);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// GETs url and deserializes the body into T, and an empty 200 body yields default(T).
        /// Unlike PostAPI, a 400 gets no special handling and throws like any other failure code.
        /// </summary>
        public async Task<T> GetApi<T>(string url, string token = "")
        {
            try
            {
                string baseUrl = "https://api.example/mobilenew/";
                var client = new RestClient(baseUrl + (url.StartsWith("/") ? url.Remove(0, 1) : url));
                var request = new RestRequest(Method.GET);
                request.AddHeader("Accept", "application/json");
                if (!string.IsNullOrEmpty(token))
                {
                    request.AddHeader("Authorization", string.Format("bearer {0}", token));
                }

                // The typed execute call also parses the body as a list of T, but only the raw
                // Content is used below, so T alone decides the shape of the result.
                var result = await client.ExecuteTaskAsync<List<T>>(request);

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    if (!string.IsNullOrEmpty(result.Content))
                        return JsonConvert.DeserializeObject<T>(result.Content);
                    else
                        return default(T);
                }
                else if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Application.Current.MainPage = new MainPage();
                    return default(T);
                }
                else
                {
                    throw new Exception(result.Content);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Uses the same request and status handling as GetApi but returns the raw JSON text
        /// instead of deserializing it, leaving parsing to the caller. It returns null for an empty
        /// 200 body or a 401, and T is used only by the typed execute call.
        /// </summary>
        public async Task<string> GetBudgetHistoryChartApi<T>(string url, string token = "")
        {
            try
            {
                string baseUrl = "https://api.example/mobilenew/";
                var client = new RestClient(baseUrl + (url.StartsWith("/") ? url.Remove(0, 1) : url));
                var request = new RestRequest(Method.GET);
                request.AddHeader("Accept", "application/json");
                if (!string.IsNullOrEmpty(token))
                {
                    request.AddHeader("Authorization", string.Format("bearer {0}", token));
                }

                var result = await client.ExecuteTaskAsync<List<T>>(request);

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    if (!string.IsNullOrEmpty(result.Content))
                        return result.Content;
                    else
                        return null;
                }
                else if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Application.Current.MainPage = new MainPage();
                    return null;
                }
                else
                {
                    throw new Exception(result.Content);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// PUTs body as JSON and deserializes any 200 reply into T, without the empty-content check
        /// that PostAPI makes.
        /// </summary>
        public async Task<T> PutApi<T>(string url, object body, string token = "")
        {
            try
            {
                string baseUrl = "https://api.example/mobilenew/";
                var client = new RestClient(baseUrl + (url.StartsWith("/") ? url.Remove(0, 1) : url));
                var request = new RestRequest(Method.PUT);
                request.AddHeader("Accept", "application/json");
                if (!string.IsNullOrEmpty(token))
                {
                    request.AddHeader("Authorization", string.Format("bearer {0}", token));
                }
                request.RequestFormat = DataFormat.Json;
                var json = JsonConvert.SerializeObject(body);
                request.AddJsonBody(json);

                var result = await client.ExecuteTaskAsync(request);
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<T>(result.Content);
                }
                else if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Application.Current.MainPage = new MainPage();
                    return default(T);
                }
                else
                {
                    throw new Exception(result.Content);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a DELETE with no body. With no try block here, failures from the request or from
        /// deserialization reach the caller directly.
        /// </summary>
        public async Task<T> DeleteApi<T>(string url,string token = "")
        {
            string baseUrl = "https://api.example/mobilenew/";
            var client = new RestClient(baseUrl + (url.StartsWith("/") ? url.Remove(0, 1) : url));
            var request = new RestRequest(Method.DELETE);
            request.AddHeader("Accept", "application/json");
            if (!string.IsNullOrEmpty(token))
            {
                request.AddHeader("Authorization", string.Format("bearer {0}", token));
            }
            request.RequestFormat = DataFormat.Json;
            var result = await client.ExecuteTaskAsync(request);
            if (result.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<T>(result.Content);
            }
            else if (result.StatusCode == HttpStatusCode.Unauthorized)
            {
                Application.Current.MainPage = new MainPage();
                return default(T);
            }
            else
            {
                throw new Exception(result.Content);
            }
        }

        /// <summary>
        /// Uploads one file as multipart form data together with extra form fields, then maps the
        /// reply the same way as the other methods.
        /// </summary>
        public async Task<T> FormPostApi<T>(string url, byte[] file, string fileName, System.Collections.Generic.List<FormData> body, string token = "")
        {
            try
            {
                string baseUrl = "https://api.example/mobilenew/";
                var client = new RestClient(baseUrl + (url.StartsWith("/") ? url.Remove(0, 1) : url));
                var request = new RestRequest(Method.POST);                
                request.AddHeader("content-type", "multipart/form-data");
                request.AddHeader("Accept", "application/json");
                // Unlike the other methods, this adds the Authorization header even when token is
                // empty.
                request.AddHeader("Authorization", string.Format("bearer {0}", token));
                // The file bytes go under the form field "File", with fileName as the part's file
                // name. Each FormData entry then becomes a separate form parameter built from its
                // Key and Value.
                request.AddFile("File", file, fileName);

                foreach (var item in body)
                {
                    request.AddParameter(item.Key, item.Value);
                }

                var result = await client.ExecuteTaskAsync(request);

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<T>(result.Content);
                }
                else if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Application.Current.MainPage = new MainPage();
                    return default(T);
                }
                else
                {
                    throw new Exception(result.Content);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
	}
}
