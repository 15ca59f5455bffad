/*
 * Backs a settings window whose bound properties read and write straight through to
 * Settings.Default, to the static current units of FloatToStringCelciusConverter, and to the main
 * window's grid and commands. The constructor makes the window its own DataContext before
 * InitializeComponent, so the XAML bindings resolve against these properties. Each accessor casts
 * Application.Current.MainWindow to MainWindow at the moment it runs, so the dialog depends on
 * that window being a MainWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelbemex.GarleDor.Utility.Converters;
using Pelbemex.GarleDor.Properties;
using System.ComponentModel;
using Pelbemex.GarleDor.Grids;
namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// Interaction logic for MainSettingsDialog.xaml
    /// </summary>
    public partial class MainSettingsDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The command properties hand out the main window's own command objects, so bound buttons
        /// run exactly what the main window runs.
        /// </summary>
        public ICommand CloseApplicationCommand
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).CloseCommand;
            }
        }
        public ICommand ResetAlarmsCommand
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).ResetAlarmsCommand;
            }
        }
        
        public ICommand ConfigureServerCommand
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).ConfigureServerCommand;
            }
        }

        /// <summary>
        /// Enum.GetNames lists member names in order of their underlying values, and these names
        /// are the only strings the SelectedTemperatureUnits setter can parse.
        /// </summary>
        public string[] TemperatureUnits
        {
            get
            {
                return Enum.GetNames(typeof(FloatToStringCelciusConverter.TemperatureUnits2));
            }
        }
        public string SelectedTemperatureUnits
        {
            get
            {
                return Enum.GetName(typeof(FloatToStringCelciusConverter.TemperatureUnits2), FloatToStringCelciusConverter.CurrentUnits);
            }
            set
            {
                // Enum.Parse throws on a string that is not a member name, so the value is
                // expected to come from TemperatureUnits. The change applies everywhere the
                // converter is used, because CurrentUnits is static.
                FloatToStringCelciusConverter.CurrentUnits = (FloatToStringCelciusConverter.TemperatureUnits2)Enum.Parse(typeof(FloatToStringCelciusConverter.TemperatureUnits2), value);
            }
        }
        public bool UseOSK
        {
            get
            {
                return Settings.Default.UseOSK;
            }
            set
            {
                Settings.Default.UseOSK = value;
            }
        }
        public bool RunFullscreen
        {
            get
            {
                return Settings.Default.RunFullscreen;
            }
            set
            {
                Settings.Default.RunFullscreen = value;
            }
        }
        public bool ShowTips
        {
            get
            {
                return Settings.Default.ShowTipsAtStartup;
            }
            set
            {
                Settings.Default.ShowTipsAtStartup = value;
            }

        }

        /// <summary>
        /// Rows and columns map to the Height and Width of GVM, and these setters raise no change
        /// notification of their own.
        /// </summary>
        public int GridRows
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).tw.GVM.Height;
            }
            set
            {
                (Application.Current.MainWindow as MainWindow).tw.GVM.Height = value;
            }
        }

        public int GridCols
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).tw.GVM.Width;
            }
            set
            {
                (Application.Current.MainWindow as MainWindow).tw.GVM.Width = value;
            }
        }
        public bool AutoResizeGrid
        {
            get
            {
                return Settings.Default.AutoGridRezie;
            }
            set
            {
                // The new setting is stored before ChangeGridSize runs, so that method sees it.
                // Afterwards GridRows and GridCols are announced so bound fields re-read the
                // Height and Width it may have changed.
                Settings.Default.AutoGridRezie = value;
                (Application.Current.MainWindow as MainWindow).ChangeGridSize();
                RaisePropertyChanged("GridRows");
                RaisePropertyChanged("GridCols");
                RaisePropertyChanged("AutoResizeGrid");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public MainSettingsDialog()
        {
            DataContext = this;
            // Making the main window the owner keeps this dialog above that window and minimizes
            // it along with it.
            Owner = Application.Current.MainWindow;

            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The settings dialog is closed first, then the main window's close command runs with
            // no parameter.
            this.Close();
            this.CloseApplicationCommand.Execute(null);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes only this dialog, since property changes were already written through as they
            // were made.
            this.Close();
        }

    }
}
