/*
 * Checks a CFDI payroll XML against numbered rules and collects the failing rules' messages in
 * MensajesError. ValidarNomina loads the catalogs and messages once, parses the XML, and stores
 * the main nodes and summed totals in shared fields. It then runs the comprobante rules for the
 * detected version. Finally it loops over each nomina12:Nomina, pointing the per-nómina fields at
 * it before running that nómina's rules. ReportarRegla appends a rule's number and message, while
 * RegexValido and the cat helpers test a value against a whole-string pattern or a catalog loaded
 * from embedded resources.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region ValidacionNomina
        /// <summary>
        /// Revisa un CFDI 3.2 o 3.3 de nómina con las reglas del SAT y regresa los mensajes de las
        /// reglas que no se cumplen, uno por línea; "" cuando se cumplen todas.
        /// </summary>
        public string ValidarNomina(string xml)
        {
            // Catalogs and rule messages load only on the first call; this Count check is what
            // keeps CargarCatalogos from adding the same names again on later calls.
            if (ListaCatalogos.Count == 0)
                CargarCatalogos();
            // ReportarRegla appends to this field, so it is cleared here to keep one call's
            // messages out of the next.
            MensajesError = "";
            XmlDocument doc = new XmlDocument();
            // Malformed XML throws XmlException here, before any rule runs or any shared field is
            // replaced.
            doc.LoadXml(xml);
            // The rule methods read these shared fields, so all of them must be set before the
            // first rule call below.
            cfdiNS = new XmlNamespaceManager(doc.NameTable);
            cfdiNS.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            cfdiNS.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
            cfdi = doc.DocumentElement;
            // Version 3.3 uses the attribute Version and 3.2 uses version; any value other than
            // 3.2 takes the 3.3 branch below.
            VersionCFDI = cfdi.Attributes["Version"] != null ? cfdi.Attributes["Version"].Value : doc.DocumentElement.GetAttribute("version");
            nodeEmi = cfdi.SelectSingleNode("cfdi:Emisor", cfdiNS);
            nodeRec = cfdi.SelectSingleNode("cfdi:Receptor", cfdiNS);
            nodeComple = cfdi.SelectSingleNode("cfdi:Complemento", cfdiNS);
            // With no payroll complement the list is empty, so both loops are skipped and only the
            // comprobante rules run.
            nodesComple = cfdi.SelectNodes("cfdi:Complemento/nomina12:Nomina", cfdiNS);

            // Las reglas del comprobante comparan con los totales de todas las nóminas.
            decTotalPercepciones = decTotalOtrosPagos = decTotalDeducciones = 0;
            // Example: two nóminas with TotalPercepciones 1000 and 500 leave decTotalPercepciones
            // at 1500 for the comprobante rules.
            foreach (XmlNode nomina in nodesComple)
            {
                decTotalPercepciones += TotalNomina(nomina, "TotalPercepciones");
                decTotalOtrosPagos += TotalNomina(nomina, "TotalOtrosPagos");
                decTotalDeducciones += TotalNomina(nomina, "TotalDeducciones");
            }
            if (VersionCFDI == "3.2")
            {
                RfcEmisor = nodeEmi.Attributes["rfc"].Value;
                // Kept in a field for the 3.2 rules that follow.
                leyendaRfcEmisor = ConsultaRFCInscrito(RfcEmisor);
                cfdi_32_EmisorRegimen();
                cfdi_32_ReceptorRFC();
                cfdi_32_ReceptorDom();
                cfdi_32_Conceptos();
                cfdi_32_Impuestos();
            }
            else
            {
                cfdi_33_Moneda();
                cfdi_33_FormaPago();
                cfdi_33_TipoDeComprobante();
                cfdi_33_EmisorRFC();
                cfdi_33_ReceptorRFC();
                cfdi_33_Conceptos();
                cfdi_33_Impuestos();
            }

            // Each pass points the shared node and total fields at one nómina, so every nom_ rule
            // sees only that nómina, and messages from several nóminas come out in document order.
            foreach (XmlNode nomina in nodesComple)
            {
                nodeNomina = nomina;
                // Sin Emisor en la nómina, sus reglas lo ven como un Emisor sin atributos.
                nodeNomEmi = nomina.SelectSingleNode("nomina12:Emisor", cfdiNS) ?? doc.CreateElement("nomina12", "Emisor", "http://www.sat.gob.mx/nomina12");
                nodeNomRec = nomina.SelectSingleNode("nomina12:Receptor", cfdiNS);
                nodeNomPer = nomina.SelectSingleNode("nomina12:Percepciones", cfdiNS);
                // These overwrite the sums from above with this nómina's own totals; after the
                // loop they hold the last nómina's values.
                decTotalPercepciones = TotalNomina(nomina, "TotalPercepciones");
                decTotalOtrosPagos = TotalNomina(nomina, "TotalOtrosPagos");
                decTotalDeducciones = TotalNomina(nomina, "TotalDeducciones");

                nom_Nomina();
                nom_TipoNomina();
                nom_FechaPago();
                nom_TotalPercepciones();
                nom_TotalDeducciones();
                nom_TotalOtrosPagos();
                nom_EmisorRFC();
                nom_EmisorCurp();
                nom_EmisorRegistroPatronal();
                nom_EmisorEntidadSNCF();
                nom_EmisorOrigenRecurso();
                nom_EmisorMontoRecursoPropio();
                nom_ReceptorTipoContrato();
                nom_ReceptorTipoJornada();
                nom_ReceptorFechaInicioRelLaboral();
                nom_ReceptorAntigüedad();
                nom_ReceptorTipoRegimen();
                nom_ReceptorRiesgoPuesto();
                nom_ReceptorPeriodicidadPago();
                nom_ReceptorBanco();
                nom_ReceptorCuentaBancaria();
                nom_ReceptorClaveEntFed();
                nom_ReceptorSubContratacion();
                nom_LeerTotalesPercepciones();
                nom_PercepcionesTotalSueldos();
                nom_PercepcionesTotalSeparacionIndemnizacion();
                nom_PercepcionesTotalJubilacionPensionRetiro();
                nom_PercepcionesTotalGravado();
                nom_PercepcionesTotalExento();
                nom_PercepcionesAccionesOTitulos();
                nom_PercepcionesHorasExtra();
                nom_PercepcionesIncapacidades();
                nom_DeduccionesTotalImpuestosRetenidos();
                nom_DeduccionesTotalOtrasDeducciones();
                nom_DeduccionesIncapacidades();
                nom_OtrosPagos();
                nom_CompensacionSaldosAFavorAño();
            }
            // Empty when no rule was reported.
            return MensajesError;
        }

        private static decimal TotalNomina(XmlNode nomina, string atributo)
        {
            // A missing attribute counts as 0; the invariant culture parses a dot decimal such as
            // 1234.50 on any machine, and non-numeric text throws FormatException.
            return nomina.Attributes[atributo] == null ? 0 : Convert.ToDecimal(nomina.Attributes[atributo].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Agrega a MensajesError el número de la regla que no se cumple y su mensaje.
        /// </summary>
        private void ReportarRegla(int regla)
        {
            // Looks up the message by its Regla attribute; with no match, only the number and a
            // colon are written on the line.
            XmlNode mensaje = MensajesErrorXml.SelectSingleNode("/Mensajes/Mensaje[@Regla='" + regla + "']");
            MensajesError += regla + ": " + (mensaje == null ? "" : mensaje.InnerText) + Environment.NewLine;
        }

        private bool RegexValido(string valor, string patron)
        {
            // The non-capturing group makes alternatives match the whole value: with patron A|B
            // the test is ^(?:A|B)$, so AX fails, while ^A|B$ would accept it.
            return Regex.IsMatch(valor, "^(?:" + patron + ")$");
        }
        #endregion

        #region Catalogos
        private void CargarCatalogos()
        {
            MensajesErrorXml.LoadXml(Properties.Resources.Leer("MensajesError.xml"));
            // The two arrays are parallel: the name at each index is both the resource loaded into
            // the document at that index and its key in ListaCatalogos, so they must keep the same
            // order and length.
            string[] nombres = { "c_Banco", "c_Estado", "c_OrigenRecurso", "c_PeriodicidadPago", "c_RegimenFiscal", "c_RiesgoPuesto", "c_TipoContrato", "c_TipoDeduccion", "c_TipoHoras", "c_TipoIncapacidad", "c_TipoJornada", "c_TipoNomina", "c_TipoOtroPago", "c_TipoPercepcion", "c_TipoRegimen" };
            XmlDocument[] catalogos = { BancoXml, EstadoXml, OrigenRecursoXml, PeriodicidadPagoXml, RegimenFiscalXml, RiesgoPuestoXml, TipoContratoXml, TipoDeduccionXml, TipoHorasXml, TipoIncapacidadXml, TipoJornadaXml, TipoNominaXml, TipoOtroPagoXml, TipoPercepcionXml, TipoRegimenXml };
            for (int i = 0; i < nombres.Length; i++)
            {
                // Loads into the existing document fields that the cat helpers read, so those
                // documents are filled in place rather than replaced.
                catalogos[i].LoadXml(Properties.Resources.Leer(nombres[i] + ".xml"));
                ListaCatalogos.Add(nombres[i], catalogos[i]);
            }
        }

        /// <summary>
        /// Busca la clave en el catálogo; con atributo, la clave debe tener además ese valor en él.
        /// </summary>
        private static bool EnCatalogo(XmlDocument catalogo, string clave, string atributo = null, string valor = null)
        {
            // Linear scan of the root's children; foreach casts each one to XmlElement, so a
            // catalog root must hold only elements.
            foreach (XmlElement c in catalogo.DocumentElement.ChildNodes)
                if (c.GetAttribute("c") == clave && (atributo == null || c.GetAttribute(atributo) == valor))
                    return true;
            return false;
        }

        private bool catBanco(string clave) { return EnCatalogo(BancoXml, clave); }
        /// <summary>
        /// A state matches only when its p attribute equals pais as well as its key matching.
        /// </summary>
        private bool catEstado(string clave, string pais) { return EnCatalogo(EstadoXml, clave, "p", pais); }
        private bool catOrigenRecurso(string clave) { return EnCatalogo(OrigenRecursoXml, clave); }
        private bool catPeriodicidadPago(string clave) { return EnCatalogo(PeriodicidadPagoXml, clave); }
        private bool catRegimenFiscal(string clave) { return EnCatalogo(RegimenFiscalXml, clave); }
        /// <summary>
        /// Accepts a regime only when its m attribute is Sí; the f variant below checks f the same
        /// way.
        /// </summary>
        private bool catRegimenFiscalPerMoral(string clave) { return EnCatalogo(RegimenFiscalXml, clave, "m", "Sí"); }
        private bool catRegimenFiscalPerFisica(string clave) { return EnCatalogo(RegimenFiscalXml, clave, "f", "Sí"); }
        private bool catRiesgoPuesto(string clave) { return EnCatalogo(RiesgoPuestoXml, clave); }
        private bool catTipoContrato(string clave) { return EnCatalogo(TipoContratoXml, clave); }
        private bool catTipoDeduccion(string clave) { return EnCatalogo(TipoDeduccionXml, clave); }
        private bool catTipoHoras(string clave) { return EnCatalogo(TipoHorasXml, clave); }
        private bool catTipoIncapacidad(string clave) { return EnCatalogo(TipoIncapacidadXml, clave); }
        private bool catTipoJornada(string clave) { return EnCatalogo(TipoJornadaXml, clave); }
        private bool catTipoNomina(string clave) { return EnCatalogo(TipoNominaXml, clave); }
        private bool catTipoOtroPago(string clave) { return EnCatalogo(TipoOtroPagoXml, clave); }
        private bool catTipoPercepcion(string clave) { return EnCatalogo(TipoPercepcionXml, clave); }
        private bool catTipoRegimen(string clave) { return EnCatalogo(TipoRegimenXml, clave); }
        #endregion
    }
}
