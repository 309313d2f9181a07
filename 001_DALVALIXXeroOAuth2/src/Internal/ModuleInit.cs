// ReSharper disable RedundantAssignment
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System;
    using System.IO;
    using System.Reflection;

    internal static class ModuleInit
    {
        /// <summary>
        /// Initializes static members of the <see cref="ModuleInit" /> class.
        /// </summary>
        static ModuleInit()
        {
            // Registered once, when the static constructor first runs; calling Check is what
            // forces that to happen.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = args.Name;

            if (name == null)
            {
                return null;
            }

            // Used by CefSharp, this will load the required Cef dll's from X86/X64 process specific folders.
            if (name.StartsWith("CefSharp", StringComparison.InvariantCulture))
            {
                // Keeps only the simple name before the first comma, dropping version, culture and
                // key; for example "CefSharp.Core, Version=..." becomes "CefSharp.Core.dll".
                var assemblyName = args.Name.Split(new[] { ',' }, 2)[0] + ".dll";
                // ReSharper disable once AssignNullToNotNullAttribute
                var archSpecificPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Environment.Is64BitProcess ? "x64" : "x86",
                    assemblyName);

                // Returning null lets the runtime go on with its normal probing when the
                // architecture folder has no matching file.
                if (File.Exists(archSpecificPath))
                {
                    return Assembly.LoadFile(archSpecificPath);
                }
            }

            return null;
        }

        /// <summary>
        /// Used to ensure the module is loaded.
        /// </summary>
        public static void Check()
        {
        }
    }
}
