using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;

namespace LanveVo.model
{
    /// <summary>
    /// One customer with the equipment or service lines loaded for it. SendEmail is the grid's
    /// Send tick and raises PropertyChanged when it changes.
    /// </summary>
    public class Customer : INotifyPropertyChanged
    {
        private bool _sendEmail;

        public event PropertyChangedEventHandler PropertyChanged;

        public string CustNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public List<Equipment> Equipment { get; } = new List<Equipment>();
        public List<Service> Services { get; } = new List<Service>();

        public bool SendEmail
        {
            get { return _sendEmail; }
            set
            {
                if (value == _sendEmail) return;
                _sendEmail = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SendEmail)));
            }
        }

        public bool IsValidEmail()
        {
            try
            {
                return new MailAddress(EmailAddress).Address == EmailAddress;
            }
            catch
            {
                return false;
            }
        }
    }
}
