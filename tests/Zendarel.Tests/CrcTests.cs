using System.Text;
using Xunit;
using Zendarel.Helpers;

namespace Zendarel.Tests
{
    public class CrcTests
    {
        [Fact]
        public void Crc32OfARangeGivesTheCheckValue()
        {
            byte[] data = Encoding.ASCII.GetBytes("xx123456789yy");
            Assert.Equal(0xCBF43926L, CrcHelper.Crc32(data, 2, 9));
        }
    }
}
