/*
 * Serves order information through two HTTP POST actions behind the BasicAuthentication attribute:
 * an order list for a user and the delivery breakdown of one order. The list action first calls
 * getUserType to choose between a per-customer query and an unfiltered one. The breakdown action
 * calls getcountStatus to choose between grouped DeliveryPlan_Master rows and a fallback built
 * from Order_Details. Both helpers and both actions open their own SqlConnection from the shared
 * GasBooking_DB connection string.
 */
using CylinderRegisterAPI.Authentication;
using CylinderRegisterAPI.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.Http;

namespace CylinderRegisterAPI.Controllers
{
    public class CustomerDetailsController : ApiController
    {
        private static readonly string ConnectionCon = ConfigurationManager.ConnectionStrings["GasBooking_DB"].ConnectionString;

        /// <summary>
        /// Lists orders newest first, with the booking date formatted as dd-MM-yyyy and the status
        /// text joined from Status_Master. A null body or empty UserID gives 400.
        /// </summary>
        [BasicAuthentication]
        [HttpPost]
        /// <summary>
        /// getAllOrderDetailsCustomerWise
        /// </summary>
        /// <param name="CCWI"></param>
        /// <returns></returns>
        public IHttpActionResult getAllOrderDetailsCustomerWise([FromBody] AllOrderDetailsCustomerWiseInp CCWI)
        {
            SqlConnection Con = new SqlConnection(ConnectionCon);

            var response = new AllOrderDetailsCustomerWiseOut();
            if (string.IsNullOrEmpty(CCWI?.UserID))
            {
                return BadRequest();
            }
            string orderid = "";
            string bookerdate;
            string status = "";
            // Called outside the try, so an exception rethrown by getUserType leaves the action
            // instead of becoming the 400 below.
            string usertype = getUserType(CCWI.UserID);


            try
            {
                List<ODetail> oDetails = new List<ODetail>();
                string detailsql = "";
                // Only user type "1" is restricted to orders whose CustomerID equals the UserID.
                // Any other value, including "" for an unknown user, gets every order.
                if (usertype == "1")
                {
                    detailsql = "select GM.OrderID,FORMAT(GM.BookedDate, 'dd-MM-yyyy') as BookingDate,SM.StatusDesc as OrderStatus FROM GasOrder_Master AS GM INNER JOIN Status_Master AS SM ON GM.Status=SM.SLNO WHERE GM.CustomerID=@UserID order by GM.OrderID desc";
                }
                else
                {
                    detailsql = "select GM.OrderID,FORMAT(GM.BookedDate, 'dd-MM-yyyy') as BookingDate,SM.StatusDesc as OrderStatus FROM GasOrder_Master AS GM INNER JOIN Status_Master AS SM ON GM.Status=SM.SLNO order by GM.OrderID desc ";

                }
                Con.Open();
                SqlCommand dcmd = new SqlCommand(detailsql, Con);
                // Added in both branches; the unfiltered query simply doesn't reference it.
                dcmd.Parameters.AddWithValue("@UserID", CCWI.UserID);

                SqlDataReader dreader = dcmd.ExecuteReader();

                if (dreader.HasRows)
                {
                    while (dreader.Read())
                    {
                        orderid = dreader["OrderID"].ToString();
                        bookerdate = dreader["BookingDate"].ToString();
                        status = dreader["OrderStatus"].ToString();
                        response.StatusCode = "MSPLS00";
                        oDetails.Add(new ODetail
                        {
                            OrderNo = orderid,
                            BookingDate = bookerdate,
                            OrderStatus = status
                        });

                        response.OrderDetails = oDetails;
                    }
                }
                else
                {

                }

                Con.Close();
                // orderid stays "" only when no row was read, so this marks an empty result.
                // Unlike the other lists, no placeholder entry is added and OrderDetails is not
                // assigned.
                if (orderid == "")
                {
                    response.StatusCode = "MSPLE02";
                }
                else
                {

                }


                return Ok(response);
            }
            catch (Exception)
            {
                Con.Close();
                response.StatusCode = "MSPLE01";
                return BadRequest();
            }
            finally
            {
                Con.Close();
            }
        }

