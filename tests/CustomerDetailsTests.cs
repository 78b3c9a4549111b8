/*
 * End-to-end tests of the order endpoints: which orders a user may list, how dates and statuses
 * are shown, and how one order lists either its delivery plan lots or, with no plan, its booked
 * lines. Each test starts from cleared tables with two commodities seeded.
 */
using System.Net;

namespace CylinderRegisterAPI.Tests;

public class CustomerDetailsTests
{
    public CustomerDetailsTests()
    {
        Db.Clear();
        // Later assertions read commodity code 1 as Oxygen and 2 as Nitrogen, matching this
        // insertion order.
        Db.Insert("Comodity_Master", new { Comodity = "Oxygen" });
        Db.Insert("Comodity_Master", new { Comodity = "Nitrogen" });
    }

    /// <summary>
    /// Every order is booked at 2026-05-02 08:00 with status 1, which the API shows as 02-05-2026
    /// and Booked.
    /// </summary>
    static void Order(string orderId, string customer) =>
        Db.Insert("GasOrder_Master", new { OrderID = orderId, CustomerID = customer, BookedBy = customer, BookedDate = "2026-05-02 08:00:00", Status = "1" });

    [Fact]
    public async Task CustomerSeesOwnOrdersAndStaffSeesAll()
    {
        Db.Insert("Customer_Master", new { UserID = "C1", CustomerName = "Asha Gas Works" });
        Db.Insert("Login_Master", new { UserID = "S1", UserName = "Ravi Staff", UserType = "4" });
        Order("20260001", "C1");
        Order("20260002", "C2");

        var customer = await Api.Post("CustomerDetails/getAllOrderDetailsCustomerWise", new { UserID = "C1" });
        var staff = await Api.Post("CustomerDetails/getAllOrderDetailsCustomerWise", new { UserID = "S1" });

        var own = Assert.Single(customer.Body!["OrderDetails"]!.AsArray())!;
        Assert.Equal("20260001", (string?)own["OrderNo"]);
        Assert.Equal("02-05-2026", (string?)own["BookingDate"]);
        Assert.Equal("Booked", (string?)own["OrderStatus"]);
        // S1 has UserType 4 in Login_Master and is not a customer, so it gets every order,
        // 20260002 listed before 20260001.
        Assert.Equal(new[] { "20260002", "20260001" }, staff.Body!["OrderDetails"]!.AsArray().Select(o => (string?)o!["OrderNo"]));
    }

    [Fact]
    public async Task CustomerIsNotShownOtherOrdersWhenTheUserLookupFails()
    {
        Db.Insert("Customer_Master", new { UserID = "C1", CustomerName = "Asha Gas Works" });
        Order("20260001", "C1");
        Order("20260002", "C2");
        // Renaming the table makes the user-type lookup fail. The test then requires an error
        // reply instead of a list that might hold C2's order.
        Db.Execute("ALTER TABLE Login_Master RENAME TO Login_Master_Away"); // the user type lookup fails
        try
        {
            var reply = await Api.Post("CustomerDetails/getAllOrderDetailsCustomerWise", new { UserID = "C1" });

            Assert.NotEqual(HttpStatusCode.OK, reply.Status);
        }
        finally
        {
            // The rename is undone even if the assertion fails, so later tests, which only clear
            // rows, find the table again.
            Db.Execute("ALTER TABLE Login_Master_Away RENAME TO Login_Master");
        }
    }

    [Fact]
    public async Task OrderListsItsPlanByLotOrItsBookedLinesWhenUnplanned()
    {
        Order("20260001", "C1");
        Db.Insert("DeliveryPlan_Master", new { OrderID = "20260001", LotNo = "L1", Comodity = "1", DeliverQty = "5", GALTETRACylinderQty = "3", CustomerCylinderQty = "2", Status = "3" });
        // Lot L1 has plan status 3 and 3 company cylinders. L2 has status 2 and 4. DeliverQty is
        // different in both, which shows GaltetraQty is taken from GALTETRACylinderQty.
        Db.Insert("DeliveryPlan_Master", new { OrderID = "20260001", LotNo = "L2", Comodity = "2", DeliverQty = "4", GALTETRACylinderQty = "4", CustomerCylinderQty = "0", Status = "2" });
        Order("20260002", "C1");
        Db.Insert("Order_Details", new { OrderID = "20260002", Comodity = "2", CylinderType = "1", Quantity = "6", Source = "Application", Status = "1" });

        var planned = await Api.Post("CustomerDetails/getAllOrderDetailsOIDWise", new { OrderID = "20260001" });
        var booked = await Api.Post("CustomerDetails/getAllOrderDetailsOIDWise", new { OrderID = "20260002" });

        // The lots are sorted here because the test does not fix the order in which the API
        // returns them.
        var lots = planned.Body!["PlanDetails"]!.AsArray().OrderBy(p => (string?)p!["SlotNo"]).ToList();
        Assert.Equal(new[] { "L1", "L2" }, lots.Select(p => (string?)p!["SlotNo"]));
        Assert.Equal(new[] { "Oxygen", "Nitrogen" }, lots.Select(p => (string?)p!["MaterialType"]));
        Assert.Equal(new[] { "3", "4" }, lots.Select(p => (string?)p!["GaltetraQty"]));
        // Plan status 3 is shown as Out for Delivery, and 2 as Ready for Dispatch.
        Assert.Equal(new[] { "Out for Delivery", "Ready for Dispatch" }, lots.Select(p => (string?)p!["Status"]));
        // Order 20260002 has no plan rows, so its booked line is listed instead: SlotNo is NA and
        // the booked Quantity 6 appears as GaltetraQty.
        var line = Assert.Single(booked.Body!["PlanDetails"]!.AsArray())!;
        Assert.Equal("NA", (string?)line["SlotNo"]);
        Assert.Equal("Nitrogen", (string?)line["MaterialType"]);
        Assert.Equal("6", (string?)line["GaltetraQty"]);
    }
}
