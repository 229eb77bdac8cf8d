/*
 * Holds a single PEM-encoded public key as a compile-time constant for other code to read.
 */
namespace Oblevan.Desktop.Data;

/// <summary>
/// Static and stateless: the constant below is its only member.
/// </summary>
public static class LicencePublicKey
{
    /// <summary>
    /// The body lines are joined with CRLF escapes, and the BEGIN/END markers and base64 text must
    /// stay exactly as written or a PEM parser will reject the key.
    /// </summary>
    public const string Pem = "-----BEGIN PUBLIC KEY-----\r\nMIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAkeGB7coUfvgWYCXVgTW7\r\nWFxkC/02NphMxxhO5sSQkHNaSKZTnoeeE2ewNHLIvC0ZtKBbyoh3SeWLszUgd0z9\r\nDVjJ8pzb1ARCtYrHleJofOSegA9TVCB4m2j37hc4SI7qWXXtTxYDDOA0JDmHLf5G\r\n0bhDm39IDKiORk0WHimsz/rucmjH0HEAG2bfXDg4XgZr2qwYphzfc7ur4s+gTq7b\r\nyYRg2fSTZdLjEJKfHomgh0IAJCkxw5kpVWS1f06FnXmKcNaZq8OoxC4fgSuVG+VM\r\nBzG50J6MmqBn4Xy2itkTRrfiRcde/4u9Kp1zkF02g+90DuS2shSfeHUEDmUWJTd+\r\nbH5a9qif0klPLw0tx0748mNQljXOtf5zXgwbKWo31GmvIn4tTiB74qmKmZoIERjk\r\n2kxEBrbluqRVUGHU/J+mAF32xuHtXWJJ44Ejtniv+XcDKxCU31z9QQ004W5RbdRn\r\nyxq0XlF3IDchCqS30ibEvxkWsuXw7+otUBqAgYXZSWT9AgMBAAE=\r\n-----END PUBLIC KEY-----";
}
