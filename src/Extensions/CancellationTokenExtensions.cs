/*
 * Creates a token that gets cancelled when the given token is cancelled, by registering the new
 * source's Cancel on it.
 */
using System.Threading;

namespace BlockOverlay.Extensions;

internal static class CancellationTokenExtensions
{
    public static CancellationToken CreateDependentToken(this CancellationToken cancellationToken)
    {
        var cts = new CancellationTokenSource();
        cancellationToken.Register(cts.Cancel);
        return cts.Token;
    }
}
