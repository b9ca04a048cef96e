/*
 * Finishes and seals the CFDI built on the shared writer, reseals existing XML, derives the
 * original chain through XSLT and the timbre chain, and supplies the QR image and amount in words
 * that the PDF uses. GenerarXMLBase64 closes the open nodes, adds the payroll addenda and
 * complement, parses the result, builds the original chain from the parsed document, signs it
 * through LlavePrivada and writes Sello into _xml. Each public step returns at once when
 * _mensajeError is already set, so the first failure stops the chain and stays in _codigoError and
 * _mensajeError.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Drawing;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using CYVEVIK.DalviNia;
using CrystalDecisions.CrystalReports.Engine;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region
        private DataSet AgregaNominaID(DataSet objDataSet, string NombreTabla, string TablaPadre, string ColumnaID)
        {
            // Only when the child table was read; the parent table is then expected with the
            // ColumnaID and Nomina_Id columns.
            if (objDataSet.Tables.Contains(NombreTabla))
            {
                objDataSet.Tables[NombreTabla].Columns.Add("Nomina_Id");
                // For every parent row, each child row with the same ColumnaID value takes that
                // parent's Nomina_Id; e.g. Percepcion rows with Percepciones_Id 0 take the
                // Nomina_Id of the Percepciones row whose Percepciones_Id is 0. The nested loops
                // cost parents times children.
                for (int i = 0; i < objDataSet.Tables[TablaPadre].Rows.Count; i++)
                {
                    string idPadre = objDataSet.Tables[TablaPadre].Rows[i][ColumnaID].ToString();
                    string nominaId = objDataSet.Tables[TablaPadre].Rows[i]["Nomina_Id"].ToString();
                    for (int j = 0; j < objDataSet.Tables[NombreTabla].Rows.Count; j++)
                    {
                        if (objDataSet.Tables[NombreTabla].Rows[j][ColumnaID].ToString() == idPadre)
                            objDataSet.Tables[NombreTabla].Rows[j]["Nomina_Id"] = nominaId;
                    }
                }
            }
            return objDataSet;
        }
        /// <summary>
        /// Funcion para convertir un stream en arreglo de bytes
        /// </summary>
        /// <param name="input">StreamPdf</param>
        /// <returns></returns>
        private static byte[] ReadFully(Stream input)
        {
            // Reads from the stream's current position in 16 KB chunks until Read returns 0, then
            // returns everything gathered.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Funcion para generar el CodeQr
        /// </summary>
        /// <returns>ByteArray de la imagen</returns>
        public byte[] GenerarQrCode()
        {
            // Only stamped XML, found by the TimbreFiscalDigital tag in _xmlTimbrado, gets a code;
            // otherwise code 500 and null.
            if (_xmlTimbrado.Contains("<tfd:TimbreFiscalDigital"))
            {
                // The version is found by a text search for Version="3.3"; this branch reads
                // capitalized attribute names and the other branch lower-case ones.
                if (_xmlTimbrado.Contains("Version=\"3.3\""))
                {
                    string rfcEmisor = LeerValorXML(_xmlTimbrado, "Rfc", "Emisor");
                    string rfcReceptor = LeerValorXML(_xmlTimbrado, "Rfc", "Receptor");
                    double total = double.Parse(LeerValorXML(_xmlTimbrado, "Total", "Comprobante"));
                    string uuid = LeerValorXML(_xmlTimbrado, "UUID", "TimbreFiscalDigital");

                    // A _sello already set by GenerarSello takes precedence; only when it is empty
                    // is the Sello attribute read from the XML.
                    if (_sello == null || _sello == "")
                        _sello = LeerValorXML(_xmlTimbrado, "Sello", "Comprobante");

                    // The last eight characters of the seal go into the code, so the seal must
                    // have at least eight.
                    string sello = _sello.Substring(_sello.Length - 8, 8);
                    string total_ = NumeroConDecimales(total, 6).Trim();
                    // The total is written with six decimals and zero-padded to 17 characters:
                    // 1234.5 gives '1234.500000', then '0000001234.500000'.
                    total_ = total_.Trim().PadLeft(17, '0');
                    // The 3.3 text is the verification address followed by the id, fe, re, rr and
                    // tt parameters.
                    string PlainStringQr = "https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?id=" + uuid + "&fe=" + sello + "&re=" + rfcEmisor + "&rr=" + rfcReceptor + "&tt=" + total_;

                    return ConvertirQrCode(PlainStringQr);
                }
                else
                {
                    string rfcEmisor = LeerValorXML(_xmlTimbrado, "rfc", "Emisor");
                    string rfcReceptor = LeerValorXML(_xmlTimbrado, "rfc", "Receptor");
                    double total = double.Parse(LeerValorXML(_xmlTimbrado, "total", "Comprobante"));
                    string uuid = LeerValorXML(_xmlTimbrado, "UUID", "TimbreFiscalDigital");

                    if (_sello == null || _sello == "")
                        _sello = LeerValorXML(_xmlTimbrado, "sello", "Comprobante");

                    string sello = _sello.Substring(_sello.Length - 8, 8);
                    string total_ = NumeroConDecimales(total, 6).Trim();
                    total_ = total_.Trim().PadLeft(17, '0');
                    // The older form carries only the emitter RFC, receiver RFC, total and UUID.
                    string PlainStringQr = "?re=" + rfcEmisor + "&rr=" + rfcReceptor + "&tt=" + total_ + "&id=" + uuid;

                    return ConvertirQrCode(PlainStringQr);
                }
            }
            else
            {
                _codigoError = 500;
                _mensajeError = "El XML no está timbrado";
                return null;
            }
        }
        /// <summary>
        /// Convierte un texto a código QrCode
        /// </summary>
        /// <param name="strQrCode">Texto a convertir a imagen</param>
        /// <returns>ByteArray</returns>
        public byte[] ConvertirQrCode(string strQrCode)
        {
            try
            {
                // High error correction, a fixed 400-pixel image with no quiet zone, black on
                // white, encoded as JPEG; any failure gives code 500 and null.
                QrEncoder encoder = new QrEncoder(ErrorCorrectionLevel.H);
                ISizeCalculation size = new FixedCodeSize(400, QuietZoneModules.Zero);
                QrCode codigo = encoder.Encode(strQrCode);
                GraphicsRenderer renderer = new GraphicsRenderer(size, System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
                MemoryStream msGR = new MemoryStream();
                renderer.WriteToStream(codigo.Matrix, System.Drawing.Imaging.ImageFormat.Jpeg, msGR);
                return msGR.ToArray();
            }
            catch (Exception ex)
            {
                _codigoError = 500;
                _mensajeError = "Error al generar el QrCode: " + ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Genera archivo del Qr Code
        /// </summary>
        /// <param name="ArchivoQrCode">Ruta del nomnbre de archivo</param>
        public void GenerarQrCodeArchivo(string ArchivoQrCode)
        {
            byte[] array = GenerarQrCode();
            // Nothing is written when no code was produced; the reason is then in _mensajeError.
            if (array != null)
                File.WriteAllBytes(ArchivoQrCode, array);
        }
        /// <summary>
        /// Convierte un número decimal en caracteres
        /// </summary>
        /// <param name="numero">Número a convertir en caracteres</param>
        /// <param name="digitos">Cantidad de digitos</param>
        /// <returns></returns>
        private string NumeroConDecimales(double numero, int digitos)
        {
            string strImporte;
            string ceros = "";
            for (int i = 0; i < digitos; i++)
            {
                ceros += "0";
            }
            // Builds a pattern with 'digitos' zeros, e.g. '{0:0.000000}' for 6, which rounds to
            // that many decimals in the current culture; 0.5 gives '0.500000'.
            strImporte = string.Format("{0:0." + ceros + "}", numero);
            return strImporte;
        }
        public string NumeroALetras(Double Importe, string Moneda)
        {
            try
            {
                // UNIDADES is shifted by one: index n+1 holds the word for n, so index 1 is the
                // empty word for zero and index 22, 'VEINTIUN', is 21.
                String[] UNIDADES = new String[31];
                UNIDADES[1] = "";
                UNIDADES[2] = "UN";
                UNIDADES[3] = "DOS";
                UNIDADES[4] = "TRES";
                UNIDADES[5] = "CUATRO";
                UNIDADES[6] = "CINCO";
                UNIDADES[7] = "SEIS";
                UNIDADES[8] = "SIETE";
                UNIDADES[9] = "OCHO";
                UNIDADES[10] = "NUEVE";
                UNIDADES[11] = "DIEZ";
                UNIDADES[12] = "ONCE";
                UNIDADES[13] = "DOCE";
                UNIDADES[14] = "TRECE";
                UNIDADES[15] = "CATORCE";
                UNIDADES[16] = "QUINCE";
                UNIDADES[17] = "DIECISEIS";
                UNIDADES[18] = "DIECISIETE";
                UNIDADES[19] = "DIECIOCHO";
                UNIDADES[20] = "DIECINUEVE";
                UNIDADES[21] = "VEINTE";
                UNIDADES[22] = "VEINTIUN";
                UNIDADES[23] = "VEINTIDOS";
                UNIDADES[24] = "VEINTITRES";
                UNIDADES[25] = "VEINTICUATRO";
                UNIDADES[26] = "VEINTICINCO";
                UNIDADES[27] = "VEINTISEIS";
                UNIDADES[28] = "VEINTISIETE";
                UNIDADES[29] = "VEINTIOCHO";
                UNIDADES[30] = "VEINTINUEVE";
                String[] DECENAS = new String[10];
                DECENAS[1] = " ";
                DECENAS[2] = " ";
                DECENAS[3] = "TREINTA";
                DECENAS[4] = "CUARENTA";
                DECENAS[5] = "CINCUENTA";
                DECENAS[6] = "SESENTA";
                DECENAS[7] = "SETENTA";
                DECENAS[8] = "OCHENTA";
                DECENAS[9] = "NOVENTA";
                String[] CENTENAS = new String[10];
                CENTENAS[1] = "CIEN";
                CENTENAS[2] = "DOSCIENTOS";
                CENTENAS[3] = "TRESCIENTOS";
                CENTENAS[4] = "CUATROCIENTOS";
                CENTENAS[5] = "QUINIENTOS";
                CENTENAS[6] = "SEISCIENTOS";
                CENTENAS[7] = "SETECIENTOS";
                CENTENAS[8] = "OCHOCIENTOS";
                CENTENAS[9] = "NOVECIENTOS";
                // Suffix by group position: 1 and 3 are thousands, 2 millions, and 4 the last
                // three digits, which take no suffix.
                String[] MILLARES = new String[5];
                MILLARES[1] = " MIL ";
                MILLARES[2] = " MILLON";
                MILLARES[3] = " MIL ";
                MILLARES[4] = "";
                String strCant = null;
                String strImporte = null;
                Double Cents = 0;
                Double Calculo = 0;
                int Pos = 0;
                int Cent = 0;
                int Dec = 0;
                int c = 0;
                int U = 0;
                Double[] TConvert = new double[5];
                // Cents are the two digits after the point of the two-decimal text, so 1234.56
                // gives '56'.
                strCant = string.Format("{0:0.00}", Importe);
                strCant = strCant.Substring(strCant.IndexOf(".") + 1, 2);
                Cents = Double.Parse(strCant);
                strImporte = "";
                Calculo = Importe;
                if (Calculo == 0)
                {
                    strImporte = "Cero";
                }

                // Zero skips the group loop and becomes 'CERO'.
                if (!(Importe == 0))
                {
                    Pos = 4;
                    while (Pos > 0)
                    {
                        // Splits the amount into four three-digit groups from the right: 1234
                        // gives TConvert[4] = 234 and TConvert[3] = 1.
                        TConvert[Pos] = Calculo - (Int32)(Calculo / 1000) * 1000;
                        Calculo = (Calculo - TConvert[Pos]) / 1000;
                        Pos--;
                    }
                    Pos = 1;
                    while (!(Pos > 4))
                    {
                        if (TConvert[Pos] > 0)
                        {
                            // Each group splits into its hundreds digit, its last two digits, and
                            // their tens and units.
                            Cent = (int)(TConvert[Pos] / 100);
                            Dec = (int)(TConvert[Pos]) - (Cent * 100);
                            U = Dec - (Dec / 10 * 10);
                            c = Dec / 10;
                            if (Cent > 0)
                            {
                                strImporte = strImporte + CENTENAS[Cent];

                                // 100 alone is CIEN, but with anything after it becomes CIENTO, so
                                // 150 gives 'CIENTO CINCUENTA'.
                                if (Cent == 1 & Dec > 0)
                                {
                                    strImporte = strImporte + "TO";
                                }
                                strImporte += " ";
                            }
                            // Below 30 the word comes whole from UNIDADES; from 30 up it is the
                            // tens word plus ' Y ' and the unit word.
                            if (Dec < 30)
                            {
                                strImporte = strImporte + UNIDADES[Dec + 1];
                            }
                            else
                            {
                                strImporte = strImporte + DECENAS[c];
                                if (U > 0)
                                {
                                    strImporte = strImporte + " Y " + UNIDADES[U + 1];
                                }
                            }
                            // Only in the last group does a final 1 become UNO, so 21 gives
                            // 'VEINTIUNO', while 11 stays 'ONCE'.
                            if (Pos == 4 & U == 1 & (Dec / 10 != 1))
                            {
                                strImporte = strImporte + "O";
                            }
                            strImporte = strImporte + MILLARES[Pos];

                            // In the millions group exactly one keeps 'MILLON', and any other
                            // count adds 'ES', as in 'DOS MILLONES'.
                            if (Pos == 2)
                            {
                                if (TConvert[Pos] == 1)
                                {
                                    strImporte = strImporte + " ";
                                }
                                else strImporte = strImporte + "ES ";
                            }

                        }
                        Pos = Pos + 1;
                    }
                }
                else strImporte = "CERO";
                String strCents = null;
                strCents = string.Format("{0:00}", Cents);
                // Example: 1234 with Moneda 'MXN' gives '(UN MIL DOSCIENTOS TREINTA Y CUATRO MXN
                // 00/100)'; the currency text is copied as passed.
                return "(" + strImporte + " " + Moneda + " " + strCents + "/100)";
            }
            catch
            {
                // Any exception ends with this message and an empty string, leaving _codigoError
                // unchanged.
                _mensajeError = "El importe total tiene una cantidad demasiado largo";
                return "";
            }
        }

        public void GenerarXMLBase64(string llaveBase64, string clave_llave)
        {
            if (_mensajeError != "")
                return;
            // With a complement open, its inner nodes are closed and then cfdi:Complemento itself;
            // otherwise the concept and complement nodes are closed.
            if (_agregadoComplemento)
            {
                _accesoCierreNodosPagos10 = false;
                CerrarNodosComprobante();
                _xmlWrite.WriteEndElement();
            }
            else CerrarNodosComplemento();
            if (_mensajeError != "")
                return;

            // The dtbHoteles rows are serialized with their wrapper renamed to cfdi:InfoAdicional;
            // the text is kept in _infoAdicional and not written into the document here.
            if (dtbHoteles != null && dtbHoteles.Rows.Count > 0)
            {
                using (StringWriter swHoteles = new StringWriter())
                {
                    dtbHoteles.WriteXml(swHoteles);
                    _infoAdicional = swHoteles.ToString();
                    _infoAdicional = _infoAdicional.Replace("<DocumentElement>", "<cfdi:InfoAdicional>");
                    _infoAdicional = _infoAdicional.Replace("</DocumentElement>", "</cfdi:InfoAdicional>");
                }
            }
            if (dtbNombreNomina != null)
            {
                if (dtbNombreNomina.Rows.Count > 0)
                {
                    // Each payroll name becomes an InfoNomina element with a Descripcion attribute
                    // inside cfdi:Addenda and DalneBex, written before the root is closed.
                    _xmlWrite.WriteStartElement("cfdi:Addenda");
                    _xmlWrite.WriteStartElement("DalneBex");
                    for (int i = 0; i < dtbNombreNomina.Rows.Count; i++)
                    {
                        _xmlWrite.WriteStartElement("InfoNomina");
                        _xmlWrite.WriteAttributeString("Descripcion", dtbNombreNomina.Rows[i]["NombreNomina"].ToString());
                        _xmlWrite.WriteEndElement();
                    }
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                }
            }
            // Ends cfdi:Comprobante; the flush and rewind let the whole buffer be parsed from the
            // start.
            _xmlWrite.WriteEndElement();
            _xmlWrite.Flush();
            _memory.Seek(0, SeekOrigin.Begin);
            //Crear un fragmento de documento XML para poder almacenar el XML del Complemento de Nomina y añadirlo al XML
            XmlDocument doc = new XmlDocument();
            try
            {
                // A parse failure means the writer left an incomplete or malformed document; it
                // gives code 507.
                doc.Load(_memory);
            }
            catch (Exception ex)
            {
                _mensajeError = "Error al generar el XML:" + ex.Message;
                _codigoError = 507;
                return;
            }

            if (_agregadoNomina12)
            {
                // Schema errors collected before the payroll complement is built stop here.
                if (Esquema.Errores.Mensajes.Count > 0)
                {
                    _mensajeError = Esquema.Errores.Mensajes[0];
                    return;
                }
                XmlDocumentFragment fragmentoDoc = doc.CreateDocumentFragment();
                // GenerarXML supplies the payroll complement text, parsed into a fragment of this
                // document.
                fragmentoDoc.InnerXml = GenerarXML();

                // The fragment joins the existing cfdi:Complemento, or a new one placed before
                // cfdi:Addenda; with no Addenda, InsertBefore gets null and appends it at the end.
                if (_agregadoComplemento)
                    doc.DocumentElement["cfdi:Complemento"].AppendChild(fragmentoDoc);
                else
                {
                    XmlNode fragmentoComplemento = doc.CreateNode(XmlNodeType.Element, "cfdi:Complemento", doc.DocumentElement.NamespaceURI);
                    fragmentoComplemento.AppendChild(fragmentoDoc);
                    doc.DocumentElement.InsertBefore(fragmentoComplemento, doc.DocumentElement["cfdi:Addenda"]);
                }

                // Errors raised while the fragment was built give code 50, with every message on
                // its own line.
                if (Esquema.Errores.Mensajes.Count > 0)
                {
                    _codigoError = 50;
                    foreach (string strError in Esquema.Errores.Mensajes)
                        _mensajeError = _mensajeError + strError + Environment.NewLine;
                }
            }

            _xml = doc.InnerXml;

            XSDTraductor.clsObjetos.XSDAdmin administradorXsd = new XSDTraductor.clsObjetos.XSDAdmin();
            // Messages from XSDAdmin's Errores are appended and skip sealing, leaving _xml without
            // a seal.
            if (administradorXsd.Errores.Mensajes.Count > 0)
            {
                foreach (string strError in administradorXsd.Errores.Mensajes)
                    _mensajeError = _mensajeError + strError + "\n";
            }
            else
            {
                // _Addenda goes in just before the root's end tag and empty payroll groups are
                // removed, only in the _xml string.
                _xml = _xml.Replace("</cfdi:Comprobante>", _Addenda + "</cfdi:Comprobante>");
                _xml = _xml.Replace("<nomina12:OtrosPagos />", "");
                _xml = _xml.Replace("<nomina12:Incapacidades />", "");
                _xml = _xml.Replace("<nomina12:Deducciones />", "");
                _xml = _xml.Replace("<nomina12:Percepciones />", "");

                _memory.Seek(0, SeekOrigin.Begin);
                // The chain is computed from the parsed document, so the text edits to _xml just
                // above do not reach it.
                GenerarCO(doc.DocumentElement);
                // An empty chain or any earlier error stops before sealing.
                if (_cadenaOriginal == "")
                    return;
                if (_mensajeError != "")
                    return;
                // On success the seal replaces the first Sello attribute found or is added to the
                // root; on failure _xml is cleared.
                GenerarSello(llaveBase64, clave_llave);
                if (_mensajeError == "")
                    _xml = remplazaValorXML(_xml, "Sello", "", _sello);
                else _xml = "";

            }
        }

        public void GeneraXML(string rutaLlave, string clave_llave)
        {
            if (_mensajeError != "")
                return;
            byte[] llaveArray;
            string llaveBase64;

            // The key file is read whole and passed on as base64; read failures give code 500 with
            // the system message.
            try
            {
                // carga la llave en un arreglo de bytes
                llaveArray = System.IO.File.ReadAllBytes(rutaLlave);
                // convierte los bytes de la llave a base 64
                llaveBase64 = System.Convert.ToBase64String(llaveArray);
            }
            catch (Exception e)
            {
                _mensajeError = e.Message;
                _codigoError = 500;
                return;
            }

            GenerarXMLBase64(llaveBase64, clave_llave);
        }
        public void ResellarXMLBase64(string xml, string certificadoBase64, string llaveBase64, string clave_llave)
        {
            if (_mensajeError != "")
                return;
            // Sets _noCert and _base64Cert, used below and by GenerarSello.
            validaCertificado(certificadoBase64);
            if (_mensajeError != "")
                return;

            // The certificate text as passed in and its number replace those in Comprobante before
            // the chain is computed, so the new seal covers them.
            xml = remplazaValorXML(xml, "Certificado", "Comprobante", certificadoBase64);
            xml = remplazaValorXML(xml, "NoCertificado", "Comprobante", _noCert);
            // Serie, Folio and Fecha are kept in their fields, "" when absent.
            _serie = leerValorXML(xml, "Serie", "Comprobante", "");
            _folio = leerValorXML(xml, "Folio", "Comprobante", "");
            _fechaEmision = leerValorXML(xml, "Fecha", "Comprobante", "");

            MemoryStream msTexto = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            // An empty chain stops without changing _xml.
            GenerarCO(msTexto);
            if (_cadenaOriginal == "")
                return;
            _xml = xml;
            // _Addenda is added after the chain was computed, so it is outside the seal.
            _xml = _xml.Replace("</cfdi:Comprobante>", _Addenda + "</cfdi:Comprobante>");
            GenerarSello(llaveBase64, clave_llave);

            if (_mensajeError == "")
            {
                // Sello is set on Comprobante and added if absent; on failure _xml is cleared.
                _xml = remplazaValorXML(_xml, "Sello", "Comprobante", _sello);
            }
            else
            {
                _xml = "";
            }
        }
        public void LeerXML(string Archivo)
        {
            // _xmlTimbrado is set as well, so the QR and timbre methods can work on a file that is
            // already stamped.
            _xml = File.ReadAllText(Archivo);
            _xmlTimbrado = _xml;
        }
        public void GenerarCO(System.IO.Stream xml)
        {
            // Each entry point ends in the XmlReader overload, which stores its result in
            // _cadenaOriginal.
            XmlReader read = XmlReader.Create(xml);
            GenerarCO(read);
        }

        private void GenerarCO(XmlNode xml)
        {
            XmlReader read = new XmlNodeReader(xml);
            GenerarCO(read);
        }

        public void GenerarCadenaOriginal(string XmlCadena)
        {
            // The string is encoded as UTF-8 so the reader sees the same characters.
            byte[] c = Encoding.UTF8.GetBytes(XmlCadena);
            MemoryStream ms = new MemoryStream(c);
            GenerarCO(ms);
        }
        public void CargaXslt()
        {
            // Compiles the embedded 3.3 chain stylesheet and discards it; load errors are
            // swallowed and nothing is kept for GenerarCO, which loads its own copy.
            StringReader sr = new StringReader(CYVEVIK.Properties.Resources.cadenaoriginal_3_3);
            XmlReader read = XmlReader.Create(sr);
            XslCompiledTransform _transform = new XslCompiledTransform();
            try
            {
                _transform.Load(read);
            }
            catch { }
            _transform = null;
            read.Close();
            sr.Dispose();
            GC.Collect();
        }

        private void GenerarCO(XmlReader read)
        {
            // After an earlier error it returns at once, leaving _cadenaOriginal as it was.
            if (_mensajeError != "")
                return;
            MemoryStream Memory = new MemoryStream();
            Memory.Seek(0, SeekOrigin.Begin);

            XslCompiledTransform _transform = new XslCompiledTransform();
            XsltArgumentList xslArgs = new XsltArgumentList();
            try
            {
                //Obetener la cadena original del comprobante
                if (_rutaXslt == "" || _rutaXslt == null)
                {
                    // Without _rutaXslt the embedded 3.3 stylesheet is used; otherwise the file at
                    // that path.
                    StringReader sr = new StringReader(CYVEVIK.Properties.Resources.cadenaoriginal_3_3);
                    XmlReader read2 = XmlReader.Create(sr);
                    _transform.Load(read2);
                }
                else
                {
                    _transform.Load(_rutaXslt);
                }
                _transform.Transform(read, xslArgs, Memory);
                var bytes = Memory.ToArray();
                // The first three bytes are dropped before decoding as UTF-8; output shorter than
                // three bytes makes the array size negative, which lands in the catch with code
                // 501.
                var newBytes = new Byte[bytes.Length - 3];
                for (int i = 3, j = 0; i < bytes.Length; i++, j++)
                {
                    newBytes[j] = bytes[i];
                }
                _cadenaOriginal = Encoding.UTF8.GetString(newBytes);
            }

            catch (Exception x)
            {
                _codigoError = 501;
                // The message ends with _rutaXslt so the stylesheet used can be seen.
                _mensajeError = "Error al generar la cadena original: " + x.Message + " " + _rutaXslt;
            }
            // Memory is disposed and a collection forced after every call, whether it failed or
            // not.
            Memory.Dispose();
            read = null;
            _transform = null;
            xslArgs = null;
            GC.Collect();
        }
        public void generaCadenaTimbre33(string xmlTmbrado)
        {
            // Produces '||Version|UUID|FechaTimbrado|SelloCFD|NoCertificadoSAT||'; only Version is
            // tied to TimbreFiscalDigital, the other values come from the first element carrying
            // that attribute, and a missing one leaves an empty field.
            _cadenaTimbre = "||" + LeerValorXML(xmlTmbrado, "Version", "TimbreFiscalDigital");
            _cadenaTimbre += "|" + LeerValorXML(xmlTmbrado, "UUID", "");
            _cadenaTimbre += "|" + LeerValorXML(xmlTmbrado, "FechaTimbrado", "");
            _cadenaTimbre += "|" + LeerValorXML(xmlTmbrado, "SelloCFD", "");
            _cadenaTimbre += "|" + LeerValorXML(xmlTmbrado, "NoCertificadoSAT", "") + "||";
        }
        private void generaCadenaTimbre(string xmlTmbrado)
        {
            // The same chain for earlier versions, whose attributes are version, selloCFD and
            // noCertificadoSAT in lower case.
            _cadenaTimbre = "||" + LeerValorXML(xmlTmbrado, "version", "TimbreFiscalDigital");
            _cadenaTimbre += "|" + LeerValorXML(xmlTmbrado, "UUID", "");
            _cadenaTimbre += "|" + LeerValorXML(xmlTmbrado, "FechaTimbrado", "");
            _cadenaTimbre += "|" + LeerValorXML(xmlTmbrado, "selloCFD", "");
            _cadenaTimbre += "|" + LeerValorXML(xmlTmbrado, "noCertificadoSAT", "") + "||";
        }
        public void GenerarSello(string llave64, string password)
        {
            // _base64Cert comes from validaCertificado; these two empty checks set only the
            // message, not _codigoError.
            if (_base64Cert == "")
            {
                _mensajeError = "Certificado en base 64 esta vacio.";
            }
            else if (llave64 == "")
            {
                _mensajeError = "La llave en base 64 esta vacio.";
            }
            else
            {
                LlavePrivada llavePrivada = new LlavePrivada();
                // Invalid base64 throws FormatException here, outside any catch in this method.
                byte[] bLlavePrivada = Convert.FromBase64String(llave64);
                // Load and signing failures both map to code 502 with LlavePrivada's message.
                llavePrivada.cargarLlave(bLlavePrivada, password);
                if (llavePrivada.MensajeDeError != "")
                {
                    _codigoError = 502;
                    _mensajeError = llavePrivada.MensajeDeError;
                }
                else
                {
                    // Signs the _cadenaOriginal left by the last GenerarCO call, so the chain must
                    // be generated first.
                    _sello = llavePrivada.sellarCadenaSha256(_cadenaOriginal);
                    if (llavePrivada.MensajeDeError != "")
                    {
                        _codigoError = 502;
                        _mensajeError = llavePrivada.MensajeDeError;
                    }
                }
            }

        }

        public void EscribirXML(string xml, string rutaArchivo, string nombreArchivo)
        {
            XmlDocument docXml = new XmlDocument();
            // With no resolver, loading fetches no external resources; a parse failure is not
            // caught here.
            docXml.XmlResolver = null;
            docXml.LoadXml(xml);
            try
            {
                // Every '.xml' in the name is removed and one added back, so 'factura' and
                // 'factura.xml' both save as 'factura.xml' under rutaArchivo.
                docXml.Save(rutaArchivo + "\\" + nombreArchivo.Replace(".xml", "") + ".xml");
            }
            catch (Exception ex)
            {
                // Save failures give code 1.
                _codigoError = 1;
                _mensajeError = ex.Message + ". No se especificó el nombre del archivo .xml o la ruta de salida es incorrecta.";
            }

        }
        public void LeerLayoutArchivo(string rutaArchivo, string rutaCertificado)
        {
            if (_mensajeError != "")
                return;
            // The path is stored in _rutaLayout even when the file does not exist.
            _rutaLayout = rutaArchivo;
            string certificadoBase64;
            string fileData;
            // A missing layout gives code 509 before the certificate is read.
            if (!System.IO.File.Exists(_rutaLayout))
            {
                _codigoError = 509;
                _mensajeError = "La ruta del archivo no existe";
            }
            else
            {
                // The certificate file's raw bytes become base64, which validaCertificado decodes
                // again; read failures give code 503.
                try
                {
                    // carga el certificado convertido a bytes en un arreglo de bytes
                    byte[] certificadoArray = System.IO.File.ReadAllBytes(rutaCertificado);
                    // convierte los bytes del certificado a base 64
                    certificadoBase64 = System.Convert.ToBase64String(certificadoArray);
                }
                catch (Exception e)
                {
                    _codigoError = 503;
                    _mensajeError = "Error al leer el certificado:" + e.Message;
                    return;
                }
                // An unreadable layout file throws to the caller.
                fileData = System.IO.File.ReadAllText(_rutaLayout);
                LeerLayout(fileData, certificadoBase64);
            }
        }
        #endregion

    }

}
