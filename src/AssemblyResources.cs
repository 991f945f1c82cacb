using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Text;

namespace EVNEBEX.Utility
{
	/// ---------------------------------------------------------------------------------
	/// <summary>
	///     Provides methods for reading embedded resources any assembly. </summary>
	/// 
	/// <remarks>
	///		This class is generally used to simplify loading of embedded media in a 
	///		cross platform manner. It provides a familiar set of methods for loading
	///		assemblies. Media can also be loaded from arbitrary assemblies provided its name
	///		is known.</remarks>
	/// ---------------------------------------------------------------------------------

    public class AssemblyResources
    {
		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns and embedded resource from the Utility assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string ReadUtilityResource(string strPath)
        {
            // GetExecutingAssembly is this library's own assembly, so this reads from the Utility
            // package no matter who calls it.
            return AssemblyResources.ReadResource(strPath, Assembly.GetExecutingAssembly() );
        }
		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns and embedded resource from the current assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string ReadResource(string strPath)
        {
            // GetCallingAssembly names the method one frame up, so this works only when called
            // directly from the caller's own code; wrapping it in another helper would return the
            // helper's assembly instead.
            return AssemblyResources.ReadResource(strPath, Assembly.GetCallingAssembly());
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns and embedded resource from a specified assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		///     
		/// <param name="asm">
		///     Assembly with the resource.</param>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string ReadResource(string strPath, Assembly asm)
        {
            // GetManifestResourceStream returns null when the name is not found, and the
            // StreamReader constructor then throws, so a missing resource surfaces as an exception
            // rather than an empty string. Names are case-sensitive and carry the
            // default-namespace prefix, e.g. "EVNEBEX.Utility.Media.logo.txt". Disposing the reader
            // closes the stream.
            using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream(strPath)))
                // The reader detects encoding from a byte order mark and otherwise decodes as UTF-8.
                return sr.ReadToEnd();
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns and embedded resource from the Utility assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		/// 
		/// <returns>
		///     Bytes array.</returns>
		/// ---------------------------------------------------------------------------------

