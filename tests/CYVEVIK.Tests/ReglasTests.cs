/*
 * Checks ValidarNomina by applying small string edits to a sealed payroll XML and comparing the
 * exact set of rule numbers reported. The unedited document must break no rule, so each expected
 * array is what the edit alone introduces. Cambiar fails at once if the fragment to replace is not
 * in the fixture, so a changed fixture points at the missing fragment rather than at the rules.
 * Reglas checks the shape of every message line and reduces the output to sorted distinct numbers.
 * Because arrays are compared for equality, a rule reported too often, too rarely or in addition
 * makes a case fail.
 */
using System;
using System.Linq;
using Xunit;

namespace CYVEVIK.Tests
{
    public class ReglasTests
    {
        /// <summary>
        /// Computed once when the class is first used and shared by every case. Strings are
        /// immutable, so no edit ever alters it.
        /// </summary>
        private static readonly string Nomina = Ayuda.Sellado().XML;

        /// <summary>
        /// Los números de las reglas que no se cumplen, sin repetir y en orden.
        /// </summary>
        private static int[] Reglas(string xml)
        {
            string mensajes = new GeneraCFDI().ValidarNomina(xml);
            // Every non-empty line must be a number, a colon and a space, then at least 10 more
            // characters. A malformed line fails here before any parsing.
            Assert.All(mensajes.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries), linea => Assert.Matches("^[0-9]+: .{10,}", linea));
            // The number before the first colon is parsed, and repeats are removed so one rule
            // reported on several lines counts once. Sorting lets expected arrays be written
            // ascending; "53: a", "52: b", "53: c" gives [52, 53].
            return mensajes.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(l => int.Parse(l.Split(':')[0])).Distinct().OrderBy(r => r).ToArray();
        }

        private static string Cambiar(string viejo, string nuevo)
        {
            Assert.Contains(viejo, Nomina);
            return Nomina.Replace(viejo, nuevo);
        }

        [Fact]
        public void Una_nomina_sellada_por_la_libreria_cumple_todas_las_reglas()
        {
            GeneraCFDI cfdi = Ayuda.Sellado();

            // An empty result means no rule is broken; the cases below rely on this baseline.
            Assert.Equal("", cfdi.ValidarNomina(cfdi.XML));
        }

        [Theory]
        [InlineData("TotalPercepciones=\"1000.00\"", "TotalPercepciones=\"1100.00\"", new[] { 52, 53, 63 })]
        [InlineData("TotalPercepciones=\"1000.00\"", "TotalPercepciones=\"1000.00\" TotalDeducciones=\"5.00\"", new[] { 54, 64 })]
        [InlineData("TotalGravado=\"1000.00\"", "TotalGravado=\"900.00\"", new[] { 99, 103 })]
        public void Totales(string viejo, string nuevo, int[] reglas)
        {
            Assert.Equal(reglas, Reglas(Cambiar(viejo, nuevo)));
        }

        [Theory]
        [InlineData("<nomina12:Emisor RegistroPatronal=\"B5510768108\" />", "<nomina12:Emisor Curp=\"PEPJ800101HDFRRN09\" RegistroPatronal=\"B5510768108\" />", new[] { 41 })]
        [InlineData("<nomina12:Emisor RegistroPatronal=\"B5510768108\" />", "", new[] { 68 })]
        [InlineData("<nomina12:Emisor RegistroPatronal=\"B5510768108\" />", "<nomina12:Emisor RegistroPatronal=\"B5510768108\"><nomina12:EntidadSNCF OrigenRecurso=\"IP\" /></nomina12:Emisor>", new[] { 76 })]
        public void Emisor(string viejo, string nuevo, int[] reglas)
        {
            Assert.Equal(reglas, Reglas(Cambiar(viejo, nuevo)));
        }

        [Theory]
        [InlineData("Banco=\"002\"", "Banco=\"999\"", new[] { 91 })]
        [InlineData("Banco=\"002\" CuentaBancaria=\"1234567890\"", "CuentaBancaria=\"002180001234567891\"", new[] { 94 })]
        [InlineData("Banco=\"002\" CuentaBancaria=\"1234567890\"", "CuentaBancaria=\"1234567890\"", new[] { 95 })]
        [InlineData("ClaveEntFed=\"JAL\"", "ClaveEntFed=\"TX\"", new[] { 96 })]
        [InlineData("Antigüedad=\"P54W\"", "Antigüedad=\"P55W\"", new[] { 84 })]
        public void Receptor(string viejo, string nuevo, int[] reglas)
        {
            Assert.Equal(reglas, Reglas(Cambiar(viejo, nuevo)));
        }

