/*
 * Contract for web API calls: post an object and get a ReturnMessage, or fetch raw JSON text by
 * controller and action.
 */
using System;
using System.Threading.Tasks;
using Q6AndroidXamarinClient.Models;

namespace Q6AndroidXamarinClient.Data
{
    public interface IServiceAPI
    {
        Task<ReturnMessage> PostWebApiUrl(string ApiControl, string Action, Object obj);

        Task<string> GetWebApiUrl(string ApiControl, string Action, string id);
    }
}
