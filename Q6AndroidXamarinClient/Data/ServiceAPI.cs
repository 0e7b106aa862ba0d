/*
 * Sends requests to the Web API at UserInfo.APIurl, building each URL as base + controller + "/" +
 * action. PostWebApiUrl serializes an object into a JSON body and turns the reply into a
 * ReturnMessage. GetWebApiUrl sends the App login details as a percent-encoded JSON query
 * parameter and returns the raw response text. Both methods catch all exceptions, write them to
 * debug output and return a fallback value instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Models;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Q6AndroidXamarinClient.Data
{
    public class ServiceAPI : IServiceAPI
    {
        /// <summary>
        /// Percent-encodes every UTF-8 byte, letters and digits included, as "%" followed by its
        /// lowercase hex; for example "A" (byte 0x41) becomes "%41" and "é" (bytes C3 A9) becomes
        /// "%c3%a9".
        /// </summary>
        public static string UrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < byStr.Length; i++)
            {
                sb.Append(@"%" + Convert.ToString(byStr[i], 16));
            }
            return (sb.ToString());
        }
        public async Task<ReturnMessage> PostWebApiUrl(string ApiControl, string Action, Object obj)
        {
            // Fallback result: it keeps empty text and false when an exception is caught, and is
            // replaced with "faild"/false on a non-success status code.
            ReturnMessage message = new ReturnMessage("", false);
            string url = UserInfo.APIurl + ApiControl + "/" + Action;
            var uri = new Uri(url);
            System.Diagnostics.Debug.WriteLine("=================post url: " + url);
            try
            {
                var client = new HttpClient();
                var json = JsonConvert.SerializeObject(obj);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ReturnMessage>(responseContent);
                }
                else
                    message = new ReturnMessage("faild", false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("faild: " + ex.Message);
            }
            return message;

        }
        public async Task<string> GetWebApiUrl(string ApiControl, string Action, string id)
        {
            LoginDetail _LoginDetail = new LoginDetail() { CompanyID = App.CompanyID, WebApiTOKEN = App.WebApiTOKEN, Email = App.Email, Password = App.Password };
            var JsonLogin = JsonConvert.SerializeObject(_LoginDetail);
            // id is appended unencoded right after the encoded login value, so callers pass
            // already-formed pairs such as "&PageIndex=2".
            string url = string.Format("Jsonlogin={0}{1}", UrlEncode(JsonLogin), id);
            url = UserInfo.APIurl + ApiControl + "/" + Action + "?" + url;
            System.Diagnostics.Debug.WriteLine("================= url: " + UserInfo.APIurl + ApiControl + "/" + Action);
            try
            {
                var client = new HttpClient();
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();

                    return responseContent;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("faild: " + ex.Message);
            }
            // Reached on a non-success status or any caught exception, so callers must handle
            // null.
            return null;
        }
    }
}
