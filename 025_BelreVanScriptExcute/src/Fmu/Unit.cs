using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BelreVan.ScriptExcute.Fmu
{
    /* 4.3 Physical Quantities and Units
     * - 시뮬레이션의 결과 및 계산에 단위정보를 표시하기 위해 사용하는 element는 선택 사항.
     * (ModelVariable.type을 설명할 때 name, description에 대한 attribute만 값을 가지지 있으면 Real Integer 또는 기타 type이 될 수 있다고 했음)
     * (건강한 결과 도출을 위해 단위는 필수로 적는 것을 권장한다고 문구는 있지만 실제 XML에는 type element에는 unit을 가지는 attribute가 없으며 값은 String 타입이다)
     * {kg^n1,m^n2,s^n3,A^n4,K^n5,mol^n6,cd^n7,rad^n8}
     * n1, n2, ... n8은 Integer값으로 BaseUnit안의 attribute로 정의되어 있다.
     * seconds, ampere, candela 등을 나타낸다.
     * */
    public class Unit
    {
        /// <summary>
        /// A missing BaseUnit child leaves BaseUnits null.
        /// DisplayUnit entries are collected from every DisplayUnit child
        /// element.
        /// </summary>
        internal Unit(XElement element)
        {
            this.Name = element.Attribute("name")?.Value;

            XElement baseUnitElement = element.Element("BaseUnit");
            this.BaseUnits = baseUnitElement == null ? null : new BaseUnit(baseUnitElement);

            XElement displayUnitElement = element.Element("DisplayUnit");
            if (displayUnitElement == null) return;
            foreach (XElement eElement in element.Elements("DisplayUnit"))
            {
                this.DisplayUnits.Add(new DisplayUnit(eElement));
            }
        }

        public string Name { get; private set; }
        public BaseUnit BaseUnits { get; private set; }
        public List<DisplayUnit> DisplayUnits { get; } = new List<DisplayUnit>();

        //BaseUnit은 기본적으로 설정을 하는 것을 권장
        //실제 Simulation에서 Solver의 설정이나, external tool 검증의 목적으로 BaseUnit은 풀이에 대한 표준 entity로 생각
        public class BaseUnit
        {
            /// <summary>
            /// The exponents, factor and offset are kept as raw strings. A missing attribute gives
            /// null, not 0 or 1.
            /// </summary>
            internal BaseUnit(XElement element)
            {
                this.Kg = element.Attribute("kg")?.Value;
                this.M = element.Attribute("m")?.Value;
                this.S = element.Attribute("s")?.Value;
                this.A = element.Attribute("A")?.Value;
                this.K = element.Attribute("K")?.Value;
                this.Mol = element.Attribute("mol")?.Value;
                this.Cd = element.Attribute("cd")?.Value;
                this.Rad = element.Attribute("rad")?.Value;
                this.Factor = element.Attribute("factor")?.Value;
                this.Offset = element.Attribute("offset")?.Value;
            }

            public string Kg { get; private set; }
            public string M { get; private set; }
            public string S { get; private set; }
            public string A { get; private set; }
            public string K { get; private set; }
            public string Mol { get; private set; }
            public string Cd { get; private set; }
            public string Rad { get; private set; }
            public string Factor { get; private set; }
            public string Offset { get; private set; }
        }

        //DisplayUnit은 필수 아님
        //BaseUnit이 표준 단위라고 했을 때, 실제 운영되는 프로그램에서 어떻게 동작되기를 바라는지 설정하는 옵션
        //만약 시가총액 같은 경우 biilion 단위가 꽤 높아 보기 힘든 경우 표시 변경 가능
        public class DisplayUnit
        {
            /// <summary>
            /// Factor and offset are raw strings, and they are null when absent.
            /// </summary>
            internal DisplayUnit(XElement element)
            {
                this.Name = element.Attribute("name")?.Value;
                this.Factor = element.Attribute("factor")?.Value;
                this.Offset = element.Attribute("offset")?.Value;
            }

            public string Name { get; private set; }
            public string Factor { get; private set; }
            public string Offset { get; private set; }
        }
    }
}
