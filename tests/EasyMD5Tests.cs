using Xunit;

namespace dispensa.Tests
{
    public class EasyMD5Tests
    {
        //La validacion de token descansa en este MD5
        [Fact]
        public void HashDaElMD5EnHexadecimalMinusculas()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", EasyMD5.Hash("abc"));
        }
    }
}
