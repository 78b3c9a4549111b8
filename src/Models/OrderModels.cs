/*
 * String-only shapes for order lookups. A user ID yields orders with their number, booking date
 * and status, and an order ID yields plan lines by slot and material type. No logic runs here, so
 * every value is whatever text the producer sends.
 */
using System.Collections.Generic;

namespace CylinderRegisterAPI.Models
{
    public class AllOrderDetailsCustomerWiseInp
    {
        public string UserID { get; set; }
    }

    public class AllOrderDetailsCustomerWiseOut
    {
        public string StatusCode { get; set; }
        public List<ODetail> OrderDetails { get; set; }
    }

    public class ODetail
    {
        public string OrderNo { get; set; }
        public string BookingDate { get; set; }
        public string OrderStatus { get; set; }
    }

    public class AllOrderDetailsOIDWiseInp
    {
        public string OrderID { get; set; }
    }

    public class AllOrderDetailsOIDWiseOut
    {
        public string StatusCode { get; set; }
        public List<PlanDetail> PlanDetails { get; set; }
    }

    public class PlanDetail
    {
        public string OrderID { get; set; }
        public string SlotNo { get; set; }
        public string MaterialType { get; set; }
        /// <summary>
        /// Each plan line carries two quantities side by side, GaltetraQty and CustQty, both as
        /// text.
        /// </summary>
        public string GaltetraQty { get; set; }
        public string CustQty { get; set; }
        public string Status { get; set; }
    }
}
