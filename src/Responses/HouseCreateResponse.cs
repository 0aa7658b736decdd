/*
 * Response returning the Id of the House given to the constructor, copied once.
 */
using ObdaLin.Entities;

namespace ObdaLin.Responses
{
    public class HouseCreateResponse : Response
    {
        public HouseCreateResponse(House house)
        {
            NewId = house.Id;
        }

        public int NewId { get; set; }
    }
}
