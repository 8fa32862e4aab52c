/*
 * Writes rows straight into the Customer, Location, Equip and ViewListHistory tables through the
 * Pelsatix connection string. It then loads a date range through EquipmentCustomerViewModel or
 * ServiceCustomerViewModel and checks which customers and lines come back and how SendEmail and
 * AllSelected end up. The helpers insert by column position with no column list, so their argument
 * order has to follow each table's column order in the schema.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using LanveVo.repository;
using Xunit;

namespace LanveVo.Tests
{
    /// <summary>
    /// Loads through the view models from the SQL Server stand-in, which the test script starts.
    /// Each test uses its own customers and days of the shared database.
    /// </summary>
    public class PelsatixTests
    {
        static void Insert(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["Pelsatix"].ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i]);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        static void AddCustomer(string custNo, string email)
        {
            Insert("INSERT INTO Customer VALUES (@p0, @p1, @p2)", custNo, "First " + custNo, "Last");
            Insert("INSERT INTO Location VALUES (@p0, @p1, @p2)", custNo, "1", email);
        }

        static void AddEquipment(string custNo, DateTime install)
        {
            Insert("INSERT INTO Equip VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                custNo, "1", "Furnace", "Acme", "F100", "", install, "SN-" + custNo);
        }

        static void AddService(string custNo, DateTime date, string lineId, string historyCode)
        {
            Insert("INSERT INTO ViewListHistory VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                custNo, "1", date, "Service", lineId, historyCode, "Visit", "R-" + lineId);
        }

        [Fact]
        public void InstallationsLoadOneCustomerPerCustNoUntickedWithoutValidEmail()
        {
            var day = new DateTime(2020, 3, 5);
            AddCustomer("I1", "ann@example.com");
            // I2 has NULL names and an email that is not an address, which is the case expected to
            // load unticked.
            Insert("INSERT INTO Customer VALUES (@p0, NULL, NULL)", "I2");
            Insert("INSERT INTO Location VALUES (@p0, @p1, @p2)", "I2", "1", "no address");
            // The range runs from midnight to 23:00 of the day, so I1's 09:00 and 22:00 installs
            // count and the next day's does not, giving two lines. I2's midnight install and the
            // 01:00 row with NULL text fields give its two.
            AddEquipment("I1", day.AddHours(9));
            AddEquipment("I1", day.AddHours(22));
            AddEquipment("I1", day.AddDays(1));
            AddEquipment("I2", day);
            Insert("INSERT INTO Equip VALUES (@p0, @p1, NULL, NULL, NULL, NULL, @p2, NULL)", "I2", "1", day.AddHours(1));

            var viewModel = new EquipmentCustomerViewModel();
            viewModel.getCustomersForInstallDateRange(day, day.AddHours(23));

            Assert.Equal(new[] { "I1", "I2" }, viewModel.Customers.Select(customer => customer.CustNo));
            Assert.Equal(2, viewModel.Customers[0].Equipment.Count);
            Assert.Equal(2, viewModel.Customers[1].Equipment.Count);
            Assert.True(viewModel.Customers[0].SendEmail);
            Assert.False(viewModel.Customers[1].SendEmail);
            Assert.True(viewModel.AllSelected);
        }

        [Fact]
        public void UntickingAfterALoadKeepsAllSelectedInStep()
        {
            var day = new DateTime(2021, 6, 1);
            AddCustomer("U1", "u1@example.com");
            AddCustomer("U2", "u2@example.com");
            AddEquipment("U1", day);
            AddEquipment("U2", day);
            var viewModel = new EquipmentCustomerViewModel();
            viewModel.getCustomersForInstallDateRange(day, day.AddHours(23));

            // Unticking one of two ticked customers leaves AllSelected null for the mixed state,
            // and unticking the other turns it false.
            viewModel.Customers[0].SendEmail = false;
            Assert.Null(viewModel.AllSelected);
            viewModel.Customers[1].SendEmail = false;
            Assert.False(viewModel.AllSelected);
        }

        [Fact]
        public void ServicesLeaveOutHistLinesAndComeInLineOrder()
        {
            var day = new DateTime(2022, 4, 4);
            AddCustomer("S1", "s1@example.com");
            AddService("S1", day.AddHours(10), "3", "REP");
            AddService("S1", day.AddHours(10), "2", "HIST");
            AddService("S1", day.AddHours(10), "x", "REP");
            AddService("S1", day.AddHours(10), "1", "REP");
            Insert("INSERT INTO ViewListHistory VALUES (@p0, @p1, @p2, NULL, NULL, @p3, NULL, NULL)", "S1", "1", day.AddHours(11), "REP");

            var viewModel = new ServiceCustomerViewModel();
            viewModel.getCustomersForServiceDateRange(day, day.AddHours(23));

            // The HIST line is dropped and the other four are expected as 0, 1, 3, 0, so the x ID
            // and the NULL one, neither of them a number, must each come out as 0.
            Assert.Equal(new[] { 0, 1, 3, 0 }, viewModel.Customers.Single().Services.Select(service => service.LineID));
        }
    }
}
