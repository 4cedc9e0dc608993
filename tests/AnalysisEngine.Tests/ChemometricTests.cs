/*
 * Tests chemometric quantification from end to end. Each test writes a method file, named after a
 * fresh id, into the machine-wide quantmethods folder, sends the chemometric request with
 * MethodGroupDataId set to that id, and checks what the engine publishes. The constructor creates
 * the folder and records which of its ancestor folders it had to create. Dispose deletes the
 * method file, then deletes those folders once they are empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Pegasus.Common.Contracts.AnalysisEngine;
using Xunit;

namespace AnalysisEngine.Tests
{
    /// <summary>Chemometric quantification; each test writes its method file under a fresh id and removes it.</summary>
    public class ChemometricTests : IDisposable
    {
        private static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brimerel Scientific", "Pegasus", "quantmethods");

        private readonly EngineHarness _engine = new EngineHarness();
        private readonly List<string> _created = new List<string>();
        private readonly string _id = Guid.NewGuid().ToString();

        public ChemometricTests()
        {
            // Walks up from the quantmethods folder until it reaches one that exists, so _created
            // holds the missing folders with the deepest first.
            for (var dir = Folder; !Directory.Exists(dir); dir = Path.GetDirectoryName(dir))
            {
                _created.Add(dir);
            }
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            // File.Delete does nothing when the file is missing, as it is after a test that wrote
            // no method file.
            File.Delete(Path.Combine(Folder, _id + ".qnt"));
            // Where runs lazily, so each folder is tested for emptiness only when its turn comes.
            // A parent is therefore tested after its child was deleted and goes too; folders that
            // hold other entries stay.
            foreach (var dir in _created.Where(d => !Directory.EnumerateFileSystemEntries(d).Any()))
            {
                Directory.Delete(dir);
            }
        }

        private List<object> Send(string method, Action<JsonNode> edit = null)
        {
            // A null method writes no file, so the engine finds no method under this id.
            if (method != null)
            {
                File.WriteAllText(Path.Combine(Folder, _id + ".qnt"), method);
            }
            return _engine.Send("chemometric.json", json =>
            {
                json["ChemometricMethod"]["MethodGroupDataId"] = _id;
                // The edit runs after the id is set, so it can change any other part of the
                // request.
                edit?.Invoke(json);
            });
        }

        // The example: 20 ng/uL dsDNA + 0.3 mg/mL BSA + an offset, measured at 5 mm.
        [Fact]
        public void PublishesEachComponentsConcentration()
        {
            var example = File.ReadAllText(Path.Combine(EngineHarness.Requests, "chemometric", "3c9d2b71-5e4a-4f86-a1d3-7b0e9c2f6a58.qnt"));

            var m = Assert.IsType<ChemometricQuantificationResultsEvent>(Assert.Single(Send(example)));

            Assert.Equal(Guid.Parse("9a4e2c7b-1f3d-4b8a-b6e5-0d2c8f7a9e13"), m.CorrelationId);
            Assert.Equal(Guid.Parse(_id), m.MethodParametersInfo.MethodGroupDataId);
            Assert.Empty(m.Errors);
            Assert.Equal(20.0, (double)m.QuantResults["dsDNA"], 2);
            Assert.Equal(0.3, (double)m.QuantResults["BSA"], 2);
            Assert.Contains("<QuantResultElement><ResultType>BSA</ResultType><Value>0.3</Value></QuantResultElement>", m.SpectrumResultsInString);
        }

        [Fact]
        public void AMethodThatCannotBeReadGivesItsMessagesInErrors()
        {
            var m = Assert.IsType<ChemometricQuantificationResultsEvent>(Assert.Single(Send("<TQMethod/>")));

            Assert.Empty(m.QuantResults);
            Assert.Equal(string.Empty, m.SpectrumResultsInString);
            // An unreadable method still publishes one event with no results, and its error names
            // both the method file and FitRange.
            Assert.Contains(m.Errors, e => e.Contains(_id + ".qnt") && e.Contains("FitRange"));
        }

        [Theory]
        [InlineData("no method file")]
        [InlineData("no data vector")]
        public void NothingIsPublishedWithout(string what)
        {
            var published = Send(what == "no method file" ? null : "<TQMethod/>", json =>
            {
                if (what == "no data vector")
                {
                    // Replacing the Blob with an object that holds only an unrelated key leaves
                    // the measurement without a data vector.
                    json["MeasurementTO"]["Blob"] = new JsonObject { ["Other"] = 1 };
                }
            });

            Assert.Empty(published);
        }
    }
}
