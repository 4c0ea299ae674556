/*
 * Builds the service installer and checks that it registers the service under the names from
 * Constants, set to start automatically and to run as LocalSystem.
 */
namespace Velmetor.Tests
{
	using System.Linq;
	using System.ServiceProcess;

	using Velmetor.Service;
	using Xunit;

	public class ProjectInstallerTests
	{
		[Fact]
		public void InstallsTheServiceUnderTheBrandedNames()
		{
			var installer = new ProjectInstaller();

			Assert.Equal("OOVelmetorAgent", installer.OOVelmetorAgent.ServiceName);
			Assert.Equal("OOVelmetorAgent", installer.OOVelmetorAgent.DisplayName);
			Assert.Equal("Client service for ALRITRA Velmetor", installer.OOVelmetorAgent.Description);
			Assert.Equal(ServiceStartMode.Automatic, installer.OOVelmetorAgent.StartType);
			// Assert.Single also fails if the installer holds more than one process installer.
			Assert.Equal(ServiceAccount.LocalSystem, Assert.Single(installer.Installers.OfType<ServiceProcessInstaller>()).Account);
		}
	}
}
