/*
 * Shows TCP client port interfaces in a dialog. The ones passed in appear pre-selected and marked
 * as pre-existing. A UDP discovery search for the remote interface service then adds the interface
 * of each service it finds, unless its IPv4 address matches one already listed. The search starts
 * in the constructor and can be rerun through the command. IsWorking is set true when a search
 * starts and false when it ends or fails to start, and each change is announced through
 * RaisePropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using System.Collections.ObjectModel;
using System.Net;
using System.ServiceModel.Discovery;

namespace Pelbemex.GarleDor.XAML.Dialogs
{
    /// <summary>
    /// Interaction logic for RemoteInterfaceDialog.xaml
    /// </summary>
    public partial class RemoteInterfaceDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs a TcpClientPortInterface with list state: IsSelected for the user's choice, and
        /// PreExists for entries that came from the constructor's list rather than from discovery.
        /// </summary>
        public class RemotePortInterfaceWrapper
        {
            public bool IsSelected { get; set; }
            public bool PreExists { get; set; }
            public string Name {
                get
                {
                    if(PortInterface != null)
                    {
                        return PortInterface.Name;
                    }

                    return "N/A";
                }
            }
            public TcpClientPortInterface PortInterface { get; set; }

            public IPAddress GetIp()
            {
                if(PortInterface != null)
                {
                    return new IPAddress(new byte[] { (byte)PortInterface.Byte0, (byte)PortInterface.Byte1, (byte)PortInterface.Byte2, (byte)PortInterface.Byte3 });
                }

                return null;
            }

            public RemotePortInterfaceWrapper(TcpClientPortInterface pi)
            {
                PortInterface = pi;
            }
        }

        private ICommand startFindRemoteInterfaceCommand;
        
        public ObservableCollection<RemotePortInterfaceWrapper> Interfaces { get; set; } = new ObservableCollection<RemotePortInterfaceWrapper>();
        public bool IsWorking { get; set; } = true;

        /// <summary>
        /// Only TcpClientPortInterface entries are wrapped; any other kind in pis is skipped.
        /// </summary>
        public RemoteInterfaceDialog(List<PortInterface> pis)
        {
            foreach(PortInterface pi in pis)
            {
                if(pi is TcpClientPortInterface)
                {
                    RemotePortInterfaceWrapper w = new RemotePortInterfaceWrapper(pi as TcpClientPortInterface);
                    Interfaces.Add(w);
                    w.IsSelected = true;
                    w.PreExists = true;
                }
            }

            // The window is its own DataContext, so the XAML binds directly to Interfaces,
            // IsWorking and the command; it is set before InitializeComponent so the bindings
            // resolve from the start.
            this.DataContext = this;
            this.Owner = Application.Current.MainWindow;
            this.InitializeComponent();

            StartFindRemoteInterfaces();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand StartFindRemoteInterfaceCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (startFindRemoteInterfaceCommand == null)
                {
                    startFindRemoteInterfaceCommand = new UserAccessRelayCommand(StartFindRemoteInterfaces);
                }
                return startFindRemoteInterfaceCommand;
            }
        }

        public void StartFindRemoteInterfaces()
        {
            // Each search gets its own client, so repeated commands run separate searches that all
            // add to the same list.
            DiscoveryClient dc = new DiscoveryClient(new UdpDiscoveryEndpoint());
            
            try
            {
                IsWorking = true;
                RaisePropertyChanged("IsWorking");
                dc.FindProgressChanged += Dc_FindProgressChanged;
                dc.FindCompleted += Dc_FindCompleted;
                // FindAsync returns at once, and results arrive later through the two handlers;
                // only a failure to start reaches the catch below.
                dc.FindAsync(new FindCriteria(typeof(TcpServer.IRemoteInterfaceService)));
            }
            catch(Exception e)
            {
                IsWorking = false;
                RaisePropertyChanged("IsWorking");
                Console.WriteLine("Couldn't start discovery of remote interfaces: " + e);
            }
        }

        private void Dc_FindCompleted(object sender, FindCompletedEventArgs e)
        {
            // Each search makes its own client, which is done with once its search has ended.
            if (e.Error == null) (sender as DiscoveryClient).Close();
            // Cleared whether the search succeeded or failed.
            IsWorking = false;
            RaisePropertyChanged("IsWorking");
        }

        private void Dc_FindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {

            try
            {
                // Opens a service client at the address of the endpoint just found and asks it for
                // its interface; any failure is logged and that endpoint is skipped.
                RemoteInterfaceServiceClient client = new RemoteInterfaceServiceClient(e.EndpointDiscoveryMetadata.Address.Uri);


                RemotePortInterfaceWrapper w = new RemotePortInterfaceWrapper(client.GetRemoteInterface());
                bool match = false;
                // Duplicates are judged by IP alone, against both pre-existing and earlier-found
                // entries. A null interface makes GetIp return null, so IpEquals throws and the
                // catch logs it.
                foreach (RemotePortInterfaceWrapper listed in Interfaces)
                {
                    if (IpEquals(w.GetIp(), listed.GetIp()))
                    {
                        match = true;
                    }
                }
                if (!match)
                {
                    Interfaces.Add(w);
                }
                RaisePropertyChanged("Interfaces");
            }
            catch(Exception ex)
            {
                Console.WriteLine("Coudn't get remote interface: " + ex);
            }
        }

        public void RaisePropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Compares only the first four address bytes and checks all four without stopping early;
        /// true only if every one matches.
        /// </summary>
        public bool IpEquals(IPAddress ip1, IPAddress ip2)
        {
            byte[] ip1Bytes = ip1.GetAddressBytes();
            byte[] ip2Bytes = ip2.GetAddressBytes();

            bool match = true;
            for(int i = 0; i < 4; i++)
            {
                if(ip1Bytes[i] != ip2Bytes[i])
                {
                    match = false;
                }
            }

            return match;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes a window opened with ShowDialog and reports
            // acceptance.
            this.DialogResult = true;
        }
    }
}
