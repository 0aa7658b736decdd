using ObdaLin.Entities.App;

namespace ObdaLin.Entities
{
    /// <summary>
    /// API rozhraní pro všechny entity, které budou přenášet data do Cyvitec aplikace
    /// </summary>
    public interface IApiEntity
    {
        /// <summary>
        /// Parameter order is key then token, the reverse of SecurityEx.CyvitecHash.
        /// </summary>
        byte[] GetEntityHash(byte[] userShaKey, string userPublicToken);
    }
}
