/*
 * Loads the customers who had equipment installed in a date range into the inherited Customers
 * collection, with one Customer per customer number holding all of its equipment rows. The query
 * sorts by customer number, so each customer's rows arrive together and are grouped as they are
 * read. Each new customer starts flagged for email unless its address is missing or fails
 * IsValidEmail. After reading, AllSelected is marked true and every customer is subscribed, so
 * later flag changes update it.
 */
using System;
using System.Data.SqlClient;
using LanveVo.model;
using System.Configuration;

namespace LanveVo.repository
{
    class EquipmentCustomerViewModel : CustomerViewModel
    {
        public void getCustomersForInstallDateRange(DateTime start, DateTime end)
        {
            // Old customers are detached before the clear so they no longer reach this view model.
            foreach (Customer customer in Customers)
            { customer.PropertyChanged -= this.CustomerOnPropertyChanged; }
            Customers.Clear();

            string sqlquery = @"SELECT C.CustNo AS CustNo, C.FirstName AS FirstName, C.LastName AS LastName, L.Email AS EmailAddress, 
                E.Mfg AS Mfg, E.Model AS Model, E.Notes AS Notes, E.EqType AS Type, E.Install AS Install, E.Serial AS Serial 
                FROM Customer C INNER JOIN
                    Location L on L.CustNo = C.CustNo INNER JOIN
                    Equip E on E.CustNo = C.CustNo AND E.LocNo = L.LocNo
                WHERE E.Install >= @p0 AND Install <= @p1
                ORDER BY C.CustNo";

            string connectionstring = ConfigurationManager.ConnectionStrings["Pelsatix"].ConnectionString;
            // Holds the previous row's customer number; a customer is added only when the number
            // changes after one has been started, and the last one is added after the loop.
            string CustNo = "";
            model.Customer cust = new model.Customer();
            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                SqlCommand cmd = new SqlCommand(sqlquery, conn);
                cmd.Parameters.AddWithValue("p0", start);
                cmd.Parameters.AddWithValue("p1", end);

                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        string c = (string)reader["CustNo"];
                        // For rows A, A, B, the first A starts a customer and the second adds
                        // equipment to it; B then adds A to the list and starts B, and B is added
                        // after the loop.
                        if (c != CustNo)
                        {
                            if (CustNo != "")
                                Customers.Add(cust);
                            cust = new model.Customer { SendEmail = true, CustNo = c, FirstName = reader["FirstName"] as string, LastName = reader["LastName"] as string, EmailAddress = reader["EmailAddress"] as string };
                            if (cust.EmailAddress == null || !cust.IsValidEmail())
                                cust.SendEmail = false;
                        }
                        // A database NULL in a text column becomes null.
                        Equipment equip = new Equipment { Type = reader["Type"] as string, Mfg = reader["Mfg"] as string, Model = reader["Model"] as string, Notes = reader["Notes"] as string, Install = (DateTime)reader["Install"], Serial = reader["Serial"] as string };
                        cust.Equipment.Add(equip);
                        CustNo = c;
                    }
                    if (CustNo != "")
                        Customers.Add(cust);
                }
                finally
                {
                    // The finally block runs even when a read throws, so customers already added
                    // still get subscribed.
                    reader.Close();
                    // The guard keeps this from going through the customers. It only marks the
                    // state as all selected, even if some customers were left unselected above.
                    _allSelectedChanging = true;
                    this.AllSelected = true;
                    _allSelectedChanging = false;
                    foreach (Customer customer in Customers)
                    {
                        customer.PropertyChanged += this.CustomerOnPropertyChanged;
                    }
                }
            }
        }
    }
}
