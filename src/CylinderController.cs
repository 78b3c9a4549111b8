/*
 * Exposes three basic-auth POST actions over the SQL Server database named by the GasBooking_DB
 * connection string. One looks up a cylinder that has no QR code yet by its GALTETRACode, one
 * writes a QR code and the assigning user onto a cylinder, and one records a gas order with its
 * detail lines. Each action opens its own SqlConnection, puts a status string in an Ok result, and
 * turns any exception into a BadRequest with no body. Booking holds a static lock while
 * generateCode reads the highest OrderID and the order is inserted, so two bookings in this
 * process cannot take the same number.
 */
using CylinderRegisterAPI.Authentication;
using CylinderRegisterAPI.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Web.Http;

namespace CylinderRegisterAPI.Controllers
{


    public class CylinderController : ApiController
    {
        /// <summary>
        /// Folder for the log file; LogWrite sets it again on every call, so this initial value is
        /// replaced before any write.
        /// </summary>
        private string m_exePath = @"D:\\Log\\CylinderAPILog";
        /// <summary>
        /// Static because Web API builds a new controller per request; an instance field would not
        /// make concurrent bookings in the process wait for each other.
        /// </summary>
        private static readonly object BookingLock = new object();
        [Authentication.BasicAuthentication]
        [HttpPost]
        public IHttpActionResult GetCylinder([FromBody]CylinderMaster cyl)
        {
            // The empty strings below are what the not-found branch returns in its single Product,
            // so callers always get a one-element list.
            Cylinder objcyl = new Cylinder();
            string Slno = "";
            string Capacity = "";
            string mfgdate = "";
            string make = "";
            string ServiceOfCylinder = "";
            string constr = ConfigurationManager.ConnectionStrings["GasBooking_DB"].ConnectionString;
            SqlConnection con = new SqlConnection(constr);
            // A null body or empty Slno is rejected before any connection is opened.
            if (string.IsNullOrEmpty(cyl?.Slno))
            { return BadRequest(); }
            try
            {
                // The QRCode IS NULL filter means a cylinder that has already been tagged is
                // treated exactly like an unknown code.
                string dscc = "select GALTETRACode,Capacity, Make, MfgDate,ServiceOfCylinder from Cylinder_Master where GALTETRACode=@Slno and QRCode IS NULL";
                con.Open();
                SqlCommand cmd = new SqlCommand(dscc, con);
                cmd.Parameters.AddWithValue("@Slno", cyl.Slno);
                SqlDataReader rdr = cmd.ExecuteReader();
                // Only the first matching row is read; any further rows with the same code are
                // ignored.
                if (rdr.Read())
                {
                    Slno = rdr["GALTETRACode"].ToString();
                    Capacity = rdr["Capacity"].ToString();
                    // The stored date is turned into text and parsed back with the server's
                    // current culture before being reformatted as dd-MM-yyyy; a NULL MfgDate
                    // becomes an empty string, which throws and ends in BadRequest.
                    mfgdate = Convert.ToDateTime(rdr["MfgDate"].ToString()).ToString("dd-MM-yyyy");
                    make = rdr["Make"].ToString();
                    ServiceOfCylinder = rdr["ServiceOfCylinder"].ToString();
                    objcyl.Status = "MSPLS00";
                    List<Product> plist = new List<Product>
                    {
                        new Product
                        {
                            CylinderSLno=Slno,
                            Capacity=Capacity,
                            Make=make,
                            MfgDate=mfgdate,
                            ServiceOfCylinder=ServiceOfCylinder
                        }
                     };
                    objcyl.product = plist;
                    return Ok(objcyl);
                }
                else
                {
                    // Not found still answers Ok, so callers must check Status rather than the
                    // HTTP code.
                    objcyl.Status = "MSPLE02";
                    List<Product> plist = new List<Product>
                    {
                        new Product
                        {
                            CylinderSLno=Slno,
                            Capacity=Capacity,
                            Make=make,
                            MfgDate=mfgdate,
                            ServiceOfCylinder=ServiceOfCylinder
                        }
                     };
                    objcyl.product = plist;
                    con.Close();
                    return Ok(objcyl);
                }
            }
            catch (Exception ex)
            {
                // Status and product are filled in here, but BadRequest() carries no body, so the
                // caller sees none of it.
                con.Close();
                objcyl.Status = "MSPLE01";
                List<Product> plist = new List<Product>
                    {
                        new Product
                        {
                            CylinderSLno=Slno,
                            Capacity=Capacity,
                            Make=make,
                            MfgDate=mfgdate,
                            ServiceOfCylinder=ServiceOfCylinder
                        }
                     };
                objcyl.product = plist;
                return BadRequest();
            }
            finally
            {
                // Runs on every return path, including the early returns inside try.
                con.Close();
            }
        }
        [Authentication.BasicAuthentication]
        [HttpPost]
        public IHttpActionResult TagCylinder(TagCylinder tagc)
        {
            string constr = ConfigurationManager.ConnectionStrings["GasBooking_DB"].ConnectionString;
            SqlConnection con = new SqlConnection(constr);
            Message om = new Message();
            string dscc = "";
            int s = 0;
            // All three fields must be non-empty; a null body fails the first check through the
            // null-conditional.
            if (string.IsNullOrEmpty(tagc?.UserID) || string.IsNullOrEmpty(tagc?.GaltetraSlno) || string.IsNullOrEmpty(tagc?.QRCode))
            {

                return BadRequest();
            }
            try
            {
                // The WHERE clause matches on the code alone, so a cylinder that already has a
                // QRCode gets it replaced; the assignment time comes from the database server
                // clock.
                dscc = "UPDATE  Cylinder_Master  set QRCode=@QRCode,TagAssignBY=@UserID, TagAssignDate= getDate() where GALTETRACode=@GaltetraSlno ";
                con.Open();
                SqlCommand cmd = new SqlCommand(dscc, con);
                cmd.Parameters.AddWithValue("@QRCode", tagc.QRCode);
                cmd.Parameters.AddWithValue("@UserID", tagc.UserID);
                cmd.Parameters.AddWithValue("@GaltetraSlno", tagc.GaltetraSlno);

                s = cmd.ExecuteNonQuery();
                con.Close();
                // ExecuteNonQuery returns rows affected, so zero means no cylinder has that
                // GALTETRACode and MSPLE08 is returned instead of MSPLS00.
                if (s > 0)
                {
                    om.StatusID = "MSPLS00";
                }
                else
                {
                    om.StatusID = "MSPLE08";
                }
                return Ok(om);
            }
            catch (Exception ex)
            {
                con.Close();
                om.StatusID = "MSPLE01";
                return BadRequest();
            }
            finally
            {
                con.Close();
            }
        }
        [Authentication.BasicAuthentication]
        [HttpPost]
        public IHttpActionResult BookCylinder(BookCylinderInp BCI)
        {
            string constr = ConfigurationManager.ConnectionStrings["GasBooking_DB"].ConnectionString;
            SqlConnection con = new SqlConnection(constr);
            Message om = new Message();
            // ExpDateOfDelivery and ReqCylinder are not checked here; a null or badly formatted
            // date, or a null ReqCylinder list, throws inside try and ends in BadRequest.
            if (string.IsNullOrEmpty(BCI?.UserId) || string.IsNullOrEmpty(BCI?.Mode) || string.IsNullOrEmpty(BCI?.ReturnQty))
            {
                return BadRequest();
            }
            BookCylinderOutNew objNBC = new BookCylinderOutNew();
            String commodity = "";
            String cylindertype = "";
            String quantity = "";
            // Entered before try, so the Exit in finally is reached on every path once the lock is
            // held, including the early return of Ok.
            System.Threading.Monitor.Enter(BookingLock);
            try
            {
                String customerID = BCI.UserId;
                String mode = BCI.Mode;
                string EDD = BCI.ExpDateOfDelivery;
                String returnqty = BCI.ReturnQty;
                String CusCylAva = BCI.CustomerCylinderAvailable;
                String remark = BCI.Remark;
                // The number is read before the transaction starts; only the lock keeps another
                // booking in this process from reading the same maximum before this insert
                // commits.
                String OrderID = generateCode();
                Boolean COby = false;
                // Only the exact, case-sensitive text "Yes" counts; anything else, null included,
                // stores False.
                if (CusCylAva == "Yes")
                {
                    COby = true;
                }
                else
                {

                }
                // Accepts only dd-MM-yyyy, for example 05-03-2025 becomes 2025-03-05 before it is
                // sent as the EDD parameter.
                string dateTimeexpdeli = string.Format("{0:yyyy-MM-dd}", DateTime.ParseExact(EDD, "dd-MM-yyyy", CultureInfo.InvariantCulture));
                string dscc = "Insert into  GasOrder_Master(OrderID, CustomerID, BookedBy, ModeOfTransport, EDD,IsCustomerCylinder,CustomerRemark,ReturnQty,BookedDate,Status) values(@OrderID,@CustomerID,@BookedBy,@Mode,@EDD,@IsCustomerCylinder,@Remark,@ReturnQty,getdate(),'1') ";
                con.Open();
                SqlTransaction tran = con.BeginTransaction();
                SqlCommand cmd = new SqlCommand(dscc, con, tran);
                cmd.Parameters.AddWithValue("@OrderID", OrderID ?? "");
                cmd.Parameters.AddWithValue("@CustomerID", customerID);
                cmd.Parameters.AddWithValue("@BookedBy", customerID);
                cmd.Parameters.AddWithValue("@Mode", mode);
                cmd.Parameters.AddWithValue("@EDD", dateTimeexpdeli);
                // bool.ToString() stores the text "True" or "False".
                cmd.Parameters.AddWithValue("@IsCustomerCylinder", COby.ToString());
                cmd.Parameters.AddWithValue("@Remark", remark ?? "");
                cmd.Parameters.AddWithValue("@ReturnQty", BCI.ReturnQty);
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                }
                cmd.ExecuteNonQuery();


                // Each requested line is inserted under the same OrderID and transaction; an empty
                // list commits the header alone.
                foreach (ReqCylinder objR in BCI.ReqCylinder)
                {
                    commodity = objR.Commodity;
                    cylindertype = objR.CylinderType;
                    quantity = objR.RequestedQty;

                    string dsc = "Insert into  Order_Details(OrderID, Comodity, CylinderType, Quantity, Source,Status) values(@OrderID,@Commodity,@CylinderType,@Quantity,'Application','1') ";

                    SqlCommand cmd1 = new SqlCommand(dsc, con, tran);
                    cmd1.Parameters.AddWithValue("@OrderID", OrderID ?? "");
                    cmd1.Parameters.AddWithValue("@Commodity", commodity ?? "");
                    cmd1.Parameters.AddWithValue("@CylinderType", cylindertype ?? "");
                    cmd1.Parameters.AddWithValue("@Quantity", quantity ?? "");
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    cmd1.ExecuteNonQuery();
                }
                // The header and all detail rows become visible together; if any insert throws,
                // Commit is skipped and closing the connection in catch rolls back the pending
                // transaction.
                tran.Commit();
                objNBC.StatusCode = "MSPLS00";
                objNBC.BookingNumber = OrderID;
                return Ok(objNBC);
            }
            catch (Exception ex)
            {
                con.Close();
                objNBC.StatusCode = "MSPLE01";
                return BadRequest();
            }
            finally
            {
                con.Close();
                System.Threading.Monitor.Exit(BookingLock);
            }
        }

