/*
 * Sends nucleic-acid quantification requests through the engine harness and checks the one event
 * that comes back. Each request is read from its JSON file and may be edited before it is sent.
 * Absorbances are reported at a 10 mm path, so changing the pathlength or the factor scales the
 * results as traced below.
 */
using System;
using System.Text.Json.Nodes;
using Pegasus.Common.Contracts.AnalysisEngine;
using Xunit;

namespace AnalysisEngine.Tests
{
    public class NucleicAcidQuantificationTests
    {
        private readonly EngineHarness _engine = new EngineHarness();

        [Fact]
        public void PublishesConcentrationAndRatiosOfTheSpectrum()
        {
            var m = _engine.SendOne<NucleicAcidQuantificationResultsEvent>("na-quant.json");

            Assert.Null(m.Errors);
            Assert.Equal(Guid.Parse("6d1f3c2a-8b4e-4f0a-9c7d-2e5b1a0f4c11"), m.CorrelationId);
            Assert.Equal(Guid.Parse("0b8e6f4d-3a2c-4e1b-8d9f-7c6a5b4e3d21"), m.MeasurementTO.Id);
            Assert.Equal(50.0, (double)m.QuantResults["Nucleic Acid"], 3);
            Assert.Equal(1.0, (double)m.QuantResults["A260"], 3);
            Assert.Equal(0.541, (double)m.QuantResults["A280"], 3);
            // 1.0 / 0.541 = 1.848, compared to two places.
            Assert.Equal(1.85, (double)m.QuantResults["260/280"], 2);
            Assert.Equal(2.2, (double)m.QuantResults["260/230"], 2);
            // The 260/230 ratio is published even though A230 itself is not a key.
            Assert.False(m.QuantResults.ContainsKey("A230"));
        }

        [Fact]
        public void NormalisesToTenMillimetresAndAppliesTheFactor()
        {
            // The same spectrum read as a 1 mm measurement is ten times the 10 mm absorbance.
            var m = _engine.SendOne<NucleicAcidQuantificationResultsEvent>("na-quant.json", json =>
            {
                json["Factor"] = 40;
                json["MeasurementTO"]["Blob"]["IDataVector"]["Pathlength"] = 1;
            });

            // 1.0 × 10 / 1 mm = 10 for A260, and 10 × the factor of 40 gives 400 for the
            // concentration.
            Assert.Equal(10.0, (double)m.QuantResults["A260"], 3);
            Assert.Equal(400.0, (double)m.QuantResults["Nucleic Acid"], 3);
        }

        [Fact]
        public void ABlobWithoutDataVectorPublishesNothing()
        {
            var published = _engine.Send("na-quant.json", json =>
                json["MeasurementTO"]["Blob"] = new JsonObject { ["Other"] = 1 });

            // With no IDataVector in the blob, the harness reports no event at all rather than an
            // event that carries errors.
            Assert.Empty(published);
        }
    }
}
