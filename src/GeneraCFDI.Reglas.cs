/*
 * Checks a payroll CFDI against numbered rules. Each private method reads one area of XML already
 * held in shared fields (cfdi, nodeEmi, nodeRec, nodeNomina, nodeNomEmi, nodeNomRec, nodeNomPer,
 * nodesComple) and passes a rule number to ReportarRegla whenever a check fails. The cfdi_32 and
 * cfdi_33 methods check the comprobante for each CFDI version, and the nom_ methods check the
 * nomina12 complement. The methods depend on call order: cfdi_33_EmisorRFC fills RfcEmisor and
 * leyendaRfcEmisor, and nom_LeerTotalesPercepciones fills the decTotal percepción fields, so both
 * must run before the methods that read those fields.
 */
namespace CYVEVIK {
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;

    public partial class GeneraCFDI {

        /// <summary>
        /// Requires exactly one RegimenFiscal under the emitter. With zero it reports 23 and stops.
        /// With two or more it reports 23 and then validates only the first. The RFC length chooses
        /// the extra catalog: 12 characters checks catRegimenFiscalPerMoral, 13 checks
        /// catRegimenFiscalPerFisica, and any other length skips both checks. RfcEmisor must
        /// already be set.
        /// </summary>
        private void cfdi_32_EmisorRegimen() {
            XmlNodeList nodesRegimenFiscal = nodeEmi.SelectNodes("cfdi:RegimenFiscal", this.cfdiNS);
            if (nodesRegimenFiscal.Count != 1)
                ReportarRegla(23);
            if (nodesRegimenFiscal.Count == 0)
                return;
            // The Regimen attribute is assumed present, because a missing attribute makes the
            // indexer return null and .Value throws.
            if (!this.catRegimenFiscal(nodesRegimenFiscal[0].Attributes["Regimen"].Value))
                ReportarRegla(24);
            if (this.RfcEmisor.Length == 12) {
                if (!this.catRegimenFiscalPerMoral(nodesRegimenFiscal[0].Attributes["Regimen"].Value))
                    ReportarRegla(25);
            }
            if (this.RfcEmisor.Length == 13) {
                if (!this.catRegimenFiscalPerFisica(nodesRegimenFiscal[0].Attributes["Regimen"].Value))
                    ReportarRegla(26);
            }
        }

        /// <summary>
        /// Reads the 3.2 lowercase rfc attribute and stores it in RfcReceptor. A length other than
        /// 13 reports 27, but the registry lookup still runs.
        /// </summary>
        private void cfdi_32_ReceptorRFC() {
            this.RfcReceptor = nodeRec.Attributes["rfc"].Value;
            if (RfcReceptor.Length != 13)
                ReportarRegla(27);

            leyendaRfcReceptor = ConsultaRFCInscrito(RfcReceptor);
            // Contains is a substring test on whatever text ConsultaRFCInscrito returns.
            if (!leyendaRfcReceptor.Contains("Inscrito"))
                ReportarRegla(28);
        }

        /// <summary>
        /// Any Domicilio child under the receiver is a rule failure. Absence is the only passing
        /// state.
        /// </summary>
        private void cfdi_32_ReceptorDom() {
            if (nodeRec.SelectSingleNode("cfdi:Domicilio", this.cfdiNS) != null)
                ReportarRegla(29);
        }

        /// <summary>
        /// Expects one Concepto child with no children of its own and fixed literal values. Both
        /// valorUnitario and importe must equal decTotalPercepciones + decTotalOtrosPagos, which
        /// must be filled beforehand. For example, percepciones of 1500 and otros pagos of 200
        /// require both attributes to equal 1700.
        /// </summary>
        private void cfdi_32_Conceptos() {
            XmlNode nodeConceptos = cfdi.SelectSingleNode("cfdi:Conceptos", this.cfdiNS);
            if (nodeConceptos.ChildNodes.Count != 1)
                ReportarRegla(30);

            // FirstChild is used as the concepto, so a comment or whitespace node placed first
            // would be checked instead. An empty Conceptos element leaves it null.
            XmlNode nodeConcepto = nodeConceptos.FirstChild;
            if (nodeConcepto.ChildNodes.Count > 0)
                ReportarRegla(30);

            if (nodeConcepto.Attributes["noIdentificacion"] != null)
                ReportarRegla(31);
            if (nodeConcepto.Attributes["cantidad"].Value != "1")
                ReportarRegla(32);
            if (nodeConcepto.Attributes["unidad"].Value != "ACT")
                ReportarRegla(33);
            if (nodeConcepto.Attributes["descripcion"].Value != "Pago de nómina")
                ReportarRegla(34);
            // Convert.ToDecimal parses with the current culture, unlike the invariant-culture
            // decimal.Parse calls in the percepción sum methods.
            if (Convert.ToDecimal(nodeConcepto.Attributes["valorUnitario"].Value) != decTotalPercepciones + decTotalOtrosPagos)
                ReportarRegla(35);
            if (Convert.ToDecimal(nodeConcepto.Attributes["importe"].Value) != decTotalPercepciones + decTotalOtrosPagos)
                ReportarRegla(36);
        }

