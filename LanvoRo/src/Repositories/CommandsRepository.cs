using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ObveBex.Models;

namespace LanvoRo.Repositories
{
    /// <summary>
    /// Talks to the Evravan web API of a company.
    /// </summary>
    public class CommandsRepository
    {
        /// <summary>
        /// Asks the company's ApiUrl with its ApiToken as a bearer token. True when the API accepts it,
        /// false when it refuses or cannot be reached.
        /// </summary>
        public async Task<bool> AuthenticateAsync(Company company)
        {
            try
            {
                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(HttpMethod.Get, company.ApiUrl))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", company.ApiToken);
                    using (var response = await client.SendAsync(request))
                    {
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
