/*
 * Builds payroll complement nodes in the nomina12 namespace for a COM-exposed class. Callers fill
 * one Nomina through a sequence of agregar* calls, and each value is checked against the nomina12
 * schema held in Esquema before it is copied into an XmlSerializer object graph. Child items such
 * as SubContratacion, Percepcion, OtroPago and Incapacidad are collected in lists. They become
 * arrays only when agregarNodeNomina12 serializes the graph and appends its root element as one
 * line to stringNodes. Once Esquema.Errores.Mensajes holds any message, the agregar* methods
 * return before assigning values, so one failed check blocks the data of later calls. Calling
 * agregarNomina12 again flushes the previous Nomina before starting a new one, and GenerarXML
 * flushes the current one and returns all accumulated lines.
 */
namespace CYVEVIK
{
	using System;

	using System.IO;
	using System.Xml.Serialization;
	using System.Xml.XPath;
	using System.Text;
	using CYVEVIK.WSGeneraCFDI;
	using System.Security.Cryptography.X509Certificates;
	using System.Data;
	using System.Xml.Schema;
	using System.Xml;
	using System.Collections.Generic;
	using Gma.QrCodeNet.Encoding;
	using System.Drawing.Imaging;
	using System.Xml.Xsl;
	using CrystalDecisions.Shared;
	using System.Data.SqlClient;
	using XSDTraductor.clsObjetos;
	using CFDI_GenCodigo;
	using System.Runtime.InteropServices;

	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("CYVEVIK")]
	public partial class GeneraCFDI
	{
	
		/// <summary>
		/// Schema holder shared by all agregar* methods. Its Errores.Mensajes list also serves as
		/// the error gate: each method tests its count before and after validation, and nothing in
		/// this class clears it.
		/// </summary>
		public XSDAdmin Esquema;
		/// <summary>
		/// Accumulates the serialized Nomina root elements, one per line, in the order they were
		/// flushed; GenerarXML returns its whole content.
		/// </summary>
		private StringBuilder stringNodes;

		/// <summary>
		/// The Nomina being filled; it is replaced by inicializaNomina12 whenever agregarNomina12
		/// starts a new one.
		/// </summary>
		private Nomina Nomina;
		/// <summary>
		/// Child items are gathered in lists so each add is a simple append; agregarNodeNomina12
		/// converts them with ToArray just before serializing.
		/// </summary>
		private List<NominaReceptorSubContratacion> ListaNominaReceptorSubContratacion;
		private List<NominaPercepcionesPercepcion> ListaNominaPercepcionesPercepcion;
		/// <summary>
		/// Keyed by the index of a Percepcion in ListaNominaPercepcionesPercepcion.
		/// agregarNodeNomina12 copies each list into that Percepcion's HorasExtra, so every key
		/// must be a valid index.
		/// </summary>
		private Dictionary<int, List<NominaPercepcionesPercepcionHorasExtra>> DiccionarioNominaPercepcionesPercepcionHorasExtra;
		private List<NominaDeduccionesDeduccion> ListaNominaDeduccionesDeduccion;
		private List<NominaOtroPago> ListaNominaOtroPago;
		private List<NominaIncapacidad> ListaNominaIncapacidad;

		private string _rutaLayout;
		private string _serie;
		private string _folio;
		private string _fechaEmision;
		private string _moneda;
		private string _tipoCambio;
		private string _cadenaTimbre;
		private string _uuid;
		private string _fechaTimbrado;
		private string _noCertificadoPac;
		private string _selloSat;
		private string _correo;
		private string _nombreEmpleado;
		private string _usuarioPayPal;
		private string _rutaXslt;
		private InformacionAdicional objInfo;
		private string _cadenaOriginal;
		private string _sello;
		private string _base64Cert;
		private string _noCert;
		private DataTable dtbHoteles;
		private MemoryStream _memory;
		private XmlTextWriter _xmlWrite;
		private bool _agregadoComplemento;
		private bool _agregadoComplementoConcepto;
		/// <summary>
		/// Set once a Nomina has passed agregarNomina12; it tells the next agregarNomina12 call
		/// that there is a node to flush first.
		/// </summary>
		private bool _agregadoNomina12;
		private bool _agregadoTurista;
		private bool _agregadoLeyendasFiscales;
		private bool _agregadoDetallista;
		private bool _agregadoVehiculoUsado;
		private bool _agregadoDatosTransito;
		private bool _agregadoLeyenda;
		private bool _agregadoTerceros;
		private bool _agregadoIFT;
		private bool _agregadoImpuestosTerceros;
		private bool _agregadoRetencionesTerceros;
		private bool _agregadoTrasladosTerceros;
		private bool _agregadoREquestPaymentId;
		private bool _coproSocConyugalE;
		private bool _agregadoRequestForPaymentId;
		private bool _agregadoOrderIdentification;
		private bool _agregadoAdditionalInformation;
		private bool _agregadoBuyer;
		private bool _agregadoLineItem;
		private bool _agregadoTradeItemId;
		private bool _agregadoInvoiceQuantity;
		private bool _agregadoTotalLineAmount;
		private string _ineTipoProceso;
		private string _ineTipoComite;
		private DataTable dtbNombreNomina;
		private XmlNamespaceManager cfdiNS;
		private string VersionCFDI;
		private string RfcEmisor;
		private string leyendaRfcEmisor;
		private string RfcReceptor;
		private string leyendaRfcReceptor;
		private string MensajesError;
		private decimal decTotalPercepciones;
		private decimal decTotalOtrosPagos;
		private decimal decTotalDeducciones;
		private decimal decTotal;
		private decimal decSubTotal;
		private decimal decDescuento;
		private decimal decTotalSueldos;
		private decimal decTotalSeparacionIndemnizacion;
		private decimal decTotalJubilacionPensionRetiro;
		private decimal decTotalGravado;
		private decimal decTotalExento;
		private int _codigoError = 0;
		private string _mensajeError = "";
		private int _decimales = 2;
		private StructCancel _cancelacion = new StructCancel();
		private string _xml = "";
		private string _xmlTimbrado = "";
		private string _infoAdicional = "";
		private string _Addenda = "";
		private string _observacion = "";
		private bool _candado = false;
		private string _nodoAnterior = "";
		private bool _totalimptras = false;
		private bool _totalimpret = false;
		private int _agregadoNodoPagos10 = 0;
		private bool _accesoCierreNodosPagos10 = true;
		private char[] _separadores = new char[] { '\r', '\n' };
		private XmlNode cfdi = null;
		private XmlNode nodeEmi = null;
		private XmlNode nodeRec = null;
		private XmlNode nodeComple = null;
		private XmlNode nodeNomina = null;
		private XmlNode nodeNomEmi = null;
		private XmlNode nodeNomRec = null;
		private XmlNode nodeNomPer = null;
		private XmlNodeList nodesComple = null;
		private XmlDocument MensajesErrorXml = new XmlDocument();
		private XmlDocument BancoXml = new XmlDocument();
		private XmlDocument CodigoPostalXml = new XmlDocument();
		private XmlDocument EstadoXml = new XmlDocument();
		private XmlDocument OrigenRecursoXml = new XmlDocument();
		private XmlDocument PaisXml = new XmlDocument();
		private XmlDocument PeriodicidadPagoXml = new XmlDocument();
		private XmlDocument RegimenFiscalXml = new XmlDocument();
		private XmlDocument RiesgoPuestoXml = new XmlDocument();
		private XmlDocument TipoContratoXml = new XmlDocument();
		private XmlDocument TipoDeduccionXml = new XmlDocument();
		private XmlDocument TipoHorasXml = new XmlDocument();
		private XmlDocument TipoIncapacidadXml = new XmlDocument();
		private XmlDocument TipoJornadaXml = new XmlDocument();
		private XmlDocument TipoNominaXml = new XmlDocument();
		private XmlDocument TipoOtroPagoXml = new XmlDocument();
		private XmlDocument TipoPercepcionXml = new XmlDocument();
		private XmlDocument TipoRegimenXml = new XmlDocument();
		private Dictionary<string, XmlDocument> ListaCatalogos = new Dictionary<string, XmlDocument>();
		

		/// <summary>
		/// Registers the nomina12 schema with Esquema so the attribute paths given to
		/// validarValorAtributo can be checked. No Nomina exists until agregarNomina12 is called.
		/// </summary>
		public GeneraCFDI()
		{
			stringNodes = new StringBuilder();
			Esquema = new XSDAdmin();
			
			Esquema.AgregarEsquema("http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd", true, null);
		}

		/// <summary>
		/// Discards the current graph and all pending child lists, so nothing from a previous
		/// Nomina carries into the next. Receptor is created here because SubContratacion is
		/// assigned to it unconditionally at serialization.
		/// </summary>
		private void inicializaNomina12()
		{
			Nomina = new Nomina();
			Nomina.Receptor = new NominaReceptor();
			ListaNominaReceptorSubContratacion = new List<NominaReceptorSubContratacion>();
			ListaNominaPercepcionesPercepcion = new List<NominaPercepcionesPercepcion>();
			ListaNominaDeduccionesDeduccion = new List<NominaDeduccionesDeduccion>();
			ListaNominaOtroPago = new List<NominaOtroPago>();
			ListaNominaIncapacidad = new List<NominaIncapacidad>();
			DiccionarioNominaPercepcionesPercepcionHorasExtra = new Dictionary<int, List<NominaPercepcionesPercepcionHorasExtra>>();
		}

		/// <summary>
		/// Serializes the current Nomina and returns every line collected so far. agregarNomina12
		/// must have run first, since the graph and lists only exist after inicializaNomina12.
		/// </summary>
		public string GenerarXML()
		{
			agregarNodeNomina12();
			return stringNodes.ToString();
		}

		private void agregarNodeNomina12()
		{
			// Asignar listas de nodos a sus Arrays
			foreach(KeyValuePair<int, List<NominaPercepcionesPercepcionHorasExtra>> item in DiccionarioNominaPercepcionesPercepcionHorasExtra)
			{
				// Each key is the position of a Percepcion in the list, so key 0 gives the first
				// added Percepcion its HorasExtra array. A key at or beyond the list count throws
				// ArgumentOutOfRangeException.
				ListaNominaPercepcionesPercepcion[item.Key].HorasExtra = DiccionarioNominaPercepcionesPercepcionHorasExtra[item.Key].ToArray();
			}

			// SubContratacion is always assigned and becomes an empty array when nothing was added.
			// OtrosPagos and Incapacidades are only assigned when at least one item was added.
			Nomina.Receptor.SubContratacion = ListaNominaReceptorSubContratacion.ToArray();

			// Percepcion and Deduccion arrays are attached only when their parent object was
			// created and the list is non-empty. Otherwise the property keeps whatever it held.
			if(Nomina.Percepciones != null && ListaNominaPercepcionesPercepcion.Count > 0)
				Nomina.Percepciones.Percepcion = ListaNominaPercepcionesPercepcion.ToArray();

			if(Nomina.Deducciones != null && ListaNominaDeduccionesDeduccion.Count > 0)
				Nomina.Deducciones.Deduccion = ListaNominaDeduccionesDeduccion.ToArray();

			if(ListaNominaOtroPago.Count > 0)
				Nomina.OtrosPagos = ListaNominaOtroPago.ToArray();
			if(ListaNominaIncapacidad.Count > 0)
				Nomina.Incapacidades = ListaNominaIncapacidad.ToArray();

			// Serialización del nodo Nomina	
			XmlSerializer serializadorNomina = new XmlSerializer(typeof(Nomina));
			// Registering the prefixes makes the output use nomina12: and xsi: instead of
			// serializer-generated ones.
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
			namespaces.Add("nomina12", "http://www.sat.gob.mx/nomina12");
			
			// Serializing through a navigator writer builds the node inside an XmlDocument, so an
			// attribute can be added to the root before it is turned into text.
			XmlDocument doc = new XmlDocument();
			XPathNavigator oNavegador = doc.CreateNavigator();
			using(XmlWriter writer = oNavegador.AppendChild())
			{
				serializadorNomina.Serialize(writer, Nomina, namespaces);
			}

			// Adds xsi:schemaLocation to the root, pairing the nomina12 namespace with the same
			// XSD URL registered in the constructor.
			XmlAttribute schemaLocation = doc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
			schemaLocation.Value = "http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd";
			doc.DocumentElement.Attributes.Append(schemaLocation);

			// Only the root element's markup is kept, without an XML declaration.
			stringNodes.AppendLine(doc.DocumentElement.OuterXml);
		}

		/// <summary>
		/// Performs the same flush as GenerarXML without returning the text; the node stays in
		/// stringNodes.
		/// </summary>
		public void GenerarXMLNode()
		{
			agregarNodeNomina12();
		}

		/// <summary>
		/// Starts a new Nomina. All values arrive as strings; an empty optional total leaves its
		/// attribute out.
		/// </summary>
		public void agregarNomina12(
			string Version
			,string TipoNomina
			,string FechaPago
			,string FechaInicialPago
			,string FechaFinalPago
			,string NumDiasPagados
			,string TotalPercepciones
			,string TotalDeducciones
			,string TotalOtrosPagos
			)
		{
			// A Nomina already filled is flushed to stringNodes before being replaced, so repeated
			// calls produce several Nomina elements in call order.
			if(_agregadoNomina12)
            {
				agregarNodeNomina12();
            }
			inicializaNomina12();
			// This check runs after the reset, so with an earlier error the new Nomina stays empty
			// and _agregadoNomina12 keeps its previous value.
			if(Esquema.Errores.Mensajes.Count > 0)
				return;
			// All nine values are checked before the count is tested again, so no assignment below
			// runs unless every check passed.
			Esquema.validarValorAtributo(Version, "nomina12:Nomina[@Version]");
			Esquema.validarValorAtributo(TipoNomina, "nomina12:Nomina[@TipoNomina]");
			Esquema.validarValorAtributo(FechaPago, "nomina12:Nomina[@FechaPago]");
			Esquema.validarValorAtributo(FechaInicialPago, "nomina12:Nomina[@FechaInicialPago]");
			Esquema.validarValorAtributo(FechaFinalPago, "nomina12:Nomina[@FechaFinalPago]");
			Esquema.validarValorAtributo(NumDiasPagados, "nomina12:Nomina[@NumDiasPagados]");
			Esquema.validarValorAtributo(TotalPercepciones, "nomina12:Nomina[@TotalPercepciones]");
			Esquema.validarValorAtributo(TotalDeducciones, "nomina12:Nomina[@TotalDeducciones]");
			Esquema.validarValorAtributo(TotalOtrosPagos, "nomina12:Nomina[@TotalOtrosPagos]");
			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			Nomina.Version = Version;
			// TipoNomina is looked up by the name as given, case-insensitively and with no "Item"
			// prefix, unlike the receptor catalogs. A name not in c_TipoNomina throws
			// ArgumentException.
			Nomina.TipoNomina = (c_TipoNomina)Enum.Parse(typeof(c_TipoNomina), TipoNomina, true);
			// Convert.ToDateTime and Convert.ToDecimal use the current thread culture, so a date
			// format or decimal separator that differs from it can change the value or reject it.
			Nomina.FechaPago = Convert.ToDateTime(FechaPago);
			Nomina.FechaInicialPago = Convert.ToDateTime(FechaInicialPago);
			Nomina.FechaFinalPago = Convert.ToDateTime(FechaFinalPago);
			Nomina.NumDiasPagados = Convert.ToDecimal(NumDiasPagados);

			if(!String.IsNullOrEmpty(TotalPercepciones)) 
				Nomina.TotalPercepciones = Convert.ToDecimal(TotalPercepciones);
			// The Specified flag tells XmlSerializer whether to write this value-type attribute.
			// An empty TotalPercepciones leaves the decimal at its default and the attribute out
			// of the output.
			Nomina.TotalPercepcionesSpecified = !String.IsNullOrEmpty(TotalPercepciones);
			if(!String.IsNullOrEmpty(TotalDeducciones)) 
				Nomina.TotalDeducciones = Convert.ToDecimal(TotalDeducciones);
			Nomina.TotalDeduccionesSpecified = !String.IsNullOrEmpty(TotalDeducciones);
			if(!String.IsNullOrEmpty(TotalOtrosPagos)) 
				Nomina.TotalOtrosPagos = Convert.ToDecimal(TotalOtrosPagos);
			Nomina.TotalOtrosPagosSpecified = !String.IsNullOrEmpty(TotalOtrosPagos);

			// Marks the Nomina for flushing by the next agregarNomina12 call.
			_agregadoNomina12 = true;
		}

		/// <summary>
		/// Sets the Emisor on the current Nomina, so agregarNomina12 must come first.
		/// </summary>
		public void agregarNominaEmisor12(
			string Curp
			,string RegistroPatronal
			,string RfcPatronOrigen
			)
		{
			if(Esquema.Errores.Mensajes.Count > 0)
				return;
			Esquema.validarValorAtributo(Curp, "nomina12:Nomina/nomina12:Emisor[@Curp]");
			Esquema.validarValorAtributo(RegistroPatronal, "nomina12:Nomina/nomina12:Emisor[@RegistroPatronal]");
			Esquema.validarValorAtributo(RfcPatronOrigen, "nomina12:Nomina/nomina12:Emisor[@RfcPatronOrigen]");
			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			// A new Emisor replaces any earlier one, dropping an EntidadSNCF already attached to
			// it. Empty strings leave the matching property null.
			Nomina.Emisor = new NominaEmisor();
			if(!String.IsNullOrEmpty(Curp)) Nomina.Emisor.Curp = Curp;
			if(!String.IsNullOrEmpty(RegistroPatronal)) Nomina.Emisor.RegistroPatronal = RegistroPatronal;
			if(!String.IsNullOrEmpty(RfcPatronOrigen)) Nomina.Emisor.RfcPatronOrigen = RfcPatronOrigen;
		}
		public void agregarNominaEmisorEntidadSNCF12(
			string OrigenRecurso
			,string MontoRecursoPropio
			)
		{
			if(Esquema.Errores.Mensajes.Count > 0)
				return;
			// EntidadSNCF hangs off Emisor, so agregarNominaEmisor12 must come first. The message
			// added here also blocks later agregar* calls.
			if(Nomina.Emisor == null)
			{
				Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'EntidadSNCF' primero debe agregar un elemento 'Nomina.Emisor'.");
				return;
			}
			Esquema.validarValorAtributo(OrigenRecurso, "nomina12:Nomina/nomina12:Emisor/nomina12:EntidadSNCF[@OrigenRecurso]");
			Esquema.validarValorAtributo(MontoRecursoPropio, "nomina12:Nomina/nomina12:Emisor/nomina12:EntidadSNCF[@MontoRecursoPropio]");
			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			Nomina.Emisor.EntidadSNCF = new NominaEmisorEntidadSNCF();
			// OrigenRecurso is parsed case-insensitively, without the "Item" prefix used for the
			// receptor catalogs.
			Nomina.Emisor.EntidadSNCF.OrigenRecurso = (c_OrigenRecurso)Enum.Parse(typeof(c_OrigenRecurso), OrigenRecurso, true);
			if(!String.IsNullOrEmpty(MontoRecursoPropio)) 
				Nomina.Emisor.EntidadSNCF.MontoRecursoPropio = Convert.ToDecimal(MontoRecursoPropio);
			Nomina.Emisor.EntidadSNCF.MontoRecursoPropioSpecified = !String.IsNullOrEmpty(MontoRecursoPropio);
		}

		// agrega el nodo receptor de Nomina 1.2
		public void agregarNominaReceptor12(
			string Curp
			,string NumSeguridadSocial
			,string FechaInicioRelLaboral
			,string Antigüedad
			,string TipoContrato
			,string Sindicalizado
			,string TipoJornada
			,string TipoRegimen
			,string NumEmpleado
			,string Departamento
			,string Puesto
			,string RiesgoPuesto
			,string PeriodicidadPago
			,string Banco
			,string CuentaBancaria
			,string SalarioBaseCotApor
			,string SalarioDiarioIntegrado
			,string ClaveEntFed
			)
		{
			// Antigüedad is replaced by what CalcularAntiguedad returns from the start date, the
			// current Nomina's FechaFinalPago as yyyy-MM-dd, and the caller's value. This runs
			// before the error check and reads Nomina, so agregarNomina12 must have been called.
			Antigüedad = CalcularAntiguedad(FechaInicioRelLaboral, Nomina.FechaFinalPago.ToString("yyyy-MM-dd"), Antigüedad);

			if(Esquema.Errores.Mensajes.Count > 0)
				return;
			Esquema.validarValorAtributo(Curp, "nomina12:Nomina/nomina12:Receptor[@Curp]");
			Esquema.validarValorAtributo(NumSeguridadSocial, "nomina12:Nomina/nomina12:Receptor[@NumSeguridadSocial]");
			Esquema.validarValorAtributo(FechaInicioRelLaboral, "nomina12:Nomina/nomina12:Receptor[@FechaInicioRelLaboral]");
			Esquema.validarValorAtributo(Antigüedad, "nomina12:Nomina/nomina12:Receptor[@Antigüedad]");
			Esquema.validarValorAtributo(TipoContrato, "nomina12:Nomina/nomina12:Receptor[@TipoContrato]");
			Esquema.validarValorAtributo(Sindicalizado, "nomina12:Nomina/nomina12:Receptor[@Sindicalizado]");
			Esquema.validarValorAtributo(TipoJornada, "nomina12:Nomina/nomina12:Receptor[@TipoJornada]");
			Esquema.validarValorAtributo(TipoRegimen, "nomina12:Nomina/nomina12:Receptor[@TipoRegimen]");
			Esquema.validarValorAtributo(NumEmpleado, "nomina12:Nomina/nomina12:Receptor[@NumEmpleado]");
			Esquema.validarValorAtributo(Departamento, "nomina12:Nomina/nomina12:Receptor[@Departamento]");
			Esquema.validarValorAtributo(Puesto, "nomina12:Nomina/nomina12:Receptor[@Puesto]");
			Esquema.validarValorAtributo(RiesgoPuesto, "nomina12:Nomina/nomina12:Receptor[@RiesgoPuesto]");
			Esquema.validarValorAtributo(PeriodicidadPago, "nomina12:Nomina/nomina12:Receptor[@PeriodicidadPago]");
			Esquema.validarValorAtributo(Banco, "nomina12:Nomina/nomina12:Receptor[@Banco]");
			Esquema.validarValorAtributo(SalarioBaseCotApor, "nomina12:Nomina/nomina12:Receptor[@SalarioBaseCotApor]");
			Esquema.validarValorAtributo(SalarioDiarioIntegrado, "nomina12:Nomina/nomina12:Receptor[@SalarioDiarioIntegrado]");
			Esquema.validarValorAtributo(ClaveEntFed, "nomina12:Nomina/nomina12:Receptor[@ClaveEntFed]");

			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			// Curp, NumEmpleado and ClaveEntFed are assigned even when empty. The TipoContrato,
			// TipoRegimen and PeriodicidadPago lookups likewise run without an IsNullOrEmpty test.
			Nomina.Receptor.Curp = Curp;
			if(!String.IsNullOrEmpty(NumSeguridadSocial)) Nomina.Receptor.NumSeguridadSocial = NumSeguridadSocial;
			if(!String.IsNullOrEmpty(FechaInicioRelLaboral)) 
				Nomina.Receptor.FechaInicioRelLaboral = Convert.ToDateTime(FechaInicioRelLaboral);
			Nomina.Receptor.FechaInicioRelLaboralSpecified = !String.IsNullOrEmpty(FechaInicioRelLaboral);
			if(!String.IsNullOrEmpty(Antigüedad)) Nomina.Receptor.Antigüedad = Antigüedad;
			// Catalog enums use member names with an "Item" prefix, so a TipoContrato of "01" is
			// looked up as "Item01". A value that names no member throws ArgumentException.
			Nomina.Receptor.TipoContrato = (c_TipoContrato)Enum.Parse(typeof(c_TipoContrato), "Item" + TipoContrato, true);
			// Sindicalizado is parsed by its own name, case-insensitively, and marked Specified
			// only when a value is given.
			if(!String.IsNullOrEmpty(Sindicalizado)) {
				Nomina.Receptor.Sindicalizado = (NominaReceptorSindicalizado)Enum.Parse(typeof(NominaReceptorSindicalizado), Sindicalizado, true);
			Nomina.Receptor.SindicalizadoSpecified = true;
			}
			if(!String.IsNullOrEmpty(TipoJornada)) {
				Nomina.Receptor.TipoJornada = (c_TipoJornada)Enum.Parse(typeof(c_TipoJornada), "Item" + TipoJornada, true);
				Nomina.Receptor.TipoJornadaSpecified = true;
			}
			Nomina.Receptor.TipoRegimen = (c_TipoRegimen)Enum.Parse(typeof(c_TipoRegimen), "Item" + TipoRegimen, true);
			Nomina.Receptor.NumEmpleado = NumEmpleado;
			if(!String.IsNullOrEmpty(Departamento)) Nomina.Receptor.Departamento = Departamento;
			if(!String.IsNullOrEmpty(Puesto)) Nomina.Receptor.Puesto = Puesto;
			if(!String.IsNullOrEmpty(RiesgoPuesto)) {
				Nomina.Receptor.RiesgoPuesto = (c_RiesgoPuesto)Enum.Parse(typeof(c_RiesgoPuesto), "Item" + RiesgoPuesto, true);
				Nomina.Receptor.RiesgoPuestoSpecified = true;
			}
			Nomina.Receptor.PeriodicidadPago = (c_PeriodicidadPago)Enum.Parse(typeof(c_PeriodicidadPago), "Item" + PeriodicidadPago, true);
			if(!String.IsNullOrEmpty(Banco)) {
				// Unlike the other catalog lookups here, Banco is parsed case-sensitively.
				Nomina.Receptor.Banco = (c_Banco)Enum.Parse(typeof(c_Banco), "Item" + Banco);
				Nomina.Receptor.BancoSpecified = true;
			}
			if(!String.IsNullOrEmpty(CuentaBancaria)) Nomina.Receptor.CuentaBancaria = CuentaBancaria;
			if(!String.IsNullOrEmpty(SalarioBaseCotApor)) Nomina.Receptor.SalarioBaseCotApor = Convert.ToDecimal(SalarioBaseCotApor);
			Nomina.Receptor.SalarioBaseCotAporSpecified = !String.IsNullOrEmpty(SalarioBaseCotApor);
			if(!String.IsNullOrEmpty(SalarioDiarioIntegrado)) Nomina.Receptor.SalarioDiarioIntegrado = Convert.ToDecimal(SalarioDiarioIntegrado);
			Nomina.Receptor.SalarioDiarioIntegradoSpecified = !String.IsNullOrEmpty(SalarioDiarioIntegrado);
			Nomina.Receptor.ClaveEntFed = ClaveEntFed;
		}
		/// <summary>
		/// Each call appends one SubContratacion to the Receptor. Calls are not merged, so passing
		/// the same RfcLabora twice gives two entries.
		/// </summary>
		public void agregarNominaReceptorSubContratacion12(
			string RfcLabora
			,string PorcentajeTiempo
			)
		{
			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			Esquema.validarValorAtributo(RfcLabora, "nomina12:Nomina/nomina12:Receptor/nomina12:SubContratacion[@RfcLabora]");
			Esquema.validarValorAtributo(PorcentajeTiempo, "nomina12:Nomina/nomina12:Receptor/nomina12:SubContratacion[@PorcentajeTiempo]");
			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			// PorcentajeTiempo is always converted, so it must hold a number that parses in the
			// current culture.
			ListaNominaReceptorSubContratacion.Add(new NominaReceptorSubContratacion
			{
				RfcLabora = RfcLabora
				,PorcentajeTiempo = Convert.ToDecimal(PorcentajeTiempo)
			});
		}

		/// <summary>
		/// Creates the Percepciones totals object, which must exist before
		/// agregarNominaPercepcionesPercepcion12 can add items.
		/// </summary>
		public void agregarNominaPercepciones12(
			string TotalSueldos
			,string TotalSeparacionIndemnizacion
			,string TotalJubilacionPensionRetiro
			,string TotalGravado
			,string TotalExento
			)
		{
			if(Esquema.Errores.Mensajes.Count > 0)
				return;
			Esquema.validarValorAtributo(TotalSueldos, "nomina12:Nomina/nomina12:Percepciones[@TotalSueldos]");
			Esquema.validarValorAtributo(TotalSeparacionIndemnizacion, "nomina12:Nomina/nomina12:Percepciones[@TotalSeparacionIndemnizacion]");
			Esquema.validarValorAtributo(TotalJubilacionPensionRetiro, "nomina12:Nomina/nomina12:Percepciones[@TotalJubilacionPensionRetiro]");
			Esquema.validarValorAtributo(TotalGravado, "nomina12:Nomina/nomina12:Percepciones[@TotalGravado]");
			Esquema.validarValorAtributo(TotalExento, "nomina12:Nomina/nomina12:Percepciones[@TotalExento]");
			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			// A new Percepciones replaces the earlier one, but ListaNominaPercepcionesPercepcion
			// is kept. Percepcion items added before this call are therefore attached to this
			// object at serialization.
			Nomina.Percepciones = new NominaPercepciones();
			if(!String.IsNullOrEmpty(TotalSueldos)) 
				Nomina.Percepciones.TotalSueldos = Convert.ToDecimal(TotalSueldos);
			Nomina.Percepciones.TotalSueldosSpecified = !String.IsNullOrEmpty(TotalSueldos);
			if(!String.IsNullOrEmpty(TotalSeparacionIndemnizacion)) 
				Nomina.Percepciones.TotalSeparacionIndemnizacion = Convert.ToDecimal(TotalSeparacionIndemnizacion);
			Nomina.Percepciones.TotalSeparacionIndemnizacionSpecified = !String.IsNullOrEmpty(TotalSeparacionIndemnizacion);
			if(!String.IsNullOrEmpty(TotalJubilacionPensionRetiro)) 
				Nomina.Percepciones.TotalJubilacionPensionRetiro = Convert.ToDecimal(TotalJubilacionPensionRetiro);
			Nomina.Percepciones.TotalJubilacionPensionRetiroSpecified = !String.IsNullOrEmpty(TotalJubilacionPensionRetiro);
			// TotalGravado and TotalExento have no Specified flag and are always converted, so an
			// empty value throws FormatException.
			Nomina.Percepciones.TotalGravado = Convert.ToDecimal(TotalGravado);
			Nomina.Percepciones.TotalExento = Convert.ToDecimal(TotalExento);
		}
		public void agregarNominaPercepcionesPercepcion12(
			string TipoPercepcion
			,string Clave
			,string Concepto
			,string ImporteGravado
			,string ImporteExento
			)
		{
			if(Esquema.Errores.Mensajes.Count > 0)
				return;
			// Percepcion items are only serialized under an existing Percepciones object, so one
			// must be created first.
			if(Nomina.Percepciones == null)
			{
				Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'Percepcion' primero debe agregar un elemento 'Nomina.Percepciones'.");
				return;
			}
			Esquema.validarValorAtributo(TipoPercepcion, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@TipoPercepcion]");
			Esquema.validarValorAtributo(Clave, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@Clave]");
			Esquema.validarValorAtributo(Concepto, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@Concepto]");
			Esquema.validarValorAtributo(ImporteGravado, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@ImporteGravado]");
			Esquema.validarValorAtributo(ImporteExento, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@ImporteExento]");
			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			// The new item's index, Count - 1 after the add, is what AccionesOTitulos and the
			// HorasExtra dictionary use to find it.
			ListaNominaPercepcionesPercepcion.Add(new NominaPercepcionesPercepcion
			{
				TipoPercepcion = (c_TipoPercepcion)Enum.Parse(typeof(c_TipoPercepcion), "Item" + TipoPercepcion, true)
				,Clave = Clave
				,Concepto = Concepto
				,ImporteGravado = Convert.ToDecimal(ImporteGravado)
				,ImporteExento = Convert.ToDecimal(ImporteExento)
			});
		}
		public void agregarNominaPercepcionesPercepcionAccionesOTitulos12(
			string ValorMercado
			,string PrecioAlOtorgarse
			)
		{
			if(Esquema.Errores.Mensajes.Count > 0)
				return;
			// AccionesOTitulos always goes to the most recently added Percepcion; with no
			// Percepcion yet there is nothing to attach it to.
			if(ListaNominaPercepcionesPercepcion.Count == 0)
			{
				Esquema.Errores.Mensajes.Add("Para agregar un elemento 'AccionesOTitulos' primero debe agregar un elemento 'NominaPercepcionesPercepcion'.");
				return;
			}
			Esquema.validarValorAtributo(ValorMercado, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:AccionesOTitulos[@ValorMercado]");
			Esquema.validarValorAtributo(PrecioAlOtorgarse, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:AccionesOTitulos[@PrecioAlOtorgarse]");
			if(Esquema.Errores.Mensajes.Count > 0)
				return;

			// Replaces any AccionesOTitulos already on that Percepcion. Both values are converted,
			// so an empty one throws FormatException.
			ListaNominaPercepcionesPercepcion[ListaNominaPercepcionesPercepcion.Count - 1].AccionesOTitulos = new NominaPercepcionesPercepcionAccionesOTitulos
			{
				ValorMercado = Convert.ToDecimal(ValorMercado)
				,PrecioAlOtorgarse = Convert.ToDecimal(PrecioAlOtorgarse)
			};
		}
	}
}
