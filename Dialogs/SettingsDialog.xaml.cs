/*
 * Edits one sensor's settings inside a tab of the main window's tab control. Construction loads
 * all of the sensor's values, and on load a collection view source is given only that sensor's
 * view control. SelectedCapability drives both commands: CopyTo lets the user pick other sensors
 * with the same capability type and copies its settings to them, and ReloadValues reloads just
 * that capability. The close button removes the tab, returns to the first tab and saves the
 * session file under the user's home folder.
 */
using Pelbemex.GarleDor.Grids.Elements;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Hardware.Sensors.Capabilities;
using Pelbemex.GarleDor.Utility.TemplateSelectors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Pelbemex.GarleDor.Dialogs
{
    public partial class SettingsDialog : UserControl
    {
        public SensorTemplateSelector Selector { get; set; } = new SensorTemplateSelector();

        private SensorViewControl sensorViewControl;

        public SettingsDialog(SensorViewControl s)
        {
            this.sensorViewControl = s;

            DataContext = this;
            // Runs before InitializeComponent, so the values are already loaded when the XAML
            // bindings are created.
            s.Sensor.LoadAllValues();

            InitializeComponent();            
        }

        /// <summary>
        /// The view source is looked up as a resource of this control and receives a one-element
        /// collection, so the XAML lists only the sensor being edited.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (FindResource("sensorViewSource") as System.Windows.Data.CollectionViewSource).Source =
                new ObservableCollection<SensorViewControl> { this.sensorViewControl };
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is itself an item of this tab control; removing it and selecting index 0
            // returns the user to the first tab.
            TabControl tabControl = (Application.Current.MainWindow as MainWindow).MainTabControl;
            tabControl.Items.Remove(this);
            tabControl.SelectedIndex = 0;

            // Save settings before returning to main window
            String pelbemexPath = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), ".pelbemex");
            // CreateDirectory does nothing when the folder already exists, so the save below has a
            // folder to write lastsession.clxp into.
            System.IO.Directory.CreateDirectory(pelbemexPath);
            (Application.Current.MainWindow as MainWindow).SavePelbemexSaveObject(System.IO.Path.Combine(pelbemexPath, "lastsession.clxp"));
        }

        #region Copy To        

        private ICommand copyToCommand;
        public ICommand CopyToCommand
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards.
                if (this.copyToCommand == null)
                {
                    this.copyToCommand = new UserAccessRelayCommand(() => this.CopyTo());
                }
                return this.copyToCommand;
            }
        }

        public Capability SelectedCapability { get; set; }

        public void CopyTo()
        {
            // Copyable items
            List<Sensor> items = new List<Sensor>();
            // With no capability selected there is nothing to copy, so no dialog is opened.
            if (this.SelectedCapability == null)
            {
                return;
            }

            foreach (Sensor s in SensorGroupManager.GetAllSensors())
            {
                // Candidates are all other sensors for which GetCapability, given the selected
                // capability's runtime type, returns non-null; the edited sensor is excluded by
                // reference.
                if ((s != this.sensorViewControl.Sensor) && (s.GetCapability(this.SelectedCapability.GetType()) != null))
                {
                    items.Add(s);
                }
            }

            // Open dialog

            SelectionDialog dialog = new SelectionDialog("Copy " + this.SelectedCapability.Name + " settings to..", new List<Object>(items),
                Application.Current.FindResource("itemSelectionTemplate") as DataTemplate);

            // The result is a nullable bool; only an explicit true from the selection dialog's
            // button leads to copying.
            bool? result = (Application.Current.MainWindow as MainWindow).ShowDimDialog(dialog);
            if (result == true)
            {
                // The selectable objects were the sensors collected above, so the cast holds; an
                // empty selection still reaches CopyTo as an empty list.
                List<Sensor> selection = new List<Sensor>(dialog.SelectedItems.Cast<Sensor>());

                this.SelectedCapability.CopyTo(selection);
            }
        }

        #endregion

        #region Reload Values

        private ICommand reloadValuesCommand;
        public ICommand ReloadValuesCommand
        {
            get
            {
                if (this.reloadValuesCommand == null)
                {
                    this.reloadValuesCommand = new UserAccessRelayCommand(() => this.ReloadValues());
                }
                return this.reloadValuesCommand;
            }
        }

        /// <summary>
        /// Unlike the constructor's LoadAllValues, this reloads only the selected capability and
        /// does nothing when none is selected.
        /// </summary>
        public void ReloadValues()
        {
            if (this.SelectedCapability == null)
            {
                return;
            }

            this.SelectedCapability.LoadValues();
        }

        #endregion

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking an empty part of the control moves keyboard focus to MainGrid, away from
            // any field being edited.
            MainGrid.Focus();
        }

        /// <summary>
        /// A value the user sets is Pending until the device confirms it, so the next cycle writes it.
        /// </summary>
        private void Property_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            ((e.TargetObject as FrameworkElement).DataContext as Hardware.Sensors.Properties.BaseProperty).Pending = true;
        }
    }
}
