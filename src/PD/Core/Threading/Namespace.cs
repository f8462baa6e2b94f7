namespace PD.Core.Threading
{
    // MainPageViewModel imports this namespace; nothing of the program lives in it yet.
    internal static class NamespaceHolder
    {
    }
}
