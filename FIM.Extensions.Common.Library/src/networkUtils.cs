using System;
using System.Net.NetworkInformation;
using System.Text;

namespace FIM.Extensions.Common.Library
{

    public class networkUtils
    {
        /// <summary>
        /// errorMsg is null on success, otherwise the reply status or exception message.
        /// </summary>
        public bool pingHost(string host, out string errorMsg)
        {
            try
            {
                using Ping pingSender = new Ping ();
                PingOptions options = new PingOptions ();

                // Use the default Ttl value which is 128,
                // but change the fragmentation behavior.
                options.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes (data);
                // Timeout is in milliseconds, so a slow but reachable host can be reported as
                // TimedOut.
                int timeout = 120;
                PingReply reply = pingSender.Send (host, timeout, buffer, options);
                if (reply.Status == IPStatus.Success)
                {
                    errorMsg = null;
                    return true;
                }
                else
                {
                    errorMsg = reply.Status.ToString();
                    return false;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }
    }
}
