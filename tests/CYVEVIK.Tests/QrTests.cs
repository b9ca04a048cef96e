/*
 * Tests the QR and amount-in-words helpers. The QR test decodes the generated JPEG with ZXing
 * after padding it with a white border. The other tests check GenerarQrCode with nothing loaded
 * and the text NumeroALetras produces.
 */
using System.Drawing;
using System.IO;
using Xunit;
using ZXing;

namespace CYVEVIK.Tests
{
    public class QrTests
    {
        [Fact]
        public void ConvertirQrCode_da_un_jpeg_cuyo_codigo_se_lee_como_el_texto()
        {
            byte[] imagen = new GeneraCFDI().ConvertirQrCode("||prueba||");

            // 0xFF 0xD8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { imagen[0], imagen[1] });
            using (Bitmap qr = new Bitmap(new MemoryStream(imagen)))
            using (Bitmap conMargen = new Bitmap(qr.Width + 80, qr.Height + 80))
            {
                Assert.Equal(400, qr.Width);
                // El código no lleva zona quieta; el lector la necesita.
                using (Graphics g = Graphics.FromImage(conMargen))
                {
                    g.Clear(Color.White);
                    g.DrawImage(qr, 40, 40, qr.Width, qr.Height);
                }
                // The decoded text must equal the input exactly, including the pipe delimiters.
                Assert.Equal("||prueba||", new BarcodeReader().Decode(conMargen).Text);
            }
        }

        [Fact]
        public void GenerarQrCode_sin_XML_timbrado_da_null_y_el_error_500()
        {
            GeneraCFDI cfdi = new GeneraCFDI();

            // A fresh instance holds no stamped XML, so it returns null and sets code 500 instead
            // of throwing.
            Assert.Null(cfdi.GenerarQrCode());
            Assert.Equal(500, cfdi.CodigoError);
        }

        [Fact]
        public void NumeroALetras_escribe_el_importe_con_la_moneda()
        {
            // For 1234.56 the integer part is spelled out and the currency argument is inserted as
            // given. The cents are written as "56/100", and the whole result is wrapped in
            // parentheses.
            Assert.Equal("(UN MIL DOSCIENTOS TREINTA Y CUATRO PESOS 56/100)", new GeneraCFDI().NumeroALetras(1234.56, "PESOS"));
        }
    }
}
