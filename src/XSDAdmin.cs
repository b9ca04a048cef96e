// Administrador de esquemas XSD: valida el valor de un atributo contra el tipo y las facetas que le
// da el esquema cargado. Los esquemas se leen de las copias que lleva la librería.
namespace XSDTraductor.clsObjetos
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;

	/// <summary>
	/// Messages only accumulate, and nothing in XSDAdmin clears them, so counts grow across calls
	/// on the same instance.
	/// </summary>
	public class ErroresEsquema
	{
		public List<string> Mensajes = new List<string>();
	}

	public class XSDAdmin
	{
		public ErroresEsquema Errores = new ErroresEsquema();
		/// <summary>
		/// Shared by AgregarEsquema, which fills it, and BuscarAtributo, which reads
		/// GlobalElements, ElementSchemaType and AttributeUses. XmlSchemaSet fills those only after
		/// Compile, so lookups need at least one AgregarEsquema call with compilar set.
		/// </summary>
		private XmlSchemaSet _esquemas = new XmlSchemaSet();

		/// <summary>
		/// La ubicación se sirve de la copia del esquema con el mismo nombre de archivo que lleva la
		/// librería, sin salir a la red.
		/// </summary>
		public void AgregarEsquema(string ubicacion, bool compilar, ValidationEventHandler manejador)
		{
			// Only the file name part of ubicacion is used, so a URL and a local path ending in
			// the same name give the same embedded resource.
			Stream esquema = Assembly.GetExecutingAssembly().GetManifestResourceStream("CYVEVIK.Recursos." + Path.GetFileName(ubicacion));
			if(esquema == null)
			{
				Errores.Mensajes.Add("No se encontró el esquema '" + ubicacion + "'.");
				return;
			}
			// With no handler passed, read and compile messages go into Errores instead of being
			// thrown.
			ValidationEventHandler avisos = manejador ?? ((s, e) => Errores.Mensajes.Add(e.Message));
			_esquemas.ValidationEventHandler += avisos;
			// The using disposes the resource stream once the schema has been read.
			using(esquema)
				_esquemas.Add(XmlSchema.Read(esquema, avisos));
			if(compilar)
				_esquemas.Compile();
		}

		/// <summary>
		/// La ruta nombra el elemento y el atributo, por ejemplo
		/// "nomina12:Nomina/nomina12:Receptor[@Curp]".
		/// </summary>
		public void validarValorAtributo(string valor, string ruta)
		{
			XmlSchemaAttribute atributo = BuscarAtributo(ruta);
			if(atributo == null)
			{
				Errores.Mensajes.Add("No se encontró el atributo '" + ruta + "' en el esquema.");
				return;
			}
			string nombre = atributo.QualifiedName.Name;
			// Null and empty count as absent: only a required attribute reports them, and they are
			// never parsed against the type.
			if(String.IsNullOrEmpty(valor))
			{
				if(atributo.Use == XmlSchemaUse.Required)
					Errores.Mensajes.Add("El atributo '" + nombre + "' es requerido y no puede quedar vacío.");
				return;
			}
			// The fixed value is checked before the type. For example, Version fixed at 1.2
			// rejects "1.3" here and returns without parsing.
			if(atributo.FixedValue != null && valor != atributo.FixedValue)
			{
				Errores.Mensajes.Add("El valor '" + valor + "' del atributo '" + nombre + "' debe ser '" + atributo.FixedValue + "'.");
				return;
			}
			try
			{
				// A parse failure against the type, including a pattern or enumeration facet, is
				// caught below and reported as a message rather than thrown.
				atributo.AttributeSchemaType.Datatype.ParseValue(valor, null, null);
			}
			catch(Exception ex)
			{
				Errores.Mensajes.Add("El valor '" + valor + "' del atributo '" + nombre + "' no es válido: " + ex.Message);
			}
		}

		private XmlSchemaAttribute BuscarAtributo(string ruta)
		{
			int corchete = ruta.IndexOf("[@");
			if(corchete < 0)
				return null;
			string nombreAtributo = SinPrefijo(ruta.Substring(corchete + 2).TrimEnd(']'));
			XmlSchemaObject particula = null;
			XmlSchemaElement elemento = null;
			foreach(string paso in ruta.Substring(0, corchete).Split('/'))
			{
				// Reset on each step, so a step that matches nothing returns null instead of
				// reusing the previous element.
				elemento = null;
				if(particula == null)
				{
					foreach(XmlSchemaElement global in _esquemas.GlobalElements.Values)
						if(global.QualifiedName.Name == SinPrefijo(paso))
							elemento = global;
				}
				else
					elemento = BuscarElemento(particula, SinPrefijo(paso));
				// Only complex-typed elements have a content particle and attribute uses, so a
				// path through a simple-typed element fails.
				if(elemento == null || !(elemento.ElementSchemaType is XmlSchemaComplexType))
					return null;
				particula = ((XmlSchemaComplexType)elemento.ElementSchemaType).ContentTypeParticle;
			}
			// elemento is non-null here: Split always yields at least one step, and any step that
			// failed has already returned.
			foreach(XmlSchemaAttribute atributo in ((XmlSchemaComplexType)elemento.ElementSchemaType).AttributeUses.Values)
				if(atributo.QualifiedName.Name == nombreAtributo)
					return atributo;
			return null;
		}

		/// <summary>
		/// Searches depth-first through nested sequence, choice and all groups and returns the
		/// first element with that local name. An element particle that doesn't match ends its
		/// branch without looking inside the element.
		/// </summary>
		private static XmlSchemaElement BuscarElemento(XmlSchemaObject particula, string nombre)
		{
			XmlSchemaElement elemento = particula as XmlSchemaElement;
			if(elemento != null)
				return elemento.QualifiedName.Name == nombre ? elemento : null;
			XmlSchemaGroupBase grupo = particula as XmlSchemaGroupBase;
			if(grupo != null)
				foreach(XmlSchemaObject item in grupo.Items)
				{
					elemento = BuscarElemento(item, nombre);
					if(elemento != null)
						return elemento;
				}
			return null;
		}

		/// <summary>
		/// Without a colon, IndexOf gives -1 and the whole name comes back; "nomina12:Receptor"
		/// gives "Receptor".
		/// </summary>
		private static string SinPrefijo(string nombre)
		{
			return nombre.Substring(nombre.IndexOf(':') + 1);
		}
	}
}
