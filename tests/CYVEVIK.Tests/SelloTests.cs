/*
 * Tests sealing, the original chain, resealing, file round trips and the stamp chain. Sealed
 * documents are built through Ayuda, sealed by GeneraXML with a key file and password, and then
 * checked with the matching certificate. ConImpuestos is a hand-written 3.3 comprobante with
 * attributes out of the expected order, padded whitespace, a foreign complement, a stamp and an
 * addenda. This lets the ordering, whitespace handling and omissions of GenerarCadenaOriginal be
 * checked by value.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace CYVEVIK.Tests
{
    public class SelloTests
    {
        /// <summary>
        /// Total appears before Version here, yet the expected chain starts with Version. The
        /// otro:Dato attributes are written B then A.
        /// </summary>
        private const string ConImpuestos =
            "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" xmlns:otro=\"urn:otro\" " +
            "Total=\"116.00\" Version=\"3.3\" SubTotal=\"100.00\" Fecha=\"2017-01-15T12:00:00\" NoCertificado=\"30001000000500003416\" Moneda=\"MXN\" TipoDeComprobante=\"I\" LugarExpedicion=\"06600\" Sello=\"S\" Certificado=\"C\">" +
            "<cfdi:Emisor RegimenFiscal=\"601\" Rfc=\"AAA010101AAA\"/><cfdi:Receptor UsoCFDI=\"G03\" Rfc=\"XAXX010101000\"/>" +
            "<cfdi:Conceptos><cfdi:Concepto ClaveProdServ=\"01010101\" Cantidad=\"1\" ClaveUnidad=\"H87\" Descripcion=\"  Un   producto \" ValorUnitario=\"100.00\" Importe=\"100.00\">" +
            "<cfdi:Impuestos><cfdi:Traslados><cfdi:Traslado Importe=\"16.00\" TasaOCuota=\"0.160000\" TipoFactor=\"Tasa\" Impuesto=\"002\" Base=\"100.00\"/></cfdi:Traslados></cfdi:Impuestos></cfdi:Concepto></cfdi:Conceptos>" +
            "<cfdi:Impuestos TotalImpuestosTrasladados=\"16.00\"><cfdi:Traslados><cfdi:Traslado Importe=\"16.00\" TasaOCuota=\"0.160000\" TipoFactor=\"Tasa\" Impuesto=\"002\"/></cfdi:Traslados></cfdi:Impuestos>" +
            "<cfdi:Complemento><otro:Dato B=\"2\" A=\"1\"/><tfd:TimbreFiscalDigital UUID=\"U\"/></cfdi:Complemento><cfdi:Addenda><Dato Valor=\"no\"/></cfdi:Addenda></cfdi:Comprobante>";

        [Fact]
        public void GeneraXML_sella_la_nomina_y_el_sello_se_verifica_con_el_Complemento_antes_de_la_Addenda()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar();
            Ayuda.AgregarNomina(cfdi);
            cfdi.AgregaInfoNomina("Quincena 1");
            // GeneraXML runs after every Agregar call, since the seal covers the chain built from
            // everything added so far.
            cfdi.GeneraXML(Ayuda.Datos("prueba1.key"), Ayuda.Clave);

            Assert.Equal("", cfdi.MensajeError);
            // Only the leading part of the chain is fixed; the rest is left unchecked.
            Assert.StartsWith("||3.3|N|1|2017-01-15T12:00:00|99|30001000000500003416|1000.00|0.00|MXN|1000.00|N|PUE|06600|AAA010101AAA|EMPRESA PRUEBA|601|PEPJ800101AB1|JUAN PEREZ|P01|84111505|1|ACT|Pago de nómina|1000.00|1000.00|0.00|1.2|O|2017-01-15|2017-01-01|2017-01-15|15|1000.00|B5510768108|PEPJ800101HDFRRN09|", cfdi.CadenaOriginal);
            Assert.True(Ayuda.SelloValido(cfdi.XML, cfdi.CadenaOriginal, "prueba1.cer"));
            // The addenda must follow the closing Complemento tag. " ?" accepts InfoNomina with or
            // without a space before "/>".
            Assert.Matches("</cfdi:Complemento><cfdi:Addenda><DalneBex><InfoNomina Descripcion=\"Quincena 1\" ?/></DalneBex></cfdi:Addenda></cfdi:Comprobante>$", cfdi.XML);
        }

        [Fact]
        public void Con_LeyendasFiscales_ambos_complementos_van_en_un_Complemento_y_ResellarXMLBase64_sella_con_otro_par()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar();
            // Leyendas are added before the payroll here, and the assertions below expect them
            // first in the single Complemento.
            cfdi.agregarLeyendasFiscales("1.0");
            cfdi.agregarLeyenda("", "", "Leyenda");
            Ayuda.AgregarNomina(cfdi);
            cfdi.GeneraXML(Ayuda.Datos("prueba1.key"), Ayuda.Clave);

            Assert.True(Ayuda.SelloValido(cfdi.XML, cfdi.CadenaOriginal, "prueba1.cer"));
            Assert.Contains("<cfdi:Complemento><leyendasFisc:LeyendasFiscales", cfdi.XML);
            Assert.Contains("</leyendasFisc:LeyendasFiscales><nomina12:Nomina", cfdi.XML);

            GeneraCFDI otro = new GeneraCFDI();
            // Resealing takes the certificate and key as base64 instead of file paths. It must
            // switch NoCertificado, the chain and the seal to the second pair, which only
            // prueba2.cer then verifies.
            otro.ResellarXMLBase64(cfdi.XML, Base64("prueba2.cer"), Base64("prueba2.key"), Ayuda.Clave);

            Assert.Equal("", otro.MensajeError);
            Assert.Equal("30001000000500003417", Ayuda.Leer(otro.XML, "NoCertificado"));
            Assert.Contains("|30001000000500003417|", otro.CadenaOriginal);
            Assert.True(Ayuda.SelloValido(otro.XML, otro.CadenaOriginal, "prueba2.cer"));
        }

        [Fact]
        public void Una_llave_con_otra_contrasena_o_ilegible_deja_el_502_y_el_XML_vacio()
        {
            GeneraCFDI clave = Ayuda.Iniciar();
            Ayuda.AgregarNomina(clave);
            // A wrong password sets 502 and leaves XML empty rather than holding an unsealed
            // document.
            clave.GeneraXML(Ayuda.Datos("prueba1.key"), "otra");

            Assert.Equal(502, clave.CodigoError);
            Assert.Contains("contraseña", clave.MensajeError);
            Assert.Equal("", clave.XML);

            GeneraCFDI llave = Ayuda.Iniciar();
            // The certificate file given as a key is unreadable. It also sets 502, so the two
            // failures differ only by their message.
            llave.GeneraXML(Ayuda.Datos("prueba1.cer"), Ayuda.Clave);

            Assert.Equal(502, llave.CodigoError);
            Assert.StartsWith("No se pudo leer la llave privada", llave.MensajeError);
        }

        [Fact]
        public void GenerarCadenaOriginal_ordena_como_el_Anexo_20_y_omite_timbre_y_addenda()
        {
            GeneraCFDI cfdi = new GeneraCFDI();
            cfdi.GenerarCadenaOriginal(ConImpuestos);

            // Traced: Version comes first, and "  Un   producto " collapses to "Un producto". The
            // concept tax comes before the document-level tax and its 16.00 total. otro:Dato adds
            // "2|1" in written order, while the stamp UUID and the addenda Valor are left out.
            Assert.Equal("||3.3|2017-01-15T12:00:00|30001000000500003416|100.00|MXN|116.00|I|06600|AAA010101AAA|601|XAXX010101000|G03|01010101|1|H87|Un producto|100.00|100.00|100.00|002|Tasa|0.160000|16.00|002|Tasa|0.160000|16.00|16.00|2|1||", cfdi.CadenaOriginal);
        }

        [Fact]
        public void EscribirXML_guarda_el_archivo_y_LeerXML_lo_lee()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(carpeta);
            GeneraCFDI cfdi = new GeneraCFDI();
            // Writes the text to the given folder and file name; LeerXML then loads it back from
            // that path.
            cfdi.EscribirXML(ConImpuestos, carpeta, "factura.xml");

            GeneraCFDI lector = new GeneraCFDI();
            lector.LeerXML(Path.Combine(carpeta, "factura.xml"));

            Assert.Contains("TotalImpuestosTrasladados=\"16.00\"", lector.XML);
        }

        [Fact]
        public void generaCadenaTimbre33_da_la_cadena_del_timbre()
        {
            GeneraCFDI cfdi = new GeneraCFDI();
            cfdi.generaCadenaTimbre33("<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\"><cfdi:Complemento><tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" Version=\"1.1\" UUID=\"U-1\" FechaTimbrado=\"2017-01-15T12:00:01\" SelloCFD=\"abc\" NoCertificadoSAT=\"200\"/></cfdi:Complemento></cfdi:Comprobante>");

            // The chain takes Version, UUID, FechaTimbrado, SelloCFD and NoCertificadoSAT, in that
            // order, between "||" marks.
            Assert.Equal("||1.1|U-1|2017-01-15T12:00:01|abc|200||", cfdi.CadenaTimbre);
        }

        private static string Base64(string archivo)
        {
            // ResellarXMLBase64 needs file contents as base64 text, not paths.
            return Convert.ToBase64String(File.ReadAllBytes(Ayuda.Datos(archivo)));
        }
    }
}
