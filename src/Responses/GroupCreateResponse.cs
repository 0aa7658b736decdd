/*
 * Response returning the Id of the Group given to the constructor, copied once.
 */
using ObdaLin.Entities;

namespace ObdaLin.Responses
{
    public class GroupCreateResponse : Response
    {
        public int NewId { get; set; }

        public GroupCreateResponse(Group group)
        {
            NewId = group.Id;
        }
    }
}
