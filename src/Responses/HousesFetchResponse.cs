/*
 * Response listing House entities copied from the sequence given to the constructor.
 */
using System.Collections.Generic;
using ObdaLin.Entities;

namespace ObdaLin.Responses
{
    public class HousesFetchResponse : Response
    {
        public List<House> Houses { get; } = new List<House>();

        public HousesFetchResponse(IEnumerable<House> houses)
        {
            // A null sequence makes AddRange throw.
            Houses.AddRange(houses);
        }
    }
}
