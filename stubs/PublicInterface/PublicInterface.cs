// Stand-in for the instrument interface server's contract assembly, which can't be had here.
// It holds only what the client uses, in the forms it uses them.
using System;
using System.ServiceModel;

namespace GrasonStadler.PublicInterface
{
    public enum GsiInstruments { Audit = 1, IAC = 2 }

    /// <summary>
    /// The server's service, at net.pipe://localhost/InstrumentInterfaceService/Server.
    /// </summary>
    [ServiceContract]
    public interface IInstrumentPublicInterfaceService
    {
        [OperationContract]
        void Register(Guid clientId, GsiInstruments instrument);
        [OperationContract]
        void Unregister(Guid clientId);
        [OperationContract]
        bool IsConnected(GsiInstruments instrument);
        [OperationContract]
        string GetSerialNumber(GsiInstruments instrument);
        [OperationContract]
        Version GetinstrumentVersion(GsiInstruments instrument);
        [OperationContract]
        void RequestData(Guid clientId, GsiInstruments instrument);
        [OperationContract]
        void ClearSession(GsiInstruments instrument);
    }

    /// <summary>
    /// Events the server raises on each client, at
    /// net.pipe://localhost/InstrumentInterfaceService/Client_&lt;client id&gt;.
    /// </summary>
    [ServiceContract]
    public interface IInstrumentPublicInterfaceCallbacks
    {
        [OperationContract(IsOneWay = true)]
        void OnNewData(string xmlData, GsiInstruments instrument);
        [OperationContract(IsOneWay = true)]
        void OnDeviceConnected(string serialNumber, GsiInstruments instrument);
        [OperationContract(IsOneWay = true)]
        void OnDeviceDisconnected(GsiInstruments instrument);
        [OperationContract(IsOneWay = true)]
        void OnServerShuttingDown();
    }
}
