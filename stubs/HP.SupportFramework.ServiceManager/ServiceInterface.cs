// Stand-in for the support assistant's ServiceInterface, which BeldaVo reaches through DynamicInvoke.
// It holds no key: DecryptFile returns the file's text as it stands.
using System.IO;

namespace HP.SupportFramework.ServiceManager.Interfaces
{
    public class ServiceInterface
    {
        public static ServiceInterface Instance { get; } = new ServiceInterface();

        public string DecryptFile(string fileName)
        {
            return File.ReadAllText(fileName);
        }
    }
}