        /// <summary>
        /// In 3.2, the Impuestos element must exist and be completely empty. A missing element, any
        /// child node, or any attribute each reports 37.
        /// </summary>
        private void cfdi_32_Impuestos() {
            XmlNode nodeImpuestos = cfdi.SelectSingleNode("cfdi:Impuestos", this.cfdiNS);
            if (nodeImpuestos == null)
                ReportarRegla(37);
            else {
                if (nodeImpuestos.ChildNodes.Count > 0)
                    ReportarRegla(37);
            }
            if (nodeImpuestos != null && nodeImpuestos.Attributes.Count > 0)
                ReportarRegla(37);
        } // CFDI 3.2

        /// <summary>
        /// The cfdi_33 attribute checks compare raw strings exactly, so differences in case or
        /// spacing fail the check.
        /// </summary>
        private void cfdi_33_Moneda() {
            if (cfdi.Attributes["Moneda"].Value != "MXN")
                ReportarRegla(38);
        }

        private void cfdi_33_FormaPago() {
            if (cfdi.Attributes["FormaPago"].Value != "99")
                ReportarRegla(39);
        }

        private void cfdi_33_TipoDeComprobante() {
            if (cfdi.Attributes["TipoDeComprobante"].Value != "N")
                ReportarRegla(40);
        }

        /// <summary>
        /// Stores the emitter RFC and its registry text for later checks. nom_EmisorCurp,
        /// nom_EmisorEntidadSNCF and nom_ReceptorSubContratacion read leyendaRfcEmisor and
        /// RfcEmisor, so this method must run before them. It reports nothing itself.
        /// </summary>
        private void cfdi_33_EmisorRFC() {
            RfcEmisor = nodeEmi.Attributes["Rfc"].Value;
            leyendaRfcEmisor = ConsultaRFCInscrito(RfcEmisor);
        }

        /// <summary>
        /// Same checks as the 3.2 version, but it reads the capitalised Rfc attribute and reports
        /// 43 and 44.
        /// </summary>
        private void cfdi_33_ReceptorRFC() {
            RfcReceptor = nodeRec.Attributes["Rfc"].Value;
            if (RfcReceptor.Length != 13)
                ReportarRegla(43);

            leyendaRfcReceptor = ConsultaRFCInscrito(RfcReceptor);
            if (!leyendaRfcReceptor.Contains("Inscrito"))
                ReportarRegla(44);
        }

        /// <summary>
        /// More lenient than 3.2 about the count: only more than one child reports 45. Each
        /// attribute check then reports its own rule, so one concepto can trigger several rules.
        /// </summary>
        private void cfdi_33_Conceptos() {
            XmlNode nodeConceptos = cfdi.SelectSingleNode("cfdi:Conceptos", this.cfdiNS);
            if (nodeConceptos.ChildNodes.Count > 1)
                ReportarRegla(45);

            XmlNode nodeConcepto = nodeConceptos.FirstChild;
            if (nodeConcepto.ChildNodes.Count > 0)
                ReportarRegla(45);

            // Both a missing attribute and a wrong value fail here, so the null test comes first
            // to avoid dereferencing a missing attribute.
            if (nodeConcepto.Attributes["ClaveProdServ"] == null || nodeConcepto.Attributes["ClaveProdServ"].Value != "84111505")
                ReportarRegla(46);
            if (nodeConcepto.Attributes["NoIdentificacion"] != null)
                ReportarRegla(47);
            if (nodeConcepto.Attributes["Cantidad"].Value != "1")
                ReportarRegla(48);
            if (nodeConcepto.Attributes["ClaveUnidad"] == null || nodeConcepto.Attributes["ClaveUnidad"].Value != "ACT")
                ReportarRegla(49);
            if (nodeConcepto.Attributes["Unidad"] != null)
                ReportarRegla(50);
            if (nodeConcepto.Attributes["Descripcion"].Value != "Pago de nómina")
                ReportarRegla(51);
            if (Convert.ToDecimal(nodeConcepto.Attributes["ValorUnitario"].Value) != decTotalPercepciones + decTotalOtrosPagos)
                ReportarRegla(52);
            if (Convert.ToDecimal(nodeConcepto.Attributes["Importe"].Value) != decTotalPercepciones + decTotalOtrosPagos)
                ReportarRegla(53);
            // When Descuento is present it must equal decTotalDeducciones exactly. It may be
            // omitted only when deductions are not positive. For example, deductions of 350 with
            // no Descuento report 54, and Descuento="350" passes.
            if (nodeConcepto.Attributes["Descuento"] != null) {
                if (Convert.ToDecimal(nodeConcepto.Attributes["Descuento"].Value) != decTotalDeducciones)
                    ReportarRegla(54);
            }
            else if (decTotalDeducciones > 0)
                ReportarRegla(54);
        }

        /// <summary>
        /// In 3.3 the rule is the reverse of 3.2: the Impuestos element must be absent altogether.
        /// </summary>
        private void cfdi_33_Impuestos() {
            XmlNode nodeImpuestos = cfdi.SelectSingleNode("cfdi:Impuestos", this.cfdiNS);
            if (nodeImpuestos != null)
                ReportarRegla(55);
        }

