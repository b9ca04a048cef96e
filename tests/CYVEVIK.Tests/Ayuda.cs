/*
 * Builds test CFDIs the way a calling program would. Iniciar writes a layout to a temporary file
 * and loads it with a certificate from the Datos folder beside the test binaries. AgregarNomina
 * adds a minimal nomina node set, and Sellado then signs with key pair 1. SelloValido and Leer
 * read the root element's attributes back, so a test can check the signature and header values.
 * Iniciar has to come first, because the agregar calls and GeneraXML all work on the GeneraCFDI it
 * returns.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CYVEVIK;

namespace CYVEVIK.Tests
{
    /// <summary>
    /// Arma, como lo hace un programa que llama, un CFDI de nómina a partir del layout y del par de
    /// prueba de Datos (contraseña 12345678a).
    /// </summary>
    static class Ayuda
    {
        public const string Clave = "12345678a";

        /// <summary>
        /// Lines end in CRLF, and the blank line after Emisor is part of the fixture. The sealing
        /// tests expect an empty MensajeError with it, so every test also passes through an empty
        /// layout line.
        /// </summary>
        public const string Layout =
            "Comprobante|Version=3.3|Serie=N|Folio=1|Fecha=2017-01-15T12:00:00|FormaPago=99|SubTotal=1000.00|Descuento=0.00|Moneda=MXN|Total=1000.00|TipoDeComprobante=N|MetodoPago=PUE|LugarExpedicion=06600\r\n" +
            "Emisor|Rfc=AAA010101AAA|Nombre=EMPRESA PRUEBA|RegimenFiscal=601\r\n\r\n" +
            "Receptor|Rfc=PEPJ800101AB1|Nombre=JUAN PEREZ|UsoCFDI=P01\r\n" +
            "Concepto|ClaveProdServ=84111505|Cantidad=1|ClaveUnidad=ACT|Descripcion=Pago de nómina|ValorUnitario=1000.00|Importe=1000.00|Descuento=0.00\r\n";

        public static string Datos(string nombre)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datos", nombre);
        }

        public static GeneraCFDI Iniciar(string layout = Layout, string certificado = "prueba1.cer")
        {
            // LeerLayoutArchivo takes a path rather than text, so the layout goes through a
            // temporary file.
            string ruta = Path.GetTempFileName();
            File.WriteAllText(ruta, layout);
            GeneraCFDI cfdi = new GeneraCFDI();
            cfdi.LeerLayoutArchivo(ruta, Datos(certificado));
            return cfdi;
        }

        public static void AgregarNomina(GeneraCFDI cfdi, string cuentaBancaria = "1234567890", string banco = "002")
        {
            // Empty strings stand for optional fields. The defaults let a test vary only the bank
            // account and bank code of the Receptor.
            cfdi.agregarNomina12("1.2", "O", "2017-01-15", "2017-01-01", "2017-01-15", "15", "1000.00", "", "");
            cfdi.agregarNominaEmisor12("", "B5510768108", "");
            cfdi.agregarNominaReceptor12("PEPJ800101HDFRRN09", "12345678901", "2016-01-01", "", "01", "No", "01", "02", "120", "Sistemas", "Programador", "1", "04", banco, cuentaBancaria, "180.00", "200.00", "JAL");
            cfdi.agregarNominaPercepciones12("1000.00", "", "", "1000.00", "0.00");
            cfdi.agregarNominaPercepcionesPercepcion12("001", "001", "Sueldo", "1000.00", "0.00");
        }

        /// <summary>
        /// Un CFDI de nómina sellado con el par 1.
        /// </summary>
        public static GeneraCFDI Sellado()
        {
            GeneraCFDI cfdi = Iniciar();
            AgregarNomina(cfdi);
            // GeneraXML takes the private key file and its password, and it must match the
            // certificate Iniciar loaded (pair 1 here).
            cfdi.GeneraXML(Datos("prueba1.key"), Clave);
            return cfdi;
        }

        /// <summary>
        /// Reads the root's Sello attribute as base64 and checks it as an RSA PKCS#1 v1.5 signature
        /// over the UTF-8 bytes of cadenaOriginal with SHA-256. It uses the public key of the given
        /// certificate in Datos, so a seal made with another pair's key gives false.
        /// </summary>
        public static bool SelloValido(string xml, string cadenaOriginal, string certificado)
        {
            string sello = Leer(xml, "Sello");
            RSA rsa = new X509Certificate2(Datos(certificado)).GetRSAPublicKey();
            return rsa.VerifyData(Encoding.UTF8.GetBytes(cadenaOriginal), Convert.FromBase64String(sello), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public static string Leer(string xml, string atributo)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(xml);
            // Only attributes of the root Comprobante element are reachable through this helper.
            return doc.DocumentElement.GetAttribute(atributo);
        }
    }
}
