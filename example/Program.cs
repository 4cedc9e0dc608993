using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Pegasus.Backend.Engines.AnalysisEngine;
using Pegasus.Common.MessagingInterfaces;
using Unity;

namespace Example
{
    /// <summary>
    /// The host's part: builds the container, starts the analysis engine module, hands it the
    /// message of each request file in turn and prints what it publishes.
    /// Usage: dotnet run --project example -- &lt;request.json&gt; [&lt;request.json&gt; ...]
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IPublishEndpoint>(new ConsolePublishEndpoint());
            var module = new AnalysisEngineModule(container);
            module.Initialize();
            await module.Start();
            foreach (var file in args) await module.Dispatch(RequestReader.Read(file));
            module.Stop();
        }
    }

    /// <summary>Prints each published message: its type name, then the message as indented JSON.</summary>
    public class ConsolePublishEndpoint : IPublishEndpoint
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public Task Publish<T>(T message)
        {
            Console.WriteLine(message.GetType().Name);
            Console.WriteLine(JsonSerializer.Serialize(message, message.GetType(), Options));
            return Task.CompletedTask;
        }
    }
}
