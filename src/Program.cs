using System;
using System.Reflection;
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
			// The resolver must already be registered here, before any type from an embedded
			// assembly is first used.
			Application.Run(new AnalyzeFIT(margs));
		}
	}
}
