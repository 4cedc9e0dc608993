// Stand-in for the maker's Quant library, written from this code's calls: the chemometric method,
// classical least squares on reference spectra read from a method file of our own format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using BasicMathOperations;
using DataVectorBaseItems;
using DataVectorInterfaces;
using DataVectorOperations;
using ParamObj;
using ParamProperties;
using QuantFileFormat;
using QuantInterfaces;
using UVCollectParameters;

namespace Quant
{
    // Method file (XML, invariant numbers, wavelengths in nm, absorbances at 10 mm):
    // <TQMethod>
    //   <FitRange start="220" end="340"/>
    //   <Component name="Protein" units="mg/mL" key="604" decimals="3">220,5.3392 222,4.5498 ...</Component>
    //   <Answer name="Hgt 260 Protein" type="Height" components="Protein" wavelength="260" decimals="3"/>
    //   <Answer name="260 / 280 ratio" type="Ratio" components="Nucleic Acid" wavelength="260" over="280"/>
    //   <Answer name="NA Pass if Correction" type="PassFail" components="Protein;Phenol" wavelength="260" limit="0.03"/>
    // </TQMethod>
    // A component's text is its reference spectrum for one unit (wavelength,absorbance pairs); key
    // (optional) is the support-vector key of its fitted spectrum. The fit points are the first
    // component's wavelengths in the fit range. Answers (ResultStr rounded to decimals, default 3):
    //   Height: Σ coefficient × reference at wavelength over the components; UncertaintyStr its standard error;
    //   Ratio: the sample less the offset and the components not listed, at wavelength ÷ at over;
    //   PassFail: as Height, and UntransPassFailStr "Pass" when the value exceeds limit, else "Fail".
    // Strings that an answer kind does not fill are empty.

    /// <summary>
    /// Fits the sample, normalised to 10 mm, as a sum of the references plus a constant offset by
    /// least squares; reports the coefficients, the answers and the keyed components' fitted spectra.
    /// </summary>
    public class TQAnalystMethod : IQuantMethodInterface
    {
        private List<string> _messages = new List<string>();

        public IQuantParameters QuantParameters { get; set; }

        /// <summary>A group "Components" of one QuantResultElement per component: its coefficient.</summary>
        public IReportable QuantResults { get; private set; }