        /// <summary>
        /// Version must be present and equal "1.2"; a missing attribute and a wrong value both
        /// report 135. At least one of TotalPercepciones or TotalOtrosPagos must be present.
        /// </summary>
        private void nom_Nomina() {
            if (nodeNomina.Attributes["Version"] != null) {
                if (nodeNomina.Attributes["Version"].Value != "1.2")
                    ReportarRegla(135);
            } else
                ReportarRegla(135);
            if (nodeNomina.Attributes["TotalPercepciones"] == null && nodeNomina.Attributes["TotalOtrosPagos"] == null)
                ReportarRegla(57);

            // When more than one complement node exists, the method counts how many share this
            // nómina's FechaInicialPago and FechaFinalPago; a count above one for either date
            // reports 135. It also requires every complement's Receptor Curp to equal this one's.
            // For example, three complements where one Curp differs give a match count of 2, which
            // is not 3, so 135 is reported.
            if (nodesComple.Count > 1) {
                var CountFechaInicialPago = nodesComple.Cast<XmlNode>().Where(nod => nod != null && nod.Attributes["FechaInicialPago"].Value == nodeNomina.Attributes["FechaInicialPago"].Value).Count();
                var CountFechaFinalPago = nodesComple.Cast<XmlNode>().Where(nod => nod != null && nod.Attributes["FechaFinalPago"].Value == nodeNomina.Attributes["FechaFinalPago"].Value).Count();
                if (CountFechaInicialPago > 1 || CountFechaFinalPago > 1)
                    ReportarRegla(135);

                if (nodesComple.Cast<XmlNode>().Where(nod => nod != null && nod.SelectSingleNode("nomina12:Receptor", this.cfdiNS).Attributes["Curp"].Value
                    == nodeNomina.SelectSingleNode("nomina12:Receptor", this.cfdiNS).Attributes["Curp"].Value).Count() != nodesComple.Count) {
                    ReportarRegla(135);
                }
            }
        }

        /// <summary>
        /// TipoNomina must be in the catalog. "O" requires PeriodicidadPago to match the pattern
        /// 0[1-9], and "E" requires it to be exactly "99". Other values add no periodicity check.
        /// </summary>
        private void nom_TipoNomina() {
            XmlAttribute attTipoNomina = nodeNomina.Attributes["TipoNomina"];

            if (!this.catTipoNomina(attTipoNomina.Value))
                ReportarRegla(58);
            if (attTipoNomina.Value == "O" && !RegexValido(nodeNomRec.Attributes["PeriodicidadPago"].Value, "0[1-9]"))
                ReportarRegla(59);
            if (attTipoNomina.Value == "E" && nodeNomRec.Attributes["PeriodicidadPago"].Value != "99")
                ReportarRegla(60);
        }

        private void nom_FechaPago() {
            // The comparison is textual, so it orders the two dates chronologically only when both
            // strings use the same fixed-width year-month-day layout.
            if (string.Compare(nodeNomina.Attributes["FechaInicialPago"].Value, nodeNomina.Attributes["FechaFinalPago"].Value) > 0)
                ReportarRegla(61);
        }

        /// <summary>
        /// When Percepciones exists, the nómina TotalPercepciones must equal the sum of the three
        /// subtotals, with absent subtotals counted as zero. For example, TotalSueldos 1000 with
        /// TotalJubilacionPensionRetiro 500 requires 1500. A missing TotalPercepciones reports 63
        /// and leaves the total at zero, so the sum comparison can report 63 again. Without
        /// Percepciones, the total must be absent.
        /// </summary>
        private void nom_TotalPercepciones() {
            XmlNode nodePercepciones = nodeNomina.SelectSingleNode("nomina12:Percepciones", this.cfdiNS);
            if (nodePercepciones != null) {
                decimal TotalSueldos = default;
                decimal TotalSeparacionIndemnizacion = default;
                decimal TotalJubilacionPensionRetiro = default;
                decimal TotalPercepciones = default;

                if (nodePercepciones.Attributes["TotalSueldos"] != null)
                    TotalSueldos = Convert.ToDecimal(nodePercepciones.Attributes["TotalSueldos"].Value);

                if (nodePercepciones.Attributes["TotalSeparacionIndemnizacion"] != null)
                    TotalSeparacionIndemnizacion = Convert.ToDecimal(nodePercepciones.Attributes["TotalSeparacionIndemnizacion"].Value);

                if (nodePercepciones.Attributes["TotalJubilacionPensionRetiro"] != null)
                    TotalJubilacionPensionRetiro = Convert.ToDecimal(nodePercepciones.Attributes["TotalJubilacionPensionRetiro"].Value);

                if (nodeNomina.Attributes["TotalPercepciones"] != null)
                    TotalPercepciones = Convert.ToDecimal(nodeNomina.Attributes["TotalPercepciones"].Value);
                else
                    ReportarRegla(63);

                if (TotalPercepciones != TotalSueldos + TotalSeparacionIndemnizacion + TotalJubilacionPensionRetiro)
                    ReportarRegla(63);
            } else {
                if (nodeNomina.Attributes["TotalPercepciones"] != null)
                    ReportarRegla(62);
            }

        }

