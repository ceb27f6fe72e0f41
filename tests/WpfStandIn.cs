using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace APO_CPL.Tests
{
    /// <summary>
    /// WPF does not exist here, yet GlobalClass's static fields are typed HwndSource, HwndSourceHook
    /// and DispatcherOperation, so its type initializer needs those names to resolve. This makes
    /// empty classes of those names in assemblies of the WPF names; no test uses them.
    /// </summary>
    internal static class WpfStandIn
    {
        private static readonly Dictionary<string, string[]> Types = new Dictionary<string, string[]>
        {
            { "PresentationCore", new string[] { "System.Windows.Interop.HwndSource", "System.Windows.Interop.HwndSourceHook" } },
            { "WindowsBase", new string[] { "System.Windows.Threading.DispatcherOperation" } },
        };

        [ModuleInitializer]
        internal static void Register()
        {
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                if (!Types.ContainsKey(name.Name))
                {
                    return null;
                }
                PersistedAssemblyBuilder builder = new PersistedAssemblyBuilder(new AssemblyName(name.Name) { Version = name.Version }, typeof(Object).Assembly);
                ModuleBuilder module = builder.DefineDynamicModule(name.Name);
                foreach (string type in Types[name.Name])
                {
                    module.DefineType(type, TypeAttributes.Public | TypeAttributes.Class).CreateType();
                }
                MemoryStream stream = new MemoryStream();
                builder.Save(stream);
                stream.Position = 0;
                return context.LoadFromStream(stream);
            };
        }
    }
}