        /// <summary>The method, or null with the reasons in messages.</summary>
        public IQuantParameters ReadTQMethod(string path, out List<string> messages)
        {
            messages = _messages = new List<string>();
            QuantParameters = null;
            try
            {
                var doc = new XmlDocument();
                doc.Load(path);
                XmlElement range = Element(doc.DocumentElement, "FitRange");
                var p = new Parameters { FitStart = Number(range, "start"), FitEnd = Number(range, "end") };
                var components = p.QuantComponents.ComponentList;
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("Component"))
                {
                    double[][] pairs = e.InnerText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(Pair).ToArray();
                    components.Add(new Component
                    {
                        ComponentName = Text(e, "name"),
                        ComponentResultType = Text(e, "name"),
                        ComponentUnitPrediction = e.GetAttribute("units"),
                        ComponentDecimals = e.HasAttribute("decimals") ? (int)Number(e, "decimals") : 3,
                        Key = e.HasAttribute("key") ? (int)Number(e, "key") : 0,
                        X = pairs.Select(v => v[0]).ToArray(),
                        Y = pairs.Select(v => v[1]).ToArray()
                    });
                }
                if (components.Count == 0)
                {
                    throw new FormatException("The method has no components");
                }
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("Answer"))
                {
                    string type = Text(e, "type");
                    if (type != "Height" && type != "Ratio" && type != "PassFail")
                    {
                        throw new FormatException($"Unknown answer type '{type}'");
                    }
                    p.QuantGeneral.AnswerList.Add(new Answer
                    {
                        NameStr = Text(e, "name"),
                        Type = type,
                        Components = Text(e, "components").Split(';').Select(name => components.FindIndex(c => c.ComponentName == name.Trim()))
                            .Select(i => i >= 0 ? i : throw new FormatException($"Answer '{e.GetAttribute("name")}' names an unknown component")).ToArray(),
                        Wavelength = Number(e, "wavelength"),
                        Over = type == "Ratio" ? Number(e, "over") : 0,
                        Limit = type == "PassFail" ? Number(e, "limit") : 0,
                        Decimals = e.HasAttribute("decimals") ? (int)Number(e, "decimals") : 3
                    });
                }
                p.QuantGeneral.MethodCalibrated = true;
                QuantParameters = p;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException || e is FormatException)
            {
                messages.Add($"Cannot read the method {path}: {e.Message}");
            }
            return QuantParameters;
        }

        /// <summary>Nothing to calibrate: the references are the calibration.</summary>
        public bool Calibrate()
        {
            return true;
        }

        public void UpdateRegionUsedForFactorMethod()
        {
        }

        public bool Predict(IDataVector dv)
        {
            List<string> errors = null;
            return Predict(QuantParameters, dv, true, ref errors);
        }

        public bool Predict(IDataVector dv, ref List<string> errors)
        {
            return Predict(QuantParameters, dv, true, ref errors);
        }

        public bool Predict(IQuantParameters parameters, IDataVector dv, bool newPrediction, ref List<string> errors)
        {
            errors = errors ?? new List<string>();
            QuantResults = null;
            var p = parameters as Parameters;
            if (p == null)
            {
                errors.Add("No chemometric method is loaded");
                errors.AddRange(_messages);
                return false;
            }
            var status = (dv as IParamObjectList)?.GetParamObjectByName(typeof(UVCollectStatus).FullName) as UVCollectStatus;
            double scale = 10 / (status != null ? status.EffectivePathlength : 10);
            VectorTools.GetData(dv, out double[] sampleX, out double[] sampleY);
            Func<double, double> sample = x => LinearInterpolations.Interpolate(sampleX, sampleY, x) * scale;
            List<Component> components = p.QuantComponents.ComponentList.Cast<Component>().ToList();
            // Basis k < m - 1: reference k; the last one: the offset.
            int m = components.Count + 1;
            Func<int, double, double> basis = (k, x) => k < components.Count ? LinearInterpolations.Interpolate(components[k].X, components[k].Y, x) : 1;
            double[] grid = components[0].X.Where(x => x >= p.FitStart && x <= p.FitEnd).ToArray();
            double[][] design = grid.Select(x => Enumerable.Range(0, m).Select(k => basis(k, x)).ToArray()).ToArray();
            double[] y = grid.Select(sample).ToArray();
            var normal = new double[m, m];
            var xty = new double[m];
            for (int i = 0; i < grid.Length; i++)
            {
                for (int a = 0; a < m; a++)
                {
                    for (int b = 0; b < m; b++)
                    {
                        normal[a, b] += design[i][a] * design[i][b];
                    }
                    xty[a] += design[i][a] * y[i];
                }
            }
            double[,] inverse = LinearAlgebra.Invert(normal, m);
            if (inverse == null)
            {
                errors.Add("The reference spectra are not independent over the fit range");
                return false;
            }
            double[] c = Enumerable.Range(0, m).Select(a => Enumerable.Range(0, m).Sum(b => inverse[a, b] * xty[b])).ToArray();
            double variance = Enumerable.Range(0, grid.Length).Sum(i => Math.Pow(y[i] - Enumerable.Range(0, m).Sum(k => c[k] * design[i][k]), 2)) / (grid.Length - m);

            foreach (Answer answer in p.QuantGeneral.AnswerList)
            {
                double value;
                answer.UncertaintyStr = string.Empty;
                answer.UntransPassFailStr = string.Empty;
                if (answer.Type == "Ratio")
                {
                    Func<double, double> rest = x => sample(x) - Enumerable.Range(0, m).Where(k => !answer.Components.Contains(k)).Sum(k => c[k] * basis(k, x));
                    value = rest(answer.Wavelength) / rest(answer.Over);
                }
                else
                {
                    double[] weights = Enumerable.Range(0, m).Select(k => answer.Components.Contains(k) ? basis(k, answer.Wavelength) : 0).ToArray();
                    value = Enumerable.Range(0, m).Sum(k => weights[k] * c[k]);
                    double error = Math.Sqrt(variance * Enumerable.Range(0, m).Sum(a => Enumerable.Range(0, m).Sum(b => weights[a] * inverse[a, b] * weights[b])));
                    answer.UncertaintyStr = Format(error, answer.Decimals);
                    if (answer.Type == "PassFail")
                    {
                        answer.UntransPassFailStr = value > answer.Limit ? "Pass" : "Fail";
                    }
                }
                answer.ResultStr = Format(value, answer.Decimals);
            }

            var group = new SpectrumResults { Name = "Components" };
            for (int k = 0; k < components.Count; k++)
            {
                Component component = components[k];
                group.Items.Add(new QuantResultElement { ResultType = component.ComponentResultType, Value = Math.Round(c[k], component.ComponentDecimals, MidpointRounding.AwayFromZero) });
                if (component.Key != 0)
                {
                    var fitted = new GeneralXYPairDataVector { Title = component.ComponentName, Time = DateTime.Now };
                    fitted.GetAxisByType(DimensionTypes.X_axis, out IVectorAxis xAxis);
                    xAxis.SetDataCopy(component.X);
                    fitted.GetAxisByType(DimensionTypes.Y_axis, out IVectorAxis yAxis);
                    yAxis.SetData(component.Y.Select(v => v * c[k]).ToArray());
                    dv.SupportDataVectors[component.Key] = fitted;
                }
            }
            var report = new SpectrumResults { Name = dv.Title };
            report.Items.Add(group);
            QuantResults = report;
            return true;
        }

        private static string Format(double value, int decimals)
        {
            // + 0.0 turns a rounded -0 into 0.
            return (Math.Round(value, decimals, MidpointRounding.AwayFromZero) + 0.0).ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        private static XmlElement Element(XmlElement parent, string name)
        {
            return parent.SelectSingleNode(name) as XmlElement ?? throw new FormatException($"No {name} element");
        }

        private static string Text(XmlElement e, string attribute)
        {
            return e.HasAttribute(attribute) ? e.GetAttribute(attribute) : throw new FormatException($"{e.Name} without {attribute}");
        }

        private static double Number(XmlElement e, string attribute)
        {
            return double.Parse(Text(e, attribute), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static double[] Pair(string text)
        {
            double[] pair = text.Split(',').Select(v => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            return pair.Length == 2 ? pair : throw new FormatException($"'{text}' is not a wavelength,absorbance pair");
        }

        private class Parameters : UVQuantParamObject
        {
            public double FitStart { get; set; }

            public double FitEnd { get; set; }
        }

        private class Component : QuantComponent
        {
            /// <summary>The support-vector key of its fitted spectrum, 0 for none.</summary>
            public int Key { get; set; }

            public double[] X { get; set; }

            public double[] Y { get; set; }
        }

        private class Answer : QuantAnswer
        {
            public string Type { get; set; }

            /// <summary>Indices of the listed components.</summary>
            public int[] Components { get; set; }

            public double Wavelength { get; set; }

            public double Over { get; set; }

            public double Limit { get; set; }

            public int Decimals { get; set; }
        }
    }
}
