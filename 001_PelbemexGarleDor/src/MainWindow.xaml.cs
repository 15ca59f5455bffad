using Pelbemex.GarleDor.TcpServer;
using System;
using System.Windows;
using System.Windows.Input;

namespace Pelbemex.GarleDor
{
    public partial class MainWindow : Window
    {
        public static bool Encrypt = false;
        public static byte[] Key;
        public static byte[] IV;

        public MainWindow()
        {
            Application.Current.MainWindow = this;
            InitializeComponent();
        }

        public event EventHandler CurrentAccessLevelChanged;
        public event EventHandler IsBatchLoggingChanged;
        public event EventHandler EditModeChanged;
        public event EventHandler CurrentUsernameChanged;

        public bool IsBatchLogging { get; private set; }
        public UserManager.AccessLevels CurrentAccessLevel { get; } = UserManager.AccessLevels.Technician;
        public bool EditMode { get; set; }
        public string CurrentUsername { get { return Environment.UserName; } }
        public bool FirstTime { get; set; }
        public ModbusTcpServer Server { get; } = new ModbusTcpServer();

        public ICommand CloseCommand { get { throw new NotImplementedException(); } }
        public ICommand ResetAlarmsCommand { get { throw new NotImplementedException(); } }
        public ICommand ConfigureServerCommand { get { throw new NotImplementedException(); } }

        public bool? ShowDimDialog(Window dialog)
        {
            throw new NotImplementedException();
        }

        public void ChangeGridSize()
        {
            throw new NotImplementedException();
        }

        public void SavePelbemexSaveObject(string path)
        {
            throw new NotImplementedException();
        }
    }
}
