/*
 * Runs an ASP.NET Core web host as a Windows service by wrapping it in a CydeRel and passing that
 * to ServiceBase.Run.
 */
using QuaneNix.Logging;
using Microsoft.AspNetCore.Hosting;
using System.ServiceProcess;

namespace QuaneNix.Daemon.DesktopExecution
{
	public static class CustomWebHostWindowsServiceExtensions
	{
		public static void RunAsCustomService(this IWebHost host)
		{
			CydeRel webHostService = new CydeRel(host);
			ServiceBase.Run(webHostService);
		}
	}
}
