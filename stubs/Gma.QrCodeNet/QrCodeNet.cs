// Stand-in for the Gma.QrCodeNet.Encoding library, which no package registry serves. It holds only
// the members that CYVEVIK calls and hands the encoding to the NuGet package QRCoder.
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel { L, M, Q, H }

    public class QrCode
    {
        /// <summary>
        /// A bool[,] indexed [x, y], whereas the library's QrCode.Matrix is a BitMatrix.
        /// </summary>
        public bool[,] Matrix { get; internal set; }
    }

    public class QrEncoder
    {
        private readonly ErrorCorrectionLevel _nivel;

        public QrEncoder(ErrorCorrectionLevel nivel)
        {
            _nivel = nivel;
        }

        public QrCode Encode(string texto)
        {
            using (QRCodeGenerator generador = new QRCodeGenerator())
            {
                QRCodeData datos = generador.CreateQrCode(texto, (QRCodeGenerator.ECCLevel)_nivel);
                // QRCoder surrounds the code with a quiet zone of four modules; the matrix here is
                // the code alone.
                int lado = datos.ModuleMatrix.Count - 8;
                bool[,] matriz = new bool[lado, lado];
                for (int y = 0; y < lado; y++)
                {
                    BitArray fila = datos.ModuleMatrix[y + 4];
                    for (int x = 0; x < lado; x++)
                        matriz[x, y] = fila[x + 4];
                }
                return new QrCode { Matrix = matriz };
            }
        }
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    public enum QuietZoneModules { Zero = 0, Two = 2, Four = 4 }

    /// <summary>
    /// The library's ISizeCalculation computes sizes through a GetSize method from the matrix
    /// width; this stub's version only carries a fixed pixel size and quiet zone.
    /// </summary>
    public interface ISizeCalculation
    {
        int Tamaño { get; }
        int ZonaQuieta { get; }
    }

    public class FixedCodeSize : ISizeCalculation
    {
        public FixedCodeSize(int tamaño, QuietZoneModules zonaQuieta)
        {
            Tamaño = tamaño;
            ZonaQuieta = (int)zonaQuieta;
        }

        public int Tamaño { get; private set; }
        public int ZonaQuieta { get; private set; }
    }

    public class GraphicsRenderer
    {
        private readonly ISizeCalculation _tamaño;
        private readonly Brush _oscuro;
        private readonly Brush _claro;

        public GraphicsRenderer(ISizeCalculation tamaño, Brush oscuro, Brush claro)
        {
            _tamaño = tamaño;
            _oscuro = oscuro;
            _claro = claro;
        }

        public void WriteToStream(bool[,] matriz, ImageFormat formato, Stream salida)
        {
            int modulos = matriz.GetLength(0) + 2 * _tamaño.ZonaQuieta;
            float modulo = (float)_tamaño.Tamaño / modulos;
            using (Bitmap imagen = new Bitmap(_tamaño.Tamaño, _tamaño.Tamaño))
            {
                using (Graphics g = Graphics.FromImage(imagen))
                {
                    g.FillRectangle(_claro, 0, 0, _tamaño.Tamaño, _tamaño.Tamaño);
                    for (int x = 0; x < matriz.GetLength(0); x++)
                        for (int y = 0; y < matriz.GetLength(1); y++)
                            if (matriz[x, y])
                                g.FillRectangle(_oscuro, (x + _tamaño.ZonaQuieta) * modulo, (y + _tamaño.ZonaQuieta) * modulo, modulo, modulo);
                }
                imagen.Save(salida, formato);
            }
        }
    }
}
