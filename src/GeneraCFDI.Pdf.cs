/*
 * Builds the PDF of a stamped CFDI from a report file: the XML becomes the report's DataSet, and
 * one extra row carries the values the XML lacks. Any failure ends in code 505 and a null result.
 */
using System;
using System.Data;
using System.IO;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region PDF
        /// <summary>
        /// Genera el PDF del CFDI timbrado con el reporte dado: el XML leído en un DataSet y una tabla
        /// más con lo que el XML no tiene (logotipo, código QR, importe con letra, cadena del timbre,
        /// datos del emisor e información adicional).
        /// </summary>
        private byte[] GenerarPdfCadena(string cadena, byte[] LogoTipo, bool Vigencia, string Observacion, string Telefono, string Correo, string RutaReporte)
        {
            try
            {
                DataSet objDataSet = new DataSet();
                objDataSet.ReadXml(new StringReader(cadena));
                // Child payroll rows get the Nomina_Id of their parent group so the report can
                // join them to their payroll.
                objDataSet = AgregaNominaID(objDataSet, "Percepcion", "Percepciones", "Percepciones_Id");
                objDataSet = AgregaNominaID(objDataSet, "Deduccion", "Deducciones", "Deducciones_Id");
                objDataSet = AgregaNominaID(objDataSet, "OtroPago", "OtrosPagos", "OtrosPagos_Id");
                objDataSet = AgregaNominaID(objDataSet, "Incapacidad", "Incapacidades", "Incapacidades_Id");

                // _xmlTimbrado must be set before GenerarQrCode below, which reads it, and the
                // timbre chain must be built before _cadenaTimbre fills its column.
                _xmlTimbrado = cadena;
                // Version 3.3 uses capitalized attribute names and older versions lower case,
                // which also picks 'Total' or 'total' for the amount in words.
                bool version33 = cadena.Contains("Version=\"3.3\"");
                if (version33)
                    generaCadenaTimbre33(cadena);
                else
                    generaCadenaTimbre(cadena);
                // Without objInfo, a new InformacionAdicional supplies its five columns.
                InformacionAdicional info = objInfo ?? new InformacionAdicional();

                DataTable dtbDatos = new DataTable("DatosAdicionales");
                dtbDatos.Columns.Add("Logotipo", typeof(byte[]));
                dtbDatos.Columns.Add("CodigoQr", typeof(byte[]));
                foreach (string columna in new string[] { "ImporteLetra", "CadenaTimbre", "Vigencia", "Observacion", "Telefono", "Correo", "NoProveedor", "OrdenCompra", "TelefonoAdicional", "SitioWeb", "Pagare" })
                    dtbDatos.Columns.Add(columna);
                // Values follow the column order: logo, QR image, amount in words, timbre chain,
                // then the caller's fields and objInfo's.
                dtbDatos.Rows.Add(LogoTipo, GenerarQrCode(),
                    NumeroALetras(double.Parse(LeerValorXML(cadena, version33 ? "Total" : "total", "Comprobante")), LeerValorXML(cadena, "Moneda", "Comprobante")),
                    _cadenaTimbre, Vigencia.ToString(), Observacion, Telefono, Correo,
                    info.NoProveedor, info.OrdenCompra, info.Telefono, info.SitioWeb, info.Pagare);
                objDataSet.Tables.Add(dtbDatos);

                ReportDocument reporte = new ReportDocument();
                reporte.Load(RutaReporte);
                reporte.SetDataSource(objDataSet);
                // The report is exported as a PDF stream and copied into a byte array.
                return ReadFully(reporte.ExportToStream(ExportFormatType.PortableDocFormat));
            }
            catch (Exception ex)
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: " + ex.Message;
                return null;
            }
        }
        #endregion
    }
}
