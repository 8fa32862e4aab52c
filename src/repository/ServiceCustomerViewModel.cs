/*
 * Loads the customers with service history in a date range into the inherited Customers
 * collection, grouping each customer number's history rows under one Customer. Rows come sorted by
 * customer number and then line id, so each customer's services are in line order. Rows with
 * history code HIST are excluded. Customers start flagged for email unless the address is missing
 * or fails IsValidEmail, and after reading each one is subscribed so flag changes update
 * AllSelected.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using LanveVo.model;
using System.Configuration;

namespace LanveVo.repository
{
    class ServiceCustomerViewModel : CustomerViewModel
    {
        public void getCustomersForServiceDateRange(DateTime start, DateTime end)
        {
            // Detaching first keeps dropped customers from reaching this view model.
            foreach (Customer customer in Customers)
            { customer.PropertyChanged -= this.CustomerOnPropertyChanged; }
            Customers.Clear();

            // The <> test is not true for a NULL history code, so those rows are dropped as well,
            // which lets the HistoryCode cast below always get a string.
            string sqlquery = @"SELECT C.CustNo AS CustNo, C.FirstName AS FirstName, C.LastName AS LastName, L.Email AS EmailAddress, 
                    H.Date AS HistoryDate, H.Department AS Department, H.[Line ID] AS LineID, H.[History Code] AS HistoryCode,
                    H.Description AS Description, H.Reference AS Reference
                FROM Customer C INNER JOIN
                    Location L on L.CustNo = C.CustNo INNER JOIN
                    ViewListHistory H on H.Customer = C.CustNo AND H.Location = L.LocNo
                    WHERE H.Date >= @p0 AND H.Date <= @p1
                        AND H.[History Code] <> 'HIST'
                ORDER BY C.CustNo, H.[Line ID]";

            string connectionstring = ConfigurationManager.ConnectionStrings["Pelsatix"].ConnectionString;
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
                        // A change of customer number closes the customer being built: for rows A,
                        // B, B it adds A and starts B, both B services are attached, and B joins
                        // the list after the loop.
                        if (c != CustNo)
                        {
                            if (CustNo != "")
                                Customers.Add(cust);
                            cust = new model.Customer { SendEmail = true, CustNo = c, FirstName = reader["FirstName"] as string, LastName = reader["LastName"] as string, EmailAddress = reader["EmailAddress"] as string };
                            if (cust.EmailAddress == null || !cust.IsValidEmail())
                                cust.SendEmail = false;
                        }
                        int line_id;
                        // A LineID that is NULL or not numeric becomes 0 rather than failing the load.
                        int.TryParse(reader["LineID"] as string, out line_id);
                        Service serv = new Service { HistoryDate = (DateTime)reader["HistoryDate"], Reference = reader["Reference"] as string, Description = reader["Description"] as string, Department = reader["Department"] as string, LineID = line_id, HistoryCode = (string)reader["HistoryCode"] };
                        cust.Services.Add(serv);
                        CustNo = c;
                    }
                    if (CustNo != "")
                        Customers.Add(cust);
                }
                finally
                {
                    // Reached even if a read throws, so customers already added are still
                    // subscribed.
                    reader.Close();
                    foreach (Customer customer in Customers)
                    {
                        customer.PropertyChanged += this.CustomerOnPropertyChanged;
                    }
                }
            }
        }
    }
}
