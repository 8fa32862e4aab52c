using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LanveVo.model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanveVo.Tests
{
    public class SendGridTests
    {
        /// <summary>
        /// Sends through the SendGrid stand-in, which the test script starts with the outbox
        /// folder named in SENDGRID_OUTBOX.
        /// </summary>
        [Fact]
        public async Task SendEmailPostsTheTemplateWithTheCustomerAsItsData()
        {
            string address = Guid.NewGuid() + "@example.com";
            string templateId = ConfigurationManager.AppSettings["SendGridInstallTemplateId"];
            var customer = new Customer { FirstName = "Ann", LastName = "Lee" };
            customer.Equipment.Add(new Equipment { Serial = "SN-42" });

            await new model.SendGrid().SendEmail(customer, address, templateId);

            var sent = Directory.GetFiles(Environment.GetEnvironmentVariable("SENDGRID_OUTBOX"))
                .Select(file => JObject.Parse(File.ReadAllText(file)))
                .Where(mail => (string)mail["personalizations"][0]["to"][0]["email"] == address);
            var message = Assert.Single(sent);
            var data = message["personalizations"][0]["dynamic_template_data"];
            Assert.Equal(templateId, (string)message["template_id"]);
            Assert.Equal("Ann", (string)data["FirstName"]);
            Assert.Equal("SN-42", (string)data["Equipment"][0]["Serial"]);
            // A customer ticked by hand with no address is refused by the service.
            await Assert.ThrowsAsync<HttpRequestException>(() => new model.SendGrid().SendEmail(customer, null, templateId));
        }
    }
}
