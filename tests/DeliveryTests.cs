/*
 * Checks the delivery actions: listing a user's or an order's planned deliveries, and recording a
 * delivery. Recording must log each QR code, mark cylinders and plan rows, write a PDF challan,
 * mail it and post SAP lines. The constructor empties the database and seeds users D1, P1 and K1,
 * a vehicle for D1, customer C1, two orders with plan rows for today, and two tagged cylinders.
 * Side effects land in files under Api.RunFolder and the ChallanFolder setting, so tests count or
 * snapshot those files before each call.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CylinderRegisterAPI.Tests;

public class DeliveryTests
{
    /// <summary>
    /// Taken once when the class loads; every plan row gets this date as ExpDispatchDate.
    /// </summary>
    static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

    public DeliveryTests()
    {
        Db.Clear();
        Db.Insert("Login_Master", new { UserID = "D1", UserName = "Driver One", UserType = "2" });
        Db.Insert("Login_Master", new { UserID = "P1", UserName = "Dispatcher One", UserType = "3" });
        Db.Insert("Login_Master", new { UserID = "K1", UserName = "Store Keeper", UserType = "4" });
        Db.Insert("Vehicle_Master", new { VehicleNo = "KA01AB1234", DriverID = "D1" });
        Db.Insert("Customer_Master", new { UserID = "C1", CustomerName = "Asha", CompanyName = "Asha Gas Works Pvt", ContactNo = "9000000001" });
        Db.Insert("DeliveryLocation_Master", new { FullAddress = "12 Main Road, Sample Town" });
        Db.Insert("Comodity_Master", new { Comodity = "Oxygen" });
        Db.Insert("CylinderType_Master", new { CylinderType = "47 L" });
        Db.Insert("GasOrder_Master", new { OrderID = "20260001", CustomerID = "C1", Status = "1" });
        Db.Insert("GasOrder_Master", new { OrderID = "20260002", CustomerID = "C1", Status = "1" });
        // Order 20260001 has two lots, of 2 and 1 cylinders, with driver D1 and vehicle
        // KA01AB1234. Order 20260002 has one lot of 4 with NA for driver and vehicle.
        Plan("20260001", "L1", "2", "D1", "KA01AB1234", "3");
        Plan("20260001", "L2", "1", "D1", "KA01AB1234", "3");
        Plan("20260002", "L1", "4", "NA", "NA", "2");
        Db.Insert("Cylinder_Master", new { GALTETRACode = "G100", Capacity = "47 L", ServiceOfCylinder = "Oxygen", QRCode = "QR100" });
        Db.Insert("Cylinder_Master", new { GALTETRACode = "G200", Capacity = "47 L", ServiceOfCylinder = "Oxygen", QRCode = "QR200" });
    }

    /// <summary>
    /// Every plan row sends 1 for commodity, cylinder type and location. It sets DeliverQty and
    /// GALTETRACylinderQty both to quantity and CustomerCylinderQty to 0.
    /// </summary>
    static void Plan(string order, string lot, string quantity, string driver, string vehicle, string status) =>
        Db.Insert("DeliveryPlan_Master", new
        {
            OrderID = order, LotNo = lot, Comodity = "1", CylnderType = "1", DeliverQty = quantity, GALTETRACylinderQty = quantity, CustomerCylinderQty = "0",
            CustomerLocationID = "1", ExpDispatchDate = Today, DriverName = driver, VehicleNo = vehicle, Status = status,
        });

    /// <summary>
    /// D1 delivers both seeded QR codes against the given order; a null order is used to test
    /// refusal.
    /// </summary>
    static object Delivery(string? order) => new
    {
        UserId = "D1", OrderID = order, Comodity = "1", CylinderType = "1", DeliverQRCode = new[] { new { QRCode = "QR100" }, new { QRCode = "QR200" } },
    };

    [Fact]
    public async Task DriverAndDispatcherSeeTheirDeliveriesForToday()
    {
        var driver = await Api.Post("Delivery/getAllDeliveryDetailsUserwise", new { UserID = "D1" });
        var dispatcher = await Api.Post("Delivery/getAllDeliveryDetailsUserwise", new { UserID = "P1" });

        var mine = Assert.Single(driver.Body!["DeliveryDetails"]!.AsArray())!;
        // D1 sees order 20260001 once, with TotalQty 3 from its lots 2 and 1 added together. P1
        // sees only 20260002, the lot with NA for driver.
        Assert.Equal(("20260001", "3", "12 Main Road, Sample Town"), ((string?)mine["OrderID"], (string?)mine["TotalQty"], (string?)mine["CustomerAddress"]));
        var open = Assert.Single(dispatcher.Body!["DeliveryDetails"]!.AsArray())!;
        Assert.Equal(("20260002", "4"), ((string?)open["OrderID"], (string?)open["TotalQty"]));
    }

    [Fact]
    public async Task OrderwiseListSumsAnOrdersLinesPerCommodityAndType()
    {
        var reply = await Api.Post("Delivery/getAllDeliveryDetailsOrderwise", new { UserID = "D1", OrderID = "20260001" });
        // D1 asking about 20260002, whose plan row names no driver, must get MSPLE02 under
        // StatusCode.
        var none = await Api.Post("Delivery/getAllDeliveryDetailsOrderwise", new { UserID = "D1", OrderID = "20260002" });

        var line = Assert.Single(reply.Body!["DeliveryODetails"]!.AsArray())!;
        // Both lots share commodity 1 and type 1, so they fold into one line of 2 + 1 = 3, with
        // names taken from the master tables.
        Assert.Equal(("Oxygen", "47 L", "3"), ((string?)line["Comodity"], (string?)line["CylinderType"], (string?)line["TotalQty"]));
        // ContactPerson carries the customer's CompanyName, not CustomerName.
        Assert.Equal("Asha Gas Works Pvt", (string?)line["ContactPerson"]);
        Assert.Equal("MSPLE02", (string?)none.Body!["StatusCode"]);
    }

    [Fact]
    public async Task UserwiseListRefusesAUserWhoIsNeitherDriverNorDispatcher()
    {
        // K1 has UserType 4, unlike D1 (2) and P1 (3).
        var reply = await Api.Post("Delivery/getAllDeliveryDetailsUserwise", new { UserID = "K1" });

        Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
    }

    [Fact]
    public async Task RecordingADeliveryLogsItAndMakesTheChallan()
    {
        string folder = Api.Setting("ChallanFolder");
        // The new challan is expected to be named after the file count plus one. With 7 files
        // there, before + 1 + ".pdf" gives 8.pdf, because the addition is done before the text is
        // joined.
        int before = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length;

        var reply = await Api.Post("Delivery/updateDeliverSlno", Delivery("20260001"));

        Assert.Equal("MSPLS00", (string?)reply.Body!["StatusCode"]);
        var log = Db.Query("SELECT QRCode, VehicleNo, CustomerID, MailSendStatus FROM CylinderTransaction_Log ORDER BY QRCode");
        // One log row per QR code, sorted by QRCode so the order is fixed. Each row carries the
        // plan's vehicle, the order's customer and MailSendStatus Yes.
        Assert.Equal(new[] { "QR100|KA01AB1234|C1|Yes", "QR200|KA01AB1234|C1|Yes" }, log.Select(r => string.Join("|", r.Values)));
        Assert.All(Db.Query("SELECT TransactionStatus FROM Cylinder_Master"), r => Assert.Equal("Delivered", r["TransactionStatus"]));
        // Both plan rows of the delivered order go from status 3 to 4.
        Assert.All(Db.Query("SELECT Status FROM DeliveryPlan_Master WHERE OrderID = '20260001'"), r => Assert.Equal("4", r["Status"]));
        string text = PdfText(Path.Combine(folder, before + 1 + ".pdf"));
        Assert.Contains("Delivery CHALLAN", text);
        // With -layout a table row stays on one line, so each QR code must be followed by its
        // cylinder's serial after only whitespace.
        Assert.Matches(@"QR100\s+G100", text);
        Assert.Matches(@"QR200\s+G200", text);
    }

    [Fact]
    public async Task RecordingADeliveryMailsTheChallan()
    {
        string maildir = Path.Combine(Api.RunFolder, "Maildir", "new"), folder = Api.Setting("ChallanFolder");
        // Snapshot of the existing mail files, so the one this call adds can be picked out by
        // name.
        var before = Directory.GetFiles(maildir).ToHashSet();
        // The challan name is computed before the call, the same way as in the previous test.
        string challan = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length + 1 + ".pdf";

        await Api.Post("Delivery/updateDeliverSlno", Delivery("20260001"));

        // Assert.Single fails if the call adds no mail or more than one.
        string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(maildir), f => !before.Contains(f)));
        Assert.Matches(@"(?m)^To: dispatch@company\.example\r?$", mail);
        Assert.Matches(@"(?m)^Subject: Delivery Challan\r?$", mail);
        // Captures the attachment's filename and its base64 body, which may be wrapped over
        // several lines; Convert.FromBase64String skips those line breaks.
        var attachment = Regex.Match(mail, @"filename=(\S+)\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)");
        Assert.Equal(challan, attachment.Groups[1].Value);
        // The mailed bytes must equal the challan file on disk.
        Assert.Equal(File.ReadAllBytes(Path.Combine(folder, challan)), Convert.FromBase64String(attachment.Groups[2].Value));
    }

    [Fact]
    public async Task RecordingADeliveryPostsTheLinesOfASapOrderOnly()
    {
        // Only the line of order 20260001 has Source SAP, material codes, batch and sales order;
        // order 20260002 gets an Application line.
        Db.Insert("Order_Details", new { OrderID = "20260001", Comodity = "1", CylinderType = "1", Quantity = "5", Source = "SAP", BatchNo = "B1_5", SAPMaterialCode = "M100", SAPPackMaterialCode = "P100", SAPSONo = "SO1" });
        Db.Insert("Order_Details", new { OrderID = "20260002", Comodity = "1", CylinderType = "1", Quantity = "4", Source = "Application" });
        string record = Path.Combine(Api.RunFolder, "sap-deliveries.jsonl");
        // The record may already hold lines, so only lines past this count are read.
        int before = File.Exists(record) ? File.ReadAllLines(record).Length : 0;

        await Api.Post("Delivery/updateDeliverSlno", Delivery("20260001"));
        // Read between the two calls so that only the SAP order's lines are kept.
        var sapOrder = File.ReadAllLines(record).Skip(before).Select(l => JsonNode.Parse(l)!).ToList();
        await Api.Post("Delivery/updateDeliverSlno", Delivery("20260002"));

        // The material line is item 10 with Quantity 5 and batch B1_5. The pack line is item 20
        // with quantity 2 and an empty batch. Both carry D1 as APP_USER.
        Assert.Equal(new[] { "10|M100|SO1|5|B1_5|D1", "20|P100|SO1|2||D1" },
            sapOrder.Select(l => string.Join("|", new[] { "ItemNo", "MaterialCode", "SONo", "DeliverQty", "MaterialBatch", "APP_USER" }.Select(f => (string?)l[f]))));
        // Two lines in all means the Application order added none.
        Assert.Equal(before + 2, File.ReadAllLines(record).Length);
    }

    [Fact]
    public async Task DeliveryWhoseChallanMailFailsIsNotReportedDone()
    {
        string tmp = Path.Combine(Api.RunFolder, "Maildir", "tmp");
        // The directory is moved aside and restored in finally, so later tests get it back even
        // when an assertion fails.
        Directory.Move(tmp, tmp + ".away");
        File.WriteAllText(tmp, ""); // the mail stand-in can't keep the mail and answers an error
        try
        {
            var reply = await Api.Post("Delivery/updateDeliverSlno", Delivery("20260001"));

            Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
            // The delivery is still logged, but with MailSendStatus No.
            Assert.All(Db.Query("SELECT MailSendStatus FROM CylinderTransaction_Log"), r => Assert.Equal("No", r["MailSendStatus"]));
        }
        finally
        {
            File.Delete(tmp);
            Directory.Move(tmp + ".away", tmp);
        }
    }

    [Theory]
    [InlineData("B1", "M100")] // no quantity after the batch
    [InlineData("B1_5", "")] // SAP refuses the material line and takes the pack line
    public async Task DeliveryThatSapDoesNotTakeIsNotReportedDone(string batch, string material)
    {
        // The same SAP line as in the posting test, but with the batch and material code of each
        // case.
        Db.Insert("Order_Details", new { OrderID = "20260001", Comodity = "1", CylinderType = "1", Quantity = "5", Source = "SAP", BatchNo = batch, SAPMaterialCode = material, SAPPackMaterialCode = "P100", SAPSONo = "SO1" });

        var reply = await Api.Post("Delivery/updateDeliverSlno", Delivery("20260001"));

        Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
    }

    [Fact]
    public async Task DeliveryLackingTheOrderIsRefusedAndChangesNothing()
    {
        // OrderID is null, with everything else as in a valid delivery.
        var reply = await Api.Post("Delivery/updateDeliverSlno", Delivery(null));

        Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
        Assert.Empty(Db.Query("SELECT * FROM CylinderTransaction_Log"));
        // No cylinder may have been given any TransactionStatus.
        Assert.Empty(Db.Query("SELECT * FROM Cylinder_Master WHERE TransactionStatus IS NOT NULL"));
    }

    static string PdfText(string file)
    {
        // Checks that the file starts with %PDF before handing it to pdftotext.
        Assert.Equal("%PDF", File.ReadAllText(file)[..4]);
        // -layout keeps the page's columns, and the trailing - sends the text to standard output.
        using var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", ["-layout", file, "-"]) { RedirectStandardOutput = true })!;
        // Reading all output before WaitForExit keeps the child process from blocking on a full
        // pipe.
        string text = pdftotext.StandardOutput.ReadToEnd();
        pdftotext.WaitForExit();
        return text;
    }
}
