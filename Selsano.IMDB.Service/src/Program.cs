using System.ServiceProcess;

namespace Selsano.IMDB.Service
{
	static class Program
	{
		/// <summary>
		/// The main entry point of the service process.
		/// </summary>
		static void Main()
		{
			ServiceBase.Run(new IMDBHostService());
		}
	}
}
