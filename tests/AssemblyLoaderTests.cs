/*
 * Checks AssemblyLoader against the engine DLL in the test folder: a real engine comes back as a
 * remoting proxy that stops working once its domain is unloaded, and a file with no concrete
 * engine class adds no entry.
 */
namespace Velmetor.Tests
{
	using System;
	using System.IO;
	using System.Runtime.Remoting;

	using Velmetor.AssemblyLoader;
	using Xunit;

	public class AssemblyLoaderTests
	{
		[Fact]
		public void LoadsStartsAndUnloadsTheEngineInItsOwnDomain()
		{
			var loader = new AssemblyLoader<EngineBase.EngineBase>();
			loader.LoadAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeldaLioEngine.dll"));

			var engine = Assert.Single(loader.GetAllLoadedAssemblies()).Value;
			Assert.True(RemotingServices.IsTransparentProxy(engine));
			engine.Start();

			loader.UnloadAllAssemblies();
			Assert.Empty(loader.GetAllLoadedAssemblies());
			// The proxy still exists in this domain after unloading, but a call through it fails
			// because the domain it points into is gone.
			Assert.Throws<AppDomainUnloadedException>(() => engine.Stop());
		}

		[Fact]
		public void AFileWithoutAnEngineClassLoadsNothing()
		{
			var loader = new AssemblyLoader<EngineBase.EngineBase>();
			// EngineBase's own assembly is expected to export no concrete subclass, so the loader
			// unloads its domain and adds nothing.
			loader.LoadAssembly(typeof(EngineBase.EngineBase).Assembly.Location);

			Assert.Empty(loader.GetAllLoadedAssemblies());
		}
	}
}
