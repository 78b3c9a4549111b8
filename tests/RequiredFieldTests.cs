/*
 * Checks that each listed action answers 400 when its body lacks a field the action needs, or
 * sends TicketNo empty. No rows are seeded for these cases.
 */
using System.Net;

namespace CylinderRegisterAPI.Tests;

public class RequiredFieldTests
{
    [Theory]
    [InlineData("Complaint/getAllComplaintDetailsCustomerWise", "{}")]
    [InlineData("Complaint/getComplaintDetailsWithId", """{"TicketNo":""}""")]
    [InlineData("CustomerDetails/getAllOrderDetailsCustomerWise", "{}")]
    [InlineData("CustomerDetails/getAllOrderDetailsOIDWise", "{}")]
    [InlineData("Cylinder/GetCylinder", "{}")]
    [InlineData("Cylinder/TagCylinder", """{"UserID":"S1","GaltetraSlno":"G100"}""")]
    [InlineData("Cylinder/BookCylinder", """{"UserId":"C1","Mode":"Road"}""")]
    [InlineData("Delivery/getAllDeliveryDetailsUserwise", "{}")]
    [InlineData("Delivery/getAllDeliveryDetailsOrderwise", """{"OrderID":"20260001"}""")]
    public async Task ActionAnswers400ToABodyLackingARequiredField(string action, string body)
    {
        // The body is sent as the given JSON text.
        var reply = await Api.Post(action, body);

        Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
    }
}
