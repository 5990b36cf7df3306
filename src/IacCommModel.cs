/*
 * Connects to an instrument server over local named pipes and exposes the results as bindable
 * properties for the UI. Connecting hosts this same object as the callback service on a pipe
 * address unique to the client, builds a channel factory to the server pipe, then registers. Every
 * outbound call opens a fresh channel from that factory, shows any exception in a message box and
 * closes the channel through CloseChannel. Server callbacks and command results update properties
 * that raise PropertyChanged. Connect must run first, since the other server calls use the factory
 * it creates.
 */
using System.ComponentModel;
using System.ServiceModel;
using System;
using System.Windows.Forms;
using System.Windows.Input;
using GrasonStadler.PublicInterface;

namespace LorneNor
{
    /// <summary>
    /// InstrumentInterface Client
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant,
                     InstanceContextMode = InstanceContextMode.Single)]
    public class IacCommModel : INotifyPropertyChanged, IInstrumentPublicInterfaceCallbacks
    {
        
        #region Fields
        
        /// <summary>
        /// Set once in the constructor and exposed read-only.
        /// </summary>
        private string iacCommModelVersion;

        /// <summary>
        /// Kept in step with xmlDataStringLength only by the XmlDataString setter, so write through
        /// the property, not this field.
        /// </summary>
        private string xmlDataString;
        private int xmlDataStringLength;

        private NetNamedPipeBinding binding;
        private ChannelFactory<IInstrumentPublicInterfaceService> factory;
        private ServiceHost clientHost;
        /// <summary>
        /// Regenerated on each connect; it names the callback pipe and identifies this client in
        /// Register, Unregister and RequestData. Before the first connect ClientGUID reports
        /// Guid.Empty.
        /// </summary>
        private Guid clientId;
        private bool connectedState;
        private string serialNumber;
        private Version instrumentVersion;
        /// <summary>
        /// Defaults to Audit and is passed to every server call; it changes through
        /// InstrumentTypeTypeSelect or a device-connected callback.
        /// </summary>
        GsiInstruments instrumentType;
        
        #endregion Fields
        
        #region Events
        
        /// <summary>
        /// Implementation of PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events
        
        #region Constructor

        public IacCommModel()
        {
            this.iacCommModelVersion = "1.0.2";
            instrumentType = GsiInstruments.Audit;
           
            // Going through the property sets the length to 0 and raises the change events.
            this.XmlDataString = "";
        }
        #endregion Constructor

        #region Properties

        public string ClientGUID
            { get { return this.clientId.ToString(); } }
        public string IacCommModelVersion
            { get { return this.iacCommModelVersion; } }

        public bool ConnectedState
        {
            get { return this.connectedState; }
            set { this.connectedState = value; this.OnPropertyChanged("ConnectedState"); }
        }

        public GsiInstruments InstrumentTypeType
        {
            get { return this.instrumentType; }
            set { this.instrumentType = value; this.OnPropertyChanged("InstrumentTypeType"); }
        }
        public string InstrumentTypeTypeAsString
        {
            get { return this.InstrumentTypeType.ToString(); }
        }

        public string SerialNumber
        {
            get { return this.serialNumber; }
            set { this.serialNumber = value; this.OnPropertyChanged("SerialNumber"); }
        }

        public Version InstrumentVersion
        {
            get { return this.instrumentVersion; }
            set { this.instrumentVersion = value; this.OnPropertyChanged("InstrumentVersion"); }
        }
        /// <summary>
        /// Needs InstrumentVersion to have been set, because it calls ToString on the field
        /// directly.
        /// </summary>
        public string InstrumentVersionAsString
        {
            get { return this.instrumentVersion.ToString(); }
        }

        public string XmlDataString
        {
            get { return this.xmlDataString; }
            // The value must not be null, since Length is read at once. Both derived length
            // properties get their own notification so bound views refresh them too.
            set { this.xmlDataString = value; this.xmlDataStringLength = 
                this.xmlDataString.Length; 
                    this.OnPropertyChanged("XmlDataString"); 
                    this.OnPropertyChanged("XmlDataStringLength");
                    this.OnPropertyChanged("XmlDataStringLengthAsString");
            }
        }

        public int XmlDataStringLength
            { get { return this.xmlDataStringLength; } }

        public string XmlDataStringLengthAsString
            { get { return this.xmlDataStringLength.ToString(); } }

        #endregion Properties

        #region Public Methods

        public void OnConnectCommandExecute()
        {
            // A new Guid per connect gives the callback endpoint a fresh address, for example
            // .../Client_ followed by the Guid text.
            clientId = Guid.NewGuid();
            // A connect that did not end in a disconnect leaves the last host and factory open.
            if (clientHost != null) clientHost.Abort();
            if (factory != null) factory.Abort();
            // Hosting an existing instance needs InstanceContextMode.Single, which the class
            // attribute sets, so server callbacks land on this object.
            clientHost = new ServiceHost(this);

            binding = new NetNamedPipeBinding();
            // One binding serves both the callback host and the server channel, so large OnNewData
            // payloads fit either way. MaxBufferSize equals MaxReceivedMessageSize, as buffered
            // transfer requires.
            binding.MaxBufferSize = 655360000;
            binding.MaxBufferPoolSize = 524288000;
            binding.MaxReceivedMessageSize = 655360000;
            binding.ReaderQuotas.MaxStringContentLength = 655360000;
            binding.ReaderQuotas.MaxArrayLength = 2000001;
            binding.ReaderQuotas.MaxBytesPerRead = 2000001;
            binding.ReaderQuotas.MaxNameTableCharCount = 2000001;

            clientHost.AddServiceEndpoint(typeof(IInstrumentPublicInterfaceCallbacks), binding,
                string.Concat("net.pipe://localhost/InstrumentInterfaceService/Client_", clientId));
            // The host is opened before Register so the server can reach the callback pipe as soon
            // as it knows the client.
            clientHost.Open();

            factory = new ChannelFactory<IInstrumentPublicInterfaceService>(binding,
                new EndpointAddress("net.pipe://localhost/InstrumentInterfaceService/Server"));

            Register(clientId);
        }

        public void OnDisconnectCommandExecute()
        {
            // Needs a prior connect, because the factory is only created there.
            IInstrumentPublicInterfaceService channel = factory.CreateChannel();

            try
            {
                channel.Unregister(clientId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                CloseChannel((ICommunicationObject)channel);
            }

            // Closed after Unregister so the server has stopped using the callback pipe before it
            // goes away.
            clientHost.Close();
            factory.Close();
            this.ConnectedState = false;
        }

        public void OnRequestDataCommandExecute()
        {
            // Cleared first so the view stays empty until the data arrives, which comes through
            // OnNewData and not as a return value.
            this.XmlDataString = "";
            IInstrumentPublicInterfaceService channel = factory.CreateChannel();

            try
            {
                channel.RequestData(clientId, this.instrumentType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                CloseChannel((ICommunicationObject)channel);
            }
        }

        public void OnClearSessionCommandExecute()
        {
            IInstrumentPublicInterfaceService channel = factory.CreateChannel();

            try
            {
                // Sends only the instrument type and no client id.
                channel.ClearSession(this.instrumentType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                CloseChannel((ICommunicationObject)channel);
            }
        }
        #endregion PublicMethods
        #region Private Methods

        private void Register(Guid client)
        {
            IInstrumentPublicInterfaceService channel = factory.CreateChannel();

            try
            {
                channel.Register(client,this.instrumentType);
                // ConnectedState comes from the server's answer and is not simply set to true. If
                // any call throws, the later properties keep their old values.
                this.ConnectedState = channel.IsConnected(this.instrumentType);
                this.SerialNumber = channel.GetSerialNumber(this.instrumentType);
                this.InstrumentVersion = channel.GetinstrumentVersion(this.instrumentType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                CloseChannel((ICommunicationObject)channel);
            }
        }

        /// <summary>
        /// Close shuts the channel down gracefully. Abort in finally runs either way: it releases
        /// the channel after a failed Close and has nothing left to do after a successful one.
        /// </summary>
        static void CloseChannel(ICommunicationObject channel)
        {
            try
            {
                channel.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                channel.Abort();
            }
        }
        #endregion Private Methods
        
        #region IInstrumentPublicInterfaceCallbacks Members


        /// <summary>
        /// Event to host server to signal a new data packet is ready for viewing.
        /// </summary>
        /// <param name="xmlData">disk file storage string</param>
        /// <param name="instrument">AUDIT/IAC instrument type enum</param>
        public void OnNewData(string xmlData, GsiInstruments instrument)
        {
            // The instrument argument is ignored; the setter also refreshes the length properties.
            this.XmlDataString = xmlData;
        }
        /// <summary>
        /// Event to host server that the device  is now connected
        /// </summary>
        /// <param name="serialNumber">serial number of the connected device</param>
        /// <param name="instrument">AUDIT/IAC type enum</param>
        public void OnDeviceConnected(string serialNumber, GsiInstruments instrument)
        {
            // The reported instrument is adopted first, so the queries below and later commands
            // target it.
            this.InstrumentTypeType = instrument;

            // Reentrant concurrency lets this callback call the server while the server's callback
            // is still in progress.
            IInstrumentPublicInterfaceService channel = factory.CreateChannel();

            try
            {
                this.ConnectedState = channel.IsConnected(instrument);
                this.SerialNumber = channel.GetSerialNumber(instrument);
                this.InstrumentVersion = channel.GetinstrumentVersion(instrument);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                CloseChannel((ICommunicationObject)channel);
            }
            // Makes WPF re-evaluate CanExecute so command buttons follow the new ConnectedState.
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Event to host server that the device is now disconnected
        /// </summary>
        /// <param name="instrument">AUDIT/IAC type enum</param>
        public void OnDeviceDisconnected(GsiInstruments instrument)
        {
            // Only the flag changes; the host and factory stay open, so a later connect aborts
            // them.
            this.ConnectedState = false;
        }
        /// <summary>
        /// Event to host server that the service is shutting down.
        /// </summary>
        public void OnServerShuttingDown()
        {
            this.ConnectedState = false;
        }
        #endregion

        /// <summary>
        /// Method handling the selection of the instrument type from the UI
        /// </summary>
        /// <param name="instrumentTypeSelection"></param>
        public void InstrumentTypeTypeSelect(int instrumentTypeSelection)
        {
            // Only 2 selects IAC; any other value, such as 0, 1 or 5, selects Audit.
            if (instrumentTypeSelection == 2 )
                this.InstrumentTypeType = GsiInstruments.IAC;
            else
                this.InstrumentTypeType = GsiInstruments.Audit;
        }

        public void OnClearCommandExecute()
        {
            this.XmlDataString = "";
        }
        public Boolean CanConnectExecute()
        {
            // True before the first connect, because factory is null, and whenever the server
            // reports no connection.
            if ((this.factory == null) || (!this.ConnectedState))
                return true;
            else
                return false;
        }
        public Boolean CanCommandsExecute()
        {
            // Always the opposite of CanConnectExecute.
            if ((this.factory == null) || (!this.ConnectedState))
                return false;
            else
                return true;
        }
        public string GetInstrumentTypeTypeAsStringByTypeNum(int instrumentTypeTypeNum)
        {
            // Uses the same mapping as InstrumentTypeTypeSelect for 1 and 2, but any other number
            // yields an empty string here, not Audit.
            if (instrumentTypeTypeNum == 1)
                return GsiInstruments.Audit.ToString();
            else if (instrumentTypeTypeNum == 2)
                return GsiInstruments.IAC.ToString();
            else
                return "";
        }

        #region Private Methods

        /// <summary>
        /// Private implementation of InvokePropertyChangedEvent
        /// </summary>
        /// <param name="info">A string indicating the name of the property that changed.</param>
        private void OnPropertyChanged(string info)
        {
            // Null when nothing has subscribed, so the event is raised only if a handler exists.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion Private Methods

    }
}
