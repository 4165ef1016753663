/*
 * Checks the hex conversions in DocumentUtilities and the credential check that ConvertToPdf makes
 * before it downloads.
 */
using System;
using System.Net;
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

            // Bytes become two upper-case hex digits each, so 0x3C gives "3C" and 0x7a gives "7A".
            Assert.Equal("003CFF7A", DocumentUtilities.ByteArrayToHexString(bytes));
            // Parsing accepts hex digits in either case.
            Assert.Equal(bytes, DocumentUtilities.HexStringToByteArray("003cff7A"));
            Assert.Null(DocumentUtilities.ByteArrayToHexString(null));
            // An empty array gives null, the same as a null array.
            Assert.Null(DocumentUtilities.ByteArrayToHexString(new byte[0]));
        }

        [Fact]
        public void ConvertToPdfRefusesOnlyAnEmptyPlainCredential()
        {
            var utilities = new DocumentUtilities();
            var uri = new Uri("http://localhost:1/letter.docx");

            // Only an empty NetworkCredential is refused, with this exact message. Port 1 is used
            // so that no real download can succeed.
            Assert.Equal("Network credentials not provided.", Assert.Throws<Exception>(() => utilities.ConvertToPdf(false, uri, new NetworkCredential())).Message);
            // Any other credentials go on to the download, which finds nothing listening here.
            Assert.Throws<WebException>(() => utilities.ConvertToPdf(false, uri, new CredentialCache()));
        }
    }
}
