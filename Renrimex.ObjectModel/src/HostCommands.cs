using Microsoft.Practices.Prism.Commands;

namespace Renrimex.ObjectModel
{
	/// <summary>
	/// Class holding CompositeCommand that various pieces of an application might want to know
	/// about, run or even register for.
	/// </summary>
	public static class HostCommands
	{
		/// <summary>
		/// One shared instance per application domain, created once, so every registration with
		/// these commands lasts for the life of the process.
		/// </summary>
		private static readonly CompositeCommand ShutdownCompositeCommand = new CompositeCommand();
		private static readonly CompositeCommand RegisterCompositeCommand = new CompositeCommand();

		/// <summary>
		/// Shutdown the application
		/// </summary>
		public static CompositeCommand Shutdown { get { return ShutdownCompositeCommand; } }

		/// <summary>
		/// Register for important commands.
		/// </summary>
		public static CompositeCommand Register { get { return RegisterCompositeCommand; } }
	}
}
