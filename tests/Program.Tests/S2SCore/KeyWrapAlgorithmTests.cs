/*
 * Checks that a secret wrapped with one key string comes back only through an instance built on
 * that same string, and that a different key string or input that was never wrapped yields an
 * empty string.
 */
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;

namespace Program.Tests.S2SCore;

public class KeyWrapAlgorithmTests
{
    [Fact]
    public void AWrappedSecretUnwrapsToItselfOnlyWithItsKey()
    {
        KeyWrapAlgorithm keyWrap = new KeyWrapAlgorithm(new TestLogger(), "00:1C:44:01:02:03SN123456789");
        string wrapped = keyWrap.Wrap("panel passcode 1234");

        Assert.NotEqual("panel passcode 1234", wrapped);
        Assert.Equal("panel passcode 1234", keyWrap.Unwrap(wrapped));
        Assert.Equal(string.Empty, new KeyWrapAlgorithm(new TestLogger(), "00:1C:44:01:02:04SN123456789").Unwrap(wrapped));
        Assert.Equal(string.Empty, keyWrap.Unwrap("not wrapped"));
    }
}
