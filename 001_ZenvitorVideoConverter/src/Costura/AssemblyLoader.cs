/*
 * Resolves assemblies the runtime cannot find, either by returning an already loaded assembly with
 * the same name and culture or by loading one from a resource embedded in this assembly. Attach
 * hooks ResolveAssembly to the AppDomain's AssemblyResolve event. The static constructor fills
 * assemblyNames with lowercase short names mapped to resource names, and resources ending in
 * .compressed are deflate-decompressed into memory first. Names that cannot be resolved are
 * remembered in nullCache, so later requests for them fail fast.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Costura
{
	static class AssemblyLoader
	{
		static readonly object nullCacheLock = new object();
		/// <summary>
		/// Keys are full requested names for which no embedded resource was found; the cache is
		/// guarded by nullCacheLock because resolve events can arrive from several threads.
		/// </summary>
		static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Maps short names to symbol resources; the static constructor adds no entries, so
        /// assemblies load without symbol data.
        /// </summary>
        static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

	    private static string CultureToString(System.Globalization.CultureInfo culture)
	    {
	        // A null culture maps to the empty string, so it compares equal to the neutral
	        // culture.
	        if (culture == null)
	        {
	            return "";
	        }

	        return culture.Name;
	    }

	    private static Assembly ReadExistingAssembly(AssemblyName name)
	    {
	        var assemblies = AppDomain.CurrentDomain.GetAssemblies();

	        foreach (var assembly in assemblies)
	        {
	            var assemblyName = assembly.GetName();

	            // Only name and culture are compared, ignoring case; version and public key are
	            // not checked, so any loaded version satisfies the request.
	            if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
	                string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
	            {
	                return assembly;
	            }
	        }

	        return null;
	    }

	    private static void CopyTo(Stream source, Stream destination)
	    {
	        var buffer = new byte[81920];
	        int read;

	        while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
	        {
	            destination.Write(buffer, 0, read);
	        }
	    }

	    private static Stream LoadStream(string fullname)
	    {
	        var executingAssembly = Assembly.GetExecutingAssembly();
	        // The resource and deflate streams are disposed on return, so the data is copied into
	        // a MemoryStream rewound to the start, and the caller owns that stream.
	        if (fullname.EndsWith(".compressed"))
	        {
	            using (var gzipStream = executingAssembly.GetManifestResourceStream(fullname))
	            using (var deflateStream = new DeflateStream(gzipStream, CompressionMode.Decompress))
	            {
	                var memStream = new MemoryStream();
	                CopyTo(deflateStream, memStream);
	                memStream.Position = 0;

	                return memStream;
	            }
	        }

	        // Uncompressed resources are returned as they are; an unknown resource name gives
	        // null.
	        return executingAssembly.GetManifestResourceStream(fullname);
	    }

	    static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
		{
			string resourceName;

            // A short name missing from the map returns null, which callers treat as not embedded.
            if (resourceNames.TryGetValue(name, out resourceName)) return LoadStream(resourceName);

		    return null;
		}

		static byte[] ReadStream(Stream stream)
		{
			var buffer = new byte[stream.Length];
			stream.Read(buffer, 0, buffer.Length);
			return buffer;
		}

		static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
		{
			// The lookup key is the lowercase name, prefixed by the culture for satellite
			// assemblies; Zenvitor.Infrastructure gives zenvitor.infrastructure, while culture de
			// with Foo.resources gives de.foo.resources.
			var assemblyShortName = requestedAssemblyName.Name.ToLowerInvariant();

			if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name)) assemblyShortName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyShortName);

            byte[] assemblyData;
		    using (var stream = LoadStream(assemblyNames, assemblyShortName))
		    {
		        // Returning null here lets ResolveAssembly record the miss.
		        if (stream == null) return null;
		        assemblyData = ReadStream(stream);
		    }

		    using (var stream = LoadStream(symbolNames, assemblyShortName))
		    {
		        // Symbols are optional; without them the assembly is loaded from its bytes alone.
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
			// The cache check and the cache update are each locked, but the lookup between them is
			// not, so two threads may resolve the same name at once.
			lock (nullCacheLock)
			{
				if (nullCache.ContainsKey(e.Name)) return null;
			}

			var requestedAssemblyName = new AssemblyName(e.Name);

			var assembly = ReadExistingAssembly(requestedAssemblyName);
			if (assembly != null) return assembly;

			assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
			if (assembly == null)
			{
				lock (nullCacheLock)
				{
					nullCache[e.Name] = true;
				}

                // A normal load is tried as a last resort only when the flags are exactly
                // Retargetable, and the name is already cached as a miss by then.
                if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
			}

            return assembly;
		}

		public static void Attach()
		{
			// This must run before any embedded assembly is first needed, because resolution
			// happens only through this handler.
			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
		}
		static AssemblyLoader()
		{
			// Each short name maps to a compressed resource; for example, a request for log4net
			// reads costura.log4net.dll.compressed.
			assemblyNames.Add("aforge", "costura.aforge.dll.compressed");
			assemblyNames.Add("aforge.imaging", "costura.aforge.imaging.dll.compressed");
			assemblyNames.Add("aforge.video.directshow", "costura.aforge.video.directshow.dll.compressed");
			assemblyNames.Add("aforge.video", "costura.aforge.video.dll.compressed");
			assemblyNames.Add("zenvitor.commutilities", "costura.zenvitor.commutilities.dll.compressed");
			assemblyNames.Add("zenvitor.infrastructure", "costura.zenvitor.infrastructure.dll.compressed");
			assemblyNames.Add("zenvitor.media.common", "costura.zenvitor.media.common.dll.compressed");
			assemblyNames.Add("zenvitor.media.ffmpeg", "costura.zenvitor.media.ffmpeg.dll.compressed");
			assemblyNames.Add("zenvitor.net.upload", "costura.zenvitor.net.upload.dll.compressed");
			assemblyNames.Add("zenvitor.net.video", "costura.zenvitor.net.video.dll.compressed");
			assemblyNames.Add("zenvitor.net.video.extend", "costura.zenvitor.net.video.extend.dll.compressed");
			assemblyNames.Add("zenvitor.net.video.spider", "costura.zenvitor.net.video.spider.dll.compressed");
			assemblyNames.Add("zenvitor.screenrecorder", "costura.zenvitor.screenrecorder.dll.compressed");
			assemblyNames.Add("zenvitor.utils.mousehook", "costura.zenvitor.utils.mousehook.dll.compressed");
			assemblyNames.Add("zenvitor.utils.record", "costura.zenvitor.utils.record.dll.compressed");
			assemblyNames.Add("zenvitor.video.ffmpeg", "costura.zenvitor.video.ffmpeg.dll.compressed");
			assemblyNames.Add("zenvitorwinapi", "costura.zenvitorwinapi.dll.compressed");
			assemblyNames.Add("audiosoundrecorder", "costura.audiosoundrecorder.dll.compressed");
			assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
			assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
			assemblyNames.Add("parallelextensionsextras", "costura.parallelextensionsextras.dll.compressed");
			assemblyNames.Add("pdfsharp", "costura.pdfsharp.dll.compressed");
			assemblyNames.Add("screencaptureimage", "costura.screencaptureimage.dll.compressed");
		}
}
}
