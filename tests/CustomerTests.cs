/*
 * Checks that Customer.IsValidEmail accepts an address but not plain text or an empty string, and
 * that setting AllSelected on EquipmentCustomerViewModel sets SendEmail on every customer,
 * whichever way each one started.
 */
using LanveVo.model;
using LanveVo.repository;
using Xunit;

namespace LanveVo.Tests
{
    public class CustomerTests
    {
        [Theory]
        [InlineData("ann@example.com", true)]
        [InlineData("not an address", false)]
        [InlineData("", false)]
        public void IsValidEmailAcceptsOnlyAnAddress(string email, bool valid)
        {
            Assert.Equal(valid, new Customer { EmailAddress = email }.IsValidEmail());
        }

        [Fact]
        public void SettingAllSelectedTicksOrUnticksEveryCustomer()
        {
            var viewModel = new EquipmentCustomerViewModel();
            // One customer starts ticked and one unticked, so each assignment to AllSelected has
            // to change at least one of them.
            viewModel.Customers.Add(new Customer { SendEmail = true });
            viewModel.Customers.Add(new Customer());

            viewModel.AllSelected = true;
            Assert.All(viewModel.Customers, customer => Assert.True(customer.SendEmail));
            viewModel.AllSelected = false;
            Assert.All(viewModel.Customers, customer => Assert.False(customer.SendEmail));
        }
    }
}
