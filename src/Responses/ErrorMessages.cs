/*
 * Constant Czech user-facing error texts for room-capacity failures when creating or editing a
 * group.
 */
namespace ObdaLin.Responses
{
    public static class ErrorMessages
    {
        public const string GroupCreate_CapacityError = "Skupina nemohla být registrována z důvodu nedostatečné kapacity pokojů";
        public const string GroupEdit_CapacityError = "Skupina překročila volné kapacity.";
    }
}
