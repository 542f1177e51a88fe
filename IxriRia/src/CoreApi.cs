/*
 * Wraps a remote push-notification HTTP service. Each public method picks an endpoint and may fill
 * in default or reshaped form fields through the Fix helpers. It then passes the fields through
 * graph, which checks that an AppId and credentials are set, to sendPosthttp. sendPosthttp
 * form-encodes the fields together with AppId, adds Basic authorization built from the shared
 * credentials, POSTs the form and parses the reply as a JSON object. List methods return the array
 * under the reply's "d" key, or null; send and delete methods return the object nested under "d"
 * and the endpoint's own name.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Text;
namespace IxriRia
{
    public class CoreApi
    {
        /// <summary>
        /// Read on every request to build the Authorization header, so changing it after
        /// construction affects later calls.
        /// </summary>
        public Credentials credentials;
        private static readonly String USER_AGENT = "puship-java-1.2.2";
        /// <summary>
        /// The environment variable, when set, replaces the default base URL; endpoint names such
        /// as "GetDevicesPost?$format=json" are appended to it directly, so the value needs its
        /// trailing slash.
        /// </summary>
        private static readonly String API_URL = Environment.GetEnvironmentVariable("IXRIRIA_API_URL") ?? "http://puship.cloudapp.net/ServiceAPIAuth/PushipAPI.svc/";
        public string AppId = "";
        public CoreApi(String AppId, Credentials credentials)
        {
            this.AppId = AppId;
            this.credentials = credentials;
        }
        /// <summary>
        /// Guards every endpoint call: an AppId that is null, empty or only whitespace, or a null
        /// credentials object, throws before any request is built. Calling sendPosthttp directly
        /// does not run these checks.
        /// </summary>
        private Task<JObject> graph(String method, Dictionary<String, Object> param)
        {
            if (String.IsNullOrWhiteSpace(AppId))
            {
                throw new Exception("AppId cannot be null.");
            }
            if (credentials == null)
            {
                throw new Exception("Credentials cannot be null.");
            }
            return sendPosthttp(method, param);
        }
        public async Task<JObject> sendPosthttp(string method, Dictionary<String, Object> param)
        {
            String url = API_URL + method;

            // Create the request and form data
            using HttpClient httpClient = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, url);
            // AppId is always sent first; a caller field also named "AppId" is added as a second
            // pair rather than replacing it.
            List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>();
            data.Add(new KeyValuePair<string, string>("AppId", AppId));
            foreach (KeyValuePair<String, Object> item in param)
            {
                String val;
                // A string is not an IEnumerable<string>, so plain strings take the ToString
                // branch; a List<string> { "a", "b" } becomes the JSON array text ["a","b"]. A
                // null value reaches ToString and throws.
                IEnumerable<string> arr = item.Value as IEnumerable<string>;
                if (arr != null)
                {
                    val = new JArray(arr).ToString();
                }
                else
                {
                    val = item.Value.ToString();
                }
                data.Add(new KeyValuePair<string, string>(item.Key, val));
            }
            request.Content = new FormUrlEncodedContent(data);

            // For Username "u" and Password "p", "u:p" is UTF-8 encoded and Base64-encoded, which
            // gives the header "Basic dTpw".
            String Cred = credentials.Username + ":" + credentials.Password;
            String Auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Cred));

            request.Headers.Add("Authorization", Auth);
            request.Headers.Add("User-Agent", USER_AGENT);
            request.Headers.Add("Accept-Language", "en-US,en;q=0.5");

            // Execute http request
            using var response = await httpClient.SendAsync(request);
            String responseText = await response.Content.ReadAsStringAsync();
            // The body is parsed whatever the HTTP status, so a reply that is not a JSON object
            // makes JObject.Parse throw.
            return JObject.Parse(responseText);
        }
        public async Task<JArray> GetDevices()
        {
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            // Without caller parameters, only the paging defaults Limit 5 and Offset 0 are sent.
            param = FixLimitOffSet(param);
            JObject json = await graph("GetDevicesPost?$format=json", param);
            JArray arr = null;
            if (json.GetValue("d") != null)
            {
                arr = (JArray)json.GetValue("d");
            }
            return arr;
        }
        public async Task<JArray> GetDevices(Dictionary<String, Object> param)
        {
            // FixLatitude runs before FixLimitOffSet; both modify the caller's dictionary, so the
            // same dictionary reused in a second call already holds the added keys.
            param = FixLatitude(param);
            param = FixLimitOffSet(param);
            JObject json = await graph("GetDevicesPost?$format=json", param);
            JArray arr = null;
            if (json.GetValue("d") != null)
            {
                arr = (JArray)json.GetValue("d");
            }
            return arr;
        }
        public async Task<JArray> GetAppTagFilters(Dictionary<String, Object> param)
        {
            JObject json = await graph("GetAppTagFiltersPost?$format=json", param);
            JArray arr = null;
            if (json.GetValue("d") != null)
            {
                arr = (JArray)json.GetValue("d");
            }
            return arr;
        }
        public async Task<JArray> GetPushMessages(Dictionary<String, Object> param)
        {
            param = FixLatitude(param);
            param = FixLimitOffSet(param);
            JObject json = await graph("GetPushMessagesPost?$format=json", param);
            JArray arr = null;
            if (json.GetValue("d") != null)
            {
                arr = (JArray)json.GetValue("d");
            }
            return arr;
        }
        public async Task<JArray> GetPushMessagesByDevice(Dictionary<String, Object> param)
        {
            param = FixLimitOffSet(param);
            JObject json = await graph("GetPushMessagesByDevicePost?$format=json", param);
            JArray arr = null;
            if (json.GetValue("d") != null)
            {
                arr = (JArray)json.GetValue("d");
            }
            return arr;
        }
        public async Task<JObject> DeletePushMessages(Dictionary<String, Object> param)
        {
            JObject obj = await graph("DeletePushMessagesPost?$format=json", param);
            if (obj != null)
            {
                // The reply nests the result as d -> DeletePushMessagesPost, and both casts assume
                // that shape.
                obj = (JObject)((JObject)obj.GetValue("d")).GetValue("DeletePushMessagesPost");
            }
            return obj;
        }

        public async Task<JObject> SendPushMessage(Dictionary<String, Object> param)
        {
            param = FixLatitude(param);
            // Any platform flag the caller leaves out is sent as "False", so only flags the caller
            // sets explicitly can enable a platform.
            param = FixPlatform(param);
            JObject obj = await graph("SendPushMessagePost?$format=json", param);
            if (obj != null)
            {
                obj = (JObject)((JObject)obj.GetValue("d")).GetValue("SendPushMessagePost");
            }
            return obj;
        }
        public async Task<JObject> SendPushMessageByDevice(Dictionary<String, Object> param)
        {
            JObject obj = await graph("SendPushMessageByDevicePost?$format=json", param);
            if (obj != null)
            {
                obj = (JObject)((JObject)obj.GetValue("d")).GetValue("SendPushMessageByDevicePost");
            }
            return obj;
        }
        /// <summary>
        /// Existing Limit or Offset values are kept whatever their type; only missing keys receive
        /// the string defaults.
        /// </summary>
        private Dictionary<String, Object> FixLimitOffSet(Dictionary<String, Object> param)
        {
            if (!param.ContainsKey("Limit"))
            {
                param.Add("Limit", "5");
            }
            if (!param.ContainsKey("Offset"))
            {
                param.Add("Offset", "0");
            }
            return param;
        }
        private Dictionary<String, Object> FixPlatform(Dictionary<String, Object> param)
        {
            if (!param.ContainsKey("SendIOS"))
            {
                param.Add("SendIOS", "False");
            }
            if (!param.ContainsKey("SendAndroid"))
            {
                param.Add("SendAndroid", "False");
            }
            if (!param.ContainsKey("SendBB"))
            {
                param.Add("SendBB", "False");
            }
            if (!param.ContainsKey("SendWP"))
            {
                param.Add("SendWP", "False");
            }
            return param;
        }
        /// <summary>
        /// Only when all four corner values are present, for example P1Latitude 45.1 and
        /// P1Longitude 9.2, are they merged into ParamM1 "45.1|9.2" and ParamM2, and the four
        /// original keys are removed. If any corner is missing, the dictionary is returned
        /// unchanged and the corners present are sent as they are.
        /// </summary>
        private Dictionary<String, Object> FixLatitude(Dictionary<String, Object> param)
        {
            Object P1Latitude = null;
            if (param.ContainsKey("P1Latitude"))
            {
                P1Latitude = param["P1Latitude"];
            }

            Object P1Longitude = null;
            if (param.ContainsKey("P1Longitude"))
            {
                P1Longitude = param["P1Longitude"];
            }

            Object P2Latitude = null;
            if (param.ContainsKey("P2Latitude"))
            {
                P2Latitude = param["P2Latitude"];
            }

            Object P2Longitude = null;
            if (param.ContainsKey("P2Longitude"))
            {
                P2Longitude = param["P2Longitude"];
            }

            if (P1Latitude != null && P1Longitude != null && P2Latitude != null && P2Longitude != null)
            {
                // Dictionary.Add throws if the caller has already supplied ParamM1 or ParamM2.
                param.Add("ParamM1", P1Latitude + "|" + P1Longitude);
                param.Add("ParamM2", P2Latitude + "|" + P2Longitude);
                param.Remove("P1Latitude");
                param.Remove("P1Longitude");
                param.Remove("P2Latitude");
                param.Remove("P2Longitude");
            }

            return param;
        }
    }
}
