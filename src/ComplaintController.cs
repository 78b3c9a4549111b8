/*
 * Handles complaint tickets through HTTP POST actions guarded by the BasicAuthentication
 * attribute: registering a complaint, listing a user's complaints, fetching one ticket in full,
 * and listing active customers. RegisterComplaint gets the next ticket number from getTicketNo,
 * writes any base64 images to a per-ticket folder through Base64ToImage, and then inserts a
 * Complaint_Master row, all while holding a static lock. The read actions run parameterized
 * queries; when nothing matches, they still return one entry of empty strings together with an
 * error status code. The detail action resolves names through getCustomerName and getRaisedByName,
 * which each open their own connection, and turns stored attachment names into image URLs. The FTP
 * helpers copy, delete and probe files on a fixed FTP server.
 */
using CylinderRegisterAPI.Authentication;
using CylinderRegisterAPI.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Web.Http;

namespace CylinderRegisterAPI.Controllers
{
    public class ComplaintController : ApiController
    {
        /// <summary>
        /// Read once per AppDomain. Each database method creates its own SqlConnection from this
        /// string, so no connection is shared between calls.
        /// </summary>
        private static readonly string ConnectionCon = ConfigurationManager.ConnectionStrings["GasBooking_DB"].ConnectionString;
        /// <summary>
        /// A static lock, so it is shared by every controller instance in the process. It
        /// serializes the read-max-then-insert sequence in RegisterComplaint.
        /// </summary>
        private static readonly object TicketLock = new object();

        /// <summary>
        /// Requires UserID, IssueCategory, ShortNote and IssueDesc; any of them null or empty, or a
        /// null body, gives 400. On success it returns the new ticket number. Any exception (bad
        /// base64, non-image data, disk or SQL failure) also ends as a bare 400.
        /// </summary>
        [BasicAuthentication]
        [HttpPost]
        /// <summary>
        /// Register Complaint
        /// </summary>
        /// <param name="RCInp"></param>
        /// <returns></returns>
        public IHttpActionResult RegisterComplaint([FromBody] RegisterComplaintInp RCInp)
        {
            SqlConnection Con = new SqlConnection(ConnectionCon);

            var response = new RegisterComplaintOut();
            // The lock is taken before the try, and the finally releases it on every return path.
            // Ticket generation and the insert happen inside it, so two requests in this process
            // can't both read the same max(TicketNo) before either row exists.
            System.Threading.Monitor.Enter(TicketLock);
            try
            {
                if (string.IsNullOrEmpty(RCInp?.UserID) || string.IsNullOrEmpty(RCInp?.IssueCategory) || string.IsNullOrEmpty(RCInp?.ShortNote) || string.IsNullOrEmpty(RCInp?.IssueDesc))
                {
                    return BadRequest();
                }


                // Computed before any image is saved, because the ticket number names the folder
                // the images go into.
                string TicketNo = getTicketNo();
                string image1 = "";
                string image2 = "";
                string image3 = "";
                // Each non-empty image is decoded and saved under a fixed file name. Only that
                // file name goes into the Attachment column; missing images store "". Images are
                // written before the insert, so a failed insert leaves the saved files in the
                // ticket folder.
                if (!string.IsNullOrEmpty(RCInp.Image1))
                {
                    Base64ToImage(TicketNo, RCInp.Image1, "Image1.jpg");
                    image1 = "Image1.jpg";
                }
                if (!string.IsNullOrEmpty(RCInp.Image2))
                {
                    Base64ToImage(TicketNo, RCInp.Image2, "Image2.jpg");
                    image2 = "Image2.jpg";
                }
                if (!string.IsNullOrEmpty(RCInp.Image3))
                {
                    Base64ToImage(TicketNo, RCInp.Image3, "Image3.jpg");
                    image3 = "Image3.jpg";
                }

                // RaisedDate comes from the database clock via getdate(), and Status is stored as
                // the literal '1'.
                string compltsql = "Insert into  Complaint_Master(CustomerID, TicketNo, IssueType, ShortNote, Description,RaisedBy,RaisedDate,Attachment1,Attachment2,Attachment3,Status)" +
                    " values(@CustomerID,@TicketNo,@IssueType,@ShortNote,@Description,@RaisedBy,getdate(),@Attachment1,@Attachment2,@Attachment3,'1') ";
                Con.Open();
                SqlCommand cmd = new SqlCommand(compltsql, Con);
                // CustomerID is optional and stored as "" when absent; the other values were
                // already validated as non-empty.
                cmd.Parameters.AddWithValue("@CustomerID", RCInp.CustomerID ?? "");
                cmd.Parameters.AddWithValue("@TicketNo", TicketNo ?? "");
                cmd.Parameters.AddWithValue("@IssueType", RCInp.IssueCategory);
                cmd.Parameters.AddWithValue("@ShortNote", RCInp.ShortNote);
                cmd.Parameters.AddWithValue("@Description", RCInp.IssueDesc);
                cmd.Parameters.AddWithValue("@RaisedBy", RCInp.UserID);
                cmd.Parameters.AddWithValue("@Attachment1", image1);
                cmd.Parameters.AddWithValue("@Attachment2", image2);
                cmd.Parameters.AddWithValue("@Attachment3", image3);

                if (Con.State == System.Data.ConnectionState.Closed)
                    Con.Open();

                cmd.ExecuteNonQuery();
                Con.Close();
                response.StatusCode = "MSPLS00"; ;
                response.TicketNumber = TicketNo;

                return Ok(response);
            }
            catch (Exception ex)
            {
                Con.Close();
                response.StatusCode = "MSPLS01";
                response.TicketNumber = ex.Message;
                return BadRequest();
            }
            finally
            {
                // Close is called on every path, including the returns above. Calling it again on
                // an already-closed SqlConnection has no effect.
                Con.Close();
                // Must stay in this finally; an early return that skipped it would leave the lock
                // held and block every later registration.
                System.Threading.Monitor.Exit(TicketLock);
            }
        }

