using Xunit;

namespace CYVEVIK.Tests
{
    public class SelloTests
    {
        [Fact]
        public void GeneraXML_sella_la_nomina_y_el_sello_se_verifica()
        {
            GeneraCFDI cfdi = Ayuda.Sellado();

            Assert.Equal("", cfdi.MensajeError);
            Assert.StartsWith("||3.3|N|1|2017-01-15T12:00:00|99|30001000000500003416|1000.00|0.00|MXN|1000.00|N|PUE|06600|AAA010101AAA|EMPRESA PRUEBA|601|PEPJ800101AB1|JUAN PEREZ|P01|84111505|1|ACT|Pago de nómina|1000.00|1000.00|0.00|1.2|O|2017-01-15|2017-01-01|2017-01-15|15|1000.00|B5510768108|PEPJ800101HDFRRN09|", cfdi.CadenaOriginal);
            Assert.True(Ayuda.SelloValido(cfdi.XML, cfdi.CadenaOriginal, "prueba1.cer"));
        }
    }
}
