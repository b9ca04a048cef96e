// Clases del complemento de Nómina 1.2 que XmlSerializer escribe, con la forma de las generadas del
// esquema nomina12.xsd del SAT: sólo los miembros que usa GeneraCFDI.
namespace CFDI_GenCodigo
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Serialized as the root Nomina element in the nomina12 namespace; AnonymousType gives it no
	/// schema type name of its own, so the element name comes from the class or from the field that
	/// holds it.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = NS)]
	[XmlRoot(Namespace = NS, IsNullable = false)]
	public class Nomina
	{
		/// <summary>
		/// Every XmlType in this file uses this constant, so all payroll elements and enums
		/// serialize in one namespace, the same URI the validation code registers under the
		/// nomina12 prefix.
		/// </summary>
		public const string NS = "http://www.sat.gob.mx/nomina12";

		/// <summary>
		/// Child elements are written only when the field is non-null, so a null Emisor, Receptor,
		/// Percepciones or Deducciones leaves that element out.
		/// </summary>
		public NominaEmisor Emisor;
		public NominaReceptor Receptor;
		public NominaPercepciones Percepciones;
		public NominaDeducciones Deducciones;
		/// <summary>
		/// XmlArrayItem writes a wrapper OtrosPagos element holding one OtroPago per entry; a null
		/// array omits the wrapper, while an empty array writes an empty one.
		/// </summary>
		[XmlArrayItem("OtroPago", IsNullable = false)]
		public NominaOtroPago[] OtrosPagos;
		[XmlArrayItem("Incapacidad", IsNullable = false)]
		public NominaIncapacidad[] Incapacidades;
		/// <summary>
		/// Defaults to 1.2 and is written on every instance unless set to null.
		/// </summary>
		[XmlAttribute]
		public string Version = "1.2";
		/// <summary>
		/// Enum attributes with no Specified twin are always written; left unset, TipoNomina takes
		/// its first member, O.
		/// </summary>
		[XmlAttribute]
		public c_TipoNomina TipoNomina;
		/// <summary>
		/// DataType date writes only the date part, as yyyy-MM-dd; an unset DateTime is written as
		/// 0001-01-01.
		/// </summary>
		[XmlAttribute(DataType = "date")]
		public DateTime FechaPago;
		[XmlAttribute(DataType = "date")]
		public DateTime FechaInicialPago;
		[XmlAttribute(DataType = "date")]
		public DateTime FechaFinalPago;
		/// <summary>
		/// No Specified twin, so it is always written, as 0 when unset; XmlSerializer formats
		/// decimals with a dot regardless of culture.
		/// </summary>
		[XmlAttribute]
		public decimal NumDiasPagados;
		/// <summary>
		/// For a value-typed attribute, XmlSerializer writes it only when the matching Specified
		/// field is true, so TotalPercepciones stays out of the XML, even when non-zero, until
		/// TotalPercepcionesSpecified is set.
		/// </summary>
		[XmlAttribute]
		public decimal TotalPercepciones;
		/// <summary>
		/// XmlIgnore keeps the flag itself out of the XML; the serializer reads it only through the
		/// Specified naming convention.
		/// </summary>
		[XmlIgnore]
		public bool TotalPercepcionesSpecified;
		[XmlAttribute]
		public decimal TotalDeducciones;
		[XmlIgnore]
		public bool TotalDeduccionesSpecified;
		[XmlAttribute]
		public decimal TotalOtrosPagos;
		[XmlIgnore]
		public bool TotalOtrosPagosSpecified;
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaEmisor
	{
		/// <summary>
		/// Null leaves the EntidadSNCF element out of Emisor.
		/// </summary>
		public NominaEmisorEntidadSNCF EntidadSNCF;
		[XmlAttribute]
		public string Curp;
		[XmlAttribute]
		public string RegistroPatronal;
		[XmlAttribute]
		public string RfcPatronOrigen;
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaEmisorEntidadSNCF
	{
		[XmlAttribute]
		public c_OrigenRecurso OrigenRecurso;
		/// <summary>
		/// Written only when MontoRecursoPropioSpecified is true, while OrigenRecurso is always
		/// written.
		/// </summary>
		[XmlAttribute]
		public decimal MontoRecursoPropio;
		[XmlIgnore]
		public bool MontoRecursoPropioSpecified;
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaReceptor
	{
		/// <summary>
		/// XmlElement on an array writes each entry as a sibling SubContratacion element directly
		/// inside Receptor, with no wrapper, unlike OtrosPagos.
		/// </summary>
		[XmlElement("SubContratacion")]
		public NominaReceptorSubContratacion[] SubContratacion;
		[XmlAttribute]
		public string Curp;
		[XmlAttribute]
		public string NumSeguridadSocial;
		[XmlAttribute(DataType = "date")]
		public DateTime FechaInicioRelLaboral;
		[XmlIgnore]
		public bool FechaInicioRelLaboralSpecified;
		/// <summary>
		/// The attribute name is the field name as it stands, including the ü.
		/// </summary>
		[XmlAttribute]
		public string Antigüedad;
		[XmlAttribute]
		public c_TipoContrato TipoContrato;
		/// <summary>
		/// Written only when SindicalizadoSpecified is true, as the member name Sí or No.
		/// </summary>
		[XmlAttribute]
		public NominaReceptorSindicalizado Sindicalizado;
		[XmlIgnore]
		public bool SindicalizadoSpecified;
		[XmlAttribute]
		public c_TipoJornada TipoJornada;
		[XmlIgnore]
		public bool TipoJornadaSpecified;
		/// <summary>
		/// Always written; unset, it takes the first member Item02 and appears as 02.
		/// </summary>
		[XmlAttribute]
		public c_TipoRegimen TipoRegimen;
		[XmlAttribute]
		public string NumEmpleado;
		[XmlAttribute]
		public string Departamento;
		[XmlAttribute]
		public string Puesto;
		[XmlAttribute]
		public c_RiesgoPuesto RiesgoPuesto;
		[XmlIgnore]
		public bool RiesgoPuestoSpecified;
		[XmlAttribute]
		public c_PeriodicidadPago PeriodicidadPago;
		/// <summary>
		/// Written only when BancoSpecified is true.
		/// </summary>
		[XmlAttribute]
		public c_Banco Banco;
		[XmlIgnore]
		public bool BancoSpecified;
		[XmlAttribute]
		public string CuentaBancaria;
		[XmlAttribute]
		public decimal SalarioBaseCotApor;
		[XmlIgnore]
		public bool SalarioBaseCotAporSpecified;
		[XmlAttribute]
		public decimal SalarioDiarioIntegrado;
		[XmlIgnore]
		public bool SalarioDiarioIntegradoSpecified;
		/// <summary>
		/// A plain string, so any text is written as given, unlike the enum-typed attributes, which
		/// can only hold listed codes.
		/// </summary>
		[XmlAttribute]
		public string ClaveEntFed;
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaReceptorSubContratacion
	{
		[XmlAttribute]
		public string RfcLabora;
		/// <summary>
		/// Always written, as 0 when unset.
		/// </summary>
		[XmlAttribute]
		public decimal PorcentajeTiempo;
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaPercepciones
	{
		/// <summary>
		/// Each entry becomes its own Percepcion element inside Percepciones, with no wrapper.
		/// </summary>
		[XmlElement("Percepcion")]
		public NominaPercepcionesPercepcion[] Percepcion;
		[XmlAttribute]
		public decimal TotalSueldos;
		[XmlIgnore]
		public bool TotalSueldosSpecified;
		[XmlAttribute]
		public decimal TotalSeparacionIndemnizacion;
		[XmlIgnore]
		public bool TotalSeparacionIndemnizacionSpecified;
		[XmlAttribute]
		public decimal TotalJubilacionPensionRetiro;
		[XmlIgnore]
		public bool TotalJubilacionPensionRetiroSpecified;
		/// <summary>
		/// TotalGravado and TotalExento have no Specified flag, so they are always written, as 0
		/// when unset.
		/// </summary>
		[XmlAttribute]
		public decimal TotalGravado;
		[XmlAttribute]
		public decimal TotalExento;
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaPercepcionesPercepcion
	{
		/// <summary>
		/// Null leaves AccionesOTitulos out of the Percepcion.
		/// </summary>
		public NominaPercepcionesPercepcionAccionesOTitulos AccionesOTitulos;
		[XmlElement("HorasExtra")]
		public NominaPercepcionesPercepcionHorasExtra[] HorasExtra;
		[XmlAttribute]
		public c_TipoPercepcion TipoPercepcion;
		[XmlAttribute]
		public string Clave;
		[XmlAttribute]
		public string Concepto;
		[XmlAttribute]
		public decimal ImporteGravado;
		[XmlAttribute]
		public decimal ImporteExento;
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaPercepcionesPercepcionAccionesOTitulos
	{
		[XmlAttribute]
		public decimal ValorMercado;
		[XmlAttribute]
		public decimal PrecioAlOtorgarse;
	}

	/// <summary>
	/// With no members, each entry serializes as an empty element with no attributes or children.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaPercepcionesPercepcionHorasExtra
	{
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaDeducciones
	{
		[XmlElement("Deduccion")]
		public NominaDeduccionesDeduccion[] Deduccion;
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaDeduccionesDeduccion
	{
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaOtroPago
	{
	}

	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public class NominaIncapacidad
	{
	}

	/// <summary>
	/// With no XmlEnum, the member names themselves are the written text, O or E.
	/// </summary>
	[XmlType(Namespace = Nomina.NS)]
	public enum c_TipoNomina { O, E }

	[XmlType(Namespace = Nomina.NS)]
	public enum c_OrigenRecurso { IP, IF, IM }

	/// <summary>
	/// Written as the member names Sí or No.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = Nomina.NS)]
	public enum NominaReceptorSindicalizado { Sí, No }

	[XmlType(Namespace = Nomina.NS)]
	public enum c_TipoContrato
	{
		/// <summary>
		/// XmlEnum sets the text written for each member, so Item01 appears as 01; the Item prefix
		/// is needed because a C# identifier cannot start with a digit.
		/// </summary>
		[XmlEnum("01")] Item01,
		[XmlEnum("02")] Item02,
		[XmlEnum("03")] Item03,
		[XmlEnum("04")] Item04,
		[XmlEnum("05")] Item05,
		[XmlEnum("06")] Item06,
		[XmlEnum("07")] Item07,
		[XmlEnum("08")] Item08,
		[XmlEnum("09")] Item09,
		[XmlEnum("10")] Item10,
		[XmlEnum("99")] Item99,
	}

	[XmlType(Namespace = Nomina.NS)]
	public enum c_TipoJornada
	{
		[XmlEnum("01")] Item01,
		[XmlEnum("02")] Item02,
		[XmlEnum("03")] Item03,
		[XmlEnum("04")] Item04,
		[XmlEnum("05")] Item05,
		[XmlEnum("06")] Item06,
		[XmlEnum("07")] Item07,
		[XmlEnum("08")] Item08,
		[XmlEnum("99")] Item99,
	}

	[XmlType(Namespace = Nomina.NS)]
	public enum c_TipoRegimen
	{
		[XmlEnum("02")] Item02,
		[XmlEnum("03")] Item03,
		[XmlEnum("04")] Item04,
		[XmlEnum("05")] Item05,
		[XmlEnum("06")] Item06,
		[XmlEnum("07")] Item07,
		[XmlEnum("08")] Item08,
		[XmlEnum("09")] Item09,
		[XmlEnum("10")] Item10,
		[XmlEnum("11")] Item11,
		[XmlEnum("12")] Item12,
		[XmlEnum("13")] Item13,
		[XmlEnum("99")] Item99,
	}

	[XmlType(Namespace = Nomina.NS)]
	public enum c_RiesgoPuesto
	{
		/// <summary>
		/// These codes are written without leading zeros, 1 to 5 and 99.
		/// </summary>
		[XmlEnum("1")] Item1,
		[XmlEnum("2")] Item2,
		[XmlEnum("3")] Item3,
		[XmlEnum("4")] Item4,
		[XmlEnum("5")] Item5,
		[XmlEnum("99")] Item99,
	}

	[XmlType(Namespace = Nomina.NS)]
	public enum c_PeriodicidadPago
	{
		[XmlEnum("01")] Item01,
		[XmlEnum("02")] Item02,
		[XmlEnum("03")] Item03,
		[XmlEnum("04")] Item04,
		[XmlEnum("05")] Item05,
		[XmlEnum("06")] Item06,
		[XmlEnum("07")] Item07,
		[XmlEnum("08")] Item08,
		[XmlEnum("09")] Item09,
		[XmlEnum("10")] Item10,
		[XmlEnum("99")] Item99,
	}

	[XmlType(Namespace = Nomina.NS)]
	public enum c_Banco
	{
		/// <summary>
		/// A member's integer value is its position, not its code: Item002 is 0 and Item006 is 1.
		/// An integer cast that matches no member makes XmlSerializer throw
		/// InvalidOperationException.
		/// </summary>
		[XmlEnum("002")] Item002,
		[XmlEnum("006")] Item006,
		[XmlEnum("009")] Item009,
		[XmlEnum("012")] Item012,
		[XmlEnum("014")] Item014,
		[XmlEnum("019")] Item019,
		[XmlEnum("021")] Item021,
		[XmlEnum("030")] Item030,
		[XmlEnum("032")] Item032,
		[XmlEnum("036")] Item036,
		[XmlEnum("037")] Item037,
		[XmlEnum("042")] Item042,
		[XmlEnum("044")] Item044,
		[XmlEnum("058")] Item058,
		[XmlEnum("059")] Item059,
		[XmlEnum("060")] Item060,
		[XmlEnum("062")] Item062,
		[XmlEnum("072")] Item072,
		[XmlEnum("102")] Item102,
		[XmlEnum("103")] Item103,
		[XmlEnum("106")] Item106,
		[XmlEnum("108")] Item108,
		[XmlEnum("110")] Item110,
		[XmlEnum("112")] Item112,
		[XmlEnum("113")] Item113,
		[XmlEnum("116")] Item116,
		[XmlEnum("124")] Item124,
		[XmlEnum("126")] Item126,
		[XmlEnum("127")] Item127,
		[XmlEnum("128")] Item128,
		[XmlEnum("129")] Item129,
		[XmlEnum("130")] Item130,
		[XmlEnum("131")] Item131,
		[XmlEnum("132")] Item132,
		[XmlEnum("133")] Item133,
		[XmlEnum("134")] Item134,
		[XmlEnum("135")] Item135,
		[XmlEnum("136")] Item136,
		[XmlEnum("137")] Item137,
		[XmlEnum("138")] Item138,
		[XmlEnum("139")] Item139,
		[XmlEnum("140")] Item140,
		[XmlEnum("141")] Item141,
		[XmlEnum("143")] Item143,
		[XmlEnum("145")] Item145,
		[XmlEnum("147")] Item147,
		[XmlEnum("148")] Item148,
		[XmlEnum("149")] Item149,
		[XmlEnum("150")] Item150,
		[XmlEnum("151")] Item151,
		[XmlEnum("152")] Item152,
		[XmlEnum("153")] Item153,
		[XmlEnum("154")] Item154,
		[XmlEnum("155")] Item155,
		[XmlEnum("156")] Item156,
		[XmlEnum("157")] Item157,
		[XmlEnum("158")] Item158,
		[XmlEnum("159")] Item159,
		[XmlEnum("160")] Item160,
		[XmlEnum("166")] Item166,
		[XmlEnum("168")] Item168,
		[XmlEnum("600")] Item600,
		[XmlEnum("601")] Item601,
		[XmlEnum("602")] Item602,
		[XmlEnum("605")] Item605,
		[XmlEnum("606")] Item606,
		[XmlEnum("607")] Item607,
		[XmlEnum("608")] Item608,
		[XmlEnum("610")] Item610,
		[XmlEnum("614")] Item614,
		[XmlEnum("615")] Item615,
		[XmlEnum("616")] Item616,
		[XmlEnum("617")] Item617,
		[XmlEnum("618")] Item618,
		[XmlEnum("619")] Item619,
		[XmlEnum("620")] Item620,
		[XmlEnum("621")] Item621,
		[XmlEnum("622")] Item622,
		[XmlEnum("623")] Item623,
		[XmlEnum("626")] Item626,
		[XmlEnum("627")] Item627,
		[XmlEnum("628")] Item628,
		[XmlEnum("629")] Item629,
		[XmlEnum("630")] Item630,
		[XmlEnum("631")] Item631,
		[XmlEnum("632")] Item632,
		[XmlEnum("633")] Item633,
		[XmlEnum("634")] Item634,
		[XmlEnum("636")] Item636,
		[XmlEnum("637")] Item637,
		[XmlEnum("638")] Item638,
		[XmlEnum("640")] Item640,
		[XmlEnum("642")] Item642,
		[XmlEnum("646")] Item646,
		[XmlEnum("647")] Item647,
		[XmlEnum("648")] Item648,
		[XmlEnum("649")] Item649,
		[XmlEnum("651")] Item651,
		[XmlEnum("652")] Item652,
		[XmlEnum("653")] Item653,
		[XmlEnum("655")] Item655,
		[XmlEnum("656")] Item656,
		[XmlEnum("659")] Item659,
		[XmlEnum("670")] Item670,
		[XmlEnum("901")] Item901,
		[XmlEnum("902")] Item902,
	}

	[XmlType(Namespace = Nomina.NS)]
	public enum c_TipoPercepcion
	{
		/// <summary>
		/// Gaps in the codes do not show in the integers: Item009 is 6, right after Item006 at 5.
		/// </summary>
		[XmlEnum("001")] Item001,
		[XmlEnum("002")] Item002,
		[XmlEnum("003")] Item003,
		[XmlEnum("004")] Item004,
		[XmlEnum("005")] Item005,
		[XmlEnum("006")] Item006,
		[XmlEnum("009")] Item009,
		[XmlEnum("010")] Item010,
		[XmlEnum("011")] Item011,
		[XmlEnum("012")] Item012,
		[XmlEnum("013")] Item013,
		[XmlEnum("014")] Item014,
		[XmlEnum("015")] Item015,
		[XmlEnum("019")] Item019,
		[XmlEnum("020")] Item020,
		[XmlEnum("021")] Item021,
		[XmlEnum("022")] Item022,
		[XmlEnum("023")] Item023,
		[XmlEnum("024")] Item024,
		[XmlEnum("025")] Item025,
		[XmlEnum("026")] Item026,
		[XmlEnum("027")] Item027,
		[XmlEnum("028")] Item028,
		[XmlEnum("029")] Item029,
		[XmlEnum("030")] Item030,
		[XmlEnum("031")] Item031,
		[XmlEnum("032")] Item032,
		[XmlEnum("033")] Item033,
		[XmlEnum("034")] Item034,
		[XmlEnum("035")] Item035,
		[XmlEnum("036")] Item036,
		[XmlEnum("037")] Item037,
		[XmlEnum("038")] Item038,
		[XmlEnum("039")] Item039,
		[XmlEnum("044")] Item044,
		[XmlEnum("045")] Item045,
		[XmlEnum("046")] Item046,
		[XmlEnum("047")] Item047,
		[XmlEnum("048")] Item048,
		[XmlEnum("049")] Item049,
		[XmlEnum("050")] Item050,
		[XmlEnum("051")] Item051,
		[XmlEnum("052")] Item052,
		[XmlEnum("053")] Item053,
	}
}