        /// <summary>
        /// Returns the complaints a user either raised or is the customer on, newest first (highest
        /// SLNO first). The connection is closed in the finally.
        /// </summary>
        [BasicAuthentication]
        [HttpPost]
        /// <summary>
        /// getAllComplaintDetailsCustomerWise
        /// </summary>
        /// <param name="CCWI"></param>
        /// <returns></returns>
        public IHttpActionResult getAllComplaintDetailsCustomerWise([FromBody] ComplaintDetailsCustomerWiseInp CCWI)
        {
            SqlConnection Con = new SqlConnection(ConnectionCon);

            var response = new ComplaintDetailsCustomerWiseOut();
            if (string.IsNullOrEmpty(CCWI?.UserID))
            {
                return BadRequest();
            }
            string slno = "";
            string ticketno = "";
            string status = "";
            string raisedon = "";

            try
            {
                List<CDetail> cDetails = new List<CDetail>();

                // The same @UserID value is matched against both RaisedBy and CustomerID. FORMAT
                // produces day-month-year text on the SQL side, for example "05-03-2024".
                var detailsql = "select SLNO,TicketNo,FORMAT(RaisedDate,'dd-MM-yyyy') as RaisedDate,Status FROM Complaint_Master WHERE RaisedBy=@UserID OR CustomerID=@UserID order by SLNO Desc ";
                Con.Open();
                SqlCommand dcmd = new SqlCommand(detailsql, Con);
                dcmd.Parameters.AddWithValue("@UserID", CCWI.UserID);

                SqlDataReader dreader = dcmd.ExecuteReader();

                // The whole list is reassigned on every row, so after the loop the response holds
                // every row read.
                if (dreader.HasRows)
                {
                    while (dreader.Read())
                    {
                        slno = dreader["SLNO"].ToString();
                        ticketno = dreader["TicketNo"].ToString();
                        raisedon = dreader["RaisedDate"].ToString();
                        status = dreader["Status"].ToString();
                        response.StatusCode = "MSPLS00";
                        cDetails.Add(new CDetail
                        {
                            SLNO = slno,
                            TicketNo = ticketno,
                            RaiseDate = raisedon,

                            Status = status
                        });

                        response.CompalintDetails = cDetails;
                    }
                }
                else
                {
                    // No rows still yields a one-element list whose fields are all "", because the
                    // locals keep their initial values here.
                    response.StatusCode = "MSPLE02";
                    cDetails.Add(new CDetail
                    {
                        SLNO = slno,
                        TicketNo = ticketno,
                        RaiseDate = raisedon,

                        Status = status
                    });

                    response.CompalintDetails = cDetails;
                }

                Con.Close();



                return Ok(response);
            }
            catch (Exception)
            {
                Con.Close();
                response.StatusCode = "MSPLE03";
                return BadRequest();
            }
            finally
            {
                Con.Close();
            }
        }

