using System;
using KSoFacosBD;
using Xunit;

namespace KSoFacosBD.Tests
{
    public class ReglasTests
    {
        [Fact]
        public void ValorQueNoEsArregloNiDBNullDaInvalidCast()
        {
            var facos = new KSoFacos();
            object salida;
            Assert.Throws<InvalidCastException>(() => facos.Generic("SELECT 1", out salida));
            Assert.Throws<InvalidCastException>(() => facos.AS_DataRequest("EMPLEADOS", 5));
        }
    }
}
