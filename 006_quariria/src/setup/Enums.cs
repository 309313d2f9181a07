/*
 * Defines provider filters and communication channels numbered explicitly from 1 to 4.
 */
namespace quariria.setup
{
    public enum ProviderInternalExternalFilter { All, Internal, External };
    public enum PreferredCommunication { Print = 1, Email = 2, RSD = 3, Fax = 4 };
}
