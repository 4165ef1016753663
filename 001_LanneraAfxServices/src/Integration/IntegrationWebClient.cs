/*
 * WebClient whose requests turn off Expect: 100-continue process-wide through the static
 * ServicePointManager and wait up to 300000 ms, five minutes, before timing out.
 */
using System;
using System.Net;

namespace Lannera.Afx.Services.Integration
{
    public class IntegrationWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            ServicePointManager.Expect100Continue = false;
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = 300000; 
            }
            return request;
        }
    }

}