        public static byte[] ReadUtilityBinaryResource(string strPath)
        {
            // Same as the string form, but reads from this library's own assembly.
            return AssemblyResources.ReadBinaryResource(strPath, Assembly.GetExecutingAssembly() );
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns and embedded resource from the current assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		/// 
		/// <returns>
		///     Byte array.</returns>
		/// ---------------------------------------------------------------------------------

        public static byte[] ReadBinaryResource(string strPath)
        {
            // The calling assembly is resolved here, inside this method, so the caller must call
            // this directly rather than through another wrapper.
            return AssemblyResources.ReadBinaryResource(strPath, Assembly.GetCallingAssembly() );
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns and embedded resource from a specified assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		///     
		/// <param name="asm">
		///     Assembly with the resource.</param>
		/// 
		/// <returns>
		///     Byte array.</returns>
		/// ---------------------------------------------------------------------------------

        public static byte[] ReadBinaryResource(string strPath, Assembly asm)
        {
            // Null when the name is not in the manifest, which makes the following lines throw.
            Stream strm = asm.GetManifestResourceStream(strPath);
            // Disposing the reader closes the stream.
            using (BinaryReader br = new BinaryReader(strm))
                // The whole resource is read in one call sized by the stream length. The cast limits a
                // single resource to int.MaxValue bytes; a 3,000-byte resource yields a 3,000-byte
                // array.
                return br.ReadBytes( (int) strm.Length);
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns an embedded resource stream from the Utility assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		/// 
		/// <returns>
		///     Stream.</returns>
		/// ---------------------------------------------------------------------------------

        public static Stream GetUtilityResourceStream(string strPath)
        {
            // The caller owns the returned stream and must dispose it.
            return AssemblyResources.GetResourceStream(strPath, Assembly.GetExecutingAssembly());
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns an embedded resource from the calling assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		/// 
		/// <returns>
		///     Stream.</returns>
		/// ---------------------------------------------------------------------------------

        public static Stream GetResourceStream(string strPath)
        {
            // Resolved here so the assembly is the one that called this overload. The result may
            // be null if no such resource exists.
            return AssemblyResources.GetResourceStream(strPath, Assembly.GetCallingAssembly() );
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns an embedded resource from a specified assembly. </summary>
		/// <param name="strPath">
		///     String with the resource's path and name.</param>
		/// 
		/// <param name="asm">
		///     Assembly.</param>
		///     
		/// <returns>
		///     Stream.</returns>
		/// ---------------------------------------------------------------------------------

        public static Stream GetResourceStream(string strPath, Assembly asm)
        {
            // Returns null rather than throwing for an unknown name, so callers must check before
            // use.
            return asm.GetManifestResourceStream(strPath);
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns a value indicating whether a path exists in the calling assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String.</param>
		/// 
		/// <returns>
		///     Boolean.</returns>
		/// ---------------------------------------------------------------------------------

        public static bool ResourceExists(string strPath)
        {
            // Must be called directly from the assembly being queried, since the calling frame
            // decides which manifest is searched.
            return AssemblyResources.ResourceExists(strPath, Assembly.GetCallingAssembly() );
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns a value indicating whether a path exists in the named assembly. </summary>
		///
		/// <param name="strAssemblyName">
		///     String with the name of requested assembly.</param>
		/// 
		/// <param name="strPath">
		///     String.</param>
		///     
		/// <returns>
		///     Boolean.</returns>
		/// ---------------------------------------------------------------------------------

        public static bool ResourceExists(string strAssemblyName, string strPath)
        {
            // Only the simple name is set, so the load is a partial bind with no version, culture
            // or key. It throws if no such assembly can be found, rather than returning false.
            AssemblyName assemblyName = new AssemblyName();
            assemblyName.Name = strAssemblyName;
            Assembly asm = Assembly.Load(assemblyName);

			// Named requested resource
            return AssemblyResources.ResourceExists(strPath, asm);
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns a value indicating whether a path exists in a supplied assembly. </summary>
		/// 
		/// <param name="strPath">
		///     String.</param>
		///     
		/// <param name="asm">
		///     Assembly.</param>
		///     
		/// <returns>
		///     Boolean.</returns>
		/// ---------------------------------------------------------------------------------

        public static bool ResourceExists(string strPath, Assembly asm)
        {
            // A found resource's stream is opened only to test for null, and closed again.
            using (Stream strm = asm.GetManifestResourceStream(strPath))
                return(strm != null );
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns a string description of the supplied assembly. </summary>
		/// 
		/// <param name="asm">
		///     Assembly with requested descriptor.</param>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string GetAssemblyVersion(Assembly asm)
        {
            AssemblyName assemblyName = asm.GetName();
            return assemblyName.FullName + " Version: " + assemblyName.Version;
        }
        
        /// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns a string version identifier of the calling assembly. </summary>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string GetAssemblyVersion()
        {
            // The calling assembly is resolved here, one frame up from the caller.
            return GetAssemblyVersion( Assembly.GetCallingAssembly() );
        }

        /// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns a string version identifier of the Utility assembly. </summary>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string GetUtilitiesAssemblyVersion()
        {
            return GetAssemblyVersion( Assembly.GetExecutingAssembly());
        }

        /// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns the location of the supplied assembly. </summary>
		/// 
		/// <param name="asm">
		///     Assembly.</param>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string GetAssemblyLocation(Assembly asm)
        {
            AssemblyName assemblyName = asm.GetName();
            Uri codeBase = new Uri(assemblyName.CodeBase);
            // Other schemes fall back to cutting the raw CodeBase string at its last separator.
            if( codeBase.IsFile)
                return Path.GetDirectoryName(codeBase.LocalPath);
            else
                return Path.GetDirectoryName(assemblyName.CodeBase);
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns the location of the calling assembly. </summary>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string GetAssemblyLocation()
        {
            // Resolved here so the directory is that of the direct caller's assembly.
            return GetAssemblyLocation( Assembly.GetCallingAssembly() );
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Returns the location of the Utility assembly. </summary>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string GetUtilitiesAssemblyLocation()
        {
            return GetAssemblyLocation(Assembly.GetExecutingAssembly());
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Return a string with the content of the calling assembly's embedded resources. </summary>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string GetManifestContents()
        {
            // Lists the direct caller's assembly, since the calling frame picks the manifest.
            return GetManifestContents(Assembly.GetCallingAssembly());
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Return a string with the content of supplied assembly's embedded resources. </summary>
		/// 
		/// <param name="asm">
		///     Assembly.</param>
		/// 
		/// <returns>
		///     String.</returns>
		/// ---------------------------------------------------------------------------------

        public static string GetManifestContents(Assembly asm)
        {
            var sb = new StringBuilder();
            // Lines end in "\n" only, not Environment.NewLine. The output is two header lines
            // followed by one resource name per line, and has just the two header lines if the
            // assembly has no resources.
            sb.Append(string.Format("Assembly : {0}\n", asm.GetName().FullName));
            sb.Append(string.Format("Version  : {0}\n", asm.GetName().Version));

            var resources = asm.GetManifestResourceNames();
            foreach (var msg in resources)
                sb.Append(string.Format("{0}\n", msg));

            return sb.ToString();
        }

		/// ---------------------------------------------------------------------------------
		/// <summary>
		///     Read all source stream contents and write into a destination stream. </summary>
		/// 
		/// <param name="strSource">
		///     Source stream.</param>
		///     
		///  <param name="strDest">
		///     Destination stream.</param>
		///     
		///  <param name="iBufferSize">
		///     Number of bytes to process. Stream is processed iteratively.</param>
		/// ---------------------------------------------------------------------------------

        public static void CopyStream(Stream strSource, Stream strDest, int iBufferSize)
        {
            // iBufferSize must be positive: zero makes every Read return 0 so nothing is copied,
            // and a negative size throws. Neither stream is positioned, flushed or closed here, so
            // copying starts at the source's current position.
            byte[] buffer = new byte[iBufferSize];
            int bytesRead = 0;

            // The loop ends only when Read returns 0 at end of stream. A short read is not end of
            // stream, so only the bytesRead actually returned are written.
            while ((bytesRead = strSource.Read(buffer, 0, buffer.Length)) > 0)
            {
                strDest.Write(buffer, 0, bytesRead);
            }
        }
    }
}
