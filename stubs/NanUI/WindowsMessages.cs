// Stand-in for NanUI's Windows message numbers (NetDimension.Windows.Imports.WindowsMessages).
namespace NetDimension.Windows.Imports
{
    public enum WindowsMessages
    {
        ACTIVATE = 0x0006
    }
}
