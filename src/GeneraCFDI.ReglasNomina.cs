/*
 * Checks the nomina12 payroll complement of a CFDI XML document against numbered rules and reports
 * each broken rule by passing its number to ReportarRegla. It also holds an RFC lookup that
 * answers the fixed text "Inscrito" and a CLABE check-digit test. The rule methods read shared
 * fields of the partial class: nodeNomina, nodeNomPer, the namespace manager cfdiNS, the root node
 * cfdi and VersionCFDI, so these must be set before a rule runs. The rule methods do not depend on
 * each other, can report the same rule more than once, and most throw when an attribute they read
 * is missing or not numeric.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Data;
using System.Linq;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Web.Services.Protocols;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Security;
using System.Xml.Serialization; 
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO.Compression;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region ReglasNomina
        /// <summary>
        /// Plain holder of extra text data; the constructor sets every field to an empty string so
        /// readers can use them without null checks.
        /// </summary>
        private class InformacionAdicional {

            public string NoProveedor;
            public string OrdenCompra;
            public string Telefono;
            public string SitioWeb;
            public string Pagare;
            public InformacionAdicional()
            {
                NoProveedor = "";
                OrdenCompra = "";
                Telefono = "";
                SitioWeb = "";
                Pagare = "";
            }

        }

        //Indica si hay Hora extra
        private void nom_PercepcionesHorasExtra()
        {
            // XPath predicate appended to the Percepcion path so that only percepciones with
            // TipoPercepcion 019 are kept.
            string cSAT = "[@TipoPercepcion = '019']";
            // Without a Percepciones node there is nothing to pair, so neither 114 nor 115 is
            // checked.
            if (nodeNomPer == null) return;
            // Collects HorasExtra under every Percepcion, whatever its type, so the loop below can
            // find ones placed under the wrong type.
            XmlNodeList nodeHorasExtra = nodeNomPer.SelectNodes("nomina12:Percepcion/nomina12:HorasExtra", cfdiNS);
            XmlNodeList listaPercepciones = nodeNomPer.SelectNodes("nomina12:Percepcion" + cSAT, cfdiNS);

            // Regla 114 Lo marca si Hay Percepcion 019 y no hay Horas Extra
            if (nodeHorasExtra.Count == 0 && listaPercepciones.Count > 0) ReportarRegla(114);
            // Regla 115 Lo marca si  no Hay Percepcion 019 y si hay Horas Extra
            if (nodeHorasExtra.Count > 0 && listaPercepciones.Count == 0) ReportarRegla(115);

            // Regla 114 Lo marca si esta la percepcion pero no hay nodo HorasExtra
            foreach (XmlNode Per in listaPercepciones)
            {
                // Checked per percepción, so a 019 entry without its own HorasExtra reports 114
                // even when a sibling has one; together with the count check above, 114 can be
                // reported twice.
                if (Per.SelectSingleNode("nomina12:HorasExtra", cfdiNS) == null) ReportarRegla(114);
            }

            // Regla 115 Lo marca si hay HorasExtra pero no existe la percepcion
            foreach (XmlNode nodeHora in nodeHorasExtra)
            {
                var parent = nodeHora.ParentNode;
                // The parent is the owning Percepcion; a HorasExtra under any type other than 019
                // reports 115. This throws if the parent has no TipoPercepcion.
                if (parent.Attributes["TipoPercepcion"].Value != "019") ReportarRegla(115);
                // regla 118 
                if (!catTipoHoras(nodeHora.Attributes["TipoHoras"].Value)) ReportarRegla(118);
            }
        }

        //Indica si hay Percepcion tipo incapacidad
        private void nom_PercepcionesIncapacidades()
        {
            if (nodeNomPer == null) return;
            string cSAT = "[@TipoPercepcion = '014']";
            // Incapacidades sit directly under nodeNomina, not under Percepciones, so nodeNomina
            // must be non-null even though only nodeNomPer was checked.
            XmlNodeList nodeIncapacidades = nodeNomina.SelectNodes("nomina12:Incapacidades/nomina12:Incapacidad", cfdiNS);
            XmlNodeList nodePercepciones = nodeNomPer.SelectNodes("nomina12:Percepcion" + cSAT, cfdiNS);
            if (nodePercepciones.Count > 0)
            {
                if (nodeIncapacidades.Count == 0) ReportarRegla(116);
                else
                {
                    // Each 014 percepción adds ImporteGravado plus ImporteExento, e.g. 100+50 and
                    // 200+0 give 350; incapacidades of 300 and 50 then match and 117 is not
                    // reported.
                    decimal totalPer = nodePercepciones.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, CultureInfo.InvariantCulture) + decimal.Parse(per.Attributes["ImporteExento"].Value, CultureInfo.InvariantCulture)).Sum();
                    // Incapacidades without ImporteMonetario are skipped rather than counted as
                    // zero.
                    decimal totalInca = nodeIncapacidades.Cast<XmlNode>().Where(inca => (inca.Attributes["ImporteMonetario"] != null)).Select(inca => decimal.Parse(inca.Attributes["ImporteMonetario"].Value, CultureInfo.InvariantCulture)).Sum();
                    // Decimal equality ignores scale, so "350.00" and "350" compare equal.
                    if (totalPer != totalInca) ReportarRegla(117);
                }
            }
        }

        //Valida que el total de ImpuestosRetenidos sea igual a la suma de deducciones tipo 002
        private void nom_DeduccionesTotalImpuestosRetenidos()
        {
            string cSAT = "[@TipoDeduccion = '002']";

            XmlNode nodeDeducciones = nodeNomina.SelectSingleNode("nomina12:Deducciones", cfdiNS);
            
            // Without a Deducciones node, rules 121 and 122 are not evaluated.
            if (nodeDeducciones == null) return;

            XmlNodeList nodeDeducciones002 = nodeDeducciones.SelectNodes("nomina12:Deduccion" + cSAT, cfdiNS);

            if (nodeDeducciones002.Count > 0)
            {
                decimal totalDeduccionesGravadas = nodeDeducciones002.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["Importe"].Value, CultureInfo.InvariantCulture)).Sum();
                if (nodeDeducciones.Attributes["TotalImpuestosRetenidos"] == null) ReportarRegla(121);
                else
                {
                    // A missing attribute and a value differing from the sum both report 121; e.g.
                    // 002 deducciones of 500 and 250 require TotalImpuestosRetenidos of 750.
                    if (Convert.ToDecimal(nodeDeducciones.Attributes["TotalImpuestosRetenidos"].Value) != totalDeduccionesGravadas) ReportarRegla(121);
                }
            }
            else
            {
                // With no 002 deducciones the attribute must be absent; even a value of 0 reports
                // 122.
                if (nodeDeducciones.Attributes["TotalImpuestosRetenidos"] != null) ReportarRegla(122);
            }

        }

        //Valida que el total de OtrasDeducciones sea igual a la suma de deducciones que son diferntes de 002
        private void nom_DeduccionesTotalOtrasDeducciones()
        {
            string cSAT = "[@TipoDeduccion != '002']";
            XmlNode nodeDeducciones = nodeNomina.SelectSingleNode("nomina12:Deducciones", cfdiNS);
            if (nodeDeducciones == null) return;

            // Despite its name, this list holds every deducción whose type is not 002.
            XmlNodeList nodeDeducciones002 = nodeDeducciones.SelectNodes("nomina12:Deduccion" + cSAT, cfdiNS);
            if (nodeDeducciones002.Count > 0){
                decimal totalDeducciones = nodeDeducciones002.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["Importe"].Value, CultureInfo.InvariantCulture)).Sum();
                
                decimal totalOtrasDeducciones= 0;
                // When the attribute is missing, rule 0 is reported and the total stays 0, so the
                // comparison below reports 0 a second time unless the sum is also zero.
                if (nodeDeducciones.Attributes["TotalOtrasDeducciones"] != null) totalOtrasDeducciones = Convert.ToDecimal(nodeDeducciones.Attributes["TotalOtrasDeducciones"].Value);
                else ReportarRegla(0);
                
                if (totalOtrasDeducciones != totalDeducciones) ReportarRegla(0);
            }
            else
            {
                // Without non-002 deducciones, any TotalOtrasDeducciones attribute reports rule 0.
                if (nodeDeducciones.Attributes["TotalOtrasDeducciones"] != null) ReportarRegla(0);
            }
        }

        //Valida catalogos TipoIncapacidad, TipoDeduccion // Incapacidades, ImporteMonetario mayor a 0 // Incapacidad == tipoDeduccion '006'
        private void nom_DeduccionesIncapacidades()
        {
            // Every deducción, of any type, is checked against the catalog and must have a
            // positive Importe.
            XmlNodeList nodeDeducciones = nodeNomina.SelectNodes("nomina12:Deducciones/nomina12:Deduccion", cfdiNS);
            foreach (XmlNode nodeDeduccion in nodeDeducciones)
            {
                if (!catTipoDeduccion(nodeDeduccion.Attributes["TipoDeduccion"].Value)) ReportarRegla(123);
                if (Convert.ToDecimal(nodeDeduccion.Attributes["Importe"].Value) <= 0) ReportarRegla(126);
            }

            //Logica para comprobar que las Incapacidades lleven la Deduccion 006 y viceversa
            XmlNodeList nodeIncapacidades = nodeNomina.SelectNodes("nomina12:Incapacidades/nomina12:Incapacidad", cfdiNS);

            // The variable is reused to hold only the 006 deducciones for the pairing check.
            nodeDeducciones = nodeNomina.SelectNodes("nomina12:Deducciones/nomina12:Deduccion[@TipoDeduccion='006']", cfdiNS);
            if (nodeDeducciones.Count > 0){
                // Only a 006 deducción without incapacidades is reported here; incapacidades
                // without a 006 deducción pass this method.
                if (nodeIncapacidades.Count == 0) ReportarRegla(124);
                else
                {
                    decimal totalImporteMonetarioInca = 0;

                    // The TipoIncapacidad catalog check runs only when a 006 deducción and
                    // incapacidades both exist.
                    foreach (XmlNode nodeIncapacidad in nodeIncapacidades)
                    {
                        if (!catTipoIncapacidad(nodeIncapacidad.Attributes["TipoIncapacidad"].Value)) ReportarRegla(134); 
                        if (nodeIncapacidad.Attributes["ImporteMonetario"] != null) totalImporteMonetarioInca += Convert.ToDecimal(nodeIncapacidad.Attributes["ImporteMonetario"].Value);
                    }

                    decimal totalDeducciones = nodeDeducciones.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["Importe"].Value, CultureInfo.InvariantCulture)).Sum();

                    // E.g. incapacidades with ImporteMonetario 200 and 100 need 006 deducciones
                    // totalling 300, otherwise 125 is reported.
                    if (totalImporteMonetarioInca != totalDeducciones) ReportarRegla(125);

                }
            }
        }

        // Validar Catalogos, Validar Importe mayor a 0 // valida si hay otro pago 004 compensaciones si efectivamente sea mayor saldos a favor
        private void nom_OtrosPagos()
        {
            XmlNodeList nodeOtrosPagos = nodeNomina.SelectNodes("nomina12:OtrosPagos/nomina12:OtroPago", cfdiNS);
            foreach (XmlNode nodeOtroPago in nodeOtrosPagos)
            {
                //127
                if (!catTipoOtroPago(nodeOtroPago.Attributes["TipoOtroPago"].Value)) ReportarRegla(127);
                //128
                if (nodeOtroPago.Attributes["TipoOtroPago"].Value == "004")
                {
                    // Type 004 must carry a CompensacionSaldosAFavor child, otherwise 128 is
                    // reported.
                    if (nodeOtroPago.SelectSingleNode("nomina12:CompensacionSaldosAFavor", cfdiNS) == null) ReportarRegla(128); 
                    else
                    {
                        decimal remanenteSalFav = Convert.ToDecimal(nodeOtroPago.SelectSingleNode("nomina12:CompensacionSaldosAFavor", cfdiNS).Attributes["RemanenteSalFav"].Value);
                        decimal saldoAFavor = Convert.ToDecimal(nodeOtroPago.SelectSingleNode("nomina12:CompensacionSaldosAFavor", cfdiNS).Attributes["SaldoAFavor"].Value);
                        // SaldoAFavor 1000 with RemanenteSalFav 1200 reports 132; equal values
                        // pass.
                        if (saldoAFavor < remanenteSalFav) ReportarRegla(132);
                    }

                }

                if (nodeOtroPago.Attributes["TipoOtroPago"].Value == "002")
                {
                    // Type 002 must carry SubsidioAlEmpleo; when it does, a SubsidioCausado
                    // smaller than the pago's Importe, e.g. 300 against 350, reports 131.
                    if (nodeOtroPago.SelectSingleNode("nomina12:SubsidioAlEmpleo", cfdiNS) == null) ReportarRegla(129); 
                    else
                    {
                        //131
                        if (Convert.ToDecimal(nodeOtroPago.SelectSingleNode("nomina12:SubsidioAlEmpleo", cfdiNS).Attributes["SubsidioCausado"].Value) < Convert.ToDecimal(nodeOtroPago.Attributes["Importe"].Value)) ReportarRegla(131);  
                    }

                }
               //130
                if (Convert.ToDecimal(nodeOtroPago.Attributes["Importe"].Value) <= 0) ReportarRegla(130);

            }
        }

        //Si tiene compesacionSaldosAFavor su año tiene que ser menor al del Comprobante Regla 133
        private void nom_CompensacionSaldosAFavorAño()
        {
            string strAño;
            // Version 3.2 spells the attribute in lowercase; the first four characters of the date
            // are taken as the year.
            if (VersionCFDI == "3.2")
                strAño = cfdi.Attributes["fecha"].Value.Substring(0, 4);
            else
                strAño = cfdi.Attributes["Fecha"].Value.Substring(0, 4);

            // XPath compares Año numerically with the comprobante's year, so any compensation in
            // the same year or later is selected; rule 133 is reported once however many match.
            XmlNodeList nodeCompensaciones = nodeNomina.SelectNodes("nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@Año>=" + strAño + "]", cfdiNS);
            if (nodeCompensaciones.Count > 0) ReportarRegla(133);
        }

        #endregion

        #region MetodosConsulta

        private string ConsultaRFCInscrito(string rfc)
        {
            // Returns "Inscrito" for any input; rfc is not read.
            return "Inscrito";
        }

        #endregion

        #region Complemento Pago

        /// <summary>
        /// Standard CLABE check: the first 17 digits are weighted 3, 7, 1 in turn, each product is
        /// reduced mod 10, and the result is compared with the 18th character. Throws if the string
        /// is shorter than 18 characters or one of the first 17 is not a digit.
        /// </summary>
        private bool VerificarDigitoControlCLABE(string CLABE)
        {
            string r = "";
            short[] a = new short[] { 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7 };
            string d = CLABE.Substring(17, 1);
            string clabe = CLABE.Substring(0, 17);
            int[] b = new int[17];
            for (int i = 0; i < 17; i++)
            {
                // E.g. digit 8 with weight 7 gives 56, which keeps 6.
                b[i] = (a[i] * Convert.ToInt16(clabe[i].ToString())) % 10;
            }
            // Sum 43 gives (10-3)%10 = 7; sum 40 gives (10-0)%10 = 0, the outer mod turning 10
            // into 0.
            r = ((10 - (b.Sum() % 10)) % 10).ToString();
            return r == d;
        }
        #endregion
    }
}