        /// <summary>
        /// Returns the delivery lines for one OrderID. A null body or empty OrderID gives 400.
        /// </summary>
        [BasicAuthentication]
        [HttpPost]
        /// <summary>
        /// getAllOrderDetailsOIDWise
        /// </summary>
        /// <returns></returns>
        public IHttpActionResult getAllOrderDetailsOIDWise([FromBody] AllOrderDetailsOIDWiseInp CCWI)
        {
            SqlConnection Con = new SqlConnection(ConnectionCon);

            var response = new AllOrderDetailsOIDWiseOut();

            List<PlanDetail> planDetails = new List<PlanDetail>();

            if (string.IsNullOrEmpty(CCWI?.OrderID))
            {
                return BadRequest();
            }
            string orderid = "";
            string deliveryorderid = "";
            string lotno = "";
            string comodity = "";
            string delstatus = "";
            string galtetraqty = "";
            string custqty = "";


            try
            {

                // Returns the DeliveryPlan_Master row count as text. It returns "" only if the
                // count query failed, and Convert.ToInt32("") then throws into the catch, giving
                // 400.
                string count = getcountStatus(CCWI.OrderID);
                string detailsql = "";
                // With plan rows, the result has one line per lot, commodity, quantity and
                // delivery status, with cylinder quantities summed inside each group and rows with
                // plan Status 0 excluded.
                if (Convert.ToInt32(count) > 0)
                {
                    detailsql = "select DM.OrderID,GM.BookedDate,DSM.StatusDesc as OrderStatus,DM.LotNo,CM.Comodity,(DM.DeliverQty) as TotalQty,sum(DM.GALTETRACylinderQty) as GaltetraQty,SUM(DM.CustomerCylinderQty) as CustQty,DSM.StatusDesc as DeliverStatus from DeliveryPlan_Master  AS DM LEFT JOIN GasOrder_Master AS GM ON GM.OrderID=DM.OrderID INNER JOIN Comodity_Master as CM ON CM.SLNO=DM.Comodity INNER JOIN Status_Master AS SM ON SM.SLNO=GM.Status INNER JOIN DeliveryStatus_Master AS DSM ON DSM.SLNO=DM.Status where  GM.OrderID=@OrderID and DM.Status<>0 group by DM.OrderID,GM.BookedDate,SM.StatusDesc,DM.LotNo,CM.Comodity,DM.DeliverQty,DSM.StatusDesc ";
                }
                else
                {
                    // With no plan rows, each active Order_Details line is reported as one line:
                    // LotNo 'NA', the whole quantity as GaltetraQty, CustQty 0, and the order
                    // status standing in for the delivery status.
                    detailsql = "Select GM.OrderID,BookedDate,SM.StatusDesc as OrderStatus,'NA' as LotNo,CM.Comodity,OD.Quantity as TotalQty,OD.Quantity as GaltetraQty,0 as CustQty,SM.StatusDesc as DeliverStatus  FROM  GasOrder_Master AS GM INNER JOIN Order_Details AS OD ON GM.OrderID=OD.OrderID AND OD.Status<>'0' INNER JOIN Status_Master AS SM ON SM.SLNO=GM.Status INNER JOIN Comodity_Master as CM ON CM.SLNO=OD.Comodity WHERE GM.Orderid=@OrderID  ";
                }
                Con.Open();
                SqlCommand dcmd = new SqlCommand(detailsql, Con);
                dcmd.Parameters.AddWithValue("@OrderID", CCWI.OrderID);

                SqlDataReader dreader = dcmd.ExecuteReader();

                if (dreader.HasRows)
                {

                    while (dreader.Read())
                    {
                        deliveryorderid = dreader["OrderID"].ToString();
                        lotno = dreader["LotNo"].ToString();
                        comodity = dreader["Comodity"].ToString();
                        delstatus = dreader["DeliverStatus"].ToString();
                        galtetraqty = dreader["GaltetraQty"].ToString();
                        custqty = dreader["CustQty"].ToString();
                        response.StatusCode = "MSPLE00";

                        planDetails.Add(new PlanDetail
                        {
                            OrderID = deliveryorderid,
                            SlotNo = lotno,
                            MaterialType = comodity,
                            GaltetraQty = galtetraqty,
                            CustQty = custqty,
                            Status = delstatus


                        });

                        response.PlanDetails = planDetails;
                    }
                }
                else
                {
                    // No rows from the chosen query gives one all-empty PlanDetail.
                    response.StatusCode = "MSPLE02";

                    planDetails.Add(new PlanDetail
                    {
                        OrderID = deliveryorderid,
                        SlotNo = lotno,
                        MaterialType = comodity,
                        GaltetraQty = galtetraqty,
                        CustQty = custqty,
                        Status = delstatus


                    });

                    response.PlanDetails = planDetails;
                }

                Con.Close();

                return Ok(response);
            }
            catch (Exception ex)
            {
                response.StatusCode = "MSPLE01";
                return BadRequest();

            }
            finally
            {
                Con.Close();
            }
        }



