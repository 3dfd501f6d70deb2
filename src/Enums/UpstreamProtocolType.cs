/*
 * Upstream protocols; UpstreamProtocolTypeOrder names them comma-separated, ignoring case.
 */
namespace DraraRel.Configuration.Enums
{
    public enum UpstreamProtocolType
    {
        StandardUdp,
        StandardTcp,
        DnsOverTls,
    }
}
