/*
 * Tests PDF generation from a stamped payroll CFDI. The constructor gives each test instance its
 * own temporary folder, an XML file and a report file. The XML comes from Ayuda.Sellado() with a
 * TimbreFiscalDigital element inserted into its Complemento. Texto turns the written PDF back into
 * labeled text lines, so the tests can assert on values such as "UUID: ..." without a PDF library.
 * One test checks a full generation with a logo given by path and then by bytes. The other checks
 * that a missing report or XML leaves code 505 and no file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace CYVEVIK.Tests
{
    public class PdfTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid gives every test a separate
        /// folder and the fixed file names inside it never collide.
        /// </summary>
        private readonly string _carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _xml;
        private readonly string _reporte;

        public PdfTests()
        {
            Directory.CreateDirectory(_carpeta);
            _xml = Path.Combine(_carpeta, "timbrado.xml");
            // The stamp is inserted just before the closing Complemento tag. If that tag were
            // absent, Replace would change nothing, and the UUID and CadenaTimbre assertions would
            // fail.
            File.WriteAllText(_xml, Ayuda.Sellado().XML.Replace("</cfdi:Complemento>",
                "<tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" Version=\"1.1\" UUID=\"AD662D33-6934-459C-A128-BDF0393F0F44\" FechaTimbrado=\"2017-01-15T12:00:01\" RfcProvCertif=\"SAT970701NN3\" SelloCFD=\"c2VsbG9DRkQ=\" NoCertificadoSAT=\"00001000000403258748\" SelloSAT=\"c2VsbG9TQVQ=\" /></cfdi:Complemento>"));
            _reporte = Path.Combine(_carpeta, "nomina.rpt");
            // Only the file's existence and its name matter; the PDF shows it as "Reporte:
            // nomina.rpt".
            File.WriteAllText(_reporte, "reporte");
        }

        /// <summary>
        /// El texto de las páginas, con los valores largos unidos.
        /// </summary>
        private static string Texto(string pdf)
        {
            // ISO-8859-1 maps every byte to one char, so reading binary PDF content never throws.
            // Single-byte accented text such as "Pagaré" also comes back intact.
            string contenido = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-1.4", contenido);
            // Multiline lets ^ and $ bind to each "(text) Tj T*" line, and the inner Replace drops
            // PDF backslash escapes, so "\(" becomes "(". Removing "\n  " joins a continuation
            // line that starts with two spaces onto the line before it, which rebuilds long values
            // such as CadenaTimbre.
            return string.Join("\n", Regex.Matches(contenido, @"^\((.*)\) Tj T\*$", RegexOptions.Multiline).Cast<Match>()
                .Select(m => Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1"))).Replace("\n  ", "");
        }

        [Fact]
        public void GenerarPdf_escribe_el_PDF_del_CFDI_timbrado_con_ambas_firmas()
        {
            string logo = Path.Combine(_carpeta, "logo.png");
            // 123 zero bytes: the PDF reports only the logo's length, so the content need not be a
            // real image.
            File.WriteAllBytes(logo, new byte[123]);
            string pdf = Path.Combine(_carpeta, "nomina.pdf");
            GeneraCFDI cfdi = new GeneraCFDI();
            // The Pagare and SitioWeb lines asserted below come from these arguments.
            cfdi.AgregarInfoAdicional("P-1", "OC-2", "5551234", "www.empresa.mx", "Pagaré 3");
            cfdi.GenerarPdf(_xml, logo, true, "Observación de prueba", "5555555555", "rh@empresa.mx", pdf, _reporte);

            Assert.Equal("", cfdi.MensajeError);
            string texto = Texto(pdf);
            Assert.Contains("Reporte: nomina.rpt", texto);
            Assert.Contains("Rfc: AAA010101AAA", texto);
            Assert.Contains("UUID: AD662D33-6934-459C-A128-BDF0393F0F44", texto);
            // The expected words come from NumeroALetras itself, for the comprobante total of 1000
            // in MXN, so this checks that the PDF uses that method rather than checking the
            // wording.
            Assert.Contains("ImporteLetra: " + new GeneraCFDI().NumeroALetras(1000, "MXN"), texto);
            // The stamp chain takes Version, UUID, FechaTimbrado, SelloCFD and NoCertificadoSAT.
            // RfcProvCertif and SelloSAT are on the element but do not appear in it.
            Assert.Contains("CadenaTimbre: ||1.1|AD662D33-6934-459C-A128-BDF0393F0F44|2017-01-15T12:00:01|c2VsbG9DRkQ=|00001000000403258748||", texto);
            Assert.Contains("Observacion: Observación de prueba", texto);
            Assert.Contains("Logotipo: 123 bytes", texto);
            // The QR size varies, so only a count of at least 10 bytes is required.
            Assert.Matches("CodigoQr: [1-9][0-9]+ bytes", texto);
            Assert.Contains("Pagare: Pagaré 3", texto);
            Assert.Contains("SitioWeb: www.empresa.mx", texto);

            string otro = Path.Combine(_carpeta, "otro.pdf");
            // The byte-array overload on a fresh instance, without AgregarInfoAdicional: the
            // 7-byte array must be reported as 7 bytes.
            new GeneraCFDI().GenerarPdf(_xml, new byte[7], false, "", "", "", otro, _reporte);
            Assert.Contains("Logotipo: 7 bytes", Texto(otro));
        }

        [Fact]
        public void Sin_reporte_o_sin_XML_deja_el_505_y_ningun_archivo()
        {
            string pdf = Path.Combine(_carpeta, "nomina.pdf");
            GeneraCFDI reporte = new GeneraCFDI();
            // Each instance is missing exactly one input: the report here, the XML below. Both
            // write to the same pdf path, so the File.Exists check covers both calls.
            reporte.GenerarPdf(_xml, new byte[0], true, "", "", "", pdf, Path.Combine(_carpeta, "no.rpt"));
            GeneraCFDI xml = new GeneraCFDI();
            xml.GenerarPdf(Path.Combine(_carpeta, "no.xml"), "", true, "", "", "", pdf, _reporte);

            Assert.Equal(505, reporte.CodigoError);
            Assert.Equal(505, xml.CodigoError);
            Assert.False(File.Exists(pdf));
        }
    }
}
