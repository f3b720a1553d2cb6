// Stand-in for the host's communication libraries (CommLayer, CommLayerInterface) and NetworkLayout.
using CommLayerInterface;
using NetworkLayout;

namespace CommLayerInterface
{
    public enum ReadWriteStatus
    {
        Read,
        Write,
        Get,
        Set
    }

    public enum Result
    {
        Success,
        Failed
    }

    /// <summary>
    /// A memory bank answer, or the answer to a DALI command.
    /// </summary>
    public enum MessageType
    {
        MemoryBank,
        Response
    }

    /// <summary>
    /// A message that came back from a device.
    /// </summary>
    public class CommunicationMessage
    {
        public byte Addr { get; set; }
        public byte[] Data { get; set; } = new byte[0];
        public Result Result { get; set; }
        public MessageType Type { get; set; }
    }
}

namespace CommLayer
{
    /// <summary>
    /// Reaches the devices on the bus; every call answers with the device's message.
    /// </summary>
    public interface ICommunicationManager
    {
        CommunicationMessage ReadMemoryBank(NetworkNode node, ushort bank, byte address, byte length);
        CommunicationMessage WriteMemoryBank(NetworkNode node, ushort bank, byte address, byte[] data);
        CommunicationMessage SetMemoryBankLock(NetworkNode node, ushort bank, bool locked);
        CommunicationMessage WriteCommandEntry(NetworkNode node, ushort entry, byte command, byte[] data);
        CommunicationMessage SendDaliCommand(NetworkNode node, byte command);
    }
}

namespace NetworkLayout
{
    /// <summary>
    /// A device on the bus.
    /// </summary>
    public class NetworkNode
    {
    }
}
