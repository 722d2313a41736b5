using System;
using System.IO;
using System.Reflection;

namespace GrapeCity.Installers.Ultimate.Taskers
{
    /// <summary>
    /// Loads the c1sac.dll that CreateAuthorizationNumber has just extracted to the temp folder
    /// and asks it for the authorization number; Dispose deletes the extracted file.
    /// </summary>
    internal class C1SacWrapper : IDisposable
    {
        private readonly string _dllPath = Path.Combine(Path.GetTempPath(), "c1sac.dll");

        private readonly Assembly _sac;

        public C1SacWrapper()
        {
            _sac = Assembly.Load(File.ReadAllBytes(_dllPath));
        }

        public string GetAuthenticationNumber()
        {
            MethodInfo method = _sac.GetType("C1Sac.Sac", true).GetMethod("GetAuthenticationNumber", BindingFlags.Public | BindingFlags.Static);
            return Convert.ToString(method.Invoke(null, null));
        }

        public void Dispose()
        {
            File.Delete(_dllPath);
        }
    }
}
