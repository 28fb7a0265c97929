/*
 * Turns a list of addresses into selectable rows for a location picker, and reports either the
 * address that was picked or that the picker was cancelled. SetAddresses builds one row per
 * address and wires each row's select event to raise this view model's own SelectClickedEvent,
 * carrying that address. The cancel command raises CancelClickedEvent with null event args.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using DryIoc;
using IContainer = DryIoc.IContainer;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.Controls.Table.ViewModels;
using NORVELOR.Helpers;

namespace NORVELOR.ViewModels
{
    /// <summary>
    /// View Model with data for LocationSelectorPage.
    /// </summary>
    public class LocationSelectorPageViewModel : BaseViewModel
    {
        private System.Collections.ObjectModel.ObservableCollection<LocationOptionCellViewModel> listCells;
        public ICommand CancelClickedCommand { get; private set; }

        public System.Collections.ObjectModel.ObservableCollection<LocationOptionCellViewModel> ListCells
        {
            get
            {
                return listCells;
            }
            set
            {
                SetProperty(ref listCells, value);
            }
        }

        public LocationSelectorPageViewModel(IContainer container)
        {
            CancelClickedCommand = new Xamarin.Forms.Command<object>(obj =>
            {
                CancelClickedEvent?.Invoke(this, null);
            });
        }

        public event EventHandler CancelClickedEvent;
        public event EventHandler<SelectedEventArgs> SelectClickedEvent;

        public class SelectedEventArgs : EventArgs
        {
            public Address Address { get; set; }
        }

        /// <summary>
        /// Each row gets its zero-based position as its index. ListCells is assigned once, after
        /// all rows are built, rather than filled row by row. An empty list yields an empty
        /// collection.
        /// </summary>
        public void SetAddresses(List<Address> addresses)
        {
            var cells = new System.Collections.ObjectModel.ObservableCollection<LocationOptionCellViewModel>();
            int index = 0;
            foreach (var address in addresses)
            {
                var newItem = new LocationOptionCellViewModel(index, address.ToString());
                // The foreach variable is fresh on each iteration, so each row's handler reports
                // its own address rather than the last one.
                newItem.SelectClickedEvent += (sender, e) =>
                {
                    SelectClickedEvent?.Invoke(this, new SelectedEventArgs { Address = address });
                };
                cells.Add(newItem);
                index++;
            }
            ListCells = cells;
        }

        public class Address
        {
            public string address;
            public int score;
            public double geoPositionX;
            public double geoPositionY;

            /// <summary>
            /// Example: address "Oak Road" with score 7 displays as "Oak Road (Score: 7)". The geo
            /// positions are not part of the text.
            /// </summary>
            public override string ToString()
            {
                return $"{address} (Score: {score})";
            }
        }
    }
}