        /// <summary>
        /// Returns the full record for one TicketNo. Names are looked up per row and attachment
        /// names are turned into URLs. No match gives MSPLE02 with one all-empty entry.
        /// </summary>
        [BasicAuthentication]
        [HttpPost]
        /// <summary>
        ///  getComplaintDetailsWithId
        /// </summary>
        /// <param name="CDW"></param>
        /// <returns></returns>
        public IHttpActionResult getComplaintDetailsWithId([FromBody] ComplaintDetailsIdWiseInp CDW)
        {
            SqlConnection Con = new SqlConnection(ConnectionCon);

            var response = new ComplaintDetailsIdWiseOut();
            if (string.IsNullOrEmpty(CDW?.TicketNo))
            {
                return BadRequest();
            }
            string ticketno = "";
            string customer = "";
            string status = "";
            string raisedon = "";
            string raisedby = "";
            string issuetype = "";
            string shortnote = "";
            string Description = "";
            string image1 = "";
            string image2 = "";
            string image3 = "";
            try
            {
                List<CCDetail> cCDetails = new List<CCDetail>();

                // TicketNo is matched exactly. More than one row with the same number would
                // produce one list entry per row.
                var detailsql = "select TicketNo,CustomerID,Status,FORMAT(RaisedDate,'dd-MM-yyyy') as RaisedDate,RaisedBy,IssueType,ShortNote,Description,Attachment1,Attachment2,Attachment3 FROM Complaint_Master WHERE TicketNo=@TicketNo  ";
                Con.Open();
                SqlCommand dcmd = new SqlCommand(detailsql, Con);
                dcmd.Parameters.AddWithValue("@TicketNo", CDW.TicketNo);

                SqlDataReader dreader = dcmd.ExecuteReader();

                if (dreader.HasRows)
                {
                    while (dreader.Read())
                    {
                        ticketno = dreader["TicketNo"].ToString();
                        // These helpers open separate connections, which is why they can query
                        // while this reader is still open on Con.
                        customer = getCustomerName(dreader["CustomerID"].ToString());
                        status = dreader["Status"].ToString();
                        raisedon = dreader["RaisedDate"].ToString();
                        raisedby = getRaisedByName(dreader["RaisedBy"].ToString());
                        issuetype = dreader["IssueType"].ToString();
                        shortnote = dreader["ShortNote"].ToString();
                        Description = dreader["Description"].ToString();
                        // A non-empty attachment column becomes a URL built from the ticket number
                        // and the fixed image file name that RegisterComplaint used. The stored
                        // name itself is not used in the URL.
                        if (dreader["Attachment1"].ToString() != null && dreader["Attachment1"].ToString() != "")
                        {
                            image1 = ("https://portal.example/GASESIMAGE/" + ticketno + "/Image1.jpg");

                        }
                        else
                        {
                            image1 = "";
                        }
                        if (dreader["Attachment2"].ToString() != null && dreader["Attachment2"].ToString() != "")
                        {
                            image2 = ("https://portal.example/GASESIMAGE/" + ticketno + "/Image2.jpg");

                        }
                        else
                        {
                            image2 = "";
                        }
                        if (dreader["Attachment3"].ToString() != null && dreader["Attachment3"].ToString() != "")
                        {
                            image3 = ("https://portal.example/GASESIMAGE/" + ticketno + "/Image3.jpg");

                        }
                        else
                        {
                            image3 = "";
                        }
                        response.StatusCode = "MSPLS00";
                        cCDetails.Add(new CCDetail
                        {
                            TicketNo = ticketno,
                            CustomerName = customer,
                            Status = status,
                            RaisedOn = raisedon,
                            RaisedBy = raisedby,
                            IssueType = issuetype,
                            ShortNote = shortnote,
                            IssueDesc = Description,
                            IssueImage1 = image1,
                            IssueImage2 = image2,
                            IssueImage3 = image3,
                        });

                        response.ComplaintD = cCDetails;
                    }
                }
                else
                {
                    Con.Close();
                    response.StatusCode = "MSPLE02";
                    cCDetails.Add(new CCDetail
                    {
                        TicketNo = ticketno,
                        CustomerName = customer,
                        Status = status,
                        RaisedOn = raisedon,
                        RaisedBy = raisedby,
                        IssueType = issuetype,
                        ShortNote = shortnote,
                        IssueDesc = Description,
                        IssueImage1 = image1,
                        IssueImage2 = image2,
                        IssueImage3 = image3,
                    });

                    response.ComplaintD = cCDetails;
                }

                Con.Close();

                return Ok(response);
            }
            catch (Exception)
            {
                Con.Close();
                response.StatusCode = "MSPLE03";
                return BadRequest();
            }
            finally
            {
                Con.Close();
            }
        }