        /// <summary>
        /// Mirrors nom_TotalPercepciones for deductions. TotalDeducciones must equal
        /// TotalOtrasDeducciones + TotalImpuestosRetenidos, with absent parts counted as zero. A
        /// missing TotalDeducciones reports 65, and a TotalDeducciones present without a
        /// Deducciones node reports 64.
        /// </summary>
        private void nom_TotalDeducciones() {
            XmlNode nodeDeducciones = nodeNomina.SelectSingleNode("nomina12:Deducciones", this.cfdiNS);
            if (nodeDeducciones != null) {
                decimal TotalOtrasDeducciones = default;
                decimal totalImpuestosRetenidos = default;
                decimal TotalDeducciones = default;

                if (nodeDeducciones.Attributes["TotalOtrasDeducciones"] != null)
                    TotalOtrasDeducciones = Convert.ToDecimal(nodeDeducciones.Attributes["TotalOtrasDeducciones"].Value);

                if (nodeDeducciones.Attributes["TotalImpuestosRetenidos"] != null)
                    totalImpuestosRetenidos = Convert.ToDecimal(nodeDeducciones.Attributes["TotalImpuestosRetenidos"].Value);

                if (nodeNomina.Attributes["TotalDeducciones"] != null)
                    TotalDeducciones = Convert.ToDecimal(nodeNomina.Attributes["TotalDeducciones"].Value);
                else
                    ReportarRegla(65);

                if (TotalDeducciones != TotalOtrasDeducciones + totalImpuestosRetenidos)
                    ReportarRegla(65);
            } else {
                if (nodeNomina.Attributes["TotalDeducciones"] != null)
                    ReportarRegla(64);
            }
        }
        
        /// <summary>
        /// Sums every OtroPago Importe and compares the result with the nómina TotalOtrosPagos. An
        /// absent total counts as zero, so any non-zero importes report 66, while an empty
        /// OtrosPagos with no total passes. For example, importes of 150 and 50 require
        /// TotalOtrosPagos of 200.
        /// </summary>
        private void nom_TotalOtrosPagos() {
            XmlNode nodeOtrosPagos = nodeNomina.SelectSingleNode("nomina12:OtrosPagos", this.cfdiNS);
            if (nodeOtrosPagos != null) {
                decimal importesTotalOtrosPagos = default;
                decimal totalOtrosPagos = default;

                foreach (XmlNode nodeOtroPago in nodeOtrosPagos.SelectNodes("nomina12:OtroPago", this.cfdiNS))
                    importesTotalOtrosPagos += Convert.ToDecimal(nodeOtroPago.Attributes["Importe"].Value);

                if (nodeNomina.Attributes["TotalOtrosPagos"] != null)
                    totalOtrosPagos = Convert.ToDecimal(nodeNomina.Attributes["TotalOtrosPagos"].Value);

                if (totalOtrosPagos != importesTotalOtrosPagos)
                    ReportarRegla(66);
            }
        }

        /// <summary>
        /// RfcPatronOrigen is optional. When it is present, the text returned by the registry
        /// lookup must contain "Inscrito".
        /// </summary>
        private void nom_EmisorRFC() {
            if (nodeNomEmi.Attributes["RfcPatronOrigen"] != null) {
                string leyendaRfcPatronOrigen = ConsultaRFCInscrito(nodeNomEmi.Attributes["RfcPatronOrigen"].Value);
                if (!leyendaRfcPatronOrigen.Contains("Inscrito"))
                    ReportarRegla(67);
            }
        }

        /// <summary>
        /// The Curp on the nómina emitter must match the kind of RFC. A 12-character RFC must not
        /// carry Curp, and a 13-character RFC must carry it. Version 3.2 reports rules 18 and 19,
        /// version 3.3 reports 41 and 42, and any other VersionCFDI checks nothing.
        /// </summary>
        private void nom_EmisorCurp() {
            if (this.VersionCFDI == "3.2") {
                if (nodeNomEmi.Attributes["Curp"] != null) {
                    if (RfcEmisor.Length == 12)
                        ReportarRegla(18);
                } else {
                    if (RfcEmisor.Length == 13)
                        ReportarRegla(19);
                }
            }
            if (this.VersionCFDI == "3.3") {
                if (nodeNomEmi.Attributes["Curp"] != null) {
                    if (RfcEmisor.Length == 12)
                        ReportarRegla(41);
                } else {
                    if (RfcEmisor.Length == 13)
                        ReportarRegla(42);
                }
            }
        }

