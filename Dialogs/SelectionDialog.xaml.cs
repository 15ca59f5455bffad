/*
 * Lets the user tick any number of objects from a list and reports the ticked ones. Each object is
 * wrapped in a SelectionItem that carries its own selection flag, and the caller's template and
 * message are shown. After the button sets a true result, the caller reads SelectedItems to get
 * the original objects back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectionDialog.xaml
    /// </summary>
    public partial class SelectionDialog : Window
    {
        public ObservableCollection<object> Items { get; set; }
        public object SelectedItem { get; set; }
        public DataTemplate CustomTemplate { get; set; }
        public String MessageText { get; set; } = "";

        public SelectionDialog(String message, List<object> items, DataTemplate t)
        {
            this.DataContext = this;
            this.Owner = Application.Current.MainWindow;
            this.CustomTemplate = t;            
            this.MessageText = message;

            // Each passed object gets its own wrapper, so an object listed twice appears twice and
            // can be ticked twice.
            this.Items = new ObservableCollection<object>();
            foreach (object o in items)
            {
                this.Items.Add(new SelectionItem(o));
            }

            InitializeComponent();
        }

        public class SelectionItem
        {
            public Object Item { get; set; }
            public bool IsSelected { get; set; }

            public SelectionItem(Object item)
            {
                Item = item;
            }
        }

        public List<Object> SelectedItems
        {
            get
            {
                // Builds a fresh list on every read by filtering the wrappers in list order; with
                // nothing ticked it returns an empty list, not null.
                List<object> output = new List<object>();

                foreach(SelectionItem item in Items)
                {
                    if (item.IsSelected) output.Add(item.Item);
                }

                return output;
            }
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult to true closes a window shown modally and makes the show call
            // return true.
            this.DialogResult = true;
        }
    }
}
