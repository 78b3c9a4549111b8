/*
 * String-only shapes for cylinder data: a serial number, product details grouped under a status,
 * the tagging of a serial number to a QR code for a user, and a booking request whose reply
 * carries a status code and a booking number. Quantities and dates stay strings, so nothing here
 * checks their format or range.
 */
using System.Collections.Generic;

namespace CylinderRegisterAPI.Models
{
    public class CylinderMaster
    {
        public string Slno { get; set; }
    }

    public class Cylinder
    {
        public string Status { get; set; }
        public List<Product> product { get; set; }
    }

    public class Product
    {
        public string CylinderSLno { get; set; }
        public string Capacity { get; set; }
        public string Make { get; set; }
        public string MfgDate { get; set; }
        public string ServiceOfCylinder { get; set; }
    }

    public class TagCylinder
    {
        public string UserID { get; set; }
        public string GaltetraSlno { get; set; }
        public string QRCode { get; set; }
    }

    public class BookCylinderInp
    {
        public string UserId { get; set; }
        public string Mode { get; set; }
        public string ExpDateOfDelivery { get; set; }
        public string ReturnQty { get; set; }
        public string CustomerCylinderAvailable { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// A booking may hold several lines, each with its own commodity, type and quantity; an
        /// empty or null list is not rejected here.
        /// </summary>
        public List<ReqCylinder> ReqCylinder { get; set; }
    }

    public class ReqCylinder
    {
        public string Commodity { get; set; }
        public string CylinderType { get; set; }
        public string RequestedQty { get; set; }
    }

    public class BookCylinderOutNew
    {
        public string StatusCode { get; set; }
        public string BookingNumber { get; set; }
    }
}
