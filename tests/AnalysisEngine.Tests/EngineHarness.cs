using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Example;
using Pegasus.Backend.Engines.AnalysisEngine;
using Pegasus.Common.MessagingInterfaces;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnalysisEngine.Tests
{
    /// <summary>Collects what the module publishes; a message of the type FailOn is collected and its publish faults.</summary>
    public class RecordingPublisher : IPublishEndpoint
    {
        public List<object> Messages { get; } = new List<object>();

        public Type FailOn { get; set; }

        public Task Publish<T>(T message)
        {
            Messages.Add(message);
            return message.GetType() == FailOn ? Task.FromException(new InvalidOperationException("The broker is down")) : Task.CompletedTask;
        }
    }

    /// <summary>
    /// The module as the host joins it: container, publisher, module initialised and started; requests
    /// are the example's request files, read by the example's reader, optionally edited first.
    /// </summary>
    public class EngineHarness
    {
        public static readonly string Requests = Path.Combine(FindRoot(), "example", "requests");

        private readonly RecordingPublisher _publisher = new RecordingPublisher();

        public RecordingPublisher Publisher => _publisher;
        private readonly AnalysisEngineModule _module;

        public EngineHarness()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IPublishEndpoint>(_publisher);
            _module = new AnalysisEngineModule(container);
            _module.Initialize();
            _module.Start().Wait();
        }

        /// <summary>Hands the request file (under example/requests), edited by edit, to the module; returns what it published.</summary>
        public List<object> Send(string requestFile, Action<JsonNode> edit = null)
        {
            var path = Path.Combine(Requests, requestFile);
            if (edit != null)
            {
                var json = JsonNode.Parse(File.ReadAllText(path));
                edit(json);
                path = Path.Combine(Path.GetDirectoryName(path), "edited-" + Guid.NewGuid() + ".json");
                File.WriteAllText(path, json.ToJsonString());
            }
            try
            {
                _publisher.Messages.Clear();
                _module.Dispatch(RequestReader.Read(path)).Wait();
                return _publisher.Messages.ToList();
            }
            finally
            {
                if (edit != null)
                {
                    File.Delete(path);
                }
            }
        }

        public T SendOne<T>(string requestFile, Action<JsonNode> edit = null)
        {
            return Assert.IsType<T>(Assert.Single(Send(requestFile, edit)));
        }

        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "AnalysisEngine.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
