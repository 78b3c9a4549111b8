/*
 * OnAuthorization reads the request's Authorization header and answers 401 with a Basic challenge
 * unless the scheme is Basic, in any letter case, and IsAuthorized accepts the header's parameter.
 * IsAuthorized Base64-decodes that parameter as UTF-8 and treats bad Base64 as a failed login.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace CylinderRegisterAPI.Authentication
{
    /// <summary>
    /// HTTP Basic authentication: the action runs only for the user name and password in Web.config appSettings.
    /// </summary>
    public class BasicAuthentication : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            AuthenticationHeaderValue authorization = actionContext.Request.Headers.Authorization;
            if (authorization == null || !string.Equals(authorization.Scheme, "Basic", StringComparison.OrdinalIgnoreCase) || !IsAuthorized(authorization.Parameter))
            {
                // Web API stops here only because Response is set; while it stays null, the action
                // runs.
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                actionContext.Response.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Basic"));
            }
        }

        private static bool IsAuthorized(string parameter)
        {
            string credentials;
            try
            {
                // A missing parameter decodes to an empty string, which has no colon and so fails.
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(parameter ?? ""));
            }
            catch (FormatException)
            {
                return false;
            }
            // The split is at the first colon, so the password may hold colons: "ann:a:b" gives
            // user "ann" and password "a:b".
            int colon = credentials.IndexOf(':');
            return colon >= 0
                && credentials.Substring(0, colon) == ConfigurationManager.AppSettings["BasicAuthUserName"]
                && credentials.Substring(colon + 1) == ConfigurationManager.AppSettings["BasicAuthPassword"];
        }
    }
}
