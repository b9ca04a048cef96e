/*
 * Builds parts of a CFDI XML document and produces its PDF. The node methods write into the shared
 * `_xmlWrite` writer and coordinate through `_agregado*` flags, which record which nodes are
 * already open or were already written. Most node methods return at once if `_mensajeError`
 * already holds an error. On invalid input they set `_codigoError` and `_mensajeError` and write
 * nothing. `agregarPorCuentaTerceros` has to run first, because the fiscal-information, retention
 * and transfer methods silently do nothing until it has. The `GenerarPdf` overloads read the XML
 * from disk, get the PDF bytes from `GenerarPdfCadena` and write them to a file.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.Net.Mail;
using System.Xml.XPath;
using Gma.QrCodeNet.Encoding;
using System.Drawing.Imaging;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;


namespace CYVEVIK {
    public partial class GeneraCFDI {

        #region Métodos

        /// <summary>
        /// Función para agregar detalles de términos de pago en detallista.
        /// </summary>
        /// <param name="paymentTermsEvent">Evento al cual le primer pago corresponde. (DATE_OF_INVOICE o EFFECTIVE_DATE)</param>
        /// <param name="paymentTermsRelationTime">REFERENCE_AFTER</param>
        /// <param name="netPaymentTermsType">BASIC_NET, END_OF_MONTH o BASIC_DISCOUNT_OFFERED</param>
        /// <param name="timePeriod">Debe ser DAYS</param>
        /// <param name="numPeriodos">Número de Días</param>
        /// <param name="discountType">ALLOWNCE_BY_PAYMENT_ON_TIME o SANCTION</param>
        /// <param name="percentage">Porcentaje</param>
        public void agregarPaymentTerms(
            string paymentTermsEvent,
            string paymentTermsRelationTime,
            string netPaymentTermsType,
            string timePeriod,
            string numPeriodos,
            string discountType,
            string percentage
            )
        {
            // A pending error from any earlier step stops this node, so the first recorded error
            // is the one that survives.
            if (_mensajeError != "") return;

            // Payment terms belong inside the detallista complement after the buyer node, so
            // without both flags the call is silently ignored and no error is recorded.
            if (!_agregadoDetallista)
                return;

            if (!_agregadoBuyer)
                return;

            // Rejecting the call when every argument is empty avoids writing an empty paymentTerms
            // element. Here the error code is set but nothing is written, and control falls
            // through to the end.
            if (paymentTermsEvent == "" && paymentTermsRelationTime == "" && netPaymentTermsType == "" && timePeriod == "" && numPeriodos == "" && discountType == "" && percentage == "")
            {
                _codigoError = 262;
                _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: Todos los atributos están vacíos.";
            }
            else
            {

                // Each optional field is validated only when supplied. The first invalid field
                // sets code 262 and returns before anything is written.
                if (paymentTermsEvent != "")
                {
                    if (paymentTermsEvent != "DATE_OF_INVOICE" && paymentTermsEvent != "EFFECTIVE_DATE")
                    {
                        _codigoError = 262;
                        _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Payment Terms Event debe ser 'DATE_OF_INVOICE' o 'EFFECTIVE_DATE'.";
                        return;
                    }
                }

                if (paymentTermsRelationTime != "")
                {
                    if (paymentTermsRelationTime != "REFERENCE_AFTER")
                    {
                        _codigoError = 262;
                        _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Payment Terms Relation Time debe ser 'REFERENCE_AFTER'.";
                        return;
                    }
                }

                if (netPaymentTermsType != "")
                {
                    if (netPaymentTermsType != "BASIC_NET" && netPaymentTermsType != "END_OF_MONTH" && netPaymentTermsType != "BASIC_DISCOUNT_OFFERED")
                    {
                        _codigoError = 262;
                        _mensajeError = "Parámetros incorrectos Nodo  paymentTerms:El campo Net Payment Terms Type debe ser 'BASIC_NET', 'END_OF_MONTH' o 'BASIC_DISCOUNT_OFFERED'.";
                        return;
                    }
                }

                // The period pair is validated together: supplying either one makes timePeriod
                // "DAYS" mandatory and numPeriodos 1–5 characters long, so "30" passes and
                // "123456" or an empty value fails.
                if (timePeriod != "" || numPeriodos != "")
                {
                    if (timePeriod != "DAYS")
                    {
                        _codigoError = 262;
                        _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Time Period debe ser 'DAYS'.";
                        return;
                    }

                    if (numPeriodos.Length < 1 || numPeriodos.Length > 5)
                    {
                        _codigoError = 262;
                        _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Número de Periodos (value) debe tener una longitud de entre 1 y 5 caracteres.";
                        return;
                    }
                }
               
                // The same pairing applies to the discount. A percentage without a valid
                // discountType fails, and so does a discountType with an empty percentage or one
                // longer than 5 characters, such as "12.345".
                if (discountType != "" || percentage != "")
                {
                    if (discountType != "ALLOWNCE_BY_PAYMENT_ON_TIME" && discountType != "SANCTION")
                    {
                        _codigoError = 262;
                        _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Discount Type debe ser 'ALLOWNCE_BY_PAYMENT_ON_TIME' o 'SANCTION'.";
                        return;
                    }
                    
                    if (percentage.Length < 1 || percentage.Length > 5)
                    {
                        _codigoError = 262;
                        _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Percentage debe tener una longitud de entre 1 y 5 caracteres.";
                        return;
                    }
                }     

                // Unlike the terceros nodes, this element is opened and closed within the call, so
                // no flag is needed to close it later.
                _xmlWrite.WriteStartElement("detallista:paymentTerms");
                if (paymentTermsEvent.Trim() != "") _xmlWrite.WriteAttributeString("paymentTermsEvent", paymentTermsEvent);
                if (paymentTermsRelationTime.Trim() != "") _xmlWrite.WriteAttributeString("PaymentTermsRelationTime", paymentTermsRelationTime);
                
                // timePeriodDue is nested inside netPayment, so a time period given without
                // netPaymentTermsType passes validation but is never written.
                if (netPaymentTermsType.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:netPayment");
                    _xmlWrite.WriteAttributeString("netPaymentTermsType", netPaymentTermsType);

                    if (timePeriod.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:paymentTimePeriod");
                        _xmlWrite.WriteStartElement("detallista:timePeriodDue");
                        _xmlWrite.WriteAttributeString("timePeriod", timePeriod);
                        _xmlWrite.WriteStartElement("detallista:value");
                        _xmlWrite.WriteValue(numPeriodos);
                        _xmlWrite.WriteEndElement();
                        _xmlWrite.WriteEndElement();
                        _xmlWrite.WriteEndElement();
                    }

                    _xmlWrite.WriteEndElement();
                }                

                if (discountType.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:discountPayment");
                    _xmlWrite.WriteAttributeString("discountType", discountType);
                    _xmlWrite.WriteStartElement("detallista:percentage");
                    // WriteNmToken accepts only XML name-token characters; a value such as "10.5"
                    // qualifies.
                    _xmlWrite.WriteNmToken(percentage);
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                }
                

                _xmlWrite.WriteEndElement();
            }
        }

        /// <summary>
        /// Agrega nodo por cuenta de terceros de complemento por concepto
        /// </summary>
        /// <param name="version">Versión del complemento, debe ser 1.1</param>
        /// <param name="rfc">RFC de quien se realiza la operación por cuenta de terceros</param>
        /// <param name="nombre">Nombre de quien se realiza la operación por cuenta de terceros</param>
        public void agregarPorCuentaTerceros(string version, string rfc, string nombre) {
            // Follows the same error gate as the other node methods.
            if (_mensajeError != "") return;

            // Only one PorCuentadeTerceros node is allowed per instance; later calls are ignored
            // without recording an error.
            if (_agregadoTerceros)
                return;

            // The checks run in order and only the first failure is recorded, with code 232.
            if (version != "1.1") {
                _codigoError = 232;
                _mensajeError = "Parámetros incorrectos Nodo PorCuentadeTerceros: La versión debe ser 1.1";
            } else if (!rfcValido(rfc)) {
                _codigoError = 232;
                _mensajeError = "Parámetros incorrectos Nodo PorCuentadeTerceros: El RFC tiene un formato no válido.";
            } else {
                // ComplementoConcepto is opened once and left open, so other concept complements
                // can share it.
                if (!_agregadoComplementoConcepto) {
                    _xmlWrite.WriteStartElement("cfdi:ComplementoConcepto");
                    _agregadoComplementoConcepto = true;
                }
                // This element is left open on purpose. The fiscal-information, retention and
                // transfer nodes that follow are written as its children.
                _xmlWrite.WriteStartElement("terceros:PorCuentadeTerceros");
                // The namespace and schema location are emitted as plain attributes on this
                // element.
                _xmlWrite.WriteAttributeString("xmlns:terceros", "http://www.sat.gob.mx/terceros");
                _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/terceros http://www.sat.gob.mx/sitio_internet/cfd/terceros/terceros11.xsd");
                _xmlWrite.WriteAttributeString("version", version);
                _xmlWrite.WriteAttributeString("rfc", rfc);
                if (nombre.Trim() != "") _xmlWrite.WriteAttributeString("nombre", nombre);
                _agregadoTerceros = true;
                // Records the terceros node as the last one written.
                _nodoAnterior = "PCT_PorCuentadeTerceros";
            }
        }

        /// <summary>
        /// Agrega nodo de información fiscal del tercero
        /// </summary>
        /// <param name="calle">Nombre de la calle</param>
        /// <param name="noExterior">Número Exterior</param>
        /// <param name="noInterior">Número Interior</param>
        /// <param name="colonia">Colonia</param>
        /// <param name="localidad">Localidad</param>
        /// <param name="referencia">Referencia</param>
        /// <param name="municipio">Municipio, Alcaldía o Localidad</param>
        /// <param name="estado">Estado</param>
        /// <param name="pais">País</param>
        /// <param name="codigoPostal">Código Postal</param>
        public void agregarInformacionFiscalTercero(string calle, string noExterior, string noInterior, string colonia, string localidad, string referencia, string municipio, string estado, string pais, string codigoPostal) {
            if (_mensajeError != "") return;

            // Requires an open PorCuentadeTerceros node. The `_agregadoIFT` check below allows
            // only one fiscal-information node.
            if (!_agregadoTerceros)
                return;

            if (_agregadoIFT)
                return;

            // Required fields are compared with "" exactly, so a value of only spaces passes. Only
            // the first failing check is reported, with code 233, ending with the postal code test
            // delegated to `CPValido`.
            if (calle == "") {
                _codigoError = 233;
                _mensajeError = "Parámetros incorrectos Nodo InformacionFiscalTercero: EL campo Calle no puede quedar vacío.";
            } else if (municipio == "") {
                _codigoError = 233;
                _mensajeError = "Parámetros incorrectos Nodo InformacionFiscalTercero: El campo Municipio no puede quedar vacío.";
            } else if (estado == "") {
                _codigoError = 233;
                _mensajeError = "Parámetros incorrectos Nodo InformacionFiscalTercero: El campo Estado no puede quedar vacío.";
            } else if (pais == "") {
                _codigoError = 233;
                _mensajeError = "Parámetros incorrectos Nodo InformacionFiscalTercero:El campo País no puede quedar vacío.";
            } else if (!CPValido(codigoPostal)) {
                _codigoError = 233;
                _mensajeError = "Parámetros incorrectos Nodo InformacionFiscalTercero: El campo Código Postal no es válido";
            } else {
                // Optional address parts are written only when they are non-blank after trimming.
                // The element is closed at once because it has no children.
                _xmlWrite.WriteStartElement("terceros:InformacionFiscalTercero");
                _xmlWrite.WriteAttributeString("calle", calle);
                if (noExterior.Trim() != "") _xmlWrite.WriteAttributeString("noExterior", noExterior);
                if (noInterior.Trim() != "") _xmlWrite.WriteAttributeString("noInterior", noInterior);
                if (colonia.Trim() != "") _xmlWrite.WriteAttributeString("colonia", colonia);
                if (localidad.Trim() != "") _xmlWrite.WriteAttributeString("localidad", localidad);
                if (referencia.Trim() != "") _xmlWrite.WriteAttributeString("referencia", referencia);
                _xmlWrite.WriteAttributeString("municipio", municipio);
                _xmlWrite.WriteAttributeString("estado", estado);
                _xmlWrite.WriteAttributeString("pais", pais);
                _xmlWrite.WriteAttributeString("codigoPostal", codigoPostal);
                _xmlWrite.WriteEndElement();
                _agregadoIFT = true;
                _nodoAnterior = "PCT_InformacionFiscalTercero";
            }
        }

        /// <summary>
        /// Agrega nodo de retención del tercero
        /// </summary>
        /// <param name="impuesto">ISR o IVA</param>
        /// <param name="importe">Importe</param>
        public void agregarRetencionTerceros(string impuesto, double importe) {
            // Retentions are written only inside an open PorCuentadeTerceros node; without one the
            // call is ignored.
            if (_mensajeError != "") return;

            if (!_agregadoTerceros)
                return;

            if (impuesto != "IVA" && impuesto != "ISR") {
                _codigoError = 234;
                _mensajeError = "Parámetros incorrectos Nodo terceros:Retencion: El campo Impuesto debe ser 'ISR' o 'IVA'.";
            } else if (importe == 0) {
                _codigoError = 234;
                _mensajeError = "Parámetros incorrectos Nodo terceros:Retencion: El campo Importe no puede ser 0.";
            } else {
                // `cerrarNodo` is given the tax-group name before the wrappers are examined.
                cerrarNodo("nodosImpuestosTerceros");
                // The Impuestos and Retenciones wrappers are opened on the first retention only
                // and left open, so repeated calls add sibling Retencion elements under the same
                // wrappers.
                if (!_agregadoImpuestosTerceros) {
                    _xmlWrite.WriteStartElement("terceros:Impuestos");
                    _agregadoImpuestosTerceros = true;
                }
                if (!_agregadoRetencionesTerceros) {
                    _xmlWrite.WriteStartElement("terceros:Retenciones");
                    _agregadoRetencionesTerceros = true;
                }
                _xmlWrite.WriteStartElement("terceros:Retencion");
                _xmlWrite.WriteAttributeString("impuesto", impuesto);
                // The amount is formatted with the instance's `_decimales` setting.
                _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, _decimales));
                _xmlWrite.WriteEndElement();
                _nodoAnterior = "PCT_ImpuestosRetenciones";
            }
        }

        /// <summary>
        /// Agrega nodo de traslado del tercero
        /// </summary>
        /// <param name="impuesto">IVA o IEPS</param>
        /// <param name="tasa">Tasa</param>
        /// <param name="importe">Importe</param>
        public void agregarTrasladoTerceros(string impuesto, double tasa, double importe) {
            // Follows the same error gate as the other node methods.
            if (_mensajeError != "") return;

            // Like retentions, transfers need an open PorCuentadeTerceros node.
            if (!_agregadoTerceros)
                return;

            // The tax must be IVA or IEPS. Tasa and importe are each rejected only when exactly
            // zero, and all failures use code 235.
            if (impuesto != "IVA" && impuesto != "IEPS") {
                _codigoError = 235;
                _mensajeError = "Parámetros incorrectos Nodo terceros:Traslados: El campo Impuesto debe ser 'IVA' o 'IEPS'.";
            } else if (tasa == 0) {
                _codigoError = 235;
                _mensajeError = "Parámetros incorrectos Nodo terceros:Traslados: El campo Tasa no puede ser 0.";
            } else if (importe == 0) {
                _codigoError = 235;
                _mensajeError = "Parámetros incorrectos Nodo terceros:Traslados: El campo Importe no puede ser 0.";
            } else {
                cerrarNodo("nodosImpuestosTerceros");
                // Impuestos is shared with the retention method through
                // `_agregadoImpuestosTerceros`, so whichever of the two runs first opens it.
                if (!_agregadoImpuestosTerceros) {
                    _xmlWrite.WriteStartElement("terceros:Impuestos");
                    _agregadoImpuestosTerceros = true;
                }
                if (!_agregadoTrasladosTerceros) {
                    _xmlWrite.WriteStartElement("terceros:Traslados");
                    _agregadoTrasladosTerceros = true;
                }
                _xmlWrite.WriteStartElement("terceros:Traslado");
                _xmlWrite.WriteAttributeString("impuesto", impuesto);
                // The rate is formatted with the same `_decimales` as the amount, so a rate such
                // as 0.16 keeps only as many decimals as that setting allows.
                _xmlWrite.WriteAttributeString("tasa", FormatoNumero(tasa, _decimales));
                _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, _decimales));
                _xmlWrite.WriteEndElement();
                _nodoAnterior = "PCT_ImpuestosTraslados";
            }
        }
       
		/// <summary>
        /// Agrega información a arreglo de nominas recibidas
        /// </summary>
        /// <param name="NombreNomina">Nombre de la nómina</param>
        public void AgregaInfoNomina(string NombreNomina)
        {
            // The table is created lazily with one column on first use. Each call appends a row,
            // duplicates included. The method does not check `_mensajeError`.
            if (dtbNombreNomina == null)
            {
                dtbNombreNomina = new DataTable();
                dtbNombreNomina.Columns.Add("NombreNomina");
            }
            dtbNombreNomina.Rows.Add(new object[] { NombreNomina });

        }

        #region Información Adicional

        /// <summary>
        /// Agrega nodos opcionales de Información Adicional
        /// </summary>
        public void AgregarInfoAdicional(string NoProveedor, string OrdenCompra, string Telefono, string SitioWeb, string Pagare)
        {
            // When every value is empty the call returns and any earlier `objInfo` is kept. A null
            // argument does not equal "", so it counts as non-empty.
            if(NoProveedor == "" && OrdenCompra == "" && Telefono == "" && SitioWeb == "" && Pagare == "")
                return;

            // Each accepted call replaces `objInfo` with a new object rather than merging into the
            // previous one.
            objInfo = new InformacionAdicional();
            objInfo.NoProveedor = NoProveedor;
            objInfo.OrdenCompra = OrdenCompra;
            objInfo.Telefono = Telefono;
            objInfo.SitioWeb = SitioWeb;
            objInfo.Pagare = Pagare;

        }


        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Genera el PDF del CFDI usando la ruta del xml
        /// </summary>
        public void GenerarPdf(string ArchivoXml, string RutaLogotipo, bool Vigencia, String Observacion, string Telefono, string Correo, string NombreArchivoPDF, string RutaReporte)
        {
            // A missing XML file stops the call with code 505 before the logo is read.
            if (!File.Exists(ArchivoXml))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: El archivo XML no existe";
                return;
            }
            byte[] LogoImagen = new byte[0];
            string cadena = "";
            try
            {
                // A missing logo file is not an error; an empty byte array is passed on instead.
                if (File.Exists(RutaLogotipo))
                    LogoImagen = File.ReadAllBytes(RutaLogotipo);
                cadena = System.IO.File.ReadAllText(ArchivoXml);
            }
            catch (Exception e)
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: No se pudo cargar el logotipo: " + e.Message;
            }
            // The XML path, not the text read into `cadena`, is handed on, so the byte overload
            // reads the file again.
            GenerarPdf(ArchivoXml, LogoImagen, Vigencia, Observacion, Telefono, Correo, NombreArchivoPDF, RutaReporte);
        }

        /// <summary>
        /// Checks that the report template exists and that the XML path is not null or empty,
        /// reading nothing until both pass. It then reads the XML text and asks `GenerarPdfCadena`
        /// for the PDF bytes. The file is written only when `_mensajeError` is still empty. An
        /// error recorded before this call, for example by the path overload, therefore also
        /// prevents writing.
        /// </summary>
        public void GenerarPdf(string ArchivoXML, byte[] LogoTipo, bool Vigencia, string Observacion, string Telefono, string Correo, string NombreArchivoPDF, string RutaReporte)
        {
            if (!File.Exists(RutaReporte))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: el archivo reporte no existe";
                return;
            }

            if (String.IsNullOrEmpty(ArchivoXML))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: La cadena de XMl está vacía";
                return;
            }
            string cadena = System.IO.File.ReadAllText(ArchivoXML);

            byte[] bytes = GenerarPdfCadena(cadena, LogoTipo, Vigencia, Observacion, Telefono, Correo, RutaReporte);
            if (_mensajeError == "")
            {
                // `File.WriteAllBytes` creates the file or overwrites an existing one at
                // `NombreArchivoPDF`.
                System.IO.File.WriteAllBytes(NombreArchivoPDF, bytes);
            }

        }

        #endregion

        #endregion
    }
}
