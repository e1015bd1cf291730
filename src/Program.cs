using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace AnalyzeFIT
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] margs)
		{
			// Dependent DLLs are embedded as resources named "AnalyzeFIT.<name>.dll"; returning
			// null lets the normal load failure occur.
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
			{
				String resourceName = "AnalyzeFIT." + new AssemblyName(args.Name).Name + ".dll";
				using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
				{
					if (stream == null) return null;
					Byte[] assemblyData = new Byte[stream.Length];
					stream.Read(assemblyData, 0, assemblyData.Length);
					return Assembly.Load(assemblyData);
				}
			};

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Run(margs);
		}

		// The resolver must already be registered here, before any type from an embedded
		// assembly is first used. Mono loads the window's field types when it compiles the
		// method that creates the window, so that method is kept apart from Main.
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void Run(string[] margs)
		{
			Application.Run(new AnalyzeFIT(margs));
		}
	}
}
