/*
 * Drives the cylinder actions over HTTP and checks both the JSON replies and the rows they leave
 * in the database. The constructor empties the database and seeds two cylinders: G100 without a QR
 * code and G200 with QR200. Every test therefore starts from the same state. Booking and TwoLines
 * build the request bodies for the booking tests.
 */
using System.Net;

namespace CylinderRegisterAPI.Tests;

public class CylinderTests
{
    public CylinderTests()
    {
        // xUnit builds a new instance for each test, so this reset runs before every test.
        Db.Clear();
        Db.Insert("Cylinder_Master", new { GALTETRACode = "G100", Capacity = "47 kg", Make = "Acme", MfgDate = "2020-05-01", ServiceOfCylinder = "Oxygen" });
        Db.Insert("Cylinder_Master", new { GALTETRACode = "G200", Capacity = "47 kg", Make = "Acme", MfgDate = "2021-06-02", ServiceOfCylinder = "Oxygen", QRCode = "QR200" });
    }

    [Fact]
    public async Task OnlyAnUntaggedCylinderIsFoundBySerial()
    {
        var untagged = await Api.Post("Cylinder/GetCylinder", new { Slno = "G100" });
        var tagged = await Api.Post("Cylinder/GetCylinder", new { Slno = "G200" });
        var unknown = await Api.Post("Cylinder/GetCylinder", new { Slno = "G999" });

        // The stored MfgDate 2020-05-01 comes back day first as 01-05-2020. G200 is refused like
        // the unknown G999 because it already carries a QR code.
        Assert.Equal("MSPLS00", (string?)untagged.Body!["Status"]);
        var product = untagged.Body["product"]![0]!;
        Assert.Equal("G100", (string?)product["CylinderSLno"]);
        Assert.Equal("01-05-2020", (string?)product["MfgDate"]);
        Assert.Equal("Oxygen", (string?)product["ServiceOfCylinder"]);
        Assert.Equal("MSPLE02", (string?)tagged.Body!["Status"]);
        Assert.Equal("MSPLE02", (string?)unknown.Body!["Status"]);
    }

    [Fact]
    public async Task TaggingStoresTheQrCodeOnAKnownSerialOnly()
    {
        var tagged = await Api.Post("Cylinder/TagCylinder", new { UserID = "S1", GaltetraSlno = "G100", QRCode = "QR100" });
        var unknown = await Api.Post("Cylinder/TagCylinder", new { UserID = "S1", GaltetraSlno = "G999", QRCode = "QR999" });

        // This action reports under StatusID, where GetCylinder uses Status.
        Assert.Equal("MSPLS00", (string?)tagged.Body!["StatusID"]);
        // TagAssignBY must hold the UserID of the request, S1.
        var row = Db.Query("SELECT QRCode, TagAssignBY FROM Cylinder_Master WHERE GALTETRACode = 'G100'").Single();
        Assert.Equal(("QR100", "S1"), (row["QRCode"], row["TagAssignBY"]));
        Assert.Equal("MSPLE08", (string?)unknown.Body!["StatusID"]);
    }

    /// <summary>
    /// Two request lines, used as the default ReqCylinder of Booking and indexed directly in the
    /// refusal test.
    /// </summary>
    static readonly object[] TwoLines = { new { Commodity = "1", CylinderType = "2", RequestedQty = "3" }, new { Commodity = "2", CylinderType = "1", RequestedQty = "1" } };

    /// <summary>
    /// Builds a booking for customer C1 with the delivery date given as text. A null lines argument
    /// selects TwoLines, while a given array may carry null entries.
    /// </summary>
    static object Booking(string date, object?[]? lines = null) => new
    {
        UserId = "C1", Mode = "Road", ReturnQty = "2", ExpDateOfDelivery = date, CustomerCylinderAvailable = "Yes", ReqCylinder = lines ?? TwoLines,
    };

    [Fact]
    public async Task BookingsAreNumberedPerYearWithTheirLines()
    {
        // Booking numbers take the current year, not the year of the delivery date. The first
        // booking after Clear is that year followed by 0001.
        string year = DateTime.Now.Year.ToString();

        var first = await Api.Post("Cylinder/BookCylinder", Booking("20-12-2026"));
        var second = await Api.Post("Cylinder/BookCylinder", Booking("21-12-2026"));
        var badDate = await Api.Post("Cylinder/BookCylinder", Booking("2026-12-22"));
        // Only this call passes authorization: null, and it must get 401.
        var anonymous = await Api.Post("Cylinder/BookCylinder", Booking("22-12-2026"), authorization: null);

        Assert.Equal(year + "0001", (string?)first.Body!["BookingNumber"]);
        Assert.Equal(year + "0002", (string?)second.Body!["BookingNumber"]);
        var order = Db.Query("SELECT CustomerID, EDD, IsCustomerCylinder FROM GasOrder_Master WHERE OrderID = @id", ("@id", year + "0001")).Single();
        // The delivery date 20-12-2026 is stored as 2026-12-20, and CustomerCylinderAvailable Yes
        // is stored as True.
        Assert.Equal(("C1", "2026-12-20", "True"), (order["CustomerID"], order["EDD"], order["IsCustomerCylinder"]));
        Assert.Equal(2, Db.Query("SELECT * FROM Order_Details WHERE OrderID = @id AND Source = 'Application'", ("@id", year + "0002")).Count);
        Assert.Equal(HttpStatusCode.BadRequest, badDate.Status);
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Status);
        // Two orders in all shows that the refused date and the anonymous call left no order.
        Assert.Equal(2, Db.Query("SELECT * FROM GasOrder_Master").Count);
    }

    [Fact]
    public async Task BookingsMadeAtOnceGetDistinctNumbers()
    {
        // Eight bookings are posted at once, and each must get its own number and its own order
        // row.
        var replies = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Api.Post("Cylinder/BookCylinder", Booking("20-12-2026"))));

        Assert.Equal(8, replies.Select(r => (string?)r.Body!["BookingNumber"]).Distinct().Count());
        Assert.Equal(8, Db.Query("SELECT DISTINCT OrderID FROM GasOrder_Master").Count);
    }

    [Fact]
    public async Task BookingWhoseLinesCannotBeStoredIsRefusedAndLeavesNoOrder()
    {
        // Written as JSON text so that ReqCylinder is absent altogether.
        var noLines = await Api.Post("Cylinder/BookCylinder", """{"UserId":"C1","Mode":"Road","ReturnQty":"2","ExpDateOfDelivery":"20-12-2026"}""");
        var emptyLine = await Api.Post("Cylinder/BookCylinder", Booking("20-12-2026", new[] { TwoLines[0], null }));

        Assert.Equal((HttpStatusCode.BadRequest, HttpStatusCode.BadRequest), (noLines.Status, emptyLine.Status));
        // Neither refused booking may leave a master row or any detail row.
        Assert.Empty(Db.Query("SELECT * FROM GasOrder_Master"));
        Assert.Empty(Db.Query("SELECT * FROM Order_Details"));
    }
}
