/*
 * Hashes arbitrary values as an entity: their ToString texts are joined in argument order and
 * hashed with the user's key and token.
 */
using ObdaLin.Base;

namespace ObdaLin.Entities
{
    public class PseudoEntityHash : IApiEntity
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        public PseudoEntityHash(params object[] objs)
        {
            // No separator is put between values, and a null element throws on ToString.
            foreach (var obj in objs)
                sb.Append(obj.ToString());
        }

        public byte[] GetEntityHash(byte[] userShaKey, string userPublicToken) =>
        SecurityEx.CyvitecHash(userPublicToken, userShaKey, sb.ToString());
    }
}
