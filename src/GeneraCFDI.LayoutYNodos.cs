/*
 * Turns a line-based layout into the start of a CFDI 3.3 document written through a shared
 * XmlTextWriter, closes the nodes that concepts and complements leave open, and offers helpers
 * that read or change one attribute in an XML string or check RFC, CURP, postal code and seniority
 * values. LeerLayout leaves the root and the last Concepto open so later writers can append
 * complements on the same writer, and CerrarNodosComplemento must run before the root is closed so
 * every open element ends in the right order. Failures go to _codigoError and _mensajeError, which
 * later steps check instead of catching exceptions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        /// <summary>
        /// True while cfdi:Conceptos and a cfdi:Concepto are open on the writer;
        /// CerrarNodosComplemento closes both and clears it.
        /// </summary>
        private bool _agregadoConceptos;

        #region Propiedades
        /// <summary>
        /// Read-only views of the results; callers check CodigoError and MensajeError after each
        /// public step.
        /// </summary>
        public string XML { get { return _xml; } }
        public int CodigoError { get { return _codigoError; } }
        public string MensajeError { get { return _mensajeError; } }
        public string CadenaOriginal { get { return _cadenaOriginal; } }
        public string CadenaTimbre { get { return _cadenaTimbre; } }
        #endregion

        #region Layout
        /// <summary>
        /// Lee el layout: un nodo por línea (Comprobante, Emisor, Receptor o Concepto) y sus campos
        /// Atributo=Valor separados por '|'. El último Concepto queda abierto para su
        /// ComplementoConcepto.
        /// </summary>
        private void LeerLayout(string layout, string certificadoBase64)
        {
            // The certificate is checked first because the Comprobante node needs its number and
            // base64 body; on failure nothing is written and no new writer is created.
            validaCertificado(certificadoBase64);
            if (_mensajeError != "")
                return;
            // Each call starts a new in-memory document; elements stay open across calls, and
            // GenerarXMLBase64 later ends the root on this writer and parses _memory.
            _memory = new MemoryStream();
            _xmlWrite = new XmlTextWriter(_memory, Encoding.UTF8);
            // Sin espacios de nombres el escritor acepta los nombres con prefijo y los atributos
            // xmlns que escriben los complementos.
            _xmlWrite.Namespaces = false;
            _xmlWrite.WriteStartDocument();
            // Blank lines are skipped; the first '|' field names the node and every later field is
            // one of its attributes.
            foreach (string linea in layout.Split(_separadores, StringSplitOptions.RemoveEmptyEntries))
            {
                if (linea.Trim() == "")
                    continue;
                // Example: the line 'Emisor|Rfc=ABC|Nombre=X' gives campos {Emisor, Rfc=ABC,
                // Nombre=X} and writes <cfdi:Emisor Rfc="ABC" Nombre="X" />.
                string[] campos = linea.Split('|');
                string nodo = campos[0].Trim();
                switch (nodo)
                {
                    // Comprobante opens the root with its namespace declarations; it has to be the
                    // first line, since every later node is written inside whatever element is
                    // still open.
                    case "Comprobante":
                        _xmlWrite.WriteStartElement("cfdi:Comprobante");
                        _xmlWrite.WriteAttributeString("xmlns:cfdi", "http://www.sat.gob.mx/cfd/3");
                        _xmlWrite.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd");
                        break;
                    case "Emisor":
                    case "Receptor":
                        _xmlWrite.WriteStartElement("cfdi:" + nodo);
                        break;
                    // Each new Concepto closes the previous one, or opens the cfdi:Conceptos
                    // wrapper the first time; Emisor and Receptor lines must come before any
                    // Concepto, or they would be written inside the open Concepto.
                    case "Concepto":
                        if (_agregadoConceptos)
                            _xmlWrite.WriteEndElement();
                        else
                            _xmlWrite.WriteStartElement("cfdi:Conceptos");
                        _agregadoConceptos = true;
                        _xmlWrite.WriteStartElement("cfdi:Concepto");
                        break;
                    default:
                        // An unknown node name stops reading with code 508 and leaves the writer
                        // in the middle of the document.
                        _codigoError = 508;
                        _mensajeError = "Error en el layout: el nodo '" + nodo + "' no es válido.";
                        return;
                }
                for (int i = 1; i < campos.Length; i++)
                {
                    int igual = campos[i].IndexOf('=');
                    // A field with no '=' (-1) or with '=' first (0) has no attribute name and
                    // stops with code 508; only the name is trimmed, and everything after the
                    // first '=' is the value, so 'A=b=c' writes A="b=c".
                    if (igual < 1)
                    {
                        _codigoError = 508;
                        _mensajeError = "Error en el layout: el campo '" + campos[i] + "' del nodo " + nodo + " no tiene la forma Atributo=Valor.";
                        return;
                    }
                    _xmlWrite.WriteAttributeString(campos[i].Substring(0, igual).Trim(), campos[i].Substring(igual + 1));
                }
                // The certificate attributes go after the layout's own while the start tag still
                // accepts attributes; Comprobante and Concepto stay open for the nodes that
                // follow, while Emisor and Receptor close at once.
                if (nodo == "Comprobante")
                {
                    _xmlWrite.WriteAttributeString("NoCertificado", _noCert);
                    _xmlWrite.WriteAttributeString("Certificado", _base64Cert);
                }
                else if (nodo != "Concepto")
                    _xmlWrite.WriteEndElement();
            }
        }

        /// <summary>
        /// Lee el certificado y guarda su número: los bytes del número de serie son dígitos ASCII.
        /// </summary>
        private void validaCertificado(string certificadoBase64)
        {
            // Any exception, such as invalid base64 or bytes that are not a certificate, is
            // reported as code 503.
            try
            {
                X509Certificate2 certificado = new X509Certificate2(Convert.FromBase64String(certificadoBase64));
                // Validity is compared with the local clock; outside the window the method stops
                // with code 504 and leaves _base64Cert and _noCert unchanged.
                if (DateTime.Now < certificado.NotBefore || DateTime.Now > certificado.NotAfter)
                {
                    _codigoError = 504;
                    _mensajeError = "El certificado no está vigente: su vigencia es del " + certificado.NotBefore + " al " + certificado.NotAfter;
                    return;
                }
                // The body stored for the Certificado attribute is re-encoded from RawData.
                _base64Cert = Convert.ToBase64String(certificado.RawData);
                string serie = certificado.SerialNumber;
                _noCert = "";
                // SerialNumber is a hex string; each pair of hex digits becomes one character, so
                // '3031' gives '01', and an odd final digit is dropped because the loop needs two
                // characters.
                for (int i = 0; i + 1 < serie.Length; i += 2)
                    _noCert += (char)Convert.ToByte(serie.Substring(i, 2), 16);
            }
            catch (Exception e)
            {
                _codigoError = 503;
                _mensajeError = "Error al leer el certificado:" + e.Message;
            }
        }
        #endregion

        #region Cierre de nodos
        /// <summary>
        /// Cierra los nodos del último concepto antes de abrir cfdi:Complemento, y después los del
        /// complemento anterior.
        /// </summary>
        private void CerrarNodosComplemento()
        {
            // WriteEndElement always closes the innermost open element, so the third-party tax
            // groups and the nodes nested in the Concepto are closed from the inside out before
            // cfdi:Concepto and cfdi:Conceptos.
            if (_agregadoConceptos)
            {
                // Called from here, llamador is CerrarNodosComplemento, so whichever third-party
                // tax groups are open are both closed.
                cerrarNodo("nodosImpuestosTerceros");
                if (_agregadoImpuestosTerceros)
                    _xmlWrite.WriteEndElement();
                if (_agregadoTerceros)
                    _xmlWrite.WriteEndElement();
                if (_agregadoComplementoConcepto)
                    _xmlWrite.WriteEndElement();
                // cfdi:Concepto y cfdi:Conceptos
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                // Clearing the flags keeps a later call from closing these elements a second time.
                _agregadoImpuestosTerceros = _agregadoTerceros = _agregadoComplementoConcepto = _agregadoConceptos = false;
            }
            // The complement stack is closed even when no concept was open.
            CerrarNodosComprobante();
        }

        /// <summary>
        /// Cierra los nodos que el complemento anterior dejó abiertos, para que el siguiente quede
        /// como su hermano dentro de cfdi:Complemento.
        /// </summary>
        private void CerrarNodosComprobante()
        {
            // _nodoAnterior is the last complement node written, and its depth below
            // cfdi:Complemento gives the elements still open; each flag adds one more. Example:
            // 'AerolineasCargo' with _agregadoDetallista set gives 2 + 1 = 3 end tags, and a name
            // not listed counts as zero.
            int abiertos = 0;
            switch (_nodoAnterior)
            {
                case "Aerolineas":
                case "NotariosPublicos":
                case "DatosOperacion":
                case "DatosNotario":
                    abiertos = 1;
                    break;
                case "AerolineasOtrosCargos":
                case "AerolineasCargo":
                case "DescInmueble":
                case "DatosEnajenante":
                case "DatosUnEnajenante":
                case "DatosAdquiriente":
                case "DatosUnAdquiriente":
                    abiertos = 2;
                    break;
                case "DatosEnajenanteCopSC":
                case "DatosAdquirienteCopSC":
                    abiertos = 3;
                    break;
            }
            if (_agregadoTurista)
                abiertos++;
            if (_agregadoLeyendasFiscales)
                abiertos++;
            if (_agregadoDetallista)
                abiertos++;
            for (int i = 0; i < abiertos; i++)
                _xmlWrite.WriteEndElement();
            // Resetting the flags and _nodoAnterior makes a repeated call close nothing.
            _agregadoTurista = _agregadoLeyendasFiscales = _agregadoDetallista = false;
            _nodoAnterior = "";
        }

        /// <summary>
        /// "nodosImpuestosTerceros" cierra el grupo de Retenciones o Traslados de terceros que esté
        /// abierto, salvo el del mismo tipo que va a agregar quien llama.
        /// </summary>
        private void cerrarNodo(string nodo, [CallerMemberName] string llamador = "")
        {
            // Any other name does nothing.
            if (nodo != "nodosImpuestosTerceros")
                return;
            // CallerMemberName fills llamador with the calling method's name, so the group that
            // caller is about to add to stays open while the other group is closed.
            if (_agregadoRetencionesTerceros && llamador != "agregarRetencionTerceros")
            {
                _xmlWrite.WriteEndElement();
                _agregadoRetencionesTerceros = false;
            }
            if (_agregadoTrasladosTerceros && llamador != "agregarTrasladoTerceros")
            {
                _xmlWrite.WriteEndElement();
                _agregadoTrasladosTerceros = false;
            }
        }
        #endregion

        #region Lectura y escritura de valores XML
        private string LeerValorXML(string xml, string atributo, string nodo)
        {
            return leerValorXML(xml, atributo, nodo, "");
        }

        /// <summary>
        /// Lee el atributo del primer elemento con ese nombre local; con nodo "" el del primer
        /// elemento que lo tiene.
        /// </summary>
        private string leerValorXML(string xml, string atributo, string nodo, string valorPorDefecto)
        {
            XmlDocument doc = new XmlDocument();
            // The string is parsed on every call, and malformed XML throws to the caller.
            doc.LoadXml(xml);
            XmlElement elemento = BuscarElementoXML(doc, atributo, nodo);
            // A missing element or attribute gives valorPorDefecto; with a node name only its
            // first occurrence is checked, even if a later one has the attribute.
            return elemento != null && elemento.HasAttribute(atributo) ? elemento.GetAttribute(atributo) : valorPorDefecto;
        }

        /// <summary>
        /// Cambia el atributo, o lo agrega si falta (a la raíz si nodo es ""), y regresa el XML.
        /// </summary>
        private string remplazaValorXML(string xml, string atributo, string nodo, string valor)
        {
            XmlDocument doc = new XmlDocument();
            // Whitespace nodes are kept so the returned text keeps its layout apart from the
            // changed attribute.
            doc.PreserveWhitespace = true;
            doc.LoadXml(xml);
            // With a node name that is not found, the XML comes back unchanged; with nodo "" and
            // no element carrying the attribute, the attribute is added to the root.
            XmlElement elemento = BuscarElementoXML(doc, atributo, nodo) ?? (nodo == "" ? doc.DocumentElement : null);
            if (elemento != null)
                elemento.SetAttribute(atributo, valor);
            return doc.OuterXml;
        }

        private static XmlElement BuscarElementoXML(XmlDocument doc, string atributo, string nodo)
        {
            // '*' lists every element in document order and LocalName ignores the prefix, so
            // 'Emisor' matches cfdi:Emisor.
            foreach (XmlElement elemento in doc.GetElementsByTagName("*"))
                if (nodo == "" ? elemento.HasAttribute(atributo) : elemento.LocalName == nodo)
                    return elemento;
            return null;
        }
        #endregion

        #region Validaciones
        private static string FormatoNumero(double numero, int decimales)
        {
            // Fixed-point with the invariant culture, so the separator is always a period: (12.5,
            // 2) gives '12.50'.
            return numero.ToString("F" + decimales, CultureInfo.InvariantCulture);
        }

        private bool rfcValido(string rfc)
        {
            // Accepts three or four upper-case letters including & and Ñ, a YYMMDD block whose
            // month 01-12 and day 01-31 are checked separately, two letters or digits, and a final
            // digit or A.
            return Regex.IsMatch(rfc, "^[A-Z&Ñ]{3,4}[0-9]{2}(0[1-9]|1[012])(0[1-9]|[12][0-9]|3[01])[A-Z0-9]{2}[0-9A]$");
        }

        private bool curpValida(string curp)
        {
            // Upper case only: a letter, a vowel or X, two letters, a YYMMDD block, M or H, a
            // two-letter code from the fixed list, three consonants, one letter or digit and a
            // final digit.
            return Regex.IsMatch(curp, "^[A-Z][AEIOUX][A-Z]{2}[0-9]{2}(0[1-9]|1[0-2])(0[1-9]|[12][0-9]|3[01])[MH]([ABCMTZ]S|[BCJMOT]C|[CNPST]L|[GNQ]T|[GQS]R|C[MH]|[MY]N|[DH]F|NE)[B-DF-HJ-NP-TV-Z]{3}[0-9A-Z][0-9]$");
        }

        private bool CPValido(string codigoPostal)
        {
            // Exactly five digits, with nothing before or after them.
            return Regex.IsMatch(codigoPostal, "^[0-9]{5}$");
        }

        /// <summary>
        /// Regresa la Antigüedad dada; sin ella, las semanas de servicio "P{n}W" desde el inicio de
        /// la relación laboral, contando ambos días extremos.
        /// </summary>
        private string CalcularAntiguedad(string FechaInicioRelLaboral, string FechaFinalPago, string Antigüedad)
        {
            DateTime inicio;
            // A given Antigüedad is returned unchanged; an unparseable start date also returns it,
            // or "" when it is null.
            if (!String.IsNullOrEmpty(Antigüedad) || !DateTime.TryParse(FechaInicioRelLaboral, out inicio))
                return Antigüedad ?? "";
            // Both end days count: a final date 13 days after the start gives 14 days and so
            // 'P2W'; an unparseable FechaFinalPago throws from Convert.ToDateTime.
            double dias = (Convert.ToDateTime(FechaFinalPago) - inicio).TotalDays + 1;
            return "P" + Math.Floor(dias / 7) + "W";
        }
        #endregion
    }
}
