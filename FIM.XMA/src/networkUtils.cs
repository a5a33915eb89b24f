/*
 * Reports whether a host answers a single ICMP echo request.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.NetworkInformation;
using System.Text;

namespace FIM.XMA
{
    public class networkUtils
    {
        public bool pingHost(string host)
        {
            try
            {
                using Ping ping = new Ping();
                PingOptions options = new PingOptions();
                options.DontFragment = true;
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                // The timeout is in milliseconds, so a host slower than 120 ms counts as
                // unreachable. The 32-byte payload is sent with DontFragment set.
                int timeout = 120;
                PingReply reply = ping.Send(host, timeout, buffer, options);
                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception from Send, such as a null or unresolvable host name, is reported
                // as false rather than thrown.
                return false;
            }
        }
    }
}
