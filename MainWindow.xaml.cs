using Pelbemex.GarleDor.Alarms;
using Pelbemex.GarleDor.Dialogs;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Properties;
using Pelbemex.GarleDor.TcpServer;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Pelbemex.GarleDor
{
    /// <summary>
    /// The main window: the tile view and the connection manager in two tabs, the shared state
    /// (edit mode, access level, batch logging) and the commands of the main settings.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static bool Encrypt = false;
        public static byte[] Key;
        public static byte[] IV;

        /// <summary>
        /// Grid cells are fitted to the window at this many pixels per cell when the grid resizes
        /// itself.
        /// </summary>
        private const double CellSize = 200;

        public MainWindow()
        {
            Application.Current.MainWindow = this;
            // cm2 may show a warning while InitializeComponent builds it, and a dialog can only
            // take this window as its Owner once the window's handle exists.
            new WindowInteropHelper(this).EnsureHandle();
            InitializeComponent();
            this.RestoreLastSession();

            if (Settings.Default.RunFullscreen)
            {
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
            }
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(TextBox_GotKeyboardFocus));
        }

        public event EventHandler CurrentAccessLevelChanged;
        public event EventHandler IsBatchLoggingChanged;
        public event EventHandler EditModeChanged;
        public event EventHandler CurrentUsernameChanged;

        public UserManager.AccessLevels CurrentAccessLevel { get; } = UserManager.AccessLevels.Technician;

        private bool editMode;

        /// <summary>
        /// Shared by every view; a change raises EditModeChanged.
        /// </summary>
        public bool EditMode
        {
            get { return this.editMode; }
            set
            {
                if (this.editMode != value)
                {
                    this.editMode = value;
                    if (this.EditModeChanged != null)
                    {
                        this.EditModeChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public string CurrentUsername { get { return Environment.UserName; } }
        public bool FirstTime { get; set; } = true;
        public ModbusTcpServer Server { get; } = new ModbusTcpServer();

        private ICommand closeCommand;

        public ICommand CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                {
                    this.closeCommand = new UserAccessRelayCommand(new Action(this.Close));
                }
                return this.closeCommand;
            }
        }

        private ICommand resetAlarmsCommand;

        public ICommand ResetAlarmsCommand
        {
            get
            {
                if (this.resetAlarmsCommand == null)
                {
                    this.resetAlarmsCommand = new UserAccessRelayCommand(new Action(this.ResetAlarms), UserManager.AccessLevels.Technician);
                }
                return this.resetAlarmsCommand;
            }
        }

        private ICommand configureServerCommand;

        public ICommand ConfigureServerCommand
        {
            get
            {
                if (this.configureServerCommand == null)
                {
                    this.configureServerCommand = new UserAccessRelayCommand(new Action(this.ConfigureServer), UserManager.AccessLevels.Technician);
                }
                return this.configureServerCommand;
            }
        }

        /// <summary>
        /// Resets the alarms of every sensor of every added port interface.
        /// </summary>
        public void ResetAlarms()
        {
            foreach (PortInterface pi in this.cm2.AddedPortInterfaces)
            {
                foreach (Sensor s in pi.Sensors)
                {
                    foreach (StandardAlarm alarm in s.Alarms)
                    {
                        alarm.Reset();
                    }
                }
            }
        }

        public void ConfigureServer()
        {
            this.ShowDimDialog(new TcpServerDialog(this.Server));
        }

        /// <summary>
        /// Dims the window while the dialog is modal and returns the dialog's result. Nested
        /// dialogs leave the window dimmed until the outer one closes.
        /// </summary>
        public bool? ShowDimDialog(Window dialog)
        {
            // cm2 shows its warnings while InitializeComponent builds it, before DimOverlay is
            // connected; those dialogs are shown without dimming.
            Border overlay = this.DimOverlay;
            if (overlay == null)
            {
                return dialog.ShowDialog();
            }

            Visibility last = overlay.Visibility;
            overlay.Visibility = Visibility.Visible;
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                overlay.Visibility = last;
            }
        }

        /// <summary>
        /// Fits the grid's columns and rows to the window when AutoGridRezie is on.
        /// </summary>
        public void ChangeGridSize()
        {
            if (!Settings.Default.AutoGridRezie)
            {
                return;
            }

            int cols = Math.Max(1, (int)(this.ActualWidth / CellSize));
            int rows = Math.Max(1, (int)(this.ActualHeight / CellSize));
            if (this.tw.GVM.Width != cols)
            {
                this.tw.GVM.Width = cols;
            }
            if (this.tw.GVM.Height != rows)
            {
                this.tw.GVM.Height = rows;
            }
        }

        #region Sessions and batches

        private bool isBatchLogging;

        public bool IsBatchLogging
        {
            get { return this.isBatchLogging; }
            private set
            {
                if (this.isBatchLogging != value)
                {
                    this.isBatchLogging = value;
                    if (this.IsBatchLoggingChanged != null)
                    {
                        this.IsBatchLoggingChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        private BatchLogger batchLogger;

        /// <summary>
        /// The user's .pelbemex folder, which holds the last session.
        /// </summary>
        private static string PelbemexPath
        {
            get { return System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), ".pelbemex"); }
        }

        private ICommand openSessionCommand;

        /// <summary>
        /// Not while a batch runs, because a loaded session replaces the sensors it logs.
        /// </summary>
        public ICommand OpenSessionCommand
        {
            get
            {
                if (this.openSessionCommand == null)
                {
                    this.openSessionCommand = new UserAccessRelayCommand(new Action(() => this.tw.GVM.OpenConfig()), UserManager.AccessLevels.Technician, false);
                }
                return this.openSessionCommand;
            }
        }

        private ICommand saveSessionCommand;

        public ICommand SaveSessionCommand
        {
            get
            {
                if (this.saveSessionCommand == null)
                {
                    this.saveSessionCommand = new UserAccessRelayCommand(new Action(() => this.tw.GVM.SaveConfig()), UserManager.AccessLevels.Technician);
                }
                return this.saveSessionCommand;
            }
        }

        private ICommand batchStartCommand;

        public ICommand BatchStartCommand
        {
            get
            {
                if (this.batchStartCommand == null)
                {
                    this.batchStartCommand = new UserAccessRelayCommand(new Action(this.StartBatch), UserManager.AccessLevels.Technician, false);
                }
                return this.batchStartCommand;
            }
        }

        private UserAccessRelayCommand batchStopCommand;

        /// <summary>
        /// Enabled only while a batch runs.
        /// </summary>
        public ICommand BatchStopCommand
        {
            get
            {
                if (this.batchStopCommand == null)
                {
                    this.batchStopCommand = new UserAccessRelayCommand(new Action(this.StopBatch), UserManager.AccessLevels.Technician) { IsEnabled = this.IsBatchLogging };
                }
                return this.batchStopCommand;
            }
        }

        /// <summary>
        /// Asks for the batch's name and folder, and logs every reading to &lt;folder&gt;/&lt;name&gt;.csv.
        /// </summary>
        public void StartBatch()
        {
            BatchStartDialog dialog = new BatchStartDialog(PelbemexPath);
            if (this.ShowDimDialog(dialog) != true)
            {
                return;
            }
            BatchLogger logger = new BatchLogger(System.IO.Path.Combine(dialog.PathName, dialog.BatchName + ".csv"));
            try
            {
                logger.Start(this.cm2.AddedPortInterfaces);
            }
            catch (Exception ex)
            {
                this.ShowDimDialog(new WarningDialog("WARNING! Batch file " + logger.Path + " could not be opened: " + ex.Message, "OK"));
                return;
            }
            this.batchLogger = logger;
            ((UserAccessRelayCommand)this.BatchStopCommand).IsEnabled = true;
            this.IsBatchLogging = true;
        }

        public void StopBatch()
        {
            this.batchLogger.Stop();
            this.batchLogger = null;
            ((UserAccessRelayCommand)this.BatchStopCommand).IsEnabled = false;
            this.IsBatchLogging = false;
        }

        /// <summary>
        /// Writes the tile view's grid and cm2's port interfaces to one .clxp file.
        /// </summary>
        public void SavePelbemexSaveObject(string path)
        {
            new PelbemexSaveObject(this.tw.GVM, this.cm2.AddedPortInterfaces).Save(path);
        }

        /// <summary>
        /// Puts a saved session in place of the current one. A file that cannot be read is reported
        /// and the current session stays.
        /// </summary>
        public void LoadPelbemexSaveObject(string path)
        {
            PelbemexSaveObject saveObject;
            try
            {
                saveObject = PelbemexSaveObject.Load(path);
            }
            catch (Exception ex)
            {
                this.ShowDimDialog(new WarningDialog("WARNING! Session " + path + " could not be read, ignoring: " + ex.Message, "OK"));
                return;
            }

            // The replaced interfaces stop polling and free their ports.
            foreach (PortInterface pi in this.cm2.AddedPortInterfaces)
            {
                if (pi.IsConnected)
                {
                    pi.Disconnect();
                    pi.Port.Disconnect();
                }
            }
            // The setter registers the loaded sensors with their interfaces.
            this.cm2.AddedPortInterfaces = saveObject.PortInterfaces;
            if (saveObject.PortInterfaces.Count > 0)
            {
                this.cm2.SelectedAddedPortInterface = saveObject.PortInterfaces[0];
            }
            // A loaded manager skipped its constructor, which subscribes it to this window.
            saveObject.GridViewManager.RegisterEventHandlers();
            this.tw.GVM = saveObject.GridViewManager;
        }

        /// <summary>
        /// Restores the last session, once tw and cm2 exist.
        /// </summary>
        private void RestoreLastSession()
        {
            string lastSession = System.IO.Path.Combine(PelbemexPath, "lastsession.clxp");
            if (System.IO.File.Exists(lastSession))
            {
                this.LoadPelbemexSaveObject(lastSession);
            }
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.Default.ShowTipsAtStartup)
            {
                this.ShowDimDialog(new TipDialog());
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ChangeGridSize();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Settings.Default.Save();
            System.IO.Directory.CreateDirectory(PelbemexPath);
            this.SavePelbemexSaveObject(System.IO.Path.Combine(PelbemexPath, "lastsession.clxp"));
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowDimDialog(new MainSettingsDialog());
        }

        /// <summary>
        /// Starts the on-screen keyboard when a text box takes focus and UseOSK is on. Where it
        /// cannot be started, the text box is typed into as usual.
        /// </summary>
        private static void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Settings.Default.UseOSK)
            {
                try
                {
                    Process.Start("osk.exe");
                }
                catch (Win32Exception)
                {
                }
            }
        }
    }
}
