/*
 * Serves assembly loads the runtime cannot satisfy by itself from deflate-compressed copies
 * embedded as resources in the executing assembly. Attach subscribes ResolveAssembly to the
 * current AppDomain's AssemblyResolve event once. Each request then goes through a cache of names
 * that already failed, the assemblies already loaded, and finally the resource tables filled by
 * the static constructor, with symbols loaded alongside when the symbol table has an entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache because AssemblyResolve can be raised on several threads. Only the
        /// lookup and the insert are locked, not the loading between them.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keyed by the full requested name string from ResolveEventArgs.Name, not the parsed name.
        /// Only the keys are consulted.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Both tables are keyed by lower-case simple name. Only some assemblies have a symbol
        /// entry, so costura and xamarin.forms.platform load without symbols.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("xamarin.forms.core", "costura.xamarin.forms.core.dll.compressed");
            symbolNames.Add("xamarin.forms.core", "costura.xamarin.forms.core.pdb.compressed");
            assemblyNames.Add("xamarin.forms.platform", "costura.xamarin.forms.platform.dll.compressed");
            assemblyNames.Add("xamarin.forms.xaml", "costura.xamarin.forms.xaml.dll.compressed");
            symbolNames.Add("xamarin.forms.xaml", "costura.xamarin.forms.xaml.pdb.compressed");
        }

        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Compares only the simple name and the culture name, both ignoring case. A loaded
        /// assembly of any version with the same name and culture is returned.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                // CultureToString turns a null culture into the empty string, which is also the
                // invariant culture's name, so a neutral request matches either form.
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// A .compressed resource is inflated completely into a MemoryStream, because the using
        /// blocks dispose the DeflateStream and the resource stream on return. The position is
        /// reset to zero so ReadStream starts at the first byte.
        /// </summary>
        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullname.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    memStream.Position = 0;
                    return memStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullname);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        /// <summary>
        /// The buffer is sized from stream.Length, so the stream must be seekable, as the
        /// MemoryStream from LoadStream is.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // A neutral request for Xamarin.Forms.Core becomes xamarin.forms.core and finds
            // costura.xamarin.forms.core.dll.compressed. With culture fr the key becomes
            // fr.xamarin.forms.core, which has no entry, so null is returned.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    // The assembly was not a dependency
                    return null;
                }
                assemblyData = ReadStream(stream);
            }

            // A using block accepts a null stream, so a missing symbol entry falls through to the
            // load without symbols.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }
            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            // Returning the loaded assembly avoids loading a second copy of it from resource
            // bytes.
            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The name is cached before the retargetable fallback runs. A repeat request
                    // then returns null from the cache without trying Assembly.Load again.
                    nullCache[e.Name] = true;
                }

                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // Retargetable assemblies fall back to the normal load
                    assembly = Assembly.Load(name);
                }                
            }

            return assembly;
        }

        /// <summary>
        /// Holds the value whether the assembly resolver hook has been attached, in an integer format.
        /// </summary>
        static int isAttached;

        public static void Attach()
        {
            // Interlocked.Exchange returns the previous value, so only the first caller sees 0 and
            // subscribes. There is no detach, so the flag never returns to 0.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
