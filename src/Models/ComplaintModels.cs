/*
 * String-only shapes for complaint data. A complaint goes in with its user, customer, category,
 * notes and images, and a status code with a ticket number comes back. A user ID leads to a list
 * of that user's tickets, and a ticket number leads to full ticket details. Customers are listed
 * as code and name pairs. Dates, serial numbers and statuses are all text, so nothing here checks
 * their format.
 */
using System.Collections.Generic;

namespace CylinderRegisterAPI.Models
{
    /// <summary>
    /// The category, short note and description are free text; this class sets no limit on their
    /// length or values.
    /// </summary>
    public class RegisterComplaintInp
    {
        public string UserID { get; set; }
        public string CustomerID { get; set; }
        public string IssueCategory { get; set; }
        public string ShortNote { get; set; }
        public string IssueDesc { get; set; }
        /// <summary>
        /// Only three image slots exist, so a fourth image has no field to go in.
        /// </summary>
        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public string Image3 { get; set; }
    }

    public class RegisterComplaintOut
    {
        public string StatusCode { get; set; }
        public string TicketNumber { get; set; }
    }

    public class ComplaintDetailsCustomerWiseInp
    {
        public string UserID { get; set; }
    }

    public class ComplaintDetailsCustomerWiseOut
    {
        public string StatusCode { get; set; }
        public List<CDetail> CompalintDetails { get; set; }
    }

    public class CDetail
    {
        public string SLNO { get; set; }
        public string TicketNo { get; set; }
        public string RaiseDate { get; set; }
        public string Status { get; set; }
    }

    public class ComplaintDetailsIdWiseInp
    {
        public string TicketNo { get; set; }
    }

    public class ComplaintDetailsIdWiseOut
    {
        public string StatusCode { get; set; }
        /// <summary>
        /// A single ticket number is looked up, but its details still come back as a list.
        /// </summary>
        public List<CCDetail> ComplaintD { get; set; }
    }

    public class CCDetail
    {
        public string TicketNo { get; set; }
        public string CustomerName { get; set; }
        public string Status { get; set; }
        public string RaisedOn { get; set; }
        public string RaisedBy { get; set; }
        public string IssueType { get; set; }
        public string ShortNote { get; set; }
        public string IssueDesc { get; set; }
        public string IssueImage1 { get; set; }
        public string IssueImage2 { get; set; }
        public string IssueImage3 { get; set; }
    }

    public class getAllCustomerDetailsOut
    {
        public string StatusCode { get; set; }
        public List<CusDetail> CustomerDetails { get; set; }
    }

    public class CusDetail
    {
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
    }
}
