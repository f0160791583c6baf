using System;
using System.Reflection;
using Xunit.Sdk;

namespace Mkv2mp4.Tests
{
    /// <summary>
    /// Runs a static test body in an application domain whose base folder ends with a separator,
    /// as a program's own domain does: Mkv2mp4Tool appends its tool paths to that folder, and the
    /// domain that xunit makes under Mono has none.
    /// </summary>
    internal sealed class ProgramDomain : MarshalByRefObject
    {
        public static void Run(Action<string[]> body, params string[] arguments)
        {
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/" };
            AppDomain domain = AppDomain.CreateDomain("program", null, setup);
            try
            {
                ProgramDomain runner = (ProgramDomain)domain.CreateInstanceAndUnwrap(
                    typeof(ProgramDomain).Assembly.FullName, typeof(ProgramDomain).FullName);
                string failure = runner.Invoke(body.Method.DeclaringType.AssemblyQualifiedName, body.Method.Name, arguments);
                if (failure != null) throw new XunitException(failure);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public string Invoke(string type, string method, string[] arguments)
        {
            try
            {
                Type.GetType(type).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { arguments });
                return null;
            }
            catch (TargetInvocationException failure)
            {
                return failure.InnerException.ToString();
            }
        }
    }
}
