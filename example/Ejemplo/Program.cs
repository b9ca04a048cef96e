// Ejemplo de un programa que llama a CYVEVIK: arma una nómina desde el layout nomina.txt, la sella,
// la guarda como nomina.xml y la revisa con las reglas del SAT.
// Uso: Ejemplo.exe certificado.cer llave.key contraseña
using System;
using System.IO;
using CYVEVIK;

class Programa
{
    static void Main(string[] args)
    {
        GeneraCFDI cfdi = new GeneraCFDI();
        cfdi.LeerLayoutArchivo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nomina.txt"), args[0]);
        cfdi.agregarNomina12("1.2", "O", "2017-01-15", "2017-01-01", "2017-01-15", "15", "1000.00", "", "");
        cfdi.agregarNominaEmisor12("", "B5510768108", "");
        cfdi.agregarNominaReceptor12("PEPJ800101HDFRRN09", "12345678901", "2016-01-01", "", "01", "No", "01", "02", "120", "Sistemas", "Programador", "1", "04", "002", "1234567890", "180.00", "200.00", "JAL");
        cfdi.agregarNominaPercepciones12("1000.00", "", "", "1000.00", "0.00");
        cfdi.agregarNominaPercepcionesPercepcion12("001", "001", "Sueldo", "1000.00", "0.00");
        cfdi.GeneraXML(args[1], args[2]);

        if (cfdi.MensajeError == "")
        {
            cfdi.EscribirXML(cfdi.XML, ".", "nomina.xml");
            Console.WriteLine("Cadena original: " + cfdi.CadenaOriginal);
            Console.WriteLine("Validación: " + cfdi.ValidarNomina(cfdi.XML));
        }
        Console.WriteLine("CodigoError: " + cfdi.CodigoError);
        Console.WriteLine("MensajeError: " + cfdi.MensajeError);
    }
}
