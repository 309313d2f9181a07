/*
 * Holds a supplied device and its supply date as plain strings.
 */
namespace GP2GP
{
    public class MedicalEquipmentItem
    {
        public string supplyDevice { get; set; }
        public string dateSupplied { get; set; }
    }
}
