using System.Net;

namespace CylinderRegisterAPI.Tests;

public class ComplaintTests
{
    public ComplaintTests() => Db.Clear();

    static void Complaint(string ticket, string customer, string raisedBy, string raisedDate, string attachment1 = "", string attachment2 = "", string attachment3 = "") =>
        Db.Insert("Complaint_Master", new
        {
            CustomerID = customer, TicketNo = ticket, IssueType = "Leak", ShortNote = "Valve leaks", Description = "Gas smell near the valve",
            RaisedBy = raisedBy, RaisedDate = raisedDate, Attachment1 = attachment1, Attachment2 = attachment2, Attachment3 = attachment3, Status = "1",
        });

    [Fact]
    public async Task UserComplaintsComeNewestFirstWithTheirDates()
    {
        Complaint("GALTETRA20260001", "C1", "C1", "2026-03-05 10:15:00");
        Complaint("GALTETRA20260002", "C2", "C2", "2026-03-06 11:00:00");
        Complaint("GALTETRA20260003", "C1", "S1", "2026-04-07 09:30:00");

        var mine = await Api.Post("Complaint/getAllComplaintDetailsCustomerWise", new { UserID = "C1" });
        var none = await Api.Post("Complaint/getAllComplaintDetailsCustomerWise", new { UserID = "C9" });

        Assert.Equal("MSPLS00", (string?)mine.Body!["StatusCode"]);
        var details = mine.Body["CompalintDetails"]!.AsArray();
        Assert.Equal(new[] { "GALTETRA20260003", "GALTETRA20260001" }, details.Select(d => (string?)d!["TicketNo"]));
        Assert.Equal(new[] { "07-04-2026", "05-03-2026" }, details.Select(d => (string?)d!["RaiseDate"]));
        Assert.Equal("MSPLE02", (string?)none.Body!["StatusCode"]);
    }

    [Fact]
    public async Task ComplaintDetailsNameCustomerAndRaiserAndLinkPresentImages()
    {
        Db.Insert("Customer_Master", new { UserID = "C1", CustomerName = "Asha Gas Works", CustomerCode = "AGW", CStatus = "4", Status = "True" });
        Db.Insert("Login_Master", new { UserID = "S1", UserName = "Ravi Staff", UserType = "4" });
        Complaint("GALTETRA20260001", "C1", "S1", "2026-03-05 10:15:00", "Image1.jpg", "", "Image3.jpg");

        var reply = await Api.Post("Complaint/getComplaintDetailsWithId", new { TicketNo = "GALTETRA20260001" });

        var detail = reply.Body!["ComplaintD"]![0]!;
        Assert.Equal("Asha Gas Works", (string?)detail["CustomerName"]);
        Assert.Equal("Ravi Staff", (string?)detail["RaisedBy"]);
        Assert.Equal("05-03-2026", (string?)detail["RaisedOn"]);
        Assert.EndsWith("/GALTETRA20260001/Image1.jpg", (string?)detail["IssueImage1"]);
        Assert.Equal("", (string?)detail["IssueImage2"]);
        Assert.EndsWith("/GALTETRA20260001/Image3.jpg", (string?)detail["IssueImage3"]);
    }

    [Fact]
    public async Task CustomerListHoldsOnlyActiveApprovedCustomers()
    {
        Db.Insert("Customer_Master", new { UserID = "C1", CustomerName = "Asha Gas Works", CustomerCode = "AGW", CStatus = "4", Status = "True" });
        Db.Insert("Customer_Master", new { UserID = "C2", CustomerName = "Pending Ltd", CustomerCode = "PL", CStatus = "3", Status = "True" });
        Db.Insert("Customer_Master", new { UserID = "C3", CustomerName = "Closed Ltd", CustomerCode = "CL", CStatus = "4", Status = "False" });

        var reply = await Api.Post("Complaint/getAllCustomerDetail", new { });

        Assert.Equal(HttpStatusCode.OK, reply.Status);
        var customer = Assert.Single(reply.Body!["CustomerDetails"]!.AsArray())!;
        Assert.Equal("C1", (string?)customer["CustomerCode"]);
        Assert.Equal("Asha Gas Works(AGW)", (string?)customer["CustomerName"]);
    }
}
