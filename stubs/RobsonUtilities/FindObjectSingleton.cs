// Stand-in for the maker's RobsonUtilities library, written from this code's calls: finds the
// quant-method plug-ins of a folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuantInterfaces;

namespace RobsonUtilities
{
    public class FindObjectSingleton
    {
        public static FindObjectSingleton Instance { get; } = new FindObjectSingleton();

        /// <summary>
        /// Loads the assemblies (*.dll) of the folder and registers with IQuantMethodFactory
        /// their classes marked [QuantMethodType]. Only assemblies that are, or reference, the
        /// one that defines the quant interfaces are searched.
        /// </summary>
        public void LoadAllPlugins(string folder)
        {
            Assembly interfaces = typeof(IQuantMethodInterface).Assembly;
            string interfacesName = interfaces.GetName().Name;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException)
                {
                    continue;
                }
                if (assembly != interfaces && !assembly.GetReferencedAssemblies().Any(a => a.Name == interfacesName))
                {
                    continue;
                }
                foreach (Type type in assembly.GetTypes())
                {
                    var attribute = type.GetCustomAttribute<QuantMethodTypeAttribute>();
                    if (attribute != null && typeof(IQuantMethodInterface).IsAssignableFrom(type))
                    {
                        IQuantMethodFactory.Register(attribute.MethodType, type);
                    }
                }
            }
        }
    }
}
