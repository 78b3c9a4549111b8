/*
 * Request and reply shapes for the delivery endpoints. Each Inp class holds the identifiers a
 * caller posts. Each Out class holds a StatusCode string and, for the list queries, the matching
 * rows. Every value is a string, quantities and serial numbers included. Property names are the
 * JSON keys clients send and receive.
 */
using System.Collections.Generic;

namespace CylinderRegisterAPI.Models
{
    public class AllDeliveryDetailsUserWiseInp
    {
        public string UserID { get; set; }
    }

    /// <summary>
    /// DeliveryDetails holds the rows for one user, one DelDetail per delivery.
    /// </summary>
    public class AllDeliveryDetailsUserWiseOut
    {
        public string StatusCode { get; set; }
        public List<DelDetail> DeliveryDetails { get; set; }
    }

    public class DelDetail
    {
        public string SLNO { get; set; }
        public string CustomerName { get; set; }
        public string OrderID { get; set; }
        public string ContactNo { get; set; }
        public string ContactPerson { get; set; }
        public string CustomerAddress { get; set; }
        public string TotalQty { get; set; }
        public string GALTETRAQty { get; set; }
        public string CustQty { get; set; }
    }

    public class AllDeliveryDetailsOrderWiseInp
    {
        public string UserID { get; set; }
        public string OrderID { get; set; }
    }

    public class AllDeliveryDetailsOrderWiseOut
    {
        public string StatusCode { get; set; }
        public List<DelODetail> DeliveryODetails { get; set; }
    }

    /// <summary>
    /// Has the same fields as DelDetail, plus Comodity and CylinderType, for the reply to a query
    /// by UserID and OrderID.
    /// </summary>
    public class DelODetail
    {
        public string SLNO { get; set; }
        public string CustomerName { get; set; }
        public string OrderID { get; set; }
        public string ContactNo { get; set; }
        public string ContactPerson { get; set; }
        public string CustomerAddress { get; set; }
        public string Comodity { get; set; }
        public string CylinderType { get; set; }
        public string TotalQty { get; set; }
        public string GALTETRAQty { get; set; }
        public string CustQty { get; set; }
    }

    public class UpdateDeliverCylinderInp
    {
        public string UserId { get; set; }
        public string OrderID { get; set; }
        public string Comodity { get; set; }
        public string CylinderType { get; set; }
        /// <summary>
        /// Each scanned code arrives wrapped in its own object, so the JSON is a list such as
        /// [{"QRCode": "..."}, {"QRCode": "..."}], not a list of plain strings.
        /// </summary>
        public List<DeliverQRCode> DeliverQRCode { get; set; }
    }

    public class DeliverQRCode
    {
        public string QRCode { get; set; }
    }

    public class UpdateDeliverCylinderOut
    {
        public string StatusCode { get; set; }
    }

    /// <summary>
    /// Carries only a status code and no order data.
    /// </summary>
    public class SAPSOOut
    {
        public string StatusCode { get; set; }
    }
}
