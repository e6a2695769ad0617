// Stand-in for the HP Support Framework's DynamicInvoke: loads an assembly from the program's
// folder and calls a method, or reads a property, of one of its types.
using System;
using System.IO;
using System.Reflection;

namespace HP.SupportFramework.Common.Utilities
{
    public static class DynamicInvoke
    {
        public static object Invoke(string assemblyName, string typeName, string memberName, object[] args, object instance, bool isMethod, bool throwOnError)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + ".dll"));
                Type type = assembly.GetType(typeName, true);
                if (isMethod)
                {
                    return type.GetMethod(memberName).Invoke(instance, args);
                }
                return type.GetProperty(memberName).GetValue(instance, args);
            }
            catch
            {
                if (throwOnError)
                {
                    throw;
                }
                return null;
            }
        }
    }
}
