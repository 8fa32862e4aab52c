/*
 * Base view model holding a customer list and a three-state AllSelected flag that is kept in step
 * with the customers' SendEmail flags. Setting AllSelected to true or false sets every customer's
 * flag. A customer's SendEmail change recomputes AllSelected as true, false, or null for a mix.
 * Subclasses fill Customers and must subscribe CustomerOnPropertyChanged to each customer, or the
 * second direction does nothing. The shared _allSelectedChanging flag keeps each direction from
 * triggering the other.
 */
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using LanveVo.model;

namespace LanveVo.repository
{
    class CustomerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set while either direction runs, and by subclasses, so the other direction returns at
        /// once instead of looping.
        /// </summary>
        protected bool _allSelectedChanging;

        private bool? _allSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ObservableCollection<Customer> _customers = new ObservableCollection<Customer>();

        public ObservableCollection<Customer> Customers
        {
            get { return _customers; }
            set
            {
                if (Equals(value, _customers)) return;

                _customers = value;
                OnPropertyChanged();
            }
        }
        public CustomerViewModel()
        {

            foreach (Customer customer in this.Customers)
            { customer.PropertyChanged += this.CustomerOnPropertyChanged; }
        }
        protected void CustomerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Customer.SendEmail))
            { RecheckAllSelected(); }
        }
        private void AllSelectedChanged()
        {
            if (_allSelectedChanging)
                return;
            try
            {
                _allSelectedChanging = true;
                if (AllSelected == true)
                    foreach (Customer customer in this.Customers)
                        customer.SendEmail = true;
                if (AllSelected == false)
                    foreach (Customer customer in this.Customers)
                        customer.SendEmail = false;
            }
            finally
            {
                _allSelectedChanging = false;
            }
        }
        private void RecheckAllSelected()
        {
            if (_allSelectedChanging)
                return;
            try
            {
                _allSelectedChanging = true;
                // For example, flags true, false, true give null, and an empty list gives true,
                // since All holds when there are no items.
                if (Customers.All(e => e.SendEmail))
                {
                    AllSelected = true;
                }
                else if (Customers.All(e => !e.SendEmail))
                {
                    AllSelected = false;
                }
                else
                    AllSelected = null;
            }
            finally
            {
                _allSelectedChanging = false;
            }
        }
        public bool? AllSelected
        {
            get => _allSelected;
            set
            {
                // The customers are updated before listeners hear of the new value.
                if (value == _allSelected) return;
                _allSelected = value;
                AllSelectedChanged();
                OnPropertyChanged();
            }
        }

    }
}
