/*
 * Holds a named item's identifier with two flags, its current and new value, set by the
 * constructor and settable afterwards.
 */
namespace HelperCommon
{
    public class DistributionChanges
    {
        public DistributionChanges(int id, bool currentValue, bool newValue, string name)
        { 
            this.ID = id;
            this.CurrentValue = currentValue;
            this.NewValue = newValue;
            this.Name = name;
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public bool CurrentValue { get; set; }
        public bool NewValue { get; set; }
    }
}
