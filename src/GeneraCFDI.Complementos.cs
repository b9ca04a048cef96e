/*
 * Writes the XML for several SAT complements (Aerolineas, NotariosPublicos,
 * TuristaPasajeroExtranjero, Divisas, Donatarias and LeyendasFiscales) through the shared writer
 * _xmlWrite, one element per call. Every public method returns at once while _mensajeError is
 * non-empty, and a failed check sets _codigoError and _mensajeError instead of throwing. Once one
 * check fails, every later call writes nothing. Order is enforced through _nodoAnterior, which
 * holds the name of the last node written: each method checks it before writing and then
 * overwrites it. Several elements are left open so that later calls nest children inside them, and
 * later siblings close them again. The first top-level complement opens cfdi:Complemento and sets
 * _agregadoComplemento so that later complements share that one element, while _coproSocConyugalE
 * carries a Si/No choice from a parent node to decide which kind of child node is accepted.
 */
using System;
using System.Linq;
using System.Xml.Schema;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using Gma.QrCodeNet.Encoding;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region Complemento Aerolineas
        /// <summary>
        /// Opens aerolineas:Aerolineas with its namespace, schema location, fixed Version and the
        /// TUA amount formatted by FormatoNumero with _decimales places. The element is not closed
        /// here, so agregarOtrosCargos can write inside it.
        /// </summary>
        public void agregarAerolineas(double tua)
        {
            // Guard used by every method in this file: an earlier error makes the call do nothing,
            // so the first failure is the one reported.
            if (_mensajeError != "") return;

            // Only an exact zero is rejected; negative amounts pass through to the attribute.
            if (tua == 0)
            {
                _codigoError = 218;
                _mensajeError = "Parámetros incorrectos Nodo Aerolineas: El campo TUA no puede ser 0";
                return;
            }

            // Which closing helper runs depends on whether cfdi:Complemento has already been
            // opened by an earlier complement.
            if (!_agregadoComplemento) CerrarNodosComplemento(); else CerrarNodosComprobante();

            if (!_agregadoComplemento)
            {
                // Opened once per document; the flag makes every later complement write inside the
                // same element rather than opening a second one.
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("aerolineas:Aerolineas");
            _xmlWrite.WriteAttributeString("xmlns:aerolineas", "http://www.sat.gob.mx/aerolineas");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/aerolineas http://www.sat.gob.mx/sitio_internet/cfd/aerolineas/aerolineas.xsd");
            _xmlWrite.WriteAttributeString("Version", "1.0");
            _xmlWrite.WriteAttributeString("TUA", FormatoNumero(tua, _decimales));
            // Setting this marker is what lets agregarOtrosCargos accept the next call.
            _nodoAnterior = "Aerolineas";
        }
        /// <summary>
        /// Writes aerolineas:OtrosCargos and leaves it open so that agregarCargo calls nest inside
        /// it. The value check runs before the sequence check, so a zero total reports code 219
        /// even when the call is also out of order.
        /// </summary>
        public void agregarOtrosCargos(double totalCargos)
        {
            if (_mensajeError != "") return;

            if (totalCargos == 0)
            {
                _codigoError = 219;
                _mensajeError = "Parámetros incorrectos Nodo OtrosCargos: El campo TotalCargos no puede ser 0";
                return;
            }

            // Accepted only directly after agregarAerolineas; any other last node, including a
            // previous OtrosCargos, fails with code 512.
            if (_nodoAnterior != "Aerolineas")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Otros cargos sólo va debajo del nodo Aerolineas";
                return;
            }

            _xmlWrite.WriteStartElement("aerolineas:OtrosCargos");
            _xmlWrite.WriteAttributeString("TotalCargos", FormatoNumero(totalCargos, _decimales));
            _nodoAnterior = "AerolineasOtrosCargos";
        }

        /// <summary>
        /// Writes one complete aerolineas:Cargo element inside the open OtrosCargos. Both
        /// missing-value checks share code 120.
        /// </summary>
        public void agregarCargo(string codigoCargo, double importe)
        {
            if (_mensajeError != "") return;

            if (codigoCargo == "")
            {
                _codigoError = 120;
                _mensajeError = "Faltan parámetros en el Nodo Cargo: El campo Codigo Cargo no puede quedar vacío";
                return;
            }
            if (importe == 0)
            {
                _codigoError = 120;
                _mensajeError = "Faltan parámetros en el Nodo Cargo: El campo Importe no puede ser 0";
                return;
            }

            // Accepting the method's own marker lets the caller repeat it. For example,
            // OtrosCargos, Cargo, Cargo produces two sibling Cargo elements under one OtrosCargos.
            if (_nodoAnterior != "AerolineasOtrosCargos" && _nodoAnterior != "AerolineasCargo")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Cargo sólo va debajo del nodo Aerolineas:OtrosCargos o de otro nodo Cargo";
                return;
            }

            _xmlWrite.WriteStartElement("aerolineas:Cargo");
            _xmlWrite.WriteAttributeString("CodigoCargo", codigoCargo);
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(importe, _decimales));
            // Cargo is closed right away because it has no children; only its parent elements stay
            // open.
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "AerolineasCargo";
        }
        #endregion

        #region Complemento Notarios Públicos
        /// <summary>
        /// Opens notariospublicos:NotariosPublicos and leaves it open for DescInmueble and
        /// DatosOperacion. Only the exact string "1.0" is accepted as the version.
        /// </summary>
        public void agregarNotariosPublicos(string version)
        {
            if (_mensajeError != "") return;

            if (version != "1.0")
            {
                _codigoError = 242;
                _mensajeError = "242 Parámetros incorrectos Nodo NotariosPublicos: La versión debe ser 1.0";
                return;
            }

            // Same closing choice as the Aerolineas complement, keyed on whether cfdi:Complemento
            // is already open.
            if (!_agregadoComplemento) CerrarNodosComplemento(); else CerrarNodosComprobante();

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("notariospublicos:NotariosPublicos");
            _xmlWrite.WriteAttributeString("xmlns:notariospublicos", "http://www.sat.gob.mx/notariospublicos");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/notariospublicos http://www.sat.gob.mx/sitio_internet/cfd/notariospublicos/notariospublicos.xsd");
            _xmlWrite.WriteAttributeString("Version", version);
            _nodoAnterior = "NotariosPublicos";
            return;

        }
        /// <summary>
        /// Validates one property description and writes it as a closed DescInmueble. The checks
        /// run in a fixed order and stop at the first failure, each reporting code 243.
        /// </summary>
        public void agregarDescInmueble(string tipoInmueble, string calle, string noExterior, string noInterior, string colonia, string localidad, string referencia, string municipio, int estado, string pais, string codigoPostal)
        {
            if (_mensajeError != "") return;

            // The type is wrapped in pipes before the lookup so that it must match a whole entry.
            // For example, "03" becomes "|03|" and is found, while "3" becomes "|3|" and is
            // rejected.
            var tiposI = "|01|02|03|04|05|";
            if (!tiposI.Contains("|" + tipoInmueble + "|"))
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Tipo de Inmueble no es válido.";
                return;
            }
            if (calle == "")
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Calle no puede quedar vacío.";
                return;
            }
            if (municipio == "")
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Municipio no puede quedar vacío.";
                return;
            }
            // The state number must be 1 to 32. It is later written with two digits, so 9 becomes
            // "09".
            if (estado < 1 || estado > 32)
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El número de Estado no es válido.";
                return;
            }
            if (pais == "")
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Pais no puede quedar vacío.";
                return;
            }
            // The postal code format rule lives in CPValido; any code it rejects stops the node.
            if (!CPValido(codigoPostal))
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Código Postal es incorrecto.";
                return;
            }
            // Allowed right after NotariosPublicos or after another DescInmueble, so several
            // descriptions can follow one another.
            if (_nodoAnterior != "NotariosPublicos" && _nodoAnterior != "DescInmueble")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DesInmueble sólo va debajo del nodo Notarios Públicos u otro DescInmueble";
                return;
            }

            // Only the first description opens the DescInmuebles wrapper. Later ones land inside
            // the same wrapper, which stays open until agregarDatosOperacion closes it.
            if (_nodoAnterior == "NotariosPublicos")
                _xmlWrite.WriteStartElement("notariospublicos:DescInmuebles");

            _xmlWrite.WriteStartElement("notariospublicos:DescInmueble");
            _xmlWrite.WriteAttributeString("TipoInmueble", tipoInmueble);
            _xmlWrite.WriteAttributeString("Calle", calle);
            // Optional attributes are written only when non-blank after trimming, but the
            // untrimmed value is what gets written.
            if (noExterior.Trim() != "") _xmlWrite.WriteAttributeString("NoExterior", noExterior);
            if (noInterior.Trim() != "") _xmlWrite.WriteAttributeString("NoInterior", noInterior);
            if (colonia.Trim() != "") _xmlWrite.WriteAttributeString("Colonia", colonia);
            if (localidad.Trim() != "") _xmlWrite.WriteAttributeString("Localidad", localidad);
            if (referencia.Trim() != "") _xmlWrite.WriteAttributeString("Referencia", referencia);
            _xmlWrite.WriteAttributeString("Municipio", municipio);
            _xmlWrite.WriteAttributeString("Estado", estado.ToString("D2"));
            _xmlWrite.WriteAttributeString("Pais", pais);
            _xmlWrite.WriteAttributeString("CodigoPostal", codigoPostal);
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "DescInmueble";
        }
        /// <summary>
        /// Writes a closed DatosOperacion element with the instrument number, date and amounts. The
        /// instrument number must be 1 to 999999; a zero or negative IVA is not rejected.
        /// </summary>
        public void agregarDatosOperacion(int numInstrumentoNotarial, string fechaInstNotarial, double montoOperacion, double subTotal, double iva)
        {
            if (_mensajeError != "") return;

            if (numInstrumentoNotarial < 1 || numInstrumentoNotarial > 999999)
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El campo Número Instrumento Notarial no es válido.";
                return;
            }
            DateTime fechaInstrumentoNotarial;
            try
            {
                // DateTime.Parse uses the current culture, so the accepted text layouts depend on
                // the machine's regional settings; any parse exception is turned into code 244.
                fechaInstrumentoNotarial = DateTime.Parse(fechaInstNotarial);
            }
            catch
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El formato de la Fecha del Instrumento Notarial es incorrecto.";
                return;
            }
            if (montoOperacion == 0)
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El campo Monto Operación no puede ser 0";
                return;
            }
            if (subTotal == 0)
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El campo Subtotal no puede ser 0";
                return;
            }

            if (_nodoAnterior != "NotariosPublicos" && _nodoAnterior != "DescInmueble")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Datos Notario sólo va debajo del nodo Notarios Públicos ó DescInmueble";
                return;
            }

            // After a DescInmueble, the still-open DescInmuebles wrapper has to be closed first so
            // DatosOperacion becomes its sibling. Directly after NotariosPublicos there is nothing
            // to close.
            if (_nodoAnterior == "DescInmueble")
                _xmlWrite.WriteEndElement();

            _xmlWrite.WriteStartElement("notariospublicos:DatosOperacion");
            _xmlWrite.WriteAttributeString("NumInstrumentoNotarial", numInstrumentoNotarial.ToString());
            // The "K" specifier adds offset information only when the parsed value carries a Kind.
            // A plain date string parses as Unspecified, so only year-month-day is written.
            _xmlWrite.WriteAttributeString("FechaInstNotarial", fechaInstrumentoNotarial.ToString("yyyy-MM-ddK"));
            _xmlWrite.WriteAttributeString("MontoOperacion", FormatoNumero(montoOperacion, _decimales));
            _xmlWrite.WriteAttributeString("Subtotal", FormatoNumero(subTotal, _decimales));
            _xmlWrite.WriteAttributeString("IVA", FormatoNumero(iva, _decimales));
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "DatosOperacion";
        }
        /// <summary>
        /// Writes a closed DatosNotario element and must come directly after DatosOperacion. The
        /// CURP rule is delegated to curpValida, the notary number must be 1 to 999, and the state
        /// number must be 1 to 32.
        /// </summary>
        public void agregarDatosNotario(string curp, int numNotaria, int entidadFederativa, string adscripcion)
        {
            if (_mensajeError != "") return;

            if (!curpValida(curp))
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo DatosNotario: La CURP no es válida.";
                return;
            }

            if (numNotaria < 1 || numNotaria > 999)
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo DatosNotario: El Número de Notaría no es válido.";
                return;
            }

            if (entidadFederativa < 1 || entidadFederativa > 32)
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo DatosNotario: El Número de Entidad Federativa no es válido.";
                return;
            }
            if (_nodoAnterior != "DatosOperacion")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Datos Notario sólo va debajo del nodo Datos Operación";
                return;
            }

            _xmlWrite.WriteStartElement("notariospublicos:DatosNotario");
            _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteAttributeString("NumNotaria", numNotaria.ToString());
            // Two-digit state, so entity 5 is written as "05".
            _xmlWrite.WriteAttributeString("EntidadFederativa", entidadFederativa.ToString("D2"));
            if (adscripcion.Trim() != "") _xmlWrite.WriteAttributeString("Adscripcion", adscripcion);
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "DatosNotario";
        }
        /// <summary>
        /// Opens DatosEnajenante, leaving it open for seller children, and records the Si/No answer
        /// in _coproSocConyugalE.
        /// </summary>
        public void agregarDatosEnajenante(string coproSocConyugalE)
        {
            if (_mensajeError != "") return;

            // Comparison is exact and case-sensitive, so "si" or "Sí" are rejected with code 246.
            if (coproSocConyugalE != "Si" && coproSocConyugalE != "No")
            {
                _codigoError = 246;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenante: El campo Sociedad Conyugal debe ser 'Si' o 'No'.";
                return;
            }
            // The flag decides which child the next call may add: "No" admits
            // agregarDatosUnEnajenante and "Si" admits agregarDatosEnajenanteCopSC.
            if (coproSocConyugalE == "Si") _coproSocConyugalE = true; else if (coproSocConyugalE == "No") _coproSocConyugalE = false;
            if (_nodoAnterior != "DatosNotario")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Datos Enajenante sólo va debajo del nodo Datos Notario";
                return;
            }
            _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenante");
            _xmlWrite.WriteAttributeString("CoproSocConyugalE", coproSocConyugalE);
            _nodoAnterior = "DatosEnajenante";

        }

        /// <summary>
        /// Writes one closed DatosUnEnajenante element. Because it needs the last node to be
        /// DatosEnajenante and then replaces that marker, a second call in a row fails the sequence
        /// check, so at most one such node follows each DatosEnajenante.
        /// </summary>
        public void agregarDatosUnEnajenante(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp)
        {
            if (_mensajeError != "") return;

            if (nombre == "")
            {
                _codigoError = 247;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: El campo Nombre no puede quedar vacío.";
                return;
            }

            // The check is against "" only, so a whitespace-only surname passes here but is then
            // left out by the Trim test when the attributes are written.
            if (apellidoPaterno == "")
            {
                _codigoError = 247;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: El campo Apellido Paterno no puede quedar vacío.";
                return;
            }

            // Emptiness is reported separately from format, so an empty RFC gets the "vacío"
            // message rather than the rfcValido one.
            if (rfc == "")
            {
                _codigoError = 247;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: El campo RFC no puede quedar vacío.";
                return;
            }

            if (!rfcValido(rfc))
            {
                _codigoError = 247;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: El RFC tiene un formato no válido.";
                return;
            }

            if (curp == "")
            {
                _codigoError = 247;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: El campo CURP no puede quedar vacío.";
                return;

            }

            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 247;
                    _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: La CURP no es válida.";
                    return;

                }
            }
            if (_nodoAnterior != "DatosEnajenante")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DatosUnEnajenante sólo va debajo del nodo Datos Enajenante";
                return;
            }

            // A "Si" answer on the parent requires co-ownership nodes instead, so this
            // single-seller node is refused with code 512.
            if (_coproSocConyugalE == true)
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DatosUnEnajenante sólo va debajo del nodo Datos Enajenante siempre que el atributo CoproSocConyugalE sea No";
                return;
            }

            _xmlWrite.WriteStartElement("notariospublicos:DatosUnEnajenante");
            _xmlWrite.WriteAttributeString("Nombre", nombre);
            if (apellidoPaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);
            if (apellidoMaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);
            _xmlWrite.WriteAttributeString("RFC", rfc);
            if (curp.Trim() != "") _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "DatosUnEnajenante";

        }
        /// <summary>
        /// Writes one seller of a co-ownership or conjugal society, including a Porcentaje share
        /// that may not be zero. The node can be repeated, and an empty CURP skips CURP validation
        /// entirely.
        /// </summary>
        public void agregarDatosEnajenanteCopSC(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp, double porcentaje)
        {
            if (_mensajeError != "") return;

            if (nombre == "")
            {
                _codigoError = 248;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenanteCopSC: El campo Nombre no puede quedar vacío.";
                return;
            }

            if (!rfcValido(rfc))
            {
                _codigoError = 248;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenanteCopSC: El RFC no es válido.";
                return;
            }

            if (porcentaje == 0)
            {
                _codigoError = 248;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenanteCopSC: El campo Porcentaje no puede ser 0.";
                return;
            }

            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 248;
                    _mensajeError = "Parámetros incorrectos Nodo DatosEnajenanteCopSC: La CURP no es válida.";
                    return;

                }
            }

            // Repetition works because the method's own marker is accepted as the previous node.
            if (_nodoAnterior != "DatosEnajenante" && _nodoAnterior != "DatosEnajenanteCopSC")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DatosUnEnajenante sólo va debajo del nodo Datos Enajenante";
                return;
            }

            // Refused when the parent said "No"; that case takes the single-seller node instead.
            if (_coproSocConyugalE == false)
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DatosEnajenanteCopSC sólo va debajo del nodo Datos Enajenante siempre que el atributo CoproSocConyugalE sea Sí";
                return;
            }

            // The first co-owner opens the DatosEnajentesCopSC wrapper and leaves it open, and the
            // following co-owners are written inside it.
            if (_nodoAnterior == "DatosEnajenante")
            {
                _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenantesCopSC");
            }
            _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenanteCopSC");
            _xmlWrite.WriteAttributeString("Nombre", nombre);
            if (apellidoPaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);
            if (apellidoMaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);
            _xmlWrite.WriteAttributeString("RFC", rfc);
            if (curp.Trim() != "") _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteAttributeString("Porcentaje", FormatoNumero(porcentaje, _decimales));
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "DatosEnajenanteCopSC";
        }
        /// <summary>
        /// Opens DatosAdquiriente after the seller section has been closed. It overwrites
        /// _coproSocConyugalE with the buyer's own Si/No answer, so the seller's choice is no
        /// longer available to later calls.
        /// </summary>
        public void agregarDatosAdquiriente(string coproSocConyugalE)
        {
            if (_mensajeError != "") return;

            if (coproSocConyugalE != "Si" && coproSocConyugalE != "No")
            {
                _codigoError = 249;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquiriente: El campo Sociedad Conyugal debe ser 'Si' o 'No'.";
                return;
            }
            if (coproSocConyugalE == "Si") _coproSocConyugalE = true; else if (coproSocConyugalE == "No") _coproSocConyugalE = false;

            // The buyer section can start only after at least one seller child has been written.
            if (_nodoAnterior != "DatosUnEnajenante" && _nodoAnterior != "DatosEnajenanteCopSC")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Datos Adquiriente sólo va debajo del nodo DatosUnEnajenante o DatosEnajenanteCopSC";
                return;
            }

            // After a single seller, only DatosEnajenante is still open, because DatosUnEnajenante
            // closed itself, so one end tag is enough.
            if (_nodoAnterior == "DatosUnEnajenante")
            {
                _xmlWrite.WriteEndElement();
            }
            // After co-owners, two elements are open: the DatosEnajenantesCopSC wrapper and
            // DatosEnajenante. They are closed innermost first.
            if (_nodoAnterior == "DatosEnajenanteCopSC")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }

            _xmlWrite.WriteStartElement("notariospublicos:DatosAdquiriente");
            _xmlWrite.WriteAttributeString("CoproSocConyugalE", coproSocConyugalE);
            _nodoAnterior = "DatosAdquiriente";

        }
        /// <summary>
        /// Writes one closed DatosUnAdquiriente. It is accepted only directly after
        /// DatosAdquiriente and only when the buyer answered "No". Unlike the seller version, an
        /// empty CURP is allowed and simply omitted.
        /// </summary>
        public void agregarDatosUnAdquiriente(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp)
        {
            if (_mensajeError != "") return;

            if (nombre == "")
            {
                _codigoError = 250;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnAdquiriente: El campo Nombre no puede quedar vacío.";
                return;
            }

            // Empty and badly formed RFCs both go through rfcValido and share one message.
            if (!rfcValido(rfc))
            {
                _codigoError = 250;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnAdquiriente: El RFC tiene un formato no válido.";
                return;
            }

            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 250;
                    _mensajeError = "Parámetros incorrectos Nodo DatosUnAdquiriente: La CURP no es válida.";
                    return;

                }
            }
            if (_nodoAnterior != "DatosAdquiriente")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DatosUnAdquiriente sólo va debajo del nodo Datos Adquiriente";
                return;
            }

            if (_coproSocConyugalE == true)
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DatosUnAdquiriente sólo va debajo del nodo Datos Adquiriente siempre que el atributo CoproSocConyugalE sea No";
                return;
            }

            _xmlWrite.WriteStartElement("notariospublicos:DatosUnAdquiriente");
            _xmlWrite.WriteAttributeString("Nombre", nombre);
            if (apellidoPaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);
            if (apellidoMaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);
            _xmlWrite.WriteAttributeString("RFC", rfc);
            if (curp.Trim() != "") _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "DatosUnAdquiriente";

        }
        /// <summary>
        /// Writes one buyer share under co-ownership and is repeatable in the same way as
        /// agregarDatosEnajenanteCopSC. The DatosAdquirientesCopSC wrapper opened on the first call
        /// is left open when this method returns.
        /// </summary>
        public void agregarDatosAdquirienteCopSC(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp, double porcentaje)
        {
            if (_mensajeError != "") return;

            if (nombre == "")
            {
                _codigoError = 251;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El campo Nombre no puede quedar vacío.";
                return;
            }

            if (!rfcValido(rfc))
            {
                _codigoError = 251;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El RFC no es válido.";
                return;
            }

            if (porcentaje == 0)
            {
                _codigoError = 251;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El campo Porcentaje no puede ser 0.";
                return;
            }

            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 251;
                    _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: La CURP no es válida.";
                    return;

                }
            }

            if (_nodoAnterior != "DatosAdquiriente" && _nodoAnterior != "DatosAdquirienteCopSC")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DatosAdquirienteCopSC sólo va debajo del nodo Datos Adquiriente o de otro DatosAdquirienteCopSC";
                return;
            }

            // Requires the buyer's answer to have been "Si"; with "No" only DatosUnAdquiriente is
            // accepted.
            if (_coproSocConyugalE == false)
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo DatosAdquirienteCopSC sólo va debajo del nodo Datos Adquiriente siempre que el atributo CoproSocConyugalE sea Sí";
                return;
            }
            if (_nodoAnterior == "DatosAdquiriente")
            {
                _xmlWrite.WriteStartElement("notariospublicos:DatosAdquirientesCopSC");
            }

            _xmlWrite.WriteStartElement("notariospublicos:DatosAdquirienteCopSC");
            _xmlWrite.WriteAttributeString("Nombre", nombre);
            if (apellidoPaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);
            if (apellidoMaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);
            _xmlWrite.WriteAttributeString("RFC", rfc);
            if (curp.Trim() != "") _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteAttributeString("Porcentaje", FormatoNumero(porcentaje, _decimales));
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "DatosAdquirienteCopSC";
        }
        #endregion

        #region Complemento Turista
        /// <summary>
        /// Opens tpe:TuristaPasajeroExtranjero and leaves it open for an optional datosTransito
        /// child. Unlike the Aerolineas and NotariosPublicos methods, it does not update
        /// _nodoAnterior; instead it sets _agregadoTurista.
        /// </summary>
        public void agregarTurista(string version, string fechaTransito, string tipoTransito)
        {
            if (_mensajeError != "") return;

            if (version != "1.0")
            {
                _codigoError = 221;
                _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: La versión debe ser 1.0";
                return;
            }
            DateTime fecha;
            try
            {
                // Parsed with the current culture; a parse exception becomes code 221.
                fecha = DateTime.Parse(fechaTransito);
            }
            catch
            {
                _codigoError = 221;
                _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: El formato de la fecha es incorrecto";
                return;
            }

            // Only the exact strings "Arribo" and "Salida" are accepted.
            if (tipoTransito != "Arribo" && tipoTransito != "Salida")
            {
                _codigoError = 221;
                _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: El campo Tipo Tránsito debe ser 'Arribo' o 'Salida')";
                return;

            }
            // This complement always calls CerrarNodosComplemento, whether or not cfdi:Complemento
            // is already open.
            CerrarNodosComplemento();

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("tpe:TuristaPasajeroExtranjero");
            _xmlWrite.WriteAttributeString("xmlns:tpe", "http://www.sat.gob.mx/TuristaPasajeroExtranjero");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/TuristaPasajeroExtranjero http://www.sat.gob.mx/sitio_internet/cfd/TuristaPasajeroExtranjero/TuristaPasajeroExtranjero.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            // The "s" format writes the sortable date and time without an offset, for example
            // 2-digit month, day, hour, minute and second separated by "-", "T" and ":".
            _xmlWrite.WriteAttributeString("fechadeTransito", fecha.ToString("s"));
            _xmlWrite.WriteAttributeString("tipoTransito", tipoTransito);
            _agregadoTurista = true;
        }
        /// <summary>
        /// Writes the single tpe:datosTransito child inside the open Turista element.
        /// </summary>
        public void agregarDatosTransito(string via, string tipoId, string numeroId, string nacionalidad, string empresaTransporte, string idTransporte)
        {
            if (_mensajeError != "") return;

            // Without a prior agregarTurista the call is ignored silently: no error code is set,
            // so the caller gets no signal.
            if (!_agregadoTurista)
            {
                return;
            }

            // A second call is also ignored without an error, which keeps at most one
            // datosTransito per document.
            if (_agregadoDatosTransito)
            {
                return;
            }
            // The exact accented spellings are required, so "Aerea" without the accent fails with
            // code 222.
            if (via != "Aérea" && via != "Marítima" && via != "Terrestre")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Vía ndebe ser: 'Aérea', 'Marítima' o 'Terrestre'. ";
                return;
            }

            if (tipoId == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Tipo Id no puede quedar vacío.";
                return;
            }

            if (numeroId == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Numero Id no puede quedar vacío.";
                return;
            }
            if (nacionalidad == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Nacionalidad no puede quedar vacío.";
                return;
            }
            if (empresaTransporte == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Empresa Transporte no puede quedar vacío.";
                return;
            }

            _xmlWrite.WriteStartElement("tpe:datosTransito");
            _xmlWrite.WriteAttributeString("Via", via);
            _xmlWrite.WriteAttributeString("TipoId", tipoId);
            _xmlWrite.WriteAttributeString("NumeroId", numeroId);
            _xmlWrite.WriteAttributeString("Nacionalidad", nacionalidad);
            _xmlWrite.WriteAttributeString("EmpresaTransporte", empresaTransporte);
            // IdTransporte is the only optional field; it is written only when non-blank.
            if (idTransporte.Trim() != "") _xmlWrite.WriteAttributeString("IdTransporte", idTransporte);
            _xmlWrite.WriteEndElement();
            _agregadoDatosTransito = true;
        }
        #endregion

        #region Complemento Divisas
        /// <summary>
        /// Writes a complete divisas:Divisas element in a single call; it has no children, so it is
        /// closed immediately. Only "1.0" is accepted as the version, and the operation type must
        /// be lowercase "compra" or "venta".
        /// </summary>
        public void agregarDivisas(string version, string tipoOperacion)
        {
            if (_mensajeError != "") return;

            if (version != "1.0")
            {
                _codigoError = 223;
                _mensajeError = "Parámetros incorrectos Nodo Divisas: La versión debe ser 1.0.";
                return;
            }

            if (tipoOperacion != "compra" && tipoOperacion != "venta")
            {
                _codigoError = 223;
                _mensajeError = "Parámetros incorrectos Nodo Divisas: El campo Tipo Operación debe ser 'compra' o 'venta'.";
                return;
            }

            // Like the Turista complement, this closes previous nodes unconditionally and opens
            // cfdi:Complemento only if it is not open yet.
            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("divisas:Divisas");
            _xmlWrite.WriteAttributeString("xmlns:divisas", "http://www.sat.gob.mx/divisas");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/divisas http://www.sat.gob.mx/sitio_internet/cfd/divisas/divisas.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            _xmlWrite.WriteAttributeString("tipoOperacion", tipoOperacion);
            _xmlWrite.WriteEndElement();
        }
        #endregion

        #region Complemento Donatarias
        /// <summary>
        /// Writes a complete, closed donat:Donatarias element. The version must be exactly "1.1"
        /// and the authorisation number must be non-empty, while the leyenda is written as given,
        /// even when it is empty.
        /// </summary>
        public void agregarDonatarias(string version, string noAutorizacion, string fechaAutorizacion, string leyenda)
        {
            if (_mensajeError != "") return;

            if (version != "1.1")
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: La versión debe ser 1.1";
                return;
            }

            if (noAutorizacion == "")
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: El campo Numero de Autorización no puede quedar vacío.";
                return;
            }

            DateTime fecha;
            try
            {
                // Culture-dependent parse; a parse exception becomes code 227.
                fecha = DateTime.Parse(fechaAutorizacion);
            }
            catch
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: El formato de la fecha es incorrecto";
                return;
            }
            CerrarNodosComplemento();

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("donat:Donatarias");
            _xmlWrite.WriteAttributeString("xmlns:donat", "http://www.sat.gob.mx/donat");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/donat http://www.sat.gob.mx/sitio_internet/cfd/donat/donat.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            _xmlWrite.WriteAttributeString("noAutorizacion", noAutorizacion);
            // Only the date part is kept, so any time of day in the input is dropped.
            _xmlWrite.WriteAttributeString("fechaAutorizacion", fecha.ToString("yyyy-MM-dd"));
            _xmlWrite.WriteAttributeString("leyenda", leyenda);
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "Donatarias";
        }
        #endregion

        #region Complemento Leyendas Fiscales
        /// <summary>
        /// Opens leyendasFisc:LeyendasFiscales and leaves it open, setting both
        /// _agregadoLeyendasFiscales and _nodoAnterior for the calls that add child legends. The
        /// version must be exactly "1.0", and a wrong version reports code 228.
        /// </summary>
        public void agregarLeyendasFiscales(string version)
        {
            if (_mensajeError != "") return;

            if (version != "1.0")
            {
                _codigoError = 228;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: La versión debe ser 1.0";
                return;
            }

            if (!_agregadoComplemento) CerrarNodosComplemento(); else CerrarNodosComprobante();

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("leyendasFisc:LeyendasFiscales");
            _xmlWrite.WriteAttributeString("xmlns:leyendasFisc", "http://www.sat.gob.mx/leyendasFiscales");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/leyendasFiscales http://www.sat.gob.mx/sitio_internet/cfd/leyendasFiscales/leyendasFisc.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            _agregadoLeyendasFiscales = true;
            _nodoAnterior = "LeyendasFiscales";

        }
        #endregion
    }
}
