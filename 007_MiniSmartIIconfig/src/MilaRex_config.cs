using GardaTia;
using System;
using System.Reflection;

namespace MiniSmartII_config
{
    partial class MilaRex_config
    {
        public static string DLL_Version()
        {
            TypeInfo typeInfo = typeof(MilaRex_config).GetTypeInfo();
            Assembly assembly = typeInfo.Assembly;
            string SDK_VERSION = assembly.FullName.Split(',')[0];
            AssemblyFileVersionAttribute fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            string DEVICE_VERSION = fileVersion.Version;

            return string.Format("{0}, Version {1}\r\n", SDK_VERSION, DEVICE_VERSION);
        }
    }
}
