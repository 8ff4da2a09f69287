/*
 * A single call that hands back a parsed SignatureSchema.
 */
using Selsano.IMDB.Client.Signatures;

namespace Selsano.IMDB.Client
{
    public interface ISignatureService
    {
        SignatureSchema GetSignatureSchema();
    }
}
