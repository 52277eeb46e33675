/*
 * Holds a change's integer identifier, its name, and a flag for whether it is saved, all set by
 * the constructor.
 */
namespace HelperCommon
{
    public class TicketChanges
    {
        public TicketChanges(int changeID, string changeName, bool isSaved)
        {
            this.ChangeID = changeID;
            this.ChangeName = changeName;
            this.IsSaved = isSaved;
        }

        public int ChangeID { get; set; }
        public string ChangeName { get; set; }
        public bool IsSaved { get; set; }
    }
}
