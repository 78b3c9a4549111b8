/*
 * End-to-end tests of the complaint endpoints. Each test clears the database, seeds rows through
 * Db or posts complaints through Api, then checks the JSON reply and, where it matters, the stored
 * rows and saved image files. Ticket numbers join GALTETRA, the year and a four-digit sequence.
 * Dates come back as day-month-year. The tests read and write the shared database and the image
 * folder named in Web.config, so they rely on the non-parallel setting in Api.cs.
 */
using System.Net;

namespace CylinderRegisterAPI.Tests;

public class ComplaintTests
{
    // a 1x1 JPEG
    const string Jpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAABAAEDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwDi6KKK+ZP3E//Z";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from empty tables.
    /// </summary>
    public ComplaintTests() => Db.Clear();

    /// <summary>
    /// Builds a new dictionary on each call, so a test can remove a field without affecting the
    /// others.
    /// </summary>
    static Dictionary<string, string> NewComplaint() =>
        new() { ["UserID"] = "C1", ["CustomerID"] = "C1", ["IssueCategory"] = "Leak", ["ShortNote"] = "Valve leaks", ["IssueDesc"] = "Gas smell near the valve" };

    /// <summary>
    /// Writes a complaint row straight into the table, bypassing the API. The attachment arguments
    /// are file names, and "" means no image.
    /// </summary>
    static void Complaint(string ticket, string customer, string raisedBy, string raisedDate, string attachment1 = "", string attachment2 = "", string attachment3 = "") =>
        Db.Insert("Complaint_Master", new
        {
            CustomerID = customer, TicketNo = ticket, IssueType = "Leak", ShortNote = "Valve leaks", Description = "Gas smell near the valve",
            RaisedBy = raisedBy, RaisedDate = raisedDate, Attachment1 = attachment1, Attachment2 = attachment2, Attachment3 = attachment3, Status = "1",
        });