        /// <summary>
        /// Builds the next OrderID as the current database-server year followed by a running
        /// number, restarting at 0001 when the year changes.
        /// </summary>
        public String generateCode()
        {
            string constr = ConfigurationManager.ConnectionStrings["GasBooking_DB"].ConnectionString;
            SqlConnection con = new SqlConnection(constr);
            string dscc = "";

            dscc = "SELECT year(GETDATE()) AS Years";


            SqlCommand cmd = new SqlCommand(dscc, con);
            con.Open();
            // The year comes from the database server, not the web server, so both sides of the
            // comparison below use the same clock.
            String year1 = cmd.ExecuteScalar().ToString();
            con.Close();
            string lct = "";
            String ccc = "", yr = "";
            try
            {
                String stpi = "";
                stpi = "SELECT max(OrderID) from GasOrder_Master";
                SqlCommand cmdc = new SqlCommand(stpi, con);
                con.Open();
                // On an empty table MAX returns NULL, ExecuteScalar gives DBNull, and its
                // ToString() is an empty string.
                lct = cmdc.ExecuteScalar().ToString();
                con.Close();
            }
            catch (Exception ex)
            { con.Close(); throw; }
            // An OrderID shorter than four characters, including the empty string above, makes
            // Substring throw; the exception is swallowed and yr stays empty, which sends control
            // to the new-year branch.
            try
            {
                yr = lct.Substring(0, 4);
            }
            catch (Exception ex) { }
            // The whole stored OrderID is parsed as one integer and incremented, so a maximum
            // whose first four characters are the current year and that ends in 0017 yields the
            // same prefix ending in 0018.
            if (yr == year1)
            {
                ccc = (Convert.ToInt32(lct) + 1).ToString();
                if (ccc.Length == 1)
                {
                    ccc = "000" + ccc;
                }
                else if (ccc.Length == 2)
                {
                    ccc = "00" + ccc;
                }
                else if (ccc.Length == 3)
                {
                    ccc = "0" + ccc;
                }
                else
                {
                }
                lct = ccc;
                return (lct);
            }

            else
            {
                // First order of a new year, or of an empty table: the four-digit year followed by
                // 0001.
                return (year1 + "0001");
            }
        }

        /// <summary>
        /// empcode is accepted but not written; each call appends one entry to log.txt in the
        /// folder held by m_exePath.
        /// </summary>
        public void LogWrite(String empcode, String sts, String jsondata)
        {
            m_exePath = "D:\\Log\\CylinderAPILog";
            try
            {
                // File.AppendText creates log.txt if it is missing, and the using block closes the
                // file after each entry; any failure, such as a missing folder, is swallowed so
                // logging never breaks a request.
                using (StreamWriter txtWriter = File.AppendText(m_exePath + "\\" + "log" + ".txt"))
                {
                    Log(sts, jsondata, txtWriter);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Writes a header with the local time and date, then one line holding the status and JSON
        /// text separated by colons; write errors are ignored.
        /// </summary>
        public void Log(String sts, String jsondata, TextWriter txtWriter)
        {
            try
            {
                txtWriter.Write("\r\nLog Details for  : ");
                txtWriter.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                txtWriter.WriteLine("  :{0}:{1}", sts, jsondata);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Response body for TagCylinder, holding only its status code.
        /// </summary>
        public class Message
        {
            public dynamic StatusID { get; set; }
        }

    }
}
