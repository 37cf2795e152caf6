/*
 * Names the two numbered bypass modes the app can select.
 */
namespace UnicornHTTPS.Helper.Enums
{
    public enum BypassType
    {
        Normal = 0, 
        ReverseFragmentation = 1, 
    }
}