    [Fact]
    public async Task ComplaintsGetTheNextTicketNumberAndKeepTheirImage()
    {
        Db.Insert("Customer_Master", new { UserID = "C1", CustomerName = "Asha Gas Works" });
        // With no tickets stored, the first registration this year gets GALTETRA plus the current
        // year plus 0001. The folder from an earlier run is deleted so that the file checked below
        // is written by this run.
        string ticket = "GALTETRA" + DateTime.Now.Year, folder = Path.Combine(Api.Setting("ComplaintImagesFolder"), ticket + "0001");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        var withImage = NewComplaint();
        withImage["Image1"] = Jpeg;

        var first = await Api.Post("Complaint/RegisterComplaint", withImage);
        var second = await Api.Post("Complaint/RegisterComplaint", NewComplaint());
        var details = await Api.Post("Complaint/getComplaintDetailsWithId", new { TicketNo = ticket + "0001" });

        Assert.Equal(ticket + "0001", (string?)first.Body!["TicketNumber"]);
        Assert.Equal(ticket + "0002", (string?)second.Body!["TicketNumber"]);
        byte[] saved = File.ReadAllBytes(Path.Combine(folder, "Image1.jpg"));
        // The first three and last two bytes are the JPEG start and end markers, which shows the
        // base64 image was decoded and stored whole rather than saved as text.
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, saved[..3]);
        Assert.Equal(new byte[] { 0xFF, 0xD9 }, saved[^2..]);
        var detail = details.Body!["ComplaintD"]![0]!;
        // Here RaisedBy resolves to the customer's name, because the complaint was raised by the
        // customer's own UserID C1.
        Assert.Equal("Asha Gas Works", (string?)detail["RaisedBy"]);
        Assert.EndsWith("/" + ticket + "0001/Image1.jpg", (string?)detail["IssueImage1"]);
        // Slots without an image come back as empty strings, not null or absent.
        Assert.Equal(("", ""), ((string?)detail["IssueImage2"], (string?)detail["IssueImage3"]));
    }

    [Fact]
    public async Task ComplaintsRegisteredAtOnceGetDistinctTicketNumbers()
    {
        // Eight registrations are sent at once, so any two that read the same last ticket number
        // would produce a duplicate.
        var replies = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Api.Post("Complaint/RegisterComplaint", NewComplaint())));

        Assert.Equal(8, replies.Select(r => (string?)r.Body!["TicketNumber"]).Distinct().Count());
    }

    [Theory]
    [InlineData("UserID")]
    [InlineData("IssueCategory")]
    [InlineData("ShortNote")]
    [InlineData("IssueDesc")]
    public async Task ComplaintLackingARequiredFieldIsRefusedAndNotStored(string lacking)
    {
        var complaint = NewComplaint();
        // Dropping a single required field, for example ShortNote, must give 400 and leave
        // Complaint_Master empty.
        complaint.Remove(lacking);

        var reply = await Api.Post("Complaint/RegisterComplaint", complaint);

        Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
        Assert.Empty(Db.Query("SELECT * FROM Complaint_Master"));
    }

    [Fact]
    public async Task UserComplaintsComeNewestFirstWithTheirDates()
    {
        Complaint("GALTETRA20260001", "C1", "C1", "2026-03-05 10:15:00");
        Complaint("GALTETRA20260002", "C2", "C2", "2026-03-06 11:00:00");
        // Complaint 0003 belongs to customer C1 but was raised by S1. Complaint 0002 belongs to
        // C2.
        Complaint("GALTETRA20260003", "C1", "S1", "2026-04-07 09:30:00");

        var mine = await Api.Post("Complaint/getAllComplaintDetailsCustomerWise", new { UserID = "C1" });
        var none = await Api.Post("Complaint/getAllComplaintDetailsCustomerWise", new { UserID = "C9" });

        Assert.Equal("MSPLS00", (string?)mine.Body!["StatusCode"]);
        var details = mine.Body["CompalintDetails"]!.AsArray();
        // C1 gets 0003 (2026-04-07) before 0001 (2026-03-05). 0003 is included although S1 raised
        // it, so matching is by customer, and 0002 is left out.
        Assert.Equal(new[] { "GALTETRA20260003", "GALTETRA20260001" }, details.Select(d => (string?)d!["TicketNo"]));
        // 2026-04-07 10:15 is shown as 07-04-2026, in day-month-year order with no time.
        Assert.Equal(new[] { "07-04-2026", "05-03-2026" }, details.Select(d => (string?)d!["RaiseDate"]));
        // MSPLS00 marks a list that was found, and MSPLE02 marks a user with no complaints.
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
        // RaisedBy S1 is not a customer, so the name comes from Login_Master's UserName.
        Assert.Equal("Ravi Staff", (string?)detail["RaisedBy"]);
        Assert.Equal("05-03-2026", (string?)detail["RaisedOn"]);
        Assert.EndsWith("/GALTETRA20260001/Image1.jpg", (string?)detail["IssueImage1"]);
        Assert.Equal("", (string?)detail["IssueImage2"]);
        Assert.EndsWith("/GALTETRA20260001/Image3.jpg", (string?)detail["IssueImage3"]);
    }

    [Fact]
    public async Task CustomerListHoldsOnlyActiveApprovedCustomers()
    {
        // C1 passes with the integer 1 as Status. C2 is left out because its CStatus is 3, and C3
        // because its Status is False.
        Db.Insert("Customer_Master", new { UserID = "C1", CustomerName = "Asha Gas Works", CustomerCode = "AGW", CStatus = "4", Status = 1 });
        Db.Insert("Customer_Master", new { UserID = "C2", CustomerName = "Pending Ltd", CustomerCode = "PL", CStatus = "3", Status = "True" });
        Db.Insert("Customer_Master", new { UserID = "C3", CustomerName = "Closed Ltd", CustomerCode = "CL", CStatus = "4", Status = "False" });

        var reply = await Api.Post("Complaint/getAllCustomerDetail", new { });

        Assert.Equal(HttpStatusCode.OK, reply.Status);
        var customer = Assert.Single(reply.Body!["CustomerDetails"]!.AsArray())!;
        Assert.Equal("C1", (string?)customer["CustomerCode"]);
        // CustomerCode carries the UserID C1, and the name shows the code in brackets, as in Asha
        // Gas Works(AGW).
        Assert.Equal("Asha Gas Works(AGW)", (string?)customer["CustomerName"]);
    }
}
