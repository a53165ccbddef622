using System;
using System.Globalization;
using System.Xml.Linq;

namespace BelreVan.ScriptExcute.Fmu
{
    ///<summary>DefaultExperiment: From FMI 2.0 Specification</summary>
    /// <remarks>The experiment description is optional and contains default simulation setup parameters.</remarks>
    /// startTime has to be equal or less than stopTime
    /// stepSize is only meaningful for CS, for ME it is ignored
    public class DefaultExperiment
    {
        /// <summary>
        /// An absent element or attribute falls back to start 0, stop 1, tolerance 0 and step 0.01.
        /// The order of start and stop is not checked. Numbers use the invariant culture, as the
        /// XML writes them.
        /// </summary>
        internal DefaultExperiment(XElement element)
        {
            this.StartTime = string.IsNullOrWhiteSpace(element?.Attribute("startTime")?.Value) ? 0 : Convert.ToDouble(element?.Attribute("startTime")?.Value, CultureInfo.InvariantCulture);
            this.StopTime = string.IsNullOrWhiteSpace(element?.Attribute("stopTime")?.Value) ? 1 : Convert.ToDouble(element?.Attribute("stopTime")?.Value, CultureInfo.InvariantCulture);
            this.Tolerance = string.IsNullOrWhiteSpace(element?.Attribute("tolerance")?.Value) ? 0 : Convert.ToDouble(element?.Attribute("tolerance")?.Value, CultureInfo.InvariantCulture);
            this.StepSize = string.IsNullOrWhiteSpace(element?.Attribute("stepSize")?.Value) ? 0.01 : Convert.ToDouble(element?.Attribute("stepSize")?.Value, CultureInfo.InvariantCulture);
        }

        public double StartTime { get; private set; }
        public double StopTime { get; private set; }
        public double Tolerance { get; private set; }
        public double StepSize { get; private set; }
    }
}
