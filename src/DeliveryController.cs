/*
 * Serves a cylinder-delivery Web API. Two read endpoints list today's delivery-plan rows for the
 * calling user, one grouped per customer order and one per commodity and cylinder type within a
 * single order. A write endpoint records scanned cylinders as delivered, then writes a numbered
 * PDF challan with iTextSharp, mails it, marks the covered log rows as mailed and posts quantities
 * to the URL in SapDeliveryUrl. In every path, the user type string read from Login_Master picks
 * the query or update: type "2" is matched on DriverName, and other types on columns equal to
 * 'NA'. Each helper opens its own SqlConnection from the shared connection string. The static
 * ChallanLock runs the whole write path one request at a time within a process.
 */
using System;
namespace CylinderRegisterAPI.Controllers {
    /// <summary>
    /// Every public method with a BasicAuthentication attribute is a POST action. The remaining
    /// members are helpers that each run one or two parameterized queries and return a string, a
    /// DataTable or nothing.
    /// </summary>
    public class DeliveryController : System.Web.Http.ApiController {
        /// <summary>
        /// Read once, when the class is first used. If the GasBooking_DB entry is missing, reading
        /// .ConnectionString on null throws inside the type initializer, and every action of the
        /// controller then fails.
        /// </summary>
        private static readonly string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["GasBooking_DB"].ConnectionString;
        /// <summary>
        /// Static, so every controller instance in the application domain shares it.
        /// updateDeliverSlno holds it for its whole body, which covers file counting, PDF writing,
        /// mail and HTTP posts, so concurrent delivery submissions in one process run one after
        /// another. It gives no exclusion across processes or servers.
        /// </summary>
        private static readonly object ChallanLock = new object();
        /// <summary>
        /// Lists today's deliveries for the caller, one entry per customer, order and delivery
        /// address, with three summed quantities. Type "2" users see plan rows in status 3 where
        /// they are the DriverName. Type "3" users see status-2 rows whose VehicleNo is 'NA'. Both
        /// views require ExpDispatchDate equal to today. A missing UserID or any exception returns
        /// 400, and an empty result still returns 200 with one blank entry.
        /// </summary>
        [CylinderRegisterAPI.Authentication.BasicAuthentication]
        [System.Web.Http.HttpPost]
        public System.Web.Http.IHttpActionResult getAllDeliveryDetailsUserwise([System.Web.Http.FromBody] CylinderRegisterAPI.Models.AllDeliveryDetailsUserWiseInp ADInp) {
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            // Runs before the UserID check and outside the try. If the database fails inside
            // getUserType, which rethrows, the exception leaves this action without reaching the
            // catch below. A null UserID is queried as an empty string.
            string usertype = this.getUserType(ADInp?.UserID);
            // Server-local date in yyyy-MM-dd form, bound as @ExpDispatchDate so only plans
            // dispatching today match.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            CylinderRegisterAPI.Models.AllDeliveryDetailsUserWiseOut Output = new CylinderRegisterAPI.Models.AllDeliveryDetailsUserWiseOut();
            System.Collections.Generic.List<CylinderRegisterAPI.Models.DelDetail> delList = new System.Collections.Generic.List<CylinderRegisterAPI.Models.DelDetail>();
            try {
                // Declared outside the read loop and overwritten on each row. When the query
                // returns nothing they keep these initial values, and those become the single
                // placeholder entry of the empty-result branch.
                int TotalQty = 0;
                int GaltetraQty = 0;
                int CustQty = 0;
                int SLNO = 0;
                string CustomerName = "";
                string OrderID = "";
                string ContactNo = "";
                string ContactPerson = "";
                string CustomerAddress = "";
                string query = "";
                // Rejects a missing body or empty UserID with 400 before any query runs. The
                // connection has not been opened yet, and the finally block closes it anyway.
                if (string.IsNullOrEmpty(ADInp?.UserID)) {
                    return this.BadRequest();
                }
                // Driver view: sums per customer, order and address the plan rows in status 3
                // whose DriverName equals the caller and whose expected dispatch date is today.
                if ((usertype == "2")) {
                    query = "select CM.CustomerName,DM.OrderID,DLM.FullAddress as CustomerAddress,CM.CustomerName,CM.ContactNo, ";
                    query = (query + "sum(DM.DeliverQty) as TotalQty,sum(DM.GALTETRACylinderQty) as GaltetraQty,SUM(DM.CustomerCylinderQty) as " +
                            "CustQty from DeliveryPlan_Master AS DM  ");
                    query = (query + "INNER JOIN GasOrder_Master AS GM ON GM.OrderID = DM.OrderID  ");
                    query = (query + "INNER JOIN Customer_Master AS CM ON GM.CustomerID = CM.UserID  ");
                    // The LEFT JOIN keeps plan rows with no matching delivery location. Their
                    // CustomerAddress comes back as DBNull, which ToString turns into an empty
                    // string.
                    query = (query + "LEFT JOIN DeliveryLocation_Master AS DLM ON DLM.SLNO = DM.CustomerLocationID  ");
                    query = (query + ("where DM.Status IN(3) and " +
                        "DM.ExpDispatchDate = @ExpDispatchDate and DM.DriverName = @UserID   "));
                    // Because the address is in the grouping, one order delivered to two locations
                    // yields two entries, each with its own sums.
                    query = (query + "group by CM.CustomerName,CM.ContactNo,DM.OrderID,CM.CustomerName,DLM.FullAddress  ");
                }
                else if ((usertype == "3")) {
                    // Type "3" view: same columns and grouping, but selects status-2 plan rows
                    // with VehicleNo 'NA' that dispatch today, whatever their driver.
                    query = " select CM.CustomerName,DM.OrderID,DLM.FullAddress as CustomerAddress,CM.CustomerName,CM.ContactNo, " +
                        "sum(DM.DeliverQty) as TotalQty,sum(DM.GALTETRACylinderQty) as GaltetraQty, ";
                    query = (query + "SUM(DM.CustomerCylinderQty) as CustQty from DeliveryPlan_Master AS DM ");
                    query = (query + "INNER JOIN GasOrder_Master AS GM ON GM.OrderID = DM.OrderID ");
                    query = (query + "INNER JOIN Customer_Master AS CM ON GM.CustomerID = CM.UserID ");
                    query = (query + "LEFT JOIN DeliveryLocation_Master AS DLM ON DLM.SLNO = DM.CustomerLocationID ");
                    query = (query + "LEFT JOIN LocationMapping_Master AS LM ON LM.Location = CM.Location and LM.UserID = @UserID ");
                    query = (query + "where(DM.Status IN(2) and DM.VehicleNo = \'NA\' ");
                    query = (query + "and DM.ExpDispatchDate = @ExpDispatchDate) ");
                    query = (query + "group by CM.CustomerName,CM.ContactNo,DM.OrderID,CM.CustomerName,DLM.FullAddress ");
                }
                // Opened only after the query text is chosen. The reader below is never closed
                // explicitly and ends when the connection closes.
                conn.Open();
                System.Data.SqlClient.SqlCommand delCMD = new System.Data.SqlClient.SqlCommand(query, conn);
                // Both parameters are bound for either branch. In the type "3" query, @UserID
                // appears only inside the LocationMapping_Master join condition.
                delCMD.Parameters.AddWithValue("@ExpDispatchDate", today);
                delCMD.Parameters.AddWithValue("@UserID", ADInp.UserID);
                System.Data.SqlClient.SqlDataReader delReader = delCMD.ExecuteReader();
                // HasRows decides between the row list and the one-entry placeholder response.
                if (delReader.HasRows) {
                    while (delReader.Read()) {
                        // 1-based running number in reader order: the first group gets "1", the
                        // second "2". It is computed here and not read from the database.
                        SLNO = (SLNO + 1);
                        CustomerName = delReader["CustomerName"].ToString();
                        OrderID = delReader["OrderID"].ToString();
                        ContactNo = delReader["ContactNo"].ToString();
                        CustomerAddress = delReader["CustomerAddress"].ToString();
                        // Sums are read as text and parsed. If a sum is NULL, for example when
                        // every summed value in the group is NULL, the text is empty,
                        // Convert.ToInt32 throws FormatException, and the catch returns 400.
                        TotalQty = System.Convert.ToInt32(delReader["TotalQty"].ToString());
                        GaltetraQty = System.Convert.ToInt32(delReader["GaltetraQty"].ToString());
                        CustQty = System.Convert.ToInt32(delReader["CustQty"].ToString());
                        // Set on every row read, so any non-empty result reports MSPLE00.
                        Output.StatusCode = "MSPLE00";
                        delList.Add(new CylinderRegisterAPI.Models.DelDetail {
                                SLNO = SLNO.ToString(),
                                CustomerName = CustomerName,
                                OrderID = OrderID,
                                ContactNo = ContactNo,
                                ContactPerson = ContactPerson,
                                CustomerAddress = CustomerAddress,
                                 TotalQty = TotalQty.ToString(),
                                GALTETRAQty = GaltetraQty.ToString(),
                                CustQty = CustQty.ToString()
                            });
                        // The same list instance is assigned on each pass, so after the loop
                        // DeliveryDetails holds every row.
                        Output.DeliveryDetails = delList;
                    }
                }
                else {
                    // No rows still yields 200, with status MSPLE02 and one entry built from the
                    // initial values: SLNO "0", empty text fields and all three quantities "0".
                    Output.StatusCode = "MSPLE02";
                    delList.Add(new CylinderRegisterAPI.Models.DelDetail {
                            SLNO = SLNO.ToString(),
                            CustomerName = CustomerName,
                            OrderID = OrderID,
                            ContactNo = ContactNo,
                            ContactPerson = ContactPerson,
                            CustomerAddress = CustomerAddress,
                             TotalQty = TotalQty.ToString(),
                            GALTETRAQty = GaltetraQty.ToString(),
                            CustQty = CustQty.ToString()
                        });
                    Output.DeliveryDetails = delList;
                }
                // Closed before returning. The finally block closes it again, which has no effect
                // on an already closed SqlConnection.
                conn.Close();
                return this.Ok(Output);
            }
            catch (System.Exception ex) {
                // Any failure in opening, querying or parsing ends here with a bare 400 result.
                conn.Close();
                Output.StatusCode = "MSPLS01";
                return this.BadRequest();
            }
            finally {
                // Runs on every exit path, including the early BadRequest, so the connection never
                // stays open past the action.
                conn.Close();
            }
        }
        /// <summary>
        /// Breaks one order into rows per commodity and cylinder type for today, with customer
        /// phone, company name, address and three summed quantities. Type "2" users see status-3
        /// rows where they are the DriverName. Every other type, including an empty or unknown one,
        /// sees status-2 rows whose DriverName is 'NA'. Status codes and the placeholder entry
        /// follow getAllDeliveryDetailsUserwise.
        /// </summary>
        [CylinderRegisterAPI.Authentication.BasicAuthentication]
        [System.Web.Http.HttpPost]
        public System.Web.Http.IHttpActionResult getAllDeliveryDetailsOrderwise([System.Web.Http.FromBody] CylinderRegisterAPI.Models.AllDeliveryDetailsOrderWiseInp ADInp) {
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            // Looked up before validation and outside the try, as in the userwise endpoint, so a
            // database error here escapes this action.
            string usertype = this.getUserType(ADInp?.UserID);
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            CylinderRegisterAPI.Models.AllDeliveryDetailsOrderWiseOut Output = new CylinderRegisterAPI.Models.AllDeliveryDetailsOrderWiseOut();
            System.Collections.Generic.List<CylinderRegisterAPI.Models.DelODetail> delList = new System.Collections.Generic.List<CylinderRegisterAPI.Models.DelODetail>();
            try {
                int TotalQty = 0;
                int GaltetraQty = 0;
                int CustQty = 0;
                int SLNO = 0;
                string CustomerName = "";
                string OrderID = "";
                string ContactNo = "";
                string ContactPerson = "";
                string CustomerAddress = "";
                string Comodity = "";
                string CylinderType = "";
                string query = "";
                // Only UserID is required; a missing OrderID is not rejected here.
                if (string.IsNullOrEmpty(ADInp?.UserID)) {
                    return this.BadRequest();
                }
                if ((usertype == "2")) {
                    // The INNER JOINs to Comodity_Master and CylinderType_Master drop any plan row
                    // whose commodity or cylinder type id has no master row, so such rows are
                    // neither listed nor summed.
                    query = "    select CM.CustomerName,DM.OrderID,CM.ContactNo,CM.CompanyName as ContactPerson," +
                        "CA.FullAddress as CustomerAddress,C.Comodity,CT.CylinderType,sum(DM.DeliverQty)" +
                        " as TotalQty,sum(DM.GALTETRACylinderQty) as GaltetraQty,SUM(DM.CustomerCylinderQty) as " +
                        "CustQty ";
                    query = (query + "  from DeliveryPlan_Master AS DM ");
                    query = (query + "   INNER JOIN GasOrder_Master AS GM ON GM.OrderID = DM.OrderID ");
                    query = (query + "    INNER JOIN Customer_Master AS CM ON GM.CustomerID = CM.UserID ");
                    query = (query + "    LEFT JOIN DeliveryLocation_Master AS CA ON CA.SLNO = DM.CustomerLocationID ");
                    query = (query + "     INNEr JOIN Comodity_Master As C ON C.SLNO = DM.Comodity ");
                    query = (query + "     INNER JOIN CylinderType_Master AS CT ON CT.SLNO = DM.CylnderType ");
                    query = (query + "      LEFT JOIN LocationMapping_Master AS LM ON LM.Location = CM.Location and LM.UserID = @UserID ");
                    query = (query + "      where DM.Status IN(3) and ");
                    // Four conditions must all hold: today's dispatch date, the requested order,
                    // the caller as DriverName and status 3.
                    query = (query + "      DM.ExpDispatchDate = @ExpDispatchDate and DM.OrderID = @OrderID  and DM.DriverName=@UserID ");
                    // Grouping by commodity and cylinder type gives one entry per combination
                    // within the order. For example, two commodities in one cylinder type yield
                    // two entries.
                    query = (query + "      group by CM.CustomerName,CM.ContactNo,DM.OrderID,CM.CompanyName,CA.FullAddress ,C.Comodity,CT.CylinderType");
                }
                else {
                    // Fallback for every user type other than "2": same columns, joins and
                    // grouping, but a different status and driver condition.
                    query = "    select CM.CustomerName,DM.OrderID,CM.ContactNo,CM.CompanyName as ContactPerson," +
                        "CA.FullAddress as CustomerAddress,C.Comodity,CT.CylinderType,sum(DM.DeliverQty)" +
                        " as TotalQty,sum(DM.GALTETRACylinderQty) as GaltetraQty,SUM(DM.CustomerCylinderQty) as " +
                        "CustQty ";
                    query = (query + "  from DeliveryPlan_Master AS DM ");
                    query = (query + "   INNER JOIN GasOrder_Master AS GM ON GM.OrderID = DM.OrderID ");
                    query = (query + "    INNER JOIN Customer_Master AS CM ON GM.CustomerID = CM.UserID ");
                    query = (query + "    LEFT JOIN DeliveryLocation_Master AS CA ON CA.SLNO = DM.CustomerLocationID ");
                    query = (query + "     INNEr JOIN Comodity_Master As C ON C.SLNO = DM.Comodity ");
                    query = (query + "     INNER JOIN CylinderType_Master AS CT ON CT.SLNO = DM.CylnderType ");
                    query = (query + "      LEFT JOIN LocationMapping_Master AS LM ON LM.Location = CM.Location and LM.UserID = @UserID ");
                    query = (query + "      where DM.Status IN(2) and ");
                    // Here the driver condition is DriverName 'NA', so @UserID only takes part in
                    // the LocationMapping_Master join.
                    query = (query + "      DM.ExpDispatchDate = @ExpDispatchDate and DM.OrderID = @OrderID  and DM.DriverName=\'NA\' ");
                    query = (query + "      group by CM.CustomerName,CM.ContactNo,DM.OrderID,CM.CompanyName,CA.FullAddress ,C.Comodity,CT.CylinderType");
                }
                conn.Open();
                System.Data.SqlClient.SqlCommand delCMD = new System.Data.SqlClient.SqlCommand(query, conn);
                delCMD.Parameters.AddWithValue("@UserID", ADInp.UserID);
                delCMD.Parameters.AddWithValue("@ExpDispatchDate", today);
                // A null OrderID is bound as an empty string instead of DBNull.
                delCMD.Parameters.AddWithValue("@OrderID", ADInp.OrderID ?? "");
                System.Data.SqlClient.SqlDataReader delReader = delCMD.ExecuteReader();
                if (delReader.HasRows) {
                    while (delReader.Read()) {
                        SLNO = (SLNO + 1);
                        CustomerName = delReader["CustomerName"].ToString();
                        OrderID = delReader["OrderID"].ToString();
                        ContactNo = delReader["ContactNo"].ToString();
                        // ContactPerson carries the customer's CompanyName, aliased that way in
                        // both queries.
                        ContactPerson = delReader["ContactPerson"].ToString();
                        CustomerAddress = delReader["CustomerAddress"].ToString();
                        Comodity = delReader["Comodity"].ToString();
                        CylinderType = delReader["CylinderType"].ToString();
                        // Same NULL-sum behaviour as the userwise endpoint: an empty sum makes
                        // Convert.ToInt32 throw, and the action returns 400.
                        TotalQty = System.Convert.ToInt32(delReader["TotalQty"].ToString());
                        GaltetraQty = System.Convert.ToInt32(delReader["GaltetraQty"].ToString());
                        CustQty = System.Convert.ToInt32(delReader["CustQty"].ToString());
                        Output.StatusCode = "MSPLE00";
                        delList.Add(new CylinderRegisterAPI.Models.DelODetail {
                                SLNO = SLNO.ToString(),
                                CustomerName = CustomerName,
                                OrderID = OrderID,
                                ContactNo = ContactNo,
                                ContactPerson = ContactPerson,
                                CustomerAddress = CustomerAddress,
                                Comodity = Comodity,
                                CylinderType = CylinderType,
                                TotalQty = TotalQty.ToString(),
                                GALTETRAQty = GaltetraQty.ToString(),
                                CustQty = CustQty.ToString()
                            });
                        Output.DeliveryODetails = delList;
                    }
                }
                else {
                    // Empty result: one entry with SLNO "0", blank text fields including commodity
                    // and cylinder type, and zero quantities, sent with MSPLE02.
                    Output.StatusCode = "MSPLE02";
                    delList.Add(new CylinderRegisterAPI.Models.DelODetail {
                            SLNO = SLNO.ToString(),
                            CustomerName = CustomerName,
                            OrderID = OrderID,
                            ContactNo = ContactNo,
                            ContactPerson = ContactPerson,
                            CustomerAddress = CustomerAddress,
                            Comodity = Comodity,
                            CylinderType = CylinderType,
                            TotalQty = TotalQty.ToString(),
                            GALTETRAQty = GaltetraQty.ToString(),
                            CustQty = CustQty.ToString()
                        });
                    Output.DeliveryODetails = delList;
                }
                conn.Close();
                return this.Ok(Output);
            }
            catch (System.Exception ex) {
                conn.Close();
                Output.StatusCode = "MSPLS01";
                return this.BadRequest();
            }
            finally {
                conn.Close();
            }
        }
        /// <summary>
        /// Records a delivery for one order. For each scanned QR code it logs a 'Delivered'
        /// transaction against the caller's vehicle and the order's customer and location, and
        /// marks the cylinder delivered. It then writes one combined QR log row and sets the
        /// order's matching plan rows to status 4. After that it numbers and writes a challan PDF,
        /// mails it, flags the covered log rows as mailed and posts quantities to the delivery
        /// endpoint. Each statement commits on its own, with no transaction, so a failure at a
        /// later step returns 400 but earlier writes stay.
        /// </summary>
        [CylinderRegisterAPI.Authentication.BasicAuthentication]
        [System.Web.Http.HttpPost]
        public System.Web.Http.IHttpActionResult updateDeliverSlno([System.Web.Http.FromBody] CylinderRegisterAPI.Models.UpdateDeliverCylinderInp Inp) {
            int count = 0;
            // These four lookups run before the lock and outside the try. getUserType rethrows
            // database errors, which then escape the action. The other three return an empty
            // string on error or no match, and those values are written into the log rows as they
            // are.
            string usertype = this.getUserType(Inp?.UserId);
            string TruckNo = this.getUserVehicleNo(Inp?.UserId);
            // Customer and location are resolved from the order id. Every code in the request is
            // logged for that customer and for the first CustomerLocationID found for the order.
            string custid = this.getCustomerID(Inp?.OrderID);
            string custlocation = this.getCustomerLocation(Inp?.OrderID);
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            CylinderRegisterAPI.Models.UpdateDeliverCylinderOut Output = new CylinderRegisterAPI.Models.UpdateDeliverCylinderOut();
            string qrstring = "";
            // Entered before the try and released in finally, so every return path, including the
            // early 400, releases it.
            System.Threading.Monitor.Enter(ChallanLock);
            try {
                // UserId, OrderID, Comodity and CylinderType must all be non-empty. DeliverQRCode
                // is not checked here: a null list makes the foreach throw, and the catch returns
                // 400.
                if ((string.IsNullOrEmpty(Inp?.UserId) 
                            || (string.IsNullOrEmpty(Inp?.OrderID) 
                            || (string.IsNullOrEmpty(Inp?.Comodity) || string.IsNullOrEmpty(Inp?.CylinderType))))) {
                    return this.BadRequest();
                }
                // Each code runs two statements, each on a fresh open and close of the same
                // connection object: the transaction log insert, then the Cylinder_Master status
                // update.
                foreach (CylinderRegisterAPI.Models.DeliverQRCode de in Inp.DeliverQRCode) {
                    // Ends as the number of codes in the request, duplicates included. It becomes
                    // the pack-material quantity that postDataToSAP sends.
                    count = (count + 1);
                    // Builds a comma-terminated list: codes A1 and B2 give "A1,B2,". It is stored
                    // as a single row in QRCodeTransaction_Log after the loop.
                    qrstring = (qrstring + (de.QRCode + ","));
                    // New rows start with MailSendStatus 'No'. getDeliveryCylinderData and
                    // getTruckNumber select only such rows, and UpdateSendMailSendStatus sets them
                    // to 'Yes' after the mail is sent.
                    string query = "Insert into CylinderTransaction_Log(QRCode, VehicleNo, EntryBy, EntryDate, TrnStatus,CustomerID,CustomerLocation,MailSendStatus)" +
                        " values(@QRCode,@VehicleNo,@EntryBy,getdate(),\'Delivered\',@CustomerID,@CustomerLocation,\'No\') ";
                    conn.Open();
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn);
                    // A null code is logged as an empty string rather than DBNull.
                    cmd.Parameters.AddWithValue("@QRCode", de.QRCode ?? "");
                    cmd.Parameters.AddWithValue("@VehicleNo", TruckNo);
                    cmd.Parameters.AddWithValue("@EntryBy", Inp.UserId);
                    cmd.Parameters.AddWithValue("@CustomerID", custid);
                    cmd.Parameters.AddWithValue("@CustomerLocation", custlocation);
                    if ((conn.State == System.Data.ConnectionState.Closed)) {
                        conn.Open();
                    }
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    // Matches by QRCode only. A code unknown to Cylinder_Master updates nothing
                    // and raises no error, while its log row above is still written.
                    string query1 = "UPDATE  Cylinder_Master  set TransactionStatus=\'Delivered\'  where QRCode=@QRCode ";
                    conn.Open();
                    System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand(query1, conn);
                    cmd1.Parameters.AddWithValue("@QRCode", de.QRCode ?? "");
                    if ((conn.State == System.Data.ConnectionState.Closed)) {
                        conn.Open();
                    }
                    cmd1.ExecuteNonQuery();
                    conn.Close();
                }
                // One summary row per request, written even when the list is empty; QRCode then
                // holds an empty string. The column name VehcileNo must match the table as
                // spelled.
                string qrlogquery = "Insert into QRCodeTransaction_Log(QRCode, VehcileNo, UpdatedBy, UpdatedDate, Status)" +
                    " values(@QRCode,@VehcileNo,@UpdatedBy,getdate(),\'Delivered\') ";
                conn.Open();
                System.Data.SqlClient.SqlCommand cmdh = new System.Data.SqlClient.SqlCommand(qrlogquery, conn);
                cmdh.Parameters.AddWithValue("@QRCode", qrstring);
                cmdh.Parameters.AddWithValue("@VehcileNo", TruckNo);
                cmdh.Parameters.AddWithValue("@UpdatedBy", Inp.UserId);
                if ((conn.State == System.Data.ConnectionState.Closed)) {
                    conn.Open();
                }
                cmdh.ExecuteNonQuery();
                conn.Close();
                // Mirrors the read endpoints. A type "2" caller closes its own status-3 rows for
                // the order, and any other caller closes the order's status-2 rows whose
                // DriverName is 'NA'. Both set Status '4', DeliveryBy and DeliveryDate, and
                // matching no rows is not an error.
                if ((usertype == "2")) {
                    string query1 = "UPDATE  DeliveryPlan_Master  set Status=\'4\',DeliveryBy=@UserId,DeliveryDate=getdate()  where OrderID=@OrderID and Status IN(3) and DriverName=@UserId";
                    conn.Open();
                    System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand(query1, conn);
                    cmd1.Parameters.AddWithValue("@UserId", Inp.UserId);
                    cmd1.Parameters.AddWithValue("@OrderID", Inp.OrderID);
                    if ((conn.State == System.Data.ConnectionState.Closed)) {
                        conn.Open();
                    }
                    cmd1.ExecuteNonQuery();
                    conn.Close();
                } else {
                    // Used for every non-"2" type, including an empty type from a failed lookup.
                    string query1 = "UPDATE  DeliveryPlan_Master  set Status=\'4\',DeliveryBy=@UserId,DeliveryDate=getdate()  where OrderID=@OrderID and Status IN(2) and DriverName=\'NA\'";
                    conn.Open();
                    System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand(query1, conn);
                    cmd1.Parameters.AddWithValue("@UserId", Inp.UserId);
                    cmd1.Parameters.AddWithValue("@OrderID", Inp.OrderID);
                    if ((conn.State == System.Data.ConnectionState.Closed)) {
                        conn.Open();
                    }
                    cmd1.ExecuteNonQuery();
                    conn.Close();
                }
                // Challan numbering counts every file under ChallanFolder, subdirectories
                // included, and adds one. With 41 files present, this challan becomes number 42
                // and file 42.pdf. A missing folder makes GetFiles throw here, before GetPdfNew
                // could create it, so the request returns 400.
                System.IO.DirectoryInfo challanFolder = new System.IO.DirectoryInfo(System.Configuration.ConfigurationManager.AppSettings["ChallanFolder"]);
                System.IO.FileInfo[] Files = challanFolder.GetFiles("*", System.IO.SearchOption.AllDirectories);
                // Computed while ChallanLock is held, so two submissions in this process cannot
                // take the same number before the first PDF exists.
                int UploadCount = (Files.Length + 1);
                // Collects every unmailed delivered log row of this user for this customer. Codes
                // from earlier requests whose mail step failed therefore appear again on this
                // challan.
                this.GetPdfNew(UploadCount, Inp.UserId, custid);
                // Must run after GetPdfNew has closed the document, because the attachment reads
                // the finished file from ChallanFolder.
                this.SendMail(UploadCount.ToString());
                // Runs only after SendMail returns. If the mail throws, the rows stay 'No' and are
                // picked up by the next challan for this user and customer.
                this.UpdateSendMailSendStatus(Inp.UserId, custid);
                // Only the exact string "Failed" produces 400. An empty result, returned when the
                // order has no detail rows with Source 'SAP', counts as success.
                if ((this.postDataToSAP(Inp.OrderID, Inp.UserId, count.ToString()) == "Failed")) {
                    return this.BadRequest();
                }
                // Reached only after the log writes, plan update, PDF, mail, flagging and HTTP
                // posts have all completed.
                Output.StatusCode = "MSPLS00";
                conn.Close();
                return this.Ok(Output);
            }
            catch (System.Exception ex) {
                // Any exception from the database steps, file counting, PDF, mail or HTTP posts
                // ends here with 400. Steps already done are not reversed.
                conn.Close();
                Output.StatusCode = "MSPLS01";
                return this.BadRequest();
            }
            finally {
                conn.Close();
                // Released last, after the connection is closed, so the next waiting submission
                // starts with a settled challan folder.
                System.Threading.Monitor.Exit(ChallanLock);
            }
        }
        /// <summary>
        /// Returns Login_Master.UserType for the id, or an empty string when no row matches. A null
        /// id is queried as an empty string. Unlike the other lookups, it rethrows database errors
        /// to the caller.
        /// </summary>
        public string getUserType(string userid) {
            string usertype = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select UserType from Login_Master where UserID=@UserID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@UserID", userid ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                // Only the first matching row is read; any further rows for the same id are
                // ignored.
                if (read.Read()) {
                    usertype = read["UserType"].ToString();
                }
                conn.Close();
                return usertype;
            }
            catch (System.Exception ex) {
                conn.Close();
                throw;
            }
            finally {
                conn.Close();
            }
            return usertype;
        }
        /// <summary>
        /// Vehicle registered for the user as DriverID in Vehicle_Master. An error and a missing
        /// row both yield an empty string, so callers cannot tell them apart.
        /// </summary>
        public string getUserVehicleNo(string userid) {
            string vehicleno = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select VehicleNo from Vehicle_Master where DriverID=@DriverID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@DriverID", userid ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    vehicleno = read["VehicleNo"].ToString();
                }
                conn.Close();
                return vehicleno;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return vehicleno;
        }
        /// <summary>
        /// Login_Master.UserName for the id, printed as the driver name on the challan. Returns an
        /// empty string on no match or error.
        /// </summary>
        public string getDriverName(string userid) {
            string driname = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select UserName from Login_Master where UserID=@UserID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@UserID", userid ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    driname = read["UserName"].ToString();
                }
                conn.Close();
                return driname;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return driname;
        }
        /// <summary>
        /// Customer of the order, read from GasOrder_Master. Returns an empty string on no match or
        /// error, and that value is then logged with each delivered code.
        /// </summary>
        public string getCustomerID(string orderid) {
            string custid = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select CustomerID from GasOrder_Master where OrderID=@OrderID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@OrderID", orderid ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    custid = read["CustomerID"].ToString();
                }
                conn.Close();
                return custid;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return custid;
        }
        /// <summary>
        /// First CustomerLocationID among the order's plan rows. DISTINCT without ORDER BY means
        /// that, when an order has several locations, the value is whichever row the server yields
        /// first. Returns an empty string on no match or error.
        /// </summary>
        public string getCustomerLocation(string orderid) {
            string custloc = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select distinct CustomerLocationID from DeliveryPlan_Master where OrderID=@OrderID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@OrderID", orderid ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    custloc = read["CustomerLocationID"].ToString();
                }
                conn.Close();
                return custloc;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return custloc;
        }
        /// <summary>
        /// Loads every Order_Details row of the order whose Source is 'SAP'. postDataToSAP reads
        /// BatchNo, SAPMaterialCode, SAPPackMaterialCode and SAPSONo from these rows. SQL errors
        /// are rethrown after the connection closes.
        /// </summary>
        public System.Data.DataTable getSAPData(string orderid) {
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            string query = "SELECT * from Order_Details Where OrderID=@OrderID and Source=\'SAP\'";
            System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter(query, conn);
            sda.SelectCommand.Parameters.AddWithValue("@OrderID", orderid ?? "");
            System.Data.DataTable dt = new System.Data.DataTable();
            try {
                // The adapter gets a connection that is already open, so Fill leaves it open and
                // the finally block closes it.
                conn.Open();
                sda.Fill(dt);
            }
            catch (System.Data.SqlClient.SqlException ex) {
                throw;
            }
            finally {
                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Posts two JSON delivery lines per detail row to the SapDeliveryUrl endpoint, each with
        /// Basic authorization. Item 10 carries the row's material code, its batch and a quantity
        /// taken from the batch number. Item 20 carries the pack material code and the number of
        /// scanned cylinders. Returns "Success" when every response status is MSPLS00, "Failed" if
        /// any is not, and an empty string when there are no rows; exceptions are rethrown.
        /// </summary>
        protected string postDataToSAP(string OrderID, string userid, string cylcount) {
            // Starts empty and stays empty unless at least one response is processed.
            string result = "";
            try {
                System.Data.DataTable dt = this.getSAPData(OrderID);
                foreach (System.Data.DataRow dr in dt.Rows) {
                    // BatchNo is split on '_' and its second part is used as the quantity, so
                    // "B7_12" gives values[1] = "12". A BatchNo without '_' yields one element, so
                    // values[1] throws IndexOutOfRangeException, which is rethrown to
                    // updateDeliverSlno.
                    string[] values = dr["BatchNo"].ToString().Split('_');
                    // Runs exactly twice per detail row: i = 0 sends the material line and i = 1
                    // the pack line, always in that order.
                    for (int i = 0; (i < 2); i++) {
                        if ((i == 0)) {
                            // A new request object is needed for each POST, since a WebRequest can
                            // send only one body.
                            System.Net.WebRequest request = System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["SapDeliveryUrl"]);
                            request.Method = "POST";
                            request.ContentType = "application/json";
                            // Base64 of the user:password bytes in Encoding.Default, which is the
                            // machine's ANSI code page on .NET Framework.
                            request.Headers["Authorization"] = ("Basic " + System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes("<sap-api-user>:<sap-api-password>")));
                            // Built by string concatenation, so each value goes between quotes
                            // exactly as read. Every field, quantities included, is sent as a JSON
                            // string.
                            string postData = "{ ";
                            postData = (postData + ("\"MaterialCode\": \"" + (dr["SAPMaterialCode"].ToString() + "\",")));
                            postData = (postData + ("\"SONo\": \"" + (dr["SAPSONo"].ToString() + "\",")));
                            // ItemNo and ShipPoint are fixed literals in both bodies. Only ItemNo
                            // differs: 10 here, 20 in the second body.
                            postData = (postData + "\"ItemNo\": \"10\",");
                            postData = (postData + "\"ShipPoint\": \"GD01\",");
                            // DeliverQty and PickQty both take the batch-derived quantity, for
                            // example "12" for batch "B7_12".
                            postData = (postData + ("\"DeliverQty\": \"" + (values[1] + "\",")));
                            postData = (postData + ("\"PickQty\": \"" + (values[1] + "\",")));
                            postData = (postData + ("\"MaterialBatch\": \"" + (dr["BatchNo"].ToString() + "\",")));
                            postData = (postData + ("\"APP_USER\": \"" + (userid + "\"")));
                            postData = (postData + "}");
                            // The body is written and the stream closed before GetResponse sends
                            // the request. GetResponse throws WebException on a non-success HTTP
                            // status, and the outer catch rethrows it.
                            using (System.IO.StreamWriter requestWriter = new System.IO.StreamWriter(request.GetRequestStream())) {
                                requestWriter.Write(postData);
                                requestWriter.Flush();
                                requestWriter.Close();
                                System.Net.WebResponse response = request.GetResponse();
                                using (System.IO.StreamReader responseReader = new System.IO.StreamReader(response.GetResponseStream())) {
                                    // Deserialized with Newtonsoft.Json into SAPSOOut, and only
                                    // StatusCode is checked. A reply that deserializes to null
                                    // makes sOStatus.StatusCode throw.
                                    CylinderRegisterAPI.Models.SAPSOOut sOStatus = Newtonsoft.Json.JsonConvert.DeserializeObject<CylinderRegisterAPI.Models.SAPSOOut>(responseReader.ReadToEnd());
                                    if ((sOStatus.StatusCode == "MSPLS00")) {
                                        // Failure is sticky: once result is "Failed", later
                                        // successes keep it, so Success, Failed, Success ends as
                                        // "Failed".
                                        result = ((result == "Failed") ? result : "Success");
                                    }
                                    else {
                                        result = "Failed";
                                    }
                                }
                            }
                        }
                        else {
                            // Second line for the same detail row, sent even if the first one
                            // reported failure.
                            System.Net.WebRequest request = System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["SapDeliveryUrl"]);
                            request.Method = "POST";
                            request.ContentType = "application/json";
                            request.Headers["Authorization"] = ("Basic " + System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes("<sap-api-user>:<sap-api-password>")));
                            string postData = "{ ";
                            // Carries the pack material code, the same sales order number and no
                            // batch.
                            postData = (postData + ("\"MaterialCode\": \"" + (dr["SAPPackMaterialCode"].ToString() + "\",")));
                            postData = (postData + ("\"SONo\": \"" + (dr["SAPSONo"].ToString() + "\",")));
                            postData = (postData + "\"ItemNo\": \"20\",");
                            postData = (postData + "\"ShipPoint\": \"GD01\",");
                            // cylcount is the number of scanned codes from updateDeliverSlno, for
                            // example "3" for three codes. It is sent unchanged for every detail
                            // row of the order.
                            postData = (postData + ("\"DeliverQty\": \"" + (cylcount + "\",")));
                            postData = (postData + ("\"PickQty\": \"" + (cylcount + "\",")));
                            // Batch is sent as an empty JSON string for the pack line.
                            postData = (postData + "\"MaterialBatch\": \"\",");
                            postData = (postData + ("\"APP_USER\": \"" + (userid + "\"")));
                            postData = (postData + "}");
                            using (System.IO.StreamWriter requestWriter = new System.IO.StreamWriter(request.GetRequestStream())) {
                                requestWriter.Write(postData);
                                requestWriter.Flush();
                                requestWriter.Close();
                                System.Net.WebResponse response = request.GetResponse();
                                using (System.IO.StreamReader responseReader = new System.IO.StreamReader(response.GetResponseStream())) {
                                    CylinderRegisterAPI.Models.SAPSOOut sOStatus = Newtonsoft.Json.JsonConvert.DeserializeObject<CylinderRegisterAPI.Models.SAPSOOut>(responseReader.ReadToEnd());
                                    if ((sOStatus.StatusCode == "MSPLS00")) {
                                        result = ((result == "Failed") ? result : "Success");
                                    }
                                    else {
                                        result = "Failed";
                                    }
                                }
                            }
                        }
                    }
                }
                // Empty when the order has no SAP-sourced detail rows; updateDeliverSlno treats
                // that like success.
                return result;
            }
            catch (System.Exception ex) {
                // Rethrows, so any network, HTTP or parsing error ends the delivery request with
                // 400.
                throw;
            }
        }
        /// <summary>
        /// Builds a challan PDF from the same data as GetPdfNew but with a three-column cylinder
        /// table. The column headings are SL NO, Product Type and Cylinder Type, and the first
        /// column holds the QR code. The logo location and output folder are fixed in the method
        /// instead of coming from the ChallanLogo and ChallanFolder settings. The file is still
        /// named after slno.
        /// </summary>
        private void GetPdfNew_old(int slno, string entryby, string customerid) {
            System.Data.DataTable dt = this.getDeliveryCylinderData(entryby, customerid);
            string trucknumber = this.getTruckNumber(entryby);
            string drivername = this.getDriverName(entryby);
            string custname = this.getCustomerName(customerid);
            iTextSharp.text.Chunk c = new iTextSharp.text.Chunk(new iTextSharp.text.pdf.draw.VerticalPositionMark());
            iTextSharp.text.Phrase para = new iTextSharp.text.Phrase();
            iTextSharp.text.Phrase para1 = new iTextSharp.text.Phrase();
            // Three columns, so the heading row and each cylinder row fill exactly one table row.
            iTextSharp.text.pdf.PdfPTable table = new iTextSharp.text.pdf.PdfPTable(3);
            iTextSharp.text.pdf.PdfPTable table1 = new iTextSharp.text.pdf.PdfPTable(3);
            iTextSharp.text.Font normalFont = new iTextSharp.text.Font();
            normalFont.SetFamily("Arial");
            iTextSharp.text.Rectangle pageSize = new iTextSharp.text.Rectangle(400f, 300f);
            iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN, iTextSharp.text.pdf.BaseFont.CP1252, false);
            iTextSharp.text.Font times = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9);
            iTextSharp.text.Font font12 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 12, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.RED);
            iTextSharp.text.Font font2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.PINK);
            iTextSharp.text.Font font3 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLUE);
            iTextSharp.text.Font f = iTextSharp.text.FontFactory.GetFont("georgia", 10);
            iTextSharp.text.Font d = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 24, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
            iTextSharp.text.Font dcnumber1 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 18, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
            f.Color = iTextSharp.text.BaseColor.GRAY;
            iTextSharp.text.Font t = new iTextSharp.text.Font();
            // Passed straight to Image.GetInstance; a failure to load it throws out of the method.
            string imageFilePath = "https://portal.example/images/logo/Logo.jpg";
            iTextSharp.text.Image jpg2 = iTextSharp.text.Image.GetInstance(imageFilePath);
            jpg2.ScaleToFit(60f, 60f);
            jpg2.SpacingBefore = 0f;
            jpg2.SpacingAfter = 1f;
            jpg2.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
            string str = "GALTETRA GASES LIMITED";
            // Each depot line costs two queries, so the header takes eight database round trips.
            string str1 = this.getLocation1(entryby);
            string str2 = this.getLocation2(entryby);
            string str3 = this.getLocation3(entryby);
            string str4 = this.getLocation4(entryby);
            iTextSharp.text.Paragraph pHeader = new iTextSharp.text.Paragraph();
            para1.Add(new iTextSharp.text.Chunk(jpg2, 0f, 0f, true));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(new iTextSharp.text.Chunk(str, d));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str1));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str2));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str3));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str4));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            pHeader.Add(para1);
            pHeader.Add(para);
            pHeader.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Paragraph pema = new iTextSharp.text.Paragraph();
            iTextSharp.text.pdf.PdfPTable emapass1 = new iTextSharp.text.pdf.PdfPTable(1);
            emapass1.SpacingAfter = 5;
            emapass1.SpacingAfter = 5;
            emapass1.PaddingTop = 300f;
            string msg123 = "Delivery CHALLAN";
            iTextSharp.text.pdf.PdfPCell emacellpass1 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(msg123, dcnumber1))) {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER,
                    VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE
                };
            emacellpass1.BackgroundColor = iTextSharp.text.BaseColor.GRAY;
            emapass1.AddCell(emacellpass1);
            emapass1.WidthPercentage = 100;
            emapass1.TotalWidth = 100;
            pema.Add(emapass1);
            pema.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass1.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Paragraph pema1 = new iTextSharp.text.Paragraph();
            iTextSharp.text.pdf.PdfPTable emapass2 = new iTextSharp.text.pdf.PdfPTable(1);
            emapass2.SpacingAfter = 5;
            emapass2.SpacingAfter = 5;
            emapass2.PaddingTop = 300f;
            // Shows the row count, for example "Cylinder Details(Total Count:3)" for three
            // distinct QR codes.
            string msg124 = "Cylinder Details(Total Count:" + dt.Rows.Count.ToString() + ")";
            iTextSharp.text.pdf.PdfPCell emacellpass2 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(msg124, dcnumber1))) {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER,
                    VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE
                };
            emacellpass2.BackgroundColor = iTextSharp.text.BaseColor.GRAY;
            emapass2.AddCell(emacellpass2);
            emapass2.WidthPercentage = 100;
            emapass2.TotalWidth = 100;
            pema1.Add(emapass2);
            pema1.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass2.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Paragraph pema2 = new iTextSharp.text.Paragraph();
            // Four cells per row: challan number and date, customer and vehicle, then two blanks
            // with the driver label and name.
            iTextSharp.text.pdf.PdfPTable emapass = new iTextSharp.text.pdf.PdfPTable(4);
            emapass.SpacingAfter = 5;
            emapass.SpacingAfter = 5;
            emapass.PaddingTop = 300f;
            emapass.AddCell("DC No :");
            emapass.AddCell(slno.ToString());
            emapass.AddCell("Date :");
            emapass.AddCell(System.DateTime.Today.ToString("dd-MM-yyyy"));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            emapass.AddCell("Customer Name :");
            emapass.AddCell(custname);
            // An empty truck number prints "Customer Transport" as the vehicle and "NA" as the
            // driver instead of the Login_Master name.
            if ((trucknumber == "")) {
                emapass.AddCell("Vehicle No :");
                emapass.AddCell("Customer Transport");
                para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
                emapass.AddCell("");
                emapass.AddCell("");
                emapass.AddCell("Driver Name");
                emapass.AddCell("NA");
            }
            else {
                emapass.AddCell("Vehicle No :");
                emapass.AddCell(trucknumber);
                para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
                emapass.AddCell("");
                emapass.AddCell("");
                emapass.AddCell("Driver Name");
                emapass.AddCell(drivername);
            }
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            emapass.WidthPercentage = 100;
            emapass.TotalWidth = 100;
            pema.Add(emapass);
            pema2.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            // function for display text is, Full cyliner send..
            iTextSharp.text.Paragraph pfct = new iTextSharp.text.Paragraph();
            iTextSharp.text.pdf.PdfPTable tfct = new iTextSharp.text.pdf.PdfPTable(2);
            tfct.SpacingAfter = 5;
            tfct.SpacingAfter = 5;
            // Only the last SpacingAfter value, 50, takes effect.
            tfct.SpacingAfter = 50;
            tfct.SpacingAfter = 50;
            tfct.AddCell("The under mentioned full cylinders have been delivered.");
            tfct.AddCell("GSTIN:00XXXXX0000X0X0");
            tfct.WidthPercentage = 100;
            tfct.TotalWidth = 100;
            pfct.Add(tfct);
            pfct.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            tfct.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Document document = new iTextSharp.text.Document();
            // Fixed target folder, created below when missing.
            string newFolderName = "D:\\1Live\\GasCylinderBookingSystem\\GASESIMAGE\\DCCHALLAN\\";
            if (System.IO.Directory.Exists(newFolderName)) {
            }
            else {
                System.IO.Directory.CreateDirectory(newFolderName);
            }
            // A file with the same number is deleted before a new one is created.
            if (System.IO.File.Exists(((newFolderName + ("\\" + (slno.ToString() + ".pdf"))))) == true) {
                System.IO.File.Delete(((newFolderName + ("\\" + (slno.ToString() + ".pdf")))));
            }
            else {
            }
            // The writer owns the FileStream, and document.Close() closes it.
            iTextSharp.text.pdf.PdfWriter.GetInstance(document, new System.IO.FileStream(newFolderName + slno.ToString() + ".pdf", System.IO.FileMode.Create));
            document.Open();
            iTextSharp.text.Paragraph para4 = new iTextSharp.text.Paragraph();
            int a = dt.Rows.Count;
            // With no rows, the cylinder table stays empty and is not added to the document.
            if ((a == 0)) {
            }
            else {
                // Heading cells use the 18-point bold font on a light grey background.
                string qrno = "SL NO";
                iTextSharp.text.pdf.PdfPCell cell4 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(qrno, dcnumber1))) {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT,
                        VerticalAlignment = iTextSharp.text.Element.ALIGN_BASELINE
                    };
                cell4.BackgroundColor = iTextSharp.text.BaseColor.LIGHT_GRAY;
                table.AddCell(cell4);
                string qrno1 = "Product Type";
                iTextSharp.text.pdf.PdfPCell cell5 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(qrno1, dcnumber1))) {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT,
                        VerticalAlignment = iTextSharp.text.Element.ALIGN_BASELINE
                    };
                cell5.BackgroundColor = iTextSharp.text.BaseColor.LIGHT_GRAY;
                table.AddCell(cell5);
                string qrno2 = "Cylinder Type";
                iTextSharp.text.pdf.PdfPCell cell6 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(qrno2, dcnumber1))) {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT,
                        VerticalAlignment = iTextSharp.text.Element.ALIGN_BASELINE
                    };
                cell6.BackgroundColor = iTextSharp.text.BaseColor.LIGHT_GRAY;
                table.AddCell(cell6);
                table.WidthPercentage = 100;
                table.TotalWidth = 100;
                int rowcount2 = dt.Rows.Count;
                // Each row triggers two Cylinder_Master lookups, for product type and cylinder
                // type, keyed by the QR code in column 0.
                for (int i = 0; (i < dt.Rows.Count); i++) {
                    string prodType = this.getProductType(dt.Rows[i][0].ToString());
                    string cylType = this.getCylType(dt.Rows[i][0].ToString());
                    table.AddCell(dt.Rows[i][0].ToString());
                    table.AddCell(prodType);
                    table.AddCell(cylType);
                }
                para4.Add(table);
            }
            iTextSharp.text.Paragraph para5 = new iTextSharp.text.Paragraph();
            iTextSharp.text.Phrase para6 = new iTextSharp.text.Phrase();
            para6.Add(new iTextSharp.text.Chunk("* This is a syetem generated report.So,Signature not required", font12));
            para5.Add(para6);
            // Added in page order: header, challan banner with details, the empty pema2, notice,
            // then the cylinder section if any and the footer.
            document.Add(pHeader);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pema);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pema2);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pfct);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            // The banner with the count and the cylinder table appear only when at least one QR
            // code was found.
            if ((a > 0)) {
                document.Add(pema1);
                para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
                document.Add(para4);
            }
            else {
            }
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(para5);
            // Closing finishes and writes the PDF file.
            document.Close();
        }
        /// <summary>
        /// Writes challan &lt;slno&gt;.pdf into ChallanFolder. The header has the ChallanLogo
        /// image, the company title and four address lines of the user's depot. Below it come a
        /// Delivery CHALLAN banner with challan number, date, customer, vehicle and driver, and a
        /// fixed delivered-cylinders notice. When rows exist, a banner with the total count
        /// follows, then one four-cell row per QR code. Rows come from getDeliveryCylinderData, and
        /// any exception propagates to updateDeliverSlno.
        /// </summary>
        private void GetPdfNew(int slno, string entryby, string customerid) {
            // Read before anything is written. UpdateSendMailSendStatus later flags these rows
            // 'Yes' using the same user, customer, 'No' and 'Delivered' conditions.
            System.Data.DataTable dt = this.getDeliveryCylinderData(entryby, customerid);
            // Vehicle comes from one unmailed delivered log row of the user, not from
            // Vehicle_Master, and that row is not filtered by customer.
            string trucknumber = this.getTruckNumber(entryby);
            string drivername = this.getDriverName(entryby);
            string custname = this.getCustomerName(customerid);
            iTextSharp.text.Chunk c = new iTextSharp.text.Chunk(new iTextSharp.text.pdf.draw.VerticalPositionMark());
            iTextSharp.text.Phrase para = new iTextSharp.text.Phrase();
            iTextSharp.text.Phrase para1 = new iTextSharp.text.Phrase();
            // Four columns, matching the QR NO, Cylinder No, Product Type and Cylinder Type
            // headings and the four cells added per row.
            iTextSharp.text.pdf.PdfPTable table = new iTextSharp.text.pdf.PdfPTable(4);
            iTextSharp.text.pdf.PdfPTable table1 = new iTextSharp.text.pdf.PdfPTable(3);
            iTextSharp.text.Font normalFont = new iTextSharp.text.Font();
            normalFont.SetFamily("Arial");
            iTextSharp.text.Rectangle pageSize = new iTextSharp.text.Rectangle(400f, 300f);
            iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN, iTextSharp.text.pdf.BaseFont.CP1252, false);
            iTextSharp.text.Font times = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9);
            iTextSharp.text.Font font12 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 12, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.RED);
            iTextSharp.text.Font font2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.PINK);
            iTextSharp.text.Font font3 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLUE);
            iTextSharp.text.Font f = iTextSharp.text.FontFactory.GetFont("georgia", 10);
            iTextSharp.text.Font d = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 24, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
            iTextSharp.text.Font dcnumber1 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 18, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
            f.Color = iTextSharp.text.BaseColor.GRAY;
            iTextSharp.text.Font t = new iTextSharp.text.Font();
            // The ChallanLogo setting goes straight to Image.GetInstance; if it cannot be loaded,
            // the exception ends the delivery request with 400.
            string imageFilePath = System.Configuration.ConfigurationManager.AppSettings["ChallanLogo"];
            iTextSharp.text.Image jpg2 = iTextSharp.text.Image.GetInstance(imageFilePath);
            jpg2.ScaleToFit(60f, 60f);
            jpg2.SpacingBefore = 0f;
            jpg2.SpacingAfter = 1f;
            jpg2.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
            string str = "GALTETRA GASES LIMITED";
            // Each location line costs two queries: the user's depot from DeportUser_Mapping, then
            // one column of DepotLocation_Master. Any lookup error leaves its header line empty.
            string str1 = this.getLocation1(entryby);
            string str2 = this.getLocation2(entryby);
            string str3 = this.getLocation3(entryby);
            string str4 = this.getLocation4(entryby);
            // pHeader holds the logo phrase followed by the text phrase. The title uses font d,
            // Courier 24 bold, and each address line is preceded by the glue chunk c.
            iTextSharp.text.Paragraph pHeader = new iTextSharp.text.Paragraph();
            para1.Add(new iTextSharp.text.Chunk(jpg2, 0f, 0f, true));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(new iTextSharp.text.Chunk(str, d));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str1));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str2));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str3));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str4));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            pHeader.Add(para1);
            pHeader.Add(para);
            pHeader.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
            // pema carries both the Delivery CHALLAN banner and the details table; pema2 stays
            // empty but is still added.
            iTextSharp.text.Paragraph pema = new iTextSharp.text.Paragraph();
            iTextSharp.text.pdf.PdfPTable emapass1 = new iTextSharp.text.pdf.PdfPTable(1);
            emapass1.SpacingAfter = 5;
            emapass1.SpacingAfter = 5;
            emapass1.PaddingTop = 300f;
            string msg123 = "Delivery CHALLAN";
            iTextSharp.text.pdf.PdfPCell emacellpass1 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(msg123, dcnumber1))) {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER,
                    VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE
                };
            emacellpass1.BackgroundColor = iTextSharp.text.BaseColor.GRAY;
            emapass1.AddCell(emacellpass1);
            emapass1.WidthPercentage = 100;
            emapass1.TotalWidth = 100;
            pema.Add(emapass1);
            pema.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass1.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Paragraph pema1 = new iTextSharp.text.Paragraph();
            iTextSharp.text.pdf.PdfPTable emapass2 = new iTextSharp.text.pdf.PdfPTable(1);
            emapass2.SpacingAfter = 5;
            emapass2.SpacingAfter = 5;
            emapass2.PaddingTop = 300f;
            // Shows the row count, for example "Cylinder Details(Total Count:3)" for three
            // distinct QR codes.
            string msg124 = "Cylinder Details(Total Count:" + dt.Rows.Count.ToString() + ")";
            iTextSharp.text.pdf.PdfPCell emacellpass2 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(msg124, dcnumber1))) {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER,
                   VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE
            };
            emacellpass2.BackgroundColor = iTextSharp.text.BaseColor.GRAY;
            emapass2.AddCell(emacellpass2);
            emapass2.WidthPercentage = 100;
            emapass2.TotalWidth = 100;
            pema1.Add(emapass2);
            pema1.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass2.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Paragraph pema2 = new iTextSharp.text.Paragraph();
            // Details table with four cells per row: [DC No :, slno, Date :, today as dd-MM-yyyy],
            // [Customer Name :, company name, Vehicle No :, vehicle], then two empty cells
            // followed by Driver Name and its value. Twelve cells fill exactly three rows in both
            // branches below.
            iTextSharp.text.pdf.PdfPTable emapass = new iTextSharp.text.pdf.PdfPTable(4);
            emapass.SpacingAfter = 5;
            emapass.SpacingAfter = 5;
            emapass.PaddingTop = 300f;
            emapass.AddCell("DC No :");
            // slno is the challan number that updateDeliverSlno derived from the file count.
            emapass.AddCell(slno.ToString());
            emapass.AddCell("Date :");
            emapass.AddCell(System.DateTime.Today.ToString("dd-MM-yyyy"));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            emapass.AddCell("Customer Name :");
            emapass.AddCell(custname);
            // An empty truck number, when no unmailed row exists or the vehicle was logged as
            // empty, prints "Customer Transport" as the vehicle and "NA" as the driver.
            if ((trucknumber == "")) {
                emapass.AddCell("Vehicle No :");
                emapass.AddCell("Customer Transport");
                para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
                emapass.AddCell("");
                emapass.AddCell("");
                emapass.AddCell("Driver Name");
                emapass.AddCell("NA");
            }
            else {
                emapass.AddCell("Vehicle No :");
                emapass.AddCell(trucknumber);
                para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
                emapass.AddCell("");
                emapass.AddCell("");
                emapass.AddCell("Driver Name");
                emapass.AddCell(drivername);
            }
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            emapass.WidthPercentage = 100;
            emapass.TotalWidth = 100;
            pema.Add(emapass);
            pema2.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            // function for display text is, Full cyliner send..
            iTextSharp.text.Paragraph pfct = new iTextSharp.text.Paragraph();
            // Two cells: the delivered notice and a fixed GSTIN cell.
            iTextSharp.text.pdf.PdfPTable tfct = new iTextSharp.text.pdf.PdfPTable(2);
            tfct.SpacingAfter = 5;
            tfct.SpacingAfter = 5;
            // Only the last SpacingAfter value, 50, takes effect.
            tfct.SpacingAfter = 50;
            tfct.SpacingAfter = 50;
            tfct.AddCell("The under mentioned full cylinders have been delivered.");
            tfct.AddCell("GSTIN:00XXXXX0000X0X0");
            tfct.WidthPercentage = 100;
            tfct.TotalWidth = 100;
            pfct.Add(tfct);
            pfct.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            tfct.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Document document = new iTextSharp.text.Document();
            // Same folder that updateDeliverSlno counts for numbering and SendMail attaches from;
            // it is created if missing.
            string newFolderName = System.Configuration.ConfigurationManager.AppSettings["ChallanFolder"];
            if (System.IO.Directory.Exists(newFolderName)) {
            }
            else {
                System.IO.Directory.CreateDirectory(newFolderName);
            }
            // A file with this number is deleted before the new one is created.
            if (System.IO.File.Exists(((newFolderName + ("\\" + (slno.ToString() + ".pdf"))))) == true) {
                System.IO.File.Delete(((newFolderName + ("\\" + (slno.ToString() + ".pdf")))));
            }
            else {
            }
            // FileMode.Create creates or truncates the file, and document.Close() closes the
            // stream. The number is appended directly to ChallanFolder here and in SendMail, so
            // the setting needs a trailing path separator for the file to land inside the folder.
            iTextSharp.text.pdf.PdfWriter.GetInstance(document, new System.IO.FileStream(newFolderName + slno.ToString() + ".pdf", System.IO.FileMode.Create));
            // Content can be added only after Open. Elements go onto the page in the order of the
            // Add calls below, not the order they were built.
            document.Open();
            iTextSharp.text.Paragraph para4 = new iTextSharp.text.Paragraph();
            // a is the number of QR codes. With 0, the cylinder banner and table are left out, and
            // the challan carries only header, details, notice and footer.
            int a = dt.Rows.Count;
            if ((a == 0)) {
            }
            else {
                // Heading cells use the 18-point bold font on a light grey background, one per
                // table column.
                string qrno = "QR NO";
                iTextSharp.text.pdf.PdfPCell cell4 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(qrno, dcnumber1))) {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT,
                        VerticalAlignment = iTextSharp.text.Element.ALIGN_BASELINE
                };
                cell4.BackgroundColor = iTextSharp.text.BaseColor.LIGHT_GRAY;
                table.AddCell(cell4);
                string qrno1 = "Cylinder No";
                iTextSharp.text.pdf.PdfPCell cell5 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(qrno1, dcnumber1))) {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT,
                        VerticalAlignment = iTextSharp.text.Element.ALIGN_BASELINE
                    };
                cell5.BackgroundColor = iTextSharp.text.BaseColor.LIGHT_GRAY;
                table.AddCell(cell5);
                string qrno2 = "Product Type";
                iTextSharp.text.pdf.PdfPCell cell6 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(qrno2, dcnumber1))) {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT,
                        VerticalAlignment = iTextSharp.text.Element.ALIGN_BASELINE
                    };
                cell6.BackgroundColor = iTextSharp.text.BaseColor.LIGHT_GRAY;
                table.AddCell(cell6);
                string qrno3 = "Cylinder Type";
                iTextSharp.text.pdf.PdfPCell cell7 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(qrno3, dcnumber1))) {
                        HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT,
                        VerticalAlignment = iTextSharp.text.Element.ALIGN_BASELINE
                    };
                cell7.BackgroundColor = iTextSharp.text.BaseColor.LIGHT_GRAY;
                table.AddCell(cell7);
                table.WidthPercentage = 100;
                table.TotalWidth = 100;
                int rowcount2 = dt.Rows.Count;
                // Each QR code triggers three Cylinder_Master lookups, each on its own connection:
                // product type from ServiceOfCylinder, cylinder type from Capacity, and the
                // cylinder code. A failed or missing lookup prints an empty cell.
                for (int i = 0; (i < dt.Rows.Count); i++) {
                    string prodType = this.getProductType(dt.Rows[i][0].ToString());
                    string cylType = this.getCylType(dt.Rows[i][0].ToString());
                    string galtetraSlno = this.getGaltetraSlno(dt.Rows[i][0].ToString());
                    // Cells follow the heading order: QR code from column 0 of the data table,
                    // cylinder code, product type, cylinder type.
                    table.AddCell(dt.Rows[i][0].ToString());
                    table.AddCell(galtetraSlno);
                    table.AddCell(prodType);
                    table.AddCell(cylType);
                }
                para4.Add(table);
 
            }
            // Footer line in red Courier 12, font12.
            iTextSharp.text.Paragraph para5 = new iTextSharp.text.Paragraph();
            iTextSharp.text.Phrase para6 = new iTextSharp.text.Phrase();
            para6.Add(new iTextSharp.text.Chunk("* This is a syetem generated report.So,Signature not required", font12));
            para5.Add(para6);
            // Page order: header, challan banner with details, the empty pema2, notice table, the
            // cylinder section if any, three blank lines and the footer.
            document.Add(pHeader);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pema);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pema2);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pfct);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            // The count banner and cylinder table are added only when a is greater than zero.
            if ((a > 0)) {
                document.Add(pema1);
                para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
                document.Add(para4);
            }
            else {
            }
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(para5);
            // Close finishes and closes the file, so SendMail can attach it immediately
            // afterwards.
            document.Close();
        }
        /// <summary>
        /// Alternate challan layout. Its address lines, logo location and output folder are fixed
        /// in the method, and its details table has a Truck No row and blank No, DC No and Index No
        /// cells, with no driver. QR codes alone are packed three per row into a three-column table
        /// without headings, and the banner shows no count.
        /// </summary>
        private void GetPdfNew1(int slno, string entryby, string customerid) {
            System.Data.DataTable dt = this.getDeliveryCylinderData(entryby, customerid);
            string trucknumber = this.getTruckNumber(entryby);
            string custname = this.getCustomerName(customerid);
            iTextSharp.text.Chunk c = new iTextSharp.text.Chunk(new iTextSharp.text.pdf.draw.VerticalPositionMark());
            iTextSharp.text.Phrase para = new iTextSharp.text.Phrase();
            iTextSharp.text.Phrase para1 = new iTextSharp.text.Phrase();
            iTextSharp.text.pdf.PdfPTable table = new iTextSharp.text.pdf.PdfPTable(3);
            iTextSharp.text.pdf.PdfPTable table1 = new iTextSharp.text.pdf.PdfPTable(3);
            iTextSharp.text.Font normalFont = new iTextSharp.text.Font();
            normalFont.SetFamily("Arial");
            iTextSharp.text.Rectangle pageSize = new iTextSharp.text.Rectangle(400f, 300f);
            iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN, iTextSharp.text.pdf.BaseFont.CP1252, false);
            iTextSharp.text.Font times = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9);
            iTextSharp.text.Font font12 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 12, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.RED);
            iTextSharp.text.Font font2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.PINK);
            iTextSharp.text.Font font3 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLUE);
            iTextSharp.text.Font f = iTextSharp.text.FontFactory.GetFont("georgia", 10);
            iTextSharp.text.Font d = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 24, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
            iTextSharp.text.Font dcnumber1 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.COURIER, 18, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
            f.Color = iTextSharp.text.BaseColor.GRAY;
            iTextSharp.text.Font t = new iTextSharp.text.Font();
            string imageFilePath = "https://portal.example/images/logo/Logo.jpg";
            iTextSharp.text.Image jpg2 = iTextSharp.text.Image.GetInstance(imageFilePath);
            jpg2.ScaleToFit(60f, 60f);
            jpg2.SpacingBefore = 0f;
            jpg2.SpacingAfter = 1f;
            jpg2.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
            string str = "GALTETRA GASES LIMITED";
            string str1 = "Works:Industrial Area,Sample Town,000000";
            string str2 = "Dist:Sample District,0000-000000,000000";
            string str3 = "Corp. Office:Sample Enclave,Sample Road";
            string str4 = "Sample City-000000,Sample State,India,Office:0000000000,000000";
            iTextSharp.text.Paragraph pHeader = new iTextSharp.text.Paragraph();
            para1.Add(new iTextSharp.text.Chunk(jpg2, 0f, 0f, true));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(new iTextSharp.text.Chunk(str, d));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str1));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str2));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str3));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            para.Add(new iTextSharp.text.Chunk(str4));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            para.Add(new iTextSharp.text.Chunk(c));
            para.Add(c);
            pHeader.Add(para1);
            pHeader.Add(para);
            pHeader.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Paragraph pema = new iTextSharp.text.Paragraph();
            iTextSharp.text.pdf.PdfPTable emapass1 = new iTextSharp.text.pdf.PdfPTable(1);
            emapass1.SpacingAfter = 5;
            emapass1.SpacingAfter = 5;
            emapass1.PaddingTop = 300f;
            string msg123 = "Delivery CHALLAN";
            iTextSharp.text.pdf.PdfPCell emacellpass1 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(msg123, dcnumber1))) {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER,
                    VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE
                };
            emacellpass1.BackgroundColor = iTextSharp.text.BaseColor.GRAY;
            emapass1.AddCell(emacellpass1);
            emapass1.WidthPercentage = 100;
            emapass1.TotalWidth = 100;
            pema.Add(emapass1);
            pema.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass1.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Paragraph pema1 = new iTextSharp.text.Paragraph();
            iTextSharp.text.pdf.PdfPTable emapass2 = new iTextSharp.text.pdf.PdfPTable(1);
            emapass2.SpacingAfter = 5;
            emapass2.SpacingAfter = 5;
            emapass2.PaddingTop = 300f;
            // The banner has no total count, unlike the other two builders.
            string msg124 = "Cylinder Details";
            iTextSharp.text.pdf.PdfPCell emacellpass2 = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(new iTextSharp.text.Chunk(msg124, dcnumber1))) {
                    HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER,
                    VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE
                };
            emacellpass2.BackgroundColor = iTextSharp.text.BaseColor.GRAY;
            emapass2.AddCell(emacellpass2);
            emapass2.WidthPercentage = 100;
            emapass2.TotalWidth = 100;
            pema1.Add(emapass2);
            pema1.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass2.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Paragraph pema2 = new iTextSharp.text.Paragraph();
            // Four columns; the cells below are added so that every row is complete.
            iTextSharp.text.pdf.PdfPTable emapass = new iTextSharp.text.pdf.PdfPTable(4);
            emapass.SpacingAfter = 5;
            emapass.SpacingAfter = 5;
            emapass.PaddingTop = 300f;
            // Cells: [No :, blank, Date :, today], [Name :, company, D C No :, blank], [blank,
            // blank, Truck No :, vehicle], [blank, blank, Index No, blank]. Sixteen cells make
            // four full rows.
            emapass.AddCell("No :");
            emapass.AddCell("");
            emapass.AddCell("Date :");
            emapass.AddCell(System.DateTime.Today.ToString("dd-MM-yyyy"));
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            emapass.AddCell("Name :");
            emapass.AddCell(custname);
            emapass.AddCell("D C No :");
            emapass.AddCell("");
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            emapass.AddCell("");
            emapass.AddCell("");
            emapass.AddCell("Truck No :");
            // The vehicle comes from getTruckNumber and prints empty when no unmailed row has one.
            emapass.AddCell(trucknumber);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            emapass.AddCell("");
            emapass.AddCell("");
            emapass.AddCell("Index No");
            emapass.AddCell("");
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            emapass.WidthPercentage = 100;
            emapass.TotalWidth = 100;
            pema.Add(emapass);
            pema2.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            emapass.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            // function for display text is, Full cyliner send..
            iTextSharp.text.Paragraph pfct = new iTextSharp.text.Paragraph();
            iTextSharp.text.pdf.PdfPTable tfct = new iTextSharp.text.pdf.PdfPTable(2);
            tfct.SpacingAfter = 5;
            tfct.SpacingAfter = 5;
            tfct.SpacingAfter = 50;
            tfct.SpacingAfter = 50;
            tfct.AddCell("The under mentioned full cylinders have been delivered.");
            tfct.AddCell("GSTID:00XXXXX0000X0X0");
            tfct.WidthPercentage = 100;
            tfct.TotalWidth = 100;
            pfct.Add(tfct);
            pfct.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
            tfct.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
            iTextSharp.text.Document document = new iTextSharp.text.Document();
            string newFolderName = "D:\\1Live\\GasCylinderBookingSystem\\GASESIMAGE\\DCCHALLAN\\";
            if (System.IO.Directory.Exists(newFolderName)) {
            }
            else {
                System.IO.Directory.CreateDirectory(newFolderName);
            }
            if (System.IO.File.Exists(((newFolderName + ("\\" + (slno.ToString() + ".pdf"))))) == true) {
                System.IO.File.Delete(((newFolderName + ("\\" + (slno.ToString() + ".pdf")))));
            }
            else {
            }
            iTextSharp.text.pdf.PdfWriter.GetInstance(document, new System.IO.FileStream(newFolderName + slno.ToString() + ".pdf", System.IO.FileMode.Create));
            document.Open();
            iTextSharp.text.Paragraph para4 = new iTextSharp.text.Paragraph();
            int a = dt.Rows.Count;
            if ((a == 0)) {
            }
            else {
                // Table sizing is set only when there are codes to show.
                table.WidthPercentage = 100;
                table.TotalWidth = 100;
                int rowcount2 = dt.Rows.Count;
                // Packs codes three per row. After each pass rowcount2 drops by 3 and i advances
                // by 3 (2 in the body plus the loop's 1). With 5 codes, pass one sees rowcount2 5
                // and adds codes 0, 1, 2. Pass two sees rowcount2 2 at i 3 and adds codes 3, 4 and
                // a blank, then i becomes 6 and the loop ends. With 4 codes, the second pass adds
                // code 3 and two blanks.
                for (int i = 0; (i <= dt.Rows.Count); i++) {
                    if ((rowcount2 == 1)) {
                        table.AddCell(dt.Rows[i][0].ToString());
                        table.AddCell("");
                        table.AddCell("");
                    }
                    else {
                        if ((rowcount2 == 2)) {
                            table.AddCell(dt.Rows[i][0].ToString());
                            table.AddCell(dt.Rows[(i + 1)][0].ToString());
                            table.AddCell("");
                        }
                        else {
                            // Reached when rowcount2 is 0 or below, as on the extra pass after
                            // exactly 3 codes; nothing is added.
                            if ((rowcount2 < 3)) {
                            }
                            else {
                                table.AddCell(dt.Rows[i][0].ToString());
                                table.AddCell(dt.Rows[(i + 1)][0].ToString());
                                table.AddCell(dt.Rows[(i + 2)][0].ToString());
                            }
                        }
                    }
                    // Tracks how many codes remain to be placed after this row.
                    rowcount2 = (rowcount2 - 3);
                    i = (i + 2);
                }
                para4.Add(table);
            }
            iTextSharp.text.Paragraph para5 = new iTextSharp.text.Paragraph();
            iTextSharp.text.Phrase para6 = new iTextSharp.text.Phrase();
            para6.Add(new iTextSharp.text.Chunk("* This is a syetem generated report.So,Signature not required", font12));
            para5.Add(para6);
            document.Add(pHeader);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pema);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pema2);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(pfct);
            para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            if ((a > 0)) {
                document.Add(pema1);
                para.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
                document.Add(para4);
            }
            else {
            }
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(new iTextSharp.text.Chunk(System.Environment.NewLine));
            document.Add(para5);
            document.Close();
        }
        /// <summary>
        /// Mails challan &lt;slno&gt;.pdf from ChallanFolder as an attachment to fixed To, CC and
        /// BCC recipients. The message body is fixed HTML, and the mail goes through the SMTP host
        /// and port from configuration with SSL and fixed credentials. Errors, including a missing
        /// file or a non-numeric SmtpPort, are rethrown to updateDeliverSlno.
        /// </summary>
        public void SendMail(string slno) {
            try {
                string subject = "Delivery Challan";
                // The body is an HTML table with a background image and fixed greeting text. It
                // holds no order or challan data; that travels only in the attachment.
                string mailbody = "<table width=\"750px\"  cellspacing=\"0\" cellpadding=\"0\" style=\"background-image: url(\'https://portal.example/images/Logo/Logo Full.jpg\');padding-bottom:30px;background-repeat: no-repeat;background-size:cover;\">";
                mailbody = (mailbody + "<tr><td><p style=\"padding-left:120px;line-height:24px;font-family: \'Lato\', sans-serif;font-weight:400;font-size:18px;margin-top:100px\">Dear Sir,<br><br>");
                mailbody = (mailbody + "<p style=\"padding-left:120px;line-height:24px;font-family: \'Lato\', sans-serif;font-size:18px;\">Greetings from GALTETRA Gases Limited !!</p>");
                mailbody = (mailbody + "<p style=\"padding-left:120px;line-height:24px;font-family: \'Lato\', sans-serif;font-size:18px;\">We hope that your journey with us was fulfilling so far.</p>");
                mailbody = (mailbody + "<p style=\"padding-left:120px;line-height:24px;font-family: \'Lato\', sans-serif;font-size:18px;\">We have delivered full cylinders as per the attched pdf.</p>");
                mailbody = (mailbody + "<p style=\"padding-left:120px;line-height:24px;font-family: \'Lato\', sans-serif;font-size:18px;\">We wish you an enriching journey ahead.</p>");
                mailbody = (mailbody + "<p style=\"padding-left:120px;padding-right:100px;line-height:24px;font-family: \'Lato\', sans-serif;\">Best Regards</p></td></tr>");
                mailbody = (mailbody + "<tr><td > <img src = \"https://portal.example/images/Logo/Logo Full.jpg\" style=\"height:62px;width:153px;padding-left:120px;\" >");
                mailbody = (mailbody + "<h4 style=\"padding-left:120px;padding-right:100px;line-height:24px;font-family: \'Lato\', sans-serif;margin-top:60px;\">GALTETRA Gases Limited</h4>");
                System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
                msg.From = new System.Net.Mail.MailAddress("noreply@company.example", "Online Gas Booking System");
                msg.Subject = subject;
                msg.Body = mailbody;
                msg.CC.Add("cc.recipient@company.example");
                msg.To.Add("dispatch@company.example");
                msg.Bcc.Add("bcc.recipient@company.example");
                // Needed because the body is HTML markup.
                msg.IsBodyHtml = true;
                // The path is ChallanFolder + number + ".pdf", the same path GetPdfNew wrote.
                // Recipients see only the file name, for example "42.pdf".
                System.Net.Mail.Attachment attach = new System.Net.Mail.Attachment(System.Configuration.ConfigurationManager.AppSettings["ChallanFolder"] + slno + ".pdf");
                attach.Name = slno + ".pdf";
                msg.Attachments.Add(attach);
                // Host and port come from the SmtpHost and SmtpPort settings; the port is parsed
                // with Convert.ToInt32.
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.Credentials = new System.Net.NetworkCredential("<smtp-user>", "<smtp-password>");
                // Timeout is in milliseconds: 20000 gives the send 20 seconds.
                client.Timeout = 20000;
                client.Send(msg);
                // Disposing the message also releases the attachment's hold on the PDF file.
                msg.Dispose();
                client.Dispose();
            }
            catch (System.Exception ex) {
                // Rethrown, so updateDeliverSlno skips the mailed flag and the HTTP posts and
                // returns 400.
                throw;
            }
        }
        /// <summary>
        /// Returns the distinct QR codes delivered by the user to the customer whose log rows are
        /// not yet mailed. The INNER JOINs require the user in Login_Master and the customer in
        /// Customer_Master, so log rows for an unknown customer id never reach a challan. The PDF
        /// builders read the single column by position, index 0.
        /// </summary>
        public System.Data.DataTable getDeliveryCylinderData(string entryby, string customerid) {
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            string query = "SELECT distinct CL.QRCode from CylinderTransaction_Log AS CL ";
            query = (query + "INNER JOIN Login_Master AS LM ON CL.EntryBy = LM.UserID ");
            query = (query + "INNER JOIN Customer_Master AS CM ON CL.CustomerID = CM.UserID ");
            // Same conditions that UpdateSendMailSendStatus uses, minus the joins, so the challan
            // lists the rows that are flagged next.
            query = (query + "WHERE  MailSendStatus = \'No\' and CL.CustomerID=@CustomerID and CL.EntryBy = @EntryBy and TrnStatus = \'Delivered\' ");
            System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter(query, conn);
            sda.SelectCommand.Parameters.AddWithValue("@CustomerID", customerid ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@EntryBy", entryby ?? "");
            System.Data.DataTable dt = new System.Data.DataTable();
            try {
                conn.Open();
                sda.Fill(dt);
            }
            catch (System.Data.SqlClient.SqlException ex) {
                // Rethrows after the finally block closes the connection, so the PDF step and the
                // whole delivery request fail.
                throw;
            }
            finally {
                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// Sets MailSendStatus to 'Yes' on the user's delivered rows for the customer that are
        /// still 'No'. It runs after the mail so that rows stay pending if the mail fails. Errors
        /// are rethrown.
        /// </summary>
        public void UpdateSendMailSendStatus(string entryby, string customerid) {
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                // Has no joins, so it also flags rows that getDeliveryCylinderData excluded
                // because the user or customer has no master row.
                string query = "Update  CylinderTransaction_Log set MailSendStatus=\'Yes\' where  MailSendStatus =" +
                    " \'No\' and EntryBy = @EntryBy and CustomerID=@CustomerID and TrnStatus = \'Delivered\'";
                conn.Open();
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@EntryBy", entryby ?? "");
                cmd.Parameters.AddWithValue("@CustomerID", customerid ?? "");
                if ((conn.State == System.Data.ConnectionState.Closed)) {
                    conn.Open();
                }
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (System.Exception ex) {
                conn.Close();
                throw;
            }
            finally {
                conn.Close();
            }
        }
        /// <summary>
        /// Returns VehicleNo from one unmailed delivered log row of the user that has a customer
        /// set. top(1) without ORDER BY returns whichever matching row the server yields, and the
        /// customer is not filtered. Returns an empty string when nothing matches or on error.
        /// </summary>
        public string getTruckNumber(string entryby) {
            string trucknumber = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select top(1)VehicleNo from  CylinderTransaction_Log  WHERE  MailSendStatus = \'No\'" +
                    " and EntryBy = @EntryBy and TrnStatus = \'Delivered\' and CustomerID IS NOT NULL ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@EntryBy", entryby ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    trucknumber = read["VehicleNo"].ToString();
                }
                conn.Close();
                return trucknumber;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return trucknumber;
        }
        /// <summary>
        /// Returns CompanyName, which the challans print as the customer name. Returns an empty
        /// string on no match or error.
        /// </summary>
        public string getCustomerName(string customerid) {
            string custname = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select CompanyName from  Customer_Master  WHERE  UserID = @UserID ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@UserID", customerid ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    custname = read["CompanyName"].ToString();
                }
                conn.Close();
                return custname;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return custname;
        }
        /// <summary>
        /// ServiceOfCylinder of the cylinder with this QR code, printed as Product Type. Returns an
        /// empty string on no match or error.
        /// </summary>
        public string getProductType(string qrcode) {
            string producttype = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select ServiceOfCylinder from  Cylinder_Master  WHERE  QRCode = @QRCode  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@QRCode", qrcode ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    producttype = read["ServiceOfCylinder"].ToString();
                }
                conn.Close();
                return producttype;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return producttype;
        }
        /// <summary>
        /// Capacity of the cylinder with this QR code, printed as Cylinder Type. Returns an empty
        /// string on no match or error.
        /// </summary>
        public string getCylType(string qrcode) {
            string cyltype = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select Capacity from  Cylinder_Master  WHERE  QRCode = @QRCode  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@QRCode", qrcode ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    cyltype = read["Capacity"].ToString();
                }
                conn.Close();
                return cyltype;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return cyltype;
        }
        /// <summary>
        /// Code column of Cylinder_Master for this QR code, printed as Cylinder No by GetPdfNew.
        /// Returns an empty string on no match or error.
        /// </summary>
        public string getGaltetraSlno(string qrcode) {
            string galtetraslno = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select GALTETRACode from  Cylinder_Master  WHERE  QRCode = @QRCode  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@QRCode", qrcode ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    galtetraslno = read["GALTETRACode"].ToString();
                }
                conn.Close();
                return galtetraslno;
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return galtetraslno;
        }
        public string getLocation1(string entryby) {
            string depotcode = "";
            string location = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select DeportID from  DeportUser_Mapping  WHERE  UserID = @UserID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@UserID", entryby ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    depotcode = read["DeportID"].ToString();
                }
                // Closing the connection also ends the open reader, so the same connection object
                // can be reopened for the second query.
                conn.Close();
                string query1 = "select Location1 from  DepotLocation_Master  WHERE  DCode = @DCode  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm1 = new System.Data.SqlClient.SqlCommand(query1, conn);
                // When the user has no mapping row, the second query still runs with depotcode
                // still empty.
                comm1.Parameters.AddWithValue("@DCode", depotcode);
                System.Data.SqlClient.SqlDataReader read1 = comm1.ExecuteReader();
                if (read1.Read()) {
                    location = read1["Location1"].ToString();
                }
            }
            catch (System.Exception ex) {
                // Errors are swallowed; location keeps whatever value it had, empty unless the
                // second read already succeeded.
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return location;
        }
        /// <summary>
        /// Same two-step lookup as getLocation1, returning Location2 of the user's depot, or an
        /// empty string.
        /// </summary>
        public string getLocation2(string entryby) {
            string depotcode = "";
            string location = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select DeportID from  DeportUser_Mapping  WHERE  UserID = @UserID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@UserID", entryby ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    depotcode = read["DeportID"].ToString();
                }
                conn.Close();
                string query1 = "select Location2 from  DepotLocation_Master  WHERE  DCode = @DCode  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm1 = new System.Data.SqlClient.SqlCommand(query1, conn);
                comm1.Parameters.AddWithValue("@DCode", depotcode);
                System.Data.SqlClient.SqlDataReader read1 = comm1.ExecuteReader();
                if (read1.Read()) {
                    location = read1["Location2"].ToString();
                }
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return location;
        }
        /// <summary>
        /// Same two-step lookup as getLocation1, returning Location3 of the user's depot, or an
        /// empty string.
        /// </summary>
        public string getLocation3(string entryby) {
            string depotcode = "";
            string location = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select DeportID from  DeportUser_Mapping  WHERE  UserID = @UserID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@UserID", entryby ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    depotcode = read["DeportID"].ToString();
                }
                conn.Close();
                string query1 = "select Location3 from  DepotLocation_Master  WHERE  DCode = @DCode  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm1 = new System.Data.SqlClient.SqlCommand(query1, conn);
                comm1.Parameters.AddWithValue("@DCode", depotcode);
                System.Data.SqlClient.SqlDataReader read1 = comm1.ExecuteReader();
                if (read1.Read()) {
                    location = read1["Location3"].ToString();
                }
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return location;
        }
        /// <summary>
        /// Same two-step lookup as getLocation1, returning Location4 of the user's depot, or an
        /// empty string.
        /// </summary>
        public string getLocation4(string entryby) {
            string depotcode = "";
            string location = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString);
            try {
                string query = "select DeportID from  DeportUser_Mapping  WHERE  UserID = @UserID  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@UserID", entryby ?? "");
                System.Data.SqlClient.SqlDataReader read = comm.ExecuteReader();
                if (read.Read()) {
                    depotcode = read["DeportID"].ToString();
                }
                conn.Close();
                string query1 = "select Location4 from  DepotLocation_Master  WHERE  DCode = @DCode  ";
                conn.Open();
                System.Data.SqlClient.SqlCommand comm1 = new System.Data.SqlClient.SqlCommand(query1, conn);
                comm1.Parameters.AddWithValue("@DCode", depotcode);
                System.Data.SqlClient.SqlDataReader read1 = comm1.ExecuteReader();
                if (read1.Read()) {
                    location = read1["Location4"].ToString();
                }
            }
            catch (System.Exception ex) {
                conn.Close();
            }
            finally {
                conn.Close();
            }
            return location;
        }
        
    }
}
