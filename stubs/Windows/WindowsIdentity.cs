// Stand-in for System.Security.Principal.WindowsIdentity, which throws PlatformNotSupportedException
// off Windows. Compiled as source into 001 and 004, where it wins over the framework's type: the
// current identity is the process's domain\user.
using System;

namespace System.Security.Principal
{
    internal class WindowsIdentity
    {
        public string Name { get; private set; }

        public static WindowsIdentity GetCurrent()
        {
            return new WindowsIdentity { Name = Environment.UserDomainName + "\\" + Environment.UserName };
        }
    }
}
