/*
 * Fixes ConnectionPresets' address rules. Bare hosts gain http, port 22133 and /andro. An explicit
 * port is kept with /andro added. Full URLs and "2abcDEF_token" are only trimmed. IsServerAddress
 * accepts URLs, host:port and that text, but rejects spaces and an ftp scheme.
 */
using WinUI.Utils;
using Xunit;

namespace WinUI.Tests
{
    public class ConnectionPresetsTests
    {
        [Theory]
        [InlineData(" https://example.org/andro ", "https://example.org/andro")]
        [InlineData("localhost", "http://localhost:22133/andro")]
        [InlineData("127.0.0.1", "http://127.0.0.1:22133/andro")]
        [InlineData("server:8080", "http://server:8080/andro")]
        [InlineData(" 2abcDEF_token ", "2abcDEF_token")]
        public void NormalizeServerAddress_TurnsHostsIntoServerUrls(string text, string expected)
        {
            Assert.Equal(expected, ConnectionPresets.NormalizeServerAddress(text));
        }

        [Theory]
        [InlineData("http://localhost:22133/andro", true)]
        [InlineData("clinic.example.org:22133", true)]
        [InlineData("2abcDEF_token", true)]
        [InlineData("my server", false)]
        [InlineData("ftp://example.org", false)]
        public void IsServerAddress_AcceptsOnlyWhatTheFieldTakes(string text, bool expected)
        {
            Assert.Equal(expected, ConnectionPresets.IsServerAddress(text));
        }
    }
}
