/*
 * Reads embedded text resources of this assembly by name under the CYVEVIK.Recursos. prefix;
 * cadenaoriginal_3_3 rereads its XSLT on every access, and an unknown name gives a null stream
 * that StreamReader rejects.
 */
namespace CYVEVIK.Properties
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Recursos de texto que lleva la librería.
    /// </summary>
    internal static class Resources
    {
        internal static string cadenaoriginal_3_3
        {
            get { return Leer("cadenaoriginal_3_3.xslt"); }
        }

        internal static string Leer(string nombre)
        {
            using (StreamReader lector = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("CYVEVIK.Recursos." + nombre)))
                return lector.ReadToEnd();
        }
    }
}
