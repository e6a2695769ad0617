using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BeldaVo.Report_Cache
{
    internal static class AppSecurity
    {
        // Adds the rule for Everyone to the file's access control list.
        internal static void AddFileSecurity(string fileName, FileSystemRights rights, AccessControlType controlType)
        {
            FileSecurity fileSecurity = File.GetAccessControl(fileName);
            fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), rights, controlType));
            File.SetAccessControl(fileName, fileSecurity);
        }
    }
}
