/*
 * Writes optional complements of a fiscal invoice into an XML document through the shared writer
 * _xmlWrite: fiscal legends, a used-vehicle node, a registry folio, and the retail detallista node
 * with its child elements. Every public method here first returns if _mensajeError already holds
 * text, so the first validation failure stops all later output from these methods and leaves
 * _codigoError and _mensajeError for the caller to read. The complement methods call
 * CerrarNodosComplemento and open cfdi:Complemento only once, tracked by _agregadoComplemento.
 * Inside detallista, flags enforce the call order: detallista, then
 * requestForPaymentIdentification, then AdditionalInformation, then buyer. A call made out of that
 * order returns silently, without writing anything or reporting an error.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Gma.QrCodeNet.Encoding;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region "Leyendas Fiscales"

        /// <summary>
        /// Writes one leyendasFisc:Leyenda element and closes it at once. It returns silently
        /// unless _agregadoLeyendasFiscales is set, and it reports code 229 for an empty text or a
        /// wrong position in the sequence. disposicionFiscal and norma are optional and are left
        /// out when blank after trimming. Because Trim is called on both, they must not be null.
        /// </summary>
        public void agregarLeyenda(string disposicionFiscal, string norma, string textoLeyenda)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoLeyendasFiscales)
                return;
            // Only the legend text is required. It is compared with "" alone, so text made only of
            // spaces passes this check and is written as given.
            if (textoLeyenda == "")
            {
                _codigoError = 229;
                _mensajeError = "Parámetros incorrectos Nodo Leyenda: El campo Texto Leyenda no puede quedar vacío.";
            }
            else if (_nodoAnterior != "LeyendasFiscales" && _nodoAnterior != "LeyendaFiscal")
            {
                _codigoError = 229;
                _mensajeError = "Error de secuencia. El nodo Leyenda sólo puede ir debajo del nodo LeyendasFiscales o de otro nodo Leyenda";
            }
            else
            {
                _xmlWrite.WriteStartElement("leyendasFisc:Leyenda");
                if (disposicionFiscal.Trim() != "")
                    _xmlWrite.WriteAttributeString("disposicionFiscal", disposicionFiscal);
                if (norma.Trim() != "")
                    _xmlWrite.WriteAttributeString("norma", norma);
                _xmlWrite.WriteAttributeString("textoLeyenda", textoLeyenda);
                _xmlWrite.WriteEndElement();
                _agregadoLeyenda = true;
                // Recording LeyendaFiscal lets the next call pass the sequence check, so legends
                // can be written one after another. A method that records another node name, such
                // as agregarDetallista recording "detallista", makes a following legend fail with
                // code 229.
                _nodoAnterior = "LeyendaFiscal";
            }
        }

        #endregion

        #region "Vehiculo"

        /// <summary>
        /// Writes one closed vehiculousado:VehiculoUsado element. Checks run in a fixed order and
        /// only the first failure is reported, always with code 241: version must be exactly "1.0",
        /// both amounts and valor must be non-zero (negative values pass), and claveVehicular,
        /// marca, tipo and modelo must be non-empty. After a success, _agregadoVehiculoUsado makes
        /// any later call return silently.
        /// </summary>
        public void agregarVehiculoUsados(string version, double montoAdquisicion, double montoEnajenacion, string claveVehicular, string marca, string tipo, string modelo, string numeroMotor, string numeroSerie, string niv, double valor, string aduanaNumero, string aduanaFecha, string aduana)
        {
            if (_mensajeError != "")
                return;
            if (_agregadoVehiculoUsado)
                return;
            if (version != "1.0")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: La versión debe ser 1.0";
            }
            else if (montoAdquisicion == 0)
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Monto de Adquisición no puede ser 0";
            }
            else if (montoEnajenacion == 0)
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Monto de Enajenación no puede ser 0";
            }
            else if (claveVehicular == "")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Clave Vehicular no puede quedar vacío.";
            }
            else if (marca == "")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Marca no puede quedar vacío.";
            }
            else if (tipo == "")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Tipo no puede quedar vacío.";
            }
            else if (modelo == "")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Modelo no puede quedar vacío.";
            }
            else if (valor == 0)
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Valor no puede ser 0.";
            }
            else
            {
                // Customs data is all or nothing: giving either the number or the date requires
                // both, and the date must parse with Convert.ToDateTime under the current culture.
                // For example, a number with an empty date fails with the date message. The parsed
                // value only checks the format; the attribute later receives the caller's string
                // unchanged.
                if (aduanaNumero != "" || aduanaFecha != "")
                {
                    if (aduanaNumero == "")
                    {
                        _codigoError = 241;
                        _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Numero de Aduana no puede ser nulo.";
                        return;
                    }
                    if (aduanaFecha == "")
                    {
                        _codigoError = 241;
                        _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Fecha de Aduana no puede ser nulo.";
                        return;
                    }
                    DateTime fechaA;
                    try
                    {
                        fechaA = Convert.ToDateTime(aduanaFecha);
                    }
                    catch
                    {
                        _codigoError = 241;
                        _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Fecha de Aduana tiene un formato incorrecto.";
                        return;
                    }
                }
                // CerrarNodosComplemento runs before the wrapper check. cfdi:Complemento is opened
                // only while _agregadoComplemento is false, so all complements written into one
                // document share a single wrapper element, which these methods leave open.
                CerrarNodosComplemento();
                if (!_agregadoComplemento)
                {
                    _xmlWrite.WriteStartElement("cfdi:Complemento");
                    _agregadoComplemento = true;
                }

                _xmlWrite.WriteStartElement("vehiculousado:VehiculoUsado");
                _xmlWrite.WriteAttributeString("xmlns:vehiculousado", "http://www.sat.gob.mx/vehiculousado");
                _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/vehiculousado http://www.sat.gob.mx/sitio_internet/cfd/vehiculousado/vehiculousado.xsd ");
                _xmlWrite.WriteAttributeString("Version", version);
                // Amounts are written as text by FormatoNumero using the shared _decimales
                // setting, the same formatting agregarCurrency applies to the exchange rate.
                _xmlWrite.WriteAttributeString("montoAdquisicion", FormatoNumero(montoAdquisicion, _decimales));
                _xmlWrite.WriteAttributeString("montoEnajenacion", FormatoNumero(montoEnajenacion, _decimales));
                _xmlWrite.WriteAttributeString("claveVehicular", claveVehicular);
                _xmlWrite.WriteAttributeString("marca", marca);
                _xmlWrite.WriteAttributeString("tipo", tipo);
                _xmlWrite.WriteAttributeString("modelo", modelo);
                // numeroMotor, numeroSerie and niv are optional and are left out when blank after
                // trimming. A null value throws on Trim instead of being left out.
                if (numeroMotor.Trim() != "")
                    _xmlWrite.WriteAttributeString("numeroMotor", numeroMotor);
                if (numeroSerie.Trim() != "")
                    _xmlWrite.WriteAttributeString("numeroSerie", numeroSerie);
                if (niv.Trim() != "")
                    _xmlWrite.WriteAttributeString("NIV", niv);
                _xmlWrite.WriteAttributeString("valor", FormatoNumero(valor, _decimales));
                // The earlier customs check guarantees that number and date are either both
                // present or both empty here. The optional aduana name is written only inside this
                // pair and is ignored when the pair is absent.
                if (aduanaNumero != "" && aduanaFecha != "")
                {
                    _xmlWrite.WriteStartElement("vehiculousado:InformacionAduanera");
                    _xmlWrite.WriteAttributeString("numero", aduanaNumero);
                    _xmlWrite.WriteAttributeString("fecha", aduanaFecha);
                    if (aduana != "")
                        _xmlWrite.WriteAttributeString("aduana", aduana);
                    _xmlWrite.WriteEndElement();
                }
                // VehiculoUsado is closed here, unlike detallista, so no child can be added to it
                // later.
                _xmlWrite.WriteEndElement();
                _agregadoVehiculoUsado = true;
            }
        }

        #endregion

        #region "Registro Fiscal"

        /// <summary>
        /// Writes a closed registrofiscal:CFDIRegistroFiscal element with version "1.0" and a
        /// sixteen-digit folio; failures use code 252. No flag limits this method to one call, so
        /// each successful call writes another element.
        /// </summary>
        public void agregarRegistroFiscal(string version, string folio)
        {
            if (_mensajeError != "")
                return;
            if (version != "1.0")
            {
                _codigoError = 252;
                _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: La Versión debe ser 1.0";
            }
            else if (folio == "")
            {
                _codigoError = 252;
                _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: El campo Folio no puede quedar vacío.";
            }
            else
            {
                if (folio != "")
                {
                    // The anchors require the whole folio to be exactly sixteen digits 0-9. A
                    // fifteen-digit folio, or one containing a letter or a space, fails with the
                    // format message.
                    string patron = "^[0-9]{16}$";
                    Regex r = new Regex(patron);
                    if (!r.IsMatch(folio))
                    {
                        _codigoError = 252;
                        _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: El campo Folio tiene un formato no válido";
                        return;
                    }
                }
                CerrarNodosComplemento();
                if (!_agregadoComplemento)
                {
                    _xmlWrite.WriteStartElement("cfdi:Complemento");
                    _agregadoComplemento = true;
                }
                _xmlWrite.WriteStartElement("registrofiscal:CFDIRegistroFiscal");
                _xmlWrite.WriteAttributeString("xmlns:registrofiscal", "http://www.sat.gob.mx/registrofiscal");
                _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/registrofiscal http://www.sat.gob.mx/sitio_internet/cfd/cfdiregistrofiscal/cfdiregistrofiscal.xsd");
                _xmlWrite.WriteAttributeString("Version", version);
                _xmlWrite.WriteAttributeString("Folio", folio);
                _xmlWrite.WriteEndElement();
            }
        }

        #endregion

        #region "Complementos"

        /// <summary>
        /// Opens detallista:detallista and leaves it open, so the later detallista methods write
        /// their elements as its children; failures use code 253. type and contentVersion may be
        /// empty, in which case their attributes are left out, but when given each must equal its
        /// single allowed value. documentStructureVersion must be "AMC8.1", and documentStatus must
        /// be one of four values.
        /// </summary>
        public void agregarDetallista(string type, string contentVersion, string documentStructureVersion, string documentStatus)
        {
            if (_mensajeError != "")
                return;
            if (type != "")
            {
                if (type != "SimpleInvoiceType")
                {
                    _codigoError = 253;
                    _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Type debe ser 'SimpleInvoiceType'.";
                    return;
                }
            }
            if (contentVersion != "")
            {
                if (contentVersion != "1.3.1")
                {
                    _codigoError = 253;
                    _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Content Version debe ser '1.3.1'.";
                    return;
                }
            }
            if (documentStructureVersion != "AMC8.1")
            {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Document Structure Version debe ser 'AMC8.1'.";
            }
            else if (documentStatus != "ORIGINAL" && documentStatus != "COPY" && documentStatus != "REEMPLAZA" && documentStatus != "DELETE")
            {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Document estatus debe ser: 'ORIGINAL', 'COPY', 'REEMPLAZA' o 'DELETE'.";
            }
            else
            {
                CerrarNodosComplemento();
                if (!_agregadoComplemento)
                {
                    _xmlWrite.WriteStartElement("cfdi:Complemento");
                    _agregadoComplemento = true;
                }
                _xmlWrite.WriteStartElement("detallista:detallista");
                _xmlWrite.WriteAttributeString("xmlns:detallista", "http://www.sat.gob.mx/detallista");
                _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/detallista http://www.sat.gob.mx/sitio_internet/cfd/detallista/detallista.xsd");
                if (type.Trim() != "")
                    _xmlWrite.WriteAttributeString("type", type);
                if (contentVersion.Trim() != "")
                    _xmlWrite.WriteAttributeString("contentVersion", contentVersion);
                _xmlWrite.WriteAttributeString("documentStructureVersion", documentStructureVersion);
                _xmlWrite.WriteAttributeString("documentStatus", documentStatus);
                // _agregadoDetallista is the precondition that every other detallista method
                // checks.
                _agregadoDetallista = true;
                _nodoAnterior = "detallista";
            }
        }

        /// <summary>
        /// Writes requestForPaymentIdentification with its entityType child once per document;
        /// later calls return silently. Its flag is the precondition for specialInstruction,
        /// orderIdentification and AdditionalInformation. An invalid value is reported with code
        /// 254, which lists the eight accepted codes.
        /// </summary>
        public void agregarRequestForPaymentIdentification(string valor)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (_agregadoRequestForPaymentId)
                return;
            if (valor != "INVOICE" && valor != "DEBIT_NOTE" && valor != "CREDIT_NOTE" && valor != "LEASE_RECEIPT" && valor != "HONORARY_RECEIPT" && valor != "PARTIAL_INVOICE" && valor != "TRANSPORT_DOCUMENT" && valor != "AUTO_INVOICE")
            {
                _codigoError = 254;
                _mensajeError = "Parámetros incorrectos Nodo requestForPaymentIdentification: El valor debe ser: 'INVOICE', 'DEBIT_NOTE', 'CREDIT_NOTE', 'LEASE_RECEIPT', 'HONORARY_RECEIPT', 'PARTIAL_INVOICE', 'TRANSPORT_DOCUMENT' o 'AUTO_INVOICE'";
            }
            else
            {
                _xmlWrite.WriteStartElement("detallista:requestForPaymentIdentification");
                _xmlWrite.WriteStartElement("detallista:entityType");
                // WriteNmToken accepts only valid XML name tokens. All eight accepted codes
                // qualify because they contain only letters and underscores.
                _xmlWrite.WriteNmToken(valor);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                _agregadoRequestForPaymentId = true;
            }
        }
        /// <summary>
        /// Writes a specialInstruction element with a code attribute and a text child. No flag
        /// blocks repeats, so each valid call adds another instruction. The method needs both
        /// detallista and requestForPaymentIdentification and otherwise returns silently; failures
        /// use code 255.
        /// </summary>
        public void agregarSpecialInstruction(string code, string text)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoRequestForPaymentId)
                return;
            if (code != "AAB" && code != "DUT" && code != "PUR" && code != "ZZZ")
            {
                _codigoError = 255;
                _mensajeError = "Parámetros incorrectos Nodo specialInstruction: El campo Code debe ser 'AAB', 'DUT', 'PUR' o 'ZZZ'.";
            }
            else if (text == "")
            {
                _codigoError = 255;
                _mensajeError = "Parámetros incorrectos Nodo specialInstruction: El campo Text no puede quedar vacío.";
            }
            else
            {
                _xmlWrite.WriteStartElement("detallista:specialInstruction");
                _xmlWrite.WriteAttributeString("code", code);
                _xmlWrite.WriteStartElement("detallista:text");
                // WriteString escapes markup characters, so free text containing an ampersand or
                // an angle bracket is stored as entities and does not break the document.
                _xmlWrite.WriteString(text);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }
        }
        /// <summary>
        /// Writes orderIdentification with the purchase number and an optional reference date. type
        /// must be exactly "ON" and numeroCompra must be non-empty; failures use code 256. The
        /// method needs requestForPaymentIdentification and otherwise returns silently.
        /// </summary>
        public void agregarOrderIdentification(string type, string numeroCompra, string referenceDate)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoRequestForPaymentId)
                return;
            if (_agregadoOrderIdentification)
                return;
            if (type != "ON")
            {
                _codigoError = 256;
                _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Type debe ser 'ON'.";
            }
            else
            {
                // fecha keeps its default when no date is given. A date made only of spaces is not
                // "", so it reaches DateTime.Parse and fails with the format error; the default
                // value is therefore never written.
                DateTime fecha = default(DateTime);
                if (numeroCompra == "")
                {
                    _codigoError = 256;
                    _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Número de Compra no puede quedar vacío.";
                }
                else
                {
                    if (referenceDate != "")
                    {
                        try
                        {
                            fecha = DateTime.Parse(referenceDate);
                        }
                        catch
                        {
                            _codigoError = 256;
                            _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Reference Date tiene un formato no válido.";
                            return;
                        }
                    }
                    _xmlWrite.WriteStartElement("detallista:orderIdentification");
                    _xmlWrite.WriteStartElement("detallista:referenceIdentification");
                    _xmlWrite.WriteAttributeString("type", type);
                    // Through WriteNmToken the writer itself rejects a purchase number that is not
                    // a valid name token, such as one containing a space or a slash. It does so by
                    // throwing an exception, and _mensajeError is not set.
                    _xmlWrite.WriteNmToken(numeroCompra);
                    _xmlWrite.WriteEndElement();
                    if (referenceDate.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:ReferenceDate");
                        // The yyyy-MM-ddK pattern drops the time of day. K adds nothing for text
                        // parsed without zone information and adds a zone designator otherwise.
                        _xmlWrite.WriteValue(fecha.ToString("yyyy-MM-ddK"));
                        _xmlWrite.WriteEndElement();
                    }
                    _xmlWrite.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Writes AdditionalInformation once per document. type must be one of eight codes and
        /// numeroRef must be non-empty; failures use code 257. Its flag is the precondition for
        /// agregarDeliveryNote and agregarBuyer. numeroRef goes through WriteNmToken, so the writer
        /// rejects a value containing spaces.
        /// </summary>
        public void agregarAdditionalInformation(string type, string numeroRef)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoRequestForPaymentId)
                return;
            if (_agregadoAdditionalInformation)
                return;
            if (type != "AAE" && type != "CK" && type != "ACE" && type != "ATZ" && type != "DQ" && type != "IV" && type != "ON" && type != "AWR")
            {
                _codigoError = 257;
                _mensajeError = "Parámetros incorrectos Nodo AdditionalInformation: El campo Type debe ser 'AAE', 'CK', 'ACE', 'ATZ', 'DQ', 'IV', 'ON' o 'AWR'.";
            }
            else if (numeroRef == "")
            {
                _codigoError = 257;
                _mensajeError = "Parámetros incorrectos Nodo AdditionalInformation: El campo Número de Referencia no puede quedar vacío.";
            }
            else
            {
                _xmlWrite.WriteStartElement("detallista:AdditionalInformation");
                _xmlWrite.WriteStartElement("detallista:referenceIdentification");
                _xmlWrite.WriteAttributeString("type", type);
                _xmlWrite.WriteNmToken(numeroRef);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                _agregadoAdditionalInformation = true;
            }
        }
        /// <summary>
        /// Writes a DeliveryNote element and can be called repeatedly once AdditionalInformation
        /// exists. The folio is written with WriteValue, so unlike the order number it may contain
        /// spaces. The date is handled as in agregarOrderIdentification; failures use code 258.
        /// </summary>
        public void agregarDeliveryNote(string folio, string referenceDate)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoAdditionalInformation)
                return;
            DateTime fecha = default(DateTime);
            if (folio == "")
            {
                _codigoError = 258;
                _mensajeError = "Parámetros incorrectos Nodo DeliveryNote: El campo Número de Folio no puede quedar vacío.";
            }
            else
            {
                if (referenceDate != "")
                {
                    try
                    {
                        fecha = DateTime.Parse(referenceDate);
                    }
                    catch
                    {
                        _codigoError = 258;
                        _mensajeError = "Parámetros incorrectos Nodo DeliveryNote: El campo Reference Date tiene un formato no válido.";
                        return;
                    }
                }
                _xmlWrite.WriteStartElement("detallista:DeliveryNote");
                _xmlWrite.WriteStartElement("detallista:referenceIdentification");
                _xmlWrite.WriteValue(folio);
                _xmlWrite.WriteEndElement();
                if (referenceDate.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:ReferenceDate");
                    _xmlWrite.WriteValue(fecha.ToString("yyyy-MM-ddK"));
                    _xmlWrite.WriteEndElement();
                }
                _xmlWrite.WriteEndElement();
            }
        }
        /// <summary>
        /// Writes buyer once per document, with a required gln and an optional contact name nested
        /// three levels deep inside contactInformation. Its flag is the precondition for seller,
        /// shipTo, InvoiceCreator, Customs and currency. Failures use code 259.
        /// </summary>
        public void agregarBuyer(string gln, string personOrDepartment)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoAdditionalInformation)
                return;
            if (_agregadoBuyer)
                return;
            if (gln == "")
            {
                _codigoError = 259;
                _mensajeError = "Parámetros incorrectos Nodo  buyer: El campo GLN no puede quedar vacío.";
            }
            else
            {
                if (gln != "")
                {
                    // Only the length is checked. A 13-character string of letters passes, while a
                    // 12-digit code fails.
                    if (gln.Length != 13)
                    {
                        _codigoError = 259;
                        _mensajeError = "Parámetros incorrectos Nodo buyer: El campo GLN debe tener una longitud de 13 caracteres.";
                        return;
                    }
                }
                _xmlWrite.WriteStartElement("detallista:buyer");
                _xmlWrite.WriteStartElement("detallista:gln");
                _xmlWrite.WriteValue(gln);
                _xmlWrite.WriteEndElement();
                if (personOrDepartment.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:contactInformation");
                    _xmlWrite.WriteStartElement("detallista:personOrDepartmentName");
                    _xmlWrite.WriteStartElement("detallista:text");
                    _xmlWrite.WriteValue(personOrDepartment);
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                }
                _xmlWrite.WriteEndElement();
                _agregadoBuyer = true;
            }
        }
        /// <summary>
        /// Writes a seller element with a gln and an alternatePartyIdentification whose type
        /// attribute and text come from the arguments; failures use code 260. The method needs
        /// buyer. No flag blocks repeats, so repeated valid calls write repeated seller elements.
        /// </summary>
        public void agregarSeller(string gln, string type, string codProveedor)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoBuyer)
                return;
            if (gln == "")
            {
                _codigoError = 260;
                _mensajeError = "Parámetros incorrectos Nodo  seller: El campo GLN no puede quedar vacío.";
            }
            else
            {
                if (gln != "")
                {
                    if (gln.Length != 13)
                    {
                        _codigoError = 260;
                        _mensajeError = "Parámetros incorrectos Nodo seller: El campo GLN debe tener una longitud de 13 caracteres.";
                        return;
                    }
                }
                // type must match one of the two identifiers exactly, and codProveedor is checked
                // only after type passes.
                if (type != "SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY" && type != "IEPS_REFERENCE")
                {
                    _codigoError = 260;
                    _mensajeError = "Parámetros incorrectos Nodo  seller: El campo Type debe ser 'SELLER_ASIGNED_IDENTIFIER_FOR_A_PARTY' o 'IEPS_REFERENCE'.";
                }
                else if (codProveedor == "")
                {
                    _codigoError = 260;
                    _mensajeError = "Parámetros incorrectos Nodo  seller: El campo Código de Proveedor no puede quedar vacío.";
                }
                else
                {
                    _xmlWrite.WriteStartElement("detallista:seller");
                    _xmlWrite.WriteStartElement("detallista:gln");
                    _xmlWrite.WriteValue(gln);
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteStartElement("detallista:alternatePartyIdentification");
                    _xmlWrite.WriteAttributeString("type", type);
                    _xmlWrite.WriteValue(codProveedor);
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Code 253, which detallista also uses, is reported only when every argument is empty.
        /// Otherwise each blank field is left out, and nameAndAddress is written only if at least
        /// one of its four fields is non-blank. For example, a call that gives only postalCode
        /// produces shipTo containing nameAndAddress with just a postalCode child.
        /// </summary>
        public void agregarShipTo(string gln, string name, string streetAddressOne, string city, string postalCode)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoBuyer)
                return;
            if (gln == "" && name == "" && streetAddressOne == "" && city == "" && postalCode == "")
            {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo shipTo: Todos los parámetros están vacíos.";
            }
            else
            {
                // gln is optional here, but when present it must be 13 characters long.
                if (gln != "")
                {
                    if (gln.Length != 13)
                    {
                        _codigoError = 253;
                        _mensajeError = "Parámetros incorrectos Nodo shipTo: El campo GLN debe tener una longitud de 13 caracteres.";
                        return;
                    }
                }
                _xmlWrite.WriteStartElement("detallista:shipTo");
                if (gln.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:gln");
                    _xmlWrite.WriteValue(gln);
                    _xmlWrite.WriteEndElement();
                } 
                if (name.Trim() != "" || streetAddressOne.Trim() != "" || city.Trim() != "" || postalCode.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:nameAndAddress");
                    if (name.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:name");
                        _xmlWrite.WriteValue(name);
                        _xmlWrite.WriteEndElement();
                    }
                    if (streetAddressOne.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:streetAddressOne");
                        _xmlWrite.WriteValue(streetAddressOne);
                        _xmlWrite.WriteEndElement();
                    }
                    if (city.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:city");
                        _xmlWrite.WriteValue(city);
                        _xmlWrite.WriteEndElement();
                    }                   
                    if (postalCode.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:postalCode");
                        _xmlWrite.WriteValue(postalCode);
                        _xmlWrite.WriteEndElement();
                    }
                    _xmlWrite.WriteEndElement();
                }
                _xmlWrite.WriteEndElement();
            }
        }
        /// <summary>
        /// Follows the same pattern as agregarShipTo, adds an optional
        /// alternatePartyIdentification, and reports failures with code 253. It needs buyer and can
        /// be repeated.
        /// </summary>
        public void agregarInvoiceCreator(string gln, string type, string idSecundariaEmisor, string name, string streetAddressOne, string city, string postalCode)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoBuyer)
                return;
            if (gln == "" && type == "" && idSecundariaEmisor == "" && name == "" && streetAddressOne == "" && city == "" && postalCode == "")
            {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: Todos los parámetros están vacíos.";
            }
            else
            {
                if (gln != "")
                {
                    if (gln.Length != 13)
                    {
                        _codigoError = 253;
                        _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo GLN debe tener una longitud de 13 caracteres.";
                        return;
                    }
                }
                // type and idSecundariaEmisor form a pair: if either is non-empty, type must be VA
                // or IA and the id must be non-empty. For example, "VA" with an empty id fails on
                // the id, and an empty type with an id fails on the type.
                if (type != "" || idSecundariaEmisor != "")
                {
                    if (type != "VA" && type != "IA")
                    {
                        _codigoError = 253;
                        _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo Type debe ser 'VA' o 'IA'.";
                        return;
                    }
                    if (idSecundariaEmisor == "")
                    {
                        _codigoError = 253;
                        _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo Identificación Secundaria del Emisor no puede quedar vacío.";
                        return;
                    }
                }
                _xmlWrite.WriteStartElement("detallista:InvoiceCreator");
                if (gln.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:gln");
                    _xmlWrite.WriteValue(gln);
                    _xmlWrite.WriteEndElement();
                }
                // Whether alternatePartyIdentification is written depends on type alone. The pair
                // check above ensures that the id is present whenever a type has passed it.
                if (type.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:alternatePartyIdentification");
                    _xmlWrite.WriteAttributeString("type", type);
                    _xmlWrite.WriteValue(idSecundariaEmisor);
                    _xmlWrite.WriteEndElement();
                }
                if ((name.Trim() != "" || streetAddressOne.Trim() != "" || city.Trim() != "") || postalCode.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:nameAndAddress");
                    if (name.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:name");
                        _xmlWrite.WriteValue(name);
                        _xmlWrite.WriteEndElement();
                    }
                    if (streetAddressOne.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:streetAddressOne");
                        _xmlWrite.WriteValue(streetAddressOne);
                        _xmlWrite.WriteEndElement();
                    }
                    if (city.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:city");
                        _xmlWrite.WriteValue(city);
                        _xmlWrite.WriteEndElement();
                    }
                    if (postalCode.Trim() != "")
                    {
                        _xmlWrite.WriteStartElement("detallista:postalCode");
                        _xmlWrite.WriteValue(postalCode);
                        _xmlWrite.WriteEndElement();
                    }
                    _xmlWrite.WriteEndElement();
                }
                _xmlWrite.WriteEndElement();
            }
        }
        /// <summary>
        /// An empty gln writes nothing and sets no error, so the call does nothing. A non-empty gln
        /// must be 13 characters long, otherwise code 253 is reported. Each valid call adds another
        /// Customs element.
        /// </summary>
        public void agregarCustoms(string gln)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoBuyer)
                return;
            if (gln != "")
            {
                if (gln.Length != 13)
                {
                    _codigoError = 253;
                    _mensajeError = "Parámetros incorrectos Nodo Customs: El campo GLN debe tener una longitud de 13 caracteres.";
                    return;
                }
            }
            if (gln.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:Customs");
                _xmlWrite.WriteStartElement("detallista:gln");
                _xmlWrite.WriteValue(gln);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }  
        }

        /// <summary>
        /// Writes a currency element. The ISO code must be one of three values and the currency
        /// function one of three values; failures use code 261. The exchange rate is optional: it
        /// is left out when exactly 0 and otherwise formatted with _decimales. For example, USD
        /// with BILLING_CURRENCY and a rate of 0 gives a currency element holding only
        /// currencyFunction.
        /// </summary>
        public void agregarCurrency(string currencyIsoCode, string funcionDivisa, double tasaCambio)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoBuyer)
                return;
            if (currencyIsoCode != "MXN" && currencyIsoCode != "XEU" && currencyIsoCode != "USD")
            {
                _codigoError = 261;
                _mensajeError = "Parámetros incorrectos Nodo  currency: El campo Currency ISO Code debe ser 'MXN', 'XEU' o 'USD'.";
            }
            else if (funcionDivisa != "BILLING_CURRENCY" && funcionDivisa != "PRICE_CURRENCY" && funcionDivisa != "PAYMENT_CURRENCY")
            {
                _codigoError = 261;
                _mensajeError = "Parámetros incorrectos Nodo  currency: El campo Función Divisa debe ser 'BILLING_CURRENCY', 'PRICE_CURRENCY' o 'PAYMENT_CURRENCY'.";
            }
            else
            {
                _xmlWrite.WriteStartElement("detallista:currency");
                _xmlWrite.WriteAttributeString("currencyISOCode", currencyIsoCode);
                _xmlWrite.WriteStartElement("detallista:currencyFunction");
                // WriteNmToken is valid here because all three function values contain only
                // letters and underscores.
                _xmlWrite.WriteNmToken(funcionDivisa);
                _xmlWrite.WriteEndElement();
                if (tasaCambio != 0)
                {
                    _xmlWrite.WriteStartElement("detallista:rateOfChange");
                    _xmlWrite.WriteValue(FormatoNumero(tasaCambio, _decimales));
                    _xmlWrite.WriteEndElement();
                }
                _xmlWrite.WriteEndElement();
            }
        }

        #endregion
    }
}
