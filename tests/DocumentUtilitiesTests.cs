using Lannera.Afx.Services.Documents;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class DocumentUtilitiesTests
    {
        [Fact]
        public void HexStringsRoundTrip()
        {
            var bytes = new byte[] { 0x00, 0x3C, 0xFF, 0x7a };

            Assert.Equal("003CFF7A", DocumentUtilities.ByteArrayToHexString(bytes));
            Assert.Equal(bytes, DocumentUtilities.HexStringToByteArray("003cff7A"));
            Assert.Null(DocumentUtilities.ByteArrayToHexString(null));
            Assert.Null(DocumentUtilities.ByteArrayToHexString(new byte[0]));
        }
    }
}
