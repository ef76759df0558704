/*
 * Gives access to the main shell's underlying WPF Window.
 */
namespace Renrimex.RAMDisk.Interfaces.Views
{
    using System.Windows;

    public interface IShellWindow
    {
        Window Window { get; }
    }
}
