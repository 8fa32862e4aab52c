/*
 * Drives the main window's two tabs, installations and services. Each tab has its own view model,
 * and that view model's Customers collection feeds a grid through a CollectionViewSource. On load
 * both date ranges are set and both lists are fetched. A refresh reloads one view model for the
 * picked range, and the select-all boxes flip every loaded customer's SendEmail flag. The send
 * buttons mail each flagged customer through SendGrid with one template per tab, and the print
 * buttons copy a grid into a shared Excel workbook.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LanveVo.repository;
using LanveVo.model;

namespace LanveVo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Kept for the window's lifetime, because the grid's view source points at its Customers
        /// collection, which each refresh clears and refills rather than replaces.
        /// </summary>
        EquipmentCustomerViewModel equipmentCustomerViewModel = new EquipmentCustomerViewModel();
        ServiceCustomerViewModel serviceCustomerViewModel = new ServiceCustomerViewModel();
        /// <summary>
        /// One exporter for the window, so every print goes into the same Excel workbook.
        /// </summary>
        ExportToExcel exporter = new ExportToExcel();

        public MainWindow()
        {
            InitializeComponent();
        }
        private async void SendInstallationEmails_Click(object sender, RoutedEventArgs e)
        {
            model.SendGrid sendGrid = new model.SendGrid();

            string msg = "Emails Sent to: ";
            string customers = "\n";
            // The grid's items are the view model's customers, and sends run one at a time; a send
            // that throws ends the handler there, so later customers are skipped and no summary
            // appears.
            foreach (Customer cust in equipmentCustomerDataGrid.ItemsSource)
            {
                // With testing checked, every flagged customer's mail goes to the test address,
                // and the summary lists that address.
                string email = cbxTesting.IsChecked.Value ? tbTestEmail.Text : cust.EmailAddress;
                if (cust.SendEmail)
                {
                    string template_id = ConfigurationManager.AppSettings["SendGridInstallTemplateId"];
                    await sendGrid.SendEmail(cust, email, template_id);
                    customers += cust.FirstName+" "+cust.LastName+" at "+email+"\n";
                }
            }
            MessageBox.Show(msg + customers);
        }
        private async void SendServiceEmails_Click(object sender, RoutedEventArgs e)
        {
            model.SendGrid sendGrid = new model.SendGrid();

            string msg = "Emails Sent to: ";
            string customers = "\n";
            foreach (Customer cust in serviceCustomerDataGrid.ItemsSource)
            {
                string email = cbxServiceTesting.IsChecked.Value ? tbServiceTestEmail.Text : cust.EmailAddress;
                if (cust.SendEmail)
                {
                    string template_id = ConfigurationManager.AppSettings["SendGridServiceTemplateId"];
                    await sendGrid.SendEmail(cust, email, template_id);
                    customers += cust.FirstName + " " + cust.LastName + " at " + email + "\n";
                }
            }
            MessageBox.Show(msg + customers);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //
            //  Installations
            //
            DateTime start_end = DateTime.Today.AddYears(-1);
            // Both pickers get the same day one year back, so the first load covers that single
            // day.
            startDate.SelectedDate = start_end;
            endDate.SelectedDate = start_end;
            var equipmentViewSource = ((CollectionViewSource)FindResource("equipmentViewSource"));
            equipmentViewSource.Source = equipmentCustomerViewModel.Customers;
            // Null arguments are enough here because the refresh handler reads only the pickers.
            refreshEquipmentCustomers_Click(null, null);

            //
            //  Services
            //
            serviceStartDate.SelectedDate = start_end;
            serviceEndDate.SelectedDate = start_end;
            var serviceViewSource = ((CollectionViewSource)FindResource("serviceViewSource"));
            serviceViewSource.Source = serviceCustomerViewModel.Customers;
            refreshServiceCustomers_Click(null, null);
        }
        private void refreshEquipmentCustomers_Click(object sender, RoutedEventArgs e)
        {
            DateTime start = startDate.SelectedDate ?? DateTime.Now;
            DateTime end = endDate.SelectedDate ?? DateTime.Now;
            // Pickers give midnight, so the end becomes the last time SQL Server's datetime holds
            // on that day. For example, 5 March becomes 5 March 23:59:59.997.
            equipmentCustomerViewModel.getCustomersForInstallDateRange(start, end.AddDays(1).AddMilliseconds(-3));
        }
        /// <summary>
        /// Setting each flag raises the customer's PropertyChanged, which the view model handles by
        /// recomputing AllSelected.
        /// </summary>
        private void chkEquipSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (Customer cust in equipmentCustomerViewModel.Customers)
            {
                cust.SendEmail = true;
            }
        }

        private void chkEquipSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (Customer cust in equipmentCustomerViewModel.Customers)
            {
                cust.SendEmail = false;
            }
        }
        private void refreshServiceCustomers_Click(object sender, RoutedEventArgs e)
        {
            DateTime start = serviceStartDate.SelectedDate ?? DateTime.Now;
            DateTime end = serviceEndDate.SelectedDate ?? DateTime.Now;
            // Same end of day as the installations refresh.
            serviceCustomerViewModel.getCustomersForServiceDateRange(start, end.AddDays(1).AddMilliseconds(-3));
        }

        private void chkServiceSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (Customer cust in serviceCustomerViewModel.Customers)
            {
                cust.SendEmail = true;
            }
        }

        private void chkServiceSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (Customer cust in serviceCustomerViewModel.Customers)
            {
                cust.SendEmail = false;
            }
        }

        private void printInstallations_Click(object sender, RoutedEventArgs e) { 
            // The tab name picks the worksheet, and any name other than "Installations" lands on
            // the services sheet.
            exporter.Export(equipmentCustomerDataGrid, "Installations");
        }
        private void printServices_Click(object sender, RoutedEventArgs e)
        {
            exporter.Export(serviceCustomerDataGrid, "Services");
        }
    }
}
