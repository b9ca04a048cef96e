/*
 * Checks that each complemento built by GeneraCFDI's agregar calls lands at its own place in the
 * sealed XML, and that bad input leaves the expected CodigoError. A test starts from Ayuda.Iniciar
 * and adds nodes in nesting order, a parent such as agregarOtrosCargos before its agregarCargo
 * children. Sellar then signs with pair 1, requires an empty MensajeError and parses the result.
 * Nodos resolves every path under the root through one fixed prefix table, so a new complemento's
 * prefix must be added there before a test can query it.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace CYVEVIK.Tests
{
    public class ComplementosTests
    {
        /// <summary>
        /// Appends a second Concepto so the terceros tests can tell which concept the complement
        /// joins. In XPath, Concepto[2] is one-based, so it means this added concept.
        /// </summary>
        private const string DosConceptos = Ayuda.Layout + "Concepto|ClaveProdServ=84111506|Cantidad=2|ClaveUnidad=H87|Descripcion=Otro|ValorUnitario=10.00|Importe=20.00\r\n";

        /// <summary>
        /// Asserting on MensajeError before LoadXml means a failed seal reports the library's own
        /// message, not an XML parse exception on an empty or partial document.
        /// </summary>
        private static XmlDocument Sellar(GeneraCFDI cfdi)
        {
            cfdi.GeneraXML(Ayuda.Datos("prueba1.key"), Ayuda.Clave);
            Assert.Equal("", cfdi.MensajeError);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(cfdi.XML);
            return doc;
        }

        private static XmlNodeList Nodos(XmlDocument doc, string ruta)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // Each entry is prefix:path; the part after the colon is appended to a common
            // namespace base. XPath matches by namespace URI, so these prefixes only have to agree
            // with the paths written in the tests, not with the prefixes in the document.
            foreach (string prefijo in new[] { "cfdi:cfd/3", "aerolineas:aerolineas", "notariospublicos:notariospublicos", "tpe:TuristaPasajeroExtranjero", "divisas:divisas", "donat:donat", "leyendasFisc:leyendasFiscales", "vehiculousado:vehiculousado", "registrofiscal:registrofiscal", "detallista:detallista", "terceros:terceros", "nomina12:nomina12" })
                ns.AddNamespace(prefijo.Split(':')[0], "http://www.sat.gob.mx/" + prefijo.Split(':')[1]);
            // All paths are relative to the root Comprobante, so a test writes only what lies
            // below it.
            return doc.SelectNodes("/cfdi:Comprobante/" + ruta, ns);
        }

        [Fact]
        public void Aerolineas_lleva_sus_cargos_dentro_de_OtrosCargos()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar();
            cfdi.agregarAerolineas(50);
            cfdi.agregarOtrosCargos(100);
            // The two cargos, 60 and 40, add up to the 100 given to agregarOtrosCargos just before
            // them.
            cfdi.agregarCargo("AA", 60);
            cfdi.agregarCargo("BB", 40);

            XmlDocument doc = Sellar(cfdi);
            // The TUA was given as the number 50 and is expected back with two decimals.
            Assert.Equal("50.00", ((XmlElement)Nodos(doc, "cfdi:Complemento/aerolineas:Aerolineas")[0]).GetAttribute("TUA"));
            Assert.Equal(2, Nodos(doc, "cfdi:Complemento/aerolineas:Aerolineas/aerolineas:OtrosCargos/aerolineas:Cargo").Count);
            // The expected NoCertificado is whatever prueba1.cer holds, so replacing that fixture
            // changes this assert.
            Assert.Equal("30001000000500003416", doc.DocumentElement.GetAttribute("NoCertificado"));
        }

        [Fact]
        public void NotariosPublicos_anida_inmuebles_operacion_notario_enajenante_y_adquiriente()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar();
            cfdi.agregarNotariosPublicos("1.0");
            // Estado is passed as the integer 9 and is expected as "09" on DescInmueble, that is,
            // padded to two digits.
            cfdi.agregarDescInmueble("01", "Reforma", "10", "", "Centro", "", "", "Cuauhtemoc", 9, "MEX", "06600");
            cfdi.agregarDatosOperacion(123, "2017-01-10", 1000, 1000, 160);
            cfdi.agregarDatosNotario("PEPJ800101HDFRRN09", 10, 9, "");
            // Each Datos* parent is opened before its DatosUn* child, matching the nesting the
            // asserts walk.
            cfdi.agregarDatosEnajenante("No");
            cfdi.agregarDatosUnEnajenante("Juan", "Perez", "", "PEPJ800101AB1", "PEPJ800101HDFRRN09");
            cfdi.agregarDatosAdquiriente("No");
            cfdi.agregarDatosUnAdquiriente("Ana", "Lopez", "", "LOAA800101AB1", "");

            XmlDocument doc = Sellar(cfdi);
            string notarios = "cfdi:Complemento/notariospublicos:NotariosPublicos/notariospublicos:";
            Assert.Equal("09", ((XmlElement)Nodos(doc, notarios + "DescInmuebles/notariospublicos:DescInmueble")[0]).GetAttribute("Estado"));
            Assert.Single(Nodos(doc, notarios + "DatosOperacion"));
            Assert.Single(Nodos(doc, notarios + "DatosNotario"));
            Assert.Equal("Juan", ((XmlElement)Nodos(doc, notarios + "DatosEnajenante/notariospublicos:DatosUnEnajenante")[0]).GetAttribute("Nombre"));
            Assert.Equal("Ana", ((XmlElement)Nodos(doc, notarios + "DatosAdquiriente/notariospublicos:DatosUnAdquiriente")[0]).GetAttribute("Nombre"));
        }

        [Fact]
        public void Turista_lleva_sus_datos_de_transito()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar();
            cfdi.agregarTurista("1.0", "2017-01-10T10:00:00", "Arribo");
            cfdi.agregarDatosTransito("Aérea", "Pasaporte", "G123", "Española", "Aerolinea", "");

            // Only the first datosTransito is read; its Via must come back with the accented value
            // unchanged.
            XmlElement transito = (XmlElement)Nodos(Sellar(cfdi), "cfdi:Complemento/tpe:TuristaPasajeroExtranjero/tpe:datosTransito")[0];
            Assert.Equal("Aérea", transito.GetAttribute("Via"));
        }

        [Fact]
        public void Divisas_Donatarias_VehiculoUsado_y_RegistroFiscal_quedan_en_el_Complemento()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar();
            cfdi.agregarDivisas("1.0", "compra");
            cfdi.agregarDonatarias("1.1", "123", "2017-01-10", "Leyenda");
            cfdi.agregarVehiculoUsados("1.0", 100, 90, "123", "Marca", "Tipo", "2010", "", "", "", 80, "12", "2017-01-01", "Aduana");
            cfdi.agregarRegistroFiscal("1.0", "1234567890123456");

            XmlDocument doc = Sellar(cfdi);
            // Compares prefixed Name rather than LocalName, so this checks both the written
            // prefixes and that the four complementos keep the order of the calls.
            Assert.Equal(new[] { "divisas:Divisas", "donat:Donatarias", "vehiculousado:VehiculoUsado", "registrofiscal:CFDIRegistroFiscal" }, Nodos(doc, "cfdi:Complemento/*").Cast<XmlNode>().Select(n => n.Name));
            Assert.Equal("compra", ((XmlElement)Nodos(doc, "cfdi:Complemento/divisas:Divisas")[0]).GetAttribute("tipoOperacion"));
            Assert.Single(Nodos(doc, "cfdi:Complemento/vehiculousado:VehiculoUsado/vehiculousado:InformacionAduanera"));
        }

        [Fact]
        public void LeyendasFiscales_lleva_sus_leyendas()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar();
            cfdi.agregarLeyendasFiscales("1.0");
            cfdi.agregarLeyenda("ISR", "", "Primera");
            cfdi.agregarLeyenda("", "", "Segunda");

            // Both leyendas are expected, including the second one, whose first two arguments are
            // empty.
            Assert.Equal(2, Nodos(Sellar(cfdi), "cfdi:Complemento/leyendasFisc:LeyendasFiscales/leyendasFisc:Leyenda").Count);
        }

        [Fact]
        public void Detallista_lleva_todos_sus_nodos()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar();
            cfdi.agregarDetallista("", "", "AMC8.1", "ORIGINAL");
            cfdi.agregarRequestForPaymentIdentification("INVOICE");
            cfdi.agregarSpecialInstruction("AAB", "Texto");
            cfdi.agregarOrderIdentification("ON", "123", "2017-01-10T12:00:00-06:00");
            cfdi.agregarAdditionalInformation("ON", "456");
            cfdi.agregarDeliveryNote("789", "2017-01-10");
            cfdi.agregarBuyer("1234567890123", "Compras");
            cfdi.agregarSeller("1234567890123", "SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY", "P1");
            cfdi.agregarShipTo("1234567890123", "Tienda", "Calle", "Ciudad", "06600");
            cfdi.agregarInvoiceCreator("1234567890123", "VA", "X1", "Empresa", "Calle", "Ciudad", "06600");
            cfdi.agregarCustoms("1234567890123");
            cfdi.agregarCurrency("MXN", "BILLING_CURRENCY", 1);
            cfdi.agregarPaymentTerms("DATE_OF_INVOICE", "REFERENCE_AFTER", "BASIC_NET", "DAYS", "30", "ALLOWNCE_BY_PAYMENT_ON_TIME", "10");

            XmlDocument doc = Sellar(cfdi);
            // The expected child order is the order of the agregar calls above, with each name in
            // the casing the complement writes.
            Assert.Equal(new[] { "requestForPaymentIdentification", "specialInstruction", "orderIdentification", "AdditionalInformation", "DeliveryNote", "buyer", "seller", "shipTo", "InvoiceCreator", "Customs", "currency", "paymentTerms" },
                Nodos(doc, "cfdi:Complemento/detallista:detallista/*").Cast<XmlNode>().Select(n => n.LocalName));
            Assert.Equal("1234567890123", Nodos(doc, "cfdi:Complemento/detallista:detallista/detallista:buyer/detallista:gln")[0].InnerText);
            // Only the date part is checked, so the time and offset may be written in any form.
            Assert.StartsWith("2017-01-10", Nodos(doc, "cfdi:Complemento/detallista:detallista/detallista:orderIdentification/detallista:ReferenceDate")[0].InnerText);
        }

        [Fact]
        public void PorCuentaTerceros_queda_en_el_ComplementoConcepto_del_ultimo_concepto()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar(DosConceptos);
            cfdi.agregarPorCuentaTerceros("1.1", "AAA010101AAA", "Tercero");
            cfdi.agregarInformacionFiscalTercero("Reforma", "10", "", "", "", "", "Cuauhtemoc", "CDMX", "México", "06600");
            cfdi.agregarRetencionTerceros("ISR", 10);
            cfdi.agregarRetencionTerceros("IVA", 5);
            // The rate 0.16 is given as a double and is expected back as the text "0.16".
            cfdi.agregarTrasladoTerceros("IVA", 0.16, 16);

            XmlDocument doc = Sellar(cfdi);
            string terceros = "cfdi:Conceptos/cfdi:Concepto[2]/cfdi:ComplementoConcepto/terceros:PorCuentadeTerceros/";
            Assert.Single(Nodos(doc, terceros + "terceros:InformacionFiscalTercero"));
            Assert.Equal(2, Nodos(doc, terceros + "terceros:Impuestos/terceros:Retenciones/terceros:Retencion").Count);
            Assert.Equal("0.16", ((XmlElement)Nodos(doc, terceros + "terceros:Impuestos/terceros:Traslados/terceros:Traslado")[0]).GetAttribute("tasa"));
            // The first Concepto must have no child elements at all, because the terceros
            // complement goes only to the last concept added.
            Assert.Empty(Nodos(doc, "cfdi:Conceptos/cfdi:Concepto[1]/*"));
        }

        [Fact]
        public void Los_cierres_dejan_cada_complemento_hermano_en_un_solo_Complemento()
        {
            GeneraCFDI cfdi = Ayuda.Iniciar(DosConceptos);
            cfdi.agregarPorCuentaTerceros("1.1", "AAA010101AAA", "");
            cfdi.agregarTrasladoTerceros("IVA", 0.16, 16);
            cfdi.agregarAerolineas(50);
            cfdi.agregarOtrosCargos(100);
            cfdi.agregarCargo("AA", 100);
            cfdi.agregarLeyendasFiscales("1.0");
            cfdi.agregarLeyenda("", "", "Leyenda");
            cfdi.agregarTurista("1.0", "2017-01-10", "Salida");
            cfdi.agregarNotariosPublicos("1.0");
            cfdi.agregarDetallista("", "", "AMC8.1", "COPY");
            cfdi.agregarDivisas("1.0", "venta");
            Ayuda.AgregarNomina(cfdi);
            cfdi.AgregaInfoNomina("Quincena 1");

            XmlDocument doc = Sellar(cfdi);
            Assert.Single(Nodos(doc, "cfdi:Complemento"));
            // PorCuentadeTerceros is not in this list because it sits under the second Concepto.
            // Nomina is last because AgregarNomina ran after the other complementos.
            Assert.Equal(new[] { "Aerolineas", "LeyendasFiscales", "TuristaPasajeroExtranjero", "NotariosPublicos", "detallista", "Divisas", "Nomina" }, Nodos(doc, "cfdi:Complemento/*").Cast<XmlNode>().Select(n => n.LocalName));
            Assert.Single(Nodos(doc, "cfdi:Conceptos/cfdi:Concepto[2]/cfdi:ComplementoConcepto/terceros:PorCuentadeTerceros/terceros:Impuestos/terceros:Traslados"));
            // The addenda path has no prefix, so DalneBex and InfoNomina are expected outside any
            // namespace.
            Assert.Equal("Quincena 1", ((XmlElement)Nodos(doc, "cfdi:Addenda/DalneBex/InfoNomina")[0]).GetAttribute("Descripcion"));
        }

        [Fact]
        public void Un_valor_malo_o_fuera_de_secuencia_deja_su_codigo()
        {
            GeneraCFDI cero = Ayuda.Iniciar();
            cero.agregarAerolineas(0);
            // A zero TUA is expected to leave code 218 without sealing.
            Assert.Equal(218, cero.CodigoError);

            GeneraCFDI secuencia = Ayuda.Iniciar();
            secuencia.agregarAerolineas(10);
            secuencia.agregarCargo("AA", 10);
            // agregarCargo without a preceding agregarOtrosCargos breaks the nesting order and is
            // expected to leave code 512.
            Assert.Equal(512, secuencia.CodigoError);
            Assert.StartsWith("Error de secuencia", secuencia.MensajeError);
        }

        /// <summary>
        /// The first case names an unknown node; the second has a field with no '=' after a valid
        /// Comprobante line. Both are expected to give code 508.
        /// </summary>
        [Theory]
        [InlineData("Foo|A=1")]
        [InlineData("Comprobante|Version=3.3\r\nEmisor|Rfc")]
        public void Un_layout_con_un_nodo_o_campo_invalido_deja_un_error(string layout)
        {
            GeneraCFDI cfdi = Ayuda.Iniciar(layout);

            Assert.Equal(508, cfdi.CodigoError);
            Assert.NotEqual("", cfdi.MensajeError);
        }

        /// <summary>
        /// A key file given where a certificate is expected, and an expired certificate, are
        /// expected to leave two different codes, 503 and 504.
        /// </summary>
        [Theory]
        [InlineData("prueba1.key", 503)]
        [InlineData("vencido.cer", 504)]
        public void Un_archivo_que_no_es_certificado_o_uno_vencido_deja_un_error(string certificado, int codigo)
        {
            GeneraCFDI cfdi = Ayuda.Iniciar(Ayuda.Layout, certificado);

            Assert.Equal(codigo, cfdi.CodigoError);
        }
    }
}