        /// <summary>
        /// Takes no input. It lists customers whose CStatus is '4' and Status is 'True', and shapes
        /// them as id and display-name pairs. There is no finally block, so the connection is
        /// closed explicitly on both paths.
        /// </summary>
        [BasicAuthentication]
        [HttpPost]
        /// <summary>
        /// getAllCustomerDetail
        /// </summary>
        /// <returns></returns>
        public IHttpActionResult getAllCustomerDetail()
        {
            SqlConnection Con = new SqlConnection(ConnectionCon);

            var response = new getAllCustomerDetailsOut();

            string UID = "";
            string custdetail = "";

            try
            {
                List<CusDetail> cusDetails = new List<CusDetail>();

                var detailsql = "select UserID,CustomerName,CustomerCode FROM Customer_Master WHERE CStatus='4' and  Status='True' ";
                Con.Open();
                SqlCommand dcmd = new SqlCommand(detailsql, Con);

                SqlDataReader dreader = dcmd.ExecuteReader();

                if (dreader.HasRows)
                {

                    while (dreader.Read())
                    {
                        UID = dreader["UserID"].ToString();
                        // The display name combines the name and the code, for example
                        // "Name(C102)". The UserID, not the code, goes into the CustomerCode
                        // field.
                        custdetail = dreader["CustomerName"].ToString() + "(" + dreader["CustomerCode"].ToString() + ")";
                        response.StatusCode = "MSPLS00";

                        cusDetails.Add(new CusDetail
                        {
                            CustomerCode = UID,
                            CustomerName = custdetail
                        });

                        response.CustomerDetails = cusDetails;
                    }
                }
                else
                {
                    // An empty result returns one entry whose CustomerCode and CustomerName are
                    // both "".
                    response.StatusCode = "MSPLE02";
                    cusDetails.Add(new CusDetail
                    {
                        CustomerCode = UID,
                        CustomerName = custdetail
                    });

                    response.CustomerDetails = cusDetails;
                }

                Con.Close();

                return Ok(response);
            }
            catch (Exception)
            {
                Con.Close();
                response.StatusCode = "MSPLE01";
                return BadRequest();

            }
        }

        /// <summary>
        /// Builds the next ticket as "GALTETRA" followed by the year and a sequence. The year is
        /// taken from the database server, not the web server clock. Callers are expected to hold
        /// TicketLock.
        /// </summary>
        public string getTicketNo()
        {
            SqlConnection Con = new SqlConnection(ConnectionCon);
            string sql = "";
            sql = "SELECT year(GETDATE()) AS Years";

            SqlCommand cmdsql = new SqlCommand(sql, Con);
            Con.Open();
            string year = cmdsql.ExecuteScalar().ToString();
            Con.Close();
            string lastticket = "";
            string y = "";
            string lastyear = ""; string newcode = lastticket;
            try

            {
                // Works only if the newest ticket sorts highest as a string. The fixed prefix and
                // fixed-width year and sequence keep that ordering.
                sql = "SELECT max(TicketNo) from Complaint_Master";
                SqlCommand cmd = new SqlCommand(sql, Con);
                Con.Open();
                // With no rows, max returns NULL, which comes back as DBNull and gives "". The
                // Substring calls below then throw, which the empty catch absorbs, so the new-year
                // branch is taken.
                lastticket = cmd.ExecuteScalar().ToString();
                Con.Close();


            }
            catch
            {
                Con.Close();
                throw;
            }
            try
            {
                // The year and sequence are kept as one number. For "GALTETRA20240007", newcode is
                // "20240007" and lastyear is "2024".
                newcode = lastticket.Substring(8, lastticket.Length - 8);
                lastyear = lastticket.Substring(8, 4);

            }
            catch
            {
            }
            // Same year: 20240007 + 1 gives "20240008". That is already eight characters, so no
            // padding applies, and the result is "GALTETRA20240008".
            if (lastyear == year)
            {
                y = (Convert.ToInt32(newcode) + 1).ToString();

                // Left-pads results shorter than four characters to four, for example "7" becomes
                // "0007".
                if (y.Length == 1)
                {
                    y = "000" + y;

                }
                else if (y.Length == 2)
                {
                    y = "00" + y;

                }
                else if (y.Length == 3)
                {
                    y = "0" + y;

                }

                newcode = "GALTETRA" + y;
                return newcode;
            }
            else
            {
                // A new year, or no parseable last ticket, restarts the sequence. If the year is
                // 2025, the result is "GALTETRA20250001".
                return ("GALTETRA" + year + "0001");
            }
        }

