/*
 * Runs the analysis engine as a BaseEngineModule that listens on the "analysis-engine" queue.
 * Initialization resolves four handlers from the Unity container and registers each resolved
 * object back as an instance. It then loads plugins from the folder of the executing assembly.
 * Start and stop add no work of their own.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pegasus.Backend.Engines.AnalysisEngine.Analyzers;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using QuantInterfaces;
using Quant;
using RobsonUtilities;
using Unity;
using Unity.Resolution;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class AnalysisEngineModule : BaseEngineModule
    {
        public AnalysisEngineModule(IUnityContainer container)
            : base(container)
        {
        }

        public override string QueueName => "analysis-engine";

        protected override void DerivedServiceStopped()
        {
        }

        protected override void DerivedInitialize()
        {
            // Registering the resolved object as an instance means later resolves of each handler
            // type return this same object instead of building a new one.
            Container.RegisterInstance(Container.Resolve<DataAnalysisHandler>());
            Container.RegisterInstance(Container.Resolve<NucleicAcidIdentificationHandler>());
            Container.RegisterInstance(Container.Resolve<ProteinA280IdentificationHandler>());
            Container.RegisterInstance(Container.Resolve<MicroArrayIdentificationHandler>());
            // Plugins are looked up in the directory that holds this assembly, so they have to be
            // deployed beside it.
            FindObjectSingleton.Instance.LoadAllPlugins(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        protected override Task DerivedServiceStarted()
        {
            return Task.CompletedTask;
        }

    }
}