        /// <summary>
        /// A TipoContrato matching 0[1-8] requires RegistroPatronal, and any other contract forbids
        /// it. Whenever RegistroPatronal is present, five receptor attributes become required, and
        /// each missing one reports its own rule, from 70 to 74.
        /// </summary>
        private void nom_EmisorRegistroPatronal() {
            if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, "0[1-8]")) {
                if (nodeNomEmi.Attributes["RegistroPatronal"] == null)
                    ReportarRegla(68);
            }
            else {
                if (nodeNomEmi.Attributes["RegistroPatronal"] != null)
                    ReportarRegla(69);
            }
            if (nodeNomEmi.Attributes["RegistroPatronal"] != null) {
                if (nodeNomRec.Attributes["NumSeguridadSocial"] == null)
                    ReportarRegla(70);
                if (nodeNomRec.Attributes["FechaInicioRelLaboral"] == null)
                    ReportarRegla(71);
                if (nodeNomRec.Attributes["Antigüedad"] == null)
                    ReportarRegla(72);
                if (nodeNomRec.Attributes["RiesgoPuesto"] == null)
                    ReportarRegla(73);
                if (nodeNomRec.Attributes["SalarioDiarioIntegrado"] == null)
                    ReportarRegla(74);
            }
        }

        /// <summary>
        /// The emitter's registry text decides whether EntidadSNCF is required (the text contains
        /// "EntidadSCNF") or forbidden (it does not).
        /// </summary>
        private void nom_EmisorEntidadSNCF() {
            if (leyendaRfcEmisor != null && leyendaRfcEmisor.Contains("EntidadSCNF") && nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", this.cfdiNS) == null)
                ReportarRegla(75);
            if (!leyendaRfcEmisor.Contains("EntidadSCNF") && nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", this.cfdiNS) != null)
                ReportarRegla(76);
        }

        /// <summary>
        /// Only runs when EntidadSNCF exists. OrigenRecurso must be in the catalog. The value "IM"
        /// requires MontoRecursoPropio, and any other value forbids it.
        /// </summary>
        private void nom_EmisorOrigenRecurso() {
            XmlNode nodeEntidadSNCF = nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", this.cfdiNS);
            if (nodeEntidadSNCF != null) {
                XmlAttribute attOrigenRecurso = nodeEntidadSNCF.Attributes["OrigenRecurso"];
                if (!this.catOrigenRecurso(attOrigenRecurso.Value))
                    ReportarRegla(77);
                if (attOrigenRecurso.Value == "IM" && nodeEntidadSNCF.Attributes["MontoRecursoPropio"] == null)
                    ReportarRegla(78);
                if (attOrigenRecurso.Value != "IM" && nodeEntidadSNCF.Attributes["MontoRecursoPropio"] != null)
                    ReportarRegla(79);
            }
        }

        /// <summary>
        /// MontoRecursoPropio, when present, must be strictly less than decTotalOtrosPagos +
        /// decTotalPercepciones. For example, with totals of 10000, 9999.99 passes and 10000
        /// reports 80.
        /// </summary>
        private void nom_EmisorMontoRecursoPropio() {
            decimal MontoRecursoPropio = 0;
            XmlNode nodeEntidadSNCF = nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", this.cfdiNS);
            if (nodeEntidadSNCF != null) {
                XmlAttribute attMontoRecursoPropio = nodeEntidadSNCF.Attributes["MontoRecursoPropio"];
                if (attMontoRecursoPropio != null) {
                    MontoRecursoPropio = Convert.ToDecimal(attMontoRecursoPropio.Value);
                    if (MontoRecursoPropio >= decTotalOtrosPagos + decTotalPercepciones)
                        ReportarRegla(80);
                }
            }
        }

        private void nom_ReceptorTipoContrato() {
            if (!this.catTipoContrato(nodeNomRec.Attributes["TipoContrato"].Value))
                ReportarRegla(81);
        }

        private void nom_ReceptorTipoJornada() {
            if (nodeNomRec.Attributes["TipoJornada"] != null) {
                if (!this.catTipoJornada(nodeNomRec.Attributes["TipoJornada"].Value))
                    ReportarRegla(82);
            }
        }

        /// <summary>
        /// The start of the working relationship must not come after the end of the pay period. The
        /// comparison is textual, like nom_FechaPago.
        /// </summary>
        private void nom_ReceptorFechaInicioRelLaboral() {
            if (nodeNomRec.Attributes["FechaInicioRelLaboral"] != null)
                if (string.Compare(nodeNomRec.Attributes["FechaInicioRelLaboral"].Value, nodeNomina.Attributes["FechaFinalPago"].Value) > 0)
                    ReportarRegla(83);
        }

        /// <summary>
        /// Antigüedad is read after removing every "P". A value in weeks, such as "52W", must not
        /// exceed the whole weeks from the start date through FechaFinalPago inclusive. Any other
        /// value is split into year, month and day parts and must land exactly on FechaFinalPago. A
        /// missing FechaInicialRelLaboral is treated as DateTime.MinValue.
        /// </summary>
        private void nom_ReceptorAntigüedad() {
            if (nodeNomRec.Attributes["Antigüedad"] != null) {
                DateTime FechaInicioRelLaboral;
                if (nodeNomRec.Attributes["FechaInicioRelLaboral"] != null)
                    FechaInicioRelLaboral = Convert.ToDateTime(nodeNomRec.Attributes["FechaInicioRelLaboral"].Value);
                else
                    FechaInicioRelLaboral = DateTime.MinValue;

                DateTime FechaFinalPago = Convert.ToDateTime(nodeNomina.Attributes["FechaFinalPago"].Value);
                string Antigüedad = nodeNomRec.Attributes["Antigüedad"].Value.Replace("P", "");

                if (RegexValido(Antigüedad, @"[1-9][0-9]{0,3}W")) {
                    // Adding 1 makes the count inclusive. From 2020-01-01 to 2020-12-29 TotalDays
                    // is 363, so days is 364, Math.Floor(364/7) is 52, and "52W" passes while
                    // "53W" reports 84.
                    double days = (FechaFinalPago - FechaInicioRelLaboral).TotalDays + 1;
                    if (Convert.ToDouble(Antigüedad.Replace("W", "")) > Math.Floor(days / 7))
                        ReportarRegla(84);
                } else {
                    int _day = 0, _month = 0, _year = 0;
                    // Each Regex.Match is unanchored and returns an empty string when that part is
                    // missing, which leaves that component at zero.
                    string _dia = Regex.Match(Antigüedad, @"([1-9]|[12][0-9]|3[01])D").Value.Replace("D", "");
                    string _mes = Regex.Match(Antigüedad, @"([1-9]|1[012])M").Value.Replace("M", "");
                    string _año = Regex.Match(Antigüedad, @"[1-9][0-9]?Y").Value.Replace("Y", "");

                    if (!string.IsNullOrEmpty(_dia))
                        _day = Convert.ToInt16(_dia);
                    if (!string.IsNullOrEmpty(_mes))
                        _month = Convert.ToInt16(_mes);
                    if (!string.IsNullOrEmpty(_año))
                        _year = Convert.ToInt16(_año);

                    // Subtracting one day makes the span inclusive. For "P1Y2M3D" starting
                    // 2020-01-01, the steps give 2021-01-01, then 2021-03-01, then 2021-03-03,
                    // which must equal FechaFinalPago. For "P1Y", the zero days give AddDays(-1),
                    // so the result is 2020-12-31.
                    var fechaCalculada = FechaInicioRelLaboral.AddYears(_year).AddMonths(_month).AddDays(_day - 1);
                    if (fechaCalculada != FechaFinalPago)
                        ReportarRegla(85);
                }
            }
        }

        /// <summary>
        /// TipoRegimen must be in the catalog. Its range must also fit TipoContrato: contracts
        /// matching 0[1-8] need a regimen matching 0[2-4], and contracts matching 09 or two digits
        /// from 10 need a regimen matching 0[5-9] or two digits.
        /// </summary>
        private void nom_ReceptorTipoRegimen() {
            XmlAttribute attTipoRegimen = nodeNomRec.Attributes["TipoRegimen"];
            if (!this.catTipoRegimen(attTipoRegimen.Value))
                ReportarRegla(86);
            if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, "0[1-8]") && !RegexValido(attTipoRegimen.Value, "0[2-4]"))
                ReportarRegla(87);
            if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, "09|[1-9][0-9]") && !RegexValido(attTipoRegimen.Value, "0[5-9]|[1-9][0-9]"))
                ReportarRegla(88);
        }

        private void nom_ReceptorRiesgoPuesto() {
            if (nodeNomRec.Attributes["RiesgoPuesto"] != null && !this.catRiesgoPuesto(nodeNomRec.Attributes["RiesgoPuesto"].Value))
                ReportarRegla(89);
        }

        private void nom_ReceptorPeriodicidadPago() {
            if (!this.catPeriodicidadPago(nodeNomRec.Attributes["PeriodicidadPago"].Value))
                ReportarRegla(90);
        }

        private void nom_ReceptorBanco() {
            if (nodeNomRec.Attributes["Banco"] != null) {
                if (!this.catBanco(nodeNomRec.Attributes["Banco"].Value))
                    ReportarRegla(91);
            }
        }

        /// <summary>
        /// The account length decides the rule. 18 characters is treated as a CLABE, which must
        /// pass VerificarDigitoControlCLABE and must not carry Banco. Lengths 10, 11 and 16 require
        /// Banco, and any other length reports 92.
        /// </summary>
        private void nom_ReceptorCuentaBancaria() {
            XmlAttribute attCuentaBancaria = nodeNomRec.Attributes["CuentaBancaria"];
            if (attCuentaBancaria != null) {
                switch (attCuentaBancaria.Value.Length) {
                    case 10:
                    case 11:
                    case 16:
                    case 18:
                        if (attCuentaBancaria.Value.Length == 18) {
                            if (nodeNomRec.Attributes["Banco"] != null)
                                ReportarRegla(93);
                            if (!VerificarDigitoControlCLABE(attCuentaBancaria.Value))
                                ReportarRegla(94);

                        } else if (nodeNomRec.Attributes["Banco"] == null)
                            ReportarRegla(95);
                        break;
                    default:
                        ReportarRegla(92);
                        break;

                }
            }
        }

        /// <summary>
        /// The state code is checked against the catEstado catalog for the country code "MEX".
        /// </summary>
        private void nom_ReceptorClaveEntFed() {
            if (!this.catEstado(nodeNomRec.Attributes["ClaveEntFed"].Value, "MEX"))
                ReportarRegla(96);
        }

        /// <summary>
        /// When the emitter's registry text contains "Subcontratacion", at least one
        /// SubContratacion node is required. Each node's RfcLabora is looked up separately, and the
        /// PorcentajeTiempo values must total exactly 100. For example, 60 + 40 passes, while three
        /// nodes of 33.33 sum to 99.99 and report 98.
        /// </summary>
        private void nom_ReceptorSubContratacion() {
            XmlNodeList nodesSubContratacion = nodeNomRec.SelectNodes("nomina12:SubContratacion", this.cfdiNS);
            if (leyendaRfcEmisor.Contains("Subcontratacion")) {
                if (nodesSubContratacion.Count == 0)
                    ReportarRegla(20);
            }
            if (nodesSubContratacion.Count > 0) {
                decimal porcentajeTiempo = default;
                foreach (XmlNode nodeSubContratacion in nodesSubContratacion) {
                    if (!ConsultaRFCInscrito(nodeSubContratacion.Attributes["RfcLabora"].Value).Contains("Inscrito"))
                        ReportarRegla(97);
                    porcentajeTiempo += Convert.ToDecimal(nodeSubContratacion.Attributes["PorcentajeTiempo"].Value);
                }
                if (porcentajeTiempo != 100)
                    ReportarRegla(98);
            }
        }

        /// <summary>
        /// Fills the shared decTotal fields that the later percepción methods compare against, so
        /// it must run before them. Absent subtotals keep their earlier values, while TotalGravado
        /// and TotalExento are required. It also checks that subtotals equal gravado plus exento.
        /// For example, sueldos 1000 plus separación 300 must equal gravado 1100 plus exento 200.
        /// </summary>
        private void nom_LeerTotalesPercepciones() {
            if (nodeNomPer != null) {
                if (nodeNomPer.Attributes["TotalSueldos"] != null)
                    decTotalSueldos = Convert.ToDecimal(nodeNomPer.Attributes["TotalSueldos"].Value);
                if (nodeNomPer.Attributes["TotalSeparacionIndemnizacion"] != null)
                    decTotalSeparacionIndemnizacion = Convert.ToDecimal(nodeNomPer.Attributes["TotalSeparacionIndemnizacion"].Value);
                if (nodeNomPer.Attributes["TotalJubilacionPensionRetiro"] != null)
                    decTotalJubilacionPensionRetiro = Convert.ToDecimal(nodeNomPer.Attributes["TotalJubilacionPensionRetiro"].Value);
                decTotalGravado = Convert.ToDecimal(nodeNomPer.Attributes["TotalGravado"].Value);
                decTotalExento = Convert.ToDecimal(nodeNomPer.Attributes["TotalExento"].Value);

                if (decTotalSueldos + decTotalSeparacionIndemnizacion + decTotalJubilacionPensionRetiro != decTotalGravado + decTotalExento)
                    ReportarRegla(99);

                string tipoPercepcion = "";
                decimal importeGravado, importeExento;
                foreach (XmlNode nodePercepcion in nodeNomPer.SelectNodes("nomina12:Percepcion", this.cfdiNS)) {
                    tipoPercepcion = nodePercepcion.Attributes["TipoPercepcion"].Value;
                    importeGravado = Convert.ToDecimal(nodePercepcion.Attributes["ImporteGravado"].Value);
                    importeExento = Convert.ToDecimal(nodePercepcion.Attributes["ImporteExento"].Value);
                    // A percepción whose gravado and exento are both zero reports 105. The catalog
                    // check runs independently of that result.
                    if (importeGravado + importeExento == 0)
                        ReportarRegla(105);
                    if (!this.catTipoPercepcion(tipoPercepcion))
                        ReportarRegla(106);
                }
            }
        }

        /// <summary>
        /// The XPath predicate excludes the separación types (022, 023, 025) and the jubilación
        /// types (039, 044), so every other percepción, including 045, counts toward sueldos. The
        /// three TotalX methods therefore split the percepciones without overlap.
        /// </summary>
        private void nom_PercepcionesTotalSueldos() {
            if (nodeNomPer == null)
                return;

            string str = "[@TipoPercepcion != '022' and @TipoPercepcion != '023' and @TipoPercepcion != '025' and @TipoPercepcion != '039' and  @TipoPercepcion != '044']";
            XmlNodeList nodesPercepcion = nodeNomPer.SelectNodes("nomina12:Percepcion" + str, this.cfdiNS);
            if (nodesPercepcion.Count > 0) {

                var sumGravadaYExenta = nodesPercepcion.Cast<XmlNode>()
                .Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture) + decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture))
                .Sum();

                // decTotalSueldos comes from nom_LeerTotalesPercepciones. If that method has not
                // run, the field is compared at its prior value.
                if (decTotalSueldos != sumGravadaYExenta)
                    ReportarRegla(100);
                if (nodeNomPer.Attributes["TotalSueldos"] == null)
                    ReportarRegla(107);
            }
        }

        /// <summary>
        /// Covers types 022, 023 and 025. When any exist, their gravado plus exento must equal
        /// decTotalSeparacionIndemnizacion. Both the TotalSeparacionIndemnizacion attribute and the
        /// SeparacionIndemnizacion node are required, each reporting 108 when missing, so both can
        /// report.
        /// </summary>
        private void nom_PercepcionesTotalSeparacionIndemnizacion() {
            if (nodeNomPer == null)
                return;

            string str = "[@TipoPercepcion = '022' or @TipoPercepcion = '023' or @TipoPercepcion = '025']";
            XmlNodeList nodesPercepcion = nodeNomPer.SelectNodes("nomina12:Percepcion" + str, this.cfdiNS);
            XmlNode nodeSeparacionIndemnizacion = nodeNomPer.SelectSingleNode("nomina12:SeparacionIndemnizacion", this.cfdiNS);
            if (nodesPercepcion.Count > 0) {

                var sumGravadaYExenta = nodesPercepcion.Cast<XmlNode>()
                .Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture) + decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture))
                .Sum();

                if (decTotalSeparacionIndemnizacion != sumGravadaYExenta)
                    ReportarRegla(101);
                if (nodeNomPer.Attributes["TotalSeparacionIndemnizacion"] == null)
                    ReportarRegla(108);
                if (nodeSeparacionIndemnizacion == null)
                    ReportarRegla(108);
            }
        }

        /// <summary>
        /// Covers types 039 and 044. When any exist, their gravado plus exento must equal
        /// decTotalJubilacionPensionRetiro, and both the total attribute and the
        /// JubilacionPensionRetiro node are required. Having 039 and 044 together reports 135.
        /// </summary>
        private void nom_PercepcionesTotalJubilacionPensionRetiro() {
            string str = "[@TipoPercepcion = '039' or @TipoPercepcion = '044']";
            if (nodeNomPer == null)
                return;

            XmlNodeList nodesPercepcion = nodeNomPer.SelectNodes("nomina12:Percepcion" + str, this.cfdiNS);
            XmlNode nodeJubilacionPension = nodeNomPer.SelectSingleNode("nomina12:JubilacionPensionRetiro", this.cfdiNS);
            if (nodesPercepcion.Count > 0) {
                var sumGravadaYExenta = nodesPercepcion.Cast<XmlNode>()
                .Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture) + decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture))
                .Sum();

                if (decTotalJubilacionPensionRetiro != sumGravadaYExenta)
                    ReportarRegla(102);
                if (nodeNomPer.Attributes["TotalJubilacionPensionRetiro"] == null)
                    ReportarRegla(109);
                if (nodeJubilacionPension == null)
                    ReportarRegla(109);

                XmlNodeList nodesPercepcionJubilacion = nodeNomPer.SelectNodes("nomina12:Percepcion[@TipoPercepcion = '039']", this.cfdiNS);
                XmlNodeList nodesPercepcionPension = nodeNomPer.SelectNodes("nomina12:Percepcion[@TipoPercepcion = '044']", this.cfdiNS);
                if (nodesPercepcionJubilacion.Count > 0 && nodesPercepcionPension.Count > 0)
                    ReportarRegla(135);

                if (nodeJubilacionPension != null) {
                    if (nodesPercepcionJubilacion.Count > 0) {
                        // For type 039, the node must have TotalUnaExhibicion, and must have
                        // neither TotalParcialidad nor MontoDiario. Any other combination reports
                        // both 110 and 119.
                        if (!(nodeJubilacionPension.Attributes["TotalUnaExhibicion"] != null && nodeJubilacionPension.Attributes["TotalParcialidad"] == null) || nodeJubilacionPension.Attributes["MontoDiario"] != null) {
                            ReportarRegla(110);
                            ReportarRegla(119);
                        }
                    }

                    if (nodesPercepcionPension.Count > 0) {
                        // For type 044 the requirement is the reverse of 039: TotalParcialidad and
                        // MontoDiario must be present and TotalUnaExhibicion absent. Any other
                        // combination reports both 111 and 120.
                        if (!(nodeJubilacionPension.Attributes["TotalUnaExhibicion"] == null && nodeJubilacionPension.Attributes["TotalParcialidad"] != null) || nodeJubilacionPension.Attributes["MontoDiario"] == null) {
                            ReportarRegla(111);
                            ReportarRegla(120);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums ImporteGravado over every percepción, with no type filter, and compares the result
        /// with decTotalGravado from nom_LeerTotalesPercepciones.
        /// </summary>
        private void nom_PercepcionesTotalGravado() {
            if (nodeNomPer == null)
                return;

            decimal sumGravada = nodeNomPer.SelectNodes("nomina12:Percepcion", this.cfdiNS).Cast<XmlNode>()
                .Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture))
                .Sum();

            if (decTotalGravado != sumGravada)
                ReportarRegla(103);
        }

        /// <summary>
        /// The counterpart of nom_PercepcionesTotalGravado for ImporteExento against
        /// decTotalExento.
        /// </summary>
        private void nom_PercepcionesTotalExento() {
            if (nodeNomPer == null)
                return;

            decimal sumExenta = nodeNomPer.SelectNodes("nomina12:Percepcion", this.cfdiNS).Cast<XmlNode>()
                .Select(per => decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture))
                .Sum();
            if (decTotalExento != sumExenta)
                ReportarRegla(104);
        }

        /// <summary>
        /// Type 045 percepciones and AccionesOTitulos children must pair both ways. A 045 without
        /// the child reports 112, and a child under any other type reports 113. The count checks
        /// and the per-node loops can report the same rule more than once for one document.
        /// </summary>
        private void nom_PercepcionesAccionesOTitulos() {
            string str = "[@TipoPercepcion = '045']";
            if (nodeNomPer == null)
                return;

            XmlNodeList nodesAccionesOTitulos = nodeNomPer.SelectNodes("nomina12:Percepcion/nomina12:AccionesOTitulos", this.cfdiNS);
            XmlNodeList nodesPercepcion = nodeNomPer.SelectNodes("nomina12:Percepcion" + str, this.cfdiNS);
            if (nodesAccionesOTitulos.Count == 0 && nodesPercepcion.Count > 0)
                ReportarRegla(112);
            if (nodesAccionesOTitulos.Count > 0 && nodesPercepcion.Count == 0)
                ReportarRegla(113);

            foreach (XmlNode nodePercepcion in nodesPercepcion) {
                if (nodePercepcion.SelectSingleNode("nomina12:AccionesOTitulos", this.cfdiNS) == null)
                    ReportarRegla(112);
            }
            foreach (XmlNode nodeAccionesOTitulos in nodesAccionesOTitulos) {
                if (nodeAccionesOTitulos.ParentNode.Attributes["TipoPercepcion"].Value != "045")
                    ReportarRegla(113);
            }
        }
        
    }
}
