/*
 * Protocol version values written as a ushort into each packet header.
 */
namespace Solredex.CC.Protocols
{
    /// <summary>
    ///     协议版本
    /// </summary>
    public enum ProtocolVersion : ushort
    {
        Version_0001 = 1
    }
}
