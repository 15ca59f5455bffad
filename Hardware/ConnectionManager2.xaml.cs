/*
 * A WPF user control that acts as its own binding source and manages the session's list of port
 * interfaces and the sensors attached to each. Before the XAML is built, interface and sensor
 * templates are read from .clxi and .clxs files in the user's .pelbemex\Config folder,
 * AES-decrypted first when MainWindow.Encrypt is set. Templates the user picks are deep-copied
 * through a BinaryFormatter round trip, numbered by position and pointed at a shared EmptyPort,
 * and their sensors are registered for connect requests and given views. The selected interface
 * drives AddedSensors, the filtered compatible sensor templates and which commands are enabled.
 * Remote interfaces found through WCF discovery are added without copying, and every binding
 * refresh is raised by property name.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using Pelbemex.GarleDor.Dialogs;
using Pelbemex.GarleDor.Grids.Elements;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Ports;
using Pelbemex.GarleDor.Hardware.Sensors;
using System.ComponentModel;
using System.Windows.Input;
using System.IO;
using System.Windows.Markup;
using Pelbemex.GarleDor.Hardware.Filtering;
using System.Xml.Serialization;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel.Discovery;
using Pelbemex.GarleDor.TcpServer;
using Pelbemex.GarleDor.XAML.Dialogs;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware
{
    public partial class ConnectionManager2 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled in place by FilterCompatibleSensorTemplates with Clear and Add rather than
        /// replaced, so views bound to this collection keep the same instance.
        /// </summary>
        public ObservableCollection<Sensor> CompatibleSensorTemplates { get; set; } = new ObservableCollection<Sensor>();
        /// <summary>
        /// Backing list for AddedPortInterfaces. Each entry's Id is its one-based position followed
        /// by a dot, and RemovePortInterface renumbers the entries after a removal.
        /// </summary>
        private ObservableCollection<PortInterface> addedPortInterfaces = new ObservableCollection<PortInterface>();
        /// <summary>
        /// Holds the list most recently built by LoadPorts; every read of Ports overwrites it.
        /// </summary>
        private List<IPort> ports = new List<IPort>();
        /// <summary>
        /// -1 means no sensor is selected. The SelectedAddedSensorIndex setter only stores values
        /// inside AddedSensors, so this keeps -1 until a valid index is assigned, and it is not
        /// reset when a different interface is selected.
        /// </summary>
        private int selectedAddedSensorIndex = -1;


        // Port that is added to interfaces by default, stands for no selection
        private EmptyPort emptyPort = new EmptyPort();
        /// <summary>
        /// Stays null until an interface is first selected or added.
        /// </summary>
        private PortInterface selectedAddedPortInterface;


        /// <summary>
        /// DataContext points at this control, and both template lists are loaded before
        /// InitializeComponent so they are already filled when the XAML bindings are created.
        /// Change notifications raised during loading reach no handler yet, and
        /// RaisePropertyChanged ignores that case.
        /// </summary>
        public ConnectionManager2()
        {
            this.DataContext = this;
            LoadPortInterfaces();
            LoadSensors();           
            InitializeComponent();
        }

        /// <summary>
        /// Gets the names of all available ports in the system
        /// Ports that are already added by port interfaces are
        /// also listed.
        /// </summary>
        public List<IPort> Ports
        {
            // Each read rebuilds the list through LoadPorts, so raising "Ports" makes bound
            // controls see ports that appeared or were freed since the last read.
            get
            {
                ports = LoadPorts();
                return ports;
            }
        }

        /// <summary>
        /// Set up by LoadPortInterfaces. AddSensor checks membership in this list so that sensors
        /// are never added to a template itself.
        /// </summary>
        public List<PortInterface> PortInterfaceTemplates { get; set; }
        public PortInterface SelectedPortInterfaceTemplate { get; set; }
        public List<Sensor> SensorTemplates { get; set; }
        public Sensor SelectedCompatibleSensorTemplate { get; set; }

        public ObservableCollection<PortInterface> AddedPortInterfaces
        {
            get { return addedPortInterfaces; }

            // Replacing the collection adds each interface's sensor count to SensorCounter and
            // registers every sensor with its interface for connect requests. Unlike
            // AddPortInterface, it leaves Ids, Port and the sensor views as they are.
            set
            {
                addedPortInterfaces = value;
                foreach(PortInterface p in addedPortInterfaces)
                {
                    SensorCounter += p.Sensors.Count;
                    foreach (Sensor s in p.Sensors)
                    {
                        p.RegisterConnectRequest(s);
                    }
                }
                RaisePropertyChanged("AddedPortInterfaces");
                RaisePropertyChanged("TotalAddedPortInterfaces");
            }
        }

        #region selectedaddedportinterface

        public event PropertyChangedEventHandler PropertyChanged;

        public PortInterface SelectedAddedPortInterface
        {
            get
            {                           
                return selectedAddedPortInterface;                                               
            }

            // Runs only when a different instance is assigned. AddedSensors then refers to that
            // interface's own Sensors collection. The compatible templates are refiltered and the
            // command states updated before the notifications go out, so bound views read
            // consistent values.
            set
            {
                if (selectedAddedPortInterface != value)
                {
                    selectedAddedPortInterface = value;
                    AddedSensors = selectedAddedPortInterface.Sensors;
                    FilterCompatibleSensorTemplates(value);
                    UpdateSensorAllowance();
                    RaisePropertyChanged("CompatibleSensorTemplates");
                    RaisePropertyChanged("AddedSensors");
                    RaisePropertyChanged("SelectedAddedPortInterface");
                    RaisePropertyChanged("SelectedAddedPortInterfaceIndex");
                    RaisePropertyChanged("IsSensorCountZero");

                }
            }
        }

        /// <summary>
        /// AddSensorCommand stays enabled while the interface is below its SensorCap. For example,
        /// with a cap of 4, three sensors leave it enabled and four disable it. ConnectPortCommand
        /// is disabled only when the interface has no sensors. Both commands are cached in fields,
        /// so these flags stick to the instances the view is bound to.
        /// </summary>
        private void UpdateSensorAllowance()
        {
            if ((selectedAddedPortInterface.Sensors.Count < selectedAddedPortInterface.SensorCap))
                (AddSensorCommand as UserAccessRelayCommand).IsEnabled = true;
            else
                (AddSensorCommand as UserAccessRelayCommand).IsEnabled = false;

            if ((selectedAddedPortInterface.Sensors.Count == 0))
                (ConnectPortCommand as UserAccessRelayCommand).IsEnabled = false;
            else
                (ConnectPortCommand as UserAccessRelayCommand).IsEnabled = true;
        }
        #endregion
        public PortInterface PrevSelectedAddedPortInterface
        {
            // Returns the interface before the selection, or null when the selection is first. It
            // also returns null when the selection is not in the list, because IndexOf gives -1
            // and -1 - 1 is negative.
            get
            {
                int index = AddedPortInterfaces.IndexOf(SelectedAddedPortInterface);
                if (index - 1 >= 0)
                    return AddedPortInterfaces[index - 1];
                else
                    return null;
            }
        }
        public PortInterface NextSelectedAddedPortInterface
        {
            // Returns the interface after the selection, or null when the selection is last. When
            // nothing is selected, IndexOf gives -1, so index + 1 is 0 and the first interface is
            // returned if the list is not empty.
            get
            {
                int index = AddedPortInterfaces.IndexOf(SelectedAddedPortInterface);
                if (index + 1 < AddedPortInterfaces.Count)
                    return AddedPortInterfaces[index + 1];
                else
                    return null;
            }
        }
        #region compatiblesensortemplates

        /// <summary>
        /// Keeps every sensor template that LIFilter.CheckFilter accepts for the given interface,
        /// then preselects the first match, or null when there is none. The caller raises the
        /// notification for CompatibleSensorTemplates itself.
        /// </summary>
        private void FilterCompatibleSensorTemplates(PortInterface value)
        {
            CompatibleSensorTemplates.Clear();
            foreach (Sensor sensor in SensorTemplates)
            {
                if (LIFilter.CheckFilter(value, sensor))
                {
                    CompatibleSensorTemplates.Add(sensor);
                }
                
            }
            SelectedCompatibleSensorTemplate = CompatibleSensorTemplates.Count > 0 ? CompatibleSensorTemplates[0] : null;
            RaisePropertyChanged("SelectedCompatibleSensorTemplate");
        }
        #endregion

        #region selectedaddedportinterfaceindex

        public int SelectedAddedPortInterfaceIndex
        {
            // The value is one-based for display: the third interface gives 3, and 0 means nothing
            // is selected.
            get
            {
                if (SelectedAddedPortInterface != null)
                    return AddedPortInterfaces.IndexOf(SelectedAddedPortInterface)+1;
                else
                    return 0;
                    
            }
            set
            {
                // Only 1 to TotalAddedPortInterfaces is accepted. For example, 2 selects
                // AddedPortInterfaces[1]. The notification is raised even for rejected values, so
                // a bound editor falls back to the current index.
                if(value > 0 && value <= TotalAddedPortInterfaces)
                SelectedAddedPortInterface = (AddedPortInterfaces[value-1]);
                RaisePropertyChanged("SelectedAddedPortInterfaceIndex");
            }
        }

        public int TotalAddedPortInterfaces
        {
            get
            {
                
                    return AddedPortInterfaces.Count;
                
            }
        }
        #endregion 

        #region Command methods

        /// <summary>
        /// Moves the list view's selection by one item. Any exception from the control is caught
        /// and ignored.
        /// </summary>
        public void NextAddedPortInterface()
        {
            try {
                portInterfaceListView.SelectedIndex++;
            }
            catch (Exception) { }
        }

        public void PreviousAddedPortInterface()
        {
            try
            {
                portInterfaceListView.SelectedIndex--;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A new command object is created on every read, unlike the sensor commands, which are
        /// cached in fields.
        /// </summary>
        public ICommand NextAddedPortInterfaceCommand
        {
            get
            {
                return new UserAccessRelayCommand(NextAddedPortInterface);
            }
        }

        public ICommand PreviousAddedPortInterfaceCommand
        {
            get
            {
                return new UserAccessRelayCommand(PreviousAddedPortInterface);
            }
        }
        #endregion

        

        #region addedsensors
        

        /// <summary>
        /// Assigned by reference from the selected interface's Sensors, so additions and removals
        /// made through the interface appear here without copying.
        /// </summary>
        public ObservableCollection<Sensor> AddedSensors { get; set; }


        public Sensor SelectedAddedSensor
        {
            get
            {
                // An index of -1, or one left over from a longer list of another interface, falls
                // outside this range and yields null.
                if (SelectedAddedSensorIndex >= 0 && SelectedAddedSensorIndex < AddedSensors.Count)
                    return AddedSensors[SelectedAddedSensorIndex];
                return null;
            }
            set {
                // A sensor that is not in AddedSensors gives -1 from IndexOf, and the index setter
                // ignores that value.
                SelectedAddedSensorIndex = (AddedSensors.IndexOf(value));
            }
        }


        public int SelectedAddedSensorIndex
        {
            get { return selectedAddedSensorIndex; }
            set
            {
                // Out-of-range values are dropped, so NextSensor and PrevSensor do nothing at the
                // ends of the list. For example, with 3 sensors, index 2 enables Prev and disables
                // Next, while a single sensor at index 0 disables both. Both commands are enabled
                // first and then narrowed, so one from a previous position does not stay disabled.
                if (value >= 0 && value < AddedSensors.Count)
                {
                    selectedAddedSensorIndex = value;
                    

                    (PrevSensorCommand as UserAccessRelayCommand).IsEnabled = true;
                    (NextSensorCommand as UserAccessRelayCommand).IsEnabled = true;
                    if (value == 0)
                        (PrevSensorCommand as UserAccessRelayCommand).IsEnabled = false;
                    if (value == AddedSensors.Count - 1)
                        (NextSensorCommand as UserAccessRelayCommand).IsEnabled = false;
                    RaisePropertyChanged("SelectedAddedSensorIndex");
                }
            }
        }

        public bool IsSensorCountZero
        {
            get
            {
                if (AddedSensors.Count > 0)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Cached so that the IsEnabled changes made in SelectedAddedSensorIndex stay on the
        /// instance the view binds to.
        /// </summary>
        private ICommand nextSensorCommand;

        public ICommand NextSensorCommand
        {
            get
            {
                if (nextSensorCommand == null)
                {
                    nextSensorCommand = new UserAccessRelayCommand(NextSensor);
                }
                return nextSensorCommand;
            }
        }

        /// <summary>
        /// Selects the next added sensor from the added sensors of the
        /// selected PortInterface object.
        /// If the current sensor is last in the list, then the index
        /// is not changed.
        /// </summary>
        public void NextSensor()
        {
            // Reads the index and assigns it plus one. At the last sensor the setter rejects the
            // value, so the selection stays where it is.
            SelectedAddedSensorIndex++;
        }

        private ICommand prevSensorCommand;

        public ICommand PrevSensorCommand
        {
            get
            {
                if (prevSensorCommand == null)
                {
                    prevSensorCommand = new UserAccessRelayCommand(PrevSensor);
                }
                return prevSensorCommand;
            }
        }

        /// <summary>
        /// Selects the previous added sensor from the added sensors of the
        /// selected PortInterface object.
        /// If the current sensor is first in the list, then the index
        /// is not changed.
        /// </summary>
        public void PrevSensor()
        {
            // At index 0 this assigns -1, which the setter rejects.
            SelectedAddedSensorIndex--;
        }
        
        #endregion

        #region filestreams

        /// <summary>
        /// Gets every ComPort that is available to the system
        /// and is not connected to anything.
        /// </summary>
        /// <returns>List of ports that are available</returns>
        public List<IPort> LoadDisconnectedPorts()
        {
            // Only ComPort.GetDisconnectedPorts is queried. The shared emptyPort is placed first,
            // followed by those ports that also report IsConnected as false.
            List<IPort> systemPorts = new List<IPort>();
            systemPorts.AddRange(ComPort.GetDisconnectedPorts());

            List<IPort> ports = new List<IPort>();
            
            ports.Add(emptyPort);

            foreach (IPort port in systemPorts)
            {
                if (port.IsConnected == false)
                {
                    ports.Add(port);
                }
            }
            return ports;
        }

        /// <summary>
        /// Gets every ComPort that is available to the system.
        /// Returns all disconnected ports and every port that
        /// already included in a PortInterface.
        /// </summary>
        public List<IPort> LoadPorts()
        {
            // The result starts with the shared emptyPort. Next come the ports already used by
            // added interfaces that are not TcpClientPortInterface, without repeated names, and
            // then the system's disconnected ports whose names are not listed yet. For example,
            // with one interface on COM3 and disconnected ports COM3 and COM4, the result is
            // emptyPort, the interface's COM3 instance, then COM4.
            List<IPort> ports = new List<IPort>();

            List<String> portNames = new List<String>();
            ports.Add(emptyPort);
            portNames.Add(emptyPort.Name);

                       
            foreach (PortInterface pInterface in AddedPortInterfaces)
            {
                if (!(pInterface is TcpClientPortInterface) && pInterface.Port != null)
               {
                    // An interface holding some other EmptyPort instance is pointed at the shared
                    // one, so its Port is the same object as the placeholder in the returned list.
                    if (pInterface.Port is EmptyPort)
                    {
                        pInterface.Port = emptyPort;
                    }
                    else if (!portNames.Contains(pInterface.Port.Name))
                    {
                        ports.Add(pInterface.Port);
                        portNames.Add(pInterface.Port.Name);
                    }
                }
            }


            foreach (IPort port in new List<IPort>(ComPort.GetDisconnectedPorts()))
            {
                if (!portNames.Contains(port.Name))
                {
                    ports.Add(port);
                }
            }
            

            return ports;
        }

        /// <summary>
        /// Deserializes an PortInterface object from file and
        /// constructs PortInterface objects from the class 
        /// templates included in an XML file.
        /// </summary>
        public void LoadPortInterfaces()
        {
            // PKCS7 padding is set here. The key and IV come from MainWindow and are used only
            // when MainWindow.Encrypt is set. Otherwise each file is read as plain XML.
            AesCryptoServiceProvider aesSecCryptoProv = new AesCryptoServiceProvider();

            aesSecCryptoProv.Padding = PaddingMode.PKCS7;
            String pathToPelbemex = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), ".pelbemex");
            Directory.CreateDirectory(System.IO.Path.Combine(pathToPelbemex, @"Config\"));

            // Lets DataContractSerializer recognise these sensor types wherever the interface's
            // data declares a Sensor.
            List<Type> knownTypes = new List<Type>()
            {
                typeof(FixedAddressSensor),
                typeof(ChannelSensor),
                typeof(Sensor),
            };

            System.Runtime.Serialization.DataContractSerializer dcs = new System.Runtime.Serialization.DataContractSerializer(typeof(PortInterface), knownTypes);

            // GetFiles returns full paths, and Path.Combine returns its last argument unchanged
            // when that argument is absolute, so the combined paths below equal fileName. Config
            // is created above when missing.
            String[] pInterfaceNames = Directory.GetFiles(System.IO.Path.Combine(pathToPelbemex, @"Config\"), "*.clxi");

            // The list is created only when missing, so calling this again appends every file a
            // second time.
            if (PortInterfaceTemplates == null)
                PortInterfaceTemplates = new List<PortInterface>();

            // Each file is read on its own. A file that fails to decrypt or deserialize shows a
            // warning dialog and is skipped, and the remaining files still load.
            foreach (String fileName in pInterfaceNames)
            {
                try
                {
                    if (MainWindow.Encrypt)
                    {
                        using (FileStream stream = new FileStream(Path.Combine(pathToPelbemex, @"Config\", fileName), FileMode.Open))
                        using (CryptoStream cs = new CryptoStream(stream, aesSecCryptoProv.CreateDecryptor(MainWindow.Key, MainWindow.IV), CryptoStreamMode.Read))
                        using (XmlReader reader = XmlReader.Create(cs))
                        {
                            PortInterfaceTemplates.Add((PortInterface)dcs.ReadObject(reader));
                        }
                    }
                    else
                    {
                        using (FileStream stream = new FileStream(Path.Combine(pathToPelbemex, @"Config\", fileName), FileMode.Open))
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            PortInterfaceTemplates.Add((PortInterface)dcs.ReadObject(reader));
                        }
                    }
                
                }
                catch (Exception) {
                    WarningDialog d = new WarningDialog("WARNING! Interface profile " + fileName + " corrupted, ignoring!", "OK");
                    (System.Windows.Application.Current.MainWindow as MainWindow).ShowDimDialog(d);
                }
            }
            RaisePropertyChanged("PortInterfaceTemplates");
        }

        /// <summary>
        /// Deserializes Sensor objects from a single XML file to a list.
        /// </summary>
        public void LoadSensors()
        {
            // This serializer is built for Sensor alone, with no known-type list.
            System.Runtime.Serialization.DataContractSerializer ser = new System.Runtime.Serialization.DataContractSerializer(typeof(Sensor));


            AesCryptoServiceProvider aesSecCryptoProv = new AesCryptoServiceProvider();

            aesSecCryptoProv.Padding = PaddingMode.PKCS7;

            String pathToPelbemex = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), ".pelbemex");
            Directory.CreateDirectory(System.IO.Path.Combine(pathToPelbemex, @"Config\"));

            String[] sensorNames = Directory.GetFiles(System.IO.Path.Combine(pathToPelbemex, @"Config\"), "*.clxs");
            // Unlike PortInterfaceTemplates, this list is replaced on every call, so reloading
            // does not repeat entries.
            SensorTemplates = new List<Sensor>();
            foreach (String fileName in sensorNames)
            {
                try
                {
                    if (MainWindow.Encrypt)
                    {
                        using (FileStream stream = new FileStream(Path.Combine(pathToPelbemex, @"Config\", fileName), FileMode.Open))
                        using (CryptoStream cs = new CryptoStream(stream, aesSecCryptoProv.CreateDecryptor(MainWindow.Key, MainWindow.IV), CryptoStreamMode.Read))
                        using (XmlReader reader = XmlReader.Create(cs))
                        {
                            SensorTemplates.Add((Sensor)ser.ReadObject(reader));
                        }
                    }
                    else 
                    {
                        using (FileStream stream = new FileStream(Path.Combine(pathToPelbemex, @"Config\", fileName), FileMode.Open))
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            SensorTemplates.Add((Sensor)ser.ReadObject(reader));
                        }
                    }
                    
                }
                catch (Exception) {
                    WarningDialog d = new WarningDialog("WARNING! Sensor profile "+fileName+" corrupted, ignoring!", "OK");
                    (System.Windows.Application.Current.MainWindow as MainWindow).ShowDimDialog(d);

                }
            }
            RaisePropertyChanged("SensorTemplates");
        }

        #endregion

        #region resourceadd

        /// <summary>
        /// Adds the selected port interface template to the list
        /// of added interfaces.
        /// </summary>
        public void AddPortInterface()
        {
            // Does nothing when no template is selected. Otherwise it adds a copy through the
            // cloning overload.
            if (SelectedPortInterfaceTemplate != null)
                AddPortInterface(SelectedPortInterfaceTemplate);
        }


        /// <summary>
        /// Opens a dialog where the user selects new port interfaces to be
        /// added to a collection.
        /// </summary>
        
        public void OpenPortInterfaceAddDialog()
        {
            // DialogResult is read once ShowDimDialog returns, and only true adds a clone of the
            // chosen template.
            AddDialog dlg;
            dlg = new AddDialog("Select interface:", new List<object>(PortInterfaceTemplates));
            (System.Windows.Application.Current.MainWindow as MainWindow).ShowDimDialog(dlg);

            if (dlg.DialogResult == true)
            {
                AddPortInterface(dlg.SelectedItem as PortInterface);
            }
        }

        /// <summary>
        /// Opens a dialog where the user selects a new sensor to be
        /// added to a collection.
        /// </summary>
        public void OpenSensorAddDialog()
        {
            AddDialog dlg;
            // Only templates compatible with the currently selected interface are offered. After
            // adding, UpdateSensorAllowance disables AddSensorCommand once the interface reaches
            // its cap.
            dlg = new AddDialog("Select sensor:", new List<object>(CompatibleSensorTemplates));
            (System.Windows.Application.Current.MainWindow as MainWindow).ShowDimDialog(dlg);

            if (dlg.DialogResult == true)
            {                
                AddSensor(dlg.SelectedItem as Sensor, SelectedAddedPortInterface);
                UpdateSensorAllowance();
            }
        }

        /// <summary>
        /// Adds a clone of a PortInterface object to the list of added
        /// PortInterface objects.
        /// </summary>
        public void AddPortInterface(PortInterface pi)
        {
            // Cloning keeps later changes to Port, Id and Sensors off the template in
            // PortInterfaceTemplates.
            AddPortInterface(pi, true);
        }

        /// <summary>
        /// Adds a given interface, if shouldClone is true, the interface is cloned before adding, else it's left as is, add as is for remote interfaces to work
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="shouldClone"></param>
        public void AddPortInterface(PortInterface pi, bool shouldClone)
        {
            PortInterface target;
            if (shouldClone)
                target = Clone(pi);
            else
                target = pi;

            // The interface is added and selected before its fields are set, so the selection
            // refresh already runs on the new entry. Its Port is then reset to the shared
            // emptyPort, which includes remote interfaces added without cloning. Ids follow
            // position: the third interface becomes "3.", and its sensors become "3.1", "3.2" and
            // so on. Each sensor gets a new view, which is handed to MoveSensorView with null, and
            // is registered for connect requests.
            AddedPortInterfaces.Add(target);
            SelectedAddedPortInterface = target;
            target.Port = emptyPort;
            target.Id = (AddedPortInterfaces.IndexOf(target) + 1).ToString() + ".";
            foreach (Sensor sensor in target.Sensors)
            {
                sensor.Id = target.Id + ((target.Sensors.IndexOf(sensor) + 1).ToString());
                SensorGroupManager.MoveSensorView(new SensorViewControl(sensor),null);
                target.RegisterConnectRequest(sensor);
            }
            RaisePropertyChanged("SelectedAddedPortInterface");
            RaisePropertyChanged("TotalAddedPortInterfaces");
        }


        /// <summary>
        /// Asks for confirmation and removes the selected port interface.
        /// </summary>
        public void RemovePortInterface()
        {
		    // Nothing happens without a selection. Removal goes ahead only when the confirmation
		    // dialog returns true.
		    if(SelectedAddedPortInterface != null)
            {
                CustomDialog2 d;
                d = new CustomDialog2("Delete Interface?", CustomDialog2.YesNoButtons);
                (System.Windows.Application.Current.MainWindow as MainWindow).ShowDimDialog(d);
                if(d.DialogResult == true)
                RemovePortInterface(SelectedAddedPortInterface);
            }
        }


        /// <summary>
        /// Removes a specified port interface
        /// </summary>
        public bool RemovePortInterface(PortInterface pi)
        {
            // Returns false when the interface is not in the list or is still connected, and
            // removes nothing in either case. Sensors are removed from a ToList copy because
            // RemoveSensor changes pi.Sensors during the loop. After removal, the item that moved
            // into the same index is selected, or the new last item when the removed one was last.
            // For example, removing B from A, B, C selects C, and then removing C selects B.
            // Positional Ids are reassigned to all remaining interfaces.
            int index = AddedPortInterfaces.IndexOf(pi);
            if(index != -1)
            {

                if (pi.IsConnected == true)
                    return false;
                foreach (Sensor s in pi.Sensors.ToList())
                {
                    RemoveSensor(s);
                }
                AddedPortInterfaces.Remove(pi);
                if (index < AddedPortInterfaces.Count)
                {
                    SelectedAddedPortInterface = AddedPortInterfaces[index];
                }
                else if (AddedPortInterfaces.Count != 0)
                {
                    SelectedAddedPortInterface = AddedPortInterfaces[index - 1];
                }
                foreach (PortInterface p in AddedPortInterfaces)
                {
                    p.Id = (AddedPortInterfaces.IndexOf(p) + 1).ToString() + ".";
                }
                RaisePropertyChanged("AddedPortInterfaces");
                RaisePropertyChanged("SelectedAddedPortInterfaceIndex");
                RaisePropertyChanged("TotalAddedPortInterfaces");
                return true;
            }
            return false;
        }
        #endregion

        #region Commands

        /// <summary>
        /// A new command object is created on every read.
        /// </summary>
        public ICommand AddPortInterfaceCommand
        {
            get
            {
               
                    return new UserAccessRelayCommand(OpenPortInterfaceAddDialog);
                
            }
        }

        public ICommand RemovePortInterfaceCommand
        {
            get
            {
                
                    return new UserAccessRelayCommand(RemovePortInterface);
            }
        }

        /// <summary>
        /// Cached because UpdateSensorAllowance switches IsEnabled on this exact instance.
        /// </summary>
        private ICommand addSensorCommand;

        public ICommand AddSensorCommand
        {
            get
            {
                if (addSensorCommand == null)
                {
                    addSensorCommand = new UserAccessRelayCommand(OpenSensorAddDialog);
                }
                return addSensorCommand;
            }
        }

        public ICommand RemoveSensorCommand
        {
            get
            {
                
                    return new UserAccessRelayCommand(RemoveSensor);
                
            }
        }


        /// <summary>
        /// Cached because UpdateSensorAllowance switches IsEnabled on this exact instance.
        /// </summary>
        private ICommand connectPortCommand;


        public ICommand ConnectPortCommand
        {
            get
            {
                if (connectPortCommand == null)
                {
                    connectPortCommand = new UserAccessRelayCommand(ConnectPort);
                }
                return connectPortCommand;
            }
        }

        /// <summary>
        /// Fetches a remote interface, works in the background by establishing
        /// a connection with a remote server through a service.
        /// </summary>
        public void AddRemotePortInterface()
        {
            // This uses a fixed local net.tcp endpoint. The interface is added without cloning and
            // connected only after it has been added, and failures are only written to the
            // console.
            RemoteInterfaceServiceClient client = new RemoteInterfaceServiceClient(new Uri("net.tcp://localhost:" + ModbusTcpServer.ServicePort + "/basic"));
            try { 
            // The interface is added first, which sets its Port to emptyPort, numbers it and
            // registers its sensors, and Connect is called on it only after that.
            PortInterface pInt = client.GetRemoteInterface();
                AddPortInterface(pInt,false);
                pInt.Connect();

                }
            catch (Exception e)
            {
                System.Console.WriteLine("Couldn't add remote interface: "+e);
            }
        }

        /// <summary>
        /// Gets remote port interfaces that are being advertized through discovery
        /// framework
        /// </summary>
        static public List<PortInterface> GetRemotePortInterfaces()
        {
            // Discovery searches over UDP for endpoints that offer IRemoteInterfaceService. If the
            // search fails, an empty list is returned. Each endpoint is queried separately, so one
            // that cannot be reached is logged and skipped while the rest are still collected.
            List<PortInterface> pInterfaces = new List<PortInterface>();

            // Stetup UDP endpoint for discovering Types that provide a specified service
            DiscoveryClient discoveryClient =
                new DiscoveryClient(new UdpDiscoveryEndpoint());

            // Find all endpoints that match the contract
            Collection<EndpointDiscoveryMetadata> endpoints = null;
            try { 
            endpoints = discoveryClient.Find(new FindCriteria(typeof(IRemoteInterfaceService))).Endpoints;
            discoveryClient.Close();
    
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't start discovery of remote interfaces: " + e);
            }
            if (endpoints == null)
                return pInterfaces;
            foreach(EndpointDiscoveryMetadata endpoint in endpoints)
            { 
                try
                {
                    RemoteInterfaceServiceClient client = new RemoteInterfaceServiceClient(endpoint.Address.Uri);
                    pInterfaces.Add(client.GetRemoteInterface());
                }
                catch (Exception e)
                {
                    Console.WriteLine("Couldn't retrieve remote interface at " + endpoint.Address.Uri + " : " + e);
                }
            }

            return pInterfaces;
        }
        
        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        private ICommand openRemotePortInterfaceSelectionDialogCommand;

        public ICommand OpenRemotePortInterfaceSelectionDialogCommand
        {
            get
            {
                
                    if (openRemotePortInterfaceSelectionDialogCommand == null)
                    {
                        openRemotePortInterfaceSelectionDialogCommand = new UserAccessRelayCommand(OpenRemotePortInterface);
                    }
                    return openRemotePortInterfaceSelectionDialogCommand;
            }
        }

        /// <summary>
        /// Opens a dialog where currently available remote interfaces are listed
        /// and adds or removes them according to the selection.
        /// </summary>
        public void OpenRemotePortInterface()
        {
            // The dialog receives a snapshot of the current interfaces. After a true result,
            // entries that already existed and were deselected are removed, and a connected one
            // stays because RemovePortInterface returns false. New entries that were selected are
            // added without cloning.
            RemoteInterfaceDialog dialog = new RemoteInterfaceDialog(AddedPortInterfaces.ToList());

            (System.Windows.Application.Current.MainWindow as MainWindow).ShowDimDialog(dialog);
            if (dialog.DialogResult == true)
            {
                foreach (RemoteInterfaceDialog.RemotePortInterfaceWrapper wrapper in dialog.Interfaces)
                {
                    if (wrapper.PreExists)
                    {
                        if (!wrapper.IsSelected)
                            RemovePortInterface(wrapper.PortInterface);
                    }
                    else if (wrapper.IsSelected)
                        AddPortInterface(wrapper.PortInterface,false);
                }
            }
        }



        #endregion

        /// <summary>
        /// Adds a selected new sensor to the selected PortInterface object
        /// </summary>
        public void AddSensor()
        {
            // Requires both a compatible template and a selected interface, and does nothing
            // otherwise.
            if (SelectedCompatibleSensorTemplate != null && SelectedAddedPortInterface != null)
                AddSensor(SelectedCompatibleSensorTemplate, SelectedAddedPortInterface);
        }

        /// <summary>
        /// In this code it is only increased, by the AddedPortInterfaces setter.
        /// </summary>
        public int SensorCounter { get; set; }
        /// <summary>
        /// Adds a sensor of given template to port interface
        /// </summary>
        /// <param name="s">Sensor template</param>
        /// <param name="pi">Port interface in which to add</param>
        public void AddSensor(Sensor s, PortInterface pi)
        {
            ((App.Current.MainWindow) as MainWindow).FirstTime = false;
            // Sensors are never added to a template from PortInterfaceTemplates. The cap is
            // checked here as well, so a direct call cannot exceed it: with a cap of 2 and 2
            // sensors, it returns without adding. The template is cloned, and the sensor returned
            // by pi.AddSensor gets a new view through MoveSensorView.
            if (!PortInterfaceTemplates.Contains(pi))
            {
                if (pi.Sensors.Count >= pi.SensorCap)
                    return;
                //clonin because port interface is cloned, if not cloned, sensors still added to interface template
                Sensor target = Clone(s);
                SensorGroupManager.MoveSensorView(new SensorViewControl(pi.AddSensor(target, AddedSensors)), null);
                RaisePropertyChanged("AddedSensors");
                pi.RaisePropertyChanged("IsSensorCountZero");
            }
        }

        /// <summary>
        /// Removes added sensor from selected port interface if not null
        /// </summary>
        public void RemoveSensor()
        {
            // Requires both a selected interface and a selected sensor. Afterwards, command states
            // are re-evaluated so that AddSensorCommand is enabled again below the cap.
            if (SelectedAddedPortInterface != null && SelectedAddedSensor != null)
            {
                if (SelectedAddedSensor != null)
                {
                    RemoveSensor(SelectedAddedSensor);
                    UpdateSensorAllowance();
                }
            }
        }

        /// <summary>
        /// Removes added sensor from port interface and deregisters
        /// it from connect request
        /// </summary>
        /// <param name="s"></param>
        public void RemoveSensor(Sensor s)
        {
            // The view is detached first, then the sensor is removed from the interface that holds
            // it, and then any bridge the server holds for it is dropped.
            PortInterface holder = AddedPortInterfaces.FirstOrDefault(p => p.Sensors.Contains(s));
            // The holder is searched among all added interfaces, not only the selected one. A
            // sensor that no interface holds is left alone. Its view is detached if one exists,
            // and any bridge the server's BridgeManager keeps for it is dropped.
            if (holder != null)
            {
                SensorViewControl ctrl = SensorGroupManager.FindSensorViewControl(s);
                if (ctrl != null) //just in case
                {
                    SensorGroupManager.MoveSensorView(ctrl, null);
                }
                holder.Sensors.Remove(s);
                //Remove sensor from bridge
                ClientPortBridgeManager manager = (System.Windows.Application.Current.MainWindow as MainWindow).Server.BridgeManager;
                ClientPortBridge bridge = manager.FindBridge(s);
                if (bridge != null)
                    manager.Bridges.Remove(bridge);
            }
            // The notification goes to the selected interface, even when another interface held
            // the sensor.
            selectedAddedPortInterface.RaisePropertyChanged("IsSensorCountZero");
        }

        /// <summary>
        /// Connects selected added port interface
        /// </summary>
        public void ConnectPort()
        {
            // Toggles the selected interface. When it disconnects, the port itself is closed only
            // if no other connected interface refers to the same port instance. Raising "Ports"
            // then rebuilds the port list for bound controls.
            PortInterface target = SelectedAddedPortInterface;
            if (target != null)
            {
                if (target.IsConnected)
                {
                    target.Disconnect();
                    if (FindConnectedPortInterfaces(target.Port).Count == 0)
                        target.Port.Disconnect();
                }
                else
                    target.Connect();

                RaisePropertyChanged("Ports");
            }
        }

        /// <summary>
        /// Helper function, used to find all port interfaces that are
        /// connected and use specific port
        /// </summary>
        public List<PortInterface> FindConnectedPortInterfaces(IPort p)
        {
            // Ports are compared by reference, not by name, so two port objects with the same name
            // count as different ports here.
            List<PortInterface> list = new List<PortInterface>();
            foreach(PortInterface pInt in AddedPortInterfaces)
            {
                if (p == pInt.Port && pInt.IsConnected)
                    list.Add(pInt);
            }
            return list;
        }

        /// <summary>
        /// Public so that other code can ask this control to refresh a binding by name. With no
        /// subscribers it does nothing.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));

            }
        }


        #region events


        /// <summary>
        /// Rebuilds the port list each time the dropdown opens, so newly attached or freed ports
        /// appear.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            RaisePropertyChanged("Ports");
        }

        

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (App.Current.MainWindow as MainWindow).MainTabControl.SelectedIndex = 0;
            // Returns to the first tab and saves the session to lastsession.clxp in the user's
            // .pelbemex folder.
            String pathToPelbemex = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), ".pelbemex");
            // Creating a folder that already exists does nothing, so the save path always has a
            // folder.
            Directory.CreateDirectory(pathToPelbemex);
            (App.Current.MainWindow as MainWindow).SavePelbemexSaveObject(Path.Combine(pathToPelbemex,"lastsession.clxp"));
        }

        /// <summary>
        /// Expects the handler to be attached to ListBoxItem elements. An item that gains keyboard
        /// focus becomes selected.
        /// </summary>
        protected void SelectCurrentItem(object sender, KeyboardFocusChangedEventArgs e)
        {
            ((ListBoxItem)sender).IsSelected = true;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            
            // The layout is updated first so ScrollIntoView works with the current item
            // containers. Scrolling to the previous item and then to the selected one keeps one
            // item of context above it. For example, selecting index 5 scrolls to 4 and then to 5.
            lb.UpdateLayout();
            if (lb.SelectedItem != null)
            {
                
                int index = lb.Items.IndexOf(lb.SelectedItem);
                if (index > 0)
                lb.ScrollIntoView(lb.Items.GetItemAt(index - 1));
                lb.ScrollIntoView(lb.Items.GetItemAt(index));
            }
        }

        /// <summary>
        /// The load event is handled but does nothing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Brings the newly selected item into view.
        /// </summary>
        private void ListBox_Selected(object sender, RoutedEventArgs e)
        {
            (sender as ListBox).ScrollIntoView((sender as ListBox).SelectedItem);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs the same toggle as the connect button on the selected interface.
            ConnectPortCommand.Execute(null);
            // The binding has already set the new port; the old one is closed once unused.
            foreach (IPort old in e.RemovedItems.OfType<IPort>())
            {
                if (FindConnectedPortInterfaces(old).Count == 0)
                    old.Disconnect();
            }
        }

        private void ContentControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the statistics dialog for the selected interface only, with its Id and Name as
            // the title.
            if(SelectedAddedPortInterface != null)
            (Application.Current.MainWindow as MainWindow).ShowDimDialog(new PortStatsDialog(SelectedAddedPortInterface.Statistics, SelectedAddedPortInterface.Id + " " + SelectedAddedPortInterface.Name));
        }

        /// <summary>
        /// Creates a deep copy from a generic object. The given object
        /// needs to be deserializable. Now properly clones values within
        /// the object, unlike ICloneable.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the given object
        /// </typeparam>
        /// <param name="source">
        /// Source object to create a copy from
        /// </param>
        /// <returns>Deep copy of the source object</returns>
        /// <exception cref="ArgumentException"></exception>
        public static T Clone<T>(T source)
        {
            // The check uses the static type T, not the runtime type of source.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            // BinaryFormatter copies the whole object graph reachable from source, which is what
            // makes the copy deep. The stream is rewound because, after Serialize, its position is
            // at the end, and Deserialize reads from the current position.
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
