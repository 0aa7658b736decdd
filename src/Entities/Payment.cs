/*
 * Holds a payment with an amount, its currency string, a note and a name, tied to a required group
 * and optionally to its creating licence.
 */
namespace ObdaLin.Entities
{
    public partial class Payment
    {
        public int Id { get; set; }
        public string Note { get; set; }
        public int GroupId { get; set; }
        public int? CreatedUnderLicence { get; set; }
        public string Currency { get; set; }
        public decimal Amount { get; set; }
        public string Name { get; set; }

        public virtual Licence CreatedUnderLicenceNavigation { get; set; }
        public virtual Group Group { get; set; }
    }
}
