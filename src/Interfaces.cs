/*
 * Declares two contracts whose operations all return strings, apart from INetwork.Initialize.
 * INetwork covers reading a dcdl file, per-index queries, ping, and decoding and translating MAC
 * and IP addresses. ITelnet covers the switch operations.
 */
namespace MidaVia
{
    public interface INetwork
    {
        void Initialize(string dcdlFile);               // Populate data structures

        string Version();
        string Abort();
        string Read(string dcdlFile);
        string Worksheet(int dcdlIndex);
        string Switch(int dcdlIndex);
        string DeviceType(int dcdlIndex);
        string IPAddress(int dcdlIndex);
        string Ping(string ipAddress);
        string DecodeMacAddress(string macAddress);
        string TranslateMacAddress(string macAddress);
        string DecodeIpAddress(string ipAddress);
        string TranslateIpAddress(string ipAddress);
    }

    /// <summary>
    /// Each operation takes the credentials, a timeout and a mode string on every call, so the
    /// contract carries no connection state between calls.
    /// </summary>
    public interface ITelnet
    {
        string TestConnection(string switchIpAddress, string username, string password, int timeout, string telnetMode);
        string GetMacAddressTable(string switchIpAddress, string username, string password, int timeout, string telnetMode);
    }
}
