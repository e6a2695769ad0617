// Stand-in for the HP Support Framework's WinTrust check: true only when the file carries an
// Authenticode signature whose signer names HP.
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace HP.SupportFramework.Common.Security
{
    public static class WinTrust
    {
        public static bool VerifyHPSignature(string fileName)
        {
            try
            {
                return Regex.IsMatch(X509Certificate.CreateFromSignedFile(fileName).Subject, @"\bHP\b");
            }
            catch
            {
                return false;
            }
        }
    }
}
