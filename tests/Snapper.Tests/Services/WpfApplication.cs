namespace System.Windows
{
    /// <summary>
    /// The WPF application, only as the name ISecurityService's sign-in takes: WPF does not run here,
    /// and the tests never start the program's window.
    /// </summary>
    public class Application
    {
    }
}
