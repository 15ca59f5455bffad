/*
 * Collects a batch name and a target folder, and closes with DialogResult true only once the name
 * has passed the file-name character check and the folder exists or could be created. The window
 * binds to itself. BatchName checks each value as it is assigned and leaves nameValid for the OK
 * handler to read. The browse handler fills PathName from a folder-mode CustomFileDialog and
 * raises PropertyChanged so the bound view refreshes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.ComponentModel;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// Interaction logic for BatchStartDialog.xaml
    /// </summary>
    public partial class BatchStartDialog : Window, INotifyPropertyChanged
    {
        static int count = 0;

        // Important, enable dynamic binding
        public event PropertyChangedEventHandler PropertyChanged = null;
        /// <summary>
        /// Stays false until BatchName accepts a value, so OK does nothing while the name is still
        /// the initial empty string.
        /// </summary>
        bool nameValid = false;

        public string BatchName {
            get
            {
                return batchName;
            }

            set
            {
                // Cleared before the check, so a rejected value leaves nameValid false and the
                // previous name kept: assigning "a/b" throws on '/' and OK then does nothing.
                nameValid = false;
                foreach (char ch in Path.GetInvalidFileNameChars())
                {
                    if (value.IndexOf(ch) != -1)
                    {
                        throw new Exception("Invalid chacracter: " + ch);
                    }
                }
                nameValid = true;
                batchName = value;
            }
        }

        string batchName = "";

        public BatchStartDialog(string path)
        {
            PathName = path;
            Owner = Application.Current.MainWindow;

            this.DataContext = this;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!nameValid)
            {
                return;
            }
            try
            {
                // CreateDirectory succeeds when the folder already exists; any failure keeps the
                // dialog open without a message.
                Directory.CreateDirectory(PathName);
            }
            catch (Exception)
            {
                return;
            }
            DialogResult = true;
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainGrid.Focus();
        }

        public string PathName { get; set; }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var fileDialog = new CustomFileDialog(CustomFileDialog.DialogType.Open, "", true);

            fileDialog.LoadDir();
            (Application.Current.MainWindow as MainWindow).ShowDimDialog(fileDialog);

            if (fileDialog.DialogResult == true)
            {
                PathName = fileDialog.CurrentPath;
                // PathName is a plain auto-property, so the change must be announced here for the
                // bound view to show the chosen folder.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PathName"));
            }
        }
    }
}
