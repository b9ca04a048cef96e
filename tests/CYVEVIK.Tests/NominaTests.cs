/*
 * Exercises the nomina 1.2 builder with no layout and no seal. GenerarXML returns the Nomina
 * elements as a text fragment. Each agregar call checks its values against Esquema and leaves
 * messages in Esquema.Errores.Mensajes instead of throwing. The tests read those messages and the
 * fragment text directly, and the last theory calls XSDAdmin.validarValorAtributo with path
 * strings to pin down each kind of check.
 */
using System.Linq;
using System.Xml;
using Xunit;

namespace CYVEVIK.Tests
{
    public class NominaTests
    {
        /// <summary>
        /// GenerarXML can return several Nomina siblings, and XmlDocument.LoadXml needs a single
        /// root element, so the fragment is wrapped in one.
        /// </summary>
        private static XmlDocument Leer(string nodos)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Nominas>" + nodos + "</Nominas>");
            return doc;
        }

        [Fact]
        public void GenerarXML_escribe_la_nomina_con_los_valores_dados_en_el_orden_del_esquema()
        {
            GeneraCFDI cfdi = new GeneraCFDI();
            cfdi.agregarNomina12("1.2", "O", "2017-01-15", "2017-01-01", "2017-01-15", "15", "1500.00", "", "");
            cfdi.agregarNominaEmisor12("", "B5510768108", "AAA010101AAA");
            cfdi.agregarNominaEmisorEntidadSNCF12("IM", "100.00");
            // Antigüedad is passed empty, and Departamento and Puesto are blank as well; the
            // expected text further down leaves both blank fields out.
            cfdi.agregarNominaReceptor12("PEPJ800101HDFRRN09", "12345678901", "2016-01-01", "", "01", "Sí", "01", "02", "120", "", "", "1", "04", "002", "1234567890", "", "200.00", "JAL");
            cfdi.agregarNominaReceptorSubContratacion12("BBB010101BB1", "60");
            cfdi.agregarNominaReceptorSubContratacion12("CCC010101CC2", "40");
            cfdi.agregarNominaPercepciones12("1500.00", "", "", "1400.00", "100.00");
            cfdi.agregarNominaPercepcionesPercepcion12("001", "001", "Sueldo", "1000.00", "0.00");
            cfdi.agregarNominaPercepcionesPercepcion12("045", "045", "Acciones", "400.00", "100.00");
            // Each child call attaches to the latest parent of its kind: AccionesOTitulos joins
            // the 045 Percepcion just added, and the second agregarNomina12 below starts a new
            // Nomina.
            cfdi.agregarNominaPercepcionesPercepcionAccionesOTitulos12("10.5", "9.25");

            cfdi.agregarNomina12("1.2", "E", "2017-02-15", "2017-02-01", "2017-02-15", "15", "", "", "100.00");
            cfdi.agregarNominaReceptor12("PEPJ800101HDFRRN09", "", "", "P2W", "09", "", "", "09", "120", "", "", "", "99", "", "", "", "", "JAL");
            string texto = cfdi.GenerarXML();
            XmlDocument dos = Leer(texto);

            // Expects no schema messages, so every non-empty value above passes its pattern or
            // catalog, and the empty optional ones are not checked.
            Assert.Empty(cfdi.Esquema.Errores.Mensajes);
            XmlElement nomina = dos.DocumentElement["nomina12:Nomina"];
            Assert.Equal("http://www.sat.gob.mx/nomina12", nomina.NamespaceURI);
            Assert.Equal("http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd", nomina.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));
            // Only three children are expected: EntidadSNCF and SubContratacion nest inside Emisor
            // and Receptor, not beside them.
            Assert.Equal(new[] { "Emisor", "Receptor", "Percepciones" }, nomina.ChildNodes.Cast<XmlNode>().Select(n => n.LocalName));
            // Matching one literal string checks attribute order and also that the two empty
            // arguments after TotalPercepciones produce no attribute.
            Assert.Contains("Version=\"1.2\" TipoNomina=\"O\" FechaPago=\"2017-01-15\" FechaInicialPago=\"2017-01-01\" FechaFinalPago=\"2017-01-15\" NumDiasPagados=\"15\" TotalPercepciones=\"1500.00\"", texto);
            Assert.Contains("<nomina12:Emisor RegistroPatronal=\"B5510768108\" RfcPatronOrigen=\"AAA010101AAA\"><nomina12:EntidadSNCF OrigenRecurso=\"IM\" MontoRecursoPropio=\"100.00\" /></nomina12:Emisor>", texto);
            // The expected P54W for the empty Antigüedad matches the 380 days from 2016-01-01 to
            // 2017-01-15, which is 54 whole weeks.
            Assert.Contains("<nomina12:Receptor Curp=\"PEPJ800101HDFRRN09\" NumSeguridadSocial=\"12345678901\" FechaInicioRelLaboral=\"2016-01-01\" Antigüedad=\"P54W\" TipoContrato=\"01\" Sindicalizado=\"Sí\" TipoJornada=\"01\" TipoRegimen=\"02\" NumEmpleado=\"120\" RiesgoPuesto=\"1\" PeriodicidadPago=\"04\" Banco=\"002\" CuentaBancaria=\"1234567890\" SalarioDiarioIntegrado=\"200.00\" ClaveEntFed=\"JAL\"><nomina12:SubContratacion RfcLabora=\"BBB010101BB1\" PorcentajeTiempo=\"60\" /><nomina12:SubContratacion RfcLabora=\"CCC010101CC2\" PorcentajeTiempo=\"40\" /></nomina12:Receptor>", texto);
            Assert.Contains("<nomina12:Percepciones TotalSueldos=\"1500.00\" TotalGravado=\"1400.00\" TotalExento=\"100.00\"><nomina12:Percepcion TipoPercepcion=\"001\" Clave=\"001\" Concepto=\"Sueldo\" ImporteGravado=\"1000.00\" ImporteExento=\"0.00\" /><nomina12:Percepcion TipoPercepcion=\"045\" Clave=\"045\" Concepto=\"Acciones\" ImporteGravado=\"400.00\" ImporteExento=\"100.00\"><nomina12:AccionesOTitulos ValorMercado=\"10.5\" PrecioAlOtorgarse=\"9.25\" /></nomina12:Percepcion></nomina12:Percepciones>", texto);

