/*
 * Checks the Basic authentication guard on a protected action: every wrong or absent credential
 * gets 401 with a Basic challenge, and the right one gets past the guard.
 */
using System.Net;
using System.Text;

namespace CylinderRegisterAPI.Tests;

public class AuthenticationTests
{
    static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    [Fact]
    public async Task GuardedActionRefusesCallersWithoutTheApiCredentials()
    {
        string user = Api.Setting("BasicAuthUserName"), password = Api.Setting("BasicAuthPassword");
        // Cases are no header, a Basic value that is not base64, the right credentials under the
        // Bearer scheme, a wrong password and a wrong user name.
        string?[] refused = { null, "Basic not-base64!", "Bearer " + Base64(Api.Credentials), "Basic " + Base64(user + ":wrong"), "Basic " + Base64("wrong:" + password) };

        foreach (string? authorization in refused)
        {
            var reply = await Api.Post("Complaint/RegisterComplaint", new { }, authorization);

            Assert.Equal(HttpStatusCode.Unauthorized, reply.Status);
            Assert.Equal("Basic", reply.WwwAuthenticate);
        }
    }

    [Fact]
    public async Task RightCredentialsReachTheAction()
    {
        var reply = await Api.Post("Complaint/RegisterComplaint", new { });

        // An empty body is refused with 400, not 401, which shows that the credentials passed and
        // the action itself ran.
        Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
    }
}
