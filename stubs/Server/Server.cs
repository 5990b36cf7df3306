// Stand-in for the instrument interface server and its instruments, which can't be had here.
// It serves the client's calls from a little state per instrument type, and the commands typed on
// its console stand in for the device: see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using GrasonStadler.PublicInterface;

namespace InstrumentInterfaceServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Server : IInstrumentPublicInterfaceService
    {
        class Instrument
        {
            public bool Connected;
            public string SerialNumber;
            public Version Version;
            public string SessionData = "";
        }

        private readonly object gate = new object();
        private readonly HashSet<Guid> clients = new HashSet<Guid>();
        private readonly Dictionary<GsiInstruments, Instrument> instruments = new Dictionary<GsiInstruments, Instrument>
        {
            { GsiInstruments.Audit, new Instrument() },
            { GsiInstruments.IAC, new Instrument() },
        };

        static void Main()
        {
            var server = new Server();
            var host = new ServiceHost(server);
            host.AddServiceEndpoint(typeof(IInstrumentPublicInterfaceService), new NetNamedPipeBinding(),
                "net.pipe://localhost/InstrumentInterfaceService/Server");
            host.Open();
            Console.WriteLine("Commands: connect <Audit|IAC> <serial> <version>, disconnect <Audit|IAC>, session <Audit|IAC> <file>, quit");

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    server.Command(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            server.CallEveryClient(client => client.OnServerShuttingDown());
            host.Close();
        }

        private void Command(string[] words)
        {
            var type = (GsiInstruments)Enum.Parse(typeof(GsiInstruments), words[1]);
            Instrument instrument = this.instruments[type];
            switch (words[0])
            {
                case "connect":
                    lock (this.gate)
                    {
                        instrument.Connected = true;
                        instrument.SerialNumber = words[2];
                        instrument.Version = new Version(words[3]);
                    }
                    this.CallEveryClient(client => client.OnDeviceConnected(words[2], type));
                    break;
                case "disconnect":
                    lock (this.gate)
                        instrument.Connected = false;
                    this.CallEveryClient(client => client.OnDeviceDisconnected(type));
                    break;
                case "session":
                    string data = File.ReadAllText(words[2]);
                    lock (this.gate)
                        instrument.SessionData = data;
                    break;
                default:
                    Console.WriteLine("Unknown command: " + words[0]);
                    break;
            }
        }

        private void CallEveryClient(Action<IInstrumentPublicInterfaceCallbacks> callback)
        {
            Guid[] registered;
            lock (this.gate)
                registered = this.clients.ToArray();
            foreach (Guid client in registered)
                Call(client, callback);
        }

        /// <summary>
        /// Calls back one client at the address it opened for its id. A failure is printed, and the
        /// server goes on.
        /// </summary>
        static void Call(Guid client, Action<IInstrumentPublicInterfaceCallbacks> callback)
        {
            var factory = new ChannelFactory<IInstrumentPublicInterfaceCallbacks>(new NetNamedPipeBinding(),
                new EndpointAddress(string.Concat("net.pipe://localhost/InstrumentInterfaceService/Client_", client)));
            try
            {
                callback(factory.CreateChannel());
                factory.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Callback to client " + client + " failed: " + ex.Message);
                factory.Abort();
            }
        }

        #region IInstrumentPublicInterfaceService Members

        public void Register(Guid clientId, GsiInstruments instrument)
        {
            lock (this.gate)
                this.clients.Add(clientId);
        }

        public void Unregister(Guid clientId)
        {
            lock (this.gate)
                this.clients.Remove(clientId);
        }

        public bool IsConnected(GsiInstruments instrument)
        {
            lock (this.gate)
                return this.instruments[instrument].Connected;
        }

        public string GetSerialNumber(GsiInstruments instrument)
        {
            lock (this.gate)
                return this.instruments[instrument].SerialNumber;
        }

        public Version GetinstrumentVersion(GsiInstruments instrument)
        {
            lock (this.gate)
                return this.instruments[instrument].Version;
        }

        /// <summary>
        /// Returns at once: the client's window thread waits for this reply, so the data goes back
        /// through OnNewData on another thread.
        /// </summary>
        public void RequestData(Guid clientId, GsiInstruments instrument)
        {
            string data;
            lock (this.gate)
                data = this.instruments[instrument].SessionData;
            Task.Run(() => Call(clientId, client => client.OnNewData(data, instrument)));
        }

        public void ClearSession(GsiInstruments instrument)
        {
            lock (this.gate)
                this.instruments[instrument].SessionData = "";
        }

        #endregion
    }
}
