using System;
using System.Xml.Linq;

namespace BelreVan.ScriptExcute.Fmu
{
    /* 
     * name
     * valueReference
     * description
     * causality
     * variability
     * initial
     */
    public class ScalarVariable
    {
        /// <summary>
        /// A missing valueReference becomes 0, which can collide with a real reference 0.
        /// </summary>
        internal ScalarVariable(XElement element)
        {
            this.Name = element.Attribute("name")?.Value;
            this.ValueReference = string.IsNullOrWhiteSpace(element.Attribute("valueReference")?.Value) ? 0 : Convert.ToUInt32(element.Attribute("valueReference")?.Value);
            this.Description = element.Attribute("description")?.Value;
            this.Causality = element.Attribute("causality")?.Value;
            this.Variability = element.Attribute("variability")?.Value;

            // Initial: exact, approx, calculated
            // causality 가 input, independent 인 경우 반드시 초기값을 선언해야하며, exact 는 고정값, approx 는 잠정치 이다.
            // 즉, 두 초기화의 선언 모두 입력을 받고, FMU는 입력을 받은 초기화 방식에 따라 세팅된 초기값을 참조한다.
            if (this.Causality == "input" || this.Causality == "independent")
                this.Initial = string.Empty;
            else
                this.Initial = element.Attribute("initial")?.Value;

            // As in SimpleType, the first type child found wins, and Child is null when there is
            // none.
            if (element.Element("Real") != null)
                this.Child = new Fmi2Real(element.Element("Real"));
            else if (element.Element("Integer") != null)
                this.Child = new Fmi2Integer(element.Element("Integer"));
            else if (element.Element("Enumeration") != null)
                this.Child = new Fmi2Enumeration(element.Element("Enumeration"));
            else if (element.Element("Boolean") != null)
                this.Child = new Fmi2Boolean(element.Element("Boolean"));
            else if (element.Element("String") != null)
                this.Child = new Fmi2String(element.Element("String"));

        }

        public string Name { get; }
        public uint ValueReference { get; private set; }
        public string Description { get; }
        public string Causality { get; }
        public string Variability { get; private set; }
        public string Initial { get; }
        public object Child { get; set; }
    }
}
