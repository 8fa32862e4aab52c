/*
 * Sends one SendGrid dynamic-template email to a customer, with the API key, optional host and
 * sender read from app settings when the object is created. The customer object itself is the
 * template data, so the template reads its properties.
 */
using SendGrid;
using SendGrid.Helpers.Mail;
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using LanveVo.model;

namespace LanveVo.model
{
    class SendGrid
    {

        private string _apiKey = ConfigurationManager.AppSettings["SendGridApiKey"];
        // Null, when the setting is absent, means SendGrid's own service.
        private string _host = ConfigurationManager.AppSettings["SendGridHost"];
        public string fromEmail = ConfigurationManager.AppSettings["FromEmailAddress"];
        public string fromName = ConfigurationManager.AppSettings["FromEmailName"];

        public async Task SendEmail(Customer customer, string email, string templateId)
        {
            var client = new SendGridClient(_apiKey, _host);

            var from = new EmailAddress(fromEmail,fromName);
            // The display name is first and last name joined by a space, even when the mail goes
            // to a test address.
            var to = new EmailAddress(email, customer.FirstName+" "+customer.LastName);

            var msg = MailHelper.CreateSingleTemplateEmail(from, to, templateId, customer);

            // A refused send throws, so the caller does not list the customer as mailed.
            var response = await client.SendEmailAsync(msg);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException("SendGrid refused the mail to " + email + ": " + response.StatusCode);
        }
    }
}
