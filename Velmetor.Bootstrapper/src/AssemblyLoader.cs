/*
 * Loads plug-in assemblies each into an application domain of its own, so they can be unloaded
 * again. In the new domain the first public, non-abstract class deriving T is created; the caller
 * gets a proxy to it, so T must derive MarshalByRefObject. A file without such a class is
 * unloaded at once and adds nothing.
 */
namespace Velmetor.AssemblyLoader
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;

	public class AssemblyLoader<T> where T : MarshalByRefObject
	{
		private readonly Dictionary<string, T> _loadedAssemblies = new Dictionary<string, T>();

		private readonly Dictionary<string, AppDomain> _domains = new Dictionary<string, AppDomain>();

		public void LoadAssembly(string path)
		{
			var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(path) };
			var domain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(path), null, setup);
			try
			{
				var creator = (InstanceCreator)domain.CreateInstanceFromAndUnwrap(typeof(InstanceCreator).Assembly.Location, typeof(InstanceCreator).FullName);
				var instance = creator.Create(path);
				if (instance == null)
				{
					AppDomain.Unload(domain);
					return;
				}

				_loadedAssemblies[path] = instance;
				_domains[path] = domain;
			}
			catch
			{
				AppDomain.Unload(domain);
				throw;
			}
		}

		public Dictionary<string, T> GetAllLoadedAssemblies()
		{
			return _loadedAssemblies;
		}

		public void UnloadAllAssemblies()
		{
			foreach (var domain in _domains.Values)
			{
				AppDomain.Unload(domain);
			}

			_domains.Clear();
			_loadedAssemblies.Clear();
		}

		/// <summary>
		/// Runs inside the new domain, so the plug-in's types are loaded there and not in the caller's.
		/// </summary>
		private class InstanceCreator : MarshalByRefObject
		{
			public T Create(string path)
			{
				var type = Assembly.LoadFrom(path).GetExportedTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
				return type == null ? null : (T)Activator.CreateInstance(type);
			}
		}
	}
}
