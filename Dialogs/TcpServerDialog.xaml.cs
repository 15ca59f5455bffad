/*
 * Lets the user set the address, port and name of a ModbusTcpServer, start or stop it, and choose
 * which sensors to bridge through it. The constructor copies the server's current address bytes,
 * port and name into fields, and turning ServerEnabled on writes them back to the server before
 * Connect. The sensor button wraps each sensor of the added port interfaces, skipping TCP ports,
 * in a SensorWrapper and shows them in a SelectionDialog. Checking or unchecking a wrapper adds or
 * removes a bridge in the server's BridgeManager at once.
 */
using Pelbemex.GarleDor.Hardware;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Ports;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.TcpServer;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.ComponentModel;
using System.Net;
namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// Interaction logic for TcpServerDialog.xaml
    /// </summary>
    public partial class TcpServerDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Both initial values are replaced in the constructor by the server's own name and port.
        /// </summary>
        private string serverName = "BriveLio.0";
        private bool serverEnabled;
        private int byte0;
        private int byte1;
        private int byte2;
        private int byte3;
        private long port = 502;
        private ModbusTcpServer Server;

        public bool ServerEnabled
        {
            get
            {
                // The getter refreshes the field from Server.IsConnected on each read, so the
                // setter compares against the last-read connection state rather than the last
                // requested one.
                serverEnabled = Server.IsConnected;
                return serverEnabled;
            }
            set
            {
                // Connect or Disconnect runs only when the requested state differs. On enabling,
                // the four address bytes, the port and the name are pushed to the server first, so
                // Connect uses the dialog's values.
                if (serverEnabled != value)
                {
                    serverEnabled = value;
                    if (serverEnabled)
                    {
                        Server.Ip = new IPAddress(new byte[] {(byte)byte0,(byte)byte1,(byte)byte2,(byte)byte3});
                        Server.Port = (int)this.Port;
                        Server.ServerName = this.ServerName;
                        Server.Connect();
                    }
                    else
                    {
                        Server.Disconnect();
                    }
                }

                // This is raised even when nothing changed, so bindings read the getter again and
                // show Server.IsConnected rather than the value just requested.
                this.RaisePropertyChanged("ServerEnabled");
            }
        }

        public string ServerName
        {
            get
            {
                return serverName;
            }
            set
            {
                serverName = value;
            }
        }

        public int Byte0
        {
            get
            {
                return byte0;
            }
            set
            {
                // An out-of-range value throws before the field is written, so each byte field
                // stays within 0 to 255 and the byte casts made when enabling lose nothing.
                if (value < byte.MinValue || value > byte.MaxValue) throw new Exception("Value must be between 0 and 255!");
                byte0 = value;
            }
        }
        public int Byte1

        {
            get
            {
                return byte1;
            }
            set
            {
                if (value < byte.MinValue || value > byte.MaxValue) throw new Exception("Value must be between 0 and 255!");
                byte1 = value;
            }
        }
        public int Byte2
        {
            get
            {
                return byte2;
            }
            set
            {
                if (value < byte.MinValue || value > byte.MaxValue) throw new Exception("Value must be between 0 and 255!");
                byte2 = value;
            }
        }

        public int Byte3
        {
            get
            {
                return byte3;
            }
            set
            {
                // Same rule as the other bytes; the message is built from byte.MaxValue, which
                // gives the same text.
                if (value < byte.MinValue || value > byte.MaxValue) throw new Exception("Value must be between 0 and " + byte.MaxValue + "!");
                byte3 = value;
            }
        }

        public long Port
        {
            get
            {
                return port;
            }
            set
            {
                // Limits the port to 0 to 65535, so the int cast made when enabling keeps the
                // value unchanged.
                if (value < ushort.MinValue || value > ushort.MaxValue) throw new Exception("Value must be between 0 and " + ushort.MaxValue + "!");
                port = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public TcpServerDialog(ModbusTcpServer server)
        {
            this.Server = server;
            // Reads the first four bytes, the length of an IPv4 address, and writes the fields
            // directly rather than through the range-checked setters.
            byte[] address = this.Server.Ip.GetAddressBytes();
            this.byte0 = address[0];
            this.byte1 = address[1];
            this.byte2 = address[2];
            this.byte3 = address[3];

            this.port = this.Server.Port;

            this.ServerName = this.Server.ServerName;
            this.DataContext = this;
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }
       
        /// <summary>
        /// Builds a fresh set of wrappers on every click, and the selection dialog shows them with
        /// the mappedSelectionTemplate resource.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ConnectionManager2 cm = (Application.Current.MainWindow as MainWindow).cm2;

            List<SensorWrapper> sensorWrappers = new List<SensorWrapper>();

            foreach(PortInterface pi in cm.AddedPortInterfaces)
            {
                //extract the sensors that are connected to the backend to port 
                //TcpPorts are handled by the UI
                if (pi.Port is Pelbemex.GarleDor.Hardware.Ports.TcpPort) continue;

                foreach (Sensor s in pi.Sensors)
                {
                    // Each wrapper looks up an existing bridge for its sensor, so sensors that are
                    // already mapped show as selected.
                    SensorWrapper wrapper = new SensorWrapper(pi.Port,s,Server.BridgeManager);
                    sensorWrappers.Add(wrapper);
                }
            }
            SelectionDialog sd = new SelectionDialog("Select sensors", new List<Object>(sensorWrappers),Application.Current.FindResource("mappedSelectionTemplate") as DataTemplate);
            (Application.Current.MainWindow as MainWindow).ShowDimDialog(sd);
        }

        /// <summary>
        /// Ties one sensor and its port to the bridge manager: IsSelected being true means a bridge
        /// for the sensor exists and is held in Bridge.
        /// </summary>
        private class SensorWrapper : INotifyPropertyChanged
        {
            private bool isSelected;
            public ClientPortBridgeManager Manager;
            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    // Only a real change acts, so setting true twice adds one bridge. Deselecting
                    // removes exactly the bridge this wrapper holds and clears it, and MappedAddr
                    // is announced in both cases.
                    if (isSelected != value)
                    {
                        isSelected = value;
                        if (isSelected)
                        {
                            Bridge = Manager.AddBridge(Port, Sensor);
                            RaisePropertyChanged("MappedAddr");
                        }
                        else
                        {
                            Manager.Bridges.Remove(Bridge);
                            Bridge = null;
                            RaisePropertyChanged("MappedAddr");
                        }
                    }
                }
            }
            public Sensor Sensor { get; set; }
            public IPort Port { get; set; }
            public ClientPortBridge Bridge { get; set; }
            public string MappedAddr 
            {
                get
                {
                    // Returns an empty string while no bridge is held, otherwise the bridge's
                    // mapped address as text.
                    if (Bridge != null)
                    {
                        return Bridge.MappedAddr.ToString();
                    }
                    return "";
                }
            }
            public SensorWrapper(IPort port, Sensor sensor, ClientPortBridgeManager manager)
            {
                this.Manager = manager;
                this.Port = port;
                this.Sensor = sensor;
                //check to see if a bridge already exists. if so, use it
                ClientPortBridge b = Manager.FindBridge(Sensor);
                if (b != null)
                {
                    this.Bridge = b;
                    // The backing field is set directly because the IsSelected setter would call
                    // AddBridge and create a second bridge for a sensor that already has one.
                    this.isSelected = true;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            public void RaisePropertyChanged(string propName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }

        }
    }
}