            Assert.Equal(2, dos.DocumentElement.ChildNodes.Count);
            // The second Nomina gives Antigüedad as P2W, and it is expected back unchanged rather
            // than computed.
            Assert.Equal("P2W", ((XmlElement)dos.DocumentElement.ChildNodes[1].FirstChild).GetAttribute("Antigüedad"));
        }

        [Fact]
        public void Un_valor_que_el_esquema_rechaza_deja_su_mensaje_y_no_llega_a_la_nomina()
        {
            GeneraCFDI curp = new GeneraCFDI();
            curp.agregarNomina12("1.2", "O", "2017-01-15", "2017-01-01", "2017-01-15", "15", "1000.00", "", "");
            // This CURP differs from the accepted one above in a single character. Exactly one
            // message naming it is expected, so the other values, empty optional ones included,
            // raise nothing.
            curp.agregarNominaReceptor12("PEPJ800101XDFRRN09", "", "", "", "01", "", "", "02", "120", "", "", "", "04", "", "", "", "", "JAL");
            Assert.Contains("PEPJ800101XDFRRN09", Assert.Single(curp.Esquema.Errores.Mensajes));
            // A rejected value is not written, so no Curp attribute appears at all.
            Assert.DoesNotContain("Curp", curp.GenerarXML());

            GeneraCFDI contrato = new GeneraCFDI();
            contrato.agregarNomina12("1.2", "O", "2017-01-15", "2017-01-01", "2017-01-15", "15", "1000.00", "", "");
            contrato.agregarNominaReceptor12("PEPJ800101HDFRRN09", "", "", "", "11", "", "", "02", "120", "", "", "", "04", "", "", "", "", "JAL");
            // The quotes around 11 match the way XSDAdmin writes the value into its message.
            Assert.Contains("'11'", Assert.Single(contrato.Esquema.Errores.Mensajes));

            GeneraCFDI percepcion = new GeneraCFDI();
            percepcion.agregarNomina12("1.2", "O", "2017-01-15", "2017-01-01", "2017-01-15", "15", "1000.00", "", "");
            percepcion.agregarNominaPercepcionesPercepcion12("001", "001", "Sueldo", "1000.00", "0.00");
            // A Percepcion added with no Percepciones parent gives one message naming the missing
            // parent.
            Assert.Contains("Percepciones", Assert.Single(percepcion.Esquema.Errores.Mensajes));
        }

        /// <summary>
        /// Cases, one per check: "ABC" breaks the NumSeguridadSocial pattern, and "12" is outside
        /// the TipoJornada catalog. An empty required NumEmpleado fails, while an empty optional
        /// Departamento passes. Version has a fixed value, so 1.3 fails and 1.2 passes.
        /// </summary>
        [Theory]
        [InlineData("ABC", "nomina12:Nomina/nomina12:Receptor[@NumSeguridadSocial]", true)]
        [InlineData("12", "nomina12:Nomina/nomina12:Receptor[@TipoJornada]", true)]
        [InlineData("", "nomina12:Nomina/nomina12:Receptor[@NumEmpleado]", true)]
        [InlineData("", "nomina12:Nomina/nomina12:Receptor[@Departamento]", false)]
        [InlineData("1.3", "nomina12:Nomina[@Version]", true)]
        [InlineData("1.2", "nomina12:Nomina[@Version]", false)]
        public void validarValorAtributo_revisa_patron_catalogo_uso_y_valor_fijo(string valor, string ruta, bool falla)
        {
            // For the valid cases to give zero messages, a fresh GeneraCFDI's Esquema must already
            // hold the compiled nomina schema; otherwise BuscarAtributo returns null and a
            // not-found message is added.
            XSDTraductor.clsObjetos.XSDAdmin esquema = new GeneraCFDI().Esquema;
            esquema.validarValorAtributo(valor, ruta);
            Assert.Equal(falla ? 1 : 0, esquema.Errores.Mensajes.Count);
        }
    }
}
