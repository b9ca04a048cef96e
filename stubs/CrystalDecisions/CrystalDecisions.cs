// Stand-in for the CrystalDecisions report engine, which is not rebuilt here. It holds only the
// members that CYVEVIK calls: Load checks that the report file exists, and ExportToStream writes a
// plain PDF whose pages list, as text lines, the report's name and each table, column and value of
// the data source (an image as its size in bytes).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace CrystalDecisions.Shared
{
    /// <summary>
    /// Only PortableDocFormat is declared, whereas the library's ExportFormatType lists several
    /// other export formats.
    /// </summary>
    public enum ExportFormatType { PortableDocFormat }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    using CrystalDecisions.Shared;

    public class ReportDocument
    {
        private string _reporte;
        private DataSet _datos = new DataSet();

        public void Load(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("No existe el reporte", filename);
            _reporte = filename;
        }

        public void SetDataSource(DataSet dataSet)
        {
            _datos = dataSet;
        }

        /// <summary>
        /// formatType is ignored here, and the output never follows the loaded report's design:
        /// Crystal Reports renders that design in the requested format, while this stub always
        /// writes its text-listing PDF.
        /// </summary>
        public Stream ExportToStream(ExportFormatType formatType)
        {
            List<string> lineas = new List<string> { "Reporte: " + Path.GetFileName(_reporte) };
            foreach (DataTable tabla in _datos.Tables)
            {
                lineas.Add("Tabla " + tabla.TableName);
                foreach (DataRow fila in tabla.Rows)
                    foreach (DataColumn columna in tabla.Columns)
                    {
                        object valor = fila[columna];
                        string texto = valor is byte[] ? ((byte[])valor).Length + " bytes" : valor.ToString();
                        // Long values are cut into lines that fit the page.
                        for (int i = 0; i == 0 || i < texto.Length; i += 90)
                            lineas.Add((i == 0 ? columna.ColumnName + ": " : "  ") + texto.Substring(i, Math.Min(90, texto.Length - i)));
                    }
            }
            return new MemoryStream(EscribirPdf(lineas));
        }

        private static byte[] EscribirPdf(List<string> lineas)
        {
            const int porPagina = 70;
            int paginas = Math.Max(1, (lineas.Count + porPagina - 1) / porPagina);
            List<string> objetos = new List<string>();
            objetos.Add("<< /Type /Catalog /Pages 2 0 R >>");
            StringBuilder kids = new StringBuilder();
            for (int p = 0; p < paginas; p++)
                kids.Append(4 + 2 * p).Append(" 0 R ");
            objetos.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + paginas + " >>");
            objetos.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            for (int p = 0; p < paginas; p++)
            {
                StringBuilder contenido = new StringBuilder("BT /F1 8 Tf 10 TL 30 770 Td\n");
                for (int i = p * porPagina; i < Math.Min(lineas.Count, (p + 1) * porPagina); i++)
                    contenido.Append('(').Append(lineas[i].Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                contenido.Append("ET");
                objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * p) + " 0 R >>");
                objetos.Add("<< /Length " + Latin1.GetByteCount(contenido.ToString()) + " >>\nstream\n" + contenido + "\nendstream");
            }
            MemoryStream pdf = new MemoryStream();
            Escribir(pdf, "%PDF-1.4\n");
            List<long> posiciones = new List<long>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posiciones.Add(pdf.Position);
                Escribir(pdf, (i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            long xref = pdf.Position;
            StringBuilder tabla = new StringBuilder("xref\n0 " + (objetos.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long posicion in posiciones)
                tabla.Append(posicion.ToString("D10")).Append(" 00000 n \n");
            tabla.Append("trailer\n<< /Size " + (objetos.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            Escribir(pdf, tabla.ToString());
            return pdf.ToArray();
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        private static void Escribir(Stream salida, string texto)
        {
            byte[] bytes = Latin1.GetBytes(texto);
            salida.Write(bytes, 0, bytes.Length);
        }
    }
}
