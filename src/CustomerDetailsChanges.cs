/*
 * Holds one field change as settable properties: the field name, its old and new text, and two
 * integer identifiers, all set by the constructor.
 */
namespace HelperCommon
{
    public class CustomerDetailsChanges
    {
        public CustomerDetailsChanges(int id, int change_id, string new_value, string old_value, string field_name)
        { 
            this.ID = id;
            this.ChangeID = change_id;
            this.NewValue = new_value;
            this.OldValue = old_value;
            this.FieldName = field_name;
        }

        public int ID { get; set; }
        public int ChangeID { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
        public string FieldName { get; set; }
    }
}