        #region Function

        /// <summary>
        /// Resolves a user type string. Login_Master.UserType is read first, and any matching
        /// Customer_Master row overrides it with "1". A user found in neither table gets "".
        /// Database errors are rethrown.
        /// </summary>
        public string getUserType(string userid)
        {
            string usertype = "";
            SqlConnection Con = new SqlConnection(ConnectionCon);
            // A second connection is used because the first reader is still open on Con; without
            // MARS, one SqlConnection allows only one open reader at a time.
            SqlConnection Con1 = new SqlConnection(ConnectionCon);
            try
            {
                string sql = "select UserType from Login_Master where UserID=@UserID  ";
                Con.Open();
                SqlCommand cmd = new SqlCommand(sql, Con);
                cmd.Parameters.AddWithValue("@UserID", userid ?? "");

                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    usertype = reader["UserType"].ToString();
                }

                string sql1 = "select UserID from   Customer_Master where UserID=@UserID  ";
                Con1.Open();
                SqlCommand cmd1 = new SqlCommand(sql1, Con1);
                cmd1.Parameters.AddWithValue("@UserID", userid ?? "");

                SqlDataReader reader1 = cmd1.ExecuteReader();
                if (reader1.Read())
                {
                    usertype = "1";
                }
                Con.Close();
                Con1.Close();
                return usertype;


            }
            catch (Exception ex1)
            {
                Con.Close();
                Con1.Close();
                throw;
            }
            finally
            {
                Con.Close();
                Con1.Close();
            }
            return usertype;
        }

        /// <summary>
        /// Counts DeliveryPlan_Master rows for an order and returns the count as text, for example
        /// "3", or "0" when there are none. On any database error it returns "".
        /// </summary>
        public string getcountStatus(string orderid)
        {
            string countstatus = "";
            SqlConnection Con = new SqlConnection(ConnectionCon);
            SqlConnection Con1 = new SqlConnection(ConnectionCon);
            try
            {
                string sql = "select Count(*) as count from DeliveryPlan_Master WHERE OrderID=@OrderID  ";
                Con.Open();
                SqlCommand cmd = new SqlCommand(sql, Con);
                cmd.Parameters.AddWithValue("@OrderID", orderid ?? "");

                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    countstatus = reader["count"].ToString();
                }
                Con.Close();
                return countstatus;


            }
            catch (Exception ex1)
            {
                Con.Close();

            }
            finally
            {
                Con.Close();

            }
            return countstatus;
        }
        #endregion
    }
}
