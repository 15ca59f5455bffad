/*
 * Shows a list of items and removes the chosen series renderer from both the graph control and the
 * list. The passed list is copied into an ObservableCollection, so removals update the bound list
 * without changing the caller's list. The remove command is created on its first read and then
 * reused.
 */
using Pelbemex.GarleDor.Grids;
using Pelbemex.GarleDor.Grids.Elements;
using Pelbemex.GarleDor.Hardware.Sensors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// Interaction logic for SeriesRemovalDialog.xaml
    /// </summary>
    public partial class SeriesRemovalDialog : Window, INotifyPropertyChanged
    {
        private ICommand removeSelectedSeriesCommand;

        public ObservableCollection<object> Items { get; set; }
        public object SelectedItem { get; set; }
        public string MessageText { get; set; } = "";
        public GraphViewControl GraphViewControl { get; set; }

        public SeriesRemovalDialog(string message, List<Object> items, GraphViewControl gvc)
        {
            this.MessageText = message;
            this.Owner = Application.Current.MainWindow;
            this.Items = new ObservableCollection<object>(items);
            this.GraphViewControl = gvc;
            this.DataContext = this;

            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true.
            this.DialogResult = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand RemoveSelectedSeriesCommand
        {
            get
            {
                if (removeSelectedSeriesCommand == null)
                {
                    removeSelectedSeriesCommand = new UserAccessRelayCommand(RemoveSelectedSeries);
                }
                return removeSelectedSeriesCommand;
            }
        }

        public void RemoveSelectedSeries()
        {
            // The renderer is removed from the graph control first and then from the dialog's
            // list, so it disappears both from the graph and from the remaining choices.
            if (SelectedItem != null)
            {
                SeriesRenderer sr = SelectedItem as SeriesRenderer;
                GraphViewControl.SeriesRenderers.Remove(sr);
                Items.Remove(sr);
            }
        }

        /// <summary>
        /// Selects the list entry that receives keyboard focus, so tabbing to an entry or clicking
        /// into it makes it the selected one.
        /// </summary>
        protected void SelectCurrentItem(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as ListBoxItem).IsSelected = true;
        }
    }
}