        [Theory]
        [InlineData("TipoPercepcion=\"001\"", "TipoPercepcion=\"019\"", new[] { 114 })]
        [InlineData("TipoPercepcion=\"001\"", "TipoPercepcion=\"045\"", new[] { 112 })]
        [InlineData("TipoPercepcion=\"001\"", "TipoPercepcion=\"014\"", new[] { 116 })]
        public void Percepciones(string viejo, string nuevo, int[] reglas)
        {
            Assert.Equal(reglas, Reglas(Cambiar(viejo, nuevo)));
        }

        [Fact]
        public void Deducciones_e_incapacidades()
        {
            // Adds one deduction of 100.00 and sets TotalDeducciones and Descuento to the same
            // 100.00. After these edits only rule 124 remains broken.
            string xml = Cambiar("</nomina12:Percepciones>", "</nomina12:Percepciones><nomina12:Deducciones TotalOtrasDeducciones=\"100.00\"><nomina12:Deduccion TipoDeduccion=\"006\" Clave=\"006\" Concepto=\"Incapacidad\" Importe=\"100.00\" /></nomina12:Deducciones>")
                .Replace("TotalPercepciones=\"1000.00\"", "TotalPercepciones=\"1000.00\" TotalDeducciones=\"100.00\"")
                .Replace("Importe=\"1000.00\" Descuento=\"0.00\"", "Importe=\"1000.00\" Descuento=\"100.00\"");

            Assert.Equal(new[] { 124 }, Reglas(xml));
            // An incapacity of 90.00 against the 100.00 deduction replaces rule 124 with 125 and
            // 134.
            Assert.Equal(new[] { 125, 134 }, Reglas(xml.Replace("</nomina12:Deducciones>", "</nomina12:Deducciones><nomina12:Incapacidades><nomina12:Incapacidad DiasIncapacidad=\"1\" TipoIncapacidad=\"09\" ImporteMonetario=\"90.00\" /></nomina12:Incapacidades>")));
            // Rule 0 is a valid result: Reglas accepts any number, so "0: ..." parses like any
            // other rule.
            Assert.Equal(new[] { 0, 121 }, Reglas(xml.Replace("TipoDeduccion=\"006\"", "TipoDeduccion=\"002\"")));
        }

        [Fact]
        public void Otros_pagos()
        {
            // Adds a 10.00 other payment without changing any total.
            string xml = Cambiar("</nomina12:Percepciones>", "</nomina12:Percepciones><nomina12:OtrosPagos><nomina12:OtroPago TipoOtroPago=\"002\" Clave=\"002\" Concepto=\"Subsidio\" Importe=\"10.00\" /></nomina12:OtrosPagos>");

            Assert.Equal(new[] { 66, 129 }, Reglas(xml));
            // The type and the amount change together, to 004 and 0.00, giving 128 and 130 in
            // place of 66 and 129.
            Assert.Equal(new[] { 128, 130 }, Reglas(xml.Replace("TipoOtroPago=\"002\"", "TipoOtroPago=\"004\"").Replace("Importe=\"10.00\"", "Importe=\"0.00\"")));
        }

        [Fact]
        public void Un_CFDI_32_corre_las_reglas_cfdi_32()
        {
            int inicio = Nomina.IndexOf("<nomina12:Nomina");
            // The length runs from the start of the nomina12:Nomina element to the end of its
            // closing tag, so the whole element is copied.
            string nomina = Nomina.Substring(inicio, Nomina.IndexOf("</nomina12:Nomina>") + "</nomina12:Nomina>".Length - inicio);
            // Wraps the payroll element in a minimal comprobante with version 3.2 and lowercase
            // attribute names, so ValidarNomina takes its 3.2 rules.
            string xml = "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" version=\"3.2\" fecha=\"2017-01-15T12:00:00\">" +
                "<cfdi:Emisor rfc=\"AAA010101AAA\"><cfdi:RegimenFiscal Regimen=\"601\" /></cfdi:Emisor><cfdi:Receptor rfc=\"PEPJ800101AB1\"><cfdi:Domicilio pais=\"México\" /></cfdi:Receptor>" +
                "<cfdi:Conceptos><cfdi:Concepto cantidad=\"1\" unidad=\"ACT\" descripcion=\"Pago de nómina\" valorUnitario=\"1000.00\" importe=\"1000.00\" /></cfdi:Conceptos>" +
                "<cfdi:Impuestos /><cfdi:Complemento>" + nomina + "</cfdi:Complemento></cfdi:Comprobante>";

            // Rule 29 is reported in all three variants, so the regime edits below add only 24 and
            // 25, or 23.
            Assert.Equal(new[] { 29 }, Reglas(xml));
            Assert.Equal(new[] { 24, 25, 29 }, Reglas(xml.Replace("Regimen=\"601\"", "Regimen=\"699\"")));
            Assert.Equal(new[] { 23, 29 }, Reglas(xml.Replace("<cfdi:RegimenFiscal Regimen=\"601\" />", "")));
        }
    }
}
