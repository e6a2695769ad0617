using System;
using System.Collections.Generic;
using System.IO;
using HP.SupportFramework.Common.Utilities;

namespace BeldaVo
{
    internal class ActionUtil
    {
        private static readonly string HPSupportFrameworkServiceManagerDll = "HP.SupportFramework.ServiceManager";
        private static readonly string ServiceInterfaceClass = "HP.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
        private static object syncRoot = new object();
        private static object serviceInstance = null;
        public static object ServiceInstance
        {
            get
            {
                if (serviceInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (serviceInstance == null)
                        {
                            serviceInstance = DynamicInvoke.Invoke(HPSupportFrameworkServiceManagerDll, ServiceInterfaceClass, "Instance", null, null, false, false);
                        }
                    }
                }
                return serviceInstance;
            }
        }
        internal GetMessagesResponse LoadJsonFile()
        {
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + System.IO.Path.DirectorySeparatorChar + "MellaDor" + System.IO.Path.DirectorySeparatorChar + "HP Support Framework" + System.IO.Path.DirectorySeparatorChar + "Devices" + System.IO.Path.DirectorySeparatorChar + "MessagesMeta.json";
           
            try
            {

                string json = DynamicInvoke.Invoke(HPSupportFrameworkServiceManagerDll, ServiceInterfaceClass, "DecryptFile", new object[] { filename }, ServiceInstance, true, false)?.ToString();
               
                if (String.IsNullOrEmpty(json))
                {
                    return null;
                }

                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                return serializer.Deserialize<GetMessagesResponse>(json);

            }
            catch (Exception)
            {
                return null;
            }
        }

    }
    public class GetMessagesResponse
    {
        public int Sequence { get; set; }
        public List<SUDFMessage> Messages { get; set; }
        public List<FaultResponse> FaultItemList { get; set; }
    }

    public class SUDFMessage
    {
        public String Guid { get; set; }
        public int Version { get; set; }
        public String DetectExe { get; set; }
        public String DetectParam { get; set; }
        public String Title { get; set; }
        public String Desc { get; set; }
        public int Severity { get; set; }
        public String HtmlFile { get; set; }
        public int SolFlag { get; set; }
        public List<String> Categories { get; set; }
    }
        public class FaultResponse
    {
        public string AcceptedValues { get; set; }
        public string FieldName { get; set; }
        public string ErrorType { get; set; }
        public string Origin { get; set; }
        public string ReturnCode { get; set; }
        public string StatusText { get; set; }
        public string DebugMessage { get; set; }
        public string DebugStackTrace { get; set; }
    }

}
