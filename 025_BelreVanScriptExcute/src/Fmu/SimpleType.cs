using System;
using System.Xml.Linq;

namespace BelreVan.ScriptExcute.Fmu
{
    /* 4.4 Type Definitions
     * FMI의 SimpleType은 C언어 처럼 System.Int32 형식으로 선언되지 않고, java 나 python의 SimpleType과 같이
     * Integer, Boolean의 형태로 지정된다.
     * SimpleType* -> ModelVariable.type은 Real, Integer, Enumeration, Boolean, String으로 구분된다.
     * name, description 값을 매핑하고, 하위에 하나의 어떤 타입이 들어가는 지를 결정한다.
     * quantity는 unit의 quantity name 값을 통해 호출(참조)할 수도있다.
     * relativeQuantity는 Real형의 옵션으로 Relative 임의적인 단위표현을 말한다.
     * min, max값 required는 반드시 검증해야하는 값
     * bool nominal, unbounded는 default값을 필요로 하지는 않는다.
     * bool start는 3.3.3의 선언된 ModelVariable.variability이 parameter나 constant로 선언될 때 사용한다. *반드시 필수로 선언해야한다.
     * start값은 생략될 수도 있으나, start의 값을 강제하면 initial attribute는 exact가 되어 initialization Eqs에 영향을 미친다.
     * reinit값은 ME에 대해서 해당 variable이 변화할 때 event가 발샒하는 것을 alert시킨다. nominal값이 ME constant -- CS constant인 경우 Integraion에 영향을 미치는 것을 방지
     * ordering -> variable의 선언 list 중 search되는 순서를 결정. 반드시 승인될 필요는 없고, 생략될수도있지만, 강제하면 initial="exact"가 될 수 있다. source에서 해당 variable이 initialization Eqs에 영향을 끼치기 위함
      */
    public class SimpleType
    {
        /// <summary>
        /// Only the first matching child is used, checked in the order Real, Integer, Enumeration,
        /// Boolean, String. If none is present, Child stays null, and callers must type-test it.
        /// </summary>
        internal SimpleType(XElement element)
        {
            this.Name = element.Attribute("name")?.Value;
            this.Description = element.Attribute("description")?.Value;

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

        public string Name { get; private set; }
        public string Description { get; private set; }
        public object Child { get; set; }
    }
}
