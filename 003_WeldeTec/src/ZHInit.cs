/*
 * Constructing an instance registers an assembly-resolve handler for the current application
 * domain, appends the bin folder under COMMIFROOT to the process PATH, then reads
 * COMMIF.CurrentInstance. The handler is attached first so that the COMMIF assembly can still be
 * found when default probing fails and that type is first touched. The handler looks for a DLL
 * named after the requested assembly in a bin folder. That folder is taken from COMMIFROOT, or,
 * when that variable is unset, from one of two fixed install folders.
 */
using System;
using System.Reflection;

namespace WeldeTec
{
    /// <summary>
    /// Class for ZH libraries
    /// </summary>
    public class ZHInit
    {
        /// <summary>
        /// Ensures COMMIF path is in PATH environment variable.
        /// </summary>
        public ZHInit()
        {
            resolveAssembly();
            ZHInitialize();
        }

        /// <summary>
        /// Initialize sound design stuff, assume COMMIFROOT has been defined.
        /// </summary>
        internal void ZHInitialize()
        {
            try
            {
                string default_path, commif_path;

                // No separator is inserted, so COMMIFROOT must end with a backslash: "C:\X\" gives
                // "C:\X\bin\".
                commif_path = System.Environment.GetEnvironmentVariable("COMMIFROOT") + @"bin\";

                default_path = System.Environment.GetEnvironmentVariable("PATH");
                // This changes only this process's PATH, which Windows searches when loading
                // native DLLs.
                System.Environment.SetEnvironmentVariable("PATH", default_path + ";" + commif_path);

            }
            catch (Exception e)
            {
                throw (e);
            }

            try
            {
                // Reading the property forces the assembly to load, through the resolve handler if
                // needed; the value itself is discarded.
                SoundDesign.COMMIFNet.COMMIF COMMIF_API = SoundDesign.COMMIFNet.COMMIF.CurrentInstance;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Add handler to locate DLLs in the COMMIF instalation directory
        /// </summary>
        internal static void resolveAssembly()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
			// Each constructed instance adds one more subscription.
			currentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);
        }

        internal static Assembly currentDomain_AssemblyResolve(object sender,  ResolveEventArgs args)
        {
            Assembly inAssembly;
            string COMMIF_path;

            if (Environment.GetEnvironmentVariable("COMMIFROOT")!=null)
            {
                COMMIF_path = Environment.ExpandEnvironmentVariables("%COMMIFROOT%")+@"bin\";
            }
            else
            {
                COMMIF_path = @"C:\Program Files (x86)\Sound Design Technologies\COMMIF\2.0\bin\";
                if (!System.IO.Directory.Exists(COMMIF_path))
                {
                    COMMIF_path = @"C:\Program Files\Sound Design Technologies\COMMIF\2.0\bin\";
                }
            }
            if (!System.IO.Directory.Exists(COMMIF_path))
                throw new System.IO.DirectoryNotFoundException("The COMMIF directory could not be located. Is Sound Design COMMIF installed?");

            COMMIF_path += args.Name.Split(',')[0] + ".dll";            
            try
            {
                inAssembly = Assembly.LoadFrom(COMMIF_path);
                
            }
            catch
            {
                string msg = "The library " + COMMIF_path + " could not be loaded.";
                // The original load error is replaced by a message naming the attempted path.
                throw new System.IO.FileNotFoundException(msg);
            }

            
            return inAssembly;
        }
    }
}