        /// <summary>
        /// Copies a file from the server's Raw folder into a per-ticket folder, creating that
        /// folder first if DoesFtpDirectoryExist reports it missing. Every failure is swallowed, so
        /// callers get no signal.
        /// </summary>
        public void moveImageinFTP(string ticketno, string image, string name)
        {
            try
            {
                string serverpath = image;
                string imagename = name;
                string DirectoryPath = @"ftp://203.0.113.10/ComplaintImages/" + ticketno + "/";
                string destinationpath = @"ftp://203.0.113.10/ComplaintImages/" + ticketno + "/";

                bool ifDirectoryExist = DoesFtpDirectoryExist(destinationpath);
                if (ifDirectoryExist == false)
                {
                    Uri serverUriCheck = new Uri(DirectoryPath);

                    FtpWebRequest requestFTPDir = (FtpWebRequest)WebRequest.Create(serverUriCheck);

                    requestFTPDir.Method = WebRequestMethods.Ftp.MakeDirectory;
                    requestFTPDir.Credentials = new NetworkCredential("ftpuser@files.example", ConfigurationManager.AppSettings["FtpPassword"]);
                    FtpWebResponse respose = (FtpWebResponse)requestFTPDir.GetResponse();
                    respose.Close();
                }

                // The source is read from Raw and written under the ticket folder with the given
                // name; the Raw copy is left in place.
                string source = "ftp://203.0.113.10/ComplaintImages/Raw/" + serverpath;
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(source);
                request.Credentials = new NetworkCredential("ftpuser@files.example", ConfigurationManager.AppSettings["FtpPassword"]);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();

                Stream reader = response.GetResponseStream();
                int bufferSize = 2048;
                Byte[] buffer = new Byte[bufferSize];
                // The first chunk is read before the upload stream is opened. The loop then writes
                // 2048-byte chunks until Read returns 0, so a zero-length source produces an empty
                // uploaded file.
                int readCount = reader.Read(buffer, 0, bufferSize);

                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create("ftp://203.0.113.10/ComplaintImages/" + ticketno + "/" + imagename);
                ftpRequest.Credentials = new NetworkCredential("ftpuser@files.example", ConfigurationManager.AppSettings["FtpPassword"]);
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;

                Stream ftpStream = ftpRequest.GetRequestStream();
                if (readCount > 0)
                {
                    while (readCount > 0)
                    {
                        ftpStream.Write(buffer, 0, readCount);
                        readCount = reader.Read(buffer, 0, bufferSize);
                    }
                }

                ftpStream.Close();
                ftpStream.Dispose();

                reader.Close();
                response.Close();
                response.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes a file from the Raw folder. Any error, including a missing file, is swallowed.
        /// </summary>
        private void deleteImagefromFTP(string filename)
        {

            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://203.0.113.10/ComplaintImages/Raw/" + filename);
                request.Method = WebRequestMethods.Ftp.DeleteFile;
                request.Credentials = new NetworkCredential("ftpuser@files.example", ConfigurationManager.AppSettings["FtpPassword"]);
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    response.Close();

                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Probes a directory by listing it. Success returns true and a WebException returns false.
        /// Other exceptions, such as a malformed URI, propagate to the caller.
        /// </summary>
        public bool DoesFtpDirectoryExist(string dirPath)
        {
            try
            {
                string DirectoryPath = @dirPath;
                Uri serverUriCheck = new Uri(DirectoryPath);

                FtpWebRequest ftpRequestnew = (FtpWebRequest)WebRequest.Create(new Uri(DirectoryPath));
                ftpRequestnew.Credentials = new NetworkCredential("ftpuser@files.example", ConfigurationManager.AppSettings["FtpPassword"]);
                ftpRequestnew.KeepAlive = false;
                ftpRequestnew.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpRequestnew.UseBinary = true;
                ftpRequestnew.Proxy = null;
                ftpRequestnew.UsePassive = false;
                // This assignment replaces the DownloadFile method set above, so the request sent
                // is a directory listing.
                ftpRequestnew.Method = WebRequestMethods.Ftp.ListDirectory;

                FtpWebResponse response = (FtpWebResponse)ftpRequestnew.GetResponse();

                response.Close();

                return true;
            }

            catch (WebException ex)
            {
                return false;
            }


        }


        /// <summary>
        /// Decodes base64 into an image and saves it as JPEG under the configured
        /// ComplaintImagesFolder root, in a subfolder named after the ticket. Invalid base64 throws
        /// FormatException, and bytes that aren't an image throw in Image.FromStream. Either way,
        /// RegisterComplaint's catch turns it into a 400.
        /// </summary>
        private void Base64ToImage(string ticketno, string base64String, string imagename)
        {
            // Convert Base64 String to byte[]
            byte[] imageBytes = Convert.FromBase64String(base64String);
            System.IO.MemoryStream ms = new System.IO.MemoryStream(imageBytes, 0, imageBytes.Length);

            // Convert byte[] to Image
            ms.Write(imageBytes, 0, imageBytes.Length);
            // Loading through System.Drawing means the file is re-encoded as JPEG whatever format
            // was sent.
            var image = System.Drawing.Image.FromStream(ms, true);

            string folderpath = System.IO.Path.Combine(ConfigurationManager.AppSettings["ComplaintImagesFolder"], ticketno);
            var checkfolder = System.IO.Directory.Exists(folderpath);
            if (checkfolder == true)
            {

            }
            else
            {

                System.IO.Directory.CreateDirectory(folderpath);

            }
            // Any existing file with the same name is deleted first, so a repeat upload for the
            // same ticket replaces it.
            var checkimage = System.IO.File.Exists(System.IO.Path.Combine(folderpath, imagename));
            if (checkimage == true)
            {
                System.IO.File.Delete(System.IO.Path.Combine(folderpath, imagename));
            }

            string path = System.IO.Path.Combine(folderpath, imagename);

            // Save the Image in JPEG Format  
            image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            image.Dispose();
        }
        /// <summary>
        /// Returns the CustomerName of the first Customer_Master row for this UserID. No match, or
        /// any database error, gives "". A null userid is sent as "".
        /// </summary>
        public string getCustomerName(string userid)
        {
            string name = "";
            SqlConnection Con = new SqlConnection(ConnectionCon);

            try
            {
                string sql = "select CustomerName from Customer_Master where UserID=@UserID  ";
                Con.Open();
                SqlCommand cmd = new SqlCommand(sql, Con);
                cmd.Parameters.AddWithValue("@UserID", userid ?? "");

                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    name = reader["CustomerName"].ToString();
                }
                Con.Close();

                return name;


            }
            catch (Exception ex1)
            {
                Con.Close();
            }
            finally
            {
                Con.Close();
            }
            return name;
        }

        /// <summary>
        /// Tries Customer_Master first and falls back to Login_Master.UserName when that gives "",
        /// either because there is no row or the name is empty. An error returns whatever name was
        /// found before it; the finally closes the connection.
        /// </summary>
        public string getRaisedByName(string userid)
        {
            SqlConnection Con = new SqlConnection(ConnectionCon);
            string name = "";
            try
            {
                string sql = "select CustomerName from Customer_Master where UserID=@UserID  ";
                Con.Open();
                SqlCommand cmd = new SqlCommand(sql, Con);
                cmd.Parameters.AddWithValue("@UserID", userid ?? "");

                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    name = reader["CustomerName"].ToString();
                }
                Con.Close();

                // The connection was closed above, so it is reopened for the second lookup.
                if (name == "")
                {
                    string sql1 = "select UserName from Login_Master where UserID=@UserID  ";
                    Con.Open();
                    SqlCommand cmd1 = new SqlCommand(sql1, Con);
                    cmd1.Parameters.AddWithValue("@UserID", userid ?? "");

                    SqlDataReader reader1 = cmd1.ExecuteReader();
                    if (reader1.Read())
                    {
                        name = reader1["UserName"].ToString();
                    }
                    return name;
                }
                else
                {
                    return name;
                }
            }
            catch (Exception ex)
            {
                return name;
            }
            finally
            {
                Con.Close();
            }
        }

    }
}
